/*
 * Builds one HTML file in code page 1251 from a main file and further files. Glue copies the main
 * file up to its "</body>". For each further file it then streams out every paragraph from "<p" to
 * "</p>", one per line, and finally closes body and html. During extraction, ParHandler is raised
 * once per paragraph with its text and a progress pair. Paragraph tags are spotted through a
 * four-character sliding window kept by insertCharToEndOfArray and compared in lowercase.
 */
using System;
using System.Text;
using System.IO;

namespace CommonLib.util
{
    /// <summary>
    /// cur and max are counted in units of divider characters, with cur capped at max.
    /// </summary>
    public delegate void ParDelegate(string text, int cur, int max);
    public class ParReader
    {
        public event ParDelegate ParHandler = null;
        private string resFilename;
        private string filename;

        private Encoding enc2write = Encoding.GetEncoding(1251);

        public ParReader(string mainSourceFile, string resultFile) {
            filename = mainSourceFile;
            resFilename = resultFile;
        }
     
        /// <summary>
        /// The first zero slot takes ch; once all four are filled, the contents shift left by one
        /// and ch goes last. After the first shift, ca1 and ca2 are the same array, and Array.Copy
        /// handles that overlap. The result is lowercased; for example, after reading "a&lt;/P&gt;"
        /// it is "&lt;/p&gt;".
        /// </summary>
        private string insertCharToEndOfArray(char ch, ref char[] ca1, ref char[] ca2) {
            int getCharPos = -1;
            for (int i = 0; i < ca1.Length; i++) {
                if (ca1[i] == 0) {
                    ca1[i] = ch;
                    getCharPos = i;
                    break;
                }

            }
            // или перепись массива
            if (getCharPos == -1) {
                Array.Copy(ca1, 1, ca2, 0, ca1.Length - 1);
                ca1 = ca2;
                ca1[ca1.Length - 1] = ch;
            }
            string s = new String(ca1);
            return s.ToLower();
        }
        private void writeUntilBodyEnds(string fn, StreamWriter sw) {
            #region find body
            StreamReader sr1 = new StreamReader(fn, enc2write);
            string str1 = "";
            bool find = false;
            while (sr1.Peek() > -1) {
                char ch = (char)sr1.Read();
                str1 += ch;
                // Output is flushed at each ">", so the buffer only ever holds the text since the
                // last tag end. When it ends with "</body>" (any case), only the part before that
                // tag is written.
                if (str1.EndsWith(">")) {
                    if (str1.ToLower().EndsWith("</body>"))
                    {
                        str1 = str1.Substring(0, str1.Length - ("</body>".Length));
                        sw.Write(str1);
                        find = true;
                        break;
                    } else {
                        // вывод в файл 
                        sw.Write(str1);
                        str1 = "";
                    }
                }
            }
            sr1.Close();
            if (!find) {
                // Reaching the end of the file without "</body>" throws; anything already written
                // stays in the writer.
                throw new Exception(String.Format("Файл {0} кончился, а тег {1} не был найден!", fn, "</body>"));
            }
            #endregion
        }


        /// <summary>
        /// Progress unit: one step per ten characters.
        /// </summary>
        private const int divider = 10;

        public void Glue(params string[] arr) {
            // The result file is overwritten. The main file comes first, then the paragraphs of
            // each argument file in argument order.
            using (StreamWriter sw = new StreamWriter(resFilename, false, enc2write))
            {
                writeUntilBodyEnds(filename, sw);
                for (int i=0;i<arr.Length;i++) {
                    extractParagraphs(arr[i], sw);
                }

                sw.Write("</body></html>");
                sw.Flush();
                sw.Close();
            }
        }

        private void extractParagraphs(string filename1, StreamWriter sw) {
            var fi = new FileInfo(filename1);
            // итоговый показатель - показать, что закончили 'разбор'
            var count = ((int)fi.Length) / divider;

            

            char[] ca1 = new char[4];
            char[] ca2 = new char[ca1.Length];


            using (var sr = new StreamReader(filename1, enc2write)) {
                Int32 l = 0, sum = 0;
                StringBuilder sb = null;
                while (sr.Peek() > -1) {                    
                    char ch = (char)sr.Read();
                    string s1 = insertCharToEndOfArray(ch, ref ca1, ref ca2);
                    // The character is appended before the checks, so the ">" of "</p>" ends up in
                    // the paragraph. A new opening tag starts a fresh builder holding that tag's
                    // text, discarding any paragraph not yet closed.
                    if (sb != null)
                        sb.Append(ch);
                    // "<p" must be followed by a space, line break, tab or ">", so tags such as
                    // "<pre" are not taken as paragraphs.
                    if (s1.EndsWith("<p ") || s1.EndsWith("<p\r") || s1.EndsWith("<p\n") || s1.EndsWith("<p\t")) {
                        sb = new StringBuilder("<p ");
                    }
                    if (s1.EndsWith("<p>")) {
                        sb = new StringBuilder("<p>");
                    }

                    // A "</p>" seen before any opening tag closes nothing and is skipped.
                    if (s1 == "</p>" && sb != null) {
                        // For example, a 250-character paragraph adds 25; the sum is clamped so it
                        // never passes the file's total.
                        sum += sb.Length / divider;
                        if (sum >= count)
                            sum = count;

                        if (ParHandler != null)
                            ParHandler(sb.ToString(), sum, count);

                        string s2 = sb.ToString();
                        // '</p>'
                        sw.WriteLine(s2);
                        sb = null;
                    }
                    l++;
                }

            }
        }
    }
}
