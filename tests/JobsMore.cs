// One test per job of PROJECT.md, jobs 17-29: bills, payment systems, transport, update, reset, SMS,
// antivirus, free calls, help, banks, contacts and exit.
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MW.Controls;
using MW.Controls.SoltedexItems;
using MW.Core;
using MW.Core.Net;
using PaymentServer;
using Xunit;

namespace MW.Tests
{
	[Collection("app")]
	public class JobsMore
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so this constructor runs before each test in
		/// the class; the "app" collection keeps these tests from running in parallel with each
		/// other.
		/// </summary>
		public JobsMore()
		{
			Ui.Reset();
		}

		[Fact]
		public void Job17_CreateABillWithSmsNoticeAndVoiceConfirmation()
		{
			// The payer's wallet starts at zero and is only named on the bill; the logged-in
			// wallet w is the one issuing it.
			Wallet payer = Ui.NewWallet(0m);
			Wallet w = Ui.Login(1000m);
			Ui.Run(delegate
			{
				Ui.Choose("Счета");
				Ui.Choose("Выставить счёт");
				mwPayBillView form = Ui.Top<mwPayBillView>();
				form.tbAcc.Value = payer.Login;
				Ui.Field<mwMoneyView>(form, "mv").tbRub.Text = "100";
				Ui.Field<TextBox>(form, "tbComment").Text = "За обед";
				Ui.Tap(Ui.Field<CheckBox>(form, "cbAlarmSMS"));
				Ui.Tap(Ui.Field<CheckBox>(form, "cbAcceptCall"));
				Ui.Tap(Ui.Field<Button>(form, "button"));
				Ui.Top<mwMenuBills>();
			});
			// The message shows the payer through Ui.Masked, not the raw login, unlike the bill
			// list in Job18, which shows logins as they are.
			Assert.Equal(new[] { "Счёт " + Ui.Masked(payer.Login) + " на 100 руб. 0 коп. выставлен" }, Boxes.Texts);
			ServerBill b = App.Server.Bills.Single(x => x.Issuer == w.Login);
			Assert.Equal(payer.Login, b.Payer);
			Assert.Equal(100m, b.Amount);
			Assert.Equal("За обед", b.Comment);
			Assert.True(b.AlarmSms && b.AcceptCall);
			// Issuing the bill alone lowers the issuer's balance: 1000 - 996.50 = 3.50 is taken
			// although no money has been paid yet.
			Assert.Equal(996.50m, w.Balance);
		}

