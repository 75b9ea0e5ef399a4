/*
 * Code-behind for a supplier edit form. It hides rowArt on construction and flags OriginChanged on
 * name edits. Callers can collapse the description column or show and hide the search-key label
 * and box together.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveDex.PflegeControls {
    /// <summary>
    /// Interaktionslogik für LieferantenPflegeControl.xaml
    /// </summary>
    public partial class LieferantenPflegeControl : PflegeControl {
        public bool ShouldUpdateRelatives { get; set; }
        public bool OriginChanged { get; set; }

        public LieferantenPflegeControl() {
            InitializeComponent();

            // Zero height hides that row from the start; no member of this class restores it.
            rowArt.Height = new GridLength(0);
        }

        public void HideDescriptions() {
            colDesc.Width = new GridLength(0);
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e) {
            OriginChanged = true;
        }

        /// <summary>
        /// Hidden keeps the pair's layout space, while Collapsed removes it.
        /// </summary>
        public void SetSearchKeyVisibility(Visibility bVisible) {
            txtSearchkey.Visibility = bVisible;
            lblSearchkey.Visibility = bVisible;
        }
    }
}
