/*
 * Declares an empty internal class with no members in this namespace.
 */
namespace CommonLib.tordalor
{
    class Class1
    {
    }
}
