/*
 * A tab item with its own default style that records, in IsMouseOverTab, whether the pointer is
 * over the tab itself rather than an element inside it, so a style or template can bind to that
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ribbon.Ribbon
{
  public class RibbonTab : TabItem
  {
    static RibbonTab()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonTab), new FrameworkPropertyMetadata(typeof(RibbonTab)));
    }
    public RibbonTab()
    {
      // A null focus visual style hides the keyboard focus rectangle while the tab stays
      // focusable.
      FocusVisualStyle = null;
      Focusable = true;
    }
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Moves that bubble up from elements inside the tab carry those elements as source, so the
      // flag is cleared over them.
      if (e.Source == this)
      {
        IsMouseOverTab = true;
        return;
      }
      IsMouseOverTab = false;
    }
    protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      IsMouseOverTab = false;
    }
    public static readonly DependencyProperty IsMouseOverTabProperty = DependencyProperty.Register("IsMouseOverTab", typeof(Boolean), typeof(RibbonTab));

    public bool IsMouseOverTab
    {
      get { return (bool)GetValue(IsMouseOverTabProperty); }
      set { SetValue(IsMouseOverTabProperty, value); }
    }
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);
    }
  }
}
