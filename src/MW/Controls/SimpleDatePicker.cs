using System;
using System.Windows.Forms;

namespace MW.Controls
{
	/// <summary>
	/// Masked text box for entering a date as dd.MM.yyyy.
	/// </summary>
	public class SimpleDatePicker : MaskedEdit
	{

		private enum EditMode
		{
			Day,
			Month,
			Year
		}

		private EditMode editmode = EditMode.Day;
	
		public SimpleDatePicker()
		{
			// The mask must be set before Value so that the date text is laid out against it.
			this.InputMask = "00.00.0000";
			this.Value = DateTime.Today;
			MW.Core.Device.SetInputMode(this, MW.Core.Device.InputMode.Numbers);
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		}

		/// <summary>
		/// A date that does not exist, or one not filled in, reads as DateTime.MaxValue, which the
		/// date screens refuse.
		/// </summary>
		public DateTime Value
		{
			get
			{
				DateTime val = DateTime.MaxValue;
				try
				{
					// The fixed offsets 0, 3 and 6 follow the "00.00.0000" layout. Placeholders
					// make Parse fail, and an impossible day such as 31 in month 02 makes the
					// DateTime constructor throw.
					int d = Int32.Parse(this.Text.Substring(0,2));
					int m = Int32.Parse(this.Text.Substring(3,2));
					int y = Int32.Parse(this.Text.Substring(6,4));
					val = new DateTime(y, m, d);
				}
				catch
				{}
				return val;
			}
			set
			{
				string d, m, y;
				d = value.Day.ToString();
				// Day and month are padded to two digits to fill the mask cells.
				if (d.Length == 1) d = "0" + d;
				m = value.Month.ToString();
				if (m.Length == 1) m = "0" + m;
				y = value.Year.ToString();
				this.Text = d + "." + m + "." + y;
			}
		}
	}
}
