/*
 * Groups static WPF helpers. They upper-case a TextBox while keeping its caret, detect design-time
 * execution, and walk upward through the logical tree, the templated-parent chain, the visual tree
 * and window owners. They also search visual descendants depth first, tell whether a ListView
 * click hit an item, and compare strings after trimming. The searches are independent of each
 * other: FindVisualChildren and FindAllVisualChildren yield lazily while GetDescendants builds its
 * list at once.
 */
using DraleRia;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace BelveDex
{
    public static class Helper
    {
        public static void SetTextBoxToUpper(TextBox tb)
        {
            // Replacing Text resets the caret, so the old SelectionStart is put back; upper-casing
            // uses the current culture.
            int pos = tb.SelectionStart;
            tb.Text = tb.Text.ToUpper();
            tb.SelectionStart = pos;
        }
        public static bool IsInDesignMode()
        {
            // True under the designer's license mode, or when the current process name,
            // upper-cased, equals DEVENV.
            return (LicenseManager.UsageMode == LicenseUsageMode.Designtime || System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToUpper().Equals("DEVENV"));
        }
        public static T FindLogicalParent<T>(this DependencyObject element) where T : DependencyObject
        {
            // The search starts at the logical parent, so the element itself is never returned,
            // even when it is a T.
            DependencyObject parent = LogicalTreeHelper.GetParent(element);
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = LogicalTreeHelper.GetParent(parent);
            }

            return null;
        }

        public static T FindParent<T>(this FrameworkElement element) where T : FrameworkElement
        {
            // Walks TemplatedParent links only, i.e. the controls whose templates created each
            // element, not the visual or logical parents.
            FrameworkElement parent = element.TemplatedParent as FrameworkElement;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = parent.TemplatedParent as FrameworkElement;
            }

            return null;
        }

        public static T FindVisualChild<T>(this DependencyObject sender) where T : class
        {
            // Depth first, pre-order: each child is tested before its own subtree, and the first
            // match in that order is returned, or null.
            int count = VisualTreeHelper.GetChildrenCount(sender);
            for (int i = 0; i < count; i++)
            {
                DependencyObject v = VisualTreeHelper.GetChild(sender, i);
                if (v is T t)
                {
                    return (T)(object)v;
                }
                T v1 = FindVisualChild<T>(v);
                if (v1 != null)
                {
                    return v1;
                }
            }
            return null;
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject sender) where T : class
        {
            int count = VisualTreeHelper.GetChildrenCount(sender);
            for (int i = 0; i < count; i++)
            {
                DependencyObject elem = VisualTreeHelper.GetChild(sender, i);
                if (elem is T t)
                {
                    // A match is yielded and its subtree is still searched, so nested matches also
                    // come out, parent before child.
                    yield return (T)(object)elem;
                }
                foreach (var c in FindVisualChildren<T>(elem))
                {
                    yield return c;
                }
            }
            yield break;
        }

        public static IEnumerable<object> FindAllVisualChildren(this DependencyObject sender)
        {
            int count = VisualTreeHelper.GetChildrenCount(sender);
            for (int i = 0; i < count; i++)
            {
                DependencyObject elem = VisualTreeHelper.GetChild(sender, i);
                yield return elem;
                foreach (var c in FindAllVisualChildren(elem))
                {
                    yield return c;
                }
            }
            yield break;
        }

        public static List<T> GetDescendants<T>(this DependencyObject parent) where T : UIElement
        {
            List<T> lstDescendants = new List<T>();

            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Every visual child is cast to UIElement and searched; results come parent
                    // first, then that child's descendants, before the next sibling.
                    UIElement child = (UIElement)VisualTreeHelper.GetChild(parent, i);
                    if (child is T)
                    {
                        lstDescendants.Add((T)child);
                    }
                    lstDescendants.AddRange(GetDescendants<T>(child));
                }

                return lstDescendants;
            }

            return new List<T>();

        }

        public static T FindVisualParent<T>(this DependencyObject sender) where T : class
        {
            // A Hyperlink is a content element, not a Visual, so it gets null before
            // VisualTreeHelper.GetParent is reached.
            if (sender is System.Windows.Documents.Hyperlink)
            {
                return null;
            }
            DependencyObject parent = VisualTreeHelper.GetParent(sender);
            if (parent is T cParent)
            {
                return (T)(object)cParent;
            }
            else if (parent != null)
            {
                return FindVisualParent<T>(parent);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns all visual ancestors, nearest first, without sender itself; an element with no
        /// parent gives an empty list, a Hyperlink gives null.
        /// </summary>
        public static List<DependencyObject> FindAllVisualParent(DependencyObject sender)
        {
            if (sender is System.Windows.Documents.Hyperlink)
            {
                return null;
            }

            List<DependencyObject> result = new List<DependencyObject>();

            DependencyObject v = sender;
            while (v != null)
            {
                v = VisualTreeHelper.GetParent(v);
                if (v != null)
                {
                    result.Add(v);
                }
            }

            return result;
        }

        /// <summary>
        /// Follows Owner links, nearest owner first, without sender itself; a window with no owner
        /// gives an empty list.
        /// </summary>
        public static List<Window> FindAllOwners(Window sender)
        {
            List<Window> result = new List<Window>();

            Window w = sender;
            while (w != null)
            {
                w = w.Owner;
                if (w != null)
                {
                    result.Add(w);
                }
            }

            return result;
        }

        public static bool ItemClicked(TListView lv, object OriginalSource)
        {
            DependencyObject originalSource = (DependencyObject)OriginalSource;
            // Climbs from the clicked element until a ListViewItem or the top of the visual tree;
            // a click on empty space ends at null and gives false, as does a click on an item
            // while nothing is selected.
            while ((originalSource != null) && !(originalSource is System.Windows.Controls.ListViewItem))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            return originalSource != null && lv.SelectedItem != null;
        }

        public static bool TrimCompare(string p, string p_2)
        {
            if (p != null)
            {
                p = p.Trim();
            }
            if (p_2 != null)
            {
                p_2 = p_2.Trim();
            }

            // null equals only null; " a " and "a" are equal, but null and "" are not.
            return p == p_2;
        }
    }
}
