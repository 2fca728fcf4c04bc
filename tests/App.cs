// Test harness: starts the program once per run the way Global.Main does (Global.InitCore on its own UI
// thread, splash and all), with the payment server stand-in in-process on 127.0.0.1 and the device
// stand-in in a temporary folder. Tests run their steps on that UI thread (Ui.Run) and answer the
// program's message boxes through Boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using MW.Controls;
using MW.Core;
using Xunit;

namespace MW.Tests
{
	[CollectionDefinition("app")]
	public class AppCollection : ICollectionFixture<App>
	{
	}

	/// <summary>
	/// The running program: device folder (MW_DEVICE), payment server, UI thread in Global.InitCore.
	/// </summary>
	public sealed class App : IDisposable
	{
		public static PaymentServer.Server Server;
		public static string Device;
		/// <summary>The splash form was open during the start.</summary>
		public static bool SplashSeen;
		/// <summary>The screen stack right after the start, top first.</summary>
		public static IScreenable[] StartScreens;

		static Exception startError;
		static readonly ManualResetEvent ready = new ManualResetEvent(false);
		static System.Windows.Forms.Timer watcher;

		public App()
		{
			Device = Path.Combine(Path.GetTempPath(), "mw-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Device, "inbox"));
			Environment.SetEnvironmentVariable("MW_DEVICE", Device);
			Environment.SetEnvironmentVariable("MW_PLATFORM", null);

			Thread ui = new Thread(UiMain);
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			if (!ready.WaitOne(TimeSpan.FromSeconds(60)))
				throw new TimeoutException("the program did not start");
			if (startError != null)
				ExceptionDispatchInfo.Capture(startError).Throw();
		}

		/// <summary>
		/// The UI thread: clean settings, the server, then the program's own start, whose message loop
		/// (Application.Run) the tests then use.
		/// </summary>
		static void UiMain()
		{
			try
			{
				string settings = Path.Combine(Global.AppPath, "Settings");
				if (Directory.Exists(settings))
					Directory.Delete(settings, true);
				File.Delete(Path.Combine(Global.AppPath, "marker"));
				File.Delete(Path.Combine(Global.AppPath, "mwlog.txt"));

				Server = new PaymentServer.Server(Path.Combine(Global.AppPath, "data"), Device, 1000m);
				Server.Log = TextWriter.Null;
				Server.ProcessingSeconds = 0;
				Server.Start(0);
				WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);

				watcher = new System.Windows.Forms.Timer();
				watcher.Interval = 50;
				watcher.Tick += OnTick;
				watcher.Start();

				Global.InitCore();
			}
			catch (Exception e)
			{
				startError = e;
				ready.Set();
			}
		}

		static void OnTick(object sender, EventArgs e)
		{
			if (StartScreens == null)
			{
				foreach (Form f in Application.OpenForms)
					if (f is mwSplash && f.Visible)
						SplashSeen = true;
				Form main = ScreenManager.MainForm;
				if (main != null && main.Visible && !Boxes.ModalOpen() && Ui.Stack().Length >= 2)
				{
					StartScreens = Ui.Stack();
					ready.Set();
				}
			}
			Boxes.Handle();
			if (Ui.CancelWaitBox && Ui.TopScreen is mwWaitControl)
			{
				Ui.CancelWaitBox = false;
				Ui.Click("Отменить");
			}
		}

