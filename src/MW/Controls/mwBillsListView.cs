/*
 * Shows the bills of one direction between two dates in a details list, and lets the user fetch
 * them, refresh their statuses, and accept or reject the focused bill. The ListView rows and
 * billsArray are filled together in the same order, so a row's Index picks its Bill. The bills
 * field holds the fetched collection, and both fill paths read it. Loading is asynchronous: the
 * menu handlers clear the views and call BillCollection with a callback that rebuilds the rows.
 * InitMainMenu must run before a fetch completes, because the completion handler enables menu
 * items it creates, and miAccept exists only for incoming bills.
 */
#region Using

using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using MW.Core;
using MW.Controls;

#endregion

namespace MW.Controls
{
	public class mwBillsListView : Control, IScreenable
	{
		#region Variables

		/// <summary>
		/// Chooses the client column caption, the reject verb, the filter used in status refresh
		/// and whether the accept item exists.
		/// </summary>
		private BillDirection                  dir;

		private MenuItem                      miReject;
		private MenuItem                      miAccept;
		private MenuItem                    miGetList;
		private MenuItem               miRefreshStatus;
		private MenuItem                miIncoicedOnly;

		private ListView                     billsList;
		/// <summary>
		/// Parallel to billsList.Items: entry i is the Bill shown in row i, and both are cleared
		/// and appended together.
		/// </summary>
		private ArrayList                  billsArray = new ArrayList();
		private BillCollection                   bills = new BillCollection();
	
		private DateTime                       dateFrom;
		private DateTime                         dateTo;

		private MainMenu                      mainMenu;
	
		private ColumnHeader                    chSum;
		private ColumnHeader                   chDate;
		private ColumnHeader                chComment;
		
		private ImageList                      images;
	
		#endregion

		#region .ctor

		public mwBillsListView(BillDirection dir, DateTime dateFrom, DateTime dateTo)
		{
			this.dir                = dir;
			this.dateFrom           = dateFrom;
			this.dateTo             = dateTo;
			
			InitControl();
			InitList();
		}

		#endregion

		#region Init

		private void InitControl()
		{
			this.Bounds = new Rectangle(
				0, 
				0, 
				ScreenManager.MainForm.Width, 
				ScreenManager.MainForm.Height);
		}

		private void InitList()
		{
			CreateGraphics().Dispose();

			// The order in which images are added sets the icon indexes used in OnFinishGetBills:
			// 0 for accepted, 1 for invoiced, 2 for rejected bills.
			images = new ImageList();
			images.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.apply.gif")));
			images.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.refresh.gif")));
			images.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.delete.gif")));
			
			billsList                       = new ListView();
			Utils.SetGradient(billsList);
			billsList.View                  = View.Details;
			billsList.Bounds                = this.Bounds;
			billsList.FullRowSelect         = true;
			billsList.Font                  = Global.DefFont;
			billsList.SmallImageList        = images;
			Controls.Add(billsList);

			ColumnHeader chClient           = new ColumnHeader();

			// Only the first column's caption depends on the direction.
			switch (dir)
			{
				case BillDirection.In:
				{
					chClient.Text = "Заказчик";
					break;
				}
				case BillDirection.Out:
				{
					chClient.Text = "Плательщик";

					break;
				}
			}
			billsList.Columns.Add(chClient);

			chDate                          = new ColumnHeader();
			chDate.Text                     = "Дата";
			billsList.Columns.Add(chDate);

			chSum                           = new ColumnHeader();
			chSum.Text                      = "Сумма";
			billsList.Columns.Add(chSum);

			chComment                       = new ColumnHeader();
			chComment.Text                  = "Комментарий";
			billsList.Columns.Add(chComment);

			// A width of -2 sizes each column to its header text, which suits the list while it is
			// still empty.
			foreach (ColumnHeader ch in billsList.Columns)
			{
				ch.Width                    = -2;
			}
		}

		#endregion

		#region On...

		private void OnGetBills(object sender, EventArgs e)
		{
			// Rows, the fetched collection and the parallel array are all emptied before the
			// request, so the callback starts from nothing.
			billsList.Items.Clear();

			bills.Clear();
			billsArray.Clear();

			bills.GetBills(dir, dateFrom, dateTo, new EventHandler(OnFinishGetBills));
		}

