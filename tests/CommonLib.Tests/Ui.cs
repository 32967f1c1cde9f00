/*
 * Test helpers. Culture.Run sets the current thread culture for the length of one action and
 * restores it even if the action throws. ModalCloser starts a background thread when constructed.
 * Every 100 ms that thread scans the application's open forms, records the text of each newly
 * visible one, and closes it on its own UI thread. A caller's handler can keep a form open. Forms
 * already open at construction are left alone, and Dispose stops the thread and waits for it. Test
 * parallelization is switched off for the assembly, since these helpers and the tests change the
 * thread culture, the open-form list and static logger settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CommonLib.Tests
{
    static class Culture
    {
        /// <summary>
        /// Выполняет a в культуре name ("" - инвариантная)
        /// </summary>
        public static void Run(string name, Action a)
        {
            // The previous culture is kept so the finally block can put it back whether the action
            // returns or throws.
            System.Globalization.CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // An empty name gives the invariant culture, with a dot as the decimal separator.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try { a(); } finally { Thread.CurrentThread.CurrentCulture = old; }
        }
    }

    /// <summary>
    /// Закрывает окна (MessageBox, диалоги), которые открывает проверяемый код, и запоминает их текст.
    /// </summary>
    public sealed class ModalCloser : IDisposable
    {
        /// <summary>
        /// Holds one entry per handled form: the form title, then every text found in it, joined by
        /// "|". It is written on the UI thread and read through All, hence the locks.
        /// </summary>
        public readonly List<string> Seen = new List<string>();
        /// <summary>
        /// Optional callback. Returning true keeps the form open; null or false closes it.
        /// </summary>
        readonly Func<Form, bool> handle;
        /// <summary>
        /// Forms that must not be handled again: those open at construction and each form already
        /// queued for closing.
        /// </summary>
        readonly HashSet<Form> skip;
        /// <summary>
        /// Volatile, so the polling loop sees the flag that Dispose sets from another thread.
        /// </summary>
        volatile bool stop;
        readonly Thread thread;

        public ModalCloser(Func<Form, bool> handle = null)
        {
            this.handle = handle;
            // Snapshot of the forms already open, so only windows opened by the code under test
            // are touched.
            skip = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        void Run()
        {
            while (!stop)
            {
                Thread.Sleep(100);
                Form[] forms;
                // OpenForms may change while it is being copied, which throws
                // InvalidOperationException. The pass is then skipped and retried after the next
                // sleep.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                foreach (Form f in forms)
                {
                    // A form without a handle cannot take BeginInvoke, so it waits for a later
                    // pass. Adding it to skip makes sure each form is queued only once.
                    if (skip.Contains(f) || !f.IsHandleCreated || !f.Visible) continue;
                    skip.Add(f);
                    // The text read and the close run on the form's own thread through
                    // BeginInvoke, because WinForms controls may only be used there.
                    f.BeginInvoke((Action)(() =>
                    {
                        lock (Seen) Seen.Add(f.Text + "|" + string.Join("|", AllTexts(f)));
                        if (handle == null || !handle(f)) f.Close();
                    }));
                }
            }
        }

        /// <summary>
        /// Walks the control tree depth first. It first yields private string fields declared on
        /// MessageBox types, then the non-empty Text of each child followed by the texts of that
        /// child's descendants.
        /// </summary>
        static IEnumerable<string> AllTexts(Control c)
        {
            // MessageBox у Mono рисует свой текст сам и держит его в закрытом поле
            foreach (var fi in c.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                if (fi.FieldType == typeof(string) && fi.DeclaringType.Name.Contains("MessageBox"))
                    yield return (string)fi.GetValue(c);
            foreach (Control x in c.Controls)
            {
                if (!string.IsNullOrEmpty(x.Text)) yield return x.Text;
                foreach (string s in AllTexts(x)) yield return s;
            }
        }

        /// <summary>
        /// Joins all recorded entries with newlines under the same lock used by the writer.
        /// </summary>
        public string All { get { lock (Seen) return string.Join("\n", Seen); } }

        /// <summary>
        /// Sets the stop flag and joins the thread, which can take up to one 100 ms sleep. Invokes
        /// already posted may still run afterwards.
        /// </summary>
        public void Dispose()
        {
            stop = true;
            thread.Join();
        }
    }
}
