// One test per job of PROJECT.md, jobs 1-8: start, welcome, registration, authorization, PIN, provider list.
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MW.Controls;
using MW.Core;
using Xunit;

namespace MW.Tests
{
	[Collection("app")]
	public class JobsStart
	{
		/// <summary>
		/// Each test starts with Ui.Reset, as in the other classes of the "app" collection.
		/// </summary>
		public JobsStart()
		{
			Ui.Reset();
		}

		[Fact]
		public void Job01_StartShowsSplashThenWelcomeOverTheMainMenu()
		{
			// This test only reads what App kept from the start. The splash was seen, the welcome
			// screen is the first start screen and the main menu the second.
			Assert.True(App.SplashSeen);
			Assert.IsType<mwWelcomeView>(App.StartScreens[0]);
			Assert.IsType<mwMenuMain>(App.StartScreens[1]);
		}

		[Fact]
		public void Job02_WelcomeYesOpensLoginNoOpensRegistration()
		{
			Ui.Run(delegate
			{
				ScreenManager.GoForward(new mwWelcomeView());
				Ui.Click("Да");
				Ui.Top<mwLoginView>();
				// GoBack returns to the welcome screen so that its other button can be tried.
				ScreenManager.GoBack();
				Ui.Click("Нет");
				Ui.Top<mwRegistrationView>();
			});
		}

		[Fact]
		public void Job03_RegisterOverInternetThenTheCodeComesBySms()
		{
			string login = Ui.NewLogin();
			Ui.Run(delegate
			{
				ScreenManager.GoForward(new mwRegistrationView(Global.User));
				MaskedEdit phone = Ui.Field<MaskedEdit>(Ui.TopScreen, "tbLogin");
				Ui.Type(phone, "4957654321");
				Ui.Register(phone.Value, "Kx7#mQ2p", "Kx7#mQ2p", false);   // warned of, emptied: typed again from its start
				Ui.Type(phone, login);
				// After the refused city number the field holds only the new login, formatted by
				// the mask.
				Assert.Equal(Ui.Masked(login), phone.Text);
				Ui.Click("Применить");
				// Применить sends the registration over the network. The user waits for the code
				// while the main menu is on top.
				Assert.Equal(UserState.WaitingRegistration, Global.User.UserState);
				Ui.Top<mwMenuMain>();
			});
			PaymentServer.Wallet w = App.Server.Wallets[login];
			// The server's wallet holds the MD5 digest of the password.
			Assert.Equal(MW.Core.Crypt.Crypt.GetMD5("Kx7#mQ2p"), w.PasswordMd5);
			Boxes.Expect("Для прямых городских номеров");
			Boxes.Expect("Дождитесь SMS с кодом подтверждения");
			// The code SMS from "mobw" is caught and confirmed by the program itself.
			Ui.WaitFor(() => Global.User.UserState == UserState.Registered, "confirmation");
			Assert.True(w.Registered);
			// The confirmation box quotes the code the server gave the wallet.
			Boxes.Expect("Ваш код подтверждения " + w.Code + " получен!");
			Boxes.Expect("Поздравляем!");
		}

		[Fact]
		public void Job04_RegisterBySmsSendsMrAndConfirmsByTheCodeSms()
		{
			string login = Ui.NewLogin();
			Ui.Run(delegate
			{
				ScreenManager.GoForward(new mwRegistrationView(Global.User));
				Ui.Register(login, "Kx7#mQ2p", "Kx7#mQ2p", true);
			});
			// Registration by SMS sends "MR", the login and "P:" with the plain password. Once the
			// code arrives, the same text goes again with "C:" and the code appended.
			Assert.Contains("+79990000000\tMR" + login + "P:Kx7#mQ2p", Ui.Outbox());
			Boxes.Expect("SMS отправлена!\nДождитесь SMS с кодом подтверждения");
			Ui.WaitFor(() => Global.User.UserState == UserState.Registered, "confirmation by SMS");
			PaymentServer.Wallet w = App.Server.Wallets[login];
			Assert.Contains("+79990000000\tMR" + login + "P:Kx7#mQ2pC:" + w.Code, Ui.Outbox());
			// The server confirms the wallet only after reading that second SMS, hence a second
			// wait.
			Ui.WaitFor(() => w.Registered, "server confirmation");
		}

