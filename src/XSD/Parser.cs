/*
 * Reads an XSD from a file or stream, compiles it and builds a WinForms TreeView of its elements,
 * attributes, types and, optionally, facets. run1 drives the sequence. It resets state and reads
 * and compiles the schema, collecting messages through SchemaValidationHandler. DecodeSchema2 then
 * walks the schema object model recursively, parking named types in freeTypes and extra top-level
 * elements in freeElements. processFreeTypes, findFreeType and findFreeElement splice clones of
 * those parked nodes into the tree. Finally readMap walks the finished tree into a dictionary of
 * XsdNodeInfo keyed by node path, from which the facet and schematron lists are taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;

namespace CommonLib.XSD
{
    public class Parser
    {
        public bool ExpandAfterBuild { get; set; } //нужно ли разворачивать дерево после построения

        /// <summary>
        /// Holds the nodes of named simple and complex types, kept out of the tree; they are looked
        /// up by Text, and clones of the complex ones are spliced in by findFreeType.
        /// </summary>
        private List<TreeNode> freeTypes; //списки свободных элементов схемы

        private XmlSchema schema;

        private List<TreeNode> nodes;

        /// <summary>
        /// Holds top-level element nodes after the first, and parentless anonymous complex types
        /// once a root exists; findFreeElement copies one of them to each place a ref names it.
        /// </summary>
        private List<TreeNode> freeElements;

        /// <summary>
        /// The tree being built; it is the same TreeView passed to run, which readMap walks
        /// afterwards.
        /// </summary>
        private TreeView tvSchema;

        /// <summary>
        /// Read and compile messages are collected here rather than thrown, so a schema with errors
        /// is still decoded as far as it goes.
        /// </summary>
        private List<string> errors;

        public bool RecurseProcess
        {
            get;
            set;
        }

        /// <summary>
        /// When true, each facet of a simple type restriction gets its own child node; the
        /// constructor sets it to false.
        /// </summary>
        public bool ShowFacets
        {
            get;
            set;
        }

        public List<TreeNode> getFreeElements()
        {
            return freeElements;
        }

        /// <summary>
        /// Linear search by node text; the first match wins and null is returned when none matches.
        /// </summary>
        public TreeNode getFreeTypeByName(string s)
        {
            foreach (TreeNode t in freeTypes)
            {
                if (t.Text == s) return t;
            }

            return null;
        }

        public List<TreeNode> getFreeTypes()
        {
            return freeTypes;
        }

        /// <summary>
        /// Receives the Name of every element DecodeSchema2 visits, duplicates included; Name is
        /// empty for ref elements.
        /// </summary>
        private List<string> elemsList = new List<string>(); //список

        public Parser()
        {
            RecurseProcess = true;
            ShowFacets = false;
        }

        /// <summary>
        /// Builds into a private TreeView, so results are reached only through the getters.
        /// </summary>
        public Parser(string fn) : this()
        {
            TreeView tv = new TreeView();
            run(fn, tv);
        }


        public Parser(Stream str) : this(str, null)
        {
        }

        public Parser(Stream str, XmlDocument doc) : this()
        {
            docShema = doc;
            TreeView tv = new TreeView();
            run(str, tv);
        }


        //конструктор для тестирования
        public Parser(string fn, TreeView tv) : this()
        {
            run(fn, tv);
        }

        private List<string> listAtr = new List<string>(); //коллекция имен атрибутов

        public XmlDocument docShema;

        /// <summary>
        /// Returns the map values whose CountSchematron is positive, in dictionary enumeration
        /// order; map exists only after a run has finished.
        /// </summary>
        public List<XsdNodeInfo> getNodesWithSchematron()
        {
            List<XsdNodeInfo> listResult = new List<XsdNodeInfo>();
            foreach (var m in map)
            {
                if (m.Value.CountSchematron > 0) listResult.Add(m.Value);
            }

            return listResult;
        }

        /// <summary>
        /// Recreated by run1, so Log only holds messages from the most recent run.
        /// </summary>
        private StringBuilder sb;
        private void log(string s)
        {
            sb.AppendLine(s);
        }
        public string Log
        {
            get { return sb.ToString(); }
        }
        public void run(Stream stream, TreeView tv)
        {
            // The reader decodes the bytes as code page 1251 before XmlSchema sees any characters.
            StreamReader tr = new StreamReader(stream, System.Text.Encoding.GetEncoding(1251));
            run1(tr, tv);
        }
        public void run(string fn, TreeView tv)
        {
            StreamReader tr = new StreamReader(fn, System.Text.Encoding.GetEncoding(1251));
            run1(tr, tv);
        }


        /// <summary>
        /// Order matters. State is reset first so repeated runs don't mix results. Compilation
        /// comes before decoding because ElementSchemaType and AttributeSchemaType are filled only
        /// by it. readMap runs last because map keys are node paths, which change as clones are
        /// spliced in.
        /// </summary>
        private void run1(StreamReader tr, TreeView tv)
        {
            listAtr = new List<string>();
            mapAtribs = new Dictionary<string, XmlSchemaAttribute>();
            sb = new StringBuilder();
            freeElements = new List<TreeNode>();
            freeTypes = new List<TreeNode>();
            errors = new List<string>();
            tvSchema = tv;
            schema = XmlSchema.Read(tr, SchemaValidationHandler);
            tr.Close();
            //
            CompileSchema();
            //
            CreateRootNode();
            // Decoding starts with no parent; the first top-level element, or parentless anonymous
            // complex type, becomes the single root.
            DecodeSchema(schema, null);
            listAtr.Sort();
            nodes = new List<TreeNode>();
            if (tvSchema.Nodes.Count > 0)
            {
                // Replaces the root itself when it is an element of a named complex type.
                findFreeType(tvSchema.Nodes[0]);
                processFreeTypes(tvSchema.Nodes[0]);
                // Each pass descends into nodes as they stood before replacement, so elements
                // inside clones inserted by the first pass are resolved only by this second pass;
                // each pass reaches one more level.
                processFreeTypes(tvSchema.Nodes[0]);
            }

            processFreeElements(); //свободные элементы
            //
            if (this.RecurseProcess)
            {
            }

            //
            if (this.ExpandAfterBuild)
            {
                tvSchema.ExpandAll();
            }
            else
            {
                // Without ExpandAfterBuild only the root's first level is shown.
                if (tvSchema.Nodes.Count > 0) tvSchema.Nodes[0].Expand();
            }

            readMap(tv);
            // Collects the node infos whose IsHasFacets is true, from the map just built.
            listWithFacets = (from m in map
                         where m.Value.IsHasFacets
                         select m.Value).ToList();
        }

        private List<XsdNodeInfo> listWithFacets;

        public List<XsdNodeInfo> getListWithFacets()
        {
            return listWithFacets;
        }

        Dictionary<string, XsdNodeInfo> map; //словарь
        public Dictionary<string, XsdNodeInfo> getMap()
        {
            return map;
        }

        /// <summary>
        /// Facets of the attribute at that path, one per line; null for any other node.
        /// </summary>
        public string getDataByxpath(string s)
        {
            if (!map.ContainsKey(s)) return null;
            object o = map[s].tag;
            if (o is XmlSchemaAttribute)
            {
                XmlSchemaAttribute sa = o as XmlSchemaAttribute;
                XmlSchemaSimpleTypeRestriction restr = sa.AttributeSchemaType.Content as XmlSchemaSimpleTypeRestriction;
                string res = getFacets(restr);
                return res;
            }

            return null;
        }

        /// <summary>
        /// Every facet becomes "&lt;facet type name&gt; &lt;Value&gt;", e.g.
        /// "XmlSchemaMaxLengthFacet 10"; the three branches produce the same format, and lines are
        /// joined with CRLF.
        /// </summary>
        private string getFacets(XmlSchemaSimpleTypeRestriction rest)
        {
            List<string> s = new List<string>();
            foreach (XmlSchemaObject fcts in rest.Facets)
            {
                XmlSchemaFacet f = fcts as XmlSchemaFacet;

                if (fcts is XmlSchemaPatternFacet)
                {
                    s.Add(fcts.GetType().Name + " " + f.Value);
                }
                else if (fcts is XmlSchemaMinLengthFacet)
                {
                    s.Add(fcts.GetType().Name + " " + f.Value);
                }
                else
                {
                    s.Add(fcts.GetType().Name + " " + f.Value);
                }
            }
            return string.Join("\r\n", s.ToArray());
        }

        /// <summary>
        /// Each child reaches processTreeNode both here and at the start of its own go call; the
        /// ContainsKey check makes the second call do nothing.
        /// </summary>
        private void go(TreeNode node)
        {
            try
            {
                processTreeNode(node);
                foreach (TreeNode tnode in node.Nodes)
                {
                    processTreeNode(tnode);
                    go(tnode);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Subclasses can override this to return a derived XsdNodeInfo; it receives the node's Tag
        /// and Text.
        /// </summary>
        protected virtual XsdNodeInfo getNodeInfo(object o,string s)
        {
            return new XsdNodeInfo(o, s);
        }
        private void processTreeNode(TreeNode n)
        {
            // FullPath uses the TreeView path separator, which defaults to the backslash that
            // getFullWithDog splits on.
            string fl = n.FullPath;
            if (n.Tag is XmlSchemaAttribute)
            {
                fl = getFullWithDog(fl);
            }
            if (!map.ContainsKey(fl))
            {
                XsdNodeInfo ni = getNodeInfo(n.Tag, n.Text);
                ni.setMoreRestriction(this);
                if (ni.Use == XmlSchemaUse.Required)
                {
                    // Colouring the node is a side effect of building the map: required nodes turn
                    // red in the tree.
                    n.ForeColor = System.Drawing.Color.Red;
                }
                map.Add(fl, ni);
            }
        }

        private string getFullWithDog(string full)
        {
            char chr = '\\';
            string[] arr = full.Split(chr);
            if (arr.Length > 0)
            {
                arr[arr.Length - 1] = "@" + arr[arr.Length - 1];
                full = string.Join(chr.ToString(), arr);
            }

            return full;
        }


        private void readMap(TreeView treeView1)
        {
            // Recreated on each call, so the map reflects only the tree as it stands now.
            map = new Dictionary<string, XsdNodeInfo>();
            foreach (TreeNode tnode in treeView1.Nodes)
            {
                go(tnode);
            }
        }

        private void processFreeElements()
        {
        }

        /// <summary>
        /// Keyed only by the attribute's local name and filled first-seen-wins, so same-named
        /// attributes from different parents or namespaces share one entry.
        /// </summary>
        Dictionary<string, XmlSchemaAttribute> mapAtribs;

        private void CreateRootNode()
        {
            tvSchema.Nodes.Clear();
        }

        /// <summary>
        /// Serves both XmlSchema.Read and Compile.
        /// </summary>
        private void SchemaValidationHandler(System.Object sender, // The caller.
            ValidationEventArgs args)
        {
            errors.Add(args.Message); //Add the Message
        }

        private void CompileSchema()
        {
            // Compilation fills ElementSchemaType, AttributeSchemaType and the qualified names
            // that decoding and findFreeType rely on.
            schema.Compile(SchemaValidationHandler);
        }

        private void DecodeSchema(XmlSchema schema, TreeNode node)
        {
            try
            {
                DecodeSchema2(schema, node);
            }
            catch (Exception ex)
            {
                // Logs the full exception text, then rethrows with the original stack.
                RennefenLogger.error(ex.ToString());
                throw;
            }
        }

        public Dictionary<string, XmlSchemaAttribute> getMapAtribs()
        {
            return mapAtribs;
        }

        /// <summary>
        /// Returns the node created for obj, or the incoming node when obj creates none (the
        /// schema, sequences and other containers), so that node becomes the parent of obj's
        /// children. After the type-specific part, every XmlSchemaObjectCollection property of obj
        /// is decoded too, found by reflection. This covers the schema's Items and a complex type's
        /// Attributes.
        /// </summary>
        private TreeNode DecodeSchema2(XmlSchemaObject obj, TreeNode node)
        {
            TreeNode node1 = node;
            XmlSchemaAttribute xmlSchemaAttribute = obj as XmlSchemaAttribute;
            XmlSchemaFacet xmlSchemaFacet = obj as XmlSchemaFacet;
            XmlSchemaElement xmlSchemaElement = obj as XmlSchemaElement;
            XmlSchemaSimpleType xmlSchemaSimpleType = obj as XmlSchemaSimpleType;
            XmlSchemaComplexType xmlSchemaComplexType = obj as XmlSchemaComplexType;
            // Logs one line per visited object.
            log("вошли в DecodeSchema2, тип объекта: " + (obj==null ? "NULL" : obj.GetType().Name));
            if (xmlSchemaAttribute != null)
            {
                string name = xmlSchemaAttribute.QualifiedName.Name;
                // The first attribute with a given local name is kept; later ones are ignored.
                if (!mapAtribs.ContainsKey(name)) mapAtribs.Add(name, xmlSchemaAttribute);
            }

            if (xmlSchemaElement != null)
            {
                elemsList.Add(xmlSchemaElement.Name);
            }

            if (xmlSchemaAttribute != null)
            {
                //нагло без try catch!
                node1 = new TreeNode(xmlSchemaAttribute.QualifiedName.Name);
                node1.Tag = xmlSchemaAttribute;

                node1.ImageIndex = (int)TreeViewImages.Attribute;
                node1.SelectedImageIndex = (int)TreeViewImages.Attribute;

                // A top-level attribute has no parent and stays out of the tree; the attributes
                // that refer to it get nodes of their own.
                if (node != null)
                    node.Nodes.Add(node1);
            }
            else if (xmlSchemaFacet != null)
            {
                if (ShowFacets)
                {
                    // Facets only arrive from the simple type branch, which passes its own node,
                    // so node is set here.
                    node1 = new TreeNode(xmlSchemaFacet.ToString());
                    node1.Tag = xmlSchemaFacet;
                    node1.ImageIndex = (int)TreeViewImages.Facet;
                    node1.SelectedImageIndex = (int)TreeViewImages.Facet;
                    node.Nodes.Add(node1);
                }
            }
            else if (xmlSchemaElement != null)
            {
                // ElementSchemaType is only filled after compilation.
                XmlSchemaSimpleType xmlSchemaSimpleType2 = xmlSchemaElement.ElementSchemaType as XmlSchemaSimpleType;
                XmlSchemaComplexType xmlSchemaComplexType2 = xmlSchemaElement.ElementSchemaType as XmlSchemaComplexType;
                TreeNode tn;
                // Elements with an anonymous type become the type's node renamed to the element,
                // with the element-specific Tag replaced by the type. A reference is not decoded
                // again: findFreeElement attaches a copy of the element it names.
                if (xmlSchemaSimpleType2 != null && xmlSchemaSimpleType2.QualifiedName.IsEmpty && xmlSchemaElement.RefName.IsEmpty)
                {
                    // Passes the parent, so the anonymous type's node attaches there and is then
                    // renamed.
                    tn = DecodeSchema2(xmlSchemaSimpleType2, node1);
                    tn.ForeColor = System.Drawing.Color.Blue;
                    tn.Text = xmlSchemaElement.QualifiedName.Name;
                }
                else if (xmlSchemaComplexType2 != null && xmlSchemaComplexType2.QualifiedName.IsEmpty && xmlSchemaElement.RefName.IsEmpty)
                {
                    tn = DecodeSchema2(xmlSchemaComplexType2, node1);
                    tn.ForeColor = System.Drawing.Color.Blue;
                    tn.Text = xmlSchemaElement.QualifiedName.Name;
                }
                else
                {
                    // Elements of a named type get a node tagged with the element itself;
                    // findFreeType later attaches a copy of a named complex type. A top-level one
                    // becomes the root, or a free element after it.
                    try
                    {
                        node1 = new TreeNode(xmlSchemaElement.QualifiedName.Name);
                        node1.Tag = xmlSchemaElement;

                        node1.ImageIndex = (int)TreeViewImages.Element;
                        node1.SelectedImageIndex = (int)TreeViewImages.Element;
                        node1.ForeColor = System.Drawing.Color.Blue;

                        if (node != null)
                            node.Nodes.Add(node1);
                        else if (tvSchema.Nodes.Count == 0)
                            tvSchema.Nodes.Add(node1);
                        else
                            freeElements.Add(node1);
                    }
                    catch (Exception e)
                    {
                        log(e.Message);
                        throw;
                    }
                }
            }
            else if (xmlSchemaSimpleType != null)
            {
                // A named simple type is parked in freeTypes; an anonymous one becomes a child of
                // the incoming node.
                node1 = new TreeNode(xmlSchemaSimpleType.QualifiedName.Name);
                node1.Tag = xmlSchemaSimpleType;

                node1.ImageIndex = (int)TreeViewImages.SimpleType;
                node1.SelectedImageIndex = (int)TreeViewImages.SimpleType;
                #region проверить
                if (string.IsNullOrWhiteSpace(node1.Text))
                    node.Nodes.Add(node1);
                else
                    freeTypes.Add(node1);
                #endregion
                // Only restriction facets are decoded; list and union content gets no facet nodes.
                XmlSchemaSimpleTypeRestriction rest = xmlSchemaSimpleType.Content as XmlSchemaSimpleTypeRestriction;
                if (rest != null)
                {
                    foreach (XmlSchemaFacet fct in rest.Facets)
                    {
                        DecodeSchema2(fct, node1);
                    }
                }
            }
            else if (xmlSchemaComplexType != null)
            {
                // Name is empty for an anonymous type, which decides the branch below.
                node1 = new TreeNode(xmlSchemaComplexType.Name);
                node1.Tag = xmlSchemaComplexType;

                node1.ImageIndex = (int)TreeViewImages.ComplexType;
                node1.SelectedImageIndex = (int)TreeViewImages.ComplexType;
                // An anonymous complex type with no parent belongs to a top-level element: it
                // becomes the root, or a free element when a root already exists.
                if (string.IsNullOrWhiteSpace(node1.Text))
                {
                    if (node == null)
                    {
                        if (tvSchema.Nodes.Count == 0)
                        {
                            //даже без текста
                            tvSchema.Nodes.Add(node1);
                        }
                        else
                        {
                            freeElements.Add(node1);
                        }
                    }
                    else
                    {
                        node.Nodes.Add(node1);
                    }
                }
                else
                    freeTypes.Add(node1);
                // Nested groups, such as a sequence inside a choice, create no node of their own.
                // Their Items reach node1 through the reflection loop, which flattens them into
                // this type's node.
                var uu = xmlSchemaComplexType.Particle as XmlSchemaSequence;
                var choice = xmlSchemaComplexType.Particle as XmlSchemaChoice;
                if (choice != null)
                {
                    foreach (XmlSchemaObject item in choice.Items)
                    {
                        DecodeSchema2(item, node1);
                    }
                }
                if (uu != null)
                {
                    foreach (XmlSchemaObject item in uu.Items)
                    {
                        DecodeSchema2(item, node1);
                    }
                }
            }

            // Visits every collection-typed property of obj, so objects in collections are decoded
            // even when no branch above handles them.
            PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.PropertyType.FullName == "System.Xml.Schema.XmlSchemaObjectCollection")
                {
                    XmlSchemaObjectCollection xmlSchemaObjectCollection =
                        (XmlSchemaObjectCollection)propertyInfo.GetValue(obj, null);
                    foreach (XmlSchemaObject obj2 in xmlSchemaObjectCollection)
                    {
                        DecodeSchema2(obj2, node1);
                    }
                }
            }

            return node1;
        }

        //приписываем свободные типы
        private void processFreeTypes(TreeNode a)
        {
            if (a.Nodes == null) return;
            foreach (TreeNode c in a.Nodes)
            {
                a = c;
                // findFreeType swaps in a clone of a named complex type; its result then goes to
                // findFreeElement, which swaps in a clone of a referenced free element.
                findFreeElement(findFreeType(c));
                processFreeTypes(a);
            }
        }

        /// <summary>
        /// Acts only on ref elements. It takes the first free element whose Text equals the ref's
        /// local name, ignoring the namespace. The clone keeps the referring node's position and
        /// text.
        /// </summary>
        private void findFreeElement(TreeNode node)
        {
            XmlSchemaElement el = node.Tag as XmlSchemaElement;
            if (el == null) return;
            if (string.IsNullOrWhiteSpace(el.RefName.Name)) return;
            TreeNode p = node.Parent;
            int nodeIndex = node.Index;
            string text = node.Text;
            for (int ii = 0; ii < freeElements.Count; ii++)
            {
                var k = freeElements[ii];
                if (k.Text.Equals(el.RefName.Name))
                {
                    node.Remove();
                    // TreeNode.Clone copies the child nodes too, so the inserted subtree is
                    // independent of the free element.
                    p.Nodes.Insert(nodeIndex, k.Clone() as TreeNode);
                    p.Nodes[nodeIndex].Text = text;
                    node = p.Nodes[nodeIndex];
                    node.ForeColor = System.Drawing.Color.Blue;
                    return;
                }
            }
        }

        private void processNodesList()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNode node = nodes[i];
                findFreeType(node);
            }
        }

        /// <summary>
        /// Replaces an element node whose type is a named complex type with a clone of that type's
        /// node, keeping the element name as text; returns the node that stands in the tree.
        /// </summary>
        private TreeNode findFreeType(TreeNode node)
        {
            // The collection holding the node: the tree roots when it has no parent.
            TreeNodeCollection p = node.Parent == null ? tvSchema.Nodes : node.Parent.Nodes;
            int nodeIndex = node.Index;
            string text = node.Text;
            XmlSchemaElement sel = node.Tag as XmlSchemaElement;
            string nt = "";
            if (sel != null)
            {
                // Matching uses the type's local name only; built-in types such as xs:string find
                // no match.
                nt = sel.ElementSchemaType == null ? "" : sel.ElementSchemaType.Name;
                var xmlSchemaComplexType = sel.ElementSchemaType as XmlSchemaComplexType;
                if (!string.IsNullOrWhiteSpace(nt))
                {
                    for (int ii = 0; ii < freeTypes.Count; ii++)
                    {
                        TreeNode k = freeTypes[ii];
                        if (k.Text.Equals(nt))
                        {
                            // A named simple type matches but stops the search without any change,
                            // so simple-typed elements keep their own node.
                            if (xmlSchemaComplexType != null)
                            {
                                node.Remove();
                                p.Insert(nodeIndex, k.Clone() as TreeNode);
                                p[nodeIndex].Text = text;
                                node = p[nodeIndex];
                                node.ForeColor = System.Drawing.Color.Blue;
                            }

                            break;
                        }
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// The freeTypes nodes themselves are added, not clones, so they then belong to tv; a
        /// TreeNode can belong to only one tree at a time.
        /// </summary>
        public void getDetachedTypes(TreeView tv)
        {
            tv.Nodes.Clear();
            for (int a = 0; a < freeTypes.Count; a++)
            {
                tv.Nodes.Add(freeTypes[a]);
            }
        }
    }
}
