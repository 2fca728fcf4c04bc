using System;
using System.Collections;
using System.Xml;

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

		private string level;

		private BankListEventHandler blHandler;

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

			Exchange.Send("60",
				"  <extra name=\"level\">" + System.Security.SecurityElement.Escape(level) + "</extra>" +
				"  <extra name=\"filter\">" + System.Security.SecurityElement.Escape(filter) + "</extra>",
				new EventHandler(OnFinishGetItems), null);
		}

		private void OnFinishGetItems(object sender, EventArgs e)
		{
			XmlDocument doc = Exchange.ReadAnswer(sender, this, "Банки: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;

			BankCollection banks = new BankCollection();
			foreach (XmlNode node in doc.GetElementsByTagName("bank"))
				banks.list.Add(new Bank(node.Attributes["id"].Value, node.Attributes["name"].Value));

			blHandler(this, new BankListEventArgs(level, banks));
		}
	}
}
