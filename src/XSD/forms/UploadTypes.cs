/*
 * Four-valued enumeration with None as its default zero value.
 */
using System;

namespace CommonLib.XSD.forms
{
    public enum UploadTypes {None, Attribute, Element, Simple}
}
