/*
 * Turns HTML text into something an XML parser can read. It drops everything before the first
 * "<html>", rewrites "<br>" as "<br/>" and replaces "&nbsp;" with a space. It also makes the meta
 * and img tags it finds self-closing and prepends an XML declaration naming windows-1251. Tags are
 * located in the string by getSpecialTags, which records start and end positions first and then
 * slices out each tag.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLib.util
{
    //converting pure html to xhtml format
    public static class HtmlConverter {
        public static string getClearHtml(string s) {
            int woffset = s.IndexOf("<html>");
            // The search is case-sensitive, and text is trimmed only when "<html>" is not already
            // at position 0.
            if (woffset > 0)
                s = s.Remove(0, woffset);
            StringBuilder sb = new StringBuilder(s);
            sb.Replace("<br>", "<br/>");
            sb.Replace("&nbsp;", " ");

            // Tags are cut from s, the trimmed text, while the edits go into sb; each tag text is
            // then looked up and replaced in sb.
            var xs = getManyTags(ref s, new string[] { "meta", "img" });
            foreach (string x in xs) {
                // A tag that already ends in "/>" stays as it is.
                if (x.EndsWith("/>")) continue;
                string x1 = x.Replace(">", "/>");
                // Every occurrence of that exact tag text is rewritten at once; a later duplicate
                // in the list finds nothing left to replace.
                sb.Replace(x, x1);
            }
            sb.Insert(0, "<?xml version='1.0' encoding='windows-1251'?>");
            return sb.ToString();
        }

        private static List<string> getManyTags(ref string s, string[] sarr) {
            var final = new List<string>();
            foreach (string x in sarr) {
                // Each tag runs from "<name" to the first ">" after it.
                var lst1 = getSpecialTags(ref s, "<" + x, ">");
                final.AddRange(lst1);
            }
            return final;
        }
        /// <summary>
        /// Collects every substring from startTag through the next endTag, resuming the search
        /// after each endTag so found tags never overlap. It stops at the first startTag with no
        /// endTag after it. For example, "&lt;img a&gt;&lt;img b&gt;" with "&lt;img" and "&gt;"
        /// gives positions 0,6 and 7,13, and so "&lt;img a&gt;" and "&lt;img b&gt;".
        /// </summary>
        public static List<string> getSpecialTags(ref string s, string startTag, string endTag) {
            int startindPos = 0;
            int startIndex1 = s.IndexOf(startTag , startindPos);
            var al1 = new List<string>(); // almost result
            while (startIndex1 != -1) {
                int endIndex = s.IndexOf(endTag, startIndex1);
                if (endIndex == -1) {//что-то неправильное с html
                    break;
                }
                // Positions are kept as "start,end" text and parsed back in the loop below.
                string s1 = startIndex1 + "," + endIndex;
                al1.Add(s1);
                startindPos = endIndex + endTag.Length;// здесь будет "чистый хвост", чтоб избежать появление одного и тогоже <tag
                startIndex1 = s.IndexOf(startTag, startindPos);// если поиск с 0, то он будет неограничен
            }
            var final = new List<string>();
            foreach (string str1 in al1) {
                var strarr = str1.Split(new char[] { ',' });
                int istart = int.Parse(strarr[0]);

                // Adding the endTag length makes the end exclusive, so the slice includes the
                // closing ">".
                int iend = endTag.Length + int.Parse(strarr[1]);
                int len = iend - istart;
                string s2 = s.Substring(istart, len);
                final.Add(s2);
            }
            return final;
        }
    }
}
