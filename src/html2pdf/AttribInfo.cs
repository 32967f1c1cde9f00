/*
 * Turns an HTML node's attributes into XSL-FO attribute text. The constructor parses the inline
 * style once into a map. Style and getFoAttribs both read that map, and getColspan reads the
 * colspan attribute directly.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using CommonLib.tordalor;

namespace CommonLib.html2pdf
{
    /// <summary>
    /// Атрибуты узла HTML в виде атрибутов XSL-FO. Подходит любой узел, #text тоже (атрибутов нет).
    /// </summary>
    public class AttribInfo
    {
        /// <summary>
        /// свойства встроенного стиля, которые в XSL-FO называются так же
        /// </summary>
        static readonly string[] foStyles = { "color", "font-", "text-align", "background-color", "border", "padding", "margin", "width" };

        readonly XmlNode node;
        readonly Dictionary<string, string> styles = new Dictionary<string, string>();

        public AttribInfo(XmlNode n)
        {
            node = n;
            XmlAttribute st = n.Attributes == null ? null : n.Attributes["style"];
            if (st != null)
                foreach (string part in st.Value.Split(';'))
                {
                    // Only the first colon separates name from value, so a value containing colons
                    // stays whole. Parts with no colon, or with the colon first, are skipped. A
                    // repeated name keeps its last value. For example, "Width: 50%;color:red"
                    // gives width=50% and color=red.
                    int ind = part.IndexOf(':');
                    if (ind > 0)
                        styles[part.Substring(0, ind).Trim().ToLower()] = part.Substring(ind + 1).Trim();
                }
            // Width keeps the raw text, such as "50%", not a number.
            Style = new StyleInfo { Width = styles.ContainsKey("width") ? styles["width"] : "" };
        }

        public class StyleInfo
        {
            public string Width { get; set; }
        }

        /// <summary>
        /// Стиль из атрибута style узла; Width - "" когда ширина не задана
        /// </summary>
        public StyleInfo Style { get; private set; }

        string attr(string name)
        {
            XmlAttribute a = node.Attributes == null ? null : node.Attributes[name];
            return a == null ? null : a.Value;
        }

        public int getColspan()
        {
            int c;
            // A missing, non-numeric, zero or negative colspan gives 1.
            return int.TryParse(attr("colspan"), out c) && c > 0 ? c : 1;
        }

        /// <summary>
        /// Атрибуты для открывающего тега: "" или строка с пробелом в начале; для закрывающего - "".
        /// </summary>
        public string getFoAttribs(bool end)
        {
            // Text nodes have null Attributes, so they also return "" here.
            if (end || node.Attributes == null)
                return "";
            StringBuilder sb = new StringBuilder();
            string name = node.Name.ToLower();
            if (name == "td" || name == "th")
            {
                add(sb, "number-columns-spanned", attr("colspan"));
                add(sb, "number-rows-spanned", attr("rowspan"));
            }
            if (name == "img")
                add(sb, "src", attr("src"));
            // A style key is copied when it starts with a listed prefix: font-size matches font-,
            // border-left matches border, and cursor matches nothing and is dropped. The break
            // keeps one key from being written twice.
            foreach (var p in styles)
                foreach (string fo in foStyles)
                    if (p.Key.StartsWith(fo))
                    {
                        add(sb, p.Key, p.Value);
                        break;
                    }
            // For example, <td colspan="2" style="font-size:10pt;cursor:hand"> gives `
            // number-columns-spanned="2" font-size="10pt"`.
            return sb.ToString();
        }

        static void add(StringBuilder sb, string name, string value)
        {
            // Null or empty values are left out. SecurityElement.Escape encodes &, <, >, quotes
            // and apostrophes, so the value stays inside its double quotes.
            if (!string.IsNullOrEmpty(value))
                sb.Append(" " + name + "=\"" + SecurityElement.Escape(value) + "\"");
        }
    }
}
