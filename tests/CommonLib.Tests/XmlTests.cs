/*
 * Tests for the XSD tree panel, the expression text box, XmlUtils and MD5-stamped documents.
 * TreeOf and RaiseDoubleClick reach into the panel: the tree view is taken as its first child
 * control, and the private double-click handler is called through reflection. The panel tests load
 * report.xsd through XsdTests.Data, pick nodes, and check both the XML the panel builds from bound
 * controls and the files it exports.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CommonLib.util;
using CommonLib.XSD;
using CommonLib.XSD.forms;
using Xunit;

namespace CommonLib.Tests
{
    public class XmlTests
    {
        static TreeView TreeOf(PanelSelectXsdNode p)
        {
            // Assumes the tree view is the panel's first child control; the cast throws otherwise.
            return (TreeView)p.Controls[0];
        }

        static void RaiseDoubleClick(PanelSelectXsdNode p, TreeNode n)
        {
            TreeView tv = TreeOf(p);
            tv.SelectedNode = n;
            // The handler is private, so it is found by name; renaming it breaks these tests. The
            // tree view is passed as sender, and the selected node must be set first.
            typeof(PanelSelectXsdNode).GetMethod("treeView1_DoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(p, new object[] { tv, EventArgs.Empty });
        }

        [Fact]
        public void PanelSelectXsdNodePicksNodesAndExports()
        {
            using (var form = new Form())
            using (var panel = new PanelSelectXsdNode())
            {
                form.Controls.Add(panel);
                form.Show();
                panel.LoadXsd(XsdTests.Data("report.xsd"));
                Assert.Equal("Файл", panel.RootName);
                TreeNode root = TreeOf(panel).Nodes[0];
                TreeNode doc = root.Nodes.Cast<TreeNode>().First(n => n.Text == "Документ");

                // A node with children is reported as Parent and an attribute leaf as Child.
                // FullPath joins node texts with backslashes, and each double click fires
                // DoubleClickTree once.
                int clicks = 0;
                panel.DoubleClickTree += () => clicks++;
                RaiseDoubleClick(panel, doc);
                Assert.Equal(@"Файл\Документ", panel.FullPath);
                Assert.Equal(CustomNodeType.Parent, panel.NodeType);
                Assert.Equal(1, clicks);
                RaiseDoubleClick(panel, doc.Nodes.Cast<TreeNode>().First(n => n.Text == "КНД"));
                Assert.Equal(CustomNodeType.Child, panel.NodeType);

                // Activating a deeper path must expand its ancestors, here Документ.
                panel.ActivateNode(@"Файл\Документ\СвНП");
                Assert.True(doc.IsExpanded);

                // A count of 3 must leave three Документ siblings under the root.
                panel.CloneMultyNodes(new[] { new MultiTag { Path = @"Файл\Документ", Count = 3 } });
                Assert.Equal(3, root.Nodes.Cast<TreeNode>().Count(n => n.Text == "Документ"));

                var x = new XmlDocument();
                // The text box is bound to the КНД attribute through its XPath, and ProcessTagList
                // writes its text there. Сумма must get "123" even though no control is bound to
                // it.
                var tb = new ExprTextbox(0, 0, "page1", "kk") { XPath = @"Файл\Документ\КНД" };
                tb.AddControl().Text = "1151001";
                panel.ProcessTagList(root, x, new Expr[] { tb });
                Assert.Equal("1151001", x.SelectSingleNode("Файл/Документ/@КНД").Value);
                Assert.Equal("123", x.SelectSingleNode("Файл/Документ/@Сумма").Value);

                string file = Path.GetTempFileName();
                panel.exportToXml2(TreeOf(panel), file);
                var e2 = new XmlDocument();
                e2.Load(file);
                Assert.Equal("1", e2.DocumentElement.GetAttribute("ИдФайл"));
                // exportToXml2 must write ИдФайл="1" on the root, and exportToXml a <Документ>
                // element.
                panel.exportToXml(TreeOf(panel), file);
                Assert.Contains("<Документ>", File.ReadAllText(file));
                File.Delete(file);
                panel.GenerateXML(new Expr[0]);
                // GenerateXML writes testResult.xml next to the application. Loading it fails the
                // test if it is not well-formed.
                new XmlDocument().Load(Path.Combine(Application.StartupPath, "testResult.xml"));
            }
        }

        [Fact]
        public void DoubleClickWithoutHandlerTellsTheUser()
        {
            using (var panel = new PanelSelectXsdNode())
            using (var closer = new ModalCloser())
            {
                panel.LoadXsd(XsdTests.Data("report.xsd"));
                // No DoubleClickTree handler is attached, so the double click shows a message
                // naming that event, which the closer records and closes.
                RaiseDoubleClick(panel, TreeOf(panel).Nodes[0]);
                Assert.Contains("DoubleClickTree", closer.All);
            }
        }

        [Fact]
        public void ExprDrawsResizesAndMoves()
        {
            // The pixel checks imply a 75x25 box at (100,30): Wheat fill inside, and a Blue handle
            // at the bottom-right corner (173,53) because the box is Selected.
            var e = new ExprTextbox(100, 30, "page3", "f1") { Selected = true };
            using (var bmp = new Bitmap(300, 100))
            using (var g = Graphics.FromImage(bmp))
            {
                e.Draw(g);
                Assert.Equal(Color.Wheat.ToArgb(), bmp.GetPixel(101, 31).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(100 + 75 - 2, 30 + 25 - 2).ToArgb());
            }
            Assert.True(e.Contains(110, 40));
            Assert.False(e.Contains(10, 40));
            // (173,53) is on the corner, so dragging there is diagonal. (173,42) is on the right
            // edge, so it is horizontal. (110,40) is inside, so there is no resize. PageIndex
            // comes from the digit in "page3".
            Assert.Equal(DragKind.Diag, e.getDragKind(173, 53));
            Assert.Equal(DragKind.Hor, e.getDragKind(173, 42));
            Assert.Equal(DragKind.None, e.getDragKind(110, 40));
            Assert.Equal(3, e.PageIndex);
            // The grab point (110,40) is 10 right and 10 below the corner (100,30). Moving the
            // pointer to (210,60) puts the box at (200,50).
            e.GenerateOffsetCoords(110, 40);
            e.Move(210, 60);
            Assert.Equal(new Point(200, 50), new Point(e.X, e.Y));
            // Before a control is added, Value is "no data"; afterwards it follows the control's
            // text.
            Assert.Equal("no data", e.Value);
            var tb = (TextBox)e.AddControl();
            tb.Text = "42";
            Assert.Equal("42", e.Value);
        }

        [Fact]
        public void XmlUtilsBuildsAndReads()
        {
            XmlDocument doc = XmlUtils.CreateEmptyDoc("Файл");
            // The path is built as needed. The overload with true must make a second Документ/СвНП
            // chain rather than reuse the first, hence two Документ elements.
            XmlUtils.AddElementWithAttributesStrongly(doc, "Файл/Документ/СвНП", "ИННЮЛ", "7707083893");
            XmlUtils.AddElementWithAttributesStrongly(doc, "Файл/Документ/СвНП", true, "ИННЮЛ", "500100732259");
            var svnp = doc.SelectNodes("Файл/Документ/СвНП");
            Assert.Equal(2, doc.SelectNodes("Файл/Документ").Count);
            Assert.Equal("7707083893", XmlUtils.ReadAttr(svnp[0], "ИННЮЛ"));
            Assert.Equal("500100732259", XmlUtils.ReadAttr(svnp[1], "ИННЮЛ"));
            XmlUtils.AddElementWithTextStrongly(doc, "Файл/Прим", "текст");
            Assert.Equal("текст", doc.SelectSingleNode("Файл/Прим").InnerText);

            // Each call appends a new sibling rather than reusing an existing Подп.
            XmlNode first = XmlUtils.AddNodeWithAttributes(doc, doc.DocumentElement, "Подп", "Ф", "1");
            XmlNode second = XmlUtils.AddNodeWithAttributes(doc, doc.DocumentElement, "Подп", "Ф", "2");
            Assert.Equal("1", XmlUtils.ReadAttr(first, "Ф"));
            Assert.Equal("2", XmlUtils.ReadAttr(second, "Ф"));
            // The path includes the node itself. Separators and edge slashes are normalized, since
            // the test does not fix them.
            Assert.Equal(@"Файл\Документ\СвНП".Replace('\\', '/'), XmlUtils.GetFullParentPath(svnp[0]).Replace('\\', '/').Trim('/'));
            XmlUtils.SetAttributesToFioTag(second, "Иванов", "Иван", "Иванович");
            Assert.Equal("Иванов", XmlUtils.ReadAttr(second, "Фамилия"));
            Assert.True(XmlUtils.ReadAttrBool(XmlUtils.createNodeFromString("<a b='true'/>"), "b"));

            string xml = XmlUtils.procXml("Корень", w => w.WriteAttributeString("а", "1"));
            Assert.Contains("<Корень а=\"1\"", xml);
        }

        [Fact]
        public void XmlUtilsFindsSchemeAndReadsReference()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "life.xml"), "<r><lifespans><span code='1151001' ver='5.01' schema='NO_NDS_5_01.xsd'/><span code='1151006' ver='5.01'/></lifespans></r>");
            File.WriteAllText(Path.Combine(dir, "rep.xml"), "<Файл ВерсФорм='5.01'><Документ КНД='1151001'/></Файл>");
            // With a report file, ВерсФорм and Документ/@КНД are read from it and matched against
            // a span's code and ver. A match returns the schema attribute. A matching span without
            // schema gives null, and no matching span gives "".
            Assert.Equal("NO_NDS_5_01.xsd", XmlUtils.FindSchemeNameByKND(Path.Combine(dir, "life.xml"), Path.Combine(dir, "rep.xml")));
            Assert.Null(XmlUtils.FindSchemeNameByKND(Path.Combine(dir, "life.xml"), "1151006", "5.01"));
            Assert.Equal("", XmlUtils.FindSchemeNameByKND(Path.Combine(dir, "life.xml"), "1", "5.01"));
            File.WriteAllText(Path.Combine(dir, "ref.xml"), "<r><i code='1' name='а'/><!-- c --><i code='2' name='б'/></r>");
            // Each element becomes a map of its attributes; the comment node is skipped, so there
            // are two entries.
            var list = XmlUtils.readSimpleXmlReference(Path.Combine(dir, "ref.xml"));
            Assert.Equal(2, list.Count);
            Assert.Equal("б", list[1]["name"]);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Exposes the protected md5create and md5check to the test.
        /// </summary>
        class Stamped : XmlDocProtected
        {
            public void Stamp() { md5create(); }
            public bool Check(bool allowNoAttrib) { return md5check(allowNoAttrib); }
        }

        [Fact]
        public void XmlDocProtectedStampsAndDetectsChange()
        {
            var d = new Stamped();
            d.LoadXml("<r a='1'><b/></r>");
            // An unstamped document passes only when a missing stamp is allowed. After stamping,
            // repeated checks pass, so checking does not change the stamp. Editing an attribute
            // makes the check fail.
            Assert.True(d.Check(true));
            Assert.False(d.Check(false));
            d.Stamp();
            Assert.True(d.Check(false));
            Assert.True(d.Check(false));
            d.DocumentElement.SetAttribute("a", "2");
            Assert.False(d.Check(false));
        }
    }
}
