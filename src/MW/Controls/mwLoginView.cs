/*
 * Lets the user enter or edit the phone number, password, confirmation code and an optional PIN,
 * prefilled from the given user. The menu offers Cancel plus either confirmation, when the user is
 * waiting for registration, or apply otherwise; both paths run CheckFields, copy the fields into
 * the user, save it and return home. Apply also marks the user registered with automatic password
 * encryption, while confirmation turns that encryption off and then calls AcceptRegistration. On
 * MobileWindows the view shrinks and grows with the soft input panel.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace MW.Controls
{
    public class mwLoginView : AutoScrollPanel, IScreenable
    {
        #region private variables

        MW.Core.User user;

        MaskedEdit tbLogin;
        PasswordTextBox tbPassword;
        TextBox tbSerial;
        CheckBox cbUsePin;
        Label lPin;
        PasswordTextBox tbPin;
        Label lPinSubmit;
        PasswordTextBox tbPinSubmit;
        
        InputPanel sip;
        /// <summary>
        /// Makes the encoding warning in OnPasswordTextChanged appear at most once per view
        /// instance.
        /// </summary>
        bool warned = false;
        #endregion

        #region constructor/destructor
        public mwLoginView(MW.Core.User user)
        {
            this.user = user;
            InitControl();
        }
        #endregion

        #region common methods

        private void InitControl()
        {
            Bounds = new System.Drawing.Rectangle(0, 0,
                ScreenManager.MainForm.Width,
                ScreenManager.MainForm.Height);

            Label label = new Label();
            label.Text = "Номер телефона:";
            label.Font = MW.Core.Global.DefFontB;
            this.Add(label);

            tbLogin = new MaskedEdit();
            // Mask of three bracketed digits followed by groups of three, two and two;
            // tbLogin.Value is what CheckFields and both save paths read.
            tbLogin.SetInputMaskFromRegex(@"(\d{3})\d{3}-\d{2}-\d{2}", 10);
            tbLogin.Value = user.Login;
            tbLogin.Font = MW.Core.Global.DefFont;
            this.Add(tbLogin);

            label = new Label();
            label.Text = "Пароль:";
            label.Font = MW.Core.Global.DefFontB;
            this.Add(label);

            tbPassword = new PasswordTextBox();
            tbPassword.PasswordMessage = "<Зашифрован>";
            tbPassword.Text = user.Password;
            tbPassword.Font = MW.Core.Global.DefFont;
            tbPassword.TextChanged += new EventHandler(OnPasswordTextChanged);
            MW.Core.Device.SetInputMode(tbPassword, MW.Core.Device.InputMode.Text);
            this.Add(tbPassword);

            label = new Label();
            label.Text = "Код подтверждения:";
            label.Font = MW.Core.Global.DefFontB;
            this.Add(label);

            tbSerial = new TextBox();
            tbSerial.Text = user.Serial;
            tbSerial.Font = MW.Core.Global.DefFont;
            MW.Core.Device.SetInputMode(tbSerial, MW.Core.Device.InputMode.Numbers);
            this.Add(tbSerial);

            cbUsePin = new CheckBox();
            cbUsePin.ThreeState = false;
            cbUsePin.Text = "Использовать PIN";
            cbUsePin.Font = MW.Core.Global.DefFont;
            cbUsePin.CheckStateChanged += new EventHandler(OnUsePinCheckStateChanged);
            // The handler is attached before Checked is set, so loading UsePIN may call
            // CheckPinState while lPin and the PIN boxes are still null; its catch absorbs that,
            // and the call after all controls exist applies the real state.
            cbUsePin.Checked = user.UsePIN;
            this.Add(cbUsePin);

            lPin = new Label();
            lPin.Text = "PIN:";
            lPin.Font = MW.Core.Global.DefFontB;
            this.Add(lPin);

            tbPin = new PasswordTextBox();
            tbPin.Font = MW.Core.Global.DefFont;
            // The PIN boxes are prefilled with the stored PIN only when it is in use; otherwise
            // they start empty.
            if (user.UsePIN)
            {
                tbPin.PasswordMessage = "<Зашифрован>";
                tbPin.Text = user.PIN;
            }
            MW.Core.Device.SetInputMode(tbPin, MW.Core.Device.InputMode.Numbers);
            this.Add(tbPin);


            lPinSubmit = new Label();
            lPinSubmit.Text = "Подтвердите PIN:";
            lPinSubmit.Font = MW.Core.Global.DefFontB;
            this.Add(lPinSubmit);

            tbPinSubmit = new PasswordTextBox();
            if (user.UsePIN)
            {
                tbPinSubmit.PasswordMessage = "<Зашифрован>";
                tbPinSubmit.Text = user.PIN;
            }
            tbPinSubmit.Font = MW.Core.Global.DefFont;
            MW.Core.Device.SetInputMode(tbPinSubmit, MW.Core.Device.InputMode.Numbers);
            this.Add(tbPinSubmit);

            CheckPinState();

            // The panel and its handler exist only on MobileWindows, so sip stays null elsewhere
            // and OnSIPEnabledChanged never runs there.
            if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.MobileWindows)
            {
                sip = new InputPanel();
                sip.EnabledChanged += new EventHandler(OnSIPEnabledChanged);
            }
        }

        #endregion

        #region implementation
        private void OnPasswordTextChanged(object sender, EventArgs e)
        {
            // Warns only when passwords are to be auto-encrypted and the 1251 encoding is
            // unavailable; afterwards focus is put back on the current screen's control.
            if (user.AutoCryptPass && !MW.Core.Global.Encoding1251using && !warned)
            {
                ScreenManager.ShowMessageBox("Модель Вашего устройства не поддерживает русские буквы, пожалуйста, вводите пароль используя латинские символы", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                warned = true;
                ScreenManager.GetCurrentScreenItem().GetControl().Focus();
            }
        }

        private void OnUsePinCheckStateChanged(object sender, EventArgs e)
        {
            CheckPinState();
        }

        /// <summary>
        /// Enables or disables the PIN label and both PIN boxes together to match the check box;
        /// any exception is ignored.
        /// </summary>
        private void CheckPinState()
        {
            try
            {
                if (!cbUsePin.Checked)
                {
                    lPin.Enabled = false;
                    tbPin.Enabled = false;
                    lPinSubmit.Enabled = false;
                    tbPinSubmit.Enabled = false;
                }
                else
                {
                    lPin.Enabled = true;
                    tbPin.Enabled = true;
                    lPinSubmit.Enabled = true;
                    tbPinSubmit.Enabled = true;
                }
            }
            catch {}
        }
        #endregion
        #region general methods
        /// <summary>
        /// Password and PIN are overwritten only when their boxes report a change, so prefilled
        /// text is not written back; with PIN off, the user's old PIN value is left untouched.
        /// </summary>
        private void OnApply(object sender, EventArgs e)
        {
            if (!CheckFields()) return;
            user.Login = tbLogin.Value;
            user.AutoCryptPass = true;
            if (tbPassword.PasswordChanged)
            {
                user.Password = tbPassword.Text;
            }
            user.Serial = tbSerial.Text;
            user.UsePIN = cbUsePin.Checked;
            if (cbUsePin.Checked && tbPin.PasswordChanged)
            {
                user.PIN = tbPin.Text;
            }
            // Apply always leaves the user in the registered state before saving.
            user.UserState = MW.Core.UserState.Registered;
            user.Save();
            ScreenManager.GoHome();
        }

        /// <summary>
        /// Same copy as OnApply, but the password is marked not auto-encrypted, the user state is
        /// not changed here, and AcceptRegistration(false) runs after saving and going home.
        /// </summary>
        private void OnAcceptRegistration(object sender, EventArgs e)
        {
            if (!CheckFields()) return;
            user.Login = tbLogin.Value;
            user.AutoCryptPass = false;
            if (tbPassword.PasswordChanged)
            {
                user.Password = tbPassword.Text;
            }
            user.Serial = tbSerial.Text;
            user.UsePIN = cbUsePin.Checked;
            if (cbUsePin.Checked && tbPin.PasswordChanged)
            {
                user.PIN = tbPin.Text;
            }
            user.Save();
            ScreenManager.GoHome();
            user.AcceptRegistration(false);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a warning,
        /// focuses the offending box and returns false: phone, password, code, then, only with PIN
        /// on, both PIN boxes filled and equal. A mismatch clears both PIN boxes. A number starting
        /// with 495, such as 4951234567, is cleared and a red warning screen is pushed instead of
        /// saving.
        /// </summary>
        private bool CheckFields()
        {
            if (tbLogin.Value == "")
            {
                ScreenManager.ShowMessageBox("Введите номер телефона", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                tbLogin.Focus();
                return false;
            }

            if (tbPassword.Text == "")
            {
                ScreenManager.ShowMessageBox("Введите пароль", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                tbPassword.Focus();
                return false;
            }

            if (tbSerial.Text == "")
            {
                ScreenManager.ShowMessageBox("Введите код подтверждения", "",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                tbSerial.Focus();
                return false;
            }

            if (cbUsePin.Checked)
            {
                if (tbPin.Text == "" || tbPinSubmit.Text == "")
                {
                    ScreenManager.ShowMessageBox("Не введён PIN", "",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    tbPin.Focus();
                    return false;
                }
            }

            if (cbUsePin.Checked && tbPin.Text != tbPinSubmit.Text)
            {
                ScreenManager.ShowMessageBox("Введённые PIN не совпадают", "",
                MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                tbPinSubmit.Text = "";
                tbPin.Text = "";
                tbPin.Focus();
                return false;
            }

            if (tbLogin.Value.StartsWith("495"))
            {
                tbLogin.Value = "";
                ScreenManager.GoForward(new mwTextScreen(
                    MW.Core.Global.warn495msg,
                    MW.Core.Global.DefFontB,
                    System.Drawing.Color.Red));
                return false;
            }
            return true;
        }

        private void OnBack(object sender, EventArgs e)
        {
            ScreenManager.GoHome(); // Cancel
        } 
        #endregion

        #region events handling

        #region SIP handling
        /// <summary>
        /// Opening the panel takes its height from the view, so a 260-pixel view with an 80-pixel
        /// panel becomes 180; closing adds it back. Items and scroll bars are then recomputed for
        /// the new height.
        /// </summary>
        private void OnSIPEnabledChanged(object sender, EventArgs e)
        {
            if (sip.Enabled)
            {
                Height = Height - sip.Bounds.Height;
            }
            else
            {
                Height = Height + sip.Bounds.Height;
            }

            ForceUpdateItems();
            CheckScrollBars();
        }
        #endregion
        #region protected methods

        /// <summary>
        /// Focus arriving on the view goes straight to the phone field.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus (e);
            tbLogin.Focus();
        }
        #endregion
        #endregion


        #region IScreenable Members

        public Control GetControl()
        {
            return this;
        }

        /// <summary>
        /// The first item cancels without saving; the second depends on the user state at the
        /// moment the menu is built.
        /// </summary>
        public MainMenu InitMainMenu()
        {
            MainMenu mainMenu = new MainMenu();
            // Back
            MenuItem mi = new MenuItem();
            mi.Text = "Отменть";
            mi.Click += new EventHandler(OnBack);
            mainMenu.MenuItems.Add(mi);

            if (user.UserState == MW.Core.UserState.WaitingRegistration)
            {
                mi = new MenuItem();
                mi.Text = "Подтвердить";
                mi.Click += new EventHandler(OnAcceptRegistration);
                mainMenu.MenuItems.Add(mi);
            }
            else
            {
                mi = new MenuItem();
                mi.Text = "Применить";
                mi.Click += new EventHandler(OnApply);
                mainMenu.MenuItems.Add(mi);
            }
            return mainMenu;
        }
        #endregion
    }
}
