/*
 * Reads one sch:pattern node into a text summary. The summary holds its name and the first rule's
 * context. For each assert in that rule it adds the test expression, plus the code, path and
 * value-of-select attributes of the assert's usch:error child. A node not named exactly
 * "sch:pattern" returns early, leaving Good false and the fields unset. cry throws when a query
 * finds more than one rule or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace CommonLib.XSD
{
    public class SchematronInfo
    {
        readonly StringBuilder sb = new StringBuilder();
        private const string PATT = "sch:pattern";
        readonly List<string> listTest;
        readonly XmlNode n;
        private readonly string name;
        public bool Good { get; set; }
        /// <summary>
        /// Name is the prefixed name, so a pattern written with another prefix is rejected even in
        /// the schematron namespace; the queries below bind sch and usch through mgr.
        /// </summary>
        public SchematronInfo(XmlNode n1)
        {
            XmlNamespaceManager mgr = new XmlNamespaceManager(n1.OwnerDocument.NameTable);
            mgr.AddNamespace("sch","http://purl.oclc.org/dsdl/schematron");
            mgr.AddNamespace("usch","http://www.unisoftware.ru/schematron-extensions");
            if (n1.Name != PATT)
            {
                return;
            }

            n = n1;
            name = n1.Attributes["name"].Value;
            XmlNodeList rules = n.SelectNodes("sch:rule",mgr); cry(rules, "sch:rule");
            sb.AppendLine("rule context: "+rules[0].Attributes["context"].Value);
            //sch:assert
            XmlNodeList asserts = rules[0].SelectNodes("sch:assert", mgr);
            listTest = new List<string>();
            foreach (XmlNode nt in asserts)
            {
                string test = nt.Attributes["test"].Value;
                listTest.Add(test);
                sb.AppendLine("assert test: " + test);
                XmlNodeList errors = nt.SelectNodes("usch:error", mgr); 
                cry(errors, "usch:error");
                sb.AppendLine("error code: " + errors[0].Attributes["code"].Value);
                sb.AppendLine("error path: " + errors[0].Attributes["path"].Value);
                sb.AppendLine("error value-of-select: " + errors[0].Attributes["value-of-select"].Value);
            }
            sb.AppendLine("===========");

            // Good is set only after every read above has completed.
            Good = true;
        }

        public List<string> getTestsList()
        {
            return listTest;
        }

        /// <summary>
        /// Zero or one match passes; more throws, with the count in the message.
        /// </summary>
        private void cry(XmlNodeList rules,string nm)
        {
            if (rules.Count > 1) throw new Exception("элементов "+nm +"вместо одного: "+rules.Count);
        }
        private void goThru(XmlNode nn)
        {
            addAttribs(nn);
            foreach (XmlNode nt in nn.ChildNodes)
            {
                goThru(nt);
            }
        }

        /// <summary>
        /// Attributes is null for non-element nodes such as text, so those log only their name.
        /// </summary>
        private void addAttribs(XmlNode nLoc)
        {
            try
            {
                sb.AppendLine("узел: " + nLoc.Name);
            if (nLoc.Attributes == null) return;

            sb.AppendLine("атрибутов: " + nLoc.Attributes.Count);
            foreach (XmlAttribute xa in nLoc.Attributes)
            {
                sb.AppendFormat("{0}={1}\r\n", xa.Name, xa.Value);
            }
            sb.AppendLine("---");
            }
            catch (Exception)
            {
                sb.AppendLine("атрибутов: " + nLoc.Attributes.Count);
                throw;
            }
        }
        public override string ToString()
        {
            return name +"\r\n"+sb.ToString();
        }

        public string Name
        {
            get { return name; }
        }
    }
}
