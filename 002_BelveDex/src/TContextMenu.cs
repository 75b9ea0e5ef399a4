using System.Windows;
using System.Windows.Media;

namespace BelveDex
{
    /// <summary>
    /// ContextMenu that opens at the program's zoom, like TToolTip.
    /// </summary>
    public class TContextMenu : System.Windows.Controls.ContextMenu
    {
        /// <summary>
        /// Shared by every TContextMenu and applied as a uniform scale whenever one opens.
        /// </summary>
        public static double ZoomFactor { get; set; } = 1.0;

        protected override void OnOpened(RoutedEventArgs e)
        {
            this.LayoutTransform = new ScaleTransform(ZoomFactor, ZoomFactor, 0, 0);
            base.OnOpened(e);
        }
    }
}
