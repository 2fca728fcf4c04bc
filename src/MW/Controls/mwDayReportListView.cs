/*
 * Shows a day's payments in a details list, either incoming earnings or the day report, depending
 * on the earn flag. RefreshItems clears everything and asks PaymentCollection for the data.
 * OnFinishRefresh then adds one row per payment and keeps a parallel array so a row index maps
 * back to its Payment. Activating a row opens the payment's detail screen, and the Update menu
 * item repeats the refresh.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using OpenNETCF.Windows.Forms;
using System.Collections;
using Microsoft.WindowsCE.Forms;
using MW.Core;

namespace MW.Controls
{
	public class mwDayReportListView : Control, IScreenable
	{
		private DateTime dateFrom;
		private ListView paysList;
		private PaymentCollection pays;
		private ColumnHeader chProvider;
		private ColumnHeader chAccount;
		private ColumnHeader chAmount;
		/// <summary>
		/// When true, the first column shows the sender, there is no account column, and earnings
		/// are loaded instead of the day report.
		/// </summary>
		private bool earn = false;

		private MenuItem miDetail = new MenuItem();
		/// <summary>
		/// Holds the payments in the same order as the list rows, so OnDetail can look one up by
		/// row index.
		/// </summary>
		private ArrayList paysArray = new ArrayList(); 

		public mwDayReportListView(DateTime dateFrom, bool earn)
		{
			this.dateFrom = dateFrom;
			this.earn = earn;			

			pays = new PaymentCollection(); 
			
			InitControl();
			InitList();

			RefreshItems(null, null);
		}



		private void InitControl()
		{			
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);			
		}

		private void InitList()
		{

			paysList = new ListView();
			Utils.SetGradient(paysList);
			paysList.Bounds = this.Bounds;
			paysList.View = View.Details;
			paysList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			paysList.FullRowSelect = true;
			paysList.Activation = ItemActivation.OneClick;
			paysList.ItemActivate += new EventHandler(OnDetail); 
			paysList.BackColor = System.Drawing.Color.Azure;
			paysList.Font = MW.Core.Global.DefFont;

			chProvider = new ColumnHeader();
			chProvider.Text = (earn)?"От кого":"Провайдер";
			// A width of -1 sizes a column to its longest item.
			chProvider.Width = -1;
			paysList.Columns.Add(chProvider);

			if(!earn)
			{
				chAccount = new ColumnHeader();
				chAccount.Text = "Номер счёта";
				paysList.Columns.Add(chAccount);
			}

			chAmount = new ColumnHeader();
			chAmount.Text = "Зачислено";
			paysList.Columns.Add(chAmount);
			

			this.Controls.Add(paysList);
		}

		private void RefreshItems(object sender, EventArgs e)
		{
			// All three are cleared together so the rows and paysArray stay aligned by index.
			paysList.Items.Clear();
			pays.Clear();
			paysArray.Clear();
			
			if(earn)
			{
				pays.GetEarningPayments(dateFrom, new EventHandler(OnFinishRefresh));
			} 
			else
			{
				pays.GetDayReport(dateFrom, new EventHandler(OnFinishRefresh));
			}
			paysList.Focus();
		}

		private void OnFinishRefresh(object sender, EventArgs e)
		{
			foreach(Payment p in pays)
			{
				string [] cells;
				if(earn)
				{
					// Earnings rows have two cells, matching the two columns created when earn is
					// true.
					cells = new string[] {p.Account, p.Amount.ToString()}; 
				} 
				else
				{
					cells = new string[] {p.Provider.Name, p.AccountMasked, p.Amount.ToString()};
				}

				ListViewItem item = new ListViewItem(cells);
				paysList.Items.Add(item);
				paysArray.Add(p);
			}

			// With no rows, -2 sizes each column to its header text so the headers stay readable.
			if(paysArray.Count == 0)
			{
				miDetail.Enabled = false;
				
				foreach(ColumnHeader ch in paysList.Columns)
				{
					ch.Width = -2;
				}
			}
			else
			{
				// The first row is focused so that OnDetail finds a FocusedItem without the user
				// moving first.
				paysList.Items[0].Focused = true;
				paysList.Items[0].Selected = true;
			
				miDetail.Enabled = true;

				// Earnings columns are sized to their headers, and the return skips the content
				// sizing used for the day report.
				if(earn)
				{
					chProvider.Width = -2;
					chAmount.Width = -2;
					return;
				}

				foreach(ColumnHeader ch in paysList.Columns)
				{
					ch.Width = -1;
				}
				
			}
		}

		private void OnDetail(object sender, EventArgs e)
		{
			if(paysList.FocusedItem == null) return;
								
			// Relies on paysArray having the same order and length as the list rows.
			Payment p = (Payment)paysArray[paysList.FocusedItem.Index];
							
			ScreenManager.GoForward(new mwPayDetail(p));
		}

		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			paysList.Focus();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			// Bounds follow the main form on every paint, and the list is resized to fill the
			// control.
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
			paysList.Bounds = this.Bounds;

		}
		

		public MainMenu InitMainMenu()
		{
			MainMenu mm = new MainMenu();
			
			MenuItem miBack = new MenuItem();
			miBack.Text = "Назад";
			miBack.Click += new EventHandler(OnBack);			
			mm.MenuItems.Add(miBack);

			MenuItem miUpd = new MenuItem();
			miUpd.Text = "Обновить";
			// The refresh handler is reused as the Update click handler, with its arguments
			// unused.
			miUpd.Click += new EventHandler(RefreshItems);
			mm.MenuItems.Add(miUpd);

			return mm;
		}

		public Control GetControl()
		{
			return this;
		}
	}
}
