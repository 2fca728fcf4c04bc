// Stand-in for Microsoft.WindowsMobile.PocketOutlook: the Outlook contacts of the device
// (OutlookSession.Contacts.Items of Contact) and the SMS message types. The stand-in device's contacts
// are the lines "<FileAs>\t<mobile number>" of contacts.txt in its state folder (MW_DEVICE).
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.WindowsMobile.StandIn;

namespace Microsoft.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// A session with the device's Outlook store.
	/// </summary>
	public class OutlookSession : IDisposable
	{
		private ContactFolder contacts;

		public OutlookSession()
		{
			contacts = new ContactFolder();
		}

		/// <summary>
		/// The contacts folder; its items are read from contacts.txt when the session opens.
		/// </summary>
		public ContactFolder Contacts
		{
			get { return contacts; }
		}

		public void Dispose()
		{
			contacts = null;
		}
	}

	/// <summary>
	/// The Outlook contacts folder.
	/// </summary>
	public class ContactFolder
	{
		private ContactCollection items;

		internal ContactFolder()
		{
			List<Contact> list = new List<Contact>();
			foreach (string[] pair in DeviceFolder.ReadPairs("contacts.txt"))
			{
				Contact contact = new Contact();
				contact.FileAs = pair[0];
				contact.MobileTelephoneNumber = pair[1];
				list.Add(contact);
			}
			items = new ContactCollection(list);
		}

		public ContactCollection Items
		{
			get { return items; }
		}
	}

	/// <summary>
	/// The contacts of a folder.
	/// </summary>
	public class ContactCollection : IEnumerable
	{
		private List<Contact> list;

		internal ContactCollection(List<Contact> list)
		{
			this.list = list;
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	/// <summary>
	/// An Outlook contact.
	/// </summary>
	public class Contact
	{
		private string fileAs = "";
		private string mobileTelephoneNumber = "";

		/// <summary>
		/// The name the contact is filed under.
		/// </summary>
		public string FileAs
		{
			get { return fileAs; }
			set { fileAs = value; }
		}

		public string MobileTelephoneNumber
		{
			get { return mobileTelephoneNumber; }
			set { mobileTelephoneNumber = value; }
		}
	}

	/// <summary>
	/// A message of the device's messaging store.
	/// </summary>
	public abstract class Message
	{
	}

	/// <summary>
	/// The sender or a receiver of a message.
	/// </summary>
	public class Recipient
	{
		private string address;

		public Recipient(string address)
		{
			this.address = address;
		}

		/// <summary>
		/// The phone number (or short number, or name) of the sender.
		/// </summary>
		public string Address
		{
			get { return address; }
		}
	}

	/// <summary>
	/// An SMS message.
	/// </summary>
	public class SmsMessage : Message
	{
		private Recipient from;
		private string body;

		public SmsMessage(Recipient from, string body)
		{
			this.from = from;
			this.body = body;
		}

		public Recipient From
		{
			get { return from; }
		}

		public string Body
		{
			get { return body; }
		}
	}
}
