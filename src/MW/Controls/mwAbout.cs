/*
 * Shows one of four information pages, chosen by the index passed to the constructor: page 0
 * covers SMS requests for a new confirmation code or password, page 1 lists balance top-up
 * options, page 2 is the about page with version, contacts and logo, and page 3 points to the web
 * account. The constructor fills the labels for the chosen page, OnPaint lays them out against the
 * main form on every paint, and InitMainMenu adds page-specific menu items. On page 0 a menu item
 * sends a request SMS and then CheckSmsResult subscribes a reply handler on a shared interceptor.
 * That handler parses the reply and stores the value on the global user.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using OpenNETCF.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace MW.Controls
{
	public class mwAbout : Control, IScreenable
	{
		
		private Label label = new Label();
		private Label header = new Label();
		private PictureBox logo;
		/// <summary>
		/// The constructor, OnPaint and InitMainMenu all switch on this value. Any value other than
		/// 0 to 3 leaves the label empty and gives only the Back menu item.
		/// </summary>
		int index = 0;

		/// <summary>
		/// Held as object and created on the first CheckSmsResult call. Both reply handlers
		/// subscribe to this one instance, so later requests reuse it.
		/// </summary>
		private object msgInterceptor;


		public mwAbout(int index)
		{
			this.index = index; 

			switch(index)
			{
				case 0:
					label.Text = "  Чтобы получить новый код подтверждения - отправьте SMS с текстом mc на 7015, " +
						"стоимость услуги 15 центов без учёта НДС.\n  Чтобы получить новый пароль - отправьте SMS с текстом mp на 7015, " +
						"стоимость услуги 15 центов без учёта НДС.";
					label.TextAlign = ContentAlignment.TopLeft;

					break;
				case 1:
					header.Text = "Вы можете пополнить баланс через:\n\n";
					// The header is added to Controls only on pages 1 and 2. On pages 0 and 3 it
					// still gets a font below but is not displayed.
					Controls.Add(header);
					  
					label.Text = 
						"   - сети платежных терминалов ОСМП, Е-порт, X-plat;\n" +
						"   - систему денежных переводов и платежей CONTACT;\n" +
						"   - обменный сервис ROBOXchange.\n";

					break;
				case 2:
					header.Text = "Мобильный Кошелёк\r\n\r\n";
					header.TextAlign = ContentAlignment.TopCenter;
					label.Text = "Версия " + MW.Core.Global.CoreVersion + "\r\n\r\n" + 
						"Телефон технической поддержки\r\n(000)000-000-0.\r\n\r\n" + 
						"e-mail: support@wallet.example\r\n" +
						"Сайт: http://www.wallet.example" ;
					label.TextAlign = ContentAlignment.TopCenter;
					
					logo = new PictureBox();
					logo.Image = new Bitmap(MW.Core.Global.Asm.GetManifestResourceStream("MW.Resources.Logos.mw.png"));
					logo.Size = logo.Image.Size;

					// The logo is created and sized on every device, but it is only added to the
					// screen off smartphones. OnPaint still positions it either way.
					if(MW.Core.Device.Platform != MW.Core.Device.PlatformType.Smartphone)
					{
						this.Controls.Add(logo);
					}

					Controls.Add(header);

					break;
				case 3:
					label.Text = "   Вы можете управлять своим кошельком при помощи личного кабинета на сайте www.wallet.example";
					label.TextAlign = ContentAlignment.TopCenter;
					break;
			}
			
			// Fonts are set after the switch so they apply whichever page was built.
			header.Font = MW.Core.Global.DefFontB;
			label.Font = MW.Core.Global.DefFont;				
			this.Controls.Add(label);
		}
		

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			
			// Bounds are reset from the main form on each paint, so the layout below always uses
			// the current form size.
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);			
			
			if(index == 0 || index == 3)
			{
				this.label.Bounds = this.Bounds;
			}

			if(index == 1)
			{
				
				this.header.Width = this.Bounds.Width;				
				
				this.label.Width = this.Bounds.Width;
				// The label starts 4 px below the header and takes the remaining height less 10
				// px. For a form 268 high with a 40 px header, the height is 268 - 40 - 10 = 218.
				this.label.Location = new Point(0, this.header.Bottom + 4);
				this.label.Height = this.Bounds.Bottom - this.header.Height - 10;
			}

			if(index == 2)
			{
							
				this.header.Width = this.Bounds.Width;						 
				this.label.Width = this.Bounds.Width;
				this.label.Location = new Point(0, this.header.Bottom + 3);

				if(logo != null)
				{
					// The logo is centred horizontally and its bottom sits 30 px above the
					// control's bottom. For a 240 px width and a 100 px image, x = 120 - 50 = 70.
					this.logo.Location = new Point(
						this.Bounds.Width / 2 - this.logo.Image.Width / 2,
						this.Bounds.Bottom - this.logo.Height - 30);
				}

				// The label height leaves room for the header, the logo and the 30 px bottom
				// margin.
				this.label.Height = this.Bounds.Height - this.header.Height - this.logo.Height - 30;
			}

		}

		/// <summary>
		/// Sends the code-request text to the service number. If sending throws, an error box is
		/// shown, focus returns to the current screen, and no reply handler is registered.
		/// </summary>
		private void miGetSerial_Click(object sender, EventArgs e)
		{			
			OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms(OpenNETCF.Phone.Sms.SmsMode.Send);
			try
			{
				sms.SendMessage(new OpenNETCF.Phone.Sms.SmsAddress("7015"), "mc");
			}
			catch
			{
				ScreenManager.ShowMessageBox("Ошибка при отправке SMS!", "" ,MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
				return;
			}

			// Reached only when SendMessage returned without throwing.
			CheckSmsResult(0);
		}

		private void miGetPass_Click(object sender, EventArgs e)
		{	
			OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms(OpenNETCF.Phone.Sms.SmsMode.Send);
			try
			{
				sms.SendMessage(new OpenNETCF.Phone.Sms.SmsAddress("7015"), "mp");
			}
			catch
			{
				ScreenManager.ShowMessageBox("Ошибка при отправке SMS!", "" ,MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
				return;
			}
			CheckSmsResult(1);
		}

		private void miUpdate_Click(object sender, EventArgs e)
		{
			// Does nothing while an update is already running, so a repeated tap does not start a
			// second one.
			if(!MW.Core.Global.updater.isWorking)
			{
				MW.Core.Global.UpdateApplication(false);
			}		
		}


		/// <summary>
		/// Mode 0 waits for a new confirmation code and any other value waits for a new password. The
		/// screen keeps one interceptor, on which each kind of answer has one handler.
		/// </summary>
		void CheckSmsResult(int mode)
		{
			if(mode == 0)
			{
				// Any exception while creating or subscribing the interceptor is swallowed. The
				// "SMS sent" box is still shown afterwards.
				try
				{
					try
					{
						if (msgInterceptor == null)
							msgInterceptor = new MessageInterceptor();
						MessageInterceptor mi = (MessageInterceptor)msgInterceptor;
						// Removing before adding is a no-op on the first call, and on later calls
						// it stops the same handler from being attached twice.
						mi.MessageReceived -= new MessageInterceptorEventHandler(msgInterceptor_SerialReceived);
						mi.MessageReceived += new MessageInterceptorEventHandler(msgInterceptor_SerialReceived);
					}
					catch
					{
					}
				}
				catch
				{
				}

				ScreenManager.ShowMessageBox(
					"Дождитель SMS c Вашим новым кодом подтверждения", 
					"SMS отправлена", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1);

				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
			}
			else
			{

				try
				{
					try
					{
						if (msgInterceptor == null)
							msgInterceptor = new MessageInterceptor();
						MessageInterceptor mi = (MessageInterceptor)msgInterceptor;
						mi.MessageReceived -= new MessageInterceptorEventHandler(msgInterceptor_PasswordReceived);
						mi.MessageReceived += new MessageInterceptorEventHandler(msgInterceptor_PasswordReceived);
					}
					catch
					{
					}
				}
				catch
				{
				}
			

				ScreenManager.ShowMessageBox(
					"Дождитель SMS c Вашим новым паролем", 
					"SMS отправлена", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1);

				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
				
			}
		}

		private void msgInterceptor_SerialReceived(Object sender, System.EventArgs e)
		{
			try
			{
				MessageInterceptorEventArgs args = (MessageInterceptorEventArgs)e;
				SmsMessage smsMessage = (SmsMessage)args.Message;
        	

				// Replies from other senders, or without an '=' in the body, are ignored.
				if(smsMessage.From.Address.ToLower() != "7015") return;

				if(smsMessage.Body.IndexOf('=') == -1) return;

				// The code is taken from two characters after '=' to the end, then trimmed. For
				// "code= 12345", '=' is at index 4, so Substring(6) gives "12345". If '=' is the
				// last character, Substring throws and the catch below drops the message.
				string serial = smsMessage.Body.Substring(smsMessage.Body.IndexOf('=')+2).Trim();
				
				MW.Core.Global.User.Serial = serial;
				
				ScreenManager.ShowMessageBox(
					"Ваш новый код подтверждения \"" + serial + "\" получен!", "",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1);

				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
			
			}
			catch
			{
			}
		}
		

		private void msgInterceptor_PasswordReceived(Object sender, System.EventArgs e)
		{			
			try
			{
				MessageInterceptorEventArgs args = (MessageInterceptorEventArgs)e;
				SmsMessage smsMessage = (SmsMessage)args.Message;
        	

				// Same parsing as the code reply, but it splits on ':' and accepts only this
				// sender. For "pass: abc", the result is "abc".
				if(smsMessage.From.Address.ToLower() != "+70000000000") return;

				if(smsMessage.Body.IndexOf(':') == -1) return;

				string password = smsMessage.Body.Substring(smsMessage.Body.IndexOf(':')+2).Trim();
				
				MW.Core.Global.User.AutoCryptPass = true;
				MW.Core.Global.User.Password = password;
				
				ScreenManager.ShowMessageBox(
					"Ваш новый пароль \"" + password + "\" получен!", "",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1);

				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
			
			}
			catch
			{
			}
		}

		private void miBack_Click(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		/// <summary>
		/// Back is always the first item. Page 0 adds an SMS submenu whose two items are enabled
		/// only when the device can send SMS, page 2 adds Update, and other pages get only Back.
		/// </summary>
		public MainMenu InitMainMenu()
		{
			MainMenu mm = new MainMenu();

			MenuItem miBack = new MenuItem();
			miBack.Text = "Назад";
			miBack.Click += new EventHandler(miBack_Click);			
			mm.MenuItems.Add(miBack);

			switch(index)
			{
				case 0:

					MenuItem miGet = new MenuItem();
					miGet.Text = "SMS";
					mm.MenuItems.Add(miGet);
					
					MenuItem miGetSerial = new MenuItem();
					miGetSerial.Text = "Получить код подтверждения";
					miGetSerial.Click += new EventHandler(miGetSerial_Click);		
					miGetSerial.Enabled = MW.Core.Device.IsSMSSender;						
					miGet.MenuItems.Add(miGetSerial);

					MenuItem miGetPass = new MenuItem();
					miGetPass.Text = "Получить пароль";
					miGetPass.Enabled = MW.Core.Device.IsSMSSender;
					miGetPass.Click += new EventHandler(miGetPass_Click);
					miGet.MenuItems.Add(miGetPass);
					break;
				
				case 2:
					MenuItem miUpdate = new MenuItem();
					miUpdate.Text = "Обновить";
					miUpdate.Click += new EventHandler(miUpdate_Click);					
					mm.MenuItems.Add(miUpdate);					
					break;
				}

			return mm;
		}

		public Control GetControl()
		{
			return this;
		}
	}
}
