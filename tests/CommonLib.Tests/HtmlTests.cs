/*
 * Tests the HTML side of the library. Covered are the Tordalor renderer that turns an .sps
 * template and XML data into HTML, the HTML to XSL-FO converter, paragraph extraction and gluing,
 * cleanup of HTML into loadable XML, and the page viewer control. StyleCatcher overrides the
 * renderer's protected hooks to record the styles, table style and cell merge counts the renderer
 * works out. Each instance creates its own temporary folder in the constructor and deletes it in
 * Dispose. Shared template and data files come from the tordalor test data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommonLib.html2pdf;
using CommonLib.html2pdf.test;
using CommonLib.tordalor;
using CommonLib.util;
using CommonLib.util.html;
using Xunit;

namespace CommonLib.Tests
{
    public class HtmlTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public HtmlTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Resolves a file in the tordalor subfolder of the test data through XsdTests.Data.
        /// </summary>
        static string T(string name) { return XsdTests.Data(Path.Combine("tordalor", name)); }

        /// <summary>
        /// Renderer of the caller's own: keeps the styles that reach each text.
        /// </summary>
        class StyleCatcher : TordalorParserForms
        {
            /// <summary>
            /// Maps each written text to its style; a text written twice keeps the style of its
            /// last write.
            /// </summary>
            public readonly Dictionary<string, PropStyler> Styles = new Dictionary<string, PropStyler>();
            public PropStyler Table;
            public StyleCatcher(string data) : base(new WebBrowser(), data) { }
            protected override void writeString(string s, PropStyler ps) { Styles[s] = ps; base.writeString(s, ps); }
            protected override void procStartTable(XmlNode n, List<string> cols, PropStyler psTable) { Table = psTable; base.procStartTable(n, cols, psTable); }
            /// <summary>
            /// Holds the mergeDown value of every cell, in the order the renderer starts cells,
            /// across all renderings.
            /// </summary>
            public readonly List<int> MergeDown = new List<int>();
            protected override void procStartCell(XmlNode row, XmlNodeList rows, int cellInd, int mergeDown, int mergeRight) { MergeDown.Add(mergeDown); base.procStartCell(row, rows, cellInd, mergeDown, mergeRight); }
            /// <summary>
            /// Exposes the protected default font size that the renderer read from the template.
            /// </summary>
            public double FontSize { get { return fontSizeDef; } }
        }

        [Fact]
        public void TordalorTemplateRendersToHtml()
        {
            var p = new TordalorParserForms(new WebBrowser(), T("data.xml"));
            p.load(null, T("report.sps"));
            string html = p.getText();
            // The output wraps the rendered body in bare html and body tags, and the fixed border
            // style is repeated on each cell.
            Assert.StartsWith("<html><body>15<p>Счет №15<br /></p><table", html);
            Assert.Contains("<tr><td style='border: 1px solid blue;' >Хлеб</td><td style='border: 1px solid blue;' >10.5</td></tr>", html);
            Assert.Contains(">Молоко</td>", html);
            // The template's condition takes its first branch for this data, so the otherwise text
            // is absent.
            Assert.Contains("Есть хлеб", html);
            Assert.DoesNotContain("Иначе", html);
            Assert.Contains("No 15", html);
            Assert.EndsWith("</body></html>", html);
        }

        [Fact]
        public void TordalorStylesUnderRussianCulture()
        {
            // Under ru-RU the decimal separator is a comma, yet the font size must still come out
            // as 11.5.
            Culture.Run("ru-RU", () =>
            {
                var p = new StyleCatcher(T("data.xml"));
                p.load(null, T("report.sps"));
                Assert.Equal(11.5, p.FontSize);
                PropStyler ps = p.Styles["Счет №"];
                // Shorthand border and padding values are expanded into per-side properties, while
                // border-collapse stays whole and is not split into a width property.
                Assert.Equal("3px", ps.getStyle("border-top-width"));
                Assert.Equal("#cc0000", ps.getStyle("border-left-color"));
                Assert.Equal("collapse", ps.getStyle("border-collapse"));
                Assert.Null(ps.getStyle("border-collapse-width"));
                Assert.Equal("10px", ps.getStyle("padding-right"));
                Assert.Equal("#333333", ps.getStyle("color"));
                Assert.Equal("center", ps.getStyle("text-align"));
                Assert.Equal("none", p.Styles["Итого"].getStyle("border-left-style"));
                Assert.Equal("100%", p.Table.getStyleWidth());
            });
        }

        [Fact]
        public void TordalorJoinedCellsOnEveryRendering()
        {
            string sps = Path.Combine(dir, "join.sps"), data = Path.Combine(dir, "join.xml");
            File.WriteAllText(Path.Combine(dir, "s.css"), "");
            // The grid has three rows and the third cell has joinabove, so the cell above it gets
            // mergeDown 1 and the others 0. The empty s.css exists only so the rule link resolves.
            File.WriteAllText(sps, @"<structure><globalstyles><rule url='s.css'/></globalstyles><mainparts><children><globaltemplate><children><template match='/' subtype='source'><children>
  <template match='Файл' subtype='element'><children><template match='Документ' subtype='element'><children>
    <tgrid><children><tgridbody-cols><children><tgridcol/></children></tgridbody-cols><tgridbody-rows><children>
      <tgridrow><children><tgridcell><children><text fixtext='A'/></children></tgridcell></children></tgridrow>
      <tgridrow><children><tgridcell><children><text fixtext='B'/></children></tgridcell></children></tgridrow>
      <tgridrow><children><tgridcell joinabove='1'><children><text fixtext='C'/></children></tgridcell></children></tgridrow>
    </children></tgridbody-rows></children></tgrid>
  </children></template></children></template>
</children></template></children></globaltemplate></children></mainparts></structure>");
            // Two Документ elements render the grid twice. The expected 0,1,0,0,1,0 shows the join
            // is worked out afresh for the second rendering, not carried over.
            File.WriteAllText(data, "<Файл><Документ/><Документ/></Файл>");
            var p = new StyleCatcher(data);
            p.load(null, sps);
            Assert.Equal(new[] { 0, 1, 0, 0, 1, 0 }, p.MergeDown);
        }

        [Fact]
        public void TordalorUnterminatedCssComment()
        {
            string d = Path.Combine(dir, "t");
            Directory.CreateDirectory(d);
            // The template is copied so that it sits next to the style.css written below.
            File.Copy(T("report.sps"), Path.Combine(d, "report.sps"));
            // The rule before the unclosed comment must still apply, and the unclosed comment must
            // not stop the load.
            File.WriteAllText(Path.Combine(d, "style.css"), ".hdr { color: red } /* не закрыт");
            var p = new StyleCatcher(T("data.xml"));
            p.load(null, Path.Combine(d, "report.sps"));
            Assert.Equal("red", p.Styles["Счет №"].getStyle("color"));
        }

        [Fact]
        public void TordalorFileRules()
        {
            string f = Path.Combine(dir, "r.sps");
            File.Copy(T("report.sps"), f);
            var t = new TordalorParser();
            t.Load(f);
            // Root node names come back joined with CRLF, and TagsCount is returned as a string.
            Assert.Equal("globalstyles\r\nmainparts", t.getRootNodes());
            Assert.Equal("2", t.TagsCount);
            // addRule saves to the file itself, so a fresh parser loading the same path sees the
            // new rule.
            t.addRule(".new");
            var again = new TordalorParser();
            again.Load(f);
            // getRules lists .new before .old, while getCssSet keeps file order and writes the
            // added empty rule as {}.
            Assert.Equal(new[] { ".new", ".old" }, again.getRules().Select(r => r.ToString()));
            Assert.Equal(new List<string> { ".old {color:red;font-weight:bold;}", ".new {}" }, again.getCssSet());
        }

        [Fact]
        public void HtmlToXslFo()
        {
            string fo = Path.Combine(dir, "out.fo");
            // Because 1.jpg is taken, the image the converter writes must go to the next free
            // name, 11.jpg, and this file must stay untouched.
            File.WriteAllText(Path.Combine(dir, "1.jpg"), "caller's own");
            var c = new Html2PdfCConverter(fo) { FontName = FontName.Times };
            // One paragraph covers a styled span with an entity, a bare br, a table whose first
            // row spans two columns, and an image whose source does not exist.
            c.runParagraph("<p><span style='color:#FF0000;font-weight:bold'>Tom &amp; Jerry</span><br>" +
                "<table style='width:100%'><tr><td colspan='2' style='text-align:center'>a</td><td>b</td></tr><tr><td>1</td><td>2</td><td>3</td></tr></table>" +
                "<img src='nope.png'></p>");
            // The w* calls build a second page sequence directly, apart from runParagraph.
            c.wStartPage();
            c.wStartTable(2);
            c.wTableRow(new[] { "x", "y" });
            c.wEndTable();
            c.wEndPage();
            c.enclose();
            var doc = new XmlDocument();
            doc.Load(fo);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("fo", "http://www.w3.org/1999/XSL/Format");
            Assert.Equal(2, doc.SelectNodes("//fo:page-sequence", ns).Count);
            Assert.Equal("Times New Roman", doc.SelectSingleNode("//fo:page-sequence/fo:flow/fo:block/@font-family", ns).Value);
            XmlNode span = doc.SelectSingleNode("//fo:inline", ns);
            Assert.Equal("Tom & Jerry", span.InnerText.Trim());
            Assert.Equal("#ff0000", span.Attributes["color"].Value.ToLower());
            // The first table gets three columns: the two-column span plus one cell in row one
            // match the three cells of row two.
            Assert.Equal(3, doc.SelectNodes("(//fo:table)[1]/fo:table-column", ns).Count);
            Assert.Equal("2", doc.SelectSingleNode("//fo:table-cell/@number-columns-spanned", ns).Value);
            string src = doc.SelectSingleNode("//fo:external-graphic/@src", ns).Value;
            Assert.True(File.Exists(src));
            Assert.Equal(Path.Combine(dir, "11.jpg"), src);
            Assert.Equal("caller's own", File.ReadAllText(Path.Combine(dir, "1.jpg")));

            string fo2 = Path.Combine(dir, "out2.fo");
            var t = new Html2PdfCConverterTest(fo2);
            // The test converter's runParagraph also takes a page master name, which becomes
            // master-reference.
            t.runParagraph("<p>Привет</p>", "f1");
            t.enclose();
            doc.Load(fo2);
            Assert.Equal("f1", doc.SelectSingleNode("//fo:page-sequence/@master-reference", ns).Value);
            // a paragraph that is no XML is reported as such
            Assert.Throws<XmlException>(() => new Html2PdfCConverter(Path.Combine(dir, "out3.fo")).runParagraph("<p>без конца"));
        }

        [Fact]
        public void ParagraphsAndTags()
        {
            string f = Path.Combine(dir, "a.htm");
            // The file is written in code page 1251, and ParExtractor must read it back in that
            // encoding to keep the Cyrillic text.
            File.WriteAllText(f, "<html><body><p>Hi</p><p class='x'>Второй <b>абзац</b></p>хвост</body></html>", Encoding.GetEncoding(1251));
            var pe = new ParExtractor(f);
            pe.go();
            // Only p elements are collected, with their inner markup kept verbatim; the text
            // outside paragraphs is ignored.
            Assert.Equal(new List<string> { "<p>Hi</p>", "<p class='x'>Второй <b>абзац</b></p>" }, pe.paragraphList);
            // getTags parses the fragment as XML after its own preparation: an unclosed img is
            // accepted, but an HTML entity such as &copy; makes it throw.
            Assert.Equal(new[] { "p", "#text", "img", "img", "<supertag />" }, ParExtractor.getTags("<p>a<img src='1.png'/><img src='2.png'></p>"));
            Assert.Throws<XmlException>(() => ParExtractor.getTags("<p>a &copy; b</p>"));
        }

        [Fact]
        public void ClearHtmlLoadsAsXml()
        {
            string html = "<!DOCTYPE html><html><head><meta charset='utf-8'></head><body>a<br>b&nbsp;c<img src='x.png'/><img src='y.png'></body></html>";
            // getClearHtml must turn the doctype, the void meta, br and img tags, and &nbsp; into
            // text that XmlDocument can load.
            string x = HtmlConverter.getClearHtml(html);
            var d = new XmlDocument();
            d.LoadXml(x);
            Assert.Equal(2, d.GetElementsByTagName("img").Count);
            // getSpecialTags returns each tag's text from <img up to its >, exactly as written in
            // the source.
            Assert.Equal(new List<string> { "<img src='x.png'/>", "<img src='y.png'>" }, HtmlConverter.getSpecialTags(ref html, "<img", ">"));
        }

        [Fact]
        public void ViewHtmlCompPaintsPages()
        {
            using (var f = new Form { Width = 400, Height = 400 })
            {
                var v = new ViewHtmlComp { Dock = DockStyle.Fill };
                f.Controls.Add(v);
                var page = new ViewHtml.Page("p1", 0, 3, 3);
                page.add(new PageItemGeneric("Пункт", 10, 10, 100, 20));
                v.addPage(page);
                v.addPage(new ViewHtml.Page());
                // InLoading is cleared only after the pages are added; the form is then shown and
                // messages pumped so the control lays out and paints.
                v.InLoading = false;
                f.Show();
                Application.DoEvents();
                Assert.Equal(2, v.CountPages);
                using (var bmp = new Bitmap(400, 400))
                {
                    // Any Wheat pixel in the drawn panel counts as proof that a page was painted.
                    var panel = v.Controls.OfType<ViewHtml.DrawPanel>().First();
                    panel.DrawToBitmap(bmp, new Rectangle(0, 0, panel.Width, panel.Height));
                    bool wheat = false;
                    for (int x = 0; x < panel.Width && !wheat; x++)
                        for (int y = 0; y < panel.Height && !wheat; y++)
                            wheat = bmp.GetPixel(x, y).ToArgb() == Color.Wheat.ToArgb();
                    Assert.True(wheat);
                }
            }

            // a wide page in a panel tall enough for it scrolls sideways; a repainted lower strip draws its own page
            using (var f = new Form { Width = 400, Height = 400 })
            {
                var v = new ViewHtmlComp { Dock = DockStyle.Fill };
                f.Controls.Add(v);
                v.addPage(new ViewHtml.Page("p0", 0, 5, 1));
                v.addPage(new ViewHtml.Page("p1", 1, 5, 1));
                v.InLoading = false;
                f.Show();
                Application.DoEvents();
                Assert.True(v.Controls.OfType<HScrollBar>().First().Enabled);
                // Pages added after the first layout must still be drawn.
                v.addPage(new ViewHtml.Page("p2", 2, 5, 1));
                var last = new ViewHtml.Page("p3", 3, 5, 1);
                last.add(new PageItemGeneric("Пункт", 10, 10, 100, 20));
                v.addPage(last);
                using (var bmp = new Bitmap(400, 800))
                using (var g = Graphics.FromImage(bmp))
                {
                    // Calls the private paint handler directly on an offscreen bitmap, with a clip
                    // strip 30 pixels high starting at y 330.
                    typeof(ViewHtmlComp).GetMethod("drawPanel_Paint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(v, new object[] { null, new PaintEventArgs(g, new Rectangle(0, 330, 400, 30)) });
                    bool wheat = false;
                    for (int x = 0; x < 400 && !wheat; x++)
                        for (int y = 0; y < 800 && !wheat; y++)
                            wheat = bmp.GetPixel(x, y).ToArgb() == Color.Wheat.ToArgb();
                    Assert.True(wheat);
                }
            }
        }

        [Fact]
        public void GlueParagraphs()
        {
            Encoding e = Encoding.GetEncoding(1251);
            string main = Path.Combine(dir, "main.htm"), a = Path.Combine(dir, "a.htm"), res = Path.Combine(dir, "res.htm");
            // The main file closes its body with upper-case </BODY>, which Glue must still find.
            File.WriteAllText(main, "<html><body><p>Главный</p></BODY></html>", e);
            // The stray </p> and the tab inside the p tag are normalised away: the result holds <p
            // class='c'>, and each glued paragraph is followed by a line break.
            File.WriteAllText(a, "<html><body><p>Один</p></p><p\tclass='c'>Два</p></body></html>", e);
            var r = new ParReader(main, res);
            var seen = new List<string>();
            // ParHandler fires once per glued paragraph with its text; the two count arguments are
            // ignored here.
            r.ParHandler += (text, cur, max) => seen.Add(text);
            r.Glue(a);
            // Line breaks are normalised to CRLF, so the comparison does not depend on the
            // platform's newline.
            Assert.Equal("<html><body><p>Главный</p><p>Один</p>\r\n<p class='c'>Два</p>\r\n</body></html>", File.ReadAllText(res, e).Replace(Environment.NewLine, "\r\n"));
            Assert.Equal(new List<string> { "<p>Один</p>", "<p class='c'>Два</p>" }, seen);
        }
    }
}
