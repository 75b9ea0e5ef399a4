/*
 * Saves the booking record selected in `_BuchungsstatusInfo` and handles what comes before and
 * after the save. Before saving, the position grid is disabled and the viewer is moved to an
 * assigned document. If an unassigned document was in focus, the user is asked to confirm. The
 * save itself is done by `SaveBelegImpl`. Afterwards, temporary scans are deleted, and when
 * duplicate record numbers are reported a control list (Kontrollliste) is built from the matching
 * journal rows, fictive rows for the current record and all related documents. On an exception,
 * added entities in the record BO's context are rejected and an error box is shown; on every exit
 * path the grid is enabled again.
 */
using BelveDex;
using DraleRia;

using BLL;

using DAL;
using DAL.ViewKlassen;

using System;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Ribbon.Ribbon;


namespace FensaRex
{
    /// <summary>
	/// Interaktionslogik für MainWindow.xaml
    /// </summary>
	public partial class Main : RibbonWindow
    {
        #region Beleg - LB

        #region Speichern

        // haupt
        private void SaveBeleg()
        {
            // The cursor manager spans the whole save and is passed to `SaveBelegImpl`; in the
            // catch, `ShowDefault` is called on it before the error box appears.
            using (CursorManager cm = new CursorManager(this))
            {
                #region vorbereitung für kontrollliste (wichtig: BelegPositionen)

                // Captured before the try so the catch can still re-enable this record's grid.
                var newbs = _BuchungsstatusInfo.Selected;

                try
                {

                    // A damaged WebView2 viewer is only logged, tagged with the record type; the
                    // save goes on regardless.
                    if (BelveDex.WebView2Viewer.IsDamaged == true)
                    {
                        DAL.Logging.WriteError(new EdgeWebViewDamagedException(newbs.BelegArt.ToString()));
                    }

                    // The grid stays disabled while saving. The cancel, no-changes, normal and
                    // exception paths below each set `IsEnabled` back to true.
                    if (newbs.Grid != null)
                        newbs.Grid.IsEnabled = false;
                    else
                        ;

                    bool bNichtZugeordnetImFokus = false;
                    // Must be checked before the selection is changed below, because selecting
                    // index 0 replaces what the viewer shows. The case is flagged only when the
                    // viewer source is not assigned and the record has at least one document.
                    if (newbs.lstDokumente.DocViewer.GetSource_Zugeordnet() == false && newbs.lstDokumente.Dokumente.Items.Count > 0)
                        bNichtZugeordnetImFokus = true;

                    // With documents, the first assigned one is shown. Without documents, the
                    // viewer, the queue selection and the record viewer are all cleared, so
                    // nothing unrelated stays visible.
                    if (newbs.lstDokumente.Dokumente.Items.Count > 0)
                        newbs.lstDokumente.Dokumente.SelectedIndex = 0;
                    else
                    {
                        newbs.lstDokumente.DocViewer.Clear();
                        newbs.lstDokumente.DokumenteQueue.SelectedIndex = -1;
                        newbs.docBelegViewer.SetSource("", false, false, newbs.StateIsViewing);
                    }

                    if (bNichtZugeordnetImFokus == true)
                    {
                        // Defaults to No, and the buttons are relabelled so that Yes means
                        // "continue" and No means "back".
                        var res = new TMessageBox("ACHTUNG! Bei Durchführung dieser Buchung stand ein nicht zugeordnetes Dokument im Fokus. Die Anzeige wurde soeben richtig gestellt - bitte prüfen Sie, ob die Buchung mit dem nun angezeigten Dokument korreliert und ob Sie daher fortfahren oder für allfällige Korrekturen zurück in den Beleg wollen?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                        res.SetTexts("_Fortfahren", "_Zurück");

                        // Any result other than Yes aborts before anything is saved: the grid is
                        // re-enabled, the last focus is restored on the dispatcher, and the method
                        // returns.
                        if (res.ShowDialog(true, false) != System.Windows.MessageBoxResult.Yes)
                        {
                            if (newbs.Grid != null)
                                newbs.Grid.IsEnabled = true;
                            else
                                ;

                            if (newbs.Focusmanager != null)
                                newbs.Focusmanager.TrySelectLastFocusedWithDelay(this.Dispatcher);
                            else
                                ;

                            return;
                        }
                        else
                            ;

                    }
                    else
                        ;

                    #endregion vorbereitung für kontrollliste (wichtig: BelegPositionen)

                    // A null result skips all post-processing and falls through to the grid
                    // re-enable at the end.
                    SaveBelegResult BelegnummernListe = SaveBelegImpl(cm);

                    #region Nachbearbeitung

                    // With `NoChanges`, only the grid is re-enabled; focus restore and
                    // `SaveZoomInfo` are skipped by the early return.
                    if (BelegnummernListe != null)
                        if (BelegnummernListe.NoChanges == true)
                        {
                            if (newbs.Grid != null)
                                newbs.Grid.IsEnabled = true;
                            else
                                ;

                            return;
                        }
                        else
                        {
                            // Temporary scans referenced by the saved record are deleted only
                            // after a save that produced changes.
                            if (BelegnummernListe.ListTemporaryReferenceId != null)
                                foreach (var tempRefId in BelegnummernListe.ListTemporaryReferenceId)
                                    DocumentManager.ClientAliveSystem_DeleteTemporaryScanWithThread(tempRefId);
                            else
                                ;

                            // The control list is built only when the uniqueness warning is set
                            // and at least one duplicate record is listed.
                            if (BelegnummernListe.WarningNummerUnique == true &&
                               BelegnummernListe.lstBelegeDoppeltAll != null && BelegnummernListe.lstBelegeDoppeltAll.Count > 0)
                            {
                                

                                // The list object is tied to the currently selected year and to
                                // this window's dispatcher.
                                ListenBO blo = new ListenBO(UIBindingHelper.Current.Jahr.Jahr
                                                                , this.Dispatcher);

                                blo.AktuelleListe = ListenArt.Kontrollliste;

                                List<object> journalpositionen = new List<object>();
                                // Each journal is loaded once per distinct year among the
                                // duplicates, so two duplicates in the same year cause one
                                // `GetJournal` call.
                                foreach (var doubleJahr in BelegnummernListe.lstBelegeDoppeltAll.Select(n => n.Jahr).Distinct().ToList())
                                {
                                    var lstJou = DAL.ViewAccess.GetJournal(doubleJahr);

                                    for (int i = 0; i < lstJou.Count; i++)
                                    {
                                        // The match uses `BelegNr` alone across all duplicates,
                                        // not the duplicate's year. A row in one year's journal is
                                        // kept if any duplicate from any year has that number.
                                        if (BelegnummernListe.lstBelegeDoppeltAll.Any(n => n.BelegNr == lstJou[i].BelegNr))
                                            journalpositionen.Add(lstJou[i]);
                                        else
                                            ;
                                    }
                                }

                                // `OfType` keeps the same `VWJournal` references, so the text and
                                // post-processing applied to `changeJournal` also show up in
                                // `journalpositionen`.
                                List<VWJournal> changeJournal = journalpositionen.OfType<VWJournal>().ToList();

                                BLL.JournalHelper.CalculateBelegText(changeJournal);
                                BLL.JournalHelper.PostProcessJournalData(changeJournal);
                                List<Tuple<VWJournal, List<string>>> JP = new List<Tuple<VWJournal, List<string>>>();
                                HashSet<int> keys = new HashSet<int>();
                                List<TCollectionViewGroup> groups = new List<TCollectionViewGroup>();
                                // The three empty collections are passed in with the collected
                                // rows and an empty string list; groups and `JP` are then handed
                                // to the list object.
                                GetItemsAndGroups(keys, JP, groups, journalpositionen, new List<string>());
                                blo.PositionsGruppen = groups;
                                blo.JournalPositionen = JP;

                                //Die letztens erzeugten Buchungen kriegen die blauen Pfeilerl
                                blo.FiktiveJournalPositionenAktuellerBeleg = new List<JournalEintrag>();
                                {
                                    // An unparsable date text throws here, after the save has
                                    // already run, and ends in the catch below.
                                    var Datum = DateTime.Parse(newbs.txtBelegDatum.Text);

                                    foreach (PositionsEintrag pe in newbs.BelegPositionen)
                                    {
                                        // One fictive journal row is built per record position,
                                        // labelled "akt. Beleg", so the control list can show the
                                        // bookings just made next to the existing ones.
                                        var fk = new JournalEintrag();
                                        fk.NEU_BelegText = "akt. Beleg";
                                        fk.NEU_BelegArt = newbs.BelegArtEcht;
                                        fk.NEU_DatumString = Datum.ToDateString();
                                        fk.NEU_SuchtmittelBezeichnung = pe.Position.StaerkeStueck.GesamtBezeichnung;
                                        fk.NEU_MengeUI = pe.Position.Menge;
                                        // The raw position quantity is first copied and then
                                        // replaced by its decoded form, which depends on the real
                                        // record type.
                                        fk.NEU_MengeUI = DraleRia.LagerstandUmrechnung.DecodeMenge(fk.NEU_MengeUI, fk.NEU_BelegArt);
                                        fk.NEU_Typ = (int)pe.Position.StaerkeStueck.Suchtmittel.Typ;
                                        fk.NEU_Status = true;
                                        fk.NEU_Einheit = pe.Position.StaerkeStueck.Suchtmittel.Einheit;
                                        fk.NEU_TeilMenge = pe.TeilMenge;
                                        fk.NEU_LagerstandSG3 = pe.Position.LagerstandSG3;

                                        // Signer and recorder are filled with "-" because these
                                        // fictive rows have no signature data.
                                        fk.NEU_Signator = "-";
                                        fk.NEU_Erfasser = "-";

                                        // Customer records take name, social-security number,
                                        // prescription and vignette numbers from the customer
                                        // controls. Supplier records put the supplier name and the
                                        // supplier record number into the same fields. Any other
                                        // record type leaves these fields unset.
                                        if (newbs.BelegArt == BelegArt.KundenBeleg)
                                        {
                                            Kunde k = ControlHelper.GetObject<Kunde>(newbs.cboKBBelegKunde.SelectedItem);
                                            if (k != null)
                                            {
                                                fk.NEU_GPName = k.GetFullName();
                                                fk.NEU_SVNr = k.SVNr;
                                            }
                                            else
                                            {
                                                fk.NEU_GPName = "";
                                                fk.NEU_SVNr = "";
                                            }
                                            fk.NEU_RezeptNummer = newbs.txtKBRezeptnummer.Text;
                                            fk.NEU_SGVignetteNummer = newbs.txtKBSGVignettenummer.Text;
                                        }
                                        else
                                            if (newbs.BelegArt == BelegArt.LieferantenBeleg)
                                        {
                                            Lieferant l = ControlHelper.GetObject<Lieferant>(newbs.cboLBBelegLieferant.SelectedItem);
                                            if (l != null)
                                            {
                                                fk.NEU_GPName = l.Name;
                                            }
                                            else
                                            {
                                                fk.NEU_GPName = "";
                                            }
                                            fk.NEU_RezeptNummer = newbs.txtLBBelegNummer.Text;
                                            fk.NEU_SGVignetteNummer = "";
                                        }
                                        blo.FiktiveJournalPositionenAktuellerBeleg.Add(fk);
                                    }
                                }

                                //Text of affected Beleg(e)
                                blo.BelegnummernText = BelegnummernListe.BelegnummernText;

                                //Filter description
                                blo.FilterText = BelegnummernListe.FilterText;

                                //alle Dokumente des zu ändernden Journales 
                                blo.KontrollListeAlleDokumente = new List<Dokument>();
                                // For each duplicate, the first record with the same number in
                                // `bboKB`'s context is looked up. Its document assignment and
                                // documents are loaded explicitly, because they are reached
                                // through navigation references.
                                foreach (var beleg in BelegnummernListe.lstBelegeDoppeltAll)
                                {
                                    Beleg b = bboKB.en.Beleg.FirstOrDefault(n => n.BelegNr == beleg.BelegNr);
                                    if (b != null)
                                    {
                                        b.DokumentZuordnungReference.Load();
                                        if (b.DokumentZuordnung != null)
                                        {
                                            b.DokumentZuordnung.Dokument.Load();
                                            if (b.DokumentZuordnung.Dokument != null)
                                                foreach (var _d in b.DokumentZuordnung.Dokument)
                                                {
                                                    // Each document gets its record's display text for
                                                    // printing before its DB info reference is loaded.
                                                    _d.Druck_BelegText = Beleg.BelegTextEx(b.BelegArt, b.BelegNummer, false);
                                                    _d.DokumentDBInfoReference.Load();

                                                    blo.KontrollListeAlleDokumente.Add(_d);
                                                }
                                            else
                                                ;
                                        }
                                        else
                                            ;
                                    }
                                    else
                                        ;
                                }
                                //alle Dokumente des NEU zu buchenden Journales
                                blo.KontrollListeAktuelleDokumente = newbs.lstDokumente.Dokumente.ItemsSource.OfType<ScanDataAttached>().ToList();

                                // The handler is attached before `CreateKontrollliste` runs, so
                                // documents raised during creation reach `PreviewCreatedDocument`.
                                blo.DocumentEvent += PreviewCreatedDocument;
                                blo.CreateKontrollliste(false);
                            }
                            else
                                ;

                        }
                    #endregion Nachbearbeitung

                    // Focus is restored only when a grid exists, on the same delayed dispatcher
                    // path used by the cancel branch.
                    if (newbs.Grid != null)
                    {
                        newbs.Grid.IsEnabled = true;

                        if (newbs.Focusmanager != null)
                            newbs.Focusmanager.TrySelectLastFocusedWithDelay(this.Dispatcher);
                        else
                            ;
                    }
                    else
                        ;

                    // Zoom info is saved only on this normal completion path, not on cancel,
                    // no-changes or error.
                    SaveZoomInfo(null);

                    return;
                }
                catch (Exception e)
                {
                    cm.ShowDefault();

                    // Only added entities are rejected from the record BO's context; modified
                    // entries are left as they are.
                    BLL.DT.GetAddedChanges(GetBelegBO().en);
                    BLL.DT.GetModifiedChanges(GetBelegBO().en);
                    BLL.DT.RejectAddedChanges(GetBelegBO().en);

                    if (newbs.Grid != null)
                    {
                        newbs.Grid.IsEnabled = true;
                    }
                    else
                        ;

                    // SQL errors wrapped as the inner exception are shown with their own message,
                    // including consistency, signature and position check failures. Any other
                    // exception shows its full text behind a general booking-error prefix.
                    if (e.InnerException is SqlException)
                    {
                        SqlException e1 = (e.InnerException as SqlException);
                        if (e1.Message.StartsWith("Fehler bei der Konsistenzprüfung") ||
                            e1.Message.StartsWith("Fehler bei der Signaturüberprüfung") ||
                            e1.Message.StartsWith("Fehler bei der Positionsüberprüfung"))
                            TMessageBox.ShowError(e1.Message, "JALVORA Suchtmittelnachweis");
                        else
                            TMessageBox.ShowError(e1.Message, "JALVORA Suchtmittelnachweis");
                    }
                    else
                        TMessageBox.ShowError("Allgemeiner Fehler bei der Buchung: \r\n" + e.ToString(), "JALVORA Suchtmittelnachweis");
                    
                    // The error is handled here: it is not rethrown, and the cursor manager is
                    // still disposed by the `using`.
                    return;
                }

            }
        }

        #endregion Speichern
        #endregion Beleg - LB
    }
}
