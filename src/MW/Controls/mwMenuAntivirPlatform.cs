/*
 * Builds a full-screen, two-row menu that chooses the target PC type for antivirus software. The
 * constructor fills the rows and the icon list, then sets the layout and wires the list's Activate
 * event to OnItemActivate. InitMainMenu adds a back command and, on smartphones only, a select
 * command that calls the same handler. Both paths open a new mwMenuAntivirSoftName through
 * ScreenManager.GoForward, with the provider ID for the chosen row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
    public class mwMenuAntivirPlatform : mwMenuViewControl, IScreenable
    {
        #region Constructors

        public mwMenuAntivirPlatform()
        {
            // Rows are built before InitControl sets SelectedIndex to 0, so that index points at
            // the first of the two rows.
            InitMenuItems();
            InitControl();

        }
        #endregion
        #region Private Methods
        private void InitMenuItems()
        {
            // Создание базового Image-листа
            this.ImageList = new ImageList();
            ListItem item;


            // Инициализация элементов меню
            item = new ListItem();
            item.Text = "Для карманных ПК";
            item.Action = "A_PPC";
            item.ImageIndex = 0;
            // The first icon sets the list's ImageSize. Each row's ImageIndex follows the order in
            // which images are added: 0 here and 1 below.
            Bitmap b = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.fantippc.gif"));
            this.ImageList.ImageSize = b.Size;
            // Rows are the icon height plus 5 px, so a 32 px icon gives 37 px rows.
            this.ItemHeight = this.ImageList.ImageSize.Height + 5;
            this.ImageList.Images.Add(b);
            this.Items.Add(item);

            item = new ListItem();
            item.Text = "Для настольных ПК";
            item.Action = "A_PC";
            item.ImageIndex = 1;
            // The ImageList keeps every image at one size, so this second icon is stored at the
            // first icon's size.
            this.ImageList.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.fantipc.gif")));
            this.Items.Add(item);
        }

        private void InitControl()
        {
            // The list covers the whole main form, starting at its top-left corner.
            this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
            this.WrapText = false;
            this.ShowScrollbar = true;
            this.LineColor = Color.LightSteelBlue;
            this.ShowLines = true;
            this.SelectedIndex = 0;
            this.BackColor = Color.Azure;
            this.Activate+=new EventHandler(OnItemActivate);
        }
        #endregion
        #region Event Handling
        private void OnSelectClick(object sender, EventArgs e)
        {
            OnItemActivate(sender, e);
        }
        /// <summary>
        /// Reads the selected row's Action and moves forward only for the two known values. A null
        /// or unknown Action leaves the screen as it is.
        /// </summary>
        private void OnItemActivate(object sender, EventArgs e)
        {
            // Переход на следующий шаг
            if (this.Items[this.SelectedIndex].Action != null)
                switch (this.Items[this.SelectedIndex].Action.ToString())
                {
                    case "A_PPC":
                        // These IDs choose the provider subtree that the next screen lists.
                        ScreenManager.GoForward(new mwMenuAntivirSoftName(mwMenuAntivirSoftName.PRV_ID_PPC));
                        break;
                    case "A_PC":
                        ScreenManager.GoForward(new mwMenuAntivirSoftName(mwMenuAntivirSoftName.PRV_ID_PC));
                        break;
                }
        }

        private void OnBackClick(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }
        #endregion
        #region IScreenable Members

        public MainMenu InitMainMenu()
        {
            MainMenu menu = new MainMenu();
            MenuItem item;

            item = new MenuItem();
            item.Text = "Назад";
            item.Click += new EventHandler(this.OnBackClick);
            menu.MenuItems.Add(item);

            // Only smartphones get the second command. On other platforms, choosing a row relies
            // on the Activate event alone.
            if (Device.Platform == Device.PlatformType.Smartphone)
            {
                item = new MenuItem();
                item.Text = "Выбрать";
                item.Click += new EventHandler(this.OnSelectClick);
                menu.MenuItems.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// IScreenable hands this list itself to the caller as the screen's control.
        /// </summary>
        public Control GetControl()
        {
            return this;
        }

        #endregion
    }
}
