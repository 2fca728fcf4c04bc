using System;
using System.Collections;
using System.Xml;

namespace MW.Core
{
	/// <summary>
	/// One input field of a provider's form: the name the server knows it by, its title, the
	/// regular-expression mask and the length as the provider tree gives them, and the value the
	/// user entered.
	/// </summary>
	public class FieldItem : ICloneable
	{
		private string name = String.Empty;
		private string title = String.Empty;
		private string mask = String.Empty;
		private string length = String.Empty;
		private string fieldValue = String.Empty;
		private string valueMasked = String.Empty;

		/// <summary>
		/// Name sent to the server; the field named "account" holds the payment's account.
		/// </summary>
		public string Name
		{
			get {return this.name;}
			set {this.name = value;}
		}

		public string Title
		{
			get {return this.title;}
			set {this.title = value;}
		}

		/// <summary>
		/// Regular expression that MaskedEdit turns into an input mask, e.g. "(\d{3})\d{3}-\d{2}-\d{2}".
		/// </summary>
		public string Mask
		{
			get {return this.mask;}
			set {this.mask = value;}
		}

		/// <summary>
		/// Maximum length as text, as the provider tree gives it; callers int.Parse it.
		/// </summary>
		public string Length
		{
			get {return this.length;}
			set {this.length = value;}
		}

		/// <summary>
		/// Value as sent to the server (without the mask's literals).
		/// </summary>
		public string Value
		{
			get {return this.fieldValue;}
			set {this.fieldValue = (value == null) ? String.Empty : value;}
		}

		/// <summary>
		/// Value as shown in the form, with the mask's literals.
		/// </summary>
		public string ValueMasked
		{
			get {return this.valueMasked;}
			set {this.valueMasked = (value == null) ? String.Empty : value;}
		}

		#region ICloneable Members

		public object Clone()
		{
			return this.MemberwiseClone();
		}

		#endregion
	}

	/// <summary>
	/// The fields of one provider form ("prvfgrp" in the provider tree), in display order.
	/// </summary>
	public class FieldItemGroup : IEnumerable, ICloneable
	{
		private string id = String.Empty;
		private ArrayList list = new ArrayList();

		public string ID
		{
			get {return this.id;}
			set {this.id = value;}
		}

		public int Add(FieldItem item)
		{
			return list.Add(item);
		}

		public void Clear()
		{
			list.Clear();
		}

		public int Count
		{
			get {return list.Count;}
		}

		public FieldItem this[int index]
		{
			get {return (FieldItem)list[index];}
		}

		/// <summary>
		/// The field named "account", or null when the group has none.
		/// </summary>
		public FieldItem Account
		{
			get
			{
				foreach (FieldItem fi in list)
					if (fi.Name == "account")
						return fi;
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#region ICloneable Members

		/// <summary>
		/// Copies the fields too, so a payment can fill in its own copy without changing the
		/// provider's group.
		/// </summary>
		public object Clone()
		{
			FieldItemGroup g = new FieldItemGroup();
			g.ID = this.ID;
			foreach (FieldItem fi in list)
				g.Add((FieldItem)fi.Clone());
			return g;
		}

		#endregion

		#region Xml

		/// <summary>
		/// Writes the group as the provider tree has it, &lt;prvfgrp id="…"&gt; with a &lt;field fn fm fl
		/// ft&gt; per field, and adds the entered value (fv) and its masked text (fvm) when present.
		/// </summary>
		public void ToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("prvfgrp");
			writer.WriteAttributeString("id", ID);
			foreach (FieldItem fi in list)
			{
				writer.WriteStartElement("field");
				writer.WriteAttributeString("fn", fi.Name);
				writer.WriteAttributeString("fm", fi.Mask);
				writer.WriteAttributeString("fl", fi.Length);
				writer.WriteAttributeString("ft", fi.Title);
				if (fi.Value != String.Empty)
					writer.WriteAttributeString("fv", fi.Value);
				if (fi.ValueMasked != String.Empty)
					writer.WriteAttributeString("fvm", fi.ValueMasked);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the fields of the prvfgrp element the reader stands on, replacing the current
		/// ones, and leaves the reader on that element's end (or on the element itself when it is
		/// empty), so the caller's next Read goes on after it.
		/// </summary>
		public void FromXml(XmlTextReader reader)
		{
			if (!(reader.Name == "prvfgrp" && reader.NodeType == XmlNodeType.Element))
				return;

			Clear();
			ID = Attribute(reader, "id");

			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.Name == "prvfgrp" && reader.NodeType == XmlNodeType.EndElement)
					break;

				if (reader.Name == "field" && reader.NodeType == XmlNodeType.Element)
				{
					FieldItem fi = new FieldItem();
					fi.Name = Attribute(reader, "fn");
					fi.Mask = Attribute(reader, "fm");
					fi.Length = Attribute(reader, "fl");
					fi.Title = Attribute(reader, "ft");
					fi.Value = Attribute(reader, "fv");
					fi.ValueMasked = Attribute(reader, "fvm");
					Add(fi);
				}
			}
		}

		private static string Attribute(XmlTextReader reader, string name)
		{
			string s = reader.GetAttribute(name);
			return (s == null) ? String.Empty : s;
		}

		#endregion
	}

	/// <summary>
	/// All field groups of the provider tree, found by their ID.
	/// </summary>
	public class FieldGroupCollection
	{
		private ArrayList list = new ArrayList();

		/// <summary>
		/// A group with an ID already present replaces the old one, so loading the tree again does
		/// not leave stale groups in front of the new ones.
		/// </summary>
		public void Add(FieldItemGroup group)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (((FieldItemGroup)list[i]).ID == group.ID)
				{
					list[i] = group;
					return;
				}
			}
			list.Add(group);
		}

		/// <summary>
		/// The group with this ID, or null when there is none (yet): providers are added to the
		/// tree before the groups are read, and folders have no group at all.
		/// </summary>
		public FieldItemGroup this[string id]
		{
			get
			{
				if (id == null)
					return null;
				foreach (FieldItemGroup g in list)
					if (g.ID == id)
						return g;
				return null;
			}
		}
	}
}
