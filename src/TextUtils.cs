/*
 * Static helpers for Russian month names, list-view row text, opening a file in an external
 * editor, trimming arrays, character codes, digit checks and a date stamp for folder names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using System.Diagnostics;

namespace CommonLib
{
    public class TextUtils
    {
        public static List<string> getMonthesNames()
        {
            string[] months = { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль",
                              "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };
            List<string> l = new List<string>(months);
            return l;
        }
        public static string[] LVI2Array(ListViewItem lvi)
        {
            List<string> al = new List<string>();

            // Index 0 is the item's own text, followed by the text of each subitem in order.
            for (int j = 0; j < lvi.SubItems.Count; j++)
                al.Add(lvi.SubItems[j].Text);

            return al.ToArray();
        }
        ///<summary>открывает файл в notepad++, если он установлен</summary>
        public static void openInNotepad(string fname)
        {
            string s = @"C:\Program Files\Notepad++\notepad++.exe";
            string s1 = @"c:\Program Files (x86)\Notepad++\notepad++.exe";

            // The first path is tried, then the second. If neither exists, the user is told and
            // nothing is started, and the message names only the second path.
            if (!System.IO.File.Exists(s))
            {
                s = s1;
                if (!System.IO.File.Exists(s))
                {
                    Dialog.Tell("Файл не найден: " + s, false);
                    return;
                }

            }
            // The file name is wrapped in quotes so that paths containing spaces arrive as one
            // argument.
            System.Diagnostics.Process pr = new Process
            {
                StartInfo =
                {
                    FileName=s,
                    Arguments="\"" + fname + "\""
                }
            };
            pr.Start();
        }
        /// <summary>
        /// Trims in place and returns the same array, so the caller's array changes too.
        /// </summary>
        public static string[] trimAnyStringInArray(string[] sarr)
        {
            for (int a = 0; a < sarr.Length; a++)
                sarr[a] = sarr[a].Trim();
            return sarr;
        }
        public static int[] getCharCodesFromString(string s)
        {
            List<int> l = new List<int>();
            for (int i = 0; i < s.Length; i++)
            {
                l.Add(s[i]);
            }
            return l.ToArray();
        }
        /// <summary>
        /// An empty string returns true because no character fails the check. char.IsDigit also
        /// accepts non-ASCII Unicode digits.
        /// </summary>
        public static bool IsDigitString(string bc)
        {
            char[] parr = bc.ToCharArray();
            for (int i = 0; i < parr.Length; i++)
                if (char.IsDigit(parr[i]) == false)
                    return false;
            return true;
        }
        public static string getDateForFolderName()
        {
            // Uses local time in yyyyMMdd form, so folder names sort by date.
            return DateTime.Now.ToString("yyyyMMdd");
        }
    }
}
