using System;
using System.Globalization;
using System.Xml;

namespace MW.Core
{
	/// <summary>
	/// A payment to a provider: made in the payment form, kept in Global.Payments (pay.dat) while
	/// it waits in the queue or after it was sent, or read from a server report.
	/// </summary>
	public class Payment : PaymentBase, IXmlSerializable
	{
		/// <summary>
		/// Format of the payment date in pay.dat.
		/// </summary>
		private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

		private PaymentState state = PaymentState.Offline;

		/// <summary>
		/// The server's text for the state; empty when none came.
		/// </summary>
		private string stateValue = String.Empty;

		/// <summary>
		/// A payment without a provider yet; setting ProviderID finds it in the provider tree.
		/// </summary>
		public Payment() : base()
		{
		}

		/// <summary>
		/// A payment to the provider, with its own copy of the provider's fields.
		/// </summary>
		public Payment(Provider provider) : base(provider)
		{
		}

		/// <summary>
		/// A provider the tree does not know (the lookup in ProviderID gives null) is kept as an
		/// empty Provider, so the screens can still read Name and a later ProviderID looks it up
		/// again.
		/// </summary>
		public override Provider Provider
		{
			get {return base.Provider;}
			set {base.Provider = (value == null) ? new Provider() : value;}
		}

		/// <summary>
		/// Offline for a new payment: it waits to be sent (or in the queue).
		/// </summary>
		public PaymentState State
		{
			get {return this.state;}
			set {this.state = value;}
		}

		/// <summary>
		/// The state as text: the server's own words when a report gave them, otherwise the text
		/// of State.
		/// </summary>
		public override string StateValue
		{
			get
			{
				if (this.stateValue != String.Empty)
					return this.stateValue;

				switch (this.State)
				{
					case PaymentState.Successful:	return "Проведён";
					case PaymentState.Unsuccessful:	return "Не проведён";
					case PaymentState.Processing:	return "Обрабатывается";
					case PaymentState.Online:		return "Отправлен";
					default:						return "Не отправлен";
				}
			}
			set {this.stateValue = (value == null) ? String.Empty : value.Trim();}
		}

		public override string ActionText
		{
			get {return "Оплатить";}
		}

		/// <summary>
		/// The state for the server's payment status:
		/// under 25 - not carried out (Unsuccessful, as RefreshStatus also takes them);
		/// 25 to 31 - taken and passed on for processing, not final (Processing), e.g. 27;
		/// 32 to 99 - carried out (Successful), e.g. 32;
		/// 100 and over - refused (Unsuccessful), e.g. 160;
		/// text that is not a number leaves the payment Processing, so its status can be asked
		/// for again.
		/// </summary>
		public PaymentState ResolveState(string status)
		{
			int code;
			try
			{
				code = int.Parse(status.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
			}
			catch
			{
				return PaymentState.Processing;
			}

			if (code < 25)
				return PaymentState.Unsuccessful;
			if (code < 32)
				return PaymentState.Processing;
			if (code < 100)
				return PaymentState.Successful;
			return PaymentState.Unsuccessful;
		}

		#region IXmlSerializable Members

		/// <summary>
		/// Writes the "payment" element of pay.dat with what the queue, the sent list and the
		/// details screen show: transaction, provider, account, amounts, comment, date, state (and
		/// the server's state text), result code, code and the fields with their values.
		/// </summary>
		public void ToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("payment");
			{
				WriteElement(writer, "transaction-number", TransactionID.ToString(CultureInfo.InvariantCulture));
				WriteElement(writer, "prv", ProviderID);
				WriteElement(writer, "account", Account);
				WriteElement(writer, "account-masked", AccountMasked);
				WriteElement(writer, "client-amount", ClientAmount.ToString());
				WriteElement(writer, "amount", Amount.ToString());
				WriteElement(writer, "comment", Comment);
				WriteElement(writer, "date", PayDate.ToString(DateFormat, CultureInfo.InvariantCulture));
				WriteElement(writer, "state", State.ToString());
				if (this.stateValue != String.Empty)
					WriteElement(writer, "state-value", this.stateValue);
				WriteElement(writer, "result-code", ResultCode);
				WriteElement(writer, "code", Code);

				this.Fields.ToXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the "payment" element the reader stands on and leaves the reader on its end
		/// element. A value that cannot be read keeps the default of a new payment.
		/// </summary>
		public void FromXml(XmlTextReader reader)
		{
			if (!(reader.Name == "payment" && reader.NodeType == XmlNodeType.Element) || reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.Name == "payment" && reader.NodeType == XmlNodeType.EndElement)
					break;
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				try
				{
					switch (reader.Name)
					{
						case "transaction-number":
							TransactionID = long.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
							break;
						case "prv":
							ProviderID = reader.ReadString();
							break;
						case "account":
							Account = reader.ReadString();
							break;
						case "account-masked":
							AccountMasked = reader.ReadString();
							break;
						case "client-amount":
							ClientAmount = Money.Parse(reader.ReadString());
							break;
						case "amount":
							Amount = Money.Parse(reader.ReadString());
							break;
						case "comment":
							Comment = reader.ReadString();
							break;
						case "date":
							PayDate = DateTime.ParseExact(reader.ReadString(), DateFormat, CultureInfo.InvariantCulture);
							break;
						case "state":
							State = (PaymentState)Enum.Parse(typeof(PaymentState), reader.ReadString(), true);
							break;
						case "state-value":
							StateValue = reader.ReadString();
							break;
						case "result-code":
							ResultCode = reader.ReadString();
							break;
						case "code":
							Code = reader.ReadString();
							break;
						case "prvfgrp":
							this.Fields.FromXml(reader);
							break;
					}
				}
				catch (Exception ex)
				{
					Global.Log(this, ex, "Платёж: неверное значение в pay.dat: " + reader.Name);
				}
			}
		}

		private static void WriteElement(XmlTextWriter writer, string name, string text)
		{
			writer.WriteStartElement(name);
			writer.WriteString(text == null ? String.Empty : text);
			writer.WriteEndElement();
		}

		#endregion
	}
}
