/*
 * Double-buffered user control that serves as a drawing surface. Its own Draw method fills a fixed
 * white 100×200 rectangle at (10,10) and ignores the page list. InitializeComponent gives it a
 * 148×148 single border, and Dispose releases the designer container.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace ViewHtml {
    public class DrawPanel : UserControl {
        private System.ComponentModel.IContainer components = null;

        public DrawPanel() {
            InitializeComponent();
            // Painting goes through an off-screen buffer, so stacks of pages drawn by a Paint
            // handler on this panel do not flicker.
            DoubleBuffered = true;
        }

        internal void Draw(System.Drawing.Graphics g, List<Page> pages) {
            System.Drawing.Rectangle r = new System.Drawing.Rectangle(10,10,100,200);
            g.FillRectangle(System.Drawing.Brushes.White, r);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Name = "DrawPanel";
            this.Size = new System.Drawing.Size(148, 148);
            this.ResumeLayout(false);
        }
    }
}
