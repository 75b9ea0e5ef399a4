using System.Collections.Generic;
using System.Windows;
using DAL;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// A PZN from the merchandise system matches several packages: the user picks one (Selected)
    /// or cancels.
    /// </summary>
    public partial class PZNUneindeutigDialog : TDialogWindow
    {
        /// <summary>One package of the choice, as the list shows it.</summary>
        public class DisplayClass
        {
            public string Bezeichnung { get; set; }
            public bool IsSubstanz { get; set; }
            public string Quelle { get; set; }
            public string Bestand { get; set; }
            public StaerkeStueck Item { get; set; }
        }

        public PZNUneindeutigDialog()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
        }

        /// <summary>
        /// Stays null when the user cancels.
        /// </summary>
        public DisplayClass Selected { get; private set; }

        public void SetList(List<DisplayClass> lst)
        {
            lvAuswahl.ItemsSource = lst;
            // The first package is preselected so OK works at once; an empty list leaves nothing
            // selected, and OK then does nothing.
            if (lst.Count > 0)
                lvAuswahl.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // OK without a selected row leaves the dialog open.
            Selected = lvAuswahl.SelectedItem as DisplayClass;
            if (Selected == null)
                return;
            DialogResult = true;
        }

        /// <summary>
        /// A double-click picks the row the way OK does.
        /// </summary>
        private void lvAuswahl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btnOK_Click(sender, e);
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
