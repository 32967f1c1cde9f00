/*
 * Nine-valued enumeration numbered from zero, so Schema is 0 and Facet is 8.
 */
using System;

namespace CommonLib.XSD
{
    public enum TreeViewImages
    {
        Schema,
        Element,
        SimpleType,
        ComplexType,
        Annotation,
        Documentation,
        AppInfo,
        Attribute,
        Facet
    }
}
