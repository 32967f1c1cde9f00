/*
 * Static helpers for reading the Windows registry. They read one value under a subkey path of HKLM
 * or HKCU, read all values of a subkey into a dictionary, or list the names of a subkey's
 * children. Each returns null when the subkey path does not open, instead of throwing.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace CommonLib.util
{
    public class RegUtil
    {

        public static object getHKLMvalue(string nodeName, string valueNAme)
        {

            return getValue(Registry.LocalMachine, nodeName, valueNAme);

        }

        public static object getHKCUvalue(string nodeName, string valueNAme)
        {
            return getValue(Registry.CurrentUser, nodeName, valueNAme);

        }

        public static Dictionary<string, object> getSubkeysObjects(RegistryKey src, string nodeName)
        {
            RegistryKey ruk = src.OpenSubKey(nodeName);
            // A missing subkey gives null rather than an empty map.
            if (ruk == null) return null;

            string[] values = ruk.GetValueNames();
            Dictionary<string, object> map = new Dictionary<string, object>();
            foreach (string s in values)
            {
                object o = ruk.GetValue(s);
                // Keeps the first value should a name repeat.
                if (!map.ContainsKey(s))
                    map.Add(s, o);
            }
            ruk.Close();
            return map;
        }

        public static string[] getSubkeysList(RegistryKey src, string nodeName)
        {
            // The using block disposes the key even on the early null return.
            using (RegistryKey rk = src.OpenSubKey(nodeName))
            {

                if (rk == null) return null;

                string[] as1 = rk.GetSubKeyNames();

                return as1;
            }
        }

        private static object getValue(RegistryKey source, string nodeName, string valueNAme)
        {
            RegistryKey ruk=null;
            try
            {
                ruk = source.OpenSubKey(nodeName);
                if (ruk == null) return null;
                // GetValue returns null for an absent value name, so callers get null both for a
                // missing key and for a missing value.
                object o = ruk.GetValue(valueNAme);
                ruk.Close();
                return o;

            }
            finally
            {
                if (ruk != null) ruk.Dispose();
            }
        }
      
    }
}
