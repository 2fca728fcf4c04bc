using System;
using System.Security;
using System.Windows.Forms;
using MW.Controls;

namespace MW.Core
{
	/// <summary>
	/// A bill one wallet asks another to pay. Account is the other party's phone number: the payer
	/// of a bill this wallet issued (Out), the issuer of a bill it is asked to pay (In).
	/// </summary>
	public class Bill : PaymentBase
	{
		private BillStatus status = BillStatus.Invoice;
		private BillDirection dir = BillDirection.Out;
		private bool alarmSMS = false;
		private bool acceptCall = false;

		/// <summary>
		/// The server's text for the status; empty when none came.
		/// </summary>
		private string stateValue = String.Empty;

		/// <summary>
		/// A new bill of this wallet (Out, Invoice). Its provider is the bill form: one field,
		/// "account", the payer's phone number.
		/// </summary>
		public Bill() : base()
		{
			FieldItem phone = new FieldItem();
			phone.Name = "account";
			phone.Title = "Телефон плательщика";
			phone.Mask = "(\\d{3})\\d{3}-\\d{2}-\\d{2}";
			phone.Length = "10";

			FieldItemGroup group = new FieldItemGroup();
			group.Add(phone);

			Provider form = new Provider();
			form.Name = "Выставить счёт";
			form.fields = group;
			this.Provider = form;

			this.Fields.Add((FieldItem)phone.Clone());
		}

		public BillStatus Status
		{
			get {return this.status;}
			set {this.status = value;}
		}

		public BillDirection Dir
		{
			get {return this.dir;}
			set {this.dir = value;}
		}

		/// <summary>
		/// Tell the payer about the bill by SMS (the issuer pays for it).
		/// </summary>
		public bool AlarmSMS
		{
			get {return this.alarmSMS;}
			set {this.alarmSMS = value;}
		}

		/// <summary>
		/// Order a voice call to the payer to confirm the bill (the issuer pays for it).
		/// </summary>
		public bool AcceptCall
		{
			get {return this.acceptCall;}
			set {this.acceptCall = value;}
		}

		/// <summary>
		/// The status as text: the server's own words when it gave them, otherwise the text of
		/// Status.
		/// </summary>
		public override string StateValue
		{
			get
			{
				if (this.stateValue != String.Empty)
					return this.stateValue;

				switch (this.Status)
				{
					case BillStatus.Accept:	return "Оплачен";
					case BillStatus.Reject:	return "Отклонён";
					default:				return "Ожидает оплаты";
				}
			}
			set {this.stateValue = (value == null) ? String.Empty : value.Trim();}
		}

		public override string ActionText
		{
			get {return "Выставить счёт";}
		}

		/// <summary>
		/// Sends the bill to the server (request-type 50); the user is told when the server took it,
		/// otherwise the result code is shown.
		/// </summary>
		public void CreateBill()
		{
			Exchange.Send("50",
				"<bill transaction-number=\"" + TransactionID + "\">" +
				"<account-number>" + SecurityElement.Escape(Account) + "</account-number>" +
				"<amount>" + ClientAmount + "</amount>" +
				"<comment>" + SecurityElement.Escape(Comment) + "</comment>" +
				"<alarm-sms>" + (AlarmSMS ? "true" : "false") + "</alarm-sms>" +
				"<accept-call>" + (AcceptCall ? "true" : "false") + "</accept-call>" +
				"</bill>",
				new EventHandler(OnFinishCreateBill), null);
		}

		private void OnFinishCreateBill(object sender, EventArgs e)
		{
			if (Exchange.ReadAnswer(sender, this, "Выставление счёта: ошибка при чтении ответа с сервера") != null)
				ScreenManager.ShowMessageBox("Счёт " + AccountMasked + " на " + ClientAmount.ToString("") + " выставлен", "",
					MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}
	}
}
