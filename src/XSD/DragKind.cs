/*
 * Four-valued enumeration; None, the first member, is its default zero value.
 */
namespace CommonLib.XSD
{
    public enum DragKind { None, Hor, Ver, Diag }
}
