/*
 * A ProgressBar that another thread can update. ProgressThroughInvoke passes a (min, max, value)
 * triple to Control.Invoke, which runs sp on the control's own thread. sp divides the three
 * numbers by 100 and assigns them, which lets long totals fit the int-valued ProgressBar
 * properties. The constructor binds the delegate to sp.
 */
using System.Windows.Forms;
using System.ComponentModel;
using CommonLib;

namespace CommonLib.components
{
    public class ProgressBarThreaded:ProgressBar
    {
        #region private Field

        /// <summary>
        /// Invoke needs a delegate instance rather than a method group, so sp is wrapped here once
        /// in the constructor.
        /// </summary>
        private CommonLib.components.ProgressBarDelegate showProgress = null;

        #endregion
        #region ================================= components  ====================================

        private System.ComponentModel.IContainer components = null;
        #endregion  ================================= components  ====================================


        public ProgressBarThreaded()
        {
            InitializeComponent();
            showProgress += sp;
        }

        #region  ====================== внешние функции ==================================

        /// <summary>
        /// Example: min 1000, max 250000, value 120000 gives Minimum 10, Maximum 2500 and Value
        /// 1200; a value above max is clamped to 2500.
        /// </summary>
        private void sp(int min, long max, long value)
        {
            this.Minimum = min / 100;
            this.Maximum = (int)(max/100);
            this.Value = value>max?(int)(max / 100):(int)(value / 100);
        }

        public void ProgressThroughInvoke(int min, long max, long value)
        {
            // Invoke blocks the calling thread until sp has finished on the UI thread, and it
            // needs the control's handle to exist.
            if (showProgress != null)
                this.Invoke(showProgress, new object[] { min, max, value });
        }
        #endregion внешние функции

        #region  component Dispose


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
        #endregion component Dispose

        #region ================================= InitializeComponent ====================================
        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion реализация
    }
}
