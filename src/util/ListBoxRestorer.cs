using System;
using System.Windows.Forms;

namespace CommonLib.util
{
    /// <summary>
    /// Remembers the first selected index in a static field, so one saved position is shared by all
    /// callers.
    /// </summary>
    public class ListBoxRestorer
    {
        private static ListBox listBox=null;
        private static int ind;
        public static void save(ListBox listBox) {
            if (listBox.SelectedItems.Count == 0) {
                ind = -1;
            } else ind = listBox.SelectedIndices[0];
        }
        /// <summary>
        /// Selects the saved index, or the last item when it is past the end. Nothing happens when
        /// nothing was selected or the list is empty.
        /// </summary>
        public static void restore(ListBox listBox) {
            if (listBox.Items.Count == 0)
                return;
            if (ind != -1) {
                if (ind < listBox.Items.Count) {
                    listBox.SelectedIndex = ind;
                } else listBox.SelectedIndex = listBox.Items.Count - 1;
                listBox.Focus();
            }
        }
    }
}
