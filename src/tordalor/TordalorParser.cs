/*
 * Wraps an XML document whose root holds a globalstyles element with rules children. Load reads a
 * file, remembers its path for the parameterless Save, and records how many direct children the
 * root has and what they are named. addRule appends a new rules entry under globalstyles and
 * writes the file back at once. getRules wraps each globalstyles/rules node in a Rule1, and
 * getCssSet turns each of those into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CommonLib.tordalor
{
    public class TordalorParser : XmlDocument
    {
        /// <summary>
        /// Path from the last Load; Save writes back to it, so Save needs a Load first.
        /// </summary>
        string fn;

        public override void Load(string filename)
        {
            base.Load(filename);
            fn = filename;

            // The count is stored as text, not as a number.
            TagsCount = DocumentElement.ChildNodes.Count.ToString();

            // Cleared so that a second Load does not keep the child names of the previous file.
            root.Clear();
            foreach (XmlNode xm in DocumentElement.ChildNodes)
            {
                 root.Add(xm.Name);
            }            
        }
        
        /// <summary>
        /// добавляет в свод узел "rules"
        /// </summary>
        /// <param name="selectorName"></param>
        public void addRule(string selectorName)
        {

            const string MEDIA_MEDIA = "<media><media value=\"all\"/></media>";

            // Builds rules with a selector attribute, a media block with value all, and an empty
            // rule child, in that order.
            XmlNode stylesheet = CreateElement("rules");
            XmlUtils.SetAttr(stylesheet, "selector", selectorName, true);
            XmlNode media = XmlUtils.getNodeFromText(this,MEDIA_MEDIA);
            stylesheet.AppendChild(media);

            XmlNode rule = CreateElement("rule");
            stylesheet.AppendChild(rule);


            // Requires a globalstyles child of the root; without one SelectSingleNode returns null
            // and the AppendChild below throws.
            XmlNode globalstyles = DocumentElement.SelectSingleNode("globalstyles");
            globalstyles.AppendChild(stylesheet);

            // Each added rule is persisted to the loaded file straight away.
            Save();

        }

        public void Save()
        {
            Save(fn);
        }
        

        public List<string> getCssSet()
        {
            List<string> ls = new List<string>();

            // Passing false keeps document order instead of sorting.
            List<Rule1> rules = getRules(false);
            foreach (Rule1 r in rules)
            {
                string s1 = r.getPropsWithName();
                ls.Add(s1);
            }

            
            return ls;


        }

        public List<Rule1> getRules(bool isSort = true)
        {
            const string SEL = "globalstyles/rules";
            XmlNodeList nodeList = DocumentElement.SelectNodes(SEL);
            List<Rule1> ls = new List<Rule1>();

            foreach(XmlNode xn in nodeList)
            {
                Rule1 r = new Rule1(xn);
                ls.Add(r);
            }

            // Sorts by each Rule1's ToString text.
            if(isSort) ls.Sort((x, y) => { return x.ToString().CompareTo(y.ToString()); });
            return ls;
        
        }


        List<string> root = new List<string>();

        public string getRootNodes()
        {
            // Names are joined with CRLF; the result is an empty string before any Load or when
            // the root has no children.
            return string.Join("\r\n", root.ToArray());
        }

        string tagsCount;
        public string TagsCount { get => tagsCount; set => tagsCount = value; }
    }
}
