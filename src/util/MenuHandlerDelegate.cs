/*
 * Delegate type taking one string and returning nothing.
 */
namespace CommonLib.util
{
    public delegate void MenuHandlerDelegate(string s);
}
