/*
 * Reads two tax codes from an underscore-separated file name: the third field, and the fourth up
 * to its first dot.
 */
using System;
using System.Windows.Forms;

namespace CommonLib.util
{
    public class RENVOLINFileNameParser {
        public string Taxcode1 {
            get; set;
        }

        public string Taxcode2 {
            get; set;
        }




        public RENVOLINFileNameParser(string filename) {
            parse(filename);
        }

        private void parse(string filename) {
            string[] arr = filename.Split(new char[]{'_'});
            // YYYYMMDD_NS2DIRRESULT_TAXCODE1_TAXCODE2[_XXX].xxx
            Taxcode1 = arr[2];
            // For example, "A_B_111_222.xml" yields "111" and "222"; a name with fewer than four
            // fields throws IndexOutOfRangeException.
            Taxcode2 = arr[3].Split('.')[0];
        }
    }
}
