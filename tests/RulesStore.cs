// The rules of what the program keeps in Settings\ and reads back: the user's state (auth.dat), the
// payments and queue (pay.dat), the favourites (favorites.dat) and the provider list (prv.dat).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MW.Controls;
using MW.Core;
using MW.Core.Crypt;
using Xunit;

namespace MW.Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which matters because every test here
	/// reads and writes the same Settings files and the shared Global state.
	/// </summary>
	[Collection("app")]
	public class RulesStore
	{
		public RulesStore()
		{
			// xUnit builds a new instance for each test case, so this reset runs before every test
			// and every InlineData row.
			Ui.Reset();
		}

		/// <summary>
		/// Both an empty and an unknown foraccept value lead to the welcome view; "0" leads to
		/// login; "1" leads to the PIN screen or the main menu depending on usepin.
		/// </summary>
		[Theory]
		[InlineData("", false, typeof(mwWelcomeView))]
		[InlineData("0", false, typeof(mwLoginView))]
		[InlineData("1", true, typeof(FInputPIN))]
		[InlineData("1", false, typeof(mwMenuMain))]
		[InlineData("x", false, typeof(mwWelcomeView))]
		public void Start_FirstScreenFollowsTheSavedState(string forAccept, bool usePin, Type screen)
		{
			// The password and PIN are stored as MD5 hashes, and the bool is concatenated as
			// "True" or "False".
			File.WriteAllText(Ui.Settings("auth.dat"), "<Auth><Login>9161234567</Login><Password>" + Crypt.GetMD5("p")
				+ "</Password><PIN>" + Crypt.GetMD5("1234") + "</PIN><serial>12345</serial><usepin>" + usePin
				+ "</usepin><foraccept>" + forAccept + "</foraccept><config-id>7</config-id></Auth>");
			Ui.Run(delegate
			{
				// Emptying the screen stack first means the stack asserts below see only the
				// screens that the start-up logic pushed.
				ScreenManager.Clear();
				Global.LoadSettings();
				Ui.InitFirstScreen();
				Assert.IsType(screen, Ui.TopScreen);
				// Whatever screen is on top, the main menu sits at the bottom of the stack in
				// every case.
				Assert.IsType<mwMenuMain>(Ui.Stack().Last());
			});
			// Login and config-id are read even when the state sends the user back to the welcome
			// view.
			Assert.Equal("9161234567", Global.User.Login);
			Assert.Equal("7", Global.User.ConfigID);
			Assert.Empty(Boxes.Texts);
		}

		[Fact]
		public void Start_MarkerOffersTheTouchVersionAndA495LoginIsWarned()
		{
			// When this marker file exists in the program folder, start-up first shows the update
			// asker.
			string marker = Path.Combine(Global.AppPath, "marker");
			File.WriteAllText(marker, "");
			Ui.Run(delegate
			{
				ScreenManager.Clear();
				Ui.InitFirstScreen();
				Ui.Top<mwUpdateAskerView>();
				// Answering "Нет" goes on to the welcome view, and the marker is deleted so the
				// question is not asked again.
				Ui.Click("Нет");
				Ui.Top<mwWelcomeView>();
			});
			Assert.False(File.Exists(marker));
			Assert.Empty(Boxes.Texts);
			Ui.Run(delegate
			{
				// A login beginning with 495 produces exactly one message box, with the
				// warn495msgre text and nothing else.
				Global.User.Login = "4951234567";
				ScreenManager.Clear();
				Ui.InitFirstScreen();
			});
			Assert.Equal(new[] { Global.warn495msgre }, Boxes.Texts);
		}

		[Fact]
		public void User_NoAuthDatWithoutAUserAndAnUnreadableOneStartsAfresh()
		{
			string auth = Ui.Settings("auth.dat");
			// With no registered user, Save writes nothing at all.
			Ui.Run(() => Global.User.Save());
			Assert.False(File.Exists(auth));                   // nothing to keep
			Ui.Login(1m);
			Ui.Run(() => Global.User.UsePIN = true);
			// The content is not XML, so Load drops the earlier login and the UsePIN flag and
			// returns to NotRegistered.
			File.WriteAllText(auth, "ZZ");
			Ui.Run(() => Global.User.Load());
			Assert.Equal(UserState.NotRegistered, Global.User.UserState);
			Assert.Equal("", Global.User.Login);
			Assert.False(Global.User.UsePIN);
		}

		[Fact]
		public void Payments_PayDatKeepsThePayments()
		{
			Ui.Login(1m);
			Ui.LoadProviders();
			Payment p = null;
			Ui.Run(delegate
			{
				p = new Payment(Global.ProviderTree.Providers["302"]);
				p.Account = "123412341234";
				p.AccountMasked = "1234-1234-1234";
				// Money(50, 5) is written back as "50.05".
				p.ClientAmount = new Money(50, 5);
				p.Fields[1].Value = "Иванов";
				p.Fields[1].ValueMasked = "Иванов";
				p.State = PaymentState.Unsuccessful;
				// Result code 220 is read back as the text " Недостаток средств", including its
				// leading space.
				p.ResultCode = "220";
				p.Code = "K-1";
				Global.Payments.Add(p);
				// The save, clear and load steps make a full round trip through pay.dat; NotSame
				// below proves the payment was rebuilt from the file.
				Global.Payments.Save();
				Global.Payments.Clear();
				Global.Payments.Load();
			});
			Payment q = Global.Payments[0];
			Assert.NotSame(p, q);
			Assert.Equal(p.TransactionID, q.TransactionID);
			Assert.Equal("Спутниковое ТВ", q.Provider.Name);
			Assert.Equal("1234-1234-1234", q.AccountMasked);
			Assert.Equal("50.05", q.ClientAmount.ToString());
			Assert.Equal("Иванов", q.Fields[1].Value);
			Assert.Equal(PaymentState.Unsuccessful, q.State);
			Assert.Equal(" Недостаток средств", q.ResultValue);
			Assert.Equal("K-1", q.Code);
			// PayDate is compared in the "s" format, so it only has to survive to the second.
			Assert.Equal(p.PayDate.ToString("s"), q.PayDate.ToString("s"));
		}

		[Fact]
		public void Favourites_FileKeepsTheItemsAndABrokenFileWhatCameBeforeTheBreak()
		{
			Ui.Login(1m);
			Ui.LoadProviders();
			string file = Ui.Settings("favorites.dat");
			Ui.Run(delegate
			{
				AddressBookItem ai = new AddressBookItem();
				ai.Title = "Мама";
				ai.ProviderID = "101";
				ai.Account = "9161234567";
				ai.ClientAmount = new Money(100, 0);
				FieldItem f = (FieldItem)Global.ProviderTree.Providers["101"].Account.Clone();
				f.Value = "9161234567";
				f.ValueMasked = "(916)123-45-67";
				ai.Fields.Add(f);
				// There is no explicit save here; the item comes back after Clear and Load only
				// because Add itself writes favorites.dat.
				Global.AddressBook.Items.Add(ai, null);
				Global.AddressBook.Items.Clear();
				Global.AddressBook.Items.Load();
			});
			AddressBookItem item = Global.AddressBook.Items.Cast<AddressBookItem>().Single();
			// Adding an item gives it a non-empty ID.
			Assert.NotEqual("", item.ID);
			Assert.Equal("Мама", item.Title);
			Assert.Equal("МТС", item.Provider.Name);
			Assert.Equal("9161234567", item.AccountMasked);
			Assert.Equal("100.00", item.ClientAmount.ToString());
			Assert.Equal("(916)123-45-67", item.Fields[0].ValueMasked);

			// The file is cut off inside the second item, so only the complete first item is read.
			File.WriteAllText(file, "<AddressBook><book-item><id>1</id><title>A</title></book-item><book-item><id>2");
			Ui.Run(() => Global.AddressBook.Items.Load());
			Assert.Equal("A", Global.AddressBook.Items.Cast<AddressBookItem>().Single().Title);
			File.Delete(file);
			// After the file is deleted, loading again still leaves one item in the list.
			Ui.Run(() => Global.AddressBook.Items.Load());
			Assert.Single(Global.AddressBook.Items.Cast<AddressBookItem>());
		}

		[Fact]
		public void ProviderTree_ReadsGroupsProvidersCommissionsSumsAndFields()
		{
			Ui.Login(1m);
			Ui.LoadProviders();
			ProviderTree t = Global.ProviderTree;
			// Providers under a group come back in the order of their pos values.
			Assert.Equal(new[] { "101", "102", "103" }, t.SelectParent("1").Cast<Provider>().Select(p => p.ID));
			Assert.Equal(new[] { "926", "927" }, t.SelectParent("925").Cast<Provider>().Select(p => p.ID));
			Assert.True(t.Providers["921"].IsDir);
			Assert.False(t.Providers["701"].IsDir);
			Assert.Equal(2.5, t.Providers["102"].Cms);
			Assert.Equal(0.0, t.Providers["101"].Cms);
			// The sum is kept as a string with two decimals.
			Assert.Equal("2.00", t.Providers["200"].Sum);
			Assert.Equal(new[] { "account", "fio" }, t.Providers["302"].Fields.Cast<FieldItem>().Select(f => f.Name));
			Assert.Equal("\\d{4}-\\d{4}-\\d{4}", t.Providers["302"].Account.Mask);
		}

		[Theory]
		[InlineData("<providers><prv", 0, null)]
		// a provider without com: the parse stops there
		[InlineData("<providers><prvgrp id='1' name='A' pos='1'><prv pid='11' pn='B' pos='1'><fgrp>1</fgrp></prv></prvgrp></providers>", 1, null)]
		// a field without a title is skipped; the groups after it are read
		[InlineData("<providers><prv pid='11' pn='B' pos='1' com=''><fgrp>1</fgrp></prv><prvfgrp id='1'><field fn='account' fm='\\d{3}' fl='3' ft=''/></prvfgrp></providers>", 1, null)]
		[InlineData("<providers><prv pid='11' pn='B' pos='1' com=''><fgrp>2</fgrp></prv><prvfgrp id='1'><field fn='x' fm='' fl='0' ft=''/></prvfgrp><prvfgrp id='2'><field fn='account' fm='\\d{3}' fl='0' ft='Счёт'/></prvfgrp></providers>", 1, "\\d{3}")]
		// an empty mask and length: free text of up to 255 characters
		[InlineData("<providers><prv pid='11' pn='B' pos='1' com=''><fgrp>1</fgrp></prv><prvfgrp id='1'><field fn='account' fm='' fl='0' ft='Счёт'/></prvfgrp></providers>", 1, "\\w*")]
		public void ProviderTree_BrokenListsInPrvDat(string xml, int count, string mask)
		{
			File.WriteAllText(Ui.Settings("prv.dat"), xml);
			ProviderTree t = Ui.Run(delegate
			{
				ProviderTree tree = new ProviderTree();
				tree.Load();
				return tree;
			});
			Assert.Equal(count, t.Providers.Count);
			// Only the first provider's account field is checked.
			FieldItem account = count == 0 ? null : t.Providers[0].Account;
			Assert.Equal(mask, account == null ? null : account.Mask);
			// A zero fl gives a length of "255" even when a mask is set, as in the fourth row with
			// its \d{3} mask.
			if (mask != null)
				Assert.Equal("255", account.Length);
		}

		[Fact]
		public void ProviderTree_AGroupWhoseIdIsNotANumberShowsNoChildren()
		{
			Ui.Login(1m);
			// The group id "x1" is not a number; the provider inside it still loads.
			File.WriteAllText(Ui.Settings("prv.dat"), "<providers><prvgrp id='x1' name='Группа' pos='1'><prv pid='11' pn='B' pos='1' com=''/></prvgrp></providers>");
			Ui.Run(delegate
			{
				Global.ProviderTree.Load();
				// Choosing the payment item opens the provider tree, where the group's node is
				// checked.
				Ui.Choose("Провести платёж");
				TreeView tree = Ui.Field<TreeView>(Ui.Top<mwProvidersView>(), "tree");
				Assert.Empty(Ui.Node(tree.Nodes, "Группа").Nodes);
			});
		}

		[Theory]
		[InlineData("<html>", null)]
		[InlineData("<response><result-code>150</result-code></response>", " Неверный пароль")]
		public void ProviderTree_AnAnswerThatIsNotAListEmptiesItAndKeepsPrvDat(string answer, string box)
		{
			Ui.Login(1m);
			Ui.LoadProviders();
			string saved = File.ReadAllText(Ui.Settings("prv.dat"));
			// The canned answer is the reply that GetProviders receives, and only inside this
			// using block.
			using (new Canned(answer))
				Ui.Run(() => Global.ProviderTree.GetProviders());
			// Either bad answer empties the in-memory list but leaves the earlier prv.dat
			// unchanged; only result-code 150 raises a box, " Неверный пароль".
			Assert.Equal(0, Global.ProviderTree.Providers.Count);
			Assert.Equal(saved, File.ReadAllText(Ui.Settings("prv.dat")));
			Assert.Equal(box == null ? new string[0] : new[] { box }, Boxes.Texts);
		}
	}
}
