using BLL.Events;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Progress of the take-over of the old data: the table being imported and the record within
    /// it. The import raises its events on its own thread; the main window closes the dialog when
    /// the import ends.
    /// </summary>
    public partial class StatusAltdatenUebernahme : TDialogWindow
    {
        public StatusAltdatenUebernahme()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
        }

        public void UpdateTabelle(object sender, StatusChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                txtTabelle.Text = e.Text;
                pbTabelle.Value = e.Percent;
                txtDatensatz.Text = "";
                pbDatensatz.Value = 0;
            });
        }

        public void UpdateDatensatz(object sender, StatusChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                txtDatensatz.Text = e.Text;
                pbDatensatz.Value = e.Percent;
            });
        }
    }
}
