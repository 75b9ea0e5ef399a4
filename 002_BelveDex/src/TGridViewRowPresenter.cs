/*
 * Lays out one list row as an items control whose items are copies of the row's data item, one per
 * grid column, so each generated TGridViewCell shows the column at the same index. When the
 * template is applied the row registers with its TListViewItem and takes that item's DataContext
 * as Item. Item changes create or update a TMultipleCopiesCollection sized to the column count,
 * and column collection changes are mirrored into it. Property notifications are forwarded to
 * every prepared cell through a linked tracking list.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Automation.Peers;

namespace BelveDex
{
    public class TGridViewRowPresenter : ItemsControl
    {
        /// <summary>
        /// Head of the linked list of prepared cells; each cell joins on prepare and leaves on
        /// clear through its Tracker, which updates this field by ref.
        /// </summary>
        private ContainerTracking<TGridViewCell> _cellTrackingRoot;

        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(object),
                                        typeof(TGridViewRowPresenter),
                                        new PropertyMetadata(null, OnItemChanged)
                                        );
        /// <summary>
        /// Last column collection found, still returned by Columns when the owning list view can no
        /// longer be reached.
        /// </summary>
        private GridViewColumnCollection savedColumns;

        /// <summary>
        /// Cells are laid out left to right in a plain horizontal StackPanel, so every column's
        /// cell is realized.
        /// </summary>
        static TGridViewRowPresenter()
        {
            UIElement.FocusableProperty.OverrideMetadata(typeof(TGridViewRowPresenter), new FrameworkPropertyMetadata(false));
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(TGridViewRowPresenter), new FrameworkPropertyMetadata(new ItemsPanelTemplate(factory)));
        }

        /// <summary>
        /// Null unless this row is templated by a TListViewItem.
        /// </summary>
        private TListViewItem OwningItem
        {
            get
            {
                if (TemplatedParent is TListViewItem)
                    return TemplatedParent as TListViewItem;
                return null;
            }
        }

        /// <summary>
        /// Seeding Item from the row's DataContext triggers OnItemChanged, which builds the cell
        /// source.
        /// </summary>
        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();

            TListViewItem owningItem = OwningItem;
            if (owningItem != null)
            {
                owningItem.RowPresenter = this;
                Item = owningItem.DataContext;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Taken from the GridView of the owning item's ParentListView, or of the nearest ListView
        /// ancestor when that is null, and each successful lookup refreshes savedColumns.
        /// </summary>
        private GridViewColumnCollection Columns
        {
            get
            {
                TListViewItem owningItem = OwningItem;
                ListView listView = owningItem == null ? null : owningItem.ParentListView ?? Helper.FindVisualParent<ListView>(owningItem);
                if (listView != null)
                {
                    savedColumns = (listView.View as GridView).Columns;
                }
                return savedColumns;
            }
        }

        /// <summary>
        /// Keeps the number and order of copies, and so of cells, in step with the columns.
        /// </summary>
        protected internal virtual void OnColumnsChanged(GridViewColumnCollection columns, NotifyCollectionChangedEventArgs e)
        {
            TMultipleCopiesCollection mcc = ItemsSource as TMultipleCopiesCollection;
            if (mcc != null)
                mcc.MirrorCollectionChange(e);
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TGridViewRowPresenter owner = d as TGridViewRowPresenter;
            if (owner != null)
                owner.OnItemChanged(e);
        }
        /// <summary>
        /// Nothing happens while no columns are known. The first item builds one copy per column;
        /// later items only replace the copied object, keeping the count. Example: with 5 columns
        /// an item yields 5 entries that are all the same object.
        /// </summary>
        protected virtual void OnItemChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Columns != null)
            {
                TMultipleCopiesCollection mcc = ItemsSource as TMultipleCopiesCollection;
                if (mcc == null)
                {
                    mcc = new TMultipleCopiesCollection(e.NewValue, Columns.Count);
                    ItemsSource = mcc;
                }
                else
                {
                    mcc.CopiedItem = e.NewValue;
                }
            }
        }

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// Only a TGridViewCell item serves as its own container; the copies each get a new cell.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TGridViewCell;
        }

        /// <summary>
        /// The list view's VerticalCellAlignment is applied only when it differs from Center;
        /// otherwise the cell keeps its default.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            if (OwningItem != null && OwningItem.ParentListView != null && OwningItem.ParentListView.VerticalCellAlignment != VerticalAlignment.Center)
                return new TGridViewCell() { VerticalAlignment = OwningItem.ParentListView.VerticalCellAlignment };
            return new TGridViewCell();
        }
        /// <summary>
        /// Sets a cell up once, while its Column is null. The column is chosen by the cell's
        /// container index, its DisplayMemberBinding is bound to Content or else a Binding with an
        /// empty path showing the whole data item, and the cell then joins the tracking list.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {

            TGridViewCell cell = element as TGridViewCell;
            if (cell != null && cell.Column == null)
            {
                TGridViewColumn column = Columns[ItemContainerGenerator.IndexFromContainer(cell)] as TGridViewColumn;
                BindingBase binding = column.DisplayMemberBinding;
                if (binding != null)
                    cell.SetBinding(ContentControl.ContentProperty, binding);
                else
                    cell.SetBinding(ContentControl.ContentProperty, new Binding(""));
                cell.Column = column;
                cell.Tracker.StartTracking(ref _cellTrackingRoot);

            }
        }
        /// <summary>
        /// Resets Column to null so PrepareContainerForItemOverride sets the cell up again when the
        /// container is reused.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            TGridViewCell cell = element as TGridViewCell;
            if (cell != null)
            {
                cell.Tracker.StopTracking(ref _cellTrackingRoot);
                BindingOperations.ClearBinding(cell, ContentControl.ContentProperty);
                cell.Column = null;
            }
        }

        /// <summary>
        /// A DataContext change aimed at the cell presenter becomes the new Item, reaching the
        /// cells through the copies collection; notifications aimed at cells go to each tracked
        /// cell.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {


            if (TListViewHelper.ShouldNotifyCellPresenter(target) && e.Property == DataContextProperty)
                this.Item = e.NewValue;

            if (TListViewHelper.ShouldNotifyCells(target))
            {
                for (ContainerTracking<TGridViewCell> tracking = _cellTrackingRoot; tracking != null; tracking = tracking.Next)
                {
                    tracking.Container.NotifyPropertyChanged(d, e, target);
                }
            }
        }
    }


}
