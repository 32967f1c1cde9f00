/*
 * Shows a dialog that lists XML nodes by their ConnectionString attribute, skips nodes whose
 * attribute is blank, and exposes the chosen node through CurrNode. Selecting an item records its
 * node and enables OK, and a double-click closes the dialog with an OK result.
 */
using System;
using System.Windows.Forms;
using CommonLib.forms;
using System.Xml;

namespace CommonLib.SQL
{
    public partial class FormSelectConnStr : GenericDialogForm
    {
        XmlNode curr = null;
        public FormSelectConnStr(XmlNodeList dbList)
        {
            InitializeComponent();

            init(dbList);

        }

        private void init(XmlNodeList dbList)
        {
            foreach (XmlNode n in dbList)
            {
                MyItem mi = new MyItem(n);
                if (!string.IsNullOrWhiteSpace(mi.s))
                    listBox1.Items.Add(mi);
            }
        }

        public XmlNode CurrNode
        {
            get { return curr; }
            set { curr = value; }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection leaves the previously recorded node and the OK button
            // unchanged.
            if (listBox1.SelectedItems.Count == 0) return;
            MyItem mi = listBox1.SelectedItems[0] as MyItem;
            curr = mi.node;
            btnOk.Enabled = true;
        }

        private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Pairs a node with its attribute text, which ToString supplies as the list box caption.
        /// </summary>
        class MyItem
        {
            public string s;
            public XmlNode node;

            public MyItem(XmlNode n1)
            {
                node = n1;
                s = XmlUtils.ReadAttr(node, "ConnectionString");
            }
            public override string ToString()
            {
                return s;
            }

        }
        
    }
}
