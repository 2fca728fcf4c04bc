/*
 * Shows the form for one payment and takes it to sending, queueing or saving as a favourite. The
 * base view builds the fields; this class adds a provider header, validates with CheckValid and
 * reads the edited payment back with GetPaymentBase. Sending runs OnPreparePay, then CheckPin,
 * then an optional PIN screen, then OnPay. OnPay subscribes to the network's Finish and Cancel
 * events before handing the payment to Global.Payments. OnFinish removes those subscriptions
 * again, and both the finish and cancel paths clear mwProvidersView.si and return to the home
 * screen.
 */
#region Using

using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.WindowsCE.Forms;

using MW.Core;
using MW.Controls;

#endregion

namespace MW.Controls
{
	public class mwPayPaymentView: mwPayBaseView, IScreenable
	{
		#region Controls

		/// <summary>
		/// Replaced by the edited copy from GetPaymentBase before queueing, paying or saving, so
		/// later handlers see the user's values.
		/// </summary>
		private Payment                           payment;
		private Provider                         provider;

		private Graphics                             graph;
		private SizeF                                 size;

		private mwSingleInput                        input;
		private mwSingleInput         inputAddrBookItemTitle;

		#endregion

		#region Constructors

		public mwPayPaymentView(Payment payment) : base(payment)
		{
			
			provider = payment.Provider;
			this.payment = payment; 
		}

		#endregion
		
		#region Drawing

		public override void DrawHeader(MW.Core.PaymentBase p)
		{
			// A Graphics object is needed only to measure text, and it is disposed once both
			// labels are sized.
			graph                          = CreateGraphics();

			Label lblPrvTitle              = new Label();
			lblPrvTitle.Text               = "Провайдер: ";
			lblPrvTitle.Font               = Global.DefFontB;
			lblPrvTitle.ForeColor          = ParamColor;
			size                           = graph.MeasureString(lblPrvTitle.Text, lblPrvTitle.Font);
			// Each width is the measured text width truncated to int plus padding; a title
			// measuring 61.7 pixels gets 61 + 5 = 66.
			lblPrvTitle.Width              = (int)size.Width + 5;
			lblPrvTitle.Height             = (int)size.Height + 3;

			Label lblPrv                   = new Label();
			lblPrv.Text                    = p.Provider.Name;
			lblPrv.Font                    = Global.DefFont;
			lblPrv.ForeColor               = ValueColor;
			size                           = graph.MeasureString(lblPrv.Text, lblPrv.Font);
			lblPrv.Width                   = (int)size.Width + 5;
			lblPrv.Height                  = (int)size.Height + 2;
			lblPrv.TextAlign = ContentAlignment.TopCenter;
			// The value label starts where the title ends, on the same row.
			lblPrv.Location = new Point(lblPrvTitle.Right, lblPrvTitle.Location.Y);

			// The container is as wide as the value label's right edge and as tall as that label,
			// and it is added to the view as one row.
			Control cPrvTitle              = new Control();
			cPrvTitle.Bounds               = new Rectangle(
				0, 
				0, 
				lblPrv.Right, 
				lblPrv.Height);
			cPrvTitle.Controls.Add(lblPrvTitle);
			cPrvTitle.Controls.Add(lblPrv);
			graph.Dispose();
			// Focus that lands on the header is passed to the account field, so the header is
			// never a stop when moving through the form.
			cPrvTitle.GotFocus            += new EventHandler(cPrvTitle_GotFocus);

			this.Add(cPrvTitle);
		}

		private void cPrvTitle_GotFocus(object sender, EventArgs e)
		{
			tbAcc.Focus();
		}

		#endregion

		#region Data Validate

