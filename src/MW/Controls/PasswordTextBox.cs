using System.Drawing;
using System.Windows.Forms;


namespace MW.Controls
{
    /// <summary>
    /// Shows a hint message in place of a stored password. The first typed character clears the
    /// hint and switches to masked entry, so the stored value is never shown.
    /// </summary>
    public class PasswordTextBox : TextBox
    {

        private bool useMsg = true;
        private bool pwEditModeChanged = false;
        private bool pwIsFirstChar = true;
        private string pwdMsg = "";

        public PasswordTextBox()
        {
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Spaces are swallowed and never reach the text.
            if (e.KeyChar == ' ')
            {
                e.Handled = true;
                return;
            }

            // Backspace and the paste key (Ctrl+V) edit the field as a printable key does.
            if ((char.IsControl(e.KeyChar) == false || e.KeyChar == '\b' || e.KeyChar == (char)22) && useMsg == true)
            {
                //мы в режиме редактирования
                pwEditModeChanged = true;

                // Only the first such key clears the field, which removes the hint text put there
                // by the Text setter.
                if (pwIsFirstChar == true)
                {
                    this.Text = "";
                    pwIsFirstChar = false;

                }

                this.BackColor = SystemColors.Window;
                this.PasswordChar = '*';

            }

            base.OnKeyPress(e);
        }


        /// <summary>
        /// While a message is in use, any non-empty value is replaced by the message on a
        /// highlighted background. Only an empty value is stored as given.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;

            }
            set
            {
                // This check also runs when OnKeyPress clears the field, so the empty string there
                // is stored as is.
                if (useMsg == true && value != string.Empty)
                {
                    base.Text = pwdMsg;
                    this.BackColor = SystemColors.Info;
                    // The hint stands for the stored value again: unmasked, untouched.
                    this.PasswordChar = '\0';
                    pwIsFirstChar = true;
                    pwEditModeChanged = false;

                }
                else
                {
                    base.Text = value;

                }
            }
        }

        public string PasswordMessage
        {
            get { return pwdMsg; }
            // A non-empty message turns hint mode on. Setting an empty message does not turn it
            // off.
            set
            {
                pwdMsg = value;
                if (value != "")
                {
                    useMsg = true;

                }
            }
        }

        /// <summary>
        /// True once the user has typed a printable character, so callers can tell an edited
        /// password from an untouched one.
        /// </summary>
        public bool PasswordChanged
        {
            get { return pwEditModeChanged; }
        }





    }
}
