using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using MW.Core.Net;

namespace MW.Core
{
	/// <summary>
	/// Избранные платежи кошелька. Список ведёт сервер (добавить, удалить, получить список); здесь
	/// его копия, которая хранится в favorites.dat как элементы "book-item".
	/// </summary>
	public class AddressBookItemsCollection : IEnumerable, IStorable
	{
		private ArrayList list = new ArrayList();

		private Network net;

		private EventHandler eHandler;

		/// <summary>
		/// The item of the Add or Remove request under way.
		/// </summary>
		private AddressBookItem pending;

		public AddressBookItemsCollection()
		{
		}

		#region Public methods

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Empties the local copy only; the file and the server keep theirs.
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Sends the item to the server (request-type 42). When the server takes it, the item gets the
		/// server's ID, joins the list, the list is saved and the handler is called.
		/// </summary>
		public void Add(AddressBookItem item, EventHandler handler)
		{
			if (item == null)
				return;

			pending = item;
			eHandler = handler;

			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<request>");
			sb.Append("  <protocol-version>4.00</protocol-version>");
			sb.Append("  <request-type>42</request-type>");
			sb.Append(Exchange.Header());

			StringWriter sw = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(sw);
			item.ToXml(writer);
			writer.Flush();
			sb.Append(sw.ToString());

			sb.Append("</request>");

			Send(sb.ToString(), new EventHandler(OnFinishAdd), new EventHandler(OnCancelAdd));
		}

		/// <summary>
		/// Removes the item on the server (request-type 43) and then here, and saves the list. The
		/// handler is called when the request is over, whatever came of it, so the caller can show
		/// the list again.
		/// </summary>
		public void Remove(AddressBookItem item, EventHandler handler)
		{
			if (item == null)
				return;

			pending = item;
			eHandler = handler;

			// An item the server never numbered is only ours.
			if (item.ID == string.Empty)
			{
				list.Remove(item);
				Save();
				Done(EventArgs.Empty);
				return;
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<request>");
			sb.Append("  <protocol-version>4.00</protocol-version>");
			sb.Append("  <request-type>43</request-type>");
			sb.Append(Exchange.Header());
			sb.Append("  <extra name=\"book-item-id\">" + System.Security.SecurityElement.Escape(item.ID) + "</extra>");
			sb.Append("</request>");

			Send(sb.ToString(), new EventHandler(OnFinishRemove), new EventHandler(OnCancelDone));
		}

		/// <summary>
		/// Replaces the list with the server's one (request-type 41) and saves it. The handler is
		/// called when the request is over, whatever came of it.
		/// </summary>
		public void GetItems(EventHandler handler)
		{
			eHandler = handler;
			pending = null;

			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<request>");
			sb.Append("  <protocol-version>4.00</protocol-version>");
			sb.Append("  <request-type>41</request-type>");
			sb.Append(Exchange.Header());
			sb.Append("</request>");

			Send(sb.ToString(), new EventHandler(OnFinishGetItems), new EventHandler(OnCancelDone));
		}

		#endregion

		#region Network

		/// <summary>
		/// Each request gets a new Network, so no handler of an earlier one is left on it.
		/// </summary>
		private void Send(string request, EventHandler finish, EventHandler cancel)
		{
			net = new Network();
			net.AutoCrypt = true;
			net.Request = request;
			net.Finish += finish;
			net.Cancel += cancel;
			net.Send();
		}

		private void Done(EventArgs e)
		{
			pending = null;
			if (eHandler != null)
				eHandler(this, e);
		}

		private void OnCancelAdd(object sender, EventArgs e)
		{
			pending = null;
			net = new Network();
		}

		private void OnCancelDone(object sender, EventArgs e)
		{
			net = new Network();
			Done(e);
		}

		private void OnFinishAdd(object sender, EventArgs e)
		{
			net.Finish -= new EventHandler(OnFinishAdd);

			AddressBookItem item = pending;
			pending = null;

			XmlDocument doc = Exchange.ReadAnswer(net, this, "Избранное: ошибка при чтении ответа с сервера");
			if (doc == null || item == null)
				return;
			if (net.ResultCode != 0)
			{
				Global.HandleError(net.ResultCode);
				return;
			}

			XmlNodeList ids = doc.GetElementsByTagName("book-item-id");
			if (ids.Count > 0)
				item.ID = ids.Item(0).InnerText.Trim();
			// As AddressBookItem.FromXml has it: the payment made from the item sends AccountMasked.
			item.AccountMasked = item.Account;

			list.Add(item);
			Save();

			if (eHandler != null)
				eHandler(this, e);
		}

		private void OnFinishRemove(object sender, EventArgs e)
		{
			net.Finish -= new EventHandler(OnFinishRemove);

			XmlDocument doc = Exchange.ReadAnswer(net, this, "Избранное: ошибка при чтении ответа с сервера");
			if (doc != null)
			{
				if (net.ResultCode == 0)
				{
					list.Remove(pending);
					Save();
				}
				else
				{
					Global.HandleError(net.ResultCode);
				}
			}

			Done(e);
		}

		private void OnFinishGetItems(object sender, EventArgs e)
		{
			net.Finish -= new EventHandler(OnFinishGetItems);

			XmlDocument doc = Exchange.ReadAnswer(net, this, "Избранное: ошибка при чтении ответа с сервера");
			if (doc != null)
			{
				if (net.ResultCode == 0)
				{
					XmlTextReader reader = null;
					try
					{
						reader = new XmlTextReader(new StringReader(net.Response));
						reader.XmlResolver = null;
						reader.WhitespaceHandling = WhitespaceHandling.None;

						ArrayList items = new ArrayList();
						ReadItems(reader, items);
						list = items;
						Save();
					}
					catch (Exception ex)
					{
						Global.Log(this, ex, "Избранное: ошибка при чтении списка с сервера");
					}
					finally
					{
						if (reader != null)
							reader.Close();
					}
				}
				else
				{
					Global.HandleError(net.ResultCode);
				}
			}

			Done(e);
		}

		/// <summary>
		/// Adds every "book-item" element the reader meets, in order.
		/// </summary>
		private static void ReadItems(XmlTextReader reader, ArrayList items)
		{
			while (reader.Read())
			{
				if (reader.Name == "book-item" && reader.NodeType == XmlNodeType.Element)
				{
					AddressBookItem item = new AddressBookItem();
					// FromXml leaves the reader on the item's end tag.
					item.FromXml(reader);
					items.Add(item);
				}
			}
		}

		#endregion

		#region IStorable Members

		public string StoreFileName
		{
			get {return Global.SettingsPath + "\\favorites.dat";}
		}

		public void Save()
		{
			XmlTextWriter writer = null;
			try
			{
				writer = new XmlTextWriter(StoreFileName, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 4;

				writer.WriteStartElement("AddressBook");
				foreach (AddressBookItem item in this)
					item.ToXml(writer);
				writer.WriteEndElement();

				writer.Flush();
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Ошибка при сохранении избранных платежей");
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}

		/// <summary>
		/// A missing file leaves the list as it is; an unreadable one keeps what was read before the
		/// error.
		/// </summary>
		public void Load()
		{
			if (!File.Exists(StoreFileName))
				return;

			Clear();

			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(StoreFileName);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;

				ReadItems(reader, list);
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Ошибка при загрузке избранных платежей");
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		#endregion
	}
}
