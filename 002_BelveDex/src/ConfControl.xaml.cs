using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Printing;
using DAL;

namespace BelveDex
{
    public partial class ConfControl : UserControl
    {
        public QUAVABEXFocusManager FocusManager { get; set; }

        public ConfControl()
        {
            InitializeComponent();

            //Loaded Events
            this.Loaded += new RoutedEventHandler(ConfControl_Loaded);
        }

        #region Events
        #region UserControl Loaded
        private void ConfControl_Loaded(object sender, RoutedEventArgs e)
        {
            //----->BEGINN: Focus einrichten
            //---->1. Mainwindow ist vorhanden und füge Steuerelement dem Focusmanager zu
            FocusManager = QUAVABEXFocusManager.CreateManager(false);
            FocusManager.MainWindow = Helper.FindLogicalParent<Window>(this);
            //---->2. Element dem Focus hinzufügen
            FocusManager.Add(lvLieferungen);
            FocusManager.Add(cmdManuell);
            FocusManager.Add(cmdBestaetigen);
            //---->3. Link-Elemente dem Focus hinzufügen
            FocusManager.AddLink(lvPositionenGebucht);
            FocusManager.AddLink(lvPositionenGeliefert);
            //<-----ENDE: Focus einrichten
        }
        #endregion
        #endregion

        private void cmdManuell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tastatursteuerung deaktivieren, sonst schaltet der Tabreiter um wenn auf dem Button Liefercy.-Manuell hin und hergeschaltet wird.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Up)
            {
                e.Handled = true;
            }
        }
    }
}
