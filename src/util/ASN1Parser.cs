/*
 * Reads a distinguished-name style string of comma-separated key=value pairs into a dictionary and
 * reads common name fields from it. parse swaps doubled quotes for a placeholder character, turns
 * commas outside quotes into tabs, splits on tabs and NULs, and passes each value through
 * unescape. unescape turns the placeholder back into one quote and strips the surrounding quotes.
 * The getters only look up fixed keys in the dictionary that parse returns.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLib.util
{
    public class ASN1Parser
    {
        private static string unescape(string s)
        {
            // The placeholder is restored before the outer quotes are stripped, so "a\x7b" wrapped
            // in quotes becomes a"b with its outer quotes removed.
            s = s.Replace('\x7', '"');
            if (s.Length > 2) {
                // Quotes are stripped only when the quote is the first character, because unescape
                // runs before Trim.
                if (s[0] == '\"') {
                    s = s.Substring(1, s.Length - 2);
                }
            }
            return s;
        }

        public static Dictionary<string, string> parse(string rawinfo)
        {
            Dictionary<string, string> dicRes = new Dictionary<string, string>();
            // Doubled quotes are hidden first so that the toggle below reacts only to quotes that
            // open or close a value. For example, CN="Smith ""Jr"", A" keeps its inner comma.
            rawinfo = rawinfo.Replace("\"\"", "\x7");
            bool bInQuote = false;
            StringBuilder sb = new StringBuilder(rawinfo);
            for (int i = 0; i < sb.Length; i++) {
                char c = sb[i];

                if (c == '\"') {
                    bInQuote = !bInQuote;
                }
                else if (!bInQuote && c == ',') {
                    // Commas inside quotes stay. Tabs already present in the input also split
                    // pairs.
                    sb[i] = '\x9';
                }
            }
            rawinfo = sb.ToString();

            var arrRaw = rawinfo.Split(new char[] { '\t', '\0' });
            foreach (var v in arrRaw) {
                var n = v.IndexOf('=');
                // Skips parts with no '=', an '=' in first place (empty name), or an '=' as the
                // last character (empty value).
                if (!(n > 0 && n != v.Length - 1)) continue;
                var name = v.Substring(0, n).Trim();
                var val = unescape(v.Substring(n + 1)).Trim();
                // If a key repeats, the first value is kept.
                if (!dicRes.ContainsKey(name)) dicRes.Add(name, val);
            }
            return dicRes;
        }

        public static string getName(Dictionary<string, string> info)
        {
            // Falls back from SN+G to SURNAME+GIVENNAME, then to CN. It returns null when CN is
            // also missing.
            string name = "";
            if (info.ContainsKey("SN") && info.ContainsKey("G")) {
                var sn = "";
                var gn = "";
                info.TryGetValue("SN", out sn);
                if (!info.TryGetValue("G", out gn)) gn = "";
                // SN=Ivanov and G=Ivan give "Ivanov Ivan". Trim drops the joining space when one
                // part is empty.
                name = (sn + " " + gn).Trim();
            }
            else if (info.ContainsKey("SURNAME") && info.ContainsKey("GIVENNAME")) {
                var sn = "";
                var gn = "";
                info.TryGetValue("SURNAME", out sn);
                if (!info.TryGetValue("GIVENNAME", out gn)) gn = "";
                name = (sn + " " + gn).Trim();
            }
            else {
                info.TryGetValue("CN", out name);
            }
            return name;
        }

        public static string getCompany(Dictionary<string, string> info)
        {
            string comp = "";
            // Returns null when the key is absent, as do the other getters.
            info.TryGetValue("O", out comp);
            return comp;
        }

        public static string getPosition(Dictionary<string, string> info)
        {
            string pos = "";
            info.TryGetValue("OU", out pos);
            return pos;
        }

        public static string getEmail(Dictionary<string, string> info)
        {
            string email = "";
            info.TryGetValue("E", out email);
            return email;
        }

        public static string getTitle(Dictionary<string, string> info)
        {
            string title = "";
            info.TryGetValue("T", out title);
            return title;
        }

    }
}
