/*
 * Lets the user pair the leftover local substance conversion entries of one merge with
 * data-service entries. SetLists fills both lists from the given merge and pairs entries
 * automatically wherever EqualsToByPZN finds a match. The user can then add or undo pairs by hand.
 * OK builds a new merge object from the three lists, exposes it through Zusammengefuehrt and sets
 * DialogResult to true. SetLists has to run before OK, since OK reads the stored merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelveDex;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für SubstanzUmrechnungZusammenfuehrung.xaml
    /// </summary>
    public partial class SubstanzUmrechnungZusammenfuehrung : Ribbon.TDialogWindow
    {
        /// <summary>
        /// Tag values mark an entry's origin, using the same numbers the supplier merge dialog uses
        /// for data-service and local entries.
        /// </summary>
        private const int DATENDIENST = 1;
        private const int LOKAL = 2;

        public SubstanzUmrechnungZusammenfuehrung( bool isExport)
        {
            InitializeComponent();
            DoInit();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        public void SetLists( BLL.DDZusammenfuehrung zus, string sTitle )
        {
            this.txtBlockSuchtmittelName.Text = sTitle;
            lbDatendienst.Items.Clear();
            lbLokal.Items.Clear();
            lbZusammengefuehrt.Items.Clear();
            foreach (BLL.DDSubstanzUmrechnung ss in zus.ToResteListeSubstanz)
            {
                ss.Tag = DATENDIENST;
                lbDatendienst.Items.Add(ss);
            }
            foreach (BLL.DDSubstanzUmrechnung ss in zus.FromResteListeSubstanz)
            {
                ss.Tag = LOKAL;
                lbLokal.Items.Add(ss);
            }
            // Each local entry takes the first data-service entry still listed with a matching
            // PZN. Pairing removes that entry, so each data-service entry is paired at most once.
            foreach (BLL.DDSubstanzUmrechnung ssLeft in zus.FromResteListeSubstanz.ToList())
            {
                BLL.DDSubstanzUmrechnung ssRight = lbDatendienst.Items.OfType<BLL.DDSubstanzUmrechnung>().FirstOrDefault(n => n.EqualsToByPZN(ssLeft));
                if (ssRight != null)
                {
                    DoZusammenfuehren(ssLeft, ssRight);
                }
            }
            this._zus = zus;
        }

        BLL.DDZusammenfuehrung _zus = null;

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Unpaired local entries make OK ask for confirmation, and any answer but Yes leaves
            // the dialog open.
            if (lbLokal.Items.Count > 0)
            {
                //Restliste nicht leer!
                if (MessageBoxResult.Yes != TMessageBox.Show("Sie haben nicht alle Abpackungen zusammengeführt. Beachten Sie, dass in diesem Fall die verbleibenden eigengepflegten Abpackungen aktiv bleiben.\r\n\r\nSind Sie sicher, dass nichts mehr zugeordnet werden kann?",
                        "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No))
                {
                    return;
                }
            }
            // The partner suppliers and the supplier-level lists FromToList and FromResteListe
            // come unchanged from the stored merge. Only the substance lists are rebuilt from the
            // list boxes.
            BLL.DDZusammenfuehrung z = new BLL.DDZusammenfuehrung();
            z.From = _zus.From;
            z.To = _zus.To;
            z.FromResteListeSubstanz = new List<BLL.DDSubstanzUmrechnung>();

            foreach (BLL.DDSubstanzUmrechnung ss in lbLokal.Items.OfType<BLL.DDSubstanzUmrechnung>().ToList())
            {
                z.FromResteListeSubstanz.Add(ss);
            }
            z.ToResteListeSubstanz = new List<BLL.DDSubstanzUmrechnung>();
            foreach (BLL.DDSubstanzUmrechnung ss in lbDatendienst.Items.OfType<BLL.DDSubstanzUmrechnung>().ToList())
            {
                z.ToResteListeSubstanz.Add(ss);
            }
            z.FromToListSubstanz = new List<Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung>>();
            foreach (Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung> tLeftRight in lbZusammengefuehrt.Items.OfType<Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung>>().ToList())
            {
                Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung> tNeu = new Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung>(tLeftRight.Item1, tLeftRight.Item2);
                z.FromToListSubstanz.Add(tNeu);
            }
            z.FromToList = _zus.FromToList;
            z.FromResteListe = _zus.FromResteListe;
            this.Zusammengefuehrt = z;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// This stays null unless OK completes, so cancelling leaves it unset.
        /// </summary>
        public BLL.DDZusammenfuehrung Zusammengefuehrt
        {
            get;
            private set;
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmdZusammenfuehren_Click(object sender, RoutedEventArgs e)
        {
            BLL.DDSubstanzUmrechnung ssLokal = lbLokal.SelectedItem as BLL.DDSubstanzUmrechnung;
            BLL.DDSubstanzUmrechnung ssDatendienst = lbDatendienst.SelectedItem as BLL.DDSubstanzUmrechnung;
            if (ssLokal != null && ssDatendienst != null)
            {
                this.DoZusammenfuehren(ssLokal, ssDatendienst);
            }
        }

        /// <summary>
        /// Both entries leave their lists, so pairing here is one-to-one, unlike the supplier
        /// dialog where data-service entries remain.
        /// </summary>
        private void DoZusammenfuehren(BLL.DDSubstanzUmrechnung ssLokal, BLL.DDSubstanzUmrechnung ssDatendienst)
        {
            lbLokal.Items.Remove(ssLokal);
            lbDatendienst.Items.Remove(ssDatendienst);
            Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung> tNeu = new Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung>(ssLokal, ssDatendienst);
            lbZusammengefuehrt.Items.Add(tNeu);
        }

        /// <summary>
        /// Undone entries go back to the end of their lists, not to their former positions.
        /// </summary>
        private void cmdAufheben_Click(object sender, RoutedEventArgs e)
        {
            Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung> tLeftRight = lbZusammengefuehrt.SelectedItem as Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung>;
            if (tLeftRight != null)
            {
                lbZusammengefuehrt.Items.Remove(tLeftRight);
                lbLokal.Items.Add(tLeftRight.Item1);
                lbDatendienst.Items.Add(tLeftRight.Item2);
            }
        }

    }
}
