/*
 * Shows one payment's details as a vertically scrolling list of "title: value" rows. The
 * constructor stores the payment, creates a full-screen AutoScrollPanel, fills it with rows built
 * by ParamVal, and then gives the panel focus; OnGotFocus also forwards later focus to the panel.
 * Rows appear in a fixed order, and some are added only when their data is present. The soft-key
 * menu has only "Назад".
 */
using System;
using System.Windows.Forms;
using MW.Core;
using System.Drawing;

namespace MW.Controls
{
		/// <summary>Детальная информация платежа.</summary>
		public class mwPayDetail : System.Windows.Forms.Control, IScreenable
		{
				/// <summary>Платёж.</summary>
				private Payment payment;
				/// <summary>Контрол скролинга.</summary>
				private AutoScrollPanel panel;
				/// <summary>Конструктор mwPayDetail.</summary>
				/// <param name="payment">Платёж.</param>
				public mwPayDetail(Payment payment)
				{
						this.payment = payment;
						InitControl();
						RefreshItems();
						// Focus goes to the inner panel rather than this outer control.
						panel.Focus();
				}

				/// <summary>Инициация контрола.</summary>
				private void InitControl()
				{
						Bounds = new Rectangle(0, 0, ScreenManager.MainForm.Width, ScreenManager.MainForm.Height);
						panel = new AutoScrollPanel();
						panel.Parent = this;
						// The panel covers the same full-form rectangle as this control.
						panel.Bounds = Bounds;
						panel.EnableVScrolling = true;
						Controls.Add(panel);
				}

				/// <summary>Обновление элементов представления.</summary>
				private void RefreshItems()
				{
						panel.Add(ParamVal("Провайдер: ", payment.Provider.Name));
					  panel.Add(ParamVal("Транзакция: ", payment.TransactionID.ToString()));

						// The account row needs the provider to define an account with a title.
						// The masked value is preferred, and the raw account is shown only when
						// the masked value is empty. Nothing is shown if AccountMasked is null or
						// both values are empty.
						if (payment.Provider.Account != null)
						{
						  if (payment.Provider.Account.Title != null)
						  {
						    if (payment.AccountMasked != null)
						    {
						      if (payment.AccountMasked != "")
						      {    
                    panel.Add(ParamVal(payment.Provider.Account.Title + ": ", payment.AccountMasked));
						      }
                  else if(payment.Account != "")
                  {
                    panel.Add(ParamVal(payment.Provider.Account.Title + ": ", payment.Account));
                  }
						    }
						  }
						}

				        // "Код для получения" is added only for provider ID "501" with a non-empty
				        // code.
				        if (payment.ProviderID == "501" && payment.Code != "")
				            panel.Add(ParamVal("Код для получения: ", payment.Code));
				  
						foreach (FieldItem fi in payment.Fields)
						{
						  // Every field except the one named "account" is listed with its masked
						  // value and title.
						  if (fi.Name != "account")
						  {
                panel.Add(ParamVal(fi.Title + ": ", fi.ValueMasked));
						  }
						}       

				        // "Принято" appears only when ClientAmount's default string form is not
				        // "0.00"; "Зачислено" and the rows after it are always added.
				        if (payment.ClientAmount.ToString() != "0.00")
				            panel.Add(ParamVal("Принято: ", payment.ClientAmount.ToString("f")));

				  			panel.Add(ParamVal("Зачислено: ", payment.Amount.ToString("f")));
						  // The date is formatted with the shared Global.DataTimeFormat pattern.
						  panel.Add(ParamVal("Дата: ", payment.PayDate.ToString(Global.DataTimeFormat)));
						  panel.Add(ParamVal("Статус: ", payment.StateValue));
						  panel.Add(ParamVal("Комментарий: ", payment.Comment));
						  panel.Add(ParamVal("Состояние: ", payment.ResultValue));
						  panel.Add(ParamVal("Код ошибки: ", payment.ResultCode));
				}

				/// <summary>Вывод свойства и его значения.</summary>
				/// <param name="param">Свойство платежа.</param>
				/// <param name="val">Значение свойства платежа.</param>
				private Control ParamVal(string param, string val)
				{
						// ParamVal builds one row: a bold title label sized to its measured text,
						// and the value label 3 pixels to its right. For example, a 60-pixel title
						// gets width 61, so the value starts at x = 64.
						Control ctrl = new Control();
						Label lblTitle = new Label();
						lblTitle.Text = param;
						lblTitle.Font = Global.DefFontB;

						// One Graphics object measures both strings and is disposed after the
						// second measurement.
						Graphics g = CreateGraphics();
						SizeF sz = g.MeasureString(lblTitle.Text, lblTitle.Font);
						lblTitle.Width = (int)sz.Width + 1;
						lblTitle.Location = new Point(0, 0);

						Label lblValue = new Label();
						lblValue.Text = val;
						lblValue.Font = Global.DefFont;

						sz = g.MeasureString(lblValue.Text, lblValue.Font);
						g.Dispose();
						lblValue.Width = (int)sz.Width + 3;
						lblValue.Location = new Point(lblTitle.Right + 3, 0);

						ctrl.Controls.Add(lblTitle);
						ctrl.Controls.Add(lblValue);
						// The row spans from the origin to the value label's right edge and is as
						// tall as the title label.
						ctrl.Bounds = new Rectangle(0, 0, lblValue.Right, lblTitle.Height);
						return ctrl;
				}

				private void OnBack(object sender, EventArgs e)
				{
						ScreenManager.GoBack();
				}

				/// <summary>
				/// Focus that reaches this control is passed on to the panel.
				/// </summary>
				protected override void OnGotFocus(EventArgs e)
				{
						base.OnGotFocus(e);
						panel.Focus();
				}

				#region IScreenable Members

				/// <summary>
				/// Only "Назад" is offered; unlike the list menus, there is no "Выбрать" item.
				/// </summary>
				public MainMenu InitMainMenu()
				{
						MainMenu mm = new MainMenu();

						MenuItem miBack;
						miBack = new MenuItem();
						miBack.Text = "Назад";
						miBack.Click += new EventHandler(this.OnBack);
						mm.MenuItems.Add(miBack);
						return mm;
				}

				public Control GetControl()
				{
						return this;
				}

				#endregion
		}
}
