/*
 * Appends log lines to a shared RichTextBox. Each write is routed to the control's owning thread
 * through Invoke. LogOut does nothing until rtf is set.
 */
using System.Windows.Forms;

namespace CommonLib
{
    public class RtfLogger
    {
        public static System.Windows.Forms.RichTextBox rtf;

        private static PrintTextToRichTextBoxDelegate PrintToRtf = new PrintTextToRichTextBoxDelegate(PrintFunc);

        private static void PrintFuncThread(string s)
        {
            // Invoke runs PrintFunc on the thread that owns rtf and waits for it to finish.
            rtf.Invoke(PrintToRtf, new object[] { s });
        }

        public static void LogOut(string s)
        {
            if (rtf != null)
                PrintFuncThread(s);
        }

        private static void PrintFunc(string str)
        {
            rtf.Text += str + "\n";
        }

    }//class
}
