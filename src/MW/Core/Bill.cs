using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MW.Controls;
using MW.Core.Net;

namespace MW.Core
{
	/// <summary>
	/// A bill one wallet asks another to pay. Account is the other party's phone number: the payer
	/// of a bill this wallet issued (Out), the issuer of a bill it is asked to pay (In).
	/// </summary>
	public class Bill : PaymentBase
	{
		/// <summary>
		/// Mask of a 10-digit phone number; the bill form offers the contact picker for it.
		/// </summary>
		public const string PhoneMask = "(\\d{3})\\d{3}-\\d{2}-\\d{2}";

		private BillStatus status = BillStatus.Invoice;
		private BillDirection dir = BillDirection.Out;
		private bool alarmSMS = false;
		private bool acceptCall = false;

		/// <summary>
		/// The server's text for the status; empty when none came.
		/// </summary>
		private string stateValue = String.Empty;

		private Network net;

		/// <summary>
		/// A new bill of this wallet (Out, Invoice). Its provider is the bill form: one field,
		/// "account", the payer's phone number.
		/// </summary>
		public Bill() : base()
		{
			FieldItem phone = new FieldItem();
			phone.Name = "account";
			phone.Title = "Телефон плательщика";
			phone.Mask = PhoneMask;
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
		/// Sends the bill to the server (request-type 50). On success the bill takes the server's
		/// id, status and date and the user is told; otherwise the result code is shown.
		/// </summary>
		public void CreateBill()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<request>");
			sb.Append("<protocol-version>4.00</protocol-version>");
			sb.Append("<request-type>50</request-type>");
			sb.Append("<terminal-id>" + Global.User.Login + "</terminal-id>");
			sb.Append("<extra name=\"login\">" + Global.User.Login + "</extra>");
			sb.Append("<extra name=\"password-md5\">" + Global.User.Password + "</extra>");
			sb.Append("<extra name=\"serial\">" + Global.User.Serial + "</extra>");
			sb.Append("<extra name=\"client-software\">" + Global.FullVersion + "</extra>");
			if (Global.PaySystems.Current.TPin != string.Empty)
				sb.Append("<extra name=\"tpin\">" + Global.PaySystems.Current.TPin + "</extra>");

			sb.Append("<bill transaction-number=\"" + TransactionID + "\">");
			sb.Append("<account-number>" + SecurityElement.Escape(Account) + "</account-number>");
			sb.Append("<amount>" + ClientAmount + "</amount>");
			sb.Append("<comment>" + SecurityElement.Escape(Comment) + "</comment>");
			sb.Append("<alarm-sms>" + (AlarmSMS ? "true" : "false") + "</alarm-sms>");
			sb.Append("<accept-call>" + (AcceptCall ? "true" : "false") + "</accept-call>");
			sb.Append("</bill>");
			sb.Append("</request>");

			net = new Network();
			net.Request = sb.ToString();
			net.Finish += new EventHandler(OnFinishCreateBill);
			net.Cancel += new EventHandler(OnCancelCreateBill);
			net.Send();
		}

		private void OnCancelCreateBill(object sender, EventArgs e)
		{
			net.Finish -= new EventHandler(OnFinishCreateBill);
			net.Cancel -= new EventHandler(OnCancelCreateBill);
		}

		private void OnFinishCreateBill(object sender, EventArgs e)
		{
			net.Finish -= new EventHandler(OnFinishCreateBill);
			net.Cancel -= new EventHandler(OnCancelCreateBill);

			if (net.ResultCode < 0)
			{
				Global.HandleError(net.ResultCode);
				return;
			}

			try
			{
				XmlTextReader reader = new XmlTextReader(new StringReader(net.Response));
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;

				int resultCode = Int32.MinValue;
				while (reader.Read())
				{
					if (reader.Name == "result-code" && reader.NodeType == XmlNodeType.Element)
						resultCode = int.Parse(reader.ReadString().Trim());

					if (reader.Name == "bill" && reader.NodeType == XmlNodeType.Element)
					{
						string id = reader.GetAttribute("id");
						if (id != null)
							TransactionID = long.Parse(id);

						string billStatus = reader.GetAttribute("status");
						if (billStatus != null)
							Status = (BillStatus)int.Parse(billStatus);

						string date = reader.GetAttribute("date");
						if (date != null)
							PayDate = DateTime.ParseExact(date, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
					}
				}
				if (resultCode == Int32.MinValue)
					throw new FormatException("В ответе нет result-code");
				net.ResultCode = resultCode;

				if (resultCode == 0)
				{
					ScreenManager.ShowMessageBox("Счёт " + AccountMasked + " на " + ClientAmount.ToString("") + " выставлен", "",
						MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				}
				else
				{
					Global.HandleError(resultCode);
				}
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Выставление счёта: ошибка при чтении ответа с сервера");
			}
		}
	}
}
