/*
 * A ProgressBar whose helpers set, step or reset the value, then call Application.DoEvents so the
 * bar repaints during long work on the UI thread.
 */
using System.Windows.Forms;

namespace CommonLib.components
{
    public class ProgressBarExt : ProgressBar
    {
        public void setProgress(int max, int val)
        {
            this.Maximum = max;
            this.Value = val;
            Application.DoEvents();
        }
        public void inc()
        {
            // Stops at Maximum, so extra calls leave the bar full rather than going past the
            // range.
            if (Value < Maximum) this.Value =  this.Value + 1;
            Application.DoEvents();
        }
        public void reset()
        {
            this.Maximum = 100;
            this.Value = 0;
            Application.DoEvents();
        }
    }
}
