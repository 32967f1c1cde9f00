/*
 * Five-valued enumeration; None, the first member, is its default zero value.
 */
using System;

namespace CommonLib.XSD.forms
{
    public enum CustomNodeType { None, Element, Attribute, Parent, Child }
}
