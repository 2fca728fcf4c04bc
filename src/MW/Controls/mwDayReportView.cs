/*
 * Single-date picker screen for choosing the day of a report. The Далее item checks the date with
 * CheckPeriod and then opens the report list for DateFrom, passing the earn flag on, while Отмена
 * goes back.
 */
using System;
using System.Windows.Forms;

namespace MW.Controls
{
    public class mwDayReportView : mwDateTimePickerView, IScreenable
    {
        /// <summary>
        /// Passed unchanged to mwDayReportListView; the parameterless constructor leaves it false.
        /// </summary>
        private bool earn = false;

        public mwDayReportView()
            : base("Выберите дату", DateTimePickerMode.OneDate)
        {
        }

        public mwDayReportView(bool earn)
            : base("Выберите дату", DateTimePickerMode.OneDate)
        {
            this.earn = earn;
        }

        public override void Next(object sender, EventArgs e)
        {
            // An invalid date keeps the user on this screen.
            if (!this.CheckPeriod())
                return;

            ScreenManager.GoForward(new mwDayReportListView(this.DateFrom, earn));
        }

        public override void Back(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }

        #region IScreenable

        public MainMenu InitMainMenu()
        {
            MainMenu mainmenu = new MainMenu();

            MenuItem miBack = new MenuItem();
            miBack.Text = "Отмена";
            miBack.Click += new EventHandler(this.Back);
            mainmenu.MenuItems.Add(miBack);

            MenuItem miMenu = new MenuItem();
            miMenu.Text = "Далее";
            miMenu.Click += new EventHandler(this.Next);
            mainmenu.MenuItems.Add(miMenu);

            return mainmenu;
        }

        public Control GetControl()
        {
            return this;
        }

        #endregion IScreenable

    }
}
