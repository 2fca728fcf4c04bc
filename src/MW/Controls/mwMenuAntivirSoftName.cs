/*
 * Shows the child providers of a given provider ID as a full-screen menu and opens a purchase
 * screen for the one chosen. The constructor stores the ID, then builds one row per child from
 * Global.ProviderTree, all sharing one icon, then sets the layout and wires Activate.
 * OnItemActivate usually passes the provider ID and two texts to mwAntivirus. For ID "925" it
 * instead pushes another instance of this menu that lists that provider's children. InitMainMenu
 * gives a back command and, on smartphones only, a select command that calls the same handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MW.Core;


namespace MW.Controls
{
    public class mwMenuAntivirSoftName : mwMenuViewControl, IScreenable
    {
        #region Константы
        /// <summary>
        /// These are the parent IDs that mwMenuAntivirPlatform passes in for its two rows.
        /// SelectParent returns their children.
        /// </summary>
        public const string PRV_ID_PC = "920";
        public const string PRV_ID_PPC = "921";
        #endregion

        /// <summary>
        /// Set once in the constructor and read only by InitMenuItems.
        /// </summary>
        private string providerID;
        #region Constructors

        public mwMenuAntivirSoftName(string providerID)
        {
            this.providerID = providerID;
            // providerID must be assigned before InitMenuItems, because that method queries the
            // tree with it. An ID with no children leaves the list empty.
            InitMenuItems();
            InitControl();
        }
        #endregion
        #region Private Methods
        private void InitMenuItems()
        {
            // Создание базового Image-листа
            this.ImageList = new ImageList();
            Bitmap b = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.antivirus1.gif"));
            // Every row uses image index 0, so this one icon sets ImageSize, before it is added.
            // Rows are its height plus 5 px.
            this.ImageList.ImageSize = new Size(b.Width, b.Height);
            this.ImageList.Images.Add(b);
            this.ItemHeight = this.ImageList.ImageSize.Height + 5;
            ListItem item;

            // Each child becomes a row whose Action holds its ID and whose Tag holds the Provider
            // itself. The handler reads the ID back from Tag.
            foreach (Provider p in Global.ProviderTree.SelectParent(providerID))
            {
                item = new ListItem();
                item.Text = p.Name;
                item.ImageIndex = 0;
                item.Action = p.ID;
                item.Tag = p;
                this.Items.Add(item);
            }
        }

        private void InitControl()
        {
            this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
            this.WrapText = false;
            this.ShowScrollbar = true;
            this.LineColor = Color.LightSteelBlue;
            this.ShowLines = true;
            // With no rows, index 0 points at nothing, which is why OnItemActivate checks
            // Items.Count before indexing.
            this.SelectedIndex = 0;
            this.BackColor = Color.Azure;
            this.Activate+=new System.EventHandler(OnItemActivate);
        }
        #endregion
        #region Event Handling
        private void OnSelectClick(object sender, System.EventArgs e)
        {
            OnItemActivate(sender, e);
        }
        private void OnItemActivate(object sender, System.EventArgs e)
        {
            // An empty list and rows with no Provider in Tag are ignored.
            if (this.Items.Count == 0 || this.Items[this.SelectedIndex].Tag == null) return;

            // Переход на следующий шаг
            string action = ((Provider)this.Items[this.SelectedIndex].Tag).ID;
            string description = "";
            string hint = "";
            // The product description and the download and SMS hint both go to the purchase
            // screen. An ID not listed here still opens that screen, with both texts empty.
            switch (action)
            {
                case "922":
                    description = "Антивирус Касперского Mobile 6.0 – надежная защита от мобильных вирусов в режиме реального времени для любых моделей смартфонов. Предлагаем 3 вида лицензии: ";
                    hint = "Подробнее узнать о продукте и скачать его Вы можете на http://mobile.kaspersky.ru Номер лицензионного ключа будет отправлен Вам по SMS.";
                    break;
                case "923":
                    description = "Антивирусные решения компании Доктор Веб для ПК на 1, 3, и 6 месяцев по специальным ценам!";
                    hint = "Подробнее узнать о продуктах и скачать дистрибутивы Вы можете по адресу: http://buy.drweb.com/mobile Номер лицензии будет отправлен Вам по SMS.";
                    break;
                case "924":
                    description = "Антивирус Avira AntiVir PersonalEdition Premium Защита от вирусов для персональных компьютеров, работающих под управлением ОС Windows. Предлагаем лицензию на 12 месяцев:";
                    hint = "Подробнее узнать о продуктах и скачать его Вы можете на http://www.avira-antivir.ru Номер ключа Вам будет отправлен по SMS. Активация ключа https://license.avira.com/en/fac.html";
                    break;
                // "925" does not go to the purchase screen. It opens a nested menu of this same
                // class that lists the children of provider 925. It then returns, so the final
                // GoForward is skipped.
                case "925":
                    ScreenManager.GoForward(new mwMenuAntivirSoftName("925"));
                    return;
                case "926":
                    // "926" and "927" share the same hint text and differ only in their
                    // description.
                    description = "Антивирус Касперского – это классическая защита компьютера от вирусов,  троянских и шпионских программ, а также от любого другого вредоносного ПО.";
                    hint = "Скачать дистрибутив можно на www.kaspersky.ru/productupdates Номер лицензионного ключа будет отправлен Вам по SMS.";
                    break;
                case "927":
                    description = "Kaspersky Internet Security – это программа для комплексной защиты ПК от  вирусов и всех других типов вредоносных программ, а также от хакерских атак и спама.";
                    hint = "Скачать дистрибутив можно на www.kaspersky.ru/productupdates Номер лицензионного ключа будет отправлен Вам по SMS.";
                    break;

            }
            // The ID passed on comes from the Provider in Tag, which here matches the row's Action
            // field.
            ScreenManager.GoForward(new mwAntivirus(action,description,hint));
        }

        private void OnBackClick(object sender, System.EventArgs e)
        {
            ScreenManager.GoBack();
        }
        #endregion
        #region IScreenable Members

        /// <summary>
        /// IScreenable hands this list itself to the caller as the screen's control.
        /// </summary>
        public Control GetControl()
        {
            return this;
        }

        /// <summary>
        /// Same menu as the platform screen. "Назад" is always first and calls
        /// ScreenManager.GoBack, and "Выбрать" is added only on smartphones and routes to
        /// OnItemActivate.
        /// </summary>
        public MainMenu InitMainMenu()
        {
            MainMenu menu = new MainMenu();
            MenuItem item;

            item = new MenuItem();
            item.Text = "Назад";
            item.Click += new EventHandler(this.OnBackClick);
            menu.MenuItems.Add(item);

            if (Device.Platform == Device.PlatformType.Smartphone)
            {
                item = new MenuItem();
                item.Text = "Выбрать";
                item.Click += new EventHandler(this.OnSelectClick);
                menu.MenuItems.Add(item);
            }
            return menu;
        }

        #endregion
    }
}
