/*
 * A non-generic IComparer that stores a sort key and a ListSortDirection, both settable by
 * constructor or property, but never reads them: Compare returns 0, so every pair of items counts
 * as equal.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DAL;

namespace DraleRia.Sorter
{
    public class CopyOfSorter : System.Collections.IComparer
    {
        private ListSortDirection direction = ListSortDirection.Ascending;
        private string sortBy;

        /// <summary>
        /// With this constructor, SortBy stays null and Direction keeps its ascending default.
        /// </summary>
        public CopyOfSorter() { }
        public CopyOfSorter(string sortby, ListSortDirection direction)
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
        /// Returns 0 for any pair, including nulls.
        /// </summary>
        public virtual int Compare(object x, object y)
        {
            return 0;
        }
    }
}
