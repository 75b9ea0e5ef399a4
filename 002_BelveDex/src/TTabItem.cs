using System.Windows;
using System.Windows.Controls;

namespace Ribbon
{
    /// <summary>
    /// Tab item of the main window's content tab control (the page a ribbon radio button shows).
    /// In namespace Ribbon, beside the ribbon controls that switch these pages.
    /// </summary>
    public class TTabItem : TabItem
    {
        public static readonly DependencyProperty IsNotReadOnlyProperty = DependencyProperty.Register("IsNotReadOnly", typeof(bool), typeof(TTabItem), new PropertyMetadata(true));

        /// <summary>
        /// False when the page may only be viewed, not edited.
        /// </summary>
        public bool IsNotReadOnly
        {
            get { return (bool)GetValue(IsNotReadOnlyProperty); }
            set { SetValue(IsNotReadOnlyProperty, value); }
        }

        public bool IsSelectedAndVisible
        {
            get { return IsSelected && Visibility == Visibility.Visible; }
        }
    }
}
