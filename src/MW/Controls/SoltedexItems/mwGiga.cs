/*
 * Shows one of three fixed promotional texts, picked by the constructor index, in a label that
 * fills the main form. A Back item returns to the previous screen, and a Connect item sends a
 * fixed SMS request through OpenNETCF and reports success or failure in a message box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MW.Core;

namespace MW.Controls.SoltedexItems
{

	public class mwGiga : System.Windows.Forms.Control, IScreenable
	{
		private int msgIndex = 0;
		private string msgStr = String.Empty;
		Label label = new Label();

		public mwGiga(int msgIndex)
		{
			this.msgIndex = msgIndex;
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
			// An index other than 0, 1 or 2 leaves msgStr empty, so the screen shows a blank
			// label.
			switch (msgIndex)
			{
				case 0:
					msgStr = "  Хотите говорить по мобильному БЕСПЛАТНО? SOLTEDEXE платит абонентам до 10 центов за каждый входящий звонок с рекламой http://wap.freecalls.example, http://www.freecalls.example";
					break;
				case 1:
					msgStr = "  Подключение БЕСПЛАТНО!\nНеобходимо иметь телефон с платформой SYMBIAN или WINDOWS и подключенную услугу GRPS Internet.\nСписок телефонов на www.freecalls.example";
					break;
				case 2:
					msgStr = "  Перейдите по wap-ссылке, которая  придет Вам по SMS, скачайте приложение. Заполните анкету и получайте деньги!\nПомощь: т.8-800-555-0100";
					break;
			}
			// The label takes the control's bounds, already set to the main form's size, so the
			// text covers the whole screen area.
			label.Bounds = Bounds;
			label.Text = msgStr;
			label.TextAlign = ContentAlignment.TopLeft;
			Controls.Add(label);
		}

		private void miBack_Click(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		private void miConnect_Click(object sender, EventArgs e)
		{
			// Any exception from creating or sending the message lands in the catch and shows a
			// failure notice instead.
			try
			{
				OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms(OpenNETCF.Phone.Sms.SmsMode.Send);
				sms.SendMessage(new OpenNETCF.Phone.Sms.SmsAddress("5550"), "mobw");
				ScreenManager.ShowMessageBox("SMS отправлена!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				// After either message box, focus returns to whichever screen ScreenManager
				// reports as current.
				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
			}
			catch
			{
				ScreenManager.ShowMessageBox("Невозможно отправить SMS-сообщение", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				ScreenManager.GetCurrentScreenItem().GetControl().Focus();
			}
		}

		#region IScreenable Members

		public Control GetControl()
		{
			return this;
		}

		public MainMenu InitMainMenu()
		{
			MainMenu mmenu = new MainMenu();
			MenuItem miBack = new MenuItem();
			miBack.Text = "Назад";
			miBack.Click += new EventHandler(this.miBack_Click);
			mmenu.MenuItems.Add(miBack);

			MenuItem miConnect = new MenuItem();
			miConnect.Text = "Подключиться";
			miConnect.Click += new EventHandler(this.miConnect_Click);
			// Connect is disabled when Device.IsSMSSender was false at the time the menu was
			// built, so miConnect_Click runs only on SMS-capable devices.
			miConnect.Enabled = Device.IsSMSSender;
			mmenu.MenuItems.Add(miConnect);
			return mmenu;
		}
		#endregion
	}
}
