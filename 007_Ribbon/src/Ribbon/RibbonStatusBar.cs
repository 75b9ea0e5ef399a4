/*
 * Points the default style key at this type, so a theme style replaces the StatusBar one.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Ribbon.Ribbon
{
  public class RibbonStatusBar : StatusBar
  {
    static RibbonStatusBar()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonStatusBar), new FrameworkPropertyMetadata(typeof(RibbonStatusBar)));
    }
  }
}
