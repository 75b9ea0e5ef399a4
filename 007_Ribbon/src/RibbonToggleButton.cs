/*
 * ToggleButton subclass exposing the image brush, image dock side, image-button flag and Location
 * as dependency properties owned by this type for its theme style to use; the checked state and
 * the Checked and Unchecked events are inherited unchanged. The static constructor sets the
 * default style key and each instance turns off keyboard focus.
 */
namespace Ribbon
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public class RibbonToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImageFillProperty;
        public static readonly DependencyProperty ImageDockLocationProperty;
        public static readonly DependencyProperty IsImageButtonProperty;
        public static readonly DependencyProperty ButtonLocationProperty;

        /// <summary>
        /// These identifiers are separate from the same-named ones on RibbonButton and
        /// RibbonRadioButton, so styles and bindings in code must use RibbonToggleButton's fields.
        /// </summary>
        static RibbonToggleButton()
        {
            ImageFillProperty = DependencyProperty.Register("ImageFill", typeof(Brush), typeof(RibbonToggleButton));
            ImageDockLocationProperty = DependencyProperty.Register("ImageDockLocation", typeof(Dock), typeof(RibbonToggleButton));
            IsImageButtonProperty = DependencyProperty.Register("IsImageButton", typeof(bool), typeof(RibbonToggleButton));
            ButtonLocationProperty = DependencyProperty.Register("ButtonLocation", typeof(Location), typeof(RibbonToggleButton));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonToggleButton), new FrameworkPropertyMetadata(typeof(RibbonToggleButton)));
        }

        public RibbonToggleButton()
        {
            // Keeps keyboard focus on whatever element held it when the toggle is clicked.
            Focusable = false;
        }

        public Brush ImageFill
        {
            get
            {
                // The as cast returns null while no brush is set, since the registration gives no
                // default value.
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
