/*
 * Contract for a named action that can be run and then undone.
 */
namespace CommonLib.util.undo
{
    public interface ICommand
    {
        void run();
        void undo();
        string name { get; }
    }
}
