/*
 * A full-screen picker that lets the user choose a phone number from Pocket Outlook contacts and
 * SIM phonebook entries. The constructor lays out a search label, a filter box and a two-column
 * list, loads every entry once into alContacts, and puts focus in the filter box. Typing rebuilds
 * the list with entries whose name starts with the typed text, ignoring case, while the "Все" menu
 * item lists everything. Activating a row goes back through ScreenManager and hands the row's
 * second column, the number, to the handler given at construction. Key and focus handlers move
 * focus between the box and the list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using OpenNETCF.Phone;
using OpenNETCF.Phone.Sim;
using Microsoft.WindowsMobile.PocketOutlook;
using MW.Core;

namespace MW.Controls
{
	public class mwContactListView : Control, MW.Controls.IScreenable
	{
		/// <summary>
		/// Receives the text of the chosen row's second column, which holds the number.
		/// </summary>
		public delegate void ContactEventHandler(object sender, string tel);

		private ListView lvContacts;

		/// <summary>
		/// Mixes Contact and PhonebookEntry objects. GetContacts fills it, and FillListItems and
		/// OnShowAll read it.
		/// </summary>
		private ArrayList alContacts;

		/// <summary>
		/// Typed as object and cast to OutlookSession at each use. It stays null if creation
		/// failed, and then Outlook contacts are skipped.
		/// </summary>
		private object session;

		/// <summary>
		/// Stays null if the Sim constructor throws, and then SIM entries are skipped.
		/// </summary>
		private Sim sim;

		private ColumnHeader chAccountName;

		private ColumnHeader chMobileTelephoneNumber;

		/// <summary>
		/// May be null, in which case OnItemActivate only navigates back.
		/// </summary>
		private mwContactListView.ContactEventHandler handler;

		private TextBox filterbox;

		private Label labelSearch;

		/// <summary>
		/// Prompt shown in the filter box at start. filterbox_KeyDown clears it on the first letter
		/// or digit key.
		/// </summary>
		private string filterWelcomeMsg = "Введите имя...";

		/// <summary>
		/// Used only inside the constructor to measure text, and disposed there once the column
		/// widths are set.
		/// </summary>
		private Graphics graph;

		public mwContactListView(mwContactListView.ContactEventHandler handler)
		{
			this.handler = handler;
			base.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
			try
			{
				this.session = new OutlookSession();
			}
			catch (Exception)
			{
			}
			try
			{
				this.sim = new Sim();
			}
			catch (Exception)
			{
			}
			this.alContacts = new ArrayList();
			this.graph = base.CreateGraphics();
			this.labelSearch = new Label();
			this.labelSearch.Text = "Поиск: ";
			this.labelSearch.Font = Global.DefFontB;
			this.labelSearch.Parent = this;
			// The label is as wide as its measured text plus 10 px, so a 40 px measurement gives a
			// 50 px label.
			this.labelSearch.Bounds = new Rectangle(0, 3, (int)this.graph.MeasureString(this.labelSearch.Text, this.labelSearch.Font).Width + 10, this.labelSearch.Height - 3);
			this.filterbox = new TextBox();
			// The prompt is set before TextChanged is subscribed, so it does not trigger
			// filtering.
			this.filterbox.Text = this.filterWelcomeMsg;
			this.filterbox.Multiline = false;
			this.filterbox.Parent = this;
			// The box takes the width left after the label, minus a 3 px margin.
			this.filterbox.Bounds = new Rectangle(this.labelSearch.Right, 0, base.ClientRectangle.Width - this.labelSearch.Width - 3, this.filterbox.Height);
			this.filterbox.TextChanged += new EventHandler(this.filterbox_TextChanged);
			this.filterbox.KeyDown += new KeyEventHandler(this.filterbox_KeyDown);
			this.filterbox.LostFocus += new EventHandler(this.filterbox_LostFocus);
			this.lvContacts = new ListView();
			Utils.SetGradient(this.lvContacts);
			this.lvContacts.View = System.Windows.Forms.View.Details;
			this.lvContacts.FullRowSelect = true;
			this.lvContacts.Bounds = new Rectangle(0, this.filterbox.Bottom, base.ClientRectangle.Width, base.ClientRectangle.Height - this.filterbox.Height);
			// With OneClick, a single tap raises ItemActivate.
			this.lvContacts.Activation = ItemActivation.OneClick;
			this.lvContacts.ItemActivate += new EventHandler(this.OnItemActivate);
			this.lvContacts.KeyDown += new KeyEventHandler(this.lvContacts_KeyDown);
			this.chAccountName = new ColumnHeader();
			this.chAccountName.Text = "Имя";
			// Starting width is the measured header text plus 15 px. FillListItems replaces it
			// with automatic sizing.
			this.chAccountName.Width = (int)this.graph.MeasureString(this.chAccountName.Text, this.lvContacts.Font).Width + 15;
			this.lvContacts.Columns.Add(this.chAccountName);
			this.chMobileTelephoneNumber = new ColumnHeader();
			this.chMobileTelephoneNumber.Text = "Мобильный телефон";
			this.chMobileTelephoneNumber.Width = (int)this.graph.MeasureString(this.chMobileTelephoneNumber.Text, this.lvContacts.Font).Width + 15;
			this.lvContacts.Columns.Add(this.chMobileTelephoneNumber);
			// The Graphics is disposed here, so graph must not be used after the constructor.
			this.graph.Dispose();
			base.Controls.Add(this.labelSearch);
			base.Controls.Add(this.filterbox);
			base.Controls.Add(this.lvContacts);
			// Entries are loaded once. The list stays empty until the filter text changes or the
			// show-all item is used.
			this.GetContacts();
			this.filterbox.Focus();
		}

		/// <summary>
		/// Clears the cache, then appends all Outlook contacts followed by SIM entries. If one
		/// source throws partway, the entries already added from it are kept.
		/// </summary>
		private void GetContacts()
		{
			this.alContacts.Clear();
			if (this.session != null)
			{
				try
				{
					foreach (Contact contact in ((OutlookSession)this.session).Contacts.Items)
					{
						this.alContacts.Add(contact);
					}
				}
				catch (Exception)
				{
				}
			}
			if (this.sim != null)
			{
				try
				{
					foreach (PhonebookEntry phonebookEntry in this.sim.Phonebook)
					{
						this.alContacts.Add(phonebookEntry);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Rebuilds the list with prefix matches only, so the filter "sm" keeps "Smith" but not
		/// "Asmith". Each entry has its own try block, so a failing entry is skipped without
		/// stopping the loop.
		/// </summary>
		private void FillListItems()
		{
			this.lvContacts.BeginUpdate();
			this.lvContacts.Items.Clear();
			try
			{
				foreach (object entry in this.alContacts)
				{
					try
					{
						if (this.session != null && entry is Contact && ((Contact)entry).FileAs.ToLower().StartsWith(this.filterbox.Text.ToLower()))
						{
							string[] subItems = new string[]
							{
								((Contact)entry).FileAs,
								((Contact)entry).MobileTelephoneNumber
							};
							ListViewItem item = new ListViewItem(subItems);
							this.lvContacts.Items.Add(item);
						}
						// For SIM rows, Text fills the name column and Address fills the number
						// column.
						if (entry is PhonebookEntry && ((PhonebookEntry)entry).Text.ToLower().StartsWith(this.filterbox.Text.ToLower()))
						{
							string[] subItems = new string[]
							{
								((PhonebookEntry)entry).Text,
								((PhonebookEntry)entry).Address
							};
							ListViewItem item = new ListViewItem(subItems);
							this.lvContacts.Items.Add(item);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.lvContacts.Items.Count != 0)
				{
					// Focusing the first row gives OnItemActivate and lvContacts_KeyDown a
					// FocusedItem to work with.
					this.lvContacts.Items[0].Focused = true;
					this.lvContacts.Items[0].Selected = true;
					foreach (ColumnHeader columnHeader in this.lvContacts.Columns)
					{
						// In the ListView, a width of -1 sizes a column to its longest item, and
						// -2 sizes it to the header.
						columnHeader.Width = -1;
					}
				}
				else
				{
					foreach (ColumnHeader columnHeader in this.lvContacts.Columns)
					{
						columnHeader.Width = -2;
					}
				}
			}
			catch (Exception)
			{
			}
			// This runs after both guarded blocks, so redrawing resumes even when filling threw.
			this.lvContacts.EndUpdate();
		}

		/// <summary>
		/// Same rebuild as FillListItems but with no name filter. Contact entries are present only
		/// if the session was created.
		/// </summary>
		public void OnShowAll(object sender, EventArgs e)
		{
			this.lvContacts.BeginUpdate();
			this.lvContacts.Items.Clear();
			try
			{
				foreach (object entry in this.alContacts)
				{
					try
					{
						if (entry is Contact)
						{
							string[] subItems = new string[]
							{
								((Contact)entry).FileAs,
								((Contact)entry).MobileTelephoneNumber
							};
							ListViewItem item = new ListViewItem(subItems);
							this.lvContacts.Items.Add(item);
						}
						if (entry is PhonebookEntry)
						{
							string[] subItems = new string[]
							{
								((PhonebookEntry)entry).Text,
								((PhonebookEntry)entry).Address
							};
							ListViewItem item = new ListViewItem(subItems);
							this.lvContacts.Items.Add(item);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}
			try
			{
				if (this.lvContacts.Items.Count != 0)
				{
					this.lvContacts.Items[0].Focused = true;
					this.lvContacts.Items[0].Selected = true;
					foreach (ColumnHeader columnHeader in this.lvContacts.Columns)
					{
						columnHeader.Width = -1;
					}
				}
				else
				{
					foreach (ColumnHeader columnHeader in this.lvContacts.Columns)
					{
						columnHeader.Width = -2;
					}
				}
			}
			catch (Exception)
			{
			}
			this.lvContacts.EndUpdate();
		}

		private void filterbox_TextChanged(object sender, EventArgs e)
		{
			// Empty text clears the list instead of showing all entries; any other text filters.
			if (this.filterbox.Text == "")
			{
				this.lvContacts.Items.Clear();
				return;
			}
			this.FillListItems();
		}

		/// <summary>
		/// Navigates back first, then disposes the session. The field is not reset afterward.
		/// </summary>
		private void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
			if (this.session != null)
				((OutlookSession)this.session).Dispose();
		}

		/// <summary>
		/// Order matters here. It does nothing without a focused row, navigates back before calling
		/// the handler, and disposes the session only when a handler exists.
		/// </summary>
		private void OnItemActivate(object sender, EventArgs e)
		{
			if (this.lvContacts.FocusedItem == null)
			{
				return;
			}
			ScreenManager.GoBack();
			if (this.handler == null)
			{
				return;
			}
			if (this.session != null)
			{
				try
				{
					((OutlookSession)this.session).Dispose();
				}
				catch
				{
				}
			}
			this.handler(this, this.lvContacts.FocusedItem.SubItems[1].Text);
		}

		private void filterbox_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyCode is cast to char so letter and digit keys can be recognised. The prompt is
			// cleared only while it is still shown.
			if (char.IsLetterOrDigit((char)e.KeyCode))
			{
				if (this.filterbox.Text == this.filterWelcomeMsg)
				{
					this.filterbox.Text = "";
				}
				e.Handled = true;
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus given to the whole control moves to the filter box with its text selected, so
			// typing replaces it.
			this.filterbox.SelectAll();
			this.filterbox.Focus();
		}

		private void filterbox_LostFocus(object sender, EventArgs e)
		{
			// Whenever the filter box loses focus, the list takes it.
			this.lvContacts.Focus();
		}

		/// <summary>
		/// An empty list sends focus back to the box. With 3 rows, Down at index 2 or Up at index 0
		/// also moves focus to the filter box.
		/// </summary>
		private void lvContacts_KeyDown(object sender, KeyEventArgs e)
		{
			if (this.lvContacts.Items.Count == 0)
			{
				this.filterbox.Focus();
				return;
			}
			if (e.KeyCode == Keys.Down && this.lvContacts.FocusedItem.Index == this.lvContacts.Items.Count - 1)
			{
				e.Handled = true;
				this.filterbox.Focus();
			}
			if (e.KeyCode == Keys.Up && this.lvContacts.FocusedItem.Index == 0)
			{
				e.Handled = true;
				this.filterbox.Focus();
			}
		}

		/// <summary>
		/// Bounds are recomputed on every paint with the constructor's formulas, so the layout
		/// follows size changes.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			this.filterbox.Bounds = new Rectangle(this.labelSearch.Right, 0, base.ClientRectangle.Width - this.labelSearch.Width - 3, this.filterbox.Height);
			this.lvContacts.Bounds = new Rectangle(0, this.filterbox.Bottom, base.ClientRectangle.Width, base.ClientRectangle.Height - this.filterbox.Height);
			base.OnPaint(e);
		}

		/// <summary>
		/// Builds two items: "Отменить" calls OnBack and "Все" calls OnShowAll.
		/// </summary>
		public MainMenu InitMainMenu()
		{
			MainMenu mainMenu = new MainMenu();
			MenuItem miCancel = new MenuItem();
			miCancel.Text = "Отменить";
			miCancel.Click += new EventHandler(this.OnBack);
			mainMenu.MenuItems.Add(miCancel);
			MenuItem miShowAll = new MenuItem();
			miShowAll.Text = "Все";
			miShowAll.Click += new EventHandler(this.OnShowAll);
			mainMenu.MenuItems.Add(miShowAll);
			return mainMenu;
		}

		public Control GetControl()
		{
			return this;
		}
	}
}
