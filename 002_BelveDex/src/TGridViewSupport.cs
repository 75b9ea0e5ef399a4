namespace BelveDex
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Reflection;

    public delegate void TGridViewSortingEventHandler(object sender, TGridViewSortingEventArgs e);

    public delegate void TGridViewGroupingEventHandler(object sender, TGridViewGroupingEventArgs e);

    /// <summary>
    /// Which parts of a TListView/TGridView a property change is passed on to (flags).
    /// </summary>
    [Flags]
    internal enum NotificationTarget
    {
        Cells = 0x01,
        CellPresenter = 0x02,
        Columns = 0x04,
        ColumnHeaders = 0x08,
        GridView = 0x10,
        Item = 0x20
    }

    /// <summary>
    /// Node of a doubly linked list of the containers (rows, cells) a control has generated, so
    /// that property changes reach every container, recycled ones included.
    /// </summary>
    internal class ContainerTracking<T>
    {
        private readonly T _container;
        private ContainerTracking<T> _next;
        private ContainerTracking<T> _previous;

        internal ContainerTracking(T container)
        {
            _container = container;
        }

        internal T Container
        {
            get { return _container; }
        }

        internal ContainerTracking<T> Next
        {
            get { return _next; }
        }

        /// <summary>
        /// Puts this node at the head of the list that root points to.
        /// </summary>
        internal void StartTracking(ref ContainerTracking<T> root)
        {
            if (root != null)
            {
                root._previous = this;
            }
            _next = root;
            root = this;
        }

        /// <summary>
        /// Unlinks this node; root moves on when this node was the head.
        /// </summary>
        internal void StopTracking(ref ContainerTracking<T> root)
        {
            if (_previous != null)
            {
                _previous._next = _next;
            }
            if (_next != null)
            {
                _next._previous = _previous;
            }
            if (root == this)
            {
                root = _next;
            }
            _previous = null;
            _next = null;
        }
    }

    /// <summary>
    /// The same item once per column, as the items of a row presenter (one cell per column).
    /// </summary>
    internal class TMultipleCopiesCollection : ObservableCollection<object>
    {
        private object _item;

        internal TMultipleCopiesCollection(object item, int count)
        {
            _item = item;
            for (int i = 0; i < count; i++)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Setting another item replaces every copy.
        /// </summary>
        internal object CopiedItem
        {
            get { return _item; }
            set
            {
                if (value == _item)
                {
                    return;
                }
                _item = value;
                for (int i = 0; i < Count; i++)
                {
                    this[i] = value;
                }
            }
        }

        /// <summary>
        /// Follows a change of the column collection, so there is still one copy per column.
        /// </summary>
        internal void MirrorCollectionChange(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        Insert(e.NewStartingIndex + i, _item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this[e.NewStartingIndex + i] = _item;
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The columns were cleared.
                    Clear();
                    break;
            }
        }
    }

    /// <summary>
    /// Reads one property of an object.
    /// </summary>
    internal class DynamicAccessor
    {
        private readonly PropertyInfo _property;

        internal DynamicAccessor(PropertyInfo property)
        {
            _property = property;
        }

        internal object Get(object instance)
        {
            return _property.GetValue(instance, null);
        }
    }
}
