// Stand-in: the payment service's provider list (request-type 17) and the checks it makes on a payment's
// provider, account and fields. The tree comes from the data file data/providers.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace PaymentServer
{
	/// <summary>
	/// A field of a field group (prvfgrp/field): fn, fm, fl, ft.
	/// </summary>
	public class ServerField
	{
		public string Name = "";
		public string Mask = "";
		public int Length = 255;
		public string Title = "";
	}

	/// <summary>
	/// A provider one can pay (prv or prvpin of the tree).
	/// </summary>
	public class ServerProvider
	{
		public string Id = "";
		public string Name = "";
		/// <summary>prvpin: the payment buys a code (PIN, licence key) that the server hands out when done.</summary>
		public bool IsPin;
		/// <summary>Fixed amount (sum), 0 = any amount.</summary>
		public decimal Sum;
		/// <summary>Commission in percent (c).</summary>
		public decimal Cms;
		/// <summary>Smallest and largest amount taken (server-only attributes min / max).</summary>
		public decimal Min = 1m, Max = 15000m;
		/// <summary>Field group id (fgrp).</summary>
		public string FieldGroup = "";
	}

	public partial class Server
	{
		XmlDocument providerDoc;
		DateTime providerFileTime;
		string configId = "";
		Dictionary<string, ServerProvider> providers = new Dictionary<string, ServerProvider>();
		Dictionary<string, List<ServerField>> fieldGroups = new Dictionary<string, List<ServerField>>();

		string ProviderFile
		{
			get { return Path.Combine(DataDir, "providers.xml"); }
		}

		/// <summary>
		/// Reads data/providers.xml again when it changed (so an edited file takes effect without a restart).
		/// </summary>
		void LoadProviders()
		{
			string file = ProviderFile;
			if (!File.Exists(file))
			{
				if (providerDoc == null)
					Say("no provider data file " + file);
				return;
			}
			DateTime time = File.GetLastWriteTimeUtc(file);
			if (providerDoc != null && time == providerFileTime)
				return;

			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			List<XmlNode> comments = new List<XmlNode>();
			foreach (XmlNode n in doc.SelectNodes("//comment()"))
				comments.Add(n);
			foreach (XmlNode n in comments)
				n.ParentNode.RemoveChild(n);

			Dictionary<string, ServerProvider> prv = new Dictionary<string, ServerProvider>();
			Dictionary<string, List<ServerField>> groups = new Dictionary<string, List<ServerField>>();
			HashSet<string> ids = new HashSet<string>();
			foreach (XmlElement e in doc.GetElementsByTagName("*"))
			{
				string id = null;
				if (e.Name == "prvgrp")
					id = e.GetAttribute("id");
				else if (e.Name == "prv" || e.Name == "prvpin")
				{
					id = e.GetAttribute("pid");
					ServerProvider p = new ServerProvider();
					p.Id = id;
					p.Name = e.GetAttribute("pn");
					p.IsPin = e.Name == "prvpin";
					decimal d;
					if (e.HasAttribute("c") && decimal.TryParse(e.GetAttribute("c"), NumberStyles.Number, Inv, out d))
						p.Cms = d;
					if (e.HasAttribute("min") && decimal.TryParse(e.GetAttribute("min"), NumberStyles.Number, Inv, out d))
						p.Min = d;
					if (e.HasAttribute("max") && decimal.TryParse(e.GetAttribute("max"), NumberStyles.Number, Inv, out d))
						p.Max = d;
					XmlNode sum = e.SelectSingleNode("sum");
					if (sum != null && decimal.TryParse(sum.InnerText.Trim(), NumberStyles.Number, Inv, out d))
						p.Sum = d;
					XmlNode fgrp = e.SelectSingleNode("fgrp");
					if (fgrp != null)
						p.FieldGroup = fgrp.InnerText.Trim();
					prv[id] = p;
				}
				else if (e.Name == "prvfgrp")
				{
					List<ServerField> fields = new List<ServerField>();
					foreach (XmlElement f in e.GetElementsByTagName("field"))
					{
						ServerField sf = new ServerField();
						sf.Name = f.GetAttribute("fn");
						sf.Mask = f.GetAttribute("fm");
						int l;
						sf.Length = int.TryParse(f.GetAttribute("fl"), out l) && l > 0 ? l : 255;
						sf.Title = f.GetAttribute("ft");
						fields.Add(sf);
					}
					groups[e.GetAttribute("id")] = fields;
				}
				// The client's tree screens look children up by parent id and take ids for integers: an id used
				// twice (a group and a provider) would mix their children.
				if (id != null)
				{
					int dummy;
					if (!int.TryParse(id, out dummy))
						Say("providers.xml: id \"" + id + "\" is not an integer");
					if (!ids.Add(id))
						Say("providers.xml: id " + id + " is used twice");
				}
			}

			providerDoc = doc;
			providerFileTime = time;
			providers = prv;
			fieldGroups = groups;
			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(file));
			configId = BitConverter.ToUInt32(hash, 0).ToString(Inv);
			Say("provider tree: " + prv.Count + " providers, " + groups.Count + " field groups (configuration-id " + configId + ")");
		}

		/// <summary>
		/// The provider one can pay with this id (prv / prvpin), or null (unknown, or a group).
		/// </summary>
		public ServerProvider FindProvider(string id)
		{
			LoadProviders();
			ServerProvider p;
			if (id != null && providers.TryGetValue(id.Trim(), out p))
				return p;
			return null;
		}

		/// <summary>
		/// The fields of a provider's field group (empty when it has none).
		/// </summary>
		public List<ServerField> FieldsOf(ServerProvider p)
		{
			List<ServerField> f;
			if (p != null && fieldGroups.TryGetValue(p.FieldGroup, out f))
				return f;
			return new List<ServerField>();
		}

		/// <summary>
		/// Id of the provider list the client was last given (changes when the data file changes).
		/// </summary>
		public string ConfigurationId
		{
			get
			{
				LoadProviders();
				return configId;
			}
		}

		/// <summary>
		/// The tree as the answer's inner XML: the data file's prvgrp / prv / prvpin / prvfgrp elements,
		/// without whitespace between elements.
		/// </summary>
		string ProviderTreeXml()
		{
			LoadProviders();
			if (providerDoc == null)
				return "";
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode n in providerDoc.DocumentElement.ChildNodes)
				if (n.NodeType == XmlNodeType.Element)
					sb.Append(n.OuterXml);
			return sb.ToString();
		}

		/// <summary>
		/// Whether a value keeps to a field mask as the client's MaskedEdit.SetInputMaskFromRegex reads it:
		/// \d{n} n digits, \d+ / \d* digits, \w{n} n characters, \w+ / \w* text, anything else a literal shown in
		/// the edit box ("(", ")", "-"). The value may come with the literals (the masked text) or without them
		/// (the bare value, as in the SMS payment).
		/// </summary>
		public static bool MatchesMask(string mask, int length, string value)
		{
			value = (value ?? "").Trim();
			if (string.IsNullOrEmpty(mask) || mask == "\\w*")
				return value.Length <= length;
			if (mask == "\\w+")
				return value.Length > 0 && value.Length <= length;
			if (mask == "\\w+@\\w+")
				return Regex.IsMatch(value, "^[^@\\s]+@[^@\\s]+$");

			StringBuilder re = new StringBuilder("^");
			int i = 0;
			while (i < mask.Length)
			{
				if (mask[i] == '\\' && i + 1 < mask.Length && (mask[i + 1] == 'd' || mask[i + 1] == 'w'))
				{
					string cls = mask[i + 1] == 'd' ? "[0-9]" : "[^_]";
					i += 2;
					if (i < mask.Length && mask[i] == '{')
					{
						int close = mask.IndexOf('}', i);
						if (close < 0)
							return false;
						re.Append(cls).Append('{').Append(mask.Substring(i + 1, close - i - 1)).Append('}');
						i = close + 1;
					}
					else if (i < mask.Length && (mask[i] == '+' || mask[i] == '*'))
					{
						re.Append(cls).Append(mask[i] == '+' ? "+" : "*");
						i++;
					}
					else
						re.Append(cls);
				}
				else
				{
					char c = mask[i] == '\\' && i + 1 < mask.Length ? mask[++i] : mask[i];
					re.Append("(?:").Append(Regex.Escape(c.ToString())).Append(")?");
					i++;
				}
			}
			re.Append('$');
			return Regex.IsMatch(value, re.ToString());
		}
	}
}
