/*
 * Books narcotic lines into receipt positions for a Main window. Each line is matched by its PZN
 * against the narcotic master data, then turned into a numbered position with an encoded quantity.
 * When more than one strength matches, the user picks one in a dialog that is always opened on the
 * UI thread through Dispatcher.Invoke. A supplier delivery is downloaded on a worker thread and
 * booked while BelegPositionen is locked. The results, the delivery date and the supplier choice
 * are then pushed back to the controls through the dispatcher. The remaining handlers check
 * receipt numbers, sync position list views with their stock views and delete temporary customers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using BLL;
using BLL.BOs;
using DAL;
using DAL.ViewKlassen;
using DAL.WaWi;
using DraleRia;
using FensaRex.Dialoge;
using Ribbon;
using System.Windows.Controls;
using System.Windows;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Objects;
using System.Windows.Documents;
using WebDAL;
using System.Threading;
using System.Data;
using System.Windows.Input;
using BelveDex;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace FensaRex
{
    public partial class Main
    {
        /// <summary>
        /// Returns Done + 1 when the line was booked, Done unchanged when nothing matched, and 0
        /// when the user cancels the choice or the booking path finds no usable conversion. Status
        /// and uneindeutig are only written on the cancel path. The booking always goes to the
        /// customer-receipt state _BuchungsstatusKB.
        /// </summary>
        int VerbucheJALVORA(ref string Status, List<Suchtmittel> lstSM, ref int Done, ref string uneindeutig, AnyLineData line)
        {
            Buchungsstatus currState = _BuchungsstatusKB;
            // A narcotic can match the PZN in two ways: through an active strength, or through an
            // active substance conversion. Both sets are collected.
            var bs = lstSM.Where(n => n.StaerkeStueck.Any(m => m.PZNFormatted == line.PZN && m.IstAktiv)).ToList();
            var umrechnungen = lstSM.Where(n => n.SubstanzUmrechnung.Any(m => m.PZNFormatted == line.PZN && m.IstAktiv)).ToList();
            // A narcotic matched by both queries would otherwise show up twice. DistinctBy keeps
            // one entry per SuchtmittelNr.
            var cn = bs.Union(umrechnungen).DistinctBy(n => n.SuchtmittelNr).ToList();
            List<StaerkeStueck> staerken = new List<StaerkeStueck>();
            foreach (Suchtmittel sm in cn)
            {
                // A substance adds only its first strength, whatever the PZN, because conversion
                // happens later in VerbucheZeile. A normal narcotic adds every active strength
                // whose PZN matches, so one narcotic can add several entries.
                if (sm.IsSubstanz)
                {
                    if (sm.StaerkeStueck.Count > 0)
                        staerken.Add(sm.StaerkeStueck.First());
                }
                else
                {
                    foreach (StaerkeStueck ss in sm.StaerkeStueck)
                    {
                        if (ss.PZNFormatted == line.PZN && ss.IstAktiv)
                            staerken.Add(ss);
                    }
                }
            }
            // One candidate is booked directly. Two or more lead to the dialog. Zero falls through
            // and returns Done unchanged.
            if (staerken.Count == 1)
            {
                StaerkeStueck ss = staerken.First();
                if (ss != null)
                    return VerbucheZeile(ss, Done, line, currState);
            }
            else if (staerken.Count > 0)
            {
                //Mehrere Stärkestücke, die zur angegebenen PZN passen. Vermutlich ein Suchtmittel mit sowohl Substanz als auch Phys. Angabe
                //Also den Anwender fragen, welchen Artikel man verwenden möchte
                bool? bShowDialog;

                List<PZNUneindeutigDialog.DisplayClass> lstData = new List<PZNUneindeutigDialog.DisplayClass>();
                // Current stock is read once for all candidates, then looked up per strength, so
                // the dialog can show the quantity on hand.
                var lstViewLager = DAL.ViewAccess.GetLagerstand(DateTime.Now, -1, -2);

                foreach (StaerkeStueck ss in staerken)
                {
                    VWLagerstand vwl = lstViewLager.FirstOrDefault(n => n.StaerkeStueckNr == ss.StaerkeStueckNr);

                    PZNUneindeutigDialog.DisplayClass pud = new PZNUneindeutigDialog.DisplayClass();
                    pud.Bezeichnung = ss.GesamtBezeichnung;
                    pud.IsSubstanz = ss.Suchtmittel.IsSubstanz;
                    pud.Quelle = ss.Suchtmittel.DD_Eigenpflege ? "eigengepflegt" : "datendienstgepflegt";
                    // A strength with no stock row is shown as 0, for example "0 g (per <today>)".
                    pud.Bestand = (vwl != null ? vwl.Anzahl : 0M).ToString() + " " + ss.Suchtmittel.Einheit + " (per " + DateTime.Now.ToDateString() + ")";
                    pud.Item = ss;
                    lstData.Add(pud);
                }

                //Ask der User what he wants
                bShowDialog = null;
                PZNUneindeutigDialog.DisplayClass pudSelected = null;
                // The dialog must run on the UI thread. Invoke blocks until the user closes it, so
                // bShowDialog and pudSelected are set before the next line reads them.
                Dispatcher.Invoke(new Action(() =>
                {
                    PZNUneindeutigDialog dlg = new PZNUneindeutigDialog();
                    dlg.SetList(lstData);
                    dlg.Owner = this;
                    bShowDialog = dlg.ShowDialog();
                    pudSelected = dlg.Selected;
                }
                ));

                // Only an OK result that also has a selected row books anything. Closing the
                // dialog or confirming with nothing selected counts as ambiguous.
                if (bShowDialog == true && pudSelected != null)
                {
                    return VerbucheZeile(pudSelected.Item, Done, line, currState);
                }
                else
                {
                    // Marks the state so that the ERP search is skipped for this ambiguous line.
                    // The " (uneindeutig)" suffix is later appended to the recognised count in the
                    // status text.
                    currState.SkipSearchERP = true;
                    uneindeutig = " (uneindeutig)";
                    Status = "zu viele Übereinstimmungen!";
                    return 0;

                }
            }

            // Reached when no strength matched, or when the single match was null. The counter is
            // returned unchanged.
            return Done;
        }

        /// <summary>
        /// Picks one of three booking paths. For a substance with a matching conversion for this
        /// PZN, the quantity is converted. For a substance whose strength PZN matches directly, the
        /// line is booked on that strength. For everything else, a normal booking is made. Returns
        /// Done + 1 on success, or 0 for a substance with neither match.
        /// </summary>
        private int VerbucheZeile(StaerkeStueck ss, int Done, AnyLineData line, Buchungsstatus currState)
        {
            if (ss.Suchtmittel.IsSubstanz)
            {
                //Es ist eine volatile Substanz, wird also serverseitig umgerechnet - sagen wir im Client bescheid

                SubstanzUmrechnung summ = ss.Suchtmittel.SubstanzUmrechnung.FirstOrDefault(n => n.PZNFormatted == line.PZN);
                //Umrechnen?
                if (summ != null)
                {
                    // The return value of DoUmrechnen is not taken over, so the counter is
                    // incremented here instead.
                    DoUmrechnen(Done, line, currState, summ);
                    Done++;
                    return Done;
                }
                else if (ss.PZNFormatted == line.PZN)
                {
                    // The PZN belongs to the strength itself rather than a conversion, so the line
                    // is booked as a normal strength position.
                    VerbucheMitSS(line, currState, ss);
                    return ++Done;
                }
                else
                    return 0;
            }
            else //Keine Sustanz -> Normale Umrechnung
            {
                VerbucheMitSS(line, currState, ss);
                return ++Done;
            }
        }

        /// <summary>
        /// Books a substance line through its conversion record. The position is filled from the
        /// first strength of the conversion's narcotic.
        /// </summary>
        int DoUmrechnen(int Done, AnyLineData line, Buchungsstatus currState, SubstanzUmrechnung su)
        {
            // The related narcotic is an Entity Framework reference that may not be loaded yet.
            // Without loading it, su.Suchtmittel could be null below.
            if (!su.SuchtmittelReference.IsLoaded)
                su.SuchtmittelReference.Load();

            // Substances carry one strength, so the first one stands for the narcotic. If there is
            // none, ss is null.
            StaerkeStueck ss = su.Suchtmittel.StaerkeStueck.FirstOrDefault();

            TempPosition pos = new TempPosition();

            // Numbering follows the list size. With 3 entries, this position becomes number 4. The
            // entry is added first and its fields are filled afterwards.
            pos.PositionsNummer = currState.BelegPositionen.Count + 1;
            currState.BelegPositionen.Add(new PositionsEintrag(currState.BelegArtEcht, pos, false));
            PositionsEintrag pe = currState.BelegPositionen.Last();

            pos.StaerkeStueck = bboKB.GetStaerkeStueck(ss, false);
            // With Menge 2 and Mengeninhalt 10, the encoded quantity is 20 units.
            if (currState.BelegArtEcht == BelegArt.KundenBeleg || line.MagistralTyp == MagistralTyp.Fertigarzneimittel) //Nur in Abgabebelegen/FAM wird umgerechnet der Rest behandelt das SAPBO
                pos.Menge = LagerstandUmrechnung.EncodeMenge((line.Menge * su.Mengeninhalt.Value), currState.BelegArtEcht, false);
            else
            {
                // A pharmacy line that carries only a piece count for a substance has that count
                // moved into Menge and MengeStueck reset to 0. This changes the line object
                // itself, not only the position.
                if (line is ApoLineData && line.Menge == 0 && line.MengeStueck != 0 && pos.StaerkeStueck.Suchtmittel.IsSubstanz)
                {
                    line.Menge = line.MengeStueck;
                    line.MengeStueck = 0;
                }
                pos.Menge = LagerstandUmrechnung.EncodeMenge(line.Menge, currState.BelegArtEcht, false);

            }

            // StueckVoll is derived from the StaerkeStueck and Menge set above, so it must be
            // computed after both.
            pos.StueckVoll = pos.CalcStueckVoll;

            return ++Done;
        }

        /// <summary>
        /// Books a line directly on a strength and adds the finished entry at the end. A line with
        /// MengeStueck 0 uses Menge as the pack count. Otherwise the piece count is turned into
        /// packs.
        /// </summary>
        private void VerbucheMitSS(AnyLineData line, Buchungsstatus currState, StaerkeStueck ss)
        {
            TempPosition pos = new TempPosition();

            // Numbering falls back to 1 when there is no position list yet.
            pos.PositionsNummer = currState.BelegPositionen != null ? currState.BelegPositionen.Count + 1 : 1;
            var eintrag = new PositionsEintrag(currState.BelegArtEcht, pos, false);

            // Normal dispensing: the number of pieces handed out equals the full-pack pieces for
            // the encoded Menge.
            if (line.MengeStueck == 0) //Normale Abgabe
            {
                pos.StaerkeStueck = bboKB.GetStaerkeStueck(ss, false);
                pos.Menge = LagerstandUmrechnung.EncodeMenge(line.Menge, currState.BelegArtEcht, false);
                pos.StueckVoll = pos.CalcStueckVoll;
                pos.AbgabeStueck = pos.StueckVoll;
            }
            else //Stückabgabe
            {
                pos.StaerkeStueck = bboKB.GetStaerkeStueck(ss, false);
                // Menge 1 first makes CalcStueckVoll return the pieces of a single pack. The pack
                // count below is divided by that value.
                pos.Menge = 1;
                pos.StueckVoll = pos.CalcStueckVoll;
                // Rounds the pack count up to whole packs: with 30 pieces per pack and MengeStueck
                // 45, 45/30 = 1.5 becomes 2.5, and the int cast below leaves 2; -45 gives -2 the
                // same way. A whole multiple such as 60 stays 2, because its fractional part is 0.
                // Math.Abs keeps a negative pack size from flipping the sign of the count.
                // StueckVoll must be non-zero here or the division throws.
                decimal dblCount = line.MengeStueck / Math.Abs(pos.StueckVoll.Value);
                if (dblCount % 1 != 0)
                    dblCount += Math.Sign(dblCount);

                // Example with 45 pieces and 30 per pack: dblCount is 2, and AbgabeStueck keeps
                // the real 45. It carries the sign of StueckVoll, so a negative full-pack value
                // gives -45.
                if (Fixwerte.Parameter.Anbruch == 2 || Fixwerte.Parameter.Anbruch == 1) //Anbruch wird berücksichtigt, AbgabeStueck ist also die Zahl drin und Menge ist der aufgerundete Anbruch
                {

                    pos.Menge = LagerstandUmrechnung.EncodeMenge((int)dblCount, currState.BelegArtEcht, false);
                    pos.StueckVoll = pos.CalcStueckVoll;

                    if (pos.StueckVoll < 0)
                        pos.AbgabeStueck = -1 * (int)Math.Abs(line.MengeStueck);
                    else
                        pos.AbgabeStueck = (int)Math.Abs(line.MengeStueck);


                }
                else //Anbruch wird NICHT berücksichtigt, die Menge (StueckVoll) ist also der aufgerundete Anbruch und AbgabeStueck ist von der Packungsgröße berechnet
                {
                    // Without opened packs, the 45 pieces from the example are booked as the
                    // recomputed full-pack pieces of 2 packs, not as 45.
                    pos.Menge = LagerstandUmrechnung.EncodeMenge((int)dblCount, currState.BelegArtEcht, false);
                    pos.StueckVoll = pos.CalcStueckVoll;
                    pos.AbgabeStueck = pos.StueckVoll;
                }
            }

            // The entry is added only after every field has been set. This differs from
            // DoUmrechnen, which adds first.
            currState.BelegPositionen.Add(eintrag);
        }

        /// <summary>
        /// Loads the positions of a supplier delivery. Without bForce, a receipt that already has
        /// positions or has no number is left untouched. Without bSearchAlways, only a supplier
        /// whose name contains "herba" triggers the download. The download and booking run on a new
        /// thread, and the method returns right after starting it.
        /// </summary>
        public void QuerySAPData(bool bSearchAlways, bool bForce)
        {
            // Every control and list used below belongs to the supplier-receipt state.
            Buchungsstatus currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.BelegArt == BelegArt.LieferantenBeleg);

            if (!bForce)
            {
                // Existing positions or an empty receipt number end the call. An empty number also
                // clears the stored warehouse job number.
                if (currState.lvBelegPositionen.Items.Count > 0 || currState.BelegPositionen.Count > 0 || String.IsNullOrWhiteSpace(txtLBBelegNummer.Text))
                {
                    if (String.IsNullOrWhiteSpace(txtLBBelegNummer.Text))
                        currState.LagerAuftragsNummer = "";

                    txtLBHerbapoint.Text = "";
                    return;
                }
            }

            // A forced reload first empties the positions on the UI thread, so the check in the
            // worker thread below sees an empty list.
            if (bForce)
                Dispatcher.Invoke(new Action(() =>
                {
                    currState.BelegPositionen.Clear();
                    currState.lvBelegPositionen.Items.Refresh();
                }
                ));

            Lieferant lb = currState.cboLBBelegLieferant.SelectedItem.GetObject<Lieferant>();

            // The supplier name check is case-insensitive because of ToLower. For example, "Herba
            // Chemosan" passes.
            if (!bSearchAlways)
                if (lb == null || !lb.Name.ToLower().Contains("herba"))
                {
                    txtLBHerbapoint.Text = "";
                    return;
                }

            string deliveryNum = txtLBBelegNummer.Text;
            string waJobNum = currState.LagerAuftragsNummer;

            // The delivery number must have exactly the length given by the constant
            // ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_OK; otherwise the search stops with an error
            // text.
            if (deliveryNum.Length != ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_OK)
            {
                txtLBHerbapoint.Text = "Ungültige Auftragsnummer...";
                return;
            }

            txtLBHerbapoint.Text = "HC: Suche Auftrag...";

            //First things first: start download
            SAPDeliveryData dlgResult = new SAPDeliveryData();

            dlgResult.IN_DeliveryNumber = deliveryNum;
            dlgResult.IN_WarehouseJobNumber = waJobNum;

            // Everything in this thread that touches controls goes through Dispatcher.Invoke,
            // because the thread does not own the window.
            Thread thr = new Thread(() =>
            {
                using (SAPConnection sconn = new SAPConnection())
                {
                    sconn.Init(Fixwerte.Parameter.WebserviceIDF, Fixwerte.Parameter.WebserviceUser, Fixwerte.Parameter.WebservicePassword);

                    try
                    {
                        sconn.GetPositionData(dlgResult);
                    }
                    catch (Exception ex)
                    {
                        // A failed download is logged twice. First it goes through DAL.Logging,
                        // then as a SAP error entry through BLL.Utils.
                        string strSAPError = "Fehler beim Download der Positionsdaten. Auftrag: " + dlgResult.IN_DeliveryNumber;

                        string strSeriousSAPError = strSAPError + "\r\n\r\nErweiterte Fehlermeldung:\r\n" + ex.ToString();

                        DAL.Logging.WriteError(strSeriousSAPError);

                        // A failure of the database log is swallowed, so that the error text still
                        // reaches the UI.
                        try
                        {
                            BLL.Utils.LogWithNewEntities(strSeriousSAPError, BLL.Utils.LogEintragTyp.FehlerSAP);
                        }
                        catch {}


                        Dispatcher.Invoke(new Action(() =>
                        {
                            txtLBHerbapoint.Text = "HC: Fehler";

                        }));

                        // Returning inside the using block still disposes the connection, but
                        // DeInit runs only on success.
                        return;
                    }
                    sconn.DeInit();
                }

                // OUT_Data null means the service delivered no data at all, which is shown as SAP
                // being deactivated. An empty list is shown as 0 lines instead.
                Dispatcher.Invoke(new Action(() =>
                {
                    currState.lvBelegPositionen.ItemsSource = currState.BelegPositionen;
                    if (dlgResult.OUT_Data != null)
                        txtLBHerbapoint.Text = "HC: " + dlgResult.OUT_Data.Count + (dlgResult.OUT_Data.Count == 1 ? " Zeile" : " Zeilen");
                    else
                        txtLBHerbapoint.Text = "HC: SAP deaktiviert!";

                }));

                if (dlgResult.OUT_Data != null)
                {

                    int Done;
                    string uneindeutig;
                    string Status = "";
                    // The lock keeps two concurrent downloads, for example from repeated focus
                    // changes, from booking into the same list.
                    lock (currState.BelegPositionen)
                    {


                        // If positions already exist by the time the lock is held, this run books
                        // nothing and leaves the status text as it is.
                        if (currState.BelegPositionen.Count > 0)
                            return;

                        // SAPBO gets this window's dialog as its callback, so that ambiguous PZNs
                        // from the delivery can be resolved by the user.
                        SAPBO.ShowUneindeutigDialog = ShowUneindeutigDialog;

                        // Done receives the number of recognised lines and uneindeutig the
                        // ambiguity suffix, which are used for the date, the supplier and the
                        // status text below.
                        Status = SAPBO.VerbucheSAPSuchtmittel(sbo, dlgResult, bboLB, currState.BelegArt, currState.BelegPositionen, Status, out Done, out uneindeutig);

                    }

                    #region Datum setzen
                    if (Done > 0)
                    {
                        //Datum der letzten Buchung holen
                        DAbschlussInfo dlgInfo = abo.GetDateOfLastAnyAbschluss();
#region Datum des Auftrags in das Feld übernehmen, wenn es jünger ist oder kein Abschluss in der DB ist

                        if (dlgResult.OUT_DeliveryDate.HasValue)
                        {
                            // The delivery date replaces the field only when no closing exists or
                            // when the last closing is older. For example, a closing on the 10th
                            // and a delivery on the 12th sets the 12th. A closing with no date
                            // keeps the field unchanged.
                            if ((dlgInfo == null) || (dlgInfo.Abschlussdatum.HasValue && dlgInfo.Abschlussdatum.Value < dlgResult.OUT_DeliveryDate.Value))
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    txtLBDatum.Text = dlgResult.OUT_DeliveryDate.Value.ToDateString();
                                    txtLBDatum.ValidateAndFormat();
                                }
                                        ));
                            }
                        }

                        #endregion
                    }
#endregion

                    Dispatcher.Invoke(new Action(() =>
                    {

                        // The supplier is only switched after at least one line was recognised.
                        if (Done > 0)
                            SelectHerbaAsLieferant();

                        txtLBHerbapoint.Text += ", " + Done + " erkannt" + uneindeutig;
                    #region Achtung Suchtmittel konnte nicht zugeordnet werden
                    // With 5 downloaded lines and 3 recognised, the lines not marked Done are
                    // listed in a warning.
                    if (Done < dlgResult.OUT_Data.Count)
                        {
                            string strDebug = "";
                            foreach (var line in dlgResult.OUT_Data)
                            {
                                if (!line.Done)
                                    strDebug += line.GetLine();
                            }
                            TMessageBox.Show("Achtung! Folgende Suchtmittel konnten nicht in den Beleg übernommen werden, da keine Zuordnung zum Suchtmittelstamm möglich ist: \r\n\r\n" + strDebug, "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                    #endregion
                    currState.lvBelegPositionen.Items.Refresh();
                        // The stock views are recalculated after the new positions are shown.
                        RefreshLagerstand(currState, true);
                    }
                            ));
                }
            });
            thr.Start();
        }

        /// <summary>
        /// Looks up the supplier by its data-service GUID rather than by name. Nothing is selected
        /// if no such supplier exists.
        /// </summary>
        internal void SelectHerbaAsLieferant()
        {
            Lieferant lfHerba = sbo.en.Lieferant.FirstOrDefault(n => n.DatendienstGuid == UIConsts.HERBA_GUID);
            if (lfHerba != null)
                acbLBLieferant.SetSelectedItemContentByKey<Lieferant, int>(n => n.LieferantNr, lfHerba.LieferantNr);
        }

        /// <summary>
        /// Callback for SAPBO that does the same ambiguity choice as in VerbucheJALVORA. Out
        /// parameters cannot be used inside a lambda, so the dialog writes to the locals
        /// bShowDialogRes and ssRes, which are copied out after Invoke returns.
        /// </summary>
        private void ShowUneindeutigDialog(List<StaerkeStueck> lstMatches, out bool? bShowDialog, out StaerkeStueck Selected)
        {
            bool? bShowDialogRes;
            List<PZNUneindeutigDialog.DisplayClass> lstData = new List<PZNUneindeutigDialog.DisplayClass>();
            var lstViewLager = DAL.ViewAccess.GetLagerstand(DateTime.Now, -1, -2);

            foreach (StaerkeStueck ss in lstMatches)
            {
                VWLagerstand vwl = lstViewLager.FirstOrDefault(n => n.StaerkeStueckNr == ss.StaerkeStueckNr);

                PZNUneindeutigDialog.DisplayClass pud = new PZNUneindeutigDialog.DisplayClass();
                pud.Bezeichnung = ss.GesamtBezeichnung;
                pud.IsSubstanz = ss.Suchtmittel.IsSubstanz;
                pud.Quelle = ss.Suchtmittel.DD_Eigenpflege ? "eigengepflegt" : "datendienstgepflegt";
                pud.Bestand = (vwl != null ? vwl.Anzahl : 0M).ToString() + " " + ss.Suchtmittel.Einheit + " (per " + DateTime.Now.ToDateString() + ")";
                pud.Item = ss;
                lstData.Add(pud);
            }

            //Ask der User what he wants
            bShowDialog = null;
            Selected = null;
            bShowDialogRes = null;
            StaerkeStueck ssRes = null;
            // Invoke blocks until the modal dialog closes, so both locals are final when they are
            // copied below.
            Dispatcher.Invoke(new Action(() =>
            {
                PZNUneindeutigDialog dlg = new PZNUneindeutigDialog();
                dlg.SetList(lstData);
                dlg.Owner = this;
                bShowDialogRes = dlg.ShowDialog();

                if (dlg.Selected != null)
                {
                    ssRes = dlg.Selected.Item;
                }
            })
            );

            // Selected stays null when the dialog ended with no row selected, even if the result
            // was OK.
            Selected = ssRes;
            bShowDialog = bShowDialogRes;
        }


        /// <summary>
        /// Deletes the temporary customers collected in _lstTemporaereKunden, using a fresh entity
        /// context. Each customer is reloaded by KundeNr in that context. Ones that no longer exist
        /// are skipped.
        /// </summary>
        internal void ClearTemporaereKunden()
        {
            if (_lstTemporaereKunden.Count == 0)
                return;

            using (TORVANOREntities en = DT.GetNewEntities())
            {
                foreach (Kunde kdTemp in _lstTemporaereKunden)
                {
                    Kunde kunde = en.Kunde.FirstOrDefault(n => n.KundeNr == kdTemp.KundeNr);

                    if (kunde != null)
                        en.DeleteObject(kunde);
                }
                // All deletions are saved in one call.
                en.SaveChanges();
            }

            // The list is only cleared after a successful save, so a failed save leaves the
            // customers queued.
            _lstTemporaereKunden.Clear();
        }

        #region Lostfocus
        private void txtKBRezeptNummer_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            QueryWawiData(false);
        }

        /// <summary>
        /// Leaving the number field starts an unforced download that only runs for a Herba
        /// supplier.
        /// </summary>
        private void txtLBBelegnummer_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            QuerySAPData(false, false);
        }

        private void rrbLieferantenBeleg_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRueckBestaetigung();
        }
        #endregion
        #region Belegnummern

        private void SetRueckBestaetigung()
        {
        }

        /// <summary>
        /// Marks the supplier receipt number as valid or invalid only when the chosen supplier's
        /// name contains "herba". A missing name counts as empty.
        /// </summary>
        private void CheckLBBelegNummerValid(String strData)
        {
            bool bIsHerba = false;
            
            if (acbLBLieferant.SelectedItem != null && acbLBLieferant.SelectedItem.Content is Lieferant)
            {
                if ((((acbLBLieferant.SelectedItem.Content as Lieferant).Name ?? "").ToLower().Contains("herba")))
                {
                    bIsHerba = true;
                }
            }

            if (!bIsHerba)
            {
                // For other suppliers, the local foreground value is removed, so that any earlier
                // validity colouring disappears.
                txtLBBelegNummer.ClearValue(ForegroundProperty);
                return;
            }

            // The check and the marking of the text box are done in BelegnummerManager.
            strData = BelegnummerManager.CheckLBBelegNummerValid(strData, txtLBBelegNummer);
        }

        private void txtLBBelegNummer_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CheckLBBelegNummerValid((sender as TextBox).Text);
        }

        private void txtLBBelegNummer_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLBBelegNummerValid((sender as TextBox).Text);
        }

        private void txtLBBelegNummer_KeyUp(object sender, KeyEventArgs e)
        {
            CheckLBBelegNummerValid((sender as TextBox).Text);
        }

        private void txtKBRezeptNummer_TextChanged(object sender, TextChangedEventArgs e)
        {
            BelegnummerManager.CheckKBRezeptNummerValid((sender as TextBox).Text, (sender as TextBox));
        }

        private void txtKBSGVignette_TextChanged(object sender, TextChangedEventArgs e)
        {
            BelegnummerManager.CheckKBSGVignetteValid((sender as TextBox).Text, sender as TextBox, false);
        }

        #endregion
        #region Rückbestätigung

        private void rrbRueckbestaetitung_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbRueckbestaetitung);
        }

        private void LoadRueckBestaetitung()
        {
            confUpload.conf.FocusManager?.TrySelectFirstWithDelay(this.Dispatcher);
        }

        #endregion
        #region Druckergebnis

        #region Externe Commands

        /// <summary>
        /// Escape is always available and handled here, so the command does not route further up.
        /// </summary>
        private void EscapePressedCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Escape closes the print preview.
        /// </summary>
        private void EscapePressedExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            CloseDruckvorschau();
        }
        #endregion

        #endregion
        #region Positionen (LB + KB)

        private void lvPositionen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TListView lstView = (sender as TListView);

            SyncPositionsListviewWithLagerstand(lstView);
        }

        /// <summary>
        /// Selecting an item again does not raise SelectionChanged, so a click on a list item also
        /// re-syncs the current selection.
        /// </summary>
        private void lvPositionen_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TListView lstView = (sender as TListView);

            System.Windows.DependencyObject dep = (DependencyObject)e.OriginalSource;
            // The click source is usually an inner element of the row. Walking up the visual tree
            // finds the ListViewItem it belongs to, or null if the click was outside every item.
            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // Clicks on empty space or while nothing is selected are ignored.
            if (dep != null && (sender as TListView).SelectedItem != null)
            {
                SyncPositionsListviewWithLagerstand(lstView);
            }
        }

        /// <summary>
        /// Finds the receipt state that owns the clicked list view, either as its main or its
        /// unreferenced position view. It then passes the main position view together with the
        /// matching stock or receipt views to FindAndSelectinPositionsListView.
        /// </summary>
        private void SyncPositionsListviewWithLagerstand(TListView vwListView)
        {
            if (vwListView != null)
            {
                // A list view that belongs to no state leaves everything unchanged.
                Buchungsstatus currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.lvBelegPositionen == vwListView || n.lvBelegPositionenOhneRef == vwListView);

                if (currState != null)
                {
                    // Regular receipts are synced with the stock after booking.
                    if (currState.BelegArt != BelegArt.KorrekturBeleg)
                    {
                        FindAndSelectinPositionsListView(currState.lvBelegPositionen, currState.lvBelegPositionenLagerstandNachher);
                    }
                    else
                    {
#region Rückgabevernichtung
                        // A correction receipt whose real type is different is synced with the
                        // original and the resulting receipt.
                        if (currState.BelegArtEcht != BelegArt.KorrekturBeleg)
                        {
                            FindAndSelectinPositionsListView(currState.lvBelegPositionen, currState.lvBelegPositionenOriginalBeleg);
                            FindAndSelectinPositionsListView(currState.lvBelegPositionen, currState.lvBelegPositionenResultierenderBeleg);
                        }
                        else
                        {
                            // A real correction receipt is synced with the stock before and after
                            // booking.
                            FindAndSelectinPositionsListView(currState.lvBelegPositionen, currState.lvBelegPositionenLagerstandVorher);
                            FindAndSelectinPositionsListView(currState.lvBelegPositionen, currState.lvBelegPositionenLagerstandNachher);
                        }

#endregion
                    }
                }
            }
        }

        #endregion
    }
}
