// The rules the jobs rest on: money, password strength, input masks, the cipher, payment states, result
// codes and how errors are shown.
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using MW.Controls;
using MW.Core;
using MW.Core.Crypt;
using Xunit;

namespace MW.Tests
{
	[Collection("app")]
	public class RulesModel
	{
		/// <summary>
		/// Any text that is not a whole sum, even one with a valid rouble part as in "7.x", gives 0
		/// roubles and 0 kopecks. Value is compared to six decimals.
		/// </summary>
		[Theory]
		[InlineData("12.5", 12, 50, 12.5)]     // the part after the dot is a fraction of a rouble
		[InlineData("12.05", 12, 5, 12.05)]
		[InlineData("100", 100, 0, 100.0)]
		[InlineData("abc", 0, 0, 0.0)]         // not a sum: empty money, logged
		[InlineData("7.x", 0, 0, 0.0)]
		public void Money_Parse(string text, int rub, int cop, double value)
		{
			Money m = Money.Parse(text);
			Assert.Equal(rub, m.Rub);
			Assert.Equal(cop, m.Cop);
			Assert.Equal(value, m.Value, 6);
		}

		[Fact]
		public void Money_CommissionAndTexts()
		{
			// ComissionUp(2.5) takes the commission out of the sum: 100 / 1.025 = 97.5609...,
			// shown as 97.56. ToString("") writes roubles and kopecks with no leading zero, so 5
			// kopecks are "5 коп.".
			Assert.Equal("97.56", new Money(100, 0).ComissionUp(2.5).ToString());
			Assert.Equal("97 руб. 56 коп.", new Money(100, 0).ComissionUp(2.5).ToString(""));
			Assert.Equal("12 руб. 5 коп.", new Money(12, 5).ToString(""));
		}

		[Theory]
		[InlineData("", false)]
		[InlineData("abc", false)]        // too short
		[InlineData("12345678", false)]   // digits only
		[InlineData("aaaaaaaa", false)]   // one character repeated
		[InlineData("Secret12", true)]
		public void User_PasswordStrength(string password, bool strong)
		{
			// Only "Secret12", mixing letters and digits at eight characters, counts as strong.
			Assert.Equal(strong, Global.User.CheckPwdRate(password));
		}

		[Theory]
		[InlineData("(\\d{3})\\d{3}-\\d{2}-\\d{2}", 10, "(___)___-__-__")]
		[InlineData("\\w{3}", 3, "___")]
		[InlineData("\\d+", 5, "     ")]     // any number of digits: optional places shown blank
		[InlineData("\\w*", 40, "")]         // free text, no mask
		public void MaskedEdit_TemplateFromTheProviderMask(string regex, int length, string template)
		{
			Ui.Run(delegate
			{
				MaskedEdit box = new MaskedEdit();
				box.SetInputMaskFromRegex(regex, length);
				Assert.Equal(template, box.Text);
				if (template == "")
					Assert.Equal(InputMaskType.None, box.StdInputMask);
			});
		}

		[Fact]
		public void MaskedEdit_ValueTextAndValidity()
		{
			Ui.Run(delegate
			{
				MaskedEdit phone = new MaskedEdit();
				phone.SetInputMaskFromRegex("(\\d{3})\\d{3}-\\d{2}-\\d{2}", 10);
				Assert.False(phone.IsValid);
				// A value shorter than the ten places is ignored, and so is a text with letters. A
				// text filled only in part stays on screen, but it is not valid and its Value is
				// empty.
				phone.Value = "916123";                  // too short: not taken
				Assert.Equal("(___)___-__-__", phone.Text);
				phone.Value = "9161234567";
				Assert.Equal("(916)123-45-67", phone.Text);
				Assert.True(phone.IsValid);
				Assert.Equal("9161234567", phone.Value);
				phone.Text = "(abc)123-45-67";           // letters: not taken
				Assert.Equal("(916)123-45-67", phone.Text);
				phone.Text = "(916)12_-__-__";           // typed in part: shown, not valid, no value
				Assert.False(phone.IsValid);
				Assert.Equal("", phone.Value);

				MaskedEdit digits = new MaskedEdit();
				digits.SetInputMaskFromRegex("\\d+", 5);
				// Under \d+ a shorter value is allowed: "916" is padded with two blanks to five
				// places and counts as valid.
				digits.Value = "916";
				Assert.Equal("916  ", digits.Text);
				Assert.True(digits.IsValid);
				Assert.Equal("916", digits.Value);
			});
		}

