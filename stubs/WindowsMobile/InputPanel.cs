// Stand-in for Microsoft.WindowsCE.Forms.InputPanel (the soft input panel, SIP, of a Windows Mobile
// device), which the desktop framework does not have. The stand-in device has one soft keyboard,
// 80 pixels high, across the bottom of the screen; it draws nothing, but the views that shrink above
// it while it is shown can be seen to do so.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// Shows and hides the device's soft keyboard. The keyboard is one for the whole device: every
	/// InputPanel reads the same state, and a change made through any of them raises EnabledChanged
	/// on each InputPanel that is still alive.
	/// </summary>
	public class InputPanel : Component
	{
		/// <summary>
		/// Height of the stand-in soft keyboard in pixels.
		/// </summary>
		private const int KeyboardHeight = 80;

		private static bool enabled = false;
		private static readonly List<WeakReference> panels = new List<WeakReference>();

		/// <summary>
		/// Raised on every live InputPanel when the keyboard is shown or hidden.
		/// </summary>
		public event EventHandler EnabledChanged;

		public InputPanel()
		{
			panels.Add(new WeakReference(this));
		}

		/// <summary>
		/// True while the soft keyboard is shown.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
					return;
				enabled = value;

				List<InputPanel> live = new List<InputPanel>();
				for (int i = panels.Count - 1; i >= 0; i--)
				{
					InputPanel panel = panels[i].Target as InputPanel;
					if (panel == null)
						panels.RemoveAt(i);
					else
						live.Insert(0, panel);
				}
				foreach (InputPanel panel in live)
				{
					if (panel.EnabledChanged != null)
						panel.EnabledChanged(panel, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Where the soft keyboard lies on the screen: the bottom KeyboardHeight pixels, the full
		/// width. For example (0, 240, 240, 80) on a 240x320 screen.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				Rectangle screen = Screen.PrimaryScreen.Bounds;
				return new Rectangle(screen.Left, screen.Bottom - KeyboardHeight, screen.Width, KeyboardHeight);
			}
		}
	}
}
