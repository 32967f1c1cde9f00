/*
 * Static helpers for a WinForms application: selecting usable certificates from Windows stores,
 * cutting tagged substrings, running an Apache FOP batch to build and open a PDF, showing text,
 * HTML or XML, MD5 hex digests, BinaryFormatter round trips, culture-tolerant double parsing, INN,
 * OGRN and OKPO checksum validation, and expanding scientific notation. The control helpers form
 * one path: getAllChildControls flattens a control tree into a static list,
 * getControlsValuesViaXml stores names, texts and check states as XML,
 * getControlsValuesViaXml_BaseB64 packs that as Base64, and setControlsValuesFromBase64xml applies
 * such a string back. Validators return null or "" for a passing value, a message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Diagnostics;

namespace CommonLib.util
{
    public class CommonUtils
    {
        #region cert helpers
        /// <summary>
        /// Returns certificates from either of two stores. The personal store goes through
        /// CryptUtils, so only certificates with a private key come back and no chain check is
        /// made. The other-users store is opened directly. Either set is then filtered to
        /// certificates whose validity period covers the current local time. Any other store name
        /// throws.
        /// </summary>
        public static List<X509Certificate2> getCertificates(StoreName storeName, StoreLocation loc1)
        {
            X509Certificate2Collection certificates;
            X509Store store = null;
            if (storeName == StoreName.My)
            {
                certificates = CryptUtils.getCertsWithPrivateKey(loc1, false);
            }
            else if (storeName == StoreName.AddressBook)
            {
                //other users
                store = new X509Store(storeName, loc1);
                // MaxAllowed opens the store with the highest access granted to the caller. The
                // store is closed at the end only for this branch, because store stays null in the
                // personal branch.
                store.Open(OpenFlags.MaxAllowed);
                certificates = store.Certificates;
            }
            else
                throw new Exception("Можно обращаться только к хранилищу Личные или Другие пользователи!");

            List<X509Certificate2> res = new List<X509Certificate2>();
            for (int i = 0; i < certificates.Count; ++i)
            {
                // A certificate is dropped when it is not yet valid (NotBefore later than now) or
                // already expired (NotAfter earlier than now).
                bool invalidDate =
                             certificates[i].NotBefore.CompareTo(DateTime.Now) > 0
                                         ||
                             certificates[i].NotAfter.CompareTo(DateTime.Now) < 0;
                if (invalidDate)
                {
                    continue;
                }

                res.Add(certificates[i]);
            }
            if (store != null)
                store.Close();
            return res;
        }

        #endregion

        /// <summary>
        /// Returns each substring that starts at startTag and runs through the next endTag, with
        /// both tags included. For s = "x&lt;f&gt;a&lt;/f&gt;y&lt;f&gt;b&lt;/f&gt;" with tags
        /// "&lt;f&gt;" and "&lt;/f&gt;", the result is "&lt;f&gt;a&lt;/f&gt;" and
        /// "&lt;f&gt;b&lt;/f&gt;". A startTag with no endTag after it ends the scan. s itself is
        /// never changed.
        /// </summary>
        public static List<string> getSpecialTags(ref string s, string startTag, string endTag)
        {
            int start = 0;      // для начала поиска файла в тексте
            int s1 = s.IndexOf(startTag, start);

            List<string> resList1 = new List<string>();
            // цикл вычленения подстрок с файлами
            while (s1 != -1)
            {
                int s2 = s.IndexOf(endTag, s1);
                if (s2 == -1)
                    break;
                // Positions are stored as "start,end" text and parsed back in the second loop.
                resList1.Add(s1 + "," + s2);
                start = s2 + endTag.Length;
                s1 = s.IndexOf(startTag, start); // начало следующего файла, если он есть, иначе -1
            }
            // добавляем к ним маркеры конца и начала
            List<string> resList2 = new List<string>();
            foreach (string item in resList1)
            {
                string[] arr = item.Split(',');
                int a = int.Parse(arr[0]);
                // b is the index just past the end tag, so the cut includes the closing tag.
                int b = endTag.Length + int.Parse(arr[1]);
                int len = b - a;
                string res = s.Substring(a, len);
                resList2.Add(res);
            }
            return resList2;
        }

        /// <summary>
        /// Chooses one of two fixed FOP install directories by comparing the machine name; the
        /// result is meant to be passed to runFoViaApache.
        /// </summary>
        public static string getFOPdir()
        {
            string fopDir;
            if (Environment.MachineName == "DEVSTATION")
                fopDir = @"d:\doc\fop-1.1\";
            else 
                fopDir = @"c:\0\fop-1.1\";
            return fopDir;
        }

        /// <summary>
        /// Writes the batch file, deletes any old PDF so that its presence afterwards shows this
        /// run produced it, and waits for the batch to finish. It then opens the PDF with its
        /// associated application. Because the batch ends with pause, WaitForExit returns only
        /// after a key is pressed or the console is closed.
        /// </summary>
        public static void runFoViaApache(string fopDir, string xslfo, string pdf_filename)
        {
            string batFilePath = createBatForApacheRun(fopDir, xslfo, pdf_filename);
            File.Delete(pdf_filename);
            Process p = Process.Start(batFilePath);
            p.WaitForExit();
            if (File.Exists(pdf_filename)) 
                Process.Start(pdf_filename);
        }

        /// <summary>
        /// Builds a two-line batch: the quoted fop.bat, input XSL-FO and output PDF paths, then
        /// pause. It is written in code page 1251 to a fixed file name inside fopDir, replacing the
        /// previous one on every call.
        /// </summary>
        public static string createBatForApacheRun(string fopDir, string xslfo, string pdf_filename)
        {
            string fopBat = Path.Combine(fopDir, "fop.bat");
            string codeText = String.Format("\"{0}\" \"{1}\" \"{2}\" \r\npause", fopBat, xslfo, pdf_filename);

            string tempPdfBat = Path.Combine(fopDir, "mybat1.bat");
            File.WriteAllText(tempPdfBat, codeText, Encoding.GetEncoding(1251));
            return tempPdfBat;
        }

        /// <summary>
        /// Inserts a space before each group of three characters counted from the right, then trims
        /// the leading space. "1234567" gives "1 234 567". "123456" gives " 123 456" before Trim
        /// and "123 456" after. Every character is counted, so a sign or decimal part is grouped
        /// too.
        /// </summary>
        public static string breakNumberByThousends(string number)
        {
            string resCs = "";
            for (int i = 0; i < number.Length; i++)
            {
                char c = number[number.Length - i - 1];
                resCs = c + resCs;
                if ((i + 1) % 3 == 0)
                    resCs = " " + resCs;
            }
            return resCs.Trim();
        }


        /// <summary>
        /// Builds a new array of fixed element names on each call, so a caller may change its copy
        /// without affecting others.
        /// </summary>
        public static string[] getNds504BooksTags()
        {
            string[] tags = { 
                         "КнигаПокуп", 
                         "КнигаПрод",
                         "КнигаПокупДЛ",
                         "КнигаПродДЛ",
                         "ЖУчВыстСчФ",
                         "ЖУчПолучСчФ",
                         "ВыстСчФ_173.5"
                        };
            return tags;
        }
        /// <summary>
        /// Shows the file in an embedded WebBrowser filling an 800x600 modal form; the call blocks
        /// until the user closes the form.
        /// </summary>
        public static void showHtmlFileViaInnerBrowser(string htmlFilename)
        {
            Form f = new Form();
            f.Text = htmlFilename;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.Size = new System.Drawing.Size(800, 600);
            WebBrowser br1 = new WebBrowser();
            br1.Dock = DockStyle.Fill;
            br1.Navigate(htmlFilename);
            f.Controls.Add(br1);
            f.ShowDialog();
        }

        /// <summary>
        /// Saves the XML in code page 1251 to a temp path with an .xml extension appended, then
        /// opens it with the application associated with .xml files.
        /// </summary>
        public static void showXmlStringViaBrowser(string xmlString)
        {
            string filenameXml = Path.GetTempFileName();
            filenameXml = filenameXml + ".xml";
            File.WriteAllText(filenameXml, xmlString, Encoding.GetEncoding(1251));
            Process.Start(filenameXml);
        }

        /// <summary>
        /// Shows s in a RichTextBox filling a modal 800x600 form; the call blocks until the form is
        /// closed.
        /// </summary>
        public static void showTextInWindow(string s, string tit = "Просмотр текста")
        {
            Form f = new Form();
            f.Text = tit;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.Size = new System.Drawing.Size(800, 600);
            RichTextBox rtb = new RichTextBox();
            rtb.Dock = DockStyle.Fill;
            rtb.Text = s;
            f.Controls.Add(rtb);
            f.ShowDialog();
        }

        /// <summary>
        /// Returns the jQuery script stored as a string resource of this library.
        /// </summary>
        public static string getJquery()
        {
            string jq = CommonLib.Properties.Resources.jquery_1_8_2_min;
            return jq;
        }

        #region md5 computing
        /// <summary>
        /// MD5 of the raw file bytes, in the same hex form as getMd5Hash(byte[]).
        /// </summary>
        public static string getMd5HashOfFile(string s)
        {
            byte[] fbytes = File.ReadAllBytes(s);
            return getMd5Hash(fbytes);
        }

        /// <summary>
        /// compute Md5
        /// </summary>
        /// <param name="s">input string</param>
        /// <returns></returns>
        public static string getMd5Hash(string s)
        {
            // The text is hashed as Windows-1251 bytes, so for non-ASCII text the digest differs
            // from one computed over UTF-8.
            byte[] bytes = Encoding.GetEncoding(1251).GetBytes(s);
            return getMd5Hash(bytes);
        
        }

        /// <summary>
        /// Formats the 16-byte digest as 32 lowercase hex characters.
        /// </summary>
        public static string getMd5Hash(byte[] input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] data = md5.ComputeHash(input);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Maps each property name, public or not, static or instance, to its current value on
        /// ctrl, read through reflection. An exception from any getter ends the whole call.
        /// </summary>
        public static Dictionary<string, object> getPropsMap(object ctrl)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            PropertyInfo[] arr = ctrl.GetType().GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            foreach(PropertyInfo pi in arr)
            {
                map.Add(pi.Name, pi.GetValue(ctrl, null));
            }
            return map;
        }




        /// <summary>
        /// Writes obj with BinaryFormatter to filename, creating or truncating the file; obj's type
        /// must be serializable. deserialize reads it back.
        /// </summary>
        public static void serialize(object obj, string filename)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                bf.Serialize(fs,obj);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Returns the same BinaryFormatter output as Base64 text, the form deserializeFromString
        /// expects. MemoryStream.ToArray still works after Close.
        /// </summary>
        public static string serialize(object obj)
        {
          BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                ms.Flush();
                ms.Close();

                string b64enc = Convert.ToBase64String(ms.ToArray());

                return b64enc;
            }
        }

       
        
        /// <summary>
        /// Same as getDoubleFromAnyCulture, except unparsable text gives null instead of an
        /// exception; unlike getDoubleOrNull there is no "nan" shortcut.
        /// </summary>
        public static double? getDoubleFromAnyCultureOrNull(string s)
        {
            string s1 = getStringWithCultureSeparator(s);
            double d;
            if (!double.TryParse(s1, out d))
                return null;
            else return d;
        }

        /// <summary>
        /// Normalises the separator, then parses with the current culture; unparsable text throws a
        /// FormatException.
        /// </summary>
        public static double getDoubleFromAnyCulture( string s)
        {
            string s1 = getStringWithCultureSeparator(s);
            double d = double.Parse(s1);
            return d;
        
        }

        /// <summary>
        /// Lets a number written with either '.' or ',' parse under the current culture. If s lacks
        /// the culture's decimal separator, every occurrence of the other one is replaced. Under a
        /// ',' culture, "3.5" becomes "3,5" and "1,5" is left unchanged.
        /// </summary>
        public static string getStringWithCultureSeparator(string s)
        {
            string ptSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            string otherSep = (ptSep == ".") ? "," : ".";

            if (!s.Contains(ptSep))
            {
                s = s.Replace(otherSep, ptSep);
            }
            return s;
        }





        /// <summary>
        /// Пытается распарсить строку как Double с учетом настроек региональных параметров (точка/запятая)
        /// </summary>
        /// <param name="s">строка, подлежащая парсингу</param>
        /// <returns>число или null</returns>
        public static double? getDoubleOrNull(string s)
        {
            // "nan" in any letter case is accepted before the separator is normalised.
            if (s.ToLower() == "nan")
                return double.NaN;

            s = getStringWithCultureSeparator(s);

            double d;
            if (double.TryParse(s, out d))
            {
                return d;
            }
            else
                return null;
        }

        /// <summary>
        /// Пытается распарсить строку как Double с учетом настроек региональных параметров (точка/запятая)
        /// </summary>
        /// <param name="s">строка, подлежащая парсингу</param>
        /// <param name="zeroInsteadException">если true, то возвращает 0 вместо исключения</param>
        /// <returns>число</returns>
        public static double getDouble(string s, bool zeroInsteadException = false)
        {
            // With zeroInsteadException set, unparsable text yields 0; otherwise the exception
            // message carries the original text.
            string s1 = s;
            double? res = getDoubleOrNull(s);
            if (res == null)
            {
                if (zeroInsteadException)
                    return 0;
                else
                    throw new Exception("Строка не подходит для преобразования в double: [" + s1 + "]");
            }
            else
            {
                return (double)res;
            }
        }


        /// <summary>
        /// Opens the file at the path the logger reports, using its associated application.
        /// </summary>
        public static void showLocalLog()
        {
            string s = RennefenLogger.getFullFileName();
            Process.Start(s);
        }

        /// <summary>
        /// Reads back an object written by serialize(obj, filename); the caller casts the result.
        /// </summary>
        public static object deserialize(string filename)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                 object obj = bf.Deserialize(fs);
                 fs.Close();
                 return obj;
            }
        }

        /// <summary>
        /// Inverse of serialize(object): the Base64 text is turned back into bytes, which
        /// BinaryFormatter then reads.
        /// </summary>
        public static object deserializeFromString(string base64string)
        {
            byte[] bytes = Convert.FromBase64String(base64string);
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                object obj = bf.Deserialize(ms);
                ms.Close();
                return obj;
            }
        }


        /// <summary>
        /// Applies a string from getControlsValuesViaXml_BaseB64 onto ctrl. The Base64 is decoded
        /// to Windows-1251 text and parsed as XML. For each elem under the root, the first
        /// attribute's name selects a control (recursive search, first match) and its value becomes
        /// that control's Text; unknown names are skipped. Returns null on success or the exception
        /// text on failure, and controls updated before a failure keep their new values.
        /// </summary>
        public static string setControlsValuesFromBase64xml(Control ctrl, string b64string)
        {
            try
            {
                string xmlStr = Encoding.GetEncoding(1251).GetString(Convert.FromBase64String(b64string));
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced in the XML are not
                // fetched.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(xmlStr);
                XmlNodeList nl1 = xdoc.DocumentElement.SelectNodes("elem");
                foreach (XmlNode _node in nl1)
                {
                    // Relies on the control-name attribute coming first, as
                    // getControlsValuesViaXml passes it ahead of type.
                    string attrName = _node.Attributes[0].Name;
                    string attrValue = _node.Attributes[0].Value;
                    Control[] foundedControls = ctrl.Controls.Find(attrName, true);
                    if (foundedControls.Length > 0)
                    {
                        foundedControls[0].Text = attrValue;
                    }

                    // Checked is applied only when the found control is a CheckBox; bool.Parse
                    // accepts the True/False text that getControlsValuesViaXml writes.
                    XmlAttribute attr1 = _node.Attributes["Checked"];
                    if (attr1 != null)
                    {
                        if (foundedControls.Length > 0 && foundedControls[0] is CheckBox)
                            (foundedControls[0] as CheckBox).Checked = bool.Parse(attr1.Value);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }





        /// <summary>
        /// Encodes the XML from getControlsValuesViaXml in code page 1251, then as Base64, giving
        /// one string that setControlsValuesFromBase64xml can restore.
        /// </summary>
        public static string getControlsValuesViaXml_BaseB64(Control ctrl)
        {
            XmlDocument xdoc = getControlsValuesViaXml(ctrl);
            string xmlString = xdoc.OuterXml;
            string base64con = Convert.ToBase64String(Encoding.GetEncoding(1251).GetBytes(xmlString));
            return base64con;
        }

        /// <summary>
        /// Short name of the control's runtime type, for example "CheckBox" from
        /// System.Windows.Forms.CheckBox.
        /// </summary>
        private static string getPureType(Control c)
        {
            string s = c.GetType().ToString();
            string[] arr = s.Split('.');
            return (arr.Length > 0) ? arr[arr.Length - 1] : "[no type]";
        }

        /// <summary>
        /// Text after the last dot, or the whole string when it contains no dot.
        /// </summary>
        public static string getLastSegment(string s)
        {
            string[] arr = s.Split('.');
            return (arr.Length > 0) ? arr[arr.Length - 1] : "[no_data]";
        }


        /// <summary>
        /// Builds an XML document with one elem per control that has both a non-blank Name and
        /// non-blank Text. Each elem holds the name and Text, the short type name, and, when the
        /// type name is exactly CheckBox, the Checked state. Controls with blank Text are not
        /// stored, so restoring leaves their current text unchanged.
        /// </summary>
        public static XmlDocument getControlsValuesViaXml(Control ctrl)
        {
            Control[] arr = getAllChildControls(ctrl);
            XmlDocument xdoc = XmlUtils.CreateEmptyDoc("MyRoot");
            foreach (Control c in arr)
            {
                string controlTypeTitle = getPureType(c);
                if (string.IsNullOrWhiteSpace(c.Name) || string.IsNullOrWhiteSpace(c.Text))
                    continue;

                XmlElement n = XmlUtils.CreateElementWithAttributes(xdoc, "elem", true, c.Name, c.Text, "type", controlTypeTitle);
                
                if (controlTypeTitle.Equals("CheckBox"))
                    XmlUtils.SetAttr(n, "Checked", (c as CheckBox).Checked.ToString(), true);

                xdoc.DocumentElement.AppendChild(n);
            }
            return xdoc;
        }

        /// <summary>
        /// Shared by getAllChildControls and getControls1. It is replaced on every
        /// getAllChildControls call, so getControls1 depends on that call having run first, and
        /// overlapping calls would share the one list.
        /// </summary>
        private static List<Control> controlsList;
        /// <summary>
        /// Trims leading and trailing white space in every TextBox found anywhere under ctrl.
        /// </summary>
        public static void TrimAllTextboxes(Control ctrl)
        {
            TextBox[] arr = getAllTextBoxes(ctrl);
            for (int i = 0; i < arr.Length; i++)
                arr[i].Text = arr[i].Text.Trim();
        }

        /// <summary>
        /// Depth-first walk. A control is added on entry, leaf children are added here, and
        /// children that hold controls are added by their own recursive call. Each control
        /// therefore appears once, with every parent listed before its children.
        /// </summary>
        private static void getControls1(Control control)
        {
            controlsList.Add(control);
            for (int i = 0; i < control.Controls.Count; i++)
            {
                // a container is added by its own call
                if (!control.Controls[i].HasChildren) controlsList.Add(control.Controls[i]);
                if (control.Controls[i].HasChildren)
                    getControls1(control.Controls[i]); 
            }
        }
        /// <summary>
        /// Returns every descendant of form, but not form itself, in depth-first order.
        /// </summary>
        public static Control[] getAllChildControls(Control form)
        {
            controlsList = new List<Control>();
            for (int i = 0; i < form.Controls.Count; i++)
            {
                getControls1(form.Controls[i]);
            }
            return controlsList.ToArray();
        }
        /// <summary>
        /// Keeps descendants that are TextBox instances, including derived types.
        /// </summary>
        public static TextBox[] getAllTextBoxes(Control form)
        {
            List<TextBox> lst = new List<TextBox>();
            Control[] arr = getAllChildControls(form);
            foreach (Control c in arr)
            {
                if (c is TextBox)
                    lst.Add(c as TextBox);
            }
            return lst.ToArray();
        }

        /// <summary>
        /// True when any command-line argument equals s exactly and case-sensitively; this includes
        /// the executable path, which GetCommandLineArgs places first.
        /// </summary>
        public static bool IsHasComandArgsParam(string s)
        {
            string[] cmdArgs = Environment.GetCommandLineArgs();
            string[] found = cmdArgs.Where(a => a == s).ToArray();
            return found.Length > 0;
        }



        #region regnums checksums
        /// <summary>
        /// INN of an individual: only 12 characters go on to the checksum. Returns "" for twelve
        /// zeros, null from inn_checksum when the digits match, and a message otherwise, so callers
        /// should treat null and "" alike as valid.
        /// </summary>
        public static string checkINN_FL(string val)
        {
            int n = val.Length;
            switch (n)
            {
                case 12:
                    {
                        if (val.Equals("000000000000"))
                            return "";
                        if (val.Equals("0000000000") || val.Equals("1111111111") || val.Equals("111111111111"))
                        {
                            return "Не должен состоять только из нулей или единиц";
                        }
                        return inn_checksum(val);
                    }
                default: return "Неверная длина реквизита";
            }
        }

        /// <summary>
        /// INN of an organisation: only 10 characters reach the zeros/ones test and inn_checksum.
        /// Results follow the same null, "" or message rule as checkINN_FL.
        /// </summary>
        public static string checkINN_UL(string val)
        {
            int n = val.Length;
            switch (n)
            {
                case 10:
                    {
                        if (val.Equals("000000000000"))
                            return "";
                        if (val.Equals("0000000000") || val.Equals("1111111111") || val.Equals("111111111111"))
                        {
                            return "Не должен состоять только из нулей или единиц";
                        }
                        return inn_checksum(val);
                    }
                default: return "Неверная длина реквизита";
            }
        }

        /// <summary>
        /// Accepts either INN length, with the same null, "" or message results as checkINN_FL.
        /// </summary>
        public static string checkINN(string val)
        {
            int n = val.Length;
            switch (n)
            {
                case 10:
                case 12:
                    {
                        if (val.Equals("000000000000"))
                            return "";
                        if (val.Equals("0000000000") || val.Equals("1111111111") || val.Equals("111111111111"))
                        {
                            return "Не должен состоять только из нулей или единиц";
                        }
                        return inn_checksum(val);
                    }
                default: return "Неверная длина реквизита";
            }
        }

        /// <summary>
        /// Checks INN control digits. For 10 digits, the first nine are weighted with weights10 and
        /// summed, then taken mod 11 and mod 10; the result must equal the tenth digit. For
        /// "1234567894": 2+8+30+12+25+54+28+48+72 = 279, and 279 mod 11 = 4, which matches. For 12
        /// digits, the eleventh digit is checked over ten digits with weights11 and the twelfth
        /// over eleven digits with weights12. Any other length returns null. A non-digit makes
        /// int.Parse throw, giving the catch message.
        /// </summary>
        private static string inn_checksum(string val)
        {
            byte[] weights10 = { 2, 4, 10, 3, 5, 9, 4, 6, 8 };
            byte[] weights11 = { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 };
            byte[] weights12 = { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 };
            try
            {
                int bin;
                int buf;
                int usum;
                int control1;
                switch (val.Length)
                {
                    case 10:
                        {
                            buf = 0;
                            for (int i = 0; i < 9; i++)
                            {
                                bin = int.Parse(val.Substring(i, 1));
                                buf = buf + bin * weights10[i];
                            }
                            // A remainder of 10 becomes control digit 0.
                            buf %= 11;
                            buf %= (10);
                            control1 = int.Parse(val.Substring(9, 1));
                            if (control1 != buf)
                            {
                                return "Ошибка в контрольном разряде";
                            }
                            break;
                        }
                    case 12:
                        buf = 0;
                        for (int i = 0; i < 10; i++)
                        {
                            bin = int.Parse(val.Substring(i, 1));
                            buf = buf + bin * weights11[i];
                        }
                        buf %= 11;
                        buf %= (10);
                        usum = 0;
                        // The second sum also covers the eleventh digit, which is the first
                        // control digit.
                        for (int i = 0; i < 11; i++)
                        {
                            bin = int.Parse(val.Substring(i, 1));
                            usum = usum + bin * weights12[i];
                        }
                        usum %= 11;
                        usum %= (10);
                        control1 = int.Parse(val.Substring(10, 1));
                        int control2 = int.Parse(val.Substring(11, 1));
                        if (control1 != buf || control2 != usum)
                        {
                            return "Ошибка в контрольном разряде";
                        }
                        break;
                }
                return null;
            }
            catch (Exception)
            {
                return "Ошибка в ИНН, невозможно вычислить контрольный разряд";
            }
        }

        /// <summary>
        /// OGRN check. The number made of every digit except the last is taken mod 11 for lengths
        /// under 15 and mod 13 otherwise, then reduced mod 10 if above 9; it must equal the last
        /// digit. For "1234567890127", 123456789012 mod 11 = 7, which matches. Length is not
        /// checked. Non-digits, values too long for long, or an empty string throw inside the try
        /// and give the catch message. Returns null when valid.
        /// </summary>
        public static string checkOGRN(string val)
        {
            int n = val.Length;
            if (val.Equals("0000000000000") || val.Equals("000000000000000") || val.Equals("1111111111111") || val.Equals("111111111111111"))
            {
                    return "Не должен состоять только из нулей или единиц";
            }
            try
            {
                long oValueFirst = long.Parse(val.Substring(0, n - 1));
                long oValueLast = long.Parse(val.Substring(n - 1));
                long checksum = oValueFirst % (n < 15 ? 11 : 13);
                if (checksum > 9)
                {
                    checksum %= 10;
                }
                if (checksum != oValueLast)
                    return "Ошибка в контрольном разряде";
            }
            catch (Exception)
            {
                return "Ошибка вычисления контрольного разряда";
            }
            return null;
        }



        public static bool isDigitString(string s)
        {
            return TextUtils.IsDigitString(s);
        }

        /// <summary>
        /// Returns "" when the full check passes. Otherwise, only for 10 characters, it returns the
        /// result of checking the first 8 as an 8-digit OKPO; in every other case the original
        /// error is returned.
        /// </summary>
        public static string checkOKPOLessStrict(string okpo)
        {
            string retVal = checkOKPO(okpo);
            if (string.IsNullOrEmpty(retVal))
                return "";

            if (okpo.Length != 10)
                return retVal;

            return checkOKPO(okpo.Substring(0, 8));
        }

        /// <summary>
        /// Returns "" when every character is an ASCII digit, otherwise a message with the 1-based
        /// position of the first other character.
        /// </summary>
        private static string checkNum(string val)
        {
            int n = val.Length;
            char[] chars = val.ToCharArray();
            for (int i = 0; i < n; i++)
            {
                if (chars[i] > '9' || chars[i] < '0')
                    return "Ошибка в разряде " + (i + 1);
            }
            return "";
        }

        /// <summary>
        /// OKPO check for 8, 10 or 14 ASCII digits. A 14-digit value is checked on its first 8
        /// digits only. Returns null when valid, a message otherwise.
        /// </summary>
        public static string checkOKPO(string okpo)
        {

            int n = okpo.Length;
            if (n != 8 && n != 10 && n != 14)
                return String.Format("Неверная длина:{0}. Ожидалось 8, 10 или 14 знаков", n);

            string numRes = checkNum(okpo);
            if (!string.IsNullOrEmpty(numRes))
                return numRes;

            // if length==14, then shorten string 
            if (n == 14)
            {
                okpo = okpo.Substring(0, 8);
                n = 8;
            }

            if (n > 10) return "";

            // define checksum


            char[] okpoLess = okpo.Substring(0, n - 1).ToCharArray();
            // Weights run 1, 2, 3... over every digit except the last, wrapping from 10 back to 1.
            // For "12345678": 1+4+9+16+25+36+49 = 140, and 140 mod 11 = 8, which equals the last
            // digit, so it passes.
            int offset = 1;
            int sum = 0;
            int last = int.Parse("" + okpo[n - 1]);

            foreach (char c in okpoLess)
            {
                sum += offset * int.Parse("" + c);
                offset++;
                if (offset > 10) offset = 1;
            }
            sum = sum % 11;
            // A remainder of 10 triggers a second pass with weights starting at 3 (3 through 10,
            // then 1); if that pass also gives 10, the control digit is 0.
            if (sum == 10)
            {
                offset = 3;
                sum = 0;
                foreach (char c in okpoLess)
                {
                    sum += offset * int.Parse("" + c);
                    offset++;
                    if (offset > 10) offset = 1;
                }
            }

            sum = sum % 11;
            if (sum == 10) sum = 0;

            if (sum != last)
                return "Ошибка в контрольном разряде";

            return null;
        }
        #endregion


        /// <summary>
        /// Метод возвращает текстовое представление числа, избегая научной записи.
        /// Например, запись 1,43E-05 будет преобразована в 0,0000143
        /// </summary>
        /// <param name="input">Число</param>
        /// <returns>Строковое представление числа без научной записи</returns>
        public static string ToLongString(double input)
        {
            // Formats with the current culture; only the exponent form, which contains E, needs
            // rewriting.
            string strOrig = input.ToString().ToUpper();

            if (!strOrig.Contains("E")) return strOrig;

            bool negativeFlag = false;
            if (strOrig[0] == '-')
            {
                strOrig = strOrig.Remove(0, 1);
                negativeFlag = true;
            }

            // Taken from the current culture so it matches the separator ToString produced above.
            string decSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            char decSeparatorChar = decSeparator.ToCharArray()[0];
            string[] figures = strOrig.Split(new char[] { 'E' });
            string[] fractions = figures[0].Split(decSeparatorChar);

            // если нет дробной части числа
            if (fractions.Length == 1) fractions = new string[] { figures[0], "0" };

            int order = int.Parse(figures[1]);

            // digits is the mantissa with the separator removed, and moving the separator by the
            // exponent gives the plain form. For 1.43E-05 under a ',' culture: fractions are "1"
            // and "43", order is -5, and GetZeros(-5+1) yields four zeros, so the result is
            // "0,0000143". For 1.5E+20: "15" is followed by GetZeros(20-1), nineteen zeros.
            string digits = fractions[0] + fractions[1];
            string res;
            if (order > 0)
            {
                // Порядок положительный
                res = digits + GetZeros(order - fractions[1].Length);
            }
            else
            {
                // Порядок отрицательный
                res = "0" + decSeparatorChar + GetZeros(order + fractions[0].Length) + digits;
                res = res.TrimEnd('0');                 // лучше так, вдруг в числители больше одной цифры?
            }
            if (negativeFlag) res = "-" + res;

            return res;
        }

        /// <summary>
        /// Возвращает строку, состоящую из требуемого количества нулей
        /// </summary>
        /// <param name="zeroCount">количество нулей</param>
        /// <returns>Строка с нулями</returns>
        private static string GetZeros(int zeroCount)
        {
            // A negative count is turned positive; the negative-exponent branch of ToLongString
            // passes such counts.
            if (zeroCount < 0)
                zeroCount = Math.Abs(zeroCount);

            StringBuilder result = new StringBuilder();

            for (int i = 0; i < zeroCount; i++)
                result.Append("0");

            return result.ToString();
        }

        /// <summary>
        /// True when "dev" is one of the command-line arguments, matched exactly.
        /// </summary>
        public static bool getIsDevMode()
        {
            string[] cmdArgs = Environment.GetCommandLineArgs();
            List<string> found = cmdArgs.Where(s => s == "dev").ToList();
            return found.Count>0;
        }


        /// <summary>
        /// Opens fn for reading while letting other processes keep it open for reading and writing,
        /// so a file still being written elsewhere can be read. The caller owns the returned stream
        /// and must dispose it.
        /// </summary>
        public static FileStream getStreamOfFile(string fn)
        {
            FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return fs;
        }







    }
}
