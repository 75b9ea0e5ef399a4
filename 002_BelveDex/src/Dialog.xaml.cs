/*
 * Provides the column header button for a custom grid view and a button for one entry of its
 * grouping panel. The header mirrors its column's sort direction and display index through
 * read-only dependency properties whose values come from coercion, which the column re-triggers
 * through NotifyPropertyChanged. Left and right Thumb grippers from the control template are wired
 * in OnApplyTemplate. Their drags and double-clicks are routed to the header whose column should
 * change and then to the parent TGridView. Header clicks ask the view to sort or group. Both
 * classes pass mouse input to their parent presenter or panel and reset Handled so routing
 * continues. A group item click flips its group description's direction and refreshes the panel's
 * collection view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DAL;
using DraleRia;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace BelveDex
{
    /// <summary>
    /// The two named Thumb parts are optional: each gripper is wired and shown only if the template
    /// supplies it.
    /// </summary>
    [TemplatePart(Name = LeftHeaderGripperTemplateName, Type = typeof(Thumb))]
    [TemplatePart(Name = RightHeaderGripperTemplateName, Type = typeof(Thumb))]
    public class TGridViewColumnHeader:ButtonBase
    {
        #region DependencyPropertyKeys

        /// <summary>
        /// Column is settable only inside the assembly through this key, so outside code can read
        /// the header's column but not replace it.
        /// </summary>
        internal static readonly DependencyPropertyKey ColumnPropertyKey = DependencyProperty.RegisterReadOnly("Column", typeof(TGridViewColumn),
                                        typeof(TGridViewColumnHeader), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// DisplayIndex and SortDirection have no public setter. Their values come from the coerce
        /// callbacks, which return the column's own value whenever a column is attached and ignore
        /// the value passed in.
        /// </summary>
        private static readonly DependencyPropertyKey DisplayIndexPropertyKey = DependencyProperty.RegisterReadOnly("DisplayIndex", typeof(int),
                                        typeof(TGridViewColumnHeader), new FrameworkPropertyMetadata(0, OnDisplayIndexChanged, OnCoerceDisplayIndex));
        private static readonly DependencyPropertyKey SortDirectionPropertyKey = DependencyProperty.RegisterReadOnly("SortDirection", typeof(ListSortDirection?),
                                        typeof(TGridViewColumnHeader), new PropertyMetadata(null, null, OnCoerceSortDirection));

        #endregion DependencyPropertyKeys

        #region Public Constructors
        /// <summary>
        /// Registers a default style keyed to this type, which is where the gripper template parts
        /// come from. Headers are not focusable by default.
        /// </summary>
        static TGridViewColumnHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TGridViewColumnHeader), new FrameworkPropertyMetadata(typeof(TGridViewColumnHeader)));
            FocusableProperty.OverrideMetadata(typeof(TGridViewColumnHeader), new FrameworkPropertyMetadata(false));
        }

        #endregion Public Constructors

        #region Private Methods
        /// <summary>
        /// Returns the attached column's SortDirection. With no column it keeps the incoming value,
        /// which is null by default.
        /// </summary>
        private static object OnCoerceSortDirection(DependencyObject sender, object value)
        {
            TGridViewColumnHeader header = sender as TGridViewColumnHeader;
            if (header != null && header.TColumn != null)
            {
                return header.TColumn.SortDirection;
            }
            return value;
        }
        /// <summary>
        /// Mirrors the column's DisplayIndex. Without a column the metadata default of 0 stays.
        /// </summary>
        private static object OnCoerceDisplayIndex(DependencyObject sender, object value)
        {
            TGridViewColumnHeader header = sender as TGridViewColumnHeader;
            if (header != null && header.TColumn != null)
            {
                return header.TColumn.DisplayIndex;
            }
            return value;
        }
        /// <summary>
        /// A left gripper's visibility depends on the column just before it in Columns. When this
        /// column moves, both its own left gripper and the next column's left gripper are
        /// refreshed. For example, moving column B after A updates B's gripper and the gripper of
        /// whichever column now follows B.
        /// </summary>
        private static void OnDisplayIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TGridViewColumnHeader header = sender as TGridViewColumnHeader;
            if (header != null)
            {
                TGridViewColumn column = header.TColumn;
                if (column != null)
                {
                    TGridView parentView = column.ParentView;
                    if (parentView != null)
                    {
                        header.SetLeftGripperVisibility();
                        int index = parentView.Columns.IndexOf(column);
                        if (index < parentView.Columns.Count - 1 && (parentView.Columns[index + 1] as TGridViewColumn).ColumnHeader != null)
                        {
                            (parentView.Columns[index + 1] as TGridViewColumn).ColumnHeader.SetLeftGripperVisibility();

                        }
                    }
                }
            }
        }
        /// <summary>
        /// The column calls this when one of its dependency properties changes. Changes from any
        /// other column are ignored, so one header only tracks its own column.
        /// </summary>
        internal void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, NotificationTarget target)
        {
            TGridViewColumn column = d as TGridViewColumn;
            if (column == null || column != this.Column)
            {
                return;
            }
            // CoerceValue re-runs the coerce callbacks above, which pull the fresh value from the
            // column.
            if (e.Property == TGridViewColumn.SortDirectionProperty)
            {
                this.CoerceValue(TGridViewColumnHeader.SortDirectionProperty);
            }
            else if (e.Property == TGridViewColumn.DisplayIndexProperty)
            {
                this.CoerceValue(TGridViewColumnHeader.DisplayIndexProperty);
            }
            else if (e.Property == TGridViewColumn.CanUserResizeProperty)
            {
                this.OnCanUserResizeColumnsChanged();
            }
            // This is a separate if rather than part of the else chain, so a width change is
            // handled independently of the other cases. The header's Width is set from the column,
            // and a new measure is requested so the header's reported size follows it.
            if (e.Property == TGridViewColumn.ActualWidthProperty)
            {
                this.Width = double.IsNaN(this.Column.Width) ? this.Column.Width : this.Column.ActualWidth;
                InvalidateMeasure();
            }
            
        }

        /// <summary>
        /// The column's DesiredWidth only grows here, so it tracks the widest header content
        /// measured so far. If content needs 80 and DesiredWidth is 60, DesiredWidth becomes 80.
        /// The header then reports the column's ActualWidth as its own width instead of its content
        /// width.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            if (this.Column != null)
            {
                if (size.Width > this.Column.DesiredWidth)
                {
                    this.Column.DesiredWidth = size.Width;
                }
                
                size.Width = this.Column.ActualWidth;
            }
            // Subscribes a one-shot handler so the column recomputes its actual width after layout
            // completes rather than during measure.
            this.LayoutUpdated+=new EventHandler(OnLayoutUpdated);
            return size;
        }

        /// <summary>
        /// Removes itself after running once. Removal works with a new delegate because delegates
        /// for the same target and method compare equal.
        /// </summary>
        void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (this.Column != null)
            {
                this.Column.UpdateActualWidth();
            }
            this.LayoutUpdated-=new EventHandler(OnLayoutUpdated);
            
        }

        /// <summary>
        /// When a column is assigned, both mirrored properties are re-coerced so the header shows
        /// the new column's values immediately.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ColumnProperty)
            {
                this.CoerceValue(TGridViewColumnHeader.SortDirectionProperty);
                this.CoerceValue(TGridViewColumnHeader.DisplayIndexProperty);
            }
        }

        /// <summary>
        /// Public entry point for triggering the same sort or group action as a header click.
        /// </summary>
        public void SortBy()
        {
            OnPrivateClick();
        }

        /// <summary>
        /// Does nothing while clicks are suppressed or when the header has no column or view.
        /// Otherwise the parent view decides whether to group or sort by this column.
        /// </summary>
        private void OnPrivateClick()
        {
            if (!SuppressClickEvent && TColumn != null && TColumn.ParentView != null)
            {
                TColumn.ParentView.PerformGroupOrSort(TColumn);
            }
        }

        #endregion Private Methods

        #region Public Properties

        public TGridViewColumn Column
        {
            get { return (TGridViewColumn)GetValue(ColumnProperty); }
            internal set { SetValue(TGridViewColumnHeader.ColumnPropertyKey, value); }
        }

        public static readonly DependencyProperty ColumnProperty = TGridViewColumnHeader.ColumnPropertyKey.DependencyProperty;

        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
        }

        public static readonly DependencyProperty SortDirectionProperty = SortDirectionPropertyKey.DependencyProperty;

        public int DisplayIndex
        {
            get { return (Int32)this.GetValue(DisplayIndexProperty); }
        }

        public static readonly DependencyProperty DisplayIndexProperty = DisplayIndexPropertyKey.DependencyProperty;
        #endregion Public Properties

        #region Private Members
        /// <summary>
        /// Walks left through Columns and skips headers that are not Visible, so a resize from a
        /// left gripper reaches the nearest shown column. It returns null for the first column.
        /// </summary>
        private TGridViewColumnHeader PreviousHeader
        {
            get
            {
                if (this.Column != null)
                {
                    TGridView parentView = this.Column.ParentView;
                    int index = parentView.Columns.IndexOf(this.Column);
                    if (index > 0)
                    {
                        TGridViewColumnHeader header = (parentView.Columns[index - 1] as TGridViewColumn).ColumnHeader;
                        if (header.Visibility == Visibility.Visible)
                        {
                            return header;
                        }
                        else
                        {
                            return header.PreviousHeader;
                        }
                    }
                }
                return null;
            }
        }
        private TGridViewColumn TColumn
        {
            get { return this.Column; }
        }
        #endregion Private Members
        #region overrides

        /// <summary>
        /// Gripper wiring must happen after the template is applied, since only then can
        /// GetTemplateChild find the named parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HookupGripperEvents();
        }
        /// <summary>
        /// Unhooking first keeps a re-applied template from leaving handlers attached to the old
        /// thumbs or subscribing twice.
        /// </summary>
        private void HookupGripperEvents()
        {
            // remove current event handlers
            UnhookGripperEvents();


            _leftGripper = GetTemplateChild(LeftHeaderGripperTemplateName) as Thumb;
            _rightGripper = GetTemplateChild(RightHeaderGripperTemplateName) as Thumb;

            if (_leftGripper != null)
            {
                // hookup new ones
                _leftGripper.DragStarted += new DragStartedEventHandler(OnColumnHeaderGripperDragStarted);
                _leftGripper.DragDelta += new DragDeltaEventHandler(OnColumnHeaderResize);
                _leftGripper.DragCompleted += new DragCompletedEventHandler(OnColumnHeaderGripperDragCompleted);
                _leftGripper.MouseDoubleClick += new MouseButtonEventHandler(OnGripperDoubleClicked);
                _leftGripper.PreviewMouseDoubleClick += new MouseButtonEventHandler(_PreviewMouseDoubleClick);
                // Gripper visibility is set right after wiring because it depends on the view and
                // the neighbouring column, which may already be known.
                SetLeftGripperVisibility();
            }
            if (_rightGripper != null)
            {
                // hookup new ones
                _rightGripper.DragStarted += new DragStartedEventHandler(OnColumnHeaderGripperDragStarted);
                _rightGripper.DragDelta += new DragDeltaEventHandler(OnColumnHeaderResize);
                _rightGripper.DragCompleted += new DragCompletedEventHandler(OnColumnHeaderGripperDragCompleted);
                _rightGripper.MouseDoubleClick += new MouseButtonEventHandler(OnGripperDoubleClicked);
                _rightGripper.PreviewMouseDoubleClick += new MouseButtonEventHandler(_PreviewMouseDoubleClick);
                SetRightGripperVisibility();
            }
        }

        /// <summary>
        /// A preview double-click on a resizable column asks the view to recompute widths with a
        /// horizontal change of 1.
        /// </summary>
        void _PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TGridViewColumnHeader header = HeaderToResize(sender);
            if (header!=null && header.TColumn != null && header.TColumn.CanUserResize)
            {
                RecomputeColumnWidthsOnColumnResize(header,1);
            }
        }

        private void UnhookGripperEvents()
        {
            if (_leftGripper != null)
            {
                _leftGripper.DragStarted -= new DragStartedEventHandler(OnColumnHeaderGripperDragStarted);
                _leftGripper.DragDelta -= new DragDeltaEventHandler(OnColumnHeaderResize);
                _leftGripper.DragCompleted -= new DragCompletedEventHandler(OnColumnHeaderGripperDragCompleted);
                _leftGripper.MouseDoubleClick -= new MouseButtonEventHandler(OnGripperDoubleClicked);
                _leftGripper = null;
            }
            if (_rightGripper != null)
            {
                _rightGripper.DragStarted -= new DragStartedEventHandler(OnColumnHeaderGripperDragStarted);
                _rightGripper.DragDelta -= new DragDeltaEventHandler(OnColumnHeaderResize);
                _rightGripper.DragCompleted -= new DragCompletedEventHandler(OnColumnHeaderGripperDragCompleted);
                _rightGripper.MouseDoubleClick -= new MouseButtonEventHandler(OnGripperDoubleClicked);
                _rightGripper = null;
            }
        }
        /// <summary>
        /// The right gripper resizes this header's own column. Any other sender, meaning the left
        /// gripper, resizes the previous visible header. With columns A, B and C, dragging B's left
        /// gripper resizes A.
        /// </summary>
        private TGridViewColumnHeader HeaderToResize(object gripper)
        {
            if (gripper != _rightGripper)
                return PreviousHeader;
            return this;
        }
        /// <summary>
        /// Marks the event handled whenever a target header exists, even when there is no view to
        /// notify.
        /// </summary>
        private void OnColumnHeaderGripperDragStarted(object sender, DragStartedEventArgs e)
        {
            TGridViewColumnHeader header = HeaderToResize(sender);
            if (header != null)
            {
                if (header.TColumn != null)
                {
                    TGridView view = TColumn.ParentView;
                    if (view != null)
                    {
                        view.OnColumnResizeStarted();
                    }
                }
                e.Handled = true;
            }
        } 
        /// <summary>
        /// Each DragDelta passes the horizontal change in pixels to the view, which redistributes
        /// the column widths.
        /// </summary>
        private void OnColumnHeaderResize(object sender, DragDeltaEventArgs e)
        {
            TGridViewColumnHeader header = HeaderToResize(sender);
            if (header != null)
            {
                RecomputeColumnWidthsOnColumnResize(header, e.HorizontalChange);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Static, so it acts on the resolved target header rather than on the header that owns the
        /// gripper.
        /// </summary>
        private static void RecomputeColumnWidthsOnColumnResize(TGridViewColumnHeader header, double horizontalChange)
        {
            TGridViewColumn column = header.TColumn;
            if (column == null)
                return;
            TGridView view = column.ParentView; 
            if (view == null)
                return;
            view.RecomputeColumnWidthsOnColumnResize(column, horizontalChange);
        }
        /// <summary>
        /// Passes Canceled through so the view can tell an aborted drag from a finished one.
        /// </summary>
        private void OnColumnHeaderGripperDragCompleted(object sender, DragCompletedEventArgs e)
        {
            TGridViewColumnHeader header = HeaderToResize(sender);
            if (header != null)
            {
                if (header.Column != null)
                {
                    TGridView view = TColumn.ParentView;
                    if (view != null)
                    {
                        view.OnColumnResizeCompleted(e.Canceled);
                    }
                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Setting Width to NaN switches the column to automatic width. The static
        /// GripperDoubleClick flag stops the mouse-up that follows from also sorting.
        /// ShouldFitToLargestText receives the list view's item count.
        /// </summary>
        private void OnGripperDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            TGridViewColumnHeader header = HeaderToResize(sender);
            if (header != null)
            {
                if (header.TColumn != null && header.TColumn.CanUserResize)
                {
                    header.TColumn.Width = double.NaN;
                    GripperDoubleClick = true;
                    e.Handled = true;
                    header.ShouldFitToLargestText = Column.ParentView.ParentListView.ItemCount;
                }
            }
        }

        /// <summary>
        /// Both grippers depend on CanUserResize: the right gripper on this column's value, the
        /// left gripper on the previous column's value.
        /// </summary>
        private void OnCanUserResizeColumnsChanged()
        {
            SetLeftGripperVisibility();
            SetRightGripperVisibility();
        }
        /// <summary>
        /// Finds whether the column directly before this one in Columns can be resized. The first
        /// column (index 0) always gets false, so its left gripper is collapsed.
        /// </summary>
        private void SetLeftGripperVisibility()
        {
            if (_leftGripper == null || TColumn == null)
            {
                return;
            }
            TGridView view = TColumn.ParentView;
            bool canPreviousColumnResize = false;
            if (view != null)
            {
                int index = view.Columns.IndexOf(TColumn);
                if (index > 0)
                {
                    canPreviousColumnResize = (view.Columns[index - 1] as TGridViewColumn).CanUserResize;
                }
            }
            SetLeftGripperVisibility(canPreviousColumnResize);
        }
        /// <summary>
        /// Visible only when the view exists, allows column resizing and the previous column is
        /// resizable. Otherwise it is collapsed so no drag can start.
        /// </summary>
        private void SetLeftGripperVisibility(bool canPreviousColumnResize)
        {
            if (_leftGripper == null || TColumn == null)
            {
                return;
            }
            TGridView view = TColumn.ParentView;
            if (((view != null && view.CanUserResizeColumns) && canPreviousColumnResize))
            {
                _leftGripper.Visibility = Visibility.Visible;
            }
            else
            {
                _leftGripper.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Visible only when the view allows column resizing and this column is itself resizable.
        /// </summary>
        private void SetRightGripperVisibility()
        {
            if (_rightGripper == null || TColumn == null)
            {
                return;
            }
            TGridView view = TColumn.ParentView;
            if (view != null && view.CanUserResizeColumns && TColumn.CanUserResize)
            {
                _rightGripper.Visibility = Visibility.Visible;
            }
            else
            {
                _rightGripper.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Found once by walking up the visual tree, then cached for the mouse handlers below.
        /// </summary>
        internal TGridViewHeaderRowPresenter ParentPresenter
        {
            get
            {
                if (_parentPresenter == null)
                {
                    _parentPresenter = Helper.FindVisualParent<TGridViewHeaderRowPresenter>(this);
                }
                return _parentPresenter;
            }
        }

        internal bool SuppressClickEvent
        {
            get { return _suppressClickEvent; }
            set { _suppressClickEvent = value; }
        }

        /// <summary>
        /// Records that the left-button press began on this header, so a release that started
        /// elsewhere does not count as a click.
        /// </summary>
        bool mouseDown = false;
        /// <summary>
        /// The press is forwarded to the presenter, and Handled is reset so the event keeps routing
        /// past this button.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.ParentPresenter.OnHeaderMouseLeftButtonDown(e);
            e.Handled = false;
            mouseDown = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.ParentPresenter.OnHeaderMouseMove(e);
            e.Handled = false;
        }

        /// <summary>
        /// The click fires only when a press started here, clicks are not suppressed and a gripper
        /// double-click did not just happen. The mouse-down state and the double-click flag are
        /// then cleared before the presenter sees the release.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!SuppressClickEvent && !GripperDoubleClick && mouseDown)
            {
                this.OnPrivateClick();
            }
            mouseDown=false;
            if (GripperDoubleClick)
                GripperDoubleClick=false;
            this.ParentPresenter.OnHeaderMouseLeftButtonUp(e);
            e.Handled = false;

        }

        /// <summary>
        /// The presenter is told when capture is lost so it can end any header interaction it
        /// started on mouse down.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            this.ParentPresenter.OnHeaderLostMouseCapture(e);
            e.Handled = false;
        }

        #endregion overrides
        #region Private Fields
        private const string LeftHeaderGripperTemplateName = "PART_LeftHeaderGripper";
        private const string RightHeaderGripperTemplateName = "PART_RightHeaderGripper";

        private Thumb _leftGripper;
        private Thumb _rightGripper;
        private bool _suppressClickEvent;
        private TGridViewHeaderRowPresenter _parentPresenter;
        /// <summary>
        /// This field is static, so the flag is shared by every header instance, not kept per
        /// header.
        /// </summary>
        private static bool GripperDoubleClick = false;
        #endregion Private Fields


        #region temporary

        public int ShouldFitToLargestText=0;

        #endregion

    }

    /// <summary>
    /// A button standing for one entry of the grouping panel. Its DataContext is expected to be a
    /// TGroupDescription, and it reports mouse input to its TGridViewGroupPanel.
    /// </summary>
    public class TGridViewGroupItem : ButtonBase
    {
        private bool _suppressClickEvent;
        private TGridViewGroupPanel _parentPanel;

        /// <summary>
        /// Resolved lazily from the visual tree and cached, like the header's ParentPresenter.
        /// </summary>
        internal TGridViewGroupPanel ParentPanel
        {
            get
            {
                if (_parentPanel == null)
                {
                    _parentPanel = Helper.FindVisualParent<TGridViewGroupPanel>(this);
                }
                return _parentPanel;
            }
        }
        internal bool SuppressClickEvent
        {
            get { return _suppressClickEvent; }
            set { _suppressClickEvent = value; }
        }
        /// <summary>
        /// While not suppressed, a click toggles the direction of the bound group description, for
        /// example from Ascending to Descending. It then refreshes the panel's collection view so
        /// the new order is applied. Other data contexts only raise the base click.
        /// </summary>
        protected override void OnClick()
        {
            if (!SuppressClickEvent)
            {
                base.OnClick();
                if (this.DataContext != null && this.DataContext is TGroupDescription)
                {
                    TGroupDescription desc = this.DataContext as TGroupDescription;
                    desc.Direction = desc.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    this.ParentPanel.CollectionView.Refresh();
                }
            }
        }
        /// <summary>
        /// Captures the mouse on press so later moves and the release reach this item even if the
        /// pointer leaves it. Handled is reset so routing continues.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.CaptureMouse();
            this.ParentPanel.OnGroupItemMouseLeftButtonDown(e);
            e.Handled = false;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.ParentPanel.OnGroupItemMouseMove(e);
            e.Handled = false;
        }
        /// <summary>
        /// Capture is released before the panel handles the release, which then ends its own
        /// tracking of the gesture.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.ReleaseMouseCapture();
            this.ParentPanel.OnGroupItemMouseLeftButtonUp(e);
            e.Handled = false;
        }
        /// <summary>
        /// Lets the panel react when capture is lost, whether it was released on mouse-up or taken
        /// by something else.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            this.ParentPanel.OnGroupItemLostMouseCapture(e);
            e.Handled = false;
        }
    }
}
