/*
 * A user-drawn grid control. initRows creates five rows of default height and five column widths.
 * The Paint handler draws one horizontal line per row and one vertical line per column at the
 * running totals, then fills curRect when it holds a value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CommonLib.components.excel
{
    public class ExcelGrid : UserControl
    {
        List<int> columns = new List<int>();
        List<ERow> list = new List<ERow>();
        Rectangle? curRect = null;
        private System.ComponentModel.IContainer components = null;
        public ExcelGrid()
        {
            InitializeComponent();
            // UserPaint together with OptimizedDoubleBuffer and AllPaintingInWmPaint makes the
            // control paint itself through an off-screen buffer during the paint message, which
            // avoids flicker.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            initRows();
        }

        private void initRows()
        {
            int min = 0;
            for (int i = 0; i < 5; i++)
            {
                ERow r = new ERow();
                min += i*ERow.DEF_HEIGHT;
                r.Min = min;
                list.Add(r);
            }
            for (int i = 0; i < 5; i++)
            {
                columns.Add(50);
            }
            // Columns end up 50, 50, 80, 50 and 50 wide, so the vertical lines land at x = 50,
            // 100, 180, 230 and 280.
            columns[2] = 80;
        }

        private void ExcelGrid_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int H = 0;
            for (int i = 0; i < list.Count; i++)
            {
                // Each line goes at the bottom of its row: five rows of 20 give y = 20, 40, 60, 80
                // and 100. Row Min plays no part here.
                H +=  list[i].Height;
                using (Pen pen = new Pen(Color.FromArgb(0, 0x00, 0xFF), 0.25f)) g.DrawLine(pen, 0, H, Width, H);
            }
            int W = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                W +=  columns[i];
                using (Pen pen = new Pen(Color.FromArgb(0, 0x00, 0xFF), 0.25f)) g.DrawLine(pen, W, 0, W, Height);
            }

            if (curRect.HasValue)
                using (SolidBrush brush = new SolidBrush(Color.LightYellow)) g.FillRectangle(brush, curRect.Value);
        }

        private void drawLines()
        {
        }

        private void ExcelGrid_MouseDown(object sender, MouseEventArgs e)
        {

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
            this.SuspendLayout();
            // 
            // ExcelGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ExcelGrid";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ExcelGrid_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExcelGrid_MouseDown);
            this.ResumeLayout(false);
        }

    }
}
