/*
 * Declares an empty subclass of XmlSchemaFacet that adds no members.
 */
namespace CommonLib.XSD
{
    using System.Xml.Schema;

    public class XmlSchemaFacetInn : XmlSchemaFacet
    {
    }
}
