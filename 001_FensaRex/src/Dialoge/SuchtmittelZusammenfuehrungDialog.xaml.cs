/*
 * Merges locally maintained DDSuchtmittel entries into Datendienst entries across three list
 * boxes: local, Datendienst, and the resulting DDZusammenfuehrung records. SetLists must fill the
 * boxes before the window loads, because the Loaded handler auto-pairs local entries whose
 * strengths each match exactly one strength of a Datendienst entry. The user can then merge a
 * selected pair by hand, deactivate zero-stock local strengths against a TheDummyDDSuchtmittel
 * target, re-edit a merge or undo it. Undo and re-edit locate live list entries by TempId, because
 * the records hold clones, and return strengths to them with MoveBack. OK hands the records to
 * SuchtmittelUpdateStatus and closes the dialog.
 */
using BelveDex;
using BLL;
using DAL;
using Ribbon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für SuchtmittelZusammenfuehrungDialog.xaml
    /// </summary>
    public partial class SuchtmittelZusammenfuehrung : TDialogWindow
    {
        /// <summary>
        /// The Loaded handler is attached here, so auto-matching runs when the window is shown. By
        /// then the caller is expected to have filled the lists through SetLists.
        /// </summary>
        public SuchtmittelZusammenfuehrung(bool isExport)
        {
            InitializeComponent();
            this.Loaded += SuchtmittelZusammenfuehrung_Loaded;

            DoInit();
        }

        private void DoInit()
        {
            // Gives the root grid the same layout transform as the window, so the content renders
            // with the window's transform.
            gridRoot.LayoutTransform = this.LayoutTransform;
        }

        private void SuchtmittelZusammenfuehrung_Loaded(object sender, RoutedEventArgs e)
        {
            // The items are copied into lists because the loop below removes entries from both
            // list boxes, and removing from a collection while enumerating it would throw.
            List<DDSuchtmittel> lstLokal = lbLokal.Items.OfType<DDSuchtmittel>().ToList();
            List<DDSuchtmittel> lstDatendienst = lbDatendienst.Items.OfType<DDSuchtmittel>().ToList();

            foreach (var sm in lstLokal)
            {
                // A candidate must have the same Typ and at least as many strengths as the local
                // entry, since every local strength must find its own match. A local entry with 3
                // strengths skips any candidate with 2.
                List<DDSuchtmittel> lstAdd = lstDatendienst.Where(n => n.StaerkenListe.Count >= sm.StaerkenListe.Count && n.Typ == sm.Typ).ToList();

                DDSuchtmittel smTo = null;
                if (lstAdd.Count > 0)
                {
                    // bNo marks the candidate under test as failed and is reset for each
                    // candidate. lstZus is cleared each time, so after the loop it only holds the
                    // pairs of the last candidate examined, which is the accepted one when the
                    // loop breaks.
                    bool bNo = false;
                    List<Tuple<DDStaerkeStueck, DDStaerkeStueck>> lstZus = new List<Tuple<DDStaerkeStueck, DDStaerkeStueck>>();
                    foreach (DDSuchtmittel smEx in lstAdd)
                    {
                        bNo = false;
                        lstZus.Clear();

                        // Each local strength must find exactly one partner in the candidate. A
                        // strength with zero or with two or more partners reaches bNo and abandons
                        // the candidate.
                        foreach (var ssLokal in sm.StaerkenListe)
                        {
                            // For FertigArzneiMittel, matching uses EqualsToByPZN only. When the
                            // count is not exactly 1, the else-branch is not tried, and control
                            // falls through to the failure below.
                            if (sm.Typ == (int)SuchtmittelTyp.FertigArzneiMittel)
                            {
                                if (smEx.StaerkenListe.Count(n => n.EqualsToByPZN(ssLokal)) == 1)
                                {
                                    DDStaerkeStueck ssDatendienst = smEx.StaerkenListe.FirstOrDefault(n => n.EqualsToByPZN(ssLokal));
                                    Tuple<DDStaerkeStueck, DDStaerkeStueck> tpCombi = new Tuple<DDStaerkeStueck, DDStaerkeStueck>(ssLokal, ssDatendienst);
                                    lstZus.Add(tpCombi);
                                    continue;
                                }
                            }
                            else if (string.Compare((smEx.Einheit ?? "").Trim(), (sm.Einheit ?? "").Trim(), true) == 0 && smEx.StaerkenListe.Count(n => n.EqualsToByPZNSubstanz(ssLokal)) == 1)
                            {
                                // Other types also need equal Einheit, compared ignoring case and
                                // surrounding whitespace with null treated as empty, plus exactly
                                // one EqualsToByPZNSubstanz hit.
                                DDStaerkeStueck ssDatendienst = smEx.StaerkenListe.FirstOrDefault(n => n.EqualsToByPZNSubstanz(ssLokal));
                                Tuple<DDStaerkeStueck, DDStaerkeStueck> tpCombi = new Tuple<DDStaerkeStueck, DDStaerkeStueck>(ssLokal, ssDatendienst);
                                lstZus.Add(tpCombi);
                                continue;
                            }

                            // The first unmatched local strength rejects the whole candidate, so a
                            // partial match never produces a record.
                            bNo = true;
                            break;
                        }

                        // The strength count check matters: for a local entry without strengths
                        // the inner loop never runs, bNo stays false, and without this check the
                        // first candidate would be accepted.
                        if (!bNo && sm.StaerkenListe.Count > 0)
                        {
                            smTo = smEx;
                            break;
                        }
                    }

                    // After the loop, bNo only describes the last candidate tried. smTo is still
                    // null when every candidate failed, or when the local entry had no strengths,
                    // so both conditions are needed.
                    if (!bNo)
                    {
                        if(smTo != null)
                        {
                            DDZusammenfuehrung zus = new DDZusammenfuehrung();
                            zus.From = sm.Clone(); // Quelle ist lokales Suchtmittel
                            zus.To = smTo.Clone(); // Ziel ist das Suchtmittel mit den passenden PZNs / Umrechnungen (auto-match!)
                            zus.FromToList = lstZus;
                            // The target strengths that were not paired become ToResteListe. For
                            // example, target strengths A, B, C with A and B paired leave [C].
                            // Except compares by the strength type's equality and also drops
                            // duplicates.
                            zus.ToResteListe = zus.To.StaerkenListe.Except(lstZus.Select(n => n.Item2).ToList()).ToList();
                            // Empty, because an auto-match only happens when every local strength
                            // was paired.
                            zus.FromResteListe = new List<DDStaerkeStueck>();
                            // For substances, every conversion entry of the local entry is queued
                            // for deletion. No substance pairs are recorded in this path.
                            if(sm.Typ == (int)SuchtmittelTyp.Substanz)
                            {
                                zus.FromResteListeSubstanzDelete = new List<DDSubstanzUmrechnung>();
                                zus.FromResteListeSubstanzDelete.AddRange(sm.SubstanzUmrechnungListe);
                            }

                            // Fills in the display texts before the record is shown.
                            SummarizeStaerkeStueckChanges(zus);

                            lbZusammengefuehrt.Items.Add(zus);
                            smTo.StaerkenListe.RemoveAll(n => lstZus.Any(m => m.Item2 == n)); //Nur die gematchten lstZus entfernen, noch nicht-gematchte Stärken der gematchten Packung bleiben so bestehen!
                            if (smTo.StaerkenListe.Count == 0) // Datendienst-Suchtmittel gänzlich "aufgebraucht" -> Entfernen!
                                lbDatendienst.Items.Remove(smTo);
                            // The local entry disappears completely, because all of its strengths
                            // were paired.
                            lbLokal.Items.Remove(sm);
                        }
                    }
                }
            }

            // Strength lists were changed in place, so the views are refreshed to re-render the
            // shortened entries.
            lbLokal.Items.Refresh();
            lbDatendienst.Items.Refresh();
            EnableDisableButtons();

            // The information message appears only if at least one pair was found automatically.
            if (lbZusammengefuehrt.Items.Count > 0)
            {
                TMessageBox.Show("Aufgrund der PZN und Stückzahl konnten " + lbZusammengefuehrt.Items.Count.ToString() + " eigengepflegte Suchtmittel eindeutig auf datendienstgepflegte Suchtmittel überführt werden!\r\n\r\nBitte prüfen Sie diese in der rechten Liste und führen Sie etwaige verbleibende Zuordnungen manuell durch.", MessageBoxImage.Information);
            }
        }


        /// <summary>
        /// Both lists are sorted by Bezeichnung, and TempIds are numbered consecutively across
        /// both: 2 local and 3 Datendienst entries get 0,1 and 2,3,4. TempIds are therefore unique
        /// over both boxes, and their order matches the display order that MoveBack restores.
        /// OrderBy builds new lists, so the caller's lists are not reordered.
        /// </summary>
        public void SetLists(List<DDSuchtmittel> lstSMDatendienst, List<DDSuchtmittel> lstSMLokal)
        {
            lbDatendienst.Items.Clear();
            lbLokal.Items.Clear();
            lbZusammengefuehrt.Items.Clear();

            lstSMDatendienst = lstSMDatendienst.OrderBy(n => n.Bezeichnung).ToList();
            lstSMLokal = lstSMLokal.OrderBy(n => n.Bezeichnung).ToList();

            int iTempCounter = 0;

            // The stock is read once for the current time and applied only to local entries. Those
            // are the only entries whose stock the deactivation button later checks.
            var lagerstand = ViewAccess.GetLagerstand(DateTime.Now);

            foreach (var item in lstSMLokal)
            {
                item.SetLagerstand(lagerstand);

                // Tag records which side an entry came from.
                item.Tag = (int)TAG.Lokal;
                item.TempId = iTempCounter++;
                lbLokal.Items.Add(item);
            }

            foreach (var item in lstSMDatendienst)
            {
                item.Tag = (int)TAG.Datendienst;
                item.TempId = iTempCounter++;
                lbDatendienst.Items.Add(item);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DDSuchtmittel ssDatendienst = lbDatendienst.SelectedItem as DDSuchtmittel;
            DDSuchtmittel ssLokal = lbLokal.SelectedItem as DDSuchtmittel;
            // The confirmation box only appears when a mergeable pair is still selected: both
            // entries present, same Typ, and for substances the same Einheit ignoring case.
            // Short-circuit evaluation skips the prompt otherwise.
            if (ssDatendienst != null && ssLokal != null && ssDatendienst.Typ == ssLokal.Typ && 
                (ssDatendienst.Typ != (int)SuchtmittelTyp.Substanz || string.Compare(ssLokal.Einheit, ssDatendienst.Einheit, true) == 0) && 
                TMessageBox.ShowCustomButtons("Ein eigengepflegtes und ein datendienstgepflegtes Suchtmittel sind selektiert, jedoch nicht in die Liste der zusammenzuführenden Suchtmittel übernommen:\r\n\r\n" +
                    ssLokal.Bezeichnung + "\r\n" + ssDatendienst.Bezeichnung + "\r\n\r\nWollen Sie diese beiden Suchtmittel noch zusammenführen, oder ohne diese beiden Suchtmittel fortfahren?",
                    "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, "Zusammenführen", "Fortfahren") == MessageBoxResult.Yes)
            {
                // Choosing merge keeps the dialog open, so the user has to press OK again to
                // finish.
                DoZusammenfuehren();
            }
            else
            {
                // Declining, or having no pending pair, opens the status window with all records
                // (only if there are any) and then closes this dialog.
                if (lbZusammengefuehrt.Items.Count > 0)
                {
                    SuchtmittelUpdateStatus frm = new SuchtmittelUpdateStatus() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    frm.SetLists(lbZusammengefuehrt.Items.OfType<DDZusammenfuehrung>().ToList());
                    frm.ShowDialog();
                }

                Close();
            }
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
        /// Merges the two selected entries by hand. Nothing happens unless both sides are selected,
        /// and the buttons are re-evaluated at the end in every case.
        /// </summary>
        private void DoZusammenfuehren()
        {
            DDSuchtmittel ssLokal = lbLokal.SelectedItem as DDSuchtmittel;
            DDSuchtmittel ssDatendienst = lbDatendienst.SelectedItem as DDSuchtmittel;
            if (ssLokal != null && ssDatendienst != null)
            {
                // Specialities and substances are never merged. The message wording depends on
                // which side is the substance.
                if(ssDatendienst.Typ != ssLokal.Typ)
                {
                    if(ssDatendienst.Typ == (int)SuchtmittelTyp.Substanz)
                    {
                        TMessageBox.Show("Spezialitäten können nicht mit Substanzen zusammengeführt werden!", MessageBoxImage.Error);
                    }
                    else
                    {
                        TMessageBox.Show("Substanzen können nicht mit Spezialitäten zusammengeführt werden!", MessageBoxImage.Error);
                    }

                    return;
                }

                // For FertigArzneiMittel, all strengths of both entries start out unpaired, sorted
                // with the same comparer. The StaerkeStueckZusammenfuehrung dialog lets the user
                // build the pairs.
                if (ssDatendienst.Typ == (int)SuchtmittelTyp.FertigArzneiMittel)
                {
                    DDZusammenfuehrung zus = new DDZusammenfuehrung();
                    zus.From = ssLokal.Clone();
                    zus.To = ssDatendienst.Clone();
                    zus.FromToList = new List<Tuple<DDStaerkeStueck, DDStaerkeStueck>>();
                    zus.FromResteListe = new List<DDStaerkeStueck>();

                    foreach (var item in ssLokal.StaerkenListe)
                        zus.FromResteListe.Add(item);

                    zus.ToResteListe = new List<DDStaerkeStueck>();
                    foreach (var item in ssDatendienst.StaerkenListe)
                        zus.ToResteListe.Add(item);

                    zus.FromResteListe.Sort(DDSuchtmittel.CompareStaerkenAndStueck);
                    zus.ToResteListe.Sort(DDSuchtmittel.CompareStaerkenAndStueck);

                    StaerkeStueckZusammenfuehrung wnd = new StaerkeStueckZusammenfuehrung(false);
                    wnd.SetLists(zus, ssLokal.Bezeichnung + " -> " + ssDatendienst.Bezeichnung);
                    wnd.Owner = this;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // On confirmation, each live entry keeps only the strengths the sub-dialog
                    // still lists as leftovers. The object exposed as Zusammengefuehrt is what
                    // gets summarised and listed.
                    if (wnd.ShowDialog() == true)
                    {
                        UpdateSuchtmittelObjectAfterZuordnung(lbLokal, ssLokal, zus, wnd.Zusammengefuehrt.FromResteListe);
                        UpdateSuchtmittelObjectAfterZuordnung(lbDatendienst, ssDatendienst, zus, wnd.Zusammengefuehrt.ToResteListe);

                        SummarizeStaerkeStueckChanges(wnd.Zusammengefuehrt);

                        lbZusammengefuehrt.Items.Add(wnd.Zusammengefuehrt);

                        lbLokal.Items.Refresh();
                        lbDatendienst.Items.Refresh();
                    }
                }
                else
                {
                    // The substance path pairs exactly one strength on each side. Any other count
                    // aborts without changing anything.
                    if (ssLokal.StaerkenListe.Count != 1 || ssDatendienst.StaerkenListe.Count != 1)
                    {
                        TMessageBox.ShowError("Interner Fehler beim Zusammenführen! Bitte wenden Sie sich an Ihren Kundenbetreuer!", "AIT2 Suchtmittelnachweis");
                        return;
                    }

                    // Einheit is compared ignoring case, without trimming. A mismatch aborts with
                    // instructions to move the stock by a correction entry instead.
                    if(string.Compare(ssLokal.Einheit, ssDatendienst.Einheit, true) != 0)
                    {
                        TMessageBox.ShowError("Es können nur Substanzen mit der gleichen Einheit zusammengeführt werden. Die Einheiten der von Ihnen gewählten Suchtmittel sind jedoch unterschiedlich: " + ssLokal.Einheit + " <> " + ssDatendienst.Einheit + ".\r\n\r\nWenn Sie die Zusammenführung dennoch durchführen möchten, buchen Sie bitte die Endbestände des eingepflegten Suchtmittels mit einem Korrekturbeleg korrekt umgerechnet auf das datendienstgepflegte Suchtmittel um. Im Anschluss können Sie das eigengepflegte Suchtmittel deaktivieren.", "AIT2 Suchtmittelnachweis");
                        return;
                    }

                    DDZusammenfuehrung zus = new DDZusammenfuehrung();
                    zus.From = ssLokal.Clone();
                    zus.To = ssDatendienst.Clone();

                    zus.FromToListSubstanz = new List<Tuple<DDSubstanzUmrechnung, DDSubstanzUmrechnung>>();
                    zus.FromResteListeSubstanzDelete = new List<DDSubstanzUmrechnung>();
                    // All local conversions are queued for deletion, all target conversions are
                    // kept as leftovers, and no substance pairs are recorded.
                    foreach (var item in ssLokal.SubstanzUmrechnungListe)
                        zus.FromResteListeSubstanzDelete.Add(item);

                    zus.ToResteListeSubstanz = new List<DDSubstanzUmrechnung>();
                    foreach (var item in ssDatendienst.SubstanzUmrechnungListe)
                        zus.ToResteListeSubstanz.Add(item);


                    zus.FromToList = new List<Tuple<DDStaerkeStueck, DDStaerkeStueck>>();
                    zus.FromToList.Add(new Tuple<DDStaerkeStueck, DDStaerkeStueck>(ssLokal.StaerkenListe[0], ssDatendienst.StaerkenListe[0]));

                    // Unlike the FertigArzneiMittel path, both entries leave their boxes whole,
                    // because their single strength has been paired.
                    lbLokal.Items.Remove(ssLokal);
                    lbDatendienst.Items.Remove(ssDatendienst);

                    SummarizeSubstanzUmrechnungChanges(zus);

                    lbZusammengefuehrt.Items.Add(zus);
                    // The new record is selected and scrolled into view so the user sees the
                    // result.
                    lbZusammengefuehrt.SelectedItem = zus;
                    lbZusammengefuehrt.ScrollIntoView(zus);
                }


                // Clearing both selections prevents the same pair from being merged twice and
                // disables the merge button.
                lbLokal.SelectedItem = null;
                lbDatendienst.SelectedItem = null;
            }

            EnableDisableButtons();
        }

        /// <summary>
        /// RemoveAll deletes every strength that is not in lstReste. For example, [A,B,C] with
        /// leftovers [C] becomes [C]. An entry left with no strengths is taken out of its list box.
        /// The record's From list then loses whatever the live entry still holds.
        /// </summary>
        private void UpdateSuchtmittelObjectAfterZuordnung(ListBox listbox, DDSuchtmittel ssLokal, DDZusammenfuehrung zus, List<DDStaerkeStueck> lstReste)
        {
            //Geänderte Packungsgrößen aus Objekt entfernen    
            ssLokal.StaerkenListe.RemoveAll(n => (ssLokal.StaerkenListe.Except(lstReste)).ToList().Contains(n));
            if (ssLokal.StaerkenListe.Count == 0)
            {
                listbox.Items.Remove(ssLokal);  // In listbox: Quelllistbox mit seinen nicht betroffenen Suchtmittel (lage) -> wird nicht angezeigt wenn nicht bezogen
            }

            zus.From.StaerkenListe.RemoveAll(n => ssLokal.StaerkenListe.Contains(n));   // Betroffene Suchtmittel von der zusammengeführten Obkekt (zus) entfernen                                                                                                        
        }


        /// <summary>
        /// Builds the display texts: UI_Details_Deleted lists every From strength, and
        /// To.UI_Details_2 lists the paired target strengths, one per line. Strengths "X" and "Y"
        /// give "X\r\nY", because the trailing CR/LF is trimmed. Overrides are reset to empty.
        /// </summary>
        private static void SummarizeStaerkeStueckChanges(DDZusammenfuehrung zf)
        {
            string unmatched = "";
            foreach (DDStaerkeStueck from in zf.From.StaerkenListe.ToList())
            {
                unmatched += from.UI_Bezeichnung + "\r\n";
            }

            zf.From.UI_Details_Deleted = unmatched.TrimEnd('\n', '\r');
            zf.From.UI_Details_Override = "";


            // From.UI_Details_2 is always set to an empty string here.
            string unmatchedToTarget = "";

            zf.From.UI_Details_2 = unmatchedToTarget.TrimEnd('\n', '\r');


            zf.To.UI_Details_Override = "";

            string list = "";
            foreach (DDStaerkeStueck to in zf.FromToList.Select(n => n.Item2).ToList())
            {
                list += to.UI_Bezeichnung + "\r\n";
            }

            zf.To.UI_Details_2 = list.TrimEnd('\n', '\r');
        }

        /// <summary>
        /// Same as the strength summary, except that From.UI_Details_2 and To.UI_Details_Override
        /// are left untouched.
        /// </summary>
        private static void SummarizeSubstanzUmrechnungChanges(DDZusammenfuehrung zf)
        {
            string unmatched = "";
            foreach (DDStaerkeStueck from in zf.From.StaerkenListe.ToList())
            {
                unmatched += from.UI_Bezeichnung + "\r\n";
            }

            zf.From.UI_Details_Deleted = unmatched.TrimEnd('\n', '\r');
            zf.From.UI_Details_Override = "";

            string list = "";
            foreach (var to in zf.FromToList)
            {
                list += to.Item2.UI_Bezeichnung + "\r\n";
            }

            zf.To.UI_Details_2 = list.TrimEnd('\n', '\r');
        }

        /// <summary>
        /// Undoes a record: the paired local strengths go back to the local side and the paired
        /// target strengths to the Datendienst side. For deactivation records, the target side is
        /// skipped by MoveBack because the target is a dummy and the partners are null.
        /// </summary>
        private void cmdAufheben_Click(object sender, RoutedEventArgs e)
        {
            DDZusammenfuehrung zusDDF = lbZusammengefuehrt.SelectedItem as DDZusammenfuehrung;
            if (zusDDF != null)
            {
                lbZusammengefuehrt.Items.Remove(zusDDF);

                MoveBack(lbLokal, zusDDF.From, zusDDF.FromToList.Select(n => n.Item1).ToList());
                MoveBack(lbDatendienst, zusDDF.To, zusDDF.FromToList.Select(n => n.Item2).ToList());

                lbLokal.ScrollIntoView(lbLokal.SelectedItem);
                lbDatendienst.ScrollIntoView(lbDatendienst.SelectedItem);

                // Set to null here, whereas the summaries set it to an empty string.
                zusDDF.From.UI_Details_Override = null;
            }

            EnableDisableButtons();
        }

        /// <summary>
        /// Returns strengths to the entry with the same TempId. If that entry still exists, the
        /// strengths are appended and re-sorted. Otherwise a clone carrying only the returned
        /// strengths is inserted at its TempId position. For example, with TempIds 0,2,3 present,
        /// restoring 1 sorts to 0,1,2,3 and inserts at index 1. Dummy targets and empty lists do
        /// nothing.
        /// </summary>
        private void MoveBack(ListBox target, DDSuchtmittel smTo, List<DDStaerkeStueck> lstBack)
        {
            if(smTo is TheDummyDDSuchtmittel)
            {
                return;
            }

            if(lstBack.Count == 0)
            {
                return;
            }

            // Entries are found by TempId, not by reference, because the records hold clones of
            // the entries.
            List<DDSuchtmittel> lstCurrent = target.Items.OfType<DDSuchtmittel>().ToList();
            DDSuchtmittel ssEdit = lstCurrent.FirstOrDefault(n => n.TempId == smTo.TempId);
            if(ssEdit != null)
            {
                ssEdit.StaerkenListe.AddRange(lstBack);
                ssEdit.ResortStaerkenAndStueck();

                target.SelectedItem = ssEdit;
                target.Items.Refresh();
            }
            else
            {
                DDSuchtmittel ssBack = smTo.Clone();
                ssBack.StaerkenListe.Clear();
                ssBack.StaerkenListe.AddRange(lstBack);

                lstCurrent.Add(ssBack);
                lstCurrent = lstCurrent.OrderBy(n => n.TempId).ToList();

                target.Items.Insert(lstCurrent.IndexOf(ssBack), ssBack);
                target.SelectedItem = smTo;
            }
        }

        /// <summary>
        /// Applies a type filter to both source lists. "Only specialities" takes precedence over
        /// "only substances"; otherwise the filters are cleared, provided chkAlle exists. The null
        /// checks cover calls made before the controls are assigned.
        /// </summary>
        private void chkAlle_Click(object sender, RoutedEventArgs e)
        {
            if (lbDatendienst != null && lbLokal != null)
            {
                if (chkNurSpez != null && chkNurSpez.IsChecked == true)
                {
                    lbDatendienst.Items.Filter = delegate (object n)
                    {
                        DDSuchtmittel sm = n as DDSuchtmittel;
                        return sm.Typ == (int)SuchtmittelTyp.FertigArzneiMittel;
                    };
                    lbLokal.Items.Filter = delegate (object n)
                    {
                        DDSuchtmittel sm = n as DDSuchtmittel;
                        return sm.Typ == (int)SuchtmittelTyp.FertigArzneiMittel;
                    };
                }
                else if (chkNurSubst != null && chkNurSubst.IsChecked == true)
                {
                    lbDatendienst.Items.Filter = delegate (object n)
                    {
                        DDSuchtmittel sm = n as DDSuchtmittel;
                        return sm.Typ == (int)SuchtmittelTyp.Substanz;
                    };
                    lbLokal.Items.Filter = delegate (object n)
                    {
                        DDSuchtmittel sm = n as DDSuchtmittel;
                        return sm.Typ == (int)SuchtmittelTyp.Substanz;
                    };
                }
                else if (chkAlle != null)
                {
                    lbDatendienst.Items.Filter = null;
                    lbLokal.Items.Filter = null;
                }
            }

            EnableDisableButtons();
        }

        /// <summary>
        /// Helps pick a partner for the selected local entry. It first selects the first
        /// Datendienst entry that shares any non-blank PZN from its strengths or conversions.
        /// </summary>
        private void lbLokal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DDSuchtmittel sel = lbLokal.SelectedItem as DDSuchtmittel;
            if (sel != null)
            {
                List<string> lstPZNs = sel.StaerkenListe.Select(n => n.PZN).ToList();
                lstPZNs.AddRange(sel.SubstanzUmrechnungListe.Select(n => n.PZN).ToList());
                lstPZNs = lstPZNs.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();

                lbDatendienst.SelectedItem = null;
                List<DDSuchtmittel> lstDatendienst = lbDatendienst.Items.OfType<DDSuchtmittel>().ToList();
                foreach (DDSuchtmittel item in lstDatendienst)
                {
                    if (!item.StaerkenListe.Any(n => lstPZNs.Contains(n.PZN)) && !item.SubstanzUmrechnungListe.Any(n => lstPZNs.Contains(n.PZN)))
                        continue;

                    lbDatendienst.SelectedItem = item;
                    // Scrolling to the bottom first makes ScrollIntoView scroll upward, which
                    // places the item near the top of the viewport.
                    lbDatendienst.FindVisualChild<ScrollViewer>().ScrollToBottom();
                    lbDatendienst.ScrollIntoView(item);
                    break;
                }

                // The fallbacks only scroll: each one selects, scrolls and deselects again, so the
                // merge button stays disabled until the user picks an entry. bFound stops the
                // third pass once the second pass has found something.
                bool bFound = false;
                if (lbDatendienst.SelectedItem == null)
                {
                    foreach (DDSuchtmittel item in lstDatendienst)
                    {
                        // Second pass: a Datendienst name that starts with the full local name.
                        if (item.Bezeichnung.StartsWith(sel.Bezeichnung))
                        {
                            lbDatendienst.SelectedItem = item;
                            lbDatendienst.ScrollIntoView(item);
                            lbDatendienst.SelectedItem = null;
                            bFound = true;
                            break;
                        }
                    }
                }

                if (lbDatendienst.SelectedItem == null && !bFound)
                {
                    foreach (DDSuchtmittel item in lstDatendienst)
                    {
                        // Third pass: the first three characters are equal, case-sensitively. Both
                        // names need at least three characters; "Abcx" and "Abcy" match.
                        if (sel.Bezeichnung.Length >= 3 && item.Bezeichnung.Length >= 3 && item.Bezeichnung.Substring(0, 3) == sel.Bezeichnung.Substring(0, 3))
                        {
                            lbDatendienst.SelectedItem = item;
                            lbDatendienst.ScrollIntoView(item);
                            lbDatendienst.SelectedItem = null;
                            break;
                        }
                    }
                }
            }

            EnableDisableButtons();
        }

        private void lbDatendienst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableButtons();
        }


        /// <summary>
        /// Derives button states from the current selections. Merge needs both sides selected,
        /// deactivation needs a local selection, and undo needs a record. Edit is enabled only for
        /// FertigArzneiMittel records with a real, non-dummy target. The null checks cover calls
        /// made before the controls exist.
        /// </summary>
        private void EnableDisableButtons()
        {
            DDZusammenfuehrung zus = lbZusammengefuehrt == null ? null : lbZusammengefuehrt.SelectedItem as DDZusammenfuehrung;

            bool bSelectedDatendienst = lbDatendienst != null && lbDatendienst.SelectedItem is DDSuchtmittel;
            bool bSelectedLokal = lbLokal != null && lbLokal.SelectedItem is DDSuchtmittel;
            bool bSelectedDD = lbZusammengefuehrt != null && zus != null;
            bool bSelectedDummy = bSelectedDD && zus.From.Typ == (int)SuchtmittelTyp.FertigArzneiMittel && !(zus.To is TheDummyDDSuchtmittel);

            if (cmdZusammenfuehren != null) cmdZusammenfuehren.IsEnabled = bSelectedDatendienst && bSelectedLokal;
            if (cmdDeaktivieren != null) cmdDeaktivieren.IsEnabled = bSelectedLokal;
            if (cmdDeaktivieren2 != null) cmdDeaktivieren2.IsEnabled = bSelectedLokal;
            if (cmdAufheben != null) cmdAufheben.IsEnabled = bSelectedDD;
            if (cmdBearbeiten != null) cmdBearbeiten.IsEnabled = bSelectedDummy;

        }

        private void lbZusammengefuehrt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZuordnungNachbearbeiten();
        }

        /// <summary>
        /// Re-edits a FertigArzneiMittel record. Deactivation and substance records are refused
        /// with an explanation.
        /// </summary>
        private void ZuordnungNachbearbeiten()
        {
            DDZusammenfuehrung zusSel = lbZusammengefuehrt.SelectedItem as DDZusammenfuehrung;
            if (zusSel == null)
            {
                return;
            }

            DDSuchtmittel ssLokal = zusSel.From;
            DDSuchtmittel ssDatendienst = zusSel.To;

            if (zusSel.To is TheDummyDDSuchtmittel)
            {
                TMessageBox.Show("Diese \"Zusammenführung\" dient der Deaktivierung eines eigengepflegten Suchtmittels. Es gibt daher keine weiteren Beziehungen zwischen Stärken und Packungsgrößen zu pflegen. Falls die gegenständliche Deaktivierung falsch ist, heben Sie diese bitte mit dem Pfeilsymbol (Pfeil links) wieder auf.");
                return;
            }

            if (ssLokal.Typ == (int)SuchtmittelTyp.Substanz)
            {
                TMessageBox.Show("Diese Zusammenführung bezieht sich auf Substanzen, für die es keine Beziehungen zwischen Stärken und Packungsgrößen zu pflegen gilt. Falls die gegenständliche Zusammenführung von Substanzen falsch ist, heben Sie diese bitte mit dem Pfeilsymbol (Pfeil links) wieder auf.");
                return;
            }


            // The sub-dialog works on clones and copied lists, so cancelling leaves the selected
            // record unchanged.
            DDZusammenfuehrung zus = new DDZusammenfuehrung();
            zus.From = zusSel.From.Clone();
            zus.To = zusSel.To.Clone();
            zus.FromToList = new List<Tuple<DDStaerkeStueck, DDStaerkeStueck>>();
            zus.FromToList.AddRange(zusSel.FromToList);
            zus.FromResteListe = new List<DDStaerkeStueck>();

            foreach (var item in zusSel.FromResteListe)
                zus.FromResteListe.Add(item);

            zus.ToResteListe = new List<DDStaerkeStueck>();
            foreach (var item in zusSel.ToResteListe)
                zus.ToResteListe.Add(item);

            zus.FromResteListe.Sort(DDSuchtmittel.CompareStaerkenAndStueck);
            zus.ToResteListe.Sort(DDSuchtmittel.CompareStaerkenAndStueck);

            StaerkeStueckZusammenfuehrung wnd = new StaerkeStueckZusammenfuehrung(false);
            wnd.SetLists(zus, zus.From.Bezeichnung + " -> " + zus.To.Bezeichnung);
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (wnd.ShowDialog() == true)
            {
                // The live entries are located by TempId. An entry already removed from its box is
                // simply not trimmed.
                DDSuchtmittel smLokalListe = lbLokal.Items.OfType<DDSuchtmittel>().FirstOrDefault(n => n.TempId == ssLokal.TempId);
                DDSuchtmittel smDatendienstListe = lbDatendienst.Items.OfType<DDSuchtmittel>().FirstOrDefault(n => n.TempId == ssDatendienst.TempId);
                if (smLokalListe != null) UpdateSuchtmittelObjectAfterZuordnung(lbLokal, smLokalListe, zus, wnd.Zusammengefuehrt.FromResteListe);
                if (smDatendienstListe != null) UpdateSuchtmittelObjectAfterZuordnung(lbDatendienst, smDatendienstListe, zus, wnd.Zusammengefuehrt.ToResteListe);

                // Pairs the user dropped are those in the working copy but not in the result.
                // Tuple equality compares components, so from (A,a),(B,b) with (A,a) kept, (B,b)
                // is returned to both sides.
                List<Tuple<DDStaerkeStueck, DDStaerkeStueck>> fromCopyResteListe = zus.FromToList.Except(wnd.Zusammengefuehrt.FromToList).ToList();
                MoveBack(lbLokal, zus.From, fromCopyResteListe.Select(n => n.Item1).ToList());
                MoveBack(lbDatendienst, zus.To, fromCopyResteListe.Select(n => n.Item2).ToList());

                zusSel.FromToList.Clear();
                zusSel.FromToList.AddRange(wnd.Zusammengefuehrt.FromToList);

                // A record with no pairs left is removed; otherwise its summary is rebuilt.
                if(zusSel.FromToList.Count == 0)
                {
                    lbZusammengefuehrt.Items.Remove(zusSel);
                }
                else
                {
                    SummarizeStaerkeStueckChanges(zusSel);
                }

                lbDatendienst.Items.Refresh();
                lbLokal.Items.Refresh();
                lbZusammengefuehrt.Items.Refresh();
            }

            EnableDisableButtons();
        }

        /// <summary>
        /// Deactivation takes only strengths with zero stock. If an entry has strengths and none of
        /// them is at zero, it is refused with a type-specific message. An entry without strengths
        /// passes through.
        /// </summary>
        private void cmdDeaktivieren_Click(object sender, RoutedEventArgs e)
        {
            DDSuchtmittel ssLokal = lbLokal.SelectedItem as DDSuchtmittel;
            if(ssLokal == null)
            {
                return;
            }

            if(ssLokal.StaerkenListe.Count > 0)
            {
                if (!ssLokal.StaerkenListe.Any(n => n.LagerstandNumber == 0))
                {
                    if (ssLokal.Typ == (int)SuchtmittelTyp.FertigArzneiMittel)
                    {
                        TMessageBox.Show("Sämtliche Packungsgrößen des gewählten Suchtmittels weisen einen Bestand auf. Die Deaktivierung des Suchtmittels oder einzelner Packungsgrößen des Suchtmittels ist daher nicht möglich.");
                    }
                    else
                    {
                        TMessageBox.Show("Die gewählte Substanz weist einen Bestand auf. Die Deaktivierung der Substanz ist daher nicht möglich.");
                    }

                    return;
                }
            }

            DDZusammenfuehrung zus = new DDZusammenfuehrung();
            zus.From = ssLokal.Clone();
            // The dummy target marks the record as a deactivation. Undo and re-edit both recognise
            // it by this type.
            zus.To = new TheDummyDDSuchtmittel();
            zus.To.Bezeichnung = "Packungen werden deaktiviert!";
            zus.To.Typ = zus.From.Typ;
            zus.FromToList = new List<Tuple<DDStaerkeStueck, DDStaerkeStueck>>();
            // Each zero-stock strength is paired with null. With stocks [0,5,0], two pairs are
            // created and the entry stays in the list with one strength.
            zus.FromToList.AddRange(ssLokal.StaerkenListe.Where(n => n.LagerstandNumber == 0).Select(n => new Tuple<DDStaerkeStueck, DDStaerkeStueck>(n, null)));


            ssLokal.StaerkenListe.RemoveAll(n => n.LagerstandNumber == 0);
            if (ssLokal.StaerkenListe.Count == 0)
            {
                lbLokal.Items.Remove(ssLokal);
            }

            string unmatched = "";
            // Reads from the clone taken before the removal above, so it lists exactly the
            // strengths that were deactivated.
            foreach (DDStaerkeStueck from in zus.From.StaerkenListe.Where(n => n.LagerstandNumber == 0).ToList())
            {
                unmatched += from.UI_Bezeichnung + "\r\n";
            }

            zus.From.UI_Details_Deleted = unmatched.TrimEnd('\n', '\r');
            zus.From.UI_Details_Override = "";


            lbLokal.Items.Refresh();

            lbZusammengefuehrt.Items.Add(zus);

            EnableDisableButtons();
        }

        private void lbZusammengefuehrt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableButtons();
        }

        private void cmdBearbeiten_Click(object sender, RoutedEventArgs e)
        {
            ZuordnungNachbearbeiten();
        }
    }
}
