/*
 * Builds the form for creating a bill: the base view draws the bill's fields, and this class adds
 * a provider header and two opt-in checkboxes, one for an SMS notice and one for a voice
 * confirmation, each followed by a cost label. DrawHeader creates the Graphics object that
 * DrawFields uses to measure label widths, and DrawFields disposes it, so the header has to be
 * drawn before the fields. Creating the bill copies both checkbox states into the Bill, calls
 * CreateBill and returns to the previous screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MW.Core;

namespace MW.Controls
{
    public class mwPayBillView : mwPayBaseView, IScreenable
    {
        private System.Windows.Forms.CheckBox cbAlarmSMS;
        private System.Windows.Forms.CheckBox cbAcceptCall;


        private System.Drawing.Graphics graph;

        /// <summary>
        /// Replaced by the constructor argument, and again in OnCreateBill by the object that
        /// GetPaymentBase returns.
        /// </summary>
        private MW.Core.Bill bill = new MW.Core.Bill();

        public mwPayBillView(MW.Core.Bill bill)
            : base(bill)
        {
            this.bill = bill;
        }

        #region Строим страницу

        public override void DrawHeader(MW.Core.PaymentBase pbase)
        {
            graph = this.CreateGraphics();

            Label label = new Label();
            label.Text = bill.Provider.Name;
            label.Font = MW.Core.Global.DefFontB;
            label.ForeColor = Color.RoyalBlue;
            label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // Unlike the cost labels below, the header label is added with its current Width and
            // not with a measured text width.
            this.Add(label, label.Width);

        }

        protected override void DrawFields(MW.Core.PaymentBase pbase)
        {
            base.DrawFields(bill);

            cbAlarmSMS = new CheckBox();
            cbAlarmSMS.Text = "Уведомлять получателя по SMS";
            cbAlarmSMS.Font = MW.Core.Global.DefFont;
            // The SMS notice can be chosen only when the device can send SMS; the cost label below
            // follows the same flag.
            cbAlarmSMS.Enabled = MW.Core.Device.IsSMSSender;
            cbAlarmSMS.ThreeState = false;
            cbAlarmSMS.Checked = false;
            this.Add(cbAlarmSMS);

            SizeF size;
            Label labelSMS = new Label();
            labelSMS.Text = "Стоимость SMS 1 руб. 50 коп.";
            labelSMS.Font = MW.Core.Global.DefFont;
            labelSMS.Enabled = MW.Core.Device.IsSMSSender;
            // The measured text width, truncated to int, is passed to Add as the label's width.
            size = graph.MeasureString(labelSMS.Text, labelSMS.Font);

            this.Add(labelSMS, (int)size.Width);

            cbAcceptCall = new CheckBox();
            cbAcceptCall.Text = "Заказать голосовое подтверждение";
            cbAcceptCall.Font = MW.Core.Global.DefFont;
            cbAcceptCall.ThreeState = false;
            cbAcceptCall.Checked = false;
            this.Add(cbAcceptCall);

            Label labelAc = new Label();
            labelAc.Text = "Стоимость 2 руб.";
            labelAc.Font = MW.Core.Global.DefFont;
            size = graph.MeasureString(labelAc.Text, labelAc.Font);

            this.Add(labelAc, (int)size.Width);
            graph.Dispose();
        }


        #endregion

        #region Events


        private void OnCreateBill(object sender, EventArgs e)
        {
            // Invalid input stops here, before any bill is created.
            if (!this.CheckValid())
                return;
            bill = (Bill)this.GetPaymentBase();
            bill.AlarmSMS = cbAlarmSMS.Checked;
            bill.AcceptCall = cbAcceptCall.Checked;
            bill.CreateBill();

            // After CreateBill the screen returns to the previous one.
            OnBack(null, EventArgs.Empty);
        }

        public override void OnButtonClick(object sender, EventArgs e)
        {
            // The base form's button creates the bill, the same action as the menu item.
            OnCreateBill(sender, e);
        }

        public virtual void OnBack(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }



        #endregion Events


        #region IScreenable

        public MainMenu InitMainMenu()
        {
            MainMenu mainmenu = new MainMenu();

            MenuItem miBack = new MenuItem();
            miBack.Text = "Назад";
            miBack.Click += new EventHandler(this.OnBack);
            mainmenu.MenuItems.Add(miBack);

            // Only smartphones get the Меню submenu; elsewhere the bill is created through the
            // form's button and OnButtonClick.
            if (MW.Core.Device.Platform == Device.PlatformType.Smartphone)
            {
                MenuItem miMenu = new MenuItem();
                miMenu.Text = "Меню";

                // Contact picking is offered only when the account mask equals this exact pattern
                // string.
                if (bill.Fields.Account.Mask == "(\\d{3})\\d{3}-\\d{2}-\\d{2}")
                {
                    MenuItem miSelectContact = new MenuItem();
                    miSelectContact.Text = "Выбрать номер";
                    miSelectContact.Click += new EventHandler(this.OnOpenContacts);
                    miMenu.MenuItems.Add(miSelectContact);
                }

                MenuItem miLine = new MenuItem();
                miLine.Text = "-";
                miMenu.MenuItems.Add(miLine);

                MenuItem miCreate = new MenuItem();
                // The caption comes from the bill's ActionText.
                miCreate.Text = bill.ActionText;
                miCreate.Click += new EventHandler(this.OnCreateBill);
                miMenu.MenuItems.Add(miCreate);
                mainmenu.MenuItems.Add(miMenu);
            }

            return mainmenu;
        }

        public Control GetControl()
        {
            return this;
        }

        #endregion IScreenable

    }
}
