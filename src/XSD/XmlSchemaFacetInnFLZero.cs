/*
 * Empty XmlSchemaFacet subclass that adds no members or behaviour of its own.
 */
using System.Xml.XPath;
using System.Xml.Schema;

namespace CommonLib.XSD
{
    public class XmlSchemaFacetInnFLZero : XmlSchemaFacet
    {
    }
}
