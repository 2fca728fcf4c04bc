// Stand-in: the payment service's answers to the exchanges of the existing client code — registration (20),
// balance (3), payments and their statuses (10), day report (8), incoming funds (31), provider tree (17) —
// and to the SMS the client sends (registration, payment, new code / password, free calls).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace PaymentServer
{
	public partial class Server
	{
		/// <summary>Where the server's SMS come from.</summary>
		public const string SmsFromRegistration = "mobw", SmsFromService = "7015", SmsFromPassword = "+70000000000",
			SmsFromFreeCalls = "5550", SmsFromShop = "MobWallet";

		#region Registration (20)

		/// <summary>
		/// request-type 20. forAccept 0: a new wallet, not confirmed, with a code sent by SMS; forAccept 1: the code
		/// is checked and the wallet confirmed.
		/// </summary>
		string HandleRegistration(XmlDocument request)
		{
			string phone = (Extra(request, "phone") ?? "").Trim();
			string forAccept = (Extra(request, "forAccept") ?? "0").Trim();
			string md5 = Extra(request, "password-md5");
			string plain = Extra(request, "password");
			int code;
			if (forAccept == "1")
			{
				code = Confirm(phone, plain ?? md5, Extra(request, "acceptCode"));
				Say("20 confirmation of " + phone + ": " + code);
			}
			else
			{
				code = Register(phone, md5 != null ? md5.Trim() : MW.Core.Crypt.Crypt.GetMD5((plain ?? "").Trim()));
				Say("20 registration of " + phone + ": " + code);
			}
			return Answer(code);
		}

		/// <summary>
		/// Makes a wallet (or renews the password of one not yet confirmed) and sends its code by SMS.
		/// 0, 4 (not a 10-digit number), 299 (already registered).
		/// </summary>
		public int Register(string phone, string passwordMd5)
		{
			if (phone.Length != 10 || !IsDigits(phone))
				return 4;
			Wallet w;
			if (Wallets.TryGetValue(phone, out w))
			{
				if (w.Registered)
					return 299;
			}
			else
			{
				w = new Wallet();
				w.Login = phone;
				w.Balance = StartBalance;
				w.Code = RandomDigits(5);
				Wallets[phone] = w;
			}
			w.PasswordMd5 = passwordMd5;
			Say("confirmation code of " + phone + ": " + w.Code);
			SendSms(SmsFromRegistration, "Код подтверждения регистрации в Мобильном кошельке = " + w.Code);
			return 0;
		}

		/// <summary>
		/// Confirms a wallet. password: the password as typed or its MD5. 0, 318 (no registration asked),
		/// 299 (confirmed already), 150 (wrong password), 297 (wrong code).
		/// </summary>
		public int Confirm(string phone, string password, string acceptCode)
		{
			Wallet w;
			if (!Wallets.TryGetValue(phone ?? "", out w))
				return 318;
			if (w.Registered)
				return 299;
			if (!PasswordMatches(w, password))
				return 150;
			if ((acceptCode ?? "").Trim() != w.Code)
				return 297;
			w.Registered = true;
			Say("wallet " + phone + " confirmed, balance " + F(w.Balance));
			return 0;
		}

		static bool PasswordMatches(Wallet w, string password)
		{
			password = (password ?? "").Trim();
			return string.Compare(password, w.PasswordMd5, StringComparison.OrdinalIgnoreCase) == 0
				|| MW.Core.Crypt.Crypt.GetMD5(password) == w.PasswordMd5;
		}

		static bool IsDigits(string s)
		{
			foreach (char c in s)
				if (c < '0' || c > '9')
					return false;
			return s.Length > 0;
		}

		#endregion

		#region Balance (3)

		string HandleBalance(XmlDocument request, Wallet wallet)
		{
			int code = CheckAuth(request, wallet);
			Say("3 balance of " + RequestLogin(request) + ": " + code + (code == 0 ? ", " + F(wallet.Balance) : ""));
			if (code != 0)
				return Answer(code);
			return Answer(0, "<extra name=\"BALANCE\">" + F(wallet.Balance) + "</extra>");
		}

		#endregion

		#region Payments and their statuses (10)

		/// <summary>
		/// request-type 10: &lt;auth&gt; with payments to carry out, or &lt;status&gt; with the transaction numbers
		/// asked about.
		/// </summary>
		string HandlePayments(XmlDocument request, Wallet wallet)
		{
			int code = CheckAuth(request, wallet);
			XmlNode auth = request.DocumentElement.SelectSingleNode("auth");
			XmlNode status = request.DocumentElement.SelectSingleNode("status");
			StringBuilder list = new StringBuilder();
			int count = 0;
			decimal sum = 0;

			if (auth != null)
			{
				foreach (XmlNode pn in auth.SelectNodes("payment"))
				{
					string txn = Elem(pn, "transaction-number");
					ServerPayment p;
					if (code != 0)
					{
						// Not taken at all: the client shows each payment refused with the reason.
						p = new ServerPayment();
						p.Txn = txn;
						p.Status = ServerPaymentStatus.Failed;
						p.ResultCode = code;
						Say("10 payment " + txn + " of " + RequestLogin(request) + ": " + code);
					}
					else
					{
						Dictionary<string, string> extras = new Dictionary<string, string>();
						foreach (XmlNode e in pn.SelectNodes("extra"))
							if (e.Attributes["name"] != null)
								extras[e.Attributes["name"].Value] = e.InnerText;
						p = TakePayment(wallet, txn, Elem(pn, "to/service-id"), Elem(pn, "to/account-number"),
							Elem(pn, "to/amount") ?? Elem(pn, "from/amount"), extras, Elem(pn, "from/service-id"), false);
					}
					list.Append(PaymentAttributes(p));
					count++;
					sum += p.Amount;
				}
			}
			else if (status != null && code == 0)
			{
				foreach (XmlNode pn in status.SelectNodes("payment"))
				{
					ServerPayment p = FindPayment(wallet.Login, (Elem(pn, "transaction-number") ?? "").Trim());
					// A payment the server never got (an SMS still on its way) is left out: it stays in
					// processing on the client.
					if (p == null)
						continue;
					Advance(p);
					list.Append(PaymentAttributes(p));
					count++;
					sum += p.Amount;
				}
				Say("10 statuses of " + wallet.Login + ": " + count + " of " + status.SelectNodes("payment").Count + " known");
			}
			else if (code != 0)
			{
				Say("10 statuses of " + RequestLogin(request) + ": " + code);
				return Answer(code);
			}
			else
				return Answer(4);

			return Answer(code, "<configuration-id>" + X(configId) + "</configuration-id><payments-list count=\""
				+ count + "\" sum=\"" + F(sum) + "\" response-type=\"0\">" + list + "</payments-list>");
		}

		/// <summary>
		/// A payment as the client reads it: one empty element with attributes (the status reader also matches
		/// end elements, so the element must have no end tag).
		/// </summary>
		static string PaymentAttributes(ServerPayment p)
		{
			string final = p.Status == ServerPaymentStatus.Processing ? "false" : "true";
			string fatal = p.Status == ServerPaymentStatus.Failed ? "true" : "false";
			return "<payment status=\"" + (int)p.Status + "\" transaction-number=\"" + X(p.Txn) + "\" fatal-error=\"" + fatal
				+ "\" final-status=\"" + final + "\" result-code=\"" + p.ResultCode + "\" code=\"" + X(p.Code) + "\"/>";
		}

		public ServerPayment FindPayment(string login, string txn)
		{
			for (int i = Payments.Count - 1; i >= 0; i--)
				if (Payments[i].Login == login && Payments[i].Txn == txn)
					return Payments[i];
			return null;
		}

		/// <summary>
		/// Takes a payment: checks it, takes the amount from the wallet and leaves it in processing; or records it
		/// refused with the reason. A transaction number sent again with the same payment gets that payment back.
		/// </summary>
		public ServerPayment TakePayment(Wallet wallet, string txn, string providerId, string account, string amount,
			Dictionary<string, string> extras, string paySystem, bool bySms)
		{
			providerId = (providerId ?? "").Trim();
			account = (account ?? "").Trim();
			decimal sum;
			bool amountOk = TryParseMoney(amount, out sum);

			ServerPayment p = FindPayment(wallet.Login, txn);
			if (p != null)
			{
				if (p.ProviderId == providerId && p.Account == account && p.Amount == sum)
				{
					Advance(p);
					Say("payment " + txn + " of " + wallet.Login + " sent again: " + p.Status);
					return p;
				}
				ServerPayment dup = new ServerPayment();
				dup.Txn = txn;
				dup.Login = wallet.Login;
				dup.Status = ServerPaymentStatus.Failed;
				dup.ResultCode = 215;
				Say("payment " + txn + " of " + wallet.Login + ": 215 (another payment has this number)");
				return dup;
			}

			p = new ServerPayment();
			p.Txn = txn;
			p.Login = wallet.Login;
			p.ProviderId = providerId;
			p.Account = account;
			p.Amount = amountOk ? sum : 0;
			p.PaySystem = (paySystem ?? "").Trim();
			p.Extras = extras ?? new Dictionary<string, string>();

			ServerProvider prv = FindProvider(providerId);
			int code = 0;
			if (prv == null)
				code = 130;
			else if (!amountOk || sum <= 0 || sum < prv.Min || (prv.Sum > 0 && sum < prv.Sum))
				code = 241;
			else if (sum > prv.Max || (prv.Sum > 0 && sum > prv.Sum))
				code = 242;
			else
			{
				foreach (ServerField f in FieldsOf(prv))
				{
					string value;
					if (f.Name == "account")
						value = account;
					else if (!p.Extras.TryGetValue(f.Name, out value))
						value = "";
					if (!MatchesMask(f.Mask, f.Length, value))
					{
						code = 4;
						break;
					}
				}
				if (code == 0 && account.Length == 0)
					code = 4;
			}
			if (code == 0 && sum > wallet.Balance)
				code = 220;

			if (code == 0)
			{
				wallet.Balance -= sum;
				p.AmountToProvider = Math.Round(sum * 100m / (100m + prv.Cms), 2);
				p.Status = ServerPaymentStatus.Processing;
			}
			else
			{
				p.Status = ServerPaymentStatus.Failed;
				p.ResultCode = code;
			}
			Payments.Add(p);
			Say((bySms ? "SMS payment " : "10 payment ") + txn + " of " + wallet.Login + ": " + F(sum) + " to " + providerId
				+ " account " + account + ": " + (code == 0 ? "taken, balance " + F(wallet.Balance) : "refused " + code));
			return p;
		}

		/// <summary>
		/// A payment in processing is carried out once ProcessingSeconds have passed: a prvpin payment gets its
		/// code (sent by SMS when the account is the device's own number), a transfer (501) its code for getting
		/// the money.
		/// </summary>
		public void Advance(ServerPayment p)
		{
			if (p.Status != ServerPaymentStatus.Processing || (DateTime.Now - p.Date).TotalSeconds < ProcessingSeconds)
				return;
			p.Status = ServerPaymentStatus.Done;
			ServerProvider prv = FindProvider(p.ProviderId);
			if (prv != null && prv.IsPin)
			{
				p.Code = RandomDigits(4) + "-" + RandomDigits(4) + "-" + RandomDigits(4);
				string own = OwnLogin();
				if (own != null && OnlyDigits(p.Account).EndsWith(own))
					SendSms(SmsFromShop, "Оплачено: " + prv.Name + ". Ваш код: " + p.Code);
			}
			else if (p.ProviderId == "501")
				p.Code = RandomDigits(8);
			Say("payment " + p.Txn + " of " + p.Login + " carried out" + (p.Code.Length > 0 ? ", code " + p.Code : ""));
		}

		static string OnlyDigits(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s ?? "")
				if (c >= '0' && c <= '9')
					sb.Append(c);
			return sb.ToString();
		}

		#endregion

		#region Day report (8), incoming funds (31)

		/// <summary>
		/// The days asked: extras date-from / date-to (dd.MM.yyyy); false when they are not dates.
		/// </summary>
		static bool Period(XmlDocument request, out DateTime from, out DateTime to)
		{
			to = DateTime.MinValue;
			if (!TryParseDate(Extra(request, "date-from"), out from))
				return false;
			if (!TryParseDate(Extra(request, "date-to"), out to))
				to = from;
			return to >= from;
		}

		/// <summary>
		/// The wallet's authorisation, then the period asked (4 when it can't be read); a refusal is logged.
		/// </summary>
		int CheckPeriod(XmlDocument request, Wallet wallet, string what, out DateTime from, out DateTime to)
		{
			int code = CheckAuth(request, wallet);
			if (!Period(request, out from, out to) && code == 0)
				code = 4;
			if (code != 0)
				Say(what + " of " + RequestLogin(request) + ": " + code);
			return code;
		}

		/// <summary>
		/// request-type 8: the wallet's payments of the days asked, with their states.
		/// </summary>
		string HandleDayReport(XmlDocument request, Wallet wallet)
		{
			DateTime from, to;
			int code = CheckPeriod(request, wallet, "8 day report", out from, out to);
			if (code != 0)
				return Answer(code);
			StringBuilder sb = new StringBuilder();
			int count = 0;
			decimal sum = 0;
			foreach (ServerPayment p in Payments)
			{
				if (p.Login != wallet.Login || p.Date.Date < from || p.Date.Date > to)
					continue;
				Advance(p);
				// Read by name inside each payment; from/amount is what reached the provider («Зачислено»),
				// to/amount what the wallet paid («Принято»).
				sb.Append("<payment><transaction-number>").Append(X(p.Txn)).Append("</transaction-number>")
					.Append("<status>").Append((int)p.Status).Append("</status>")
					.Append("<txn-date>").Append(D(p.Date)).Append("</txn-date>")
					.Append("<from><service-id>").Append(X(p.PaySystem)).Append("</service-id><amount>")
					.Append(F(p.Status == ServerPaymentStatus.Failed ? 0 : p.AmountToProvider)).Append("</amount></from>")
					.Append("<to><service-id>").Append(X(p.ProviderId)).Append("</service-id><amount>").Append(F(p.Amount))
					.Append("</amount><account-number>").Append(X(p.Account)).Append("</account-number></to>")
					.Append("</payment>");
				count++;
				if (p.Status != ServerPaymentStatus.Failed)
					sum += p.Amount;
			}
			Say("8 day report of " + wallet.Login + " for " + from.ToString("dd.MM.yyyy") + "-" + to.ToString("dd.MM.yyyy") + ": " + count + " payments");
			return Answer(0, "<payments-list count=\"" + count + "\" sum=\"" + F(sum) + "\">" + sb + "</payments-list>");
		}

		/// <summary>
		/// request-type 31: money that came into the wallet on the days asked.
		/// </summary>
		string HandleIncoming(XmlDocument request, Wallet wallet)
		{
			DateTime from, to;
			int code = CheckPeriod(request, wallet, "31 incoming funds", out from, out to);
			if (code != 0)
				return Answer(code);
			StringBuilder sb = new StringBuilder();
			int count = 0;
			decimal sum = 0;
			foreach (Receipt r in Receipts)
			{
				if (r.Login != wallet.Login || r.Date.Date < from || r.Date.Date > to)
					continue;
				// Every node right inside payments-list starts a payment on the client: payment elements only,
				// each with an end tag.
				sb.Append("<payment><transaction-number>").Append(r.Id).Append("</transaction-number>")
					.Append("<status-id>").Append((int)ServerPaymentStatus.Done).Append("</status-id>")
					.Append("<txn-date>").Append(D(r.Date)).Append("</txn-date>")
					.Append("<from-agt>").Append(X(r.From)).Append("</from-agt>")
					.Append("<to-amount>").Append(F(r.Amount)).Append("</to-amount>")
					.Append("<status-msg>Зачислено</status-msg>")
					.Append("<result-msg>OK</result-msg>")
					.Append("<comment>").Append(X(r.Comment)).Append("</comment>")
					.Append("</payment>");
				count++;
				sum += r.Amount;
			}
			Say("31 incoming funds of " + wallet.Login + " for " + from.ToString("dd.MM.yyyy") + "-" + to.ToString("dd.MM.yyyy") + ": " + count + " receipts");
			return Answer(0, "<payments-list count=\"" + count + "\" sum=\"" + F(sum) + "\">" + sb + "</payments-list>");
		}

		#endregion

		#region Provider tree (17)

		string HandleProviderTree(XmlDocument request, Wallet wallet)
		{
			int code = CheckAuth(request, wallet);
			Say("17 provider tree for " + RequestLogin(request) + ": " + code);
			if (code != 0)
				return Answer(code);
			return Answer(0, ProviderTreeXml());
		}

		#endregion

		#region SMS the device sends

		/// <summary>
		/// One SMS from the device's outbox. The numbers the service listens on: +79990000000 registration
		/// ("MR&lt;login&gt;P:&lt;password&gt;" and "...C:&lt;code&gt;"), +70000000000 payments ("MW&lt;login&gt;" +
		/// Encrypt("txn|provider|amount|account")), 7015 "mc" new code / "mp" new password, 5550 "mobw" free calls.
		/// </summary>
		void HandleSms(string to, string body)
		{
			string number = OnlyDigits(to);
			string text = body.Trim();
			if (number == "79990000000" && text.StartsWith("MR", StringComparison.Ordinal))
				SmsRegistration(text);
			else if (number == "70000000000" && text.StartsWith("MW", StringComparison.Ordinal))
				SmsPayment(text);
			else if (number == "7015" && (text.ToLowerInvariant() == "mc" || text.ToLowerInvariant() == "mp"))
				SmsService(text.ToLowerInvariant());
			else if (number == "5550" && text.ToLowerInvariant() == "mobw")
				SendSms(SmsFromFreeCalls, "Бесплатная связь: скачайте приложение по ссылке http://wap.freecalls.example");
			else
				Say("SMS to " + to + " is not for the service: " + text);
		}

		void SmsRegistration(string text)
		{
			int p = text.IndexOf("P:", 2, StringComparison.Ordinal);
			string login = text.Substring(2, p - 2).Trim();
			string password = text.Substring(p + 2);
			string code = null;
			int c = password.LastIndexOf("C:", StringComparison.Ordinal);
			if (c >= 0 && IsDigits(password.Substring(c + 2).Trim()))
			{
				code = password.Substring(c + 2).Trim();
				password = password.Substring(0, c);
			}
			if (code == null)
			{
				int r = Register(login, MW.Core.Crypt.Crypt.GetMD5(password.Trim()));
				Say("SMS registration of " + login + ": " + r);
			}
			else
			{
				int r = Confirm(login, password, code);
				Say("SMS confirmation of " + login + ": " + r);
			}
		}

		void SmsPayment(string text)
		{
			string rest = text.Substring(2);
			// The login (10 digits) runs straight into the hex: try the wallets whose login it starts with.
			foreach (Wallet w in Wallets.Values)
			{
				if (!w.Registered || !rest.StartsWith(w.Login, StringComparison.Ordinal))
					continue;
				string plain = Decrypt(w, rest.Substring(w.Login.Length));
				if (plain == null)
					continue;
				string[] f = plain.Split('|');
				long txn;
				if (f.Length != 4 || !long.TryParse(f[0].Trim(), out txn))
					continue;
				TakePayment(w, f[0].Trim(), f[1], f[3], f[2], null, "", true);
				return;
			}
			Say("SMS payment of no known wallet (or a wrong password): " + text);
		}

		void SmsService(string command)
		{
			string login = OwnLogin();
			Wallet w;
			if (login == null || !Wallets.TryGetValue(login, out w))
			{
				Say("SMS \"" + command + "\" from " + (login ?? "an unknown number") + ": no such wallet");
				return;
			}
			if (command == "mc")
			{
				w.Code = RandomDigits(5);
				Say("new confirmation code of " + login + ": " + w.Code);
				SendSms(SmsFromService, "Ваш новый код подтверждения = " + w.Code);
			}
			else
			{
				string password = NewPassword();
				w.PasswordMd5 = MW.Core.Crypt.Crypt.GetMD5(password);
				Say("new password of " + login + ": " + password);
				SendSms(SmsFromPassword, "Ваш новый пароль: " + password);
			}
		}

		string NewPassword()
		{
			const string letters = "abcdefghkmnpqrstuvwxyzABCDEFGHKMNPQRSTUVWXYZ";
			StringBuilder sb = new StringBuilder();
			lock (random)
			{
				for (int i = 0; i < 6; i++)
					sb.Append(letters[random.Next(letters.Length)]);
			}
			return sb + RandomDigits(2);
		}

		#endregion
	}
}
