/*
 * An empty cell type with no fields or behavior.
 */
namespace CommonLib.components.excel
{
    public class ECEll
    {
        
        public ECEll()
        {
            
        }
    }
}