		[Theory]
		[InlineData("пароль", "749789E4982B0C563F6729AAC100A614")]   // code page 1251 bytes
		public void Crypt_Md5(string text, string md5)
		{
			Assert.Equal(md5, Crypt.GetMD5(text));
		}

		[Fact]
		public void Crypt_RoundTripWithTheKeyOnly()
		{
			string key = Crypt.GetMD5("Secret12");
			string text = "<request>Платёж № 1</request>";
			// Encrypting the same text twice gives different hex, and Decrypt needs only the key
			// to get the text back. A wrong key does not give the text, and hex cut to 40
			// characters throws CryptographicException.
			string hex = Crypt.Encrypt(key, text);
			Assert.Equal(text, Crypt.Decrypt(key, hex));
			Assert.NotEqual(hex, Crypt.Encrypt(key, text));
			Assert.NotEqual(text, Crypt.Decrypt(Crypt.GetMD5("other"), hex));
			Assert.Throws<CryptographicException>(() => Crypt.Decrypt(key, hex.Substring(0, 40)));
		}

		[Theory]
		[InlineData("24", PaymentState.Unsuccessful)]
		[InlineData("25", PaymentState.Processing)]
		[InlineData(" 32 ", PaymentState.Successful)]
		[InlineData("100", PaymentState.Unsuccessful)]
		[InlineData("x", PaymentState.Processing)]
		public void Payment_ResolveState(string status, PaymentState state)
		{
			// The status is trimmed and read as a number: 24 and 100 are Unsuccessful, 25 is
			// Processing and 32 Successful. A text that is not a number leaves Processing.
			Assert.Equal(state, new Payment().ResolveState(status));
		}

		[Theory]
		[InlineData(999, "Ошибка: 999")]
		public void Global_ResultValue(int code, string text)
		{
			// An unknown code is shown as "Ошибка: " with the code, and the int and string
			// overloads agree.
			Assert.Equal(text, Global.GetResultValue(code));
			Assert.Equal(text, Global.GetResultValue(code.ToString()));
		}

		/// <summary>
		/// Code 0 shows no box and keeps the main menu, 150 opens mwAbout, 299 opens the login
		/// view, and 220 shows its box over the main menu.
		/// </summary>
		[Theory]
		[InlineData(0, null, typeof(mwMenuMain))]
		[InlineData(150, " Неверный пароль", typeof(mwAbout))]
		[InlineData(299, " Пользователь уже зарегистрирован в системе", typeof(mwLoginView))]
		[InlineData(220, " Недостаток средств", typeof(mwMenuMain))]
		public void Global_HandleError(int code, string box, Type screen)
		{
			// This class has no constructor, so the theory resets the app itself before each case.
			Ui.Reset();
			Ui.Run(delegate
			{
				Global.User.Login = "9161234567";
				Global.User.AutoCryptPass = false;
				Global.User.Password = "plain";
				// HandleError is private and static, so it is reached by reflection with the code
				// as its only argument.
				typeof(Global).GetMethod("HandleError", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
					.Invoke(null, new object[] { code });
				Assert.IsType(screen, Ui.TopScreen);
			});
			Assert.Equal(box == null ? new string[0] : new[] { box }, Boxes.Texts);
			if (code == 299)
			{
				// Taken as registered: the password kept as its digest, the state saved.
				Assert.Equal(UserState.Registered, Global.User.UserState);
				Assert.Equal(Crypt.GetMD5("plain"), Global.User.Password);
				Assert.Contains("<foraccept>1</foraccept>", System.IO.File.ReadAllText(Ui.Settings("auth.dat")));
			}
		}
	}
}
