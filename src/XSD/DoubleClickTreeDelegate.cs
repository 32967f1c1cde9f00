/*
 * Delegate type with no parameters and no return value.
 */
namespace CommonLib.XSD
{
    public delegate void DoubleClickTreeDelegate();
}
