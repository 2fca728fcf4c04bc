// Stand-in for Microsoft.WindowsCE.Forms.InputPanel (the soft input panel, SIP, of a Windows Mobile
// device), which the desktop framework does not have. The stand-in device has one soft keyboard,
// 80 pixels high, across the bottom of the screen. While it is shown it is drawn over the bottom of
// the program's window (which fills the screen on the device), so the views that shrink above it can
// be seen to do so; a tap on one of its keys types that key into the focused control.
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
			lock (panels)
			{
				panels.Add(new WeakReference(this));
			}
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
				SoftKeyboard.ShowKeyboard(enabled, KeyboardHeight);

				List<InputPanel> live = new List<InputPanel>();
				lock (panels)
				{
					for (int i = panels.Count - 1; i >= 0; i--)
					{
						InputPanel panel = panels[i].Target as InputPanel;
						if (panel == null)
							panels.RemoveAt(i);
						else
							live.Insert(0, panel);
					}
				}
				foreach (InputPanel panel in live)
					panel.OnEnabledChanged(EventArgs.Empty);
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

		protected virtual void OnEnabledChanged(EventArgs e)
		{
			if (EnabledChanged != null)
				EnabledChanged(this, e);
		}

		/// <summary>
		/// A disposed InputPanel gets no more EnabledChanged.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			lock (panels)
			{
				for (int i = panels.Count - 1; i >= 0; i--)
				{
					object target = panels[i].Target;
					if (target == null || target == this)
						panels.RemoveAt(i);
				}
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The stand-in soft keyboard: a row of digits and three rows of letters ending with Backspace
	/// ('\b'), drawn at the bottom of the program's window over whatever screen is there. It never
	/// takes the focus; a tapped key goes to the focused control as if typed.
	/// </summary>
	internal class SoftKeyboard : Control
	{
		private static readonly string[] rows = { "1234567890", "йцукенгшщзх", "фывапролджэ", "ячсмитьбю\b" };
		private static SoftKeyboard keyboard;

		private SoftKeyboard()
		{
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Color.Gainsboro;
			Dock = DockStyle.Bottom;
		}

		/// <summary>
		/// Shows the keyboard on the program's window (the first open window that is not a dialog),
		/// or hides it.
		/// </summary>
		internal static void ShowKeyboard(bool show, int height)
		{
			if (!show)
			{
				if (keyboard != null && keyboard.Parent != null)
				{
					keyboard.Parent.ControlAdded -= new ControlEventHandler(OnHostControlAdded);
					keyboard.Parent.Controls.Remove(keyboard);
				}
				return;
			}

			Form host = null;
			foreach (Form form in Application.OpenForms)
			{
				if (!form.Modal && form.Visible)
				{
					host = form;
					break;
				}
			}
			if (host == null)
				return;
			if (keyboard == null || keyboard.IsDisposed)
				keyboard = new SoftKeyboard();
			keyboard.Height = height;
			if (keyboard.Parent != host)
			{
				host.Controls.Add(keyboard);
				host.ControlAdded += new ControlEventHandler(OnHostControlAdded);
			}
			keyboard.BringToFront();
		}

		/// <summary>
		/// A screen put on the window later still lies under the keyboard.
		/// </summary>
		private static void OnHostControlAdded(object sender, ControlEventArgs e)
		{
			Control host = (Control)sender;
			if (keyboard != null && e.Control != keyboard && host.IsHandleCreated)
				host.BeginInvoke(new MethodInvoker(keyboard.BringToFront));
		}

		private Rectangle KeyBounds(int row, int column)
		{
			int rowHeight = ClientSize.Height / rows.Length;
			int width = ClientSize.Width / rows[row].Length;
			return new Rectangle(column * width, row * rowHeight, width, rowHeight);
		}

		/// <summary>
		/// The label of a key; '\b' is Backspace.
		/// </summary>
		private static string KeyText(int row, int column)
		{
			char key = rows[row][column];
			return (key == '\b') ? "\u2190" : key.ToString();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (Pen border = new Pen(Color.Gray))
			using (Brush face = new SolidBrush(Color.White))
			using (Brush text = new SolidBrush(Color.Black))
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				for (int row = 0; row < rows.Length; row++)
				{
					for (int column = 0; column < rows[row].Length; column++)
					{
						Rectangle key = KeyBounds(row, column);
						key.Inflate(-1, -1);
						e.Graphics.FillRectangle(face, key);
						e.Graphics.DrawRectangle(border, key);
						e.Graphics.DrawString(KeyText(row, column), Font, text, key, format);
					}
				}
			}
			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			for (int row = 0; row < rows.Length; row++)
			{
				for (int column = 0; column < rows[row].Length; column++)
				{
					if (KeyBounds(row, column).Contains(e.X, e.Y))
					{
						Control target = (Parent == null) ? null : FocusedControl(Parent);
						if (target != null)
							TypeKey(target, rows[row][column]);
						return;
					}
				}
			}
		}

		private const int WM_KEYDOWN = 0x0100;
		private const int WM_KEYUP = 0x0101;
		private const int WM_CHAR = 0x0102;

		/// <summary>
		/// The control within the parent that has the focus, or null.
		/// </summary>
		private static Control FocusedControl(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (control.Focused)
					return control;
				if (control.ContainsFocus)
				{
					Control inner = FocusedControl(control);
					if (inner != null)
						return inner;
				}
			}
			return null;
		}

		/// <summary>
		/// Hands the control the messages a key of a hardware keyboard gives: the character, and
		/// for Backspace also the key going down and up.
		/// </summary>
		private static void TypeKey(Control target, char key)
		{
			if (key == '\b')
				SendMessage(target, WM_KEYDOWN, (int)Keys.Back);
			SendMessage(target, WM_CHAR, key);
			if (key == '\b')
				SendMessage(target, WM_KEYUP, (int)Keys.Back);
		}

		private static void SendMessage(Control target, int msg, int wParam)
		{
			Message m = Message.Create(target.Handle, msg, (IntPtr)wParam, IntPtr.Zero);
			// A key going down is offered to the control's key preprocessing first, as the
			// message loop does.
			if (msg == WM_KEYDOWN && target.PreProcessMessage(ref m))
				return;
			target.WindowTarget.OnMessage(ref m);
		}
	}
}
