/*
 * A saved payment template with an ID and a title that reads and writes itself as a "book-item"
 * XML element and can be turned into a new Payment. Only the client amount goes to XML, so after
 * loading, the charged Amount is worked out again lazily by PaymentBase.
 */
using System.Xml;

namespace MW.Core
{
	public class AddressBookItem : PaymentBase, IXmlSerializable
	{
		private string id = string.Empty;

		private string title = string.Empty;

		public string ID
		{
			get {return this.id;}
			set {this.id = value;}
		}

		public string Title
		{
			get {return this.title;}
			set {this.title = value;}
		}

		public override string ActionText
		{
			get {return "Оплатить сейчас";}
		}

		/// <summary>
		/// Address book entries have no payment state: the value is always empty and assignments
		/// are ignored.
		/// </summary>
		public override string StateValue
		{
			get {return string.Empty;}
			set {}
		}

		/// <summary>
		/// Builds a new Payment from the template without its ID and Title. Reading this.Amount may
		/// first compute it from ClientAmount in PaymentBase's lazy getter. Both amounts are passed
		/// through Clone(), and the new payment's Fields is cleared before the template's field
		/// items are added.
		/// </summary>
		public Payment ToPayment()
		{
			Payment p = new Payment();
			p.Account = this.Account;  
			p.AccountMasked = this.AccountMasked;  
			p.Amount = (Money)this.Amount.Clone();
            p.ClientAmount = (Money)this.ClientAmount.Clone();
			p.Comment = this.Comment;  
			p.PayDate = this.PayDate;  
			p.ProviderID = this.ProviderID;  
			p.Provider = this.Provider;  
			p.ResultCode = this.ResultCode;  
			p.Code = this.Code;
            p.Fields.Clear();
            foreach (FieldItem fi in this.Fields)
			{
				p.Fields.Add(fi);
			}
			
			return p;
		}

		public void ToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("book-item");
			{
				writer.WriteStartElement("id");
				writer.WriteString(ID);
				writer.WriteEndElement();

				writer.WriteStartElement("title");
				writer.WriteString(Title);
				writer.WriteEndElement();

				writer.WriteStartElement("prv");
				writer.WriteString(ProviderID);
				writer.WriteEndElement();

				writer.WriteStartElement("account");
				writer.WriteString(Account);
				writer.WriteEndElement();

				writer.WriteStartElement("amount");
                // Only ClientAmount is written; FromXml restores it with Money.Parse.
                writer.WriteString(ClientAmount.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("comment");
				writer.WriteString(Comment);
				writer.WriteEndElement();

				this.Fields.ToXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Works only when the reader is on a "book-item" start element; it reads children up to
		/// the matching end element and skips element names it does not know.
		/// </summary>
		public void FromXml(XmlTextReader reader)
		{
			if (reader.Name=="book-item" && reader.NodeType==XmlNodeType.Element)
			{
				while (reader.Read())
				{
					if (reader.Name=="book-item" && reader.NodeType==XmlNodeType.EndElement)
						break;
					
					if (reader.Name=="id" && reader.NodeType==XmlNodeType.Element)
					{
						this.ID = reader.ReadString();
					}
					
					if (reader.Name=="title" && reader.NodeType==XmlNodeType.Element)
					{
						this.title = reader.ReadString();
					}
					
					if (reader.Name=="prv" && reader.NodeType==XmlNodeType.Element)
					{
						this.ProviderID = reader.ReadString();
					}
					
					if (reader.Name=="account" && reader.NodeType==XmlNodeType.Element)
					{
						this.Account = reader.ReadString();
						// The stored account also becomes the masked account, since no masked form
						// is saved.
						this.AccountMasked = Account;
					}

					if (reader.Name=="amount" && reader.NodeType==XmlNodeType.Element)
					{
                        this.ClientAmount = Money.Parse(reader.ReadString());
					}

					if (reader.Name=="comment" && reader.NodeType==XmlNodeType.Element)
					{
						this.Comment = reader.ReadString();
					}

					// fields
					if (reader.Name=="prvfgrp" && reader.NodeType==XmlNodeType.Element)
					{
						// Parsing of the field group is handed to Fields.FromXml at its "prvfgrp"
						// element.
						this.Fields.FromXml(reader);
					}

				}
			}
		}
	}
}
