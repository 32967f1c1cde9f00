/*
 * Searches the uninstall entries under HKLM for programs whose DisplayName matches a mask, either
 * as a case-insensitive substring or as a case-insensitive exact match. Every search goes through
 * findOne, which lists the subkeys of one uninstall branch and hands them to findInstalledToken.
 * That method reads each subkey's DisplayName, builds an InstallProgItem for each match, calls the
 * overridable processNode hook, and passes the item to a callback whose result decides whether
 * scanning goes on. The searching constructors keep the first match in DisplayName and
 * DisplayVersion, while findList collects every match from both the native and the Wow6432Node
 * branches.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonLib.util
{
    public class RegistryProgInfo
    {
        public const string UNINSTALL_KEY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string UNINSTALL_WOW = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string DISPLAY_NAME = "DisplayName";
        /// <summary>
        /// Branch being scanned; findOne sets it before findInstalledToken builds full subkey paths
        /// from it.
        /// </summary>
        private string uninstKeyPath;
        /// <summary>
        /// Overwritten on every match, so after findList it holds the last item found across both
        /// branches.
        /// </summary>
        private InstallProgItem progItem;

        string displayName, displayVersion;
        public string DisplayName { get => displayName; set => displayName = value; }
        public string DisplayVersion { get => displayVersion; set => displayVersion = value; }

        public override string ToString()
        {
            return DisplayName + ", " + DisplayVersion;
        }

        void log(string s)
        {
            // Messages are written only while logEnabled is true, which is the default.
            if (logEnabled) RennefenLogger.info(s);
        }

        public RegistryProgInfo(string dispNameMask, string unin, bool logEnabled, bool extLog = false) :this(dispNameMask,unin, logEnabled, 1, extLog)
        {
        }

        bool logEnabled = true;
        protected bool stdLogging = true;
        /// <summary>
        /// True selects substring matching and false selects exact matching of the lower-cased
        /// display name.
        /// </summary>
        bool like = true;
        public RegistryProgInfo(string dispNameMask, string unin, bool logEnabled, int lk, bool extLog = false)
        {
            this.logEnabled = logEnabled;
            // Any lk other than 1 selects exact matching.
            like = lk == 1;

            // Must run before the logging below, because it sets stdLogging through the virtual
            // getStdLogging; a subclass override therefore runs before the subclass constructor
            // body.
            init();
            if (stdLogging)
            {
                string s = "ищем по вхождению в дисплейном имени: ";
                if (!like) s = "ищем по точному соответствию в дисплейном имени: ";

                log(s + dispNameMask);
            }
            // Searches only the given branch; processFoundDisplay returns false, so scanning stops
            // at the first match.
            findOne(dispNameMask,unin, processFoundDisplay, extLog);
            if (stdLogging) log("закончен поиск по " + dispNameMask);
        }

        public RegistryProgInfo(string dispNameMask)
        {
            init();
            // Searches the native branch, then the Wow6432Node branch, with logging on and the
            // node list not logged.
            findByDisplayMask(dispNameMask);            
        }

        public RegistryProgInfo()
        {
            init();
        }

        private void init()
        {
            stdLogging = getStdLogging();
        }

        /// <summary>
        /// Subclasses can return false to silence the start, end and found messages; node lists and
        /// caught exceptions are still logged while logEnabled is true.
        /// </summary>
        protected virtual bool getStdLogging()
        {
            return true;
        }

        /// <summary>
        /// возвращает список инсталлированных программ, включая неполные, требует просмотра всей ветки реестра
        /// </summary>
        /// <param name="disp"></param>
        /// <returns></returns>
        public List<InstallProgItem> findList(string[] disp)
        {
            // Per-mask results are concatenated in mask order, so an entry matching two masks
            // appears twice.
            List<InstallProgItem> list = new List<InstallProgItem>();

            foreach (string d in disp)
            {
                List<InstallProgItem> di = findList(d);
                list.AddRange(di);
            }

            return list;


        }

        /// <summary>
        /// возвращает список инсталлированных программ, включая неполные, требует просмотра всей ветки реестра
        /// </summary>
        /// <param name="disp"></param>
        /// <returns></returns>
        public List<InstallProgItem> findList(string disp)
        {

            List<InstallProgItem> list = new List<InstallProgItem>();

            // The callback always returns true, so no match stops the scan and every match is
            // collected; the current like setting decides how masks match.
            Func<InstallProgItem, bool> func = ipi => { list.Add(ipi); return true; };
            // The native branch is scanned before the Wow6432Node branch.
            findOne(disp, UNINSTALL_KEY_PATH, func);
            findOne(disp, UNINSTALL_WOW, ipi => { list.Add(ipi); return true; });

            return list;


        }

        public void findByDisplayMask(string displMask)
        {         
            madSearch(displMask, UNINSTALL_KEY_PATH, UNINSTALL_WOW, true, false);
        }

        public RegistryProgInfo(string dispNameMask, string unin, string unin_alt, bool logEnabled, bool extLog = false)
        {
            // This constructor does not call init, so stdLogging keeps its initial true and
            // getStdLogging is not consulted.
            madSearch(dispNameMask, unin, unin_alt, logEnabled, extLog);
        }

        private void madSearch(string dispNameMask, string unin, string unin_alt, bool logEnabled, bool extLog = false)
        {
            this.logEnabled = logEnabled;
            findOne(dispNameMask, unin, processFoundDisplay, extLog);
            // The alternate branch is searched only when the first one set no DisplayName; only
            // processFoundDisplay sets it.
            if (DisplayName == null)
                findOne(dispNameMask, unin_alt, processFoundDisplay, extLog);

            if (stdLogging) log("закончен поиск по " + dispNameMask);
        }

        private void findOne(string dispNameMask, string unin, Func<InstallProgItem, bool> func1, bool extLog = false)
        {
            if (stdLogging) log(string.Format("ищем по вхождению в дисплейном имени: {0} в ветке {1}", dispNameMask, unin));

            // The mask is lower-cased here and each display name is lower-cased in
            // findInstalledToken, so case is ignored in both matching modes.
            dispNameMask = dispNameMask.ToLower();

            string[] sarr = RegUtil.getSubkeysList(Registry.LocalMachine, unin);
            // A branch key that does not exist ends the search silently.
            if (sarr == null) return;

            if (extLog)
            {
                log("список узлов:");
                log(string.Join(Environment.NewLine, sarr));
            }

            uninstKeyPath = unin;

            findInstalledToken(sarr, dispNameMask, extLog, func1);

            // The found/not-found message reads DisplayName, which only processFoundDisplay sets.
            if (stdLogging) log(!string.IsNullOrWhiteSpace(DisplayName) ? "Найдено" : "Не найдено");
        }


        /// <summary>
        /// Copies name and version, then returns false so the scan stops at this first match.
        /// </summary>
        private bool processFoundDisplay(InstallProgItem aa)
        {
            DisplayName = aa.DisplayName;
            DisplayVersion = aa.DisplayVersion;
            return false;
        }



        /// <summary>
        /// Hook called for each match with the full HKLM-relative subkey path, before the callback;
        /// it does nothing here.
        /// </summary>
        protected virtual void processNode(string nodeName)
        {

        }

        public InstallProgItem ProgItem
        {
            get
            {
                return progItem;
            }
        }

        /// <summary>
        /// находит первый вхождение учета в заданном наборе узлов
        /// </summary>
        /// <param name="sarr"></param>
        /// <param name="dispNameMask"></param>
        /// <param name="extLog"></param>
        /// <param name="func">возвращает флаг продолжения обработки</param>
        private void findInstalledToken(string[] sarr, string dispNameMask, bool extLog, Func<InstallProgItem, bool> func)
        {
            foreach (String s in sarr)
            {
                try
                {
                    string nn = uninstKeyPath + "\\" + s;
                    // Only HKLM is read, so every branch passed to findOne must be a path under
                    // HKLM.
                    object disp_val = RegUtil.getHKLMvalue(nn, DISPLAY_NAME);

                    if (extLog)
                    {
                        log(s + "...");
                    }

                    // Subkeys without a DisplayName value are skipped.
                    if (disp_val != null)
                    {

                        string disp_lower = disp_val.ToString().ToLower();

                        bool goingOn;
                        // For example, the mask tool matches the display name My Tool Suite when
                        // like is true, but not when exact matching is selected.
                        if (like) goingOn = disp_lower.Contains(dispNameMask);
                        else goingOn = disp_lower.Equals(dispNameMask);

                        if (goingOn)
                        {
                            progItem = new InstallProgItem(disp_val, nn);

                            processNode(nn);

                            bool goNext = func.Invoke(progItem);
                            if (!goNext) return;
                        }
                    }


                }
                catch (Exception ex)
                {
                    log(ex.ToString());
                }
            }

        }



    }
}
