using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Shown while the data service is imported; the main window closes it when the import has
    /// finished (FinishedDatendienst).
    /// </summary>
    public partial class StatusDatendienst : TDialogWindow
    {
        public StatusDatendienst()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;
        }
    }
}
