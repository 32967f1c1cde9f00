using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

namespace CommonLib.html2pdf
{
    /// <summary>
    /// Splits an HTML file into paragraph strings, and lists the node names of an XHTML fragment.
    /// </summary>
    public class ParExtractor
    {
        private string fn;
        /// <summary>
        /// The file is read as code page 1251.
        /// </summary>
        private Encoding enc2write = Encoding.GetEncoding(1251);
        public List<string> paragraphList = new List<string>();

        public ParExtractor(string fn)
        {
            this.fn = fn;
        }

        /// <summary>
        /// Returns each substring from startTag through the first endTag after it, both included. A
        /// startTag with no later endTag ends the search. For example, "&lt;img a&gt;&lt;img b&gt;"
        /// gives "&lt;img a&gt;" and "&lt;img b&gt;".
        /// </summary>
        private static List<string> getSpecialTags(ref string s, string startTag, string endTag)
        {

            int start = 0;
            int ss = s.IndexOf(startTag, start);
            List<String> l = new List<String>();
            while (ss != -1)
            {
                int ee = s.IndexOf(endTag, ss);
                if (ee == -1)
                    break;
                l.Add(ss + "," + ee);
                start = ee + endTag.Length;
                ss = s.IndexOf(startTag, start);
            }
            List<String> ll = new List<String>();
            foreach (string si in l)
            {
                string[] arr = si.Split(new char[] { ',' });
                int beg = int.Parse(arr[0]);
                int end = endTag.Length + int.Parse(arr[1]);
                int cnt = end - beg;
                string nsi = s.Substring(beg, cnt);
                ll.Add(nsi);
            }

            return ll;
        }



        /// <summary>
        /// Returns node names depth-first, with text nodes as "#text", followed by a final
        /// "&lt;supertag /&gt;" marker. img tags that already end in "/&gt;" are kept as they are.
        /// </summary>
        public static string[] getTags(string htmlText)//extracts already formated tags from parsed HTML which saved in XHTML in TEMP
        {
            StringBuilder sb = new StringBuilder(htmlText);
            List<String> l = ParExtractor.getSpecialTags(ref htmlText, "<img ", ">");
            int i = 0;
            string ss, news;
            while (i < l.Count)
            {
                ss = l[i];
                i++;
                if (ss.EndsWith("/>"))
                    continue;
                news = ss.Replace(">", " />");
                sb.Replace(ss, news);
            }
            sb.Replace("<br>", "<br />");//В тегах могут быть и такие ТЕГИ-ВЫРАЖЕНИЯ "<div />", "<img src="" />" и т.д.
            sb.Replace("&nbsp;", "&#160;");
            XmlDocument q = new XmlDocument();
            q.LoadXml(sb.ToString());

            List<String> l1 = new List<string>();
            addNode(q.DocumentElement, l1);
            l1.Add("<supertag />");

            return l1.ToArray();



        }

        private static void addNode(XmlNode n, List<String> res)
        {
            res.Add(n.Name);
            foreach (XmlNode n1 in n.ChildNodes)
            {
                addNode(n1, res);
            }
        }

        /// <summary>
        /// Пытается разобрать документ. можно не вызывать !!!!
        /// </summary>
        public void go()
        {
            using (StreamReader sw = new StreamReader(fn, enc2write))
            {
                StringBuilder sb = new StringBuilder();
                // Markers are looked for in the last 10 characters. Text after the last "</p>" is
                // dropped.
                int len = 10;
                paragraphList = new List<string>();
                while (sw.Peek() > -1)
                {
                    char c = (char)sw.Read();
                    sb.Append(c);
                    string tail = sb.ToString(Math.Max(0, sb.Length - len), Math.Min(len, sb.Length));
                    if (tail.EndsWith("<p "))
                    {
                        sb = new StringBuilder("<p ");
                        continue;
                    }
                    if (tail.EndsWith("<p>"))
                    {
                        sb = new StringBuilder("<p>");
                        continue;
                    }
                    if (tail.EndsWith("</p>"))
                    {
                        paragraphList.Add(sb.ToString());
                        sb = new StringBuilder();
                        continue;
                    }

                }
            }
        }
    }
}
