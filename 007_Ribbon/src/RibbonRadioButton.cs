/*
 * RadioButton subclass with the same four ribbon display properties as RibbonButton (image brush,
 * image dock side, image-button flag and Location), registered under its own owner type, plus a
 * default style key on this type and no keyboard focus. Grouping and checked-state behavior come
 * unchanged from RadioButton.
 */
namespace Ribbon
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class RibbonRadioButton : RadioButton
    {
        public static readonly DependencyProperty ImageFillProperty;
        public static readonly DependencyProperty ImageDockLocationProperty;
        public static readonly DependencyProperty IsImageButtonProperty;
        public static readonly DependencyProperty ButtonLocationProperty;

        /// <summary>
        /// Registering with typeof(RibbonRadioButton) as owner gives identifiers distinct from
        /// RibbonButton's, so setters and triggers for this control must name this class's fields.
        /// </summary>
        static RibbonRadioButton()
        {
            ImageFillProperty = DependencyProperty.Register("ImageFill", typeof(Brush), typeof(RibbonRadioButton));
            ImageDockLocationProperty = DependencyProperty.Register("ImageDockLocation", typeof(Dock), typeof(RibbonRadioButton));
            IsImageButtonProperty = DependencyProperty.Register("IsImageButton", typeof(bool), typeof(RibbonRadioButton));
            ButtonLocationProperty = DependencyProperty.Register("ButtonLocation", typeof(Location), typeof(RibbonRadioButton));
            // Makes the theme look up a style keyed on RibbonRadioButton instead of the
            // RadioButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonRadioButton), new FrameworkPropertyMetadata(typeof(RibbonRadioButton)));
        }

        public RibbonRadioButton()
        {
            // The button cannot take keyboard focus, so selecting it with the mouse leaves focus
            // where it was.
            Focusable = false;
        }

        public Brush ImageFill
        {
            get
            {
                return GetValue(ImageFillProperty) as Brush;
            }
            set
            {
                SetValue(ImageFillProperty, value);
            }
        }

        public Dock ImageDockLocation
        {
            get
            {
                // The cast assumes a Dock value; while unset it yields Dock.Left, the default of
                // the enum.
                return (Dock)GetValue(ImageDockLocationProperty);
            }
            set
            {
                SetValue(ImageDockLocationProperty, value);
            }
        }

        public bool IsImageButton
        {
            get
            {
                return (bool)GetValue(IsImageButtonProperty);
            }
            set
            {
                SetValue(IsImageButtonProperty, value);
            }
        }

        public Location ButtonLocation
        {
            get
            {
                return (Location)GetValue(ButtonLocationProperty);
            }
            set
            {
                SetValue(ButtonLocationProperty, value);
            }
        }
    }
}
