/*
 * Delegate type taking an int minimum plus long maximum and value.
 */
namespace CommonLib.components
{
    public delegate void ProgressBarDelegate(int min, long max, long value);
}
