/*
 * Delegate type taking a string and returning a bool result.
 */
namespace CommonLib.forms
{
    public delegate bool HandlerCheckString(string s);
}
