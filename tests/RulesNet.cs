// The rules of the exchanges: who may reach the server, what the answers of payments, statuses, reports
// and bills do, the queue and SMS branches, and the checks of the registration and login screens.
using System;
using System.Linq;
using System.Windows.Forms;
using MW.Controls;
using MW.Core;
using MW.Core.Crypt;
using PaymentServer;
using Xunit;

namespace MW.Tests
{
	[Collection("app")]
	public class RulesNet
	{
		/// <summary>
		/// Each test starts with Ui.Reset so that boxes, payments and screens begin the same for
		/// every test.
		/// </summary>
		public RulesNet()
		{
			Ui.Reset();
		}

		/// <summary>
		/// The provider is looked up in Global.ProviderTree, so Ui.LoadProviders must run first.
		/// The account goes both into the payment and into its account field, the masked form comes
		/// from Ui.Masked, and the sum is whole roubles.
		/// </summary>
		static Payment NewPayment(string provider, long txn, string account, int rub)
		{
			Payment p = new Payment(Global.ProviderTree.Providers[provider]);
			p.TransactionID = txn;
			p.Account = account;
			p.AccountMasked = Ui.Masked(account);
			p.ClientAmount = new Money(rub, 0);
			p.Fields.Account.Value = account;
			return p;
		}

		/// <summary>
		/// GetBalance checks the user first. NotRegistered opens registration, WaitingRegistration
		/// opens the login view for the code, and Registered with an empty Serial opens the login
		/// view too. Each case shows exactly one box.
		/// </summary>
		[Theory]
		[InlineData(UserState.NotRegistered, "12345", "Вы не зарегистрированы", typeof(mwRegistrationView))]
		[InlineData(UserState.WaitingRegistration, "12345", "Вам необходимо подтвердить регистрацию.\n Введите код подтверждения полученный по SMS.", typeof(mwLoginView))]
		[InlineData(UserState.Registered, "", "Вы не авторизованы", typeof(mwLoginView))]
		public void Network_NeedsARegisteredAuthorizedUser(UserState state, string serial, string box, Type screen)
		{
			Ui.Login(1m);
			Ui.Run(delegate
			{
				Global.User.UserState = state;
				Global.User.Serial = serial;
				Global.User.GetBalance();
				Assert.IsType(screen, Ui.TopScreen);
			});
			Assert.Equal(new[] { box }, Boxes.Texts);
		}

		[Fact]
		public void Network_NoServerAnsweringShowsTheConnectionError()
		{
			Ui.Login(1m);
			// With no server answering, the balance and the registration each show the same
			// connection box, and the user stays NotRegistered.
			using (Canned.Unreachable())
			{
				Ui.Run(() => Global.User.GetBalance());
				Ui.Run(delegate
				{
					ScreenManager.GoForward(new mwRegistrationView(Global.User));
					Ui.Register(Ui.NewLogin(), "Kx7#mQ2p", "Kx7#mQ2p", false);
				});
			}
			string box = "Невозможно установить соединение.\nПроверьте настройки сети";
			Assert.Equal(new[] { box, box }, Boxes.Texts);
			Assert.Equal(UserState.NotRegistered, Global.User.UserState);
		}

		[Fact]
		public void Network_CancelInTheWaitBoxGoesBackToTheScreenItCameFrom()
		{
			Ui.Login(1m);
			// The answer is held for 3000 ms. Cancelling the wait box returns to the reports menu,
			// and no box follows for the balance.
			using (Canned slow = new Canned("<response><result-code>0</result-code></response>"))
			{
				slow.Delay = 3000;
				Ui.Run(delegate
				{
					Ui.Choose("Отчётность");
					Ui.CancelWaitBox = true;
					Ui.Choose("Баланс");
					Ui.Top<mwMenuReports>();
				});
			}
			Assert.Empty(Boxes.Texts);
		}

