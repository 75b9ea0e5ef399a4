/*
 * ScrollViewer for a row of tabs that tracks whether it is scrolled fully left or right in
 * IsAtBegin and IsAtEnd and scrolls in small steps from optional Button_Left and Button_Right
 * template parts. Reading either CLR property recomputes it from HorizontalOffset and writes the
 * dependency property, and the SizeChanged and ScrollChanged handlers read both so bindings and
 * triggers on those properties stay current. Setting either property scrolls to one end instead.
 */
namespace Ribbon
{
    using System.Windows;
    using System.Windows.Controls;

    public class TabControlScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty IsAtBeginProperty;
        public static readonly DependencyProperty IsAtEndProperty;

        static TabControlScrollViewer()
        {
            IsAtBeginProperty = DependencyProperty.Register("IsAtBegin", typeof(bool), typeof(TabControlScrollViewer));
            IsAtEndProperty = DependencyProperty.Register("IsAtEnd", typeof(bool), typeof(TabControlScrollViewer));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabControlScrollViewer), new FrameworkPropertyMetadata(typeof(TabControlScrollViewer)));
        }

        public TabControlScrollViewer()
        {
            Focusable = false;
            // Both assignments go through the setters, so each one calls ScrollToLeftEnd.
            IsAtBegin = true;
            IsAtEnd = false;
            SizeChanged += TabControlScrollViewer_SizeChanged;
            ScrollChanged += TabControlScrollViewer_ScrollChanged;
        }

        public bool IsAtBegin
        {
            get
            {
                // Writing the dependency property while reading is what refreshes the stored
                // value.
                if (HorizontalOffset == 0.0)
                {
                    SetValue(IsAtBeginProperty, true);
                }
                else
                {
                    SetValue(IsAtBeginProperty, false);
                }
                return (bool)GetValue(IsAtBeginProperty);
            }
            set
            {
                // The stored value is set right away; the next read after scrolling recomputes it
                // from the actual offset.
                if (value)
                {
                    ScrollToLeftEnd();
                    SetValue(IsAtBeginProperty, true);
                }
                else
                {
                    ScrollToRightEnd();
                    SetValue(IsAtBeginProperty, false);
                }
            }
        }

        public bool IsAtEnd
        {
            get
            {
                // Exact equality; when the content fits, HorizontalOffset and ScrollableWidth are
                // both 0, so IsAtBegin and IsAtEnd both read true.
                if (HorizontalOffset == ScrollableWidth)
                {
                    SetValue(IsAtEndProperty, true);
                }
                else
                {
                    SetValue(IsAtEndProperty, false);
                }
                return (bool)GetValue(IsAtEndProperty);
            }
            set
            {
                if (value)
                {
                    ScrollToRightEnd();
                    SetValue(IsAtEndProperty, true);
                }
                else
                {
                    ScrollToLeftEnd();
                    SetValue(IsAtEndProperty, false);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part is optional; when present and a Button, its Click is hooked to step the
            // view by one unit.
            if (Template.FindName("Button_Left", this) != null)
            {
                (Template.FindName("Button_Left", this) as Button).Click += Button_Left_Click;
            }
            if (Template.FindName("Button_Right", this) != null)
            {
                (Template.FindName("Button_Right", this) as Button).Click += Button_Right_Click;
            }
        }

        public void ScrollRight()
        {
            // Steps by one, or by ScrollableWidth when that is below one, e.g. 0.5 for a
            // ScrollableWidth of 0.5.
            ScrollToHorizontalOffset(HorizontalOffset + (ScrollableWidth > 1 ? 1 : ScrollableWidth));
        }

        public void ScrollLeft()
        {
            // Steps back by one, or to 0 when the offset is below one, e.g. an offset of 0.4 goes
            // to 0.
            ScrollToHorizontalOffset(HorizontalOffset - (HorizontalOffset > 1 ? 1 : HorizontalOffset));
        }

        private void Button_Left_Click(object sender, RoutedEventArgs e)
        {
            ScrollLeft();
        }

        private void Button_Right_Click(object sender, RoutedEventArgs e)
        {
            ScrollRight();
        }

        private void TabControlScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reading the properties is what updates IsAtBeginProperty and IsAtEndProperty after a
            // resize.
            var bAtBegin = IsAtBegin;
            var bAtEnd = IsAtEnd;
        }

        private void TabControlScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Same refresh after every scroll change, so the end-state properties follow the
            // offset.
            var bAtBegin = IsAtBegin;
            var bAtEnd = IsAtEnd;
        }
    }
}
