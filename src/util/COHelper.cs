/*
 * Finds the settings file and reads a database connection string from it. By default the path is
 * config/settings.xml under the application's startup folder. Reading the file also stores the
 * ProductInfo name in the static productName field. When several DataBase elements exist, the user
 * picks one in FormSelectConnStr. The connection string is returned with the sql flag set, or null
 * on cancel.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using CommonLib.SQL;

namespace CommonLib.util
{
    public static class COHelper
    {
        public static string getSettingsFilename()
        {
            return getSettingsFilename(Application.StartupPath);
        }

        public static string getSettingsFilename(string dir)
        {
            // The path is always config/settings.xml under the given directory.
            string settings = Path.Combine(dir, "config", "settings.xml");
            return settings;
        }

        public static string getPureDbName(string connStr)
        {
            var all = connStr.Split(';');
            for (int i = 0; i < all.Length; i++) {
                // Takes the first part containing Data Source in any case and returns the text
                // after the first '='; null if there is none.
                if (all[i].ToUpper().Contains("DATA SOURCE")) {
                    var av0 = all[i].Split("=".ToCharArray());
                    var dbname = av0[1].Trim();
                    return dbname;
                    }
                }
            // Returns null when no part mentions Data Source.
            return null;
        }

        public static string getConnString(out bool sql)
        {
            return getConnString(null, out sql);
        }

        public static string getConnString(string dir, out bool sql)
        {
            string settings;
            // A null dir means the application's startup folder.
            if (dir == null) settings = getSettingsFilename();
            else settings = getSettingsFilename(dir);
            return getConnString(out sql, settings);
        }

        /// <summary>
        /// This is shared static state set as a side effect of reading the config. It keeps its
        /// previous value when the file has no ProductInfo name.
        /// </summary>
        public static string productName = null;

        private static XmlNode getNodeDb(XmlNodeList dbList)
        {
            FormSelectConnStr f = new FormSelectConnStr(dbList);
            // Any result other than OK returns null, and getConnString passes that null on to its
            // caller.
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                return f.CurrNode;
            }
            else return null;
        }

        public static string getConnString(out bool sql, string conf)
        {
            // sql starts as false, so a cancelled selection returns null with sql false.
            sql = false;
            if (!File.Exists(conf)) {
                throw new Exception("Файл не найден: " + conf);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(conf);
            
            XmlNode nodeProd = (doc.DocumentElement.SelectSingleNode("ProductInfo/@name"));
            if (nodeProd != null) { 
                productName = (nodeProd as XmlAttribute).Value;   
            }
            

            XmlNodeList lst = doc.DocumentElement.SelectNodes("DataBase");
            if (lst.Count == 0) throw new Exception("В конфигурационном файле не найдено ни одного тега DataBase");
            XmlNode nd;
            if (lst.Count > 1) {
                nd = getNodeDb(lst);
                // Returns null when the user cancels the dialog.
                if (nd == null) return null;
            } else nd = lst[0];

            var cs = nd.Attributes["ConnectionString"].Value;
            var atr = nd.Attributes["DBProvider"];
            // DBProvider is optional. When it is absent, the Initial Catalog check below is the
            // only way to set sql. A string with only Data Source leaves sql false.
            if (atr != null && atr.Value == "SQL") {
                sql = true;
            }
            if (!sql && cs.Contains("Initial Catalog")) {
                sql = true;
            }

            return cs;
        }
    }
}
