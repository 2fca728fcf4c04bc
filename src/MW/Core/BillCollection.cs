using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MW.Controls;

namespace MW.Core
{
	/// <summary>
	/// Счета кошелька с сервера: входящие (кошелёк - плательщик) и исходящие (кошелёк их выставил).
	/// Входящий счёт можно оплатить; входящий отклонить, исходящий отменить.
	/// </summary>
	public class BillCollection : IEnumerable
	{
		/// <summary>
		/// How the server writes the date of a bill.
		/// </summary>
		private const string DateFormat = "dd.MM.yyyy HH:mm:ss";

		private ArrayList list = new ArrayList();

		private EventHandler eHandler;

		/// <summary>
		/// The bill of the SetStatus request under way.
		/// </summary>
		private Bill pending;

		#region Properties

		public int Count
		{
			get {return list.Count;}
		}

		#endregion

		#region Public methods

		public void Clear()
		{
			list.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Fills the collection with the bills of one direction created from dateFrom to dateTo
		/// (request-type 51). The handler is called when the list came with result-code 0.
		/// </summary>
		public void GetBills(BillDirection dir, DateTime dateFrom, DateTime dateTo, EventHandler handler)
		{
			this.eHandler = handler;

			Exchange.Send("51",
				"  <extra name=\"dir\">" + ((int)dir).ToString() + "</extra>" +
				"  <extra name=\"date-from\">" + Utils.DateConvert(dateFrom) + "</extra>" +
				"  <extra name=\"date-to\">" + Utils.DateConvert(dateTo) + "</extra>",
				new EventHandler(OnFinishGetBills), null);
		}

		/// <summary>
		/// Accept pays an incoming bill: the money goes from this wallet to the bill's issuer.
		/// Reject rejects an incoming bill or revokes an outgoing one (request-type 52). When the
		/// server agrees the bill takes the new status, the user is told and the handler is called.
		/// </summary>
		public void SetStatus(BillStatus status, Bill bill, EventHandler handler)
		{
			this.pending = bill;
			this.eHandler = handler;

			Exchange.Send("52", "  <bill id=\"" + bill.TransactionID + "\" status=\"" + ((int)status).ToString() + "\"/>",
				new EventHandler(OnFinishSetStatus), null);
		}

		/// <summary>
		/// Asks the server the statuses of this collection's bills of one direction (request-type
		/// 53) and updates them. The handler is called when the answer came with result-code 0.
		/// </summary>
		public void RefreshStatus(BillDirection dir, EventHandler handler)
		{
			this.eHandler = handler;

			StringBuilder bills = new StringBuilder();
			int count = 0;
			foreach (Bill b in this)
			{
				if (b.Dir == dir)
				{
					bills.Append("    <bill id=\"" + b.TransactionID + "\"/>");
					count++;
				}
			}

			Exchange.Send("53", "  <status count=\"" + count + "\">" + bills.ToString() + "  </status>",
				new EventHandler(OnFinishRefreshStatus), null);
		}

		#endregion

		#region Network

		private void OnFinishGetBills(object sender, EventArgs e)
		{
			XmlDocument doc = Exchange.ReadAnswer(sender, this, "Счета: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;

			try
			{
				list.Clear();
				foreach (XmlNode node in doc.GetElementsByTagName("bill"))
				{
					Bill b = new Bill();
					b.TransactionID = long.Parse(Attr(node, "id"));
					b.Status = ResolveStatus(Attr(node, "status"));
					b.StateValue = Attr(node, "status-msg");
					b.Dir = (Attr(node, "dir") == ((int)BillDirection.Out).ToString()) ? BillDirection.Out : BillDirection.In;

					foreach (XmlNode child in node.ChildNodes)
					{
						string text = child.InnerText.Trim();
						switch (child.Name)
						{
							case "account-number":
								b.Account = text;
								b.AccountMasked = text;
								break;
							case "amount":
								b.ClientAmount = Money.Parse(text);
								b.Amount = Money.Parse(text);
								break;
							case "date":
								try
								{
									b.PayDate = DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
								}
								catch
								{
									b.PayDate = DateTime.MinValue;
								}
								break;
							case "comment":
								b.Comment = text;
								break;
						}
					}
					list.Add(b);
				}
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Счета: ошибка при чтении списка с сервера");
			}

			if (eHandler != null)
				eHandler(this, e);
		}

		private void OnFinishSetStatus(object sender, EventArgs e)
		{
			XmlDocument doc = Exchange.ReadAnswer(sender, this, "Счета: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;

			Bill b = pending;
			XmlNode node = doc.GetElementsByTagName("bill").Item(0);
			BillStatus status = ResolveStatus(Attr(node, "status"));
			b.Status = status;
			b.StateValue = Attr(node, "status-msg");

			string done;
			if (status == BillStatus.Accept)
				done = "оплачен";
			else if (b.Dir == BillDirection.Out)
				done = "отменён";
			else
				done = "отклонён";

			ScreenManager.ShowMessageBox("Счёт " + b.AccountMasked + " " + done, "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

			if (eHandler != null)
				eHandler(this, e);
		}

		private void OnFinishRefreshStatus(object sender, EventArgs e)
		{
			XmlDocument doc = Exchange.ReadAnswer(sender, this, "Счета: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;

			foreach (XmlNode node in doc.GetElementsByTagName("bill"))
			{
				foreach (Bill b in this)
				{
					if (b.TransactionID.ToString() == Attr(node, "id"))
					{
						b.Status = ResolveStatus(Attr(node, "status"));
						b.StateValue = Attr(node, "status-msg");
					}
				}
			}

			if (eHandler != null)
				eHandler(this, e);
		}

		private static string Attr(XmlNode node, string name)
		{
			XmlNode a = node.Attributes.GetNamedItem(name);
			return (a == null) ? string.Empty : a.Value.Trim();
		}

		/// <summary>
		/// The server's status numbers are those of BillStatus: 0 waiting, 1 paid, 2 rejected or
		/// revoked.
		/// </summary>
		private static BillStatus ResolveStatus(string status)
		{
			switch (status)
			{
				case "1":
					return BillStatus.Accept;
				case "2":
					return BillStatus.Reject;
				default:
					return BillStatus.Invoice;
			}
		}

		#endregion
	}
}
