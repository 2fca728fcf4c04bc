/*
 * Builds the settings submenu of six icon entries. Some actions push a new screen (login, payment
 * system, transport, update). Others run a global operation in place and leave the user on this
 * menu: loading the provider configuration and clearing all settings. The construction order
 * matches the other menus, with items and icons first and then layout and the Activate hookup. The
 * soft-key menu offers "Назад" and, on smartphones, "Выбрать".
 */
using System;
using System.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
		/// <summary>Список меню настроек.</summary>
		public class mwMenuSettings : mwMenuViewControl, IScreenable
		{
				/// <summary>Конструктор mwMenuSettings.</summary>
				public mwMenuSettings()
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
						// Image indices are hard-coded from 0 to 5, so each ImageIndex must match
						// the order of the Images.Add calls below.
						ImageList = new ImageList();


						ListItem item;
						System.Drawing.Bitmap bmp;
						//Элемент меню "Авторизация"
						item = new ListItem();
						item.Text = "Авторизация";
						item.Action = "A_LOGIN";
						item.ImageIndex = 0;
						// The first icon fixes the icon size for the whole list and the row height
						// at that icon height plus 5 pixels.
						bmp = new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.login1.gif"));
						ImageList.ImageSize = bmp.Size;
						ItemHeight = ImageList.ImageSize.Height + 5;
						ImageList.Images.Add(bmp);
						Items.Add(item);

						//Элемент меню "Настройки платежной системы"
						item = new ListItem();
						item.Text = "Платёжная система";
						item.Action = "A_PAYSYS";
						item.ImageIndex = 1;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.paysystem.gif")));
						Items.Add(item);

						//Элемент меню "Загрузить настройки"
						item = new ListItem();
						item.Text = "Загрузить конфигурацию";
						item.Action = "A_LOADPRV";
						item.ImageIndex = 2;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.loadconfig2.gif")));
						Items.Add(item);

						//Элемент меню "Очистить настройки"
						item = new ListItem();
						item.Text = "Сбросить все настройки";
						item.Action = "A_CLEAR";
						item.ImageIndex = 3;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.clearsets.gif")));
						Items.Add(item);

						//Элемент меню "Транспорт"
						item = new ListItem();
						item.Text = "Транспорт";
						item.Action = "A_TRANS";
						item.ImageIndex = 4;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.transport3.gif")));
						Items.Add(item);

						//Элемент меню "Обновление"
						item = new ListItem();
						item.Text = "Обновление";
						item.Action = "A_UPDATE";
						item.ImageIndex = 5;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.update.gif")));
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
										case "A_LOGIN":		//Вход в систему
										{
												// The login screen receives the shared Global.User
												// object.
												ScreenManager.GoForward(new mwLoginView(Global.User));
												break;
										}
										case "A_LOADPRV":		//Загрузка настроек
										{
												// Starts the provider load and stays on this menu;
												// the main menu's payment, antivirus and SMS entries
												// check ProvidersLoaded before opening.
												Global.ProviderTree.GetProviders();
												break;
										}
										case "A_CLEAR":		//Сброс к первоначальному состоянию
										{
												// Calls Global.ClearSettings directly, with no
												// confirmation step in this handler.
												Global.ClearSettings();
												break;
										}
										case "A_TRANS":		//Транспортная сеть
										{
												ScreenManager.GoForward(new mwTransportView());
												break;
										}
										case "A_PAYSYS":		//Настройка платежной системы
										{
												ScreenManager.GoForward(new mwPaySysView());
												break;
										}
										case "A_UPDATE":		//Обновление
										{
												ScreenManager.GoForward(new mwUpdateView());
												break;
										}
                  
								}
						}
				}


				private void OnBackClick(object sender, EventArgs e)
				{
						ScreenManager.GoBack();
				}

				/// <summary>
				/// A new MainMenu is built on each call: "Назад" first, and "Выбрать" second only
				/// on the smartphone platform.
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