		[Fact]
		public void Payment_RefusedByTheServerShowsTheReason()
		{
			Wallet w = Ui.Login(50m);
			Ui.LoadProviders();
			// The wallet holds 50 and the payment is 100. The server refuses it with 220, the box
			// gives the reason, the payment is Unsuccessful and the wallet keeps 50.
			Ui.Run(() => Ui.Pay("101", "9161234567", "100"));
			Boxes.Expect("Платёж (916)123-45-67 не проведён. Недостаток средств");
			Assert.Equal(PaymentState.Unsuccessful, Global.Payments[0].State);
			Assert.Equal("220", Global.Payments[0].ResultCode);
			Assert.Equal(50m, w.Balance);
		}

		// An answer with no payment in it (the server's top-level 150 for a wrong password, or an empty
		// <response/>) takes none: the user is told «Отправлено 0 платежей из 1» and nothing hangs.
		[Fact]
		public void Payment_WithAWrongPasswordNoneIsTaken()
		{
			Wallet w = Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Global.User.Password = "wrong";
				Ui.Pay("101", "9161234567", "10");
			});
			Boxes.Expect("Отправлено 0 платежей из 1");
			Assert.Equal(PaymentState.Offline, Global.Payments[0].State);
			Assert.Equal(100m, w.Balance);
			// Boxes.Forget drops the texts so far. With the empty answer AddPayments repeats the
			// "0 of 1" box and RefreshStatus adds none, hence a single text.
			Boxes.Forget();
			using (new Canned("<response/>"))     // an empty answer: none taken either, and no statuses
			{
				Ui.Run(() => Global.Payments.AddPayments());
				Ui.Run(() => Global.Payments.RefreshStatus());
			}
			Assert.Equal(new[] { "Отправлено 0 платежей из 1" }, Boxes.Texts);
		}

		[Fact]
		public void Payment_ANewConfigurationIdOffersTheNewProviderList()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Boxes.Answer("Доступен новый список провайдеров", DialogResult.Yes);
			Ui.Run(delegate
			{
				// ConfigID "1" differs from the server's, so the answer to the payment stores the
				// server's id in ConfigID.
				Global.User.ConfigID = "1";
				Ui.Pay("101", "9161234567", "10");
			});
			Assert.Equal("759848966", Global.User.ConfigID);
			// The offer is made once the payment's own answer has been read: at the latest after the next one.
			Ui.NextSecond();
			// After this second payment the new list is offered. Yes was set up before, so the
			// providers are loaded again.
			Ui.Run(() => Ui.Pay("101", "9161234567", "20"));
			Boxes.Expect("Доступен новый список провайдеров, скачать его сейчас?");
			Boxes.Expect("Провайдеры загружены");
		}

		[Fact]
		public void Payment_PaySystem1003AsksThePinFirst()
		{
			Wallet w = Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				// With pay system 1003, each payment first asks for a PIN in an mwSingleInput and
				// keeps it in TPin. The first payment leaves 100 - 10 = 90.
				Global.PaySystems.Current = new PaySys("1003", "Банковская карта (с PIN)");
				Ui.Pay("101", "9161234567", "10");
				Ui.Top<mwSingleInput>().Value = "4321";
				Ui.Click("Применить");
			});
			Assert.Equal("4321", Global.PaySystems.Current.TPin);
			Boxes.Expect("Платёж (916)123-45-67 отправлен");
			Assert.Equal(90m, w.Balance);
			Ui.NextSecond();
			// Баланс, a queued payment and a favourite ask for it too, and keep the PIN typed there.
			Ui.Run(delegate
			{
				// The balance, the queued payment of 10 and the favourite of 20 each ask for the
				// PIN again, and TPin takes the newest one. The wallet ends at 90 - 10 - 20 = 60.
				Global.Payments.Add(NewPayment("101", 1001, "9160000001", 10));
				ScreenManager.GoHome();
				Ui.Choose("Отчётность");
				Ui.Choose("Баланс");
				Ui.Top<mwSingleInput>().Value = "1111";
				Ui.Click("Применить");
				Assert.Equal("1111", Global.PaySystems.Current.TPin);
				Ui.Choose("Отложенные платежи");
				Ui.Select(Ui.Field<mwPayList>(Ui.TopScreen, "paysView"), "(916)000-00-01");
				Ui.Click("Меню", "Оплатить");
				Ui.Top<mwSingleInput>().Value = "2222";
				Ui.Click("Применить");
				Assert.Equal("2222", Global.PaySystems.Current.TPin);
				Ui.Favourite("101", "9160000002", "20");
				Ui.Click("Меню", "Оплатить");
				Ui.Top<mwSingleInput>().Value = "3333";
				Ui.Click("Применить");
				Assert.Equal("3333", Global.PaySystems.Current.TPin);
			});
			Assert.Equal(60m, w.Balance);
		}

		[Fact]
		public void Queue_PayingSeveralAsksFirst()
		{
			Wallet w = Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Global.Payments.Add(NewPayment("101", 1001, "9160000001", 10));
				Global.Payments.Add(NewPayment("101", 1002, "9160000002", 20));
			});
			// Two queued payments make AddPayments ask first. No leaves the wallet at 100, while
			// Yes sends both: 100 - 10 - 20 = 70, each Processing.
			Boxes.Answer("Провести 2 платежей?", DialogResult.No);
			Ui.Run(() => Global.Payments.AddPayments());
			Assert.Equal(100m, w.Balance);
			Boxes.Answer("Провести 2 платежей?", DialogResult.Yes);
			Ui.Run(() => Global.Payments.AddPayments());
			// The question appears once for each answer, and the result box appears only after the
			// Yes.
			Assert.Equal(new[] { "Провести 2 платежей?", "Провести 2 платежей?", "Отправлено 2 платежей из 2" }, Boxes.Texts);
			Assert.Equal(70m, w.Balance);
			Assert.All(Global.Payments.Cast<Payment>(), p => Assert.Equal(PaymentState.Processing, p.State));
		}

		[Fact]
		public void Sms_APaymentWithSeveralFieldsIsNotSent()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Global.Payments.BySMS = true;
				// This payment to provider 302 is refused for SMS. The box names it by
				// AccountMasked and provider name, nothing reaches the outbox and the payment
				// stays Offline.
				Payment p = NewPayment("302", 1001, "1234123412", 10);
				p.AccountMasked = "1234-1234-1234";
				Global.Payments.Add(p);
				Global.Payments.AddPayments();
			});
			Assert.Equal(new[] { "Платёж \"1234-1234-1234\" на провайдера \"Спутниковое ТВ\" не может быть отправлен по SMS!",
				"Отправлено 0 платежей по SMS из 1" }, Boxes.Texts);
			Assert.Empty(Ui.Outbox());
			Assert.Equal(PaymentState.Offline, Global.Payments[0].State);
		}

		// A payment by SMS leaves no handler of its form on Global.Payments.Network, where no exchange would
		// take it off: the next exchange (the status refresh of the sent list) stays on its screen.
		[Fact]
		public void Sms_APaymentBySmsLeavesTheSentListRefreshOnItsScreen()
		{
			Ui.Login(100m);
			Ui.LoadProviders();
			Ui.Run(delegate
			{
				Global.Payments.BySMS = true;
				Ui.Pay("101", "9161234567", "10");
				// BySMS is switched off again before the refresh, which must then leave
				// mwPaysListView on top.
				Global.Payments.BySMS = false;
				Ui.Choose("Отчётность");
				Ui.Choose("Отправленные платежи");
				Ui.Click("Меню", "Обновить");
				Ui.Top<mwPaysListView>();
			});
		}

		/// <summary>
		/// Final 32 with result 0 is Successful, non-final 27 stays Processing and fatal 160 is
		/// Unsuccessful. In every case result-code and code are copied into ResultCode and Code.
		/// </summary>
		[Theory]
		[InlineData("32", "true", "false", "0", PaymentState.Successful)]
		[InlineData("27", "false", "false", "0", PaymentState.Processing)]
		[InlineData("160", "true", "true", "130", PaymentState.Unsuccessful)]
		[InlineData("32", "true", "false", "7", PaymentState.Unsuccessful)]   // a result code outweighs the status
		[InlineData("20", "true", "false", "0", PaymentState.Unsuccessful)]   // under 25: not carried out
		public void Statuses_AnswerSetsTheState(string status, string final, string fatal, string result, PaymentState state)
		{
			Wallet w = Ui.Login(1m);
			// done is already Successful, so the request must name only 111, the Processing
			// payment, and not 222.
			Payment p = new Payment(), done = new Payment();
			p.TransactionID = 111;
			p.State = PaymentState.Processing;
			done.TransactionID = 222;
			done.State = PaymentState.Successful;
			Ui.Run(delegate
			{
				Global.Payments.Add(p);
				Global.Payments.Add(done);
			});
			Canned server = new Canned("<response><result-code>0</result-code><payments-list count=\"1\"><payment status=\"" + status
				+ "\" transaction-number=\"111\" fatal-error=\"" + fatal + "\" final-status=\"" + final + "\" result-code=\"" + result
				+ "\" code=\"C1\"/></payments-list></response>");
			using (server)
				Ui.Run(() => Global.Payments.RefreshStatus());
			Assert.Equal(state, p.State);
			Assert.Equal(result, p.ResultCode);
			Assert.Equal("C1", p.Code);
			// The request's first line is skipped, and the rest is decrypted with the wallet's
			// password digest before it is searched.
			string request = Crypt.Decrypt(w.PasswordMd5, server.Request.Substring(server.Request.IndexOf('\n') + 1));
			Assert.Contains("<transaction-number>111</transaction-number>", request);
			Assert.DoesNotContain("<transaction-number>222<", request);
		}

		[Fact]
		public void Statuses_APaymentWithContentDoesNotStopTheNextOnes()
		{
			Ui.Login(1m);
			Payment first = new Payment(), second = new Payment();
			first.TransactionID = 111;
			second.TransactionID = 222;
			first.State = second.State = PaymentState.Processing;
			Ui.Run(delegate
			{
				Global.Payments.Add(first);
				Global.Payments.Add(second);
			});
			// The first payment has a <result-msg> child and the second none. Both states must be
			// set, so content in one payment does not stop the reading of the next.
			using (new Canned("<response><result-code>0</result-code><payments-list count=\"2\">"
				+ "<payment status=\"160\" transaction-number=\"111\" fatal-error=\"true\" final-status=\"true\" result-code=\"130\"><result-msg>нет</result-msg></payment>"
				+ "<payment status=\"32\" transaction-number=\"222\" fatal-error=\"false\" final-status=\"true\" result-code=\"0\"/></payments-list></response>"))
				Ui.Run(() => Global.Payments.RefreshStatus());
			Assert.Equal(PaymentState.Unsuccessful, first.State);
			Assert.Equal(PaymentState.Successful, second.State);
		}

		[Fact]
		public void DayReport_ReadsThePaymentsAndRefusesAnUnreadableCode()
		{
			Ui.Login(1m);
			PaymentCollection report = new PaymentCollection();
			int handled = 0;
			// The txn-date "never" gives DateTime.MinValue and status 160 gives Unsuccessful. The
			// sum under <to> becomes ClientAmount and the one under <from> Amount, the account
			// stays as given, and the handler runs once.
			using (new Canned("<response><result-code>0</result-code><payments-list count=\"1\"><payment><transaction-number>5</transaction-number>"
				+ "<status>160</status><txn-date>never</txn-date><from><amount>0.00</amount></from><to><service-id>101</service-id>"
				+ "<amount>10.00</amount><account-number>(916)000-00-01</account-number></to></payment></payments-list></response>"))
				Ui.Run(() => report.GetDayReport(DateTime.Today, delegate { handled++; }));
			Payment p = report.Cast<Payment>().Single();
			Assert.Equal(5, p.TransactionID);
			Assert.Equal(PaymentState.Unsuccessful, p.State);
			Assert.Equal(DateTime.MinValue, p.PayDate);
			Assert.Equal("10.00", p.ClientAmount.ToString());
			Assert.Equal("0.00", p.Amount.ToString());
			Assert.Equal("(916)000-00-01", p.AccountMasked);
			Assert.Equal(1, handled);

			// A result code that is not a number shows the box and skips the handler, so handled
			// stays 1.
			using (new Canned("<response><result-code>x</result-code></response>"))
				Ui.Run(() => new PaymentCollection().GetDayReport(DateTime.Today, delegate { handled++; }));
			Assert.Equal(1, handled);
			Assert.Equal(new[] { " Не совпали имя/код подтверждения" }, Boxes.Texts);
		}

		[Fact]
		public void Bills_ListKeepsDirectionStatusTextAndDate()
		{
			Ui.Login(1m);
			BillCollection bills = new BillCollection();
			// Each bill's own dir sets its direction, 1 as Out and 0 as In, although Out was
			// asked. Status 2 takes its status-msg and reads as Reject, while status 1 with no
			// message is "Оплачен". "31.12.2024 23:59:00" is read as day, month, year and time,
			// and "never" gives MinValue.
			using (new Canned("<response><result-code>0</result-code><bills count=\"2\" dir=\"1\"><bill id=\"7\" status=\"2\" status-msg=\"Отменён\" dir=\"1\">"
				+ "<account-number>9031234567</account-number><amount>70.00</amount><date>31.12.2024 23:59:00</date><comment>к</comment></bill>"
				+ "<bill id=\"8\" status=\"1\" dir=\"0\"><date>never</date></bill></bills></response>"))
				Ui.Run(() => bills.GetBills(BillDirection.Out, DateTime.Today, DateTime.Today, null));
			Bill[] b = bills.Cast<Bill>().ToArray();
			Assert.Equal(BillDirection.Out, b[0].Dir);
			Assert.Equal(BillStatus.Reject, b[0].Status);
			Assert.Equal("Отменён", b[0].StateValue);
			Assert.Equal("70.00", b[0].Amount.ToString());
			Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 0), b[0].PayDate);
			Assert.Equal("к", b[0].Comment);
			Assert.Equal(BillDirection.In, b[1].Dir);
			Assert.Equal("Оплачен", b[1].StateValue);
			Assert.Equal(DateTime.MinValue, b[1].PayDate);
		}

		[Fact]
		public void Bills_StatusesOfAListWithOnlyBillsOfTheOtherDirection()
		{
			Ui.Login(1m);
			// An Out list whose answer holds only an In bill shows no rows, after the list refresh
			// and after the status refresh.
			using (new Canned("<response><result-code>0</result-code><bills count=\"1\"><bill id=\"8\" status=\"0\" dir=\"0\"/></bills></response>"))
				Ui.Run(delegate
				{
					ScreenManager.GoForward(new mwBillsListView(BillDirection.Out, DateTime.Today, DateTime.Today));
					Ui.Click("Меню", "Обновить список");
					Ui.Click("Меню", "Обновить статус");
					Assert.Empty(Ui.Rows(Ui.Field<ListView>(Ui.TopScreen, "billsList")));
				});
		}

		[Fact]
		public void Bills_PayingABillRevokedMeanwhileIsRefused()
		{
			// The issuer starts with 0 and the payer with 500, and the 120 bill is added to the
			// server under its lock.
			Wallet issuer = Ui.NewWallet(0m);
			Wallet w = Ui.Login(500m);
			ServerBill bill = new ServerBill();
			lock (App.Server.Sync)
			{
				bill.Id = App.Server.NewId();
				bill.Issuer = issuer.Login;
				bill.Payer = w.Login;
				bill.Amount = 120m;
				App.Server.Bills.Add(bill);
			}
			Boxes.Answer("Вы действительно хотите", DialogResult.Yes);
			Ui.Run(delegate
			{
				ScreenManager.GoForward(new mwBillsListView(BillDirection.In, DateTime.Today, DateTime.Today));
				Ui.Click("Меню", "Обновить список");
				// The bill is revoked on the server after the list was read but before Оплатить,
				// with the confirmation answered Yes. The server's refusal is the last box and the
				// wallet keeps 500.
				bill.Status = ServerBillStatus.Reject;
				Ui.Click("Меню", "Оплатить");
			});
			Assert.Equal(" Дублирование платежа", Boxes.Texts.Last());
			Assert.Equal(500m, w.Balance);
		}

		/// <summary>
		/// Each bad input shows exactly one box starting with the expected text. The view stays on
		/// top, the user stays NotRegistered and no wallet is made for the login.
		/// </summary>
		[Theory]
		[InlineData("", "Secret12", "Secret12", "Введите номер телефона")]
		[InlineData("9161234567", "Secret12", "", "Введите пароль")]
		[InlineData("9161234567", "Secret12", "Secret13", "Введённые пароли не совпадают")]
		[InlineData("9161234567", "12345678", "12345678", "Введённый Вами пароль слишком прост")]
		public void Registration_RefusesWrongInput(string login, string password, string again, string box)
		{
			Ui.Run(delegate
			{
				ScreenManager.GoForward(new mwRegistrationView(Global.User));
				mwRegistrationView view = Ui.Top<mwRegistrationView>();
				Ui.Register(login, password, again, false);
				Assert.Same(view, Ui.TopScreen);
			});
			Assert.StartsWith(box, Boxes.Texts.Single());
			Assert.Equal(UserState.NotRegistered, Global.User.UserState);
			Assert.False(App.Server.Wallets.ContainsKey(login));
		}

		[Theory]
		[InlineData("9161234567", "", "", "", "Введите код подтверждения")]
		[InlineData("9161234567", "1", "", "", "Не введён PIN")]
		[InlineData("9161234567", "1", "1234", "4321", "Введённые PIN не совпадают")]
		[InlineData("4951234567", "1", "", "", null)]
		public void Login_RefusesWrongInput(string login, string serial, string pin, string again, string box)
		{
			Ui.Run(delegate
			{
				Global.User.Password = "p";
				ScreenManager.GoForward(new mwLoginView(Global.User));
				mwLoginView view = Ui.Top<mwLoginView>();
				Ui.Field<MaskedEdit>(view, "tbLogin").Value = login;
				Ui.Field<TextBox>(view, "tbSerial").Text = serial;
				// The PIN fields are filled only in the cases whose box mentions PIN.
				if (box != null && box.Contains("PIN"))
				{
					Ui.Tap(Ui.Field<CheckBox>(view, "cbUsePin"));
					Ui.Type(Ui.Field<PasswordTextBox>(view, "tbPin"), pin);
					Ui.Type(Ui.Field<PasswordTextBox>(view, "tbPinSubmit"), again);
				}
				Ui.Click("Применить");
				// A login starting with 495 and with a code typed gets no box. It opens an
				// mwTextScreen with Global.warn495msg, and in every case the user stays
				// NotRegistered.
				if (box == null)
					Assert.Contains(Global.warn495msg, Ui.Texts(Ui.Top<mwTextScreen>()));
				else
					Assert.Same(view, Ui.TopScreen);
			});
			Assert.Equal(box == null ? new string[0] : new[] { box }, Boxes.Texts);
			Assert.Equal(UserState.NotRegistered, Global.User.UserState);
		}
	}
}
