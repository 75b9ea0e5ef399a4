/*
 * Keeps the main window's in-memory scan queues in step with the document queues stored in the
 * database, and reacts when documents land in the per-area queues. DoCheckQueueEx reworks one
 * queue under _lckQueue using two database reads: an order-only list and a full list. Every change
 * to a bound collection goes through _m.Dispatcher.Invoke. The CollectionChanged handlers then
 * refresh the matching Buchungsstatus; for the LB and KB areas they also copy numbers recognised
 * on a new scan into the entry fields before querying SAP or Wawi data. Small helpers resolve a
 * queue index, the printer name and a conflict message text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using FensaRex.Dialoge;
using DAL;
using ScanDAL;

namespace FensaRex
    {
    /// <summary>
    /// Codebehind für das WPF-Designerfile.
    /// </summary>
    public partial class MainCodeBehind
        {
        /// <summary>
        /// Prüft ob Scans in die Queue gelegt werden müssen.
        /// </summary>
        public bool DoCheckQueueEx(Buchungsstatus currState, bool bAddOne, int iQueue, bool bCheckNoDocument = false)
            {
            // The tab flag is read through the dispatcher because the control lives on that
            // thread; Invoke blocks until the value is set.
            var bIsLieferantenBelegSelectedAndVisible = false;
            var iLieferantenBelegIndex = _lstAllQueues.IndexOf(_lstQueueLB);
            _m.Dispatcher.Invoke(()=>bIsLieferantenBelegSelectedAndVisible = _m.tiLieferantenBeleg.IsSelectedAndVisible);
            // The flag also drops to false when SelectedTick equals SelectedTack, so the PDF
            // post-processing below needs both conditions.
            bIsLieferantenBelegSelectedAndVisible &= currState.SelectedTick != currState.SelectedTack;
            var bSuccess = true;
            
            // Taken from the requested index before the NACHZUG adjustment below, so it is true
            // only for calls made for the LB queue itself.
            bool bCheckData = iQueue == iLieferantenBelegIndex; 
            
            // Held for the whole synchronisation, including the processing dialog and the
            // follow-up calls at the end, so two calls never rework queues at the same time.
            lock (_lckQueue)
                {
                // The last status entry has no queue of its own and is mapped onto the previous
                // one; the adjusted index also selects the preview list box and is passed to the
                // processing dialog.
                if (iQueue == _m._BuchungsstatusInfo.lstBuchungsstatus.Count - 1)
                    {//NACHZUG
                    iQueue -= 1;
                    }

                var _lstQueue = _lstAllQueues[iQueue];
                // The order-only list carries TemporaryScanId and SortOrderId per document; a null
                // result ends the call with false before the queue is touched.
                var lstDataOrderOnly = ViewAccess.GetDocumentQueueOrderOnly(iQueue);
                if (lstDataOrderOnly == null)
                    {
                    bSuccess = false;
                    return bSuccess;
                    }

                List<ScanDataAttached> lstOther = new List<ScanDataAttached>();
                // Aligns the queue with the database order position by position: items standing
                // where another id belongs are pulled out into lstOther until the expected id is
                // in place or the queue runs out. Example: queue [A,B,C] and order [B,C] removes A
                // at position 0, after which B and C match.
                for (int new_i = 0;new_i < lstDataOrderOnly.Count;new_i++)
                    {
                    var t = lstDataOrderOnly[new_i].TemporaryScanId;
                    while (new_i < _lstQueue.Count && _lstQueue[new_i].TemporaryReference != t)
                        {
                        var sda = _lstQueue[new_i];
                        // Stops with false once the dispatcher has begun shutting down, before any
                        // further Invoke; leaving through return also releases the lock.
                        if (_m.Dispatcher.HasShutdownStarted)
                            return false;
                        // new_i is not advanced after RemoveAt, so the next loop test looks at the
                        // item that moved into this position.
                        _m.Dispatcher.Invoke(() => _lstQueue.RemoveAt(new_i));
                        lstOther.Add(sda);
                        }
                    }

                // Pulled-out items go back to the end, sorted by their old TemporaryOrder, because
                // the SortOrderId update only follows afterwards; in the example above the queue
                // becomes [B,C,A].
                lstOther = lstOther.OrderBy(n => n.TemporaryOrder).ToList();
                if (lstOther.Count > 0)
                    {
                    _m.Dispatcher.Invoke(delegate
                        {
                            lstOther.ForEach(n => _lstQueue.Add(n));
                        });
                    }


                // Copies the database sort ids onto each queued item that is still listed, so the
                // insert position computed further down works with current order values.
                foreach (var ts in lstDataOrderOnly)
                    {
                        var sda = _lstQueue.FirstOrDefault(n => n.TemporaryReference == ts.TemporaryScanId);
                        if (sda != null)
                            {
                            sda.TemporaryOrder = ts.SortOrderId;
                            }
                    }

                // Items whose id no longer appears in the order list are dropped; in the example A
                // is removed, leaving [B,C].
                var lstRemove = _lstQueue.ToList().Where(n => lstDataOrderOnly.Any(m => m.TemporaryScanId == n.TemporaryReference) == false).ToList();
                if (lstRemove.Count > 0)
                    {
                    _m.Dispatcher.Invoke(() =>
                        {
                            foreach (var m in lstRemove)
                                _lstQueue.Remove(m);
                        });
                    }

                // The full list supplies image data and metadata per document; null ends the call
                // with false, with the reordering above already applied.
                var lstData = BLL.DocumentManager.GetDokumentQueue(iQueue);
                if (lstData == null)
                    {
                    bSuccess = false;
                    return bSuccess;
                    }

                var lstSDAPost = new List<ScanDataAttached>();
                var lstFilesToPDFPostProcess = new List<string>();

                // One connection serves all high-resolution image reloads in the following loop.
                using (var conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();

                    foreach (var ds in lstData)
                    {
                        // Only documents without a queue item of the same TemporaryReference are
                        // built and inserted; known ones only get a rotation update.
                        var sda = _lstQueue.FirstOrDefault(n => n.TemporaryReference == ds.TemporaryScanId);
                        if (sda == null)
                            {
                            sda = new ScanDataAttached()
                                {
                                TemporaryOrder = ds.SortOrderId,
                                TemporaryReference = ds.TemporaryScanId,
                                Typ = ds.Typ,
                                Pages = 1,
                                BitmapHighRes = ds.DataHighRes,
                                BitmapLowRes = ds.DataLowRes,
                                ImageBytes = ds.Data
                                };


                            // For an ePDF whose image bytes and high-resolution bytes have the
                            // same length, which includes both being null, the high-resolution
                            // data is read again; if it still matches in length or is missing, the
                            // PDF still needs processing.
                            if (sda.Typ == "ePDF")
                                {
                                if (sda.ImageBytes?.Length == sda.BitmapHighRes?.Length)
                                    {
                                    sda.BitmapHighRes = ScanDAL.ScanDataAccess.GetImage(conn, sda.TemporaryReference, true).BitmapHighRes;
                                    if (sda.ImageBytes?.Length == sda.BitmapHighRes?.Length || sda.BitmapHighRes == null)
                                        {
                                        // In the LB queue with the tab visible, the item is
                                        // inserted without high-resolution data and queued for the
                                        // processing dialog after the loop. With the tab hidden it
                                        // is skipped and the call reports false. Other queues
                                        // insert it with whatever the reload returned.
                                        if (bCheckData && bIsLieferantenBelegSelectedAndVisible)
                                            {
                                            //Erst der Import wird die Daten laden.
                                            sda.BitmapHighRes = null;
                                            lstFilesToPDFPostProcess.Add(ds.TemporaryScanId.ToString());
                                            lstSDAPost.Add(sda);
                                            }
                                        else if (bCheckData && !bIsLieferantenBelegSelectedAndVisible)
                                            {
                                            bSuccess = false;
                                            continue;//in foreach
                                            }
                                        }
                                    }
                                }

                            sda.MetadataText = ds.MetadataText;
                            sda.MetadataTextShort = ds.MetadataTextShort;
                            sda.MetadataTextShort2 = ds.MetadataTextShort2;
                            // A number starting with "erez", compared in lower case, goes to
                            // eRezId; any other value, null included, goes to RezeptNr.
                            if (ds.RezeptNummer?.ToLower()?.StartsWith("erez") == true)
                                {
                                sda.eRezId = ds.RezeptNummer;
                                }
                            else
                                {
                                sda.RezeptNr = ds.RezeptNummer;
                                }
                            sda.SgNr = ds.VignetteNummer;
                            sda.SvNr = ds.SVNummer;
                            sda.HERNAR = ds.HERNAR;
                            sda.NAR = ds.NAR;
                            sda.Rotation = ds.Rotation;

                            // Finds the last item by order whose TemporaryOrder is not above the
                            // new one and inserts right after it. Example: orders [1,3,5] and a
                            // new 4 pick the item with 3 at index 1, so the new item lands at
                            // index 2. With no such item, LastOrDefault yields null, IndexOf gives
                            // -1 and the item is appended.
                            var idx = _lstQueue.IndexOf(_lstQueue.Where(n => n.TemporaryOrder <= sda.TemporaryOrder).OrderBy(n => n.TemporaryOrder).LastOrDefault());
                            if (idx != -1)
                                InsertInUIThread(sda, idx, _lstQueue);
                            else
                                AddInUIThread(sda, _lstQueue);
                            }
                        else
                            {
                            // A known item only takes over a changed rotation, applied on the
                            // dispatcher thread, and its preview image is rebuilt from
                            // BitmapThumb.
                            if (sda.Rotation != ds.Rotation)
                                {
                                //Rotationsänderung im UI übernehmen
                                _m.Dispatcher.Invoke(() =>
                                    {
                                    sda.Rotation = ds.Rotation;
                                    var item = _lstAllPreviewListBoxes[iQueue].DokumenteQueue.ItemContainerGenerator.ContainerFromItem(sda);
                                    // ContainerFromItem returns null for an item without a
                                    // generated container, such as one scrolled out of a
                                    // virtualised list; then only the Rotation property changes.
                                    if (item != null)
                                        {
                                        var imgPrev = Helper.FindVisualChild<Image>(item);
                                        imgPrev.BeginInit();
                                        var lkBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                                        lkBitmapImage.BeginInit();
                                        lkBitmapImage.StreamSource = new MemoryStream(sda.BitmapThumb);
                                        lkBitmapImage.EndInit();
                                        imgPrev.Source = lkBitmapImage;
                                        imgPrev.EndInit();
                                        }
                                    });
                                }
                            }
                        }
                    }

                // Post-processing runs only for the LB queue, with the tab visible and at least
                // one file collected in the loop.
                if (bCheckData)
                    {
                    if (bIsLieferantenBelegSelectedAndVisible && lstFilesToPDFPostProcess.Count > 0)
                        {
                        _m.Dispatcher.Invoke(() =>
                        {
                            using (var cm = new CursorManager(_m, true))
                            {
                                try
                                {
                                    // The dialog is modal, so the high-resolution data is reloaded
                                    // only after it closes; the file list holds the scan ids as
                                    // strings.
                                    var statDok = new StatusDokumentenaufbereitung(iQueue, -1, cm, 0, _lstAllQueues.IndexOf(_lstQueueKB)) { Owner = _m, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                                    statDok.SetFilesPost(lstFilesToPDFPostProcess);
                                    statDok.ShowDialog();

                                    using (var conn2 = new SqlConnection(ViewAccess.GetConn()))
                                    {
                                        conn2.Open();
                                        foreach (var f in lstSDAPost)
                                        {
                                            // Fills the high-resolution bytes that were cleared
                                            // before insertion, over a new connection since the
                                            // first one is already disposed.
                                            f.BitmapHighRes = ScanDAL.ScanDataAccess.GetImage(conn2, f.TemporaryReference, true).BitmapHighRes;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in the dialog or the reload resets the cursor and
                                    // shows the full exception text; the method still continues
                                    // and returns its current result.
                                    cm.ShowDefault();
                                    ExceptionManager.ShowWarningWithOK("Fehler bei der PDF-Verarbeitung!\r\n\r\n" + ex.ToString());
                                }
                            }

                        });
                        }
                    }

                // Both follow-up calls run after the queue is synchronised and still inside the
                // lock.
                if (bAddOne)
                    {
                    _m.Dispatcher.Invoke(() => _m.AddOneDocument(currState));
                    }

                if (bCheckNoDocument)
                    {
                    _m.Dispatcher.Invoke(() => _m.CheckNoDocument(false));
                    }
                }

            return bSuccess;
            }

        /// <summary>
        /// Invoke blocks until the dispatcher has added the item, so the caller's next lookups
        /// already see it.
        /// </summary>
        private void AddInUIThread(ScanDataAttached sda, TObservableCollection<ScanDataAttached> lstQueue)
            {
            _m.Dispatcher.Invoke(() => { lstQueue.Add(sda); });
            }

        /// <summary>
        /// idx is the position of the item the new one must follow, hence idx + 1.
        /// </summary>
        private void InsertInUIThread(ScanDataAttached sda, int idx, TObservableCollection<ScanDataAttached> lstQueue)
            {
            _m.Dispatcher.Invoke(() => { lstQueue.Insert(idx + 1, sda); });
            }

        /// <summary>
        /// Returns -1 when the collection is not one of the registered queues.
        /// </summary>
        public int GetQueueIndex(TObservableCollection<ScanDataAttached> item)
            {
            return _lstAllQueues.IndexOf(item);
            }

        /// <summary>
        /// A configured printer name wins; null or an empty string falls back to
        /// DruckerAuswahl.GetDefaultPrinter.
        /// </summary>
        public static string GetDefaultPrinterName()
            {
            if (ConfigStore.DefaultPrinter != null && ConfigStore.DefaultPrinter != "")
                {
                return ConfigStore.DefaultPrinter;
                }
            else
                {
                return DruckerAuswahl.GetDefaultPrinter();
                }
            }

        /// <summary>
        /// Any change to the KorrB queue, removals included, makes its Buchungsstatus recompute its
        /// state.
        /// </summary>
        private void lstKorrBDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            _m._BuchungsstatusKorrB.StateChanged();
            }

        private void lstIDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            _m._BuchungsstatusInv.lstDokumente.Dokumente.Items.Refresh();
            _m._BuchungsstatusInv.StateChanged();
            }

        private void lstJADokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            _m._BuchungsstatusJA.lstDokumente.Dokumente.Items.Refresh();
            _m._BuchungsstatusJA.StateChanged();
            }

        private void lstBenutzerDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            _m._BuchungsstatusBenutzer.lstDokumente.Dokumente.Items.Refresh();
            _m._BuchungsstatusBenutzer.StateChanged();

            // Only additions are compared with the stored assignment of the selected user;
            // removals just refresh the list and state.
            if (e.NewItems != null)
                {
                Benutzer b = ControlHelper.GetObject<Benutzer>(_m.listBoxBenutzer.SelectedItem);
                if (b == null)
                    return;
                // Loads the assignment reference first so the comparison sees what is stored for
                // this user.
                b.DokumentZuordnungReference.Load();
                bool bChanged = false;
                var lstNew = e.NewItems.OfType<ScanDataAttached>().ToList();
                // lstOld is the collection as it is after the change, the new items included.
                var lstOld = (sender as TObservableCollection<ScanDataAttached>).ToList();

                // Counts as changed when there is no stored assignment and items were added, or
                // when the stored document count differs from the queue count.
                if ((b.DokumentZuordnung == null && lstNew.Count > 0) ||
                (b.DokumentZuordnung != null && b.DokumentZuordnung.Dokument.Count != lstOld.Count))
                    {
                    bChanged = true;
                    }
                else if (b.DokumentZuordnung != null && b.DokumentZuordnung.Dokument.Count == lstOld.Count)
                    {
                    // With equal counts the stored documents, ordered by SortIndex, are compared
                    // position by position with the queue; an item without DBDokument or with
                    // another DokumentNr marks a change. Example: stored [10,20] against queue
                    // [20,10] differs at both positions.
                    var lst = b.DokumentZuordnung.Dokument.ToList().OrderBy(n => n.SortIndex).ToList();
                    for (int i = 0; i < b.DokumentZuordnung.Dokument.Count; i++)
                        {
                        if (lstOld[i].DBDokument == null || (lstOld[i].DBDokument.DokumentNr != lst[i].DokumentNr))
                            bChanged = true;
                        }
                    }

                // Only enables save and discard; an unchanged result leaves both buttons as they
                // are.
                if (bChanged == true)
                    {
                    _m.SetBenutzerDokument_SpeichernEnabled(bChanged);
                    _m.SetBenutzerDokument_VerwerfenEnabled(bChanged);
                    }
                }
            }

        private void lstLBDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            var bChangedSomething = false;
            var bQueryFlag = false;
            if (e.NewItems != null)
                {
                for(var i=0;i<e.NewItems.Count;i++)
                    {
                    bChangedSomething = bChangedSomething || FillBarcodeFieldsLB(e.NewItems[i] as ScanDataAttached, _m.txtLBBelegNummer, _m._BuchungsstatusLB, ref bQueryFlag);
                    }
                // QuerySAPData receives the combined change result and the query flag that
                // FillBarcodeFieldsLB set through ref.
                _m.QuerySAPData(bChangedSomething, bQueryFlag);
                }

            _m._BuchungsstatusLB.StateChanged();
            }

        private void lstKBDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
            if (e.NewItems != null)
                {
                for (var i = 0; i < e.NewItems.Count; i++)
                    {
                    // Fields are filled and checked per new item, while the Wawi query runs once
                    // for the whole batch.
                    FillBarcodeFieldsKB(e.NewItems[i] as ScanDataAttached, _m.acbKBKunde, _m.txtKBRezeptNummer, _m.txtKBSGVignette, _m._BuchungsstatusKB);
                    _m.CheckKBSG_RezeptNummerValid();
                    }
                _m.QueryWawiData(false);
                }

            // StateChanged runs on every change, removals included.
            _m._BuchungsstatusKB.StateChanged();
            }

        /// <summary>
        /// Copies numbers recognised on a scan into the KB fields; recipe number and vignette are
        /// only handled when both boxes are enabled, and the customer is chosen by SV number.
        /// </summary>
        private void FillBarcodeFieldsKB(ScanDataAttached sd, TExtendedAutoCompleteBox tACBKunde, TTextBox tTextBoxRezeptnummer, TTextBox tTextBoxSGVignette, Buchungsstatus currState)
            {
            if (sd == null)
                return;

            //Im Moment werden die Nummern prompt eingetragen und überschreiben alte vorhandene - fraglich ob das stimmt!
            //Die Feldinhalte im Moment - wie immer - nur wenn das Feld enabled ist
            if (tTextBoxRezeptnummer.IsEnabled && tTextBoxSGVignette.IsEnabled)
                {
                bool bConflictRezeptNummer = false;
                bool bConflictVignette = false;
                // If either box already holds text, a scanned value is a conflict only when it is
                // non-empty and differs from the box. Example: box "123" and scan "456" conflict;
                // an empty scan value does not.
                if (!string.IsNullOrEmpty(tTextBoxRezeptnummer.Text) || !String.IsNullOrEmpty(tTextBoxSGVignette.Text))
                    {
                    bConflictVignette = tTextBoxSGVignette.Text != sd.SgNr && !String.IsNullOrEmpty(sd.SgNr);
                    bConflictRezeptNummer = tTextBoxRezeptnummer.Text != sd.sd_eRezIdOrRezeptNummer && !String.IsNullOrEmpty(sd.sd_eRezIdOrRezeptNummer);
                    }
                else if ((string.IsNullOrEmpty(tTextBoxRezeptnummer.Text) && string.IsNullOrEmpty(tTextBoxSGVignette.Text)))
                    {
                    // Reached only with both boxes empty, so the scanned values are written
                    // directly and no dialog appears.
                    if (string.IsNullOrEmpty(tTextBoxRezeptnummer.Text))
                        tTextBoxRezeptnummer.Text = sd.sd_eRezIdOrRezeptNummer;
                    if (string.IsNullOrEmpty(tTextBoxSGVignette.Text))
                        tTextBoxSGVignette.Text = sd.SgNr;
                    }

                if (bConflictRezeptNummer == true || bConflictVignette == true)
                    {
                    string strMessageBase = "";
                    // The message names the vignette, the recipe number or both, depending on
                    // which values conflict.
                    if (bConflictVignette == true && bConflictRezeptNummer == false)
                        {
                        strMessageBase = "Die Vignette des neuen Dokuments entspricht nicht der derzeit erfassten Nummer.";
                        }
                    else if (bConflictRezeptNummer == true && bConflictVignette == false)
                        {
                        strMessageBase = "Die Rezeptnummer des neuen Dokuments entspricht nicht der derzeit erfassten Nummer.";
                        }
                    else
                        {
                        strMessageBase = "Die Rezeptnummer und die Vignette des neuen Dokuments entsprechen nicht den derzeit erfassten Nummern.";
                        }

                    // While creating a three-button dialog is shown, while editing a two-button
                    // one; in any other state the fields stay unchanged.
                    if (currState.StateIsCreating)
                        {
                        MessageBoxResult res = TMessageBox.Show3CustomButtons(strMessageBase + "\r\n\r\n" + GetErfasstErkanntKB(tTextBoxRezeptnummer.Text, tTextBoxSGVignette.Text, sd.RezeptNr, sd.SgNr) + "Möchten Sie die bereits erfassten Daten (Nummern und Positionen) beibehalten, nur die neu erkannten Nummern übernehmen oder den Beleg gesamthaft mit den Daten des neuen Dokuments ersetzen?", "JALVORA Suchtmittelnachweis", "Daten _beibehalten", "Neue Nummern _übernehmen", "Daten _ersetzen", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.No, MessageBoxResult.Yes);
                        // On Cancel the scanned vignette and the combined eRez or recipe number
                        // are written and Wawi data are queried with true. On No the vignette and
                        // the plain RezeptNr are written and the query runs with false. Any other
                        // result leaves the fields as they are.
                        if (res == MessageBoxResult.Cancel)
                            {//Übernehmen alte Nummern
                            if (!string.IsNullOrEmpty(sd.SgNr))
                                tTextBoxSGVignette.Text = sd.SgNr;
                            if (!string.IsNullOrEmpty(sd.sd_eRezIdOrRezeptNummer))
                                {
                                // A value starting with "eR" and at least as long as the
                                // 20-character pattern yields eRezId as the 12 characters after
                                // the 8-character prefix, that is positions 8 to 19.
                                if (sd.sd_eRezIdOrRezeptNummer.StartsWith("eR") && sd.sd_eRezIdOrRezeptNummer.Length >= "eREZ^11^656PB65USE7R".Length)
                                    {
                                    sd.eRezId = sd.sd_eRezIdOrRezeptNummer.Substring("eREZ^11^".Length, "656PB65USE7R".Length);
                                    }
                                tTextBoxRezeptnummer.Text = sd.sd_eRezIdOrRezeptNummer;
                                }

                            _m.QueryWawiData(true);
                            }
                        else if (res == MessageBoxResult.No)
                            {//übernehmen neue Nummern
                            if (!string.IsNullOrEmpty(sd.SgNr))
                                tTextBoxSGVignette.Text = sd.SgNr;
                            if (!string.IsNullOrEmpty(sd.RezeptNr))
                                tTextBoxRezeptnummer.Text = sd.RezeptNr;
                            _m.QueryWawiData(false);
                            }
                        }
                    else if (currState.StateIsEditing)
                        {
                        // Editing uses the same result values but runs no Wawi query; on Cancel
                        // the recipe box gets RezeptNr when the combined value is non-empty.
                        MessageBoxResult res = TMessageBox.Show2CustomButtons(strMessageBase + "\r\n\r\n" + GetErfasstErkanntKB(tTextBoxRezeptnummer.Text, tTextBoxSGVignette.Text, sd.RezeptNr, sd.SgNr) + "Möchten Sie die bereits erfassten Nummern beibehalten oder die neu erkannten Nummern übernehmen?", "JALVORA Suchtmittelnachweis", "Nummern _beibehalten", "Neue Nummern _übernehmen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, MessageBoxResult.Yes);
                        if (res == MessageBoxResult.Cancel)
                            {//Übernehmen alte Nummern
                            if (!string.IsNullOrEmpty(sd.SgNr))
                                tTextBoxSGVignette.Text = sd.SgNr;
                            if (!string.IsNullOrEmpty(sd.sd_eRezIdOrRezeptNummer))
                                tTextBoxRezeptnummer.Text = sd.RezeptNr;
                            }
                        else if (res == MessageBoxResult.No)
                            {//übernehmen neue Nummern
                            if (!string.IsNullOrEmpty(sd.SgNr))
                                tTextBoxSGVignette.Text = sd.SgNr;
                            if (!string.IsNullOrEmpty(sd.RezeptNr))
                                tTextBoxRezeptnummer.Text = sd.RezeptNr;
                            }
                        }
                    }
                }
            
            //Kunde anhand der SV-Nummer wählen
            if (tACBKunde.SelectedItem == null)
                {
                // Takes the first list item whose Kunde has the same SVNr and selects it by
                // KundeNr; without a match the selection stays empty.
                if (tACBKunde.IsEnabled && !string.IsNullOrEmpty(sd.SvNr))
                    {
                    var k = ControlHelper.GetObject<Kunde>(tACBKunde.ItemsSource.OfType<PflegeListBoxItem>().FirstOrDefault(n => n.Content is Kunde && (n.Content as Kunde).SVNr == sd.SvNr));
                    if (k != null)
                        {
                        tACBKunde.SetSelectedItemContentByKey<Kunde, int>(n => n.KundeNr, k.KundeNr, false);
                        }
                    }
                }
            }

        #region Hilfsroutinen

        /// <summary>
        /// Builds the "Erfasst" and "Erkannt" lines for the conflict dialogs, showing a row of
        /// dashes where ToNullIfEmpty returns null; the trailing blank line separates the question
        /// that follows.
        /// </summary>
        private static string GetErfasstErkanntKB(string txtRezNummer, string txtVignette, string RezeptNr, string Vignette)
            {
            return
                "Erfasst:   " + (txtRezNummer.ToNullIfEmpty() ?? "-------------") + " / " + (txtVignette.ToNullIfEmpty() ?? "------------") + "\r\n" +
                "Erkannt: " + (RezeptNr.ToNullIfEmpty() ?? "-------------") + " / " + (Vignette.ToNullIfEmpty() ?? "------------")
                + "\r\n\r\n";
            }
        #endregion
        }
    }
