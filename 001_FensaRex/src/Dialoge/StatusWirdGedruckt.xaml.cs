using System;
using System.Windows.Threading;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Short notice that a document went to the printer; it is shown without waiting and closes
    /// itself after a few seconds.
    /// </summary>
    public partial class StatusWirdGedruckt : TDialogWindow
    {
        private const int ANZEIGEDAUER_SEKUNDEN = 3;

        public StatusWirdGedruckt()
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ANZEIGEDAUER_SEKUNDEN) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Close();
            };
            Loaded += (s, e) => timer.Start();
        }
    }
}
