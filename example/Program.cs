/*
 * Validates an XML file against an XSD, then checks each XML attribute against the facets of its
 * schema node. The paths come from the two arguments, or default to sample files beside the
 * executable. XMLValidator reports the schema-error count and text. Parser.getMap gives a
 * dictionary keyed by node path, and walk builds the same kind of path for every attribute so it
 * can look each one up.
 */
using System;
using System.IO;
using System.Xml;
using CommonLib.util;
using CommonLib.XSD;

namespace Example
{
    /// <summary>
    /// Проверяет XML по XSD, затем каждый атрибут XML по фасетам своего узла схемы.
    /// Запуск: Example.exe [схема.xsd данные.xml]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // With fewer than two arguments, even with one, both paths fall back to sample.xsd and
            // sample.xml.
            string xsd = args.Length > 1 ? args[0] : Path.Combine(dir, "sample.xsd");
            string xml = args.Length > 1 ? args[1] : Path.Combine(dir, "sample.xml");

            XMLValidator v = new XMLValidator(xml, xsd);
            v.Validate();
            Console.WriteLine("Проверка по схеме, ошибок: " + v.CountErrors);
            Console.WriteLine(v.getErrorText());

            Parser p = new Parser(xsd);
            var map = p.getMap();
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            Console.WriteLine("Проверка фасетов:");
            // The root element's name starts every path.
            walk(doc.DocumentElement, doc.DocumentElement.Name, map);
            return 0;
        }

        static void walk(XmlElement el, string path, System.Collections.Generic.Dictionary<string, XsdNodeInfo> map)
        {
            foreach (XmlAttribute a in el.Attributes)
            {
                // Keys join element names with a backslash and mark the attribute with @. For
                // example, <a><b id="1"/></a> gives a\b\@id. Attributes whose key is not in the
                // map are skipped.
                string key = path + "\\@" + a.Name;
                if (!map.ContainsKey(key)) continue;
                string res = map[key].checkViaFacets(a.Value);
                // A null result from checkViaFacets is printed as верно. Any other string is
                // printed as the message.
                Console.WriteLine("{0} = \"{1}\": {2}", key, a.Value, res ?? "верно");
            }
            // Only element children are walked, so text and comment nodes are ignored.
            foreach (XmlNode n in el.ChildNodes)
                if (n is XmlElement)
                    walk((XmlElement)n, path + "\\" + n.Name, map);
        }
    }
}
