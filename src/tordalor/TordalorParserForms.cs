/*
 * Renders a parsed document as HTML for a WinForms WebBrowser by overriding the base parser's
 * callbacks so that each appends markup to one StringBuilder. The constructor writes the html and
 * body openings, and finalize closes them and assigns the whole text to DocumentText. Tables, rows
 * and cells get fixed border styles, and paragraph nodes become p elements.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace CommonLib.tordalor
{
    public class TordalorParserForms : TordalorParserGeneric
    {
        private WebBrowser web;
        StringBuilder sb = new StringBuilder();
        public TordalorParserForms(WebBrowser web1, string s)
            : base(s)
        {
            web = web1;
            sb.Append("<html><body>");
        }
        protected override void writeString(string s, PropStyler ps)
        {
            sb.Append(s);
        }
        protected override void finalize()
        {
            sb.Append("</body></html>");
            web.DocumentText = sb.ToString();
        }
        protected override void procStartTable(XmlNode n, List<string> cols,
            PropStyler psTable)
        {
            sb.Append("<table style='border: 1px solid green;' >");
        }
        protected override void procEndTable()
        {
            sb.Append("</table>");
        }
        /// <summary>
        /// Returns the markup built so far. Before finalize runs, it lacks the closing tags.
        /// </summary>
        public string getText() { return sb.ToString(); }
        protected override void procStartTemplate(XmlNode n)
        {
            if (n.Name == PARAGRAPH) sb.Append("<p>");
        }
        protected override void procEndTemplate(XmlNode n)
        {
            if (n.Name == PARAGRAPH) sb.Append("</p>");
        }
        protected override string getWhiteSymbol()
        {
            // Supplies the HTML non-breaking space entity as the base parser's white symbol.
            return "&nbsp;";
        }
        protected override void procStartCell(XmlNode row, XmlNodeList rows, int cellInd,
            int mergeDown, int mergeRight)
        {
            sb.Append("<td style='border: 1px solid blue;' >");
        }

        protected override void processCellEnd()
        {
            sb.Append("</td>");
        }
        protected override void procStartRow(XmlNode row, XmlNodeList rows)
        {
            sb.Append("<tr>");
        }

        protected override void processRowEnd()
        {
            sb.Append("</tr>");
        }
    }
}
