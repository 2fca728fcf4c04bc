// Stand-in for OpenNETCF.Windows.Forms.Clipboard (the text clipboard of the device), handing on to
// System.Windows.Forms.Clipboard.
using System;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Text on the clipboard.
	/// </summary>
	public static class Clipboard
	{
		/// <summary>
		/// True when the clipboard holds text.
		/// </summary>
		public static bool ContainsText()
		{
			return System.Windows.Forms.Clipboard.ContainsText();
		}

		/// <summary>
		/// The text on the clipboard; empty when it holds none.
		/// </summary>
		public static string GetText()
		{
			return System.Windows.Forms.Clipboard.GetText();
		}
	}
}
