/*
 * Lets the user pick a bank through three cascading combo boxes: region, then city, then bank.
 * Each list is requested from BankCollection.GetItems with a level and a parent ID, and the result
 * comes back through GotList, which fills the box matching the result's level. Choosing a region
 * requests its cities and choosing a city requests its banks. Choosing a bank leaves the screen
 * and passes that bank to the callback given to the constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using MW.Core;
using OpenNETCF.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace MW.Controls
{
	public class mwBankSelector : Control, IScreenable
	{
		private Label lab;
		private ComboBox cbRegion = new ComboBox();
		private ComboBox cbCity = new ComboBox();
		private ComboBox cbBank = new ComboBox();
		
		private BankCollection banks = new BankCollection();
		private BankEventHandler bankHandle;

		/// <summary>
		/// Level "0" with filter "0" is used only for the first request, which loads the regions.
		/// </summary>
		private string level = "0";
		private string filter = "0";

		public mwBankSelector(BankEventHandler bhandle)
		{			
			InitControl();
			this.bankHandle = bhandle;			
			// InitControl has already placed the boxes and attached their handlers before the
			// region list is requested.
			banks.GetItems(level, filter, new BankListEventHandler(GotList));
		}

		public void InitControl()
		{
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);

			int hoff = 20;
			int voff = 20;

			// Controls span the width minus a 20 px margin on each side. On a 240 px form that is
			// 200 px.
			int objWidth = this.Width - 2 * hoff;

			// Smartphones use a 5 px vertical gap instead of 20 so all three rows fit.
			if(MW.Core.Device.Platform == MW.Core.Device.PlatformType.Smartphone)
			{
				voff = 5;
			}

			// The same field is reused for all three captions, so after InitControl it refers only
			// to the "Bank" label.
			lab = new Label();
			lab.Text = "Регион";
			lab.Font = MW.Core.Global.DefFontB;
			lab.Location = new Point(hoff, voff);
			lab.Width = objWidth;
			
			cbRegion.Location = new Point(hoff, lab.Bottom + voff);
			cbRegion.Width = objWidth;

			base.Controls.Add(lab);
			base.Controls.Add(cbRegion);


			lab = new Label();
			lab.Text = "Город";
			lab.Font = MW.Core.Global.DefFontB;
			lab.Location = new Point(hoff, cbRegion.Bottom + voff);
			lab.Width = objWidth;
			
			cbCity.Location = new Point(hoff, lab.Bottom + voff);
			cbCity.Width = objWidth;

			base.Controls.Add(lab);
			base.Controls.Add(cbCity);

			lab = new Label();
			lab.Text = "Банк";
			lab.Font = MW.Core.Global.DefFontB;
			lab.Location = new Point(hoff, cbCity.Bottom + voff);
			lab.Width = objWidth;
			
			cbBank.Location = new Point(hoff, lab.Bottom + voff);
			cbBank.Width = objWidth;

			base.Controls.Add(lab);
			base.Controls.Add(cbBank);

			cbRegion.SelectedValueChanged += new EventHandler(cbRegion_SelectedValueChanged);
			cbCity.SelectedValueChanged += new EventHandler(cbCity_SelectedValueChanged);
			cbBank.SelectedValueChanged += new EventHandler(cbBank_SelectedValueChanged);
		}
		
		private void cbRegion_SelectedValueChanged(object sender, EventArgs e)
		{
			if(cbRegion.SelectedItem == null) return;
			// A region's id requests level "1", the cities. In the same way, a city's id requests
			// level "2", the banks.
			banks.GetItems("1", ((Bank)cbRegion.SelectedItem).id, new BankListEventHandler(GotList));
		}

		private void cbCity_SelectedValueChanged(object sender, EventArgs e)
		{
			if(cbCity.SelectedItem == null) return;
			banks.GetItems("2", ((Bank)cbCity.SelectedItem).id, new BankListEventHandler(GotList));
		}

		private void cbBank_SelectedValueChanged(object sender, EventArgs e)
		{
			if(cbBank.SelectedItem == null) return;
			// The screen is left first, and then the callback receives the chosen bank.
			ScreenManager.GoBack();
			if(bankHandle != null)
			{
				bankHandle(this, new BankEventArgs((Bank)cbBank.SelectedItem));
			}
		}


		private void GotList(object sender, BankListEventArgs b)
		{
			// Results with a level other than "0", "1" or "2" are ignored.
			switch(b.level)
			{
				case "0":
					// Each box is cleared before being filled, so a new parent selection replaces
					// the old entries rather than appending to them.
					this.cbRegion.Items.Clear();

					foreach(Bank bank in b.banks)
					{
						cbRegion.Items.Add(bank);
					}

					break;

				case "1":
					this.cbCity.Items.Clear();

					foreach(Bank bank in b.banks)
					{
						cbCity.Items.Add(bank);
					}

					break;

				case "2":
					this.cbBank.Items.Clear();

					foreach(Bank bank in b.banks)
					{
						cbBank.Items.Add(bank);
					}

					break;


			}
		}


		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			this.cbRegion.Focus();
		}

		private void miBack_Click(object sender, EventArgs e)
		{			
			ScreenManager.GoBack();
		}
						

		public Control GetControl()
		{
			return this;
		}

		public MainMenu InitMainMenu()
		{
			MainMenu mm = new MainMenu();
			
			MenuItem miBack = new MenuItem();
			miBack.Text = "Назад";
			miBack.Click += new EventHandler(miBack_Click);			
			mm.MenuItems.Add(miBack);			

			return mm;
		}
	}
}
