/*
 * Checks that a string is not made only of whitespace, returning an error message, or null when
 * the string passes.
 */
using System;
using System.Xml.XPath;
using System.Xml.Schema;

namespace CommonLib.XSD
{
    public class XmlSchemaFacetНепустаяСтрока:XmlSchemaFacet
    {
        public static String check(String s)
        {
            // An empty string passes, while "  " trims to length zero and fails.
            if (s.Length > 0 && s.Trim().Length == 0) return "Значение не должно состоять из одних пробелов";
            return null;
        }
    }
}
