/*
 * Delegate type taking one string named b64string and returning nothing.
 */
namespace CommonLib.components
{
    public delegate void ControlsUpdaterDelegate(string b64string);
}
