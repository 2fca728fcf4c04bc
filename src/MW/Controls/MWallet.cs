namespace MW.Controls {
  using System; 
  using System.Collections; 
  using System.Drawing; 
  using System.Windows.Forms;
  using System.IO;

  using MW.Core;


  // Экран "О программе"
  public   class mwMenuAbout : mwMenuViewControl, IScreenable {


    public mwMenuAbout() {
      InitControl();
      InitList();
    }


    private void InitControl() {
      Bounds = new Rectangle(0, 0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height);

      WrapText = false;
      ShowScrollbar = true;
      LineColor = Color.LightSteelBlue;
      ShowLines = true;
      SelectedIndex = 0;

      BackColor = Color.Azure;
      Activate += new EventHandler(OnItemActivate);
    }


    private void InitList() {
      // Добавляем список инлекс элементов
      ImageList = new ImageList();
      ListItem item = new ListItem();
      item.Text = "Помощь";
      item.Action = "A_HELP";
      item.ImageIndex = 0;
      Bitmap bm = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.help24.gif"));
      ImageList.ImageSize = bm.Size;
      ItemHeight = ImageList.ImageSize.Height + 5;  // we add 5 more pixels height 
      ImageList.Images.Add(bm);
      Items.Add(item);

      item = new ListItem();
      item.Text = "Как пополнить";
      item.Action = "A_HOW";
      item.ImageIndex = 1;
      ImageList.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.down24.gif")));
      Items.Add(item);

      item = new ListItem();
      item.Text = "Наш сайт";
      item.Action = "A_SITE";
      item.ImageIndex = 2;
      ImageList.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.site.gif")));
      Items.Add(item);

      item = new ListItem();
      item.Text = "О программе";
      item.Action = "A_ABOUT";
      item.ImageIndex = 3;
      ImageList.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.about.gif")));
      Items.Add(item);
    }
    

    //обработка событий
    private void OnItemActivate(object sender, EventArgs e) {
      if (Items[SelectedIndex].Action == null) return;
      switch ((string)Items[SelectedIndex].Action) {
        case "A_HELP":
          ScreenManager.GoForward(new mwAbout(0));
          break;
        case "A_HOW":
          ScreenManager.GoForward(new mwAbout(1));
          break;
        case "A_SITE":
          ScreenManager.GoForward(new mwAbout(3));
          break;
        case "A_ABOUT":
          ScreenManager.GoForward(new mwAbout(2));
          break;

      }
    }

    private void OnBack(object sender, EventArgs e) {
      ScreenManager.GoBack();
    }
    #region IScreenable Members

    public Control GetControl() {
      return this;
    }

    public MainMenu InitMainMenu() {
      MainMenu res = new MainMenu();
      MenuItem back = new MenuItem();
      back.Text = "Назад";
      back.Click += new EventHandler(OnBack);
      res.MenuItems.Add(back);
      return res;
    }

    #endregion

  }

  public class mwSplash : System.Windows.Forms.Form {
    private PictureBox pic = new PictureBox();

    public mwSplash() {
      InitializeComponent();
      if (File.Exists(Global.AppPath + "\\prvlogo.png")) {
        pic.Image = new Bitmap(Global.AppPath + "\\prvlogo.png");
      } else {
        pic.Image = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Logos.mwlogo.png"));
      }
      pic.Bounds = Bounds;
      pic.SizeMode = PictureBoxSizeMode.CenterImage;
      Controls.Add(pic);
    }

    protected override void Dispose( bool disposing ) {

      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    private void InitializeComponent() {
      this.WindowState = FormWindowState.Maximized;
    }
    #endregion
  }

  // Экран "Free сервисы"
  public   class mwMenuFree : mwMenuViewControl, IScreenable {

    public mwMenuFree() {
      InitControl();
      InitList();
    }


    private void InitControl() {
      Bounds = new Rectangle(0, 0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height);

      WrapText = false;
      ShowScrollbar = true;
      LineColor = Color.LightSteelBlue;
      ShowLines = true;
      SelectedIndex = 0;

      BackColor = Color.Azure;
      Activate += new EventHandler(OnItemActivate);
    }


    private void InitList() {
      // Добавляем список инлекс элементов
      ImageList = new ImageList();
      ListItem item = new ListItem();
      item.Text = "Об услуге";
      item.Action = "A_ABOUT";
      item.ImageIndex = 0;
      Bitmap bm = new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.cursor.gif"));
      ImageList.ImageSize = bm.Size;
      ItemHeight = ImageList.ImageSize.Height + 5;  // we add 5 more pixels height 
      ImageList.Images.Add(bm);
      Items.Add(item);

      item = new ListItem();
      item.Text = "Условия";
      item.Action = "A_ORDER";
      item.ImageIndex = 1;
      ImageList.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.cursor.gif")));
      Items.Add(item);

      item = new ListItem();
      item.Text = "Как подключиться";
      item.Action = "A_HOW";
      item.ImageIndex = 1;
      ImageList.Images.Add(new Bitmap(Global.Asm.GetManifestResourceStream("MW.Resources.Icons.Menu.cursor.gif")));
      Items.Add(item);
    }
    

    //обработка событий
    private void OnItemActivate(object sender, EventArgs e) {
      if (Items[SelectedIndex].Action == null) return;
      switch ((string)Items[SelectedIndex].Action) {
        case "A_ABOUT":
          ScreenManager.GoForward(new MW.Controls.SoltedexItems.mwGiga(0));
          break;
        case "A_ORDER":
          ScreenManager.GoForward(new MW.Controls.SoltedexItems.mwGiga(1));
          break;
        case "A_HOW":
          ScreenManager.GoForward(new MW.Controls.SoltedexItems.mwGiga(2));
          break;
      }
    }

    private void OnBack(object sender, EventArgs e) {
      ScreenManager.GoBack();
    }
    #region IScreenable Members

    public Control GetControl() {
      return this;
    }

    public MainMenu InitMainMenu() {
      MainMenu res = new MainMenu();
      MenuItem back = new MenuItem();
      back.Text = "Назад";
      back.Click += new EventHandler(OnBack);
      res.MenuItems.Add(back);
      
      return res;
    }

    #endregion

  }

}

namespace MW.Controls {

  using System;
  using System.Collections;
  using System.Drawing;
  using System.Windows.Forms;
      
  using MW.Core;
      
  using Microsoft.WindowsCE.Forms;

  /// <summary>
  /// Базовый абстрактный класс виджета для отображения провайдера
  /// </summary>
  public   abstract class mwPayBaseView : AutoScrollPanel {
    ArrayList alfields = new ArrayList();

    Provider provider;
    PaymentBase paybase;

    Button button;
    public   MaskedEdit tbAcc;
    TextBox tbComment;

    ContextMenu contextMenu;
    MenuItem miPaste;
    MenuItem miOpenContacts;

    Graphics graph;
    SizeF size;
    mwMoneyView mv;
    InputPanel sip;


    //Getting width and height
    int WIDTH = ScreenManager.MainForm.Width;
    int HEIGHT = ScreenManager.MainForm.Height;
    int sipheight = 0;


    // virtual methods
    public   abstract void DrawHeader(PaymentBase pbase);
    public   abstract void OnButtonClick(object sender, EventArgs e);

    public   mwPayBaseView(PaymentBase paybase) {
      this.paybase = paybase;
      this.provider = paybase.Provider;
      InitControl();
    }

    //Отрисовка виджета
    private void InitControl() {
      Bounds = new Rectangle(0, 0, WIDTH, HEIGHT);

      graph = CreateGraphics();


      DrawHeader(paybase);
      DrawFields(paybase);
      graph.Dispose();

      if (Device.Platform == Device.PlatformType.PocketPC) {
        button = new Button();
        button.Text = paybase.ActionText;
        button.Click += new EventHandler(OnButtonClick);
        Add(button);

        // SIP
        sip = new InputPanel();

        sip.EnabledChanged += new EventHandler(OnSIPEnabledChanged);
        if (WIDTH < HEIGHT) {     // как правило смартфоны имеют тип [QVGA, H] 
          sip.Enabled = true;     // открываем софт клавиатуру
        }
      }

      CheckScrollBars();
    }

    public   virtual Color ParamColor {
      get {
        return SystemColors.WindowText;
      }
    }

    public   virtual Color ValueColor {
      get {
        return SystemColors.WindowText;
      }
    }

    public   virtual void DrawButton(Button button) {
    }

    protected   virtual void OnSIPEnabledChanged(object sender, EventArgs e) {
      if (sip.Enabled == true) {
        Height = Height - sip.Bounds.Height;

      } else {
        Height = Height + sip.Bounds.Height;
      }
      ForceUpdateItems();
    }

    //Отрисовка полей виджета
    protected   virtual void DrawFields(PaymentBase pbase) {
      // Номер счета
      Label lbl = new Label();
      lbl.Text = pbase.Provider.Account.Title + ":";
      lbl.Font = Global.DefFontB;
      lbl.ForeColor = ParamColor;
      size = graph.MeasureString(lbl.Text, lbl.Font);
      lbl.Height = (int)size.Height + 3;

      Add(lbl, (int)size.Width + 5);

      tbAcc = new MaskedEdit();
      tbAcc.SetInputMaskFromRegex(pbase.Provider.Account.Mask, int.Parse(pbase.Provider.Account.Length));
      tbAcc.Value = pbase.Account;
      tbAcc.Font = Global.DefFont;
      tbAcc.ForeColor = ParamColor;

      Add(tbAcc);

      // Контекстное меню (ссылка на контакты)
      if (Device.Platform != Device.PlatformType.Smartphone && pbase.Provider.Account.Mask == "(\\d{3})\\d{3}-\\d{2}-\\d{2}") {
        contextMenu = new ContextMenu();
        contextMenu.Popup += new EventHandler(contextmnu_Popup);

        // вставить
        miPaste = new MenuItem();
        miPaste.Text = "Вставить";
        miPaste.Click += new EventHandler(OnPasteToAccount);
        contextMenu.MenuItems.Add(miPaste);

        MenuItem menuItem = new MenuItem();
        menuItem.Text = "-";
        contextMenu.MenuItems.Add(menuItem);

        // выбрать номер
        miOpenContacts = new MenuItem();
        miOpenContacts.Text = "Выбрать номер";
        miOpenContacts.Click += new EventHandler(OnOpenContacts);
        contextMenu.MenuItems.Add(miOpenContacts);

        tbAcc.ContextMenu = contextMenu;
      }

      // Остальные поля
      foreach (FieldItem fi in pbase.Fields) {
        if (fi.Name == "account") continue;
        lbl = new Label();
        lbl.Text = fi.Title + ":";
        lbl.Font = Global.DefFontB;
        lbl.ForeColor = ParamColor;
        size = graph.MeasureString(lbl.Text, lbl.Font);
        lbl.Height = (int)size.Height + 3;

        Add(lbl, (int)size.Width + 5);

        MaskedEdit mfield = new MaskedEdit();
        mfield.SetInputMaskFromRegex(fi.Mask, int.Parse(fi.Length));
        mfield.Text = fi.Value;
        mfield.Font = Global.DefFont;
        mfield.ForeColor = ParamColor;

        mfield.tag = fi;
        alfields.Add(mfield);
        Add(mfield);
      }

      if (pbase.Provider.Cms != 0) {
        Label lblinfo = new Label();
        lblinfo.Text = "Внимание! Комиссия: " + provider.Cms + "%";
        lblinfo.Font = Global.DefFontB;
        lblinfo.ForeColor = Color.Red;
        size = graph.MeasureString(lblinfo.Text, lblinfo.Font);
        Add(lblinfo, (int)size.Width);
      }
      lbl = new Label();
      lbl.Text = "Сумма: ";
      lbl.Font = Global.DefFontB;
      lbl.ForeColor = ParamColor;
      size = graph.MeasureString(lbl.Text, lbl.Font);
      lbl.Height = (int)size.Height + 3;
      lbl.TextAlign = ContentAlignment.TopLeft;
      Add(lbl, (int)size.Width + 5);

      Money money;

      money = Money.Parse(provider.Sum);
      if (money.Value > 0) {
        mv = new mwMoneyView(money, this);
        mv.tbRub.Enabled = false;
        mv.tbCop.Enabled = false;
      } else {
        mv = new mwMoneyView(pbase.ClientAmount, this);
      }

      Label lblComment = new Label();
      lblComment.Text = "Комментарий: ";
      lblComment.Font = Global.DefFontB;
      lblComment.ForeColor = ParamColor;
      size = graph.MeasureString(lblComment.Text, lblComment.Font);
      lblComment.Height = (int)size.Height + 3;

      Add(lblComment, (int)size.Width + 5);

      tbComment = new TextBox();
      tbComment.Multiline = true;
      if (Device.Platform == Device.PlatformType.Smartphone && System.Environment.OSVersion.Version.Major == 5) {
        tbComment.Multiline = false; //специально для PPC2007 (строка не работает без этого)
      }
      tbComment.Font = Global.DefFont;
      tbComment.ForeColor = ValueColor;
      tbComment.Text = pbase.Comment;

      Add(tbComment);

      if (button != null) Add(button);
    }

    public   virtual bool CheckValid() {
      string msg = "Убедитесь, что Вы правильно ввели данные.";

      if (mv.Result.Value <= 0) {
        ScreenManager.ShowMessageBox(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        ScreenManager.GetCurrentScreenItem().GetControl().Focus();
        return false;
      }

      foreach (Control c in contents.Controls) {
        if (c is MaskedEdit) {
          // Если поле MaskedEdit (существует несколько возможных сценариев ошибки)
          if (!(c as MaskedEdit).IsValid) {
            ScreenManager.ShowMessageBox(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            c.Focus();
            return false;
          }
        }
      }
      return true;
    }

    protected   virtual PaymentBase GetPaymentBase() {
      paybase.Account = tbAcc.Value;
      paybase.AccountMasked = tbAcc.Text;
      paybase.Amount = mv.Result.ComissionUp(provider.Cms);
      paybase.ClientAmount = mv.Result;
      paybase.Comment = tbComment.Text;
      paybase.PayDate = System.DateTime.Now;

      for (int i = 0; i < alfields.Count; i++) {
        if (alfields[i] is MaskedEdit) {
          string name = (((MaskedEdit)alfields[i]).tag as FieldItem).Name;
          for (int j = 0; j < paybase.Fields.Count; j++) {
            if (name == paybase.Fields[j].Name) {
              paybase.Fields[j].Value = ((MaskedEdit)alfields[i]).Value;
              paybase.Fields[j].ValueMasked = ((MaskedEdit)alfields[i]).Text;
              if (paybase.ProviderID == "199" || paybase.ProviderID == "200") {
                paybase.Fields[j].Value = paybase.Fields[j].ValueMasked;
              }
              break;
            }
          }

        }
      }
      paybase.Fields.Account.Value = paybase.Account;
      paybase.Fields.Account.ValueMasked = paybase.AccountMasked;
      return paybase;

    }

    #region Опрерации с Clipboard
    private void OnPasteToAccount(object sender, EventArgs e) {
      if (OpenNETCF.Windows.Forms.Clipboard.ContainsText() == false) return;
      try {
        string str = OpenNETCF.Windows.Forms.Clipboard.GetText();
        if (str.Length < 10) return;
        string s10 = str.Substring(str.Length - 10);
        tbAcc.Value = s10;
      } catch {
      }
    }

    // enables or disables the pasteMenu menuitem.
    private void contextmnu_Popup(object sender, EventArgs e) {
      miPaste.Enabled = (OpenNETCF.Windows.Forms.Clipboard.ContainsText() == true);
    }
    #endregion


    // вызывает список контактов
    protected   void OnOpenContacts(object sender, EventArgs e) {
      try {
        ScreenManager.GoForward(new mwContactListView(new mwContactListView.ContactEventHandler(OnContactSelected)));
      } catch (Exception) {
      }
    }

    // получает выбранный из списка контакт
    private void OnContactSelected(object sender, string tel) {
      try {
        tel = tel.Replace("(", "");
        tel = tel.Replace(")", "");
        tel = tel.Replace("-", "");
        tel = tel.Replace(" ", "");
        if (tel.Length < 10) return;
        string s10 = tel.Substring(tel.Length - 10);
        tbAcc.Value = s10;
      } catch {
      }
    }

    protected   override void OnGotFocus(System.EventArgs e) {
      base.OnGotFocus(e);
      tbAcc.Focus();
    }

  }
}

namespace MW.Controls {

  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using MW.Core;

  using Date = System.DateTime;

  // Базовый абстрактный класс для Выбора даты.
  public   abstract class mwDateTimePickerView : Control {
    private DateTimePickerMode mode;
    private Label lTitle = new Label();
    private DateTimePicker calendar;
    private DateTimePicker calendarTo;
    private SimpleDatePicker simplecalendar;
    private SimpleDatePicker simplecalendarTo;
    private AutoScrollPanel panel = new AutoScrollPanel();
    
    public   mwDateTimePickerView(string title, DateTimePickerMode mode) {
      if (Device.Platform != Device.PlatformType.Smartphone) {
        calendar = new DateTimePicker();
      } else {
        simplecalendar = new SimpleDatePicker();
      }
      
      Text = title;
      this.mode = mode;
      InitControl();
    }

    private void InitControl() {
      Bounds = new Rectangle(
        0, 0,
        ScreenManager.MainForm.Width,
        ScreenManager.MainForm.Height);

      lTitle.Parent = this;
      lTitle.Font = Global.DefFontB;
      lTitle.Location = new Point(0, 3);
      lTitle.Width = Width;
      using (Graphics g = CreateGraphics())
        lTitle.Height = (int)g.MeasureString(lTitle.Text, lTitle.Font).Height+4;
      lTitle.ForeColor = Color.RoyalBlue;
      lTitle.TextAlign = ContentAlignment.TopCenter;
      Controls.Add(lTitle);

      // For scrolling
      panel.Parent = this;
      panel.Location = new Point(0, lTitle.Bottom + 6);
      panel.Width = ClientRectangle.Width;
      panel.Height = ClientRectangle.Height - panel.Top;
      if (mode == DateTimePickerMode.Period) {
        Label lSimple = new Label();
        lSimple.Text = "С:";
        lSimple.Font = Global.DefFontB;
        panel.Add(lSimple);
      }

      if (Device.Platform != Device.PlatformType.Smartphone) {
        calendar.Format = System.Windows.Forms.DateTimePickerFormat.Long;
        panel.Add(calendar);
      } else {
        panel.Add(simplecalendar);
      }

      if (mode == DateTimePickerMode.Period) {
        Label lSimple = new Label();
        lSimple.Text = "По:";
        lSimple.Font = Global.DefFontB;
        panel.Add(lSimple);
        if (Device.Platform != Device.PlatformType.Smartphone) {
          calendarTo = new DateTimePicker();
          calendarTo.Format = calendar.Format;
          panel.Add(calendarTo);
        } else {
          simplecalendarTo = new SimpleDatePicker();
          panel.Add(simplecalendarTo);
        }
      }
      Controls.Add(panel);
    }

    protected   virtual bool CheckPeriod() {
      string msg1 = "Дата введена не корректно";
      string msg2 = "Период введён не корректно";
      Date date1;
      Date date2 = Date.Today;


      if (Device.Platform == Device.PlatformType.Smartphone) {
        date1 = simplecalendar.Value;
      } else {
        date1 = calendar.Value.Date;
      }
      if (mode == DateTimePickerMode.Period) {
        if (Device.Platform == Device.PlatformType.Smartphone) {
          date2 = simplecalendarTo.Value;
        } else {
          date2 = calendarTo.Value;
        }
      }

      // a date that does not exist reads as Date.MaxValue (SimpleDatePicker)
      if (mode == DateTimePickerMode.Period && (date1 > date2 || date2 == Date.MaxValue)) {
        ScreenManager.ShowMessageBox(msg2, "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        ScreenManager.GetCurrentScreenItem().GetControl().Focus();
        return false;
      }
      if (mode == DateTimePickerMode.OneDate && date1 > date2) {
        ScreenManager.ShowMessageBox(msg1, "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        ScreenManager.GetCurrentScreenItem().GetControl().Focus();
        return false;
      }
      return true;
    }

    protected   override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      using (Pen pen = new Pen(Color.Navy))
        e.Graphics.DrawLine(pen, e.ClipRectangle.Left, lTitle.Bottom + 5, e.ClipRectangle.Width, lTitle.Bottom + 5);
    }

    public   override string Text {
      get { return lTitle.Text; }
      set { lTitle.Text = value; Invalidate(); }
    }

    public abstract void Next(object sender, EventArgs e);

    public abstract void Back(object sender, EventArgs e);

    public   Date DateFrom {
      get {
        if (Device.Platform == Device.PlatformType.Smartphone) {
          return simplecalendar.Value;
        }
        return calendar.Value;
      }
    }

    public   Date DateTo {
      get {
        if (Device.Platform == Device.PlatformType.Smartphone) {
          return simplecalendarTo.Value;
        }
        return calendarTo.Value;
      }
    }
    protected   override void OnGotFocus(EventArgs e) {
      base.OnGotFocus(e);
      if (Device.Platform == Device.PlatformType.Smartphone) {
        simplecalendar.Focus();
      } else {
        calendar.Focus();
      }
    }
  }

  // Выбор даты для просмотра платежей за период
  public   class mwBillsPayView : mwDateTimePickerView, IScreenable {

    BillDirection dir;
    public   mwBillsPayView(BillDirection dir)
      : 
      base("Выберите период", DateTimePickerMode.Period) {
      this.dir = dir;
    }

    #region IScreenable Members

    public override void Back(object sender, EventArgs e) {
      ScreenManager.GoBack();

    
    }

    public override void Next(object sender, EventArgs e) {
      if (!CheckPeriod()) return;

      // проверка пройдена
      ScreenManager.GoForward(new mwBillsListView(dir, DateFrom, DateTo));
    }

    public MainMenu InitMainMenu() {
      MainMenu res = new MainMenu();

      MenuItem back = new MenuItem();
      back.Text = "Отмена";
      back.Click += new EventHandler(Back);
      res.MenuItems.Add(back);

      MenuItem next = new MenuItem();
      next.Text = "Далее";
      next.Click += new EventHandler(Next);
      res.MenuItems.Add(next);

      return res;
    }

    public   Control GetControl() {
      return this;
    }

    #endregion
  }
}
