/*
 * Collects one node's style declarations and properties into two string dictionaries and answers
 * lookups on them. A PropStyler can be built from plain "name:value" rules, from a node's inline
 * style attribute, or from a node's "styles" and "properties" children. In that last case it adds
 * rules from a selector map whose keys match the node's class selectors, or the td/th selectors
 * for grid cells. Styles read from the node keep their values, and selector rules only fill names
 * the node does not set. Shorthand padding, margin and border names read from node attributes are
 * rejected with an exception. getStyle matches names exactly, while exists, IsHasPaddingStyle and
 * BorderStylesCount match any name containing the given text.
 */
using System.Collections.Generic;
using System.Xml;
using System;

namespace CommonLib.tordalor
{
    public class PropStyler
    {
        /// <summary>
        /// Element name of a grid cell; isNodeTD compares against it so that a cell also picks up
        /// the td and th selectors.
        /// </summary>
        const string TGRIDCELL = "tgridcell";
        /// <summary>
        /// Property name to value, filled only by run from the "properties" child; it stays null in
        /// the other constructors and when that child has no attributes.
        /// </summary>
        Dictionary<string, string> props = null;
        /// <summary>
        /// Style name to value; may be null, so every reader checks for null first.
        /// </summary>
        Dictionary<string, string> styles = null;
        public string getStyleWidth() {
            return getStyle("width");
        }
        public string getStyleTextAlign()
        {
            return getStyle("text-align");
        }
        public string getStyleVerticalAlign()
        {
            return getStyle("vertical-align");
        }

