/*
 * A Button whose default style key is its own type, letting a theme give it a separate look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ribbon.Ribbon
{
  public class RibbonStatusBarNavButton : Button
  {
    static RibbonStatusBarNavButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonStatusBarNavButton), new FrameworkPropertyMetadata(typeof(RibbonStatusBarNavButton)));
    }
  }
}