		public void Dispose()
		{
			if (Server != null)
				Server.Stop();
			try
			{
				Directory.Delete(Device, true);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// The program's message boxes (Mono's MessageBox.MessageBoxForm): each one is recorded and closed
	/// with the answer given for its text, OK otherwise.
	/// </summary>
	public static class Boxes
	{
		static readonly List<string> texts = new List<string>();
		static readonly List<KeyValuePair<string, DialogResult>> answers = new List<KeyValuePair<string, DialogResult>>();
		static readonly FieldInfo textField = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
			.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>Boxes whose text contains part are closed with result.</summary>
		public static void Answer(string part, DialogResult result)
		{
			lock (texts)
				answers.Add(new KeyValuePair<string, DialogResult>(part, result));
		}

		public static void Reset()
		{
			lock (texts)
			{
				texts.Clear();
				answers.Clear();
			}
		}

		/// <summary>Forgets the boxes shown so far; the answers stay.</summary>
		public static void Forget()
		{
			lock (texts)
				texts.Clear();
		}

		/// <summary>Texts of the boxes shown since the last Reset, in order.</summary>
		public static string[] Texts
		{
			get { lock (texts) return texts.ToArray(); }
		}

		public static string All
		{
			get { return string.Join(" | ", Texts); }
		}

		/// <summary>Some box shown since the last Reset contained part.</summary>
		public static bool Shown(string part)
		{
			foreach (string t in Texts)
				if (t.Contains(part))
					return true;
			return false;
		}

		/// <summary>Fails unless some box shown since the last Reset contained part.</summary>
		public static void Expect(string part)
		{
			Assert.True(Shown(part), "no box «" + part + "»; boxes: " + All);
		}

		internal static bool ModalOpen()
		{
			foreach (Form f in Application.OpenForms)
				if (f.Modal && f.Visible)
					return true;
			return false;
		}

		/// <summary>On the UI thread (the watcher's timer, which also ticks inside modal loops).</summary>
		internal static void Handle()
		{
			foreach (Form f in new ArrayList(Application.OpenForms))
			{
				if (f.GetType() != textField.DeclaringType || !f.Visible || f.DialogResult != DialogResult.None)
					continue;
				string text = (string)textField.GetValue(f);
				DialogResult result = DialogResult.OK;
				lock (texts)
				{
					texts.Add(text);
					foreach (KeyValuePair<string, DialogResult> a in answers)
						if (text.Contains(a.Key))
							result = a.Value;
				}
				f.DialogResult = result;
			}
		}
	}

	/// <summary>
	/// A server that gives every request one fixed answer, for the answers the payment server stand-in
	/// does not give; the program reaches it through the proxy while this lives.
	/// </summary>
	public sealed class Canned : IDisposable
	{
		readonly System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
		readonly string answer;
		/// <summary>The body of the last request.</summary>
		public string Request;
		/// <summary>How long each answer waits, in ms.</summary>
		public int Delay;

		public Canned(string answer)
		{
			this.answer = answer;
			listener.Start();
			Thread t = new Thread(Serve);
			t.IsBackground = true;
			t.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		}

		/// <summary>No server at all: every connection is refused.</summary>
		public static Canned Unreachable()
		{
			Canned c = new Canned("");
			c.listener.Stop();
			return c;
		}

		void Serve()
		{
			while (true)
			{
				System.Net.Sockets.TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch
				{
					return;
				}
				using (client)
				{
					try
					{
						Exchange(client.GetStream());
					}
					catch (IOException)
					{
						// the program cancelled the exchange, or the run ends while one is open
					}
				}
			}
		}

		void Exchange(Stream s)
		{
			StreamReader r = new StreamReader(s, System.Text.Encoding.ASCII);
			int length = 0;
			string line;
			while (!string.IsNullOrEmpty(line = r.ReadLine()))
			{
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
					length = int.Parse(line.Substring(15).Trim());
				if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
					Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
			}
			char[] body = new char[length];
			for (int n = 0; n < length; )
				n += r.Read(body, n, length - n);
			Request = new string(body);
			Thread.Sleep(Delay);
			byte[] a = System.Text.Encoding.UTF8.GetBytes(answer);
			Write(s, "HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + a.Length + "\r\nConnection: close\r\n\r\n");
			s.Write(a, 0, a.Length);
		}

		static void Write(Stream s, string text)
		{
			byte[] b = System.Text.Encoding.ASCII.GetBytes(text);
			s.Write(b, 0, b.Length);
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = proxy;
			listener.Stop();
		}
	}

	/// <summary>
	/// Steps on the program's UI thread and what a user does there.
	/// </summary>
	public static class Ui
	{
		public const string Password = "Secret12";
		/// <summary>The next wait box is cancelled («Отменить») as soon as it shows.</summary>
		public static volatile bool CancelWaitBox;
		static int lastLogin = new Random().Next(1000000, 8000000);

		/// <summary>Runs f on the UI thread (inside its message loop) and returns its result.</summary>
		public static T Run<T>(Func<T> f)
		{
			Form main = ScreenManager.MainForm;
			T result = default(T);
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			main.BeginInvoke((MethodInvoker)delegate
			{
				try
				{
					result = f();
				}
				catch (Exception e)
				{
					error = e;
				}
				finally
				{
					done.Set();
				}
			});
			if (!done.WaitOne(TimeSpan.FromSeconds(60)))
				throw new TimeoutException("UI step did not end; boxes: " + Boxes.All);
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		public static void Run(Action a)
		{
			Run<object>(delegate { a(); return null; });
		}

		/// <summary>Runs a step on the UI thread of a Smartphone (MW_PLATFORM): keys, typed dates, its soft keys.</summary>
		public static void Smartphone(Action a)
		{
			Environment.SetEnvironmentVariable("MW_PLATFORM", "Smartphone");
			try
			{
				Run(a);
			}
			finally
			{
				Environment.SetEnvironmentVariable("MW_PLATFORM", null);
			}
		}

		/// <summary>Waits (UI thread running its loop) until cond holds on the UI thread.</summary>
		public static void WaitFor(Func<bool> cond, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!Run(cond))
			{
				if (DateTime.Now > end)
					throw new TimeoutException("no " + what + "; boxes: " + Boxes.All + "; " + Run(Diagnose));
				Thread.Sleep(100);
			}
		}

		static string Diagnose()
		{
			string s = "inbox " + Directory.GetFiles(Path.Combine(App.Device, "inbox")).Length + "; forms";
			foreach (Form f in Application.OpenForms)
				s += " " + f.GetType().Name + (f.Modal ? " modal" : "") + (f.Visible ? " visible" : "");
			return s + "; top " + TopScreen.GetType().Name;
		}

		/// <summary>ScreenManager's stack, top first.</summary>
		public static IScreenable[] Stack()
		{
			Stack s = (Stack)typeof(ScreenManager).GetField("screens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			IScreenable[] a = new IScreenable[s.Count];
			s.CopyTo(a, 0);
			return a;
		}

		public static IScreenable TopScreen
		{
			get { return ScreenManager.GetCurrentScreenItem(); }
		}

		/// <summary>The screen on top, as T (fails when it is another one).</summary>
		public static T Top<T>() where T : class
		{
			return Assert.IsType<T>(TopScreen);
		}

		/// <summary>Clicks the soft-key menu item of the top screen found by its texts, e.g. ("Меню", "Оплатить").</summary>
		public static void Click(params string[] path)
		{
			Menu menu = ScreenManager.MainForm.Menu;
			MenuItem item = null;
			foreach (string text in path)
			{
				item = null;
				foreach (MenuItem mi in menu.MenuItems)
					if (mi.Text == text)
						item = mi;
				Assert.True(item != null, "no menu item " + text + " on " + TopScreen.GetType().Name);
				menu = item;
			}
			Assert.True(item.Enabled, "menu item " + path[path.Length - 1] + " is disabled");
			item.PerformClick();
		}

		/// <summary>
		/// Chooses the row with this text in an owner-drawn list (menu screens, payment lists) as a tap
		/// does: selects it and raises Activate.
		/// </summary>
		public static void Choose(Control list, string text)
		{
			Select(list, text);
			Call(list, typeof(OpenNETCF.Windows.Forms.OwnerDrawnList), "OnActivate", EventArgs.Empty);
		}

		/// <summary>Selects the row with this text in an owner-drawn list.</summary>
		public static void Select(Control list, string text)
		{
			IList items = (IList)list.GetType().GetProperty("BaseItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list, null);
			int index = -1;
			for (int i = 0; i < items.Count; i++)
				if ((string)items[i].GetType().GetProperty("Text").GetValue(items[i], null) == text)
					index = i;
			Assert.True(index >= 0, "no row " + text);
			list.GetType().GetProperty("SelectedIndex").SetValue(list, index, null);
		}

		/// <summary>Chooses a main-menu row of the top screen.</summary>
		public static void Choose(string text)
		{
			Choose(TopScreen.GetControl(), text);
		}

		/// <summary>Taps the row of a list view whose first column is text (ItemActivate).</summary>
		public static void Activate(ListView lv, string text)
		{
			ListViewItem found = null;
			foreach (ListViewItem it in lv.Items)
				if (it.Text == text)
					found = it;
			Assert.True(found != null, "no row " + text);
			found.Selected = true;
			found.Focused = true;
			Call(lv, typeof(ListView), "OnItemActivate", EventArgs.Empty);
		}

		/// <summary>A tap on a control (OnClick): a check box changes its state, a button is pressed.</summary>
		public static void Tap(Control c)
		{
			Call(c, typeof(Control), "OnClick", EventArgs.Empty);
		}

		/// <summary>Types text into a box key by key (WM_CHAR, as the device's keyboard sends it).</summary>
		public static void Type(Control box, string text)
		{
			MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (char c in text)
				wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
		}

		/// <summary>A private field of a screen (its text boxes and lists).</summary>
		public static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		public static void SetField(object o, string name, object value)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (f != null)
				{
					f.SetValue(o, value);
					return;
				}
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		internal static void Call(object o, Type t, string method, params object[] args)
		{
			t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>
		/// Runs a step that ends the program; the closing of the main form is refused so the run goes
		/// on. Returns why the form was asked to close, in order.
		/// </summary>
		public static List<CloseReason> Exits(Action step)
		{
			List<CloseReason> reasons = new List<CloseReason>();
			FormClosingEventHandler refuse = delegate(object sender, FormClosingEventArgs e)
			{
				reasons.Add(e.CloseReason);
				e.Cancel = true;
			};
			Run(delegate
			{
				ScreenManager.MainForm.FormClosing += refuse;
				try
				{
					step();
				}
				finally
				{
					ScreenManager.MainForm.FormClosing -= refuse;
					// mwForm.OnClosing ran: the updater was told the program is closing.
					SetField(Global.updater, "closing", false);
				}
			});
			return reasons;
		}

		/// <summary>Global.InitFirstScreen, the start after the splash.</summary>
		public static void InitFirstScreen()
		{
			typeof(Global).GetMethod("InitFirstScreen", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}

		public static string Settings(string file)
		{
			return Path.Combine(Global.AppPath, "Settings", file);
		}

		/// <summary>
		/// Back to a freshly installed program showing its main menu: no user, payments, providers,
		/// favourites or setting files; no boxes answered yet.
		/// </summary>
		public static void Reset()
		{
			Boxes.Reset();
			Run(delegate
			{
				// SMS interceptors of earlier tests would take the messages meant for this one.
				Type mi = typeof(Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptor);
				IList live = (IList)mi.GetField("interceptors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				foreach (IDisposable i in new ArrayList(live))
					i.Dispose();
				ScreenManager.Clear();
				ScreenManager.GoForward(new mwMenuMain());
				User u = Global.User;
				u.Clear();
				u.AutoCryptPass = true;
				SetField(u, "configid", "");
				SetField(u, "configidchanged", false);
				SetField(u, "registration_via_SMS", false);
				Global.Payments.Clear();
				Global.Payments.net = new MW.Core.Net.Network();
				Global.Payments.BySMS = false;
				Global.Payments.AddToQueue = false;
				Global.ProviderTree.Providers.Clear();
				Global.AddressBook.Items.Clear();
				Global.PaySystems.Clear();
				Global.PaySystems.Current = new PaySys(PaySysCollection.DefaultID, PaySysCollection.DefaultName);
				foreach (string f in Directory.GetFiles(Path.Combine(Global.AppPath, "Settings")))
					File.Delete(f);
			});
			foreach (string f in new string[] { "outbox.txt", "own-number.txt", "sim.txt", "contacts.txt", "shell.txt" })
				File.Delete(Path.Combine(App.Device, f));
			foreach (string f in Directory.GetFiles(Path.Combine(App.Device, "inbox")))
				File.Delete(f);
		}

		/// <summary>A new wallet on the server, registered and confirmed; the program's user is its owner.</summary>
		public static PaymentServer.Wallet Login(decimal balance)
		{
			PaymentServer.Wallet w = NewWallet(balance);
			Run(delegate
			{
				User u = Global.User;
				u.Login = w.Login;
				u.AutoCryptPass = true;
				u.Password = Password;
				u.Serial = w.Code;
				u.UserState = UserState.Registered;
			});
			return w;
		}

		/// <summary>A new wallet on the server, registered and confirmed.</summary>
		public static PaymentServer.Wallet NewWallet(decimal balance)
		{
			PaymentServer.Wallet w = new PaymentServer.Wallet();
			w.Login = NewLogin();
			w.PasswordMd5 = MW.Core.Crypt.Crypt.GetMD5(Password);
			w.Code = "12345";
			w.Registered = true;
			w.Balance = balance;
			lock (App.Server.Sync)
				App.Server.Wallets[w.Login] = w;
			return w;
		}

		/// <summary>A login as the masked phone box shows it: (916)123-45-67.</summary>
		public static string Masked(string login)
		{
			return "(" + login.Substring(0, 3) + ")" + login.Substring(3, 3) + "-" + login.Substring(6, 2) + "-" + login.Substring(8, 2);
		}

		public static string NewLogin()
		{
			return "916" + Interlocked.Increment(ref lastLogin).ToString("D7");
		}

		/// <summary>The provider tree loaded from the server as Настройки → Загрузить конфигурацию does.</summary>
		public static void LoadProviders()
		{
			Run(delegate { Global.ProviderTree.GetProviders(); });
			Boxes.Expect("Провайдеры загружены");
			Boxes.Forget();
		}

		/// <summary>
		/// On the UI thread: opens the payment form of the provider and fills the account and the rubles
		/// that are given; returns the form.
		/// </summary>
		public static mwPayPaymentView Form(string provider, string account = null, string rub = null)
		{
			mwPayPaymentView form = new mwPayPaymentView(new Payment(Global.ProviderTree.Providers[provider]));
			ScreenManager.GoForward(form);
			if (account != null)
				form.tbAcc.Value = account;
			if (rub != null)
				Field<mwMoneyView>(form, "mv").tbRub.Text = rub;
			return form;
		}

		/// <summary>On the UI thread: fills the provider's form and pays (Меню → Оплатить); returns the form.</summary>
		public static mwPayPaymentView Pay(string provider, string account, string rub)
		{
			mwPayPaymentView form = Form(provider, account, rub);
			Click("Меню", "Оплатить");
			return form;
		}

		/// <summary>
		/// On the UI thread: saves the provider's form as the favourite «Мама» (Меню → Добавить в избранное)
		/// and opens the favourites (Провести платёж → Избранные).
		/// </summary>
		public static void Favourite(string provider, string account, string rub)
		{
			Form(provider, account, rub);
			Click("Меню", "Добавить в избранное");
			Top<mwSingleInput>().Value = "Мама";
			Click("Применить");
			ScreenManager.GoHome();
			Choose("Провести платёж");
			Click("Избранные");
		}

		/// <summary>On the UI thread: fills the registration screen on top and applies it (Применить).</summary>
		public static void Register(string login, string password, string again, bool bySms)
		{
			mwRegistrationView view = Top<mwRegistrationView>();
			Field<MaskedEdit>(view, "tbLogin").Value = login;
			Field<TextBox>(view, "tbPass").Text = password;
			Field<TextBox>(view, "tbPassSubmit").Text = again;
			if (bySms)
				Tap(Field<CheckBox>(view, "cbUseSms"));
			Click("Применить");
		}

		/// <summary>Waits for the next second: payments made in one second share a transaction number.</summary>
		public static void NextSecond()
		{
			Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
		}

		/// <summary>Texts of a control and all controls in it.</summary>
		public static List<string> Texts(Control c)
		{
			List<string> all = new List<string>();
			all.Add(c.Text);
			foreach (Control child in c.Controls)
				all.AddRange(Texts(child));
			return all;
		}

		/// <summary>Rows of a list view: the texts of each row's columns joined by "|".</summary>
		public static List<string> Rows(ListView lv)
		{
			List<string> rows = new List<string>();
			foreach (ListViewItem it in lv.Items)
			{
				List<string> cells = new List<string>();
				foreach (ListViewItem.ListViewSubItem si in it.SubItems)
					cells.Add(si.Text);
				rows.Add(string.Join("|", cells.ToArray()));
			}
			return rows;
		}

		/// <summary>Writes a file of the device stand-in (own-number.txt, sim.txt, contacts.txt).</summary>
		public static void DeviceFile(string name, string text)
		{
			File.WriteAllText(Path.Combine(App.Device, name), text);
		}

		/// <summary>The node with this text among these.</summary>
		public static TreeNode Node(TreeNodeCollection nodes, string text)
		{
			return nodes.Cast<TreeNode>().Single(n => n.Text == text);
		}

		/// <summary>Chooses the item with this text in a combo box, as a tap does.</summary>
		public static void Pick(ComboBox box, string text)
		{
			for (int i = 0; i < box.Items.Count; i++)
				if (box.Items[i].ToString() == text)
				{
					box.SelectedIndex = i;
					return;
				}
			Assert.Fail("no item " + text);
		}

		/// <summary>SMS the device sent, "recipient\tbody" lines.</summary>
		public static string[] Outbox()
		{
			string f = Path.Combine(App.Device, "outbox.txt");
			return File.Exists(f) ? File.ReadAllLines(f) : new string[0];
		}
	}
}
