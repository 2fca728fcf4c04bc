/*
 * Shows the payments of one PaymentState as a list screen, with a button and a menu whose actions
 * depend on that state. The constructor records the state, and InitControl lays out the list, the
 * optional button and the icons, builds the menu, then calls RefreshItems to fill the list from
 * Global.Payments. Every action (pay, pay all, remove, clear, refresh status) first changes the
 * global payment store and then calls RefreshItems, which re-reads the state's collection, so the
 * list mirrors the store instead of being patched. Paying a single payment may detour through a
 * PIN input screen, with the chosen payment held in a field until input finishes.
 */
using MW.Core;
using System;
using System.Drawing;
using OpenNETCF.Drawing;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;

namespace MW.Controls
{
	public class mwPaysListView : Control, IScreenable
	{
		/// <summary>
		/// List control that draws the payments; each item's Tag holds the Payment it shows, set by
		/// RefreshItems.
		/// </summary>
		private mwPayList		paysView;
		/// <summary>
		/// State whose payments this screen lists; fixed at construction, it decides which button
		/// and menu items exist.
		/// </summary>
		private	PaymentState	viewmode;
		/// <summary>
		/// Last collection read from Global.Payments for viewmode; RefreshItems replaces it on
		/// every refresh.
		/// </summary>
		private	PaymentCollection	pays;

		// Menu
		private MenuItem miMenu = new MenuItem();
		private MenuItem miRefreshStatus;
		private MenuItem miClearList;
		private MenuItem miPay;
		private MenuItem miPayAll;
		private MenuItem miRemovePayments;
		private MenuItem miRemoveAllPayments;
		private MenuItem miDetail;

		// Payments
		PaymentCollection pc;

        /// <summary>
        /// Created only on non-Smartphone platforms, so it stays null on Smartphone and
        /// RefreshItems checks it before use.
        /// </summary>
        private Button butRefresh;

		public mwPaysListView(PaymentState viewmode) 
		{
			this.viewmode = viewmode;
			this.pays = Global.Payments.GetState(viewmode);

			this.InitControl();
		}

		private void InitControl()
		{
			// Context
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);

			// paysList

            this.paysView = new mwPayList();
            this.paysView.LineColor = Color.LightSteelBlue;
            this.paysView.BackColor = Color.Azure;
			this.Controls.Add(this.paysView);
			this.paysView.Bounds = this.Bounds;

            if (Device.Platform != Device.PlatformType.Smartphone)
            {
                // Offline screens get a pay button and Online screens a status refresh button; for
                // any other state the button keeps no text and no handler.
                butRefresh = new Button();
                switch(viewmode)
                {
                    case PaymentState.Offline: 
                        butRefresh.Text = "Оплатить";
                        butRefresh.Click += new EventHandler(OnPreparePay);
                        break;
                    case PaymentState.Online: 
                        butRefresh.Text = "Обновить";
                        butRefresh.Click += new EventHandler(OnRefreshStatus);
                        break;
                }

                Graphics gr = this.CreateGraphics();
                SizeF s = gr.MeasureString(butRefresh.Text, butRefresh.Font);
                gr.Dispose();
                // The button is sized to its text plus padding: text measuring 60 by 14 gives an
                // 85 by 24 button, centered horizontally and placed 10 pixels above the bottom
                // edge.
                butRefresh.Width = (int) s.Width + 25;
                butRefresh.Height = (int) s.Height + 10;
                this.Controls.Add(butRefresh);
                butRefresh.Location = new Point(ClientRectangle.Width / 2 - (butRefresh.Width / 2), ClientRectangle.Height - butRefresh.Height - 10);

                // The list is shrunk to end 10 pixels above the button so the two do not overlap.
                this.paysView.Bounds = new Rectangle(0,0, this.ClientRectangle.Width, butRefresh.Location.Y - 10);
            }

			// Событие при выборе платежа
			this.paysView.Activate += new EventHandler(this.OnPaymentActivate);

			// Init image list
			ImageList il = new ImageList();
			// Images are added in the order RefreshItems relies on: index 0 for Offline, 1 for
			// Processing, 2 for Successful, 3 for Unsuccessful.
			il.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.pause.gif")));
			il.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.refresh.gif")));
			il.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.apply.gif")));
			il.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.delete.gif")));
			this.paysView.ImageList = il;

			// Init menu
			this.InitMenu();

            // InitMenu must run before this call, because RefreshItems disables menu items only
            // when they already exist.
            this.RefreshItems();
		}

		/// <summary>
		/// Opens the detail screen for the selected item's Payment and does nothing without a
		/// selection; the list's Activate event and the "Подробнее..." menu item both lead here.
		/// </summary>
		private void OnDetail(object sender, EventArgs e)
		{
			if (this.paysView.SelectedIndex == -1) return;
			if (!paysView.Items.Contains(paysView.Items[paysView.SelectedIndex])) return;

			Payment p = (Payment)this.paysView.Items[this.paysView.SelectedIndex].Tag;
            ScreenManager.GoForward(new mwPayDetail(p));
		}
		private void OnPaymentActivate(object sender, EventArgs e)
		{
			this.OnDetail(sender, e);
		}

