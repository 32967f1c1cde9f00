/*
 * Holds a text and an upload type. GetType maps a tree node's Tag to UploadTypes, checking
 * attribute, element and simple type in that order. Anything else, including a null Tag or a
 * complex type, gives None.
 */
using System.Xml.Schema;

namespace CommonLib.XSD
{
    public class SingleNode
    {
        public string Text { get; set; }
        public CommonLib.XSD.forms.UploadTypes type { get; set; }

        public static CommonLib.XSD.forms.UploadTypes GetType(System.Windows.Forms.TreeNode node)
        {
            XmlSchemaObject schemaObject = node.Tag as XmlSchemaObject;
            XmlSchemaAttribute att = schemaObject as XmlSchemaAttribute;
            XmlSchemaElement sel = schemaObject as XmlSchemaElement;
            XmlSchemaSimpleType sim = schemaObject as XmlSchemaSimpleType;
            forms.UploadTypes utype=forms.UploadTypes.None;
            if (att != null) utype = forms.UploadTypes.Attribute;
            else if (sel!=null) utype = forms.UploadTypes.Element;
            else if (sim != null) utype = forms.UploadTypes.Simple;
            return utype;
        }
    }
}