		private void OnFinishGetBills(object sender, EventArgs e)
		{
			string[]         items;
			ListViewItem      item;

			foreach (Bill bill in bills)
			{
				items = new string []
						{
							bill.AccountMasked, 
							bill.PayDate.ToShortDateString(),
							bill.Amount.ToString(),
							bill.Comment
						};
				item = new ListViewItem(items);

				// Statuses other than these three keep the item's default image index.
				switch (bill.Status)
				{
					case BillStatus.Accept:
					{
						item.ImageIndex      = 0;
						break;
					}
					case BillStatus.Invoice:
					{
						item.ImageIndex      = 1;
						break;
					}
					case BillStatus.Reject:
					{
						item.ImageIndex      = 2;
						break;
					}
				}
				
				billsList.Items.Add(item);

				billsArray.Add(bill);
			}

			// With rows present, the first row is focused and selected so that OnAccept and
			// OnReject have a FocusedItem at once, and width -1 fits the columns to their longest
			// cell. With no rows, widths go back to header size (-2) and the actions are disabled.
			if (billsList.Items.Count != 0)
			{
				billsList.Items[0].Focused   = true;
				billsList.Items[0].Selected  = true;
	
				miReject.Enabled             = true;
				
				foreach (ColumnHeader ch in billsList.Columns)
				{
					ch.Width                 = -1;
				}
				// miAccept is created only for incoming bills, so this direction check keeps the
				// code from touching it while it is null.
				if (dir == BillDirection.In)
				{
					miAccept.Enabled         = true;
				}
			}
			else
			{
				miReject.Enabled             = false;

				foreach (ColumnHeader ch in billsList.Columns)
				{
					ch.Width                 = -2;
				}
				if (dir == BillDirection.In)
				{
					miAccept.Enabled         = false;
				}
			}

			billsList.Invalidate();
		}

		private void OnAccept(object sender, EventArgs e)
		{
			if (billsList.Items.Count == 0)
			{
				return;
			}
			if (billsList.FocusedItem == null)
			{
				return;
			}
			// The focused row's Index is used as the billsArray index, which holds only while both
			// are filled in the same order.
			if (billsArray[billsList.FocusedItem.Index] == null)
			{
				return;
			}


			Bill                   b = (Bill)billsArray[billsList.FocusedItem.Index];

			// Only bills still in the invoiced state can be paid; any other bill is ignored
			// without a message.
			if (b.Status != BillStatus.Invoice)
			{
				return;
			}

			string action          = "оплатить";

			DialogResult dr;
			dr = ScreenManager.ShowMessageBox(
				"Вы действительно хотите " + 
				action + " счёт " + b.AccountMasked +
				" ?", 
				"", 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button1);

			// Focus goes back to the current screen's control after the message box closes.
			ScreenManager.GetCurrentScreenItem().GetControl().Focus();

			if (dr == DialogResult.Yes)
			{
				// The status change runs through BillCollection, which calls OnFinishAcceptReject
				// when it is done.
				bills.SetStatus(BillStatus.Accept, b, new EventHandler(OnFinishAcceptReject));
			}
		}

		private void OnReject(object sender, EventArgs e)
		{
			if (billsList.Items.Count == 0)
			{
				return;
			}
			if (billsList.FocusedItem == null)
			{
				return;
			}
			if (billsArray[billsList.FocusedItem.Index] == null)
			{
				return;
			}
			
			Bill                 b = (Bill)billsArray[billsList.FocusedItem.Index];

			if (b.Status != BillStatus.Invoice)
			{
				return;
			}

			// The confirmation verb differs by direction; the status sent is Reject in both cases.
			string    action;
			if (dir == BillDirection.In)
			{
				action = "отклонить";
			}
			else
			{
				action = "отменить";
			}

			DialogResult dr;
			dr = ScreenManager.ShowMessageBox(
				"Вы действительно хотите "                   + 
				action + " счёт "                            +
				b.AccountMasked + " ?", 
				"", 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button1);

			ScreenManager.GetCurrentScreenItem().GetControl().Focus();

			if (dr == DialogResult.Yes)
			{
				bills.SetStatus(BillStatus.Reject, b, new EventHandler(OnFinishAcceptReject));
			}
		}

