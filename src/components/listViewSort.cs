/*
 * A details-view ListView that sorts by the clicked column. A click on the sorted column flips
 * between ascending and descending, and a click on another column starts ascending. Each time, a
 * new ListViewItemComparer is built from the column, the order and the column-type map, which
 * setSpecialColumns fills so chosen columns compare as int, long or date instead of text.
 * setPicture then puts an arrow character on the sorted header and strips it from the others.
 * SortAtStart applies an initial column and order the same way without a click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using CommonLib;

namespace CommonLib.components
{
    public class ListViewSort:ListView
    {
        #region private Data

        private ImageList imageList;
        /// <summary>
        /// Indexes of the three images in imageList, matching the order the constructor adds them:
        /// up, down, empty.
        /// </summary>
        private const int ARROW_UP = 0;
        private const int ARROW_DOWN = 1;
        private const int ARROW_EMPTY = 2;
        /// <summary>
        /// Special comparing for columns
        /// key - номер колонки
        /// value - может быть int or long or date
        /// </summary>
        private Dictionary<int,string> map = new Dictionary<int,string>();
        //Private data storage
        private int sortColumn = -1;
        /// <summary>
        /// The first character marks ascending and the second descending; setArrow appends them to
        /// header text and trims them off again.
        /// </summary>
        private char[] carr = { (char)8593,(char)8595};

        private enum Arrows
        {
            Up, Down, None
        }

        #endregion

        #region public functions

        public ListViewSort():base()
        {
            FullRowSelect = true;
            View = View.Details;
            HideSelection = false;
            GridLines = true;

            // Hooks the click handler and builds the 12x12 image list only outside design mode;
            // black pixels in the images count as transparent.
            if (!DesignMode)
            {
                ColumnClick += ListViewSort_ColumnClick;
                imageList = new ImageList();
                imageList.ImageSize = new Size(12, 12); //für Icons 15,15 anstatt 12,12
                imageList.Images.Add(Properties.Resources.up);
                imageList.Images.Add(Properties.Resources.down);
                imageList.Images.Add(Properties.Resources.empty);
                imageList.TransparentColor = Color.Black;
                SmallImageList = imageList;
            }
        }
        /// <summary>
        /// Special comparing for columns
        /// key - номер колонки
        /// value - может быть int or long or date
        /// format: 5=int,10=long,11=date
        /// </summary>
        public void setSpecialColumns(string s)
        {
            // A new dictionary replaces the old one, so a sorter that already exists keeps the
            // previous map until the next click or SortAtStart.
            map =  new Dictionary<int, string>();
            if(!String.IsNullOrWhiteSpace(s))
            {
                string[] arr = s.Split(new char[]{','});
                foreach (string item in arr)
                {
                    string str = item.Trim();
                    string[] val = str.Split(new char[] { '=' });
                    // Example: "5=int, 10=Long" gives {5: "int", 10: "long"}. A missing '=' throws
                    // IndexOutOfRangeException, a non-numeric key FormatException and a repeated
                    // key ArgumentException; null or blank input leaves the map empty.
                    map.Add(Int32.Parse(val[0].Trim()), val[1].Trim().ToLower());
                }
            }
        }

        public void SortAtStart(int col, SortOrder ord)
        {
            Sorting = ord;
            ListViewItemSorter = new ListViewItemComparer(col, Sorting,map);
            // Storing the column lets the next click on it toggle the order instead of resetting
            // to ascending.
            sortColumn = col;
            setPicture(col);
        }

        #endregion

        #region public classes

        public class ListViewItemComparer : System.Collections.IComparer
        {
            private int col;
            private SortOrder order;
            //used by ListViewItemComparer.Compare(object, object)
            private Dictionary<int, string> map;
            private Dictionary<int, string> Map
            {
                get { return map; }
                set { map = value; }
            }
            /// <summary>
            /// Without a map every column compares as text; this constructor starts at column 0,
            /// ascending.
            /// </summary>
            public ListViewItemComparer()
            {
                col = 0;
                order = SortOrder.Ascending;
            }
            public ListViewItemComparer(int column, SortOrder order,Dictionary<int,string> map)
            {
                Map = map;
                col = column;
                this.order = order;
            }
            /// <summary>
            /// Example for a column mapped to "int": texts "9" and "10" compare as 9 &lt; 10 and
            /// give -1, so "9" sorts first, while a plain string comparison would put "10" first.
            /// In descending order the result becomes 1.
            /// </summary>
            public int Compare(object x, object y)
            {
                try
                {
                    int returnVal = -1;
                    string type  = null;
                    if (Map !=null && Map.ContainsKey(col))
                    {
                        type = Map[col];
                    }
                    if (type != null)
                    {
                        if (type == "int")
                        {
                            int a = Int32.Parse(((ListViewItem)x).SubItems[col].Text);
                            int b = Int32.Parse(((ListViewItem)y).SubItems[col].Text);
                            returnVal = a.CompareTo(b);
                        }
                        else if (type == "long")
                        {
                            long a = Int64.Parse(((ListViewItem)x).SubItems[col].Text);
                            long b = Int64.Parse(((ListViewItem)y).SubItems[col].Text);
                            returnVal = a.CompareTo(b);
                        }
                        else if (type == "date")
                        {
                            DateTime a = DateTime.Parse(((ListViewItem)x).SubItems[col].Text);
                            DateTime b = DateTime.Parse(((ListViewItem)y).SubItems[col].Text);
                            returnVal = DateTime.Compare(a,b);
                        }
                        else
                        {
                            // An unknown type name makes every pair equal, and this return skips
                            // the descending inversion.
                            return 0;//не сортяться тупо
                        }
                    }else
                        returnVal = string.Compare(((ListViewItem)x).SubItems[col].Text,
                                                   ((ListViewItem)y).SubItems[col].Text);
                    //Determine whether the sort order is ascending or descending.
                    if (order == SortOrder.Descending)
                        //Invert the value returned by String.Compare.
                        returnVal *= -1;
                    return returnVal;
                }
                catch (Exception)
                {
                    // Any failure, such as unparsable text, a missing subitem or an argument that
                    // is not a ListViewItem, makes the pair count as equal instead of stopping the
                    // sort.
                    return 0;
                }
            }
        }

        public char[] getArrowsArray()
        {
            // Returns the field itself, so a caller's changes also change the characters setArrow
            // adds and strips.
            return carr;
        }
        #endregion

        #region private functions

        private void setArrow(ColumnHeader ch, Arrows ar)
        {
            // Both arrow characters are trimmed first so repeated calls don't stack arrows;
            // Arrows.None then leaves the plain text.
            string s = ch.Text.Trim(carr);
            if (ar == Arrows.Up)
            {
                s += carr[0];
            }else if (ar == Arrows.Down)
            {
                s += carr[1];
            }
            ch.Text = s;
        }
        private void setPicture(int colNum)
        {
            int i;

            //Поставить кринги у колонки где клик
            for (i = 0; i < Columns.Count; i++)
            {
                // Only the clicked column gets an arrow, chosen from Sorting; SortOrder.None gives
                // none, and every other column is cleared.
                if (i == colNum)
                {
                    if (Sorting == SortOrder.Ascending)
                    {
                        setArrow(Columns[i], Arrows.Up);
                    }
                    else if (Sorting == SortOrder.Descending)
                    {
                        setArrow(Columns[i], Arrows.Down);
                    }
                    else
                    {
                        setArrow(Columns[i], Arrows.None);
                    }
                }
                else
                {
                    setArrow(Columns[i], Arrows.None);
                }
            }
        }

        #endregion

        #region Event Handler

        private void ListViewSort_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            //обработчик клика по колонке - сорт по колонке и установка массивчика может для заголовка
            try
            {
            
            //Determine if clicked column is already the column that is being sorted.
            if (e.Column == sortColumn)
            {
                //Toggle the sort order of the current column
                if (Sorting == SortOrder.Ascending) Sorting = SortOrder.Descending;
                else Sorting = SortOrder.Ascending;
            }
            else
            {
                //New column selected so initialize the sortColumn and Set the sort order to ascending by default
                sortColumn = e.Column;
                Sorting = SortOrder.Ascending;
            }

            //Call the sort method to manually sort.
            ListViewItemSorter = new ListViewItemComparer(e.Column, Sorting,map);
            // The comparer built above copied Sorting when it was created, and setPicture reads
            // Sorting now, so both rely on the order being updated first.
            setPicture(e.Column);
            //Clear and re-sort data
            BeginUpdate();
            // BeginUpdate and EndUpdate hold off repainting while Sort reorders the items.
            Sort();
            EndUpdate();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


    }
}
