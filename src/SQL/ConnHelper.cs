/*
 * Splits a semicolon-separated connection string into trimmed segments and stores the value of the
 * Data Source entry in DataSource. The key is matched without regard to case.
 */
using System;
using System.Linq;

namespace CommonLib.SQL
{
    public class ConnHelper
    {
        string[] sarr;
        public ConnHelper(string s)
        {
            sarr = s.Split(';');
            for (int a = 0; a < sarr.Length; a++)
            {
                sarr[a] = sarr[a].Trim();
                // This is a substring match on the uppercased segment, so any segment containing
                // the key text counts. If several segments match, the last one wins.
                if (sarr[a].ToUpper().Contains("Data Source".ToUpper()))
                {
                    DataSource = getVal(sarr[a]);
                }
            }
        }
        private string dataSource;
        public string DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }
        private string getVal(string s)
        {
            // A segment with no '=' yields null. Otherwise the result is the trimmed text between
            // the first and second '='.
            string[] a = s.Split('=');
            if (a.Length < 2)
                return null;
            else
                return a[1].Trim(); ;
        }
    }
}
