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
	/// A field of a field group (prvfgrp/field): fn, fm, fl.
	/// </summary>
	public class ServerField
	{
		public string Name = "";
		public string Mask = "";
		public int Length;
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
		string configId;
		Dictionary<string, ServerProvider> providers = new Dictionary<string, ServerProvider>();
		Dictionary<string, List<ServerField>> fieldGroups = new Dictionary<string, List<ServerField>>();

		/// <summary>
		/// Reads data/providers.xml; the configuration-id is taken from the file's MD5.
		/// </summary>
		void LoadProviders()
		{
			string file = Path.Combine(DataDir, "providers.xml");
			providerDoc = new XmlDocument();
			providerDoc.Load(file);

			foreach (XmlElement e in providerDoc.GetElementsByTagName("*"))
			{
				if (e.Name == "prv" || e.Name == "prvpin")
				{
					ServerProvider p = new ServerProvider();
					p.Id = e.GetAttribute("pid");
					p.Name = e.GetAttribute("pn");
					p.IsPin = e.Name == "prvpin";
					decimal d;
					if (decimal.TryParse(e.GetAttribute("c"), NumberStyles.Number, Inv, out d))
						p.Cms = d;
					if (decimal.TryParse(e.GetAttribute("min"), NumberStyles.Number, Inv, out d))
						p.Min = d;
					if (decimal.TryParse(e.GetAttribute("max"), NumberStyles.Number, Inv, out d))
						p.Max = d;
					XmlNode sum = e.SelectSingleNode("sum");
					if (sum != null && decimal.TryParse(sum.InnerText.Trim(), NumberStyles.Number, Inv, out d))
						p.Sum = d;
					XmlNode fgrp = e.SelectSingleNode("fgrp");
					if (fgrp != null)
						p.FieldGroup = fgrp.InnerText.Trim();
					providers[p.Id] = p;
				}
				else if (e.Name == "prvfgrp")
				{
					List<ServerField> fields = new List<ServerField>();
					foreach (XmlElement f in e.GetElementsByTagName("field"))
					{
						ServerField sf = new ServerField();
						sf.Name = f.GetAttribute("fn");
						sf.Mask = f.GetAttribute("fm");
						sf.Length = int.Parse(f.GetAttribute("fl"), Inv);
						fields.Add(sf);
					}
					fieldGroups[e.GetAttribute("id")] = fields;
				}
			}

			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(file));
			configId = BitConverter.ToUInt32(hash, 0).ToString(Inv);
			Say("provider tree: " + providers.Count + " providers, " + fieldGroups.Count + " field groups (configuration-id " + configId + ")");
		}

		/// <summary>
		/// The provider one can pay with this id (prv / prvpin), or null (unknown, or a group).
		/// </summary>
		public ServerProvider FindProvider(string id)
		{
			ServerProvider p;
			providers.TryGetValue(id, out p);
			return p;
		}

		/// <summary>
		/// The fields of a provider's field group (empty when it has none).
		/// </summary>
		public List<ServerField> FieldsOf(ServerProvider p)
		{
			List<ServerField> f;
			if (fieldGroups.TryGetValue(p.FieldGroup, out f))
				return f;
			return new List<ServerField>();
		}

		/// <summary>
		/// The tree as the answer's inner XML: the data file's prvgrp / prv / prvpin / prvfgrp elements,
		/// without whitespace between elements.
		/// </summary>
		string ProviderTreeXml()
		{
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
			if (mask == "\\w*")
				return value.Length <= length;
			if (mask == "\\w+")
				return value.Length > 0 && value.Length <= length;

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
