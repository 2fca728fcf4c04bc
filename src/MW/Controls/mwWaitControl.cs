/*
 * Shows a "please wait" panel while a Network object works, updating a status line as the network
 * raises its prepare, send and receive events. These events may fire on another thread, so each
 * handler writes the shared statusText field and then either calls SetStatusText directly or
 * marshals it through Invoke to the thread that created the control. The soft-key menu offers
 * cancel, which shows a closing message and then passes the cancel on to the network.
 */
using System;
using MW.Core;
using MW.Core.Net;
using System.Drawing;
using OpenNETCF.Drawing;
using ContentAlignment = System.Drawing.ContentAlignment;
using System.Windows.Forms;
using System.Threading;

namespace MW.Controls
{
	public class mwWaitControl : Control, IScreenable
	{
		private Label lTitle;
		private Label lStatusText;
		private string statusText;
		private PictureBox pbLogo;
        private ProgressBar pBar;
        private Label lBarStatus;
        private Network net;

        /// <summary>
        /// Captured when the control is constructed; InvokeRequired compares the current thread
        /// against it.
        /// </summary>
        private Thread thread = Thread.CurrentThread;

        public mwWaitControl(Network net)
		{
            this.net = net;
            this.InitControl();
			this.InitEvents();
		}

		private void InitEvents()
		{
			this.net.PrepareSendRequest += new EventHandler(OnPrepareSendRequest);
			this.net.BeginGetResponse += new EventHandler(OnBeginGetResponse);
			this.net.BeginSendRequest += new EventHandler(OnBeginSendRequest);
		}

		/// <summary>
		/// The status text is set before net.OnCancel so the closing message is shown while the
		/// cancel proceeds.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			this.statusText = "Закрывается соединение...";
			// statusText is written before marshalling because SetStatusText reads the field
			// instead of taking the text as an argument.
			if (this.InvokeRequired())
			{
				this.Invoke(new EventHandler(this.SetStatusText));
			}
			else
			{
				this.SetStatusText(sender, null);
			}

			this.net.OnCancel(sender, e);
		}

		private void OnPrepareSendRequest(object sender, EventArgs e)
		{
			this.statusText = "Подготовка к передаче...";
			if (this.InvokeRequired())
			{
				this.Invoke(new EventHandler(this.SetStatusText));
			}
			else
			{
				this.SetStatusText(sender, null);
			}
		}

		private void OnBeginSendRequest(object sender, EventArgs e)
		{
			this.statusText = "Отправляется запрос...";
			if (this.InvokeRequired())
			{
				this.Invoke(new EventHandler(this.SetStatusText));
			}
			else
			{
				this.SetStatusText(sender, null);
			}
		}

		private void OnBeginGetResponse(object sender, EventArgs e)
		{
			this.statusText = "Принимается ответ...";
			if (this.InvokeRequired())
			{
				this.Invoke(new EventHandler(this.SetStatusText));
			}
			else
			{
				this.SetStatusText(sender, null);
			}
		}

		private void InitControl()
		{
			// On Smartphone the panel fills the screen; elsewhere it is a fixed 176 by 180 panel
			// centered on the main form, so a 240 by 268 form places it at (32, 44).
			if (Device.Platform == Device.PlatformType.Smartphone)
			{
				this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
			}
			else
			{
				this.Width = 176;
				this.Height = 180;

				int x = ScreenManager.MainForm.Width/2 - this.Width/2;
				int y = ScreenManager.MainForm.Height/2 - this.Height/2;
				this.Location = new Point(x, y);
			}

			// lTitle
			this.lTitle = new Label();
            this.lTitle.Text = "Пожалуйста, подождите";
            this.lTitle.Font = Global.DefFontB;
			Graphics g = base.CreateGraphics();
			// Each label is as wide as its measured text plus 5 pixels and is centered
			// horizontally in the control.
			int width = (int)g.MeasureString(lTitle.Text, lTitle.Font).Width;
			this.lTitle.Width = width + 5;
			this.lTitle.TextAlign = ContentAlignment.TopCenter;
			this.lTitle.Location = new Point(this.Width/2 - lTitle.Width/2, 5);

			// lStatusText
			this.lStatusText = new Label();
            lStatusText.Font = Global.DefFont;
			width = (int)g.MeasureString(lStatusText.Text, lStatusText.Font).Width;
			g.Dispose();
			this.lStatusText.Width = width + 5;
			this.lStatusText.TextAlign = ContentAlignment.TopCenter;
			this.lStatusText.Location = new Point(this.Width/2 - lStatusText.Width/2, this.lTitle.Location.Y + this.lTitle.Height + 5);

			// logo
			this.pbLogo = new PictureBox();
			this.pbLogo.Image = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Logos.mw.png"));
			this.pbLogo.Location = new Point(base.ClientRectangle.Width/2 - this.pbLogo.Image.Width/2, base.ClientRectangle.Bottom - this.pbLogo.Image.Height - 40);

			this.Controls.Add(this.lTitle);
			this.Controls.Add(this.lStatusText);
            this.Controls.Add(this.pbLogo);
		}

		private bool InvokeRequired()
		{
			return !this.thread.Equals(Thread.CurrentThread);
		}

		/// <summary>
		/// Applies statusText, re-measures the label and re-centers it under the title, then uses
		/// Invalidate plus Update to repaint at once.
		/// </summary>
		public void SetStatusText(object sender, EventArgs e)
		{
			this.lStatusText.Text = statusText;
			int width;
			using (Graphics g = base.CreateGraphics())
				width = (int)g.MeasureString(this.lStatusText.Text, this.lStatusText.Font).Width;
			this.lStatusText.Width = width + 5;
			this.lStatusText.Location = new Point(this.Width/2 - lStatusText.Width/2, this.lTitle.Location.Y + this.lTitle.Height + 5);
			base.Invalidate();
			base.Update();
		}

		/// <summary>
		/// Off Smartphone the panel gets a navy rounded border with 20 by 20 corners, drawn around
		/// the clip rectangle before the base painting.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Device.Platform != Device.PlatformType.Smartphone)
			{
				using (GraphicsEx gr = GraphicsEx.FromControl(this))
				using (PenEx pen = new PenEx(Color.Navy))
					gr.DrawRoundRectangle(pen, e.ClipRectangle, new Size(20, 20));
			}
			base.OnPaint (e);
		}
		#region IScreenable Members

		public Control GetControl()
		{
			return this;
		}

		public MainMenu InitMainMenu()
		{
			MainMenu mm = new MainMenu();

			MenuItem miCancel = new MenuItem();
            miCancel.Text = "Отменить";
			miCancel.Click += new EventHandler(this.OnCancel);
			mm.MenuItems.Add(miCancel);

			return mm;
		}

		#endregion
	}
}
