/*
 * Walks a template XML document depth-first and passes each node to overridable virtual methods.
 * The base class only traverses: prepare, procOneNodeOfTextHolder and emptyCell do nothing, so a
 * subclass provides the output. load reads the file, calls prepare, finds the global template's
 * children and starts processChildren. processChildren groups consecutive text-like siblings,
 * sends each of them to procOneNodeOfTextHolder and sends other nodes to node. node sends blocks
 * to processBlock and tgrid to grid, which calls row, then cell, which calls processChildren again
 * for nested content. Any other element name throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CommonLib.tordalor 
{ 
    public class TordalorParserInitial 
    { 
        /// <summary>
        /// prepare runs before the template lookup, so a subclass can inspect or change the
        /// document first. The root children are processed with no parent and no context node.
        /// </summary>
        public virtual void load(object stack, String tordalorFilename)  
        { 
            XmlDocument doc = new XmlDocument();
            doc.Load(tordalorFilename);
            prepare(doc, tordalorFilename); 
            XmlNode templateGlobalNode = doc.DocumentElement.SelectSingleNode("mainparts/children/globaltemplate/children/template");
            XmlNode children = templateGlobalNode.SelectSingleNode("children");
            processChildren(children, null, null); 
        } 

        protected const string TEMPLATE = "template";

        /// <summary>
        /// These three names are inline content; every other name must be a structural node that
        /// node accepts.
        /// </summary>
        protected bool isTextNode(XmlNode subNode) { 
            return subNode.Name == "text" || subNode.Name == "newline" || subNode.Name == "autocalc"; 
        }

        /// <summary>
        /// Splits siblings into runs while keeping their order: text, newline, tgrid, text gives
        /// [TextHolder(2), tgrid, TextHolder(1)]. A new holder starts after each structural node,
        /// and empty holders are never added.
        /// </summary>
        private List<object> getNodesList(XmlNodeList list) {
            List<object> listTree = new List<object>();
            TextHolder th = new TextHolder();
            foreach (XmlNode n1 in list)
            {
                if (isTextNode(n1))
                {
                    th.addNode(n1);
                }
                else
                {
                    if (th.Count > 0) {
                        listTree.Add(th);
                        th = new TextHolder();
                    }
                    listTree.Add(n1);
                }
            }
            if (th.Count>0) listTree.Add(th);
            return listTree;
        }

        /// <summary>
        /// One run of consecutive text-like sibling nodes.
        /// </summary>
        private class TextHolder {
            List<XmlNode> list = new List<XmlNode>();

            public void addNode(XmlNode n)
            {
                list.Add(n);
            }

            public List<XmlNode> getNodes()
            {
                return list;
            }

            public override string ToString()
            {
                return "nodes: " + list.Count;
            }

            public int Count { get { return list.Count; } }
        }

        /// <summary>
        /// Runs are unpacked in order, so text nodes and structural nodes reach their handlers in
        /// document order.
        /// </summary>
        protected virtual void processChildren(XmlNode chi, XmlNode parentalNode, XmlNode contextNode)
        {
            List<object> list = getNodesList(chi.ChildNodes);
            foreach(object o in list) {
                if (o is TextHolder) {
                    foreach (XmlNode n in (o as TextHolder).getNodes())
                    {
                        procOneNodeOfTextHolder(n, parentalNode, contextNode);
                    }
                }
                else
                {
                    XmlNode n =  o as XmlNode;
                    node(n, parentalNode, contextNode);
                }
            }
            
        }
      
        /// <summary>
        /// Text nodes never arrive here because processChildren sends them elsewhere; any name
        /// other than the listed ones throws.
        /// </summary>
        protected virtual void node(XmlNode subNode, XmlNode stack, XmlNode context)
        {
            if (subNode.Name == TEMPLATE || subNode.Name == "condition" || subNode.Name == "paragraph"  )
            {
                processBlock(subNode, stack, context); 
            }
            else if (subNode.Name == "tgrid")
            {
                grid(subNode, stack, context); 
            } 
            else 
            { 
                if (isTextNode(subNode)) { 
                    throw new Exception("в processNode не может оказаться текстовый узел!"); 
                } 
                else throw new Exception("неизвестный узел: "+subNode.Name); 
            } 
        } 

        /// <summary>
        /// Only children whose name contains "-rows" are handled, and other children of the grid
        /// are ignored. Rows are either direct tgridrow elements or nested under template elements;
        /// in the nested case the match values are joined with "/", so "a" then "b" gives "a/b".
        /// </summary>
        protected virtual void grid(XmlNode node, XmlNode nodeParent, XmlNode context)
        {
            XmlNode children = node.SelectSingleNode("children");

            foreach (XmlNode n in children.ChildNodes)
            {
                if (n.Name.Contains("-rows"))
                {
                    XmlNode children1 = n.SelectSingleNode("children");
                    string path = null;
                    var listTempl = new List<string>();
                    XmlNodeList listRows; 
                    // A first child that is not tgridrow means the rows are wrapped in templates
                    // that have to be unwrapped.
                    if (children1.ChildNodes.Count > 0 && children1.ChildNodes[0].Name != "tgridrow")
                    {
                        listRows = getRealList(children1, listTempl);
                    }
                    else
                    {
                        listRows = children1.ChildNodes;
                    }
			 
			 
                    if (listTempl.Count > 0)
                        path = string.Join("/", listTempl.ToArray());

                    if (path != null)
                    {
                        foreach(var o in listRows) {
                            XmlNode rowNode = (XmlNode)o;
                            row(rowNode, listRows, nodeParent, context);
                        }
                    } 
                    else
                    {

                        foreach (var o in listRows)
                        {
                            XmlNode rowNode = (XmlNode)o;
                            row(rowNode, listRows, nodeParent, context);
                        }
                    }
                } 
            } 
        }

        /// <summary>
        /// Passes each cell's index and the full cell list so that overrides can use the column
        /// position.
        /// </summary>
        protected virtual void row(XmlNode rowNode, XmlNodeList listOfRows, XmlNode path, XmlNode context)
        {
            XmlNodeList cells = rowNode.SelectSingleNode("children").ChildNodes;
            for(int i=0; i< cells.Count; i++) {
			XmlNode cell = cells[i];
			this.cell(cell, path, context, i, cells);
            }
        }

        /// <summary>
        /// A cell without a children element triggers emptyCell; otherwise its content is processed
        /// like a block, with the grid's parent passed on as the parent.
        /// </summary>
        protected virtual void cell(XmlNode cellNode, XmlNode path, XmlNode context, int i, XmlNodeList cells)
        {
            XmlNode children = cellNode.SelectSingleNode("children");
            if (children == null)
            {
                emptyCell();
            }
            else
            {
                processChildren(children, path, context);
            }
        }

        protected virtual void emptyCell()  { 
            
        }
        /// <summary>
        /// If this level has no tgridrow, takes the first template child, records its match
        /// attribute and descends into its children. For
        /// children/template[match=a]/children/tgridrow, listTempl becomes ["a"] and those rows are
        /// returned.
        /// </summary>
        protected XmlNodeList getRealList(XmlNode children1, List<string> listTempl)
        {
            XmlNodeList list = children1.SelectNodes("tgridrow");
            if (list.Count == 0)
            {
                // режим перебора по match
                XmlNode templateNode = children1.SelectSingleNode(TEMPLATE);
                listTempl.Add(templateNode.Attributes["match"].Value);
                XmlNode children2 = templateNode.SelectSingleNode("children");
                return getRealList(children2, listTempl);
            }
            else return list;
        }
        /// <summary>
        /// The block itself becomes the parent of its children; a block without a children element
        /// is skipped.
        /// </summary>
        protected virtual void processBlock(XmlNode node, object stack, XmlNode context){
            XmlNode children = node.SelectSingleNode("children");
            if (children != null) {
                processChildren(children, node, context);
            }
        }
        /// <summary>
        /// Receives each text, newline or autocalc node with its parent block and context; empty
        /// here.
        /// </summary>
        protected virtual void procOneNodeOfTextHolder(XmlNode n, object ob, XmlNode context)
        {

        }

        /// <summary>
        /// Runs after the document loads and before traversal; empty here.
        /// </summary>
        protected virtual void prepare(XmlDocument docTordalor, String tordalorFilename)
        {
        }
   } 
} 
