/*
 * Draws a pulsing copy of a dragged element on the adorner layer of another element, shifted by
 * LeftOffset and TopOffset. The constructor fills a Rectangle with a VisualBrush of the dragged
 * element and starts an endless opacity animation on that brush; the Rectangle is the adorner's
 * single visual child. Each offset change asks the AdornerLayer to update, which calls
 * GetDesiredTransform, where the offsets are appended as a translation after the layer's own
 * transform.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace BelveDex
{
    /// <summary>
    /// Zeichnet eine halbtransparenten Visuial schräg vor den Mauspfeil, 
    /// dass der Nutzer sieht, dass beim Drop etwas vorgegangen wird.
    /// </summary>
    public class DropPreviewAdorner : Adorner
    {
        private Rectangle child = null;
        private double leftOffset = 0;
        private double topOffset = 0;

        public DropPreviewAdorner(UIElement adornedElement, UIElement adorningElement) : base(adornedElement)
        {
            // Die Quelle des Brush ist das Abbild des Elements, was der Nutzer draggt.
            VisualBrush brush = new VisualBrush(adorningElement);

            child = new Rectangle();
            child.Width = adorningElement.RenderSize.Width;
            child.Height = adorningElement.RenderSize.Height;
            child.Fill = brush;
            // Keeps the copy out of hit testing, so the elements under it, not the preview,
            // receive pointer input.
            child.IsHitTestVisible = false;

            // Opacity goes from 0.3 to 1.0 in one second and back, so one pulse takes two seconds
            // and repeats endlessly.
            DoubleAnimation da = new DoubleAnimation(0.3, 1.0, new Duration(TimeSpan.FromSeconds(1)));
            da.AutoReverse = true;
            da.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            brush.BeginAnimation(Brush.OpacityProperty, da);
        }

        public double LeftOffset
        {
            get { return this.leftOffset; }
            set
            {
                this.leftOffset = value;
                this.UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return this.topOffset; }
            set
            {
                this.topOffset = value;
                this.UpdatePosition();
            }
        }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Size MeasureOverride(Size constraint) { this.child.Measure(constraint); return this.child.DesiredSize; }
        protected override Size ArrangeOverride(Size finalSize) { this.child.Arrange(new Rect(finalSize)); return finalSize; }
        protected override Visual GetVisualChild(int index) { return this.child; }

        /// <summary>
        /// Without an AdornerLayer parent, e.g. before the adorner is added, the new offset is only
        /// stored and is used whenever GetDesiredTransform is next called.
        /// </summary>
        private void UpdatePosition()
        {
            AdornerLayer adorner = this.Parent as AdornerLayer;
            if (adorner != null)
            {
                adorner.Update(this.AdornedElement);
            }
        }

        // Fügt den benötigten Abstand ein, damit das Element schräg vor dem Mauspfeil gezeichnet wird.
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Example: with LeftOffset 10 and TopOffset 20 the copy is drawn 10 units right of and
            // 20 units below where the base transform puts it.
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));
            return result;
        }
    }
}
