/*
 * Loads an XML file and keeps lists of its Page and Style elements. getSubItems returns the
 * distinct child element names of one node and also adds them to subTotal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonLib.mnx
{
    class Class1
    {
    }

    public class MnxParser
    {
        private System.Xml.XmlDocument doc;

        public System.Xml.XmlNodeList pages;
        protected System.Xml.XmlNodeList styles;
        public List<String> subTotal=new List<string>();

        public MnxParser(string mnxFilename)
        {
            doc = new System.Xml.XmlDocument();
            doc.Load(mnxFilename);
            // These lists from GetElementsByTagName are live views of the loaded document.
            this.pages = doc.GetElementsByTagName("Page");
            this.styles = doc.GetElementsByTagName("Style");
        }

        protected List<String> getSubItems(System.Xml.XmlNode n)
        {
            List<String> res=new List<string>();
            foreach (System.Xml.XmlNode n2 in n.ChildNodes)
            {
                if (!res.Contains(n2.Name))
                    res.Add(n2.Name);
                // subTotal gathers names across every call, in first-seen order, with no
                // duplicates, and nothing here clears it.
                if (!this.subTotal.Contains(n2.Name))
                    this.subTotal.Add(n2.Name);
            }
            return res;
        }

    }
}
