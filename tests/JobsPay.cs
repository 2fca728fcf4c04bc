// One test per job of PROJECT.md, jobs 9-16: payments, the queue, SMS payments, the lists and reports.
using System.Linq;
using System.Windows.Forms;
using MW.Controls;
using MW.Core;
using Xunit;

namespace MW.Tests
{
	[Collection("app")]
	public class JobsPay
	{
		/// <summary>
		/// Each test starts with Ui.Reset so that it begins from the same state. The tests of the
		/// "app" collection share that state, and xUnit does not run them in parallel.
		/// </summary>
		public JobsPay()
		{
			Ui.Reset();
		}

		[Fact]
		public void Job09_PayAProviderFromTheTreeWithItsCommissionNote()
		{
			PaymentServer.Wallet w = Ui.Login(1000m);
			// After Ui.Login the provider list is not loaded yet, so opening the payment first
			// asks whether to load it. The Yes answer is set up before the run, which is why that
			// question and "Провайдеры загружены" are the first two texts asserted below.
			Boxes.Answer("Загрузить сейчас?", DialogResult.Yes);
			Ui.Run(delegate
			{
				Ui.Choose("Провести платёж");
				TreeView tree = Ui.Field<TreeView>(Ui.Top<mwProvidersView>(), "tree");
				TreeNode group = Ui.Node(tree.Nodes, "Мобильная связь");
				tree.SelectedNode = group;
				tree.SelectedNode = Ui.Node(group.Nodes, "Билайн");
				mwPayPaymentView form = Ui.Top<mwPayPaymentView>();
				// The chosen provider's form shows a commission warning. Only its start is
				// checked.
				Assert.Contains(Ui.Texts(form), t => t.StartsWith("Внимание! Комиссия: 2"));
				form.tbAcc.Value = "9161234567";
				// The first Оплатить has no sum yet. It is refused with "Убедитесь, что Вы
				// правильно ввели данные." and leaves the same form on top.
				Ui.Click("Меню", "Оплатить");
				Assert.Same(form, Ui.TopScreen);
				// 100 roubles and 5 kopecks make 100.05, and 1000 - 100.05 gives the 899.95
				// balance asserted after the run. After the second Оплатить the main menu is back
				// on top.
				Ui.Field<mwMoneyView>(form, "mv").tbRub.Text = "100";
				Ui.Field<mwMoneyView>(form, "mv").tbCop.Text = "5";
				Ui.Click("Меню", "Оплатить");
				Ui.Top<mwMenuMain>();
			});
			Assert.Equal(new[] { "Список провайдеров не загружен. Загрузить сейчас?", "Провайдеры загружены",
				"Убедитесь, что Вы правильно ввели данные.", "Платёж (916)123-45-67 отправлен" }, Boxes.Texts);
			Assert.Equal(899.95m, w.Balance);
			// The sent payment is the first one in Global.Payments. It is still Processing,
			// because no status refresh has run.
			Payment p = Global.Payments[0];
			Assert.Equal("102", p.ProviderID);
			Assert.Equal(PaymentState.Processing, p.State);
			Ui.Smartphone(delegate     // a field that gets the focus below the panel scrolls the form
			{
				mwPayPaymentView form = Ui.Form("501");
				Control rub = Ui.Field<mwMoneyView>(form, "mv").tbRub, comment = Ui.Field<TextBox>(form, "tbComment");
				// Focus moves ten times between the sum and the comment field, so the form scrolls
				// back and forth. The assert then wants the comment field's bottom, in form
				// coordinates, in the lower half of the client area and not below it.
				for (int i = 0; i < 10; i++)
					(i % 2 == 0 ? rub : comment).Focus();     // both below the first page
				Assert.InRange(comment.Bottom + form.contents.Top, form.ClientSize.Height / 2, form.ClientSize.Height);     // not past the end
			});
		}