		[Fact]
		public void Job18_IncomingBillIsPaidOutgoingBillIsRevoked()
		{
			Wallet issuer = Ui.NewWallet(0m);
			Wallet payer = Ui.NewWallet(0m);
			Wallet w = Ui.Login(500m);
			// Both bills are put straight into the server's list rather than through the UI, while
			// holding App.Server.Sync. One names w as payer and the other names w as issuer.
			ServerBill incoming = new ServerBill(), outgoing = new ServerBill();
			lock (App.Server.Sync)
			{
				incoming.Id = App.Server.NewId();
				incoming.Issuer = issuer.Login;
				incoming.Payer = w.Login;
				incoming.Amount = 120m;
				outgoing.Id = App.Server.NewId();
				outgoing.Issuer = w.Login;
				outgoing.Payer = payer.Login;
				outgoing.Amount = 70m;
				App.Server.Bills.Add(incoming);
				App.Server.Bills.Add(outgoing);
			}
			// Registering Yes here lets both the pay and the revoke steps below go through; the
			// message list checked afterwards holds each question followed by its success note.
			Boxes.Answer("Вы действительно хотите", DialogResult.Yes);
			Ui.Smartphone(delegate     // the period is typed
			{
				Ui.Choose("Счета");
				Ui.Choose("Входящие счета");
				// The end of the period is a day that February does not have, so the form must
				// refuse it and stay on the period screen.
				Ui.Field<SimpleDatePicker>(Ui.TopScreen, "simplecalendarTo").Text = "31.02.2024";
				Ui.Click("Далее");
				Ui.Top<mwBillsPayView>();
				ScreenManager.GoHome();
			});
			Assert.Equal(new[] { "Период введён не корректно" }, Boxes.Texts);
			// The period error is dropped from the recorded messages, so the assert after the
			// second pass sees only the four pay and revoke messages.
			Boxes.Forget();
			Ui.Run(delegate
			{
				Ui.Choose("Счета");
				Ui.Choose("Входящие счета");
				Ui.Click("Далее");
				Ui.Click("Меню", "Обновить список");
				ListView lv = Ui.Field<ListView>(Ui.Top<mwBillsListView>(), "billsList");
				Assert.Equal(issuer.Login, lv.Items.Cast<ListViewItem>().Single().Text);
				Ui.Click("Меню", "Оплатить");
				Ui.Click("Меню", "Обновить статус");
				// A row is joined with "|" from its columns: payer or issuer login, amount with
				// two decimals, status, and an empty last column.
				Assert.Equal(new[] { issuer.Login + "|120.00|Оплачен|" }, Ui.Rows(lv));
				Ui.Click("Назад");
				Ui.Click("Отмена");
				Ui.Choose("Исходящие счета");
				Ui.Click("Далее");
				Ui.Click("Меню", "Обновить список");
				Ui.Click("Меню", "Отклонить");
				Ui.Click("Меню", "Обновить статус");
				Assert.Equal(new[] { payer.Login + "|70.00|Отменён|" }, Ui.Rows(Ui.Field<ListView>(Ui.Top<mwBillsListView>(), "billsList")));
			});
			Assert.Equal(new[] { "Вы действительно хотите оплатить счёт " + issuer.Login + " ?", "Счёт " + issuer.Login + " оплачен",
				"Вы действительно хотите отменить счёт " + payer.Login + " ?", "Счёт " + payer.Login + " отменён" }, Boxes.Texts);
			Assert.Equal(ServerBillStatus.Accept, incoming.Status);
			// Paying moves the amount from payer to issuer: w goes 500 - 120 = 380 and the issuer
			// 0 + 120 = 120. The revoked outgoing bill of 70 moves nothing.
			Assert.Equal(380m, w.Balance);
			Assert.Equal(120m, issuer.Balance);
			Assert.Equal(ServerBillStatus.Reject, outgoing.Status);
		}

