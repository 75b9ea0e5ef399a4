/*
 * Extends a list box with helpers for dragging items between lists. It stops the list from keeping
 * mouse capture while the left button is held, finds the item container under a point or at an
 * index, and reports item width and horizontal scroll offset. It also paints a red marker line
 * between two caller-set points: SetPoints stores the ends and redraws, and ClearPoints resets
 * both to (1,1), which OnRender treats as "no marker".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveDex
{
    public class TListBox : System.Windows.Controls.ListBox
    {
        public TListBox()
            : base()
        {
            this.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ListBox_PreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(ListBox_PreviewMouseLeftButtonUp);
            this.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(ListBox_PreviewMouseMove);
        }

        /// <summary>
        /// True from a left-button press inside the list until its release; read only by the move
        /// handler.
        /// </summary>
        bool IsMousePressed = false;
        private void ListBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsMousePressed = true;
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsMousePressed = false;
        }

        /// <summary>
        /// While the left button is down, each move releases any capture the list holds, so the
        /// list does not keep the mouse to itself during a press; sender is this list, as the
        /// handler is attached only in the constructor.
        /// </summary>
        private void ListBox_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsMousePressed)
            {
                (sender as System.Windows.Controls.ListBox).ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Callback shape for adding or removing an item: the caller passes the collection, the
        /// item, the lists involved and a dispatcher, and gets a bool back; RemoveItem and
        /// AddOneItem both use it.
        /// </summary>
        public delegate bool RemoveOneItem(object collection, object Item, object ListBox, object PreviewListBox, object otherListbox, System.Windows.Threading.Dispatcher disp);

        public RemoveOneItem RemoveItem { get; set; }
        public RemoveOneItem AddOneItem { get; set; }

        public bool IsTrash { get; set; }
        public bool IsBeleg { get; set; }
        public bool IsQueue { get; set; }

        public void SetBackground(System.Windows.Media.SolidColorBrush solidColorBrush)
        {
            this.Background = solidColorBrush;
        }
        public PreviewListBox plbParent
        {
            get
            {
                // Recomputed on every read from the visual tree; nothing is cached.
                return Helper.FindVisualParent<PreviewListBox>(this);
            }
        }

        public ListBoxItem GetSelectedItem()
        {
            // No selection gives null; the container itself can still be null when none has been
            // generated for that index.
            if (this.SelectedIndex == -1) return null;
            return (ListBoxItem)this.ItemContainerGenerator.ContainerFromIndex(this.SelectedIndex);
        }

        public ListBoxItem GetCurrentItem(Point point)
        {
            var element = this.InputHitTest(point) as UIElement;

            if (element != null)
            {
                object item = DependencyProperty.UnsetValue;
                // Walks up from the hit element until ItemContainerGenerator recognises a
                // container; e.g. a text block inside an item's template fails the lookup, so its
                // parents are tried until the wrapping ListBoxItem is returned. Reaching the list
                // itself means the point lay outside every item.
                while (item == DependencyProperty.UnsetValue)
                {    
                    item = this.ItemContainerGenerator.ItemFromContainer(element);

                    if (item == DependencyProperty.UnsetValue)
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    else
                        return element as ListBoxItem;

                    if (element == this)
                        return null;
                }
            }

            return null;
        }

        public ListBoxItem GetItemFromIndex(int idx)
        {
            return (ListBoxItem)this.ItemContainerGenerator.ContainerFromIndex(idx);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // (1,1) for both ends is the cleared state from ClearPoints, so nothing is drawn; any
            // other pair, including the default (0,0) pair before the first SetPoints, goes to
            // DrawLine.
            if (dragHelperPoint1.X == 1 && dragHelperPoint1.Y == 1 && dragHelperPoint2.X == 1 && dragHelperPoint2.Y == 1) return;
            drawingContext.DrawLine(new Pen(new SolidColorBrush(Color.FromRgb(192, 0, 0)), 3),
                dragHelperPoint1, dragHelperPoint2);
        }

        double _itemWidth = 40;
        public double ItemWidth
        {
            get
            {
                // Measures the container at index 0 on each read and caches its ActualWidth; with
                // no items or no generated container the last cached value is returned, 40 at
                // first.
                if (this.Items.Count > 0)
                {
                    System.Windows.Controls.ListBoxItem o = (System.Windows.Controls.ListBoxItem)this.ItemContainerGenerator.ContainerFromIndex(0);
                    if (o != null) _itemWidth = o.ActualWidth;
                }
                return _itemWidth;
            }

        }
        int _insertPos;
        public int InsertPos
        {
            get { return _insertPos; }
            set { _insertPos = value; }
        }
        /// <summary>
        /// -1 until a caller stores a position.
        /// </summary>
        int _origPos = -1;
        public int OrigPos
        {
            get { return _origPos; }
            set{_origPos = value;}
        }
        protected Point dragHelperPoint1 = new Point();
        protected Point dragHelperPoint2 = new Point();
        public void SetPoints(Point p1, Point p2)
        {
            dragHelperPoint1 = p1;
            dragHelperPoint2 = p2;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Depth-first search of the visual tree, returning the first ScrollViewer met in child
        /// order, or null when the subtree holds none.
        /// </summary>
        static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is ScrollViewer)
                {
                    return (ScrollViewer)child;
                }
                ScrollViewer v = FindScrollViewer(child);
                if (v != null)
                {
                    return v;
                }

            }
            return null;
        }

        public void ClearPoints()
        {
            dragHelperPoint1 = new Point(1, 1);
            dragHelperPoint2 = new Point(1, 1);
            this.InvalidateVisual();
        }
        /// <summary>
        /// The list's template must already be applied, so that the search finds a ScrollViewer to
        /// read the offset from.
        /// </summary>
        public double GetPoint()
        {
            return FindScrollViewer(this).HorizontalOffset;
        }
    }
}
