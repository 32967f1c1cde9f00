/*
 * Shows an XSD schema as a tree in a WinForms user control, lets the user pick a node, and turns
 * the tree into XML. LoadXsd hands treeView1 to a Parser that fills it. Selecting a node stores it
 * and classifies it by its blue colour, and a double click copies its backslash-separated FullPath
 * and raises DoubleClickTree. The other methods walk the tree recursively to clone nodes by
 * MultiTag counts, to build an XmlDocument from schema-typed nodes and Expr values, and to write
 * the tree to a file, with each writer kept in a field that the export method opens before its
 * recursive save method runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using CommonLib.XSD.forms;

namespace CommonLib.XSD
{
    public class PanelSelectXsdNode : UserControl
    {
        /// <summary>
        /// Output for exportToXml and saveNode; exportToXml opens it before saveNode recurses and
        /// closes it afterwards.
        /// </summary>
        StreamWriter sw;
        /// <summary>
        /// Plays the same role as sw, for exportToXml2 and saveNode2.
        /// </summary>
        XmlTextWriter xw;

        public event DoubleClickTreeDelegate DoubleClickTree = null;
        public string RootName
        {
            get
            {
                // Returns "noRoot" for an empty tree, otherwise the text of the first top-level
                // node.
                return
                treeView1.Nodes.Count == 0
                ? "noRoot"
                : treeView1.Nodes[0].Text;
            }
        }
        public string FullPath
        {
            get;set;
        }
        public CustomNodeType NodeType { get; set; }
        /// <summary>
        /// The last selected node, stored by treeView1_AfterSelect and read by
        /// treeView1_DoubleClick; it is null until the first selection.
        /// </summary>
        TreeNode node = null;

        /// <summary>
        /// GetAllStrings fills this list and nothing here clears it, so repeated calls append the
        /// same paths again.
        /// </summary>
        List<string> fullList = new List<string>();

        public PanelSelectXsdNode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Разборщик схемы, которой заполнено дерево
        /// </summary>
        public Parser Parser { get; private set; }

        /// <summary>
        /// Заполняет дерево из файла XSD (элементы синие)
        /// </summary>
        public void LoadXsd(string xsdFilename)
        {
            // Each call builds a fresh Parser on the same tree; the blue elements named in the
            // summary are what treeView1_AfterSelect tests for.
            Parser = new Parser(xsdFilename, treeView1);
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            node = e.Node;
            // Only exactly Color.Blue counts as Parent; any other colour, the default included,
            // gives Child.
            NodeType = node.ForeColor == Color.Blue ? CustomNodeType.Parent : CustomNodeType.Child;
        }

        private void treeView1_DoubleClick(object sender, EventArgs e)
        {
            // Relies on AfterSelect having set node; FullPath uses the TreeView separator, a
            // backslash by default, which getValues and ActivateNode split on.
            FullPath = node.FullPath;
            if (DoubleClickTree == null)
            {
                Dialog.Tell("Не задан обработчик для двойного клика (DoubleClickTree)!", false);
            }
            else
                DoubleClickTree();
        }

        public void CloneMultyNodes(MultiTag[] mtArr)
        {
            // Starts at the first top-level node only, so the tree must not be empty.
            TreeNode temp = treeView1.Nodes[0];
            find(temp, mtArr);
        }
        void find(TreeNode node1, MultiTag[] mtArr)
        {
            if (node1.Nodes != null)
            {
                // The children as they were before the loop: the clones added below are not walked.
                foreach (TreeNode node in node1.Nodes.Cast<TreeNode>().ToArray())
                {
                    node1 = node;
                    // a is the number of copies MultiTag asks for at this path; 0 or less leaves
                    // the node alone.
                    int a = MultiTag.Contains(node1.FullPath, mtArr);
                    if (a > 0)
                    {
                        // Adds a-1 clones beside the node so it appears a times in all: with a =
                        // 3, two clones are added. Each clone copies the subtree, and the
                        // recursion below goes into the original only.
                        for (int i = 0; i < a-1; i++)
                            node1.Parent.Nodes.Add(node1.Clone() as TreeNode);
                    }
                    find(node1, mtArr);
                }
            }
        }

        /// <summary>
        /// Walks every descendant of node2 depth-first. Each node whose Tag is a schema attribute,
        /// element or simple type is added to doc with the value of the matching ExprTextbox, or
        /// "123" when none matches.
        /// </summary>
        public void ProcessTagList(TreeNode node2, XmlDocument doc, Expr[] exs)
        {
            if (node2.Nodes != null)
            {
                foreach (TreeNode node in node2.Nodes)
                {
                    node2 = node;
                    UploadTypes type = UploadTypes.None;
                    if (GoodType(node2, out type))
                    {
                        int index = getExprIndex(exs, node2.FullPath);
                        string value = "";
                        if (index!=-1)
                            value = exs[index].Value;
                        else
                            value = "123";
                        
                        switch (type)
                        {
                            case UploadTypes.Attribute:
                                string xp = "", attr = "";
                                // Splits a path such as "root\a\id" into xp "root/a" and attr
                                // "id", so the attribute goes on the parent element.
                                getValues(node2.FullPath, ref xp, ref attr);
                                XmlUtils.AddElementWithAttributesStrongly(doc, xp, new string[] { attr, value });
                                break;
                            case UploadTypes.Element:
                                // Element and Simple nodes both pass the node's tree path and the
                                // value unchanged.
                                XmlUtils.AddElementWithTextStrongly(doc, node2.FullPath, value);
                                break;
                            case UploadTypes.Simple:
                                XmlUtils.AddElementWithTextStrongly(doc, node2.FullPath, value);
                                break;

                        }
                    }
                    ProcessTagList(node2, doc, exs);
                }
            }
        }
        /// <summary>
        /// Appends the path of every descendant of node2 to fullList in pre-order; node2 itself is
        /// not added.
        /// </summary>
        public void GetAllStrings(TreeNode node2)
        {
            if (node2.Nodes != null)
            {
                foreach (TreeNode node in node2.Nodes)
                {
                    node2 = node;
                    fullList.Add(node2.FullPath);
                    GetAllStrings(node2);
                }
            }
        }
        /// <summary>
        /// Returns the index of the first ExprTextbox whose non-blank XPath equals xpath exactly,
        /// case included, or -1; other Expr kinds are skipped.
        /// </summary>
        int getExprIndex(Expr[] exArr, string xpath)
        {
            for (int i = 0; i < exArr.Length; i++)
                if (exArr[i] is ExprTextbox)
                    if (!String.IsNullOrWhiteSpace(exArr[i].XPath))
                        if (exArr[i].XPath.Equals(xpath))
                            return i;
            
            return -1;
        }
        /// <summary>
        /// Cuts a backslash path at its last segment and rejoins the rest with '/'. A path with no
        /// backslash gives attr as the whole string and xp as "".
        /// </summary>
        public static void getValues(string xpath, ref string xp, ref string attr)
        {
            string[] xpArr = xpath.Split('\\');
            attr = xpArr[xpArr.Length - 1];
            List<string> xpList = new List<string>();
            xpList.AddRange(xpArr);
            xpList.RemoveAt(xpList.Count-1);
            xp = String.Join("/", xpList.ToArray());
        }

        /// <summary>
        /// Checks the Tag in the order attribute, element, simple type; a null Tag or any other
        /// schema object gives false with UploadTypes.None.
        /// </summary>
        bool GoodType(TreeNode node, out UploadTypes type)
        {
            XmlSchemaObject obj = node.Tag as XmlSchemaObject;

            XmlSchemaAttribute attr = obj as XmlSchemaAttribute;
            XmlSchemaElement el = obj as XmlSchemaElement;
            XmlSchemaSimpleType simple = obj as XmlSchemaSimpleType;

            type = UploadTypes.None;
            if (attr != null)
                type = UploadTypes.Attribute;
            else
                if (el != null)
                    type = UploadTypes.Element;
                else
                    if (simple != null)
                        type = UploadTypes.Simple;
            if (attr != null || el != null || simple != null)
                return true;
            else
                return false;
        }

        public void GenerateXML(Expr[] exs)
        {
            // Writes the whole tree to testResult.xml in the application's startup folder,
            // replacing any earlier file.
            exportToXml2(treeView1, Path.Combine(Application.StartupPath, "testResult.xml"));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Builds a tree from paths split on '/' or '\', keying each node by its segment so shared
        /// prefixes merge: "a/b" and "a\c" give one node a with children b and c.
        /// </summary>
        void addPaths(string[] st, TreeView tv)
        {
            TreeNodeCollection tmp;
            foreach (string s in st)
            {
                tmp = tv.Nodes;
                foreach (string s1 in s.Split('/', '\\'))
                {
                    if (tmp.ContainsKey(s1))
                        tmp = tmp[s1].Nodes;
                    else
                        tmp = tmp.Add(s1, s1).Nodes;
                }
            }
        }

        /// <summary>
        /// Writes the tree as plain text lines; the root tag is the text of treeView1's first node,
        /// and the top-level nodes of tv contribute only their children.
        /// </summary>
        public void exportToXml(TreeView tv, string filename)
        {
            sw = new StreamWriter(filename, false, Encoding.UTF8);
            sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sw.WriteLine("<" + treeView1.Nodes[0].Text + ">");
            foreach (TreeNode tn in tv.Nodes)
            {
                saveNode(tn.Nodes);
            }
            sw.WriteLine("</" + treeView1.Nodes[0].Text + ">");
            sw.Close();
        }
        void saveNode(TreeNodeCollection tnc)
        {
            foreach (TreeNode tn in tnc)
            {
                if (tn.Nodes.Count > 0)
                {
                    sw.WriteLine("<" + tn.Text + ">");
                    saveNode(tn.Nodes);
                    sw.WriteLine("</" + tn.Text + ">");
                }
                else
                    sw.WriteLine(tn.Text);
            }
        }

        /// <summary>
        /// The finally block closes the writer and its file even when writing throws.
        /// </summary>
        public void exportToXml2(TreeView tv, string filename)
        {
            xw = new XmlTextWriter(filename, Encoding.UTF8);
            try
            {
                xw.WriteStartDocument();
                saveNode2(tv.Nodes);
            }
            finally
            {
                xw.Close();
            }
        }
        /// <summary>
        /// Only nodes with children become elements. Their leaf children are written inside by
        /// type: attributes with the value "1", elements and simple types as child elements holding
        /// "2". Leaves of any other type, and top-level leaves, are not written.
        /// </summary>
        void saveNode2(TreeNodeCollection tnc)
        {
            foreach (TreeNode tn in tnc)
            {
                if (tn.Nodes.Count > 0)
                {
                    xw.WriteStartElement(tn.Text);
                    // Attributes first: none may follow a child element.
                    SingleNode[] arr = getAttribs(tn).OrderBy(a => a.type != UploadTypes.Attribute).ToArray();
                    // OrderBy is stable, so the attributes keep their tree order, and so do the
                    // elements after them.
                    for (int i=0;i<arr.Length;i++)
                    {
                        if (arr[i].type == UploadTypes.Attribute)
                            xw.WriteAttributeString(arr[i].Text, "1");
                        else
                            if (arr[i].type == UploadTypes.Element || arr[i].type == UploadTypes.Simple)
                            {
                                xw.WriteStartElement(arr[i].Text);
                                xw.WriteString("2");
                                xw.WriteEndElement();
                            }
                    }
                    // Nested elements come after the leaf content, and the leaves are not written
                    // twice because saveNode2 passes over nodes without children.
                    saveNode2(tn.Nodes);
                    xw.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Collects only direct children that have no children, each with its type from
        /// SingleNode.GetType.
        /// </summary>
        SingleNode[] getAttribs(TreeNode node)
        {
            List<SingleNode> list = new List<SingleNode>();
            for (int i=0;i<node.Nodes.Count;i++)
                if (node.Nodes[i].Nodes.Count == 0)
            {
                list.Add(new SingleNode { Text = node.Nodes[i].Text, type=SingleNode.GetType(node.Nodes[i]) });
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the first node in coll whose Text matches exactly, or null.
        /// </summary>
        TreeNode getNodeByText(TreeNodeCollection coll, string text)
        {
            TreeNode node = null;
            foreach (TreeNode tn in coll)
                if (tn.Text.Equals(text))
                {
                    node = tn;
                    break;
                }
            return node;
        }

        /// <summary>
        /// Collapses the tree, then expands each node along a backslash path from the top level:
        /// "root\a\b" expands root, a and b.
        /// </summary>
        public void ActivateNode(string neededPath)
        {
            treeView1.CollapseAll();

            string[] pathParts = neededPath.Split('\\');

            // The whole path must exist: getNodeByText returns null for a missing segment, and
            // Expand on that null throws NullReferenceException.
            TreeNode nextNode = getNodeByText(treeView1.Nodes, pathParts[0]);
            nextNode.Expand();

            for (int i = 1;i<pathParts.Length;i++)
            {
                string s = pathParts[i];
                nextNode = getNodeByText(nextNode.Nodes, s);
                nextNode.Expand();
            }
        }

        private IContainer components = null;
        private TreeView treeView1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Location = new System.Drawing.Point(14, 13);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(655, 417);
            this.treeView1.TabIndex = 1;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
            // 
            // PanelSelectXsdNode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView1);
            this.Name = "PanelSelectXsdNode";
            this.Size = new System.Drawing.Size(687, 466);
            this.ResumeLayout(false);
        }
    }
}
