// Stand-in: the payment server's exchanges of payment systems, favourites, bills and banks (request types
// 40-43, 50-53, 60; README.md, "Exchanges of payment systems, favourites, bills and banks"), which the real
// service answers. Favourites and bills live in this server's memory; payment systems and banks come from
// data/paysystems.txt and data/banks.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace PaymentServer
{
	/// <summary>
	/// A favourite payment of a wallet, kept as the client's "book-item" element.
	/// </summary>
	public class Favourite
	{
		public long Id;
		public string Login = "";
		/// <summary>The book-item element as the client sent it, with the server's id in it.</summary>
		public string Xml = "";
	}

	/// <summary>
	/// Bill states, numbered as the client's BillStatus.
	/// </summary>
	public enum ServerBillStatus
	{
		/// <summary>Waiting for the payer.</summary>
		Invoice = 0,
		/// <summary>Paid: the money went from the payer to the issuer.</summary>
		Accept = 1,
		/// <summary>Rejected by the payer or revoked by the issuer.</summary>
		Reject = 2
	}

	/// <summary>
	/// A bill one wallet (the issuer) makes out to another (the payer).
	/// </summary>
	public class ServerBill
	{
		public long Id;
		/// <summary>The issuer's transaction number for it.</summary>
		public string Txn = "";
		public string Issuer = "";
		public string Payer = "";
		public decimal Amount;
		public string Comment = "";
		public DateTime Date = DateTime.Now;
		public ServerBillStatus Status;
		public bool AlarmSms;
		public bool AcceptCall;
		/// <summary>Who rejected it (the payer) or revoked it (the issuer); empty while open or paid.</summary>
		public string ClosedBy = "";
	}

	public partial class Server
	{
		/// <summary>The SMS notice and the voice confirmation of a bill cost the issuer this much (the bill form says so).</summary>
		public const decimal BillSmsFee = 1.50m;
		public const decimal BillCallFee = 2.00m;

		const string AnswerDateFormat = "dd.MM.yyyy HH:mm:ss";

		/// <summary>Favourites of all wallets.</summary>
		public List<Favourite> Favourites = new List<Favourite>();

		/// <summary>Bills between wallets.</summary>
		public List<ServerBill> Bills = new List<ServerBill>();

		/// <summary>
		/// Answers a request type that Server.cs does not know: the exchanges of payment systems,
		/// favourites, bills and banks. Unknown types get 130.
		/// </summary>
		string HandleOther(string requestType, XmlDocument request, Wallet wallet)
		{
			if (requestType == null || !Names.ContainsKey(requestType))
				return Answer(130);

			string answer;
			int auth = CheckAuth(request, wallet);
			if (auth != 0)
				answer = Answer(auth);
			else
			{
				switch (requestType)
				{
					case "40": answer = PaySystemsList(); break;
					case "41": answer = FavouritesList(wallet); break;
					case "42": answer = FavouriteAdd(request, wallet); break;
					case "43": answer = FavouriteRemove(request, wallet); break;
					case "50": answer = BillCreate(request, wallet); break;
					case "51": answer = BillsList(request, wallet); break;
					case "52": answer = BillSetStatus(request, wallet); break;
					case "53": answer = BillStatuses(request, wallet); break;
					default: answer = BanksList(request); break;
				}
			}

			int from = answer.IndexOf("<result-code>") + "<result-code>".Length;
			Say(requestType + " " + Names[requestType] + " of " + (wallet == null ? "?" : wallet.Login) + ": "
				+ answer.Substring(from, answer.IndexOf("</result-code>") - from));
			return answer;
		}

		static readonly Dictionary<string, string> Names = new Dictionary<string, string>
		{
			{ "40", "payment systems" }, { "41", "favourites" }, { "42", "add favourite" }, { "43", "remove favourite" },
			{ "50", "create bill" }, { "51", "bills" }, { "52", "bill status change" }, { "53", "bill statuses" }, { "60", "banks" }
		};

		#region Data files

		/// <summary>
		/// The non-empty, non-comment lines of a data file split at tabs.
		/// </summary>
		List<string[]> ReadDataFile(string name)
		{
			List<string[]> rows = new List<string[]>();
			foreach (string raw in File.ReadAllLines(Path.Combine(DataDir, name), Encoding.UTF8))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				string[] parts = line.Split('\t');
				for (int i = 0; i < parts.Length; i++)
					parts[i] = parts[i].Trim();
				rows.Add(parts);
			}
			return rows;
		}

		#endregion

		#region 40: payment systems

		string PaySystemsList()
		{
			StringBuilder sb = new StringBuilder();
			int count = 0;
			foreach (string[] row in ReadDataFile("paysystems.txt"))
			{
				sb.Append("<pay-system id=\"" + X(row[0]) + "\" name=\"" + X(row[1]) + "\"/>");
				count++;
			}
			return Answer(0, "<pay-systems count=\"" + count + "\">" + sb + "</pay-systems>");
		}

		#endregion

		#region 41-43: favourites

		string FavouritesList(Wallet wallet)
		{
			StringBuilder sb = new StringBuilder();
			int count = 0;
			foreach (Favourite f in Favourites)
			{
				if (f.Login != wallet.Login)
					continue;
				sb.Append(f.Xml);
				count++;
			}
			return Answer(0, "<address-book count=\"" + count + "\">" + sb + "</address-book>");
		}

		string FavouriteAdd(XmlDocument request, Wallet wallet)
		{
			XmlElement item = request.SelectSingleNode("/request/book-item") as XmlElement;
			if (item == null)
				return Answer(4);

			string prv = ChildText(item, "prv");
			string account = ChildText(item, "account");
			if (prv == "" || account == "")
				return Answer(4);
			if (FindProvider(prv) == null)
				return Answer(130);

			Favourite f = new Favourite();
			f.Id = NewId();
			f.Login = wallet.Login;

			// The item is kept as it came, with the server's id written into it.
			XmlElement id = item["id"];
			if (id == null)
			{
				id = request.CreateElement("id");
				item.PrependChild(id);
			}
			id.InnerText = f.Id.ToString(CultureInfo.InvariantCulture);
			f.Xml = item.OuterXml;

			Favourites.Add(f);
			Say("Избранное " + wallet.Login + ": добавлен №" + f.Id + " (" + ChildText(item, "title") + ", провайдер " + prv + ", счёт " + account + ")");
			return Answer(0, "<book-item-id>" + f.Id + "</book-item-id>");
		}

		string FavouriteRemove(XmlDocument request, Wallet wallet)
		{
			long id;
			if (!long.TryParse((Extra(request, "book-item-id") ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				return Answer(4);

			int removed = Favourites.RemoveAll(f => f.Id == id && f.Login == wallet.Login);
			Say("Избранное " + wallet.Login + ": удалён №" + id + (removed == 0 ? " (его уже не было)" : ""));
			return Answer(0);
		}

		static string ChildText(XmlElement e, string name)
		{
			XmlElement c = e[name];
			return c == null ? "" : c.InnerText.Trim();
		}

		#endregion

		#region 50-53: bills

		string BillCreate(XmlDocument request, Wallet wallet)
		{
			XmlElement bill = request.SelectSingleNode("/request/bill") as XmlElement;
			if (bill == null)
				return Answer(4);

			string payer = OnlyDigits(ChildText(bill, "account-number"));
			if (payer.Length != 10 || payer == wallet.Login)
				return Answer(4);

			Wallet payerWallet;
			if (!Wallets.TryGetValue(payer, out payerWallet) || !payerWallet.Registered)
				return Answer(298);

			decimal amount;
			if (!TryParseMoney(ChildText(bill, "amount"), out amount))
				return Answer(4);
			if (amount <= 0)
				return Answer(241);

			string txn = bill.GetAttribute("transaction-number").Trim();
			if (txn != "" && Bills.Exists(b => b.Issuer == wallet.Login && b.Txn == txn))
				return Answer(215);

			bool sms = Flag(ChildText(bill, "alarm-sms"));
			bool call = Flag(ChildText(bill, "accept-call"));
			decimal fee = (sms ? BillSmsFee : 0) + (call ? BillCallFee : 0);
			if (wallet.Balance < fee)
				return Answer(220);
			wallet.Balance -= fee;

			ServerBill nb = new ServerBill();
			nb.Id = NewId();
			nb.Txn = txn;
			nb.Issuer = wallet.Login;
			nb.Payer = payer;
			nb.Amount = amount;
			nb.Comment = ChildText(bill, "comment");
			nb.AlarmSms = sms;
			nb.AcceptCall = call;
			Bills.Add(nb);

			Say("Счёт №" + nb.Id + ": " + nb.Issuer + " -> " + nb.Payer + ", " + F(amount) + " руб." + (fee > 0 ? " (плата за уведомления " + F(fee) + " руб.)" : ""));
			// The payer's phone is not this device, so the notices are only printed.
			if (sms)
				Say("SMS для " + payer + ": Вам выставлен счёт №" + nb.Id + " на " + F(amount) + " руб. от " + wallet.Login);
			if (call)
				Say("Звонок на " + payer + ": голосовое подтверждение счёта №" + nb.Id);

			return Answer(0, "<bill id=\"" + nb.Id + "\" status=\"" + (int)nb.Status + "\" date=\"" + nb.Date.ToString(AnswerDateFormat, CultureInfo.InvariantCulture) + "\"/>");
		}

		string BillsList(XmlDocument request, Wallet wallet)
		{
			string dir = (Extra(request, "dir") ?? "").Trim();
			DateTime from, to;
			if ((dir != "0" && dir != "1")
				|| !TryParseDate(Extra(request, "date-from"), out from)
				|| !TryParseDate(Extra(request, "date-to"), out to))
				return Answer(4);

			List<ServerBill> found = Bills.FindAll(b =>
				(dir == "0" ? b.Payer == wallet.Login : b.Issuer == wallet.Login)
				&& b.Date.Date >= from.Date && b.Date.Date <= to.Date);
			found.Sort((a, b) => a.Date.CompareTo(b.Date));

			StringBuilder sb = new StringBuilder();
			foreach (ServerBill b in found)
			{
				sb.Append("<bill id=\"" + b.Id + "\" status=\"" + (int)b.Status + "\" status-msg=\"" + X(StatusText(b)) + "\" dir=\"" + dir + "\">");
				sb.Append("<account-number>" + X(dir == "0" ? b.Issuer : b.Payer) + "</account-number>");
				sb.Append("<amount>" + F(b.Amount) + "</amount>");
				sb.Append("<date>" + b.Date.ToString(AnswerDateFormat, CultureInfo.InvariantCulture) + "</date>");
				sb.Append("<comment>" + X(b.Comment) + "</comment>");
				sb.Append("</bill>");
			}
			return Answer(0, "<bills count=\"" + found.Count + "\" dir=\"" + dir + "\">" + sb + "</bills>");
		}

		string BillSetStatus(XmlDocument request, Wallet wallet)
		{
			XmlElement e = request.SelectSingleNode("/request/bill") as XmlElement;
			long id;
			if (e == null || !long.TryParse(e.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				return Answer(4);
			string status = e.GetAttribute("status").Trim();
			if (status != "1" && status != "2")
				return Answer(4);

			ServerBill bill = Bills.Find(b => b.Id == id);
			if (bill == null || (bill.Payer != wallet.Login && bill.Issuer != wallet.Login))
				return Answer(300);
			if (status == "1" && bill.Payer != wallet.Login)
				return Answer(133);
			if (bill.Status != ServerBillStatus.Invoice)
				return Answer(10);

			if (status == "1")
			{
				// The payer's money goes to the issuer: a receipt of the issuer (request-type 31).
				if (wallet.Balance < bill.Amount)
					return Answer(220);
				wallet.Balance -= bill.Amount;
				string comment = "Оплата счёта №" + bill.Id + (bill.Comment != "" ? ": " + bill.Comment : "");
				AddReceipt(bill.Issuer, bill.Payer, bill.Amount, comment);
				bill.Status = ServerBillStatus.Accept;
				Say("Счёт №" + bill.Id + " оплачен: " + bill.Payer + " -> " + bill.Issuer + ", " + F(bill.Amount) + " руб.");
			}
			else
			{
				bill.Status = ServerBillStatus.Reject;
				bill.ClosedBy = wallet.Login;
				Say("Счёт №" + bill.Id + (wallet.Login == bill.Payer ? " отклонён плательщиком " : " отменён выставившим ") + wallet.Login);
			}

			return Answer(0, "<bill id=\"" + bill.Id + "\" status=\"" + (int)bill.Status + "\" status-msg=\"" + X(StatusText(bill)) + "\"/>");
		}

		string BillStatuses(XmlDocument request, Wallet wallet)
		{
			StringBuilder sb = new StringBuilder();
			int count = 0;
			foreach (XmlElement e in request.SelectNodes("/request/status/bill"))
			{
				long id;
				if (!long.TryParse(e.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
					continue;
				ServerBill bill = Bills.Find(b => b.Id == id);
				if (bill == null || (bill.Payer != wallet.Login && bill.Issuer != wallet.Login))
					continue;
				string dir = bill.Payer == wallet.Login ? "0" : "1";
				sb.Append("<bill id=\"" + bill.Id + "\" status=\"" + (int)bill.Status + "\" status-msg=\"" + X(StatusText(bill)) + "\" dir=\"" + dir + "\"/>");
				count++;
			}
			return Answer(0, "<bills count=\"" + count + "\">" + sb + "</bills>");
		}

		/// <summary>
		/// The status in words, telling a rejected bill from a revoked one.
		/// </summary>
		static string StatusText(ServerBill b)
		{
			switch (b.Status)
			{
				case ServerBillStatus.Accept: return "Оплачен";
				case ServerBillStatus.Reject: return b.ClosedBy == b.Issuer ? "Отменён" : "Отклонён";
				default: return "Ожидает оплаты";
			}
		}

		static bool Flag(string s)
		{
			s = s.Trim().ToLowerInvariant();
			return s == "true" || s == "1";
		}

		#endregion

		#region 60: banks

		string BanksList(XmlDocument request)
		{
			string level = (Extra(request, "level") ?? "").Trim();
			string filter = (Extra(request, "filter") ?? "").Trim();
			if (level != "0" && level != "1" && level != "2")
				return Answer(4);

			// Columns: region id, region, city id, city, BIC, bank name.
			List<string> seen = new List<string>();
			StringBuilder sb = new StringBuilder();
			foreach (string[] row in ReadDataFile("banks.txt"))
			{
				string id, name;
				if (level == "0")
				{
					id = row[0]; name = row[1];
				}
				else if (level == "1")
				{
					if (row[0] != filter)
						continue;
					id = row[2]; name = row[3];
				}
				else
				{
					if (row[2] != filter)
						continue;
					id = row[4]; name = row[5];
				}
				if (seen.Contains(id))
					continue;
				seen.Add(id);
				sb.Append("<bank id=\"" + X(id) + "\" name=\"" + X(name) + "\"/>");
			}
			return Answer(0, "<banks level=\"" + level + "\" count=\"" + seen.Count + "\">" + sb + "</banks>");
		}

		#endregion
	}
}
