/*
 * Contract mapping one object to another through getVal.
 */
namespace CommonLib.util.eval
{
    public interface IFunc
    {
        object getVal(object o);
    }
}
