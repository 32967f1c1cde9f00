/*
 * Page item that draws a wheat-filled box and its text at the box's top-left, offset by the origin
 * handed to Draw.
 */
using System.Drawing;
namespace CommonLib.util.html
{
    public class PageItemGeneric : IPageItem
    {
        private int x, y, w, h;
        private string s;

        public PageItemGeneric(string s1, int x1, int y1, int w1, int h1) {
            s = s1; x = x1; y = y1; w = w1; h = h1;
        }
        #region IPageItem Members

        public void Draw(Graphics g, int xBase, int yBase) {
            g.FillRectangle(Brushes.Wheat, new Rectangle(xBase+x, yBase+y, w, h));
            // A 10-point Arial font is created for each call and disposed right after the text is
            // drawn.
            using (Font font = new Font("Arial", 10f))
                g.DrawString(s, font, Brushes.Black, new PointF(xBase+x, yBase+y));
        }

        #endregion
    }
}
