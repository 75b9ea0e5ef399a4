using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace DraleRia
{
    /// <summary>
    /// View over a TList/TObservableCollection that filters, sorts and groups through its
    /// CustomFilterGroupSort. Groups are rows of their own: the base ListCollectionView runs over
    /// FlattenedList, which holds each group followed, when it is expanded, by its subgroups and
    /// items. The WPF grouping of the base class stays off (GroupDescriptions is this view's own).
    /// </summary>
    public class TCollectionView : ListCollectionView
    {
        public delegate void dlgSyncViewPos(object item);
        public delegate void dlgTrySetCurrentItem(object item);

        private readonly ObservableCollection<GroupDescription> _groupDescriptions = new ObservableCollection<GroupDescription>();
        private readonly IEnumerable _source;
        /// <summary>
        /// The expanded state is kept by group Key across rebuilds, so a group that disappears and
        /// comes back gets its old state back.
        /// </summary>
        private readonly Dictionary<string, bool> _expandedState = new Dictionary<string, bool>();
        private List<TCollectionViewGroup> _groups = new List<TCollectionViewGroup>();
        private List<object> _ungrouped = new List<object>();
        private readonly FilterGroupSortBase _customFilterGroupSort;
        /// <summary>
        /// The Shape() value at the last BuildGroups, compared in NeedsRefresh.
        /// </summary>
        private string _builtShape;
        /// <summary>
        /// Set by RebuildFlattened for exactly one Refresh; RefreshOverride clears it.
        /// </summary>
        private bool _flattenOnly;
        private int _maxGroupLevel;
        private int _itemCount;
        private int _allItemCount;

        public TCollectionView(IEnumerable source, Func<TCollectionView, FilterGroupSortBase> createFilterGroupSort)
            : base(new ArrayList())
        {
            // The same instance as the base source, so whatever Flatten writes here is what the
            // base class shows.
            FlattenedList = (ArrayList)SourceCollection;
            _source = source;
            TSortDescriptions = new ObservableCollection<TSortDescription>();
            // A source without change notification is only read again on Refresh.
            if (source is INotifyCollectionChanged)
                ((INotifyCollectionChanged)source).CollectionChanged += OnSourceCollectionChanged;
            // The factory receives this view and may return null; every use checks for that. It
            // must run before Refresh because BuildGroups uses it.
            _customFilterGroupSort = createFilterGroupSort(this);
            Refresh();
        }

        #region Properties

        public ObservableCollection<TSortDescription> TSortDescriptions { get; private set; }

        public override ObservableCollection<GroupDescription> GroupDescriptions
        {
            get { return _groupDescriptions; }
        }

        public FilterGroupSortBase CustomFilterGroupSort
        {
            get { return _customFilterGroupSort; }
        }

        public IGrouper CustomGroup
        {
            get { return _customFilterGroupSort; }
        }

        /// <summary>The rows as shown: group rows and the items of expanded groups.</summary>
        public ArrayList FlattenedList { get; private set; }

        /// <summary>Number of source items that pass the filter.</summary>
        public int ItemCount
        {
            get { return _itemCount; }
        }

        /// <summary>Number of all source items, filtered or not.</summary>
        public int AllItemCount
        {
            get { return _allItemCount; }
        }

        /// <summary>
        /// True when sorting, grouping (directions included) or a filter string changed since the
        /// last rebuild. Changes take effect with the next Refresh, as callers refresh explicitly
        /// after their changes; ItemCollection (Items.NeedsRefresh, Items.Refresh) asks this too.
        /// </summary>
        public override bool NeedsRefresh
        {
            get { return _builtShape != Shape() || base.NeedsRefresh; }
        }

        public dlgSyncViewPos SyncViewPosition { get; set; }

        public dlgTrySetCurrentItem TrySetCurrentItem { get; set; }

        public event EventHandler FilterChangedEventHandler;

        /// <summary>The view's change notification (protected in CollectionView), for the list controls.</summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { ((INotifyCollectionChanged)this).CollectionChanged += value; }
            remove { ((INotifyCollectionChanged)this).CollectionChanged -= value; }
        }

        #endregion

        #region Filter

        public void SetFilter(string filter)
        {
            if (_customFilterGroupSort == null)
                return;
            // Null is stored as "", so Shape and GetFilterString never see null.
            _customFilterGroupSort.FilterStringAccess = filter ?? "";
            // Refresh runs before the event, so handlers already see the filtered rows.
            Refresh();
            OnFilterChanged();
        }

        public string GetFilterString()
        {
            return _customFilterGroupSort == null ? "" : _customFilterGroupSort.FilterStringAccess;
        }

        public void SetInvisibleFilter(string filter)
        {
            if (_customFilterGroupSort == null)
                return;
            _customFilterGroupSort.InvisibleFilterStringAccess = filter ?? "";
            Refresh();
            OnFilterChanged();
        }

        public string GetInvisibleFilterString()
        {
            return _customFilterGroupSort == null ? "" : _customFilterGroupSort.InvisibleFilterStringAccess;
        }

        private void OnFilterChanged()
        {
            EventHandler handler = FilterChangedEventHandler;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Groups

        public List<TCollectionViewGroup> GetAllGroups()
        {
            List<TCollectionViewGroup> result = new List<TCollectionViewGroup>();
            // Depth-first order: each group is followed by its subgroups.
            foreach (TCollectionViewGroup group in _groups)
                group.CollectRecursive(result);
            return result;
        }

        /// <summary>The innermost groups, those without subgroups.</summary>
        public List<TCollectionViewGroup.LevelGroup> GetAllGroupsLeaves()
        {
            return GetAllGroups().Where(n => n.SubGroups.Count == 0).Select(n => new TCollectionViewGroup.LevelGroup(n)).ToList();
        }

        public List<TCollectionViewGroup> GetExpandedGroups()
        {
            return GetAllGroups().Where(n => n.IsExpandedNoEvent).ToList();
        }

        public List<TCollectionViewGroup> GetNotExpandedGroups()
        {
            return GetAllGroups().Where(n => !n.IsExpandedNoEvent).ToList();
        }

        /// <summary>Number of group levels that the current grouping produced (0 without grouping).</summary>
        public int GetMaxGroupLevel()
        {
            return _maxGroupLevel;
        }

        /// <summary>The innermost group that holds the item, or null.</summary>
        public TCollectionViewGroup FindGroupFromItem(object item)
        {
            // Items are held only by the group where their grouping ended. The search is linear
            // over all groups and uses Equals.
            return GetAllGroups().FirstOrDefault(n => n.Items.Contains(item));
        }

        #endregion

        #region Refresh

        /// <summary>Rebuilds the rows from the current groups and their expanded state only.</summary>
        public void RebuildFlattened()
        {
            // The flag makes the next RefreshOverride skip BuildGroups and only flatten.
            _flattenOnly = true;
            Refresh();
        }

        /// <summary>Tells the listeners that the rows are to be read again, without rebuilding them.</summary>
        public void RaiseRefreshEvents()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public new IEnumerator GetEnumerator()
        {
            return base.GetEnumerator();
        }

        protected override void RefreshOverride()
        {
            // Order matters: groups are built first, then flattened, and base.RefreshOverride runs
            // last so it reads the filled list. The flag is cleared before Flatten.
            if (!_flattenOnly)
                BuildGroups();
            _flattenOnly = false;
            Flatten();
            base.RefreshOverride();
        }

        private string Shape()
        {
            FilterGroupSortBase fgs = _customFilterGroupSort;
            // Only TGroupDescription entries count. For example:
            // "sNameAscending|gTypDescending|abc|" (sort, group, filter, invisible filter).
            return string.Join("|", TSortDescriptions.Select(n => "s" + n.PropertyName + n.Direction)
                .Concat(_groupDescriptions.OfType<TGroupDescription>().Select(n => "g" + n.PropertyName + n.Direction))
                .Concat(fgs == null ? new string[0] : new[] { fgs.FilterStringAccess, fgs.InvisibleFilterStringAccess }));
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the source reruns the full filter, sort and grouping.
            Refresh();
        }

        /// <summary>Filters and sorts the source items and puts them into their groups.</summary>
        private void BuildGroups()
        {
            // Recording the shape here makes NeedsRefresh false right after a rebuild.
            _builtShape = Shape();
            // The state of the old groups is saved before they are replaced.
            foreach (TCollectionViewGroup group in GetAllGroups())
                _expandedState[group.Key] = group.IsExpandedNoEvent;

            FilterGroupSortBase fgs = _customFilterGroupSort;
            List<object> items = new List<object>();
            _allItemCount = 0;
            // _allItemCount counts every source item; _itemCount counts only those that pass the
            // filter.
            foreach (object item in _source)
            {
                _allItemCount++;
                if (fgs == null || fgs.FilterItem(item))
                    items.Add(item);
            }
            // OrderBy sorts stable, so items that compare equal keep the source order.
            if (fgs != null)
                items = items.OrderBy(n => n, Comparer<object>.Create(fgs.Compare)).ToList();
            _itemCount = items.Count;

            _groups = new List<TCollectionViewGroup>();
            _ungrouped = new List<object>();
            _maxGroupLevel = 0;
            Dictionary<object, TCollectionViewGroup> topIndex = new Dictionary<object, TCollectionViewGroup>();
            foreach (object item in items)
            {
                // Without GroupDescriptions every item stays ungrouped, even when the sorter could
                // group it.
                Queue<ObjectGroupHolder> holders = (fgs != null && _groupDescriptions.Count > 0) ? fgs.GroupItem(item) : null;
                TCollectionViewGroup parent = null;
                int level = 0;
                while (holders != null && holders.Count > 0)
                {
                    ObjectGroupHolder holder = holders.Dequeue();
                    // Names are looked up per parent, so the same Name under two parents makes two
                    // separate groups.
                    Dictionary<object, TCollectionViewGroup> index = parent == null ? topIndex : parent.SubGroupIndex;
                    TCollectionViewGroup group;
                    if (!index.TryGetValue(holder.Name, out group))
                    {
                        group = new TCollectionViewGroup(this, parent, level, holder);
                        bool expanded;
                        // A new group starts expanded unless a saved state says it was collapsed.
                        group.IsExpandedNoEvent = !_expandedState.TryGetValue(group.Key, out expanded) || expanded;
                        index.Add(holder.Name, group);
                        if (parent == null)
                            _groups.Add(group);
                        else
                            parent.SubGroups.Add(group);
                    }
                    parent = group;
                    level++;
                }
                // The level is the depth this item reached; the maximum over all items is the
                // number of group levels.
                _maxGroupLevel = Math.Max(_maxGroupLevel, level);
                // An item whose queue was empty or null has no group; it is shown after all
                // groups.
                if (parent == null)
                    _ungrouped.Add(item);
                else
                    parent.Items.Add(item);
            }
            if (fgs != null)
                _groups = SortGroups(_groups, Comparer<TCollectionViewGroup>.Create(fgs.Compare));
        }

        /// <summary>
        /// The sort works bottom-up. SubGroups is readonly, so each sorted result is copied back
        /// into the existing list.
        /// </summary>
        private static List<TCollectionViewGroup> SortGroups(List<TCollectionViewGroup> groups, IComparer<TCollectionViewGroup> comparer)
        {
            foreach (TCollectionViewGroup group in groups)
            {
                List<TCollectionViewGroup> sorted = SortGroups(group.SubGroups, comparer);
                group.SubGroups.Clear();
                group.SubGroups.AddRange(sorted);
            }
            return groups.OrderBy(n => n, comparer).ToList();
        }

        private void Flatten()
        {
            // The same ArrayList is cleared and refilled because the base class holds it.
            FlattenedList.Clear();
            foreach (TCollectionViewGroup group in _groups)
                AddFlattened(group);
            FlattenedList.AddRange(_ungrouped);
        }

        private void AddFlattened(TCollectionViewGroup group)
        {
            // A group row is always present. Its subgroups and items appear only when it is
            // expanded, subgroups before its own items, so a collapsed parent hides every subgroup
            // whatever their own state.
            FlattenedList.Add(group);
            if (!group.IsExpandedNoEvent)
                return;
            foreach (TCollectionViewGroup sub in group.SubGroups)
                AddFlattened(sub);
            FlattenedList.AddRange(group.Items);
        }

        #endregion
    }

    /// <summary>
    /// A group row of a TCollectionView, built from the ObjectGroupHolder that the sorter's
    /// GroupItem gives for one group level.
    /// </summary>
    public class TCollectionViewGroup : INotifyPropertyChanged
    {
        public class LevelGroup
        {
            public LevelGroup(TCollectionViewGroup group)
            {
                Group = group;
            }

            public TCollectionViewGroup Group { get; private set; }
        }

        private readonly TCollectionView _view;
        private readonly TCollectionViewGroup _parent;
        private bool _isExpanded = true;

        internal readonly List<TCollectionViewGroup> SubGroups = new List<TCollectionViewGroup>();
        internal readonly Dictionary<object, TCollectionViewGroup> SubGroupIndex = new Dictionary<object, TCollectionViewGroup>();
        internal readonly List<object> Items = new List<object>();

        internal TCollectionViewGroup(TCollectionView view, TCollectionViewGroup parent, int level, ObjectGroupHolder holder)
        {
            _view = view;
            _parent = parent;
            Level = level;
            Name = holder.Name;
            Value = holder.Value;
            CompareFkt = holder.CompareFunction;
            Key = (parent == null ? "" : parent.Key) + "\u001f" + level + ":" + Name;
        }

        /// <summary>Identifies the group across rebuilds, so its expanded state is kept.</summary>
        internal string Key { get; private set; }

        /// <summary>0 for the outermost group level; also the index of its TGroupDescription.</summary>
        public int Level { get; private set; }
        public object Name { get; private set; }
        public object Value { get; private set; }
        public ObjectGroupHolder.dlgCompare CompareFkt { get; private set; }

        public int ItemCount
        {
            // The count is recomputed through all subgroups on every read.
            get { return GetItemsRecursive().Count; }
        }

        /// <summary>
        /// Set from the group row: the rows are rebuilt, and the list re-selects the group and keeps
        /// it in view.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // An unchanged value causes no rebuild and no re-selection.
                if (_isExpanded == value)
                    return;
                // The rows are rebuilt before re-selection, so the group row is already in the new
                // list.
                SetIsExpandedProgrammatically(value);
                if (_view.TrySetCurrentItem != null)
                    _view.TrySetCurrentItem(this);
                if (_view.SyncViewPosition != null)
                    _view.SyncViewPosition(this);
            }
        }

        /// <summary>Sets the state only; the caller rebuilds the rows (RebuildFlattened).</summary>
        public bool IsExpandedNoEvent
        {
            get { return _isExpanded; }
            set { _isExpanded = value; }
        }

        public void SetIsExpandedProgrammatically(bool isExpanded)
        {
            _isExpanded = isExpanded;
            RaisePropertyChanged("IsExpanded");
            // Every change rebuilds the rows through RebuildFlattened.
            _view.RebuildFlattened();
        }

        public TCollectionViewGroup GetParent()
        {
            return _parent;
        }

        /// <summary>The items of this group and of all its subgroups.</summary>
        public List<object> GetItemsRecursive()
        {
            List<object> result = new List<object>();
            foreach (TCollectionViewGroup sub in SubGroups)
                result.AddRange(sub.GetItemsRecursive());
            // Subgroup items come first and own items last, matching the row order in
            // AddFlattened.
            result.AddRange(Items);
            return result;
        }

        internal void CollectRecursive(List<TCollectionViewGroup> result)
        {
            result.Add(this);
            foreach (TCollectionViewGroup sub in SubGroups)
                sub.CollectRecursive(result);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class TSortDescription : ICloneable
    {
        public TSortDescription(string propertyName, string uiName, ListSortDirection direction, int sortIndex)
        {
            PropertyName = propertyName;
            UIName = uiName;
            Direction = direction;
            SortIndex = sortIndex;
        }

        public string PropertyName { get; set; }
        public string UIName { get; set; }
        public ListSortDirection Direction { get; set; }
        public int SortIndex { get; set; }

        public object Clone()
        {
            // A shallow copy; every member is a string or a value, so the clone is independent of
            // the original.
            return MemberwiseClone();
        }
    }

    public class TGroupDescription : GroupDescription, ICloneable
    {
        public TGroupDescription(string propertyName, ListSortDirection direction, string uiName)
        {
            PropertyName = propertyName;
            Direction = direction;
            UIName = uiName;
        }

        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
        public string UIName { get; set; }

        public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
        {
            // Reads the public property of that name by reflection. A null item or a missing
            // property gives null.
            return item == null ? null : item.GetType().GetProperty(PropertyName)?.GetValue(item, null);
        }

        public object Clone()
        {
            // Only the three own properties are copied into the new instance.
            return new TGroupDescription(PropertyName, Direction, UIName);
        }
    }

    public interface IFilter
    {
        string FilterStringAccess { get; set; }
        string InvisibleFilterStringAccess { get; set; }
        bool FilterItem(object item);
    }

    public interface IGrouper
    {
        Queue<ObjectGroupHolder> GroupItem(object item);
    }
}
