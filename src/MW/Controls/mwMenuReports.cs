/*
 * Builds the reports submenu: five icon entries whose action strings lead to the payment lists,
 * the day reports and a balance request. The construction order matches the main menu, with items
 * and icons first and then layout and the Activate hookup. Balance is a two-step flow for one
 * payment system ID: a PIN input screen is pushed, and the balance request waits for its Finish
 * event. For every other system the balance is requested at once. The soft-key menu offers "Назад"
 * and, on smartphones, "Выбрать".
 */
using System;
using System.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
		/// <summary>Список меню отчётности.</summary>
		public class mwMenuReports : mwMenuViewControl, IScreenable
		{
				/// <summary>Конструктор mwMenuReports.</summary>
				public mwMenuReports()
				{
						InitMenuItems();
						InitControl();
				}

				/// <summary>Инициация контрола.</summary>
				private void InitControl()
				{
						Bounds = new System.Drawing.Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
						WrapText   = false;
						ShowScrollbar = true;
						LineColor  = System.Drawing.Color.LightSteelBlue;
						ShowLines  = true;
						SelectedIndex = 0;
						BackColor = System.Drawing.Color.Azure;

						Activate += new EventHandler(this.OnItemActivate);

				}

				/// <summary>Инициация иконок и элементов списка.</summary>
				private void InitMenuItems()
				{
						// Image indices are hard-coded from 0 to 4 here, so each ImageIndex must
						// match the order of the Images.Add calls that follow.
						ImageList = new ImageList();

						ListItem item;
						System.Drawing.Bitmap bmp;
						//Элемент меню "Отправленные платежи"
						item = new ListItem();
						item.Text = "Отправленные платежи";
			            item.Action = "A_VIEWONLINEPAYS";
						item.ImageIndex = 0;
						// The first icon sets the shared icon size, and the row height is that
						// icon height plus 5 pixels.
						bmp = new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.otpravlennie_plateji.gif"));
						ImageList.ImageSize = bmp.Size;
						ItemHeight = ImageList.ImageSize.Height + 5;
						ImageList.Images.Add(bmp);
						Items.Add(item);
			
						//Элемент меню "Отложенные платежи"
						item = new ListItem();
						item.Text = "Отложенные платежи";
			            item.Action = "A_VIEWOFFLINEPAYS";
						item.ImageIndex = 1;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.otlojennie_plateji.gif")));
						Items.Add(item);


						//Элемент меню "Дневной отчет"
						item = new ListItem();
						item.Text = "Дневной отчёт";
						item.Action = "A_DAYREP";
						item.ImageIndex = 2;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.dnevnoi_otchet.gif")));
						Items.Add(item);


				    //Элемент меню "Поступления"
				    item = new ListItem();
				    item.Text = "Поступления";
				    item.Action = "A_EARN";
				    item.ImageIndex = 3;
				    ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.earn.gif")));
				    Items.Add(item);

						//Элемент меню "Баланс" 
						item = new ListItem();
						item.Text = "Баланс";
						item.Action = "A_BALANCE";
				    item.ImageIndex = 4;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.balansi.gif")));
						Items.Add(item);      
				}

				private void OnSelectClick(object sender, EventArgs e)
				{
						OnItemActivate(sender, e);
				}

				/// <summary>
				/// Dispatches on the selected row's action string; a null action or an unmatched
				/// string does nothing.
				/// </summary>
				private void OnItemActivate(object sender, EventArgs e)
				{
						if (Items[SelectedIndex].Action != null)
						{
								switch ((string)Items[SelectedIndex].Action)
								{
										case "A_BALANCE":
										{
												BalanceCheckPin();
												break;
										}
										case "A_VIEWONLINEPAYS":
										{
												// The sent and deferred entries open the same list
												// view and differ only in the PaymentState passed
												// in.
												ScreenManager.GoForward(new mwPaysListView(PaymentState.Online));
												break;
										}
										case "A_VIEWOFFLINEPAYS":
										{
												ScreenManager.GoForward(new mwPaysListView(PaymentState.Offline));
												break;
										}
										case "A_DAYREP":
										{
												ScreenManager.GoForward(new mwDayReportView());
												break;
										}
										case "A_EARN":
										{
												// "Поступления" reuses the day report view with the
												// true flag, while "Дневной отчёт" uses the
												// parameterless constructor.
												ScreenManager.GoForward(new mwDayReportView(true));
												break;
										}
								}
						}
				}

				/// <summary>
				/// When the current payment system's ID is "1003", the PIN is collected and stored
				/// on that system before GetBalance runs; any other ID calls GetBalance directly.
				/// </summary>
				private void BalanceCheckPin()
				{
						if (Global.PaySystems.Current.ID == "1003")
						{
								mwSingleInput inp = new mwSingleInput("Введите PIN", Device.InputMode.Numbers);
								// The handler is subscribed before the screen is pushed, so the
								// input's Finish event reaches OnFinishInput.
								inp.Finish += new EventHandler(OnFinishInput);
								ScreenManager.GoForward(inp);
						}
						else
						{
								Global.User.GetBalance();
						}
				}

				private void OnFinishInput(object sender, EventArgs e)
				{
						// The sender is the mwSingleInput that raised Finish; its Value becomes
						// the current payment system's TPin before the balance request on the next
						// line.
						Global.PaySystems.Current.TPin = ((mwSingleInput)sender).Value;
						Global.User.GetBalance();
				}


				/// <summary>
				/// The "Назад" soft key pops this screen through ScreenManager.GoBack.
				/// </summary>
				private void OnBackClick(object sender, EventArgs e)
				{
						ScreenManager.GoBack();
				}

				/// <summary>
				/// A new MainMenu is built on each call: "Назад" always comes first, and "Выбрать"
				/// is added only on the smartphone platform.
				/// </summary>
				public MainMenu InitMainMenu()
				{
						MainMenu mm = new MainMenu();

						MenuItem miBack;
						miBack = new MenuItem();
						miBack.Text = "Назад";
						miBack.Click += new EventHandler(this.OnBackClick);

						mm.MenuItems.Add(miBack);
						if (MW.Core.Device.Platform == Device.PlatformType.Smartphone)
						{
								MenuItem miSelect;
								miSelect = new MenuItem();
								miSelect.Text = "Выбрать";
								miSelect.Click += new EventHandler(this.OnSelectClick);
								mm.MenuItems.Add(miSelect);
						}
						return mm;
				}

				public Control GetControl()
				{
						return this;
				}
		}

}
