/*
 * Two-valued enumeration; all, the first member, is its default zero value.
 */
namespace CommonLib.util
{
    public enum PropHelperType { all, wpf }
}
