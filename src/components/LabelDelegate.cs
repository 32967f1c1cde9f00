/*
 * Delegate type taking one string and returning nothing.
 */
namespace CommonLib.components
{
    public delegate void LabelDelegate(string s);
}
