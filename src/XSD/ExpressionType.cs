/*
 * Three-valued enumeration whose first member, Textbox, is its default zero value.
 */
namespace CommonLib.XSD
{
    public enum ExpressionType { Textbox, Label, MultiLine }
}
