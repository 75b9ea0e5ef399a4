/*
 * Shows a welcome window whose only handled action, the OK button, closes it; on construction the
 * root grid takes over the window's layout transform.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für SMZfWillkommen.xaml
    /// </summary>
    public partial class SMZfWillkommen : Ribbon.TDialogWindow
    {
        public SMZfWillkommen()
        {
            InitializeComponent();
            DoInit();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
