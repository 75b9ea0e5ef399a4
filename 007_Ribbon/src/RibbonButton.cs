/*
 * Button subclass that carries ribbon display settings as dependency properties (image brush,
 * image dock side, image-button flag, Location, blinking state, and the Anzahl text with its
 * HatAnzahl flag) for its theme style to bind to. Instances are not focusable and center their
 * content. A click clears IsBlinking after the normal click handling, and the IsBlinking wrapper
 * runs its reads and writes through the Dispatcher so code on other threads can use it.
 */
namespace Ribbon
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class RibbonButton : Button
    {
        public static readonly DependencyProperty ImageFillProperty;
        public static readonly DependencyProperty ImageDockLocationProperty;
        public static readonly DependencyProperty IsImageButtonProperty;
        public static readonly DependencyProperty ButtonLocationProperty;
        public static readonly DependencyProperty IsBlinkingProperty;
        public static readonly DependencyProperty AnzahlProperty;
        public static readonly DependencyProperty HatAnzahlProperty;

        /// <summary>
        /// Properties registered without metadata default to the default of their type, e.g. null
        /// for ImageFill, Dock.Left for ImageDockLocation and false for the flags; Anzahl is a
        /// string that starts as "0".
        /// </summary>
        static RibbonButton()
        {
            ImageFillProperty = DependencyProperty.Register("ImageFill", typeof(Brush), typeof(RibbonButton));
            ImageDockLocationProperty = DependencyProperty.Register("ImageDockLocation", typeof(Dock), typeof(RibbonButton));
            IsImageButtonProperty = DependencyProperty.Register("IsImageButton", typeof(bool), typeof(RibbonButton));
            ButtonLocationProperty = DependencyProperty.Register("ButtonLocation", typeof(Location), typeof(RibbonButton));
            IsBlinkingProperty = DependencyProperty.Register("IsBlinking", typeof(bool), typeof(RibbonButton));
            AnzahlProperty = DependencyProperty.Register("Anzahl", typeof(string), typeof(RibbonButton), new PropertyMetadata("0"));
            HatAnzahlProperty = DependencyProperty.Register("HatAnzahl", typeof(bool), typeof(RibbonButton), new PropertyMetadata(false));
            // Without this override the control would use the plain Button style instead of the
            // style keyed on RibbonButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonButton), new FrameworkPropertyMetadata(typeof(RibbonButton)));
        }

        public RibbonButton()
        {
            // Clicking the button therefore does not pull keyboard focus away from the element
            // that had it.
            Focusable = false;
            HorizontalContentAlignment = HorizontalAlignment.Center;
        }

        public string Anzahl
        {
            get
            {
                return (string)GetValue(AnzahlProperty);
            }
            set
            {
                SetValue(AnzahlProperty, value);
            }
        }

        public bool HatAnzahl
        {
            get
            {
                return (bool)GetValue(HatAnzahlProperty);
            }
            set
            {
                SetValue(HatAnzahlProperty, value);
            }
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

        public bool IsBlinking
        {
            get
            {
                // Dispatcher.Invoke at Send priority blocks the caller until the UI thread has run
                // the delegate, and runs it directly when already on that thread; bindings and
                // styles that set IsBlinkingProperty bypass this wrapper.
                return (bool)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Func<object>(() =>
                {
                    return GetValue(IsBlinkingProperty);
                }));
            }
            set
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                   new System.Action(() =>
                   {
                       SetValue(IsBlinkingProperty, value);
                   }));
            }
        }

        public bool IsDialogReadOnly { get; set; }

        protected override void OnClick()
        {
            // base.OnClick raises Click and runs any Command first, so those handlers still see
            // IsBlinking as it was before the click.
            base.OnClick();
            IsBlinking = false;
        }
    }
}
