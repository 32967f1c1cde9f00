/*
 * Renders a tordalor template against an XML data document through abstract output hooks that a
 * subclass implements. The constructor loads the data document, and the prepare override prepares
 * the template: it copies blocks marked "#copy_id_", collects autocalc xpaths, reads the CSS named
 * in globalstyles into mapSelectors, and splits padding, margin and border shorthands on styles
 * nodes into per-side attributes. During processing, node dispatches templates, conditions,
 * paragraphs and grids. Grids first write merge attributes derived from joinabove and joinleft,
 * then wrap each table, row and cell in paired start and end hooks. Text comes from fixtext,
 * newline or autocalc expressions, which a small evaluator handles: concat, if-then-else, quoted
 * strings, comma lists and single node reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace CommonLib.tordalor
{
    /// <summary>
    /// предназначен для обработки файлов tordalor, находящихся вне основного рантайма.
    /// </summary>
    public abstract class TordalorParserGeneric : TordalorParserInitial
    {
        /// <summary>
        /// слияние соседних ячеек вниз будет записываться в виде атрибута с таким именем
        /// </summary>
        protected const string MERGE_DOWN = "mmmmmmmdddd";
        /// <summary>
        /// Attribute name that mergeFinder writes on a cell absorbing cells to its right through
        /// joinleft; cell reads it back as mergeRight.
        /// </summary>
        protected const string MERGE_RIGHT = "mmmmmmmrrrr";
        /// <summary>
        /// Element name that node sends to processBlock, so a paragraph's children are wrapped in
        /// procStartTemplate and procEndTemplate.
        /// </summary>
        protected const string PARAGRAPH = "paragraph";
        /// <summary>
        /// Attribute holding a template's xpath; runTemplateNode selects data nodes with it and
        /// getFullXpath chains it across enclosing element templates.
        /// </summary>
        protected const string MATCH = "match";
        protected const string PADDING_LEFT = "padding-left";
        protected const string PADDING_RIGHT = "padding-right";
        protected const string PADDING_TOP = "padding-top";
        protected const string PADDING_BOTTOM = "padding-bottom";
        /// <summary>
        /// The shorthand attribute that prepareComplexAttributes replaces with padding-top, -right,
        /// -bottom and -left; MARGIN is handled the same way.
        /// </summary>
        protected const string PADDING = "padding";
        protected const string MARGIN = "margin";
        protected const string MARGIN_LEFT = "margin-left";
        protected const string MARGIN_RIGHT = "margin-right";
        protected const string BORDER = "border";
        /// <summary>
        /// Attribute with the literal text of a text node; a value starting with "#copy_id_"
        /// instead names a properties id for copyBlocks.
        /// </summary>
        protected const string FIXTEXT = "fixtext";
        protected const string BORDER_TOP_WIDTH = "border-top-width";
        protected const string BORDER_TOP_STYLE = "border-top-style";
        protected const string BORDER_TOP_COLOR = "border-top-color";

        protected const string BORDER_RIGHT_WIDTH = "border-right-width";
        protected const string BORDER_RIGHT_STYLE = "border-right-style";
        protected const string BORDER_RIGHT_COLOR = "border-right-color";


        protected const string BORDER_BOTTOM_WIDTH = "border-bottom-width";
        protected const string BORDER_BOTTOM_STYLE = "border-bottom-style";
        protected const string BORDER_BOTTOM_COLOR = "border-bottom-color";


        protected const string BORDER_LEFT_WIDTH = "border-left-width";
        protected const string BORDER_LEFT_STYLE = "border-left-style";
        protected const string BORDER_LEFT_COLOR = "border-left-color";
        protected const string VERTICAL_ALIGN = "vertical-align";
        /// <summary>
        /// Written for newline nodes by getTextVal and passed to writeString like any other text.
        /// </summary>
        protected const string LINE_BREAK_HTML = "<br />";

        /// <summary>
        /// Data document used by templates, conditions and xpath reads whenever no context node is
        /// given; it is loaded once in the constructor.
        /// </summary>
        private XmlDocument docXmlToVizualize;
        /// <summary>
        /// finalize runs only after base.load has returned, so a subclass can complete its output
        /// once loading is over.
        /// </summary>
        override public void load(object stack, string tordalorFilename)
        {
            base.load(stack, tordalorFilename);
            finalize();
        }
        /// <summary>
        /// The hooks below are the subclass's output side; grid, row, cell, processTemplate and
        /// processBlock each call a start hook before the content and the matching end hook after
        /// it.
        /// </summary>
        protected abstract void finalize();
        /// <summary>
        /// cols holds one raw width string per tgridcol in document order, "" where a column has no
        /// width in its styles.
        /// </summary>
        protected abstract void procStartTable(XmlNode n, List<string> cols, PropStyler psTable);
        protected abstract void procEndTable();
        protected abstract void writeString(string s, PropStyler ps);
        protected abstract void processRowEnd();
        protected abstract void procStartRow(XmlNode row, XmlNodeList rows);
        /// <summary>
        /// mergeDown and mergeRight are the summed join values read from the merge attributes, or 0
        /// when a cell has none.
        /// </summary>
        protected abstract void procStartCell(XmlNode cellNode, XmlNodeList cellNodes, int cellInd, int mergeDown, int mergeRight);
        protected abstract void processCellEnd();
        protected abstract void procStartTemplate(XmlNode n);
        protected abstract void procEndTemplate(XmlNode n);
        /// <summary>
        /// Used for empty cells and for xpath reads that select no node, so missing data still
        /// produces some output.
        /// </summary>
        protected abstract string getWhiteSymbol();

        /// <summary>
        /// Sorted autocalc xpaths gathered by getAllXpaths; each call appends to the list, so a
        /// second prepare would duplicate entries.
        /// </summary>
        public List<string> list1 = new List<string>();
        /// <summary>
        /// Default font size in points; setCss replaces it when the body rule gives a pt font size.
        /// </summary>
        protected double fontSizeDef = 12d;
        protected string fontNameDef = "Arial";
        protected string fontColorDef = "black";
        /// <summary>
        /// Only the data document is loaded here; the template itself comes through load.
        /// </summary>
        public TordalorParserGeneric(string xml2VizFilename)
        {
            // моем загрузить спек формата ксмл. 
            docXmlToVizualize = new XmlDocument();
            // With a null resolver, external DTDs and entities referenced by the data file are not
            // fetched.
            docXmlToVizualize.XmlResolver = null;
            docXmlToVizualize.Load(xml2VizFilename);

        }


        /// <summary>
        /// собирает все xpath-выражения из узлов autocalc в отсортированный список list1
        /// </summary>
        private void getAllXpaths(XmlDocument doc)
        {
            // GetElementsByTagName searches the whole template at any depth, including blocks
            // already copied by copyBlocks; duplicate xpaths are kept.
            XmlNodeList nl0 = doc.GetElementsByTagName("autocalc");
            foreach (XmlNode n in nl0)
            {
                if (n.Attributes["xpath"] != null)
                    list1.Add(n.Attributes["xpath"].Value);
            }
            // The default string comparer orders by the current culture.
            list1.Sort();
        }

        /// <summary>
        /// читает текст css-файла, путь к которому указан в tordalor относительно самого tordalor-файла
        /// </summary>
        public static string getCssTextFromCssFile(XmlDocument docTordalor, string tordalorFn)
        {
            // Evaluated relative to the document element, so the rule must sit under a top-level
            // globalstyles element.
            string xpathCss = "globalstyles/rule/@url";
            // Only the first rule url is read. It is combined with the directory of the tordalor file,
            // and Path.Combine keeps an absolute url as it is.
            XmlNode nodeUrl = docTordalor.DocumentElement.SelectSingleNode(xpathCss);
            // A template without the rule cannot be rendered, since all styling depends on
            // mapSelectors.
            if (nodeUrl == null)
                throw new Exception(string.Format("Не найден атрибут пути к файлу CSS ({0}) в файле [{1}]!", xpathCss, tordalorFn));
            // For a bare file name GetDirectoryName returns "", so the url resolves against the
            // current directory.
            string dir = Path.GetDirectoryName(tordalorFn);
            string cssFilename = Path.Combine(dir, nodeUrl.Value);
            if (!File.Exists(cssFilename))
                throw new Exception("Не найден файл CSS: " + cssFilename);
            string cssText = File.ReadAllText(cssFilename);
            return cssText;
        }
        /// <summary>
        /// Returns elements of tagName whose atrName attribute passes the filter, in document
        /// order; elements lacking the attribute are skipped, not passed to the filter.
        /// </summary>
        private List<XmlNode> getElements(XmlDocument doc, string tagName, string atrName, AttribFilter del)
        {
            XmlNodeList lstSubnodes = doc.GetElementsByTagName(tagName);
            List<XmlNode> list1 = new List<XmlNode>();
            foreach (XmlNode sp in lstSubnodes)
            {
                if (sp.Attributes[atrName] != null)
                {
                    if (del(sp.Attributes[atrName].Value))
                        list1.Add(sp);
                }
            }
            return list1;
        }

        /// <summary>
        /// Replaces each text element whose fixtext is "#copy_id_X" with a deep clone of the parent
        /// of the first properties element whose id is X. Example: fixtext "#copy_id_addr" gives id
        /// "addr". When no properties element has that id, the text element stays as it is.
        /// </summary>
        private void copyBlocks(XmlDocument doc)
        {
            // Matches are copied into a List before any replacement; because the list is fixed,
            // copy markers inside a cloned block are not processed in this pass.
            List<XmlNode> list2 = getElements(doc, "text", FIXTEXT, delegate(string s)
            {
                return s.StartsWith("#copy_id_");
            });
            foreach (XmlNode sp in list2)
            {
                string id = sp.Attributes[FIXTEXT].Value.Substring("#copy_id_".Length);
                // The local function hd captures the id of the current iteration, so each marker
                // searches for its own properties element.
                List<XmlNode> list1 = getElements(doc, "properties", "id", new AttribFilter(hd));
                if (list1.Count > 0)
                {
                    XmlNode nn = list1[0].ParentNode.Clone();
                    XmlNode nnParent = sp.ParentNode;
                    // ReplaceChild keeps the clone at the marker's position among its siblings.
                    nnParent.ReplaceChild(nn, sp);
                }

                #region -- local functions ---
                bool hd(string s)
                {
                    return s == id;
                } 
                #endregion
            }
        }

        /// <summary>
        /// Selector text with single spaces, mapped to its "property:value" rule strings; setCss1
        /// fills it and PropStyler reads it.
        /// </summary>
        protected Dictionary<string, List<string>> mapSelectors = new Dictionary<string, List<string>>();

        /// <summary>
        /// подготоваливает данные для потока. Загружает и парсит css, подготоваливает property-атрибуты
        /// </summary>
        /// <param name="docTordalor"></param>
        protected override void prepare(XmlDocument docTordalor, string tordalorFilename)
        {
            // Copying comes first so that autocalc nodes and styles nodes inside copied blocks are
            // also collected and expanded by the next steps.
            copyBlocks(docTordalor);
            getAllXpaths(docTordalor);

            string cssText = getCssTextFromCssFile(docTordalor, tordalorFilename);
            setCss(cssText);

            prepareComplexAttributes(docTordalor);
        }


        /// <summary>
        /// заполняет хранилище css-правил
        /// </summary>
        public virtual void setCss(string s)
        {
            // setCss1 appends to what is already in mapSelectors, so calling setCss twice
            // duplicates the rules.
            setCss1(s, mapSelectors);

            // A body font size must be in pt and replaces the default 12. Example: "11pt" becomes
            // 11, parsed invariantly.
            if (mapSelectors.ContainsKey("body"))
            {
                List<string> ruls = mapSelectors["body"];
                PropStyler psb = new PropStyler(ruls);
                // When PropStyler reports no font size, fontSizeDef keeps its current value.
                string fs = psb.getStyleFontSize();
                if (fs != null)
                {
                    //11pt - переводим в 11
                    if (!fs.EndsWith("pt"))
                        throw new Exception("для тега body шрифт должен быть в пунктах, у вас: " + fs);
                    // "11pt" becomes "11" and "10.5pt" becomes 10.5; a comma decimal such as
                    // "10,5" fails to parse under the invariant culture.
                    fs = fs.Substring(0, fs.Length - 2);
                    fontSizeDef = double.Parse(fs, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        static string killCommentsInCss(string s)
        {
            while (true)
            {
                int ind1 = s.IndexOf("/*");
                if (ind1 == -1)
                    break;
                int ind2 = s.IndexOf("*/", ind1);
                // an unterminated comment runs to the end of the text
                if (ind2 == -1)
                    return s.Substring(0, ind1);
                string s1 = s.Substring(0, ind1);
                string s2 = s.Substring(ind2 + 2);
                s = s1 + s2;

            }
            return s;
        }

        /// <summary>
        /// заполняет map правилами из текста css: селектор (без лишних пробелов) - список "свойство:значение".
        /// Повторный селектор дописывает свои правила к прежним.
        /// </summary>
        protected static void setCss1(string cssText, Dictionary<string, List<string>> map)
        {
            string css = killCommentsInCss(cssText);
            // Each piece before a '}' holds "selectors { rules"; a piece without '{', such as the
            // whitespace after the last block, is skipped.
            foreach (string block in css.Split('}'))
            {
                if (!block.Contains("{"))
                    continue;
                // Each comma-separated selector gets its own copy of the rule text. Example: "h1,
                // p { color: red; }" gives keys "h1" and "p", each with "color: red".
                foreach (string one in getBreakedSelectors(block))
                {
                    int ind = one.IndexOf("{");
                    // Runs of spaces, tabs and line breaks collapse to one space, so "div  p" and
                    // "div\np" share one key.
                    string selector = string.Join(" ", one.Substring(0, ind).Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    if (selector == "")
                        continue;
                    if (!map.ContainsKey(selector))
                        map.Add(selector, new List<string>());
                    // Rules stay as trimmed "property:value" text; only empty pieces, such as the
                    // one after the final ';', are dropped.
                    foreach (string rule in one.Substring(ind + 1).Split(';'))
                    {
                        if (rule.Trim() != "")
                            map[selector].Add(rule.Trim());
                    }
                }
            }
        }

        /// <summary>
        /// менять отдельно правый отступ бессмысленно для таблиц. Таким образом,
        /// приводим все варианты padding к одному - padding-top, padding-right и т.д.
        /// </summary>
        private void prepareComplexAttributes(XmlDocument doc)
        {
            // runAttrib never overwrites an existing attribute, so an explicit padding-top or
            // border-top-width on the element wins over the value its shorthand would give.
            XmlNodeList nl = doc.GetElementsByTagName("styles");
            for (int i = 0; i < nl.Count; i++)
            {

                if (nl[i].Attributes[PADDING] != null)
                {
                    runAttrib(nl[i], PADDING, new AttribSplitter(getPaddings));
                }
                if (nl[i].Attributes[MARGIN] != null)
                {
                    runAttrib(nl[i], MARGIN, new AttribSplitter(getMargins));
                }
                // Names are gathered before runAttrib edits the attribute collection, since
                // changing it during enumeration would throw. Only border and border-top/right/
                // bottom/left are shorthands.
                List<string> attrs = getAttribsList(nl[i], BORDER).FindAll(a => a == BORDER || a == "border-top" || a == "border-right" || a == "border-bottom" || a == "border-left");
                // Attributes are handled in element order, so when both border and border-top are
                // present, whichever appears first sets the top side and the later one adds
                // nothing for it.
                if (attrs.Count > 0)
                {
                    foreach (string attrName in attrs)
                    {
                        runAttrib(nl[i], attrName, new AttribSplitter(getBorders));
                    }
                }
            }
        }
        /// <summary>
        /// Matches by substring, so border-top-width is returned too; the caller keeps only the
        /// shorthand names.
        /// </summary>
        private List<string> getAttribsList(XmlNode n, string strContains)
        {
            List<string> list = new List<string>();
            foreach (XmlAttribute attr in n.Attributes)
            {
                if (attr.Name.Contains(strContains))
                    list.Add(attr.Name);
            }
            return list;
        }
        private string getAttribsAsString(XmlNode n)
        {
            string s = "";
            foreach (XmlAttribute attr in n.Attributes)
            {
                s += (" " + attr.Name + " = " + attr.Value + " ");
            }
            return s;
        }
        /// <summary>
        /// Takes "name:value" and returns the replacement attributes as "name:value" strings.
        /// </summary>
        private delegate List<string> AttribSplitter(string s);

        /// <summary>
        /// превращает атрибут, задающий сложное правило в структуру нескольких более примитивных атрибутов
        /// </summary>
        private void runAttrib(XmlNode n, string attribName, AttribSplitter del)
        {
            // Rebuilt as "name:value" because every splitter expects that form.
            string s = attribName + ":" + n.Attributes[attribName].Value;
            List<string> list2 = del(s);
            // The shorthand is removed first and the generated attributes are appended after the
            // remaining ones.
            n.Attributes.Remove(n.Attributes[attribName]);
            string[] arr;
            foreach (string s1 in list2)
            {
                // Only the parts before and after the first ':' are used as name and value.
                arr = s1.Split(':');
                XmlAttribute attr = n.OwnerDocument.CreateAttribute(arr[0]);
                attr.Value = arr[1];
                if (n.Attributes[arr[0]] == null)//не добавляем атрибут, если он уже существует
                    n.Attributes.Append(attr);
            }
        }
        /// <summary>
        /// множественные селекторы, разделенные запятыми, разбиваются на отдельные
        /// </summary>
        private static List<string> getBreakedSelectors(string s)
        {
            // The part from '{' on is kept with every selector, so each result again contains '{',
            // which setCss1 depends on; a trailing comma gives an empty selector that setCss1
            // drops.
            int ind = s.IndexOf("{");
            string s1 = s.Substring(0, ind);
            string s2 = s.Substring(ind);
            string[] arr1 = s1.Split(',');
            List<string> arr2 = new List<string>();
            for (int i = 0; i < arr1.Length; i++)
            {
                string v1 = arr1[i].Trim();
                v1 += (" " + s2);
                arr2.Add(v1);
            }
            return arr2;

        }


        /// <summary>
        /// testCond trims these from both ends, so every outer parenthesis goes: "((a))" becomes
        /// "a".
        /// </summary>
        char[] condArr = new char[] { '(', ')' };
        /// <summary>
        /// блоки стилей хранят набор объектов
        /// <styles type="paragraph" text-align="left" display="block" padding="10px" border="solid 5px #cc0000" />
        /// </summary>
        private static List<string> getPaddings(string s)
        {
            // Shares the one-, two- and four-value expansion with margins; only the attribute
            // prefix differs.
            return getPaddingsOrMargin(s, PADDING);
        }
        /// <summary>
        /// The first px token wins: "solid 3px" gives 3px; no px token gives 1px.
        /// </summary>
        private static string findWidth(string sarr)
        {
            string wDef = "1px";
            if (sarr.Contains("px"))
            {
                string[] sarr2 = sarr.Split(' ');
                foreach (string var in sarr2)
                {
                    if (var.Contains("px"))//ищем переменную с обозначением размерности
                        return var;
                }

            }
            return wDef;
        }
        /// <summary>
        /// Styles and colours are matched as substrings of the whole value, in list order, and the
        /// first hit is returned.
        /// </summary>
        static List<string> stylesList = new List<string>() { "dotted", "dashed", "solid" };
        static List<string> colorsList = new List<string>() { "black", "blue", "green", "red", "gray" };
        private static string findStyle(string sarr)
        {
            string sDef = "solid";
            foreach (string st in stylesList)
                if (sarr.Contains(st))
                    return st;

            return sDef;
        }
        private static string findColor(string sarr)
        {
            string cDef = "black";
            // A '#' token anywhere in the value wins over named colours.
            foreach (string st in sarr.Split(' '))
                if (st.StartsWith("#"))
                    return st;
            foreach (string st in colorsList)
                if (sarr.Contains(st))
                    return st;
            return cDef;
        }
        private string getFullXPathWithCurrent(XmlNode sp)
        {
            try
            {
                string res = getFullXpath(sp);
                if (res == "")
                    res = sp.Attributes[MATCH].Value;
                else
                    res = res + "/" + sp.Attributes[MATCH].Value;
                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// One PropStyler per tgridcol in the table's column list, in document order.
        /// </summary>
        protected List<PropStyler> getColumnProps(XmlNode nodeTable)
        {
            XmlNodeList listTgridbodycols = nodeTable.SelectNodes("children/tgridbody-cols/children/tgridcol");
            List<PropStyler> list = new List<PropStyler>();
            foreach (XmlNode node in listTgridbodycols)
            {
                list.Add(new PropStyler(node, mapSelectors));
            }
            return list;
        }
        /// <summary>
        /// Puts the three parts in fixed order whatever the input order: "solid 5px #cc0000"
        /// becomes "5px solid #cc0000", which lets getOneFullSideOfBorder read them by position.
        /// </summary>
        private static string normalizeBorderTriplex(string val)
        {
            string width = findWidth(val);
            string style = findStyle(val);
            string color = findColor(val);
            return width + " " + style + " " + color;
        }
        /// <summary>
        /// values must hold exactly width, style and colour separated by single spaces;
        /// normalizeBorderTriplex always builds that form.
        /// </summary>
        private static List<string> getOneFullSideOfBorder(string baseSide, string values)
        {
            string[] arr = values.Split(' ');
            return new List<string>()
            {
                baseSide+"-width:"+arr[0],
                baseSide+"-style:"+arr[1],
                baseSide+"-color:"+arr[2]
            };
        }
        /// <summary>
        /// Gives twelve rules, three per side, in the order top, right, bottom, left.
        /// </summary>
        private static List<string> getAllSidesOfBorder(string values)
        {
            List<string> res = new List<string>();
            List<string> l1 = getOneFullSideOfBorder("border-top", values);
            List<string> l2 = getOneFullSideOfBorder("border-right", values);
            List<string> l3 = getOneFullSideOfBorder("border-bottom", values);
            List<string> l4 = getOneFullSideOfBorder("border-left", values);
            res.AddRange(l1);
            res.AddRange(l2);
            res.AddRange(l3);
            res.AddRange(l4);
            return res;
        }
        /// <summary>
        /// варианты задания
        /// border-top - представляет собой структуру типа
        ///           border-top:1px dashed #C0C0C0; - содержит три правила. Ничего не делаем.
        /// 
        ///           border-top:none; - содержит только одно правило
        ///           
        ///           border-top:1px dashed #C0C0C0; - содержит два разделенных двоеточием токена:
        ///                   border-top + 1px dashed #C0C0C0
        ///           
        ///           border:1px dashed #C0C0C0; - содержит один токен
        ///           
        /// разложили на три подправила - top, right, bottom, left. В результат же включили сразу все 12 правил. Это лучше,
        /// чем в обработке просто ставить вместо одного атрибута другой, т.к. если несколько атрибутов, - код значительно усложняется.
        /// Тем более что будет создавать дополнительный кусок кода в System.XML - когда будем добавлять атрибут вставлялись пробелы почему-то.
        /// Меньше кода - меньше **.
        /// </summary>
        private static List<string> getBorders(string s)
        {
            // Example: "border:solid 5px #cc0000" yields twelve rules with width 5px, style solid
            // and color #cc0000. A colour is a #-value or one of colorsList; any other becomes
            // black. Three-part names such as border-top-width pass unchanged, as does a side with
            // none; border:none gives the style none on the four sides.
            List<string> res = new List<string>();
            // съедаем название атрибута border-top отдельно
            string[] arr1 = s.Split(':');
            // Trimming both parts lets a value such as " none " still match.
            clearArray(arr1);
            if (arr1[1] == "none")
            {
                // For plain border only the four style attributes are set to none; no width or
                // colour attributes are created.
                if (arr1[0] == BORDER)
                    foreach (string side in new[] { "top", "right", "bottom", "left" })
                        res.Add(BORDER + "-" + side + "-style:none");
                else
                    res.Add(s);
                return res;
            }
            // разбиваем border-top на три части, smth-left - на две части
            string[] arr2 = arr1[0].Split('-');
            if (arr2.Length == 3)
            {
                //третий варинт из трех
                res.Add(s);
                return res;
            }
            if (arr2.Length == 2)
            {
                //второй вариант из трех
                string w = normalizeBorderTriplex(arr1[1]);
                // Example: "border-top:1px dashed #C0C0C0" gives border-top-width:1px,
                // border-top-style:dashed and border-top-color:#C0C0C0.
                List<string> newRules = getOneFullSideOfBorder(arr1[0], w);
                res.AddRange(newRules);
                return res;
            }
            if (arr2.Length == 1)
            {
                //первый вариант из трех
                string w = normalizeBorderTriplex(arr1[1]);
                List<string> newRules = getAllSidesOfBorder(w);
                res.AddRange(newRules);
                return res;
            }
            else
                return res;
        }
        private static List<string> getMargins(string s)
        {
            return getPaddingsOrMargin(s, MARGIN);

        }
        /// <summary>
        /// Expands by value count in the order top, right, bottom, left: one value sets all four
        /// sides, and two values set top and bottom to the first and left and right to the second.
        /// Example: "padding:10px 5px" gives top 10px, right 5px, bottom 10px, left 5px. Three or
        /// more than four values throw.
        /// </summary>
        private static List<string> getPaddingsOrMargin(string s, string pref)
        {
            List<string> res = new List<string>();
            // съедаем название атрибута padding отдельно
            string[] arr1 = s.Split(':');
            clearArray(arr1);
            // RemoveEmptyEntries keeps repeated spaces from counting as extra values.
            string[] arr2 = arr1[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            clearArray(arr2);

            if (arr2.Length == 1)
            {
                addSides(res, pref, arr2[0], arr2[0], arr2[0], arr2[0]);
            }
            else if (arr2.Length == 2)
            {
                addSides(res, pref, arr2[0], arr2[1], arr2[0], arr2[1]);
            }
            else if (arr2.Length == 4)
            {
                addSides(res, pref, arr2[0], arr2[1], arr2[2], arr2[3]);
            }
            else throw new Exception(string.Format("противоестественное количество элементов ({0}) в правиле " + pref + " [{1}]. Должно быть 1, 2 или 4.", arr2.Length, s));
            return res;

        }
        private static void addSides(List<string> res, string pref, string s1, string s2, string s3, string s4)
        {
            res.Add(pref + "-top:" + s1);
            res.Add(pref + "-right:" + s2);
            res.Add(pref + "-bottom:" + s3);
            res.Add(pref + "-left:" + s4);
        }
        private static void clearArray(string[] sarr)
        {
            for (int i = 0; i < sarr.Length; i++)
            {
                sarr[i] = sarr[i].Trim();
            }
        }





        override protected void processChildren(XmlNode chi, XmlNode parentalNode, XmlNode contextNode)
        {
            base.processChildren(chi, parentalNode, contextNode);
        }
        protected override void procOneNodeOfTextHolder(XmlNode n, object ob, XmlNode context)
        {
            string ss = n.OuterXml;
            if (ss.Contains("mar"))
            {

            }
            // The as cast yields null instead of throwing when ob is not an XmlNode, and that null
            // is passed on as the path.
            string text = getTextVal(n, ob as XmlNode, context);
            // The style is built from the node's own attributes together with the CSS map, then
            // handed to writeString with the text.
            PropStyler ps = new PropStyler(n, mapSelectors);
            if (ps.IsHasStyle)
            {

            }

            writeString(text, ps);
        }
        protected override void node(XmlNode subNode, XmlNode stack, XmlNode context)
        {
            if (subNode.Name == TEMPLATE)
            {
                runTemplateNode(subNode, stack, context);
                return;
            }
            // Branches are tried in order and only the first that passes is processed; a branch
            // without xpath always passes, so it acts as the else and no branch after it is
            // reached.
            if (subNode.Name == "condition")
            {
                XmlNodeList list = subNode.SelectNodes("children/conditionbranch");
                for (int i = 0; i < list.Count; i++)
                {
                    if (testBranch(list[i], context))
                    {
                        processBlock(list[i], stack, context);
                        break;
                    }
                }
                return;
            }
            if (subNode.Name == PARAGRAPH)
            {
                processBlock(subNode, stack, context);
                return;
            }
            if (subNode.Name == "tgrid")
            {
                grid(subNode, stack, context);
                return;
            }
            // Text holders are handled elsewhere; any other name is an error that names the node.
            if (isTextNode(subNode))
            {
                throw new Exception("в processNode не может оказаться текстовый узел!");
            }
            throw new Exception("неизвестный узел: " + subNode.Name);

        }
        private void runTemplateNode(XmlNode subNode, XmlNode stack, XmlNode context)
        {
            string v1 = subNode.Attributes[MATCH].Value;
            if (subNode.Attributes["filter"] != null)
                v1 = v1 + "[" + subNode.Attributes["filter"].Value + "]";
            XmlNodeList l1 = null;
            if (context == null)
                l1 = docXmlToVizualize.SelectNodes(v1);
            else
                l1 = context.SelectNodes(v1);
            foreach (XmlNode ss in l1)
                processTemplate(subNode, stack, ss);

        }
        /// <summary>
        /// Условие ветки - ее атрибут xpath, вычисленный как логическое значение на узле контекста
        /// (без контекста - на документе данных). Ветка без условия - ветка "иначе".
        /// </summary>
        private bool testBranch(XmlNode branch, XmlNode context)
        {
            XmlAttribute xp = branch.Attributes["xpath"];
            if (xp == null)
                return true;
            // Wrapping in boolean() follows XPath rules: a node-set is true when non-empty, a
            // string when non-empty and a number when nonzero, so the cast to bool always holds.
            XPathNavigator nav = (context ?? docXmlToVizualize).CreateNavigator();
            return (bool)nav.Evaluate("boolean(" + xp.Value + ")");
        }
        /// <summary>
        /// кроме магии преобразования не выполняет пока ничего полезного
        /// </summary>
        private List<float> convertColsToRelative(List<string> list)
        {
            List<float> res = new List<float>();
            float restPerc = 0;
            int badSumm = 0;
            foreach (string colWidth in list)
            {
                string currWidth = colWidth;
                if (currWidth != "")
                {
                    if (!currWidth.EndsWith("%"))
                        throw new Exception(string.Format("ширина столбца должна задаваться процентами или пустотой. У вас: [{0}]",
                            currWidth));
                }
                if (currWidth != "")
                {
                    float f = float.Parse(currWidth.Substring(0, currWidth.Length - 1), System.Globalization.CultureInfo.InvariantCulture);
                    restPerc += f;
                    res.Add(f);
                }
                else
                {
                    res.Add(0);
                    badSumm++;
                }
            }
            if (badSumm > 0)
            {
                float s1 = 100 - restPerc;
                s1 = s1 / badSumm;
                for (int ii = 0; ii < res.Count; ii++)
                {
                    if (res[ii] == 0)
                        res[ii] = s1;
                }
            }
            return res;
        }

        /// <summary>
        /// Vertical pass: each column is scanned bottom up, summing joinabove values, and the first
        /// cell above that has no joinabove receives MERGE_DOWN with the sum. Example: rows 1 and 2
        /// have joinabove="1" and row 0 has none, so row 0 gets 2. A sum still open at the top row
        /// is dropped. Every row needs at least cols.Count tgridcell children, otherwise the
        /// indexer returns null and the attribute read throws.
        /// </summary>
        private void mergeFinder(XmlNodeList listOfRows, XmlNodeList cols)
        {
            if (listOfRows.Count > 0)
            {
                //проходим каждую колонку снизу вверх; накопленные значения joinabove
                //записываем в ячейку, к которой присоединяются нижние, как MERGE_DOWN
                for (int j = cols.Count - 1; j >= 0; j--)
                {
                    int currSumm = 0;
                    for (int i = (listOfRows.Count - 1); i >= 0; i--)
                    {
                        XmlNode cellNode = listOfRows[i].SelectNodes("children/tgridcell")[j];
                        XmlAttribute attr1 = cellNode.Attributes["joinabove"];
                        if (attr1 != null)
                        {
                            currSumm += int.Parse(attr1.Value);
                        }
                        else
                        {
                            // The attribute is written into the template document itself, so a
                            // table rendered again for the next data context already carries it.
                            // This check keeps the value from being appended a second time; the sum
                            // restarts at this cell either way.
                            if (currSumm != 0 && cellNode.Attributes[MERGE_DOWN] == null)//** последнее условие проверяет, не был 
                                // ли уже обработан атрибут мержа (уже было вызывалась обработка сверху)
                            {
                                XmlAttribute a1 = cellNode.OwnerDocument.CreateAttribute(MERGE_DOWN);
                                a1.Value = currSumm.ToString();
                                cellNode.Attributes.Append(a1);
                            }
                            currSumm = 0;
                        }
                    }
                }
            }
            //справа налево тоже самое
            for (int i = (listOfRows.Count - 1); i >= 0; i--)
            {
                int currSumSide = 0;
                for (int j = cols.Count - 1; j >= 0; j--)
                {
                    XmlNode cellNode = listOfRows[i].SelectNodes("children/tgridcell")[j];
                    XmlAttribute attr2 = cellNode.Attributes["joinleft"];
                    if (attr2 != null)
                    {
                        currSumSide += int.Parse(attr2.Value);
                    }
                    else
                    {
                        if (currSumSide != 0 && cellNode.Attributes[MERGE_RIGHT] == null)
                        {
                            XmlAttribute ax = cellNode.OwnerDocument.CreateAttribute(MERGE_RIGHT);
                            ax.Value = currSumSide.ToString();
                            cellNode.Attributes.Append(ax);
                        }
                        currSumSide = 0;
                    }

                }
            }
        }


        /// <summary>
        /// Column widths are gathered first so procStartTable can lay out columns before any row is
        /// written.
        /// </summary>
        protected override void grid(XmlNode node, XmlNode nodeParent, XmlNode context)
        {

            XmlNodeList cols = node.SelectNodes("children/tgridbody-cols/children/tgridcol");
            List<string> list2 = new List<string>();
            for (int ii = 0; ii < cols.Count; ii++)
            {
                XmlNode n1 = cols[ii];
                PropStyler ps = new PropStyler(n1, mapSelectors);
                string w = ps.getStyleWidth();
                if (w == null)
                    w = "";
                list2.Add(w);
            }

            PropStyler psTable = new PropStyler(node, mapSelectors);
            procStartTable(node, list2, psTable);


            XmlNode nn2 = node.SelectSingleNode("children");//идут хидер, боди и футер группы

            bool isFirstHeaderOrFooter = false;
            // Each child whose name contains "-rows" (header, body or footer group) is rendered in
            // document order.
            foreach (XmlNode nn3 in nn2.ChildNodes)
            {
                if (nn3.Name.Contains("-rows"))//tgridbody-rows
                {
                    if (nn3.Name == "tgridheader-rows" || nn3.Name == "tgridfooter-rows")
                    {
                        isFirstHeaderOrFooter = true;
                    }
                    XmlNode nn4 = nn3.SelectSingleNode("children");
                    string context1 = null;
                    List<string> arrContext = new List<string>(); ;
                    XmlNodeList listReal = null;
                    // When the group's children are not tgridrow elements, the inherited
                    // getRealList supplies the rows and fills arrContext with path pieces whose
                    // "/" join becomes a data path; otherwise the rows are used as they stand.
                    if (nn4.ChildNodes.Count > 0 && nn4.ChildNodes[0].Name != "tgridrow")
                    {

                        listReal = getRealList(nn4, arrContext);

                    }
                    else
                    {
                        listReal = nn4.ChildNodes;
                    }
                    isFirstHeaderOrFooter = false;
                    if (arrContext.Count > 0)
                        context1 = string.Join("/", arrContext.ToArray());

                    // Merge attributes must exist before any row is rendered, because cell reads
                    // them.
                    mergeFinder(listReal, cols);
                    if (context1 != null)
                    {
                        XmlNodeList nlContext = null;
                        // With an outer context the joined path is evaluated relative to it;
                        // without one, the match paths of the enclosing element templates of the
                        // first row give a path on the data document, and listReal must then be
                        // non-empty.
                        if (context != null)
                        {
                            nlContext = context.SelectNodes(context1);
                        }
                        else
                        {
                            string path = getFullXpath(listReal[0]);
                            nlContext = docXmlToVizualize.SelectNodes(path);
                        }
                        foreach (XmlNode nContext in nlContext)
                        {
                            foreach (XmlNode rowNode in listReal)
                            {
                                // All rows of the group repeat once per data node, and that node
                                // serves as both path and context.
                                row(rowNode, listReal, nContext, nContext);
                            }
                        }
                    }
                    else
                    {
                        foreach (XmlNode rowNode in listReal)
                        {
                            row(rowNode, listReal, nodeParent, context);
                        }
                    }
                }

            }
            procEndTable();
        }
        /// <summary>
        /// A missing merge attribute leaves its count at 0.
        /// </summary>
        protected override void cell(XmlNode cellNode, XmlNode path, XmlNode context, int i, XmlNodeList cells)
        {
            int mergeDown = 0;
            int mergeRight = 0;
            XmlAttribute attr1;
            if (cellNode.Attributes[MERGE_DOWN] != null)
            {
                attr1 = cellNode.Attributes[MERGE_DOWN];
                mergeDown = int.Parse(attr1.Value);
            }
            if (cellNode.Attributes[MERGE_RIGHT] != null)
            {
                attr1 = cellNode.Attributes[MERGE_RIGHT];
                mergeRight = int.Parse(attr1.Value);
            }
            // The start hook runs before base.cell writes the content and the end hook after, so a
            // subclass can wrap the cell's output.
            procStartCell(cellNode, cells, i, mergeDown, mergeRight);
            base.cell(cellNode, path, context, i, cells);
            processCellEnd();
        }

        protected override void row(XmlNode rowNode, XmlNodeList listOfRows, XmlNode path, XmlNode context)
        {
            // Hooks bracket base.row the same way as cells, so row markup encloses every cell of
            // that row.
            procStartRow(rowNode, listOfRows);
            base.row(rowNode, listOfRows, path, context);
            processRowEnd();
        }
        protected override void emptyCell()
        {
            string s = getWhiteSymbol();
            // A null style is passed here, so every writeString implementation must accept ps
            // being null.
            writeString(s, null);
        }

        /// <summary>
        /// The children element is optional; without it the start and end hooks still run with
        /// nothing between them.
        /// </summary>
        private void processTemplate(XmlNode node, object stack, XmlNode context)
        {
            procStartTemplate(node);
            XmlNode child = node.SelectSingleNode("children");
            if (child != null)
            {
                processChildren(child, node, context);
            }
            procEndTemplate(node);

        }
        /// <summary>
        /// Paragraphs and selected condition branches both come through here, so the template hooks
        /// also fire for conditionbranch nodes.
        /// </summary>
        protected override void processBlock(XmlNode node, object stack, XmlNode context)
        {
            procStartTemplate(node);
            base.processBlock(node, stack, context);
            procEndTemplate(node);
        }

        /// <summary>
        /// Walks the ancestors from the parent upward, keeps the match of each template with
        /// subtype "element", then reverses to root-first order. Example: outer "Doc" and inner
        /// "Items/Item" give "Doc/Items/Item". n's own match is not included, and a template
        /// ancestor without subtype throws.
        /// </summary>
        private string getFullXpath(XmlNode n)
        {

            XmlNode curr = n.ParentNode;
            if (curr == null)
                return "";

            List<string> list = new List<string>();
            for (; curr != null; curr = curr.ParentNode)
            {

                if (curr.Name == TEMPLATE && curr.Attributes["subtype"].Value == "element")
                {
                    string s = curr.Attributes[MATCH].Value;
                    list.Add(s);
                }
            }
            list.Reverse();
            return string.Join("/", list.ToArray());

        }
        private string getBraketsContent(string s)
        {
            return getContent(s, "(", ")");
        }
        private string concatNodes(string[] sarr, XmlNode context)
        {
            List<string> list = new List<string>();

            foreach (string ss in sarr)
            {
                string s = calcXPath(ss.Trim(), context);
                list.Add(s);
            }
            return string.Join("", list.ToArray());
        }

        /// <summary>
        /// Arguments are split on every comma, then each is trimmed and evaluated by calcXPath.
        /// Example: "concat(Name, ' ', Surname)" with values "A" and "B" gives "A B".
        /// </summary>
        private string concat(string s, XmlNode context)
        {
            string brakedContent = getBraketsContent(s);
            string[] arr = brakedContent.Split(new char[] { ',' });
            return concatNodes(arr, context);
        }

        /// <summary>
        /// Uses the first s1 and the first s2 in the text, so "f(a(b),c)" gives "a(b"; when either
        /// is missing, or s2 comes first, Substring throws.
        /// </summary>
        private string getContent(string s, string s1, string s2)
        {
            int ind1 = s.IndexOf(s1);
            int ind2 = s.IndexOf(s2);
            string result = s.Substring(ind1 + s1.Length, ind2 - (ind1 + s1.Length));
            return result;
        }
        private string getTagByArea(AreaMy ar)
        {
            if (ar == AreaMy.THEN)
                return "</then>";
            if (ar == AreaMy.ELSE)
                return "</else>";
            if (ar == AreaMy.IF)
                return "</if>";
            return "zzz";
        }
        /// <summary>
        /// Entries of the open-area stack that getStruct keeps while building its XML.
        /// </summary>
        enum AreaMy { IF, none, THEN, ELSE };

        /// <summary>
        /// Turns "if (c) then x else y" into
        /// &lt;if&gt;&lt;cond&gt;(c)&lt;/cond&gt;&lt;then&gt;x&lt;/then&gt;&lt;else&gt;y&lt;/else&gt;&lt;/if&gt;.
        /// Keywords are detected by the accumulated text ending in "if ", " then " or " else ", so
        /// they need those spaces. Text left after the last keyword is appended, and every area
        /// still open is closed at the end.
        /// </summary>
        private string getStruct(string s, int start)
        {
            if (s.Contains("if (АдресРегистрации/РоссийскийАдрес/Дом/Номер)"))
            {

            }

            // Line breaks become spaces so that keywords written across lines still match " then "
            // and " else ".
            s = s.Replace('\r', ' ').Replace('\n', ' ');
            Stack<AreaMy> stack1 = new Stack<AreaMy>();
            StringBuilder pref = new StringBuilder();//накопитель для распознавания ключевых слов
            StringBuilder res = new StringBuilder();//балванка
            for (int i = 0; i < s.Length; i++)
            {
                pref.Append(s[i]);
                string preff = pref.ToString();

                if (preff.EndsWith("if "))
                {
                    res.Append("<if>");
                    pref.Clear();
                    stack1.Push(AreaMy.IF);
                }
                if (preff.EndsWith(" then "))
                {
                    string cond = preff.Substring(0, preff.Length - " then ".Length);
                    res.AppendFormat("<cond>{0}</cond>", cond);
                    res.Append("<then>");
                    pref.Clear();
                    stack1.Push(AreaMy.THEN);
                }
                if (preff.EndsWith(" else "))
                {
                    pref.Clear();
                    AreaMy a = stack1.Pop();
                    string tag = getTagByArea(a);
                    string currVal = preff.Substring(0, preff.Length - " else ".Length);
                    res.Append(currVal);
                    res.Append(tag);
                    // An else that arrives while an else is open belongs to an enclosing if.
                    // Example: "if (a) then if (b) then x else y else z" pops ELSE, closes the
                    // inner if, then closes up to the outer THEN, giving
                    // <then><if>…<else>y</else></if></then><else>z</else>.
                    if (a == AreaMy.ELSE)//рассмтариваем особую ситуацию - предыдущее значение было else
                    {
                        a = stack1.Pop();
                        tag = getTagByArea(a);
                        res.Append(tag);
                        while (stack1.Peek() != AreaMy.IF)
                        {
                            a = stack1.Pop();
                            tag = getTagByArea(a);
                            res.Append(tag);
                        }
                    }
                    res.Append("<else>");
                    stack1.Push(AreaMy.ELSE);
                }

            }
            res.Append(pref);

            //выгребаем все канцевые теги, что бы создать валидный ксмл-документ
            while (stack1.Count > 0)
            {
                AreaMy a1 = stack1.Pop();
                string tag = getTagByArea(a1);
                res.Append(tag);
            }
            XmlDocument doc = new XmlDocument();
            // Parsing rejects unbalanced or invalid markup, and the condition text is inserted
            // unescaped, so '&' in a condition makes this throw.
            doc.LoadXml(res.ToString());
            return doc.OuterXml;

        }

        /// <summary>
        /// The condition must be parenthesised, and '=', '&gt;' and '&lt;' are rejected, so only
        /// existence tests are possible: it is true when the path selects at least one node under
        /// context, which must not be null.
        /// </summary>
        private bool testCond(string cond, XmlNode context)
        {
            cond = cond.Trim();
            bool br1 = cond.StartsWith("(") && cond.EndsWith(")");
            if (!br1)
                throw new Exception("условие в if должно быть в скобках, у вас: " + cond);
            cond = cond.Trim(condArr);
            br1 = cond.Contains("=") || cond.Contains("!=") || cond.Contains(">") || cond.Contains("<");
            if (br1)
                throw new Exception("неизвестные символы в условии: " + cond);

            XmlNode nn = context.SelectSingleNode(cond);
            return nn != null;
        }
        /// <summary>
        /// Picks then or else; when the chosen branch holds a nested if, that is evaluated
        /// recursively and any other text in the branch is ignored, otherwise the branch text is
        /// evaluated by calcXPath. A false condition with no else leaves branch null and the next
        /// call throws.
        /// </summary>
        private string runIfXml(XmlNode node, XmlNode context)
        {
            string cond = node.SelectSingleNode("cond").InnerText;
            XmlNode nodeThen = node.SelectSingleNode("then");
            XmlNode nodeElse = node.SelectSingleNode("else");
            XmlNode branch;
            if (testCond(cond, context))
            {
                branch = nodeThen;
            }
            else
            {
                branch = nodeElse;
            }
            XmlNode nested = branch.SelectSingleNode("if");
            if (nested == null)//действия внутри данной ветки больше нет
            {
                string res = calcXPath(branch.InnerText, context);
                return res;
            }
            else
            {
                return runIfXml(nested, context);
            }

        }
        private string if1(string s, XmlNode context)
        {
            // getStruct returns serialized XML, which is parsed again here to walk the if tree.
            string s1 = getStruct(s, 0);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(s1);
            return runIfXml(doc.DocumentElement, context);
        }
        /// <summary>
        /// Only these two names may appear before a parenthesis; any other name throws.
        /// </summary>
        List<string> funcListEnable = new List<string>() { "concat", "if" };
        private string function(string s, XmlNode context)
        {
            // The name is the trimmed text before the first '(': "concat(a,b)" gives "concat" and
            // "if (x) then y" gives "if".
            int ind = s.IndexOf("(");
            string funcName = s.Substring(0, ind).Trim();
            if (!funcListEnable.Contains(funcName))
                throw new Exception(string.Format("Неизвестная функция в xpath-выражении: [{0}]", funcName));
            if (funcName == "concat")
            {
                return concat(s, context);
            }
            else if (funcName == "if")
                return if1(s, context);
            return "";
        }
        /// <summary>
        /// вычисляет значения выражения xpath
        /// Если есть скобка - то говорим, что имеем функцию (concat или if).
        /// Если всё значение - одна строка в кавычках, это строковое значение, кавычки убираются.
        /// Если есть запятые - каждая часть вычисляется отдельно, результаты склеиваются.
        /// Иначе читается значение одного узла.
        /// </summary>
        private string calcXPath(string xpLocal, XmlNode context)
        {

            // Any '(' anywhere routes the whole expression to function, so an XPath such as
            // "a[count(b)>0]" is taken as a function named "a[count" and rejected.
            if (xpLocal.IndexOf("(") != -1)
            {
                return function(xpLocal, context);
            }
            else
            {
                // Counts as one literal only when the first quote after position 0 is the last
                // character; "'a' , b" fails this test and goes to the comma split. Every quote is
                // removed.
                if (xpLocal.StartsWith("'") && xpLocal.IndexOf('\'', 1) == xpLocal.Length - 1)
                {
                    // One quoted string: 'a, b' gives a, b.
                    xpLocal = xpLocal.Replace("'", "");
                }
                else
                {
                    // Each comma part is evaluated and the results are joined with no separator:
                    // "A, B" gives the two values run together; empty parts are dropped.
                    if (xpLocal.Contains(","))
                    {
                        string[] arr = xpLocal.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        xpLocal = concatNodes(arr, context);
                    }
                    else
                        xpLocal = readOneNode(xpLocal, context);
                }
                return xpLocal;
            }
        }

        protected string getPageNum()
        {
            return "";
        }
        /// <summary>
        /// A missing node yields the renderer's white symbol instead of an empty string. The path
        /// must select an element or an attribute; without a context it runs on the data document.
        /// </summary>
        private string readOneNode(string xpLocal, XmlNode context)
        {
            if (context == null)
                context = docXmlToVizualize;
            XmlNode nn = context.SelectSingleNode(xpLocal);
            if (nn != null)
            {
                if (nn is XmlElement)
                    xpLocal = (nn as XmlElement).InnerText;
                else
                    xpLocal = (nn as XmlAttribute).Value;
            }
            else
                xpLocal = getWhiteSymbol();
            return xpLocal;
        }

        private string autocalcValue(XmlNode n, XmlNode nodeContext, XmlNode context)
        {
            string xpLocal = "";
            try
            {
                xpLocal = n.Attributes["xpath"].Value;
                if (xpLocal.Contains("if (АдресРегистрации/РоссийскийАдрес/Дом/Номер)"))
                {

                }

                string res1 = calcXPath(xpLocal, context);
                if (res1 == "super_page")
                { 
                
                }
                return res1;
            }
            catch (Exception ex)
            {
                // Only XPath errors are rewrapped, with the expression in the message and the
                // original message dropped; other exceptions, such as a missing xpath attribute,
                // propagate unchanged.
                if (ex is XPathException)
                {
                    throw new XPathException(string.Format("ошибка при обработке xpath-выражения [{0}]", xpLocal));
                }
                else
                    throw;

            }
        }

        /// <summary>
        /// text gives its fixtext, autocalc its evaluated expression, newline the HTML break, and
        /// any other name "". A text element without fixtext throws.
        /// </summary>
        protected string getTextVal(XmlNode n, XmlNode path, XmlNode context)
        {
            string textVal = "";
            if (n.Name == "text")
                textVal = n.Attributes[FIXTEXT].Value;
            else
            if (n.Name == "autocalc")
                textVal = autocalcValue(n, path, context);
            else if (n.Name == "newline")
                textVal = LINE_BREAK_HTML;
            return textVal;
        }
        public enum TextType
        {
            text,
            ac,
            linebreak
        }
        /// <summary>
        /// Predicate on an attribute value, used by getElements to choose nodes.
        /// </summary>
        private delegate bool AttribFilter(string s);
        private delegate void MyDel(XmlNode n, object ob, XmlNode context);
    }
}
