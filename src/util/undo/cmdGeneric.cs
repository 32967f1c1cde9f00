/*
 * Command base with an empty run, an empty undo and a null name; subclasses override the parts
 * they need.
 */
namespace CommonLib.util.undo
{
    public class cmdGeneric : ICommand
    {
        public virtual void run()
        {
        }

        public virtual void undo()
        {
        }

        public virtual string name
        {
            get { return null; }
        }
    }
}
