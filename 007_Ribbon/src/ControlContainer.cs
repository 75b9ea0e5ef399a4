/*
 * Non-focusable ItemsControl with a string Description dependency property; the static constructor
 * points the default style key at this type so a theme style keyed on ControlContainer supplies
 * its look.
 */
namespace Ribbon
{
    using System.Windows;
    using System.Windows.Controls;

    public class ControlContainer : ItemsControl
    {
        public static readonly DependencyProperty DescriptionProperty;

        static ControlContainer()
        {
            DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ControlContainer));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlContainer), new FrameworkPropertyMetadata(typeof(ControlContainer)));
        }

        public ControlContainer()
        {
            // The container itself cannot take keyboard focus; its items still can.
            Focusable = false;
        }

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }
    }
}
