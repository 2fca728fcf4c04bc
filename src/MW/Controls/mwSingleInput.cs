/*
 * A reusable one-field prompt screen: a blue title above a text box whose input mode the caller
 * chooses. Callers subscribe to Finish or Cancel and read Value; the accept item pops the screen
 * and raises Finish only for non-empty text, and the cancel item pops it and raises Cancel.
 */
using System;
using System.Windows.Forms;

namespace MW.Controls
{
    public class mwSingleInput : Control, IScreenable
    {
        string title;
        Label label;
        TextBox tbInput;

        EventHandler finishHandler;
        EventHandler cancelHandler;
        MW.Core.Device.InputMode inputmode;

        #region public properties
        /// <summary>
        /// Explicit accessors keep subscribers in private delegates so OnBack and OnAccept can
        /// raise them.
        /// </summary>
        public event EventHandler Finish
        {
            add { finishHandler += value; }
            remove { finishHandler -= value; }
        }

        public event EventHandler Cancel
        {
            add { cancelHandler += value; }
            remove { cancelHandler -= value; }
        }
        #endregion

        #region constructor/destructor
        public mwSingleInput(string title, MW.Core.Device.InputMode inputmode)
        {
            this.title = title;
            this.inputmode = inputmode;
            InitControl();
        }
        #endregion

        #region common methods
        #region interface methods
        private void InitControl()
        {
            // A fixed 80-pixel-high strip as wide as the main form.
            Bounds = new System.Drawing.Rectangle(0, 0,
                ScreenManager.MainForm.Width,
                80);

            label = new Label();
            // A 10-pixel inset on each side gives width minus 20; the height adds 12 to the new
            // label's default height.
            label.Bounds = new System.Drawing.Rectangle(10, 10,
                ClientRectangle.Width - 20,
                label.Height + 12);
            label.Parent = this;
            label.Text = title;
            label.Font = MW.Core.Global.DefFontB;

            label.ForeColor = System.Drawing.Color.RoyalBlue;
            Controls.Add(label);

            tbInput = new TextBox();
            // Placed 5 pixels under the label, with the same side margins.
            tbInput.Bounds = new System.Drawing.Rectangle(10, label.Bottom + 5,
                ClientRectangle.Width - 20, tbInput.Height);
            tbInput.Parent = this;
            tbInput.Font = MW.Core.Global.DefFont;

            MW.Core.Device.SetInputMode(tbInput, inputmode);
            Controls.Add(tbInput);
        }
        #endregion

        #region public methods
        public string Value
        {
            get
            {
                return tbInput.Text;
            }
            set
            {
                tbInput.Text = value;
            }
        }
        #endregion

        #region private methods

        private void OnBack(object sender, EventArgs e)
        {
            // Pops the screen first, then notifies any subscriber; Cancel carries no value.
            ScreenManager.GoBack();
            if (cancelHandler != null)
            {
                cancelHandler(this, new EventArgs());
            }
        }


        private void OnAccept(object sender, EventArgs e)
        {
            // Empty input is ignored: the screen stays open and Finish is not raised.
            if (Value != "")
            {
                ScreenManager.GoBack();
                if (finishHandler != null)
                {
                    finishHandler(this, new EventArgs());
                }
            }
        }
        #endregion
        #region protected methods
        /// <summary>
        /// Passes focus on to the text box so typing goes straight into it.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            tbInput.Focus();
        }
        #endregion
        #endregion

        #region IScreenable Members

        public Control GetControl()
        {
            return this;
        }

        public MainMenu InitMainMenu()
        {
            MainMenu mainMenu = new MainMenu();
            // Cancel
            MenuItem mi = new MenuItem();
            mi.Text = "Отменить";
            mi.Click += new EventHandler(OnBack);
            mainMenu.MenuItems.Add(mi);

            // Accept
            mi = new MenuItem();
            mi.Text = "Применить";
            mi.Click += new EventHandler(OnAccept);
            mainMenu.MenuItems.Add(mi);

            return mainMenu;
        }
        #endregion
    }
}
