/*
 * Provides the sort, group and filter logic behind TCollectionView, plus a natural ordering for
 * strings. FilterGroupSortBase implements IComparer, IGrouper and IFilter with permissive
 * defaults, and GetFGS picks a concrete sorter by element type. FilterGroupSortBase<T> seals the
 * object-based entry points, casts items to T and dispatches to abstract typed methods, while
 * groups are ordered by CompareGroup. Reflection helpers let subclasses sort and group by property
 * name, with strings compared through NaturalComparer. ObjectGroupHolder carries the key of one
 * grouping level and uses a placeholder for missing names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace DraleRia
{
    #region Generic F/G/S-Stuff

    /// <summary>
    /// Fixes the key to int and the value to string.
    /// </summary>
    public class SimpleKeyValuePair : SimpleKeyValuePair<int, string>
    {
        public SimpleKeyValuePair() { }

        public SimpleKeyValuePair(int key, string value)
            : base(key, value)
        {
        }
    }

    public class SimpleKeyValuePair<T1, T2>
    {
        public T1 Key { get; set; }
        public T2 Value { get; set; }

        //Try to Hack in whole amount for substance
        public decimal Value2 { get; set; }

        /// <summary>
        /// The parameterless constructor leaves Key and Value at their defaults, and neither
        /// constructor sets Value2.
        /// </summary>
        public SimpleKeyValuePair() { }

        public SimpleKeyValuePair(T1 key, T2 value)
        {
            Key = key;
            Value = value;
        }
    }

    //Positionsdaten in View-TabelleMengenView
    public class PositionsEintragFGS : FilterGroupSortBase<PositionsEintrag>
    {
        public PositionsEintragFGS(TCollectionView view)
            : base(view)
        {
        }

        /// <summary>
        /// Sort descriptions apply in order, and a later one is reached only while every earlier
        /// one gives 0. An unknown property name leaves result at 0, so it never decides.
        /// Descending flips the sign: PositionsMenge 3 vs 5 gives -1 ascending and 1 descending.
        /// </summary>
        public override int CompareItem(PositionsEintrag x, PositionsEintrag y)
        {
            int result = 0;

            foreach (TSortDescription desc in View.TSortDescriptions)
            {
                switch (desc.PropertyName)
                {
                    case "PositionsNummer":
                        result = x.Position.PositionsNummer.CompareTo(y.Position.PositionsNummer);
                        break;

                    case "PositionsText":
                        result = x.PositionsText.CompareTo(y.PositionsText);
                        break;

                    case "PositionsMenge":
                        result = x.PositionsMenge.CompareTo(y.PositionsMenge);
                        break;


                    default:
                        break;
                }
                result = result * (desc.Direction == ListSortDirection.Ascending ? 1 : -1);
                if (result != 0) break;
            }

            return result;
        }

        /// <summary>
        /// One holder is queued per group description, in order. A property name not listed here
        /// adds nothing, so the queue can hold fewer entries than there are descriptions.
        /// </summary>
        public override Queue<ObjectGroupHolder> GroupItem(PositionsEintrag item)
        {
            Queue<ObjectGroupHolder> hilfsQ = new Queue<ObjectGroupHolder>();
            foreach (TGroupDescription desc in View.GroupDescriptions)
            {
                switch (desc.PropertyName)
                {
                    case "PositionsNummer":
                        hilfsQ.Enqueue(new ObjectGroupHolder(item.Position.PositionsNummer, desc));
                        break;

                    case "PositionsText":
                        hilfsQ.Enqueue(new ObjectGroupHolder(item.PositionsText, desc));
                        break;

                    case "PositionsMenge":
                        hilfsQ.Enqueue(new ObjectGroupHolder(item.PositionsMenge, desc));
                        break;

                    default:
                        break;
                }
            }
            return hilfsQ;
        }

        /// <summary>
        /// Accepts every item, so filter text has no effect on this view.
        /// </summary>
        public override bool FilterItem(PositionsEintrag item)
        {
            return true;
        }
    }

    public abstract class FilterGroupSortBase<T> : FilterGroupSortBase
    {
        public abstract bool FilterItem(T item);

        public abstract int CompareItem(T x, T y);

        public abstract Queue<ObjectGroupHolder> GroupItem(T item);

        public FilterGroupSortBase(TCollectionView view)
            : base(view)
        {
        }

        /// <summary>
        /// Items that are not T pass without calling the typed filter. So does every item while
        /// both filter strings are empty, which means FilterItem(T) runs only when some filter text
        /// is set.
        /// </summary>
        public sealed override bool FilterItem(object item)
        {
            if (item is T)
            {
                if (!String.IsNullOrEmpty(FilterStringAccess) || !String.IsNullOrEmpty(InvisibleFilterStringAccess))
                {
                    return FilterItem((T)item);
                }
            }
            return true;
        }

        /// <summary>
        /// Two T items go to CompareItem and two groups go to CompareGroup; a mixed pair counts as
        /// equal.
        /// </summary>
        public sealed override int Compare(object x, object y)
        {
            if (x is T && y is T)
            {
                return CompareItem((T)x, (T)y);
            }
            if (x is TCollectionViewGroup && y is TCollectionViewGroup)
            {
                return CompareGroup((TCollectionViewGroup)x, (TCollectionViewGroup)y);
            }
            return 0;
        }

        /// <summary>
        /// Items that are not T get an empty queue, i.e. no group levels.
        /// </summary>
        public sealed override Queue<ObjectGroupHolder> GroupItem(object item)
        {
            if (item is T)
            {
                return GroupItem((T)item);
            }
            return new Queue<ObjectGroupHolder>();
        }

        /// <summary>
        /// The sort direction comes from the group description at the group's Level. When both
        /// groups have a compare function, that function decides. Otherwise, if both names are
        /// IComparable and of the same type, the values are compared. Anything else gives 0.
        /// </summary>
        public virtual int CompareGroup(TCollectionViewGroup x, TCollectionViewGroup y)
        {
            TGroupDescription desc = View.GroupDescriptions[x.Level] as TGroupDescription;
            if (x.CompareFkt != null && y.CompareFkt != null)
            {
                return x.CompareFkt(x.Value, y.Value) * (desc.Direction == ListSortDirection.Ascending ? 1 : -1);
            }
            else if (x.Name is IComparable && y.Name is IComparable && x.Name.GetType() == y.Name.GetType())
            {
                return (x.Value as IComparable).CompareTo((y.Value)) * (desc.Direction == ListSortDirection.Ascending ? 1 : -1);
            }
            return 0;
        }

        /// <summary>
        /// Applies View.TSortDescriptions in order, as PositionsEintragFGS does: a later one only
        /// decides when every earlier one gave 0, and descending direction flips the sign.
        /// </summary>
        protected int CompareBySortDescriptions(T x, T y, Func<T, T, string, int> compareProperty)
        {
            int result = 0;
            foreach (TSortDescription desc in View.TSortDescriptions)
            {
                result = compareProperty(x, y, desc.PropertyName) * (desc.Direction == ListSortDirection.Ascending ? 1 : -1);
                if (result != 0) break;
            }
            return result;
        }

        /// <summary>Compares two property values; strings in natural order, nulls first.</summary>
        protected static int CompareValues(object a, object b)
        {
            // Null sorts before any value: (null, "a") gives -1, ("a", null) gives 1, and two
            // nulls give 0. Values of different types, or of types that are not IComparable, count
            // as equal.
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string && b is string)
                return NaturalComparer.Compare((string)a, (string)b);
            if (a is IComparable && a.GetType() == b.GetType())
                return ((IComparable)a).CompareTo(b);
            return 0;
        }

        protected static int CompareProperty(T x, T y, string propertyName)
        {
            return CompareValues(GetPropertyValue(x, propertyName), GetPropertyValue(y, propertyName));
        }

        protected static object GetPropertyValue(object item, string propertyName)
        {
            // Looks up a public instance property by name at run time. A null item, a null name or
            // an unknown property yields null, which CompareValues then sorts first.
            var prop = item == null || propertyName == null ? null : item.GetType().GetProperty(propertyName);
            return prop == null ? null : prop.GetValue(item, null);
        }

        /// <summary>One group holder per group description, on the value of its property.</summary>
        protected Queue<ObjectGroupHolder> GroupByDescriptions(T item)
        {
            Queue<ObjectGroupHolder> hilfsQ = new Queue<ObjectGroupHolder>();
            foreach (TGroupDescription desc in View.GroupDescriptions)
                hilfsQ.Enqueue(new ObjectGroupHolder(GetPropertyValue(item, desc.PropertyName), desc));
            return hilfsQ;
        }

        /// <summary>The search rules of DataHelper.ContainsAll over the given fields.</summary>
        protected bool MatchesFilterString(params string[] fields)
        {
            // Each field is tested with ContainsI against the split search terms in FilterString.
            // The per-field results go, together with the raw FilterStringAccess, to
            // DataHelper.ContainsAll.
            return DataHelper.ContainsAll(FilterStringAccess, fields.Select(n => n.ContainsI(FilterString)).ToArray());
        }
    }

    public abstract class FilterGroupSortBase : IComparer, IGrouper, IFilter
    {
        private TCollectionView _view;

        public FilterGroupSortBase(TCollectionView view)
        {
            _view = view;
        }

        public virtual int Compare(object x, object y)
        {
            return 0;
        }

        public virtual Queue<ObjectGroupHolder> GroupItem(object item)
        {
            return new Queue<ObjectGroupHolder>();
        }

        public virtual bool FilterItem(object item)
        {
            return true;
        }

        /// <summary>
        /// The raw text starts empty, but FilterString stays null until this setter first runs.
        /// </summary>
        private string _filterString = String.Empty;
        public virtual string FilterStringAccess
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value;
                System.Text.RegularExpressions.MatchCollection m = DataHelper.SplitSearchString(value);
                List<string> tmpStrList = new List<string>();
                foreach (Match match in m)
                {
                    // Keeps the second group of each match as a search term, with its double
                    // quotes removed.
                    tmpStrList.Add(match.Groups[2].Value.Replace("\"", ""));
                }
                this.FilterString = tmpStrList.ToArray();
                // Runs after FilterString is replaced, so an override sees the new terms; the base
                // version does nothing.
                this.CalcMinFieldLength();
            }
        }

        private string _invisiblefilterString = String.Empty;
        /// <summary>
        /// The value is only stored, but FilterGroupSortBase&lt;T&gt;.FilterItem treats a non-empty
        /// value as a reason to run the typed filter.
        /// </summary>
        public string InvisibleFilterStringAccess
        {
            get
            {
                return _invisiblefilterString;
            }
            set
            {
                _invisiblefilterString = value;
            }
        }

        public virtual string[] FilterString { get; private set; }

        public virtual string InvisibleFilterString { get; private set; }

        public virtual void CalcMinFieldLength()
        {
        }

        public virtual TCollectionView View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
            }
        }

        /// <summary>
        /// Maps the element type to its sorter by exact type match, so a subclass of a listed type
        /// is not matched; unknown types give null.
        /// </summary>
        public static FilterGroupSortBase GetFGS<T>(TCollectionView view)
        {
            Type type = typeof(T);
            if (type == typeof(DAL.Position))
            {
                return new Sorter.PositionFGS(view);
            }
            if (type == typeof(DAL.StaerkeStueck))
            {
                return new Sorter.StaerkeStueckFGS(view);
            }
            if (type == typeof(DAL.SubstanzUmrechnung))
            {
                return new Sorter.SubstanzUmrechnungFGS(view);
            }
            if (type == typeof(DAL.ViewKlassen.VWJournal))
            {
                return new Sorter.VWJournalFGS(view);
            }
            if (type == typeof(PositionsEintrag))
            {
                return new PositionsEintragFGS(view);
            }
            if (type == typeof(DAL.Protokoll))
            {
                return new Sorter.ProtokollFGS(view);
            }
            if (type == typeof(DAL.BelegConf))
            {
                return new Sorter.BelegConfFGS(view);
            }
            return null;
        }
    }

    /// <summary>
    /// Helper class for comparing strings in a human-friendly way,
    /// e.g. "abc2def" before "abc11def".
    /// </summary>
    public static class NaturalComparer
    {
        /// <summary>
        /// Compares the two input strings.
        /// </summary>
        /// <param name="x">First string.</param>
        /// <param name="y">Second string.</param>
        /// <returns>Less than zero if x comes earlier than y,
        /// zero if the strings are equal,
        /// greater than zero otherwise.</returns>
        public static int Compare(string x, string y)
        {
            // Null sorts first, and two nulls are equal.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            var lenX = x.Length;
            var lenY = y.Length;
            // Both indexes move together on plain characters. After a digit run, each index
            // points past its number, and the character there is compared at once.
            for (int idxX = 0, idxY = 0; idxX < lenX && idxY < lenY; idxX++, idxY++)
            {
                // When both sides start a digit run, each whole run is read as a number. "abc2def"
                // vs "abc11def" therefore compares 2 with 11 and returns -1 at once. Runs of equal
                // value leave each index on its first non-digit, and the two indexes can differ
                // when leading zeros are present.
                if (Char.IsDigit(x[idxX]) && Char.IsDigit(y[idxY]))
                {
                    long numX = 0, numY = 0;
                    while (idxX < lenX && Char.IsDigit(x[idxX]))
                    {
                        numX = numX * 10 + (long)(x[idxX] - '0');
                        ++idxX;
                    }
                    while (idxY < lenY && Char.IsDigit(y[idxY]))
                    {
                        numY = numY * 10 + (long)(y[idxY] - '0');
                        ++idxY;
                    }
                    if (numX != numY)
                    {
                        return numX > numY ? 1 : -1;
                    }
                }
                // Characters compare by UTF-16 code value, so the comparison is case-sensitive and
                // "B" sorts before "a". The index guard covers a digit run that reached the end of
                // a string.
                if (idxX < lenX && idxY < lenY && x[idxX] != y[idxY])
                {
                    return x[idxX] > y[idxY] ? 1 : -1;
                }
            }
            // With no difference found, the shorter string comes first. For "a01b" vs "a1b" both
            // numbers are 1 and the b's match, so the result is 4 - 3 = 1 and the zero-padded form
            // sorts later.
            return lenX - lenY;
        }
    }

    #endregion

    namespace Sorter
    {
        /// <summary>
        /// NaturalComparer as an IComparer for sorting, ascending or descending.
        /// </summary>
        public class NaturalSortComparer<T> : IComparer<T>
        {
            private readonly bool _ascending;

            public NaturalSortComparer(bool ascending)
            {
                _ascending = ascending;
            }

            public int Compare(T x, T y)
            {
                // Items are compared by their ToString text, so numbers inside the text order by
                // value. A null item becomes a null string and sorts first when ascending.
                int result = NaturalComparer.Compare(x == null ? null : x.ToString(), y == null ? null : y.ToString());
                return _ascending ? result : -result;
            }
        }
    }

    #region Weitere Helper

    public class ObjectGroupHolder
    {
        public const String KEINE_ANGABE = "[keine Angabe]";

        public delegate int dlgCompare(object o1, object o2);

        public object Name { get; set; }
        public object Value { get; set; }

        public GroupDescription Description { get; set; }
        public dlgCompare CompareFunction { get; set; }

        public ObjectGroupHolder(object name, object value, GroupDescription description, dlgCompare CompareFkt = null)
        {
            // A null or empty name becomes the KEINE_ANGABE placeholder, and names that are not
            // strings are kept. A null value is replaced with DateTime.MinValue.
            Name = name ?? "";
            if (Name is string && String.IsNullOrEmpty((string)Name))
            {
                Name = ObjectGroupHolder.KEINE_ANGABE;
            }
            Value = value ?? DateTime.MinValue;
            Description = description;
            CompareFunction = CompareFkt;
        }

        public ObjectGroupHolder(object name, GroupDescription description)
        {
            Name = name ?? "";
            if (name == null || (name is string && String.IsNullOrEmpty((string)Name)))
            {
                Name = ObjectGroupHolder.KEINE_ANGABE;
            }
            // Value takes the possibly replaced name, so an item with no name groups and sorts
            // under the placeholder text.
            Value = Name;
            Description = description;
        }
    }

    #endregion


    public class DAFeldDataType
    {
        public DAFeldDataType()
        { }

        public string ClassName { get; set; }
        public string FieldName { get; set; }
        public string DataType { get; set; }
    }
}
