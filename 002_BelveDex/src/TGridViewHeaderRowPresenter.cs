/*
 * Presents a grid view's column headers as an items control whose items are the columns
 * themselves, with one TGridViewColumnHeader per column, and keeps the header and main scroll
 * viewers scrolled to the same horizontal offset. Header mouse events handed to the internal
 * OnHeader* methods drive a drag gesture. A left press records the point. A move of more than 4
 * units captures the mouse and adds a translucent copy of the header plus a drop marker to the
 * window's adorner layer, and later moves position them. On release the column is moved within
 * Columns, or its grouping is applied when dropped on the group panel, after which the adorners
 * are removed and the drag state is reset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DraleRia;
using System.Linq;

namespace BelveDex
{
    /// <summary>
    /// Drag state lives in private fields shared by the OnHeader* methods, so a gesture spans
    /// several calls that must arrive as press, moves, then release.
    /// </summary>
    public class TGridViewHeaderRowPresenter : ItemsControl
    {
        /// <summary>
        /// Setting Columns also assigns the same collection to ItemsSource through
        /// OnColumnsChanged, so adding, removing or moving a column regenerates or reorders the
        /// header containers.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty
            = DependencyProperty.Register("Columns",
                                          typeof(GridViewColumnCollection),
                                          typeof(TGridViewHeaderRowPresenter),
                                          new FrameworkPropertyMetadata(null, OnColumnsChanged)
                                          );

        /// <summary>
        /// Set to true only when a header whose column can be grouped starts being dragged, and
        /// back to false when the drag is torn down; every change is re-raised through
        /// PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty
            = DependencyProperty.Register("IsDragging",
                                          typeof(bool),
                                          typeof(TGridViewHeaderRowPresenter),
                                          new FrameworkPropertyMetadata(false, OnDraggingChanged)
                                          );

        private ScrollViewer _mainScroll;
        private ScrollViewer _headerScroll;
        /// <summary>
        /// Raised only for IsDragging changes, passing the dependency-property arguments on
        /// unchanged.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        public ScrollViewer MainScroll { get { return _mainScroll; } }
        public ScrollViewer HeaderScroll { get { return _headerScroll; } }
        public GridViewColumnCollection Columns
        {
            get { return GetValue(ColumnsProperty) as GridViewColumnCollection; }
            set { SetValue(ColumnsProperty, value); }
        }
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }
        /// <summary>
        /// Searches the visual descendants of the templated parent, so it is null when this
        /// presenter is not templated or that template has no TGridViewGroupPanel.
        /// </summary>
        public TGridViewGroupPanel GroupPanel
        {
            get
            {
                if (TemplatedParent == null)
                    return null;
                return Helper.FindVisualChild<TGridViewGroupPanel>(TemplatedParent);
            }
        }
        /// <summary>
        /// Null when there is no TListView ancestor or the default view of its ItemsSource is not a
        /// TCollectionView; a null result blocks grouping on drop.
        /// </summary>
        public TCollectionView CollectionView
        {
            get
            {
                TListView listView = Helper.FindParent<TListView>(this);
                if (listView == null)
                    return null;
                return CollectionViewSource.GetDefaultView(listView.ItemsSource) as TCollectionView;
            }
        }

        /// <summary>
        /// Headers are laid out left to right in a virtualizing, recycling horizontal stack panel,
        /// so off-screen headers may have no container and a container can be reused for another
        /// column; the presenter itself does not take focus.
        /// </summary>
        static TGridViewHeaderRowPresenter()
        {
            UIElement.FocusableProperty.OverrideMetadata(typeof(TGridViewHeaderRowPresenter), new FrameworkPropertyMetadata(false));
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
            factory.SetValue(VirtualizingStackPanel.IsVirtualizingProperty, true);
            factory.SetValue(VirtualizingStackPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);
            factory.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(TGridViewHeaderRowPresenter), new FrameworkPropertyMetadata(new ItemsPanelTemplate(factory)));
        }

        private static void OnColumnsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TGridViewHeaderRowPresenter owner = sender as TGridViewHeaderRowPresenter;
            if (owner != null)
                owner.OnColumnsChanged(e);
        }
        private static void OnDraggingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TGridViewHeaderRowPresenter owner = sender as TGridViewHeaderRowPresenter;
            if (owner != null)
                owner.OnDraggingChanged(e);
        }

        private void OnDraggingChanged(DependencyPropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        private void OnColumnsChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any value that is not a GridViewColumnCollection, including null, clears ItemsSource
            // and so removes every header.
            ItemsSource = e.NewValue as GridViewColumnCollection;
        }

        /// <summary>
        /// Expects to be templated by the main ScrollViewer, whose template holds a ScrollViewer
        /// named headerScroll. ScrollChanged handlers are detached from the previously stored
        /// viewers before attaching to the new ones, so reapplying the template does not stack
        /// subscriptions.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ScrollViewer mainScroll = TemplatedParent as ScrollViewer;
            ScrollViewer headerScroll = (mainScroll == null || mainScroll.Template == null) ? null : mainScroll.Template.FindName("headerScroll", mainScroll) as ScrollViewer;
            if (_mainScroll != null)
                _mainScroll.ScrollChanged -= OnMainScrollChanged;
            if (mainScroll != null)
            {
                mainScroll.ScrollChanged += OnMainScrollChanged;
                _mainScroll = mainScroll;
            }
            if (_headerScroll != null)
                _headerScroll.ScrollChanged -= OnHeaderScrollChanged;
            if (headerScroll != null)
            {
                headerScroll.ScrollChanged += OnHeaderScrollChanged;
                _headerScroll = headerScroll;
            }
        }
        /// <summary>
        /// The OriginalSource check ignores ScrollChanged events that bubble up from scroll viewers
        /// nested inside the header viewer.
        /// </summary>
        private void OnHeaderScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (MainScroll != null && HeaderScroll == e.OriginalSource)
                MainScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
        }
        /// <summary>
        /// Copies the main viewer's horizontal offset to the header viewer so the headers stay
        /// aligned with the cells below.
        /// </summary>
        private void OnMainScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (HeaderScroll != null && MainScroll == e.OriginalSource)
                HeaderScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TGridViewColumnHeader();
        }
        /// <summary>
        /// Links container and column both ways, copies content, alignment and visibility, then
        /// reports ActualWidth as a change from NaN so a new or recycled header sizes itself to its
        /// column at once.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            TGridViewColumnHeader header = element as TGridViewColumnHeader;
            if (header != null && item is TGridViewColumn)
            {
                TGridViewColumn column = item as TGridViewColumn;
                column.ColumnHeader = header;
                header.Content = column.Header;
                header.Column = column;
                header.HorizontalContentAlignment = column.NewHorizontalContentAlignment;
                header.Visibility = column.NewVisibility;
                header.NotifyPropertyChanged(column,
                    new DependencyPropertyChangedEventArgs(TGridViewColumn.ActualWidthProperty, double.NaN, column.ActualWidth),
                    NotificationTarget.ColumnHeaders);
            }
        }
        /// <summary>
        /// Undoes both links from PrepareContainerForItemOverride so a recycled header and its
        /// former column no longer refer to each other.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            TGridViewColumnHeader header = element as TGridViewColumnHeader;
            if (header != null && item is TGridViewColumn)
            {
                (item as TGridViewColumn).ColumnHeader = null;
                header.Column = null;
                header.Content = null;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        /// <summary>
        /// These mouse overrides only call the base; dragging is handled by the internal OnHeader*
        /// methods below.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
        }

        /// <summary>
        /// Hit-tests pos, given in this presenter's coordinates, against each column's header
        /// bounds with strict comparisons, so a point exactly on an edge matches nothing. Example:
        /// a header at origin (100, 0) with size 80 by 24 matches (150, 10) but not (100, 10) or
        /// (180, 10). Returns the first match or null.
        /// </summary>
        private TGridViewColumnHeader FindHeader(Point pos)
        {
            foreach (TGridViewColumn column in Columns)
            {
                TGridViewColumnHeader header = ItemContainerGenerator.ContainerFromItem(column) as TGridViewColumnHeader;
                Point origin = header.TransformToAncestor(this).Transform(new Point(0, 0));
                if (pos.X > origin.X && pos.Y > origin.Y && pos.X < origin.X + header.ActualWidth && pos.Y < origin.Y + header.ActualHeight)
                {
                    return header;
                }
            }
            return null;
        }
        /// <summary>
        /// Shared drag state: lastdown is the press point in presenter coordinates, down is set
        /// from press until release, header is the dragged header, pInHeader is the grab point
        /// inside it, iUp counts moves seen with the button already up, and adorner and separator
        /// are the ghost image and drop marker.
        /// </summary>
        Point lastdown;
        bool down;
        TGridViewColumnHeader header;
        Point pInHeader;
        int iUp;
        TGridViewVisualBrushAdorner adorner;
        TGridViewSeparatorAdorner separator;
        /// <summary>
        /// Only records the press; the drag itself starts in OnHeaderMouseMove once the pointer has
        /// moved far enough.
        /// </summary>
        internal void OnHeaderMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            lastdown = e.GetPosition(this);
            down = true;
        }
          
        internal void OnHeaderMouseMove(MouseEventArgs e)
        {
            // Covers a release that never reached OnHeaderMouseLeftButtonUp: while a ghost is
            // shown, moves with the button up raise iUp from 0 to 11, and the twelfth such move
            // tears the drag down and restarts the count.
            if (e.LeftButton == MouseButtonState.Released && down)
            {
                if (adorner != null)
                {
                    if (iUp > 10)
                    {
                        RemoveItemFromAdornerLayer();
                        iUp = 0;
                    }
                    else
                    {
                        iUp++;
                    }

                }
            }

            // Drag threshold is more than 4 units on either axis from the press point. Example: a
            // press at (50, 10) starts a drag on a move to (55, 10) but not on a move to (54, 10).
            if (Math.Abs(lastdown.X - e.GetPosition(this).X) > 4 || Math.Abs(lastdown.Y - e.GetPosition(this).Y) > 4)
            {
                if (down)
                {
                    if (header == null)
                    {
                        // The header is resolved from the press point rather than the current
                        // position, and pInHeader keeps the grab offset so the ghost keeps the
                        // same grip on the pointer.
                        header = FindHeader(lastdown);
                        if (header != null)
                            pInHeader = header.PointFromScreen(PointToScreen(lastdown));
                    }
                    // SuppressClickEvent also marks that the drag was already set up, so this
                    // block runs only once per gesture.
                    if (header != null && !header.SuppressClickEvent)
                    {
                        header.SuppressClickEvent = true;
                        // Capture keeps mouse events routed to the header while the pointer is
                        // outside it, for example over the group panel.
                        header.CaptureMouse();
                        adorner = new TGridViewVisualBrushAdorner(header, header);
                        separator = new TGridViewSeparatorAdorner(header, header);
                        // Both adorners go on the adorner layer of the window's root content so
                        // they can be drawn anywhere in the window, not only inside the header
                        // row.
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(Window.GetWindow(this).Content as Visual);
                        layer.Add(adorner);
                        layer.Add(separator);
                        // The drop marker starts hidden for columns that cannot be reordered, and
                        // IsDragging is raised only for columns that can be grouped.
                        separator.Visibility = header.Column.CanUserReorder ? Visibility.Visible : Visibility.Hidden;
                        if (!string.IsNullOrEmpty(header.Column.GroupProperty) && header.Column.CanUserGroup)
                            IsDragging = true;
                    }
                }

            }
            if (header != null && adorner != null)
            {
                Point pg = e.GetPosition(this);
                // The ghost moves by the pointer's displacement from the grab point in header
                // units, multiplied by the uniform ancestor scale to convert to adorner-layer
                // units. Example: grabbed at x 20, pointer now at x 70, scale 1.5 gives LeftOffset
                // 75.
                adorner.LeftOffset = (e.GetPosition(header).X - pInHeader.X) * GetTotalTransformScale();
                adorner.TopOffset = (e.GetPosition(header).Y - pInHeader.Y) * GetTotalTransformScale();
                TGridViewColumnHeader target = FindHeader(e.GetPosition(this));
                // Over another header the marker is drawn on the target's right edge when the
                // dragged column lies left of it and on its left edge otherwise, matching where
                // Move puts the column. Example: dragging index 1 over index 3 marks column 3's
                // right edge.
                if (target != null && target != header && header.Column.CanUserReorder)
                {
                    int sIndex = Columns.IndexOf(header.Column);
                    int tIndex = Columns.IndexOf(target.Column);
                    separator.Visibility = Visibility.Visible;
                    separator.EndSeparator = (sIndex < tIndex);
                    // The separator adorns the dragged header, so its offsets are the target's
                    // origin expressed relative to that header, scaled like the ghost.
                    separator.LeftOffset = header.PointFromScreen(target.PointToScreen(new Point(0, 0))).X * GetTotalTransformScale();
                    separator.TopOffset = header.PointFromScreen(target.PointToScreen(new Point(0, 0))).Y * GetTotalTransformScale();
                    separator.Width = target.ActualWidth;
                }
                else if (target == null && pg.X >= 0 && pg.X < ActualWidth && pg.Y >= 0 && pg.Y < ActualHeight && header.Column.CanUserReorder)
                {
                    target = ItemContainerGenerator.ContainerFromItem(Columns.Last()) as TGridViewColumnHeader;
                    if (target.Parent != null && PointFromScreen(target.PointToScreen(new Point(target.ActualWidth, 0))).X < pg.X)
                    {
                        separator.EndSeparator = true;
                        separator.Visibility = target == header ? Visibility.Hidden : Visibility.Visible;
                        separator.LeftOffset = header.PointFromScreen(target.PointToScreen(new Point(0, 0))).X * GetTotalTransformScale();
                        separator.TopOffset = header.PointFromScreen(target.PointToScreen(new Point(0, 0))).Y * GetTotalTransformScale();
                        separator.Width = target.ActualWidth;
                    }

                }
                else
                {
                    // Outside the row, or for a column that cannot be reordered, no drop position
                    // is shown.
                    separator.Visibility = Visibility.Hidden;
                }
                // For groupable columns IsGroupOver follows whether the pointer is inside the
                // group panel; the bounds are floored, so with ActualWidth 200.6 a point at x
                // 200.3 counts as outside.
                TGridViewGroupPanel gp = GroupPanel;
                if (gp != null && !string.IsNullOrEmpty(header.Column.GroupProperty) && header.Column.CanUserGroup)
                {
                    Point p = e.GetPosition(gp);
                    if (p.X >= 0 && p.X < Math.Floor(gp.ActualWidth) && p.Y >= 0 && p.Y < Math.Floor(gp.ActualHeight))
                    {
                        gp.IsGroupOver = true;
                    }
                    else
                    {
                        gp.IsGroupOver = false;
                    }
                }
            }
        }
        /// <summary>
        /// Multiplies the M11 factors of this element and every visual ancestor whose transform is
        /// a pure uniform scale, with no skew, no offset and M11 equal to M22; other transforms are
        /// skipped. Example: ancestors scaled by 2 and by 0.5 give 1, and the result is 1 when no
        /// such scale exists.
        /// </summary>
        private double GetTotalTransformScale()
        {
            double dblScale = 1;

            DependencyObject obj = this;
            do
            {
                Visual visual = obj as Visual;
                // In a do-while, continue jumps to the loop condition, so the walk still advances
                // to the parent.
                if (visual == null)
                    continue;

                Transform trans = VisualTreeHelper.GetTransform(visual);
                if (trans == null)
                    continue;

                if (trans.Value.M12 == 0 && trans.Value.M21 == 0 && trans.Value.OffsetX == 0 && trans.Value.OffsetY == 0 && trans.Value.M11 == trans.Value.M22)
                    dblScale *= trans.Value.M11;

            } while ((obj = VisualTreeHelper.GetParent(obj)) != null);

            return dblScale;
        }

        /// <summary>
        /// Acts only when a drag was set up. A release inside this presenter on a reorderable
        /// column moves the column; in every other case a release over the group panel applies the
        /// column's grouping. A press and release without a drag only resets the state.
        /// </summary>
        internal void OnHeaderMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (header != null && header.SuppressClickEvent)
            {
                Point p = e.GetPosition(this);
                if (p.X >= 0 && p.X < ActualWidth && p.Y >= 0 && p.Y < ActualHeight && header.Column.CanUserReorder)
                {
                    TGridViewColumnHeader target = FindHeader(e.GetPosition(this));
                    TGridViewColumn actColumn;
                    TGridViewColumn column = header.Column;
                    // Past the last header the last column is the target, so the column moves to
                    // the end; the target is dropped again when the release point lies left of the
                    // dragged header's right edge.
                    if (target == null)
                    {
                        target = ItemContainerGenerator.ContainerFromItem(Columns.Last()) as TGridViewColumnHeader;
                        if (PointFromScreen(header.PointToScreen(new Point(header.ActualWidth, 0))).X > p.X)
                        {
                            target = null;
                        }
                    }

                    if (target != null)//Hier wird verschoben
                    {
                        actColumn = target.Column;
                        int targetIndex = Columns.IndexOf(actColumn);
                        int columnIndex = Columns.IndexOf(column);
                        // ObservableCollection.Move removes at columnIndex and reinserts at
                        // targetIndex, and the headers follow through ItemsSource. Example: with A
                        // B C D, dropping B (index 1) onto D (index 3) gives A C D B.
                        Columns.Move(columnIndex, targetIndex);
                    }
                }
                else
                {
                    TGridViewGroupPanel gp = GroupPanel;
                    if (gp != null && !string.IsNullOrEmpty(header.Column.GroupProperty) && header.Column.CanUserGroup)
                    {
                        Point pg = e.GetPosition(gp);
                        // Uses the panel's unfloored bounds, unlike the hover test during the
                        // move.
                        if (pg.X >= 0 && pg.X < gp.ActualWidth && pg.Y >= 0 && pg.Y < gp.ActualHeight)
                        {
                            gp.IsGroupOver = false;
                            //Group Drag & Drop 
                            ObservableCollection<GroupDescription> groupDesc = gp.ItemsSource as ObservableCollection<GroupDescription>;
                            TCollectionView col = CollectionView;
                            TGridViewColumn column = header.Column;
                            // Grouping is applied only when the panel's source is an
                            // ObservableCollection<GroupDescription> and a TCollectionView was
                            // found.
                            if (groupDesc != null & column != null && column.GroupProperty != null && col != null)
                            {
                                // After the grouping is added or updated and the view refreshed,
                                // every group is expanded without raising events, then each group
                                // from GetAllGroupsLeaves is collapsed through
                                // SetIsExpandedProgrammatically.
                                TGridView.AddToOrUpdateGroupDescriptions(col, column);
                                col.Refresh();
                                foreach (TCollectionViewGroup group in col.GetAllGroups())
                                {
                                    if (group.IsExpandedNoEvent == false)
                                        group.IsExpandedNoEvent = true;
                                }
                                foreach (TCollectionViewGroup.LevelGroup lg in col.GetAllGroupsLeaves())
                                {
                                    lg.Group.SetIsExpandedProgrammatically(false);
                                }
                            }
                        }
                    }
                }
                // Runs for every drag that was set up, including a drop that neither reorders nor
                // groups, removing the adorners and releasing capture.
                RemoveItemFromAdornerLayer();
            }
            // Also reached for a release without a drag, so the press state never leaks into the
            // next gesture.
            header = null;
            down = false;
            InvalidateArrange();
        }
        /// <summary>
        /// Must be called while header is still set, because it clears the header's click
        /// suppression and mouse capture before nulling it. The adorners are removed from the same
        /// window-level layer they were added to.
        /// </summary>
        private void RemoveItemFromAdornerLayer()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(Window.GetWindow(this).Content as Visual);
            layer.Remove(adorner);
            layer.Remove(separator);
            adorner = null;
            header.SuppressClickEvent = false;
            IsDragging = false;
            header.ReleaseMouseCapture();
            header = null;
            down = false;
            InvalidateArrange();
        }
        /// <summary>
        /// Losing capture does nothing here; an unseen release is caught by the released-button
        /// counter in OnHeaderMouseMove.
        /// </summary>
        internal void OnHeaderLostMouseCapture(MouseEventArgs e)
        {

        }
    }
}
