/*
 * A spinning throbber. Start makes it visible and begins the sbRotation storyboard once, Stop
 * halts it and hides it, and resizing scales a drawing laid out for 120 by 120 units.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace BelveDex.Throbber {
    /// <summary>
    /// Interaktionslogik für CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl {
        /// <summary>
        /// Runs once per process. Because it overrides metadata on Timeline itself, the 30 fps
        /// default applies to every animation in the application, not only this control. It is
        /// skipped in the designer.
        /// </summary>
        static CircularProgressBar() {
            if(LicenseManager.UsageMode != LicenseUsageMode.Designtime) {
                Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 30 });
            }
        }

        public CircularProgressBar() {
            InitializeComponent();

            this.Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter()).ConvertFrom("#8DB6CD");
        }

        public bool IsStarted { get; private set; }

        public void Start() {
            if(IsStarted == false) {
                // Visibility is set even if the storyboard resource is missing, but IsStarted
                // becomes true only when Begin runs.
                Visibility = System.Windows.Visibility.Visible;

                Storyboard sbRotation = FindResource("sbRotation") as Storyboard;
                if(sbRotation != null) {
                    // Passing true makes the storyboard controllable, which the Stop(this) call in
                    // Stop relies on to halt it.
                    sbRotation.Begin(this, true);
                    IsStarted = true;
                }
            }
        }

        public void Stop() {
            if(IsStarted) {
                Storyboard sbRotation = FindResource("sbRotation") as Storyboard;
                if(sbRotation != null) {
                    sbRotation.Stop(this);
                    IsStarted = false;
                }
                // Hidden rather than Collapsed keeps the control's layout space while it is idle.
                Visibility = System.Windows.Visibility.Hidden;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if(e.Property == ActualHeightProperty || e.Property == ActualWidthProperty) {
                // The check skips property changes raised before InitializeComponent has set the
                // named elements.
                if(LayoutRoot != null) {
                    // For example, an actual size of 60 by 240 gives ScaleX 0.5 and ScaleY 2, so
                    // the drawing stretches unevenly unless the control is kept square.
                    scale.ScaleX = ActualWidth / 120.0;
                    scale.ScaleY = ActualHeight / 120.0;
                }
            }
        }
    }
}
