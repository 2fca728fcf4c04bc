// Stand-in for Microsoft.WindowsCE.Forms.InputModeEditor and InputMode: the input mode of a text box
// on a Smartphone keypad (letters or digits). The stand-in device's keyboard has every key, so a
// text box in Numeric mode simply takes no characters but digits (control keys such as Backspace
// still work), as the digit mode of a keypad gives nothing else.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// Input modes of a text box.
	/// </summary>
	public enum InputMode
	{
		/// <summary>Letters, in the mode the user last chose.</summary>
		AlphaCurrent,
		/// <summary>Digits only.</summary>
		Numeric
	}

	/// <summary>
	/// Sets the input mode of a control.
	/// </summary>
	public static class InputModeEditor
	{
		/// <summary>
		/// The mode of each control that has been given one; the entry goes with the control.
		/// </summary>
		private class ModeHolder
		{
			public InputMode Mode;
		}

		private static readonly ConditionalWeakTable<Control, ModeHolder> modes = new ConditionalWeakTable<Control, ModeHolder>();

		public static void SetInputMode(Control control, InputMode mode)
		{
			ModeHolder holder;
			if (!modes.TryGetValue(control, out holder))
			{
				holder = new ModeHolder();
				modes.Add(control, holder);
				control.KeyPress += new KeyPressEventHandler(OnKeyPress);
			}
			holder.Mode = mode;
		}

		private static void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			ModeHolder holder;
			if (!modes.TryGetValue((Control)sender, out holder))
				return;
			if (holder.Mode == InputMode.Numeric && !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
				e.Handled = true;
		}
	}
}
