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

		private EventHandler eHandler;

		/// <summary>
		/// The item of the Add or Remove request under way.
		/// </summary>
		private AddressBookItem pending;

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
			pending = item;
			eHandler = handler;

			StringWriter sw = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(sw);
			item.ToXml(writer);
			writer.Flush();

			Exchange.Send("42", sw.ToString(), new EventHandler(OnFinishAdd), null);
		}

		/// <summary>
		/// Removes the item on the server (request-type 43) and then here, and saves the list. The
		/// handler is called when the request is over, whatever came of it, so the caller can show
		/// the list again.
		/// </summary>
		public void Remove(AddressBookItem item, EventHandler handler)
		{
			pending = item;
			eHandler = handler;

			Exchange.Send("43", "  <extra name=\"book-item-id\">" + System.Security.SecurityElement.Escape(item.ID) + "</extra>",
				new EventHandler(OnFinishRemove), new EventHandler(Done));
		}

		/// <summary>
		/// Replaces the list with the server's one (request-type 41) and saves it. The handler is
		/// called when the request is over, whatever came of it.
		/// </summary>
		public void GetItems(EventHandler handler)
		{
			eHandler = handler;

			Exchange.Send("41", "", new EventHandler(OnFinishGetItems), new EventHandler(Done));
		}

		#endregion

		#region Network

		private void Done(object sender, EventArgs e)
		{
			eHandler(this, e);
		}

		private void OnFinishAdd(object sender, EventArgs e)
		{
			XmlDocument doc = Exchange.ReadAnswer(sender, this, "Избранное: ошибка при чтении ответа с сервера");
			if (doc == null)
				return;

			XmlNodeList ids = doc.GetElementsByTagName("book-item-id");
			if (ids.Count > 0)
				pending.ID = ids.Item(0).InnerText.Trim();
			// As AddressBookItem.FromXml has it: the payment made from the item sends AccountMasked.
			pending.AccountMasked = pending.Account;

			list.Add(pending);
			Save();

			if (eHandler != null)
				eHandler(this, e);
		}

		private void OnFinishRemove(object sender, EventArgs e)
		{
			if (Exchange.ReadAnswer(sender, this, "Избранное: ошибка при чтении ответа с сервера") != null)
			{
				list.Remove(pending);
				Save();
			}

			Done(sender, e);
		}

		private void OnFinishGetItems(object sender, EventArgs e)
		{
			if (Exchange.ReadAnswer(sender, this, "Избранное: ошибка при чтении ответа с сервера") != null)
			{
				XmlTextReader reader = null;
				try
				{
					reader = new XmlTextReader(new StringReader(((Network)sender).Response));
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

			Done(sender, e);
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
