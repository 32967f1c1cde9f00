/*
 * One grid row: a top position Min, a Height that starts at DEF_HEIGHT, and a ToString that shows
 * Min.
 */
using System.Collections.Generic;

namespace CommonLib.components.excel
{
    public class ERow
    {
        public const int DEF_HEIGHT = 20;
        int _min;
        int _height;
        List<ECEll> list = new List<ECEll>();
        public ERow()
        {
            Height = DEF_HEIGHT;
        }

        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Example: a row with Min 40 prints "min: 40".
        /// </summary>
        public override string ToString()
        {
            return "min: " + Min.ToString();
        }
    }
}
