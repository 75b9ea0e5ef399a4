/*
 * Keys the separator's default style to its own type, so a theme style for this type replaces the
 * Separator look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ribbon.Ribbon
{
  public class RibbonSeparator : Separator
  {
    static RibbonSeparator()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonSeparator), new FrameworkPropertyMetadata(typeof(RibbonSeparator)));
    }
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }
  }
}
