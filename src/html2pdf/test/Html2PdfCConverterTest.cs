/*
 * Converter whose page sequences use a master named by the caller instead of "simple". The
 * two-argument runParagraph stores that name before converting, and the overridden wStartPage
 * writes it.
 */
using System.Linq;
using System.Text;

namespace CommonLib.html2pdf.test
{
    public class Html2PdfCConverterTest : Html2PdfCConverter
    {
        public Html2PdfCConverterTest(string foName)
            : base(foName)
        {
        }

        /// <summary>
        /// Empty until the two-argument runParagraph sets it. It keeps its value for later calls.
        /// </summary>
        private string curMaster = "";

        public void runParagraph(string htmlText, string s)
        {
            this.curMaster = s;
            this.runParagraph(htmlText);
        }

        public override void wStartPage(bool head = true)
        {
            string paramFont = string.Format("font-size=\"{0}pt\" font-family=\"{1}\" ", this.fontSize, this.fName);
            StringBuilder sb = new StringBuilder(@" <fo:page-sequence master-reference=""" + curMaster + @""">");
            sb.Append(@"<fo:flow flow-name=""xsl-region-body""><fo:block " + paramFont + " >");
            sw.WriteLine(sb.ToString());
        }
    }//class
}
