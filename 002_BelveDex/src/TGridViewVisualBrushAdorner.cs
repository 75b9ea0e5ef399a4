/*
 * Two adorners for a dragged column header, each placed by a translation appended to the transform
 * the adorner layer supplies. The separator adorner draws a one-unit dark red vertical line at its
 * left or right edge to mark a drop position. The visual-brush adorner shows a 0.7-opacity live
 * image of the header that follows the pointer. Setting LeftOffset or TopOffset stores the value
 * and asks the parent layer to update, which queries GetDesiredTransform with the new offsets.
 */
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace BelveDex
{
    /// <summary>
    /// Sized from the header when created; setting Width later, for example to a target header's
    /// width, re-measures, redraws and repositions it.
    /// </summary>
    public class TGridViewSeparatorAdorner : Adorner
    {
        private double _leftOffset;
        private double _topOffset;
        private bool _endSeparator = false;

        public double scale = 1;

        public TGridViewSeparatorAdorner(UIElement adornedElement, FrameworkElement header) : base(adornedElement)
        {
            Width = header.ActualWidth;
            Height = header.ActualHeight;
            SnapsToDevicePixels = true;
        }

        /// <summary>
        /// EndSeparator chooses the right edge at ActualWidth over the left edge at 0, and the line
        /// spans the full height.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(192, 0, 0));

            if (EndSeparator)
                drawingContext.DrawLine(new Pen(brush, 1), new Point(ActualWidth, 0), new Point(ActualWidth, ActualHeight));
            else
                drawingContext.DrawLine(new Pen(brush, 1), new Point(0, 0), new Point(0, ActualHeight));

            base.OnRender(drawingContext);
        }

        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        public bool EndSeparator
        {
            get { return _endSeparator; }
            set 
            { 
                _endSeparator = value;

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Reports the explicit Width and Height, so the marker's size does not follow the adorned
        /// element.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(Width, Height);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == WidthProperty)
            {
                InvalidateMeasure();
                InvalidateVisual();
                UpdatePosition();
            }
        }

        /// <summary>
        /// Before the adorner is added to a layer Parent is null and nothing is updated; afterwards
        /// Update makes the layer re-evaluate the adorners of that element and pick up the new
        /// offsets.
        /// </summary>
        private void UpdatePosition()
        {
            AdornerLayer layer = (AdornerLayer)Parent;
            if (layer != null)
            {
                layer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// The translation comes after the layer's transform, so offsets are in adorner-layer
        /// units, which is why callers scale them.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }
    }

    /// <summary>
    /// Hosts a single Rectangle filled with a VisualBrush of the header, so the image shows the
    /// header's current look rather than a snapshot.
    /// </summary>
    public class TGridViewVisualBrushAdorner : Adorner
    {
        private UIElement _child;
        private double _leftOffset;
        private double _topOffset;
        
        public double scale = 1;

        /// <summary>
        /// The rectangle takes the header's size once here and does not resize afterwards.
        /// </summary>
        public TGridViewVisualBrushAdorner(UIElement adornedElement, FrameworkElement header) : base(adornedElement)
        {
            VisualBrush brush = new VisualBrush(header);
            brush.Opacity = 0.7;
            Rectangle rect   = new Rectangle();
            rect.Fill = brush;
            rect.Width = header.ActualWidth;
            rect.Height = header.ActualHeight;
            _child = rect;
        }

        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            AdornerLayer layer = (AdornerLayer)Parent;
            if (layer != null)
            {
                layer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// The rectangle is placed at the origin at its desired size while the adorner keeps the
        /// full size offered.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(_child.DesiredSize));
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return constraint;
        }

        /// <summary>
        /// There is exactly one child, so the index is not checked.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }
    }
}
