/*
 * Shows the provider catalogue as a full-screen tree and opens a payment screen for the chosen
 * provider. InitControl loads the whole tree at once through the recursive PopulateNode, which
 * asks Global.ProviderTree for the children of each provider ID, starting from "0". Flags shared
 * by the key, selection and focus handlers decide which AfterSelect events count as a choice: the
 * startup selection and arrow-key moves are ignored, and Enter opens the node through KeyPress.
 * SelectNode then opens a payment view for a provider or toggles a folder, while the focus
 * handlers keep focus on the tree on smartphones.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MW.Core;


namespace MW.Controls
{
  /// <summary>
  ///	Список доступных провайдеров
  /// </summary>
  public class mwProvidersView : Control, IScreenable
  {
    #region Members

    private TreeView		tree;
    private ImageList		images;

    		
    /// <summary>
    /// Makes the first AfterSelect be ignored; that event clears it, or InitControl clears it at
    /// once on non-smartphone platforms.
    /// </summary>
    private bool  isOnStartup = true;
    /// <summary>
    /// Set by arrow keys in OnTreeKeyDown so the selection change they cause is not taken as a
    /// choice.
    /// </summary>
    private bool  isUpDown = false;
    /// <summary>
    /// Set when Enter goes down; the following KeyPress consumes it and opens the selected node.
    /// </summary>
    private bool  EnterPressed = false;
    /// <summary>
    /// Set when AfterSelect has opened a node; OnTreeGotFocus resets it and moves focus away from
    /// the tree's normal handling.
    /// </summary>
    private bool isSelected = false;
    private bool isToggled = false;
    private bool isRealNewSelected = false;
    private bool itemselected = false;
    #endregion

    #region Static

    /// <summary>
    /// When set, OnGotFocus passes focus on to this screen's control.
    /// </summary>
    public static IScreenable si;
  
    #endregion

    #region Creation

    /// <summary>
    /// Create new view
    /// </summary>
    public mwProvidersView()
    {
      InitControl();
    }

    #endregion
    private void InitControl()
    {
      //События
      this.Bounds = new Rectangle( 0,0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height
        );
      GotFocus += new EventHandler(OnGotFocus);
      LostFocus += new EventHandler(OnLostFocus);
      
      //Tree-control
      this.tree = new TreeView();
      this.tree.Bounds = new Rectangle( 0,0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height
        );
      this.tree.KeyDown += new KeyEventHandler(this.OnTreeKeyDown);
      this.tree.KeyPress += new KeyPressEventHandler(this.OnTreeKeyPress);
      tree.AfterSelect += new TreeViewEventHandler(this.OnTreeAfterSelect);
      tree.GotFocus += new EventHandler(this.OnTreeGotFocus);
      images = new System.Windows.Forms.ImageList();
      // Icon order matters: PopulateNode uses index 0 for folders and 1 for providers.
      images.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.folder.gif")));
      images.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Sys.provider.gif")));
      tree.ImageList = images; 
      Controls.Add(this.tree);
      
      //Загрузка провайдеров
      PopulateNode(null);
      this.tree.Focus();

      // On smartphones isOnStartup stays true, so the first AfterSelect is ignored; elsewhere it
      // is cleared here.
      if(Device.Platform == Device.PlatformType.Smartphone)
      {
        try
        {
          tree.SelectedNode = null;
          if(Device.Platform == Device.PlatformType.Smartphone)
            this.tree.Focus();
        }catch{}
      }
      else
      {
        try
        {
          this.isOnStartup = false;
          tree.SelectedNode = null;
        }catch {}
      }
    }
    /// <summary>
    /// Рекурсивная функция, отображающая дерево провайдеров
    /// Если node=null, отображаем первый уровень
    /// </summary>	
    private void PopulateNode(TreeNode node)
    {		
      int	 parentID;
    
      try
      {
    	// Top-level providers have parent "0". A provider ID that does not parse as an integer is
    	// logged, and the node gets no children.
    	parentID = (node==null)?0:(int.Parse(((Provider)node.Tag).ID));
      }
      catch(Exception ex)
      {
        Global.Log(this,ex,"Ошибка в структуре XML списка провайдеров");
    	return;
      }

      // Each provider whose parent is parentID becomes a child; a folder with ID "12" is queried
      // as SelectParent("12").
      foreach( Provider provider in Global.ProviderTree.SelectParent(parentID.ToString()))
      {	
	    TreeNode child = new TreeNode(provider.Name);
	    child.Tag = provider;
	    if(provider.IsDir)
	    {
	      child.ImageIndex = 0;
	      child.SelectedImageIndex = 0;
	    }
	    else
	    {
	      child.ImageIndex = 1;
	      child.SelectedImageIndex = 1;
	    }
        
        if(node!=null)
          node.Nodes.Add(child);
        else
          tree.Nodes.Add(child);
        
        // Recursion runs right after the child is attached, depth-first, so every level is loaded
        // at startup rather than on expand.
        PopulateNode(child);
      }
    }

  #region Обработка событий

  private void OnShowFavorites(object sender, EventArgs e)
  {
	ScreenManager.GoForward(new mwAddressBookView());
  }

  private void OnBack(object sender, EventArgs e)
  {
	ScreenManager.GoBack();
  }
    /// <summary>
    /// An empty selection does nothing and exceptions are swallowed.
    /// </summary>
    private void OnSelect(object sender, System.EventArgs e)
    {
        try
        {
            if(this.tree.SelectedNode != null)
            {                
                SelectNode(this.tree.SelectedNode);
            }
        }
        catch{}
    }

    private void SelectNode(TreeNode node)
    {
      try
      {
		      // A non-folder provider opens a new payment for it; a folder is toggled off
		      // smartphones through the tree's SelectedNode rather than the node passed in.
		      // Failures are logged.
		      if(!((Provider)node.Tag).IsDir)
		      {
              this.isToggled = false;
              this.isRealNewSelected = true;
					ScreenManager.GoForward(new mwPayPaymentView(new Payment((Provider)node.Tag)));
          }
          else
          {
            if(Device.Platform != Device.PlatformType.Smartphone)
              tree.SelectedNode.Toggle();
            this.isToggled = true;
          }
      }
      catch(Exception exc)
      {
        Global.Log(this,exc,"Ошибка при выборе провайдера");
      }
    }
#endregion
  /// <summary>
  /// Off smartphones the startup flag is dropped; while it is still set the selection is cleared,
  /// and on smartphones focus returns to the tree.
  /// </summary>
  private void OnMainFormGotFocus(object sender, EventArgs e)
  {
    try
    {
        if(Device.Platform != Device.PlatformType.Smartphone)
        {
          this.isOnStartup = false;
        }
        if(isOnStartup)
            tree.SelectedNode = null;
        if(Device.Platform == Device.PlatformType.Smartphone)
          this.tree.Focus();
    }
    catch{}

  }
  private void OnGotFocus(object sender, EventArgs e)
  {
    // Clearing the selection off smartphones means picking the same node later is a change again
    // and raises AfterSelect.
    if(Device.Platform == Device.PlatformType.Smartphone)
      this.tree.Focus();
    else
      this.tree.SelectedNode = null;
    if(si != null)
    {
        try
        {
            si.GetControl().Focus();
        }catch{}
    }
      
  }

  private void OnLostFocus(object sender, EventArgs e)
  {
    if(Device.Platform == Device.PlatformType.Smartphone)
      this.tree.Focus();
    else
    {
      this.tree.SelectedNode = null;
    }
  }

  private void OnTreeGotFocus(object sender, EventArgs e)
  {
      try
      {
        if(!this.isSelected)        
        {
            // A normal focus resets the key flags; on smartphones the tree is brought to the
            // front, redrawn and focused.
            this.isUpDown = false;
            this.EnterPressed = false;

          if(Device.Platform == Device.PlatformType.Smartphone)
          {                
              tree.BringToFront();
              tree.Refresh();
              tree.Show();
              
              if(!tree.Focused)
                tree.Focus();
          }
        }
        else
        {
            // After a node was opened, the flag is consumed and focus goes to the tree on
            // smartphones, to this control elsewhere.
            this.isSelected = false;
          if(Device.Platform == Device.PlatformType.Smartphone)
            this.tree.Focus();
          else
            this.Focus();
        }
      }
      catch {}
  }

  private void OnTreeAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
  {
    // Counts as a choice only outside startup, not after an arrow key and while the tree lacks
    // focus. Otherwise both flags are cleared: pressing Down sets isUpDown, and the selection it
    // causes is ignored and resets it.
    if(!isOnStartup && !isUpDown && !tree.Focused)
    {
        this.isSelected = true;
        SelectNode(e.Node);
    }
    else
    {
      isOnStartup = false;
      isUpDown = false;
      if(Device.Platform != Device.PlatformType.Smartphone)
        this.Focus();
    }
  }

  private void OnTreeKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
  {
    // EnterPressed is set by KeyDown; the key press of that Enter opens the selected node once.
    if(EnterPressed)
    { 
      EnterPressed = false;
      SelectNode(tree.SelectedNode);
    }
  }


  private void OnTreeKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
  {
    // Any other key clears isUpDown, so only the latest key decides whether the next AfterSelect
    // is ignored.
    if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ||
      e.KeyCode == Keys.Left || e.KeyCode == Keys.Right )
    {
       isUpDown = true;
    }
    else
        isUpDown = false;
    if(e.KeyCode == Keys.Enter)
      EnterPressed = true;
  }
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
        base.OnPaint (e);
        // Keeps the tree the size of the main form on every paint.
        tree.Width = ScreenManager.MainForm.Width;
        tree.Height = ScreenManager.MainForm.Height;
    }
  #region IScreenable interface implementation	

    public Control GetControl()
    {
	    return this;
    }

    /// <summary>
    /// Builds a new menu on each call: Back first, then Favorites.
    /// </summary>
    public MainMenu InitMainMenu()
    {
	    MainMenu mm = new MainMenu();
	    MenuItem mi;

	    mi = new MenuItem();
	    mi.Text = "Назад";
	    mi.Click+=new EventHandler(OnBack);
	    mm.MenuItems.Add(mi);

        mi = new MenuItem();
        mi.Text = "Избранные";
        mi.Click+=new EventHandler(OnShowFavorites);
        mm.MenuItems.Add(mi);
	    
	    return mm;
    }

    #endregion

  }

}
