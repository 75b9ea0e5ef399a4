using System.Windows;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Shows how many pages a scan produced; ShowDialog is true when the user accepts the count.
    /// </summary>
    public partial class ScananzahlInfo : TDialogWindow
    {
        public ScananzahlInfo()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
        }

        public void SetPages(int iPages)
        {
            txtAnzahl.Text = iPages == 1 ? "Es wurde 1 Seite gescannt." : "Es wurden " + iPages + " Seiten gescannt.";
        }

        private void btnJa_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNein_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
