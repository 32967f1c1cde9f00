/*
 * Models one printable page as an ordered list of items, with its size held in inches. Draw first
 * computes margins and a working area for either screen or printer. It then outlines that area in
 * black and draws each item with the margin corner as its origin. add appends items in drawing
 * order, and the default constructor sizes the page as A4 (8.27 × 11.69).
 */
using System.Collections.Generic;
using System.Drawing;
using CommonLib.util.html;
using System.Windows.Forms;
namespace ViewHtml
{
    public class Page
    {

        // margins
        public float HARD_X = 23.333f;
        /// <summary>
        /// Together with HARD_X, this is subtracted from the 78-unit margin only when drawing for a
        /// printer; on screen both offsets are zero.
        /// </summary>
        public float HARD_Y = 16.666f;
        public const int WORK_A4_WIDTH = 668;
        public const int WORK_A4_HEIGHT = 1011;

        private List<IPageItem> listPageItems = new List<IPageItem>();
        private float marginX;
        private float marginY;
        private float work_w;
        private float work_h;

        /// <summary>
        /// For print on A4: width 827, marginX = 78 − 23.333 = 54.667, work_w = 827 − 78×2 = 671.
        /// On screen at 96 DPI: width = (int)(827×0.96) = 793, marginX = 78, work_w = 793 − 156 =
        /// 637.
        /// </summary>
        private void calcMargins(Graphics g, bool screen) {
            float topLeftMarginInPixes = 78;

            float leftMarginInPixes = topLeftMarginInPixes;
            float topMarginInPixes = topLeftMarginInPixes;

            float HACK_X = HARD_X;
            float HACK_Y = HARD_Y;
            if (screen) {
                HACK_X = HACK_Y = 0;
            }

            marginX = leftMarginInPixes - HACK_X;
            marginY = topMarginInPixes - HACK_Y;

            // Inches become hundredths of an inch, which is the default unit of a printer
            // Graphics.
            float width = Width * 100;
            float height = Height * 100;
            if (screen) {
                // For the screen, the hundredths are turned into pixels at the device DPI,
                // truncated to int.
                width = toScreenX(g, (int)width);
                height = toScreenY(g, (int)height);
            }
            // HACK_X + marginX is always 78, so the work area is the page size minus 156 units in
            // both modes; only its position shifts.
            work_w = width - (HACK_X + marginX) * 2;
            work_h = height - (HACK_Y + marginY) * 2;

        }

        public Page() {
            // default settings - A4
            Width = 8.27f;
            Height = 11.69f;
            s = "test1";
        }
        private string s;
        private int x1;

        public Page(string s1, int x, int w, int h) {
            Width = w;
            Height = h;
            s = s1;
            x1 = x;

        }

        public void add(IPageItem pi) {
            listPageItems.Add(pi);
        }

        /// <summary>
        /// Converts hundredths of an inch to pixels; for example, 827 at 96 DPI gives (int)793.92 =
        /// 793.
        /// </summary>
        public static int toScreenX(Graphics g, int x) {
            return (int)(x * g.DpiX / 100f);
        }
        public static int toScreenY(Graphics g, int x) {
            return (int)(x * g.DpiY / 100f);
        }
        /// <summary>
        /// x and y are the page's top-left corner on the target. calcMargins runs first because the
        /// border and item origin depend on the screen flag and the device DPI.
        /// </summary>
        public void Draw(Graphics g, int x, int y, bool screen) {
            calcMargins(g, screen);
            int borderWidth = (int)marginX;
            int borderHeight = (int)marginY;

            if (screen) {
            }

            // border
            g.DrawRectangle(System.Drawing.Pens.Black, new System.Drawing.Rectangle(x + borderWidth, y + borderHeight, (int)work_w, (int)work_h));

            // draw page items
            foreach (IPageItem pi in listPageItems) {
                // Items get the margin corner as their base, so their own coordinates are relative
                // to the inner border.
                pi.Draw(g, borderWidth + x, borderHeight + y);
            }
        }

        /// <summary>
        /// Read by the print handlers to switch each printed page to landscape.
        /// </summary>
        public bool IsHorizon {
            get;
            set;
        }

        public string Text {
            get;
            set;
        }

       
        public float Width {
            get; 
            set;
        }

        public float Height {
            get; 
            set; 
        }
    }

}
