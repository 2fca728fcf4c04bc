/*
 * Lays out an amount input in rubles and kopecks: two masked numeric boxes with "руб." and "коп."
 * labels on one row. The four child controls are added to the parent AutoScrollPanel's contents,
 * not to this control, at the current bottom of those contents. The contents height then grows by
 * one row, so successive fields stack downward. Result reads the two boxes back into a Money
 * value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
		/// <summary>Контрол суммы руб/коп.</summary>
		public class mwMoneyView : System.Windows.Forms.Control
		{
				/// <summary>Сумма.</summary>
				private Money money;
				/// <summary>Родительский контрол.</summary>
				private AutoScrollPanel parentCtrl;
				/// <summary>Текстбокс для ввода рублей.</summary>
				public MaskedEdit tbRub = new MaskedEdit();
				/// <summary>Текстбокс для ввода копеек.</summary>
				public MaskedEdit tbCop = new MaskedEdit();
				///<summary>Лейбл рублей.</summary>
				private Label lRub = new Label();
				///<summary>Лейбл копеек.</summary>
				private Label lCop = new Label();

				/// <summary>Конструктор mwMoneyView.</summary>
				/// <param name="money">Сумма.</param>
				/// <param name="parentCtrl">Родительский Контрол.</param>
				public mwMoneyView(Money money, AutoScrollPanel parentCtrl)
				{
						this.money = money;
						this.parentCtrl = parentCtrl;
						InitControl();
				}

				/// <summary>Инициация контрола.</summary>
				private void InitControl()
				{
						// The width of one "0" character sizes both boxes and both labels; it is
						// measured with tbRub's font as it stands before the Global.DefFont
						// assignment below.
						SizeF sz;
						using (Graphics g = CreateGraphics())
								sz = g.MeasureString("0", tbRub.Font);

						// The box gets room for seven digits plus 15 pixels. The cast truncates
						// sz.Width before multiplying, so an 8.6-pixel digit gives 8 * 7 + 15 = 71
						// pixels.
						tbRub.Width = (int)sz.Width * 7 + 15;
						// The row starts 3 pixels from the left, at the panel contents' current
						// height.
						tbRub.Location = new Point(3, parentCtrl.contents.Height);
						tbRub.InputChar = ' ';
						// A mask of seven '9' positions together with MaxLength 7 limits the
						// rubles part to seven characters.
						tbRub.InputMask = tbRub.BuildSolidMask('9', 7);
						tbRub.MaxLength = 7;
						tbRub.Font = Global.DefFont;
						tbRub.ForeColor = Global.PreBlack;
						tbRub.GotFocus += new EventHandler(this.tbRub_GotFocus);
						// A zero amount leaves the box empty rather than showing 0; the same rule
						// applies to kopecks below.
						if (money.Rub != 0)
						{
								tbRub.Text = money.Rub.ToString();
						}

						lRub.Text = "руб.";
						// The label is one digit width per character plus 1; "руб." has 4
						// characters, so 8-pixel digits give 33 pixels.
						lRub.Width = (int)sz.Width * lRub.Text.Length + 1;
						lRub.Location = new Point(tbRub.Right + 3, tbRub.Location.Y);
						lRub.Font = tbRub.Font;
						lRub.ForeColor = Global.PreBlack;


						// Room for two digits plus 15 pixels, placed 3 pixels right of the rubles
						// label.
						tbCop.Width = (int)sz.Width * 2 + 15;
						tbCop.TextAlign = HorizontalAlignment.Left;
						tbCop.Location = new Point(lRub.Right + 3, lRub.Location.Y);
						tbCop.InputChar = ' ';
						tbCop.InputMask = tbCop.BuildSolidMask('9', 2);
						tbCop.Font = tbRub.Font;
						tbCop.ForeColor = Global.PreBlack;
						if (money.Cop != 0)
						{
								tbCop.Text = money.Cop.ToString();
						}

						lCop.Text = "коп.";
						lCop.Width = (int)sz.Width * lCop.Text.Length + 1;
						lCop.Location = new Point(tbCop.Right + 3, tbCop.Location.Y);
						lCop.Font = tbRub.Font;
						lCop.ForeColor = Global.PreBlack;

						MW.Core.Device.SetInputMode(tbRub, MW.Core.Device.InputMode.Numbers);
						MW.Core.Device.SetInputMode(tbCop, MW.Core.Device.InputMode.Numbers);


						parentCtrl.contents.Controls.Add(tbRub);
						parentCtrl.contents.Controls.Add(lRub);
						parentCtrl.contents.Controls.Add(tbCop);
						parentCtrl.contents.Controls.Add(lCop);

						// The contents grow by one box height plus a 3-pixel gap, so the next
						// control added to the panel lands below this row.
						parentCtrl.contents.Height += tbRub.Height + 3;
						Height = tbRub.Height;
				}

				/// <summary>
				/// Focus on the rubles box is forwarded to the panel's c_GotFocus handler.
				/// </summary>
				private void tbRub_GotFocus(object sender, EventArgs e)
				{
				  parentCtrl.c_GotFocus(sender, e);
				}
				///<summary>GetResult.</summary>
				public Money Result
				{
						get
						{
								// Empty fields are written back as "0" into the boxes themselves,
								// then joined as "rubles.kopecks" with two kopeck digits. For
								// example, 12 and 5 give "12.05".
								if (tbRub.Value == "") { tbRub.Value = "0"; }
								if (tbCop.Value == "") { tbCop.Value = "0"; }
								return Money.Parse(tbRub.Value + "." + tbCop.Value.PadLeft(2, '0'));
						}

				}
		}
}
