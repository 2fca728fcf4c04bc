// Stand-in for OpenNETCF.Drawing.GraphicsEx and PenEx (extended drawing on a control, such as
// rectangles with round corners), drawing with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
	/// <summary>
	/// A pen of one colour, one pixel wide; it holds nothing to release.
	/// </summary>
	public class PenEx : IDisposable
	{
		private Color color;

		public PenEx(Color color)
		{
			this.color = color;
		}

		public Color Color
		{
			get { return color; }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Drawing surface of a control; Dispose releases it.
	/// </summary>
	public class GraphicsEx : IDisposable
	{
		private Graphics graphics;

		private GraphicsEx(Graphics graphics)
		{
			this.graphics = graphics;
		}

		/// <summary>
		/// Draws on the control's client area.
		/// </summary>
		public static GraphicsEx FromControl(Control control)
		{
			return new GraphicsEx(control.CreateGraphics());
		}

		/// <summary>
		/// Outline of the rectangle (right and bottom edges inside it) with corners rounded by
		/// ellipses of the given size. For example Size(20, 20) rounds each corner with a radius of 10.
		/// </summary>
		public void DrawRoundRectangle(PenEx pen, Rectangle rect, Size size)
		{
			if (rect.Width < 2 || rect.Height < 2)
				return;
			int w = Math.Min(size.Width, rect.Width - 1);
			int h = Math.Min(size.Height, rect.Height - 1);

			Rectangle r = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
			using (Pen p = new Pen(pen.Color))
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddArc(r.Left, r.Top, w, h, 180, 90);
				path.AddArc(r.Right - w, r.Top, w, h, 270, 90);
				path.AddArc(r.Right - w, r.Bottom - h, w, h, 0, 90);
				path.AddArc(r.Left, r.Bottom - h, w, h, 90, 90);
				path.CloseFigure();
				graphics.DrawPath(p, path);
			}
		}

		public void Dispose()
		{
			graphics.Dispose();
		}
	}
}
