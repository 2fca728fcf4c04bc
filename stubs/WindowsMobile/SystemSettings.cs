// Stand-in for Microsoft.WindowsCE.Forms.SystemSettings.Platform and WinCEPlatform: which kind of
// Windows Mobile device the program runs on. On the stand-in device it is a setting of the run,
// the environment variable MW_PLATFORM (PocketPC, Smartphone or WinCEGeneric; PocketPC when unset).
using System;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// Kinds of Windows CE device.
	/// </summary>
	public enum WinCEPlatform
	{
		WinCEGeneric = 0,
		PocketPC = 1,
		Smartphone = 2
	}

	/// <summary>
	/// Settings of the device.
	/// </summary>
	public static class SystemSettings
	{
		/// <summary>
		/// The kind of device, from MW_PLATFORM (case does not matter). Unset or unknown gives
		/// PocketPC.
		/// </summary>
		public static WinCEPlatform Platform
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("MW_PLATFORM");
				if (name != null)
				{
					foreach (WinCEPlatform platform in Enum.GetValues(typeof(WinCEPlatform)))
					{
						if (string.Compare(name.Trim(), platform.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
							return platform;
					}
				}
				return WinCEPlatform.PocketPC;
			}
		}
	}
}
