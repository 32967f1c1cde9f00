/*
 * A RichTextBox used as a log that other threads can write to. PrintThroughInvoke hands a string
 * to Control.Invoke, which runs printFunc on the control's thread. printFunc appends the string as
 * a new line and scrolls to it. With CutBigText on, the whole text is dropped at once when it
 * grows past 100000 characters.
 */
using System.Windows.Forms;
using System.ComponentModel;
using CommonLib;

namespace CommonLib.components
{
    public class RichTextBoxThreaded:RichTextBox
    {
        #region private Field

        private PrintTextToRichTextBoxDelegate print = null;
        private bool _cutBigText;

        public bool CutBigText
        {
            get { return _cutBigText; }
            set { _cutBigText = value; }
        }
        #endregion


        #region ================================= components  ====================================

        private System.ComponentModel.IContainer components = null;
        #endregion  ================================= components  ====================================


        public RichTextBoxThreaded()
        {
            InitializeComponent();
            // Off by default, so all text is kept unless a caller turns this on.
            this.CutBigText = false;
            print = new CommonLib.PrintTextToRichTextBoxDelegate(printFunc);
        }

        #region  ====================== внешние функции ==================================
        private void printFunc(string s)
        {
            // Example: with CutBigText on and 100001 characters present, everything is cleared and
            // s becomes the first line; at exactly 100000 nothing is cleared.
            if (CutBigText && Text.Length > 100000) Text = "";
            this.AppendText(s+"\r\n");

            // AppendText leaves the caret at the end, so this brings the new line into view.
            this.ScrollToCaret();
        }

        public void PrintThroughInvoke(string s)
        {
            if(print!=null)
                this.Invoke(print,new object[]{s});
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