		/// <summary>
		/// Focus is passed on to the list so key navigation reaches the payments rather than the
		/// container.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			this.paysView.Focus();
		}

		/// <summary>
		/// Starts paying the selected payment on its own; nothing happens without a selection.
		/// </summary>
		private void OnPreparePay(object sender, EventArgs e)
		{
			// Если нет выбранных платежей, выходим
			if (this.paysView.SelectedIndex == -1) return;
			if (!paysView.Items.Contains(paysView.Items[paysView.SelectedIndex])) return;

			// Создаём коллекцию платежей
			Payment p = (Payment)this.paysView.Items[this.paysView.SelectedIndex].Tag;
			// The single payment is kept in the pc field because, when a PIN is needed, OnPay runs
			// later from the PIN screen's Finish event and must still find it there.
			this.pc = new PaymentCollection();
			this.pc.Add(p);

			this.CheckPin();
		}

		/// <summary>
		/// For the pay system with ID "1003" a numeric PIN screen is shown and payment continues in
		/// OnFinishInputPin; for any other pay system OnPay runs at once.
		/// </summary>
		private void CheckPin()
		{
			// Если нужно вводить PIN, запрашиваем
			if (Global.PaySystems.Current.ID == "1003")
			{
				mwSingleInput ssi = new mwSingleInput("Введите PIN", Device.InputMode.Numbers);
				ssi.Finish += new EventHandler(this.OnFinishInputPin);
				ScreenManager.GoForward(ssi);
				return;
			}

			this.OnPay(this, EventArgs.Empty);
		}
		private void OnFinishInputPin(object sender, EventArgs e)
		{
			// The entered PIN is stored on the current pay system before OnPay submits pc.
			Global.PaySystems.Current.TPin = ((mwSingleInput)sender).Value;
			this.OnPay(sender, e);
		}

		/// <summary>
		/// Submits the payments gathered in pc to the global store, then rebuilds the list.
		/// </summary>
		private void OnPay(object sender, EventArgs e)
		{
			Global.Payments.AddPayments(this.pc);
            this.RefreshItems();
		}
		/// <summary>
		/// Hands the whole current collection to its AddPayments; unlike the single-payment path,
		/// this does not go through CheckPin.
		/// </summary>
		private void OnPayAll(object sender, EventArgs e)
		{
			this.pays.AddPayments();
            this.RefreshItems();
		}

		private void OnRemovePayment(object sender, EventArgs e)
		{
            if (this.paysView.SelectedIndex == -1) return;
            if (!paysView.Items.Contains(paysView.Items[paysView.SelectedIndex])) return;

			Payment p = (Payment)this.paysView.Items[this.paysView.SelectedIndex].Tag;

			// Removes the payment from the global store; RefreshItems then re-reads the state's
			// collection, so the item disappears.
			Global.Payments.Remove(p);
            this.RefreshItems();
		}

		/// <summary>
		/// Removes each payment of the current snapshot from the global store one by one, then
		/// empties the snapshot itself before RefreshItems re-reads.
		/// </summary>
		private void OnRemoveAllPayments(object sender, EventArgs e)
		{
			for (int i=0; i<this.pays.Count; i++)
			{
				Global.Payments.Remove(this.pays[i]);
			}
			this.pays.Clear();
            this.RefreshItems();
		}

		private void OnRefreshStatus(object sender, EventArgs e)
		{
            // Counts Processing payments across the whole store, not only this screen's state;
            // when there are none, a message is shown and no status refresh is made.
            int count = Global.Payments.GetState(PaymentState.Processing).Count;
            if (count == 0)
            {
                ScreenManager.ShowMessageBox("Все статусы платежей уже обновлены", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }
			Global.Payments.RefreshStatus();
            this.RefreshItems();
		}

        /// <summary>
        /// Rebuilds the list from scratch: clears it, re-reads the collection for viewmode and adds
        /// items from the last payment to the first, so payments A, B, C show as C, B, A.
        /// </summary>
        private void RefreshItems()
        {
            this.paysView.Items.Clear();
            this.paysView.RefreshItems();
            this.pays = Global.Payments.GetState(this.viewmode);
            for (int i=this.pays.Count-1; i>=0; i--)
			{
				PaymentItem pi = new PaymentItem();
				pi.Tag = this.pays[i];
				// The masked account is shown, not the raw one.
				pi.Text = this.pays[i].AccountMasked;
				// Иконка
				switch(this.pays[i].State)
				{
					case PaymentState.Offline:		pi.ImageIndex = 0; break;
					case PaymentState.Processing:	pi.ImageIndex = 1; break;
					case PaymentState.Successful:	pi.ImageIndex = 2; break;
					case PaymentState.Unsuccessful:	pi.ImageIndex = 3; break;

				}
				this.paysView.AddItem(pi);
			}

			// Если нет платежей, отключаем операции
			if (this.pays.Count == 0)
			{
				// With no payments, every action and the button that exist are disabled, and no
				// item is selected.
				if (this.miRefreshStatus != null) this.miRefreshStatus.Enabled = false;
				if (this.miClearList != null) this.miClearList.Enabled = false;
				if (this.miPay != null) this.miPay.Enabled = false;
				if (this.miPayAll != null) this.miPayAll.Enabled = false;
				if (this.miRemovePayments != null) this.miRemovePayments.Enabled = false;
				if (this.miRemoveAllPayments != null) this.miRemoveAllPayments.Enabled = false;
				if (this.miDetail != null) this.miDetail.Enabled = false;
                if (this.butRefresh != null) this.butRefresh.Enabled = false;
				return;
			}

			// Otherwise the first row, which is the collection's last payment, is selected so Pay
			// and Detail have a target.
			paysView.SelectedIndex = 0;
        }
        
        #region Init mainmenu
		/// <summary>
		/// Fills the miMenu submenu for viewmode: Online gets refresh and clear list, Offline gets
		/// pay, pay all, remove and remove all, and every state ends with a separator and the
		/// detail item. Items with text "-" show as separators, and the fields of items not built
		/// here stay null.
		/// </summary>
		private void InitMenu()
		{
			switch (this.viewmode)
			{
                case PaymentState.Online :
                    //<-- Обновить статус
                    this.miRefreshStatus = new MenuItem();
                    this.miRefreshStatus.Text = "Обновить";
                    this.miRefreshStatus.Click += new EventHandler(OnRefreshStatus);
                    this.miMenu.MenuItems.Add(this.miRefreshStatus);
			
                    // ---
                    MenuItem m1 = new  MenuItem();
                    m1.Text = "-";
                    this.miMenu.MenuItems.Add(m1);

                    //<-- Удалить всё из списка
                    this.miClearList = new MenuItem();
                    this.miClearList.Text = "Очистить список";
                    this.miClearList.Click += new EventHandler(OnRemoveAllPayments);
                    this.miMenu.MenuItems.Add(this.miClearList);

                    break;
				
                case PaymentState.Offline :
					//<-- Провести платёж
					this.miPay = new MenuItem();
					this.miPay.Text = "Оплатить";
					this.miPay.Click += new EventHandler(OnPreparePay);
					this.miMenu.MenuItems.Add(this.miPay);
			
					//<-- Провести всю очередь
					this.miPayAll = new MenuItem();
					this.miPayAll.Text = "Провести всю очередь";
					this.miPayAll.Click += new EventHandler(OnPayAll);
					this.miMenu.MenuItems.Add(this.miPayAll);

					// ---
					MenuItem m2 = new MenuItem();
					m2.Text = "-";
					this.miMenu.MenuItems.Add(m2);
			
					//<-- Удалить из очереди
					this.miRemovePayments = new MenuItem();
					this.miRemovePayments.Text = "Удалить из очереди";
					this.miRemovePayments.Click += new EventHandler(OnRemovePayment);
					this.miMenu.MenuItems.Add(this.miRemovePayments);

					//<-- Удалить всё из очереди
					this.miRemoveAllPayments = new MenuItem();
					this.miRemoveAllPayments.Text = "Удалить всё из очереди";
					this.miRemoveAllPayments.Click += new EventHandler(OnRemoveAllPayments);
					this.miMenu.MenuItems.Add(this.miRemoveAllPayments);
					break;
			}

			// ---
			MenuItem m3 = new MenuItem();
			m3.Text = "-";
			this.miMenu.MenuItems.Add(m3);
			
			//<-- Детализация
			this.miDetail = new MenuItem();
			this.miDetail.Text = "Подробнее...";
			this.miDetail.Click += new EventHandler(OnDetail);
			this.miMenu.MenuItems.Add(this.miDetail);
		}

		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		#endregion

		private void OnPaint(object sender, PaintEventArgs e)
		{
			base.OnPaint (e);
			e.Graphics.DrawLine(new Pen(Color.Navy), 0, paysView.Bottom, paysView.Width, paysView.Bottom);
		}
		
		#region IScreenable Members

		public Control GetControl()
		{
			return this;
		}

		/// <summary>
		/// Builds a new soft-key menu on each call: "Назад" returns to the previous screen, and
		/// "Меню" opens the miMenu submenu built by InitMenu.
		/// </summary>
		public MainMenu InitMainMenu()
		{
			MainMenu mm = new MainMenu();

			MenuItem miBack = new MenuItem();
            miBack.Text = "Назад";
			miBack.Click += new EventHandler(OnBack);
			mm.MenuItems.Add(miBack);

            miMenu.Text = "Меню";
			mm.MenuItems.Add(miMenu);

			return mm;
		}
        #endregion
    }
}
