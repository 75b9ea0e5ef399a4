using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Ribbon.Ribbon
{
  /// <summary>
  /// Main window with the ribbon: scales its content by Zoom and can extend the glass frame over the status bar.
  /// </summary>
  public class RibbonWindow : Window
  {
    public delegate void ZoomChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Raised by RaiseZoomChanged after the owner has changed the zoom, e.g. to close open popups.
    /// </summary>
    public event ZoomChangedEventHandler OnZoomChanged;

    public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(RibbonWindow), new PropertyMetadata(1.0));

    static RibbonWindow()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonWindow), new FrameworkPropertyMetadata(typeof(RibbonWindow)));
    }

    /// <summary>
    /// Scale factor of the window content (1.0 = 100%); the template's LayoutTransform is bound to it.
    /// </summary>
    public double Zoom
    {
      get { return (double)GetValue(ZoomProperty); }
      set { SetValue(ZoomProperty, value); }
    }

    public bool IsGlassEnabled
    {
      get { return Win32.IsGlassEnabled; }
    }

    public void RaiseZoomChanged()
    {
      OnZoomChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Extends the glass frame from the bottom edge over the ribbon status bar, at the current zoom.
    /// Without glass, or before the window has a handle, nothing is extended.
    /// </summary>
    public void ExtendGlass()
    {
      IntPtr hwnd = new WindowInteropHelper(this).Handle;
      if (hwnd == IntPtr.Zero || !IsGlassEnabled)
      {
        return;
      }
      RibbonStatusBar statusBar = FindVisualChild<RibbonStatusBar>(this);
      double height = statusBar == null ? 0 : (double.IsNaN(statusBar.Height) ? statusBar.ActualHeight : statusBar.Height);

      HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = Colors.Transparent;
      Win32.MARGINS margins = new Win32.MARGINS();
      margins.cyBottomHeight = TDialogWindow.ConvertFromLogicalPixels(height * Zoom, this);
      Win32.DwmExtendFrameIntoClientArea(hwnd, ref margins);
    }

    private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
        T found = child as T ?? FindVisualChild<T>(child);
        if (found != null)
        {
          return found;
        }
      }
      return null;
    }
  }
}
