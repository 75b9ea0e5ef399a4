using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ribbon.Ribbon
{
  /// <summary>
  /// The ribbon: a tab control whose items are RibbonTabs.
  /// </summary>
  public class Ribbon : TabControl
  {
    static Ribbon()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
    }

    /// <summary>
    /// Handles a key that another control passes on (Ctrl+Tab from the content tab control) as if
    /// the ribbon had received it, so the ribbon moves to the next or previous tab.
    /// </summary>
    public void OnKeyDownEx(KeyEventArgs e)
    {
      OnKeyDown(e);
    }

    /// <summary>
    /// Nearest visual ancestor of type T, or null.
    /// </summary>
    public static T FindVisualParent<T>(DependencyObject sender) where T : DependencyObject
    {
      return RibbonHelper.FindInParents<T>(sender) as T;
    }
  }
}
