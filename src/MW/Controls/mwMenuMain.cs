/*
 * Builds the top-level menu screen as an icon list in which each entry pairs display text with an
 * action string and an image index. When an entry is activated, either through the list's Activate
 * event or the "Выбрать" soft key on smartphones, the code switches on that action string and
 * pushes the matching next screen through ScreenManager.GoForward. The constructor first fills the
 * items and icons, then sizes and styles the control and wires activation. The payment, antivirus
 * and SMS entries do nothing unless the provider tree is loaded and holds at least one provider.
 * InitMainMenu supplies the soft-key menu with an exit command.
 */
using System;
using System.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
		/// <summary>Список основного меню.</summary>
		public class mwMenuMain : mwMenuViewControl, IScreenable
		{
				/// <summary>
				/// Soft-key items are created by InitMainMenu; miSelect is only assigned on the
				/// smartphone platform.
				/// </summary>
				private MenuItem miExit, miSelect;
				/// <summary>Конструктор mwMenuMain.</summary>
				public mwMenuMain()
				{
						// InitMenuItems runs first, so the image list, the row height and the
						// entries already exist when InitControl selects index 0 and wires
						// activation.
						InitMenuItems();
						InitControl();
				}

				/// <summary>Инициация контрола.</summary>
				private void InitControl()
				{
						// The list is sized to the main form's width and height as they are at
						// construction, anchored at the origin.
						Bounds = new System.Drawing.Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
						WrapText   = false;
						ShowScrollbar = true;
						LineColor  = System.Drawing.Color.LightSteelBlue;
						ShowLines  = true;
						SelectedIndex = 0;
						BackColor = System.Drawing.Color.Azure;

						// Activation from the list and from the "Выбрать" soft key both end in
						// OnItemActivate.
						Activate += new EventHandler(this.OnItemActivate);

				}

				/// <summary>Инициация иконок и элементов списка.</summary>
				private void InitMenuItems()
				{
						// A new ImageList, in which each item's ImageIndex must match the order
						// its bitmap is added below.
						ImageList = new ImageList();

						// imgCount holds the next image slot and is raised by one after each add,
						// so the eight entries get indices 0 through 7 in order.
						int imgCount = 0;
						ListItem item;
						System.Drawing.Bitmap bmp;
						//Элемент меню "Провести платёж"
						item = new ListItem();
						item.Text = "Провести платёж";
						item.Action = "A_VIEWPRVS";
						item.ImageIndex = imgCount;
						// Icons are loaded by manifest resource name from the assembly held in
						// Global.Asm.
						bmp = new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.money3.gif"));
						// The first icon's size becomes the size for every icon in the list, and
						// each row is that height plus 5 pixels; for example, a 24-pixel icon
						// gives 29-pixel rows.
						ImageList.ImageSize = bmp.Size;
						ItemHeight = ImageList.ImageSize.Height + 5;
						ImageList.Images.Add(bmp);
						Items.Add(item);
						imgCount += 1;

						//Элемент меню "Настройки"
						item = new ListItem();
						item.Text = "Настройки";
						item.Action = "A_SETTINGSVIEW";
						item.ImageIndex = imgCount;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.configure.gif")));
						Items.Add(item);
						imgCount += 1;

						//Элемент меню "Счета"
						item = new ListItem();
						item.Text = "Счета";
						item.Action = "A_BILLS";
						item.ImageIndex = imgCount;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.bill.gif")));
						Items.Add(item);
						imgCount += 1;


						//Элемент меню "Отчётность"
						item = new ListItem();
						item.Text = "Отчётность";
						item.Action = "A_REPORTS";
						item.ImageIndex = imgCount;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.report.gif")));
						Items.Add(item);
						imgCount += 1;

						//Элемент меню SMS
						item = new ListItem();
						item.Text = "Отправить SMS";
						item.Action = "A_SMS";
						item.ImageIndex = imgCount;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.sms.gif")));
						Items.Add(item);
						imgCount += 1;


						//Элемент меню "Антивирусы"
						item = new ListItem();
						item.Text = "Антивирусы";
						item.Action = "A_ANTI";
						item.ImageIndex = imgCount;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.antivirus.gif")));
						Items.Add(item);
						imgCount += 1;

						//Элемент меню "Бесплатная связь"
						item = new ListItem();
						item.Text = "Бесплатная связь";
						item.Action = "A_GIGA";
						item.ImageIndex = imgCount;
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.free.gif")));
						Items.Add(item);
						imgCount += 1;

						//Элемент меню "Справка"
						item = new ListItem();
						item.Text = "Справка";
						// imgCount is 7 here, the last slot, and is not raised after this final
						// add.
						item.ImageIndex = imgCount;
						item.Action = "A_HELP";
						ImageList.Images.Add(new System.Drawing.Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.help24.gif")));
						Items.Add(item);
				}

				/// <summary>
				/// The soft-key handler reuses the same activation logic for the currently selected
				/// row.
				/// </summary>
				private void OnSelectClick(object sender, EventArgs e)
				{
						OnItemActivate(sender, e);
				}
				/// <summary>
				/// Обработчик выбора элемента списка.
				/// </summary>
				private void OnItemActivate(object sender, EventArgs e)
				{
						// Entries with a null action are ignored; otherwise the action string
						// chooses the next screen.
						if (Items[SelectedIndex].Action != null)
						{
								string action = (string)Items[SelectedIndex].Action;
								Payment p;
								switch (action)
								{
										case "A_SETTINGSVIEW":
										{
												ScreenManager.GoForward(new mwMenuSettings());
												break;
										}
										case "A_REPORTS":		//Отчётность
										{
												ScreenManager.GoForward(new mwMenuReports());
												break;
										}
										case "A_BILLS":	//Счета
										{
												ScreenManager.GoForward(new mwMenuBills());
												break;
										}
										case "A_VIEWPRVS"://провести платёж
										{
												// The provider-dependent screens return early and
												// leave the user on this menu when providers are not
												// loaded or the collection is empty.
												if (!Global.ProviderTree.ProvidersLoaded()) { return; }
												if (Global.ProviderTree.Providers.Count == 0) { return; }
												ScreenManager.GoForward(new mwProvidersView());
												break;
										}
										case "A_IM":
										{
												break;
										}
										case "A_ANTI"://Антивирусы
										{
												if (!Global.ProviderTree.ProvidersLoaded()) { return; }
												if (Global.ProviderTree.Providers.Count == 0) { return; }
												ScreenManager.GoForward(new mwMenuAntivirPlatform());
												break;
										}
										case "A_GIGA":		//Бесплатная связь
										{
												ScreenManager.GoForward(new mwMenuFree());
												break;
										}
										case "A_HELP":	//Справка
										{
												ScreenManager.GoForward(new mwMenuAbout());
												break;
										}
										case "A_SMS":	//СМС
										{
												if (!Global.ProviderTree.ProvidersLoaded()) { return; }
												if (Global.ProviderTree.Providers.Count == 0) { return; }
												// SMS skips the provider list and opens a payment
												// form directly for the provider stored under key
												// "200" in the loaded collection.
												p = new Payment(Global.ProviderTree.Providers["200"]);
												ScreenManager.GoForward(new mwPayPaymentView(p));

												break;
										}
								}
						}
				}

				/// <summary>
				/// The "Выход" soft key hands off to Global.ExitApp with true.
				/// </summary>
				private void OnExitClick(object sender, EventArgs e)
				{
						Global.ExitApp(true);
				}

				/// <summary>
				/// Returns this same instance as the control for the IScreenable contract.
				/// </summary>
				public Control GetControl()
				{
						return this;
				}

				/// <summary>
				/// Each call builds a new MainMenu and reassigns miExit and miSelect. "Выход" is
				/// always added first, and "Выбрать" is added second only on the smartphone
				/// platform.
				/// </summary>
				public MainMenu InitMainMenu()
				{
						MainMenu mm = new MainMenu();

						miExit = new MenuItem();
						miExit.Text = "Выход";
						miExit.Click += new EventHandler(this.OnExitClick);

						mm.MenuItems.Add(miExit);
						if (MW.Core.Device.Platform == Device.PlatformType.Smartphone)
						{
								miSelect = new MenuItem();
								miSelect.Text = "Выбрать";
								miSelect.Click += new EventHandler(this.OnSelectClick);
								mm.MenuItems.Add(miSelect);
						}
						return mm;
				}
		}

}
