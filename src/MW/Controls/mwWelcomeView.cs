/*
 * First-run screen that asks whether the user already has a registered wallet. Yes pushes the
 * login view and No the registration view, both for the global user object.
 */
using System;
using System.Windows.Forms;

namespace MW.Controls
{
    public class mwWelcomeView : Control, IScreenable
    {
        public mwWelcomeView()
        {
            // Fills the main form; both labels span its full width with centered text.
            Bounds = new System.Drawing.Rectangle(0, 0,
                ScreenManager.MainForm.Width,
                ScreenManager.MainForm.Height);

            Label lblWelcome = new Label();
            lblWelcome.Location = new System.Drawing.Point(0, 20);
            lblWelcome.Width = Width;
            lblWelcome.Text = "Добро пожаловать!";
            lblWelcome.Font = MW.Core.Global.DefFontB;

            lblWelcome.ForeColor = System.Drawing.Color.RoyalBlue;
            lblWelcome.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            Controls.Add(lblWelcome);

            Label lblQuestion = new Label();
            // Stacked 10 pixels below the welcome label; the fixed 100-pixel height leaves room
            // for the two-line question.
            lblQuestion.Location = new System.Drawing.Point(0, lblWelcome.Bottom + 10);
            lblQuestion.Width = Width;
            lblQuestion.Font = MW.Core.Global.DefFontB;

            lblQuestion.Text = "Есть ли у Вас уже зарегистрированный\n \"Мобильный Кошелёк\"?";
            lblQuestion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            lblQuestion.Height = 100;
            Controls.Add(lblQuestion);
        }
        #region common methods

        private void miNo_Click(object sender, EventArgs e)
        {
            ScreenManager.GoForward(new mwRegistrationView(MW.Core.Global.User));
        }

        private void miYes_Click(object sender, EventArgs e)
        {
            ScreenManager.GoForward(new mwLoginView(MW.Core.Global.User));
        }
        #endregion

        #region IScreenable Members
        public Control GetControl()
        {
            return this;
        }

        /// <summary>
        /// Yes is the first menu item and No the second; the screen has no other input.
        /// </summary>
        public MainMenu InitMainMenu()
        {
            MainMenu mainMenu = new MainMenu();

            // Yes
            MenuItem mi = new MenuItem();
            mi.Text = "Да";
            mi.Click += new EventHandler(miYes_Click);
            mainMenu.MenuItems.Add(mi);

            // No
            mi = new MenuItem();
            mi.Text = "Нет";
            mi.Click += new EventHandler(miNo_Click);
            mainMenu.MenuItems.Add(mi);

            return mainMenu;
        }

        #endregion
    }
}
