/*
 * Splits a certificate subject string such as CN=Test, O="A, B" into a dictionary of attribute
 * names and values, and reads common attributes from that dictionary. parse treats only commas
 * outside quotes as separators. unescape strips the quotes around each value, and the get methods
 * look up fixed keys in the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace CommonLib.cert
{
    /// <summary>
    /// Разбор ASN-кода 
    /// </summary>
    public class ASN1Parser
    {
        /// <summary>
        /// Убираем двойные кавычки
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static String unescape(String s)
        {
            s = s.Replace('\u0007', '"');
            if (s.Length > 2)
            {
                // Drops the first and last characters when the value starts with a quote and is
                // longer than two characters. A value of exactly "" stays as it is.
                if (s[0] == '"')
                {
                    s = s.Substring(1, s.Length - 2);
                }
            }
            return s;
        }
        /// <summary>
        /// Превращает строку типа E=..., CN=..., O="...", L=...,... в массив
        /// </summary>
        /// <param name="rawinfo"></param>
        /// <returns></returns>
        public static Dictionary<string, string> parse(string rawinfo)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Doubled quotes are hidden first so they do not toggle inQuotes below. For example,
            // O="A ""B""" keeps its real quotes balanced and ends as A "B".
            rawinfo = rawinfo.Replace("\"\"", "\u0007");
            bool inQuotes = false;

            StringBuilder rawinfo1 = new StringBuilder(rawinfo);
            for (int x = 0; x < rawinfo1.Length; x++)
            {
                char ch = rawinfo1[x];
                // Only commas outside quotes become tabs, so splitting on tabs keeps O="A, B" in
                // one part. Tabs already in the input also act as separators.
                if (ch == '"') inQuotes = !inQuotes;
                else
                    if (!inQuotes && ch == ',') rawinfo1[x] = '\t';
            }

            rawinfo = rawinfo1.ToString();


            string[] parts = rawinfo.Split(new char[] { '\t' });


            foreach (string p in parts)
            {

                int idx = p.IndexOf('=');
                // Parts with no '=', with '=' in first place, or with nothing after '=' are
                // dropped.
                if (idx <= 0) continue;
                if (idx == p.Length - 1) continue;

                string key = p.Substring(0, idx).Trim();
                string value = unescape(p.Substring(idx + 1)).Trim();

                // When a key repeats, such as two OU entries, only the first one is kept.
                if (!result.ContainsKey(key)) result.Add(key, value);

            }

            return result;

        }
        /// <summary>
        /// Возвращает имя пользователя
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string getName(Dictionary<string, string> info)
        {
            string result = "";
            String sn, g;
            // SN with G wins over SURNAME with GIVENNAME, and CN is the fallback. If CN is also
            // missing, TryGetValue leaves result null.
            if (info.ContainsKey("SN") && info.ContainsKey("G"))
            {
                info.TryGetValue("SN", out sn);

                if(!info.TryGetValue("G", out g)) g = "";
                result = ( sn + " " + g).Trim();

            }
            else
                if (info.ContainsKey("SURNAME") && info.ContainsKey("GIVENNAME"))
                {
                    info.TryGetValue("SURNAME", out sn);
                    if(!info.TryGetValue("GIVENNAME", out g)) g="";
                    result = (sn + " " + g).Trim();
                }
                else info.TryGetValue("CN", out result);


            return result;

        }
        /// <summary>
        /// Название компании, на которую выдан сертификат
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string getCompany(Dictionary<string, string> info)
        {
            string result = "";
            // Here and in the getters below, a missing key makes TryGetValue set result to null,
            // so the "" start value is overwritten either way.
            info.TryGetValue("O", out result);

            return result;
        }

        public static string getPosition(Dictionary<string, string> info)
        {
            string result = "";
            info.TryGetValue("OU", out result);
            return result;
        }

        public static string getEmail(Dictionary<string, string> info)
        {
            string result = "";
            info.TryGetValue("E", out result);

            return result;
        }

        public static string getTitle(Dictionary<string, string> info)
        {
            string result = "";
            info.TryGetValue("T", out result);
            return result;
        }
    }
}
