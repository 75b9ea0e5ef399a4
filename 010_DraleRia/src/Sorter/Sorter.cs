/*
 * A base IComparer that holds a SortBy key and a ListSortDirection for subclasses such as
 * SorSuchtmittel, which override Compare and read both settings. The base Compare returns 0 for
 * every pair.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DAL;

namespace DraleRia.Sorter
{
    public class Sorter : System.Collections.IComparer
    {
        /// <summary>
        /// Ascending unless it is set through the constructor or the property.
        /// </summary>
        private ListSortDirection direction = ListSortDirection.Ascending;
        private string sortBy;

        public Sorter() { }
        public Sorter(string sortby, ListSortDirection direction)
        {
            sortBy = sortby;
            this.direction = direction;
        }

        public virtual ListSortDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        public virtual string SortBy
        {
            get { return sortBy; }
            set { sortBy = value; }
        }

        /// <summary>
        /// Subclasses override this; the base version treats all items as equal.
        /// </summary>
        public virtual int Compare(object x, object y)
        {
            return 0;
        }
    }
}
