using System.Windows.Xps.Packaging;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>Shows a report (e.g. the failure report of the old-data take-over) as an XPS document.</summary>
    public partial class BerichtAnzeiger : TDialogWindow
    {
        public BerichtAnzeiger(XpsDocument dokument)
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
            docViewer.Document = dokument.GetFixedDocumentSequence();
        }
    }
}
