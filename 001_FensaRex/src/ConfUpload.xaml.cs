/*
 * Shows delivery confirmation records in a list and keeps that list current by polling the
 * database in the background. It lets the user send the selected confirmations electronically or
 * mark them as reported manually. Init must run before the control loads, because it creates the
 * shared entity context en, wires the event handlers and starts the polling thread. Loaded fills
 * the list, restores the earlier selection and checks saldo state on a managed thread, while
 * selecting rows triggers a delayed load of delivered and booked positions plus attached
 * documents. Worker threads touch en only inside lock(en) and reach controls through
 * Dispatcher.Invoke, and sleepDuration, shortened during uploads, sets the polling pace.
 */
using BelveDex;
using DraleRia;
using BLL;
using BLL.BOs;
using DAL;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace FensaRex
{
    /// <summary>
    /// Interaction logic for ConfUpload.xaml
    /// </summary>
    public partial class ConfUpload : UserControl
    {
        /// <summary>
        /// Record numbers that were selected before the list was reloaded. The container-generator
        /// handler applies them once and then sets the field to null.
        /// </summary>
        HashSet<int> lastSelectedBelegConf;
        /// <summary>
        /// Debounce timer for the detail pane. It is created on the first selection change and
        /// reused afterwards.
        /// </summary>
        DispatcherTimer dtLoadDetails;

        public ConfUpload()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this once after construction and before the control is loaded, because
        /// ConfUpload_Loaded and every worker thread lock and query en. Calling it twice would
        /// attach every handler again and start a second polling thread.
        /// </summary>
        public void Init()
        {
            conf.txtButtonImage.Background = Application.Current.Resources["imgUebertragen"] as Brush;
            conf.txtButtonImageManuell.Background = Application.Current.Resources["imgFax"] as Brush;

            // The single long-lived context shared by the UI thread and all worker threads. Every
            // use below is wrapped in lock(en).
            en = BLL.DT.GetNewEntities();

            this.Loaded += new System.Windows.RoutedEventHandler(ConfUpload_Loaded);

            conf.lvLieferungen.SelectionChanged += new SelectionChangedEventHandler(lvLieferungen_SelectionChanged);

            conf.cmdBestaetigen.Click += new RoutedEventHandler(cmdBestaetigen_Click);
            conf.cmdManuell.Click += new RoutedEventHandler(cmdManuell_Click);

            conf.pvLB.Dokumente.SelectionChanged += new SelectionChangedEventHandler(Dokumente_SelectionChanged);

            // The polling thread is a foreground thread and ends only when Fixwerte.ShouldShutdown
            // becomes true.
            System.Threading.Thread thGetUpdates = new System.Threading.Thread(GetUpdates);
            thGetUpdates.Start();
        }

        private void cmdManuell_Click(object sender, RoutedEventArgs e)
        {
            if (DAL.DALFixwerte.UebungsModus)
            {
                BelveDex.TMessageBox.ShowError("Im Übungsmodus können leider keine Rückbestätigungen gesendet werden!", "JALVORA Suchtmittelnachweis");
                return;
            }

            // Any result other than OK aborts without changing anything.
            if (System.Windows.MessageBoxResult.OK != BelveDex.TMessageBox.Show("Achtung! Kennzeichen Sie bitte eine Lieferung nur dann als \"manuell gemeldet\", wenn die erfolgreiche elektronische Rückbestätigung der Lieferung geklärt oder die Rückbestätigung anderweitig (Fax, Fahrer) übermittelt wurde.\r\n\r\nBereits erfolgreich gemeldete Lieferungen bleiben unverändert.",
              "JALVORA Suchtmittelnachweis", MessageBoxButton.OKCancel, MessageBoxImage.Warning))
            {
                return;
            }

            // Both buttons stay disabled until the worker finishes, so a send or another manual
            // mark cannot overlap this one.
            conf.cmdManuell.IsEnabled = false;
            conf.cmdBestaetigen.IsEnabled = false;

            System.Threading.Thread thManuell = new System.Threading.Thread(() =>
            {
                bool bCancel = false;
                List<DAL.BelegConf> lstLieferungen = null;
                // The selection is read on the UI thread because the worker cannot access
                // controls. An empty selection re-enables the buttons there and sets bCancel so
                // the worker ends.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lstLieferungen = conf.lvLieferungen.SelectedItems.OfType<DAL.BelegConf>().ToList();
                    if (lstLieferungen.Count == 0)
                    {
                        bCancel = true;
                        conf.cmdManuell.IsEnabled = true;
                        conf.cmdBestaetigen.IsEnabled = true;
                        BelveDex.TMessageBox.ShowError("Bitte wählen Sie mindestens eine Lieferung aus!", "JALVORA Suchtmittelnachweis");
                    }
                }));

                if (bCancel)
                {
                    return;
                }
                try
                {
                foreach (var r in lstLieferungen)
                {
                    // Each record gets its own short-lived context, so the state change happens
                    // apart from the shared context en.
                    using (DAL.TORVANOREntities em = BLL.DT.GetNewEntities())
                    {
                        DAL.BelegConf beleg = em.BelegConf.FirstOrDefault(n => n.BelegConfNr == r.BelegConfNr);
                        // A record that no longer exists in the database is skipped.
                        if (beleg == null) continue;

                        BLL.UploadManager um = new BLL.UploadManager();
                        um.SetSingleState(beleg, 7);

                        // After the change, the list's own instance and its position collections
                        // are reloaded from the store (StoreWins overwrites local values).
                        // ConfStatusChanged then lets bound views show the new status.
                        lock (en)
                        {
                            en.Refresh(System.Data.Objects.RefreshMode.StoreWins, r);
                            en.Refresh(System.Data.Objects.RefreshMode.StoreWins, r.BelegConfPosition);
                            en.Refresh(System.Data.Objects.RefreshMode.StoreWins, r.BelegOrigPosition);
                        }
                        r.ConfStatusChanged();
                    }
                }
                }
                catch (Exception f)
                {
                    // An exception ends the loop, so later selected records stay unchanged; the
                    // error is shown on the UI thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TMessageBox.ShowError("Fehler beim manuellen Melden der Lieferungen.", f, "JALVORA Suchtmittelnachweis");
                    }));
                }
                // Reached after success and after an error alike, so the buttons are always
                // re-enabled here.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    conf.cmdManuell.IsEnabled = true;
                    conf.cmdBestaetigen.IsEnabled = true;
                }));

            });
            thManuell.Start();

        }

        DAL.TORVANOREntities en;
        /// <summary>
        /// Change cursor passed to BelegConfGetChanged. It is -1 before the first poll and
        /// afterwards the largest change value seen so far.
        /// </summary>
        long currentCS = -1;
        /// <summary>
        /// Polling interval in milliseconds. cmdBestaetigen_Click lowers it to 200 while an upload
        /// runs, and its exit paths set it back to 2000.
        /// </summary>
        int sleepDuration = 2000; // 2 sek

        /// <summary>
        /// Records loaded by ConfUpload_Loaded. Once Loaded has run, this collection is also the
        /// list's ItemsSource.
        /// </summary>
        TObservableCollection<BelegConf> lstCurrent = new TObservableCollection<BelegConf>();

        /// <summary>
        /// Each pass sleeps sleepDuration and fetches (record number, change value) pairs newer
        /// than currentCS. It then refreshes those records in en, inserts any that are not yet
        /// shown at the top of the list, and advances currentCS.
        /// </summary>
        private void GetUpdates()
        {
            while (!Fixwerte.ShouldShutdown)
            {
                System.Threading.Thread.Sleep(sleepDuration);
                List<Tuple<int, long>> lstChanged = new List<Tuple<int, long>>();
                try
                {
                    // On failure the error is logged and lstChanged stays empty. The pass then
                    // falls through to the extra 2-second wait without moving the cursor.
                    lstChanged = DAL.SPAccess.BelegConfGetChanged(currentCS);
                }
                catch (Exception ex)
                {
                    DAL.Logging.WriteMessage("Vermutliches Timeout bei GetUpdates", ex.ToString());
                }

                if (lstChanged.Count > 0)
                {
                    // Collects this pass's refreshed records. It grows with each tuple and is
                    // re-scanned for every unknown key; the uilist check prevents inserting a
                    // record twice.
                    List<DAL.BelegConf> lstPList = new List<BelegConf>();
                    for (int i = 0; i < lstChanged.Count; i++)
                    {
                        int iKey = lstChanged[i].Item1;

                        DAL.BelegConf belegRCopy = null;
                        lock (en)
                        {
                            // Looks the record up through the shared context and reloads it from
                            // the store, so an instance already shown reflects the new status. A
                            // number that is not found yields null and is neither refreshed nor
                            // listed.
                            belegRCopy = en.BelegConf.FirstOrDefault(n => n.BelegConfNr == iKey);
                            if (belegRCopy != null)
                            {
                                en.Refresh(System.Data.Objects.RefreshMode.StoreWins, belegRCopy);
                            }
                        }
                        if (belegRCopy != null)
                        {
                            belegRCopy.ConfStatusChanged();
                            lstPList.Add(belegRCopy);
                        }

                        // Only keys not yet in lstCurrent trigger insertion; known records were
                        // already updated in place by the refresh above.
                        if (!lstCurrent.Any(n => n.BelegConfNr == iKey))
                        {
                            TObservableCollection<BelegConf> uilist = new TObservableCollection<BelegConf>();
                            lock (conf.lvLieferungen)
                            {
                                // Scrolling into view is suppressed while rows are inserted. If
                                // Loaded has set ItemsSource, uilist is that same collection
                                // (normally lstCurrent), so inserts also extend lstCurrent.
                                // Otherwise a new empty collection becomes the source.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    conf.lvLieferungen.DoNotScrollIntoView = true;
                                    if (conf.lvLieferungen.ItemsSource != null)
                                    {
                                        uilist = conf.lvLieferungen.ItemsSource as TObservableCollection<DAL.BelegConf>;
                                    }
                                    else
                                    {
                                        conf.lvLieferungen.ItemsSource = uilist;
                                    }
                                }));

                                foreach (var meld in lstPList)
                                {
                                    // The search runs on this thread and only the Insert is
                                    // dispatched. Index 0 puts new records at the top of the list.
                                    var find = uilist.Where(m => m.BelegConfNr == meld.BelegConfNr).FirstOrDefault();
                                    if (find == null)
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            uilist.Insert(0, meld);
                                        }));
                                    }
                                }

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    conf.lvLieferungen.DoNotScrollIntoView = false;
                                }));
                            }
                        }
                    }
                    // The cursor moves to the highest change value returned. For example, pairs
                    // (12, 340) and (15, 338) set currentCS to 340, so the next poll asks only for
                    // later changes.
                    currentCS = lstChanged.Max(n => n.Item2);
                }
                else
                {
                    // An idle pass waits these 2 seconds on top of sleepDuration, so with the
                    // default interval an idle loop polls every 4 seconds.
                    System.Threading.Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Reloads all records, newest booking date first, each time the control is loaded. The
        /// earlier selection is restored once the list has generated its rows.
        /// </summary>
        private void ConfUpload_Loaded(object sender, RoutedEventArgs e)
        {
            lock (en)
            {
                // This runs on the UI thread, so it waits for any worker currently holding en.
                lstCurrent = new TObservableCollection<DAL.BelegConf>(en.BelegConf.Include("Beleg").OrderByDescending(n => n.BuchungsDatum).ToList());
            }
            foreach (var r in lstCurrent)
            {
                if (r.Beleg != null)
                {
                    // The display text and its sortable form are set only for records that have a
                    // Beleg.
                    r.BelegText = DAL.Beleg.BelegTextEx(r.Beleg.BelegArt, r.Beleg.BelegNummer, false);
                    r.BelegTextSort = DAL.Beleg.BelegTextEx(r.Beleg.BelegArt, r.Beleg.BelegNummer, true);
                }
            }
            // Numbers of the rows selected before ItemsSource is replaced. On the first load this
            // set is empty.
            var selectedPrev = conf.lvLieferungen.SelectedItems.OfType<DAL.BelegConf>().ToList();
            lastSelectedBelegConf = new HashSet<int>(selectedPrev.Select(n => n.BelegConfNr).ToList());

            // Attached before ItemsSource is set, so the generator's switch to ContainersGenerated
            // for the new items can reach this handler.
            conf.lvLieferungen.ItemContainerGenerator.StatusChanged += new EventHandler(lvLieferungen_ItemContainerGenerator_StatusChanged);
            conf.lvLieferungen.ItemsSource = lstCurrent;

            // Saldo checks run on a managed thread. The whole loop holds lock(en), so polling,
            // uploads and detail loads wait until every unchecked record is done.
            TThreadManager.Current.StartThread(new System.Threading.ThreadStart(() =>
            {
                lock (en)
                {
                    // Only records whose AllPositionsOk is still null are checked. The result is
                    // saved through the record's own context so later loads skip it; if the save
                    // fails, the value stays only in memory.
                    foreach (var belegRCopy in lstCurrent.Where(n => !n.AllPositionsOk.HasValue).ToList())
                    {
                        List<DAL.BelegOrigPosition> lstBelegLiefer = SAPBO.LoadBelegData(belegRCopy);

                        List<Position> positionenGebucht;

                        if (!belegRCopy.AllPositionsOk.HasValue)
                        {
                            belegRCopy.AllPositionsOk = SAPBO.CheckSaldo(belegRCopy, lstBelegLiefer, out positionenGebucht);
                            belegRCopy.AllPositionsOkChanged();
                            try
                            {
                                DAL.DALExtension.GetContext(belegRCopy).SaveChanges();
                            }
                            catch
                            {
                                // bei Fehler ignorieren
                            }
                        }
                    }
                }
                // Afterwards every row is notified, not just the checked ones, so bindings re-read
                // AllPositionsOk.
                foreach (var belegRCopy in lstCurrent.ToList())
                {
                    belegRCopy.AllPositionsOkChanged();
                }
            }), TThreadOperation.LoadingSaldoConfUpload, false);
        }

        /// <summary>
        /// Once containers exist, this handler unhooks itself and applies the remembered selection.
        /// If nothing ends up selected, it selects the top row, for example on the first load where
        /// the remembered set is empty.
        /// </summary>
        void lvLieferungen_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            System.Windows.Controls.ItemContainerGenerator icg = sender as System.Windows.Controls.ItemContainerGenerator;
            if (icg != null)
            {
                if (icg.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // Removing a new delegate for the same method and instance detaches the
                    // existing handler.
                    icg.StatusChanged -= new EventHandler(lvLieferungen_ItemContainerGenerator_StatusChanged);

                    if (lastSelectedBelegConf != null)
                    {
                        var temp = conf.lvLieferungen.ItemsSource.OfType<DAL.BelegConf>().ToList();
                        var selectedLieferungen = temp.Where(n => lastSelectedBelegConf.Contains(n.BelegConfNr)).ToList();

                        conf.lvLieferungen.SelectedItems.Clear();
                        foreach (var s in selectedLieferungen)
                        {
                            conf.lvLieferungen.SelectedItems.Add(s);
                        }
                        // Set to null so the remembered selection is applied only once.
                        lastSelectedBelegConf = null;
                    }

                    if (conf.lvLieferungen.SelectedItems.Count == 0 && conf.lvLieferungen.Items.Count > 0)
                    {
                        conf.lvLieferungen.SelectedItems.Add(conf.lvLieferungen.Items[0]);
                    }

                }
            }
        }

        /// <summary>
        /// Shows the document chosen in the document list in the viewer. A selection that is not a
        /// ScanDataAttached, or no selection at all, clears the viewer.
        /// </summary>
        private void Dokumente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object v = null;
            if (sender is ListBox)
            {
                v = (sender as ListBox).SelectedItem;
            }

            ScanDataAttached ldat = null;
            if (v is ScanDataAttached)
            {
                ldat = v as ScanDataAttached;
            }
            // Assigning the document that is already shown is skipped, so the viewer is not
            // reloaded or refitted.
            if (conf.docViewer.CurrentDocument != ldat)
            {
                conf.docViewer.CurrentDocument = ldat;
                if (ldat == null)
                {
                    conf.docViewer.SetDocument(null, null, true); // Bild löschen, wenn Dokument == null
                }
                else
                {
                    conf.docViewer.SetDocument(ldat, BLL.DocumentManager.IsResizeType(ldat.Typ));
                }
                conf.docViewer.FitToMaxPagesAcross(1);
            }
        }

        /// <summary>
        /// Marks each selected record ZuBuchen synchronously, then uploads them one by one on a
        /// separate thread and refreshes the instances shown in the list.
        /// </summary>
        private void cmdBestaetigen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DAL.DALFixwerte.UebungsModus)
                {
                    BelveDex.TMessageBox.ShowError("Im Übungsmodus können leider keine Rückbestätigungen gesendet werden!", "JALVORA Suchtmittelnachweis");
                    return;
                }

                sleepDuration = 200; // 0.2 sek, daß wir auch schnell sehen, wenn wir reingehauen haben
                conf.cmdBestaetigen.IsEnabled = false;
                conf.cmdManuell.IsEnabled = false;
                List<DAL.BelegConf> lstLieferungen = null;
                // Unlike the manual path, the selection is read directly, because this code still
                // runs on the UI thread.
                lstLieferungen = conf.lvLieferungen.SelectedItems.OfType<DAL.BelegConf>().ToList();
                if (lstLieferungen.Count == 0)
                {
                    // Each early exit restores the 2000 ms interval and both buttons.
                    sleepDuration = 2000;
                    conf.cmdManuell.IsEnabled = true;
                    conf.cmdBestaetigen.IsEnabled = true;
                    BelveDex.TMessageBox.ShowError("Bitte wählen Sie mindestens eine Lieferung aus!", "JALVORA Suchtmittelnachweis");
                    return;
                }

                // One context handles all status changes. SaveChanges runs after each record, so
                // records processed before a failure stay saved as ZuBuchen.
                using (DAL.TORVANOREntities em = BLL.DT.GetNewEntities())
                {
                    foreach (var r in lstLieferungen)
                    {
                        DAL.BelegConf beleg = em.BelegConf.FirstOrDefault(n => n.BelegConfNr == r.BelegConfNr);
                        beleg.ConfStatus = (int)BLL.Sonstige.BelConfStatus.ZuBuchen;
                        em.SaveChanges();
                    }
                }

                // The worker uses a fresh context per record, as the manual path does. An
                // exception stops the remaining uploads, and both success and failure restore the
                // buttons and the interval on the UI thread.
                System.Threading.Thread thSent = new System.Threading.Thread(() =>
                {
                    try
                    {
                        foreach (var r in lstLieferungen)
                        {
                            using (DAL.TORVANOREntities em = BLL.DT.GetNewEntities())
                            {
                                DAL.BelegConf beleg = em.BelegConf.FirstOrDefault(n => n.BelegConfNr == r.BelegConfNr);
                                if (beleg == null) continue;

                                BLL.UploadManager um = new BLL.UploadManager();
                                um.UploadSingle(beleg);

                                // Same refresh as the manual path, so the list shows the status
                                // the upload left in the store.
                                lock (en)
                                {
                                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, r);
                                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, r.BelegConfPosition);
                                    en.Refresh(System.Data.Objects.RefreshMode.StoreWins, r.BelegOrigPosition);
                                }
                                r.ConfStatusChanged();
                            }
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            conf.cmdManuell.IsEnabled = true;
                            conf.cmdBestaetigen.IsEnabled = true;
                            sleepDuration = 2000;
                        }));
                    }
                    catch (Exception f)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            sleepDuration = 2000;
                            TMessageBox.ShowError("Fehler 1 beim Hochladen der Rückbestätigungen.", f, "JALVORA Suchtmittelnachweis");
                            conf.cmdManuell.IsEnabled = true;
                            conf.cmdBestaetigen.IsEnabled = true;
                        }));
                    }

                });
                thSent.SetApartmentState(System.Threading.ApartmentState.STA);
                thSent.Start();
            }
            catch (Exception ex)
            {
                // Catches failures in the synchronous part, including the status saves and the
                // thread start. Uploads on the worker report errors through their own handler.
                sleepDuration = 2000;
                TMessageBox.ShowError("Fehler 2 beim Hochladen der Rückbestätigungen.", ex, "JALVORA Suchtmittelnachweis");
                conf.cmdManuell.IsEnabled = true;
                conf.cmdBestaetigen.IsEnabled = true;
            }
        }

        /// <summary>
        /// Static wrapper that forwards one record to SAPBO.BestaetigeLieferung.
        /// </summary>
        private static void UploadLieferung(DAL.BelegConf beleg)
        {
            BLL.BOs.SAPBO.BestaetigeLieferung(beleg);
        }

        /// <summary>
        /// Each change shows the throbber, clears the detail lists and restarts the 500 ms timer. A
        /// burst of changes at 0, 200 and 400 ms therefore loads details once, near 900 ms.
        /// </summary>
        private void lvLieferungen_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetState(true);
            if (dtLoadDetails == null)
            {
                // Background priority lets pending input and rendering go first when the timer
                // fires.
                dtLoadDetails = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 500), DispatcherPriority.Background, LoadLieferungenDetails, this.Dispatcher);
            }
            dtLoadDetails.Stop();
            conf.lvPositionenGeliefert.ItemsSource = null;
            conf.lvPositionenGebucht.ItemsSource = null;
            conf.pvLB.Dokumente.Items.Clear();
            dtLoadDetails.Start();
        }
        /// <summary>
        /// Runs on the UI thread as a timer tick. Stopping the timer first makes each burst load
        /// only once. Details follow SelectedItem, which is the first selected record when several
        /// are selected.
        /// </summary>
        private void LoadLieferungenDetails(object sender, EventArgs args)
        {
            dtLoadDetails.Stop();
            var belegRCopy = conf.lvLieferungen.SelectedItem as BelegConf;
            if (belegRCopy == null)
            {
                conf.lvPositionenGeliefert.ItemsSource = null;
                conf.lvPositionenGebucht.ItemsSource = null;
                conf.pvLB.Dokumente.Items.Clear();
            }
            else
            {
                List<DAL.BelegOrigPosition> lstBelegLiefer = null;
                lock (en)
                {
                    // Runs on the UI thread, so the UI waits while any worker holds en.
                    lstBelegLiefer = SAPBO.LoadBelegData(belegRCopy);
                }
                // With no data, both position lists stay empty and the throbber is hidden; the
                // documents were already cleared by the selection handler.
                if (lstBelegLiefer == null)
                {
                    conf.lvPositionenGeliefert.ItemsSource = null;
                    conf.lvPositionenGebucht.ItemsSource = null;
                    SetState(false);
                    return;
                }
                List<Position> positionenGebucht;
                lock (en)
                {
                    // Called for its out list of booked positions; the returned saldo result is
                    // not used here.
                    SAPBO.CheckSaldo(belegRCopy, lstBelegLiefer, out positionenGebucht);
                }

                conf.lvPositionenGeliefert.ItemsSource = lstBelegLiefer;
                conf.lvPositionenGebucht.ItemsSource = positionenGebucht;

                conf.pvLB.Dokumente.Items.Clear();
                // Documents are loaded only when the record has a Beleg with a document
                // assignment.
                if (belegRCopy.Beleg != null && belegRCopy.Beleg.DokumentZuordnung != null)
                {
                    List<ScanDataAttached> dokuments = new List<ScanDataAttached>();
                    lock (en)
                    {
                        SAPBO.GetDocuments(belegRCopy, dokuments);
                    }
                    conf.pvLB.Dokumente.Items.Clear();
                    foreach (var k in dokuments)
                    {
                        conf.pvLB.Dokumente.Items.Add(k);
                    }
                    conf.pvLB.Dokumente.Items.Refresh();
                    if (conf.pvLB.Dokumente.Items.Count > 0)
                    {
                        // Selecting the first document raises Dokumente_SelectionChanged, which
                        // shows it in the viewer.
                        conf.pvLB.Dokumente.SelectedItem = conf.pvLB.Dokumente.Items[0];
                    }

                    conf.lvLieferungen.Focus();
                }
            }
            SetState(false);
            conf.lvLieferungen.Focus();
        }

        /// <summary>
        /// Starts the throbber for true and stops it for false. Its visibility comes from
        /// PermissionManagerUI.GetVB.
        /// </summary>
        private void SetState(bool bIsEnabled)
        {
            conf.throbberDocViewer.Visibility = PermissionManagerUI.GetVB(bIsEnabled);
            if (bIsEnabled)
            {
                conf.throbberDocViewer.Start();
            }
            else
            {
                conf.throbberDocViewer.Stop();
            }
        }

        /// <summary>
        /// Binds the booked positions and tints both position lists, one color when bAllOk is true
        /// and another otherwise. It marshals through Dispatcher.Invoke, so callers may be on any
        /// thread.
        /// </summary>
        private void SetSaldoUI(List<Position> lstBelegGebucht, bool bAllOk)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                conf.lvPositionenGebucht.ItemsSource = lstBelegGebucht;
                if (bAllOk)
                {
                    System.Windows.Media.SolidColorBrush scb = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(239, 255, 203));
                    conf.lvPositionenGebucht.Background = scb;
                    conf.lvPositionenGeliefert.Background = scb;
                }
                else
                {
                    System.Windows.Media.SolidColorBrush scb = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(255, 228, 203));
                    conf.lvPositionenGebucht.Background = scb;
                    conf.lvPositionenGeliefert.Background = scb;
                }
            }));
        }
    }
}
