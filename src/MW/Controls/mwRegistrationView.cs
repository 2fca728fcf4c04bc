/*
 * Collects a phone number and password for a new account and starts registration for a User.
 * InitControl stacks the inputs in an AutoScrollPanel: a masked phone field prefilled from the
 * user, two password boxes and an SMS checkbox enabled only when the device can send SMS. The
 * Apply menu item runs CheckValues, copies the inputs into the user and calls Register with the
 * checkbox state, going home only when the user is left waiting for registration; Cancel clears
 * the password and goes home. On Pocket PC the view shrinks while the input panel is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MW.Core;

using Microsoft.WindowsCE.Forms;

namespace MW.Controls
{
  /// <summary>
  /// View представления окна регистрации
  /// </summary>
  public class mwRegistrationView : Control,IScreenable
  {
    private AutoScrollPanel panel;

    private User user;
    private MaskedEdit tbLogin;
    private TextBox tbPass;

    private TextBox tbPassSubmit;
    private CheckBox cbUseSms;

    private InputPanel sip;
  	private Graphics graph;

    #region Creation
	
	/// <summary>
	/// Create registration start
	/// </summary>
	/// <param name="user"></param>
    public mwRegistrationView(User user):base()
    {
      // Keeps the caller's user, whose Login prefills the phone field and which Apply fills in and
      // registers.
      this.user = user;
      InitControl();
    }
	
    /// <summary>
    /// Create registration start
    /// </summary>
    public mwRegistrationView():base()
    {
      // Starts from a new User, so the phone field opens with that user's Login.
      this.user = new User();

      InitControl();
    }
    #endregion

    private void InitControl()
    {
      this.Bounds = new Rectangle( 0,0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height
        );  

      // Measures label text for the panel layout.
      this.graph = this.CreateGraphics();
      panel = new AutoScrollPanel();
      panel.Parent = this;

      panel.Bounds = new Rectangle(0,0,this.ClientRectangle.Width,this.ClientRectangle.Height);
            
      //Описание
      Label lb = new Label();
      lb.Text = "Регистрация";
      lb.Font = Global.DefFontB;
      lb.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            lb.ForeColor = Color.RoyalBlue;
      panel.Add(lb);
      
      //Логин
      Label labelLogin = new Label();
      labelLogin.Text = "Для регистрации нового кошелька введите Ваш номер телефона в федеральном формате:";
      labelLogin.Font = Global.DefFont;
      SizeF sizef = graph.MeasureString(labelLogin.Text,labelLogin.Font);
      // The measured text width is passed to the panel along with the label for its layout.
      panel.Add(labelLogin,(int)sizef.Width);
      // Disposed once the label is measured; graph is not used after this.
      this.graph.Dispose();

      tbLogin = new MaskedEdit();
      // The regex holds ten digit positions grouped 3, 3, 2 and 2.
      tbLogin.SetInputMaskFromRegex("(\\d{3})\\d{3}-\\d{2}-\\d{2}",10);
      tbLogin.Font = Global.DefFont;
      tbLogin.Value = user.Login;
      panel.Add(tbLogin);
      
      Label labelPass = new Label();
      labelPass.Text = "Создайте себе пароль:";
      labelPass.Font = Global.DefFontB;
      panel.Add(labelPass);
      this.tbPass = new TextBox();
      this.tbPass.PasswordChar = '*';
      this.tbPass.Font = Global.DefFont;
      panel.Add(this.tbPass);

      Label labelPassSubmit = new Label();
      labelPassSubmit.Text = "Подтвердите пароль:";
      labelPassSubmit.Font = Global.DefFontB;
      panel.Add(labelPassSubmit);
      this.tbPassSubmit = new TextBox();
      this.tbPassSubmit.PasswordChar = '*';
      this.tbPassSubmit.Font = Global.DefFont;

      panel.Add(this.tbPassSubmit);

      this.cbUseSms = new CheckBox();
            cbUseSms.Text = "Регистрация по SMS";
      cbUseSms.Checked = false;
      cbUseSms.Font = Global.DefFont;
      // On devices that cannot send SMS the box stays unchecked and disabled, so Register then
      // gets false.
      cbUseSms.Enabled = Device.IsSMSSender;
      panel.Add(this.cbUseSms);

      this.Controls.Add(this.panel);
   
      // The input panel exists only on Pocket PC; elsewhere sip stays null and no resize handler
      // is attached.
      if(Device.Platform==Device.PlatformType.PocketPC)
      {
        sip = new InputPanel();
        this.sip.EnabledChanged += new EventHandler(this.OnSIPEnabledChanged);
      }
    }
  private void OnSIPEnabledChanged(object sender, System.EventArgs e)
  {
    // With the panel shown the height loses the panel's height: a 320-pixel form with an 80-pixel
    // panel leaves 240.
    if(sip.Enabled)
    {
      this.Bounds = new Rectangle( 0,0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height-sip.Bounds.Height
        );
    }
    else
    {
      this.Bounds = new Rectangle( 0,0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height
        );
    }
    // The scroll panel takes the same size and re-lays out its items for it.
    panel.Bounds = Bounds;
    panel.ForceUpdateItems();
  }
    #region	Обработка событий
	
	/// <summary>
	/// Попытка зарегистрироваться
	/// </summary>
    private void OnApply(object sender, System.EventArgs e)
    {
      if(!CheckValues()) return;
      user.Login = tbLogin.Value;
      // AutoCryptPass is switched off before Password is assigned, and Login and Password are both
      // set before Register runs.
      user.AutoCryptPass = false;
      user.Password = this.tbPass.Text;
      user.Register(cbUseSms.Checked);
      // Any other resulting state leaves the form open with its inputs.
      if(user.UserState == UserState.WaitingRegistration)
      {
        ScreenManager.GoHome();
      }
    }
	
	/// <summary>
	/// Отмена регистрации
	/// </summary>
	private void OnBack(object sender, System.EventArgs e)
	{
      // The password is cleared while AutoCryptPass is off, and the flag is turned back on before
      // leaving.
      user.AutoCryptPass = false;
      user.Password = "";
      user.AutoCryptPass  = true;
	  ScreenManager.GoHome();
	}
        /// <summary>
        /// Проверяет введённые данные
        /// </summary>
        /// <returns></returns>
        private bool CheckValues()
        {
            // Checks run in this order and stop at the first failure, which shows a message and
            // focuses the field to correct.
            if (tbLogin.Value == "")
            {
                ScreenManager.ShowMessageBox("Введите номер телефона", "",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                tbLogin.Focus();
                return false;
            }
            if (tbPass.Text == "" || tbPassSubmit.Text == "")
            {
                ScreenManager.ShowMessageBox("Введите пароль", "",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                tbPass.Focus();
                return false;
            }
            if (tbPass.Text != tbPassSubmit.Text)
            {
                ScreenManager.ShowMessageBox("Введённые пароли не совпадают","",
                    MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
                // A mismatch or a too-simple password empties both boxes so the pair is typed
                // again.
                tbPass.Text = "";
                tbPassSubmit.Text = "";
                tbPass.Focus();
                return false;   
            }

            // Strength is judged by User.CheckPwdRate on the first password box.
            if (!user.CheckPwdRate(this.tbPass.Text))
            {
                ScreenManager.ShowMessageBox("Введённый Вами пароль слишком прост",
                    "",MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
                tbPass.Text = "";
                tbPassSubmit.Text = "";
                tbPass.Focus();
                return false;              
            }
            
            // A number beginning with "495", such as 4951234567, is rejected with
            // Global.warn495msg and the field is emptied.
            if(tbLogin.Value.StartsWith("495"))
            {
                ScreenManager.ShowMessageBox(Global.warn495msg, "",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                tbLogin.Value = "";
                tbLogin.Focus();
                return false;
            }
            return true;
        }
    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus (e);
      // Focus given to the view goes straight to the phone field.
      tbLogin.Focus();
    }
    #endregion
	
	#region Реализация IScreenBable

    public Control GetControl()
    {
	  return this;
    }
    public MainMenu InitMainMenu()
    {
	  // Builds a new menu on each call: Cancel first, then Apply.
	  MainMenu mm = new MainMenu();
	  MenuItem mi;
	  mi = new MenuItem();
	  mi.Text = "Отменить";
	  mi.Click+=new EventHandler(OnBack);
	  mm.MenuItems.Add(mi);
	  mi = new MenuItem();
	  mi.Text = "Применить";
	  mi.Click+=new EventHandler(OnApply);
	  mm.MenuItems.Add(mi);

      return mm;
    }
	
	#endregion
  }
}
