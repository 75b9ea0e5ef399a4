/*
 * Extends GridView for use inside a TListView: it keeps its TGridViewColumn children linked to
 * itself, routes property-change notifications, and turns column clicks into sorting or grouping
 * of the parent list's default collection view. The constructor subscribes to Columns changes, so
 * added columns get ParentView and DisplayIndex, and the parent TListView hears about every
 * change. PerformGroupOrSort chooses sort or group by the Alt key, raises Sorting or Grouping,
 * falls back to DefaultSort or DefaultGroup when no handler sets Handled, then refreshes the
 * list's Items. Shift keeps existing descriptions and Control removes the column's own.
 * OnColumnResizeStarted snapshots widths so OnColumnResizeCompleted can restore them on cancel.
 */
namespace BelveDex
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using DraleRia;

	public class TGridView : GridView
	{
		#region Public Members

		#region Properties

		#region ParentListView

		/// <summary>
		/// Set by the owning list; while it is null, DefaultSort, DefaultGroup, DoNoGroup and the
		/// refresh steps do nothing, and GetFilteredList returns null.
		/// </summary>
		public TListView ParentListView
		{
			get;
			set;
		}

		#endregion ParentListView

		#region CanUserResizeColumns

		public static readonly DependencyProperty CanUserResizeColumnsProperty =
			DependencyProperty.Register("CanUserResizeColumns", typeof(bool), typeof(TGridView),
				new FrameworkPropertyMetadata(true));

		public bool CanUserResizeColumns
		{
			get { return (bool)GetValue(CanUserResizeColumnsProperty); }
			set { SetValue(CanUserResizeColumnsProperty, value); }
		}

		#endregion CanUserResizeColumns

		#region CanUserSortColumns

		/// <summary>
		/// Checked by PerformGroupOrSort before any sort runs; default true.
		/// </summary>
		public static readonly DependencyProperty CanUserSortColumnsProperty =
			DependencyProperty.Register("CanUserSortColumns", typeof(bool), typeof(TGridView),
				new FrameworkPropertyMetadata(true));

		public bool CanUserSortColumns
		{
			get { return (bool)GetValue(CanUserSortColumnsProperty); }
			set { SetValue(CanUserSortColumnsProperty, value); }
		}

		#endregion CanUserSortColumns

		#region CanUserGroupColumns

		/// <summary>
		/// Checked by PerformGroupOrSort before an Alt-click grouping runs; DoGroupForColumn does
		/// not consult it.
		/// </summary>
		public static readonly DependencyProperty CanUserGroupColumnsProperty =
			DependencyProperty.Register("CanUserGroupColumns", typeof(bool), typeof(TGridView),
				new FrameworkPropertyMetadata(true));

		public bool CanUserGroupColumns
		{
			get { return (bool)GetValue(CanUserGroupColumnsProperty); }
			set { SetValue(CanUserGroupColumnsProperty, value); }
		}

		#endregion CanUserGroupColumns

		#endregion Properties

		#endregion Public Members

		#region Notifications

		#region CollectionChanged

		/// <summary>
		/// Add, Remove and Reset share one branch; Move only re-indexes; Replace matches neither
		/// branch and reaches only the parent notification at the end.
		/// </summary>
		private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add
				|| e.Action == NotifyCollectionChangedAction.Remove
				|| e.Action == NotifyCollectionChangedAction.Reset)
			{
				// Detached columns lose their back-reference so they no longer report to this
				// view.
				if (e.OldItems != null)
				{
					foreach (var c in e.OldItems)
					{
						if (c is TGridViewColumn)
							((TGridViewColumn)c).ParentView = null;
					}
				}

				if (e.NewItems != null)
				{
					foreach (var c in e.NewItems)
					{
						if (c is TGridViewColumn)
						{
							var col = (TGridViewColumn)c;

							col.ParentView = this;
							// DisplayIndex mirrors the column's position in Columns at this
							// moment, e.g. a column appended as the third one gets 2.
							col.DisplayIndex = Columns.IndexOf(col);
						}
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Move)
			{
				// Only the moved columns are re-indexed here.
				if (e.NewItems != null)
				{
					foreach (var c in e.NewItems)
					{
						if (c is TGridViewColumn)
						{
							var col = (TGridViewColumn)c;
							col.DisplayIndex = Columns.IndexOf(col);
						}
					}
				}
			}

			// Runs after the ParentView and DisplayIndex updates, so the parent list sees columns
			// already linked and indexed.
			if (ParentListView != null)
			{
				ParentListView.OnColumnsChanged(Columns, e);
			}
		}

		#endregion CollectionChanged

		#endregion Notifications

		#region Resources

		#region TGridViewScrollViewerStyleKey

		public static readonly ComponentResourceKey TGridViewScrollViewerStyleKey = new ComponentResourceKey(typeof(TGridView), "TGridViewScrollViewer");

		#endregion TGridViewScrollViewerStyleKey

		/// <summary>
		/// A TListView with this view takes the TListView style of the theme (group panel, headers,
		/// TGridViewScrollViewer), and its rows the TListViewItem style.
		/// </summary>
		protected override object DefaultStyleKey
		{
			get { return typeof(TListView); }
		}

		protected override object ItemContainerDefaultStyleKey
		{
			get { return typeof(TListViewItem); }
		}

		#endregion Resources

		#region Constructors

		static TGridView()
		{
		}

		public TGridView()
		{
			// Get notifications when there is a change to my columns collection.
			this.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
		}

		#endregion Constructors

		#region Internals

		/// <summary>
		/// Column and header targets fan out to every TGridViewColumn; when either of those checks
		/// passes, the cell-presenter, item and cells checks are not consulted. Targets matching
		/// none of the checks are dropped.
		/// </summary>
		internal void NotifyPropertyChanged(DependencyObject d

			, DependencyPropertyChangedEventArgs e
			, NotificationTarget target)
		{
			if (TListViewHelper.ShouldNotifyColumn(target)
				|| TListViewHelper.ShouldNotifyColumnHeader(target))
			{
				foreach (var c in this.Columns)
				{
					if (c is TGridViewColumn)
					{
						((TGridViewColumn)c).NotifyPropertyChanged(d, e, target);
					}
				}
			}
			else if (TListViewHelper.ShouldNotifyCellPresenter(target)
				|| TListViewHelper.ShouldNotifyItem(target)
				|| TListViewHelper.ShouldNotifyCells(target))
			{
				// ParentListView is dereferenced without a check, so it must be set before a cell,
				// item or cell-presenter notification arrives.
				this.ParentListView.NotifyPropertyChanged(d, e, target);
			}
		}

		#region Sorting

		public event TGridViewSortingEventHandler Sorting;
		public event TGridViewGroupingEventHandler Grouping;

		protected virtual void OnSorting(TGridViewSortingEventArgs eventArgs)
		{
			// Handled is reset first, so a handler that sets it true is the only way to suppress
			// DefaultSort.
			eventArgs.Handled = false;

			if (Sorting != null)
			{
				Sorting(this, eventArgs);
			}

			if (!eventArgs.Handled)
			{
				DefaultSort(eventArgs);
			}
		}

		protected virtual void OnGrouping(TGridViewGroupingEventArgs eventArgs)
		{
            // Same contract as OnSorting: any Grouping handler that sets Handled skips
            // DefaultGroup.
            eventArgs.Handled = false;

			if (Grouping != null)
			{
				Grouping(this, eventArgs);
			}

			if (!eventArgs.Handled)
			{
				DefaultGroup(eventArgs);
			}
		}

		/// <summary>
		/// Called when it is necessary to group a column.
		/// </summary>
		/// <param name="e">Details about the grouping request.</param>
		private void DefaultGroup(TGridViewGroupingEventArgs e)
		{
			if (this.ParentListView == null)
			{
				return;
			}

			// Grouping acts on the default view of ItemsSource, which is the view the list's items
			// are drawn from.
			var view = CollectionViewSource.GetDefaultView(this.ParentListView.ItemsSource);

			if (view != null)
			{
				var col = e.GroupColumn;
				// The direction comes from the column's SortDirection: Ascending there yields
				// Descending, while Descending or null yields Ascending.
				var dir = ListSortDirection.Ascending;

				if (col.SortDirection != null
					&& col.SortDirection == ListSortDirection.Ascending)
				{
					dir = ListSortDirection.Descending;
				}

				// Without Shift, and unless the request is manual, existing groups are cleared so
				// this column replaces them; Shift or a manual request adds a further group level.
				if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift &&
                    !e.IsManualGroup)
				{
					view.GroupDescriptions.Clear();
				}

				col.GroupDirection = dir;

				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					// ToList copies the matches first, so removing from GroupDescriptions does not
					// break the enumeration.
					foreach (var o in view.GroupDescriptions.OfType<TGroupDescription>().ToList())
					{ 
						if (o.PropertyName == col.GroupProperty)
							view.GroupDescriptions.Remove(o);
					}
				}
				else
				{
					AddToOrUpdateGroupDescriptions(view, col);
				}

				// Handled is only set when a view exists, so a list without a default view leaves
				// the request unhandled.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Updates the direction of the first TGroupDescription with the column's GroupProperty and
		/// stops there; otherwise appends a new one labelled with GroupDescriptionHeader, or the
		/// header text when that is null. Group descriptions of other types are ignored, and
		/// nothing is added while GroupDirection is null.
		/// </summary>
		public static void AddToOrUpdateGroupDescriptions(ICollectionView view, TGridViewColumn col)
		{
			foreach (var o in view.GroupDescriptions.OfType<TGroupDescription>())
			{
				if (o.PropertyName == col.GroupProperty)
				{
					if (col.GroupDirection.HasValue)
						o.Direction = col.GroupDirection.Value;

					return;
				}
			}

			if (col.GroupDirection.HasValue)
			{
                if (col.GroupDirection.HasValue)
                {
                    view.GroupDescriptions.Add(new TGroupDescription(col.GroupProperty, col.GroupDirection.Value, 
                        (col.GroupDescriptionHeader != null) ? col.GroupDescriptionHeader : col.GetHeaderText()));
                }
			}
		}

		/// <summary>
		/// Called when it is necessary to sort a column.
		/// </summary>
		/// <param name="e">Detils about the sorting request.</param>
		private void DefaultSort(TGridViewSortingEventArgs e)
		{
			if (this.ParentListView == null)
			{
				return;
			}

			// Sorting needs the TSortDescriptions of a TCollectionView; any other view type leaves
			// the request unhandled.
			var view = CollectionViewSource.GetDefaultView(this.ParentListView.ItemsSource) as TCollectionView;

			if (view != null)
			{
				var col = e.SortColumn;
				var dir = ListSortDirection.Ascending;

				if (col.SortDirection != null
					&& col.SortDirection == ListSortDirection.Ascending)
				{
					dir = ListSortDirection.Descending;
				}

				// Without Shift the sort starts over from this column alone; with Shift it becomes
				// one more sort level.
				if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
				{
					view.TSortDescriptions.Clear();
				}

				col.SortDirection = dir;

				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					// Clearing SortDirection first is what lets RemoveFromSortDescriptions remove
					// the entry, since that method only removes when the direction is null.
					col.SortDirection = null;
					RemoveFromSortDescriptions(view, col);
				}
				else
				{
					AddToOrUpdateSortDescriptions(view, col);
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// A matching description keeps its SortIndex and only changes direction. A new one gets a
		/// 1-based index: with two descriptions present, the added column gets SortIndex 3.
		/// </summary>
		private void AddToOrUpdateSortDescriptions(TCollectionView view, TGridViewColumn col)
		{
			foreach (var o in view.TSortDescriptions)
			{
				if (o.PropertyName == col.SortProperty)
				{
					if (col.SortDirection.HasValue)
						o.Direction = col.SortDirection.Value;

					return;
				}
			}

			if (col.SortDirection.HasValue
				&& col.SortProperty != null)
			{
				col.SortIndex = view.TSortDescriptions.Count + 1;
				view.TSortDescriptions.Add(new TSortDescription(col.SortProperty, col.GetHeaderText(), col.SortDirection.Value, col.SortIndex));
			}
		}

		private void RemoveFromSortDescriptions(TCollectionView view, TGridViewColumn col)
		{
			// Removes the first description whose property matches, but only if the column has no
			// direction; the copy from ToList allows removal during the loop.
			foreach (var o in view.TSortDescriptions.ToList())
			{
				if (o.PropertyName == col.SortProperty)
				{
					if (col.SortDirection.HasValue)
						break;

					view.TSortDescriptions.Remove(o);
					return;
				}
			}

			return;
		}

		#endregion Sorting

        public void DoNoGroup()
        {
			var lv = ParentListView;

            if (lv != null)
            {
                lv.Items.GroupDescriptions.Clear();
            }
        }

		/// <summary>
		/// Returns whatever the parent list flattens, or null when there is no parent list.
		/// </summary>
		public System.Collections.ArrayList GetFilteredList()
		{
			var lv = ParentListView;

			if (lv != null)
			{
				return lv.GetFlattenedList();
			}

			return null;
		}

        /// <summary>
        /// Marks the request as manual so DefaultGroup keeps existing groups even without Shift.
        /// </summary>
        public void DoGroupForColumn(TGridViewColumn groupColumn)
        {
            PrepareForGroup(groupColumn);

            var e = new TGridViewGroupingEventArgs(groupColumn);
            e.IsManualGroup = true;

            OnGrouping(e);

			var lv = ParentListView;

			// If the refresh throws InvalidOperationException, group descriptions are cleared so
			// the list can show its items again, and the error is rethrown wrapped with a message.
			if (lv != null && lv.Items.NeedsRefresh)
			{
				try
				{
					lv.Items.Refresh();
				}
				catch (InvalidOperationException ex)
				{
					lv.Items.GroupDescriptions.Clear();
					throw new InvalidOperationException("Möglicherweise eine falsche GroupDescription!", ex);
				}
			}
        }

        /// <summary>
        /// Without Alt a click sorts, if sorting is allowed and SortProperty is not empty; with Alt
        /// it groups under the same kind of checks. A column that cannot sort does nothing on a
        /// plain click and does not fall back to grouping. For example, Alt-click on a column with
        /// GroupProperty "Name" and grouping enabled groups by Name.
        /// </summary>
        internal void PerformGroupOrSort(TGridViewColumn sortColumn)
        {
			if (CanUserSortColumns &&
				sortColumn.CanUserSort &&
                !String.IsNullOrEmpty(sortColumn.SortProperty) &&
                (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
			{
				PrepareForSort(sortColumn);

				var e = new TGridViewSortingEventArgs(sortColumn);

				OnSorting(e);

				var lv = ParentListView;

				if (lv != null && lv.Items.NeedsRefresh)
				{
					try
					{
						lv.Items.Refresh();
					}
					catch (InvalidOperationException ex)
					{
						// The sort descriptions are cleared before rethrowing, so the list is left
						// unsorted instead of stuck on a description that fails.
						lv.Items.SortDescriptions.Clear();
						throw new InvalidOperationException("Möglicherweise eine falsche SortDescription!", ex);
					}
				}
			}
            else if (CanUserGroupColumns &&
                    sortColumn.CanUserGroup &&
                    !String.IsNullOrEmpty(sortColumn.GroupProperty) &&
                    (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                PrepareForGroup(sortColumn);

                var e = new TGridViewGroupingEventArgs(sortColumn);

                OnGrouping(e);

				var lv = ParentListView;

				if (lv != null && lv.Items.NeedsRefresh)
				{
					try
					{
						lv.Items.Refresh();
					}
					catch (InvalidOperationException ex)
					{
						lv.Items.GroupDescriptions.Clear();
						throw new InvalidOperationException("Möglicherweise eine falsche GroupDescription!", ex);
					}
				}

            }
        }

		#region Preparation

		/// <summary>
		/// Without Shift every other column's SortDirection is cleared, so only the clicked column
		/// keeps a direction. The foreach casts each entry, so every column in Columns must be a
		/// TGridViewColumn.
		/// </summary>
		private void PrepareForSort(TGridViewColumn sortColumn)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
			{
				return;
			}

			if (this.Columns != null)
			{
				foreach (TGridViewColumn column in Columns)
				{
					if (column != sortColumn)
					{
						column.SortDirection = null;
					}
				}
			}
		}

		private void PrepareForGroup(TGridViewColumn sortColumn)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
			{
				return;
			}

		}

		#endregion Preparation

		#region ColumnResizing

		/// <summary>
		/// Holds widths only between OnColumnResizeStarted and OnColumnResizeCompleted; null
		/// otherwise.
		/// </summary>
		private Dictionary<TGridViewColumn, double> _originalWidthsForResize;

		internal void OnColumnResizeStarted()
		{
			_originalWidthsForResize = new Dictionary<TGridViewColumn, double>();
			foreach (TGridViewColumn column in Columns)
			{
				_originalWidthsForResize[column] = column.Width;
			}
		}

		internal void OnColumnResizeCompleted(bool cancel)
		{
			// Only a cancelled resize restores widths. Columns added after the snapshot have no
			// entry and keep their current width.
			if (cancel && _originalWidthsForResize != null)
			{
				foreach (TGridViewColumn column in Columns)
				{
					if (_originalWidthsForResize.ContainsKey(column))
						column.Width = _originalWidthsForResize[column];
				}
			}
			_originalWidthsForResize = null;
		}

		/// <summary>
		/// Clamps the drag so the column stays within MinWidth and MaxWidth. Example: ActualWidth
		/// 100, MinWidth 50 and a change of -70 gives 30, below the minimum, so the change becomes
		/// -50 and Width is set to 50.
		/// </summary>
		internal void RecomputeColumnWidthsOnColumnResize(TGridViewColumn resizingColumn, double horizontalChange)
		{
			double originalWidth = resizingColumn.ActualWidth;
			double newWidth = originalWidth + horizontalChange;

			// Check min and max widths
			if (newWidth < resizingColumn.MinWidth)
			{
				horizontalChange = resizingColumn.MinWidth - originalWidth;
			}
			else if (newWidth > resizingColumn.MaxWidth)
			{
				horizontalChange = resizingColumn.MaxWidth - originalWidth;

			}

			// Set the new column width.
			resizingColumn.Width = resizingColumn.ActualWidth + horizontalChange;
		}

		#endregion ColumnResizing

		#endregion Internals
	}
}
