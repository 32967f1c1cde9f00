using System.Collections.Generic;
using System.Xml;

namespace CommonLib.tordalor
{
    /// <summary>
    /// Одно правило из globalstyles/rules: &lt;rules selector="S"&gt;&lt;media .../&gt;&lt;rule prop="value" .../&gt;&lt;/rules&gt;.
    /// Свойства CSS - атрибуты дочернего узла rule.
    /// </summary>
    public class Rule1
    {
        readonly string selector;
        readonly List<string> props = new List<string>();

        public Rule1(XmlNode rulesNode)
        {
            selector = XmlUtils.ReadAttr(rulesNode, "selector", "");
            XmlNode rule = rulesNode.SelectSingleNode("rule");
            if (rule != null)
                foreach (XmlAttribute a in rule.Attributes)
                    props.Add(a.Name + ":" + a.Value + ";");
        }

        /// <summary>
        /// Правило как текст CSS: "S {prop:value;...}"
        /// </summary>
        public string getPropsWithName()
        {
            return selector + " {" + string.Join("", props.ToArray()) + "}";
        }

        public override string ToString()
        {
            return selector;
        }
    }
}
