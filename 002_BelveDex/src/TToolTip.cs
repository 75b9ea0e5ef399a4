/*
 * Scales this tooltip by the shared static ZoomFactor, applying a fresh layout transform each time
 * it opens so zoom changes take effect on the next opening.
 */
using System.Windows.Media;

namespace BelveDex
{
   
    public class TToolTip : System.Windows.Controls.ToolTip
    {
        public static double ZoomFactor { get; set; }

        

        public override void OnApplyTemplate()
        {
            Opened += TToolTip_Opened;


            base.OnApplyTemplate();
        }

        private void TToolTip_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LayoutTransform = new ScaleTransform(ZoomFactor, ZoomFactor, 0, 0);

        }
    }
}
