/*
 * Two-valued enumeration; SQLCompact, the first member, is its default zero value.
 */
namespace CommonLib.util
{
    public enum MyDBType { SQLCompact,  SQL}
}