        /// <summary>
        /// Substring match, so any name containing "padding", such as "padding-left", makes this
        /// true.
        /// </summary>
        public bool IsHasPaddingStyle {
            get {
                if (styles == null) return false;
                foreach(var p in styles) {
                    if (p.Key.Contains("padding")) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Substring test on the names, not an exact match: exists("height") is also true for
        /// "line-height" or "min-height". Returns false when there are no styles.
        /// </summary>
        public bool exists(string s) {
            if (styles == null) return false;
            foreach (var p in styles)
            {
                if (p.Key.Contains(s)) return true;
            }
            return false;
        }

        public bool IsHasHeightStyle {
            get { return exists("height"); }
        }

        public bool IsHasTextAlignmentStyle {
            get { return  exists("text-align"); }
        }

        /// <summary>
        /// Counts each style name containing "border", e.g. "border-top-width" and
        /// "border-left-style" give 2.
        /// </summary>
        public int BorderStylesCount {
            get
            {
                if (styles == null) return 0;
                int cnt = 0;
                foreach (var p in styles)
                {
                    if (p.Key.Contains("border")) ++cnt;
                }
                return cnt;
            }
        }

        public bool IsHasBorderStyle {
            get
            {
                int cnt = BorderStylesCount;
                return cnt > 0;
            }
        }

        /// <summary>
        /// Returns a new list, empty when there are no styles, in the dictionary's enumeration
        /// order.
        /// </summary>
        public List<KeyValuePair<string, string>> getStylesBySubstring(string sub) {
            List<KeyValuePair<string, string>> lst = new List<KeyValuePair<string, string>>();
            if (styles == null) return lst;
            foreach (var p in styles)
            {
                if (p.Key.Contains(sub)) lst.Add(p);
            }
            return lst;
        }
        public string getStyleColor() {
            return getStyle("color");
        }
        public string getStyleBorder() {
            return getStyle("border");
        }
        public string getStyleFontSize() {
            return getStyle("font-size");
        }

        public string getStyleFontName() {
            return getStyle("font-name");
        }

        /// <summary>
        /// Exact-name lookup that returns null both when there are no styles and when the name is
        /// absent. Names read from node attributes are lowercased, so callers should pass lowercase
        /// names.
        /// </summary>
        public string getStyle(string s) {
            if (styles == null) return null;
            if (styles.ContainsKey(s)) return styles[s];
            return null;
        }
        /// <summary>
        /// True only when both dictionaries are null or empty.
        /// </summary>
        public bool IsEmpty {
            get {
                bool bEmptyProps = (props == null || props.Count == 0);
                bool bEmptyStyles = styles == null || styles.Count == 0;
                return bEmptyProps && bEmptyStyles;
            }
        }
        public bool IsHasStyle { get { return styles != null && styles.Count > 0; } }

        public string ClassName {
            get { return getClassName(); }
        }

        /// <summary>
        /// Returns the raw class value, which may hold several space-separated names.
        /// </summary>
        public string getClassName() {
            if (props == null) return null;
            if (!props.ContainsKey("class")) return null;
            return props["class"];
        }

        public bool IsHasClass {
            get {
                if (props == null || props.Count == 0) return false;
                return props.ContainsKey("class");
            }
        }

        private bool isNodeTD(XmlNode n) {
            return n.Name == TGRIDCELL;
        }
        /// <summary>
        /// Turns a class value into CSS class selectors: "a" gives [".a"], and "a  b" gives [".a",
        /// ".b"] because empty pieces between spaces are dropped.
        /// </summary>
        string[] getClassesArray(string cl) {
            string[] mas;
            if (!cl.Contains(" "))
            {
                mas = new string[] { "." + cl };
            }
            else
            {
                string[] mas0 = cl.Split(new char[] { ' '}, StringSplitOptions.RemoveEmptyEntries);
                List<string> lst = new List<string>();
                foreach (string m in mas0) lst.Add("." + m.Trim());
                mas = lst.ToArray();
            }
            return mas;
        }
        /// <summary>
        /// Builds the selector keys to look up for this node: its own classes, and for a grid cell
        /// also "td", "th" and each parent class followed by " td" and " th". For class "x" with
        /// parent "g" the result is [".x", "td", "th", ".g td", ".g th"]. It reads props, so props
        /// must already be set.
        /// </summary>
        private List<string> getPossibleSelectors(XmlNode node, List<string> parentClassList, Dictionary<string, List<string>> mapSelectors) {
            // Only one parent entry is supported, though that entry may itself hold several
            // space-separated class names.
            if (parentClassList != null && parentClassList.Count > 1) throw new Exception("В parentClassList пока не предусмотрена обработка более чем одного класса");
            List<string> lst = new List<string>();
            string[] mas = null;
            if (props != null && props.ContainsKey("class")) {
                string cl = props["class"].Trim();
                mas = getClassesArray(cl);
            }
            if (mas != null && mas.Length > 0) lst.AddRange(mas);

            if (isNodeTD(node)) {
                lst.Add("td");
                lst.Add("th");
                if (parentClassList != null && parentClassList[0] != null)
                {
                    string[] mas2 = getClassesArray(parentClassList[0]);

                    foreach (string m in mas2)
                    {
                        lst.Add(m + " td");
                        lst.Add(m + " th");
                    }
                }
            }
            return lst;
        }
        /// <summary>
        /// Builds styles only from "name:value" strings, with later duplicates overwriting earlier
        /// ones; props stays null.
        /// </summary>
        public PropStyler(List<string> rList){
            styles = new Dictionary<string, string>();
            parseRules(rList, styles);
        }

        private struct AtrInfo {
            public string Name { get; set; }
            public string Value { get; set; }

        }

        /// <summary>
        /// Parses an inline style such as "Color: Red; width:10px" into [("color","red"),
        /// ("width","10px")]. Segments without a colon are skipped, and only the text before a
        /// second colon is kept as the value: "a:b:c" gives value "b". Returns null when the
        /// attribute is absent.
        /// </summary>
        List<AtrInfo> getAtrListFromAttrib(XmlAttribute a) {
            if (a == null) return null;
            List<AtrInfo> lst = new List<AtrInfo>();
            string v = a.Value;
            string[] mas = v.Split(';');
            foreach (string m in mas) {
                if (!m.Contains(":")) continue;
                string[] nv = m.Split(':');
                // Both name and value are trimmed and lowercased.
                AtrInfo qqq = new AtrInfo() { Name = nv[0].Trim().ToLower(), Value = nv[1].Trim().ToLower() };
                lst.Add(qqq);
            }
            return lst;
        }
        /// <summary>
        /// Uses only the inline style attribute; when it is absent, styles ends up null and props
        /// is never set.
        /// </summary>
        public PropStyler(XmlNode n, string cssText)
        {
            XmlAttribute a = n.Attributes["style"];
            List<AtrInfo> lstAtrs = getAtrListFromAttrib(a);
            // Passing true makes shorthand padding, margin or border names throw.
            styles = getMap(lstAtrs, true);
            
        }

        public PropStyler(XmlNode n, Dictionary<string, List<string>> mapSelectors, List<string> parentClassList = null) {
            run(n, mapSelectors, parentClassList);
        }
        /// <summary>
        /// Copies names and values as they are; lowercasing happens later in getMap.
        /// </summary>
        private List<AtrInfo> getAtribsList(XmlNode n) {
            List<AtrInfo> lst = new List<AtrInfo>();
            // a node without a "styles" or "properties" child has no attributes to give
            if (n == null) return lst;
            foreach (XmlAttribute a in n.Attributes) {
                lst.Add(new AtrInfo() { Name = a.Name, Value = a.Value });
            }
            return lst;
        }

        void run(XmlNode n, Dictionary<string, List<string>> mapSelectors, List<string> parentClassList = null)
        {
            if (n == null) return;
            XmlNode stylesNode = n.SelectSingleNode("styles");
            XmlNode propsNode = n.SelectSingleNode("properties");
            List<AtrInfo> stylesAtrsLst = getAtribsList(stylesNode);
            List<AtrInfo> propsAtrsLst = getAtribsList(propsNode);

            // props must be assigned before getPossibleSelectors, which reads the class from it.
            props = getMap(propsAtrsLst);
            styles = getMap(stylesAtrsLst, true);
            // соберем воедино все возможные селекторы стиля для данного узла (+ класс-родитель у тд)
            List<string> possibleSelectors = getPossibleSelectors(n, parentClassList, mapSelectors);
            Dictionary<string, string> stylesCssAndOtherRules = new Dictionary<string, string>();
            // Matching selectors are applied in the map's enumeration order, and parseRules
            // overwrites names, so a later match wins: ".x" {color:red} followed by "td"
            // {color:blue} leaves color blue.
            foreach (var p in mapSelectors)
            {
                // если данный узел носит в качестве класса один из селекторов стилей, то парсим соответствующие ему правила
                if (possibleSelectors.Contains(p.Key)) {
                    List<string> rulesList = p.Value;
                    parseRules(rulesList, stylesCssAndOtherRules);
                }
            }

            // если найдены внешние определения стиля, то соберем все CSS-правила, именующие данный элемент по его классу, в результирующий стиль.
            if (stylesCssAndOtherRules.Count > 0)
            {
                // Selector rules only fill names missing from the node's own styles, and they are
                // added without lowercasing.
                if (styles == null) styles = new Dictionary<string, string>();
                foreach(var attr in stylesCssAndOtherRules) {
                    if (!styles.ContainsKey(attr.Key)) styles.Add(attr.Key, attr.Value);
                }
            }
        }

        /// <summary>
        /// Every rule must contain a colon or an exception is thrown. The rule is split on every
        /// colon, and the first two pieces, trimmed, become name and value, so " width : 10px "
        /// gives width=10px. A repeated name replaces the earlier value.
        /// </summary>
        private void parseRules(List<string> rulesList, Dictionary<string, string> _styles) {
            foreach (string r in rulesList)
            {
                if (!r.Contains(":")) throw new Exception(string.Format("правило [{0}] не содержит двоеточия!", r));
                string[] rule = r.Split(new char[] { ':' });
                rule[0] = rule[0].Trim();
                rule[1] = rule[1].Trim();
                if (_styles == null) _styles = new Dictionary<string, string>();
                // Remove followed by Add overwrites the value, so the last rule with a name wins.
                if (_styles.ContainsKey(rule[0])) _styles.Remove(rule[0]);
                _styles.Add(rule[0], rule[1]);
            }
    }

        /// <summary>
        /// Returns null, not an empty dictionary, for a null or empty list, and the callers test
        /// for that. Names and values are lowercased, and two attributes whose names match after
        /// lowercasing make Dictionary.Add throw. Shorthand names are rejected only when
        /// checkComplexStyles is true.
        /// </summary>
        private Dictionary<string, string> getMap(List<AtrInfo> listAtrs, bool checkComplexStyles = false)
        {
            if (listAtrs == null || listAtrs.Count == 0) return null;
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (AtrInfo a in listAtrs)
            {
                string k = a.Name.ToLower();
                if (checkComplexStyles &&
                    (k == "padding" || k == "margin" || k == "border"))
                    throw new Exception(string.Format("Сложное css-свойство [{0}] должно быть разобрано на набор атомарных до начала парсинга файла TORDALOR!", k));
                res.Add(k, a.Value.ToLower());
            }
            return res;
        }




    }
}
