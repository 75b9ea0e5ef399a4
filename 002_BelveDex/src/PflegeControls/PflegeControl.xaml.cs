/*
 * Base class for the edit controls. It adds two bool dependency properties, IsReadOnly (default
 * false) and IsReadOnlyUserEdit (default true), plus getter-only negations of each for binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveDex.PflegeControls {
    /// <summary>
    /// Interaktionslogik für PflegeControl.xaml
    /// </summary>
    public class PflegeControl : UserControl {

        public static readonly DependencyProperty IsReadOnlyProperty =
             DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PflegeListBox), new PropertyMetadata(false));

        /// <summary>
        /// With a default of true, a new control counts as read-only for user edits until this is
        /// set to false.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyUserEditProperty =
            DependencyProperty.Register("IsReadOnlyUserEdit", typeof(bool), typeof(PflegeListBox), new PropertyMetadata(true));

        public bool IsReadOnly {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        /// <summary>
        /// This is a plain getter with no notification of its own, so a binding to it picks up a
        /// change of IsReadOnly only when it is re-evaluated.
        /// </summary>
        public bool IsNotReadOnly {
            get { return !((bool)GetValue(IsReadOnlyProperty)); }
        }
        public bool IsReadOnlyUserEdit {
            get { return (bool)GetValue(IsReadOnlyUserEditProperty); }
            set { SetValue(IsReadOnlyUserEditProperty, value); }
        }
        public bool IsNotReadOnlyUserEdit {
            get { return !((bool)GetValue(IsReadOnlyUserEditProperty)); }
        }
    }
}
