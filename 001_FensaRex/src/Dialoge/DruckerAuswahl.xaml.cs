using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Lists the printers installed on this computer; Printer holds the chosen one after OK.
    /// </summary>
    public partial class DruckerAuswahl : TDialogWindow
    {
        public DruckerAuswahl()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
            lbDrucker.ItemsSource = PrinterSettings.InstalledPrinters.Cast<string>().OrderBy(n => n).ToList();
        }

        public string Printer { get; private set; }

        /// <summary>Selects the given printer, or the system's default printer when it is empty or not installed.</summary>
        public void SetPrinter(string sPrinter)
        {
            lbDrucker.SelectedItem = lbDrucker.Items.Contains(sPrinter) ? sPrinter : GetDefaultPrinter();
            if (lbDrucker.SelectedItem != null)
                lbDrucker.ScrollIntoView(lbDrucker.SelectedItem);
        }

        /// <summary>The name of the system's default printer.</summary>
        public static string GetDefaultPrinter()
        {
            return new PrinterSettings().PrinterName;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (lbDrucker.SelectedItem == null)
                return;

            Printer = (string)lbDrucker.SelectedItem;
            DialogResult = true;
        }

        private void lbDrucker_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btnOK_Click(sender, e);
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
