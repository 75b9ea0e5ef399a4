/*
 * Sets the default supplier, the stock display choice and remark tab stops for the booking tabs of
 * the Main window, and handles scanning, file import and the ordering of positions. A scan or a
 * file import gets a scan id from DocumentManager and runs the StatusDokumentenaufbereitung
 * dialog. It then ends in CheckQueueRichtig, which may move the scans to another queue, activates
 * them, releases the id and starts the queue check through mcb; cancelled or rejected scans are
 * cleared and the id is released instead. AddOneDocument moves documents from a Buchungsstatus's
 * queue list into its assigned list and shows them through ShowScanData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using DraleRia.Sorter;
using FensaRex.Dialoge;
using BLL;
using DAL;
using Ribbon;

namespace FensaRex
{
  public partial class Main
  {
    #region Lieferant(Entsorgungsnachweis)        in Base

    #region Control initialisation

    #endregion




    /// <summary>
    /// Picks one of three cases from Fixwerte.Parameter.LieferantNr and the current year. If the
    /// year is open and the value casts to LieferantAuswahl.Vorbeleg, _VorbelegLieferant becomes
    /// the default. If the year is open and the value is another nonzero number, it is used as a
    /// concrete LieferantNr. Otherwise the default is cleared. Each case runs synchronously on the
    /// dispatcher at Background priority.
    /// </summary>
    internal void SetStandardLieferant()
    {
      // Without parameters there is nothing to derive a default from, so the control is left
      // untouched.
      if (Fixwerte.Parameter == null)
        return;

      // The same number is read both as an enum selector and, in the second branch, as a supplier
      // key, so the Vorbeleg check must come first.
      LieferantAuswahl iLieferantAuswahl = (LieferantAuswahl)Fixwerte.Parameter.LieferantNr;

      if (UIBindingHelper.Current.Jahr != null && false == UIBindingHelper.Current.Jahr.Abgeschlossen && LieferantAuswahl.Vorbeleg == iLieferantAuswahl)
      {
        Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
        {
          // Every default change is bracketed by BeginDefaultValueChange and
          // EndDefaultValueChange; each of the three branches keeps this pairing.
          acbLBLieferant.BeginDefaultValueChange();

          if (null == _VorbelegLieferant)
          {
            acbLBLieferant.DefaultValue = null;
          }
          else
          {
            // Finds the list item whose Lieferant has the same LieferantNr as _VorbelegLieferant;
            // if none matches, FirstOrDefault yields null and the default is cleared.
            acbLBLieferant.DefaultValue = acbLBLieferant.ItemsSource.OfType<PflegeListBoxItem>().FirstOrDefault(n => (n.Content as Lieferant).LieferantNr == _VorbelegLieferant.LieferantNr);
          }
          // In this branch the current value is reset to the new default even while a document is
          // being created, unlike the last branch.
          acbLBLieferant.ResetValue_ToDefaultValue();
          acbLBLieferant.EndDefaultValueChange();
        }));
        return;
      }
      else if (UIBindingHelper.Current.Jahr != null && false == UIBindingHelper.Current.Jahr.Abgeschlossen && Fixwerte.Parameter.LieferantNr != 0)
      {
        Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
        {
          // The list is filled first when it has no items yet, so the key lookup below has
          // something to search.
          if (null == acbLBLieferant.ItemsSource)
          {
            InitializeBuchen(BelegArt.LieferantenBeleg);
          }

          // Keeps the supplier selected before the change, so that a changed parameter moves only
          // the default and not a selection the user already made.
          var oldDefaultLieferant = BelveDex.ControlHelper.GetObject<Lieferant>(acbLBLieferant.SelectedItem);
          acbLBLieferant.BeginDefaultValueChange();
          // Selecting by key and then copying SelectedItem into DefaultValue is how the matching
          // list item becomes the default.
          acbLBLieferant.SetSelectedItemContentByKey<Lieferant, int>(n => n.LieferantNr, Fixwerte.Parameter.LieferantNr);

          acbLBLieferant.DefaultValue = acbLBLieferant.SelectedItem;

          //wenn Parameter LieferaantNr aendere wird, muesste alter selektierter Wert wieder auf new DefaultLieferant gesetzt werden
          if (null != oldDefaultLieferant)
          {
            acbLBLieferant.SetSelectedItem(oldDefaultLieferant);
          }

          acbLBLieferant.EndDefaultValueChange();
        }));
        return;
      }
      else
      {
        Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
        {
          acbLBLieferant.BeginDefaultValueChange();
          acbLBLieferant.DefaultValue = null;
          // With no default, the value is reset only outside the creating state, so a supplier
          // chosen for a new document survives.
          if (false == this._BuchungsstatusLB.StateIsCreating)
          {
            acbLBLieferant.ResetValue_ToDefaultValue();
          }
          acbLBLieferant.EndDefaultValueChange();
        }));
      }
    }
    #endregion

    #region Buchungstab                              (erbt von Base)


    #region Lagerstandsanzeige

    /// <summary>
    /// LagerstandsAnzeigeAuswahl 0 selects the booking-date radio button; any other value selects
    /// the today button.
    /// </summary>
    internal void SetLagerstandsanzeige()
    {
      if (Fixwerte.Parameter.LagerstandsAnzeigeAuswahl == 0)
      {
        var result = ((bool?)radLBLagerstandBuchungsdatum.IsChecked);
        // Negating a bool? keeps null, so the button is checked only when IsChecked is explicitly
        // false; null and true leave it unchanged.
        bool? testof = !result;
        if (true == testof)
        {
          radLBLagerstandBuchungsdatum.IsChecked = true;
        }
      }
      else
      {
        var result = radLBLagerstandHeute.IsChecked;
        bool? testof = !result;
        if (true == testof)
        {
          radLBLagerstandHeute.IsChecked = true;
        }
      }
    }
    #endregion

    #endregion Buchungstab
    
    
    #region Lieferantenbeleg Tab

    #region Control initialisation


    #endregion

    #endregion Lieferantenbeleg Tab

    #region Kundenbeleg Tab

    #region Control initialisation

    #endregion

    #endregion Kundenbeleg Tab

    #region Belegpositionen

    /// <summary>
    /// Decides whether the remark box takes part in tab navigation. Editing and viewing always
    /// enable it; for a new document, BemerkungAktiv 1 enables it for supplier documents, 2 for
    /// customer documents and 3 for both. For example, BemerkungAktiv 2 while creating a
    /// LieferantenBeleg gives false, and for a KundenBeleg it gives true.
    /// </summary>
    private void SetBemerkungAktiv(Buchungsstatus currState)
    {
      if (Fixwerte.Parameter != null)
      {
        switch (currState.BelegArt)
        {
          case BelegArt.LieferantenBeleg:
            SetBemerkungAktiv(currState, (currState.StateIsEditing || currState.StateIsViewing || Fixwerte.Parameter.BemerkungAktiv == 1 || Fixwerte.Parameter.BemerkungAktiv == 3));
            break;
          case BelegArt.KundenBeleg:
            SetBemerkungAktiv(currState, (currState.StateIsEditing || currState.StateIsViewing || Fixwerte.Parameter.BemerkungAktiv == 2 || Fixwerte.Parameter.BemerkungAktiv == 3));
            break;
          case BelegArt.KorrekturBeleg:
            // Correction documents always get the remark in the tab order, whatever the parameter
            // says.
            SetBemerkungAktiv(currState, true);
            break;
          default:
            SetBemerkungAktiv(currState, (currState.StateIsEditing || currState.StateIsViewing));
            break;
        }
      }
    }

    private void SetBemerkungAktiv(Buchungsstatus currState, bool aktiv)
    {
      // Only tab stop behaviour changes; a Buchungsstatus without a remark box is skipped.
      if (null != currState.txtBelegBemerkung)
      {
        currState.txtBelegBemerkung.IsTabStop = aktiv;
      }

    }

    #endregion Belegpositionen

  #region Dokumente

  /// <summary>
  /// ScanData alles was Queue angeht
  /// </summary>
  private bool DoBelegScanUI(int iQueue, Int32 iDark = 0)
    {

      // Scans always belong to the selected Buchungsstatus; with none selected nothing is started.
      Buchungsstatus currState = _BuchungsstatusInfo.Selected;

      if (currState == null)
        return false;

      // Scanner settings are requeried before and after the dialog, so that a scanner chosen
      // inside the dialog is picked up.
      ConfigStore.RequeryString("DefaultScanner");
      ConfigStore.RequeryString("DefaultScannerName");

      // The scan id groups all pages of this run; each exit below either activates or clears the
      // documents under it and then releases it.
      var AliveId = DocumentManager.ClientAliveSystem_GetId_ForScan();
      if (AliveId == null)
      {
        TMessageBox.ShowError("Fehler beim Öffnen einer Transaktion zum Scannen!", "JALVORA Suchtmittelnachweis");
        return false;
      }

      // Create cursor            
      Dialoge.StatusDokumentenaufbereitung sd;
      bool bResult = false;
      using (CursorManager cm = new CursorManager(this, true))
      {
        // Passes the target queue, the scan id, the cursor manager, iDark and the index of the
        // customer-document queue within all queues.
        sd = new Dialoge.StatusDokumentenaufbereitung(iQueue, AliveId.Value, cm, iDark, mcb._lstAllQueues.IndexOf(mcb._lstQueueKB));
        sd.Owner = this;
        sd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        sd.SetScan();
        sd.ShowDialog();
        bResult = sd.DokumentResult;
        ConfigStore.RequeryString("DefaultScanner");
        ConfigStore.RequeryString("DefaultScannerName");

        // Only a scan that was not cancelled and produced at least one page goes on to the
        // page-count confirmation.
        if (sd.Cancel == false && sd.DocumentCount >= 1)
        {
          var anzahlInfo = new Dialoge.ScananzahlInfo
          {
            Title = "JALVORA Suchtmittelnachweis",
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
          };
          anzahlInfo.SetPages(sd.DocumentCount);
          var result = anzahlInfo.ShowDialog();

          // If the user rejects the page count, the scanned documents are discarded and the id is
          // released, so nothing reaches a queue.
          if (result == false)
          {
            DocumentManager.ClearDokumentsWithClientAliveSystemId(AliveId.Value);
            DocumentManager.ClientAliveSystem_DieForScan(AliveId.Value);
           return false;
          }
          // Reached only with Cancel false and DocumentCount at least 1, so CheckQueueRichtig
          // always takes its activating branch here.
          return CheckQueueRichtig(currState, AliveId, sd, bResult);
        }
        else
        {
          DocumentManager.ClearDokumentsWithClientAliveSystemId(AliveId.Value);
          DocumentManager.ClientAliveSystem_DieForScan(AliveId.Value);
        }
      }
      return false;
    }

    /// <summary>
    /// Finishes a scan or import. A successful run may first offer to move the scans to the
    /// supplier or customer queue when a barcode of that document type was found. It then activates
    /// the documents, releases the scan id and starts the asynchronous queue check, returning true.
    /// A cancelled run clears the documents and releases the id. Any other outcome returns false
    /// without touching them.
    /// </summary>
    internal bool CheckQueueRichtig(Buchungsstatus currState, long? AliveId, Dialoge.StatusDokumentenaufbereitung ds, bool bResult)
    {
      if (ds.Cancel == false && ds.DocumentCount >= 1)
      {

        //2014-12-21 temporaerer Workaround
        if (currState.BelegArt != BelegArt.ErsterfassungsBeleg && currState.BelegArt != BelegArt.KorrekturBeleg)
        {
          var bLB = DocumentManager.CheckLBBarcodeFound(AliveId.Value);
          var bKB = DocumentManager.CheckKBBarcodeFound(AliveId.Value);
          // IndexOf gives -1 when the list is not among all queues, and the move is then not
          // offered.
          var iQueueLB = mcb._lstAllQueues.IndexOf(mcb._lstQueueLB);
          var iQueueKB = mcb._lstAllQueues.IndexOf(mcb._lstQueueKB);

          // Supplier barcodes are checked first; the customer check runs only when the supplier
          // branch does not apply, so at most one move is offered.
          if (bLB == true && currState.BelegArt != BelegArt.LieferantenBeleg && iQueueLB != -1)
          {
            // es liegt ein LB vor

            MessageBoxResult result = TMessageBox.ShowCustomButtons("Achtung! Sie befinden sich im Scandialog für " + Beleg.GetBelegName(currState.BelegArt, false) + ", jedoch wurde auf mindestens einer Scanseite ein" +
                    " Barcode eines Lieferantenbelegs erkannt. Möchten Sie alle soeben gescannten Dokumente in die Warteschlange für Lieferantenbelege verschieben oder die Dokumente in der aktuellen Warteschlange belassen?", "JALVORA Suchtmittelnachweis",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, "_Verschieben", "_Dokumente belassen");
            if (result == MessageBoxResult.Yes)
            {
              // After the move, the booking tab and the matching document tab and ribbon button
              // are selected, so the user lands where the scans now are.
              DocumentManager.MoveTemporaryScansToOtherQueue(AliveId.Value, iQueueLB);
              tiBuchen.IsSelected = true;
              tiLieferantenBeleg.IsSelected = true;
              rrbLieferantenBeleg.IsChecked = true;
            }
          }
          else if (bKB == true && currState.BelegArt != BelegArt.KundenBeleg && iQueueKB != -1)
          {
            // es liegt ein KB vor
            if (MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Achtung! Sie befinden sich im Scandialog für " + Beleg.GetBelegName(currState.BelegArt, false) + ", jedoch wurde auf mindestens einer Scanseite ein" +
                                   " Barcode eines Kundenbelegs erkannt.  Möchten Sie alle soeben gescannten Dokumente in die Warteschlange für Kundenbelege verschieben oder die Dokumente in der aktuellen Warteschlange belassen?", "JALVORA Suchtmittelnachweis",
               MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, "_Verschieben", "_Dokumente belassen"))
            {
              DocumentManager.MoveTemporaryScansToOtherQueue(AliveId.Value, iQueueKB);
              tiBuchen.IsSelected = true;
              tiKundenBeleg.IsSelected = true;
              rrbKundenBeleg.IsChecked = true;
            }
          }
        }

        DocumentManager.ActivateDokumentsWithClientAliveSystemId(AliveId.Value);
        DocumentManager.ClientAliveSystem_DieForScan(AliveId.Value);
        // Reads _BuchungsstatusInfo.Selected again rather than using currState, so the selection
        // after any tab switch above is used.
        mcb.DoCheckQueueExSyncAsync(_BuchungsstatusInfo.Selected, bResult);
        return true;

      }
      else if (ds.Cancel == true)
      {
        DocumentManager.ClearDokumentsWithClientAliveSystemId(AliveId.Value);
        DocumentManager.ClientAliveSystem_DieForScan(AliveId.Value);
      }
      return false;
    }


    /// <summary>
    /// Takes the next document from the queue list into the assigned list, but only when the queue
    /// has items and nothing is assigned yet. Entsorgungs documents and the year-end closing take
    /// the whole queue, and the first entry is selected. Other types take only the first entry. The
    /// entry taken is shown in the viewer.
    /// </summary>
    public void AddOneDocument(Buchungsstatus currState)
    {
      // Both lists and the viewer must exist and the list must allow editing; otherwise the call
      // does nothing.
      if (null == currState.lstDokumente || null == currState.docBelegViewer)
      {
        return;
      }
      if (!(currState.lstDokumente.IsEnabledForEdit))
      {
        return;
      }


      var docs = currState.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
      var docsQueue = currState.lstDokumente.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>;

      if (null == docs || null == docsQueue)
      {
        return;
      }

      if (docsQueue.Count > 0 && docs.Count == 0)
      {
        ScanDataAttached sdToMove = null;

        if (currState.BelegArt == BelegArt.EntsorgungsBeleg || currState.BelegArt == BelegArt.Jahresabschluss)
        {
          // alle Dokumente von Queue abziehen
          List<ScanDataAttached> lstScanDataToMove = new List<ScanDataAttached>();
          // The queue is copied and emptied under a lock on the collection; the copied items are
          // added to the assigned list outside it.
          lock (docsQueue) // hoffentlich selten genug, so daß es Performancetechnisch kein Einbruch kommt
          {
            lstScanDataToMove.AddRange(docsQueue);
            docsQueue.Clear();
          }

          for (int i = 0; i < lstScanDataToMove.Count; i++)
          {
            docs.Add(lstScanDataToMove[i]);
            // A TemporaryReference of 0 marks a document without a temporary scan, so only nonzero
            // references are marked.
            if (lstScanDataToMove[i].TemporaryReference != 0)
              DocumentManager.ClientAliveSystem_MarkTemporaryScanWithThread(lstScanDataToMove[i].TemporaryReference);
          }
          sdToMove = lstScanDataToMove.FirstOrDefault();
          currState.lstDokumente.Dokumente.SelectedItem = sdToMove;
        }
        else
        {
          lock (docsQueue) // hoffentlich selten genug, so daß es Performancetechnisch kein Einbruch kommt
          {
            sdToMove = docsQueue.First();
            docsQueue.Remove(sdToMove);
            if (sdToMove.TemporaryReference != 0)
              DocumentManager.ClientAliveSystem_MarkTemporaryScanWithThread(sdToMove.TemporaryReference);
          }
          currState.lstDokumente.Dokumente.SelectedItem = sdToMove;
          docs.Add(sdToMove);
        }
        // sdToMove may be null only when the copied list was empty, and ShowScanData then clears
        // the viewer.
        ShowScanData(sdToMove);
      }


    }

    /// <summary>
    /// Shows a document in the viewer of the selected Buchungsstatus, passing on whether it is
    /// resizable, whether its stored record is deleted and whether the state is viewing. A null
    /// document empties the viewer instead.
    /// </summary>
    private void ShowScanData(ScanDataAttached sd)
    {
      if ((null != sd) && null != _BuchungsstatusInfo.Selected)
      {
        _BuchungsstatusInfo.Selected.docBelegViewer.CurrentDocument = sd;
        _BuchungsstatusInfo.Selected.docBelegViewer.SetDocument(sd, DocumentManager.IsResizeType(sd.Typ));
        _BuchungsstatusInfo.Selected.docBelegViewer.SetSource("zum Beleg zugeordnet", false, sd.DBDokument != null && sd.DBDokument.IstGeloescht, _BuchungsstatusInfo.Selected.StateIsViewing);
      }
      else
      {
        _BuchungsstatusInfo.Selected.docBelegViewer.CurrentDocument = null;
        _BuchungsstatusInfo.Selected.docBelegViewer.SetDocument((byte[])null, (byte[])null, true);
        _BuchungsstatusInfo.Selected.docBelegViewer.SetSource("zum Beleg zugeordnet", false, false, false);
      }
    }

    /// <summary>
    /// Creates the queue collection on first use, so callers get either null (nothing selected) or
    /// a collection they can fill.
    /// </summary>
    private TObservableCollection<ScanDataAttached> InitDocumentQueue()
    {
      if (_BuchungsstatusInfo.Selected != null)
      {
        if (null == _BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource)
          _BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource = new TObservableCollection<ScanDataAttached>();
      }

      if (_BuchungsstatusInfo.Selected == null)
        return null;

      return _BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>;
    }

    /// <summary>
    /// Creates the assigned-documents collection on first use, in the same way as
    /// InitDocumentQueue.
    /// </summary>
    private TObservableCollection<ScanDataAttached> InitBelegQueue()
    {
      if (_BuchungsstatusInfo.Selected != null && null == _BuchungsstatusInfo.Selected.lstDokumente.Dokumente.ItemsSource)
        _BuchungsstatusInfo.Selected.lstDokumente.Dokumente.ItemsSource = new TObservableCollection<ScanDataAttached>();

      if (_BuchungsstatusInfo.Selected == null)
        return null;

      return _BuchungsstatusInfo.Selected.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
    }

    /// <summary>
    /// All three import buttons do the same thing: they import into the queue that belongs to the
    /// selected Buchungsstatus.
    /// </summary>
    private void rbDokumentAusDatei_Click(object sender, RoutedEventArgs e)
    {
      LadeDokumentAusDatei(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>));
    }

    private void rbAbschlussDokumentAusDatei_Click(object sender, RoutedEventArgs e)
    {
      LadeDokumentAusDatei(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>));
    }

    private void rbSonderbuchungenDokumentAusDatei_Click(object sender, RoutedEventArgs e)
    {
      LadeDokumentAusDatei(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as TObservableCollection<ScanDataAttached>));
    }


    /// <summary>
    /// Lets the user pick one or more existing files, starting in the import directory if one is
    /// set. The files go through the same preparation dialog and CheckQueueRichtig as a scan. It
    /// returns false when nothing is selected, no scan id can be obtained or processing throws.
    /// </summary>
    private bool LadeDokumentAusDatei(int iQueue)
    {
      Buchungsstatus currState = _BuchungsstatusInfo.Selected;

      if (currState == null)
        return false;

      var bResult = false;

      var docs = InitDocumentQueue();

      var ofd = new System.Windows.Forms.OpenFileDialog();

      if (!string.IsNullOrEmpty(Fixwerte.Parameter.ImportVerzeichnis))
      {
        ofd.InitialDirectory = Fixwerte.Parameter.ImportVerzeichnis;
      }

      ofd.Multiselect = true;
      ofd.CheckFileExists = true;
      ofd.CheckPathExists = true;

      if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        using (CursorManager cm = new CursorManager(this, true))
        {
          try
          {
            var AliveId = DocumentManager.ClientAliveSystem_GetId_ForScan();
            if (AliveId == null)
            {
              TMessageBox.ShowError("Fehler beim Öffnen einer Transaktion zum Scannen!", "JALVORA Suchtmittelnachweis");
              return false;
            }


            var sfd = new FensaRex.Dialoge.StatusDokumentenaufbereitung(iQueue, AliveId.Value, cm, 0, mcb._lstAllQueues.IndexOf(mcb._lstQueueKB));
            sfd.Owner = this;
            sfd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // File names are ordered with the NaturalSortComparer from DraleRia.Sorter before they
            // are passed on, so processing does not depend on the order in the selection.
            sfd.SetFiles(ofd.FileNames.ToList().OrderBy(n => n, new DraleRia.Sorter.NaturalSortComparer<string>(true)).ToList());
            sfd.ShowDialog();

            bResult = sfd.DokumentResult;

            return CheckQueueRichtig(currState, AliveId, sfd, bResult);

          }
          catch (Exception ex)
          {
            // The cursor is restored before the warning so the message is not shown under a wait
            // cursor.
            cm.ShowDefault();
            ExceptionManager.ShowWarningWithOK("Fehler bei der Bildverarbeitung!\r\n\r\n" + ex.ToString());
          }
        }
      }
      return bResult;
    }
    #endregion Dokumente

    #region Controlsteuerung

    #region Belegpositionen
    private void cmdPositionUp_Click(object sender, RoutedEventArgs e)
    {
      // The buttons are shared by several Buchungsstatus entries, each with two up buttons, so the
      // owner is found by matching the sender.
      var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdPositionUp == sender || n.cmdPositionUp2 == sender);

      if (MovePosition(Direction.Up, currState))
      {
        RefreshLagerstand(currState, false);
      }
    }

    private void cmdPositionDown_Click(object sender, RoutedEventArgs e)
    {
      var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdPositionDown == sender || n.cmdPositionDown2 == sender);

      if (MovePosition(Direction.Down, currState))
      {
        RefreshLagerstand(currState, false);
      }
    }

    private void cmdPositionDel_Click(object sender, RoutedEventArgs e)
    {
      var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdPositionDel == sender || n.cmdPositionDel2 == sender);

      DelPosition(currState);
    }

    /// <summary>
    /// Removes the selected position from the positions list ordered by PositionsNummer and from
    /// BelegPositionen, and lowers each later PositionsNummer by one. For example, with positions 1
    /// to 4 and position 2 deleted, 3 and 4 become 2 and 3. It then selects the entry now at that
    /// index, or the last one, and refreshes the stock.
    /// </summary>
    private void DelPosition(Buchungsstatus currState)
    {
      int iIndex;
      List<PositionsEintrag> posen = GetPositionen(currState);

      iIndex = posen.IndexOf(currState.lvBelegPositionen.SelectedItem as PositionsEintrag);

      if (-1 != iIndex)
      {
        currState.BelegPositionen.Remove(posen[iIndex]);
        posen.Remove(posen[iIndex]);

        // If the deleted position is the one open in the editor, the editor is cleared so it does
        // not keep editing a removed entry.
        if (null != currState.CurrentlyEditedPositionsEintrag
            && currState.CurrentlyEditedPositionsEintrag == (currState.lvBelegPositionen.SelectedItem as PositionsEintrag))
        {
          ClearPosition(currState);
        }

        for (int j = iIndex; j < posen.Count; j++)
        {
          posen[j].Position.PositionsNummer -= 1;
        }

        currState.lvBelegPositionen.Items.Refresh();

        if (iIndex < currState.lvBelegPositionen.Items.Count - 1)
        {
          currState.lvBelegPositionen.SetSelectedItem_ex(currState.lvBelegPositionen.Items[iIndex]);
        }
        else if (currState.lvBelegPositionen.Items.Count > 0)
        {
          currState.lvBelegPositionen.SetSelectedItem_ex(currState.lvBelegPositionen.Items[currState.lvBelegPositionen.Items.Count - 1]);
        }

        if (currState.BelegPositionen.Any())
        {
          currState.lvBelegPositionen.ScrollIntoView(currState.lvBelegPositionen.SelectedItem);
        }

        RefreshLagerstand(currState, true);
      }
    }

    /// <summary>
    /// Swaps PositionsNummer with the neighbouring entry and returns true only if a move happened.
    /// For example, moving up the entry at index 2 (number 3) gives it 2, gives the one above 3 and
    /// selects index 1. The first entry cannot move up and the last cannot move down.
    /// </summary>
    private bool MovePosition(Direction direction, Buchungsstatus currState)
    {
      if (!(currState.lvBelegPositionen.SelectedItem is PositionsEintrag))
      {
        return false;
      }

      List<PositionsEintrag> lstEintraege = GetPositionen(currState);

      int iIndex;
      int iScrollIntoView;
      // Fewer than two positions leave nothing to swap.
      if (lstEintraege.Count < 2 || !(currState.lvBelegPositionen.SelectedItem is PositionsEintrag))
      {
        return false;
      }

      iScrollIntoView = iIndex = lstEintraege.IndexOf(currState.lvBelegPositionen.SelectedItem as PositionsEintrag);

      if ((iIndex > 0 && direction == Direction.Up) || (iIndex < lstEintraege.Count - 1 && direction == Direction.Down))
      {
        if (direction == Direction.Up)
        {
          lstEintraege[iIndex].Position.PositionsNummer -= 1;
          lstEintraege[iIndex - 1].Position.PositionsNummer += 1;
          iScrollIntoView-=1;
        }
        else
        {
          lstEintraege[iIndex].Position.PositionsNummer += 1;
          lstEintraege[iIndex + 1].Position.PositionsNummer -= 1;
          iScrollIntoView+=1;
        }
        currState.lvBelegPositionen.Items.Refresh();
        if (currState.BelegPositionen.Any()) 
        {
          currState.lvBelegPositionen.SelectedIndex = iScrollIntoView;
          currState.lvBelegPositionen.ScrollIntoView(currState.lvBelegPositionen.SelectedItem);
        }
        return true;
      }
      return false;
    }

    private List<PositionsEintrag> GetPositionen(Buchungsstatus currState)
    {
      // The ordering comes only from PositionsNummer, not from the item order in the view, so the
      // index arithmetic above depends on consecutive numbers.
      return new TList<PositionsEintrag>(currState.lvBelegPositionen.Items.OfType<PositionsEintrag>().OrderBy(n => n.Position.PositionsNummer).ToList());
    }


    #endregion Belegpositionen
    #region Standardwerte

    /// <summary>
    /// Clears the four flags, one for each document type.
    /// </summary>
    internal void ResetStandardDatum()
    {
      bStdKundenBelegSet = false;
      bStdLieferantenBelegSet = false;
      bStdErstErfassungsBelegSet = false;
      bStdEntsorgungsBelegSet = false;
    }


    #endregion Standardwerte

    #endregion Controlsteuerung

    #region Direction
    /// <summary>
    /// Direction chooses whether MovePosition swaps with the entry before or after the selected
    /// one.
    /// </summary>
    private enum Direction
    {
      Up = 0,
      Down = 1
    }
    #endregion Direction

  }
}
