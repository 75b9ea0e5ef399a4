/*
 * Code-behind for a user edit form that keeps a superuser checkbox in step with six permission
 * checkboxes. Checking superuser checks all six, and unchecking a box wired to
 * chkBerechtigung_Unchecked clears superuser. It also sets the superuser label text and can
 * collapse the description column.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveDex.PflegeControls {
    /// <summary>
    /// Interaction logic for BenutzerPflegeControl.xaml
    /// </summary>
    public partial class BenutzerPflegeControl : PflegeControl {
        public string CurrentLoggedInUser { get; set; }
        public bool OriginChanged { get; set; }

        public BenutzerPflegeControl() {
            InitializeComponent();

            lblSuperuser.Content = "Superuser";
        }

        /// <summary>
        /// Only the checked direction is handled, so unchecking superuser leaves all six permission
        /// boxes as they were.
        /// </summary>
        private void chkIstSU_Checked(object sender, RoutedEventArgs e) {
            chkBuchen.IsChecked = true;
            chkSignieren.IsChecked = true;
            chkGeschaeftspartner.IsChecked = true;
            chkInventur.IsChecked = true;
            chkJahresabschluss.IsChecked = true;
            chkSuchtmittel.IsChecked = true;
        }

        public void HideDescriptions() {
            colDesc.Width = new GridLength(0);
        }
        private void chkBerechtigung_Unchecked(object sender, RoutedEventArgs e) {
            chkIstSU.IsChecked = false;
        }
    }
}
