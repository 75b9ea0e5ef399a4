/*
 * TabControl that takes Ctrl+Tab away from the built-in tab switching and hands it to the ribbon
 * of its parent RibbonContentHost, while every other key keeps the normal TabControl behavior.
 */
namespace Ribbon
{
    using global::Ribbon.Ribbon;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class ContentTabControl : TabControl
    {
        static ContentTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentTabControl), new FrameworkPropertyMetadata(typeof(ContentTabControl)));
        }

        public ContentTabControl()
        {
            PreviewKeyDown += ContentTabControl_PreviewKeyDown;
        }

        private void ContentTabControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels before the TabControl's own key handling, so Ctrl+Tab is
            // caught here; the bitwise test also matches when Shift or Alt are held with Ctrl.
            if (e.Key == Key.Tab && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                OnKeyDown(e);
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Tab && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // When the parent is not a RibbonContentHost nothing happens, but the key has
                // still been marked handled by the preview handler.
                RibbonContentHost crh = this.Parent as RibbonContentHost;
                if (crh != null)
                {
                    crh.Ribbon.OnKeyDownEx(e);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
