/*
 * Works out stock levels before and after the current document's positions for each affected
 * StaerkeStueck, and shows them in the two stock list views of a Buchungsstatus.
 * PrepareListsForCalcLagerstand builds the distinct list of affected pieces and an empty Anbruch
 * list. DoCalcLagerstandAsync then passes both to a worker thread. The worker queries stock
 * through lbbo.GetLagerstand and builds before and after entries with GetLagerstandVorher and
 * GetLagerstandNachher; the latter also fills the Anbruch list. It then orders the entries by
 * position order, drops entries equal on both sides, flags negative stock and updates the UI
 * through Dispatcher while the shared _bIsCalcLagerstand flag is set. Double-click and Return
 * handlers load the selected position into the edit fields.
 */
using BelveDex;
using BelveDex.Throbber;
using DraleRia;
using BLL;
using DAL;
using DAL.ViewKlassen;
using Microsoft.Win32;
using Ribbon.Ribbon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;

namespace FensaRex
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : RibbonWindow, IComponentConnector
    {
        /// <summary>
        /// Produces the two lists that DoCalcLagerstandAsync takes as lstAnbruch and
        /// lstDistinctBetroffene; lstAnbruch starts empty and is only filled later by
        /// GetLagerstandNachher during a recalculation.
        /// </summary>
        private void PrepareListsForCalcLagerstand(Buchungsstatus currState, out List<Tuple<StaerkeStueck, decimal, StaerkeStueck>> lstAnbruch, out List<StaerkeStueck> lstDistinctBetroffene)
        {
            lstAnbruch = new List<Tuple<StaerkeStueck, decimal, StaerkeStueck>>();
            // Positions without a StaerkeStueck are skipped, and Distinct relies on
            // StaerkeStueck's own equality, so two positions on the same piece yield one entry.
            lstDistinctBetroffene = currState.BelegPositionen.Where(n => n.Position.StaerkeStueck != null).Select(n => n.Position.StaerkeStueck).Distinct().ToList();

            // AddAnbruch can append pieces that are already in the list, which is why
            // DistinctAndSort runs afterwards.
            AddAnbruch(currState, lstDistinctBetroffene);

            // DistinctAndSort returns a new list rather than changing its argument, so the out
            // parameter has to be reassigned.
            lstDistinctBetroffene = DistinctAndSort(lstDistinctBetroffene);
        }

        /// <summary>
        /// Accepts null so callers can pass a throbber that does not exist on this Buchungsstatus;
        /// it touches a UI element, so it is called through the Dispatcher.
        /// </summary>
        private void StartThrobber(CircularProgressBar thr)
        {
            if (thr == null)
                return;

            thr.Visibility = Visibility.Visible;
            thr.Start();
        }

        private void StopThrobber(CircularProgressBar thr)
        {
            if (thr == null)
                return;

            thr.Stop();
            thr.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns as soon as the worker is handed to TThreadManager, and the lists are filled
        /// later on that thread. The caller's lists are cleared and refilled only when Recalc is
        /// set. After sorting, the worker builds new TList instances that are filtered and given to
        /// the list views, so the caller's lists keep every entry. calcDatum drives the stock query
        /// and LagerstandNegativPer, while belegDatum only feeds the date label.
        /// </summary>
        private void DoCalcLagerstandAsync(Buchungsstatus currState,
                                             CircularProgressBar thr, CircularProgressBar thr2,
                                             bool Recalc, bool OptimizeResultSet,
                                             TList<LagerstandInfo> lstLagerstandVorher,
                                             TList<LagerstandInfo> lstLagerstandNachher,
                                             DateTime calcDatum, DateTime? belegDatum,
                                             List<Tuple<StaerkeStueck, decimal, StaerkeStueck>> lstAnbruch, List<StaerkeStueck> lstDistinctBetroffene,
                                             bool bHeute)
        {
            if (currState == null)
                return;

            // Set on the calling thread before the worker is scheduled, so the flag is already
            // true while the thread waits to start; each exit path inside the worker clears it
            // again.
            _bIsCalcLagerstand = true;
            Logging.WriteMessage("Lagerstand", "DoCalcLagerstandAsync: _bIsCalcLagerstand = true");

            ThreadStart thrWorker = () =>
                {
                    // Invoke is synchronous, so both throbbers are visible before any calculation
                    // starts.
                    Dispatcher.Invoke(new Action(() => 
                    {
                        StartThrobber(thr);
                        StartThrobber(thr2);
                    }));

                    if (currState.BelegPositionen == null)
                    {
                        _bIsCalcLagerstand = false;
                        Logging.WriteMessage("Lagerstand", "DoCalcLagerstandAsync: _bIsCalcLagerstand = false; BelegPositionen was NULL");
                        // The worker is not on the UI thread, so the throbbers are stopped through
                        // the variant that dispatches.
                        StopLagerstandThrobbersInUI(thr, thr2);
                        return;
                    }

                    TList<LagerstandInfo> lstLagerstandNachher_Current = lstLagerstandNachher;
                    TList<LagerstandInfo> lstLagerstandVorher_Current = lstLagerstandVorher;

                    if (lstLagerstandNachher_Current == null || lstLagerstandVorher_Current == null)
                    {
                        _bIsCalcLagerstand = false;
                        Logging.WriteMessage("Lagerstand", "DoCalcLagerstandAsync: _bIsCalcLagerstand = false; lstLagerstandNachher_Current or lstLagerstandVorher_Current was NULL");
                        StopLagerstandThrobbersInUI(thr, thr2);
                        return;
                    }

                    // Without Recalc the lists passed in are not refilled; the steps below only
                    // re-sort them, apply lstAnbruch, finalize and filter what they already hold.
                    if (Recalc)
                    {
                        lstLagerstandNachher_Current.Clear();
                        lstLagerstandVorher_Current.Clear();

                        int currentBelegNr = -2; // Lagerstand zeigt ohne gesonderten Aufruf keinen Anbruch an
                        // A real document number is only passed while a document is being edited
                        // or viewed; otherwise the -2 default stays.
                        if (currState.StateIsEditing || currState.StateIsViewing) // Wenn current Beleg
                        {
                            if (currState.CurrentBeleg != null)
                                currentBelegNr = currState.CurrentBeleg.BelegNr;
                        }

                        // !!! Wichtig: (-1 wegen NULL - Rückgabe soll mir alles betreffen, also Beleg NULL)
                        List<VWLagerstand> lstCurrentResult = null;

                        // With two or more pieces, one query for all pieces replaces one query per
                        // piece. With 3 pieces that means 1 call instead of 3, and each piece is
                        // then looked up in lstCurrentResult.
                        if (lstDistinctBetroffene.Count >= 2)
                            lstCurrentResult = lbbo.GetLagerstand(calcDatum, -1, currentBelegNr);


                        foreach (StaerkeStueck ss in lstDistinctBetroffene)
                        {
                            decimal currMenge = 0;

                            // A null lstCurrentResult marks the single-piece path, where each
                            // piece is queried on its own.
                            if (lstCurrentResult == null)
                            {
                                var dt = lbbo.GetLagerstand(calcDatum, ss.StaerkeStueckNr, currentBelegNr).FirstOrDefault();
                                // A piece with no stock row counts as 0.
                                currMenge = dt != null ? dt.Anzahl : 0;
                            }
                            else
                            {
                                var dt2 = lstCurrentResult.FirstOrDefault(n => n.StaerkeStueckNr == ss.StaerkeStueckNr);
                                currMenge = dt2 != null ? dt2.Anzahl : 0;
                            }

                            // Vorher in jedem Fall rechnen wg Anbruch
                            decimal currVorher = GetLagerstandVorher(currState, lstLagerstandVorher_Current,
                                                                     calcDatum, currentBelegNr, ss, currMenge);

                            // The Nachher entry starts from the same queried quantity as the
                            // Vorher entry and adds the document's position amounts to it.
                            GetLagerstandNachher(currState, lstLagerstandNachher_Current,
                                                 calcDatum, currentBelegNr, lstAnbruch, 
                                                 ss, currVorher);
                        }


                        var lstPositions = currState.GetPosMitSS();
                        foreach (PositionsEintrag pe in lstPositions)
                        {
                            // A position is marked as a multiple booking when another position
                            // uses the same StaerkeStueckNr; if positions 1 and 3 both book piece
                            // 17, both are flagged.
                            pe.Mehrfachbuchung = lstPositions.Count(n => n.Position.StaerkeStueck.StaerkeStueckNr == pe.Position.StaerkeStueck.StaerkeStueckNr) > 1;
                        }
                    }

                    // The index of a position in this list, ordered by PositionsNummer, becomes
                    // the sort key of the stock entries.
                    var lstSortedBelegPositionen = currState.BelegPositionen
                                               .OrderBy(n => n.Position.PositionsNummer)
                                               .ToList();

                    
                    // Sortierung mit der Sortierung der Belegpositionen in Einklang bringen
                    DoSortForLagerstandsliste(lstLagerstandVorher_Current, lstSortedBelegPositionen);
                    // DoSortForLagerstandsliste only writes SortOrderTemp, and the values are
                    // copied to SortOrder after both lists are done. This keeps its lookup of
                    // Anbruch entries by old SortOrder working on values that are not yet
                    // overwritten.
                    DoSortForLagerstandsliste(lstLagerstandNachher_Current, lstSortedBelegPositionen);

                    lstLagerstandVorher_Current.ForEach(n => n.SortOrder = n.SortOrderTemp);
                    lstLagerstandNachher_Current.ForEach(n => n.SortOrder = n.SortOrderTemp);

                    // Wichtig, mach erst nach der Sortierung - wg Sortierung des Anbruchs
                    foreach (Tuple<StaerkeStueck, decimal, StaerkeStueck> anbr in lstAnbruch)
                    {
                        // Item1 is the Anbruch piece, Item2 the amount and Item3 the piece whose
                        // position produced it. The amount is added to the Nachher entry of the
                        // Anbruch piece, and the entry takes the sort index of the producing
                        // piece's position so it sits beside that piece.
                        LagerstandInfo en = lstLagerstandNachher_Current.FirstOrDefault(n => n.StaerkeStueckRef == anbr.Item1);
                        en.MengeD = en.MengeD + anbr.Item2;
                        en.StaerkeStueckRef = anbr.Item1;
                        en.SortOrder = lstSortedBelegPositionen.FindIndex(n => n.Position.StaerkeStueck == anbr.Item3);
                    }

                    // Entries are sorted by SortOrder, and on a tie non-Anbruch entries come
                    // first, because false orders before true. A piece and its Anbruch at index 2
                    // therefore appear as piece, then Anbruch.
                    lstLagerstandVorher_Current = new TList<LagerstandInfo>(lstLagerstandVorher_Current
                                                                            .OrderBy(n => n.SortOrder)
                                                                            .ThenBy(n => n.StaerkeStueckRef.IsAnbruch())
                                                                            .ToList());

                    lstLagerstandNachher_Current = new TList<LagerstandInfo>(lstLagerstandNachher_Current
                                                                            .OrderBy(n => n.SortOrder)
                                                                            .ThenBy(n => n.StaerkeStueckRef.IsAnbruch())
                                                                            .ToList());

                    // Runs on every entry of both lists before the comparison below, so the
                    // comparison sees the finalized values.
                    lstLagerstandNachher_Current.ForEach(n => n.FinalizeMengen());
                    lstLagerstandVorher_Current.ForEach(n => n.FinalizeMengen());

                    /* Doppelte Einträge wegwerfen. Quell und Ziel ist immer der mindere Lagerstand
                     * also -> Vorher: quell- 3 - Nachher: Ziel + 3. Jetzt muss man Pfeile anzeigen, die
                     * diese Bewegung reflektieren
                     */

                    List<LagerstandInfo> lstVorher = lstLagerstandVorher_Current
                                                   .Where(n => lstLagerstandNachher_Current.Any(v => v.MengeD == n.MengeD &&
                                                                                                     v.StueckzahlD == n.StueckzahlD &&
                                                                                                     v.StaerkeStueckRef == n.StaerkeStueckRef))
                                                   .ToList();
                    // Both match lists are built before anything is removed, because each filter
                    // reads the other list; removing from Vorher first would leave the Nachher
                    // filter without its matches.
                    List<LagerstandInfo> lstNachher = lstLagerstandNachher_Current
                                                   .Where(n => lstLagerstandVorher_Current.Any(v => v.MengeD == n.MengeD &&
                                                                                                    v.StueckzahlD == n.StueckzahlD &&
                                                                                                    v.StaerkeStueckRef == n.StaerkeStueckRef))
                                                   .ToList();

                    foreach (var item in lstVorher)
                    {
                        lstLagerstandVorher_Current.Remove(item);
                    }

                    foreach (var item in lstNachher)
                    {
                        lstLagerstandNachher_Current.Remove(item);
                    }


                    // Only entries still shown after filtering are checked, and Flunitrazepam
                    // pieces never set the flag. For example, stock 5 with positions totalling -7
                    // gives -2 and sets it.
                    currState.LagerstandNegativ = lstLagerstandNachher_Current.Any(n => n.MengeD < 0 && !n.StaerkeStueckRef.Suchtmittel.Flunitrazepam);
                    currState.LagerstandNegativPer = calcDatum;
                    


                    // Runs on the UI thread, so the throbbers are stopped directly here rather
                    // than through StopLagerstandThrobbersInUI.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        RefreshLagerstandListViews(currState, lstLagerstandVorher_Current, lstLagerstandNachher_Current);
                        DisplayBuchungsdatum(currState, belegDatum);
                        StopLagerstandThrobbers(thr, thr2);
                    }));

                    _bIsCalcLagerstand = false;
                    Logging.WriteMessage("Lagerstand", "DoCalcLagerstandAsync: _bIsCalcLagerstand = false; Thread ended");
                };

            // The thread operation depends on which Buchungsstatus is being calculated, so each
            // one gets its own operation value.
            TThreadManager.Current.StartThread(thrWorker, GetTThreadOperationForCurrentbeleg(currState), true);
        }

        /// <summary>
        /// For the worker thread: dispatches the stop to the UI thread and blocks until it has run.
        /// </summary>
        private void StopLagerstandThrobbersInUI(CircularProgressBar thr, CircularProgressBar thr2)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                StopThrobber(thr);
                StopThrobber(thr2);
            }));
        }

        /// <summary>
        /// For code already on the UI thread; calling this from the worker would touch UI elements
        /// from the wrong thread.
        /// </summary>
        private void StopLagerstandThrobbers(CircularProgressBar thr, CircularProgressBar thr2)
        {
            StopThrobber(thr);
            StopThrobber(thr2);
        }

        private BelveDex.TThreadOperation GetTThreadOperationForCurrentbeleg(Buchungsstatus currState)
        {
            // The operation is CalcLagerstand1 offset by the position of currState in
            // lstBuchungsstatus; for example, index 2 gives CalcLagerstand1 + 2.
            int i = (int)BelveDex.TThreadOperation.CalcLagerstand1 + _BuchungsstatusInfo.lstBuchungsstatus.IndexOf(currState);
            // A computed value outside the range above ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK up
            // to CalcLagerstand6 falls back to ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK.
            if ((i > ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK) && (i <= (int)BelveDex.TThreadOperation.CalcLagerstand6))
                return (BelveDex.TThreadOperation)i;
            else
                return (BelveDex.TThreadOperation)ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK;
        }

        /// <summary>
        /// Sets both date labels the same way, skipping any label that is null. With a date, the
        /// placeholder is replaced by ToDateString output; without one, the placeholder text itself
        /// is shown.
        /// </summary>
        private static void DisplayBuchungsdatum(Buchungsstatus currState, DateTime? belegDatum)
        {
            if (currState.radLagerstandBuchungsdatum != null)
            {
                if (belegDatum != null)
                    currState.radLagerstandBuchungsdatum.Content = "per [Buchungsdatum]".Replace("[Buchungsdatum]", belegDatum.Value.ToDateString());
                else
                    currState.radLagerstandBuchungsdatum.Content = "per [Buchungsdatum]";
            }

            if (currState.radLagerstandBuchungsdatumNach != null)
            {
                if (belegDatum != null)
                    currState.radLagerstandBuchungsdatumNach.Content = "per [Buchungsdatum]".Replace("[Buchungsdatum]", belegDatum.Value.ToDateString());
                else
                    currState.radLagerstandBuchungsdatumNach.Content = "per [Buchungsdatum]";
            }
        }

        /// <summary>
        /// Each entry gets the index of the first sorted position that references its piece;
        /// entries whose piece has no position keep their previous SortOrderTemp.
        /// </summary>
        private static void DoSortForLagerstandsliste(TList<LagerstandInfo> lstLagerstand, List<PositionsEintrag> lstSortedBelegPositionen)
        {
            foreach (var ss in lstLagerstand)
            {
                int oldOrder = ss.SortOrder;
                int newOrder = lstSortedBelegPositionen.FindIndex(n => n.Position.StaerkeStueck == ss.StaerkeStueckRef);
                if (newOrder != -1)
                    ss.SortOrderTemp = newOrder;

                // Anbruch entries that shared the entry's old SortOrder follow it to the new
                // index, unless the old order is -2 or no position matched.
                if (oldOrder != -2 && newOrder != -1)
                    lstLagerstand.Where(n => n.SortOrder == oldOrder && n.StaerkeStueckRef.IsAnbruch()).ToList().ForEach(n => n.SortOrderTemp = newOrder);

            }
             
        }


        /// <summary>
        /// Replaces each view's ItemsSource with the new lists and refreshes it, then brings the
        /// positions list view in line with the stock lists.
        /// </summary>
        private void RefreshLagerstandListViews(Buchungsstatus currState, TList<LagerstandInfo> vorher, TList<LagerstandInfo> nachher)
        {
            if (currState.lvBelegPositionenLagerstandVorher != null)
            {
                currState.lvBelegPositionenLagerstandVorher.ItemsSource = vorher;
                currState.lvBelegPositionenLagerstandVorher.Refresh();
            }

            if (currState.lvBelegPositionenLagerstandNachher != null)
            {
                currState.lvBelegPositionenLagerstandNachher.ItemsSource = nachher;
                currState.lvBelegPositionenLagerstandNachher.Refresh();
            }

            SyncPositionsListviewWithLagerstand(currState.lvBelegPositionen);
        }


        /// <summary>
        /// Adds one Nachher entry for ss: the starting quantity plus the Menge of every position on
        /// this piece. Stock 10 with positions -3 and -2 gives 5. Each such position may also add a
        /// tuple to lstAnbruch.
        /// </summary>
        private void GetLagerstandNachher(Buchungsstatus currentState, 
                                                                                  TList<LagerstandInfo> lstLagerstandNachher,
                                                                                  DateTime belegDatum, 
                                                                                  int BelegNummer, 
                                                                                  List<Tuple<StaerkeStueck, decimal, StaerkeStueck>> lstAnbruch,
                                                                                  StaerkeStueck ss, 
                                                                                  decimal mengeOrig)
        {
            LagerstandInfo lsi = new LagerstandInfo();

            lsi.Bezeichnung = ss.BezeichnungLagerstand;


            decimal m = mengeOrig;

            m += currentState.GetPosMitSS().Where(n => n.Position.StaerkeStueck.StaerkeStueckNr == ss.StaerkeStueckNr).Sum(n => n.Position.Menge);

            foreach (PositionsEintrag pe in currentState.GetPosMitSS().Where(n => n.Position.StaerkeStueck.StaerkeStueckNr == ss.StaerkeStueckNr))
            {
                decimal currMenge = pe.Position.Menge;
                StaerkeStueck currSS = pe.Position.StaerkeStueck;
                int? inAnbruch = pe.Position.AbgabeStueck;

                // Each non-zero Anbruch result is stored with ss as its third item, so the later
                // sort step can place the Anbruch entry next to this piece.
                var TupleOrig = BelegBO.GetAnbruch(currMenge, currSS, inAnbruch);
                if ((TupleOrig != null) && (TupleOrig.Item2 != 0))
                {
                    Tuple<StaerkeStueck, decimal, StaerkeStueck> res = new Tuple<StaerkeStueck, decimal, StaerkeStueck>(TupleOrig.Item1, TupleOrig.Item2, ss);
                    lstAnbruch.Add(res);
                }   
                
                
            }
            

            // All three branches store the same amount; only a regular piece, neither a substance
            // nor an Anbruch, also gets a piece count from StueckZahl.
            if (ss.Suchtmittel.IsSubstanz)
            {
                lsi.MengeD = m;
            }
            else if (ss.IsAnbruch())
            {
                lsi.MengeD = m;
            }
            else
            {
                lsi.MengeD = m;
                lsi.StueckzahlD = (int)ss.StueckZahl;
            }

            // Same multiple-booking rule as for the positions: more than one position on this
            // StaerkeStueckNr.
            lsi.Mehrfachbuchung = currentState.GetPosMitSS().Where(n => n.Position.StaerkeStueck.StaerkeStueckNr == ss.StaerkeStueckNr).Count() > 1;

            lsi.StaerkeStueckRef = ss;
            lstLagerstandNachher.Add(lsi);
        }


        /// <summary>
        /// Records the queried stock for ss as its Vorher entry and returns the quantity unchanged,
        /// so the caller can pass it on as the start value for GetLagerstandNachher.
        /// </summary>
        private decimal GetLagerstandVorher(Buchungsstatus currentState, TList<LagerstandInfo> lstLagerstandVorher,
                                                                                 DateTime belegDatum, int BelegNummer, 
                                                                                 StaerkeStueck ss, decimal Menge)
        {
            LagerstandInfo lsi = new LagerstandInfo();

            lsi.Bezeichnung = ss.BezeichnungLagerstand;


            decimal mOrig = Menge;
            decimal m = mOrig;
            

            // Same branching as in GetLagerstandNachher: every kind gets MengeD, and only regular
            // pieces also get StueckzahlD.
            if (ss.Suchtmittel.IsSubstanz)
            {
                lsi.MengeD = m;
            }
            else if (ss.IsAnbruch())
            {
                lsi.MengeD = m;
            }
            else
            {
                lsi.MengeD = m;
                lsi.StueckzahlD = (int)ss.StueckZahl.Value;
            }

            lsi.StaerkeStueckRef = ss;
            lsi.Mehrfachbuchung = currentState.GetPosMitSS().Where(n => n.Position.StaerkeStueck.StaerkeStueckNr == ss.StaerkeStueckNr).Count() > 1;
            lstLagerstandVorher.Add(lsi);

            return mOrig;
        }
        

        /// <summary>
        /// Only customer documents, correction customer documents and Anbruch documents pull in
        /// Anbruch pieces. For each affected piece, they are the pieces of the same Suchtmittel
        /// with the same Staerke.
        /// </summary>
        private void AddAnbruch(Buchungsstatus currState, List<StaerkeStueck> lstDistinctBetroffene)
        {
            if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg || currState.BelegArtEcht == BelegArt.Anbruch)
            {
                // ToArray takes a snapshot, because the loop appends to the list it walks.
                foreach (StaerkeStueck ss in lstDistinctBetroffene.ToArray())
                {
                    List<StaerkeStueck> lstA = ss.Suchtmittel.StaerkeStueck.Where(n => n.Staerke == ss.Staerke && n.IsAnbruch()).ToList(); //Anbruch hat keine Stuecknummer

                    lstDistinctBetroffene.AddRange(lstA);
                }
            }
        }

        /// <summary>
        /// OrderBy is stable, so regular pieces come first in their original order, followed by the
        /// Anbruch pieces in theirs.
        /// </summary>
        private static List<StaerkeStueck> DistinctAndSort(List<StaerkeStueck> lstDistinctBetroffene)
        {
            lstDistinctBetroffene = lstDistinctBetroffene.Distinct().ToList();

            if (lstDistinctBetroffene.Count > 0)
                lstDistinctBetroffene = lstDistinctBetroffene.OrderBy(n => n.IsAnbruch()).ToList();

            return lstDistinctBetroffene;
        }

        private void lvPositionen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Walks up the visual tree from the clicked element to its ListViewItem; a click on
            // the header or on empty space finds none and is ignored.
            DependencyObject parent = (DependencyObject)e.OriginalSource;
            while (parent != null && !(parent is ListViewItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent != null && (sender as TListView).SelectedItem != null)
                ShowCurrentPosition(sender);

        }

        private void ShowCurrentPosition(object sender)
        {
            // Finds the Buchungsstatus that owns the list view that raised the event; if none
            // does, the overload below returns at once.
            Buchungsstatus currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.lvBelegPositionen == sender);
            ShowCurrentPosition(currState);
        }


        private void lvPositionen_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the double-click, Return opens whatever row is selected, without a hit test.
            if (e.Key == Key.Return)
            {
                ShowCurrentPosition(sender);
            }
        }

        private void ShowCurrentPosition(Buchungsstatus currState)
        {
            if (currState == null)
                return;

            if (currState.lvBelegPositionen.SelectedItem != null)
            {
                PositionsEintrag pe = (PositionsEintrag)currState.lvBelegPositionen.SelectedItem;
                // The position is stored as the one being edited before the fields are filled, and
                // FillPositionFields receives it.
                currState.CurrentlyEditedPositionsEintrag = pe;

                if (FillPositionFields(currState, pe))
                {
                    // Fields stay unlocked only when the position has no EF position; if filling
                    // fails, the edit area is cleared instead.
                    LockUnlockPositionsField(!pe.Position.ExistsEFPosition);
                    StaerkeChangedImpl(currState, false, pe.Position.StaerkeStueck);
                    currState.cmdPositionOK.Content = "Position OK";
                    currState.cboBelegSuchtmittel.SetFocus();
                }
                else
                {
                    ClearPosition(currState);
                }
            }
        }
    }
}
