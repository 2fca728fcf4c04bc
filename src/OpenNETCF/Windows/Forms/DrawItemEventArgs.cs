using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Owner-draw item data carrying graphics, bounds, index, state and colours.
	/// </summary>
	public class DrawItemEventArgs : EventArgs
	{
		private Color   backColor;
		private Color   foreColor;
		private Font    font;
		private int     index;
		private Graphics    graphics;
		private Rectangle   rect;
		private DrawItemState state;

		public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state, Color foreColor, Color backColor)
		{
			this.graphics = graphics;
			this.font = font;
			this.rect = rect;
			this.index = index;
			this.state = state;
			this.foreColor = foreColor;
			this.backColor = backColor;
		}//eof constructor 1


		/// <summary>
		/// Without explicit colours it uses the system control text and window colours.
		/// </summary>
		public DrawItemEventArgs(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state)
		{
			this.graphics = graphics;
			this.font = font;
			this.rect = rect;
			this.index = index;
			this.state = state;
			this.foreColor = SystemColors.ControlText;
			this.backColor = SystemColors.Window;
		}//eof constructor 2


		/// <summary>
		/// Gets the rectangle that represents the bounds of the item to be drawn.
		/// </summary>
		public Rectangle Bounds 
		{
			get {return rect;}
		}//eop Bounds


		public virtual void DrawBackground()
		{
			Brush brush;
			// Equality test: a state combining Selected with other flags gets the normal back
			// colour.
			if (this.state == DrawItemState.Selected)
			{
				brush = new SolidBrush(SystemColors.Highlight);
			}
			else
			{
				brush = new SolidBrush(this.backColor);
			}

			// Fill is inset one pixel left and top and one pixel shorter, leaving the separator
			// lines visible.
			Rectangle rect =  new Rectangle(this.rect.X + 1, this.rect.Y, this.rect.Width, this.rect.Height - 1);
			rect.Y += 1;
			graphics.FillRectangle(brush, rect);
			brush.Dispose();
		}//eof DrawBackground


		public virtual void DrawBackground(Color color)
		{
			Brush brush = new SolidBrush(color);
			Rectangle rect =  new Rectangle(this.rect.X + 1, this.rect.Y, this.rect.Width, this.rect.Height - 1);
			rect.Y += 1;
			graphics.FillRectangle(brush, rect);
			brush.Dispose();
		}//eof DrawBackground

		public virtual void DrawBackground(Color color, Rectangle rect)
		{
			Brush brush = new SolidBrush(color);
			Rectangle newRect =  new Rectangle(rect.X + 1, rect.Y, rect.Width, rect.Height - 1);
			newRect.Y += 1;
			graphics.FillRectangle(brush, newRect);
			brush.Dispose();
		}//eof DrawBackground
		
		public virtual void DrawBackground(Color color, Rectangle rect, Control ctrl)
		{
			Brush brush = new SolidBrush(color);
			// Fill is also made 15 px narrower so it stays clear of the right edge area.
			Rectangle newRect =  new Rectangle(rect.X + 1, rect.Y, rect.Width - 15, rect.Height - 1);
			newRect.Y += 1;
			graphics.FillRectangle(brush, newRect);
			brush.Dispose();
		}//eof DrawBackground

		public virtual void DrawFocusRectangle()
		{
			Rectangle focusRect = this.rect;
			// Shrunk by one on width then inflated by -1 horizontally so the outline fits inside
			// the item bounds.
			focusRect.Width -= 1;
			focusRect.Inflate(-1,0);
			
			using (Pen pen = new Pen(SystemColors.Highlight))
				graphics.DrawRectangle(pen, focusRect);
												
		}//eof DrawFocusRectangle

		/// <summary>
		/// Gets the state of the item to be drawn, 
		/// use bitwise operations to determine which bits are set. 
		/// </summary>
		public DrawItemState State 
		{
			get { return state; }
		}


		/// <summary>
		/// Gets the graphics surface to draw the item on.
		/// </summary>
		public Graphics Graphics
		{
			get { return graphics; }
			set { graphics = value; }
		}


		/// <summary>
		/// Gets the index value of the item to be drawn.
		/// </summary>
		public int Index 
		{
			get { return index; }
		}


		/// <summary>
		/// Contains the font assigned to the item being drawn
		/// e.g., the font property of the listbox. 
		/// </summary>
		public Font Font 
		{
			get { return font; }
		}


		/// <summary>
		/// Contains the background color assigned to the item being drawn
		/// e.g., the background color of the listbox. 
		/// </summary>
		public Color BackColor 
		{
			get { return backColor; }
		}


		/// <summary>
		/// Contains the foreground color assigned to the item being drawn
		/// e.g., the foreground color of the listbox. 
		/// </summary>
		public Color ForeColor 
		{
			get { return foreColor; }
		}
	}//eop DrawItemEventArgs
}
