/*
 * Holds the display data for one entry of an mwPayList: its text, font, color and image index,
 * plus free Tag and Action objects. The Text, Font, ForeColor and ImageIndex setters ask the
 * owning list to repaint through Invalidate once the item has a parent, which is set through the
 * internal Parent property.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using MW.Core;

namespace MW.Controls {

    public class PaymentItem : System.ComponentModel.Component {
        private String text = "";
        private int imageIndex = -1;
        /// <summary>
        /// Internal with only a getter here, so only code in this assembly can assign the list.
        /// </summary>
        internal ImageList imageList = null;
        private mwPayList parent = null;
        private Font font;
        private Color foreColor;

        public PaymentItem() {
            font = Global.DefFont;
            foreColor = Color.Black;
        }
        /// <summary>
        /// Chains to the parameterless constructor so the default font and black color are still
        /// applied.
        /// </summary>
        public PaymentItem(String text) : this() {
            this.text = text;
        }
        public PaymentItem(String text, int imageIndex) : this() {
            this.text = text;
            this.imageIndex = imageIndex;
        }
        public override string ToString() {
            return text;
        }
        public String Text {
            get { return text; }
            set {
                text = value;
                // With no parent the new value is only stored and no repaint is requested.
                if (parent != null) {
                    parent.Invalidate();
            }
            }
        }
        public Font Font {
            get { return font; }
            set {
                font = value;
                if (parent != null) {
                    parent.Invalidate();
                }
            }
        }
        public Color ForeColor {
            get { return foreColor; }
            set {
                foreColor = value;
                if (parent != null) {
                    parent.Invalidate();
                }
            }
        }
        internal mwPayList Parent {
            get { return parent; }
            // Assigning the parent does not itself call Invalidate.
            set { parent = value; }
        }
        public ImageList ImageList {
            get { return imageList; }
        }
        public int ImageIndex {
            get { return imageIndex; }
            set {
                imageIndex = value;
                if (parent != null) {
                    parent.Invalidate();
                }
            }
        }

        private object tag;
        /// <summary>
        /// Tag and Action do not affect drawing, so their setters skip Invalidate.
        /// </summary>
        public object Tag {
            get { return tag; }
            set { tag = value; }
        }

        private object action;
        public object Action {
            get { return action; }
            set { action = value; }
        }

        private Color startColor;
        private Color endColor;
    }

}
