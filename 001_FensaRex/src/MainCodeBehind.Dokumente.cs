/*
 * Turns scanned documents into booking data and lets the user move them between queue, document
 * and trash list boxes by drag and drop. FillBarcodeFieldsLB cuts a document number and an
 * optional serial out of a scan's HERNAR or NAR text and writes them into the number field and the
 * current Buchungsstatus, asking first whether to replace data already entered. The drag-and-drop
 * handlers remove and insert items using the target TListBox's InsertPos and OrigPos. They keep
 * each queue's TemporaryOrder keys in steps of 10 so a dropped item can take a key that falls
 * between its neighbours, and they report moves, deletions and copies to the database. The
 * remaining methods set background colours and Order ranks for substance lists, according to the
 * document type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using BelveDex;
using BLL;
using DAL;

namespace FensaRex
{
    public partial class MainCodeBehind
    {
        /// <summary>
        /// Returns true when the scan carries a non-empty HERNAR value, whether or not the field
        /// was overwritten, and false when the scan is null, the field is disabled, or neither
        /// value is usable. The field is overwritten when it is empty, or when
        /// DatamatrixDifferentMsg agrees to replace it; the supplier selection and current
        /// positions are then reset as well.
        /// </summary>
        private bool FillBarcodeFieldsLB(DraleRia.ScanDataAttached sd, TextBox txtBoxBelegNummer, Buchungsstatus currState, ref bool bForce)
        {
            if (sd == null)
                return false;
            if (!txtBoxBelegNummer.IsEnabled)
                return false;
            // HERNAR is tried first; NAR is used only when HERNAR is null or whitespace.
            var strDM = sd.HERNAR; //HERNAR
            var strDMlserial = "";

            if (string.IsNullOrWhiteSpace(strDM))
                strDM = sd.NAR; //NAR
            if (string.IsNullOrWhiteSpace(strDM))
                return false;
            // Values with neither prefix are rejected before any cutting, so only the two known
            // layouts reach the substring steps below.
            if (strDM != null && (strDM.StartsWith("HERNAR") == false && strDM.StartsWith("NAR") == false)) //HERNAR Check wegen fehlendem Derivat und NAR
                return false;

            // A HERNAR text of 40 or more characters gives the number at characters 10–19 and the
            // serial at characters 20–39. strDM is then only 10 characters long, so none of the
            // following prefix checks runs again for it.
            if (strDM.StartsWith("HERNAR") && strDM.Length >= 40)
            {
                strDMlserial = strDM.Substring(20, 20);
                strDM = strDM.Substring(10, 10);
            }

            // For 30–39 characters the serial is set to null; for 20–29 it stays "". NAR texts of
            // 17 or more characters give the number at characters 7–16. A prefixed text shorter
            // than these limits is kept whole.
            if (strDM.StartsWith("HERNAR") && strDM.Length >= 30)
            {
                strDMlserial = null;
                strDM = strDM.Substring(10, 10);
            }
            else if (strDM.StartsWith("HERNAR") && strDM.Length >= 20)
                strDM = strDM.Substring(10, 10);
            else if (strDM.StartsWith("NAR") && strDM.Length >= 17)
                strDM = strDM.Substring(7, 10);

            // Only the substring results can end up here; a whitespace-only 10-character cut is
            // not empty and still goes on.
            if (string.IsNullOrEmpty(strDM))
                return ((sd.HERNAR != null) && (sd.HERNAR.Length > 0));

            // The || stops at the first true test, so the prompt only appears when the field
            // already holds a value.
            if (txtBoxBelegNummer.Text == "" || DatamatrixDifferentMsg(strDM, strDMlserial, txtBoxBelegNummer, currState, ref bForce))
            {
                txtBoxBelegNummer.Text = strDM;

                // The serial is stored even when it is null or "", which replaces any stock order
                // number held from an earlier scan.
                currState.LagerAuftragsNummer = strDMlserial; //seriennummer

                _m.SelectHerbaAsLieferant();
                _m.ClearPosition(currState);
            }
            return ((sd.HERNAR != null) && (sd.HERNAR.Length > 0));

        }

        /// <summary>
        /// Returns true when the recognised values should replace what was entered. In creating
        /// mode the number is compared first, and the stock order number only when the numbers
        /// match; a Cancel result in either prompt sets bForce. In editing mode only a different
        /// number prompts, and bForce is left unchanged. Any other state, or equal values, returns
        /// false without a dialog.
        /// </summary>
        private static bool DatamatrixDifferentMsg(string strBelegNummerErkannt, string strLagerAuftragsnummerErkannt, TextBox txtBelegNummer, Buchungsstatus currState, ref bool bForce)
        {
            // The comparisons are ordinal string tests, so a null serial and an empty stored value
            // count as different and open the second prompt.
            if (currState.StateIsCreating)
            {
                if (strBelegNummerErkannt != txtBelegNummer.Text)
                {
                    if (TMessageBox.Show2CustomButtons(
                    "Die automatisch erkannte Belegnummer des Dokuments entspricht nicht der derzeit erfassten Belegnummer.\r\n\r\n" +
                    GetDatamatrixDiffText(strBelegNummerErkannt, txtBelegNummer.Text, "", "") + "\r\nMöchten Sie die bereits erfassten Daten (Belegnummern und Positionen) beibehalten oder gesamthaft mit den Daten des neuen Dokuments ersetzen?",
                    "JALVORA Suchtmittelnachweis", "Daten _beibehalten", "Daten _ersetzen",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.Cancel,
                    MessageBoxResult.OK) == MessageBoxResult.Cancel)
                    {
                        //Abort
                        bForce = true;
                        return true;
                    }
                }
                else if (strLagerAuftragsnummerErkannt != currState.LagerAuftragsNummer) //selber Belegnummern, andere HU-Nummer
                {
                    // Reached only when the numbers are equal, so the text shows both combined
                    // numbers with their stock order parts to make the difference visible.
                    if (TMessageBox.Show2CustomButtons(
                    "Die automatisch erkannte HU-Identifikation des Dokuments entspricht nicht der derzeit erfassten HU-Identifikation.\r\n\r\n" +
                    GetDatamatrixDiffText(strBelegNummerErkannt, txtBelegNummer.Text, strLagerAuftragsnummerErkannt, currState.LagerAuftragsNummer) + "\r\nMöchten Sie die bereits erfassten Daten (Belegnummern und Positionen) beibehalten oder gesamthaft mit den Daten des neuen Dokuments ersetzen?",
                    "JALVORA Suchtmittelnachweis", "Daten _beibehalten", "Daten _ersetzen",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.Cancel,
                    MessageBoxResult.OK) == MessageBoxResult.Cancel)
                    {
                        //Abort
                        bForce = true;
                        return true;
                    }
                }
            }
            else if (currState.StateIsEditing)
            {
                // The editing-mode prompt only offers to replace the number itself; its result is
                // returned directly, and Cancel means replace.
                if (strBelegNummerErkannt != txtBelegNummer.Text)
                {
                    return (MessageBoxResult.Cancel == TMessageBox.Show2CustomButtons(
                            "Die automatisch erkannte Belegnummer des Dokuments entspricht nicht der derzeit erfassten Belegnummer.\r\n\r\n" +
                            GetDatamatrixDiffText(strBelegNummerErkannt, txtBelegNummer.Text, strLagerAuftragsnummerErkannt, currState.LagerAuftragsNummer) + "\r\nMöchten Sie die bereits erfasste Belegnummer beibehalten oder mit jener des neuen Dokuments ersetzen?",
                            "JALVORA Suchtmittelnachweis", "Nummer _beibehalten", "Nummer _ersetzen",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Exclamation,
                            MessageBoxResult.Cancel,
                            MessageBoxResult.OK));
                }
            }
            // No prompt was shown, or the user kept the data, so the caller leaves the field
            // untouched.
            return false;
        }

        /// <summary>
        /// Builds the two-line comparison shown in the prompts. Each side joins a document number
        /// with its stock order number through BelegnummerManager, and placeholder text is shown
        /// when ToNullIfEmpty yields null for that side.
        /// </summary>
        private static string GetDatamatrixDiffText(string strBelegNummerErkannt, string strBelegNummerErfasst, string strLagerAuftragsNummerErkannt, string strLagerAuftragsNummerErfasst)
        {
            var strBelegnummerLokal = BelegnummerManager.GetAuftragsNummerKombiniert(strBelegNummerErfasst, strLagerAuftragsNummerErfasst);
            var strBelegnummerErkannt = BelegnummerManager.GetAuftragsNummerKombiniert(strBelegNummerErkannt, strLagerAuftragsNummerErkannt);
            return "Erfasste Belegnummer:   " + (strBelegnummerLokal.ToNullIfEmpty() ?? "(nicht erfasst)") + "\r\n" +
                    "Erkannte Belegnummer: " + (strBelegnummerErkannt.ToNullIfEmpty() ?? "(nicht erkannt)") + "\r\n";
        }

        #region Orderlisten RemoveING Events

        /// <summary>
        /// Any add, remove or move in the EE document list lets its booking state re-evaluate
        /// itself.
        /// </summary>
        private void lstEEDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _m._BuchungsstatusEE.StateChanged();
        }

        private void lstEBDokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _m._BuchungsstatusEB.StateChanged();
        }

        #endregion

        #region PreviewListBox Events

        /// <summary>
        /// Two senders are handled. A single scan item with a positive temporary reference is
        /// removed from the temporary store, followed by a queue sync. A scan collection removes
        /// the item passed in arg1. Any other sender, or an item whose temporary reference is 0 or
        /// less, is left alone.
        /// </summary>
        private void pvlb_DeleteDokument(object sender, object arg1, EventArgs e)
        {
            // For SG-eRez scans the deletion is logged with the reference and prescription id
            // before the removal.
            if (sender is DraleRia.ScanDataAttached)
            {
                var s = sender as DraleRia.ScanDataAttached;

                if (s.TemporaryReference > 0)
                {
                    if (s.IsSGeRez())
                        Logging.WriteMessage("DokDelete", "Lösche temporäres Dokument (SG-eRez) " + s.TemporaryReference + " " + s.sd_eRezIdOrRezeptNummer);
                    ViewAccess.RemoveTemporaryDocument(s.TemporaryReference);
                    DoCheckQueueExSyncAsync(null, false);
                }
            }
            else
            {
                if (sender is DraleRia.TObservableCollection<DraleRia.ScanDataAttached>)
                {
                    var s = sender as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>;
                    if (s != null)
                    {
                        s.Remove(arg1 as DraleRia.ScanDataAttached);
                    }
                }
            }
        }

        /// <summary>
        /// Drag source handler; returning true tells the drag logic the removal was handled. A move
        /// between different list boxes first takes care of temporary server copies. Items without
        /// a database document are then simply removed. Items with one are only marked deleted when
        /// dropped on trash, are left in place when dragged to another list box, and are removed
        /// when reordered within the same list.
        /// </summary>
        private bool DokumentQueues_RemoveOneItem(object list, object item, object listBox, object previewListBox, object otherListbox, Dispatcher disp)
        {
            var lst = list as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>;
            var preCount = lst.Count;
            var sd = item as DraleRia.ScanDataAttached;
            if (sd == null)
                return false;

            //`````````````````````````````````````````` Query Mode
            if (listBox != otherListbox)
            {
                // The refusal message appears at most once per item, because the flag is set on
                // every refused attempt.
                if (sd.IsTemporaryGenerated) //Prevent Moving Back for Temporary Generated Documents
                {
                    if (!sd.WasTemporaryGeneratedRemoveMessageShown)
                        TMessageBox.Show("Ein generierter Beleg kann nicht in Queue zurückgestellt werden.");
                    sd.WasTemporaryGeneratedRemoveMessageShown = true;
                    return false;
                }
                // Dropping on trash deletes the temporary server copy. Moving from a Beleg list
                // into a queue marks the scan, which is expected to return it to the queue on the
                // server.
                if (sd.TemporaryReference != 0)
                {
                    if (otherListbox is TListBox && (otherListbox as TListBox).IsTrash)
                    {
                        if (sd.IsSGeRez())
                        {
                            Logging.WriteMessage("DokDelete", (listBox as TListBox)?.Name + ": Lösche temporäre Dokumente (SG-eRez) via Drag&Drop " + sd.TemporaryReference + " " + sd.sd_eRezIdOrRezeptNummer);
                        }
                        else
                        {
                            Logging.WriteMessage("DokDelete", (listBox as TListBox)?.Name + ": Lösche temporäre Dokumente (nicht SG-eRez) via Drag&Drop " + sd.TemporaryReference + " " + sd.sd_eRezIdOrRezeptNummer);
                        }
                        ViewAccess.RemoveTemporaryDocument(sd.TemporaryReference);
                    }
                    else if (otherListbox is TListBox && (otherListbox as TListBox).IsBeleg && (listBox is TListBox && (listBox as TListBox).IsQueue)) //Change to Queue from Beleg
                    {
                        DocumentManager.ClientAliveSystem_MarkTemporaryScanWithThread(sd.TemporaryReference);
                    }
                }
            }

            //`````````````````````````````````````````` Queue Delete Mode
            if (sd.DBDokument == null)
            {
                // Removal happens under a lock on the collection, the same lock that InsertAt
                // takes.
                lock (lst)
                {
                    lst?.Remove(sd);
                }
            }
            else
            {
                // A document already stored in the database is not removed from the source list
                // when dropped on trash. It is flagged IstGeloescht, and the change flag is raised
                // only on its first deletion and only when its assignment has a user.
                if (listBox is TListBox && 
                    !(listBox as TListBox).IsTrash && 
                    otherListbox is TListBox && (otherListbox as TListBox).IsTrash &&
                    sd.DBDokument != null)
                   {
                         //Marking as deleted by TCamera will result in file-moveout to Trash
                         if (sd.DBDokumentZuordnung.Benutzer != null && !sd.DBDokument.IstGeloescht)
                            _m.SetBenutzerDokument_Changed(true);
                         sd.DBDokument.IstGeloescht = true;
                         _m.EnsureGeloeschtMarkierung();
                       return true;
                }
                // Any other drag of a stored document to a different list box returns true without
                // removing the item, so it stays in its current list.
                if (listBox != otherListbox)   //Drag to other Listbox, except to/from Trash
                {
                    if (sd.DBDokument != null && sd.DBDokument.IstGeloescht)
                        return true;
                    if (sd.DBDokument != null)
                    {
                        return true;
                    
                   }

                }

                lock (lst)
                {
                    lst?.Remove(sd);
                }
            }
  
            // Success requires that the list shrank by exactly one; otherwise the selection is
            // left as it was and false is returned.
            if (preCount - 1 != lst.Count)
                return false;

            RemoveFromSelectedItems(item, listBox);
            return true;
        }

        /// <summary>
        /// Resets the selection only when the removed item is among the selected items, so an
        /// unrelated selection is kept.
        /// </summary>
        private static void RemoveFromSelectedItems(object item, object listBox)
        {
            var lb = listBox as ListBox;
            if (lb != null && lb.SelectedItems.Contains(item))
                lb.SelectedItem = null;
        }

        /// <summary>
        /// Setting SelectedItem makes the inserted item the selected one, unless it is already
        /// selected.
        /// </summary>
        private static void AddToSelectedItems(object item, object listBox)
        {
            var lb = listBox as ListBox;
            if (lb != null && !lb.SelectedItems.Contains(item))
                lb.SelectedItem = item;
        }

        /// <summary>
        /// Drag target handler for queues. Cross-list drops of generated items are ignored. Stored
        /// documents are never moved back; instead, after confirmation, a copy of the image is
        /// uploaded into this queue at the drop position. A temporary scan gets a sort key for the
        /// drop position and is handed back to the server before it is inserted and selected.
        /// </summary>
        private bool DokumentQueues_AddOneItem(object list, object item, object listBox, object previewListBox, object otherListbox, Dispatcher disp)
        {
            if (list == null)
                return false;
            var lst = list as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>;
            var sd = (item as DraleRia.ScanDataAttached);


            if (listBox != otherListbox)   //Drag to other Listbox
            {
                if (sd.IsTemporaryGenerated)
                    return false; //Einfach keine Aktion; die Routine, die das interne Drag-Drop behandelt, wird das Item aus der Queue-Liste entfernen, und da liegt das Problem

                // The copy branch returns true without inserting the dragged item itself; the copy
                // appears in the queue through the following sync.
                if (sd.DBDokument != null)
                {
                    if ((MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Bereits zugeordnete und gebuchte Dokumente können nicht mehr in die Queue zurückgestellt werden. Wollen Sie eine Kopie des Dokuments in die Warteschlange stellen?", "JALVORA Suchtmittelnachweis",
                                                                       "Kopie", "Abbrechen",
                                                                       MessageBoxButton.YesNo,
                                                                       MessageBoxImage.Question, MessageBoxResult.No)))
                    {
                        //clone

                        using (var conn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
                        {
                            conn.Open();
                            // GetSortIndexPos derives the server sort key from the keys of
                            // neighbouring queue entries, the same way as for moved temporary
                            // scans.
                            ScanDAL.ScanDataAccess.UploadImage(sd, conn, GetQueueIndex(lst), -1, GetSortIndexPos(item, listBox, lst));
                            DoCheckQueueExSyncAsync(null, false);
                        }
                    }
                    return true;
                }


                //To Temporary

                ReOrderKeys(lst);
                // Keys are renumbered first so the gap rule holds. Example: keys 10, 20, 30 and a
                // drop at index 2 give 20 + 6 = 26, which sorts between 20 and 30.
                sd.TemporaryOrder = GetSortIndexPos(item, listBox, lst);
                DocumentManager.ClientAliveSystem_GiveBackTemporaryScanWithThread(sd.TemporaryReference, sd.TemporaryOrder); //from IsTrash to IsQueue or Beleg
                // The second renumbering does not touch the dropped item, because it is inserted
                // only afterwards and keeps its key of 26.
                ReOrderKeys(lst);
            }
            // The local insert uses the same drop position as the key computation, so list order
            // and server order agree.
            InsertAt(item, listBox, lst);
            AddToSelectedItems(item, listBox);
            return true;
        }

        /// <summary>
        /// Target handler that also detaches the item from its database document and assignment. A
        /// reorder within the same list box writes the new position to the database in a background
        /// task. Meanwhile the list box is disabled and shows a wait cursor, and both are restored
        /// through the dispatcher.
        /// </summary>
        bool AddOneItemCleanDBReferences(object list, object item, object listBox, object previewListBox, object otherListbox, Dispatcher disp)
        {
            var lst = list as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>;
            var sd = item as DraleRia.ScanDataAttached;

            bool bIsEnabled;
            // The viewer is cleared when it is showing the dropped item, so it no longer shows a
            // document whose database references are about to be cleared.
            if(((PreviewListBox) previewListBox).DocViewer.CurrentDocument == sd)
            {
                ((PreviewListBox)previewListBox).DocViewer.SetSource("");
                ((PreviewListBox)previewListBox).DocViewer.CurrentDocument = null;
                ((PreviewListBox)previewListBox).DocViewer.Document = null;
            }
            // The enabled state is captured before the list box is disabled, so restoring it
            // brings back the state from before the drag, not false.
            if (listBox == otherListbox)
            {

                bIsEnabled = (listBox as System.Windows.Controls.ListBox).IsEnabled;
                (listBox as System.Windows.Controls.ListBox).IsEnabled = false;
                (listBox as System.Windows.Controls.ListBox).ForceCursor = true;
                (listBox as System.Windows.Controls.ListBox).Cursor = System.Windows.Input.Cursors.Wait;
                // The task runs on the thread pool, so UI changes inside it have to go through
                // disp.Invoke.
                var t = new System.Threading.Tasks.Task(() =>
                {
                    // Up to 25 attempts. Any exception starts the next attempt, and the first
                    // success ends the loop. Enabled state and cursor are restored on success, or
                    // after the last failed attempt, which is also reported.
                    for (int i = 0; i < 25; i++)
                        try
                        {
                            using (var conn = new System.Data.SqlClient.SqlConnection(ViewAccess.GetConn()))
                            {
                                conn.Open();
                                ScanDAL.ScanDataAccess.UpdateImagePosition(sd.TemporaryReference, conn, GetSortIndexPos(item, listBox, lst));
                            }

                            ReOrderKeys(lst);
                            disp.Invoke(new Action(() =>
                                {
                                    (listBox as System.Windows.Controls.ListBox).IsEnabled = bIsEnabled;
                                    (listBox as System.Windows.Controls.ListBox).ForceCursor = false;
                                    (listBox as System.Windows.Controls.ListBox).Cursor = System.Windows.Input.Cursors.Arrow;
                                }  
                                ));
                            break;
                        } catch (Exception ex)
                        {
                            // Only the 25th failure (index 24) is logged and shown; earlier
                            // failures go straight to the next attempt without a delay.
                            if (i == 24)
                            {
                                Logging.WriteMessage("DokOrder", "Reihenfolge konnte nicht gespeichert werden: " + ex.Message);
                                disp.Invoke(new Action(() =>
                                    {
                                        (listBox as System.Windows.Controls.ListBox).IsEnabled = bIsEnabled;
                                        (listBox as System.Windows.Controls.ListBox).ForceCursor = false;
                                        (listBox as System.Windows.Controls.ListBox).Cursor = System.Windows.Input.Cursors.Arrow;
                                        TMessageBox.Show("Die neue Reihenfolge konnte nicht gespeichert werden.\r\n\r\n" + ex.Message);
                                    }
                                    ));
                            }
                        }
                });
                t.Start();
            }
            // The local insert and the reference clearing run right away on the calling thread,
            // without waiting for the database write.
            InsertAt(item, listBox, lst);
            sd.DBDokument = null;
            sd.DBDokumentZuordnung = null;
            AddToSelectedItems(item, listBox);

            return true;
        }


        /// <summary>
        /// Renumbers a snapshot of the queue to 10, 20, 30 and so on by position. The gaps of 10
        /// leave room for the +5 and +6 keys that GetSortIndexPos assigns to dropped items.
        /// </summary>
        public void ReOrderKeys(DraleRia.TObservableCollection<DraleRia.ScanDataAttached> _lstQueue)
        {
            var _li = _lstQueue.ToList();
            for (int i = 0; i < _li.Count; i++)
                _li[i].TemporaryOrder = (i + 1) * 10;
        }

        /// <summary>
        /// Like AddOneItemCleanDBReferences, but without a position write. For an item with a
        /// temporary reference the server is told in a background task that the scan is taken, and
        /// the item is then inserted, detached from its database references and selected.
        /// </summary>
        bool AddOneItemCleanDBReferencesAndDrop(object list, object item, object listBox, object previewListBox, object otherListbox, Dispatcher disp)
        {
            var lst = list as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>;
            var sd = item as DraleRia.ScanDataAttached;
            if (((PreviewListBox)previewListBox).DocViewer.CurrentDocument == sd)
            {
                ((PreviewListBox)previewListBox).DocViewer.SetSource("");
                ((PreviewListBox)previewListBox).DocViewer.CurrentDocument = null;
                ((PreviewListBox)previewListBox).DocViewer.Document = null;
            }

            if (sd.TemporaryReference != 0)
            {
                var t = new System.Threading.Tasks.Task(() =>
                {
                    DocumentManager.ClientAliveSystem_MarkTemporaryScanWithThread(sd.TemporaryReference);
                });
                t.Start();
            }
            InsertAt(item, listBox, lst);
            sd.DBDokument = null;
            sd.DBDokumentZuordnung = null;
            AddToSelectedItems(item, listBox);

            return true;
        }

        /// <summary>
        /// Turns the list box's drag positions into a collection index. OrigPos -1 stands for an
        /// item from another list; InsertPos is the gap under the mouse.
        /// </summary>
        private static int GetInsertPos(object item, object listBox, DraleRia.TObservableCollection<DraleRia.ScanDataAttached> lst)
        {
            if (lst != null)
            {
                var origPos = ((TListBox)listBox).OrigPos;
                // When the item comes from elsewhere or moves up, InsertPos is clamped to
                // 0..Count. Example: InsertPos 7 in a list of 5 gives 5, an append.
                if (origPos >= ((TListBox)listBox).InsertPos || origPos == -1)
                {
                    return Math.Min(lst.Count, Math.Max(0, ((TListBox)listBox).InsertPos));
                }
                else
                {
                    // When the item moves down within the same list, its removal has already
                    // shifted the later items, so one is subtracted. Example: OrigPos 1 and
                    // InsertPos 4 give index 3.
                    var np = Math.Min(((TListBox)listBox).InsertPos - 1, ((ListBox)(TListBox)listBox).Items.Count);
                    return Math.Max(0, np);
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same position rules as GetInsertPos and then converts the index into a
        /// TemporaryOrder key from the neighbouring item. It returns -1 only when there is no list.
        /// </summary>
        private static int GetSortIndexPos(object item, object listBox, DraleRia.TObservableCollection<DraleRia.ScanDataAttached> lst)
        {
            if (lst != null)
            {
                var origPos = ((TListBox)listBox).OrigPos;
                if (origPos >= ((TListBox)listBox).InsertPos || origPos == -1)
                {
                    origPos = Math.Min(lst.Count, Math.Max(0, ((TListBox)listBox).InsertPos));
                }
                else
                {
                    var np = Math.Min(((TListBox)listBox).InsertPos - 1, ((ListBox)(TListBox)listBox).Items.Count);
                    origPos = Math.Max(0, np);
                }

                // Position 0 gets key 5, which sorts before the first renumbered key of 10.
                if (origPos == 0)
                    return 5;
                // Otherwise the key is the previous item's key + 6. Example: keys 10, 20, 30 and
                // position 1 give 16; an append gives 30 + 6 = 36.
                if (origPos < lst.Count)
                    return lst[origPos - 1].TemporaryOrder + 6;
                return lst[lst.Count - 1].TemporaryOrder + 6;
            }
            return -1;
        }


        /// <summary>
        /// Insert at the current target-mouseover location of a listbox
        /// </summary>
        private static void InsertAt(object item, object listBox, DraleRia.TObservableCollection<DraleRia.ScanDataAttached> lst)
        {
            if (lst != null)
            {
                lock (lst)
                {
                    // GetInsertPos returns -1 only for a null list, which this branch excludes, so
                    // the index passed here is always between 0 and Count.
                    lst.Insert(GetInsertPos(item, listBox, lst), item as DraleRia.ScanDataAttached);
                }
            }
        }


        #endregion

        /// <summary>
        /// Hides the description texts of the four detail panels.
        /// </summary>
        internal void InitStyle()
        {
            _m.detailsSuchtmittel.HideDescriptions();
            _m.detailsBenutzer.HideDescriptions();
            _m.detailsKunde.HideDescriptions();
            _m.detailsLieferant.HideDescriptions();

            // The five stock-level info panels all get their visibility from the same
            // PermissionManagerUI.GetVB(true) call.
            _m.stpEBLVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(true);
            _m.stpKBLVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(true);
            _m.stpLBLVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(true);
            _m.stpKorrB2LVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(true);
            _m.stpKorrB2LVInfoLagerstandVorher.Visibility = PermissionManagerUI.GetVB(true);
        }

        /// <summary>
        /// Initialises the scan libraries through ScanDAL, which the document handlers above depend
        /// on.
        /// </summary>
        public void Init()
        {
            ScanDAL.ScanData.InitLibs();
        }

        #region Backgrounds
        /// <summary>
        /// Colours each substance, and each of its strength items, by the rule set that belongs to
        /// the document type. Supplier documents, customer and opened-package documents, and
        /// first-entry and correction documents each use their own rules; inventory, year-end
        /// closing, disposal and user entries are left unchanged.
        /// </summary>
        public void SetBackgroundSM(List<Suchtmittel> lstSM, BelegArt ba, bool bSuchtmittellisteFarben, bool bSuchtmittellisteFarbcodesSortierungRelevant)
        {
            foreach (var sm in lstSM)
            {
                // Correction documents of every kind use the first-entry rules, which tell only
                // active from inactive.
                switch (ba)
                {
                    case BelegArt.LieferantenBeleg:
                        SetBackgroundSM_LB(sm, bSuchtmittellisteFarben);
                        sm.StaerkeStueck
                            .ToList()
                            .ForEach(n => SetBackgroundSS_LB(n, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant));
                        break;
                    case BelegArt.KundenBeleg:
                    case BelegArt.Anbruch:
                        SetBackgroundSM_KB(sm, bSuchtmittellisteFarben);
                        sm.StaerkeStueck
                            .ToList()
                            .ForEach(n => SetBackgroundSS_KB(n, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant));
                        break;
                    case BelegArt.ErsterfassungsBeleg:
                    case BelegArt.KorrekturLieferantenBeleg:
                    case BelegArt.KorrekturKundenBeleg:
                    case BelegArt.KorrekturAnbruch:
                    case BelegArt.KorrekturBeleg:
                    case BelegArt.KorrekturEntsorgungsBeleg:
                    case BelegArt.KorrekturErsterfassungsBeleg:
                    case BelegArt.PSEUDO_KorrekturBelegMitReferenz:
                        SetBackgroundSM_EE(sm, bSuchtmittellisteFarben);
                        sm.StaerkeStueck
                            .ToList()
                            .ForEach(n => SetBackgroundSS_EE(n, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant));
                        break;
                    case BelegArt.Inventur:
                        break;
                    case BelegArt.Jahresabschluss:
                        break;
                    case BelegArt.EntsorgungsBeleg:
                        break;
                    case BelegArt.PSEUDO_Benutzer:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the supplier-document rules to each strength item, whatever document type is
        /// passed.
        /// </summary>
        public void SetBackgroundSS(List<StaerkeStueck> lstSS, BelegArt ba, bool bSuchtmittellisteFarben, bool bSuchtmittellisteFarbcodesSortierungRelevant)
        {
            foreach (var ss in lstSS)
            {
                SetBackgroundSS_LB(ss, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant);
            }
        }

        /// <summary>
        /// Supplier rules: with colours switched off everything gets no background and rank 0.
        /// Otherwise active items with no receipt in the last two years are green (2), active items
        /// with one are white (1), and inactive items are grey (3).
        /// </summary>
        private void SetBackgroundSM_LB(Suchtmittel sm, bool bSuchtmittellisteFarben)
        {
            if (!bSuchtmittellisteFarben)
            {
                sm.Background = SM_BG_KEINE;
                sm.Order = 0;
                return;
            }
            // The two-year test is reversed: green marks items without a recent receipt.
            if (sm.FL_SuchtmittelAktiv)
            {
                if (!sm.FL_SuchtmittelEingangInLetzten2Jahren)
                {
                    sm.Background = SM_BG_GRUEN;
                    sm.Order = 2;
                }
                else
                {
                    sm.Background = SM_BG_WEISS;
                    sm.Order = 1;
                }
            }
            else
            {
                sm.Background = SM_BG_GRAU;
                sm.Order = 3;
            }
        }

        /// <summary>
        /// Same ranking as SetBackgroundSM_LB, but always computed first. CheckReset receives both
        /// switches afterwards and decides whether the colour and rank are kept.
        /// </summary>
        private void SetBackgroundSS_LB(StaerkeStueck ss, bool bSuchtmittellisteFarben, bool bSuchtmittellisteFarbcodesSortierungRelevant)
        {
            if (ss.FL_SuchtmittelAktiv)
            {
                if (!ss.FL_SuchtmittelEingangInLetzten2Jahren)
                {
                    ss.Background = SM_BG_GRUEN;
                    ss.Order = 2;
                }
                else
                {
                    ss.Background = SM_BG_WEISS;
                    ss.Order = 1;
                }
            }
            else
            {
                ss.Background = SM_BG_GRAU;
                ss.Order = 3;
            }
            CheckReset(ss, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant);
        }

        /// <summary>
        /// First-entry and correction rules: active items are white with rank 1 and inactive items
        /// grey with rank 2; switched-off colours give rank 0.
        /// </summary>
        private void SetBackgroundSM_EE(Suchtmittel sm, bool bSuchtmittellisteFarben)
        {
            if (!bSuchtmittellisteFarben)
            {
                sm.Background = SM_BG_KEINE;
                sm.Order = 0;
                return;
            }
            if (sm.FL_SuchtmittelAktiv)
            {
                sm.Background = SM_BG_WEISS;
                sm.Order = 1;
            }
            else
            {
                sm.Background = SM_BG_GRAU;
                sm.Order = 2;
            }
        }

        /// <summary>
        /// Customer rules: active items with a positive stock level are white (1), active items
        /// without one are red (2), and inactive items are grey (3).
        /// </summary>
        private void SetBackgroundSM_KB(Suchtmittel sm, bool bSuchtmittellisteFarben)
        {
            if (!bSuchtmittellisteFarben)
            {
                sm.Background = SM_BG_KEINE;
                sm.Order = 0;
                return;
            }

            if (sm.FL_SuchtmittelAktiv)
            {
                if (sm.FL_SuchtmittelLagerstandPositiv)
                {
                    sm.Background = SM_BG_WEISS;
                    sm.Order = 1;
                }
                else
                {
                    sm.Background = SM_BG_ROT;
                    sm.Order = 2;
                }
            }
            else
            {
                sm.Background = SM_BG_GRAU;
                sm.Order = 3;
            }
        }

        /// <summary>
        /// Strength-item version of the customer rules; the switches are applied afterwards in
        /// CheckReset, not up front.
        /// </summary>
        private void SetBackgroundSS_KB(StaerkeStueck ss, bool bSuchtmittellisteFarben, bool bSuchtmittellisteFarbcodesSortierungRelevant)
        {
            if (ss.FL_SuchtmittelAktiv)
            {
                if (ss.FL_SuchtmittelLagerstandPositiv)
                {
                    ss.Background = SM_BG_WEISS;
                    ss.Order = 1;
                }
                else
                {
                    ss.Background = SM_BG_ROT;
                    ss.Order = 2;
                }
            }
            else
            {
                ss.Background = SM_BG_GRAU;
                ss.Order = 3;
            }
            CheckReset(ss, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant);
        }

        /// <summary>
        /// Strength-item version of the first-entry rules: white with rank 1 or grey with rank 2,
        /// then passed to CheckReset with both switches.
        /// </summary>
        private void SetBackgroundSS_EE(StaerkeStueck ss, bool bSuchtmittellisteFarben, bool bSuchtmittellisteFarbcodesSortierungRelevant)
        {
            if (ss.FL_SuchtmittelAktiv)
            {
                ss.Background = SM_BG_WEISS;
                ss.Order = 1;
            }
            else
            {
                ss.Background = SM_BG_GRAU;
                ss.Order = 2;
            }
            CheckReset(ss, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesSortierungRelevant);
        }
        #endregion
    }
}
