using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MW.Controls
{
    /// <summary>
    /// The list behind the main menu and the other menu screens: one row per ListItem, its icon
    /// from ImageList and its text. The Up and Down keys move the selection; Enter or a tap of a
    /// row raises Activate, and the screen then runs the Action of Items[SelectedIndex].
    /// </summary>
    public class mwMenuViewControl : OpenNETCF.Windows.Forms.OwnerDrawnList
    {
        // space between the left edge, the icon and the text
        const int DRAW_OFFSET = 4;

        private ItemCollection itemList;
        private ImageList imageList = null;
        private Color lineColor;
        private Pen penLine;
        private bool showLines = true;
        private bool wrapText = false;

        /// <summary>
        /// ctor
        /// </summary>
        public mwMenuViewControl() : base()
        {
            ForeColor = SystemColors.ControlText;
            BackColor = SystemColors.Window;
            LineColor = SystemColors.ControlText;
        }

        /// <summary>
        /// The rows of the menu.
        /// </summary>
        public mwMenuViewControl.ItemCollection Items
        {
            get { return (ItemCollection)BaseItems; }
        }

        /// <summary>
        /// Created on first read: the base class may ask for the items before this constructor
        /// body runs.
        /// </summary>
        protected override IList BaseItems
        {
            get
            {
                if (this.itemList == null)
                    this.itemList = new ItemCollection(this);
                return this.itemList;
            }
        }

        /// <summary>
        /// Icons of the rows, by ListItem.ImageIndex.
        /// </summary>
        public ImageList ImageList
        {
            get { return imageList; }
            set { imageList = value; }
        }

        /// <summary>
        /// Colour of the line under each row.
        /// </summary>
        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                if (penLine != null && lineColor == value)
                    return;
                lineColor = value;
                if (penLine != null)
                    penLine.Dispose();
                penLine = new Pen(value);
                Invalidate();
            }
        }

        /// <summary>
        /// Show/hide the line under each row.
        /// </summary>
        public bool ShowLines
        {
            get { return showLines; }
            set
            {
                showLines = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Long texts wrap within the row instead of being cut at its end.
        /// </summary>
        public bool WrapText
        {
            get { return wrapText; }
            set
            {
                wrapText = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Draws a row: the selected one on the highlight colour, the icon at the left, the text
        /// after it, and the line at the bottom.
        /// </summary>
        protected override void OnDrawItem(object sender, OpenNETCF.Windows.Forms.DrawItemEventArgs e)
        {
            ListItem item = itemList[e.Index];
            Rectangle bounds = e.Bounds;
            bool selected = (e.State == OpenNETCF.Windows.Forms.DrawItemState.Selected);
            // the last pixel row belongs to the line
            int height = showLines ? bounds.Height - 1 : bounds.Height;

            if (selected)
            {
                using (Brush back = new SolidBrush(SystemColors.Highlight))
                    e.Graphics.FillRectangle(back, bounds.X, bounds.Y, bounds.Width, height);
            }

            int x = bounds.X + DRAW_OFFSET;
            if (imageList != null && item.ImageIndex >= 0 && item.ImageIndex < imageList.Images.Count)
            {
                Size size = imageList.ImageSize;
                imageList.Draw(e.Graphics, x, bounds.Y + (height - size.Height) / 2, item.ImageIndex);
                x += size.Width + DRAW_OFFSET;
            }

            Rectangle textRect = new Rectangle(x, bounds.Y, Math.Max(0, bounds.Right - x - DRAW_OFFSET), height);
            using (Brush brush = new SolidBrush(selected ? SystemColors.HighlightText : item.ForeColor))
            using (StringFormat format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                if (!wrapText)
                {
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    format.Trimming = StringTrimming.EllipsisCharacter;
                }
                e.Graphics.DrawString(item.Text, item.Font, brush, textRect, format);
            }

            if (showLines)
                e.Graphics.DrawLine(penLine, bounds.X, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);

            base.OnDrawItem(sender, e);
        }

        /// <summary>
        /// Collection of the ListItems of a menu. An item added joins the menu (its Parent) and
        /// the menu is redrawn.
        /// </summary>
        public class ItemCollection : CollectionBase
        {
            private mwMenuViewControl parent;

            internal ItemCollection(mwMenuViewControl parent)
            {
                this.parent = parent;
            }

            public void Add(ListItem value)
            {
                List.Add(value);
            }

            public ListItem this[int index]
            {
                get { return (ListItem)List[index]; }
            }

            protected override void OnInsertComplete(int index, object value)
            {
                ((ListItem)value).Parent = parent;
                parent.RefreshItems();
            }
        }
    }
}
