/*
 * A content control for one grid cell whose template, selector, visibility and width follow its
 * TGridViewColumn. Setting Column copies the column's cell template and selector, and a column
 * whose NewVisibility is not Visible collapses the cell to zero width. Later column changes arrive
 * through NotifyPropertyChanged. Width follows Column.ActualWidth whenever DataContext or Column
 * changes. MeasureOverride measures content without limits; while the header's
 * ShouldFitToLargestText counter is positive it may widen the column's DesiredWidth, and when the
 * list's AutoWidth is on it asks the column to recompute its width after layout.
 */
namespace BelveDex
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	public class TGridViewCell : ContentControl
	{
		#region Public Members

		#region Properties

		#region Column

		public TGridViewColumn Column
		{
			get { return GetValue(ColumnProperty) as TGridViewColumn; }
			set { this.SetValue(ColumnProperty, value); }
		}

		public static readonly DependencyProperty ColumnProperty =
			DependencyProperty.Register("Column", typeof(TGridViewColumn), typeof(TGridViewCell),
				new FrameworkPropertyMetadata((TGridViewColumn)null,
									new PropertyChangedCallback(OnColumnChanged)));

		private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as TGridViewCell;
			if (control != null)
			{
				control.OnColumnChanged(e);
			}
		}

		/// <summary>
		/// A null new column leaves the current templates in place. ClearValue, instead of
		/// assigning null, drops the local value so a style or inherited value can apply again.
		/// </summary>
		protected virtual void OnColumnChanged(DependencyPropertyChangedEventArgs e)
		{
			var col = e.NewValue as TGridViewColumn;

			if (col != null)
			{
				var template = col.CellTemplate;
				if (template == null)
				{
					ClearValue(ContentTemplateProperty);
				}
				else
				{
					ContentTemplate = template;
				}

				var templateSelector = col.CellTemplateSelector;
				if (templateSelector == null)
				{
					ClearValue(ContentTemplateSelectorProperty);
				}
				else
				{
					ContentTemplateSelector = templateSelector;
				}

				// MaxWidth 0 hides a column's cell while the cell stays in the row.
				if (col.NewVisibility != Visibility.Visible)
				{
					this.MaxWidth = 0d;
				}
				else
				{
					this.MaxWidth = double.MaxValue;
				}
			}
		}

		#endregion Column

		#endregion Properties

		#endregion Public Members

		#region Internals

		internal ContainerTracking<TGridViewCell> Tracker
		{
			get { return _tracker; }
		}

		#endregion Internals

		#region Privates

		private ContainerTracking<TGridViewCell> _tracker;

		static TGridViewCell()
		{
			// Cells default to 2 units of horizontal padding and snap to device pixels.
			PaddingProperty.OverrideMetadata(typeof(TGridViewCell),
				new FrameworkPropertyMetadata(new Thickness(2, 0, 2, 0)));

			SnapsToDevicePixelsProperty.OverrideMetadata(typeof(TGridViewCell),
	new FrameworkPropertyMetadata(true));

		}

		public TGridViewCell()
		{
			_tracker = new ContainerTracking<TGridViewCell>(this);
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Width is re-synced when the row's data changes and when a new column is set; the
			// inequality check avoids setting the same width again.
			if (e.Property == FrameworkElement.DataContextProperty && this.Column != null)
			{
				if (this.Width != this.Column.ActualWidth)
				{
					this.Width = this.Column.ActualWidth;
				}
			}
			else if (e.Property == ColumnProperty && e.NewValue != null 
				&& this.Width != this.Column.ActualWidth)
			{
				this.Width = this.Column.ActualWidth;
			}
		}

		internal void NotifyPropertyChanged(DependencyObject d

			, DependencyPropertyChangedEventArgs e
			, NotificationTarget target)
		{
			// Only an ActualWidth change from this cell's own column resizes it, while template
			// and selector changes are read from d, whichever object sent them.
			if (TListViewHelper.ShouldNotifyCells(target))
			{
				if (e.Property == TGridViewColumn.ActualWidthProperty
					&& d == this.Column)
				{
					this.Width = this.Column.ActualWidth;
				}
				else if (e.Property == GridViewColumn.CellTemplateProperty)
				{
					var template = d.GetValue(e.Property) as DataTemplate;
					if (template == null)
					{
						ClearValue(ContentTemplateProperty);
					}
					else
					{
						ContentTemplate = template;
					}

				}
				else if (e.Property == GridViewColumn.CellTemplateSelectorProperty)
				{
					var templateSelector = d.GetValue(e.Property) as DataTemplateSelector;
					if (templateSelector == null)
					{
						ClearValue(ContentTemplateSelectorProperty);
					}
					else
					{
						ContentTemplateSelector = templateSelector;
					}
				}
			}
		}

		/// <summary>
		/// Null until the first measure with a ParentView, then caches the list's AutoWidth for the
		/// rest of the cell's life.
		/// </summary>
		Nullable<bool> _bDoAutoWidth = null;

		protected override Size MeasureOverride( Size constraint)
		{
		    // Infinite space makes the desired width reflect the full content, not the current
		    // column width.
		    Size desiredSize = base.MeasureOverride(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

		    // This test runs before the null check on Column, so it checks Column and
		    // ColumnHeader itself.
		    if (_bDoAutoWidth == false && (Column == null || Column.ColumnHeader == null
				|| Column.ColumnHeader.ShouldFitToLargestText <= 0))
				return desiredSize;

		    if (Column != null)
		    {
		        if (Column.ParentView != null)
		        {
		            if (!_bDoAutoWidth.HasValue)
						_bDoAutoWidth = Column.ParentView.ParentListView.AutoWidth;

		            if (Column.ColumnHeader != null
						&& Column.ColumnHeader.ShouldFitToLargestText > 0)
		            {
		                double liFreeWidth = Column.ParentView.ParentListView.FreeWidth;

		                // Example: with DesiredWidth 80, content 120 wide raises DesiredWidth to
		                // 120, while content 60 wide reports the column's ActualWidth.
		                if (desiredSize.Width > Column.DesiredWidth)
		                {
		                    if (liFreeWidth > 0 && Column.MaxValueSize
								|| Column.ColumnHeader.ShouldFitToLargestText > 0)
		                        Column.DesiredWidth = desiredSize.Width;
		                    else
		                        desiredSize.Width = Column.ActualWidth;
						}
		                else
		                    desiredSize.Width = Column.ActualWidth;

		                // Each measured cell uses up one unit of the counter: a value of 3 lets
		                // the next three cell measures widen the column, and after that cells stop
		                // doing so.
		                if (Column.ColumnHeader != null
							&& Column.ColumnHeader.ShouldFitToLargestText > 0)
		                    Column.ColumnHeader.ShouldFitToLargestText--;
					}

		        }
		    }

		    // With AutoWidth on, the column recomputes its width once the current layout pass is
		    // done.
		    if (_bDoAutoWidth == true)
				LayoutUpdated += OnLayoutUpdated;

			return desiredSize;
		}

		/// <summary>
		/// Unsubscribes itself, so each subscription triggers only one recomputation.
		/// </summary>
		private void OnLayoutUpdated( object sender, EventArgs e)
		{
		    if (Column != null)
		    {
		        Column.UpdateActualWidth();
		    }

		    LayoutUpdated -= OnLayoutUpdated;
		}


		#endregion Privates
	}
}
