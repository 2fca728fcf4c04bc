/*
 * Shows a full-screen PIN prompt where digits typed into a starred text box are confirmed with
 * Enter or the Accept menu item, both of which run CheckPIN. CheckPIN hashes the entry with MD5
 * and compares it with the stored user PIN. A match sends the ScreenManager home and disposes the
 * screen, while a mismatch shows a warning and clears the box. Layout is recomputed on each paint
 * using a Graphics object created once in the constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MW.Controls
{

	public class FInputPIN : System.Windows.Forms.Control, IScreenable
	{
		public bool accepted = false;
		private System.Windows.Forms.TextBox pinBox;
		private System.Windows.Forms.Label title;
		private System.Windows.Forms.Form parent;
		private System.Windows.Forms.MainMenu mmenu;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miAccept;
		private System.Drawing.Graphics g;

		
		public FInputPIN()
		{
			// Kept for the control's lifetime so OnPaint can measure text, and disposed only in
			// CheckPIN after a correct PIN.
			g = this.CreateGraphics();
			this.Text = "Мобильный кошелёк";
			this.BackColor = Color.Azure;
			this.ForeColor = Color.Black;
			title = new Label();
			title.Text = "Введите Ваш PIN";
			title.Parent = this;
			title.Font = MW.Core.Global.DefFontB;
			title.BackColor = Color.Azure;
			title.ForeColor = Color.Black;
			title.TextAlign = ContentAlignment.TopCenter;

			pinBox = new TextBox();
			pinBox.Font = MW.Core.Global.DefFont;
			pinBox.Multiline = false;
			pinBox.Parent = this;
			pinBox.ForeColor = Color.Black;
			pinBox.BackColor = Color.White;
			pinBox.PasswordChar = '*';
			pinBox.KeyDown += new KeyEventHandler(this.OnpinBoxKeyDown);
			MW.Core.Device.SetInputMode(pinBox, MW.Core.Device.InputMode.Numbers);
			Controls.Add(title);
			Controls.Add(pinBox);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			// Resizes to the main form on every paint, so the centering below always uses the
			// current form size.
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
			title.Width = (int) g.MeasureString(title.Text, title.Font).Width + 10;
			title.Location = new Point(ClientRectangle.Width/2 - title.Width/2, 40); 
			SizeF s = g.MeasureString("W", pinBox.Font);
			// Sized for about eight wide characters: if "W" measures 10 px, the box is 80 px wide
			// and starts 40 px left of the centre.
			pinBox.Width = (int) (s.Width*8);
			pinBox.Location = new Point(ClientRectangle.Width/2 - pinBox.Width/2, 60); 
		}

		private void OnAccept(object sender, EventArgs e)
		{
			CheckPIN();
		}
		private void OnExit(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void OnpinBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) CheckPIN();
		}

		private void CheckPIN()
		{
			// The stored PIN is compared as an MD5 hash, so the typed text is hashed first; an
			// empty box is hashed and compared like any other entry.
			if (MW.Core.Crypt.Crypt.GetMD5(pinBox.Text) == MW.Core.Global.User.PIN)
			{
				// Navigates home first, then releases the Graphics and the control itself; nothing
				// on this screen may be used after these calls.
				ScreenManager.GoHome();
				g.Dispose();
				this.Dispose(true);
			}
			else
			{
				ScreenManager.ShowMessageBox("Неверно введён PIN!", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				pinBox.Text = "";
				pinBox.Focus();
			}
		}

		/// <summary>
		/// Focus given to the screen is passed on to the PIN box, so typing goes straight into it.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			this.pinBox.Focus();
		}

		#region IScreenable Members

		public Control GetControl()
		{
			return this;
		}

		public MainMenu InitMainMenu()
		{
			MainMenu mmenu = new MainMenu();
			miExit = new MenuItem();
			miExit.Text = "Выход";
			miExit.Click += new EventHandler(this.OnExit);
			mmenu.MenuItems.Add(miExit);

			miAccept = new MenuItem();
			miAccept.Text = "Принять";
			miAccept.Click += new EventHandler(this.OnAccept);
			mmenu.MenuItems.Add(miAccept);

			return mmenu;
		}

		#endregion
	}
}
