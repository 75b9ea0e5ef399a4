/*
 * Supports a custom list view and the printing of its pages. A flag helper decides which parts of
 * the list get a property-change notification. TListViewItem picks a control template for each
 * data item (group header or row), forwards notifications to its row presenter, and works out an
 * indent level from the grouping of the parent list's collection view. A TextBlock subclass
 * prepares its tooltip before it opens, a virtualizing panel raises a routed event when its
 * children are cleared, and a paginator prints only selected page ranges of another paginator.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Automation.Peers;
using System.Windows.Markup;
using DraleRia;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Threading;
using System.Threading;

namespace BelveDex
{
    /// <summary>
    /// Each method tests one NotificationTarget flag, and a target may combine several, so a target
    /// of Columns | Cells makes both ShouldNotifyColumn and ShouldNotifyCells true.
    /// </summary>
    internal static class TListViewHelper
    {
        internal static bool ShouldNotifyColumnHeader(NotificationTarget target)
        {
            return TestTarget(target, NotificationTarget.ColumnHeaders);
        }

        internal static bool ShouldNotifyColumn(NotificationTarget target)
        {
            return TestTarget(target, NotificationTarget.Columns);
        }

        internal static bool ShouldNotifyGridView(NotificationTarget target)
        {
            return TestTarget(target, NotificationTarget.GridView);
        }

        internal static bool ShouldNotifyCellPresenter(NotificationTarget target)
        {
            return TestTarget(target, NotificationTarget.CellPresenter);
        }

        internal static bool ShouldNotifyCells(NotificationTarget target)
        {
            return TestTarget(target, NotificationTarget.Cells);
        }

        internal static bool ShouldNotifyItem(NotificationTarget target)
        {
            return TestTarget(target, NotificationTarget.Item);
        }

        /// <summary>
        /// A nonzero bitwise AND means at least one bit of value is set in target, which for a
        /// single-flag value is plain membership.
        /// </summary>
        private static bool TestTarget(NotificationTarget target, NotificationTarget value)
        {
            return ((target & value) != 0);
        }
    }

    /// <summary>
    /// Each container chooses its own template when its DataContext changes and passes cell-level
    /// notifications on to the row presenter it holds.
    /// </summary>
    public class TListViewItem : ListViewItem
    {
        /// <summary>
        /// GroupLevel is read-only from outside and is written only through this key by
        /// UpdateGroupLevel; it defaults to 0.
        /// </summary>
        private static readonly DependencyPropertyKey GroupLevelPropertyKey =
            DependencyProperty.RegisterReadOnly("GroupLevel", typeof(double), typeof(TListViewItem), new PropertyMetadata(0.0));

        public static readonly DependencyProperty TemplateSelectorProperty =
            DependencyProperty.Register("TemplateSelector", typeof(TControlTemplateSelector), typeof(TListViewItem), new PropertyMetadata(null, null));

        public static readonly DependencyProperty GroupLevelProperty = GroupLevelPropertyKey.DependencyProperty;

        /// <summary>
        /// These keys are looked up in Application.Current.Resources, and a template is applied
        /// only if the key is present there.
        /// </summary>
        private static readonly ResourceKey _GroupTemplateKey = new ComponentResourceKey(typeof(TListViewItem), "ListViewItemGroupTemplate");
        private static readonly ResourceKey _ItemTemplateKey = new ComponentResourceKey(typeof(TListViewItem), "ListViewItemItemTemplate");

        static TListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TListViewItem), new FrameworkPropertyMetadata(typeof(TListViewItem)));
        }

        public TListViewItem()
        {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
            _tracker = new ContainerTracking<TListViewItem>(this);
        }

        public bool IsTFocused
        {
            get { return (bool)GetValue(IsTFocusedItemProperty); }
            set { SetValue(IsTFocusedItemProperty, value); }
        }
        public static readonly DependencyProperty IsTFocusedItemProperty =
        DependencyProperty.Register("IsTFocused", typeof(bool), typeof(TListViewItem));


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        private ContainerTracking<TListViewItem> _tracker;
        private TGridViewRowPresenter _rowPresenter;
        public TGridViewRowPresenter RowPresenter
        {
            get { return _rowPresenter; }
            internal set { _rowPresenter = value; }
        }

        private TListView _parentListView;
        public TListView ParentListView
        {
            get { return _parentListView; }
            // The group level depends on the parent list's ItemsSource, so it is recomputed
            // whenever the parent is assigned.
            internal set
            {
                _parentListView = value;
                UpdateGroupLevel();
            }
        }

        public static ResourceKey GroupTemplateKey
        {
            get { return _GroupTemplateKey; }
        }

        public static ResourceKey ItemTemplateKey
        {
            get { return _ItemTemplateKey; }
        }

        internal ContainerTracking<TListViewItem> Tracker
        {
            get { return _tracker; }
        }

        /// <summary>
        /// Column changes reach only rows with a presenter; group-header containers have it cleared
        /// when their template is set.
        /// </summary>
        internal void OnColumnsChanged(GridViewColumnCollection columns, NotifyCollectionChangedEventArgs e)
        {
            TGridViewRowPresenter rowPresenter = this.RowPresenter;
            if (rowPresenter != null)
            {
                rowPresenter.OnColumnsChanged(columns, e);
            }
        }

        /// <summary>
        /// Forwarding happens only when the target includes CellPresenter or Cells, but a change of
        /// the list view's TemplateSelector is copied onto the item whatever the target.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {
            if (TListViewHelper.ShouldNotifyCellPresenter(target) || TListViewHelper.ShouldNotifyCells(target))
            {
                if (this.RowPresenter != null)
                {
                    this.RowPresenter.NotifyPropertyChanged(d, e, target);
                }
            }

            if (e.Property == TListView.TemplateSelectorProperty)
            {
                TemplateSelector = e.NewValue as TControlTemplateSelector;
            }
        }

        /// <summary>
        /// The template is chosen in this order: the selector's result, then the group template for
        /// a TCollectionViewGroup, or for other items the list's ChildTemplate before the item
        /// template resource. If no source applies, Template is left unchanged, and a null new
        /// DataContext skips template work entirely.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue != e.OldValue)
            {
                ControlTemplate newTemplate = null;
                if (this.TemplateSelector != null)
                {
                    newTemplate = this.TemplateSelector.SelectTemplate(e.NewValue);
                }

                if (newTemplate == null)
                {
                    if (e.NewValue is TCollectionViewGroup)
                    {
                        if (Application.Current.Resources.Contains(GroupTemplateKey))
                        {
                            this.Template = Application.Current.FindResource(GroupTemplateKey) as ControlTemplate;
                            // A group header has no cells, so its presenter is dropped and later
                            // column and cell notifications stop at this item.
                            this.RowPresenter = null;
                        }
                    }
                    else
                    {
                        if (Application.Current.Resources.Contains(ItemTemplateKey))
                        {
                            // ParentListView must already be set here; it is read for any
                            // non-group item once the item template resource exists.
                            if (this.ParentListView.ChildTemplate != null)
                            {
                                this.Template = this.ParentListView.ChildTemplate;
                            }
                            else
                            {
                                this.Template = Application.Current.FindResource(ItemTemplateKey) as ControlTemplate;
                            }
                        }
                    }
                }
                else
                {
                    this.Template = newTemplate;
                }

                // Applying at once builds the new visual tree before the group level is recomputed
                // and the cell presenter is notified.
                this.ApplyTemplate();

                UpdateGroupLevel();
            }

            // This runs even when the new DataContext is null, so the presenter also hears when
            // the item is cleared.
            if (e.NewValue != e.OldValue)
            {
                this.NotifyPropertyChanged(this, e, NotificationTarget.CellPresenter);
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            this.UpdateGroupLevel();
        }

        /// <summary>
        /// The level is multiplied by 10. A group at Level 2 gets 20, and an item in a view whose
        /// deepest group level is 3 gets 30, placing it past the deepest header. A missing parent
        /// or DataContext resets it to 0. A null ItemsSource, or a default view that is not a
        /// TCollectionView, leaves the value unchanged.
        /// </summary>
        private void UpdateGroupLevel()
        {
            if (this.ParentListView != null && DataContext != null)
            {
                if (this.ParentListView.ItemsSource != null)
                {
                    if (CollectionViewSource.GetDefaultView(this.ParentListView.ItemsSource) is TCollectionView collectionView)
                    {
                        if (DataContext is TCollectionViewGroup)
                        {
                            SetValue(GroupLevelPropertyKey, (DataContext as TCollectionViewGroup).Level * 10d);
                        }
                        else
                        {
                            SetValue(GroupLevelPropertyKey, collectionView.GetMaxGroupLevel() * 10d);
                        }
                    }
                }
            }
            else
            {
                SetValue(GroupLevelPropertyKey, 0.0);
            }
        }

        public double GroupLevel
        {
            get { return (double)GetValue(GroupLevelProperty); }
        }

        public TControlTemplateSelector TemplateSelector
        {
            get { return GetValue(TemplateSelectorProperty) as TControlTemplateSelector; }
            set { SetValue(TemplateSelectorProperty, value); }
        }
    }


    public class TTextBlock : TextBlock
    {
        public TTextBlock()
        {
            this.ToolTipOpening += TTextBlock_ToolTipOpening;

        }

        private static Action EmptyDelegate = delegate () { };
        void TTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Only ToolTip objects are prepared; a plain string or other content used as a tooltip
            // is left alone.
            if (ToolTip != null && ToolTip is ToolTip)
            {
                ToolTip t = ToolTip as ToolTip;
                // Passing the DataContext lets bindings inside the tooltip resolve against the
                // same item as the text block.
                t.DataContext = DataContext;


                // Sleep(0) gives up the rest of the thread's time slice to other ready threads.
                System.Threading.Thread.Sleep(0);
                //this is for tooltip, to get proper width size for a tooltip contained on a treeview most top layer
                if (double.IsNaN(t.Width))  //obtain desired size of tooltip with size constraints determined by Application
                {
                    t.Measure(new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));
                    System.Threading.Thread.Sleep(0);
                }
            }
        }
        /// <summary>
        /// Invoking an empty delegate at Render priority blocks until the tooltip's dispatcher
        /// reaches that priority, so queued work of higher priority has run first.
        /// </summary>
        void t_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((sender as ToolTip).Dispatcher).Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }


    public class TVirtualizingStackPanel : VirtualizingStackPanel
    {
        protected override void OnClearChildren()
        {

            base.OnClearChildren();
            // GetItemsOwner finds the ItemsControl only when this panel is its items host, so the
            // panel must be used as an ItemsPanel. The event's source is the panel itself.
            ItemsControl.GetItemsOwner(this).RaiseEvent(new RoutedEventArgs(TListView.OnClearChildrenOverrideEvent, this));
        }
    }

    /// <summary>
    /// Exposes only the pages named in the ranges, pulling each one from the wrapped paginator.
    /// </summary>
    public class PageRangePaginator : DocumentPaginator
    {

        DocumentPaginator internalPaginator;
        List<PageRange> ranges;
        List<int> pages;
        public List<PageRange> Ranges => ranges;
        int pageCount = -1;
        int currentpage = -1;
        /// <summary>
        /// Null ranges become an empty list, which gives a PageCount of 0.
        /// </summary>
        public PageRangePaginator(DocumentPaginator paginator, List<PageRange> ranges)
        {
            if (ranges != null)
                this.ranges = ranges;
            else
                this.ranges = new List<PageRange>();

            this.pages = new List<int>();
            this.internalPaginator = paginator;
            ComputePageCount();
        }

        /// <summary>
        /// pageNumber is not read, and each call moves on to the next selected page. With pages [2,
        /// 3, 5], successive calls fetch inner pages 1, 2 and 4, then keep returning 4; the -1 maps
        /// the 1-based selection onto the inner paginator's 0-based index.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            if (currentpage == -1 && pages.Count > 0)
            {
                currentpage = pages[0];
            }
            else if (pages.Count > pages.IndexOf(currentpage) + 1)
            {
                currentpage = pages.ElementAt(pages.IndexOf(currentpage) + 1);
            }

            return this.internalPaginator.GetPage(currentpage - 1);
        }

        /// <summary>
        /// Pages past the inner paginator's PageCount are dropped. For 5 inner pages and ranges 3–5
        /// and 4–6, the list becomes [3, 4, 5, 5, 3 … ] before cleanup and [3, 4, 5] after it,
        /// giving a count of 3.
        /// </summary>
        public override void ComputePageCount()
        {
            int numberofpages = 0;

            foreach (PageRange range in this.ranges)
            {
                for (int i = range.PageFrom; i <= range.PageTo; i++)
                {
                    if (i <= this.internalPaginator.PageCount)
                    {
                        numberofpages++;
                        this.pages.Add(i);
                    }
                }
            }

            //remove any repeated pages and order by the pages
            this.pages = this.pages.Distinct().OrderBy(n => n).ToList();
            // The running counter counted duplicates, so it is replaced by the size of the
            // distinct list.
            numberofpages = this.pages.Count;

            this.pageCount = numberofpages;
        }

        public override int PageCount
        {
            get { return this.pageCount; }
        }

        /// <summary>
        /// The count is valid only once it has been computed and the wrapped paginator also reports
        /// its own count as valid.
        /// </summary>
        public override bool IsPageCountValid
        {
            get { return this.pageCount != -1 && this.internalPaginator.IsPageCountValid; }
        }

        /// <summary>
        /// The size belongs to the wrapped paginator, so setting it here changes that paginator's
        /// layout.
        /// </summary>
        public override Size PageSize
        {
            get { return this.internalPaginator.PageSize; }
            set { this.internalPaginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return this.internalPaginator.Source; }
        }
    }
}
