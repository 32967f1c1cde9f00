/*
 * A Label that behaves like a link: when the mouse enters, the text is underlined and the hand
 * cursor shows, and when it leaves, the font goes back to regular and the cursor to default.
 * SetActivity switches the background between ActiveColor and the system control color.
 * GetTextSize and GetTextWidth measure the current Text in the current Font. The constructor makes
 * the text blue and the highlight color green, after InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CommonLib.components
{
    public class HyperLabel : Label
    {
        /// <summary>
        /// Holds the last value passed to SetActivity; only SetActivity reads or writes it.
        /// </summary>
        bool activeView = false;
        Color _activeColor;
        private System.ComponentModel.IContainer components = null;
        public Color ActiveColor
        {
            get { return _activeColor; }
            set { _activeColor = value; }
        }
        public HyperLabel()
        {
            InitializeComponent();
            ForeColor = Color.Blue;
            this.ActiveColor = Color.Green;
        }

        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            // Replaces the whole style with Underline only, so bold or italic set earlier is
            // dropped.
            this.Font = new Font(this.Font, FontStyle.Underline);
            this.Cursor = Cursors.Hand;
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            // Back to Regular, not to the style in use before the mouse entered.
            this.Font = new Font(this.Font, FontStyle.Regular);
            this.Cursor = Cursors.Default;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Подсвечивает фон
        /// </summary>
        public void SetActivity(bool active)
        {
            // ActiveColor is read at call time, so changing it later does not recolor an already
            // active label until SetActivity(true) runs again.
            activeView = active;
            if (activeView)
            {
                this.BackColor = ActiveColor;
            }else
            {
                this.BackColor = SystemColors.Control;
            }
        }
        public SizeF GetTextSize()
        {
            // The 1x1 bitmap only supplies a Graphics object to measure with; nothing is drawn on
            // it.
            Bitmap b = new Bitmap(1, 1);
            using (Graphics img = Graphics.FromImage(b))
            {
                Font f = this.Font;
                SizeF sz = img.MeasureString(this.Text, f);

                return sz;
            } 
        }
        public int GetTextWidth()
        {
            // The cast truncates, so a measured width of 57.8 gives 57.
            int W = (int)GetTextSize().Width;
            return W;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
