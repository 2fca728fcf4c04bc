/*
 * Shows an update settings screen built on AutoScrollPanel and shown through ScreenManager. A
 * check box writes its state to Network.autoUpdate, and a Pocket PC button, or on Smartphone a
 * menu item added in InitMainMenu, starts or cancels an update through Global.updater. The button
 * and menu item are static so that static SetStatus, reached also through SetNetworkStatus, can
 * relabel them with the update-now or stop text according to updater.isWorking.
 * ScreenManager.MainForm must already be set before construction, because the view sizes itself to
 * that form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MW.Core;
using MW.Core.Net;
using System.Threading;

namespace MW.Controls
{
    public class mwUpdateView : AutoScrollPanel, IScreenable
    {
        /// <summary>
        /// Static and shared by all instances; InitMainMenu attaches it to each newly built menu.
        /// </summary>
        public static MenuItem miUpDate = new MenuItem();
        
        public const string MSG_UPDATENOW = "Обновить сейчас";
        public const string MSG_STOP = "Остановить";

        private AutoScrollPanel panel;

        /// <summary>
        /// Static; it stays null unless a Pocket PC instance was constructed, which SetStatus
        /// checks.
        /// </summary>
        public static Button bAutoUpdate;

        private CheckBox cbStartup;

        /// <summary>
        /// Holds the thread that constructs the view, which InvokeRequired compares against.
        /// </summary>
        private Thread thread = Thread.CurrentThread;

        private int overallBytes = 0;

        public mwUpdateView():base()
        {
            InitControl();
        }

        private void InitControl()
        {
            // Fills the whole main form, so ScreenManager.Init must have run.
            Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);

            cbStartup = new CheckBox();
            cbStartup.Text = "Проверять обновление при старте";
            cbStartup.ThreeState = false;
            cbStartup.Checked = Network.autoUpdate;
            cbStartup.CheckStateChanged += new EventHandler(OnCheckStateChanged);
            cbStartup.Parent = this;
            // Add places the check box below earlier content and stretches it to the content
            // width.
            this.Add(cbStartup);
            
            if (Device.Platform == Device.PlatformType.PocketPC)
            {
                // Добавляем возможность обновления по требованию
                bAutoUpdate = new Button();
                bAutoUpdate.Click += new EventHandler(OnUpDateClick);
                bAutoUpdate.Parent = this;
                this.Add(bAutoUpdate);

                // The button is created without text, so its label is set right away from the
                // updater state.
                SetStatus();
            }

            Controls.Add(panel);
        }


        private void updater_Finish(object sender, EventArgs e)
        {
            SetStatus();
        }

        private void OnCheckStateChanged(object sender, EventArgs e)
        {
            Network.autoUpdate = cbStartup.Checked;
        }

        private void OnBackClick(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }

        private void OnUpDateClick(object sender, EventArgs e)
        {
            // Acts as a toggle: while an update runs the click cancels it, otherwise it starts
            // one, and the label is switched to the opposite action first.
            if (Global.updater.isWorking)
            {
                Global.updater.CancelDownload();
                if (Device.Platform == Device.PlatformType.PocketPC)
                    bAutoUpdate.Text = MSG_UPDATENOW;
                else
                    miUpDate.Text = MSG_UPDATENOW;
            }
            else
            {
                if (Device.Platform == Device.PlatformType.PocketPC)
                    bAutoUpdate.Text = MSG_STOP;
                else
                    miUpDate.Text = MSG_STOP;
                Global.UpdateApplication(false);
            }
        }

        public static void SetStatus()
        {
            // When the platform is not Pocket PC, or no button has been created yet, the shared
            // menu item is relabeled instead.
            if ((Device.Platform == Device.PlatformType.PocketPC) && (bAutoUpdate != null))
            {
                if (!Global.updater.isWorking)
                    bAutoUpdate.Text = MSG_UPDATENOW;
                else
                    bAutoUpdate.Text = MSG_STOP;
            }
            else
            {
                if (!Global.updater.isWorking)
                    miUpDate.Text = MSG_UPDATENOW;
                else
                    miUpDate.Text = MSG_STOP;
            }
        }

        private void OnUpDatePopup(object sender, EventArgs e)
        {
            if (!Global.updater.isWorking)
                miUpDate.Text = MSG_UPDATENOW;
            else
                miUpDate.Text = MSG_STOP;
        }

        private void OnCheckUpdateClick(object sender, EventArgs e)
        {
            Global.UpdateApplication(false);
        }

        private bool InvokeRequired()
        {
            // True when called from any thread other than the one that constructed the view.
            return !thread.Equals(Thread.CurrentThread);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Whenever the view gets focus, focus is passed on to the check box.
            cbStartup.Focus();
        }

        public static void SetNetworkStatus()
        {
            SetStatus();
        }

        #region IScreenable Members

        public Control GetControl()
        {
            return this;
        }

        public MainMenu InitMainMenu()
        {
            MainMenu m = new MainMenu();

            MenuItem miBack = new MenuItem();
            miBack.Text = "Назад";
            miBack.Click += new EventHandler(OnBackClick);
            m.MenuItems.Add(miBack);

            if (Device.Platform == Device.PlatformType.Smartphone)
            {
                MenuItem miMenu = new MenuItem();
                miMenu.Text = "Меню";
                m.MenuItems.Add(miMenu);

                if (!Global.updater.isWorking)
                    miUpDate.Text = MSG_UPDATENOW;
                else
                    miUpDate.Text = MSG_STOP;
                // Removing before adding leaves one handler from this instance on each event,
                // since the static item passes through InitMainMenu every time the screen is
                // shown.
                miUpDate.Click -= new EventHandler(OnUpDateClick);
                miUpDate.Click += new EventHandler(OnUpDateClick);
                miUpDate.Popup -= new EventHandler(OnUpDatePopup);
                miUpDate.Popup += new EventHandler(OnUpDatePopup);
                miMenu.MenuItems.Add(miUpDate);
            }

            return m;
        }

        #endregion
    }
}
