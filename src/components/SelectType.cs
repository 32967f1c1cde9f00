/*
 * Two-valued enumeration; File, the first member, is its default zero value.
 */
namespace CommonLib.components
{
    public enum SelectType { File, Folder }
}
