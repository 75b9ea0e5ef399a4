/*
 * Runs one long database job on a worker thread and shows its progress and log in a WPF dialog.
 * The job is either an import handed to DAL.DatendienstManager or a merge that moves records from
 * one Suchtmittel or Lieferant onto another. The caller picks the job by calling one SetLists or
 * SetRelevantList overload after construction and before the window loads; the Loaded handler then
 * sets the header image and starts the thread. The worker reports through ReportStatus,
 * ReportProgress and ReportProgressMax, which use Dispatcher.Invoke to reach the UI thread, while
 * two StringBuilders collect the current item's lines and the whole log. Each merge item runs in
 * its own transaction, and a failing item is dropped while the remaining items continue in a new
 * context. The OK button stays disabled, and closing is cancelled, until the worker has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Data.EntityClient;
using System.Data.Objects;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaktionslogik für SuchtmittelUpdateStatus.xaml
    /// </summary>
    public partial class SuchtmittelUpdateStatus : Ribbon.TDialogWindow
    {
        /// <summary>
        /// Merge pairs for Suchtmittel, set by SetLists. The merge removes processed entries from
        /// this same list object, so the list passed in normally ends up empty.
        /// </summary>
        private System.Collections.Generic.List<BLL.DDZusammenfuehrung> _lstToDoZusammenfuehrungSuchtmittel = null;
        /// <summary>
        /// Merge pairs for Lieferanten, set by the other SetLists overload. The Lieferant merge
        /// empties this list in the same way.
        /// </summary>
        private System.Collections.Generic.List<BLL.DDZusammenfuehrungLieferant> _lstToDoZusammenfuehrungLieferant = null;


        /// <summary>
        /// Import lists set by SetRelevantList and passed on unchanged to DAL.DatendienstManager. A
        /// non-null field selects its job in the Loaded handler.
        /// </summary>
        private System.Collections.Generic.List<BLL.DDSuchtmittel> _lstToDoCreateSuchtmittel = null;
        private System.Collections.Generic.List<BLL.DDLieferant> _lstToDoCreateLieferant = null;

        /// <summary>
        /// Passed as the first argument to spInsUmbuchungOrigData. They tag the kind of record
        /// whose original data is stored: Suchtmittel, StaerkeStueck, SubstanzUmrechnung or
        /// Lieferant.
        /// </summary>
        public int DATATYPE_SUCHTMITTEL = 1;
        public int DATATYPE_STAERKESTEUCK = 2;
        public int DATATYPE_SUBSTANZUMRECHNUNG = 3;
        public int DATATYPE_LIEFERANT = 4;


        /// <summary>
        /// _sbStatus holds only the current item's lines and is cleared after each log write.
        /// _sbStatusAll keeps every line for the status text box.
        /// </summary>
        private System.Text.StringBuilder _sbStatus = new System.Text.StringBuilder();
        private System.Text.StringBuilder _sbStatusAll = new System.Text.StringBuilder();

        /// <summary>
        /// Show the window only after one of the list setters has run, because the Loaded handler
        /// reads the list fields once to choose the job.
        /// </summary>
        public SuchtmittelUpdateStatus()
        {
            InitializeComponent();

            // Stays disabled until the worker finishes. TDialogWindow_Closing reads this flag to
            // block closing in the meantime.
            btnOK.IsEnabled = false;

            this.Loaded += new RoutedEventHandler(SuchtmittelUpdateStatus_Loaded);

            this.DoInit();
        }

        private void DoInit()
        {
            // Copies the window's LayoutTransform, as it stands at construction, onto the root
            // grid.
            this.gridRoot.LayoutTransform = this.LayoutTransform;
        }

        private void SuchtmittelUpdateStatus_Loaded(object sender, RoutedEventArgs e)
        {
            // The checks run in the same order as in the worker below, so the image matches the
            // job that actually runs if more than one list was set. The order is Lieferant import,
            // Suchtmittel import, Suchtmittel merge, Lieferant merge.
            if (this._lstToDoCreateLieferant != null)
            {
                this.topImage.Fill = this.TryFindResource("imgImport") as Brush;
            }
            else if (this._lstToDoCreateSuchtmittel != null)
            {
                this.topImage.Fill = this.TryFindResource("imgImport") as Brush;
            }
            else if (this._lstToDoZusammenfuehrungSuchtmittel != null)
            {
                this.topImage.Fill = this.TryFindResource("imgUeberfuehren") as Brush;
            }
            else if (this._lstToDoZusammenfuehrungLieferant != null)
            {
                this.topImage.Fill = this.TryFindResource("imgUeberfuehren") as Brush;
            }

            // The job runs on a separate thread so the UI stays responsive. Every UI access from
            // that thread goes through Dispatcher.Invoke, which blocks the worker until the UI
            // thread has run the delegate.
            System.Threading.Thread th = new System.Threading.Thread(
                new System.Threading.ThreadStart(
                    delegate()
                    {
                        if (this._lstToDoCreateLieferant != null)
                        {
                            this.DoWorkCreateLieferant(false);
                        }
                        else if (this._lstToDoCreateSuchtmittel != null)
                        {
                            this.DoWorkCreateSuchtmittel(false);
                        }
                        else if (this._lstToDoZusammenfuehrungSuchtmittel != null)
                        {
                            this.DoWorkZusammenfuehrungSuchtmittel(false);
                        }
                        else if (this._lstToDoZusammenfuehrungLieferant != null)
                        {
                            this.DoWorkZusammenfuehrungLieferant(false);
                        }

                        // If no list was set, no job runs and the property keeps its default of
                        // false. Status then gets the error text, and the button is still enabled
                        // below.
                        if (!this.AllSuccessfulZusammenfuehrung)
                            this.Status = "Fehler aufgetreten.";

                        Dispatcher.Invoke(
                            new Action(delegate()
                            {
                                // Merge progress reports zero-based indexes, so the bar stops one
                                // short of Maximum, and this line fills it. Example: 3 items
                                // report 0, 1 and 2, then Value becomes 3.
                                this.prgBar.Value = this.prgBar.Maximum;
                                // Enabling the button also lifts the close block in
                                // TDialogWindow_Closing; the background colour only highlights the
                                // button.
                                btnOK.IsEnabled = true;
                                this.btnOK.Background = new SolidColorBrush(Color.FromRgb(255, 232, 137));
                            }));


                    }
                    )
            );
            th.Start();


        }

        /// <summary>
        /// Hands the Lieferant import to DAL.DatendienstManager along with this dialog's reporting
        /// and logging callbacks and the list. The ref flag starts true, and the manager reports
        /// overall success through it.
        /// </summary>
        private void DoWorkCreateLieferant(bool bLogOnly)
        {
            bool bAllSuccessful = true;
            DAL.DatendienstManager.CreateLieferantImpl(bLogOnly, ref bAllSuccessful,
                ReportStatus, ReportProgress, ReportProgressMax, LogStatus, LogStatusWithNewContext, ClearStatus, this._lstToDoCreateLieferant);
            // Stored so the Loaded handler can set Status after this method returns.
            this.AllSuccessfulZusammenfuehrung = bAllSuccessful;

            if (bAllSuccessful)
            {
                this.ReportStatusFinal(OK, "Der Lieferanten-Datendienst wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }
            else
            {
                this.ReportStatusFinal(ERROR, "Der Lieferanten-Datendienst wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }
        }
        /// <summary>
        /// Counterpart of DoWorkCreateLieferant for the Suchtmittel list, using
        /// CreateSuchtmittelImpl.
        /// </summary>
        private void DoWorkCreateSuchtmittel(bool bLogOnly)
        {
            bool bAllSuccessful = true;
            DAL.DatendienstManager.CreateSuchtmittelImpl(bLogOnly, ref bAllSuccessful,
                ReportStatus, ReportProgress, ReportProgressMax, LogStatus, LogStatusWithNewContext, ClearStatus, this._lstToDoCreateSuchtmittel);
            this.AllSuccessfulZusammenfuehrung = bAllSuccessful;

            if (bAllSuccessful)
            {
                this.ReportStatusFinal(OK, "Der Suchtmittel-Datendienst wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }
            else
            {
                this.ReportStatusFinal(ERROR, "Der Suchtmittel-Datendienst wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }
        }

        /// <summary>
        /// Values above the current Maximum are ignored instead of being applied to the bar.
        /// </summary>
        private void ReportProgress(int p)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                if (p <= this.prgBar.Maximum)
                    this.prgBar.Value = p;
            }));
        }
        /// <summary>
        /// The merges call this once, with the item count, before any item runs.
        /// </summary>
        private void ReportProgressMax(int p)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                this.prgBar.Maximum = p;
            }));
        }

        /// <summary>
        /// Selects the Suchtmittel merge and sets the header texts. The list is stored by
        /// reference, not copied, so the merge shrinks the caller's list.
        /// </summary>
        public void SetLists(System.Collections.Generic.List<BLL.DDZusammenfuehrung> lstZus)
        {
            this._lstToDoZusammenfuehrungSuchtmittel = lstZus;
            this.topTitle.Text = "Suchtmittel-Zusammenführung wird durchgeführt...";
            this.topDescription.Text = "Die Suchtmittel werden gerade auf datendienstgepflegte Suchtmittel umgestellt. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }
        /// <summary>
        /// Lieferant counterpart of the overload above.
        /// </summary>
        public void SetLists(System.Collections.Generic.List<BLL.DDZusammenfuehrungLieferant> lstZus)
        {
            this._lstToDoZusammenfuehrungLieferant = lstZus;
            this.topTitle.Text = "Lieferanten-Zusammenführung wird durchgeführt...";
            this.topDescription.Text = "Der Lieferantenstamm wird gerade auf datendienstgepflegte Lieferanten umgestellt. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }

        /// <summary>
        /// Selects the Suchtmittel import. Like every setter, it only stores the list and the
        /// header texts; the work starts on Loaded.
        /// </summary>
        public void SetRelevantList(System.Collections.Generic.List<BLL.DDSuchtmittel> lstRelevant)
        {
            this._lstToDoCreateSuchtmittel = lstRelevant;
            this.topTitle.Text = "Suchtmittel-Datendienst wird durchgeführt...";
            this.topDescription.Text = "Der Suchtmittelstamm wird gerade aktualisiert. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }
        /// <summary>
        /// Selects the Lieferant import, which the worker checks before every other job.
        /// </summary>
        public void SetRelevantList(System.Collections.Generic.List<BLL.DDLieferant> lstRelevant)
        {
            this._lstToDoCreateLieferant = lstRelevant;
            this.topTitle.Text = "Lieferanten-Datendienst wird durchgeführt...";
            this.topDescription.Text = "Der Lieferantenstamm wird gerade aktualisiert. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
        }


        /// <summary>
        /// Set to true at the start of each merge and cleared by any failed pair or exception. The
        /// import paths set it from their own result.
        /// </summary>
        public bool AllSuccessfulZusammenfuehrung { get; set; }
        /// <summary>
        /// For each pair, rebooks the source Lieferant's positions onto the target, stores the
        /// source's XML and deletes the source, all in one transaction per pair. The while loop
        /// retries in rounds: pairs touched in a round are removed, and the rest run again in a new
        /// context. Example: with pairs A, B and C, where B throws, lstZusRemove holds A and B. The
        /// next round removes both and runs C alone, and the round after that finds the list empty.
        /// With bLogOnly the same lines are logged, but every store call here is skipped and the
        /// transaction is rolled back.
        /// </summary>
        private void DoWorkZusammenfuehrungLieferant(bool bLogOnly)
        {
            // Reset for each run. Any failed pair or caught exception clears it, and it chooses
            // the final message below.
            AllSuccessfulZusammenfuehrung = true;

            System.Collections.Generic.List<BLL.DDZusammenfuehrungLieferant> lstZus = this._lstToDoZusammenfuehrungLieferant;
            System.Collections.Generic.List<BLL.DDZusammenfuehrungLieferant> lstZusRemove = new System.Collections.Generic.List<BLL.DDZusammenfuehrungLieferant>();

            // Set once from the initial count. Later rounds work on a shorter list, so their
            // indexes start again at 0.
            ReportProgressMax(lstZus.Count);

            while (lstZus.Count > 0)
            {
                // Drops every pair touched in the previous round, whether it succeeded or failed,
                // so no pair is processed twice.
                lstZusRemove.ForEach(n => { lstZus.Remove(n); });
                lstZusRemove.Clear();

                // Needed because the removal above can empty the list after the while check has
                // already passed.
                if (lstZus.Count == 0)
                    break;

                try
                {
                    ReportStatus("Öffne Datenbankverbindung ...");
                    // A new context for each round, so pending changes of a round that threw are
                    // discarded when its context is disposed.
                    using (DAL.TORVANOREntities en = BLL.DT.GetNewEntities())
                    {
                        foreach (BLL.DDZusammenfuehrungLieferant zus in lstZus)
                        {
                            // Recorded before any work starts, so the pair is dropped next round
                            // even if it throws.
                            lstZusRemove.Add(zus);

                            ReportStatus("Beginne Transaktion ...");

                            // Bei der Zusammenführung soll alles in einer Transaktion ausgeführt warden.
                            using (System.Data.Common.DbTransaction trans = BLL.DT.BeginTransaction(en))
                            {
                                // Stays -1 in log-only mode and shows up as -1 in the log lines.
                                int iTransId = -1;

                                if (!bLogOnly)
                                {
                                    // Neue TransaktionsId holen:
                                    ObjectResult<int> result =
                                        en.ExecuteStoreQuery<int>("exec spGetUmbuchungTransaction {0}", "Lieferantenzusammenführung \"" + zus.From.UI_Bezeichnung + "\" mit \"" + zus.To.UI_Bezeichnung + "\"");
                                    // FirstOrDefault yields 0 when the procedure returns no row.
                                    // Disposing the result releases its reader before the next
                                    // command runs on the connection.
                                    iTransId = result.FirstOrDefault();
                                    result.Dispose();
                                }


                                ReportStatus("Führe \"" + zus.From.UI_Bezeichnung + "\" mit \"" + zus.To.UI_Bezeichnung + "\" zusammen ...");

                                ReportStatus(" Umbuchung der Positionen: \"" + zus.From.UI_Bezeichnung + "\" -> \"" + zus.To.UI_Bezeichnung + "\" ...");
                                if (!bLogOnly)
                                {
                                    // ExecuteStoreQuery sends the {n} placeholders as parameters.
                                    // The result is disposed at once because no rows are read.
                                    en.ExecuteStoreQuery<object>("exec spPositionsUmbuchungLieferant {0}, {1}, {2}", iTransId, zus.From.EF_Id, zus.To.EF_Id).Dispose();
                                }
                                ReportStatus("  Umbuchung der Positionen abgeschlossen (TransId = " + iTransId.ToString() + ")");


                                ReportStatus("Lösche \"" + zus.From.UI_Bezeichnung + "\" ...");
                                if (!bLogOnly)
                                {
                                    DAL.Lieferant ef;
                                    ef = en.Lieferant.FirstOrDefault(n => n.LieferantNr == zus.From.EF_Id);
                                    if (ef == null)
                                    {
                                        ReportStatus("  Fehler! Eigengepflegter Lieferant (ID=" + zus.From + ") nicht gefunden!");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        // Rolls back this pair's transaction. Nothing has been
                                        // marked for deletion in the context yet, so continue
                                        // moves on to the next pair within the same context.
                                        trans.Rollback();
                                        AllSuccessfulZusammenfuehrung = false;
                                        continue;
                                    }

                                    // Stores the source's XML under the transaction id, tagged
                                    // DATATYPE_LIEFERANT, before the entity is marked deleted.
                                    en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}",
                                        this.DATATYPE_LIEFERANT, zus.From.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, zus.From.ToXML()).Dispose();


                                    // Only marks the entity as deleted; the row goes away with
                                    // SaveChanges further down.
                                    en.DeleteObject(ef);
                                }



                                ReportStatus("Schließe Transaktion ...");

                                // Fortschritt wird vor den nachfolgenden Befehlen gesetzt, da der Fortschrittsbalken manuell auf 100 % gesetzt wird...
                                this.ReportProgress(lstZus.IndexOf(zus));

                                // Writes this pair's lines through the same context before
                                // SaveChanges and Commit, then empties the per-item buffer for the
                                // next pair.
                                this.LogStatus(en);
                                ClearStatus();
                                if (!bLogOnly)
                                {
                                    // SaveChanges comes before Commit so the delete is sent inside
                                    // the open transaction. In log-only mode nothing is saved and
                                    // the transaction is rolled back.
                                    en.SaveChanges();
                                    trans.Commit();
                                }
                                else
                                {
                                    trans.Rollback();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Also catches failures that occur while opening the context. The round ends
                    // here, and the while loop carries on with the pairs that were not yet
                    // touched.
                    AllSuccessfulZusammenfuehrung = false;
                    // The text is appended but not logged here. It stays in _sbStatus and goes out
                    // with the next log write, if any follows.
                    ReportStatus("Fehler: " + ex.ToString());

                }
            }


            // The flag chooses between the green success line and the red error line.
            if (AllSuccessfulZusammenfuehrung)
            {
                ReportStatusFinal(OK, "Die Lieferanten-Überführung wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }
            else
            {
                ReportStatusFinal(ERROR, "Die Lieferanten-Überführung wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }

        }

        /// <summary>
        /// Uses the same round-and-retry structure as the Lieferant merge, but each pair covers a
        /// Suchtmittel and its dependants. For a normal target, it rebooks positions for each
        /// mapped Packungsgröße pair and deletes the mapped and leftover Abpackungen. It then
        /// deletes the source Suchtmittel only if no Packungsgröße is left under it. For the dummy
        /// target, it only deactivates. Every not-found case rolls back and throws, so the round's
        /// context is discarded and the remaining pairs restart in a new one.
        /// </summary>
        private void DoWorkZusammenfuehrungSuchtmittel(bool bLogOnly)
        {
            AllSuccessfulZusammenfuehrung = true;

            System.Collections.Generic.List<BLL.DDZusammenfuehrung> lstZus = this._lstToDoZusammenfuehrungSuchtmittel;
            System.Collections.Generic.List<BLL.DDZusammenfuehrung> lstZusRemove = new System.Collections.Generic.List<BLL.DDZusammenfuehrung>();

            // Set once from the initial count. After a retry, the reported indexes come from the
            // shorter list.
            ReportProgressMax(lstZus.Count);

            while (lstZus.Count > 0)
            {
                lstZusRemove.ForEach(n => { lstZus.Remove(n); });
                lstZusRemove.Clear();

                if (lstZus.Count == 0)
                    break;

                try
                {
                    ReportStatus("Öffne Datenbankverbindung ...");
                    // One context per round. Pending DeleteObject marks from a pair that threw are
                    // lost when the context is disposed.
                    using (DAL.TORVANOREntities en = BLL.DT.GetNewEntities())
                    {
                        foreach (BLL.DDZusammenfuehrung zus in lstZus)
                        {
                            lstZusRemove.Add(zus);

                            ReportStatus("Beginne Transaktion ...");

                            // Bei der Zusammenführung soll alles in einer Transaktion ausgeführt warden.
                            using (System.Data.Common.DbTransaction trans = BLL.DT.BeginTransaction(en))
                            {
                                int iTransId = -1;

                                if (!bLogOnly)
                                {
                                    // Neue TransaktionsId holen:
                                    ObjectResult<int> result =
                                        en.ExecuteStoreQuery<int>("exec spGetUmbuchungTransaction {0}", "Suchtmittelzusammenführung \"" + zus.From.UI_Bezeichnung + "\" mit \"" + zus.To.UI_Bezeichnung + "\"");
                                    iTransId = result.FirstOrDefault();
                                    result.Dispose();
                                }

                                // A dummy target means the source is deactivated rather than
                                // merged and deleted.
                                if (!(zus.To is BLL.TheDummyDDSuchtmittel))
                                {
                                    // ganz normale Zusammenführung von zwei Suchtmitteln
                                    ReportStatus("Führe \"" + zus.From.UI_Bezeichnung + "\" mit \"" + zus.To.UI_Bezeichnung + "\" zusammen ...");



                                    // Each tuple maps a source StaerkeStueck (Item1) to a target
                                    // one (Item2); SMRef supplies the Suchtmittel id of each side.
                                    if (zus.FromToList != null && zus.FromToList.Count > 0)
                                    {
                                        foreach (Tuple<BLL.DDStaerkeStueck, BLL.DDStaerkeStueck> tup in zus.FromToList)
                                        {
                                            ReportStatus(" Umbuchung der Positionen: \"" + tup.Item1.UI_Bezeichnung + "\" -> \"" + tup.Item2.UI_Bezeichnung + "\" ...");
                                            if (!bLogOnly)
                                            {
                                                // Arguments in order are transaction id, source and
                                                // target Suchtmittel id, and source and target
                                                // StaerkeStueck id.
                                                en.ExecuteStoreQuery<object>("exec spPositionsUmbuchung {0}, {1}, {2}, {3}, {4}", iTransId, tup.Item1.SMRef.EF_Id, tup.Item2.SMRef.EF_Id, tup.Item1.EF_Id, tup.Item2.EF_Id).Dispose();
                                            }
                                            ReportStatus("  Umbuchung der Positionen abgeschlossen (TransId=" + iTransId.ToString() + ")");


                                            ReportStatus(" Lösche eigengepflegte Packungsgröße: \"" + tup.Item1.UI_Bezeichnung + "\"");
                                            if (!bLogOnly)
                                            {
                                                DAL.StaerkeStueck ss;
                                                ss = en.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == tup.Item1.EF_Id);
                                                // Throwing here, rather than continuing, matters:
                                                // this pair's earlier DeleteObject calls are pending
                                                // in the context, and a later pair's SaveChanges on
                                                // the same context would otherwise save them.
                                                if (ss == null)
                                                {
                                                    ReportStatus("  Fehler! Eigengepflegte Packungsgröße (ID=" + tup.Item1.EF_Id.ToString() + ") nicht gefunden!");
                                                    LogStatusWithNewContext();
                                                    ClearStatus();
                                                    trans.Rollback();
                                                    AllSuccessfulZusammenfuehrung = false;
                                                    throw new InvalidOperationException("Eigengepflegte Packungsgröße (ID=" + tup.Item1.EF_Id.ToString() + ") nicht gefunden.");
                                                }

                                                // The original XML is written inside the same
                                                // transaction before the entity is marked deleted.
                                                en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}", 
                                                    this.DATATYPE_STAERKESTEUCK, tup.Item1.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, tup.Item1.ToXML(DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)).Dispose();

                                                en.DeleteObject(ss);
                                            }
                                            ReportStatus("  Eigengepflegte Packungsgröße \"" + tup.Item1.UI_Bezeichnung + "\" gelöscht!");
                                        }
                                    }

                                    // Mapped SubstanzUmrechnung pairs: only the source side,
                                    // Item1, is archived and deleted, and Item2 is not used.
                                    if (zus.FromToListSubstanz != null && zus.FromToListSubstanz.Count > 0)
                                    {
                                        foreach (Tuple<BLL.DDSubstanzUmrechnung, BLL.DDSubstanzUmrechnung> tup in zus.FromToListSubstanz)
                                        {
                                            ReportStatus(" Lösche eigengepflegte Abpackung: \"" + tup.Item1.UI_Bezeichnung + "\"");
                                            if (!bLogOnly)
                                            {
                                                DAL.SubstanzUmrechnung su;
                                                su = en.SubstanzUmrechnung.FirstOrDefault(n => n.SubstanzUmrechnungNr == tup.Item1.EF_Id);
                                                if (su == null)
                                                {
                                                    ReportStatus("  Fehler! Eigengepflegte Abpackung (ID=" + tup.Item1.EF_Id.ToString() + ") nicht gefunden!");
                                                    LogStatusWithNewContext();
                                                    ClearStatus();
                                                    trans.Rollback();
                                                    AllSuccessfulZusammenfuehrung = false;
                                                    throw new InvalidOperationException("Eigengepflegte Abpackung (ID=" + tup.Item1.EF_Id.ToString() + ") nicht gefunden.");
                                                }

                                                en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}",
                                                    this.DATATYPE_SUBSTANZUMRECHNUNG, tup.Item1.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, tup.Item1.ToXML(DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)).Dispose();

                                                en.DeleteObject(su);
                                            }
                                            ReportStatus("  Eigengepflegte Abpackung \"" + tup.Item1.UI_Bezeichnung + "\" gelöscht!");
                                        }
                                    }

                                    // Leftover SubstanzUmrechnung entries of the source, which
                                    // have no target, are archived and deleted as well.
                                    if (zus.FromResteListeSubstanzDelete != null && zus.FromResteListeSubstanzDelete.Count >= 0)
                                    {
                                        ReportStatus(" Lösche eigengepflegte Abpackungen ...");

                                        foreach (BLL.DDSubstanzUmrechnung rest in zus.FromResteListeSubstanzDelete)
                                        {
                                            DAL.SubstanzUmrechnung su;
                                            su = en.SubstanzUmrechnung.FirstOrDefault(n => n.SubstanzUmrechnungNr == rest.EF_Id);
                                            if (su == null)
                                            {
                                                ReportStatus("   Fehler! Eigengepflegte Abpackung (ID=" + rest.EF_Id.ToString() + ") nicht gefunden!");
                                                LogStatusWithNewContext();
                                                ClearStatus();
                                                trans.Rollback();
                                                AllSuccessfulZusammenfuehrung = false;
                                                throw new InvalidOperationException("Eigengepflegte Abpackung (ID=" + rest.EF_Id.ToString() + ") nicht gefunden.");
                                            }

                                            en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}",
                                                this.DATATYPE_SUBSTANZUMRECHNUNG, rest.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, rest.ToXML(DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)).Dispose();

                                            en.DeleteObject(su);
                                        }

                                    }


                                    ReportStatus("Lösche \"" + zus.From.UI_Bezeichnung + "\" ...");
                                    if (!bLogOnly)
                                    {
                                        DAL.Suchtmittel ef;
                                        // The source Suchtmittel is looked up by its EF_Id. A
                                        // missing row ends the round through the throw below.
                                        ef = en.Suchtmittel.FirstOrDefault(n => n.SuchtmittelNr == zus.From.EF_Id);
                                        if (ef == null)
                                        {
                                            ReportStatus("  Fehler! Eigengepflegtes Suchtmittel (ID=" + zus.From + ") nicht gefunden!");
                                            LogStatusWithNewContext();
                                            ClearStatus();
                                            trans.Rollback();
                                            AllSuccessfulZusammenfuehrung = false;
                                            throw new InvalidOperationException("Eigengepflegtes Suchtmittel (ID=" + zus.From.EF_Id.ToString() + ") nicht gefunden.");
                                        }

                                        // Loads the source's StaerkeStueck collection so the check
                                        // below sees all of its entries, including ones this pair
                                        // did not touch.
                                        ef.StaerkeStueck.Load();
                                        // Entities marked by DeleteObject above keep the Deleted
                                        // state until SaveChanges and are skipped here. Example:
                                        // with three Packungsgrößen, two mapped and deleted above,
                                        // one remains, so the source Suchtmittel is kept and only
                                        // a message is logged.
                                        if (ef.StaerkeStueck.Any(n => n.EntityState != System.Data.EntityState.Deleted))
                                        {
                                            ReportStatus("Eigengepflegtes Suchtmittel wird nicht gelöscht, da noch Abpackungen vorhanden sind: \"" + zus.From.UI_Bezeichnung + "\" ...");
                                        }
                                        else
                                        {
                                            en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}",
                                                this.DATATYPE_SUCHTMITTEL, zus.From.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, zus.From.ToXML(DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)).Dispose();


                                            en.DeleteObject(ef);
                                        }

                                    }
                                }
                                else
                                {
                                    // Zusammenführung mit dem Dummy-Suchtmittel
                                    // --> Eigengepflegtes Suchtmittel und Abpackungen nur inaktiv setzen anstatt zu löschen
                                    ReportStatus("Deaktiviere eigengepflegte Abpackung von Suchtmittel " + zus.From.UI_Bezeichnung + " ...");
                                    // FromToList must be non-null in the dummy case. Each source
                                    // StaerkeStueck is switched off rather than deleted, and its
                                    // original XML is stored.
                                    foreach (Tuple<BLL.DDStaerkeStueck, BLL.DDStaerkeStueck> tup in zus.FromToList)
                                    {
                                        ReportStatus(" Setze eigengepflegte Abpackung " + tup.Item1.UI_Bezeichnung + " inaktiv ...");
                                        if (!bLogOnly)
                                        {
                                            DAL.StaerkeStueck ss;
                                            ss = en.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == tup.Item1.EF_Id);
                                            if (ss == null)
                                            {
                                                ReportStatus("  Fehler! Eigengepflegte Abpackung (ID=" + tup.Item1.EF_Id.ToString() + ") nicht gefunden!");
                                                LogStatusWithNewContext();
                                                ClearStatus();
                                                trans.Rollback();
                                                AllSuccessfulZusammenfuehrung = false;
                                                throw new InvalidOperationException("Eigengepflegte Abpackung (ID=" + tup.Item1.EF_Id.ToString() + ") nicht gefunden.");
                                            }
                                            // Both flags are cleared so the check below counts
                                            // this Abpackung as inactive.
                                            ss.IstAktiv = false;
                                            ss.IstBestellbar = false;

                                            en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}",
                                                this.DATATYPE_STAERKESTEUCK, tup.Item1.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, tup.Item1.ToXML(DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)).Dispose();
                                        }
                                    }

                                    ReportStatus(" Prüfe eigengepflegtes Suchtmittel " + zus.From.UI_Bezeichnung + " auf Inaktivität ...");
                                    DAL.Suchtmittel ef;
                                    ef = en.Suchtmittel.FirstOrDefault(n => n.SuchtmittelNr == zus.From.EF_Id);
                                    if (ef == null)
                                    {
                                        ReportStatus("  Fehler! Eigengepflegtes Suchtmittel (ID=" + zus.From.EF_Id.ToString() + ") nicht gefunden!");
                                        LogStatusWithNewContext();
                                        ClearStatus();
                                        trans.Rollback();
                                        AllSuccessfulZusammenfuehrung = false;
                                        throw new InvalidOperationException("Eigengepflegtes Suchtmittel (ID=" + zus.From.EF_Id.ToString() + ") nicht gefunden.");
                                    }

                                    // Loads the collection only if it is not loaded yet. The
                                    // entities changed above are the same tracked instances, so
                                    // their cleared flags are visible here.
                                    if (!ef.StaerkeStueck.IsLoaded)
                                        ef.StaerkeStueck.Load();
                                    // Deactivates the Suchtmittel only when none of its
                                    // Abpackungen is still orderable or active. Example: with two
                                    // Abpackungen, one mapped and switched off above and the other
                                    // still IstAktiv, the Suchtmittel stays active.
                                    if (!ef.StaerkeStueck.Any(n => n.IstBestellbar || n.IstAktiv))
                                    {
                                        ReportStatus(" Deaktiviere eigengepflegtes Suchtmittel " + zus.From.UI_Bezeichnung + " ...");

                                        en.ExecuteStoreQuery<object>("exec spInsUmbuchungOrigData {0}, {1}, {2}, {3}, {4}",
                                            this.DATATYPE_SUCHTMITTEL, zus.From.EF_Id, iTransId, DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02, zus.From.ToXML(DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)).Dispose();

                                        // A deactivation flag, not a delete; SaveChanges below
                                        // stores it.
                                        ef.IstDeaktiviert = true;

                                    }



                                }

                                ReportStatus("Schließe Transaktion ...");

                                // Fortschritt wird vor den nachfolgenden Befehlen gesetzt, da der Fortschrittsbalken manuell auf 100 % gesetzt wird...
                                this.ReportProgress(lstZus.IndexOf(zus));

                                // Same closing order as the Lieferant merge: log through this
                                // context, clear the buffer, then either save and commit or roll
                                // back.
                                this.LogStatus(en);
                                ClearStatus();
                                if (!bLogOnly)
                                {
                                    en.SaveChanges();
                                    trans.Commit();
                                }
                                else
                                {
                                    trans.Rollback();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any throw above ends the round here, including the not-found cases that have
                    // already rolled back. The pair that threw was already listed for removal and
                    // is not retried.
                    AllSuccessfulZusammenfuehrung = false;
                    ReportStatus("Fehler: " + ex.ToString());

                }
            }


            // The flag chooses between the green success line and the red error line.
            if (AllSuccessfulZusammenfuehrung)
            {
                ReportStatusFinal(OK, "Die Suchtmittel-Überführung wurde fertig ausgeführt. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }
            else
            {
                ReportStatusFinal(ERROR, "Die Suchtmittel-Überführung wurde fertig ausgeführt. Dabei sind Fehler aufgetreten. Sie können nun das Protokoll prüfen und den Dialog mit \"Schließen\" beenden.");
            }

        }


        /// <summary>
        /// Writes the current item's lines with code 5001 through a new context. The not-found
        /// paths call it just before rolling back, so the entry does not go through the context
        /// whose transaction is being discarded.
        /// </summary>
        private void LogStatusWithNewContext()
        {
            BLL.Utils.LogWithNewEntities(_sbStatus.ToString(),
                5001, -1, -1);
        }
        /// <summary>
        /// Writes the current item's lines with code 5000 through the given context. TrimEnd strips
        /// the line break AppendLine leaves after the last line.
        /// </summary>
        private void LogStatus(DAL.TORVANOREntities en)
        {
            BLL.Utils.LogWithEntities(_sbStatus.ToString().TrimEnd(new char[] { '\n', '\r' }),
                5000, -1, -1, en);
        }
        private void ClearStatus()
        {
            _sbStatus.Clear();
        }

        /// <summary>
        /// Compared only in ReportStatusFinal, to choose the colour of the final line.
        /// </summary>
        private int ERROR = 1;
        private int OK = 2;
        /// <summary>
        /// The worker sets an error text here when the job did not fully succeed; otherwise it
        /// stays unset.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Counts ReportStatus calls so the text box is refreshed only on every 20th call.
        /// </summary>
        private int iScrollToEnd = 0;
        /// <summary>
        /// Runs on the worker thread: appending happens there, and the text box changes only inside
        /// Dispatcher.Invoke. Example: with 45 calls, the box refreshes at the 20th and 40th. The
        /// last five lines appear when ReportStatusFinal copies the whole log.
        /// </summary>
        private void ReportStatus(string status)
        {
            _sbStatus.AppendLine(status);
            _sbStatusAll.AppendLine(status);
            this.Dispatcher.Invoke(new Action(delegate()
                {
                    if (++this.iScrollToEnd % 20 == 0)
                    {
                        this.txtStatus.Text = this._sbStatusAll.ToString();
                        this.txtScrollviewerStatus.ScrollToEnd();
                        this.iScrollToEnd = 0;
                    }
                }));
        }
        /// <summary>
        /// First copies the full log into txtStatus to show the lines the 20-step throttle held
        /// back. It then appends the final message to both buffers and to txtStatusLastLine,
        /// coloured red for ERROR and green for OK. The final message appears only in
        /// txtStatusLastLine, since txtStatus was filled before the message was appended.
        /// </summary>
        private void ReportStatusFinal(int FinalStatus, string status)
        {
            this.Dispatcher.Invoke(new Action(delegate()
                {
                    this.txtStatus.Text = this._sbStatusAll.ToString();
                }));
            _sbStatus.AppendLine(status);
            _sbStatusAll.AppendLine(status);
            this.Dispatcher.Invoke(new Action(delegate()
                {

                    this.txtStatusLastLine.Text += status + "\r\n";
                    if (FinalStatus == ERROR)
                    {
                        this.txtStatusLastLine.Foreground = System.Windows.Media.Brushes.Red;
                    }
                    else if (FinalStatus == OK)
                    {
                        this.txtStatusLastLine.Foreground = System.Windows.Media.Brushes.Green;
                    }
                    this.txtScrollviewerStatus.ScrollToEnd();
                }));

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires a window opened with ShowDialog; WPF throws
            // InvalidOperationException otherwise.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Cancels every close attempt, including the window's close box, while btnOK is still
        /// disabled, that is, until the worker has finished.
        /// </summary>
        private void TDialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.btnOK.IsEnabled)
            {
                e.Cancel = true;
            }

        }

    }
}
