/*
 * Delegate type taking one bool and returning nothing.
 */
namespace CommonLib.components
{
    public delegate void EnablityDelegate(bool enable);
}
