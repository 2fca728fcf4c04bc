/*
 * Three screen-sized controls: a question screen with Yes/No menu items, a message screen with a
 * Back item, and a panel that keeps itself sized to its parent's client area minus an inset. The
 * two screens implement IScreenable: GetControl returns the control itself and InitMainMenu builds
 * the menu whose handlers call ScreenManager or Global. Both screens take their size from
 * ScreenManager.MainForm when constructed, so that form must exist first, and they do not follow
 * later resizes. AutoResizePanel moves its Resize subscription to each new parent and recomputes
 * its Bounds while ResizeToParent is true.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MW.Core;

namespace MW.Controls
{
    /// <summary>
    /// Yes calls Global.UpdateApplication(true); No leaves the prompt for a screen picked from the
    /// current user's state.
    /// </summary>
    public class mwUpdateAskerView : Control, IScreenable
    {
        private string askText = "\n\nВаш телефон поддерживает работу с сенсорным экраном, желаете загрузить " +
                                 "более подходящую версию программы?";
        private Label lbl=new Label();
        
        public mwUpdateAskerView()
            :base()
        {
            Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
            InitControl();
        }

        public void InitControl()
        {
            lbl.Text = askText;
            // The label takes the view's size at this moment, which the constructor has just set
            // to the main form's size.
            lbl.Width = Width;
            lbl.Height = Height;
            lbl.TextAlign = ContentAlignment.TopCenter;
            Controls.Add(lbl);
        }

        void miYes_Click(object sender, EventArgs e)
        {
            Global.UpdateApplication(true);
        }

        void miNo_Click(object sender, EventArgs e)
        {
            // Not registered goes to the welcome view, registered goes to PIN entry only when
            // UsePIN is set and otherwise home, waiting registration goes to login with the
            // current user, and any other state goes home.
            switch(Global.User.UserState)
            {
                case UserState.NotRegistered: ScreenManager.GoForward(new mwWelcomeView());
                    break;
                case UserState.Registered:
                    if(Global.User.UsePIN)
                        ScreenManager.GoForward(new FInputPIN());
                    else
                        ScreenManager.GoHome();
                    break;
                case UserState.WaitingRegistration:
                    ScreenManager.GoForward(new mwLoginView(Global.User));
                    break;
                default: ScreenManager.GoHome();
                    break;
            }
        }

        #region IScreenable Members
        public Control GetControl()
        {
            return this;
        }

        /// <summary>
        /// Each call makes a new menu with new handlers; No is added before Yes, so No is the first
        /// item in MenuItems.
        /// </summary>
        public MainMenu InitMainMenu()
        {
            MainMenu mainMenu = new MainMenu();
            MenuItem miNo = new MenuItem();
            miNo.Text = "Нет";
            miNo.Click+=new EventHandler(miNo_Click);
            mainMenu.MenuItems.Add(miNo);
            MenuItem miYes = new MenuItem();
            miYes.Text = "Да";
            miYes.Click += new EventHandler(miYes_Click);
            mainMenu.MenuItems.Add(miYes);
            return mainMenu;
        }

        #endregion
    }

    /// <summary>
    /// Shows one message in the given font and color; Back returns to the previous screen through
    /// ScreenManager.
    /// </summary>
    public class mwTextScreen:Control,IScreenable
    {
        Label label;
        string message;
        Font font;
        Color forecolor;

        public mwTextScreen(string msg, Font font, Color forecolor)
            : base()
        {
            Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
            this.font = font;
            this.forecolor = forecolor;
            message = msg;
            InitLabel();
        }

        public void InitLabel()
        {
            label = new Label();
            label.Text = message;
            label.Font = font;
            label.ForeColor = forecolor;
            // The control's Bounds start at (0,0), so copying them gives the label the control's
            // full client area.
            label.Bounds = Bounds;
            Controls.Add(label);
        }

        void miBack_Click(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }

        #region IScreenable Members

        public MainMenu InitMainMenu()
        {
            MainMenu mainMenu = new MainMenu();
            MenuItem miBack = new MenuItem();
            miBack.Text = "Назад";
            miBack.Click += new EventHandler(miBack_Click);
            mainMenu.MenuItems.Add(miBack);
            return mainMenu;
        }

        public Control GetControl()
        {
            return this;
        }

        #endregion
    }


    // modified panel autoResized  
    public class AutoResizePanel : Control
    {
        /// <summary>
        /// Pixels left free on each of the four edges when sizing to the parent.
        /// </summary>
        private int inset = 0;
        private bool resizeToParent = false;
        private Control resizeParent = null;

        public AutoResizePanel()
            : base()
        {
        }

        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }


        public bool ResizeToParent
        {
            get
            {
                return this.resizeToParent;
            }

            set
            {
                // With a parent present the new setting applies at once; without one, sizing waits
                // until OnParentChanged.
                this.resizeToParent = value;
                if (resizeToParent == true && this.Parent != null)
                {
                    UpdateSize();
                }
            }
        }

        public int Inset
        {
            get
            {
                return this.inset;
            }

            set
            {
                this.inset = value;
                if (resizeToParent == true && this.Parent != null)
                {
                    UpdateSize();
                }
            }
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            // The handler follows the parent: it is taken off the previous one.
            if (this.resizeParent != null)
                this.resizeParent.Resize -= new EventHandler(parent_Resize);
            // Kept because Parent already holds the new value here, so the old parent is known
            // only through this field.
            this.resizeParent = this.Parent;
            if (this.Parent != null)
            {
                this.Parent.Resize += new EventHandler(parent_Resize);
            }
            if (resizeToParent == true && this.Parent != null)
            {
                UpdateSize();
            }
        }

        protected virtual void parent_Resize(Object o, EventArgs e)
        {
            if (resizeToParent == true && this.Parent != null)
            {
                UpdateSize();
            }
        }

        protected virtual void UpdateSize()
        {
            // The checks are repeated so that a direct call, or one from a derived class, changes
            // nothing when there is no parent or the option is off.
            if (this.Parent != null && this.resizeToParent)
            {
                Rectangle r;
                Size size = Parent.ClientSize;
                // Inset << 1 is twice the inset, once for each side; a 240x320 client area with
                // inset 5 gives Bounds (5, 5, 230, 310).
                r = new Rectangle(Inset, Inset, size.Width - (Inset << 1), size.Height - (Inset << 1));
                this.Bounds = r;
            }
        }
    }
}
