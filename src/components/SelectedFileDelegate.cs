/*
 * Delegate type with no parameters and no return value.
 */
using System.Windows;

namespace CommonLib.components
{
    public delegate void SelectedFileDelegate();
}
