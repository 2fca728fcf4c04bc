using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using MW.Core.Net;

namespace MW.Core
{
	/// <summary>
	/// Платёжная система, из которой проводятся платежи: её ID уходит в каждом запросе
	/// (service-id "from"), TPin - в extra "tpin", когда он задан.
	/// </summary>
	public class PaySys
	{
		private string id = string.Empty;
		private string name = string.Empty;
		private string tpin = string.Empty;

		public PaySys(string id, string name)
		{
			ID = id;
			Name = name;
		}

		public string ID
		{
			get {return this.id;}
			set {this.id = (value == null) ? string.Empty : value.Trim();}
		}

		public string Name
		{
			get {return this.name;}
			set {this.name = (value == null) ? string.Empty : value.Trim();}
		}

		/// <summary>
		/// Never null: requests compare it with string.Empty.
		/// </summary>
		public string TPin
		{
			get {return this.tpin;}
			set {this.tpin = (value == null) ? string.Empty : value.Trim();}
		}

		/// <summary>
		/// Written and read as the "pay-system" element of the server's answer and of paysys.dat.
		/// </summary>
		internal void ToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("pay-system");
			writer.WriteAttributeString("id", ID);
			writer.WriteAttributeString("name", Name);
			if (TPin != string.Empty)
				writer.WriteAttributeString("tpin", TPin);
			writer.WriteEndElement();
		}

		internal static PaySys FromXml(XmlNode node)
		{
			PaySys ps = new PaySys(node.Attributes["id"].Value, node.Attributes["name"].Value);
			if (node.Attributes["tpin"] != null)
				ps.TPin = node.Attributes["tpin"].Value;
			return ps;
		}
	}

	/// <summary>
	/// Список платёжных систем (Global.PaySystems) и текущая из них. Список и выбор хранятся в
	/// paysys.dat: файл читается при создании списка и пишется, когда меняется список (Add) или выбор
	/// (Current), так как Global.LoadSettings и SaveSettings его не касаются.
	/// </summary>
	public class PaySysCollection : IEnumerable, IStorable
	{
		/// <summary>
		/// The wallet's own account: the system every request names until another one is chosen.
		/// </summary>
		public const string DefaultID = "1000";
		public const string DefaultName = "Мобильный кошелёк";

		private ArrayList list = new ArrayList();
		private PaySys current = null;

		private EventHandler eHandler;

		public PaySysCollection()
		{
			Load();
		}

		#region Properties

		public int Count
		{
			get {return list.Count;}
		}

		/// <summary>
		/// Never null: the default system until one is chosen. Setting it saves the choice.
		/// </summary>
		public PaySys Current
		{
			get
			{
				if (current == null)
					current = new PaySys(DefaultID, DefaultName);
				return current;
			}
			set
			{
				current = value;
				Save();
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Adds to the list and saves it.
		/// </summary>
		public void Add(PaySys ps)
		{
			list.Add(ps);
			Save();
		}

		/// <summary>
		/// Empties the list only; the current system stays (mwPaySysView refills the list after a
		/// refresh and keeps the choice).
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Fills this list with the server's payment systems (request-type 40); the handler is
		/// called when the answer was read with result-code 0. The list is not saved here.
		/// </summary>
		public void GetPaySystems(EventHandler handler)
		{
			eHandler = handler;
			Exchange.Send("40", "", new EventHandler(OnFinishGetPaySystems), null);
		}

		#endregion

		#region Network

		private void OnFinishGetPaySystems(object sender, EventArgs e)
		{
			XmlDocument doc = Exchange.ReadAnswer(sender, this, "Платёжные системы: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;

			list.Clear();
			foreach (XmlNode node in doc.GetElementsByTagName("pay-system"))
				list.Add(PaySys.FromXml(node));

			eHandler(this, e);
		}

		#endregion

		#region IStorable Members

		public string StoreFileName
		{
			get {return Global.SettingsPath + "\\paysys.dat";}
		}

		public void Save()
		{
			XmlTextWriter writer = null;
			try
			{
				writer = new XmlTextWriter(StoreFileName, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 4;

				writer.WriteStartElement("PaySystems");

				writer.WriteStartElement("Current");
				Current.ToXml(writer);
				writer.WriteEndElement();

				writer.WriteStartElement("List");
				foreach (PaySys ps in this)
					ps.ToXml(writer);
				writer.WriteEndElement();

				writer.WriteEndElement();
				writer.Flush();
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Ошибка при сохранении списка платёжных систем");
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}

		/// <summary>
		/// A missing or unreadable file leaves the list empty and the default system current.
		/// </summary>
		public void Load()
		{
			if (!File.Exists(StoreFileName))
				return;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(StoreFileName);

				foreach (XmlNode node in doc.GetElementsByTagName("List").Item(0).ChildNodes)
					list.Add(PaySys.FromXml(node));

				// The current system is the list's own object when the list holds it.
				current = PaySys.FromXml(doc.GetElementsByTagName("Current").Item(0).FirstChild);
				foreach (PaySys p in list)
					if (p.ID == current.ID)
						current = p;
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Ошибка при загрузке списка платёжных систем");
			}
		}

		#endregion
	}

	/// <summary>
	/// What the requests of the payment systems, favourites, bills and banks share (the payment
	/// server's README, "Common request header").
	/// </summary>
	internal static class Exchange
	{
		/// <summary>
		/// Sends a request of this type on a new Network: the common header (terminal, login, password,
		/// code, version and tpin), then body. cancel, when given, is called if the user stops the wait.
		/// </summary>
		internal static void Send(string type, string body, EventHandler finish, EventHandler cancel)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<request>");
			sb.Append("  <protocol-version>4.00</protocol-version>");
			sb.Append("  <request-type>" + type + "</request-type>");
			sb.Append("  <terminal-id>" + Global.User.Login + "</terminal-id>");
			sb.Append("  <extra name=\"login\">" + Global.User.Login + "</extra>");
			sb.Append("  <extra name=\"password-md5\">" + Global.User.Password + "</extra>");
			sb.Append("  <extra name=\"serial\">" + Global.User.Serial + "</extra>");
			sb.Append("  <extra name=\"client-software\">" + Global.FullVersion + "</extra>");
			if (Global.PaySystems.Current.TPin != string.Empty)
				sb.Append("  <extra name=\"tpin\">" + System.Security.SecurityElement.Escape(Global.PaySystems.Current.TPin) + "</extra>");
			sb.Append(body);
			sb.Append("</request>");

			Network net = new Network();
			net.Request = sb.ToString();
			net.Finish += finish;
			net.Cancel += cancel ?? delegate { };
			net.Send();
		}

		/// <summary>
		/// Reads the answer of a finished request (sender is its Network): the document when the
		/// server's result-code is 0; otherwise null, the error shown (300 for an answer that cannot
		/// be read).
		/// </summary>
		internal static XmlDocument ReadAnswer(object sender, object caller, string error)
		{
			Network net = (Network)sender;
			if (net.ResultCode < 0)
			{
				Global.HandleError(net.ResultCode);
				return null;
			}
			XmlDocument doc = new XmlDocument();
			int code;
			try
			{
				doc.LoadXml(net.Response);
				code = Int32.Parse(doc.GetElementsByTagName("result-code").Item(0).InnerText.Trim());
			}
			catch (Exception ex)
			{
				Global.Log(caller, ex, error);
				code = 300;
			}
			if (code != 0)
			{
				Global.HandleError(code);
				return null;
			}
			return doc;
		}
	}
}