		[Fact]
		public void Job10_QueuedPaymentsArePaidRemovedAndShown()
		{
			PaymentServer.Wallet w = Ui.Login(1000m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Транспорт");
				// Ticking cbAddToQueue makes each Оплатить put the payment in the queue. That is
				// why all three payments, of 10, 20 and 30, are rows of the deferred list.
				Ui.Tap(Ui.Field<CheckBox>(Ui.TopScreen, "cbAddToQueue"));
				Ui.Click("Назад");
				Ui.Pay("101", "9160000001", "10");
			});
			Ui.NextSecond();
			Ui.Run(() => Ui.Pay("101", "9160000002", "20"));
			Ui.NextSecond();
			Ui.Run(delegate
			{
				Ui.Pay("101", "9160000003", "30");
				Ui.Choose("Отчётность");
				Ui.Choose("Отложенные платежи");
				mwPayList rows = Ui.Field<mwPayList>(Ui.TopScreen, "paysView");
				Assert.Equal(3, rows.Items.Count);
				Ui.Choose(rows, "(916)000-00-03");
				Assert.Contains("(916)000-00-03", Ui.Texts(Ui.Top<mwPayDetail>()));
				Ui.Click("Назад");
				// Payment 01 is removed unpaid, 02 is paid alone and 03 goes with Провести всю
				// очередь. Only 20 + 30 leave the wallet: 1000 - 50 = 950, and two payments remain
				// in Global.Payments.
				Ui.Select(rows, "(916)000-00-01");
				Ui.Click("Меню", "Удалить из очереди");
				Ui.Select(rows, "(916)000-00-02");
				Ui.Click("Меню", "Оплатить");
				// Paying 02 takes it off the list at once, leaving only 03.
				Assert.Equal(new[] { "(916)000-00-03" }, rows.Items.Cast<PaymentItem>().Select(i => i.Text));
				Ui.Click("Меню", "Провести всю очередь");
				Assert.Empty(rows.Items);
			});
			Boxes.Expect("Платёж (916)000-00-01 добавлен в очередь");
			Boxes.Expect("Платёж (916)000-00-02 отправлен");
			Boxes.Expect("Платёж (916)000-00-03 отправлен");
			Assert.Equal(950m, w.Balance);
			Assert.Equal(2, Global.Payments.Count);
		}

