// Stand-in for OpenNETCF.Windows.Forms.OwnerDrawnList: a list control whose rows the subclass draws
// (mwPayList and mwMenuViewControl in src/MW/Controls), written from those subclasses. It draws the
// visible rows through OnDrawItem, the selected one in the Selected state, scrolls when the rows
// outgrow it (with a vertical scroll bar when ShowScrollbar is on), moves the selection with the
// Up and Down keys and a tap, and raises Activate on Enter and on a tap of a row.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Owner-drawn list of rows of one height. The subclass keeps the items (BaseItems), calls
	/// RefreshItems when they change and draws each row in OnDrawItem.
	/// </summary>
	public abstract class OwnerDrawnList : Control
	{
		private VScrollBar vScroll;
		private int itemHeight;
		private int selectedIndex = -1;
		private int topIndex = 0;
		private bool showScrollbar = false;
		/// <summary>
		/// Row under the stylus when it went down; a tap activates only when it comes up on the
		/// same row.
		/// </summary>
		private int pressedIndex = -1;

		/// <summary>
		/// Properties of the bound rows, by name, for BuildItemForRow and DisplayMember. The
		/// stand-in binds no data source (no caller binds one), so it stays null.
		/// </summary>
		protected PropertyDescriptorCollection m_properties;

		/// <summary>
		/// The selected row was chosen: Enter, or a tap of the row.
		/// </summary>
		public event EventHandler Activate;

		protected OwnerDrawnList()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			// One line of the control's font until the subclass sets its own height.
			itemHeight = Font.Height;

			vScroll = new VScrollBar();
			vScroll.Dock = DockStyle.Right;
			vScroll.Visible = false;
			vScroll.TabStop = false;
			vScroll.ValueChanged += new EventHandler(OnScrollValueChanged);
			Controls.Add(vScroll);
		}

		/// <summary>
		/// The items shown, one per row.
		/// </summary>
		protected abstract IList BaseItems { get; }

		/// <summary>
		/// Height of every row in pixels.
		/// </summary>
		public virtual int ItemHeight
		{
			get { return itemHeight; }
			set
			{
				if (itemHeight == value)
					return;
				itemHeight = value;
				RefreshItems();
			}
		}

		/// <summary>
		/// Shows a vertical scroll bar while the rows do not fit.
		/// </summary>
		public bool ShowScrollbar
		{
			get { return showScrollbar; }
			set
			{
				showScrollbar = value;
				RefreshItems();
			}
		}

		/// <summary>
		/// Index of the selected row, -1 for none. An index set before its row exists waits for it
		/// (and reads -1 meanwhile): setting 0 on an empty list selects the first row added.
		/// </summary>
		public int SelectedIndex
		{
			get { return (selectedIndex < BaseItems.Count) ? selectedIndex : -1; }
			set
			{
				selectedIndex = value;
				EnsureVisible(selectedIndex);
				Invalidate();
			}
		}

		/// <summary>
		/// Name of the property of a bound row that gives its text (see BuildItemForRow); empty, as no
		/// rows are bound.
		/// </summary>
		public string DisplayMember
		{
			get { return ""; }
		}

		/// <summary>
		/// Makes the item of a bound row; the subclass adds it to its items.
		/// </summary>
		protected virtual object BuildItemForRow(object row)
		{
			return row;
		}

		/// <summary>
		/// Call after the items changed: keeps the selection within them (while there are any), sets
		/// up the scroll bar and redraws.
		/// </summary>
		public void RefreshItems()
		{
			int count = BaseItems.Count;
			if (count > 0 && selectedIndex >= count)
				selectedIndex = count - 1;
			UpdateScroll();
			Invalidate();
		}

		/// <summary>
		/// Draws one row. The stand-in has nothing to add to what the subclass draws.
		/// </summary>
		protected virtual void OnDrawItem(object sender, DrawItemEventArgs e)
		{
		}

		protected virtual void OnActivate(EventArgs e)
		{
			if (Activate != null)
				Activate(this, e);
		}

		#region Layout

		/// <summary>
		/// Rows that fit wholly in the control, at least one.
		/// </summary>
		private int VisibleRows
		{
			get { return Math.Max(1, ClientSize.Height / itemHeight); }
		}

		/// <summary>
		/// Width of the rows: the client area less the scroll bar while it shows.
		/// </summary>
		private int RowWidth
		{
			get { return ClientSize.Width - (vScroll.Visible ? vScroll.Width : 0); }
		}

		private void UpdateScroll()
		{
			int count = BaseItems.Count;
			int visible = VisibleRows;
			int maxTop = Math.Max(0, count - visible);
			if (topIndex > maxTop)
				topIndex = maxTop;
			if (topIndex < 0)
				topIndex = 0;

			bool needed = showScrollbar && count * itemHeight > ClientSize.Height;
			if (needed)
			{
				vScroll.Minimum = 0;
				vScroll.Maximum = count - 1;
				vScroll.LargeChange = visible;
				vScroll.SmallChange = 1;
				vScroll.Value = topIndex;
			}
			if (vScroll.Visible != needed)
				vScroll.Visible = needed;
		}

		/// <summary>
		/// Scrolls so that the row is wholly shown.
		/// </summary>
		private void EnsureVisible(int index)
		{
			if (index < 0 || index >= BaseItems.Count)
				return;
			if (index < topIndex)
				topIndex = index;
			else if (index >= topIndex + VisibleRows)
				topIndex = index - VisibleRows + 1;
			UpdateScroll();
		}

		/// <summary>
		/// Row at a point of the client area, -1 for none.
		/// </summary>
		private int IndexFromPoint(int x, int y)
		{
			if (x < 0 || x >= RowWidth || y < 0)
				return -1;
			int index = topIndex + y / itemHeight;
			return (index < BaseItems.Count) ? index : -1;
		}

		private void OnScrollValueChanged(object sender, EventArgs e)
		{
			if (topIndex != vScroll.Value)
			{
				topIndex = vScroll.Value;
				Invalidate();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScroll();
			EnsureVisible(selectedIndex);
			Invalidate();
		}

		#endregion

		#region Drawing

		protected override void OnPaint(PaintEventArgs e)
		{
			IList items = BaseItems;
			int width = RowWidth;
			for (int i = topIndex; i < items.Count; i++)
			{
				int y = (i - topIndex) * itemHeight;
				if (y >= ClientSize.Height)
					break;
				Rectangle bounds = new Rectangle(0, y, width, itemHeight);
				// The row's bottom line lies on the next row's first pixel, so a row is drawn when
				// that pixel needs it too.
				if (!e.ClipRectangle.IntersectsWith(new Rectangle(0, y, width, itemHeight + 1)))
					continue;
				DrawItemState state = (i == selectedIndex) ? DrawItemState.Selected : DrawItemState.None;
				OnDrawItem(this, new DrawItemEventArgs(e.Graphics, Font, bounds, i, state, ForeColor, BackColor));
			}
			base.OnPaint(e);
		}

		#endregion

		#region Keys and taps

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Return:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
				return;

			int count = BaseItems.Count;
			int selected = SelectedIndex;
			switch (e.KeyCode)
			{
				case Keys.Up:
					if (count > 0)
						SelectedIndex = Math.Max(selected - 1, 0);
					e.Handled = true;
					break;
				case Keys.Down:
					if (count > 0)
						SelectedIndex = Math.Min(selected + 1, count - 1);
					e.Handled = true;
					break;
				case Keys.Return:
					e.Handled = true;
					if (selected >= 0)
						OnActivate(EventArgs.Empty);
					break;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			pressedIndex = IndexFromPoint(e.X, e.Y);
			if (pressedIndex >= 0)
				SelectedIndex = pressedIndex;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			int index = IndexFromPoint(e.X, e.Y);
			bool tapped = index >= 0 && index == pressedIndex && index == SelectedIndex;
			pressedIndex = -1;
			if (tapped)
				OnActivate(EventArgs.Empty);
		}

		#endregion
	}
}