		[Fact]
		public void Job05_TypedCodeConfirmsTheRegistration()
		{
			// The wallet is put on the server directly with the code 54321, so this login starts
			// registered but not confirmed.
			PaymentServer.Wallet w = new PaymentServer.Wallet();
			w.Login = Ui.NewLogin();
			w.PasswordMd5 = MW.Core.Crypt.Crypt.GetMD5("Kx7#mQ2p");
			w.Code = "54321";
			lock (App.Server.Sync)
				App.Server.Wallets[w.Login] = w;
			Ui.Run(delegate
			{
				User u = Global.User;
				u.Login = w.Login;
				// With AutoCryptPass false the user holds the plain password. After confirmation
				// it must equal the server's MD5 digest.
				u.AutoCryptPass = false;
				u.Password = "Kx7#mQ2p";
				u.UserState = UserState.WaitingRegistration;
				// In the WaitingRegistration state the first screen is the login view, where the
				// code is typed.
				Ui.InitFirstScreen();
				mwLoginView view = Ui.Top<mwLoginView>();
				Ui.Field<TextBox>(view, "tbSerial").Text = "54321";
				Ui.Click("Подтвердить");
			});
			Assert.True(w.Registered);
			Assert.Equal(UserState.Registered, Global.User.UserState);
			Assert.Equal(w.PasswordMd5, Global.User.Password);
			Boxes.Expect("Поздравляем!");
		}

		[Fact]
		public void Job06_AuthorizationSettingsSaveAnEncryptedAuthDatWithPin()
		{
			Ui.Login(100m);
			Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Авторизация");
				mwLoginView view = Ui.Top<mwLoginView>();
				// Once the hint is erased the password is empty. Применить then shows "Введите
				// пароль" and keeps the view on top, and that is the only box of the test.
				Ui.Type(Ui.Field<PasswordTextBox>(view, "tbPassword"), "\b");     // erases the «<Зашифрован>» hint
				Ui.Click("Применить");
				Assert.Same(view, Ui.TopScreen);
				Ui.Type(Ui.Field<PasswordTextBox>(view, "tbPassword"), "NewPass9");
				Ui.Tap(Ui.Field<CheckBox>(view, "cbUsePin"));
				Ui.Type(Ui.Field<PasswordTextBox>(view, "tbPin"), "1234");
				Ui.Type(Ui.Field<PasswordTextBox>(view, "tbPinSubmit"), "1234");
				Ui.Click("Применить");
				Ui.Top<mwMenuMain>();
			});
			Assert.Equal(new[] { "Введите пароль" }, Boxes.Texts);
			string text = File.ReadAllText(Ui.Settings("auth.dat"));
			// auth.dat does not begin with "<", so it is not written as plain XML. Clear then Load
			// must still give back the PIN flag, both digests and the state.
			Assert.False(text.StartsWith("<"));
			Ui.Run(delegate
			{
				Global.User.Clear();
				Global.User.Load();
			});
			Assert.True(Global.User.UsePIN);
			Assert.Equal(MW.Core.Crypt.Crypt.GetMD5("1234"), Global.User.PIN);
			Assert.Equal(MW.Core.Crypt.Crypt.GetMD5("NewPass9"), Global.User.Password);
			Assert.Equal(UserState.Registered, Global.User.UserState);
		}
	
		[Fact]
		public void Job07_PinAtStartRefusesAWrongPinOpensTheMenuWithTheRightOneExitLeaves()
		{
			Ui.Login(100m);
			Ui.Run(delegate
			{
				Global.User.UsePIN = true;
				// The PIN is set directly. The wrong "4321" gives one box and keeps the PIN screen
				// on top, and the right one opens the menu.
				Global.User.PIN = "1234";
				Ui.InitFirstScreen();
				FInputPIN pin = Ui.Top<FInputPIN>();
				Ui.Field<TextBox>(pin, "pinBox").Text = "4321";
				Ui.Click("Принять");
				Assert.Same(pin, Ui.TopScreen);
				Ui.Field<TextBox>(pin, "pinBox").Text = "1234";
				Ui.Click("Принять");
				Ui.Top<mwMenuMain>();
				// A second InitFirstScreen brings back the first screen. There, Выход must do
				// nothing but call the application's exit.
				Ui.InitFirstScreen();
			});
			Assert.Equal(new[] { "Неверно введён PIN!" }, Boxes.Texts);
			Assert.Equal("ApplicationExitCall", string.Join(",", Ui.Exits(() => Ui.Click("Выход"))));
		}

		[Fact]
		public void Job08_LoadProvidersSavesPrvDatThatTheNextStartLoads()
		{
			Ui.Login(100m);
			Ui.Run(delegate
			{
				Ui.Choose("Настройки");
				Ui.Choose("Загрузить конфигурацию");
			});
			Boxes.Expect("Провайдеры загружены");
			int count = Global.ProviderTree.Providers.Count;
			// More than 20 providers are loaded, and prv.dat is written in the settings folder.
			Assert.True(count > 20);
			Assert.True(File.Exists(Ui.Settings("prv.dat")));
			Ui.Run(delegate
			{
				Global.ProviderTree.Providers.Clear();
				// After the tree is emptied, LoadSettings reads prv.dat again. The count must
				// match, and provider 101's account mask must come back unchanged.
				Global.LoadSettings();
			});
			Assert.Equal(count, Global.ProviderTree.Providers.Count);
			Assert.Equal("(\\d{3})\\d{3}-\\d{2}-\\d{2}", Global.ProviderTree.Providers["101"].Account.Mask);
		}
	}
}