		private void OnFinishAcceptReject(object sender, EventArgs e)
		{
		}

		private void OnRefreshStatus(object sender, EventArgs e)
		{
			// Unlike OnGetBills, this does not clear bills, so the status refresh works on the
			// bills already fetched.
			billsList.Items.Clear();

			billsArray.Clear();

			bills.RefreshStatus(dir, new EventHandler(OnFinishRefreshStatus));
		}

		private void OnFinishRefreshStatus(object sender, EventArgs e)
		{
			string[]         items;
			ListViewItem      item;

			foreach (Bill b in bills)
			{
				// Only bills whose Dir matches this view are listed. Row and array stay
				// index-aligned because both appends sit inside the same check. These rows put
				// amount and state text in the second and third columns and set no icon or menu
				// state.
				if (b.Dir == dir)
				{
					items = new string []
								{
									b.AccountMasked, 
									b.Amount.ToString(),
									b.StateValue, 
									b.Comment
								};
					item = new ListViewItem(items);
					billsList.Items.Add(item);

					billsArray.Add(b);
				}
			}

			if (billsList.Items.Count != 0)
			{
				billsList.Items[0].Focused   = true;
				billsList.Items[0].Selected  = true;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Bounds are reset to the main form's size on each paint, so the view and its list follow
		/// changes in the form's size.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			this.Bounds = new Rectangle(
				0, 
				0, 
				ScreenManager.MainForm.Width, 
				ScreenManager.MainForm.Height);

			billsList.Bounds = this.Bounds;
		}

		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		private void OnGotFocus(object sender, EventArgs e)
		{
			billsList.Focus();
		}

		/// <summary>
		/// Focus on the view is passed to the list so that keys act on the rows.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);

			billsList.Focus();
		}
		
		#endregion

		#region IScreens Members

		public Control GetControl()
		{
			return this;
		}

		/// <summary>
		/// Must run before bills are fetched, because it creates the items that the load callback
		/// enables.
		/// </summary>
		public MainMenu InitMainMenu()
		{
			mainMenu                    = new MainMenu();

			MenuItem miBack             = new MenuItem();
			miBack.Text                 = "Назад";
			miBack.Click               += new EventHandler(OnBack);
			mainMenu.MenuItems.Add(miBack);

			CreateMenuItems();

			return mainMenu;
		}

		private void CreateMenuItems()
		{
			MenuItem miMenu                 = new MenuItem();
			miMenu.Text                     = "Меню";
			mainMenu.MenuItems.Add(miMenu);

			miGetList                       = new MenuItem();
			miGetList.Text                  = "Обновить список";
			miGetList.Click                += new EventHandler(OnGetBills);
			miMenu.MenuItems.Add(miGetList);
			
			miRefreshStatus                 = new MenuItem();
			miRefreshStatus.Text            = "Обновить статус";
			miRefreshStatus.Click          += new EventHandler(OnRefreshStatus);
			miMenu.MenuItems.Add(miRefreshStatus);
			
			MenuItem miSep1                 = new MenuItem();
			miSep1.Text                     = "-";
			miMenu.MenuItems.Add(miSep1);			

			// Starts disabled; OnFinishGetBills enables it once at least one bill is listed.
			miReject                        = new MenuItem();
			miReject.Text                   = "Отклонить";
			miReject.Enabled                = false;
			miReject.Click                 += new EventHandler(OnReject);
			miMenu.MenuItems.Add(miReject);

			// The accept item and its separator exist only for incoming bills.
			switch (dir)
			{
				case BillDirection.In:
				{
					MenuItem                  miSep2 = new MenuItem();
					miSep2.Text               = "-";
					miMenu.MenuItems.Add(miSep2);		

					miAccept                  = new MenuItem();
					miAccept.Text             = "Оплатить";
					miAccept.Enabled          = false;
					miAccept.Click           += new EventHandler(OnAccept);
					miMenu.MenuItems.Add(miAccept);

					break;
				}
			}
		}
	
		#endregion
	}
}
