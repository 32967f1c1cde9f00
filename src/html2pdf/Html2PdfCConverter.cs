/*
 * Writes an XSL-FO document to a file. The constructor opens the file and writes the XML
 * declaration, the fo:root start tag and the page masters, and enclose closes the root and the
 * stream, so enclose must come last and only once. Between them, content is written in two ways.
 * runParagraph turns an HTML fragment into an XML DOM, fixes its tables and image paths, then
 * walks it node by node through addNode and start, which map HTML tags to FO elements. The
 * wStartPage, wStartTable, wTableRow, wEndTable and wEndPage calls write table markup directly.
 * Both ways write through the one stream sw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Drawing.Imaging;
using CommonLib.util;

namespace CommonLib.html2pdf
{
    public class Html2PdfCConverter
    {
        /// <summary>
        /// These are the font-family values that getFontName chooses from.
        /// </summary>
        private const string TIMES = "Times New Roman";
        private const string ARIAL = "Arial";
        private const string TAHOMA = "Tahoma";

        /// <summary>
        /// This width is shared equally among table columns. 16 cm is the 21 cm page width less the
        /// two 2.5 cm side margins.
        /// </summary>
        private float sheetWidthInCm = 16.0f;

        /// <summary>
        /// This is the folder of the output file. Relative img src values are resolved against it,
        /// and the placeholder picture is saved there.
        /// </summary>
        private string workDir;

        /// <summary>
        /// Stays null until the first missing image is found. It then holds the placeholder's full
        /// path, which every later missing image reuses.
        /// </summary>
        private string fakePicName;

        /// <summary>
        /// Maps lower-case HTML tag names to FO element names. A tag that is not listed gets no FO
        /// element of its own, but its children are still written.
        /// </summary>
        private Dictionary<String, String> map = new Dictionary<String, String>();

        /// <summary>
        /// fontSize is written in points; the font follows FontName. The file is overwritten and
        /// written as UTF-8 to match the declaration in getBegin.
        /// </summary>
        public Html2PdfCConverter(string xsl_fo_filename)
        {
            this.FontName = CommonLib.html2pdf.FontName.Arial;
            this.fontSize = 24;
            // Dictionary.Add throws on a duplicate key, so the map must be filled only once for
            // each instance.
            fillMap();
            this.workDir = Path.GetDirectoryName(xsl_fo_filename);
            this.sw = new System.IO.StreamWriter(xsl_fo_filename, false, System.Text.Encoding.UTF8);
            // The header leaves fo:root open so that page sequences can follow it.
            this.sw.WriteLine(getBegin());
        }

        /// <summary>
        /// Saves a 30x30 JPEG into workDir under the first free name of 1.jpg, 11.jpg, 12.jpg...,
        /// so no file of the caller's is overwritten, and keeps its full path in fakePicName.
        /// </summary>
        private void createFakePic()
        {
            fakePicName = "1.jpg";
            string fn = FileUtils.findFreeName(Path.Combine(workDir, this.fakePicName));
            Bitmap image = new Bitmap(30, 30);
            using(Graphics g=Graphics.FromImage(image))
            {
                using (SolidBrush br = new SolidBrush(Color.FromArgb(0xFF, 0xFF, 0)))
                {
                    // Fills 28x28 of the 30x30 bitmap with yellow (255, 255, 0), leaving the last
                    // row and column unfilled.
                    g.FillRectangle(br, 0, 0, 28, 28);
                }
            }
            image.Save(fn, ImageFormat.Jpeg);
            this.fakePicName = fn;
        }

        /// <summary>
        /// The fragment must parse as XML with one root element, because LoadXml rejects anything
        /// else. Only img and br tags are made well-formed here; every other tag must already be
        /// closed.
        /// </summary>
        public void runParagraph(string htmlText)
        {
            StringBuilder sb = new StringBuilder(htmlText);
            List<String> l = CommonUtils.getSpecialTags(ref htmlText, "<img ", ">");
            int i = 0;
            string s, news;
            // Each img tag not ending in "/>" has its ">" turned into " />", so <img src="a.jpg">
            // becomes <img src="a.jpg" />. StringBuilder.Replace changes every copy of that tag at
            // once, so a repeated entry finds nothing left to replace.
            while (i < l.Count)
            {
                s = l[i];
                if (s.EndsWith("/>"))
                {
                    i++;
                    continue;

                }
                news = s.Replace(">", " />");
                sb.Replace(s, news);
                i++;
            }
            sb.Replace("<br>", "<br />");//В тегах могут быть и такие ТЕГИ-ВЫРАЖЕНИЯ "<div />", "<img src="" />" и т.д.
            // &#160; is the numeric form of the non-breaking space; XML predefines only five named
            // entities.
            sb.Replace("&nbsp;", "&#160;");
            XmlDocument q = new XmlDocument();
            q.LoadXml(sb.ToString());
            // Tables get their tbody and images get resolved paths before the DOM is written, so
            // addNode sees the finished tree.
            addBodiesToTables(q);
            checkImagesExists(q);
            addNode(q.DocumentElement);
        }

        /// <summary>
        /// For each img that has a src, an existing file becomes its workDir-combined path. For
        /// example, workDir C:\out and src pic.png give C:\out\pic.png. A missing file is pointed
        /// at the placeholder instead. Path.Combine returns src unchanged when src is already
        /// rooted.
        /// </summary>
        private void checkImagesExists(XmlDocument doc)
        {
            XmlNodeList l = doc.GetElementsByTagName("img");
            for (int i = 0; i < l.Count; i++)
            {
                XmlAttribute at = l[i].Attributes["src"];
                if (at != null)
                {
                    string fn = Path.Combine(workDir, at.Value);
                    if (!File.Exists(fn))
                    {
                        if (this.fakePicName == null)
                            createFakePic();
                        at.Value = this.fakePicName;
                    }
                    else
                    {
                        at.Value = fn;
                    }
                }
            }
        }



        /// <summary>
        /// Returns a complete one-page FO document with a single centered block.
        /// </summary>
        private string getHelloFoText()
        {
            string s = @"<?xml version=""1.0"" encoding=""utf-8""?>
<fo:root xmlns:fo=""http://www.w3.org/1999/XSL/Format"">

  <fo:layout-master-set>
    <fo:simple-page-master master-name=""simple""
                  page-height=""29.7cm""
                  page-width=""21cm""
                  margin-top=""1cm""
                  margin-bottom=""2cm""
                  margin-left=""2.5cm""
                  margin-right=""2.5cm"">
      <fo:region-body margin-top=""3cm""/>
      <fo:region-before extent=""2cm""/>
      <fo:region-after extent=""2cm""/>
    </fo:simple-page-master>
  </fo:layout-master-set>

  <fo:page-sequence font-family=""Arial"" master-reference=""simple"">
    <fo:flow flow-name=""xsl-region-body"">
      <fo:block font-size=""18pt"" color=""black"" text-align=""center"">
        test
      </fo:block>
    </fo:flow>
  </fo:page-sequence>

</fo:root>

";
            return s;
        }

        private string getSimplePageMaster()
        {
            string s = @"<fo:simple-page-master 
                    master-name=""simple""
                    page-height=""29.7cm""
                    page-width=""21cm""
                    margin-top=""1cm""
                    margin-bottom=""2cm""
                    margin-left=""2.5cm""
                    margin-right=""2.5cm"">

      <fo:region-body margin-top=""3cm""/>
      <fo:region-before extent=""2cm""/>
      <fo:region-after extent=""2cm""/>
    </fo:simple-page-master>";


            return s;
        }


        /// <summary>
        /// Builds a simple-page-master named nm. ht and wt are passed through as FO lengths such as
        /// "29.7cm".
        /// </summary>
        private string getCommonPageMasterFirst(string ht, string wt, string nm)
        {
            string s = string.Format(@"<fo:simple-page-master master-name=""{2}"" page-height=""{0}"" page-width=""{1}""
                            margin-top=""1cm""
                            margin-bottom=""2cm""
                            margin-left=""2.5cm""
                            margin-right=""2.5cm""
>

      <fo:region-body />


    </fo:simple-page-master>", ht, wt, nm);
            return s;
        }

        /// <summary>
        /// f1 is A4 portrait, 29.7 cm high and 21 cm wide.
        /// </summary>
        private string getSimplePageMasterFirst()
        {
            return getCommonPageMasterFirst("29.7cm", "21cm", "f1");
        }

        /// <summary>
        /// f2 swaps the sizes, giving A4 landscape.
        /// </summary>
        private string getSimplePageMasterNext()
        {
            return getCommonPageMasterFirst("21cm", "29.7cm", "f2");
        }

        /// <summary>
        /// The "simple" sequence master uses f1 for the first page and f2 for every page after it.
        /// A page sequence that runs past one page therefore switches to landscape from page two.
        /// </summary>
        private string getSimplePageSequence()
        {
            string s = @"
<fo:page-sequence-master master-name=""simple"">
      <fo:single-page-master-reference master-reference=""f1""/>
      <fo:repeatable-page-master-reference master-reference=""f2""/>
    </fo:page-sequence-master>
";

            return s;
        }

        private string getBegin()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>
<fo:root xmlns:fo=""http://www.w3.org/1999/XSL/Format"">
  <fo:layout-master-set>");
            sb.AppendLine(getSimplePageMasterFirst());
            sb.AppendLine(getSimplePageMasterNext());

            sb.AppendLine(getSimplePageSequence());
            sb.AppendLine(@"</fo:layout-master-set>");
            return sb.ToString();
        }

        /// <summary>
        /// After this call the stream is closed, so any later write throws.
        /// </summary>
        public void enclose()
        {
            sw.WriteLine("</fo:root>");
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// For each table without a direct tbody child, its direct tr children are moved into a new
        /// tbody that is appended last. AppendChild on a node already in the tree removes it from
        /// its old place, so the rows are moved, not copied.
        /// </summary>
        private void addBodiesToTables(XmlDocument doc)
        {
            XmlNodeList l = doc.GetElementsByTagName("table");
            for (int i = 0; i < l.Count; i++)
            {
                XmlNode n1 = l[i];
                XmlNode body = n1.SelectSingleNode("tbody");
                if (body == null)
                {
                    body = n1.OwnerDocument.CreateElement("tbody");
                    XmlNodeList tr_s = n1.SelectNodes("tr");
                    for (int j = 0; j < tr_s.Count; j++)
                    {
                        body.AppendChild(tr_s[j]);
                    }
                    n1.AppendChild(body);

                }
            }
        }

        /// <summary>
        /// COLSPAN должен входить в кол-во TD!
        /// </summary>
        private int calcTD(XmlNodeList listTD)
        {
            // Each cell adds its colspan. Cells with colspans 1, 3 and 1 give 3 + 2 = 5 columns,
            // while a colspan of 1 or less adds nothing.
            int total = listTD.Count;
            for (int j = 0; j < listTD.Count; j++)
            {
                AttribInfo ati = new AttribInfo(listTD[j]);
                int c = ati.getColspan();
                if (c > 1)
                    total += (c - 1);
            }
            return total;
        }

        /// <summary>
        /// Counts the columns from the first row found. Rows are looked for in tbody, then directly
        /// under table, then thead (where th cells are counted), then tfoot. A table with no row
        /// throws, and so does a first row with no cell of the chosen tag.
        /// </summary>
        private string getColumns(XmlNode nodeTable)
        {
            string tag = "td";
            XmlNodeList l = nodeTable.SelectNodes("tbody/tr");
            if (l.Count == 0)
                l = nodeTable.SelectNodes("tr");
            if (l.Count == 0)
            {
                l = nodeTable.SelectNodes("thead/tr");
                if (l.Count > 0)
                    tag = "th";

            }
            if (l.Count == 0)
                l = nodeTable.SelectNodes("tfoot/tr");
            if (l.Count == 0)
                throw new Exception("в теге TABLE не найдно TR!");
            XmlNodeList l1 = l[0].SelectNodes(tag);
            if (l1.Count == 0)
                throw new Exception("в теге TR не найдно TD!");
            int c = calcTD(l1);
            float fSheetWidth = this.sheetWidthInCm;
            AttribInfo ai = new AttribInfo(nodeTable);
            string width = ai.Style.Width;
            if (width.EndsWith("%"))
            {
                ;
            }
            // Every column gets an equal share. With 3 columns, 16 / 3 = 5.333 rounds to 5.33,
            // giving "5.33cm".
            float f = fSheetWidth / c;
            float f1 = (float)Math.Round(f, 2);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < c; i++)
            {
                // ToString follows the current culture, which may use a comma as decimal
                // separator, and FO lengths need a dot.
                sb.AppendFormat(@"<fo:table-column  column-width=""{0}cm""/>", f1.ToString().Replace(",", "."));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes n and its subtree depth-first: the opening tag, then the column list for a table,
        /// then the children, then the closing tag. FO needs table-column elements before the table
        /// body. A br becomes an empty block and its children are skipped.
        /// </summary>
        private void addNode(XmlNode n)
        {
            AttribInfo at = new AttribInfo(n);
            string name = n.Name.ToLower();
            if (name == "br")
            {
                sw.WriteLine("<fo:block />");
            }
            else
            {
                this.start(n, false, at);
                if (name == "table")
                {
                    string columns = getColumns(n);
                    sw.WriteLine(columns);
                }
                foreach (XmlNode n1 in n.ChildNodes)
                {
                    addNode(n1);
                }
                // A text node is written only once, by the earlier call to start.
                if (!(n.NodeType == XmlNodeType.Text))
                    this.start(n, true, at);
            }
        }

        /// <summary>
        /// Opens a table with cnt equal columns and opens its body. With cnt 4, each column is 4cm.
        /// Rows are added with wTableRow, and wEndTable closes the body and the table.
        /// </summary>
        public void wStartTable(int cnt)
        {
            StringBuilder sb = new StringBuilder(@"<fo:table>");
            float w = this.sheetWidthInCm / cnt;
            w = (float)Math.Round(w, 2);
            for (int i = 0; i < cnt; i++)
                sb.AppendFormat(@"<fo:table-column column-width=""{0}cm"" />", w.ToString().Replace(",", "."));
            sb.AppendLine(@"<fo:table-body>");
            sw.Write(sb.ToString());

        }

        /// <summary>
        /// Writes one row with one cell per string. The strings are written without escaping, so
        /// any markup in them goes into the FO unchanged.
        /// </summary>
        public void wTableRow(string[] sarr, bool bordered=true)
        {
            sw.Write(@"<fo:table-row>");
            // When bordered is false, the border attribute is left out entirely.
            string bord = bordered ? "border=\"1px solid black\"": "";
            foreach (string s in sarr)//по кол-ву столбцов
            {
                sw.Write(@"<fo:table-cell " + bord + " >");
                sw.Write(@"<fo:block>");
                sw.Write(s);
                sw.Write(@"</fo:block></fo:table-cell>");
            }
            sw.Write(@"</fo:table-row>");
        }

        public void wEndTable()
        {
            sw.Write(@"</fo:table-body></fo:table>");
        }

        private void fillMap()
        {
            map.Add("span", "inline");
            map.Add("div", "block");

            map.Add("table", "table");
            map.Add("tbody", "table-body");

            map.Add("tr", "table-row");
            map.Add("td", "table-cell");
            // th shares table-cell with td. p is not mapped, because start handles it as a whole
            // page sequence.
            map.Add("th", "table-cell");
            map.Add("thead", "table-header");
            map.Add("tfoot", "table-footer");

            map.Add("img", "external-graphic");
        }

        /// <summary>
        /// Any FontName other than Tahoma or Times falls back to Arial.
        /// </summary>
        private string getFontName()
        {
            if (this.FontName == FontName.Arial)
                return Html2PdfCConverter.ARIAL;
            else
            if (this.FontName == FontName.Tahoma)
                return TAHOMA;
            else if (this.FontName == FontName.Times)
                    return Html2PdfCConverter.TIMES;
                else return Html2PdfCConverter.ARIAL;
        }

        /// <summary>
        /// Opens a page sequence on the "simple" master, then its flow, then one enclosing block
        /// with the current font size and family. All content up to wEndPage inherits that font.
        /// </summary>
        public virtual void wStartPage(bool head = true)
        {
            string paramFont = string.Format("font-size=\"{0}pt\" font-family=\"{1}\" ", this.fontSize, this.fName);
            StringBuilder sb = new StringBuilder(@" <fo:page-sequence master-reference=""simple"">");
            sb.Append(@"<fo:flow flow-name=""xsl-region-body""><fo:block " + paramFont + " >");
            sw.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Closes the block, the flow and the page sequence in reverse order of wStartPage.
        /// </summary>
        public void wEndPage()
        {
            sw.WriteLine(@"</fo:block> </fo:flow>  </fo:page-sequence>");
        }

        /// <summary>
        /// Writes the opening tag of n when end is false and the closing tag when end is true. A p
        /// element opens or closes a whole page sequence, so each paragraph starts on a new page. A
        /// text node is written escaped (&amp;, &lt;, &gt;, quotes) and nothing more.
        /// </summary>
        private void start(XmlNode n, bool end, AttribInfo ai)
        {
            string name = n.Name.ToLower();
            if (n.Name == "p" && !end)
            {
                this.wStartPage();
            }
            if (n.Name == "p" && end)
                wEndPage();

            if (n.Name == "#text")
            {
                sw.WriteLine(System.Security.SecurityElement.Escape(n.Value));
                return;
            }
            if (map.ContainsKey(name))
            {
                string att = ai.getFoAttribs(end);
                string tagName = getFoTag(name);
                string sEnd = end ? "/" : "";
                // Table cells wrap their content in an fo:block. A td opens as <fo:table-cell
                // ...><fo:block> and closes as </fo:block></fo:table-cell>.
                tagName = "<" + sEnd + "fo:" + tagName + att + ">";
                if (name == "td" || name == "th")
                {
                    if (end)
                        tagName = "</fo:block>" + tagName;
                    else tagName = tagName + "<fo:block>";
                }
                sw.WriteLine(tagName);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unmapped name, which is why start checks ContainsKey
        /// first.
        /// </summary>
        private string getFoTag(string htmlTagName)
        {
            return this.map[htmlTagName];
        }

        /// <summary>
        /// Writes one page sequence that holds only fixed text.
        /// </summary>
        public void writeTestBlock()
        {
            wStartPage(false);
            sw.Write("test_block_1024");
            wEndPage();
        }

        /// <summary>
        /// This stream is opened by the constructor and closed by enclose. Subclasses write through
        /// it too.
        /// </summary>
        protected System.IO.StreamWriter sw;
        /// <summary>
        /// The font size in points, used by wStartPage.
        /// </summary>
        protected float fontSize;
        /// <summary>
        /// Worked out again on each read from FontName.
        /// </summary>
        protected string fName { get { return getFontName(); } }

        public CommonLib.html2pdf.FontName FontName { get; set; }
    }//class

}
