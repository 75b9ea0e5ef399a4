/*
 * Extends a WPF grid view column with dependency properties for width limits, sort and group
 * settings, user permissions and original-state values, and passes their changes on to the
 * column's header and parent view. Width, DesiredWidth, MinWidth and MaxWidth each feed
 * UpdateActualWidth, which clamps the chosen width into ActualWidth. Change callbacks call
 * NotifyPropertyChanged with NotificationTarget flags. That method forwards to ColumnHeader for
 * header targets and to ParentView for cell-presenter, cell and item targets. Until ColumnHeader
 * and ParentView are assigned from outside, changes are only stored on the column.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BelveDex
{
  public class TGridViewColumn : GridViewColumn
  {
    #region ProperyKeys
    /// <summary>
    /// DisplayIndex is registered read-only, so only code holding this key can write it, through
    /// the internal DisplayIndex setter. Its callback notifies the header only.
    /// </summary>
    private static readonly DependencyPropertyKey DisplayIndexPropertyKey = DependencyProperty.RegisterReadOnly("DisplayIndex", typeof(int), typeof(TGridViewColumn), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnDisplayIndexChanged)));
    #endregion

    #region DependencyProperties    
    /// <summary>
    /// DesiredWidth is the fallback width that UpdateActualWidth uses while Width is NaN. Changing
    /// it recomputes ActualWidth.
    /// </summary>
    public static readonly DependencyProperty DesiredWidthProperty = DependencyProperty.Register("DesiredWidth", typeof(double), typeof(TGridViewColumn), new FrameworkPropertyMetadata((double)0.0, new PropertyChangedCallback(OnDesiredWidthChanged)));
    public static readonly DependencyProperty CanUserResizeProperty = DependencyProperty.Register("CanUserResize", typeof(bool), typeof(TGridViewColumn), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanUserResizeChanged)));
    public static readonly DependencyProperty CanUserSortProperty = DependencyProperty.Register("CanUserSort", typeof(bool), typeof(TGridViewColumn), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanUserSortChanged)));
    public static readonly DependencyProperty CanUserGroupProperty = DependencyProperty.Register("CanUserGroup", typeof(bool), typeof(TGridViewColumn), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanUserGroupChanged)));
    public static readonly DependencyProperty CanUserReorderProperty = DependencyProperty.Register("CanUserReorder", typeof(bool), typeof(TGridViewColumn), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanUserReorderChanged)));
    /// <summary>
    /// MinWidth defaults to 4 and is always applied as the lower bound in UpdateActualWidth.
    /// </summary>
    public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(TGridViewColumn), new FrameworkPropertyMetadata(4.0, new PropertyChangedCallback(OnMinWidthChanged)));
    /// <summary>
    /// The NaN default leaves the width without an upper bound: UpdateActualWidth skips the
    /// Math.Min step, and the MinWidth/MaxWidth comparisons in the change callbacks are false
    /// against NaN.
    /// </summary>
    public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(TGridViewColumn), new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(OnMaxWidthChanged)));

    /// <summary>
    /// SortDirection defaults to null. A change is reported to the column header only, not to
    /// cells.
    /// </summary>
    public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(TGridViewColumn), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSortDirectionChanged)));
    /// <summary>
    /// GroupDirection is nullable but defaults to Ascending rather than null.
    /// </summary>
    public static readonly DependencyProperty GroupDirectionProperty = DependencyProperty.Register("GoupDirection", typeof(ListSortDirection?), typeof(TGridViewColumn), new FrameworkPropertyMetadata(ListSortDirection.Ascending, new PropertyChangedCallback(OnGroupDirectionChanged)));
    public static readonly DependencyProperty SortPropertyProperty = DependencyProperty.Register("SortProperty", typeof(string), typeof(TGridViewColumn), new FrameworkPropertyMetadata(null));
    public static readonly DependencyProperty GroupPropertyProperty = DependencyProperty.Register("GroupProperty", typeof(string), typeof(TGridViewColumn), new FrameworkPropertyMetadata(null));
    public static readonly DependencyProperty GroupDescriptionHeaderProperty = DependencyProperty.Register("GroupDescriptionHeader", typeof(string), typeof(TGridViewColumn), new FrameworkPropertyMetadata(null));
    /// <summary>
    /// SortIndex has no change callback, so setting it notifies neither the header nor the view.
    /// </summary>
    public static readonly DependencyProperty SortIndexProperty = DependencyProperty.Register("SortIndex", typeof(int), typeof(TGridViewColumn), new PropertyMetadata(0));
    
    
    public static readonly DependencyProperty DisplayIndexProperty = DisplayIndexPropertyKey.DependencyProperty;

    public static readonly DependencyProperty ColumnHeaderProperty = DependencyProperty.Register("ColumnHeader", typeof(TGridViewColumnHeader), typeof(TGridViewColumn), new FrameworkPropertyMetadata(null));
    /// <summary>
    /// ActualWidth is the one width value pushed to the header, the cell presenter and the cells.
    /// UpdateActualWidth writes it.
    /// </summary>
    public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth", typeof(double), typeof(TGridViewColumn), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnActualWidthChanged)));
    public static readonly DependencyProperty IsDefaultSortColumnProperty = DependencyProperty.Register("IsDefaultSortColumn", typeof(bool), typeof(TGridViewColumn), new PropertyMetadata(false));
    public static readonly DependencyProperty DefaultSortDirectionProperty = DependencyProperty.Register("DefaultSortDirection", typeof(ListSortDirection), typeof(TGridViewColumn), new PropertyMetadata(ListSortDirection.Ascending));
    public static readonly DependencyProperty RelativeResizeProperty = DependencyProperty.Register("RelativeResize", typeof(bool), typeof(TGridViewColumn), new PropertyMetadata(false));
    public static readonly DependencyProperty MaxValueSizeProperty = DependencyProperty.Register("MaxValueSize", typeof(bool), typeof(TListView), new PropertyMetadata(true)); // Fenstergrösse wird so verändert, dass längster Inhalt angezeigt wird. Andernfalls listview-weite bleibt wie sie ist
    public static readonly DependencyProperty NewHorizontalContentAlignmentProperty = DependencyProperty.Register("NewHorizontalContentAlignment", typeof(HorizontalAlignment), typeof(TGridViewColumnHeader));
    public static readonly DependencyProperty NewVisibilityProperty = DependencyProperty.Register("NewVisibility", typeof(Visibility), typeof(TGridViewColumnHeader), new PropertyMetadata(Visibility.Visible));
    #endregion

    #region Properties
    /// <summary>
    /// CLR wrapper over MaxValueSizeProperty, read and written through the dependency-property
    /// store.
    /// </summary>
    public bool MaxValueSize
    {
      get { return (bool)GetValue(MaxValueSizeProperty); }
      set { SetValue(MaxValueSizeProperty, value); }
    }
    /// <summary>
    /// Plain auto-property with no change notification. Nothing in this class reads it.
    /// </summary>
    public string CopyProperty { get; set; }

    public bool RelativeResize
    {
      get { return (bool)GetValue(RelativeResizeProperty); }
      set { SetValue(RelativeResizeProperty, value); }
    }

    public bool IsDefaultSortColumn
    {
      get { return (bool)GetValue(IsDefaultSortColumnProperty); }
      set { SetValue(IsDefaultSortColumnProperty, value); }
    }

    public ListSortDirection DefaultSortDirection
    {
      get { return (ListSortDirection)GetValue(DefaultSortDirectionProperty); }
      set { SetValue(DefaultSortDirectionProperty, value); }
    }

    /// <summary>
    /// The setter is internal: outside this assembly ActualWidth can only be read, and
    /// UpdateActualWidth is what writes it here.
    /// </summary>
    public double ActualWidth
    {
      get { return (double)GetValue(ActualWidthProperty); }
      internal set { SetValue(ActualWidthProperty, value); }
    }

    /// <summary>
    /// Computes the effective width. It takes Width unless Width is NaN, falls back to
    /// DesiredWidth, raises the value to MinWidth, then lowers it to MaxWidth when MaxWidth is a
    /// number. Example: Width NaN, DesiredWidth 120, MinWidth 4, MaxWidth 100 gives 100; Width 2
    /// gives 4.
    /// </summary>
    internal void UpdateActualWidth()
    {
      double actualWidth = double.IsNaN(Width) ? DesiredWidth : Width;
      actualWidth = Math.Max(actualWidth, MinWidth);
      if (!double.IsNaN(MaxWidth))
        actualWidth = Math.Min(actualWidth, MaxWidth);
      // Writing only on a real change avoids raising OnActualWidthChanged, and the header,
      // presenter and cell notifications behind it, for an unchanged value.
      if (actualWidth != ActualWidth)
        ActualWidth = actualWidth;
    }

    public double DesiredWidth
    {
      get { return (double)GetValue(DesiredWidthProperty); }
      set { SetValue(DesiredWidthProperty, value); }
    }

    public TGridViewColumnHeader ColumnHeader
    {
      get { return GetValue(ColumnHeaderProperty) as TGridViewColumnHeader; }
      set { SetValue(ColumnHeaderProperty, value); }
    }

    public HorizontalAlignment NewHorizontalContentAlignment
    {
      get { return (HorizontalAlignment)GetValue(NewHorizontalContentAlignmentProperty); }
      set { SetValue(NewHorizontalContentAlignmentProperty, value); }
    }

    /// <summary>
    /// Visibility to apply to the column header. The header is updated only when the value goes
    /// through this CLR setter; a SetValue call on NewVisibilityProperty stores the value without
    /// touching the header.
    /// </summary>
    public System.Windows.Visibility NewVisibility
    {
      get { return (System.Windows.Visibility)GetValue(NewVisibilityProperty); }
      set
      {
        SetValue(NewVisibilityProperty, value);
        // With no header attached yet, the value is only stored on the column.
        if (ColumnHeader != null)
          ColumnHeader.Visibility = value;
      }
    }
    #endregion

    #region ConfigureMode
    #endregion

    static TGridViewColumn()
    {

    }

    public TGridViewColumn()
    {

    }

    /// <summary>
    /// Routes a property change by NotificationTarget flags. The header receives the full target
    /// set, but only when it exists.
    /// </summary>
    internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
    {
      if (TListViewHelper.ShouldNotifyColumnHeader(target))
      {
        if (ColumnHeader != null)
          ColumnHeader.NotifyPropertyChanged(d, e, target);
      }

      // Any of the presenter, cell or item targets sends the change to the parent view, if one is
      // assigned.
      if (TListViewHelper.ShouldNotifyCellPresenter(target) || TListViewHelper.ShouldNotifyCells(target) || TListViewHelper.ShouldNotifyItem(target))
      {
        if (ParentView != null)
          ParentView.NotifyPropertyChanged(d, e, target & ~NotificationTarget.ColumnHeaders);
      }
    }

    /// <summary>
    /// A width change touches the header and the row cells, so all three targets are raised. The
    /// other callbacks below raise ColumnHeaders only.
    /// </summary>
    private static void OnActualWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders | NotificationTarget.CellPresenter | NotificationTarget.Cells);
    }

    private static void OnSortDirectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }

    private static void OnGroupDirectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }


    private static void OnCanUserGroupChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }

    private static void OnCanUserSortChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }

    private static void OnCanUserResizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }

    private static void OnCanUserReorderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }

    private static void OnDisplayIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.NotifyPropertyChanged(sender, e, NotificationTarget.ColumnHeaders);
    }

    /// <summary>
    /// Keeps MinWidth at or below MaxWidth by raising MaxWidth when needed, then recomputes
    /// ActualWidth.
    /// </summary>
    private static void OnMinWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
      {
        // Raising MaxWidth here runs OnMaxWidthChanged, which sees the two values equal and does
        // not adjust MinWidth again, so the pair does not recurse.
        if (column.MinWidth > column.MaxWidth)
          column.MaxWidth = column.MinWidth;

        column.UpdateActualWidth();
      }
    }

    /// <summary>
    /// Mirror of OnMinWidthChanged: lowering MaxWidth below MinWidth pulls MinWidth down to it.
    /// Example: MinWidth 50, then MaxWidth set to 30, gives MinWidth 30 and an ActualWidth of at
    /// most 30.
    /// </summary>
    private static void OnMaxWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
      {
        if (column.MaxWidth < column.MinWidth)
          column.MinWidth = column.MaxWidth;

        column.UpdateActualWidth();
      }
    }

    private static void OnDesiredWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TGridViewColumn column = sender as TGridViewColumn;
      if (column != null)
        column.UpdateActualWidth();
    }

    /// <summary>
    /// Leaving out the base call means the PropertyChanged event of the column is not raised from
    /// this path.
    /// </summary>
    protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      // This code is disabled deliberately since it represents a memory leak if XAML bindings to the GridViewColumn are used
      // If the non-DependencyProperties on TGridViewColumn are changed in the TViewTreeNode then a manual
      // call to RefreshView() is required to reflect the changes - but that should be ok since there are
      // not many situations where the column definition is modified after initial creation other than 
      // when the ConfigureMode changes or something equivalent...
    }

    /// <summary>
    /// Dependency-property changes inherited from GridViewColumn are handled here. The base call
    /// comes first so the base class still processes the change.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      // A direct Width change has to refresh ActualWidth, since DesiredWidth is only a fallback
      // when Width is NaN.
      if (e.Property == GridViewColumn.WidthProperty)
      {
        UpdateActualWidth();
      }
      else if (e.Property == GridViewColumn.CellTemplateProperty || e.Property == GridViewColumn.CellTemplateSelectorProperty)
      {
        // Template changes affect only how cells render, so only the Cells target is raised, and
        // it reaches the parent view rather than the header.
        NotifyPropertyChanged(this, e, NotificationTarget.Cells);
      }
    }


    public ListSortDirection? SortDirection
    {
      get { return GetValue(SortDirectionProperty) as ListSortDirection?; }
      set { SetValue(SortDirectionProperty, value); }
    }

    public ListSortDirection? GroupDirection
    {
      get { return GetValue(GroupDirectionProperty) as ListSortDirection?; }
      set { SetValue(GroupDirectionProperty, value); }
    }

    public string SortProperty
    {
      get { return GetValue(SortPropertyProperty) as string; }
      set { SetValue(SortPropertyProperty, value); }
    }

    /// <summary>
    /// Resolves readable header text by trying several sources in order. A string header is
    /// returned as is. For a TextBlock header, non-blank Text wins. Otherwise it tries the Text of
    /// a TextBlock held as the Content of a ToolTip set on that header. Any other header type
    /// yields the placeholder text.
    /// </summary>
    public string GetHeaderText()
    {

      if (this.Header is string)
        return this.Header.ToString();
      else if (this.Header is TextBlock)
      {
        TextBlock header = Header as TextBlock;

        if (header != null)
        {
          if (!string.IsNullOrWhiteSpace(header.Text))
            return header.Text;
          else
          {
            // The tooltip is used only when it is an actual ToolTip object. If its Content is not
            // a TextBlock, header becomes null and the fallback below is used.
            ToolTip toolTipContainer = header.ToolTip as ToolTip;
            if (toolTipContainer != null)
              header = toolTipContainer.Content as TextBlock;

            if (header != null && !string.IsNullOrWhiteSpace(header.Text))
              return header.Text;
          }
        }

        // Reached when both the header text and the tooltip text are blank, so this returns the
        // original header's blank text.
        return (this.Header as TextBlock).Text;  // Normalfall
      }
      return "[Header:???]";
    }
    public string GroupProperty
    {
      get { return GetValue(GroupPropertyProperty) as string; }
      set { SetValue(GroupPropertyProperty, value); }
    }

    public string GroupDescriptionHeader
    {
      get { return GetValue(GroupDescriptionHeaderProperty) as string; }
      set { SetValue(GroupDescriptionHeaderProperty, value); }
    }

    public int SortIndex
    {
      get { return (int)GetValue(SortIndexProperty); }
      set { SetValue(SortIndexProperty, value); }
    }

    /// <summary>
    /// Readable by anyone, but writable only inside the assembly, through the read-only key.
    /// </summary>
    public int DisplayIndex
    {
      get { return (int)GetValue(DisplayIndexProperty); }
      internal set { SetValue(DisplayIndexPropertyKey, value); }
    }


    public double MinWidth
    {
      get { return (double)GetValue(MinWidthProperty); }
      set { SetValue(MinWidthProperty, value); }
    }

    public double MaxWidth
    {
      get { return (double)GetValue(MaxWidthProperty); }
      set { SetValue(MaxWidthProperty, value); }
    }

    public bool CanUserResize
    {
      get { return (bool)GetValue(CanUserResizeProperty); }
      set { SetValue(CanUserResizeProperty, value); }
    }

    public bool CanUserSort
    {
      get { return (bool)GetValue(CanUserSortProperty); }
      set { SetValue(CanUserSortProperty, value); }
    }

    public bool CanUserGroup
    {
      get { return (bool)GetValue(CanUserGroupProperty); }
      set { SetValue(CanUserGroupProperty, value); }
    }

    public bool CanUserReorder
    {
      get { return (bool)GetValue(CanUserReorderProperty); }
      set { SetValue(CanUserReorderProperty, value); }
    }

    /// <summary>
    /// Set from outside. While it is null, NotifyPropertyChanged does not forward any presenter,
    /// cell or item changes.
    /// </summary>
    public TGridView ParentView { get; set; }

    /// <summary>
    /// The Orig* values are plain auto-properties with no change notification. Nothing in this
    /// class reads or restores them.
    /// </summary>
    public int OrigOrder { get; set; }
    public double OrigWidth { get; set; }

    public ListSortDirection? OrigSortDirection { get; set; }
    public int OrigSortIndex { get; set; }
    public ListSortDirection OrigDefaultSortDirection { get; set; }
    public bool OrigIsDefaultSortColumn { get; set; }
  }
}
