/*
 * Lets the user pair locally maintained suppliers with data-service suppliers. SetLists fills and
 * sorts the two source lists and numbers every entry. When the window loads, each local supplier
 * whose name contains exactly one data-service search key is paired automatically. The user can
 * then add or undo pairs by hand, and OK hands all pairs to a SuchtmittelUpdateStatus dialog.
 * SetLists has to run before the window is loaded, because the automatic matching reads the list
 * boxes.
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
    /// Interaktionslogik für LieferantenZusammenfuehrungDialog.xaml
    /// </summary>
    public partial class LieferantenZusammenfuehrung : Ribbon.TDialogWindow
    {
        public LieferantenZusammenfuehrung()
        {
            InitializeComponent();
            Loaded += LieferantenZusammenfuehrung_Loaded;
            DoInit();
        }

        private void DoInit()
        {
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        void LieferantenZusammenfuehrung_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists are copied first, so removing matched entries from lbLokal inside the
            // loop does not change the sequence being enumerated.
            List<BLL.DDLieferant> lokal = lbLokal.Items.OfType<BLL.DDLieferant>().ToList();
            List<BLL.DDLieferant> datenDienst = lbDatendienst.Items.OfType<BLL.DDLieferant>().ToList();
            //Zuordnen aufgrund der Namenskonvention
            foreach (BLL.DDLieferant smLokal in lokal)
            {
                // Candidates are data-service suppliers with a non-blank search key that occurs
                // anywhere in the local name, ignoring case; the key "abc", for example, matches
                // the local name "ABC Nord".
                List<BLL.DDLieferant> potentialsBest = datenDienst.Where( n => !String.IsNullOrWhiteSpace( n.UniqueSearchKey ) && smLokal.Name.ToLower().Contains(n.UniqueSearchKey.ToLower())).ToList();

                BLL.DDLieferant smDatenDienst = null;
                // Only an unambiguous match is paired, and zero or several candidates leave the
                // local supplier for manual pairing. The data-service supplier stays in its list,
                // so several local suppliers can end up paired with the same one.
                if (potentialsBest.Count == 1)
                {
                    smDatenDienst = potentialsBest.FirstOrDefault();
                    if (smDatenDienst != null)
                    {
                        BLL.DDZusammenfuehrungLieferant l = new BLL.DDZusammenfuehrungLieferant();
                        l.From = smLokal.Clone();
                        l.To = smDatenDienst.Clone();
                        lbZusammengefuehrt.Items.Add(l);
                        lbLokal.Items.Remove(smLokal);
                    }
                }
                
            }
            lbLokal.Items.Refresh();
            lbDatendienst.Items.Refresh();
            EnableDisableButtons();
            if (lbZusammengefuehrt.Items.Count > 0)
            {
                TMessageBox.Show("Aufgrund der Bezeichnung konnten " + lbZusammengefuehrt.Items.Count.ToString() + " eigengepflegte Lieferanten eindeutig auf datendienstgepflegte Lieferanten überführt werden!\r\n\r\nBitte prüfen Sie diese in der rechten Liste und führen Sie etwaige verbleibende Zuordnungen manuell durch.", MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Both lists are sorted by name and every entry gets a running TempId, local suppliers
        /// first. With three local suppliers, these get 0 to 2 and the data-service list starts at
        /// 3. MoveBack relies on these numbers, and Tag marks local entries with 2 and data-service
        /// entries with 1.
        /// </summary>
        public void SetLists(List<BLL.DDLieferant> lstSMDatendienst, List<BLL.DDLieferant> lstSMLokal)
        {
            lbDatendienst.Items.Clear();
            lbLokal.Items.Clear();
            lbZusammengefuehrt.Items.Clear();
            lstSMDatendienst = lstSMDatendienst.OrderBy(n => n.Name).ToList();
            lstSMLokal = lstSMLokal.OrderBy(n => n.Name).ToList();
            int ix = 0;
            foreach (BLL.DDLieferant smLokal in lstSMLokal)
            {
                smLokal.Tag = 2;
                smLokal.TempId = ix++;
                lbLokal.Items.Add(smLokal);
            }
            foreach (BLL.DDLieferant smDatendienst in lstSMDatendienst)
            {
                smDatendienst.Tag = 1;
                smDatendienst.TempId = ix++;
                lbDatendienst.Items.Add(smDatendienst);
            }
        }

        /// <summary>
        /// If an entry is selected in both source lists but not yet paired, the user can still pair
        /// it. Choosing to merge keeps the dialog open, and the other choice ignores the selection.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            BLL.DDLieferant smDatenDienst = lbDatendienst.SelectedItem as BLL.DDLieferant;
            BLL.DDLieferant smLokal = lbLokal.SelectedItem as BLL.DDLieferant;
            if (smDatenDienst != null && smLokal != null)
            {
                if (MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Ein eigengepflegter und ein datendienstgepflegter Lieferant sind selektiert, jedoch nicht in die Liste der zusammenzuführenden Lieferanten übernommen:\r\n\r\n"
                    + smLokal.UI_Bezeichnung + "\r\n" + smDatenDienst.UI_Bezeichnung
                    + "\r\n\r\nWollen Sie diese beiden Lieferanten noch zusammenführen, oder ohne diese beiden Lieferanten fortfahren?",
                        "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, "Zusammenführen", "Fortfahren"))
                {
                    DoZusammenfuehren();
                    return;
                }
                
            }
            if (lbZusammengefuehrt.Items.Count>0)
            {
                SuchtmittelUpdateStatus dlg = new SuchtmittelUpdateStatus() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                dlg.SetLists(lbZusammengefuehrt.Items.OfType<BLL.DDZusammenfuehrungLieferant>().ToList());
                dlg.ShowDialog();
            }
            Close();
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

		private void cmdZusammenfuehren_Click(object sender, RoutedEventArgs e)
		{
			DoZusammenfuehren();
		}

		/// <summary>
		/// Only the local supplier leaves its list, so the data-service supplier stays available
		/// for further pairs. Both selections are cleared, which disables the merge button until a
		/// new pair is chosen.
		/// </summary>
		private void DoZusammenfuehren()
		{
			BLL.DDLieferant smLokal = lbLokal.SelectedItem as BLL.DDLieferant;
			BLL.DDLieferant smDatenDienst = lbDatendienst.SelectedItem as BLL.DDLieferant;
			if (smLokal != null && smDatenDienst != null)
			{
				BLL.DDZusammenfuehrungLieferant l = new BLL.DDZusammenfuehrungLieferant();
				l.From = smLokal.Clone();
				l.To = smDatenDienst.Clone();
				lbLokal.Items.Refresh();
				lbDatendienst.Items.Refresh();
				lbLokal.Items.Remove(smLokal);
				lbZusammengefuehrt.Items.Add(l);
				lbZusammengefuehrt.SelectedItem = l;
				lbZusammengefuehrt.ScrollIntoView(l);
				lbLokal.SelectedItem = null;
				lbDatendienst.SelectedItem = null;
			}
			EnableDisableButtons();
		}


		/// <summary>
		/// Undoing a pair returns the local supplier to its sorted position in lbLokal. The
		/// data-service list needs no change because its entry never left it.
		/// </summary>
		private void cmdAufheben_Click(object sender, RoutedEventArgs e)
		{
			BLL.DDZusammenfuehrungLieferant l = lbZusammengefuehrt.SelectedItem as BLL.DDZusammenfuehrungLieferant;
			if (l != null)
			{
				lbZusammengefuehrt.Items.Remove(l);
				MoveBack(lbLokal, l.From);
				lbLokal.ScrollIntoView(lbLokal.SelectedItem);
				lbDatendienst.ScrollIntoView(lbDatendienst.SelectedItem);
				l.From.UI_Details_Override = null;
			}
			EnableDisableButtons();
		}

		/// <summary>
		/// The insertion index comes from adding the entry to a copy of the current items and
		/// sorting by TempId. For example, with TempIds 0 and 2 present, an entry with TempId 1
		/// goes to index 1; this holds only while the list stays in TempId order.
		/// </summary>
		private void MoveBack(ListBox target, BLL.DDLieferant smTo)
		{
			List<BLL.DDLieferant> sortedListe = target.Items.OfType<BLL.DDLieferant>().ToList();
			BLL.DDLieferant toMove = smTo.Clone();
			sortedListe.Add(toMove);
			sortedListe = sortedListe.OrderBy(n => n.TempId).ToList();
			target.Items.Insert(sortedListe.IndexOf(toMove), toMove);
			target.SelectedItem = smTo;

		}


		private void lbLokal_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			EnableDisableButtons();
		}

		private void lbDatendienst_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			EnableDisableButtons();
		}

		/// <summary>
		/// The merge button needs a selection in both source lists, and the undo button needs a
		/// selected pair. The null checks cover selection events that fire while the XAML is still
		/// loading, before every named control is assigned.
		/// </summary>
		private void EnableDisableButtons()
		{
			bool isGo = lbDatendienst != null && lbDatendienst.SelectedItem is BLL.DDLieferant;
			isGo = isGo && (lbLokal != null && lbLokal.SelectedItem is BLL.DDLieferant);
			bool isUndo = lbZusammengefuehrt != null && lbZusammengefuehrt.SelectedItem is BLL.DDZusammenfuehrungLieferant;
			if (cmdZusammenfuehren != null)
			{
				cmdZusammenfuehren.IsEnabled = isGo;
			}
			if (cmdAufheben != null)
			{
				cmdAufheben.IsEnabled = isUndo;
			}
		}

		private void lbZusammengefuehrt_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			EnableDisableButtons();
		}
	}
}
