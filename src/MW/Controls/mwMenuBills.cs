/*
 * Presents a three-entry bills menu screen: incoming bills, outgoing bills and creating a new
 * bill. Each entry carries an action code and an icon index. Activating an entry opens the
 * matching screen through ScreenManager, and the soft menu offers only Back.
 */
#region Using

using System;
using System.Windows.Forms;
using System.Drawing;

using MW.Controls;
using MW.Core;

#endregion

namespace MW.Controls
{
	public class mwMenuBills: mwMenuViewControl, IScreenable
	{
		#region .ctor

		public mwMenuBills()
		{
			InitMenuItems();
			InitControl();
		}

		#endregion

		#region Init

		private void InitMenuItems()
		{
			// Icons are added in the same order as the entries, so each ImageIndex (0, 1, 2)
			// matches its bitmap.
			base.ImageList                   = new ImageList();
			
			ListItem itemInBills             = new ListItem();
			itemInBills.Text                 = "Входящие счета";
			itemInBills.Action               = "A_INCPAYS";
			itemInBills.ImageIndex           = 0;

			Bitmap bmpInBills                = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.vhodyashie_scheta.gif"));
			// Image size comes from the first bitmap, and row height adds 5 pixels to it; a
			// 32-pixel icon gives 37-pixel rows. The ImageList scales the later bitmaps to this
			// size.
			ImageList.ImageSize              = bmpInBills.Size;
			ItemHeight                       = ImageList.ImageSize.Height + 5;
			ImageList.Images.Add(bmpInBills);
			Items.Add(itemInBills);
			
			ListItem itemOutBills            = new ListItem();
			itemOutBills.Text                = "Исходящие счета";
			itemOutBills.Action              = "A_OUTCPAYS";
			itemOutBills.ImageIndex          = 1;

			Bitmap bmpOutBills               = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.ishodyashie_scheta.gif"));
			ImageList.Images.Add(bmpOutBills);
			Items.Add(itemOutBills);
						
			ListItem itemCreateBill          = new ListItem();
			itemCreateBill.Text              = "Выставить счёт";
			itemCreateBill.Action            = "A_CREATEBILL";
			itemCreateBill.ImageIndex        = 2;

			Bitmap bmpCreateBill             = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.vistavit.gif"));
			ImageList.Images.Add(bmpCreateBill);
			Items.Add(itemCreateBill);
		}

		#endregion

		#region On...

		private void OnItemActivate(object sender, EventArgs e)
		{
			// The selected entry's Action picks the next screen; an entry with no action or an
			// unknown code does nothing.
			if (Items[SelectedIndex].Action != null)
			{
				switch((string)Items[SelectedIndex].Action)
				{
					case "A_CREATEBILL":
					{
						// A new empty Bill is handed to the pay screen so that a bill can be
						// created.
						ScreenManager.GoForward(new mwPayBillView(new Bill()));
						break;
					}
					case "A_INCPAYS":
					{
						ScreenManager.GoForward(new mwBillsPayView(BillDirection.In));
						break;
					}
					case "A_OUTCPAYS":
					{
						ScreenManager.GoForward(new mwBillsPayView(BillDirection.Out));
						break;
					}
				}
			}
		}

		private void InitControl()
		{
			this.Bounds                      = new Rectangle(
				0, 
				0, 
				ScreenManager.MainForm.Width, 
				ScreenManager.MainForm.Height);
			WrapText                         = false;
			ShowScrollbar                    = true;
			LineColor                        = Color.LightSteelBlue;
			ShowLines                        = true;
			// Selecting the first entry up front lets activation work before the user moves the
			// selection.
			SelectedIndex                    = 0;
			BackColor                        = Color.Azure;
			// Activate is the single entry point for opening screens from this menu.
			Activate                        += new EventHandler(OnItemActivate);
		}
		
		#endregion

		#region Event Handlers

		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		#endregion

		#region IScreenable Members

		public Control GetControl()
		{
			return this;
		}

		public MainMenu InitMainMenu()
		{
			MainMenu mainMenu               = new MainMenu();

			MenuItem miBack                 = new MenuItem();
			miBack.Text                     = "Назад";
			miBack.Click                   += new EventHandler(OnBack);
			mainMenu.MenuItems.Add(miBack);

			return mainMenu;
		}

		#endregion
	}
}
