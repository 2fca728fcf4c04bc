// Stand-in for OpenNETCF.Phone.Sms.Sms and SmsAddress (sending SMS through the phone's radio). The
// stand-in device sends an SMS by appending one line "<recipient>\t<body>" to outbox.txt in its
// state folder (MW_DEVICE; newlines of the body written as \n), where a run can read it.
using System;
using System.IO;
using Microsoft.WindowsMobile.StandIn;

namespace OpenNETCF.Phone.Sms
{
	/// <summary>
	/// The address of an SMS: a phone number or a short number, and its kind.
	/// </summary>
	public class SmsAddress
	{
		private string address;
		private AddressType type;

		public SmsAddress(string address) : this(address, AddressType.Unknown)
		{
		}

		public SmsAddress(string address, AddressType type)
		{
			this.address = address;
			this.type = type;
		}

		public string Address
		{
			get { return address; }
		}

		public AddressType Type
		{
			get { return type; }
			set { type = value; }
		}
	}

	/// <summary>
	/// The SMS part of the phone, opened for sending and/or receiving.
	/// </summary>
	public class Sms
	{
		/// <summary>
		/// The program opens it for sending only.
		/// </summary>
		public Sms(SmsMode mode)
		{
		}

		/// <summary>
		/// Sends the text to the address. Throws when the message could not be sent (the outbox
		/// could not be written).
		/// </summary>
		public void SendMessage(SmsAddress destination, string message)
		{
			string body = message.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\\n");
			Directory.CreateDirectory(DeviceFolder.Path);
			File.AppendAllText(DeviceFolder.File("outbox.txt"), destination.Address + "\t" + body + "\n", DeviceFolder.TextEncoding);
		}
	}
}
