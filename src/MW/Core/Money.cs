using System;

namespace MW.Core
{
	/// <summary>
	/// Deal with money
	/// </summary>
	public class Money	: ICloneable
	{
		/// <summary>
		/// Maximum of integer part of money, that sdupport this class.
		/// </summary>
		public const int MaxDigits = 7;

		#region Конструкторы
		/// <summary>
		/// Пустые Денги
		/// </summary>
		public Money()
        { rub = 0; cop = 0; value = 0; }

        /// <summary>
        /// Фиксированные деньги
        /// </summary>
        /// <param name="rub">Рубли</param>
        /// <param name="cop">Копейки</param>
		public Money(int rub, int cop)
		{
			this.rub = rub;
			this.cop = cop;
			// Kopecks are not normalised: (12, 5) gives 12.05, and (1, 150) gives Value 2.5 with
			// Rub 1 and Cop 150.
			this.value = this.rub + cop/100.0;
        }

        /// <summary>
        /// Задание с округлением
        /// </summary>
        /// <param name="value">Double (в рублях)</param>
		public Money(double value)
		{
			// Value keeps the exact double. Rub and Cop come from the two-digit ToString, e.g.
			// 12.5 becomes "12.50", so Rub is 12 and Cop is 50. This relies on ToString always
			// having a "." part.
			this.value = value;
			string[] s = ToString().Split('.');
			this.rub = System.Int32.Parse(s[0]);
			this.cop = System.Int32.Parse(s[1]);
        }

        /// <summary>
        /// Задание суммы из строки
        /// </summary>
        /// <param name="value">string (в рублях)</param>
		public Money(string value)
		{
            // The part after the dot is read as hundredths, e.g. "12.50" and "12.5" give 12 and
            // 50. With no dot, Cop is 0.
            string[] s = value.Split('.');
            this.rub = System.Int32.Parse(s[0]);
            if (s.GetLength(0) == 2)
                this.cop = System.Int32.Parse(s[1].PadRight(2, '0'));
            else
                this.cop = 0;
			this.value = this.rub + this.cop/100.0;
        }

        public Money ComissionUp(double cms)
        {
            // This equals value * 100 / (100 + cms), e.g. 110 with cms 10 gives 100.
            return new Money(this.value - this.value * cms / (100 + cms));
        }

        #endregion

        #region Статические методы

        /// <summary>
        /// Проанализировать задание суммы
        /// </summary>
        /// 
        /// <param name="value">string (в рублях)</param>
        /// <returns>Пустые деньги в случае неверного формата</returns>
        /// 
        public static Money Parse(string value)
        {
            // A format error is logged and empty money is returned.
            Money m = null;
            try
            {
                m = new Money();
                string[] s = value.Split('.');
                m.rub = System.Int32.Parse(s[0]);
                if (s.GetLength(0) == 2)
                    m.cop = System.Int32.Parse(s[1].PadRight(2, '0'));
                else
                    m.cop = 0;

                m.value = m.rub + m.cop / 100.0;
            }
            catch (FormatException exc)
            {
                string msg = "Неверный формат суммы: " + value;
                Global.Log(null, exc, msg);
                m = new Money();
            }
            return m;
        }

        #endregion // Статические методы

        #region Методы

        /// <summary>
        /// Стандартное преобразование в строку
        /// </summary>
        /// <returns>Строка</returns>
		public override string ToString()
		{
			// Always two decimals, a "." separator and no grouping, e.g. 1234.5 becomes "1234.50".
			// Money(double) depends on this shape.
			System.Globalization.NumberFormatInfo nfi= new System.Globalization.NumberFormatInfo();
			nfi.NumberDecimalDigits = 2;
			nfi.NumberDecimalSeparator = ".";
			nfi.NumberGroupSeparator = "";
			nfi.PercentGroupSizes = new int[]{0};
			return value.ToString("n", nfi);
		}

        /// <summary>
        /// Пользовательское преобразование в строку
        /// </summary>
        /// <param name="f">"" — вывод в рублях и копейках, иначе стандартное преобразование</param>
        /// <returns>Строка</returns>
		public string ToString(string f)
		{
			// An empty format gives e.g. "12 руб. 5 коп.". Kopecks are not zero-padded.
			if(f == "")
			{
				return Rub + " руб. " + Cop + " коп.";
			}
			return ToString();
        }

        #endregion // Методы

        #region Свойства
        /// <summary>
        /// Целая часть
        /// </summary>
		public int Rub { get { return rub; } set{ rub = value; } }
        private int rub;

        /// <summary>
        /// Дробная часть
        /// </summary>
		public int Cop { get { return cop; } set{ cop = value; } }
        private int cop;

        /// <summary>
        /// Внутренняя переменная с double
        /// </summary>
		public double Value { get { return value; } }
        private double value;
        #endregion // Свойства

        #region ICloneable Members

        public object Clone()
        {
            // The copy is rebuilt from Value, so its Rub and Cop are recomputed from the rounded
            // text.
            return new Money(this.Value);
        }

        #endregion
    }//End of class Money 


}//End of namespace MW.Core
