/*
 * Manages the main window's document queues. It moves scans between queues, imports dropped files
 * through a progress dialog, deletes the assigned documents or a whole waiting queue, saves
 * rotations and refreshes what each queue shows. Every refresh goes through DoCheckQueueEx. A
 * background loop calls it every five seconds for queues whose database checksum has changed, and
 * DoCheckQueueExSyncAsync calls it on demand from a worker thread while the UI thread keeps
 * pumping messages. After a successful refresh SelectedTack is set to SelectedTick, which marks
 * the Buchungsstatus as caught up.
 */
using BelveDex;
using DraleRia;
using FensaRex.Dialoge;
using BLL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace FensaRex
{
  public partial class MainCodeBehind
  {
    /// <summary>
    /// Finds the status whose lstDokumente is the sender, compared by reference. It then moves each
    /// scan to queue iToQueue with one database call per item and refreshes only that status. If no
    /// status matches, nothing is moved. If an exception occurs partway, the items already moved
    /// stay moved.
    /// </summary>
    private void pvLB_MoveDocument(object sender, List<ScanDataAttached> lstObjects, int iToQueue)
    {
      using (CursorManager _cm = new CursorManager(_m))
      {
        try
        {
          Buchungsstatus stat = _m._BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.lstDokumente == sender);
          if (stat != null)
          {
            for (int i = 0; i < lstObjects.Count; i++)
            {
              DAL.SPAccess.MoveSingleTemporaryScanToOtherQueue(lstObjects[i].TemporaryReference, iToQueue);
            }
            DoCheckQueueExSyncAsync(stat);
          }
          else
          {
            _cm.ShowDefault();
            TMessageBox.ShowError("Aktuelle Buchungsmaske nicht gefunden!", "AIT2 Suchtmittelnachweis");
          }
        }
        catch (Exception ex)
        {
          _cm.ShowDefault();
          TMessageBox.ShowError(ex, "AIT2 Suchtmittelnachweis");
        }
      }
    }

    /// <summary>
    /// The files are sorted in natural order first, so "scan2" comes before "scan10" and pages are
    /// processed in the expected sequence. If no id for the scan can be obtained, the import stops
    /// before the dialog opens.
    /// </summary>
    private void pvLB_FilesDropped(object o, int iQueue, List<string> newFiles)
    {
      newFiles = newFiles.OrderBy(item => item, new DraleRia.Sorter.NaturalSortComparer<string>(true)).ToList();

      bool bResult = false;

      using (CursorManager _cm = new CursorManager(_m))
      {
        try
        {
          long? lContinueID = DocumentManager.ClientAliveSystem_GetId_ForScan();

          if (lContinueID == null)
          {
            TMessageBox.ShowError("Fehler beim Öffnen einer Transaktion zum Verarbeiten der Dokumente!", "AIT2 Suchtmittelnachweis");
            return;
          }

          // The modal progress dialog processes the files into queue iQueue using the id. It also
          // receives the index of _lstQueueKB within _lstAllQueues.
          StatusDokumentenaufbereitung s = new StatusDokumentenaufbereitung(iQueue, lContinueID.Value, _cm, 0, _lstAllQueues.IndexOf(_lstQueueKB))
          {
            Owner = _m,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
          };
          s.SetFiles(newFiles);
          bResult = s.ShowDialog().Value;

          // Increasing SelectedTick makes it differ from SelectedTack until the refresh below
          // copies it across. CheckQueueRichtig then gets the dialog, its result and the id.
          _m._BuchungsstatusInfo.Selected.SelectedTick++;
          DoCheckQueueExSyncAsync(_m._BuchungsstatusInfo.Selected);

          _m.CheckQueueRichtig(_m._BuchungsstatusInfo.Selected, lContinueID, s, bResult);
        }
        catch (Exception ex)
        {
          _cm.ShowDefault();
          ExceptionManager.ShowWarningWithOK("Fehler bei der Bildverarbeitung!\r\n\r\n" + ex.ToString());
        }
      }
    }

    #region Hilfsfunktionen
    /// <summary>
    /// Opens the printing status window without blocking (Show, not ShowDialog). The window is not
    /// closed here.
    /// </summary>
    private void ShowWirdGedruckt(Window owner)
    {
      StatusWirdGedruckt s = new StatusWirdGedruckt()
      {
        Owner = owner,
        WindowStartupLocation = WindowStartupLocation.CenterOwner
      };
      s.Show();
    }

    /// <summary>
    /// Hides the position-number column in all seven position list views.
    /// </summary>
    internal void Init_PositionsLVs()
    {
      _m.tgvLBPositionsNummer.NewVisibility = Visibility.Collapsed;
      _m.tgvKBPositionsNummer.NewVisibility = Visibility.Collapsed;
      _m.tgvEBPositionsNummer.NewVisibility = Visibility.Collapsed;
      _m.tgvEEPositionsNummer.NewVisibility = Visibility.Collapsed;
      _m.tgvKorrBPositionsNummer.NewVisibility = Visibility.Collapsed;
      _m.tgvKorrB2PositionsNummer.NewVisibility = Visibility.Collapsed;
      _m.tgvKorrBOriginalPositionsNummer.NewVisibility = Visibility.Collapsed;
    }

    #endregion

    /// <summary>
    /// Saves the rotated scan's rotation. Any failure waits 150 ms first. If the message contains
    /// "deadlock" in any letter case, the save is retried with no limit on attempts; any other
    /// exception is rethrown.
    /// </summary>
    private void dv_OnRotateDone(object sender, EventArgs e)
    {
      ScanDataAttached dv = sender as ScanDataAttached;

      while (true)
      {
        try
        {
          DAL.ViewAccess.UpdateRotation(dv.TemporaryReference, dv.Rotation);
          break;
        }
        catch (Exception ex)
        {
          Thread.Sleep(150);
          if (ex.Message.ToLower().Contains("deadlock"))
          {
            continue;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// Deletes every document assigned to the receipt. The checks run in this order: the list is
    /// not empty, the "Buchen" permission is held, the receipt is still editable (not signed), and
    /// the user confirms.
    /// </summary>
    private void DokumenteTrash_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Marks the double click handled so it does not bubble up to parent elements.
      e.Handled = true;

      TListBox c = sender as TListBox;
      if (c != null)
      {
        c.SelectedItem = null;
        PreviewListBox parent = Helper.FindVisualParent<PreviewListBox>(c);
        TObservableCollection<ScanDataAttached> lst = parent.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;

        if (lst.Count == 0)
        {
          TMessageBox.Show("Es sind derzeit keine Dokumente zugeordnet!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Information);
          return;
        }

        if (!PermissionManager.GetPermissionBuchen())
        {
          TMessageBox.ShowError("Sie können ohne die Berechtigung \"Buchen\" keine Dokumente aus dem Beleg löschen!", "AIT2 Suchtmittelnachweis");
          return;
        }

        if (!parent.IsEnabledForEdit)
        {
          TMessageBox.ShowError("Die Dokumente können nicht gelöscht werden, da der Beleg bereits signiert ist!", "AIT2 Suchtmittelnachweis");
          return;
        }

        if (TMessageBox.Show("Möchten Sie wirklich alle bereits zugeordneten Dokumente löschen?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
          //Alle ScanDataAttached aus Drop-Queue löschen
          lock (lst)
          {
            // Entries without a DBDokument are removed from the list. ToList copies them first, so
            // removing items does not change the sequence being enumerated. Entries with a
            // TemporaryReference of 0 are only removed locally. After this loop every remaining
            // entry has a DBDokument, so the following statement only flags those entries as
            // IstGeloescht and leaves them in the list.
            foreach (ScanDataAttached sda in lst.Where(n => n.DBDokument == null).ToList())
            {
              lst.Remove(sda);
              if (sda.TemporaryReference != 0)
              {
                BLL.DocumentManager.ClientAliveSystem_DeleteTemporaryScanWithThread(sda.TemporaryReference);
              }
            }

            //Dokument als gelöscht markieren
            lst.ToList().ForEach(n => n.DBDokument.IstGeloescht = true);
          }

          //MainWindow anpassen
          _m.CheckNoDocument();

          //Dokumente wurden geändert, evtl. neue Sichten anlegen
          _m.SetBenutzerDokument_Changed(true);
        }
      }
    }

    /// <summary>
    /// This handler and the trash double click both route the sender to DeleteQueue. If the sender
    /// is not a TListBox, nothing happens.
    /// </summary>
    private void pvlb_DeleteQueue(object sender, EventArgs e)
    {
      DeleteQueue(sender);
    }

    private void DokumenteQueueTrash_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      DeleteQueue(sender);
    }

    /// <summary>
    /// Deletes the whole waiting queue of the PreviewListBox around the sender. Ordinary entries
    /// are removed at once and logged. Automatically imported e-prescriptions (IsSGeRez) and slips
    /// (IsHerNARAuto) are only counted at first. They are deleted only if a superuser confirms a
    /// second, separate question.
    /// </summary>
    private void DeleteQueue(object oSender)
    {
      using (CursorManager cm = new CursorManager(_m))
      {
        TListBox c = oSender as TListBox;
        if (c != null)
        {
          c.SelectedItem = null;
          PreviewListBox parent = Helper.FindVisualParent<PreviewListBox>(c);
          TObservableCollection<ScanDataAttached> lst = parent.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>;

          if (lst.Count == 0)
          {
            cm.ShowDefault();
            TMessageBox.Show("Es sind derzeit keine Dokumente in der Warteschlange!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
          }

          if (!PermissionManager.GetPermissionBuchen())
          {
            cm.ShowDefault();
            TMessageBox.ShowError("Sie können ohne die Berechtigung \"Buchen\" keine Dokumente aus der Warteschlange löschen!", "AIT2 Suchtmittelnachweis");
            return;
          }

          int iCountSGeRez = 0;
          int iCountHerNARAuto = 0;

          // The default cursor shows while the user answers. The wait cursor comes back only after
          // a Yes.
          cm.ShowDefault();
          if (TMessageBox.Show("Möchten Sie wirklich die gesamte Warteschlange löschen?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
          {
            cm.ShowWait();

            //Alle zu löschenden Objekte sammeln
            List<ScanDataAttached> lstObjects = lst.ToList();

            // Because of the else-if, an entry counted as SGeRez is never counted as HerNARAuto.
            // Example: a queue with 3 ordinary entries, 2 SGeRez and 1 HerNARAuto deletes the 3 at
            // once and ends with counts of 2 and 1.
            foreach (ScanDataAttached ob in lstObjects)
            {
              if (ob.IsSGeRez())
              {
                iCountSGeRez++;
              }
              else if (ob.IsHerNARAuto())
              {
                iCountHerNARAuto++;
              }
              else
              {
                DAL.Logging.WriteMessage("DokDelete", parent.Name + ": Lösche temporäre Dokumente (nicht-SG-eRez) " + ob.TemporaryReference.ToString() + " " + ob.sd_eRezIdOrRezeptNummer);
                DAL.ViewAccess.RemoveTemporaryDocument(ob.TemporaryReference);
              }
            }

            // When both kinds are present, only the e-prescription question is asked. The
            // HerNARAuto entries then stay in the queue whatever the answer.
            if (iCountSGeRez > 0)
            {
              if (PermissionManager.GetPermissionBridalinSuperuser() && TMessageBox.Show("Möchten Sie als Bridalin-Superuser auch alle automatisch importierten e-SG-Rezepte löschen?\r\n\r\nACHTUNG: Diese e-Rezepte sind dann zur Verbuchung im SMNW verloren. Bitte nutzen Sie diese Funktion nur zum Stichtag vor einer Datenübernahme/Systemumstellung!", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
              {
                foreach (ScanDataAttached ob in lstObjects)
                {
                  if (ob.IsSGeRez())
                  {
                    DAL.Logging.WriteMessage("DokDelete", parent.Name + ": Lösche temporäre Dokumente (SG-eRez) " + ob.TemporaryReference.ToString() + " " + ob.sd_eRezIdOrRezeptNummer);
                    DAL.ViewAccess.RemoveTemporaryDocument(ob.TemporaryReference);
                  }
                }
              }
            }
            else if (iCountHerNARAuto > 0 && PermissionManager.GetPermissionBridalinSuperuser() && TMessageBox.Show("Möchten Sie als Bridalin-Superuser auch alle automatisch importierten SG-Scheine löschen?\r\n\r\nACHTUNG: Diese SG-Scheine sind dann zur Verbuchung im SMNW verloren. Bitte nutzen Sie diese Funktion nur zum Stichtag vor einer Datenübernahme/Systemumstellung!", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
              foreach (ScanDataAttached ob in lstObjects)
              {
                if (ob.IsHerNARAuto())
                {
                  DAL.Logging.WriteMessage("DokDelete", parent.Name + ": Lösche temporäre Dokumente (SG-Scheine) " + ob.TemporaryReference.ToString() + " " + ob.sd_eRezIdOrRezeptNummer);
                  DAL.ViewAccess.RemoveTemporaryDocument(ob.TemporaryReference);
                }
              }
            }

            // Non-superusers only get a hint. Like the prompt above, it mentions just
            // e-prescriptions when both kinds remain.
            if (!PermissionManager.GetPermissionBridalinSuperuser())
            {
              if (iCountSGeRez > 0)
              {
                TMessageBox.Show("Die Queue enthält automatisch importierte e-SG-Rezepte. Diese können nur einzeln gelöscht werden.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Exclamation);
              }
              else if (iCountHerNARAuto > 0)
              {
                TMessageBox.Show("Die Queue enthält automatisch importierte SG-Scheine. Diese können nur einzeln gelöscht werden.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Exclamation);
              }
            }

            // Passing null refreshes every queue, not only the one that was emptied.
            DoCheckQueueExSyncAsync(null);
            _m.CheckNoDocument();
          }
        }
      }
    }

    /// <summary>
    /// Runs on a background thread until shutdown is requested. Each round reads one checksum for
    /// the whole document queue table; "NULL" means the table is missing, so the round is skipped.
    /// _lstDocumentCS is padded with null slots so each queue has one, and a null slot differs from
    /// any non-null checksum, so the first round checks every queue. Index i addresses both
    /// _lstAllQueues and lstBuchungsstatus, so the status list needs at least as many entries as
    /// there are queues.
    /// </summary>
    private void DoCheckQueue_Loop()
    {
      while (!TThreadManager.Current.ShouldShutdown)
      {
        Thread.Sleep(5000);

        string szCS = DAL.ViewAccess.GetDocumentQueueCS();
        if (szCS == "NULL")
        {
          continue; //Tabelle nicht vorhanden
        }

        while (_lstDocumentCS.Count < _lstAllQueues.Count)
        {
          _lstDocumentCS.Add(null);
        }

        for (int i = 0; i < _lstAllQueues.Count; i++)
        {
          Buchungsstatus currState = _m._BuchungsstatusInfo.lstBuchungsstatus[i];

          if (szCS != _lstDocumentCS[i])
          {
            // The cached checksum is updated only when DoCheckQueueEx returns true, so a failed
            // check is repeated in the next round.
            if (DoCheckQueueEx(currState, false, i))
            {
              currState.SelectedTack = currState.SelectedTick;
              _lstDocumentCS[i] = szCS;
            }
          }
          else
          {
            // The checksum is unchanged, so nothing is reloaded and the status is simply marked
            // caught up.
            currState.SelectedTack = currState.SelectedTick;
          }
        }
      }
    }

    /// <summary>
    /// Starts the check on a new thread and waits until that thread ends. With a status, only its
    /// queue is checked, at that status's index in lstBuchungsstatus. With null, every queue is
    /// checked in turn, and the returned value is the result for the last queue.
    /// </summary>
    public bool DoCheckQueueExSyncAsync(Buchungsstatus currState, bool bAddOne = false)
    {
      bool bResult = false;

      _m.Cursor = Cursors.Wait;

      Thread t = new Thread(new ThreadStart(() =>
      {
        if (currState != null)
        {
          bResult = DoCheckQueueEx(currState, bAddOne, _m._BuchungsstatusInfo.lstBuchungsstatus.IndexOf(currState));
          currState.SelectedTack = currState.SelectedTick;
          return;
        }

        //Sollte als Fallback dienen, wenn kein Status übergeben wurde
        for (int i = 0; i < _lstAllQueues.Count; i++)
        {
          Buchungsstatus currState2 = _m._BuchungsstatusInfo.lstBuchungsstatus[i];

          bResult = DoCheckQueueEx(currState2, bAddOne, i);
          currState2.SelectedTack = currState2.SelectedTick;
        }

      }));
      t.Start();
      // DoEvents keeps processing window messages while the wait lasts. This keeps the window
      // responsive, but user input can also run other handlers before this method returns.
      while (t.IsAlive)
      {
        System.Windows.Forms.Application.DoEvents();
      }

      // Runs only after the worker has finished, so the no-document check sees the refreshed
      // queues.
      _m.CheckNoDocument(true);
      _m.Cursor = Cursors.Arrow;

      return bResult;
    }
  }
}