		[Fact]
		public void Job19_PaymentSystemsAreRefreshedAndOneIsChosen()
		{
			Ui.Login(100m);
			Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Платёжная система");
				Ui.Click("Обновить");
				ListView lv = Ui.Field<ListView>(Ui.Top<mwPaySysView>(), "lvPaySys");
				// Four payment systems come back from the refresh, and the same count must survive
				// saving.
				Assert.Equal(4, lv.Items.Count);
				Ui.Activate(lv, "Банковская карта (с PIN)");
				Ui.Top<mwMenuSettings>();
			});
			Assert.Equal(new[] { "В качестве текущей платёжной системы выбран:\nБанковская карта (с PIN)" }, Boxes.Texts);
			// A fresh PaySysCollection is read back to show that the choice was stored, not just
			// kept in memory.
			PaySysCollection saved = Ui.Run(() => new PaySysCollection());
			Assert.Equal("1003", saved.Current.ID);
			Assert.Equal(4, saved.Count);
		}

		[Fact]
		public void Job20_TransportSwitchesAreSavedAndCountersReset()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Транспорт");
				mwTransportView view = Ui.Top<mwTransportView>();
				// Counters must be non-zero before the clear, or the later "Отправлено 0 байт"
				// check would pass without any reset.
				Assert.True(Network.OverallSendedBytes > 0);
				Assert.Contains("Отправлено " + Network.OverallSendedBytes + " байт", Ui.Texts(view));
				Ui.Tap(Ui.Field<CheckBox>(view, "cbAddToQueue"));
				Ui.Tap(Ui.Field<CheckBox>(view, "cbUseSMS"));
				Ui.Tap(Ui.Field<Button>(view, "buttClearCounters"));
				Assert.Contains("Отправлено 0 байт", Ui.Texts(view));
				Assert.Contains("Принято 0 байт", Ui.Texts(view));
				Ui.Click("Назад");
				// Both flags are forced off and then reloaded; they can only read true again if
				// leaving the screen with "Назад" saved the switches the two taps turned on.
				Global.Payments.BySMS = false;
				Global.Payments.AddToQueue = false;
				Global.Payments.Load();
			});
			Assert.True(Global.Payments.BySMS);
			Assert.True(Global.Payments.AddToQueue);
		}

		[Fact]
		public void Job21_UpdateNowDownloadsWithTheProgressBarAndInstalls()
		{
			bool bar = false;
			// The handler records whether a ProgressBar was ever added to the main form during the
			// download, since the bar is gone again by the time the test checks the form.
			ControlEventHandler added = delegate(object sender, ControlEventArgs e) { bar |= e.Control is ProgressBar; };
			// The form height is taken first so the last assert can show it returns to this value
			// after the bar is removed.
			int height = Ui.Run(() => ScreenManager.MainForm.Height);
			Boxes.Answer("Установить сейчас?", DialogResult.Yes);
			Ui.Run(delegate
			{
				ScreenManager.MainForm.ControlAdded += added;
				Ui.Choose("Настройки");
				Ui.Choose("Обновление");
				CheckBox startup = Ui.Field<CheckBox>(Ui.Top<mwUpdateView>(), "cbStartup");
				Ui.Tap(startup);
				// One tap on the startup box turns automatic update off.
				Assert.False(Network.autoUpdate);
				Network.recentSuccessUrl = "";                 // no exchange yet: an empty element
				Global.Network.Save();
				Network.autoUpdate = true;
				Global.Network.Load();
				// Load has to restore the saved false and override the true set just before it.
				Assert.False(Network.autoUpdate);
				Ui.Tap(startup);
				// The second tap turns startup update back on, and the button must offer "update
				// now" before being pressed. While the download runs it must offer "stop".
				Assert.Equal(mwUpdateView.MSG_UPDATENOW, mwUpdateView.bAutoUpdate.Text);
				Ui.Tap(mwUpdateView.bAutoUpdate);
				Assert.Equal(mwUpdateView.MSG_STOP, mwUpdateView.bAutoUpdate.Text);
			});
			string shell = Path.Combine(App.Device, "shell.txt");
			// The test blocks until shell.txt appears; its last line must name mw.cab. After that
			// the button text returns to "update now" and the bar is gone.
			Ui.WaitFor(() => File.Exists(shell), "the installer");
			Ui.Run(() => ScreenManager.MainForm.ControlAdded -= added);
			Assert.True(Network.autoUpdate);
			Assert.True(bar);
			Assert.EndsWith("mw.cab", File.ReadAllText(shell).Trim());
			Assert.Equal(mwUpdateView.MSG_UPDATENOW, mwUpdateView.bAutoUpdate.Text);
			Assert.False(ScreenManager.MainForm.Controls.OfType<ProgressBar>().Any());
			Assert.Equal(height, Ui.Run(() => ScreenManager.MainForm.Height));     // the bar's strip is given back
		}

		[Fact]
		public void Job22_ResetAllSettingsAfterConfirmation()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			// Settings are saved first so .dat files exist and the final empty-directory check
			// proves the reset deleted them.
			Ui.Run(() => Global.SaveSettings());
			Boxes.Answer("сбросить все настройки", DialogResult.No);
			Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Сбросить все настройки");
			});
			// Answering No must leave the user registered.
			Assert.Equal(UserState.Registered, Global.User.UserState);
			Boxes.Answer("сбросить все настройки", DialogResult.Yes);
			Ui.Run(() => Ui.Choose("Сбросить все настройки"));
			Assert.Equal(UserState.NotRegistered, Global.User.UserState);
			Assert.Equal("", Global.User.Login);
			Assert.Equal(0, Global.ProviderTree.Providers.Count);
			// Ui.Settings("x") is used only for its directory, where no *.dat file may remain.
			Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(Ui.Settings("x")), "*.dat"));
		}

		[Fact]
		public void Job23_SendSmsOpensTheFormOfProvider200()
		{
			Wallet w = Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Ui.Choose("Отправить SMS");
				mwPayPaymentView form = Ui.Top<mwPayPaymentView>();
				Assert.Equal("200", Ui.Field<Payment>(form, "payment").ProviderID);
				// The SMS form has its amount field disabled, so the user cannot enter a sum.
				Assert.False(Ui.Field<mwMoneyView>(form, "mv").tbRub.Enabled);
				form.tbAcc.Value = "9161234567";
				MaskedEdit text = (MaskedEdit)Ui.Field<System.Collections.ArrayList>(form, "alfields")[0];
				Ui.Call(text, typeof(MaskedEdit), "OnKeyDown", new KeyEventArgs(Keys.Delete));
				Ui.Call(text, typeof(MaskedEdit), "OnKeyUp", new KeyEventArgs(Keys.Delete));
				// The free-text field must stay editable after a Delete key press and release,
				// sent straight to its handlers.
				Assert.False(text.ReadOnly);     // free text: Delete does not lock it
				text.Text = "Привет";
				Ui.Click("Меню", "Оплатить");
			});
			// Sending the SMS costs 100 - 98 = 2, and the typed text reaches the server as the
			// "text" extra of the last payment.
			Assert.Equal(98m, w.Balance);
			Assert.Equal("Привет", App.Server.Payments.Last().Extras["text"]);
		}

		[Fact]
		public void Job24_AntivirusPlatformProductTariffOpenTheForm()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Smartphone(delegate
			{
				// Every child of provider 920 is removed first, so the desktop platform has no
				// products and "Выбрать" must leave the product list on screen.
				foreach (Provider p in Global.ProviderTree.SelectParent("920"))
					Global.ProviderTree.Providers.Remove(p);
				Ui.Choose("Антивирусы");
				Ui.Choose("Для настольных ПК");
				Ui.Click("Выбрать");     // a list without products for this platform: nothing to choose
				Ui.Top<mwMenuAntivirSoftName>();
				ScreenManager.GoHome();
			});
			// Providers are loaded again to undo the removal before the real path through vendor,
			// product and tariff.
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Ui.Choose("Антивирусы");
				Ui.Choose("Для настольных ПК");
				Ui.Choose("Лаборатория Касперского");
				Ui.Choose("Антивирус Касперского");
				mwAntivirus av = Ui.Top<mwAntivirus>();
				Assert.Contains(Ui.Texts(av), t => t.StartsWith("Антивирус Касперского – это"));
				TreeView tree = Ui.Field<TreeView>(av, "tree");
				tree.SelectedNode = Ui.Node(tree.Nodes, "1 ПК на 1 год");
				Ui.Tap(Ui.Field<Button>(av, "button"));
				mwPayPaymentView form = Ui.Top<mwPayPaymentView>();
				Assert.Equal("9261", Ui.Field<Payment>(form, "payment").ProviderID);
				// Choosing the "1 ПК на 1 год" tariff opens the payment form of provider 9261 with
				// the amount already set to 800.
				Assert.Equal(800.0, Ui.Field<mwMoneyView>(form, "mv").Result.Value);
			});
		}

		[Fact]
		public void Job25_FreeCallsInfoScreensAndConnectSms()
		{
			// No login is done here: the free-calls screens are reached without one.
			Ui.Run(delegate
			{
				Ui.Choose("Бесплатная связь");
				string[] rows = { "Об услуге", "Условия", "Как подключиться" };
				string[] starts = { "  Хотите говорить", "  Подключение БЕСПЛАТНО!", "  Перейдите по wap-ссылке" };
				for (int i = 0; i < 3; i++)
				{
					Ui.Choose(rows[i]);
					Assert.Contains(Ui.Texts(Ui.Top<mwGiga>()), t => t.StartsWith(starts[i]));
					// The first two info screens are left with "Назад", but the third stays open,
					// so "Подключиться" is clicked on it.
					if (i < 2)
						Ui.Click("Назад");
				}
				Ui.Click("Подключиться");
			});
			// Connecting records exactly one outgoing message and shows one confirmation.
			Assert.Equal(new[] { "5550\tmobw" }, Ui.Outbox());
			Assert.Equal(new[] { "SMS отправлена!" }, Boxes.Texts);
		}

		[Fact]
		public void Job26_HelpSmsForANewCodeAndPasswordAndAboutWithUpdate()
		{
			Wallet w = Ui.Login(100m);
			Ui.Run(delegate
			{
				Ui.Choose("Справка");
				Ui.Choose("Помощь");
				Ui.Click("SMS", "Получить код подтверждения");
				Ui.Click("SMS", "Получить код подтверждения");     // asked twice, answered once
			});
			// The reply is written under a .tmp name and then renamed, so the .sms file appears
			// with its whole content at once.
			File.WriteAllText(Path.Combine(App.Device, "inbox", "code.tmp"), "7015\nВаш новый код подтверждения = 54321");
			File.Move(Path.Combine(App.Device, "inbox", "code.tmp"), Path.Combine(App.Device, "inbox", "code.sms"));
			Ui.WaitFor(() => Global.User.Serial == "54321", "the answer");
			// After the code arrives the test waits a further second and then requires exactly one
			// "received" message, although two requests were sent.
			System.Threading.Thread.Sleep(1000);
			Assert.Single(Boxes.Texts, t => t.Contains("\"54321\" получен!"));
			// Once the device's own number is set to w's login, a third request must bring back
			// w's own code instead of the one fed in by hand.
			Ui.DeviceFile("own-number.txt", "+7" + w.Login);
			Ui.Run(() => Ui.Click("SMS", "Получить код подтверждения"));
			Ui.WaitFor(() => Global.User.Serial != "54321", "the new code");
			Assert.Equal(w.Code, Global.User.Serial);
			Ui.Run(() => Ui.Click("SMS", "Получить пароль"));
			Ui.WaitFor(() => Global.User.Password == w.PasswordMd5, "the new password");
			// The outbox holds all three code requests and the one password request, in the order
			// they were made.
			Assert.Equal(new[] { "7015\tmc", "7015\tmc", "7015\tmc", "7015\tmp" }, Ui.Outbox());
			Boxes.Expect("Ваш новый код подтверждения \"" + w.Code + "\" получен!");
			Ui.Run(delegate
			{
				Ui.Click("Назад");
				Ui.Choose("О программе");
				Assert.Contains("Версия " + Global.CoreVersion, Ui.Texts(Ui.Top<mwAbout>()).Single(t => t.StartsWith("Версия")));
				Ui.Click("Обновить");
			});
			// No Yes answer is registered for the install question here, and no shell.txt may be
			// written, unlike Job21.
			Ui.WaitFor(() => Boxes.Shown("Обновление загружено. Установить сейчас?") && !Global.updater.isWorking, "the update");
			Assert.False(File.Exists(Path.Combine(App.Device, "shell.txt")));
		}

		[Fact]
		public void Job27_ChooseBankFillsTheAccountOfProvider501()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				mwPayPaymentView form = Ui.Form("501");
				Ui.Click("Меню", "Выбрать банк");
				mwBankSelector sel = Ui.Top<mwBankSelector>();
				Ui.Pick(Ui.Field<ComboBox>(sel, "cbRegion"), "Московская область");
				Ui.Pick(Ui.Field<ComboBox>(sel, "cbCity"), "Химки");
				// Exactly two banks are listed for the chosen region and city before one is
				// picked.
				Assert.Equal(2, Ui.Field<ComboBox>(sel, "cbBank").Items.Count);
				Ui.Pick(Ui.Field<ComboBox>(sel, "cbBank"), "Банк «Подмосковье»");
				// Picking a bank closes the selector and returns to the same form, with the
				// account field filled with that bank's code.
				Assert.Same(form, Ui.TopScreen);
				Assert.Equal("044599203", form.tbAcc.Value);
			});
		}

		[Fact]
		public void Job28_ChooseNumberFromContactsAndSimAndPaste()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Ui.DeviceFile("contacts.txt", "Мама\t+7 (916) 111-22-33\n");
			Ui.DeviceFile("sim.txt", "Папа\t89162223344\n");
			Ui.Run(delegate
			{
				mwPayPaymentView form = Ui.Form("101");
				Ui.Click("Меню", "Выбрать номер");
				mwContactListView view = Ui.Top<mwContactListView>();
				ListView lv = Ui.Field<ListView>(view, "lvContacts");
				Ui.Click("Все");
				Assert.Equal(new[] { "Мама|+7 (916) 111-22-33", "Папа|89162223344" }, Ui.Rows(lv));
				Ui.Field<TextBox>(view, "filterbox").Text = "па";
				// The filter "па" keeps Папа (its letters 3-4) and drops Мама.
				Assert.Equal(new[] { "Папа|89162223344" }, Ui.Rows(lv));
				Ui.Activate(lv, "Папа");
				Assert.Same(form, Ui.TopScreen);
				// Numbers are cut to ten digits: 89162223344 loses its leading 8, giving
				// 9162223344.
				Assert.Equal("9162223344", form.tbAcc.Value);
				Ui.Click("Меню", "Выбрать номер");
				Ui.Click("Все");
				Ui.Activate(Ui.Field<ListView>(Ui.Top<mwContactListView>(), "lvContacts"), "Мама");   // written with spaces
				// "+7 (916) 111-22-33" loses +7, brackets, spaces and dashes, giving 9161112233.
				Assert.Equal("9161112233", form.tbAcc.Value);

				Clipboard.SetText("+79165556677");
				ContextMenu menu = form.tbAcc.ContextMenu;
				// OnPopup is raised by hand so the menu sets up its items; "Вставить" must then be
				// enabled.
				Ui.Call(menu, typeof(ContextMenu), "OnPopup", System.EventArgs.Empty);
				MenuItem paste = menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Вставить");
				Assert.True(paste.Enabled);
				paste.PerformClick();
				// Pasting +79165556677 strips +7 the same way and leaves 9165556677.
				Assert.Equal("9165556677", form.tbAcc.Value);
			});
		}

		[Fact]
		public void Job29_ExitAsksSavesAndEnds()
		{
			Ui.Login(100m);
			Boxes.Answer("Выйти из приложения?", DialogResult.No);
			// Answering No must cause no exit and write no auth.dat.
			Assert.Empty(Ui.Exits(() => Ui.Click("Выход")));
			Assert.False(File.Exists(Ui.Settings("auth.dat")));
			Boxes.Answer("Выйти из приложения?", DialogResult.Yes);
			// Answering Yes must end the application with ApplicationExitCall, and auth.dat must
			// exist afterwards.
			Assert.Contains(CloseReason.ApplicationExitCall, Ui.Exits(() => Ui.Click("Выход")));
			Assert.True(File.Exists(Ui.Settings("auth.dat")));
		}
	}
}
