using System.Windows;
using System.Windows.Controls;

namespace Ribbon.Ribbon
{
  /// <summary>
  /// Hosts the content tab control below the ribbon and names the ribbon that receives its Ctrl+Tab.
  /// </summary>
  public class RibbonContentHost : ContentControl
  {
    public static readonly DependencyProperty RibbonProperty = DependencyProperty.Register("Ribbon", typeof(Ribbon), typeof(RibbonContentHost));

    public RibbonContentHost()
    {
      Focusable = false;
    }

    public Ribbon Ribbon
    {
      get { return (Ribbon)GetValue(RibbonProperty); }
      set { SetValue(RibbonProperty, value); }
    }
  }
}
