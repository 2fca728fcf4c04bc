/*
 * Lists the available pay systems and makes the tapped one current. Rows are built from
 * Global.PaySystems at construction, and alPaySys holds each PaySys at its row's index. Refresh
 * fetches a new set asynchronously into psc, and its callback replaces the rows, the array and the
 * global list together so the indexes stay aligned.
 */
#region Using

using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

using MW.Core;
using MW.Controls;

#endregion

namespace MW.Controls
{
	public class mwPaySysView : Control, IScreenable
	{
		#region Variables

		private ListView                    lvPaySys;
		/// <summary>
		/// Holds fetched systems apart from Global.PaySystems until OnFinishRefresh copies them
		/// over.
		/// </summary>
		private PaySysCollection                psc = new PaySysCollection();
		private ArrayList                    alPaySys = new ArrayList();

		#endregion

		#region Constructors

		public mwPaySysView()
		{
			InitControl();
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

			lvPaySys                   = new ListView();
			lvPaySys.Bounds            = this.Bounds;
			// One-click activation makes a single tap fire ItemActivate and select the system.
			lvPaySys.Activation        = ItemActivation.OneClick;
			lvPaySys.BackColor         = Color.Azure;
			lvPaySys.FullRowSelect     = true;
			lvPaySys.ItemActivate     += new EventHandler(OnSelect);
			lvPaySys.View              = View.List;

			ColumnHeader chPaySys      = new ColumnHeader();
			// The List view shows names only; the single column's width is fixed at 220.
			chPaySys.Width             = 220;

			lvPaySys.Columns.Add(chPaySys);
			this.Controls.Add(lvPaySys);

			foreach (PaySys ps in Global.PaySystems)
			{
				lvPaySys.Items.Add(new ListViewItem(ps.Name));
				alPaySys.Add(ps);
			}	
		}

		#endregion

		#region Event Handlers

		private void OnSelect(object sender, EventArgs e)
		{
			if (lvPaySys.FocusedItem == null)
			{
				return;
			}

			// The focused row's Index picks the PaySys from the parallel array.
			PaySys ps                  = (PaySys)alPaySys[lvPaySys.FocusedItem.Index];
			Global.PaySystems.Current  = ps;

			ScreenManager.ShowMessageBox(
				"В качестве текущей платёжной системы выбран:\n" + 
				ps.Name,
				"",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button1);

			// After the choice is confirmed, the screen closes.
			OnBack(sender, e);
		}

		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		private void OnRefresh(object sender, EventArgs e)
		{
			// The fetched collection is emptied before the request; the rows stay until systems
			// come.
			psc.Clear();

			psc.GetPaySystems(new EventHandler(OnFinishRefresh));
		}

		private void OnFinishRefresh(object sender, EventArgs e)
		{
			// An empty result keeps the global list and the rows unchanged.
			if (psc.Count == 0)
				return;

			// The rows and the global list are replaced with the fetched systems. Current is not
			// changed here.
			alPaySys.Clear();
			lvPaySys.Items.Clear();
			Global.PaySystems.Clear();
			
			ListViewItem    item;
			foreach (PaySys ps in psc)
			{
				item                = new ListViewItem(ps.Name);
				lvPaySys.Items.Add(item);

				alPaySys.Add(ps);
				Global.PaySystems.Add(ps);
			}

			lvPaySys.Focus();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);

			// Focus is forwarded to the list so that keys move through the rows.
			lvPaySys.Focus();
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

			MenuItem miRefresh              = new MenuItem();
			miRefresh.Text                  = "Обновить";
			miRefresh.Click                += new EventHandler(OnRefresh);
			mainMenu.MenuItems.Add(miRefresh);

			return mainMenu;
		}
	
		#endregion
	}
}
