// Stand-in (not part of any Windows Mobile API): where the stand-in device keeps its state.
// The folder is named by the environment variable MW_DEVICE; without it, it is "Device" beside the
// running program. Files in it (an absent file means none): outbox.txt (sent SMS), inbox/*.sms
// (incoming SMS), own-number.txt, sim.txt, contacts.txt, shell.txt (written by libcoredll).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("OpenNETCF")]

namespace Microsoft.WindowsMobile.StandIn
{
	/// <summary>
	/// The state folder of the stand-in device and the reading of its text files.
	/// </summary>
	internal static class DeviceFolder
	{
		/// <summary>
		/// Text files of the device are UTF-8, written without a byte order mark.
		/// </summary>
		internal static readonly Encoding TextEncoding = new UTF8Encoding(false);

		/// <summary>
		/// MW_DEVICE, or the folder "Device" beside the running program.
		/// </summary>
		internal static string Path
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("MW_DEVICE");
				if (dir == null || dir.Length == 0)
					dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device");
				return dir;
			}
		}

		/// <summary>
		/// Full name of a file in the device folder.
		/// </summary>
		internal static string File(string name)
		{
			return System.IO.Path.Combine(Path, name);
		}

		/// <summary>
		/// The non-empty lines of a device file split at the first tab: { before, after }. A line
		/// without a tab gives { line, "" }. An absent file gives no lines.
		/// </summary>
		internal static List<string[]> ReadPairs(string name)
		{
			List<string[]> pairs = new List<string[]>();
			string file = File(name);
			if (!System.IO.File.Exists(file))
				return pairs;
			foreach (string line in System.IO.File.ReadAllLines(file, TextEncoding))
			{
				if (line.Trim().Length == 0)
					continue;
				int tab = line.IndexOf('\t');
				if (tab < 0)
					pairs.Add(new string[] { line.Trim(), "" });
				else
					pairs.Add(new string[] { line.Substring(0, tab).Trim(), line.Substring(tab + 1).Trim() });
			}
			return pairs;
		}
	}
}
