/*
 * Shows transport settings and traffic counters on a scrolling panel. The two check boxes write
 * straight into the global payment settings on every change, and those settings are saved only
 * when the user goes back. The sent and received byte totals are read once when the view is built
 * and refreshed only after clearing; clearing is a button on non-Smartphone devices and a menu
 * item on Smartphone, both calling OnClearCounters.
 */
using System;
using System.Windows.Forms;

namespace MW.Controls
{
    public class mwTransportView : Control, IScreenable
    {
        AutoScrollPanel panel;

        CheckBox cbUseSMS;
        CheckBox cbAddToQueue;
        Button buttClearCounters;
        Label lSendedBytes;
        Label lReceivedBytes;

        public mwTransportView()
        {
            InitControl();
        }

        private void InitControl()
        {
            Bounds = new System.Drawing.Rectangle(0, 0,
                ScreenManager.MainForm.Width,
                ScreenManager.MainForm.Height);

            panel = new AutoScrollPanel();
            panel.Parent = this;
            // The panel follows the view's size.
            panel.ResizeToParent = true;
            panel.contents.Height = 10;

            cbAddToQueue = new CheckBox();
            cbAddToQueue.Text = "Добавлять платежи в очередь";
            cbAddToQueue.Font = MW.Core.Global.DefFont;
            cbAddToQueue.ThreeState = false;
            // Checked is set before the handler is attached, so loading the stored value does not
            // write it back.
            cbAddToQueue.Checked = MW.Core.Global.Payments.AddToQueue;
            cbAddToQueue.CheckStateChanged += new EventHandler(OnAddToQueueCheckStateChanged);
            panel.Add(cbAddToQueue);

            cbUseSMS = new CheckBox();
            cbUseSMS.Text = "Отправлять платежи по SMS";
            cbUseSMS.Font = MW.Core.Global.DefFont;
            cbUseSMS.ThreeState = false;
            // Disabled on devices that cannot send SMS, but it still shows the stored BySMS flag.
            cbUseSMS.Enabled = MW.Core.Device.IsSMSSender;
            cbUseSMS.Checked = MW.Core.Global.Payments.BySMS;
            cbUseSMS.CheckStateChanged += new EventHandler(OnUseSMSCheckStateChanged);
            panel.Add(cbUseSMS);
            panel.contents.Height += 5;

            Label label = new Label();
            label.Text = "Трафик:";
            label.Font = MW.Core.Global.DefFontB;
            panel.Add(label);

            lSendedBytes = new Label();
            // The totals are snapshots; later traffic does not update these labels while the view
            // is open.
            lSendedBytes.Text = "Отправлено "+ 
                MW.Core.Net.Network.OverallSendedBytes.ToString() +
                " байт";
            lSendedBytes.Font = MW.Core.Global.DefFont;
            panel.Add(lSendedBytes);

            lReceivedBytes = new Label();
            lReceivedBytes.Text = "Принято " +
                MW.Core.Net.Network.OverallReceivedBytes +
                " байт";
            lReceivedBytes.Font = MW.Core.Global.DefFont;
            panel.Add(lReceivedBytes);

            // Smartphone gets the same action as a menu item in InitMainMenu instead of a button.
            if (MW.Core.Device.Platform != MW.Core.Device.PlatformType.Smartphone)
            {
                buttClearCounters = new Button();
                buttClearCounters.Text = "Обнулить счётчик";
                buttClearCounters.Click += new EventHandler(OnClearCounters);
                panel.Add(buttClearCounters);
            }

            Controls.Add(panel);
        }

        /// <summary>
        /// Zeroes both global counters, rebuilds the label texts from them so they read 0, and
        /// repaints.
        /// </summary>
        private void OnClearCounters(object sender, EventArgs e)
        {
            MW.Core.Net.Network.OverallReceivedBytes = 0;
            MW.Core.Net.Network.OverallSendedBytes = 0;

            lSendedBytes.Text = "Отправлено " +
                MW.Core.Net.Network.OverallSendedBytes.ToString() +
                " байт";
            lReceivedBytes.Text = "Принято " +
                MW.Core.Net.Network.OverallReceivedBytes +
                " байт";

            Invalidate();
        }

        /// <summary>
        /// Takes effect at once in Global.Payments; it is persisted later by OnBack.
        /// </summary>
        private void OnUseSMSCheckStateChanged(object sender, EventArgs e)
        {
            MW.Core.Global.Payments.BySMS = cbUseSMS.Checked;
        }

        private void OnAddToQueueCheckStateChanged(object sender, EventArgs e)
        {
            MW.Core.Global.Payments.AddToQueue = cbAddToQueue.Checked;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Focus goes to the first check box.
            cbAddToQueue.Focus();
        }

        #region general methods
        private void OnBack(object sender, EventArgs e)
        {
            // Saves the payment flags changed on this screen before leaving it.
            MW.Core.Global.Payments.Save();
            ScreenManager.GoBack();
        }

        #endregion

        #region IScreenable Members

        public Control GetControl()
        {
            return this;
        }

        public MainMenu InitMainMenu()
        {
            MainMenu mainMenu = new MainMenu();
            MenuItem mi = new MenuItem();

            mi.Text = "Назад";
            mi.Click += new EventHandler(OnBack);
            mainMenu.MenuItems.Add(mi);

            // On Smartphone the second soft key opens a submenu holding the counter reset.
            if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.Smartphone)
            {
                MenuItem miMenu = new MenuItem();
                miMenu.Text = "Меню";

                MenuItem miClearCounters = new MenuItem();
                miClearCounters.Text = "Обнулить счётчики";
                miClearCounters.Click += new EventHandler(OnClearCounters);
                miMenu.MenuItems.Add(miClearCounters);

                mainMenu.MenuItems.Add(miMenu);
            }

            return mainMenu;
        }
        #endregion
    }
}
