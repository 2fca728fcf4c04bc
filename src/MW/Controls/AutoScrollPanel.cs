using System;
using System.Drawing;
using System.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
    /// <summary>
	/// Панель с поддержкой скроллинга
	/// </summary>
	public class AutoScrollPanel : AutoResizePanel
	{
        /// <summary>
        /// Сами контролы необходимо размещать сюда
        /// </summary>
        public Panel contents;

		/// <summary>
		/// Its Maximum grows with each Add and its Value is the upward offset of contents, so Value
		/// 40 puts contents.Top at -40.
		/// </summary>
		VScrollBar vs; //scrollbar контрол
		private bool enableVScrolling = true;

        /// <summary>
        /// _X is the left and right margin of each added control, and _Y is the gap above it and
        /// below the last one.
        /// </summary>
        private int _X = 3;
        private int _Y = 3;

		/// <summary>
        /// Конструктор
		/// </summary>
		public AutoScrollPanel()
		{
            // Определяем размер для ползунка
		    vs = new VScrollBar();
		    // Hidden until CheckScrollBars finds that contents is taller than the client area.
		    vs.Parent = this;
		    vs.Visible = false;
			
			vs.ValueChanged += new EventHandler(scrollbar_ValueChanged);
			vs.Minimum = 0;
            vs.Maximum = 0;

			// Определяем контент
			contents = new Panel();
			// Added controls are placed inside this panel, and scrolling moves this panel instead
			// of each control.
			contents.Parent = this;

			// Устанавливаем размер дочернего окна
            contents.Bounds = new Rectangle(0, 0, 0, 0);
		}

		protected override void Dispose(bool disposing) 
		{
			if (disposing)
			{
				vs.Dispose();
				contents.Dispose();
			}
			
			base.Dispose (disposing);
		}

        /// <summary>
        /// Управлениее скроллингом
        /// </summary>
        public bool EnableVScrolling
        {
            set { enableVScrolling = value; }
            get { return enableVScrolling; }
        }

		/// <summary>
		/// With a visible parent the bar is shown only when it is hidden, and hidden only when
		/// contents is narrower than the client area. With a hidden parent both states are set
		/// every time. With no parent nothing changes.
		/// </summary>
		public void CheckScrollBars()
		{
            if (Parent != null && Parent.Visible)
            {
                if (enableVScrolling)
                {
                    // Если есть необходимость, то включаем ползунок
                    if (contents.Size.Height > ClientSize.Height)
                    {
                        if (!vs.Visible)
                        {
                            vs.Visible = true;
                            // UpdateSize runs before UpdateItems so that items are resized to the
                            // width left after the bar takes its share.
                            UpdateSize();
                            UpdateItems();
                        }
                    }
                    // иначе выключаем
                    else if (contents.Size.Width < ClientSize.Width)
                    {
                        vs.Visible = false;
                        UpdateSize();
                        UpdateItems();
                        // Once the bar is hidden the user cannot scroll, so contents is put back
                        // at the top.
                        ScrollToTop();
                    }
                }
            }
            else if(Parent != null && !Parent.Visible && enableVScrolling)
            {
                if (contents.Size.Height > ClientSize.Height)
                {
                    vs.Visible = true;
                    UpdateSize();
                    UpdateItems();
                }
                else
                {
                    vs.Visible = false;
                    UpdateSize();
                    UpdateItems();
                }
            }
		}

        /// <summary>
        /// Each call stacks the control under the previous one. With _Y = 3 and an empty contents,
        /// a 20-pixel control goes at y = 3, contents grows to 26 and vs.Maximum becomes 29.
        /// </summary>
        public void Add(Control c)
        {
            if (Device.Platform == Device.PlatformType.Smartphone)
                c.GotFocus += new EventHandler(c_GotFocus);

            // задаем родительский контрол
            c.Parent = this;
            // задаем координаты левого верхнего угла
            c.Location = new Point(_X, contents.Height + _Y);
            // задаем величину
            contents.Size = new Size(contents.Width, contents.Height + c.Height + _Y);
            // задаем размер ползунка в длину контрола. contents.Width - ширина, c.Height - высота.
            vs.Maximum = contents.Height + _Y;

            // предусматриваем отступ вокруг дочерних окон по ширине в 3 пикселей, 
            // т.е. получим 3 пикселя "просвет" между screen и label
            c.Width = contents.Width - (_X * 2);

            // добавляем контрол в contents
            contents.Controls.Add(c);
        }

        /// <summary>
        /// Добавить метку, высота которой рассчитывается по ширине текста
        /// </summary>
        public void Add(Label label, int width)
        {
            // width is taken as the text width in pixels. With a panel 240 wide the usable width
            // is 234, so 500 gives 3 lines and the label height is tripled plus _Y.
            if (Device.Platform == Device.PlatformType.Smartphone)
                label.GotFocus += new EventHandler(c_GotFocus);

            // задаем родительский контрол
            label.Parent = this;
            // задаем координаты левого верхнего угла
            label.Location = new Point(_X, contents.Height + _Y);
            // Определяем, колько строк будет занимать текст на метке
            int linecount = (int)System.Math.Ceiling(width / (double)(this.Width - (2 * _X)));
            // This multiplies the label's current height, so the label must arrive with the height
            // of one line.
            label.Height *= linecount;
            label.Height += _Y;
            // задаем величину
            contents.Size = new Size(contents.Width, contents.Height + label.Height + _Y);
            // задаем размер ползунка в длину контрола. contents.Width - ширина, c.Height - высота.
            vs.Maximum = contents.Height + _Y;

            // добавляем метку в contents
            contents.Controls.Add(label);
        }

        /// <summary>
        /// Used only on Smartphone. It scrolls down by two control heights when the focused control
        /// ends below the panel, and otherwise jumps to the top.
        /// </summary>
        public void c_GotFocus(object sender, EventArgs e)
        {
            Control c = (Control)sender;
            if (c.Focused)
            {
                if (c.Bottom > Height)
                    vs.Value = Math.Min(vs.Value + 2 * c.Height, Math.Max(vs.Minimum, vs.Maximum - vs.LargeChange + 1));
                else
                    if (c.Top < Height)
                        ScrollToTop();
            }
        }

		/// <summary>
		/// Выполнить прокрутку контента таким образом, чтобы контрол стал виден
		/// </summary>
		public void EnsureVisible (Control c)
		{
            // ScrollBar.Value throws ArgumentOutOfRangeException when c.Top is outside
            // Minimum..Maximum.
            vs.Value = c.Top;
		}

        /// <summary>
        /// When scrolling is off, contents is pinned to the client height and never leaves room for
        /// the bar.
        /// </summary>
        protected override void UpdateSize()
        {
            base.UpdateSize();

            if(!EnableVScrolling)
                contents.Height = ClientSize.Height;

            contents.Width = ClientSize.Width;

            if(EnableVScrolling)
            {
                if(contents.Height > ClientSize.Height)
                    contents.Width -= vs.Width;
            }
        }

        /// <summary>
        /// Widths are recomputed only when the first control's width differs from contents, which
        /// keeps OnPaint from resizing on every repaint.
        /// </summary>
        public void UpdateItems()
        {
            if (contents.Controls.Count > 0)
            {
                if (contents.Size.Width != contents.Controls[0].Size.Width)
                {
                    for (int i = 0; i < contents.Controls.Count; i++)
                    {
                        // Controls whose ForeColor is Global.PreBlack keep their own width, and
                        // all others fill contents minus their left offset on both sides.
                        if (contents.Controls[i].ForeColor != Global.PreBlack)
                            contents.Controls[i].Width = contents.Size.Width - (2 * contents.Controls[i].Location.X);
                        Point p = contents.Controls[i].Location;
                        contents.Controls[i].Location = new Point(p.X, p.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Called on every repaint, so items follow width changes from UpdateSize.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            UpdateItems();
        }

        /// <summary>
        /// Same as UpdateItems but without the first-control width check, so it always runs.
        /// </summary>
        public void ForceUpdateItems()
        {
            for (int i = 0; i < contents.Controls.Count; i++)
            {
                if (contents.Controls[i].ForeColor != Global.PreBlack)
                    contents.Controls[i].Width = contents.Size.Width - (2 * contents.Controls[i].Location.X);
                Point p = contents.Controls[i].Location;
                contents.Controls[i].Location = new Point(p.X, p.Y);
            }
        }

		// Для скроллирования необходима проверка размеров клиентской зоны
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			// Определяем положение ползунка, потом сделаем проверку
			vs.Bounds = new Rectangle(ClientSize.Width - vs.Size.Width, 0, vs.Size.Width, ClientSize.Height);

			// Определяем размер шага ползунка и его страницы.
			if(ClientSize.Height >= 0)
			{
			   	// One page is one client height, and arrow keys and small steps move 20 pixels.
			   	vs.LargeChange = ClientSize.Height; //Будем двигать по страницам
				vs.SmallChange = 20; //Будем двигать по шагу
			}
            
            CheckScrollBars();
		}

		// Экран получает размеры до того, как попадает на форму
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			CheckScrollBars();
		}

		/// <summary>
		/// Перемещение области при движении при движении ползунка
		/// </summary>
		private void scrollbar_ValueChanged(object o, EventArgs e)
		{
			// Если это наш ползунок, то передвигаем "область просмотра"
			if(o == vs)
                contents.Top       = -vs.Value;
		}

		/// <summary>
		/// Для скроллирования необходимо обработать событие нажатия стрелок
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The value stops at the top, and at the bottom where the last page is shown.
			base.OnKeyDown (e);

			// Если нажата кнопка Down 
			if(e.KeyCode == System.Windows.Forms.Keys.Down)
			    vs.Value = Math.Min(vs.Value + vs.SmallChange, Math.Max(vs.Minimum, vs.Maximum - vs.LargeChange + 1));

			// Если нажата кнопка Up
			if(e.KeyCode == System.Windows.Forms.Keys.Up)
			    vs.Value = Math.Max(vs.Value - vs.SmallChange, vs.Minimum);
		}

        public void ScrollToTop()
        {
            // Top is reset directly as well as through Value, because ValueChanged does not fire
            // when Value is already 0.
            contents.Top = 0;
            vs.Value = 0;
        }
	}
}	