		public virtual void OnPreparePay(object sender, EventArgs e)
		{
			// Invalid input stops here; CheckValid lives in the base view.
			if (!CheckValid())
				return;

			payment = (Payment)GetPaymentBase();

			// In queue mode the payment is stored, the user is told, and the screen closes without
			// asking for a PIN or sending.
			if (Global.Payments.AddToQueue)
			{
				Global.Payments.Add(payment);
				
				ScreenManager.ShowMessageBox(
					"Платёж " + 
					payment.AccountMasked + 
					" добавлен в очередь", 
					"", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Information, 
					MessageBoxDefaultButton.Button1);
			
				OnBack(null, EventArgs.Empty);
				return;
			}

			CheckPin();
		}

		private void OnPay(object sender, EventArgs e)
		{
			// Handlers are attached before AddPayments starts the send, so its completion or
			// cancellation reaches this view.
			Global.Payments.Network.Finish     += new EventHandler(OnFinish);
			Global.Payments.Network.Cancel     += new EventHandler(OnCancel);

			Global.Payments.Add(payment);
			Global.Payments.AddPayments();

			// When sending by SMS the handlers are removed at once and the screen closes without
			// waiting for Finish or Cancel.
			if (Global.Payments.BySMS)
			{
				Global.Payments.Network.Finish     -= new EventHandler(OnFinish);
				Global.Payments.Network.Cancel     -= new EventHandler(OnCancel);
				OnBack(sender, e);
			}
		}

		private void CheckPin()
		{
			// Only the pay system with this ID asks for a PIN first; any other system pays at
			// once.
			if (Global.PaySystems.Current.ID == "1003")
			{
				input                       = new mwSingleInput("Введите PIN", Device.InputMode.Numbers);
				input.Finish               += new EventHandler(OnFinishInputPin);
				ScreenManager.GoForward(input);
			}
			else
			{
				OnPay(this, EventArgs.Empty);
			}
		}

		private void OnFinishInputPin(object sender, EventArgs e)
		{
			// The entered PIN is stored on the current pay system before paying.
			Global.PaySystems.Current.TPin = input.Value;
			OnPay(this, e);
		}
	
		#endregion

		#region On...

		public virtual void OnAddToAddrBook(object sender, EventArgs e)
		{
			inputAddrBookItemTitle           = new mwSingleInput("Введите название избранного платежа", Device.InputMode.Text);
			inputAddrBookItemTitle.Finish   += new EventHandler(OnFinishInputAddrBookItemTitle);
			ScreenManager.GoForward(inputAddrBookItemTitle, true);
		}

		private void OnFinishInputAddrBookItemTitle(object sender, EventArgs e)
		{
			// Validation runs after the title is entered, so an invalid form discards the title.
			if (!CheckValid())
				return;
			
			payment                     	= (Payment)GetPaymentBase();

			AddressBookItem ai              = new AddressBookItem();
			ai.Title                        = inputAddrBookItemTitle.Value;
			ai.ProviderID                   = payment.ProviderID;
			ai.Account                      = payment.Account;
			ai.ClientAmount                 = payment.ClientAmount;
			ai.Comment                      = payment.Comment;
			// The same FieldItem objects are added to the favourite's own field list.
			foreach (FieldItem fi in payment.Fields)
			{
				ai.Fields.Add(fi);
			}

			// Saving is asynchronous; OnFinishAddItem reports success.
			Global.AddressBook.Items.Add(ai, new EventHandler(OnFinishAddItem));
		}

		private void OnFinishAddItem(object sender, EventArgs e)
		{
			ScreenManager.ShowMessageBox(
				"Платёж " + 
				payment.Account + 
				" добавлен в избранные", 
				"", 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Information, 
				MessageBoxDefaultButton.Button1); 

			ScreenManager.GetCurrentScreenItem().GetControl().Focus();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			// A cancelled send replaces the payments network object with a new one before leaving.
			Global.Payments.net = new MW.Core.Net.Network();
			OnBack(sender, e);
		}

