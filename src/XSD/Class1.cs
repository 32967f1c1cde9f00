/*
 * Declares an empty internal class whose only member is a parameterless constructor.
 */
using System.Xml.Serialization;
using CommonLib;
using CommonLib.util;

namespace CommonLib.XSD
{
    class Class1
    {
        public Class1()
        {
        }
    }
}
