/*
 * Walks up the visual tree to find the nearest ancestor of type T.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ribbon.Ribbon
{
  static public class RibbonHelper
  {
    static public Object FindInParents<T>(DependencyObject child) where T : DependencyObject
    {
      DependencyObject parentObject = VisualTreeHelper.GetParent(child);

      // Reaching the root returns null, so callers must check for it.
      if (parentObject is T || parentObject == null)
      {
        return (parentObject);
      }
      else
      {
        return (FindInParents<T>(parentObject));
      }
    }
  }
}
