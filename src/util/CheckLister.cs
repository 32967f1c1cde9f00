/*
 * Updates an XML checklist with the MD5 hash, time and size of real files. The constructor loads
 * the document and records any load error in sbErrors instead of throwing. process matches each
 * given path to a child element of the root by its name attribute, writes these values into its
 * attributes, and saves the document back to the same file. Errors returns the messages gathered
 * by both steps.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;


namespace CommonLib.util
{
    public class CheckLister
    {
        private XmlDocument doc;
        private StringBuilder sbErrors;

        private string filename;

        /// <summary>
        /// Конструктор
        /// </summary>
        public CheckLister(string checkListFileName)
        {
            sbErrors = new StringBuilder();
            filename = checkListFileName;
            try {
                RennefenLogger.info("загружаем чеклист " + filename);
                doc = new XmlDocument();
                doc.Load(checkListFileName);
                RennefenLogger.info("успешно");
            }
            catch (Exception ec) {
                sbErrors.AppendLine(ec.Message);
                RennefenLogger.error(ec.ToString());
            }
        }

        /// <summary>
        /// Returns one message per line.
        /// </summary>
        public string Errors { get { return sbErrors.ToString(); } }

        /// <summary>
        /// Обработка файлов, запись статистики в чек-лист
        /// </summary>
        public void process(string[] sarr)
        {
            process(sarr, null);
        }

        /// <summary>
        /// Обработка файлов, запись статистики в чек-лист
        /// </summary>
        /// <param name="ver">версия ПО</param>
        public void process(string[] sarr, string ver)
        {
            // The Version attribute is only overwritten; it is not created when missing.
            if (ver != null && doc.DocumentElement.Attributes["Version"] != null) {
                doc.DocumentElement.Attributes["Version"].Value = ver;
            }
            for (int i = 0; i < sarr.Length; i++) {
                try {
                    string fl = sarr[i];
                    // The hash is uppercased so that stored values have one consistent form.
                    string md5 = CommonUtils.getMd5HashOfFile(fl).ToUpper();
                    FileInfo fInfo = new FileInfo(fl);
                    // Only the lowercased file name is compared. The name attribute may hold a
                    // relative path, so Bin\App.dll matches an element named lib/app.dll.
                    fl = Path.GetFileName(fl).ToLower();
                    bool bFoundInCheckList = false;
                    foreach (XmlNode nd in doc.DocumentElement.SelectNodes("*")) {
                        //пробуем ссылку на файл проверить на точное соответствие + нижний регистр
                        string name = nd.Attributes["name"].Value.ToLower();
                        if (name == fl || name.EndsWith("/" + fl) || name.EndsWith("\\" + fl)) {
                            nd.Attributes["MD5"].Value = md5;
                            nd.Attributes["Date"].Value = DateTime.Now.ToString();
                            nd.Attributes["Size"].Value = fInfo.Length.ToString();
                            // The root Date changes only when at least one file matches an
                            // element.
                            doc.DocumentElement.Attributes["Date"].Value = DateTime.Now.ToString();
                            bFoundInCheckList = true;
                            // Only the first matching element is updated.
                            break;
                        }
                    }
                }
                catch (Exception ec) {
                    // A failing file is recorded and the loop moves on. A file that matches no
                    // element adds no message.
                    sbErrors.AppendLine(ec.Message);
                }
            }
            // The document is saved even when some files failed, which also keeps a changed
            // Version.
            doc.Save(filename);
        }
    }

}
