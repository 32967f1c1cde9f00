/*
 * Shows an XSD file as a tree that fills the window, with the file name as its title. The tree
 * goes to the Parser built for that file, and callers get the selected node and that parser.
 */
using System.Windows.Forms;

namespace CommonLib.XSD
{
    /// <summary>
    /// Окно с деревом схемы; выбранный узел и разборщик берет XsdNodeInfo(XsdTreeForm).
    /// </summary>
    public class XsdTreeForm : Form
    {
        private TreeView treeView1;
        private Parser parser;

        public XsdTreeForm(string xsdFilename)
        {
            treeView1 = new TreeView();
            treeView1.Dock = DockStyle.Fill;
            // Keeps the selected node highlighted when focus leaves the tree.
            treeView1.HideSelection = false;
            Controls.Add(treeView1);
            Text = xsdFilename;
            parser = new Parser(xsdFilename, treeView1);
        }

        public TreeNode SelectedNode
        {
            get { return treeView1.SelectedNode; }
            set { treeView1.SelectedNode = value; }
        }

        public Parser getParser()
        {
            return parser;
        }
    }
}
