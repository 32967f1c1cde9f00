/*
 * Contract for items drawn onto a Graphics at given coordinates.
 */
using System.Drawing;

namespace CommonLib.util.html
{
    public interface IPageItem
    {        
        void Draw(Graphics g, int x, int y);       
    }
}
