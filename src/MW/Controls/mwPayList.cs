/*
 * Shows payment entries as an owner-drawn list with an optional icon, a highlight or a
 * background-image strip, and an optional separator under each row. Items live in the nested
 * ItemCollection, whose Add methods copy the list's Font and ForeColor into each item, set its
 * Parent and call RefreshItems so the base list redraws. OnDrawItem reads items by index from that
 * same collection. BuildItemForRow turns each data-bound row into text and sends it through
 * Add(string). The color setters rebuild their brush or pen and repaint, and assigning ImageList
 * pushes the list into existing items and may enlarge ItemHeight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using OpenNETCF.Windows.Forms;
using MW.Core;

namespace MW.Controls
{
    /// <summary>
    /// Represents the list of Payments from provider
    /// </summary>
    public class mwPayList : OpenNETCF.Windows.Forms.OwnerDrawnList
    {
        // adds a little more space at the left edge
        const int DRAW_OFFSET = 4;
        /// <summary>
        /// Shared with the items: the ImageList setter copies it into each item, and OnDrawItem
        /// picks icons from it by each item's ImageIndex.
        /// </summary>
        private System.Windows.Forms.ImageList imageList = null;
        private ItemCollection itemList;
        private Color colorEvenItem;
        private Brush evenItemBrush;
        private Color lineColor;
        /// <summary>
        /// Used by OnDrawItem for the bottom line when showLines is true; the constructor sets
        /// LineColor, so the pen exists before the first paint.
        /// </summary>
        private Pen penLine;
        private bool showLines;
    /// <summary>
    /// Chooses between text wrapped inside the row bounds and a single vertically centered line;
    /// GetItemHeight also doubles its height when this is true.
    /// </summary>
    private bool wrapText = false;

    /// <summary>
    /// Collection of PaymentItems
    /// </summary>
    public mwPayList.ItemCollection Items
    {
      // The constructor creates the collection if BaseItems has not already done so, so this is
      // set once construction ends.
      get { return this.itemList; }
    }
    /// <summary>
    /// Collection of PaymentItems
    /// </summary>
        protected override System.Collections.IList BaseItems
        {
            get
            {
                // Created here as well as in the constructor; whichever runs first makes the
                // single collection and the other reuses it.
                if(this.itemList == null)
                {
                    this.itemList = new ItemCollection(this);
                }
                return this.itemList;
            }
        }
    /// <summary>
    /// Color of the even items
    /// </summary>
        public Color EvenItemColor
        {
            get { return colorEvenItem; }
            set 
            { 
                // An unchanged color skips the rebuild and repaint; otherwise the old brush is
                // disposed before the new one replaces it.
                if (colorEvenItem != value)
                {
                    colorEvenItem = value;
                    if(evenItemBrush != null)
                        evenItemBrush.Dispose();
                    evenItemBrush = new SolidBrush(value);
                    Invalidate();
                }
            }
        }
    /// <summary>
    /// Color of the line at the bottom of each item
    /// </summary>
        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                // Same pattern as EvenItemColor: the previous pen is disposed and the next paint
                // draws lines with the new one.
                if (lineColor != value)
                {
                    lineColor = value;
                    if(penLine != null)
                        penLine.Dispose();
                    penLine = new Pen(value);
                    Invalidate();
                }
            }
        }
    /// <summary>
    /// Show/hide the lines at the bottom of each item
    /// </summary>
        public bool ShowLines
        {
            get { return showLines; }
            // The setter requests no repaint, so the change appears on the next redraw.
            set { showLines = value; }
        }
    /// <summary>
    /// Disable or enanble text wrap for long texts
    /// </summary>
    public bool WrapText
    {
      get { return wrapText; }
      // ItemHeight is not recomputed here; GetItemHeight reads this flag only when ImageList is
      // later set to null.
      set { wrapText  = value; }
    }
    /// <summary>
    /// Gets or sets the image list that contains the images that are displayed in the Payment list
    /// </summary>
    public System.Windows.Forms.ImageList ImageList
    {
      get { return imageList; }
      set
      {
        this.imageList = value;
        for (int i = 0; i < Items.Count; i++)
          Items[i].imageList = imageList;
        // Height only grows here: 16-pixel images with ItemHeight 14 give max(18, 14) = 18; with
        // no images GetItemHeight's text-based value is used the same way.
        if (imageList != null)
          ItemHeight = Math.Max(imageList.ImageSize.Height + 2, ItemHeight);
        else
          ItemHeight = Math.Max(GetItemHeight(), ItemHeight);
      }
    }

        /// <summary>
        /// ctor
        /// </summary>
        public mwPayList() : base()
        {
            // Colors go through the property setters rather than the fields so the even-item brush
            // and line pen are created now.
            this.ShowScrollbar = true;
            ForeColor = SystemColors.ControlText;
            EvenItemColor = SystemColors.Control;
            LineColor = SystemColors.ControlText;
            BackColor = SystemColors.Window;
            showLines = true;

      Width = 100;
            Height = 100;

      // Ensures one line of text fits: if "A" measures 13 pixels in Font and ItemHeight is 10,
      // ItemHeight becomes 13.
      using(Graphics graph = this.CreateGraphics())
        ItemHeight = Math.Max((int)graph.MeasureString("A", Font).Height, ItemHeight);

            if(this.itemList == null)
                this.itemList = new ItemCollection(this);
        }


        /// <summary>
        /// The collection's Add already calls RefreshItems; this also invalidates the control and
        /// returns the same item.
        /// </summary>
        internal PaymentItem AddItem(PaymentItem item)
        {
            itemList.Add(item);
            this.Invalidate();
            return item;
        }

        public override int ItemHeight
        {
            get
            {
                return base.ItemHeight;
            }
            set
            {
                base.ItemHeight = value;
            }
        }

        /// <summary>
        /// collection of payment items
        /// </summary>
        public class ItemCollection : CollectionBase
        {
            /// <summary>
            /// The owning list, which supplies Font and ForeColor to new items and is refreshed
            /// after Add, Remove, Insert and Clear.
            /// </summary>
            private mwPayList parent = null;

            internal ItemCollection(mwPayList parent)
            {
                this.parent = parent;
            }

            public PaymentItem Add(PaymentItem value)
            {
                // Any Font and ForeColor the item already had are overwritten with the list's
                // values.
                value.Font = this.parent.Font;
                value.ForeColor = this.parent.ForeColor;
                value.Parent = this.parent;
                List.Add( value );
                if(parent != null)
                    parent.RefreshItems();
       
                return value;
            }

            public PaymentItem Add( String value )
            {
                PaymentItem newItem = new PaymentItem(value);
                newItem.Parent = this.parent;
                newItem.Font = this.parent.Font;
                newItem.ForeColor = this.parent.ForeColor;
                // Contains uses PaymentItem's equality; on a match nothing is inserted, yet
                // RefreshItems still runs and the new item, not in the list, is returned.
                if(!List.Contains(newItem))
                    List.Add(newItem);

                parent.RefreshItems();    

                    return newItem;
            }

            public void Remove( PaymentItem value)
            {
                 List.Remove(value);
                 parent.RefreshItems();
            }

            public void Insert( int index, PaymentItem value )
            {
                // Stores the item as given, without the Font, ForeColor and Parent copying that
                // both Add methods perform.
                List.Insert(index, value);
                parent.RefreshItems();
            }

            public bool Contains( PaymentItem value )
            {
                 return List.Contains(value);
            }

            public PaymentItem this[int index]
            {
                get
                {
                    PaymentItem item = (PaymentItem)List[ index ];
                    return item;

                }
                set
                {
                    // Replacing an item here does not call RefreshItems.
                    List[index] = value;
                }
            }

            public void Clear()
            {
                base.Clear();
                parent.RefreshItems();
            }


            public PaymentItem this[string text]
            {
                get
                {
                    // Linear scan returning the first item whose Text equals the key exactly, case
                    // included; null when none matches.
                    foreach (PaymentItem info in List)
            {
                        if(info.Text == text)
                            return info;
                    }
                    return null;
                }
            }

            public int IndexOf(PaymentItem value)
            {
                return List.IndexOf(value);
            }
        }


        /// <summary>
        /// Draws an item of the list
        /// </summary>
        protected override void OnDrawItem(object sender, OpenNETCF.Windows.Forms.DrawItemEventArgs e)
        {
      Brush brush;
      PaymentItem itemInfo;

            // Works on a copy of the bounds; the text area starts DRAW_OFFSET pixels in, moves
            // right past any icon and moves DRAW_OFFSET again before the text.
            Rectangle rc2 = e.Bounds;
            rc2.X += DRAW_OFFSET;
      // Indexes outside the collection, such as -1, draw nothing.
      if (e.Index > -1 && e.Index < itemList.Count)
        itemInfo = itemList[e.Index];
      else
        return;

      if (itemInfo.ImageIndex > -1)
      {
        if (this.imageList != null)
        {
          Image image = this.imageList.Images[itemInfo.ImageIndex];

          if(image != null)
          {
              imageAttr = new ImageAttributes();

              // The icon is drawn at its natural size at x = 2, 3 pixels below the row top. With
              // row X 0 and a 16-pixel icon the text X goes 4, then 20, then 24.
              Rectangle destRect = new Rectangle(2,rc2.Y+3,image.Width,image.Height);

              e.Graphics.DrawImage(image, 
                                  destRect,
                                  0,0,image.Width,image.Height,GraphicsUnit.Pixel,imageAttr);
            rc2.X += image.Width;
          }
        }
      }
            

            // Only the exact Selected state gets the highlight colors; every other state value
            // takes the normal branch.
            if(e.State == OpenNETCF.Windows.Forms.DrawItemState.Selected)
            {
                e.DrawBackground(SystemColors.ActiveCaption, rc2, this);
                brush = new SolidBrush(SystemColors.HighlightText);
            }
            else
            {
                e.DrawBackground(BackColor, rc2);
                if(BackgroundImage != null)
                {           			
                    Rectangle rectFrom;
                    // The strip is taken from BackgroundImage at the row's own Y, so rows show
                    // matching parts of one picture; with lines on it starts one pixel lower and
                    // is one pixel shorter.
                    if(showLines)
                        rectFrom = new Rectangle(0,rc2.Y + 1,this.Width,rc2.Height-1);
                    else
                        rectFrom = new Rectangle(0,rc2.Y,this.Width,rc2.Height);

                    e.Graphics.DrawImage(BackgroundImage,0,rc2.Y+1,rectFrom,GraphicsUnit.Pixel);
                }
                brush = new SolidBrush(itemInfo.ForeColor);
            }

            rc2.X += DRAW_OFFSET;

            if(wrapText)
                e.Graphics.DrawString(itemInfo.Text, itemInfo.Font, brush, rc2);
            else
            {
                // Unwrapped text is centered vertically: a 20-pixel row with 13-pixel text gets a
                // top offset of (20 - 13) / 2 = 3.
                SizeF sf = e.Graphics.MeasureString(itemInfo.Text,itemInfo.Font);
                Rectangle rc = new Rectangle(rc2.X,rc2.Y+(rc2.Height-(int)sf.Height)/2,rc2.Width,(int)sf.Height);
                e.Graphics.DrawString(itemInfo.Text, itemInfo.Font, brush, rc );
            }

            // A new brush is made for each drawn item, so it is released here.
            if(brush != null)brush.Dispose();

            // The separator spans the full row width at e.Bounds.Bottom, unaffected by the icon
            // and text offsets.
            if(showLines)
                e.Graphics.DrawLine(penLine, 0, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom);
            base.OnDrawItem (sender, e);
        }

    /// <summary>
    /// Copies the image into a Bitmap and returns the color of its top-left pixel.
    /// </summary>
    private Color BackgroundImageColor(Image image)
    {
      Bitmap bmp = new Bitmap(image);
      Color clr = bmp.GetPixel(0,0);
      return clr;
    }

    /// <summary>
    /// Keeps the larger of the measured "A" height and the current ItemHeight, doubled when
    /// wrapping: 13 and 18 give 18, or 36 with wrapText.
    /// </summary>
    private int GetItemHeight()
    {
      int h;
      using (Graphics graph = this.CreateGraphics())
      {
        if (wrapText)
          h = 2 * Math.Max((int)graph.MeasureString("A", Font).Height, ItemHeight);
        else
          h = Math.Max((int)graph.MeasureString("A", Font).Height, ItemHeight);
      }
      return h;
    }

    /// <summary>
    /// Default ImageAttributes handed to DrawImage; OnDrawItem assigns a fresh instance before each
    /// icon it draws.
    /// </summary>
    ImageAttributes imageAttr = new ImageAttributes();
        protected override object BuildItemForRow(object row)
        {
            string text = "";
            // With DisplayMember set, the text is that member's value read from the row through
            // m_properties, otherwise the row's ToString; Add(string)'s equality check then
            // decides whether the row adds an entry.
            if (this.DisplayMember != null && this.DisplayMember != "")
                text = this.m_properties[this.DisplayMember].GetValue(row).ToString();
            else
                text = row.ToString();
            return this.itemList.Add(text);
        }
  }
}
