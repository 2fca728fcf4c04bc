/*
 * Shows the address book's entries as a two-column list of title and account, and routes the
 * chosen entry to a payment, detail or removal action. RefreshList rebuilds the ListView and the
 * ArrayList alList together, so a focused row's Index picks the matching AddressBookItem in
 * alList, and every handler relies on that match. miPay, miRemove and miDetail are fields because
 * RefreshList enables or disables them while InitMainMenu places them in the menu. Removing and
 * reloading pass a callback to the address book, and both callbacks end in RefreshList.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using MW.Core;

namespace MW.Controls
{
    public class mwAddressBookView : System.Windows.Forms.Control, IScreenable
    {
        private System.Windows.Forms.ListView lvItems;

        private MW.Core.AddressBook addressBook;

        /// <summary>
        /// Holds the AddressBookItem behind each ListView row in the same order, so alList[i] is
        /// the item shown in row i.
        /// </summary>
        private ArrayList alList = new ArrayList();

        private MenuItem miRemove = new MenuItem();
        private MenuItem miPay = new MenuItem();
        private MenuItem miDetail = new MenuItem();

        /// <summary>
        /// Kept as a field so that OnFinishInputPin can read the entered value after the input
        /// screen finishes.
        /// </summary>
        mwSingleInput inputPin;

        public mwAddressBookView()
        {
            addressBook = Global.AddressBook;

            // InitControl must run before RefreshList, which fills lvItems and toggles the menu
            // items that InitControl wires up.
            InitControl();

            RefreshList();
        }

        public mwAddressBookView(AddressBook addressbook)
        {
            addressBook = addressbook;

            InitControl();

            RefreshList();
        }

        #region Init

        private void InitControl()
        {
            // Sized to the whole main form; OnPaint repeats this so the view and its list follow
            // later size changes of the form.
            this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width - 0, ScreenManager.MainForm.Height - 0);

            lvItems = new System.Windows.Forms.ListView();
            Utils.SetGradient(lvItems);
            lvItems.Bounds = this.Bounds;
            lvItems.Parent = this;
            // With one-click activation, a single tap on a row raises ItemActivate, which opens
            // the payment screen for that entry.
            lvItems.Activation = System.Windows.Forms.ItemActivation.OneClick;
            lvItems.Font = MW.Core.Global.DefFont;
            lvItems.FullRowSelect = true;
            lvItems.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            lvItems.ItemActivate += new System.EventHandler(this.OnItemActivate);
            lvItems.View = System.Windows.Forms.View.Details;
            System.Windows.Forms.ColumnHeader headTitle;
            headTitle = new System.Windows.Forms.ColumnHeader();
            headTitle.Text = "Название";
            lvItems.Columns.Add(headTitle);
            System.Windows.Forms.ColumnHeader headAccount;
            headAccount = new System.Windows.Forms.ColumnHeader();
            headAccount.Text = "Номер счета";
            lvItems.Columns.Add(headAccount);

            this.Controls.Add(lvItems);

            this.miRemove = new MenuItem();
            this.miRemove.Text = "Удалить";
            this.miRemove.Click += new System.EventHandler(this.OnRemove);
            // Paying goes through CheckPin, which may ask for a PIN before the payment is made.
            this.miPay.Click += new System.EventHandler(this.CheckPin);
            this.miDetail.Click += new System.EventHandler(this.OnDetail);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width - 0, ScreenManager.MainForm.Height - 0);
            lvItems.Bounds = this.Bounds;
        }

        private void RefreshList()
        {
            // Both collections are cleared together so that row indexes and alList indexes stay
            // aligned.
            lvItems.Items.Clear();

            alList.Clear();
            string[] buf;

            foreach (MW.Core.AddressBookItem item in addressBook.Items)
            {
                buf = new string[] { item.Title, item.Account };

                ListViewItem itemList = new ListViewItem(buf);
                lvItems.Items.Add(itemList);

                alList.Add(item);
            }

            // With no entries, the actions that need a selected entry are disabled, and width -2
            // sizes each column to its header text because there is no content to fit.
            if (alList.Count == 0)
            {
                miRemove.Enabled = false;
                miPay.Enabled = false;
                miDetail.Enabled = false;

                foreach (ColumnHeader h in lvItems.Columns)
                    h.Width = -2;
            }
            else
            {
                miRemove.Enabled = true;
                miPay.Enabled = true;
                miDetail.Enabled = true;

                // The first row is focused and selected so the menu actions have a target without
                // the user picking one; width -1 fits each column to its longest cell.
                lvItems.Items[0].Focused = true;
                lvItems.Items[0].Selected = true;

                foreach (ColumnHeader h in lvItems.Columns)
                    h.Width = -1;
            }

            lvItems.Focus();
        }

        #endregion Init

        #region Events

        private void OnItemActivate(object sender, EventArgs e)
        {
            if (lvItems.FocusedItem == null)
                return;

            // Example: tapping the third row gives FocusedItem.Index 2, so alList[2] is turned
            // into a payment and its payment screen is pushed.
            AddressBookItem bookItem = (AddressBookItem)alList[lvItems.FocusedItem.Index];

            ScreenManager.GoForward(new mwPayPaymentView(bookItem.ToPayment()));
        }

        private void OnRemove(object sender, EventArgs e)
        {
            if (lvItems.FocusedItem == null)
                return;

            AddressBookItem addressBookItem = (AddressBookItem)alList[lvItems.FocusedItem.Index];
            // The list is not changed here; OnFinishRemove rebuilds it from the address book when
            // the removal calls back.
            addressBook.Items.Remove(addressBookItem, OnFinishRemove);

            this.miRemove = new MenuItem();
            this.miRemove.Text = "Удалить";
            this.miRemove.Click += new System.EventHandler(this.OnRemove);
        }

        private void OnFinishRemove(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void CheckPin(object sender, EventArgs e)
        {
            if (lvItems.FocusedItem == null)
                return;

            // Only when the current pay system's ID is "1003" is a PIN asked for first, and the
            // payment is then made from OnFinishInputPin; any other pay system pays at once.
            if (MW.Core.Global.PaySystems.Current.ID == "1003")
            {
                inputPin = new mwSingleInput("Введите PIN", MW.Core.Device.InputMode.Numbers);
                inputPin.Finish += new EventHandler(this.OnFinishInputPin);
                ScreenManager.GoForward(inputPin);
            }
            else
                this.OnPay(sender, e);
        }

        private void OnFinishInputPin(object sender, EventArgs e)
        {
            // The PIN is stored on the current pay system before OnPay builds the payment.
            Global.PaySystems.Current.TPin = inputPin.Value;
            OnPay(sender, e);
        }

        private void OnPay(object sender, EventArgs e)
        {
            AddressBookItem addressBookItem = (AddressBookItem)alList[lvItems.FocusedItem.Index];

            // Uses the row focused when the action began; the entry becomes a new payment in the
            // Offline state, which is added to Global.Payments before AddPayments is called.
            Payment payment = addressBookItem.ToPayment();
            payment.State = PaymentState.Offline;

            Global.Payments.Add(payment);
            Global.Payments.AddPayments();
        }

        private void OnDetail(object sender, EventArgs e)
        {
            if (lvItems.FocusedItem == null)
                return;

            AddressBookItem addressBookItem = (AddressBookItem)alList[lvItems.FocusedItem.Index];

            ScreenManager.GoForward(new mwPayDetail(addressBookItem.ToPayment()));
        }

        private void OnGetList(object sender, EventArgs e)
        {
            // The view is emptied at once and filled again in OnFinishGetList when GetItems calls
            // back.
            alList.Clear();
            lvItems.Items.Clear();
            addressBook.Items.GetItems(OnFinishGetList);
        }

        private void OnFinishGetList(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void OnBack(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }

        #endregion Events

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Passes focus on to the list so that keys reach its rows directly.
            lvItems.Focus();
        }


        #region IScreenable

        /// <summary>
        /// Pay, Remove, Detail and Refresh are on the menu.
        /// </summary>
        public MainMenu InitMainMenu()
        {
            MainMenu mainmenu = new MainMenu();

            MenuItem miBack = new MenuItem();
            miBack.Text = "Назад";
            miBack.Click += new EventHandler(this.OnBack);
            mainmenu.MenuItems.Add(miBack);

            MenuItem miMenu = new MenuItem();
            miMenu.Text = "Меню";
            mainmenu.MenuItems.Add(miMenu);

            // Only captions are set here; the Click handlers and enabled state of these shared
            // items come from InitControl and RefreshList.
            miPay.Text = "Оплатить";
            miMenu.MenuItems.Add(miPay);

            miRemove.Text = "Удалить";
            miMenu.MenuItems.Add(miRemove);

            miDetail.Text = "Подробнее...";
            miMenu.MenuItems.Add(miDetail);

            MenuItem miLineD = new MenuItem();
            miLineD.Text = "-";
            miMenu.MenuItems.Add(miLineD);

            MenuItem miGetList = new MenuItem();
            miGetList.Text = "Обновить список";
            miGetList.Click += new EventHandler(this.OnGetList);
            miMenu.MenuItems.Add(miGetList);

            return mainmenu;
        }

        public Control GetControl()
        {
            return this;
        }

        #endregion IScreenable
    }
}
