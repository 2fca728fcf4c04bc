using System;
using System.Collections;
using System.Text;
using System.Xml;
using MW.Core.Net;

namespace MW.Core
{
	/// <summary>
	/// Строка справочника банков: регион, город или банк (у банка id - его БИК). В списках
	/// показывается своим названием.
	/// </summary>
	public class Bank
	{
		public string id = string.Empty;

		public string name = string.Empty;

		public Bank()
		{
		}

		public Bank(string id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// The chosen bank.
	/// </summary>
	public class BankEventArgs : EventArgs
	{
		public Bank bank;

		public BankEventArgs(Bank bank)
		{
			this.bank = bank;
		}
	}

	/// <summary>
	/// A list that came from the server, with the level it was asked for: "0" regions, "1" cities,
	/// "2" banks.
	/// </summary>
	public class BankListEventArgs : EventArgs
	{
		public string level;

		public BankCollection banks;

		public BankListEventArgs(string level, BankCollection banks)
		{
			this.level = level;
			this.banks = banks;
		}
	}

	/// <summary>
	/// Справочник банков с сервера (request-type 60): регионы, города региона, банки города.
	/// </summary>
	public class BankCollection : IEnumerable
	{
		private ArrayList list = new ArrayList();

		private Network net;

		private string level;

		private BankListEventHandler blHandler;

		public BankCollection()
		{
		}

		private void Add(Bank bank)
		{
			list.Add(bank);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Asks the server for one level of the list: level "0" with filter "0" gives the regions,
		/// "1" the cities of region filter, "2" the banks of city filter. The handler gets a new
		/// collection with the rows and the level asked for.
		/// </summary>
		public void GetItems(string level, string filter, BankListEventHandler handler)
		{
			this.level = level;
			this.blHandler = handler;

			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<request>");
			sb.Append("  <protocol-version>4.00</protocol-version>");
			sb.Append("  <request-type>60</request-type>");
			sb.Append(Exchange.Header());
			sb.Append("  <extra name=\"level\">" + System.Security.SecurityElement.Escape(level) + "</extra>");
			sb.Append("  <extra name=\"filter\">" + System.Security.SecurityElement.Escape(filter) + "</extra>");
			sb.Append("</request>");

			net = new Network();
			net.AutoCrypt = true;
			net.Request = sb.ToString();
			net.Finish += new EventHandler(OnFinishGetItems);
			net.Cancel += new EventHandler(OnCancelGetItems);
			net.Send();
		}

		private void OnCancelGetItems(object sender, EventArgs e)
		{
			net = new Network();
		}

		private void OnFinishGetItems(object sender, EventArgs e)
		{
			net.Finish -= new EventHandler(OnFinishGetItems);

			XmlDocument doc = Exchange.ReadAnswer(net, this, "Банки: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;
			if (net.ResultCode != 0)
			{
				Global.HandleError(net.ResultCode);
				return;
			}

			BankCollection banks = new BankCollection();
			foreach (XmlNode node in doc.GetElementsByTagName("bank"))
			{
				XmlNode id = node.Attributes.GetNamedItem("id");
				XmlNode name = node.Attributes.GetNamedItem("name");
				if (id != null)
					banks.Add(new Bank(id.Value, name != null ? name.Value : id.Value));
			}

			if (blHandler != null)
				blHandler(this, new BankListEventArgs(level, banks));
		}
	}
}
