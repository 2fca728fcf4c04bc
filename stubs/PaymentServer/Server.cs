// Stand-in: the payment service the client talks to (the hosts of MW.Core.Net.Network.URL0..URL3 and of
// Global.CabFileURL). A plain TCP listener on 127.0.0.1 with a minimal HTTP/1.1 parser; the client reaches it
// through http_proxy, so request lines carry absolute URLs of hosts that do not exist and any host is answered.
// Every answer is computed from the request and the state in memory (State.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace PaymentServer
{
	/// <summary>
	/// The payment server: HTTP front, request dispatch, shared helpers and the SMS side (inbox / outbox of the
	/// device stand-in). The exchanges of the existing client code are in Exchanges.cs, the ones of the classes
	/// written anew in PaySysFavouritesBillsBanks.cs.
	/// </summary>
	public partial class Server
	{
		/// <summary>Every request and every SMS is handled under this lock, one at a time.</summary>
		public readonly object Sync = new object();

		/// <summary>Wallets by login (10-digit phone number).</summary>
		public Dictionary<string, Wallet> Wallets = new Dictionary<string, Wallet>();
		/// <summary>Payments of all wallets, in the order they came.</summary>
		public List<ServerPayment> Payments = new List<ServerPayment>();
		/// <summary>Money that came into wallets.</summary>
		public List<Receipt> Receipts = new List<Receipt>();

		public string DataDir;
		/// <summary>Device stand-in folder (inbox/, outbox.txt, own-number.txt); null = no SMS.</summary>
		public string DeviceDir;
		/// <summary>Starting balance of a new wallet, rubles.</summary>
		public decimal StartBalance;
		/// <summary>Seconds an accepted payment stays in processing before it is carried out.</summary>
		public int ProcessingSeconds = 5;

		/// <summary>Where the server reports what it does (confirmation codes, SMS, requests).</summary>
		public TextWriter Log = Console.Out;

		TcpListener listener;
		Timer outboxTimer;
		long outboxOffset;
		volatile bool running;
		long lastId = DateTime.Now.Ticks / TimeSpan.TicksPerSecond % 1000000 * 10;
		int smsCount;
		readonly object pollLock = new object();
		readonly Random random = new Random();

		public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public Server(string dataDir, string deviceDir, decimal startBalance)
		{
			DataDir = dataDir;
			DeviceDir = string.IsNullOrEmpty(deviceDir) ? null : deviceDir;
			StartBalance = startBalance;
			LoadProviders();
		}

		/// <summary>The port listened on (useful when started with port 0).</summary>
		public int Port
		{
			get { return listener == null ? 0 : ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			running = true;
			Thread acceptThread = new Thread(AcceptLoop);
			acceptThread.IsBackground = true;
			acceptThread.Start();

			if (DeviceDir != null)
			{
				string outbox = Path.Combine(DeviceDir, "outbox.txt");
				// SMS sent before the server started are not carried out again.
				outboxOffset = File.Exists(outbox) ? new FileInfo(outbox).Length : 0;
				outboxTimer = new Timer(delegate { PollOutbox(); }, null, 500, 500);
			}
		}

		public void Stop()
		{
			running = false;
			if (outboxTimer != null)
			{
				outboxTimer.Dispose();
				outboxTimer = null;
			}
			if (listener != null)
				listener.Stop();
		}

		public void Say(string text)
		{
			lock (Log)
			{
				Log.WriteLine(DateTime.Now.ToString("HH:mm:ss", Inv) + " " + text);
				Log.Flush();
			}
		}

		#region HTTP

		void AcceptLoop()
		{
			while (running)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch
				{
					if (!running)
						return;
					continue;
				}
				Thread t = new Thread(delegate () { Serve(client); });
				t.IsBackground = true;
				t.Start();
			}
		}

		/// <summary>
		/// One connection, one request, "Connection: close".
		/// </summary>
		void Serve(TcpClient client)
		{
			try
			{
				client.ReceiveTimeout = 30000;
				NetworkStream ns = client.GetStream();

				string requestLine = ReadLine(ns);
				if (string.IsNullOrEmpty(requestLine))
					return;
				Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string line;
				while ((line = ReadLine(ns)) != null && line.Length > 0)
				{
					int colon = line.IndexOf(':');
					if (colon > 0)
						headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}

				string[] parts = requestLine.Split(' ');
				// Through the proxy the target is an absolute URL: keep its path only.
				string path = parts[1];
				int scheme = path.IndexOf("://", StringComparison.Ordinal);
				if (scheme >= 0)
				{
					int slash = path.IndexOf('/', scheme + 3);
					path = slash < 0 ? "/" : path.Substring(slash);
				}

				if (parts[0] == "GET")
				{
					ServePackage(ns, path, headers);
					return;
				}

				string value;
				if (headers.TryGetValue("Expect", out value) && value.ToLowerInvariant().Contains("100-continue"))
					WriteRaw(ns, "HTTP/1.1 100 Continue\r\n\r\n");
				MemoryStream body = new MemoryStream();
				ReadExactly(ns, body, int.Parse(headers["Content-Length"], Inv));

				string answer = Exchange(Encoding.UTF8.GetString(body.ToArray()));
				WriteResponse(ns, 200, "OK", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(answer), null);
			}
			catch (Exception e)
			{
				Say("HTTP error: " + e.Message);
			}
			finally
			{
				try { client.Close(); } catch { }
			}
		}

		static string ReadLine(Stream s)
		{
			List<byte> bytes = new List<byte>();
			int b;
			while ((b = s.ReadByte()) >= 0)
			{
				if (b == '\n')
					break;
				if (b != '\r')
					bytes.Add((byte)b);
			}
			if (b < 0 && bytes.Count == 0)
				return null;
			return Encoding.ASCII.GetString(bytes.ToArray());
		}

		static void ReadExactly(Stream s, MemoryStream into, int count)
		{
			byte[] buf = new byte[8192];
			while (count > 0)
			{
				int n = s.Read(buf, 0, Math.Min(buf.Length, count));
				if (n <= 0)
					throw new IOException("connection closed inside the body");
				into.Write(buf, 0, n);
				count -= n;
			}
		}

		static void WriteRaw(Stream s, string text)
		{
			byte[] b = Encoding.ASCII.GetBytes(text);
			s.Write(b, 0, b.Length);
			s.Flush();
		}

		static void WriteResponse(Stream s, int code, string reason, string contentType, byte[] body, string extraHeaders)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("HTTP/1.1 ").Append(code).Append(' ').Append(reason).Append("\r\n");
			sb.Append("Date: ").Append(DateTime.UtcNow.ToString("R", Inv)).Append("\r\n");
			sb.Append("Server: PaymentServer stand-in\r\n");
			if (contentType != null)
				sb.Append("Content-Type: ").Append(contentType).Append("\r\n");
			sb.Append("Content-Length: ").Append(body == null ? 0 : body.Length).Append("\r\n");
			if (extraHeaders != null)
				sb.Append(extraHeaders);
			sb.Append("Connection: close\r\n\r\n");
			WriteRaw(s, sb.ToString());
			if (body != null)
				s.Write(body, 0, body.Length);
			s.Flush();
		}

		/// <summary>
		/// The update package (Global.CabFileURL): data/mw.cab for both cab paths. An If-Modified-Since not older
		/// than the package gets 304 (the updater's check at start: nothing newer).
		/// </summary>
		void ServePackage(Stream s, string path, Dictionary<string, string> headers)
		{
			string file = Path.Combine(DataDir, "mw.cab");
			if ((path == "/cab/pda/mw.cab" || path == "/cab/mw.cab") && File.Exists(file))
			{
				DateTime modified = File.GetLastWriteTimeUtc(file);
				modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
				string lastModified = "Last-Modified: " + modified.ToString("R", Inv) + "\r\n";
				string ims;
				DateTime since;
				if (headers.TryGetValue("If-Modified-Since", out ims)
					&& DateTime.TryParse(ims, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since)
					&& modified <= since)
				{
					Say("GET " + path + ": 304, the package is not newer than " + ims);
					WriteResponse(s, 304, "Not Modified", null, null, lastModified);
					return;
				}
				byte[] data = File.ReadAllBytes(file);
				Say("GET " + path + ": sending the update package, " + data.Length + " bytes");
				WriteResponse(s, 200, "OK", "application/vnd.ms-cab-compressed", data, lastModified);
				return;
			}
			Say("GET " + path + ": 404");
			WriteResponse(s, 404, "Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found\n"), null);
		}

		#endregion

		#region Dispatch

		/// <summary>
		/// Answers one POST body: the request XML, or "Phone&lt;login&gt;\n" + Crypt.Encrypt(request XML).
		/// </summary>
		string Exchange(string body)
		{
			lock (Sync)
			{
				Wallet wallet = null;
				string xml = body;
				if (body.StartsWith("Phone", StringComparison.Ordinal))
				{
					int nl = body.IndexOf('\n');
					string login = body.Substring(5, nl - 5).Trim();
					string hex = body.Substring(nl + 1).Trim();
					if (!Wallets.TryGetValue(login, out wallet))
					{
						Say("encrypted request of unknown wallet " + login + ": 298");
						return Answer(298);
					}
					xml = Decrypt(wallet, hex);
					if (xml == null)
					{
						Say("request of " + login + " does not decrypt with its password: 150");
						return Answer(150);
					}
				}

				XmlDocument request = new XmlDocument();
				try
				{
					request.LoadXml(xml.Trim());
				}
				catch (Exception e)
				{
					if (wallet != null)
					{
						Say("request of " + wallet.Login + " does not decrypt with its password: 150");
						return Answer(150);
					}
					Say("unreadable request (" + e.Message + "): 300");
					return Answer(300);
				}

				string type = Elem(request, "request-type");
				if (wallet == null)
					wallet = FindWallet(request);
				else
				{
					// The login inside must be the one named before the cipher text.
					string inner = RequestLogin(request);
					if (inner != null && inner != wallet.Login)
					{
						Say("request of " + wallet.Login + " names wallet " + inner + ": 298");
						return Answer(298);
					}
				}

				string answer;
				try
				{
					switch (type)
					{
						case "20": answer = HandleRegistration(request); break;
						case "3": answer = HandleBalance(request, wallet); break;
						case "10": answer = HandlePayments(request, wallet); break;
						case "8": answer = HandleDayReport(request, wallet); break;
						case "31": answer = HandleIncoming(request, wallet); break;
						case "17": answer = HandleProviderTree(request, wallet); break;
						default: answer = HandleOther(type, request, wallet); break;
					}
				}
				catch (Exception e)
				{
					Say("request-type " + type + " failed: " + e);
					answer = Answer(300);
				}
				return answer;
			}
		}

		/// <summary>
		/// Decrypts with the wallet's key; null when the text is not whole cipher blocks (a wrong key gives
		/// unreadable text).
		/// </summary>
		static string Decrypt(Wallet wallet, string hex)
		{
			try
			{
				return MW.Core.Crypt.Crypt.Decrypt(wallet.PasswordMd5, hex);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The login a request names: terminal-id, or the extras login-id / login / phone.
		/// </summary>
		static string RequestLogin(XmlDocument request)
		{
			string login = Elem(request, "terminal-id");
			if (string.IsNullOrEmpty(login)) login = Extra(request, "login-id");
			if (string.IsNullOrEmpty(login)) login = Extra(request, "login");
			if (string.IsNullOrEmpty(login)) login = Extra(request, "phone");
			return string.IsNullOrEmpty(login) ? null : login.Trim();
		}

		/// <summary>
		/// The wallet a (not encrypted) request names, or null.
		/// </summary>
		public Wallet FindWallet(XmlDocument request)
		{
			string login = RequestLogin(request);
			Wallet w;
			if (login != null && Wallets.TryGetValue(login, out w))
				return w;
			return null;
		}

		/// <summary>
		/// Checks a request against its wallet: 298 no such wallet, 297 not confirmed yet, 150 wrong password-md5,
		/// 330 wrong serial (the confirmation code the client keeps); 0 when all is right.
		/// </summary>
		public int CheckAuth(XmlDocument request, Wallet wallet)
		{
			if (wallet == null)
				return 298;
			if (!wallet.Registered)
				return 297;
			string md5 = Extra(request, "password-md5");
			if (md5 != null && string.Compare(md5.Trim(), wallet.PasswordMd5, StringComparison.OrdinalIgnoreCase) != 0)
				return 150;
			string serial = Extra(request, "serial");
			if (!string.IsNullOrEmpty(serial) && serial.Trim() != wallet.Code)
				return 330;
			return 0;
		}

		#endregion

		#region Helpers for the exchanges

		/// <summary>
		/// &lt;response&gt;&lt;result-code&gt;N&lt;/result-code&gt;&lt;/response&gt;
		/// </summary>
		public static string Answer(int resultCode)
		{
			return Answer(resultCode, "");
		}

		/// <summary>
		/// The answer with innerXml right after the result code, no whitespace between elements (the client
		/// reads answers with XmlTextReader.ReadStartElement sequences).
		/// </summary>
		public static string Answer(int resultCode, string innerXml)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><response><result-code>" + resultCode.ToString(Inv)
				+ "</result-code>" + innerXml + "</response>";
		}

		/// <summary>
		/// Text of /request/extra[@name=name], or null.
		/// </summary>
		public static string Extra(XmlDocument request, string name)
		{
			foreach (XmlNode n in request.DocumentElement.ChildNodes)
				if (n.Name == "extra" && n.Attributes["name"] != null && n.Attributes["name"].Value == name)
					return n.InnerText;
			return null;
		}

		/// <summary>
		/// Text of an element given by an XPath relative to /request ("terminal-id", "from/service-id"), or null.
		/// </summary>
		public static string Elem(XmlDocument request, string path)
		{
			return Elem(request.DocumentElement, path);
		}

		/// <summary>Text of an element below a node, or null.</summary>
		public static string Elem(XmlNode node, string path)
		{
			XmlNode n = node.SelectSingleNode(path);
			return n == null ? null : n.InnerText.Trim();
		}

		/// <summary>XML-escaped text (also fit for attribute values).</summary>
		public static string X(string s)
		{
			if (s == null)
				return "";
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		/// <summary>Amount as the client's Money.Parse needs it: rubles, a dot, always two decimals.</summary>
		public static string F(decimal amount)
		{
			return amount.ToString("0.00", Inv);
		}

		/// <summary>Parses an amount "123.45" / "123"; false when it is not one.</summary>
		public static bool TryParseMoney(string s, out decimal amount)
		{
			amount = 0;
			if (s == null)
				return false;
			return decimal.TryParse(s.Trim(), NumberStyles.AllowDecimalPoint, Inv, out amount);
		}

		/// <summary>Date of a request (Utils.DateConvert: dd.MM.yyyy); false when it is not one.</summary>
		public static bool TryParseDate(string s, out DateTime date)
		{
			date = DateTime.MinValue;
			if (s == null)
				return false;
			return DateTime.TryParseExact(s.Trim(), new string[] { "dd.MM.yyyy", "d.M.yyyy" }, Inv, DateTimeStyles.None, out date);
		}

		/// <summary>Date and time in answers: ISO 8601, which the client's DateTime.Parse reads in any culture.</summary>
		public static string D(DateTime date)
		{
			return date.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv);
		}

		/// <summary>A new server-side id: receipts, favourites and bills (tests number the bills they add with it too).</summary>
		public long NewId()
		{
			return ++lastId;
		}

		/// <summary>A string of random digits.</summary>
		public string RandomDigits(int count)
		{
			StringBuilder sb = new StringBuilder();
			lock (random)
			{
				sb.Append((char)('1' + random.Next(9)));
				for (int i = 1; i < count; i++)
					sb.Append((char)('0' + random.Next(10)));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Credits a wallet and records the receipt (request-type 31 lists it). Null when the wallet is unknown.
		/// </summary>
		public Receipt AddReceipt(string login, string from, decimal amount, string comment)
		{
			Wallet w;
			if (!Wallets.TryGetValue(login, out w))
				return null;
			Receipt r = new Receipt();
			r.Id = NewId();
			r.Login = login;
			r.From = from;
			r.Amount = amount;
			r.Comment = comment ?? "";
			w.Balance += amount;
			Receipts.Add(r);
			Say("receipt " + r.Id + ": " + F(amount) + " to " + login + " from " + from + ", balance " + F(w.Balance));
			return r;
		}

		#endregion

		#region SMS

		/// <summary>
		/// Sends an SMS to the device: a file "*.sms" in &lt;device&gt;/inbox/, first line the sender, then the body.
		/// </summary>
		public void SendSms(string from, string body)
		{
			Say("SMS from " + from + ": " + body.Replace("\n", "\\n"));
			if (DeviceDir == null)
				return;
			try
			{
				string inbox = Path.Combine(DeviceDir, "inbox");
				Directory.CreateDirectory(inbox);
				string name = DateTime.Now.ToString("yyyyMMdd-HHmmss", Inv) + "-" + Interlocked.Increment(ref smsCount).ToString("D4", Inv) + "-server";
				string tmp = Path.Combine(inbox, name + ".tmp");
				File.WriteAllText(tmp, from + "\n" + body, new UTF8Encoding(false));
				File.Move(tmp, Path.Combine(inbox, name + ".sms"));
			}
			catch (Exception e)
			{
				Say("cannot write the SMS into the device inbox: " + e.Message);
			}
		}

		/// <summary>
		/// The device's own number (own-number.txt), its last 10 digits; null when unknown.
		/// </summary>
		public string OwnLogin()
		{
			if (DeviceDir == null)
				return null;
			string file = Path.Combine(DeviceDir, "own-number.txt");
			if (!File.Exists(file))
				return null;
			string digits = "";
			foreach (char c in File.ReadAllText(file))
				if (char.IsDigit(c))
					digits += c;
			return digits.Length < 10 ? null : digits.Substring(digits.Length - 10);
		}

		/// <summary>
		/// Reads the SMS the device sent since the last look (outbox.txt lines "&lt;recipient&gt;\t&lt;body&gt;").
		/// </summary>
		void PollOutbox()
		{
			if (!Monitor.TryEnter(pollLock))
				return;
			try
			{
				string file = Path.Combine(DeviceDir, "outbox.txt");
				if (!File.Exists(file))
				{
					outboxOffset = 0;
					return;
				}
				List<string> lines = new List<string>();
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					if (fs.Length < outboxOffset)
						outboxOffset = 0;
					if (fs.Length == outboxOffset)
						return;
					fs.Seek(outboxOffset, SeekOrigin.Begin);
					byte[] buf = new byte[fs.Length - outboxOffset];
					int n = 0;
					while (n < buf.Length)
					{
						int r = fs.Read(buf, n, buf.Length - n);
						if (r <= 0) break;
						n += r;
					}
					// Only whole lines; a line still being written waits for the next look.
					int last = Array.LastIndexOf(buf, (byte)'\n', n - 1);
					if (last < 0)
						return;
					outboxOffset += last + 1;
					foreach (string l in Encoding.UTF8.GetString(buf, 0, last).Split('\n'))
						if (l.Trim().Length > 0)
							lines.Add(l.TrimEnd('\r'));
				}
				foreach (string l in lines)
				{
					int tab = l.IndexOf('\t');
					string to = tab < 0 ? "" : l.Substring(0, tab).Trim();
					string body = (tab < 0 ? l : l.Substring(tab + 1)).Replace("\\n", "\n");
					lock (Sync)
					{
						try
						{
							HandleSms(to, body);
						}
						catch (Exception e)
						{
							Say("SMS to " + to + " failed: " + e);
						}
					}
				}
			}
			catch (Exception e)
			{
				Say("cannot read the device outbox: " + e.Message);
			}
			finally
			{
				Monitor.Exit(pollLock);
			}
		}

		#endregion
	}
}
