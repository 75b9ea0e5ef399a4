/*
 * Points the default style key at this type, so themes can style these items apart from plain
 * StatusBarItem ones.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Ribbon.Ribbon
{
  public class RibbonStatusBarItem : StatusBarItem
  {
    static RibbonStatusBarItem()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonStatusBarItem), new FrameworkPropertyMetadata(typeof(RibbonStatusBarItem)));
    }
  }
}
