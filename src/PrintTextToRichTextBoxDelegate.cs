/*
 * Delegate type taking one string and returning nothing.
 */
namespace CommonLib
{
    public delegate void PrintTextToRichTextBoxDelegate(string str);
}
