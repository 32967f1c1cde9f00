/*
 * Scrollable multi-page preview control with printing. Pages added through addPage are stacked
 * vertically in a docked DrawPanel. Page size comes from the first page in inches and is converted
 * with the DPI read at construction. calcScroll and SetScrollControlsH size the scroll bars when
 * pages or the panel change, and the Paint handler draws only pages the clip and vertical offset
 * reach. Print shows a dialog and feeds pages to a PrintDocument one per PrintPage event, sharing
 * printCurrentPage and printEndPage with the QueryPageSettings handler. Nothing is painted while
 * InLoading is true, its initial value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using ViewHtml;

namespace CommonLib.util.html {
    public class ViewHtmlComp : Control {

        private float POINTSIZEF = 72.27f;

        /// <summary>
        /// Captured once in init and used by every inch-to-pixel conversion below.
        /// </summary>
        float DpiX;
        float DpiY;

        /// <summary>
        /// _leftGap, _rightGap, pageGap and leftOffset are all in inches.
        /// </summary>
        float _leftGap = 0.1f;
        float _rightGap = 0.1f;
        /// <summary>
        /// Zoom divides the paint clip and scales the horizontal overflow test.
        /// </summary>
        float _zoom = 1;
        float pageGap = 0.1f;
        /// <summary>
        /// Fallback page width in inches when there are no pages; also the width given to generated
        /// test pages.
        /// </summary>
        int P_WIDTH = 1;
        float leftOffset = 0.1f;

        Panel panelBottom;
        Label lbl;

        List<Page> pages = new List<Page>();
        /// <summary>
        /// Starts true, so painting draws no pages until a caller sets InLoading to false.
        /// </summary>
        bool _InLoading = true;
        /// <summary>
        /// Set while a paint is in progress so a nested paint returns at once.
        /// </summary>
        bool _InPaint = false;

        public ViewHtmlComp() {
            init();

            
        }

        void createPages() {
            for (int i = 0; i < 5; i++) {
                var p = new Page("page " + i, i, P_WIDTH, 2);
                pages.Add(p);
            }

        }
        public void Print() {
            PrintDocument pd = new PrintDocument();
            pd.QueryPageSettings += new QueryPageSettingsEventHandler(pd_QueryPageSettings);
 
            pd.DocumentName = "mc.SourceFile";
            PrintDialog dialog = new PrintDialog {
                Document = pd,
                AllowSelection = true,
                AllowSomePages = true
            };
            pd.PrinterSettings.FromPage = 1;
            // The dialog's page limits follow the page count, numbered from 1.
            pd.PrinterSettings.ToPage = pages.Count;
            pd.PrinterSettings.MaximumPage = pages.Count;
            pd.PrinterSettings.MinimumPage = 1;
            pd.DefaultPageSettings.Landscape = false;
            if (dialog.ShowDialog() == DialogResult.OK) {
                try {
                    if (pd.PrinterSettings.PrintRange == PrintRange.Selection) {
                        // Selection is refused by throwing; the catch below reports it in a
                        // message box like any other printing error.
                        throw new System.NotSupportedException();
                    } else {
                        Print1(pd);
                    }
                } catch (Exception ex) {
                    MessageBox.Show("Print error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs before each page and reads the index that PrintPage advances, so each page gets its
        /// own orientation.
        /// </summary>
        void pd_QueryPageSettings(object sender, QueryPageSettingsEventArgs e) {
            e.PageSettings.Landscape = pages[printCurrentPage].IsHorizon;
        }

        /// <summary>
        /// Turns the dialog's 1-based range into 0-based indices; for example, SomePages 2–9 with 5
        /// pages becomes 1 to 4 after clamping.
        /// </summary>
        void Print1(PrintDocument pd) {
            int allPages = pages.Count;
            pd.PrintPage += new PrintPageEventHandler(PrintPage);
            printCurrentPage = -1;
            switch (pd.PrinterSettings.PrintRange) {
                case PrintRange.AllPages:
                    printCurrentPage = 0;
                    printEndPage = allPages - 1;
                    break;
                case PrintRange.Selection:
                    printCurrentPage = pd.PrinterSettings.FromPage - 1;
                    printEndPage = pd.PrinterSettings.FromPage - 1;
                    break;
                case PrintRange.SomePages:
                    printCurrentPage = pd.PrinterSettings.FromPage - 1;
                    if (printCurrentPage < 0) printCurrentPage = 0;
                    printEndPage = pd.PrinterSettings.ToPage - 1;
                    if (printEndPage >= allPages) printEndPage = allPages - 1;
                    break;
            }
            // Print raises QueryPageSettings and PrintPage for each page until HasMorePages is
            // false.
            pd.Print();
        }

        public int CountPages {
            get {
                return pages.Count;
            }
        }
        int printEndPage;
        int printCurrentPage;

        void PrintPage(object sender, PrintPageEventArgs e) {
            e.PageSettings.Landscape = pages[printCurrentPage].IsHorizon;

            // screen false makes Page use the printer's hundredths-of-an-inch units and its
            // printer margin offsets.
            pages[printCurrentPage].Draw(e.Graphics, 0, 0, false);
            printCurrentPage++;

            // For example, AllPages with 3 pages prints indices 0, 1 and 2, and then stops.
            if (printCurrentPage > printEndPage) e.HasMorePages = false; else e.HasMorePages = true;
        }

        /// <summary>
        /// The panel's current height in pixels.
        /// </summary>
        public float getDrawHt() {
            return _DrawPanel.Height;
        }

        private float PointsX(float x) {
            return x;
        }

        private float PointsY(float y) {
            return y;
        }

        /// <summary>
        /// Inches times DPI, truncated; for example, 2.1 inches at 96 DPI gives 201.
        /// </summary>
        private int toPixelsY(float inches) {
            return (int)(DpiY * inches);
        }
        private int toPixelsX(float inches) {
            return (int)(DpiX * inches);
        }
        /// <summary>
        /// Points (1/72 inch) to pixels.
        /// </summary>
        internal float PixelsX(float x) {
            return (float)(x * DpiX / 72f);
        }
        internal float PixelsY(float y) {
             return (float)(y * DpiY / 72f);
        }
        /// <summary>
        /// Sizes the vertical bar from the total stack height. For example, 5 pages 2 inches high
        /// with a 0.1 gap at 96 DPI gives (2.1×5 + 0.3)×96 = 1036. With a 400-pixel panel, Maximum
        /// becomes 636. The horizontal bar is refreshed in every case except an empty page list.
        /// </summary>
        private void calcScroll() {
            int v1 = _DrawPanel.Height;

            if (pages.Count == 0) {
                turnOff();
            } else {
                float d1 = pages[0].Height;
                _vScroll1.Minimum = 0;
                // All pages are assumed to be as high as the first one.
                _vScroll1.Maximum = toPixelsY((d1 + pageGap) * pages.Count + pageGap * 3);
                if (!(_vScroll1.Maximum > v1)) {
                    turnOff();
                    SetScrollControlsH();
                    return;
                }

                if (_vScroll1.Maximum > v1) {
                    _vScroll1.Maximum -= v1;
                }

                // Keeps the current position valid when the content shrinks.
                _vScroll1.Value = Math.Min(_vScroll1.Value, _vScroll1.Maximum);
                _vScroll1.Enabled = true;


                SetScrollControlsH();
            }


        }
        /// <summary>
        /// Resets to the top so painting starts from the first page.
        /// </summary>
        private void turnOff() {
            _vScroll1.Enabled = false;
            _vScroll1.Value = 0;
        }
        private float toInchesY(float pix) {
            float res = pix / DpiY;
            return res;
        }
        private float toInchesX(float pix) {
            float res = pix / DpiX;
            return res;
        }


        /// <summary>
        /// Enables horizontal scrolling only when the zoomed first page plus its side gaps is wider
        /// than the panel.
        /// </summary>
        private void SetScrollControlsH() {
            float width = pages.Count > 0 ? pages[0].Width : P_WIDTH;
            int clientScrnWidth = _DrawPanel.Width;
            // For example, a 1-inch page with 0.2 inch of gaps at 96 DPI is 115 pixels wide at
            // zoom 1.
            int actuaclScrnWidth = toPixelsX(_zoom * (width + _leftGap + _rightGap));
            if (!(actuaclScrnWidth > clientScrnWidth)) {
                _hScroll1.Enabled = false;
                _hScroll1.Value = 0;
            } else {

                _hScroll1.Minimum = 0;
                
                _hScroll1.Maximum = toPixelsX(width + _leftGap + _rightGap);
                // With a 100-pixel panel, Maximum = 115 − (100 − 19) = 34.
                _hScroll1.Maximum -= clientScrnWidth - toPixelsX(_leftGap + _rightGap);

                _hScroll1.Value = Math.Min(_hScroll1.Value, _hScroll1.Maximum);
                _hScroll1.Enabled = true;
            }
        }




        #region GUI
        private ToolStripButton b;
        private ToolStrip toolBar;
        private DrawPanel _DrawPanel;
        private VScrollBar _vScroll1;
        private HScrollBar _hScroll1;

        #endregion

        /// <summary>
        /// Reads the screen DPI, falling back to 96 if creating a Graphics fails, and then builds
        /// the child controls.
        /// </summary>
        void init() {
            Graphics g = null;
            try {
                g = this.CreateGraphics();
                DpiX = g.DpiX;
                DpiY = g.DpiY;
            } catch {
                DpiX = DpiY = 96;
            } finally {
                if (g != null) g.Dispose();
            }


            BackColor = Color.AliceBlue;

            SuspendLayout();
            _DrawPanel = new DrawPanel();
            _DrawPanel.BackColor = Color.Gray;
            
            _DrawPanel.Dock = DockStyle.Fill;
            _DrawPanel.Resize += new EventHandler(drawPanel_Resize);
            _DrawPanel.Paint += new PaintEventHandler(drawPanel_Paint);
            

            // The fill panel is added before the docked bars, so they claim their edges first and
            // the panel takes the space left over.
            this.Controls.Add(_DrawPanel);

            _vScroll1 = new VScrollBar();
            _vScroll1.Enabled = false;
            _vScroll1.Scroll += new ScrollEventHandler(vScroll_Scroll);

            _vScroll1.Dock = DockStyle.Right;

            _hScroll1 = new HScrollBar();
            _hScroll1.Scroll += new ScrollEventHandler(_hScroll1_Scroll);
            _hScroll1.Enabled = false;
            _hScroll1.Dock = DockStyle.Bottom;

            this.Controls.Add(_vScroll1);
            this.Controls.Add(_hScroll1);

            createToolBar();
            toolBar.Dock = DockStyle.Top;
            Controls.Add(toolBar);

            
            panelBottom = new Panel();
            panelBottom.Dock = DockStyle.Bottom;
            panelBottom.Height = 20;
            Controls.Add(panelBottom);
            lbl = new Label();
            lbl.Text = "test";
            panelBottom.Controls.Add(lbl);

            ResumeLayout(false);
        }

        private void _hScroll1_Scroll(object sender, ScrollEventArgs e) {
            if (_hScroll1.IsDisposed) return;
            // Nothing is repainted when the position did not change; the Paint handler reads the
            // scroll values directly.
            if (e.NewValue == _hScroll1.Value) return;
            _DrawPanel.Invalidate();
        }


        private void drawPanel_Resize(object sender, EventArgs e) {
            // The scroll ranges depend on the panel size, so they are recomputed before the
            // synchronous repaint.
            calcScroll();
            _DrawPanel.Refresh();
        }

        private void drawPanel_Paint(object sender, PaintEventArgs e) {
            // The flag is tested and set under a lock; the finally block below clears it.
            lock (this) {
                if (_InPaint)
                    return;
                _InPaint = true;

            }
            Graphics g = e.Graphics;
            try {
                if (pages.Count > 0 && !InLoading) {
                    float d1V = pages[0].Height;
                    float d1H = pages[0].Width;
                    // The clip is scaled back by the zoom into unzoomed pixels.
                    RectangleF clientRect = new RectangleF(
                     e.ClipRectangle.X / _zoom,
                     e.ClipRectangle.Y / _zoom,
                     e.ClipRectangle.Width / _zoom,
                     e.ClipRectangle.Height / _zoom);

                    // The vertical scroll value is a pixel offset into the stack of pages.
                    int displyOffsettedInCm = _vScroll1.Value;
                    // For example, offset 500 with a pitch of 2.1 inches at 96 DPI (201 px) gives
                    // the first page index 2.
                    // The clip's own top counts, so a repainted lower strip gets its own pages.
                    int pageCurrentIndex = (int)((displyOffsettedInCm + clientRect.Y) / toPixelsY(d1V + pageGap));
                    // One extra page is added so a partly visible last page is drawn; the index is
                    // clamped below.
                    int pageLastIndex = (int)((displyOffsettedInCm + clientRect.Y +
                         clientRect.Height) / toPixelsY(d1V + pageGap)) + 1;

                    // Returning from inside the try still runs the finally block, so the paint
                    // flag is cleared.
                    if (!(pageCurrentIndex < pages.Count))
                        return;// иногда в paint попадаем сразу после загрузки документа

                    if (pageCurrentIndex < 0) pageCurrentIndex = 0;
                    if (pageLastIndex >= pages.Count) pageLastIndex = pages.Count - 1;

                    for (int i = pageCurrentIndex; i <= pageLastIndex; i++) {
                        
                        int ptsOffset = toPixelsY(d1V + pageGap);
                        int pageTop = displyOffsettedInCm - i * ptsOffset;
                        int pageLeft = toPixelsX(leftOffset) - _hScroll1.Value;
                        // For example, page 2 with pitch 201, offset 500 and a 9-pixel gap gets t1
                        // = 9 − (500 − 402) = −89, starting 89 pixels above the panel.
                        int t1 = toPixelsY(pageGap) - pageTop;
                        int w1 = toPixelsX(d1H);
                        int h1 = toPixelsY(d1V);

                        Rectangle rect = 
                                new Rectangle(
                                pageLeft,
                                t1,
                                w1,
                                h1);

                        g.FillRectangle(Brushes.White, rect);
                        g.DrawRectangle(Pens.Blue, rect);
                        // Page contents are drawn in screen units, starting at that page's
                        // top-left corner.
                        pages[i].Draw(g, pageLeft, t1, true);
                    }
                    // Shows the 0-based range of pages just drawn.
                    lbl.Text = String.Format("{0}-{1}", pageCurrentIndex, pageLastIndex);
                }
            }
            catch (Exception ex) {
                Font f = new Font("Arial", 8.0f);

                try {
                    // Any failure during painting is shown as its message and stack trace at the
                    // panel's top-left instead of the pages.
                    g.DrawString(ex.Message + "\r\n" + ex.StackTrace, f, Brushes.Black, 0, 0);
                } finally {
                    if (f != null) f.Dispose();
                }
                return;
            } finally {
                lock (this) {
                    _InPaint = false;
                }
            }
        }

        /// <summary>
        /// Applies the action to each page in order.
        /// </summary>
        private void procPages(Action<Page> act) {
            for (int i = 0; i < pages.Count; i++) {
                act(pages[i]);
            }
        }

        public void InvalidateDrawPanel() {
            _DrawPanel.Invalidate();
        }

        private void vScroll_Scroll(object sender, ScrollEventArgs e) {
            if (_vScroll1.IsDisposed)
                return;
            // The same rule as for the horizontal bar: an unchanged value causes no repaint.
            if (e.NewValue == _vScroll1.Value)
                return;
            _DrawPanel.Invalidate();
        }

        private void createToolBar() {
            toolBar = new ToolStrip();
            b = new ToolStripButton();
            b.Text = "123";
            b.Click += new EventHandler(b_Click);
            toolBar.Items.Add(b);
        }

        void b_Click(object sender, EventArgs e) {
            _DrawPanel.BackColor = Color.Green;
        }

        public bool InLoading {
            get { return _InLoading; }
            set { _InLoading = value; }
        }

        private void RdlViewer_Layout(object sender, LayoutEventArgs e) {

        }

        /// <summary>
        /// Each added page immediately updates the scroll ranges; the page is not drawn until the
        /// next paint.
        /// </summary>
        public void addPage(Page p) {
            pages.Add(p);
            calcScroll();
        }
    }
}
