using System;
using System.Windows.Forms;

namespace MW.Controls
{
    /// <summary>
    /// First-run prompt: Yes opens login for an existing wallet, No opens registration. Both use
    /// the shared global user.
    /// </summary>
    public class mwWelcomeView : Control, IScreenable
    {
        public mwWelcomeView()
        {
            Bounds = new System.Drawing.Rectangle(0, 0,
                ScreenManager.MainForm.Width,
                ScreenManager.MainForm.Height);

            Label label1 = new Label();
            label1.Location = new System.Drawing.Point(0, 20);
            label1.Width = Width;
            label1.Text = "Добро пожаловать!";
            label1.Font = MW.Core.Global.DefFontB;

            label1.ForeColor = System.Drawing.Color.RoyalBlue;
            label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            Controls.Add(label1);

            Label label = new Label();
            label.Location = new System.Drawing.Point(0, label1.Bottom + 10);
            label.Width = Width;
            label.Font = MW.Core.Global.DefFontB;

            label.Text = "Есть ли у Вас уже зарегистрированный\n \"Мобильный Кошелёк\"?";
            label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // Fixed height so the two-line question, with its explicit line break, is not clipped.
            label.Height = 100;
            Controls.Add(label);
        }
        #region common methods

        private void miNo_Click(object sender, EventArgs e)
        {
            // Both paths push onto the screen stack, so Back on the next screen returns here.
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
