using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace MW.Controls
{
    /// <summary>
    /// The ListItem control is not a true Windows Forms control. 
    /// It is a light-weight control used when creating a menu or page view control.
    /// </summary>
    public class ListItem : Component
    {
        /// <summary>
        /// Initialize a new instance of the ListItem class.
        /// </summary>
        public ListItem()
        {
            font = MW.Core.Global.DefFont;
            foreColor = Color.Black;
        }

        /// <summary>
        /// Initialize a new instance of the ListItem class.
        /// </summary>
        /// <param name="text">The text displayed on the ListItem.</param>
        public ListItem(string text)
            : this()
        {
            this.text = text;
        }

        public ListItem(string text, int imageIndex)
            : this()
        {
            this.text = text;
            this.imageIndex = imageIndex;
        }

        public override string ToString()
        {
            // Text starts as an empty string, but the Text setter accepts null, so this can return
            // null.
            return text;
        }

        private string text = "";
        /// <summary>
        /// Gets and sets the text associated with this ListItem. 
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                // The owning view is redrawn only while the item is attached; changes made before
                // Parent is set are stored without any redraw. The other display setters follow
                // the same rule.
                if (null != parent)
                    parent.Invalidate();
            }
        }

        private Font font;
        /// <summary>
        /// Gets and sets the font of the text displayed by the ListItem.
        /// </summary>
        public Font Font
        {
            get { return font; }
            set
            {
                font = value;
                if (null != parent)
                    parent.Invalidate();
            }
        }

        private Color foreColor;
        /// <summary>
        /// Gets and sets the color of the ListItem text.
        /// </summary>
        public Color ForeColor
        {
            get { return foreColor; }
            set
            {
                foreColor = value;
                if (null != parent)
                    parent.Invalidate();
            }
        }

        mwMenuViewControl parent = null;
        /// <summary>
        /// internal use only
        /// </summary>
        internal mwMenuViewControl Parent
        {
            get { return parent; }
            // Assigning the parent does not invalidate it, so the owner must redraw itself after
            // attaching or detaching items.
            set { parent = value; }
        }

        /// <summary>
        /// There is no public setter; only code in this assembly can assign the list.
        /// </summary>
        internal ImageList imageList = null;
        /// <summary>
        /// Gets a value indicating the ImageList that is assigned to the control.
        /// </summary>
        public ImageList ImageList
        {
            get { return imageList; }
        }

        /// <summary>
        /// Stays at -1 until set, which is below any zero-based image list index.
        /// </summary>
        private int imageIndex = -1;
        /// <summary>
        /// Gets or sets the image list index value of the image displayed on the ListItem.
        /// </summary>
        public int ImageIndex
        {
            get { return imageIndex; }
            set
            {
                imageIndex = value;
                if (null != parent)
                    parent.Invalidate();
            }
        }

        /// <summary>
        /// Unlike the display properties, setting Tag or Action never redraws the parent.
        /// </summary>
        private object tag;
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        private object action;
        public object Action
        {
            get { return action; }
            set { action = value; }
        }
        private Color startColor;
        private Color endColor;

    }
}
