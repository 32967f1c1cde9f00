/*
 * Delegate type taking one string and returning nothing.
 */
namespace CommonLib.network
{
    public delegate void TypeDelegate(string s);
}