		[Fact]
		public void Job11_PayBySmsSendsTheEncryptedMwSms()
		{
			PaymentServer.Wallet w = Ui.Login(1000m);
			Ui.LoadProviders();
			Payment p = Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Транспорт");
				// With cbUseSMS ticked the payment leaves as an SMS, and the outbox must hold
				// exactly that one message.
				Ui.Tap(Ui.Field<CheckBox>(Ui.TopScreen, "cbUseSMS"));
				Ui.Click("Назад");
				Ui.Pay("101", "9161234567", "100");
				Ui.Top<mwMenuMain>();
				return Global.Payments[0];
			});
			Boxes.Expect("Отправлено 1 платежей по SMS из 1");
			string sms = Ui.Outbox().Single();
			// The SMS is the number, a tab, then "MW" with the login, followed by hex text.
			// Decrypting that text with the wallet's password digest gives transaction id,
			// provider, sum with two decimals and account, joined by "|".
			string head = "+70000000000\tMW" + w.Login;
			Assert.StartsWith(head, sms);
			Assert.Equal(p.TransactionID + "|101|100.00|9161234567",
				MW.Core.Crypt.Crypt.Decrypt(w.PasswordMd5, sms.Substring(head.Length)));
			// The server takes the SMS later, so the test waits until 1000 - 100 = 900 is on the
			// wallet.
			Ui.WaitFor(() => w.Balance == 900m, "the SMS payment on the server");
		}

		[Fact]
		public void Job12_SentPaymentsRefreshTheirStatusShowDetailsAndClear()
		{
			Ui.Login(1000m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Ui.Pay("101", "9161234567", "100");
				Ui.Choose("Отчётность");
				Ui.Choose("Отправленные платежи");
			});
			// The canned answer is held for 3000 ms and the wait box is cancelled, so this refresh
			// changes nothing. The payment is still Processing below, and only the next refresh,
			// without the canned answer, makes it Successful.
			using (Canned slow = new Canned("<response><result-code>0</result-code></response>"))
			{
				slow.Delay = 3000;
				Ui.CancelWaitBox = true;
				Ui.Run(() => Ui.Click("Меню", "Обновить"));     // cancelled: the paid form is not gone back to
			}
			Ui.Run(delegate
			{
				mwPayList rows = Ui.Field<mwPayList>(Ui.Top<mwPaysListView>(), "paysView");
				Assert.Equal(PaymentState.Processing, Global.Payments[0].State);
				Ui.Click("Меню", "Обновить");
				Assert.Equal(PaymentState.Successful, Global.Payments[0].State);
				Ui.Click("Меню", "Подробнее...");
				Assert.Contains("Проведён", Ui.Texts(Ui.Top<mwPayDetail>()));
				AutoScrollPanel panel = Ui.Field<AutoScrollPanel>(Ui.TopScreen, "panel");
				// One Up at the top, then 20 Down and 20 Up, must leave the contents at top 0.
				// Scrolling up stops at the start, and the down and up moves cancel out.
				Ui.Call(panel, typeof(AutoScrollPanel), "OnKeyDown", new KeyEventArgs(Keys.Up));       // at the top already
				for (int i = 0; i < 40; i++)
					Ui.Call(panel, typeof(AutoScrollPanel), "OnKeyDown", new KeyEventArgs(i < 20 ? Keys.Down : Keys.Up));
				Assert.Equal(0, panel.contents.Top);
				Ui.Click("Назад");
				// Очистить список empties both the shown rows and Global.Payments itself.
				Ui.Click("Меню", "Очистить список");
				Assert.Empty(rows.Items);
				Assert.Empty(Global.Payments);
			});
		}

		[Fact]
		public void Job13_FavouriteAddedFromTheFormIsListedPaidRefreshedAndRemoved()
		{
			PaymentServer.Wallet w = Ui.Login(1000m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Ui.Favourite("101", "9161234567", "50");
				ListView lv = Ui.Field<ListView>(Ui.Top<mwAddressBookView>(), "lvItems");
				// The favourite made just above is the address book's only row, shown as name and
				// account.
				Assert.Equal(new[] { "Мама|9161234567" }, Ui.Rows(lv));
				Ui.Click("Меню", "Подробнее...");
				Assert.Contains("50.00", Ui.Texts(Ui.Top<mwPayDetail>()));
				Ui.Click("Назад");
				Ui.Click("Меню", "Оплатить");
				Assert.Equal("50.00", Global.Payments[0].Amount.ToString());     // credited: no commission for 101
				// After the local address book is cleared, Обновить список brings the row back, so
				// the list is read again from the server.
				Global.AddressBook.Items.Clear();
				Ui.Click("Меню", "Обновить список");
				Assert.Equal(new[] { "Мама|9161234567" }, Ui.Rows(lv));
				// Удалить removes the favourite on the server too: App.Server.Favourites keeps
				// none of this login.
				Ui.Click("Меню", "Удалить");
				Assert.Empty(Ui.Rows(lv));
			});
			Boxes.Expect("Платёж 9161234567 добавлен в избранные");
			Boxes.Expect("Платёж 9161234567 отправлен");
			// Only the favourite's 50 is paid, with no commission for provider 101: 1000 - 50 =
			// 950.
			Assert.Equal(950m, w.Balance);
			Assert.DoesNotContain(App.Server.Favourites, f => f.Login == w.Login);
		}

		[Fact]
		public void Job14_DayReportListsTheDaysPaymentsWithDetails()
		{
			Ui.Login(1000m);
			Ui.LoadProviders();
			Ui.Smartphone(delegate     // the date is typed
			{
				Ui.Choose("Отчётность");
				Ui.Choose("Дневной отчёт");
				mwDayReportView view = Ui.Top<mwDayReportView>();
				// "31.02.2024" is no real day and "1_.05.2024" is typed only in part. Each gives
				// the same box and leaves the date screen on top, which is why the box text
				// appears twice.
				foreach (string date in new[] { "31.02.2024", "1_.05.2024" })
				{
					Ui.Field<SimpleDatePicker>(view, "simplecalendar").Text = date;
					Ui.Click("Далее");
					Assert.Same(view, Ui.TopScreen);
				}
				ScreenManager.GoHome();
			});
			Assert.Equal(new[] { "Дата введена не корректно", "Дата введена не корректно" }, Boxes.Texts);
			Ui.Run(delegate
			{
				Ui.Pay("101", "9161234567", "100");
				Ui.Choose("Отчётность");
				Ui.Choose("Дневной отчёт");
				// Далее with the date left unchanged lists the payment just made, as provider,
				// masked account and sum.
				Ui.Click("Далее");
				ListView lv = Ui.Field<ListView>(Ui.Top<mwDayReportListView>(), "paysList");
				Assert.Equal(new[] { "МТС|(916)123-45-67|100.00" }, Ui.Rows(lv));
				Ui.Activate(lv, "МТС");
				Assert.Contains("Проведён", Ui.Texts(Ui.Top<mwPayDetail>()));
			});
		}

		[Fact]
		public void Job15_IncomingFundsOfTheDay()
		{
			PaymentServer.Wallet w = Ui.Login(1000m);
			// The receipt is added under App.Server.Sync, as every test here does when it changes
			// the server's data.
			lock (App.Server.Sync)
				App.Server.AddReceipt(w.Login, "9031112233", 50m, "долг");
			Ui.Run(delegate
			{
				Ui.Choose("Отчётность");
				Ui.Choose("Поступления");
				Ui.Click("Далее");
				ListView lv = Ui.Field<ListView>(Ui.Top<mwDayReportListView>(), "paysList");
				// The receipt is listed as sender and sum; its comment is not shown.
				Assert.Equal(new[] { "9031112233|50.00" }, Ui.Rows(lv));
			});
		}

		[Fact]
		public void Job16_BalanceFromTheServer()
		{
			Ui.Login(380.5m);
			Ui.Run(delegate
			{
				Ui.Choose("Отчётность");
				Ui.Choose("Баланс");
			});
			// 380.5 is shown as 380 roubles 50 kopecks, with a line break after the label.
			Assert.Equal(new[] { "Ваш баланс: \r\n380 руб. 50 коп." }, Boxes.Texts);
		}
	}
}
