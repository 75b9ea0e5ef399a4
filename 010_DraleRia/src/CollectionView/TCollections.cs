using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DraleRia
{
    /// <summary>
    /// List whose default view is a TCollectionView with the sorter that GetFGS gives for T.
    /// </summary>
    public class TList<T> : List<T>, ICollectionViewFactory
    {
        public TList()
        {
        }

        public TList(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ICollectionView CreateView()
        {
            return new TCollectionView(this, FilterGroupSortBase.GetFGS<T>);
        }
    }

    /// <summary>
    /// ObservableCollection whose default view is a TCollectionView with the sorter that GetFGS
    /// gives for T.
    /// </summary>
    public class TObservableCollection<T> : ObservableCollection<T>, ICollectionViewFactory
    {
        public TObservableCollection()
        {
        }

        public TObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>Adds all items and notifies once (Reset).</summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (T item in items)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public ICollectionView CreateView()
        {
            return new TCollectionView(this, FilterGroupSortBase.GetFGS<T>);
        }
    }
}