		private void OnFinish(object sender, EventArgs e)
		{
			// Removing the handlers keeps them from piling up on the shared network object across
			// payments.
			Global.Payments.Network.Finish -= new EventHandler(OnFinish);
			Global.Payments.Network.Cancel -= new EventHandler(OnCancel);

			// After a payment, a changed configuration ID leads to an offer to download the new
			// provider list.
			if (Global.User.ConfigIDChanged)
			{
				DialogResult dr;
				dr = ScreenManager.ShowMessageBox(
					"Доступен новый список провайдеров, скачать его сейчас?", 
					"", 
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Information, 
					MessageBoxDefaultButton.Button1);

				if (dr == DialogResult.Yes)
				{
					Global.ProviderTree.GetProviders();
				}
			}
			OnBack(sender, e);
		}

		public virtual void OnBack(object sender, EventArgs e)
		{
			// Both exits clear mwProvidersView.si; OnBack returns to the home screen, while
			// OnGoPrev goes back one screen.
			mwProvidersView.si = null;
			ScreenManager.GoHome();
		}

		public virtual void OnGoPrev(object sender, EventArgs e)
		{
			mwProvidersView.si = null;
			ScreenManager.GoBack();
		}

		/// <summary>
		/// The base view's button sends through the same path as the send menu item.
		/// </summary>
		public override void OnButtonClick(object sender, EventArgs e)
		{
			OnPreparePay(sender, e);
		}

		#region Bank and phone providers

		private void OnSelectBank(object sender, EventArgs e)
		{
			ScreenManager.GoForward(new mwBankSelector(new BankEventHandler(OnBankSelected)));
		}

		private void OnBankSelected(object sender, BankEventArgs b)
		{
			// The chosen bank's id is placed in the account field.
			tbAcc.Value             = b.bank.id;
		}

		#endregion
		
		#endregion

		#region IScreenable Members

		public MainMenu InitMainMenu()
		{
			MainMenu main             = new MainMenu();
		
			MenuItem miBack           = new MenuItem();
			miBack.Text               = "Назад";
			miBack.Click             += new EventHandler(OnGoPrev);
			main.MenuItems.Add(miBack);

			MenuItem miMenu           = new MenuItem();
			miMenu.Text               = "Меню";
			main.MenuItems.Add(miMenu);
		
			MenuItem miAddToAddrBook  = new MenuItem();
			miAddToAddrBook.Text      = "Добавить в избранное";
			miAddToAddrBook.Click    += new EventHandler(OnAddToAddrBook);
			miMenu.MenuItems.Add(miAddToAddrBook);

			MenuItem miSep1           = new MenuItem();
			miSep1.Text               = "-";
			miMenu.MenuItems.Add(miSep1);

			//bank providers
			if (payment.Provider.ID == "501")
			{
				// The bank selector item is added only for the provider with this ID.
				MenuItem miSelBank    = new MenuItem();
				miSelBank.Text        = "Выбрать банк";
				miSelBank.Click      += new EventHandler(OnSelectBank);
				miMenu.MenuItems.Add(miSelBank);

				MenuItem miBankSep    = new MenuItem();
				miBankSep.Text        = "-";
				miMenu.MenuItems.Add(miBankSep);
			}

			// The contacts item appears only when the account mask equals this exact pattern.
			if (payment.Fields.Account.Mask == "(\\d{3})\\d{3}-\\d{2}-\\d{2}")
			{
				MenuItem miSelPhone   = new MenuItem();
				miSelPhone.Text       = "Выбрать номер";
				miSelPhone.Click     += new EventHandler(OnOpenContacts);
				miMenu.MenuItems.Add(miSelPhone);

				MenuItem miPhoneSep   = new MenuItem();
				miPhoneSep.Text       = "-";
				miMenu.MenuItems.Add(miPhoneSep);
			}
			
			MenuItem miSend           = new MenuItem();
			// The send item's caption comes from the payment.
			miSend.Text               = payment.ActionText;
			miSend.Click             += new EventHandler(OnPreparePay);
			miMenu.MenuItems.Add(miSend);

			return main;
		}

		public Control GetControl()
		{
			return this;
		}

		#endregion
	}
}
