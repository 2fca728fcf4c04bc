using System;
using System.Windows.Forms;

namespace MW.Core
{
	/// <summary>
	/// What the program asks of the device it runs on: which kind of device it is, whether it can
	/// send SMS, and the input mode of a text box.
	/// </summary>
	public static class Device
	{
		/// <summary>
		/// Kinds of device the screens are laid out for.
		/// </summary>
		public enum PlatformType
		{
			/// <summary>Keypad and soft keys, no touch screen.</summary>
			Smartphone,
			/// <summary>Touch screen with the soft input panel.</summary>
			PocketPC,
			/// <summary>Any other Windows CE device.</summary>
			MobileWindows
		}

		/// <summary>
		/// Input modes of a text box.
		/// </summary>
		public enum InputMode
		{
			Text,
			Numbers
		}

		/// <summary>
		/// The kind of this device, from the system settings: PocketPC, Smartphone, and any other
		/// Windows CE device as MobileWindows.
		/// </summary>
		public static PlatformType Platform
		{
			get
			{
				switch (Microsoft.WindowsCE.Forms.SystemSettings.Platform)
				{
					case Microsoft.WindowsCE.Forms.WinCEPlatform.Smartphone:
						return PlatformType.Smartphone;
					case Microsoft.WindowsCE.Forms.WinCEPlatform.PocketPC:
						return PlatformType.PocketPC;
					default:
						return PlatformType.MobileWindows;
				}
			}
		}

		/// <summary>
		/// True when the device can send SMS, that is when its SMS part opens for sending.
		/// </summary>
		public static bool IsSMSSender
		{
			get
			{
				try
				{
					new OpenNETCF.Phone.Sms.Sms(OpenNETCF.Phone.Sms.SmsMode.Send);
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Sets the input mode of a text box. Only a Smartphone keypad has input modes; elsewhere
		/// the call does nothing.
		/// </summary>
		public static void SetInputMode(Control control, InputMode mode)
		{
			if (Platform != PlatformType.Smartphone)
				return;

			if (mode == InputMode.Numbers)
				Microsoft.WindowsCE.Forms.InputModeEditor.SetInputMode(control, Microsoft.WindowsCE.Forms.InputMode.Numeric);
			else
				Microsoft.WindowsCE.Forms.InputModeEditor.SetInputMode(control, Microsoft.WindowsCE.Forms.InputMode.AlphaCurrent);
		}
	}
}
