/*
 * Draws a border from four rectangles supplied by the control's template, each clipped to one
 * quarter of the control, and exposes stroke brush, thickness, corner radius and dash pattern as
 * dependency properties. OnApplyTemplate looks up and stores the four named parts. UpdateClip then
 * gives each stored rectangle a clip that starts at the control's centre line on its side, using
 * the current ActualWidth and ActualHeight. The two event handlers both call UpdateClip, and
 * UpdateClip reads the stored rectangles, so OnApplyTemplate must have run before either handler
 * fires.
 */
namespace BelveDex
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;
    using System.Windows.Shapes;

    [TemplatePart(Name = "PART_TopLeftRectangle", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_BottomLeftRectangle", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_TopRightRectangle", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_BottomRightRectangle", Type = typeof(Rectangle))]
    public partial class RectangleBorder : System.Windows.Controls.UserControl
    {
        public RectangleBorder()
        {
            InitializeComponent();
        }

        public static DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(RectangleBorder), new UIPropertyMetadata(Brushes.Black));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// The default thickness is 1 device-independent unit.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(RectangleBorder), new UIPropertyMetadata(1d));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// The default rounds every corner by 1.
        /// </summary>
        public static DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RectangleBorder), new UIPropertyMetadata(new CornerRadius(1, 1, 1, 1)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// The default DoubleCollection is created once in the metadata, so every RectangleBorder
        /// that keeps the default shares that one collection instance.
        /// </summary>
        public static DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(RectangleBorder), new UIPropertyMetadata(new DoubleCollection()));

        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        /// <summary>
        /// Template parts found in OnApplyTemplate; each stays null if the template has no element
        /// of that name or the element is not a Rectangle, because of the 'as' cast.
        /// </summary>
        Rectangle m_topLeftRectangle;
        Rectangle m_bottomLeftRectangle;
        Rectangle m_topRightRectangle;
        Rectangle m_bottomRightRectangle;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_topLeftRectangle = GetTemplateChild("PART_TopLeftRectangle") as Rectangle;
            m_bottomLeftRectangle = GetTemplateChild("PART_BottomLeftRectangle") as Rectangle;
            m_topRightRectangle = GetTemplateChild("PART_TopRightRectangle") as Rectangle;
            m_bottomRightRectangle = GetTemplateChild("PART_BottomRightRectangle") as Rectangle;

        }

        /// <summary>
        /// Rect takes x, y, width and height. With ActualWidth 200 and ActualHeight 100, the
        /// top-left clip is (0, 0, 100, 50), and the bottom-right clip starts at (100, 50), so each
        /// rectangle only paints its own quarter.
        /// </summary>
        private void UpdateClip()
        {
            m_topLeftRectangle.Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth / 2, ActualHeight / 2));
            m_bottomLeftRectangle.Clip = new RectangleGeometry(new Rect(0, ActualHeight / 2, ActualWidth / 2, ActualHeight));
            m_topRightRectangle.Clip = new RectangleGeometry(new Rect(ActualWidth / 2, 0, ActualWidth, ActualHeight / 2));
            m_bottomRightRectangle.Clip = new RectangleGeometry(new Rect(ActualWidth / 2, ActualHeight / 2, ActualWidth, ActualHeight));
        }

        private void RectangleBorder_SizeChanged(object sender, RoutedEventArgs e)
        {
            UpdateClip();
        }

        private void RectangleBorder_Loaded(object sender, SizeChangedEventArgs e)
        {
            UpdateClip();
        }
    }
}
