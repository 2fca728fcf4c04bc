using System;

namespace MW.Core
{
	/// <summary>
	/// A node of the provider tree: a folder (prvgrp) or a provider that takes payments (prv,
	/// prvpin). A new Provider has an empty ID and stands for "no provider yet".
	/// </summary>
	public class Provider
	{
		private string id = String.Empty;
		private string name = String.Empty;
		private string pos = String.Empty;
		private string comment = String.Empty;
		private string sum = "0";
		private double cms = 0.0;

		/// <summary>
		/// True for a folder of the tree.
		/// </summary>
		internal bool isDir = false;

		/// <summary>
		/// ID of the folder holding this node; "0" at the top level.
		/// </summary>
		internal string parentid = "0";

		/// <summary>
		/// ID of the field group (fgrp) of the provider's form; null for folders.
		/// </summary>
		internal string fieldGroup = null;

		/// <summary>
		/// The field group itself, bound by the tree once the groups are read; null until then.
		/// </summary>
		internal FieldItemGroup fields = null;

		/// <summary>
		/// The tree collection this provider was added to last.
		/// </summary>
		internal ProviderTree.ProviderTreeCollection treeColl = null;

		public string ID
		{
			get {return this.id;}
			set {this.id = value;}
		}

		public string Name
		{
			get {return this.name;}
			set {this.name = value;}
		}

		/// <summary>
		/// Position in its folder as the server gives it (text).
		/// </summary>
		public string Pos
		{
			get {return this.pos;}
			set {this.pos = value;}
		}

		public string Comment
		{
			get {return this.comment;}
			set {this.comment = value;}
		}

		/// <summary>
		/// Fixed amount in rubles ("0" when the user enters the amount), read with Money.Parse.
		/// </summary>
		public string Sum
		{
			get {return this.sum;}
			set {this.sum = value;}
		}

		/// <summary>
		/// Commission in percent.
		/// </summary>
		public double Cms
		{
			get {return this.cms;}
			set {this.cms = value;}
		}

		public bool IsDir
		{
			get {return this.isDir;}
		}

		/// <summary>
		/// The fields of the provider's form; an empty group when the provider has none.
		/// </summary>
		public FieldItemGroup Fields
		{
			get
			{
				if (this.fields == null)
					return new FieldItemGroup();
				return this.fields;
			}
		}

		/// <summary>
		/// The field named "account" of the provider's group, or null when there is none.
		/// </summary>
		public FieldItem Account
		{
			get {return this.Fields.Account;}
		}
	}
}
