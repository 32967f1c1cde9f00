/*
 * Describes one installed program found under a registry key in HKLM. The constructor keeps the
 * display name and loads a name-to-object map for the key through RegUtil, exposed as
 * MapAllObjects. It then reads DisplayVersion and InstallLocation. When no install location is
 * set, it derives one from the folder of the DisplayIcon value, dropping a trailing "bin" folder.
 * ToString shows "name (version)".
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;

namespace CommonLib.util
{
    public class InstallProgItem
    {
        public const string DISPLAY_VERSION = "DisplayVersion";
        public const string DISPLAY_ICON = "DisplayIcon";
        public const string INSTALL_LOCATION = "InstallLocation";

        private string localKey;
        public Dictionary<string, Object> MapAllObjects {
            get {
                return map1;
            }
        }
        private Dictionary<string, Object> map1;
        public string DisplayName {
            get; set;
        }
        public string DisplayVersion {
            get; set;
        }
        public string InstallPath {
            get; set;
        }
        public InstallProgItem(object disp, string localKey1)
        {
            localKey = localKey1;
            // disp must not be null, since ToString is called on it.
            DisplayName = disp.ToString();

            #region разбор полей
            map1 = RegUtil.getSubkeysObjects(Registry.LocalMachine, localKey1);

            DisplayVersion = getValueByaNodeName(localKey1, DISPLAY_VERSION);
            InstallPath = getValueByaNodeName(localKey1, INSTALL_LOCATION);

            if (string.IsNullOrWhiteSpace(InstallPath)) {
                string s1 = getValueByaNodeName(localKey1, DISPLAY_ICON);
                // If DisplayIcon is absent, s1 is null; GetDirectoryName then returns null and
                // Directory.Exists is false, so InstallPath stays empty.
                string path1 = Path.GetDirectoryName(s1);
                if (Directory.Exists(path1)) {
                    string[] arr = path1.Split(new char[] {Path.DirectorySeparatorChar});
                    var lst = new List<String>(arr);
                    // The comparison ignores case; for example, "C:\Prog\App\bin\app.exe" gives
                    // the directory "C:\Prog\App\bin" and then "C:\Prog\App".
                    if (lst[lst.Count - 1].ToLower() == "bin") {
                        // remove "\bin" from path
                        lst.RemoveAt(lst.Count - 1);
                        InstallPath = String.Join(Path.DirectorySeparatorChar.ToString(), lst.ToArray());
                    } else
                        InstallPath = path1;
                }
            }
            #endregion
        }

        public string getLOcalKey() {
            // Returns the text "NULL" rather than a null reference when no key was given.
            return localKey == null ? "NULL" : localKey;
        }


        private string getValueByaNodeName(string localKey, string s)
        {
            Object o2 = RegUtil.getHKLMvalue(localKey, s);
            if (o2 != null) {
                // Any value type is turned into text through its ToString, so a numeric value
                // comes back as its decimal digits.
                return String.Format("{0}", o2);
            } else
                return null;
        }
        public override string ToString()
        {
            return String.Format("{0} ({1})", DisplayName, DisplayVersion);
        }

    }
}
