/*
 * Runs the main window: the constructor shows a splash dialog until a 3-second timer closes it and
 * shows the form, then builds the menu, sizes the window per platform and subscribes to the global
 * updater. Updater events may come from another thread, so each handler parks its number in a
 * field and marshals to the thread that built the form. There a progress bar is added on the count
 * event, advanced on each data event and removed on finish or cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Threading;

namespace MW.Controls
{
	public class mwForm : System.Windows.Forms.Form
	{
		mwSplash splashForm = new mwSplash();
		ProgressBar updateProgress = new ProgressBar();
		/// <summary>
		/// Field initializers run on the constructing thread, so InvokeRequired compares against
		/// the form's own thread.
		/// </summary>
		Thread thread = Thread.CurrentThread;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		MainMenu mainMenu;
		int updateMax;
		int dataValue;

       private Microsoft.WindowsCE.Forms.InputPanel sip;
		
		public mwForm()
		{
			timer.Enabled = true;
			timer.Interval = 3000;
			timer.Tick += new EventHandler(timer_Tick);
			// ShowDialog blocks in a modal loop in which the Forms timer ticks; the tick closes
			// the splash, so InitializeComponent runs only after that.
			splashForm.ShowDialog();

			InitializeComponent();
		}

		void timer_Tick(object sender, EventArgs e)
		{
			// Stopping the timer first makes the tick run only once.
			timer.Enabled = false;
			splashForm.Close();
			Show();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Updater handlers are attached before any startup update begins; only MobileWindows with
		/// auto-update on and a registered user starts one here, with atStartup set.
		/// </summary>
		private void InitializeComponent()
		{
			mainMenu = new MainMenu();

			ClientSize = new System.Drawing.Size(176, 180);

			// Main Menu
			Menu = mainMenu;

			Text = "Мобильный кошелёк";

            if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.Smartphone)
            { 
                WindowState = FormWindowState.Normal;
            }
            else
            {
                Bounds = Screen.PrimaryScreen.WorkingArea;
                WindowState = FormWindowState.Maximized;
            }

			StartListenUpdateEvents();

			if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.MobileWindows)
			{ // update is unattended

				if (MW.Core.Net.Network.autoUpdate &&
					MW.Core.Global.User.UserState == MW.Core.UserState.Registered)
				{
					MW.Core.Global.updater.atStartup = true;
					MW.Core.Global.updater.Update(false);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
		}

		private void StartListenUpdateEvents()
		{
			MW.Core.Global.updater.DataCountRead += new MW.Core.Net.DataReadHandler(OnDataCountRead);
			MW.Core.Global.updater.DataRead += new MW.Core.Net.DataReadHandler(OnDataRead);
			MW.Core.Global.updater.Finish += new EventHandler(OnUpdaterFinish);
			MW.Core.Global.updater.Cancel += new EventHandler(OnUpdaterFinish);
		}

		/// <summary>
		/// DataRead carries an increment that is added to the bar, not a running total;
		/// EventHandler cannot pass it, hence the field.
		/// </summary>
		void OnDataRead(object sender, int dataValue)
		{
			this.dataValue = dataValue;
			if (InvokeRequired())
			{
				Invoke(new EventHandler(DataReadHandler));
			}
			else
			{
				DataReadHandler(this, new EventArgs());
			}
		}

		void OnDataCountRead(object sender, int dataValue)
		{
			updateMax = dataValue;
			if (InvokeRequired())
			{
				Invoke(new EventHandler(AddUpdateProgress));
			}
			else
			{
				AddUpdateProgress(this, new EventArgs());
			}

		}

		void OnUpdaterFinish(object sender, EventArgs e)
		{
			if(InvokeRequired())
			{
				Invoke(new EventHandler(RemoveUpdateProgress));
			}
			else
			{
				RemoveUpdateProgress(this, new EventArgs());
			}
		}

		void DataReadHandler(object sender, EventArgs e)
		{
			updateProgress.Value += dataValue;
			updateProgress.BringToFront();
		}

		/// <summary>
		/// SetStatus runs on every call; the Contains check makes a repeated call, as when both
		/// Finish and Cancel fire, return without growing the form again.
		/// </summary>
		void RemoveUpdateProgress(object sender, EventArgs e)
		{
			mwUpdateView.SetStatus();

			if (updateProgress == null)
			{
				return;
			}

			if (!this.Controls.Contains(updateProgress))
			{
				return;
			}
			Controls.Remove(updateProgress);
			Height = Height + updateProgress.Height;
			try
			{
				updateProgress.Hide();
			}
			catch
			{
			}
			Refresh();
		}

		void AddUpdateProgress(object sender, EventArgs e)
		{
            try
            { 
			    updateProgress.Height = 10;
			    // The form shrinks by the bar height until RemoveUpdateProgress grows it back.
			    Height = Height - updateProgress.Height;
			    // Anchors the bar to the bottom of the shrunk client area: with a client height of
			    // 150 it spans rows 140 to 149, full width.
			    updateProgress.Bounds = new Rectangle(0, ClientRectangle.Height - updateProgress.Height, ClientRectangle.Width, updateProgress.Height);
			    updateProgress.Minimum = 0;
			    updateProgress.Maximum = updateMax;
			    updateProgress.Value = 0;
			    this.Controls.Add(updateProgress);
			    updateProgress.Show();
			    updateProgress.BringToFront();
			    Refresh();
            }
            catch (Exception exc)
            {
                MW.Core.Global.Log(this, exc, "AddUpdateProgress. Part 0");
            }
		}

		/// <summary>
		/// Creates one InputPanel on first read on MobileWindows and reuses it; elsewhere the
		/// getter returns null even after a set.
		/// </summary>
		public Microsoft.WindowsCE.Forms.InputPanel SIP 
		{
            get
            {
                if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.MobileWindows)
                {
                    if (sip == null)
                    {
                        sip = new Microsoft.WindowsCE.Forms.InputPanel();
                    }
                    return sip;
                }
                else
                {
                    return null;
                }
            }
			set
            {
                sip = value;
            }
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
            if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.Smartphone)
            {
                if (ScreenManager.GetCurrentScreenItem() != null)
                {
                    ScreenManager.GetCurrentScreenItem().GetControl().Focus();
                }
            }
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
            // Exceptions from saving or cleanup are swallowed so base.OnClosing still runs.
            try
            {
                MW.Core.Global.SaveSettings();
                ScreenManager.Clear();
                
                MW.Core.Global.updater.CleanUp();
            }
            catch
            {
            }
			base.OnClosing (e);
        }

		private bool InvokeRequired()
		{
			return !thread.Equals(Thread.CurrentThread);
		}
	}
}
