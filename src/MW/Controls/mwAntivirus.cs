/*
 * Builds a scrolling page that lists the providers under one parent ID as a tree, with a header
 * label above it and an extra-text label below it. Each label's height is grown to fit its wrapped
 * text. The whole provider tree is loaded recursively in the constructor. Choosing a node either
 * opens a payment screen for a leaf provider or, off smartphones, expands or collapses a folder.
 * Selection comes from a button off smartphones, a Select menu item on smartphones, or Enter in
 * the tree.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MW.Core;
using OpenNETCF.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace MW.Controls
{
	public class mwAntivirus : AutoScrollPanel, IScreenable
	{
		private Button button;
		Label lheader = new Label();
		/// <summary>
		/// Used only inside the constructor to measure label text, and disposed there once both
		/// labels are sized.
		/// </summary>
		System.Drawing.Graphics graph;

		Label lextra = new Label();
		string providerID;
		TreeView tree = new TreeView();
		/// <summary>
		/// Reused as a scratch variable by PopulateNode for each node it creates.
		/// </summary>
		TreeNode tn = new TreeNode();
		ImageList images = new ImageList();

		public mwAntivirus(string providerID, string headerText, string extraText)
		{
			this.providerID = providerID;
			
			this.Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);			
			graph = this.CreateGraphics();

			
			lheader.TextAlign = ContentAlignment.TopCenter; 
			lheader.Text = headerText;
			lheader.Parent = this;
			lheader.Height = 20;

			// The wrapped line count is estimated as ceil(text width / (panel width - 6)), and
			// each line gets 23 px (20 + 3). For 500 px of text on a 240 px panel, 500 / 234
			// rounds up to 3, giving 69 px. Empty text gives 0 lines and height 0.
			SizeF size = graph.MeasureString(lheader.Text, lheader.Font);
			int multiplier = (int)System.Math.Ceiling(size.Width / (this.Width - 6));
			lheader.Height = lheader.Height * multiplier + 3 * multiplier;

			this.Add(lheader);

			Bitmap bprovider = new Bitmap(MW.Core.Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.provider.gif")); 
			Bitmap bfolder = new Bitmap(MW.Core.Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.folder.gif")); 

			//tree
			images.Images.Add(bprovider);
			// Add order fixes the image indices that PopulateNode uses: 0 is the provider icon, 1
			// is the folder icon.
			images.Images.Add(bfolder);
			tree.Height = 80;
			tree.ImageList = images;
			tree.ImageList.ImageSize = new Size(bfolder.Width, bfolder.Height);		
			tree.KeyPress += new KeyPressEventHandler(tree_KeyPress);
			this.Add(tree);

			if(MW.Core.Device.Platform != MW.Core.Device.PlatformType.Smartphone)
			{
				button = new Button();
				button.Text = "Выбрать";
				button.Width = 80;
				button.Parent = this;
				button.Click += new EventHandler(OnSelect);
				this.Add(button);
			}

			lextra.TextAlign = ContentAlignment.TopLeft; 
			lextra.Parent = this;
			lextra.Text = extraText;
			lextra.Height = 20;
			size  = graph.MeasureString(lextra.Text, lextra.Font);
			multiplier  = (int)System.Math.Ceiling(size.Width / (this.Width - 6));
			lextra.Height = lextra.Height * multiplier + 3 * multiplier;
			graph.Dispose();

			this.Add(lextra);


			// Passing null starts from the constructor's providerID and fills every level before
			// the screen is shown.
			PopulateNode(null);
		}
		
		private void OnSelect(object sender, EventArgs e)
		{
			ShowPay(tree.SelectedNode);
		}
		
		public void ShowPay(TreeNode node)
		{
			if(node != null)
			{
				// The node's Tag must be a Provider, as set in PopulateNode. Leaves open a new
				// payment, while folders only toggle off smartphones.
				if(((Provider)node.Tag).isDir == false)
				{
					ScreenManager.GoForward(new mwPayPaymentView(new Payment((Provider)node.Tag)));
				}

				else
				{
					if(MW.Core.Device.Platform != MW.Core.Device.PlatformType.Smartphone)
					{
						node.Toggle();
					}
				}
			}

		}


		public void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}


		private void PopulateNode(TreeNode node)
		{
			// The ID goes through int.Parse and back to a string, so a non-numeric ID throws, and
			// a value like "07" is looked up as "7".
			int parentID = (node == null)? int.Parse(providerID) : int.Parse(((Provider)node.Tag).ID);

			ProviderTree.ProviderTreeCollection providers = Global.ProviderTree.SelectParent(parentID.ToString());

			foreach(Provider provider in providers)
			{
				tn = new TreeNode(provider.Name);
				tn.Tag = provider;
				
				if(provider.IsDir)
				{
					tn.ImageIndex = 1;
					tn.SelectedImageIndex = 1;
				}
				else 
				{
					tn.ImageIndex = 0;
					tn.SelectedImageIndex = 0;
				}

				if(node != null) node.Nodes.Add(tn);
				else tree.Nodes.Add(tn);

				// Recurses depth-first, so each provider's children are added before its next
				// sibling.
				PopulateNode(tn);
			}
		}


		private void tree_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter inside the tree acts as Select.
			if(e.KeyChar == '\r')
			{
				OnSelect(sender, e);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress (e);
			// Enter on the panel moves focus into the tree and scrolls it into view.
			if(e.KeyChar == '\r')
			{
				tree.Focus();
				EnsureVisible(tree);
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			
			if(MW.Core.Device.Platform != MW.Core.Device.PlatformType.Smartphone)
			{
				tree.Focus();
			}

			ScrollToTop();
		}

		//smartphone handlers

		private void miSelect_Click(object sender, EventArgs e)
		{
			// The first press only focuses and reveals the tree; a press while the tree has focus
			// selects the node.
			if(!tree.Focused)
			{
				tree.Focus();
				EnsureVisible(tree);
			}
			else
			{
				this.OnSelect(sender,e);		
			}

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
			miBack.Click += new EventHandler(this.OnBack);
			mm.MenuItems.Add(miBack);					

			if(MW.Core.Device.Platform == MW.Core.Device.PlatformType.Smartphone)
			{
				MenuItem miSelect = new MenuItem();
				miSelect.Text = "Выбрать"; 
				miSelect.Click +=new EventHandler(this.miSelect_Click);				
				mm.MenuItems.Add(miSelect);					
			}

			return mm;
		}

	}
}
