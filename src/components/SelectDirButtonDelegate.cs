/*
 * Delegate type with no parameters and no return value.
 */
namespace CommonLib.components
{
    public delegate void SelectDirButtonDelegate();    
}
