/*
 * Static helpers for building, reading and editing System.Xml documents, mostly in Windows-1251.
 * The writer helpers open an XmlTextWriter with tab indentation, a declaration and a root element,
 * then leave the body to the caller; FinishXmlWriter, or procXml's own tail, closes them again in
 * order. The DOM helpers read and set attributes with defaults for missing nodes and append
 * elements built from name/value pairs. They also build whole element chains from slash-separated
 * paths, creating the root of an empty document from the path's first segment. The report helpers
 * pull the КНД and ВерсФорм values from a report and look up a schema name for them in a lifespans
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Reflection;

namespace CommonLib
{
    public class XmlUtils
    {
        /// <summary>
        /// Code page 1251 encoding, used by every writer helper and procXml overload that takes no
        /// encoding; CreateEmptyDoc declares the same encoding by name.
        /// </summary>
        static Encoding enc1251 = Encoding.GetEncoding(1251);

        /// <summary>
        /// Parses text in a separate document and returns a deep copy that belongs to doc but is
        /// not yet attached, so the caller must append it. Throws XmlException if text is not
        /// well-formed.
        /// </summary>
        public static XmlNode getNodeFromText(XmlDocument doc, string text)
        {
            XmlDocument xd1 = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the text are not fetched.
            xd1.XmlResolver = null;
            xd1.LoadXml(text);
            var n1 = xd1.DocumentElement;
            // ImportNode is what lets the result be appended to doc, because the parsed element
            // itself belongs to xd1.
            var n2 = doc.ImportNode(n1, true);

            return n2;
        }
        /// <summary>
        /// удаляем всех многочисленных потомков.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pathToKill"></param>
        public static void deleteMultiChilds(XmlNode node, string pathToKill)
        {
            // pathToKill is evaluated relative to node and every match is removed from node, so it
            // must select direct children only; RemoveChild throws ArgumentException for a deeper
            // match such as one selected by 'a/b'.
            XmlNodeList nodes = node.SelectNodes(pathToKill);
            for (int i = 0; i < nodes.Count; i++)
            {
                node.RemoveChild(nodes[i]);
            }
        }

        /// <summary>
        /// Returns the chain from the topmost element down to child, with child last. For c in
        /// &lt;a&gt;&lt;b&gt;&lt;c/&gt;&lt;/b&gt;&lt;/a&gt; the walk collects c, b, a and the
        /// document node; reversing gives document, a, b, c, and dropping the first item leaves a,
        /// b, c.
        /// </summary>
        public static List<XmlNode> GetFullParentPath1(XmlNode child)
        {
            List<XmlNode> result = new List<XmlNode>();
            result.Add(child);
            XmlNode c = child.ParentNode;
            if (c != null) result.Add(c);
            while (c != null)
            {
                c = c.ParentNode;
                if (c != null) result.Add(c);
            }
            result.Reverse();
            // Drops the topmost node reached, which for an attached node is the XmlDocument; for a
            // node with no parent it drops child itself and the result is empty.
            result.RemoveAt(0);
            return result;
        }

        /// <summary>
        /// Same walk as GetFullParentPath1 but joined by names: c in
        /// &lt;a&gt;&lt;b&gt;&lt;c/&gt;&lt;/b&gt;&lt;/a&gt; gives "a/b/c", and a node with no
        /// parent gives an empty string.
        /// </summary>
        public static string GetFullParentPath(XmlNode child)
        {
            List<string> result = new List<string>();
            result.Add(child.Name);
            XmlNode c = child.ParentNode;
            if (c != null) result.Add(c.Name);
            while (c != null)
            {
                c = c.ParentNode;
                if (c != null) result.Add(c.Name);
            }
            result.Reverse();
            result.RemoveAt(0);
            string r = string.Join("/", result.ToArray());
            return r;
        }

        public static string procXml(string root, Action<XmlTextWriter> act)
        {
            return procXml(root, true, enc1251, act);
        }

        public static string procXml(string root, bool isDecl, Action<XmlTextWriter> act)
        {
            return procXml(root, isDecl, enc1251, act);
        }

        /// <summary>
        /// Writes into a MemoryStream and lets act fill the body between the optional declaration
        /// and root. It then decodes the bytes with the same enc1, so the returned text matches
        /// what the writer produced.
        /// </summary>
        public static string procXml(string root, bool isDecl, Encoding enc1, Action<XmlTextWriter> act)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(ms, enc1);
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            writer.Formatting = Formatting.Indented;
            // The declaration, when wanted, must come before the root element; the end calls below
            // undo these two steps in reverse order.
            if (isDecl) writer.WriteStartDocument();
            if (root!=null) writer.WriteStartElement(root);

            act(writer);

            if (root!=null) writer.WriteEndElement();
            if (isDecl) writer.WriteEndDocument();

            // Flush and Close push all buffered output into ms; MemoryStream.ToArray still works
            // after the stream is closed, so reading it afterwards is valid.
            writer.Flush();
            writer.Close();
            var arr = ms.ToArray();
            var text = enc1.GetString(arr);
            return text;
        }

        public static void setStandardIndents(XmlTextWriter w)
        {
            w.Indentation = 1;
            w.Formatting = Formatting.Indented;
            w.IndentChar = '\t';
        }

        /// <summary>
        /// Appends an empty element named name to node2add and returns it; node2add must not be an
        /// XmlDocument, whose OwnerDocument is null.
        /// </summary>
        public static XmlNode AddElement(XmlNode node2add, string name)
        {
            XmlDocument doc = node2add.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            node2add.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Создает документ со словарем пар ключ-значение
        /// </summary>
        /// <returns></returns>
        public static XmlTextWriter CreateXmlWriter()
        {
            return CreateXmlWriter("settings.xml", "settings");
        }
        public static XmlTextWriter CreateXmlWriter(string pureFilename, string rootName)
        {
            // A bare file name is placed in Application.StartupPath, and the writer creates or
            // overwrites that file.
            return CreateXmlWriter(Path.Combine(Application.StartupPath, pureFilename), rootName, false);
        }
        public static XmlTextWriter CreateXmlWriter(string fullFileName, string rootName, bool ownPath)
        {
            var w = new XmlTextWriter(fullFileName, enc1251);
            fill(w, rootName);
            return w;
        }
        public static XmlTextWriter CreateXmlWriter(Stream stream, string rootName)
        {
            return CreateXmlWriter(stream, rootName, enc1251);
        }
        public static XmlTextWriter CreateXmlWriter(Stream stream, string rootName, Encoding enco)
        {
            var w = new XmlTextWriter(stream, enco);
            fill(w, rootName);
            return w;
        }
        /// <summary>
        /// Leaves the writer inside an open root element after the declaration, so every
        /// CreateXmlWriter result must end with FinishXmlWriter to produce a complete document.
        /// </summary>
        private static void fill(XmlTextWriter w, string rootName)
        {
            w.Indentation = 1;
            w.IndentChar = ('\t');
            w.Formatting = Formatting.Indented;
            w.WriteStartDocument();
            w.WriteStartElement(rootName);
        }
        /// <summary>
        /// Writes the three name attributes onto fio, creating any that are missing; a null fio is
        /// ignored.
        /// </summary>
        public static void SetAttributesToFioTag(XmlNode fio, string fam, string nam, string otch)
        {
            if (fio == null) return;
            SetAttr(fio, "Фамилия", fam, true);
            SetAttr(fio, "Имя", nam, true);
            SetAttr(fio, "Отчество", otch, true);
        }
        /// <summary>
        /// Same pattern for an organization node: three attributes, each created when missing, and
        /// nothing done for a null node.
        /// </summary>
        public static void SetInnULNode(XmlNode innulNode, string naimorg, string innul, string kpp)
        {
            if (innulNode == null) return;
            SetAttr(innulNode, "НаимОрг", naimorg, true);
            SetAttr(innulNode, "ИННЮЛ", innul, true);
            SetAttr(innulNode, "КПП", kpp, true);

        }
        /// <summary>
        /// Sets ИННФЛ on the node and fills the name attributes through SetAttributesToFioTag, but
        /// only when a ФИО element is a direct child.
        /// </summary>
        public static void SetInn_FL_Node(XmlNode innflNode, string innfl, string f, string n, string o)
        {
            if (innflNode == null) return;
            SetAttr(innflNode, "ИННФЛ", innfl, true);
            var fioNode = innflNode.SelectSingleNode("ФИО");
            if (fioNode != null) SetAttributesToFioTag(fioNode, f, n, o);
        }


        /// <summary>
        /// Closes the root element opened by fill, ends the document and closes the writer together
        /// with its file or stream.
        /// </summary>
        public static void FinishXmlWriter(XmlTextWriter writer)
        {
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        /// <summary>
        /// Returns defa only when node or the attribute is missing; a present attribute with an
        /// empty value yields "" and not defa. For &lt;x a=""/&gt;, ReadAttr(x, "a", "d") returns
        /// "" while ReadAttr(x, "b", "d") returns "d".
        /// </summary>
        public static string ReadAttr(XmlNode node, string attrName, string defa)
        {
            string result = ReadAttr(node, attrName, true);
            if (result == null) return defa;
            else return result;
        }

        /// <summary>
        /// Copies attributes of n onto public writable properties of o whose names match exactly,
        /// case included; properties without a matching attribute are left unchanged.
        /// </summary>
        public static void ReadAttribsToObject(XmlNode n, object o)
        {
            var props = o.GetType().GetProperties();
            foreach (var p in props)
            {
                if (!p.CanWrite) continue;
                XmlAttribute attr = n.Attributes[p.Name];
                if (attr == null) continue;

                object val;

                // Only int and string properties are supported. int.Parse throws FormatException
                // on a non-numeric value, and a matching attribute for any other property type
                // throws NotImplementedException; in both cases, properties set earlier in the
                // loop keep their new values.
                if (p.PropertyType == typeof(int))
                {
                    val = int.Parse(attr.Value);
                }
                else if(p.PropertyType == typeof(string))
                {
                    val = attr.Value;
                }
                else
                    throw new NotImplementedException("преобразователь для типа "+p.PropertyType.Name);

                p.SetValue(o, val, null);
            }
        }

        public static string ReadAttr(XmlNode node, string attrName)
        {
            return ReadAttr(node, attrName, false);
        }
        /// <summary>
        /// The flag decides what a missing node or attribute yields: null when nullIfEmpty is true,
        /// "" otherwise. An attribute that exists is returned as it is, even if empty.
        /// </summary>
        public static string ReadAttr(XmlNode node, string attrName, bool nullIfEmpty)
        {
            if (node == null)
            {
                if (nullIfEmpty) return null;
                else return "";
            }
            else
                return node.Attributes[attrName] == null ? (nullIfEmpty ? null : "") : node.Attributes[attrName].Value;
        }

        public static void SetAttr(XmlNode node, string attrName, string attrValue)
        {
            SetAttr(node, attrName, attrValue, false);
        }
        /// <summary>
        /// Overwrites an existing attribute; a missing one is added only when createIfNone is true,
        /// and otherwise nothing changes. A null node is ignored.
        /// </summary>
        public static void SetAttr(XmlNode node, string attrName, string attrValue, bool createIfNone)
        {
            if (node == null) return;
            var attr = node.Attributes[attrName];
            if (attr != null)
            {
                attr.Value = attrValue;
            }
            else if (createIfNone)
            {
                // New attributes are appended after existing ones and carry no namespace.
                XmlAttribute attr2 = node.OwnerDocument.CreateAttribute(attrName);
                attr2.Value = attrValue;
                node.Attributes.Append(attr2);
            }
            else//иначе не делаем ничего
            {

            }

        }

        /// <summary>
        /// говорит о том, был ли найден атрибут 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        public static bool SetAttrWithResult(XmlNode node, string attrName, string attrValue)
        {
            // Unlike SetAttr, it never creates the attribute: false means the node was null or had
            // no such attribute, and nothing was written.
            if (node == null) return false;
            var attr = node.Attributes[attrName];
            if (attr != null)
            {
                attr.Value = attrValue;
                return true;
            }
            else
                return false;
        }


        public static bool ReadAttrBool(XmlNode node, string attrName)
        {
            return ReadAttrBool(node, attrName, false);
        }
        /// <summary>
        /// Returns defVal for a null node, a missing attribute or a value bool.TryParse rejects;
        /// "true" and "false" are accepted in any letter case, while "1" yields defVal.
        /// </summary>
        public static bool ReadAttrBool(XmlNode node, string attrName, bool defVal)
        {
            if (node == null) return defVal;
            else if (node.Attributes[attrName] == null) return defVal;
            else
            {
                bool check;
                if (bool.TryParse(node.Attributes[attrName].Value, out check)) return check;
                return defVal;
            }
            
        }


        /// <summary>
        /// Creates elemName with prefix pref in namespace nsUri and appends it to node; sarr holds
        /// name/value pairs whose attributes get no namespace.
        /// </summary>
        static public void AddElementWithPrefixAttributes(XmlDocument doc, XmlNode node, string elemName, string pref, string nsUri, params string[] sarr)
        {
            // An odd count means a name without its value, so the method throws before creating
            // anything.
            int count = sarr.Length % 2;
            if (count != 0) throw new Exception("AddElementWithAttributes: должно быть четное число атрибутов в параметре sarr! Сейчас: " + sarr.Length);

            XmlElement elem = doc.CreateElement(pref, elemName, nsUri);

            for (int i = 0; i < sarr.Length; i = i + 2)
            {
                //элементы с нулевыми значениями атрибутов игнорируем.
                if (sarr[i + 1] == null) continue;
                XmlAttribute attr = doc.CreateAttribute(sarr[i]);
                attr.Value = sarr[i + 1];
                elem.Attributes.Append(attr);
            }
            node.AppendChild(elem);

        }


        /// <summary>
        /// sarr holds name/value pairs; for {"a","1","b",null} the appended element is &lt;elemName
        /// a="1"/&gt;, since the pair with a null value is left out.
        /// </summary>
        static public void AddElementWithAttributes(XmlDocument doc, XmlNode node, string elemName, bool ignoreIfnulledAttribute, params string[] sarr)
        {
            int count=sarr.Length % 2;
            if (count!=0) throw new Exception("AddElementWithAttributes: должно быть четное число атрибутов в параметре sarr! Сейчас: "+sarr.Length);

            XmlElement elem = doc.CreateElement(elemName);

            for (int i = 0; i < sarr.Length; i = i + 2)
            {
                //элементы с нулевыми значениями атрибутов игнорируем.
                if (sarr[i+1]==null) continue;
                XmlAttribute attr = doc.CreateAttribute(sarr[i]);
                attr.Value = sarr[i + 1];
                elem.Attributes.Append(attr);
            }
            node.AppendChild(elem);
           
        }

        /// <summary>
        /// The returned element still belongs to the temporary document, so appending it to another
        /// document needs ImportNode first, or AppendChild throws.
        /// </summary>
        public static XmlNode createNodeFromString(string s)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(s);

            return doc.DocumentElement;
        }

        /// <summary>
        /// Same pair handling as AddElementWithAttributes, but the element is returned detached and
        /// the caller must insert it.
        /// </summary>
        static public XmlElement CreateElementWithAttributes(XmlDocument doc, string elemName, bool ignoreIfnulledAttribute, params string[] sarr)
        {
            int count = sarr.Length % 2;
            if (count != 0) throw new Exception("AddElementWithAttributes: должно быть четное число атрибутов в параметре sarr! Сейчас: " + sarr.Length);

            XmlElement node = doc.CreateElement(elemName);

            for (int i = 0; i < sarr.Length; i = i + 2)
            {
                //элементы с нулевыми значениями атрибутов игнорируем.
                if (sarr[i + 1] == null) continue;
                XmlAttribute attr = doc.CreateAttribute(sarr[i]);
                attr.Value = sarr[i + 1];
                node.Attributes.Append(attr);
            }
            return node;

        }



        static public void AddElementWithAttributes(XmlDocument doc, XmlNode node, string elemName, params string[] sarr)
        {
            AddElementWithAttributes(doc, node, elemName, false, sarr);
        }


        /// <summary>
        /// создает узел и добавляет к node.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="node"></param>
        /// <param name="elemName"></param>
        /// <param name="sarr"></param>
        /// <returns></returns>
        static public XmlNode AddNodeWithAttributes(XmlDocument doc, XmlNode node, string elemName, params string[] sarr)
        {
            // The element just appended is the last child of node, which is how the new element is
            // returned.
            AddElementWithAttributes(doc, node, elemName, sarr);
            return node.LastChild;
        }



        /// <summary>
        /// создает вложенные узлы, если их нет (как работает Chain) и записывает атрибуты в последний узел
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elemNamesChain"></param>
        /// <param name="sarr"></param>
        static public void AddElementWithAttributesStrongly(XmlDocument doc, string elemNamesChain, params string[] sarr)
        {
            AddElementWithAttributesStrongly(doc, elemNamesChain, false, sarr);
        }
        /// <summary>
        /// Splits elemNamesChain on '/' or '\'. The first segment names the root and is used only
        /// when the document has none; otherwise it is dropped unchecked. The rest is looked up
        /// under the root, missing elements are created, and the pairs in sarr are written onto the
        /// last element. For an empty doc, "settings/db/conn" and {"host","x"}, it builds
        /// &lt;settings&gt;&lt;db&gt;&lt;conn host="x"/&gt;&lt;/db&gt;&lt;/settings&gt;.
        /// </summary>
        static public void AddElementWithAttributesStrongly(XmlDocument doc, string elemNamesChain, bool createAnyWay, params string[] sarr)
        {
            //разбиваем elemNameChain, чтобы выяснить, какие узлы придется создавать, если их нет.
            string[] chain = elemNamesChain.Split(new char[] { '/', '\\' });

            //если документ пустой, то создадим первый узел, указанный в chain и удалим его из пути к достраиваемому тегу
            if (doc.DocumentElement == null)
            {
                XmlNode root = doc.CreateElement(chain[0]);
                doc.AppendChild(root);
            }

            
            //создаем цепочку недостающих тегов
            List<string> arr = new List<string>(chain);
            arr.RemoveAt(0);
            chain = arr.ToArray();

            //если после root ничего не должно было идти, то добавляем атрибуты корневому элементу
            if (chain.Length == 0)
            {
                AddAttributes(doc, doc.DocumentElement, sarr);
            }
            else
            {
                //последний тег, атрибуты которого нужно установить
                string xp = string.Join("/", chain);
                
                //проверяем на существование этого тега
                //если его нет, то надо сгенерировать их, а потом ему перезаписать атрибуты.
                XmlNode get = doc.DocumentElement.SelectSingleNode(xp);

                // With createAnyWay, a fresh chain is appended for the whole path even when
                // matching elements exist, so repeated calls produce sibling duplicates; otherwise
                // the first existing match is reused.
                if (createAnyWay)
                {
                    get = generateLongNode(doc, doc.DocumentElement, xp, true);
                    AddAttributes(doc, (XmlElement)get, sarr);
                }
                else
                {
                    if (get == null) get = generateLongNode(doc, doc.DocumentElement, xp);
                    AddAttributes(doc, (XmlElement)get, sarr);
                }
                
            }

            
        }


        /// <summary>
        /// создает вложенные узлы, если их нет (как работает Chain) и записывает в последний узел текст
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elemNamesChain"></param>
        /// <param name="text"></param>
        static public void AddElementWithTextStrongly(XmlDocument doc, string elemNamesChain, string text)
        {
             //разбиваем elemNameChain, чтобы выяснить, какие узлы придется создавать, если их нет.
            string[] chain = elemNamesChain.Split(new char[] { '/','\\' });

            //если документ пустой, то создадим первый узел, указанный в chain и удалим его из пути к достраиваемому тегу
            if (doc.DocumentElement == null)
            {
                XmlNode root = doc.CreateElement(chain[0]);
                doc.AppendChild(root);
            }
             
            //создаем цепочку недостающих тегов
            List<string> arr = new List<string>(chain);
            arr.RemoveAt(0);
            chain = arr.ToArray();

            //если после root ничего не должно идти
            if (chain.Length == 0)
            {
                doc.DocumentElement.InnerText = text;
            }
            else
            {
                //последний тег, текст которого нужно установить
                string xp = string.Join("/", chain);
                //проверяем на существование этого тега
                //если его нет, то надо сгенерировать их, а потом ему перезаписать текст.
                XmlNode get = doc.DocumentElement.SelectSingleNode(xp);

                if (get == null) get = generateLongNode(doc, doc.DocumentElement, xp);
                // Setting InnerText replaces every child of the target with a single escaped text
                // node.
                get.InnerText = text;

            }


        }



        /// <summary>
        /// создает цепочку или один узел
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="node"></param>
        /// <param name="xpath"></param>
        /// <returns></returns>
        static private XmlNode generateLongNode(XmlDocument doc, XmlNode node, string xpath)
        {
            return generateLongNode(doc, node, xpath, false);
        }
        /// <summary>
        /// создает цепочку или один узел
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="node"></param>
        /// <param name="xpath"></param>
        /// <returns></returns>
        static private XmlNode generateLongNode(XmlDocument doc, XmlNode node, string xpath, bool createAnyWay)
        {
            // Walks the path one segment at a time from node. Each segment is both an XPath step
            // and the name of any element created, so it must be a plain element name. For
            // "db/conn" under a root that already has <db>, db is reused and conn is created
            // inside it.
            var chain = xpath.Split(new char[] { '/','\\' });
            XmlNode t;
            for (int i = 0; i < chain.Length; i++)
            {
                t = node.SelectSingleNode(chain[i]);
                if (createAnyWay)
                {
                    // In createAnyWay mode a new element is appended at every level, including
                    // levels that already exist.
                    XmlElement elem = doc.CreateElement(chain[i]);
                    node = node.AppendChild(elem);
                }
                else
                {
                    if (t == null)
                    {
                        XmlElement elem = doc.CreateElement(chain[i]);
                        node.AppendChild(elem);
                        // Selecting again after the append finds the element just added, since no
                        // match existed before it.
                        node = node.SelectSingleNode(chain[i]);
                    }
                    else
                    {
                        node = node.SelectSingleNode(chain[i]);
                    }
                }
            }

            return node;
        }


        /// <summary>
        /// Writes name/value pairs with no null or parity check, so an odd-length sarr throws
        /// IndexOutOfRangeException on the last name. Appending a name that already exists replaces
        /// the old attribute, so repeated calls overwrite values.
        /// </summary>
        static private void AddAttributes(XmlDocument doc, XmlElement elem, params string[] sarr)
        {
            for (int i = 0; i < sarr.Length; i = i + 2)
            {
                XmlAttribute attr = doc.CreateAttribute(sarr[i]);
                attr.Value = sarr[i + 1];
                elem.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Appends a new element whose text is escaped by InnerText, so markup characters in text
        /// become literal text.
        /// </summary>
        static public void AddElementWithText(XmlDocument doc, XmlNode node, string elemName, string text)
        {
            XmlElement elem = doc.CreateElement(elemName);
            elem.InnerText = text;
            node.AppendChild(elem);

        }

        static public XmlElement CreateElementWithText(XmlDocument doc, string elemName, string text)
        {
            XmlElement elem = doc.CreateElement(elemName);
            elem.InnerText = text;
            return elem;
        }

        static public XmlNode AddElementWithTextWithUrn(XmlNode node, string elemName, string text, string pref, string urn)
        {
            XmlElement elem = node.OwnerDocument.CreateElement(pref, elemName, urn);
            elem.InnerText = text;
            node.AppendChild(elem);
            return elem;
        }

        static public XmlNode AddElementWithTextAndReturn(XmlNode node, string elemName, string text)
        {
            XmlElement elem = node.OwnerDocument.CreateElement(elemName);
            elem.InnerText = text;
            node.AppendChild(elem);
            return elem;
        }


        /// <summary>
        /// Inserts before refNode, which must be a child of node; a null refNode appends at the
        /// end.
        /// </summary>
        public static void InsertElementWithText(XmlDocument doc, XmlNode node, string elemName, string text, XmlNode refNode)
        {
            XmlElement elem = doc.CreateElement(elemName);
            elem.InnerText = text;
            node.InsertBefore(elem, refNode);
        }




        /// <summary>
        /// Builds a document with a Windows-1251 declaration and an empty root named rootName.
        /// </summary>
        public static XmlDocument CreateEmptyDoc(string rootName)
        {
            XmlDocument doc = new XmlDocument();

            XmlNode xmldecl = doc.CreateXmlDeclaration("1.0", "windows-1251", null);
            doc.AppendChild(xmldecl);
            XmlNode root = doc.CreateElement(rootName);
            doc.AppendChild(root);
            return doc;
        }


        /// <summary>
        /// Holds only the declaration, so DocumentElement stays null until a root is added; the
        /// Strongly methods handle that case by creating the root from the path's first segment.
        /// </summary>
        public static XmlDocument CreateEmptyDoc()
        {
            XmlDocument doc = new XmlDocument();

            createDeclarationInXmlDocument(doc);
            return doc;
        }
        public static void createDeclarationInXmlDocument(XmlDocument doc)
        {
            XmlNode xmldecl = doc.CreateXmlDeclaration("1.0", "windows-1251", null);
            doc.AppendChild(xmldecl);
        }

        /// <summary>
        /// Returns the schema attribute of the first span whose code and ver equal knd and ver
        /// exactly, case-sensitively. A matching span without a schema attribute yields null, and
        /// no matching span yields "". Load throws if the file is missing or malformed.
        /// </summary>
        public static string FindSchemeNameByKND(string path2lifespan, string knd, string ver)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(path2lifespan);
            // Every lifespans/span node is read and filtered in the loop.
            var nodes = xdoc.DocumentElement.SelectNodes("lifespans/span");

            foreach (XmlNode n in nodes)
            {
                string kn = XmlUtils.ReadAttr(n, "code", true);
                string vn = XmlUtils.ReadAttr(n, "ver", true);
                // Blank attributes are skipped before comparing, so a blank knd or ver never
                // matches.
                if (!string.IsNullOrWhiteSpace(kn) && !string.IsNullOrWhiteSpace(vn) && kn.Equals(knd) && vn.Equals(ver))
                {
                    string sch = XmlUtils.ReadAttr(n, "schema", true);
                    return sch;
                }
            }

            return "";
        }



        /// <summary>
        /// The out values stay null when the result is false; load and parse errors propagate as
        /// exceptions.
        /// </summary>
        public static bool getKndAndVersionFromXml(string xmlFileName, out string knd, out string version)
        {
            knd = null;
            version = null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlFileName);
            return pureExtractKndAndVer(doc, out knd, out version);

        }


        /// <summary>
        /// вытаскивает Кнд и ВерсФомр из отчета.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="knd"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        static bool pureExtractKndAndVer(XmlDocument doc, out string knd, out string version)
        {
            // Looks for КНД on the Документ child of the root and ВерсФорм on the root itself;
            // unless both are non-blank, false is returned with both outputs null.
            knd = null;
            version = null;

            XmlNode docNode = doc.DocumentElement.SelectSingleNode("Документ");
            if (docNode == null) return false;

            // ReadAttr without the flag returns "" for a missing attribute, which the blank check
            // below treats like an empty value.
            string kn = XmlUtils.ReadAttr(docNode, "КНД");
            string vn = XmlUtils.ReadAttr(doc.DocumentElement, "ВерсФорм");

            if (string.IsNullOrWhiteSpace(kn) || string.IsNullOrWhiteSpace(vn))
                return false;

            knd = kn;
            version = vn;
            return true;
        }


        public static bool getKndAndVersionFromXmlString(string xmlString, out string knd, out string version)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);
            return pureExtractKndAndVer(doc, out knd, out version);
        }

        /// <summary>
        /// Gives one of three outcomes. It returns the schema name, or "" when the lifespans file
        /// has no matching span. It returns null when the report lacks КНД or ВерсФорм, or when any
        /// step throws, in which case the exception is logged.
        /// </summary>
        public static string FindSchemeNameByKND(string path2lifespan, string sourceXML)
        {
            /*Создаем документ, достаем knd и версию, и по ним определяем схему.*/
            try
            {
                string knd, version;
                if (!getKndAndVersionFromXml(sourceXML, out knd, out version)) return null;
                return FindSchemeNameByKND(path2lifespan, knd, version);
            }
            catch (Exception ex1)
            {
                RennefenLogger.error(ex1.ToString());
                return null;
            }
        }




        /// <summary>
        /// загружает простой раздел xml вида &lt;root&gt; &lt;/root&gt;  по нодам, 
        /// где атрибуты ноды хранятся в Dictionary
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> readSimpleXmlReference(string path)
        {
            // Each element child of the root becomes one dictionary from attribute name, prefix
            // included, to value; text, comment and other non-element children are skipped.
            // Namespace declarations on a child appear as xmlns attributes. Any failure is logged
            // and returns null, while a root without element children gives an empty list.
            try
            {
                RennefenLogger.info("начинаем загрузку элементов из файла " + path);
                var returnValue = new List<Dictionary<string, string>>();
                XmlDocument doc = new XmlDocument();
                doc.Load(path);

                foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element) continue;
                    var innerDict = new Dictionary<string, string>();

                    foreach (XmlAttribute attr in child.Attributes)
                    {
                        innerDict.Add(attr.Name, attr.Value);
                    }
                    returnValue.Add(innerDict);
                }
                RennefenLogger.info("загрузка завершена, узлов загружено: " + returnValue.Count);
                return returnValue;
            }
            catch (Exception ex1)
            {
                RennefenLogger.error(ex1.ToString());
                return null;
            }
        }





    }
}
