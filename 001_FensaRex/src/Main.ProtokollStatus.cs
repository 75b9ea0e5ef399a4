/*
 * Code-behind for the main ribbon window that covers several areas. It loads and reselects the
 * protocol list, and it shows list-generation progress in the status bars, both on the UI thread.
 * It also auto-fills a tablet count from a package quantity, reads barcodes from a scanned
 * document image, and handles the zoom combo box, Ctrl+wheel zoom and the glass frame layout that
 * depends on the zoom. It starts the legacy data import too: a 64-bit process hands off to a
 * 32-bit copy of the program, and a 32-bit process runs the import on a worker thread behind a
 * modal status dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BelveDex;
using BLL;
using BLL.Events;
using DAL;
using Ribbon;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Windows.Input;
using Ribbon.Ribbon;
using System.Threading;
using DraleRia;
using System.Diagnostics;
using ScanDAL.Ipc;
using System.Printing;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Forms;
using FensaRex.Dialoge;
using System.Drawing;
using System.Drawing.Printing;

namespace FensaRex
{
  /// <summary>
  /// Interaction logic for Main.xaml
  /// </summary>
  public partial class Main:RibbonWindow
  {
    #region RadioButton: Protokoll

    /// <summary>
    /// Checking the radio button selects its tab and loads its data through the shared
    /// tab-selection routine.
    /// </summary>
    private void rrbProtokoll_Checked(object sender, RoutedEventArgs e)
    {
      SelectTabAndLoadData(rrbProtokoll);
    }

    /// <summary>
    /// A click reloads without forcing, so an unchanged list is only reselected, not rebuilt.
    /// </summary>
    private void rrbProtokoll_Click(object sender, RoutedEventArgs e)
    {
      LoadProtokollListe(false);
    }

    private void LoadProtokollListe()
    {
      LoadProtokollListe(false);
    }

    /// <summary>
    /// Rebuilds the protocol list view unless the value from ViewAccess.GetProtokollCS equals the
    /// one cached in _ProtokollCS from the last load; bForce skips that check and drops the
    /// previous selection. The window of rows comes from the text boxes: entries are sorted newest
    /// first, then Skip(ab-1).Take(anzahl), so ab=51 and anzahl=100 show entries 51 to 150.
    /// </summary>
    private void LoadProtokollListe(bool bForce)
    {
      tiProtokoll.IsSelected = true;
      var ProtokollCS = ViewAccess.GetProtokollCS();

      // With nothing changed, the existing items stay bound and only the first-item selection is
      // retried.
      if (ProtokollCS == _ProtokollCS && !bForce)
      {
        mcb._fmProtokoll2.TrySelectFirstWithDelay(Dispatcher);
        return;
      }

      var protokolle = BLL.DT.ASEntities.Protokoll.OrderByDescending(p => p.Zeitpunkt);

      int ab = 1;
      int anzahl = 1500;
      // int.TryParse sets the out value to 0 when parsing fails, so the initial 1 and 1500 are
      // lost; the clamps below restore them. Input "abc" becomes ab=1, and "0" or "-5" for the
      // count becomes 1500.
      int.TryParse(txtProtokollAb.Text.Trim(), out ab);
      int.TryParse(txtProtokollAnzahl.Text.Trim(), out anzahl);
      if (ab < 1)
        ab = 1;
      if (anzahl < 1)
        anzahl = 1500;
      // The corrected values are written back so the boxes show what was actually used.
      txtProtokollAb.Text = ab.ToString();
      txtProtokollAnzahl.Text = anzahl.ToString();

      var lstProtokoll = new TList<Protokoll>(protokolle.Skip(ab - 1).Take(anzahl).ToList());
      // TypUI is filled on the loaded page only, turning each Typ into its display text.
      for (int i = 0; i < lstProtokoll.Count; i++)
        lstProtokoll[i].TypUI = Utils.GetTypText(lstProtokoll[i].Typ);
      var lastSelected = lvProtokoll.SelectedItems.OfType<Protokoll>().ToList();
      if (bForce)
        lastSelected.Clear();

      if (!bForce && lastSelected.Count > 0)
        lvProtokoll.SelectedItem = lstProtokoll.FirstOrDefault(n => n.ProtokollNr == lastSelected.First().ProtokollNr);

      // Selected entries are remembered by ProtokollNr, not by object, because the new list holds
      // new instances; the generator handler below applies them once the rows exist.
      lstSelectedProtokoll = new HashSet<int>(lastSelected.Select(n => n.ProtokollNr).ToList());
      // The handler removes itself after one completed generation, so each load adds exactly one
      // pending subscription.
      lvProtokoll.ItemContainerGenerator.StatusChanged += new EventHandler(lvProtokoll_ItemContainerGenerator_StatusChanged);
      lvProtokoll.AutoSelectFirstItem = false;
      // Setting null first forces the list view to drop the old source before the new list is
      // bound.
      lvProtokoll.ItemsSource = null;
      lvProtokoll.ItemsSource = lstProtokoll;
      lvProtokoll.Items.Refresh();
      // Shows which database and server the protocol entries were read from, as "database@server".
      txtProtokollLog.Text = DT.GetSqlConnection().Database + "@" + DT.GetSqlConnection().DataSource;

      mcb._fmProtokoll2.TrySelectFirstWithDelay(Dispatcher);
      _ProtokollCS = ProtokollCS;
    }

    /// <summary>
    /// Runs once the list view has created its row containers, since rows can only be selected
    /// after that point. It restores the remembered ProtokollNr selection and then, if nothing is
    /// selected and rows exist, selects the first row.
    /// </summary>
    void lvProtokoll_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      var gen = sender as ItemContainerGenerator;
      if (gen != null && gen.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
      {
        gen.StatusChanged -= new EventHandler(lvProtokoll_ItemContainerGenerator_StatusChanged);

        if (lstSelectedProtokoll != null)
        {
          var lstSelected = (lvProtokoll.ItemsSource.OfType<Protokoll>()).ToList().Where(n => lstSelectedProtokoll.Contains(n.ProtokollNr)).ToList();
          foreach (var protokoll in lstSelected)
            lvProtokoll.SelectedItems.Add(protokoll);
          // Clearing the set ensures the remembered selection is applied only once per load.
          lstSelectedProtokoll = null;
        }

        if (lvProtokoll.SelectedItems.Count == 0 && lvProtokoll.Items.Count > 0)
          lvProtokoll.SelectedItems.Add(lvProtokoll.Items[0]);
      }
    }
    #endregion RadioButton: Protokoll

    #region Statusbar
    /// <summary>
    /// Starts a counted progress run: it stores the expected total and resets the counter and the
    /// last shown percent. The label is set through Dispatcher.Invoke, so the event may be raised
    /// from any thread.
    /// </summary>
    private void InitStatus(object sender, StatusChangedEventArgs e)
    {
      _statusMax = e.Maximum;
      _statusValue = 0;
      _statusCounter = 0;

      Dispatcher.Invoke(() =>
      {
        tbStatusListen.Text = e.Text;
      });
    }

    /// <summary>
    /// Counts one finished step with Interlocked so that concurrent callers do not lose increments.
    /// The percent uses integer math: with a Maximum of 200, step 3 gives 300/200 = 1.
    /// </summary>
    private void AddStatus(object sender, StatusChangedEventArgs e)
    {
      Interlocked.Increment(ref _statusCounter);

      int percent = (100 * (_statusCounter) / _statusMax);
      // The UI is touched only when the whole percent changes, so 200 steps cause at most about
      // 100 dispatcher calls.
      if (percent != _statusValue)
      {
        _statusValue = percent;
        Dispatcher.Invoke(() =>
        {
          pbStatusListen.Value = percent;
        });
        // At 100% the label changes to a data-preparation message, because processing continues
        // after counting ends.
        if (percent == 100)
        {
          Dispatcher.Invoke(() =>
          {
            tbStatusListen.Text = "Datenaufbereitung...";
          });
        }
      }
    }

    /// <summary>
    /// Handles progress reported as a percent and drops repeats of the same text and whole percent.
    /// It shares _statusValue with AddStatus, so a counted run and a percent run overwrite each
    /// other's last value.
    /// </summary>
    private void UpdateStatus(object sender, StatusChangedEventArgs e)
    {
      if (_statusText == e.Text && _statusValue == (int)e.Percent)
        return;

      // Progress is shown only for the list currently selected in the list view, or for the
      // journal, selective journal print and control list, whichever list is active.
      if (
        (lbo.AktuelleListe == e.GenerierteListe)
         ||
        (e.GenerierteListe == ListenArt.SelektiverJournalDruck)
         ||
        (e.GenerierteListe == ListenArt.Journal)
         ||
        (e.GenerierteListe == ListenArt.Kontrollliste)
        )
      {
        _statusText = e.Text;
        _statusValue = (int)e.Percent;

        Dispatcher.Invoke(() =>
        {
          // The bars are updated only while the lists tab is enabled, or while both the lists tab
          // and the year-end tab are disabled.
          if (tiListen.IsEnabled || (!tiListen.IsEnabled && !tiJahresAbschluss.IsEnabled))
          {
            // Journal progress goes to its own bar; every other list uses the list bar. At 100%
            // the text is cleared and the bar stays full.
            if ((e.GenerierteListe == ListenArt.SelektiverJournalDruck)
                ||
                (e.GenerierteListe == ListenArt.Journal))
            {
              if (e.Percent == 100)
                tbStatusJournal.Text = "";
              else
                tbStatusJournal.Text = e.Text;
              pbStatusJournal.Value = e.Percent;
            }
            else
            {
              if (e.Percent == 100)
                tbStatusListen.Text = "";
              else
                tbStatusListen.Text = e.Text;
              pbStatusListen.Value = e.Percent;
            }
          }
        });
      }
      else if (e.Text == "")
      {
        Dispatcher.Invoke(() =>
        {
          tbStatusListen.Text = "";
        });
      }
    }
    #endregion  Statusbar

    /// <summary>
    /// When the package quantity box loses focus, it finds the status row that owns the box and
    /// fills in that row's tablet count from quantity times pieces per strength. For quantity 3 and
    /// 20 pieces, the accepted range is 41 to 60. A box that is empty, holds "0" or holds a number
    /// outside that range is set to 60. Non-numeric text is left untouched.
    /// </summary>
    private void txtKBMenge_LostFocus(object sender, RoutedEventArgs e)
    {
      var bst = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.txtBelegMenge == sender as TTextBox);
      DAL.StaerkeStueck staerke = ControlHelper.GetObject<DAL.StaerkeStueck>(bst.cboBelegStaerke.SelectedItem);
      int iKBMenge = 0;
      if (
        staerke != null &&
        bst.txtBelegMenge.IsValid &&
        int.TryParse(bst.txtBelegMenge.Text, out iKBMenge))
      {
        if (staerke.StueckZahl != null)
        {
          // Abs makes the range check the same for negative quantities, but the value written
          // below keeps the sign: -3 gives -60.
          int iAnzahl = Math.Abs(iKBMenge);
          int iAnzahlStueck = Math.Abs((int)staerke.StueckZahl);
          int iTablettenZahl;
          if (bst.txtTablettenZahl != null)
          {
            if (bst.txtTablettenZahl.Text == "" 
              || bst.txtTablettenZahl.Text == "0" 
              || (int.TryParse(bst.txtTablettenZahl.Text, out iTablettenZahl) 
                  && (iTablettenZahl <= (iAnzahl - 1) * iAnzahlStueck || iTablettenZahl > (iAnzahl) * iAnzahlStueck)))
            {
              bst.txtTablettenZahl.Text = (iKBMenge * staerke.StueckZahl).ToString();
              bst.txtTablettenZahl.ValidateAndFormat();
            }
          }
        }
      }
    }

    /// <summary>
    /// Barcode recognition runs on its own thread so that decoding a large image does not freeze
    /// the window.
    /// </summary>
    private void BelegTDocumentViewer_RecognizeBarcodeClicked(object sender, EventArgs e)
    {
      Thread barcodeThread = new Thread(barcode);
      barcodeThread.Start();
    }

    /// <summary>
    /// Decodes every barcode in the selected document's image and lists each code with its type in
    /// one message. Nothing is shown when there is no image data. Message boxes go through
    /// Dispatcher.Invoke because this method runs on a worker thread.
    /// </summary>
    private void barcode()
    {
      try
      {
      if (_BuchungsstatusInfo.Selected.docBelegViewer.ImageData != null)
      {
        using (var ms = new MemoryStream(_BuchungsstatusInfo.Selected.docBelegViewer.ImageData))
        using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
        {
          List<ScanDAL.Barcode> codes = ScanDAL.Barcode.GetBarcodes(image);
          string sErg = "Erkannte Barcodes: \r\n";
          foreach (var barcode in codes)
          {
            sErg += barcode.Code + " " + barcode.Typ.ToString() + " " + "\r\n";
          }

          Dispatcher.Invoke(() => { TMessageBox.Show(sErg); });
        }
      }
      }
      catch (Exception ex)
      {
        Dispatcher.Invoke(() => { TMessageBox.ShowError(ex, "JALVORA Suchtmittelnachweis"); });
      }
    }

    private void BelegTDocumentViewer_RecognizeTextClicked(object sender, EventArgs e)
    {
    }


    /// <summary>
    /// Applies a zoom index coming from elsewhere. An index out of range (including -1) keeps the
    /// current selection, but dialog sizes are still recalculated and the zoom-changed event is
    /// still raised.
    /// </summary>
    private void SyncZoom(int idx, Window current)
    {
      if (idx != -1 && idx >= 0 && idx < cboZoom.Items.Count)
        cboZoom.SelectedIndex = idx;
      TDialogWindow.RecalcAllSizes();

      base.RaiseZoomChanged();
    }

    #region Zoom


    private void HandleIncreaseZoomExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ExecuteIncreaseZoom();
    }

    /// <summary>
    /// Changing SelectedIndex also fires cboZoom_SelectionChanged, which applies the new factor.
    /// Callers must check CanExecuteIncreaseZoom first, as the command binding and the mouse-wheel
    /// handler do.
    /// </summary>
    private void ExecuteIncreaseZoom()
    {
      cboZoom.SelectedIndex++;
      base.RaiseZoomChanged();
    }

    private void HandleIncreaseZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteIncreaseZoom();
    }

    private bool CanExecuteIncreaseZoom()
    {
      return (cboZoom.SelectedIndex < cboZoom.Items.Count - 1);
    }

    private void HandleDecreaseZoomExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ExecuteDecreaseZoom();
    }

    private void ExecuteDecreaseZoom()
    {
      cboZoom.SelectedIndex--;
      base.RaiseZoomChanged();
    }

    private void HandleDecreaseZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanExecuteDecreaseZoom();
    }

    private bool CanExecuteDecreaseZoom()
    {
      return (cboZoom.SelectedIndex > 0);
    }

    /// <summary>
    /// Sets the base zoom from the combo box, then sizes the ribbon status area and bottom margin
    /// by whether glass is enabled (65 px with a 24 px margin, or 39 px with none) before extending
    /// the glass.
    /// </summary>
    private void ChangeGlassFrameHeight()
    {
      base.Zoom = GetZoomPercentage();
      if (base.IsGlassEnabled)
      {
        if (rbStB.Height != 65)
          rbStB.Height = 65;
        gridstatusbarBottom.Margin = new Thickness(0, 0, 3, 24);
      }
      else
      {
        if (rbStB.Height != 39)
          rbStB.Height = 39;
        gridstatusbarBottom.Margin = new Thickness(0, 0, 3, 0);
      }
      base.ExtendGlass();
      // The zoom bar is scaled by the inverse factor so it keeps its on-screen size: at 1.25 zoom
      // the scale is 0.8.
      scaleZoombar.ScaleX = 1d / base.Zoom;
      scaleZoombar.ScaleY = 1d / base.Zoom;

      TextOptions.SetTextFormattingMode(this, GetTextFormattingMode());
    }


    /// <summary>
    /// Reports the first screen, in Screen.AllScreens order, whose working area is smaller than its
    /// bounds. A height difference is checked before a width difference, so a screen that differs
    /// in both reports TOP_OR_BOTTOM. UNKNOWN means no screen has any reserved edge.
    /// </summary>
    private TaskBarLocation GetTaskBarLocation()
    {
      TaskBarLocation result = TaskBarLocation.UNKNOWN;

      foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
      {
        bool isHeightDifferent = s.WorkingArea.Height != s.Bounds.Height;
        bool isWidthDifferent = s.WorkingArea.Width != s.Bounds.Width;

        if (isHeightDifferent)
        {
          result = TaskBarLocation.TOP_OR_BOTTOM;
        }
        else if (isWidthDifferent)
        {
          result = TaskBarLocation.LEFT_OR_RIGHT;
        }
        if (result != TaskBarLocation.UNKNOWN)
        {
          return result;
        }
      }
      return result;
    }



    /// <summary>
    /// Display mode is used only at exactly 0.7, 0.8 and 1.0; any other zoom, for example 1.25,
    /// uses Ideal.
    /// </summary>
    private System.Windows.Media.TextFormattingMode GetTextFormattingMode()
    {
      if (base.Zoom == 0.7 || base.Zoom == 0.8 || base.Zoom == 1)
      {
        return System.Windows.Media.TextFormattingMode.Display;
      }

      return System.Windows.Media.TextFormattingMode.Ideal;
    }

    /// <summary>
    /// Spreads the new factor to dialogs, tool tips and context menus and saves the level.
    /// ZoomLevels is indexed by the combo box position, so the two lists must stay in the same
    /// order and length.
    /// </summary>
    private void cboZoom_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      ChangeGlassFrameHeight();
      TDialogWindow.ZoomFactor = GetZoomPercentage();
      TToolTip.ZoomFactor = GetZoomPercentage();
      TContextMenu.ZoomFactor = GetZoomPercentage();
      TDialogWindow.TextFormattingMode = GetTextFormattingMode();
      TDialogWindow.Main = this;
      ConfigStore.Zoom = UIConsts.ZoomLevels[cboZoom.SelectedIndex];
    }

    /// <summary>
    /// Reads the factor from item text such as "125%": the first '%' is removed and the number is
    /// divided by 100, giving 1.25. If no item is selected, the result is 1.
    /// </summary>
    private double GetZoomPercentage()
    {
      System.Windows.Controls.ComboBoxItem selectedItem = cboZoom.SelectedItem as System.Windows.Controls.ComboBoxItem;
      if (selectedItem == null)
      {
        return 1d;
      }
      return Double.Parse(selectedItem.Content.ToString().Remove(selectedItem.Content.ToString().IndexOf('%'), 1)) / 100;
    }

    /// <summary>
    /// Ctrl plus the wheel zooms the window, but only when Control is the sole modifier. Wheel
    /// events from inside a TDocumentViewer are left to the viewer. Marking the event handled stops
    /// the content underneath from scrolling.
    /// </summary>
    private void RibbonWindow_PreviewMouseWheelScroll(object sender, MouseWheelEventArgs e)
    {
      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        UIElement elem = e.OriginalSource as UIElement;
        if (elem == null || Ribbon.Ribbon.Ribbon.FindVisualParent<TDocumentViewer>(elem) == null)
        {
          if (e.Delta > 0)
          {
            if (CanExecuteIncreaseZoom())
              ExecuteIncreaseZoom();
          }
          else
          {
            if (CanExecuteDecreaseZoom())
              ExecuteDecreaseZoom();
          }
          e.Handled = true;
        }
      }
    }

    #endregion

    /// <summary>
    /// Starts the legacy data import. LoadAltdatenUebernahme runs first and may disable the button,
    /// which ends the click. IntPtr.Size is 4 only in a 32-bit process; a 64-bit process hands the
    /// whole import to the 32-bit executable.
    /// </summary>
    private void btnAltdatenuebernahmeStarten_Click(object sender, RoutedEventArgs e)
    {
      LoadAltdatenUebernahme();
      if (!btnAltdatenuebernahmeStarten.IsEnabled)
        return;

      if (IntPtr.Size == 4)
      {
        //Es müssen mindestens diese Daten in der AS-Datenbank enthalten sein, ansonsten kommt es bei der Migration zu Fehlern!
        using (var AS = DT.GetNewEntities())
        {
          if (!AS.Suchtmittel.Any(n => n.DD_Eigenpflege == false))
          {
            TMessageBox.Show("Es wurde kein Suchtmittelstamm gefunden. Bitte stellen Sie sicher, dass der aktuelle Datendienst eingespielt ist, bevor der Import gestartet wird!", System.Windows.MessageBoxImage.Exclamation);
            return;
          }
        }
      }
      if (IntPtr.Size != 4)
      {
        try
        {
          // The window state and zoom are saved before the child process starts. The current user
          // name and password go into shared memory named after this process id, which is also
          // passed on the command line together with /altdaten and, in practice mode, /ueb.
          SaveWindowAndZoom();
          string assemblyPath = DocumentManager.GetAssemblyPath();
          string ProcessId = Process.GetCurrentProcess().Id.ToString();
          SharedMemory mem = new ScanDAL.Ipc.SharedMemory("7535FAF6-1136-4707-860A-8B2FE1E40E26_" + ProcessId,
            new string[] { PermissionManager.GetCurrentUsername(), PermissionManager.LastPassword });

          Process p = Process.Start(assemblyPath + @"\" + Fixwerte.MAIN_EXE_32, "/altdaten " + (DALFixwerte.UebungsModus ? "/ueb " : "") + ProcessId);
          // WaitForExit blocks the UI thread until the 32-bit process exits; only then is the
          // shared memory released.
          p.WaitForExit();

          mem.Dispose();
        }
        catch
        {
          TMessageBox.ShowError("Fehler beim Prozessaufruf!", "AIT2 Suchtmittelnachweis");
        }
      }
      else
      {
        var altDatenAuswahl = new AltDatenbankAuswahl();

        altDatenAuswahl.Owner = this;
        altDatenAuswahl.ShowDialog();
        if (altDatenAuswahl.DialogResult == true)
        {
          try
          {
            AltDatenUebernahme datenUebernahme = new AltDatenUebernahme(altDatenAuswahl.FilePath);
            Benutzer signer = PermissionManager.CurrentUser;
            // The import must be signed by a normal user. While no user is set or the hardcoded
            // superuser is logged in, a signature dialog is shown repeatedly. Cancelling it
            // returns at once and skips the final LoadAltdatenUebernahme.
            while (signer == null || signer.IsHardcodedSuperUser)
            {
              TMessageBox.Show("Achtung! Sie sind gerade als Superuser angemeldet. Bitte geben Sie im folgenden Dialog die Signatur eines normalen Benutzers an, um den Altdatenimport zu signieren!", System.Windows.MessageBoxImage.Information);
              SignaturDialog login = new SignaturDialog();
              login.Owner = this;
              login.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
              if (login.ShowDialog() == true)
              {
                signer = login.Benutzer;
              }
              else
              {
                return;
              }
            }
            datenUebernahme.SignaturBenutzer = signer;
            _dlgStatusDatenUebernahme = new StatusAltdatenUebernahme();
            datenUebernahme.TabelleChanged += new EventHandler<StatusChangedEventArgs>(_dlgStatusDatenUebernahme.UpdateTabelle);
            datenUebernahme.DatensatzChanged += new EventHandler<StatusChangedEventArgs>(_dlgStatusDatenUebernahme.UpdateDatensatz);
            datenUebernahme.Finished += new EventHandler(AltdatenUebernahme_Finished);
            datenUebernahme.FailureReportGenerated += new EventHandler<AltdatenEventArgs>(datenUebernahme_FailureReportGenerated);

            WindowInteropHelper thisWindow = new WindowInteropHelper(this);
            // The import runs on a worker thread while the status dialog below blocks modally.
            // Finished closes the dialog on success. On an exception, the catch rejects pending
            // entity changes, shows the error, sets ErrorOccured, closes the dialog and reloads.
            Thread ErzeugungPDFAktion = new Thread(() =>
            {
              try
              {
                datenUebernahme.Start();
              }
              catch (Exception ex)
              {
                this.Dispatcher.Invoke(() =>
                {
                  BDSPInvoke.SetForegroundWindow(thisWindow.Handle);
                  DT.RejectChanges(DT.ASEntities);
                  if (ex is SuchtmittelNichtGefunden || ex is Bestanduebernahme_SuchtmittelNichtGefunden)
                  {
                    TMessageBox.ShowError(ex.Message, "AIT2 Suchtmittelnachweis");
                  }
                  else
                  {
                    TMessageBox.ShowError("Fehler bei der Altdatenübernahme [1]: " + ex.ToString(), "AIT2 Suchtmittelnachweis");
                  }
                  datenUebernahme.ErrorOccured = true;
                  _dlgStatusDatenUebernahme.Close();
                  LoadAltdatenUebernahme();
                  ReloadAll(false);
                });
              }
            });

            ErzeugungPDFAktion.Start();
            _dlgStatusDatenUebernahme.Owner = this;
            _dlgStatusDatenUebernahme.ShowDialog();
            BDSPInvoke.SetForegroundWindow(thisWindow.Handle);
            // Index rebuilding and the substance and supplier merge dialogs run only when the
            // worker thread reported no error.
            if (datenUebernahme.ErrorOccured == false)
            {
              using (new CursorManager(this))
              {
                SPAccess.RebuildIndizes();
              }
              ShowSuchtmittelZusammenFuehrung(true);
              BDSPInvoke.SetForegroundWindow(thisWindow.Handle);
              ShowLieferantenZusammenFuehrung();
              BDSPInvoke.SetForegroundWindow(thisWindow.Handle);
            }
            Dispatcher.Invoke(new Action(() =>
            {
              using (new CursorManager(this))
              {
                ReloadAll(false);
              }
            }));
          }
          catch (Exception ex)
          {
            TMessageBox.ShowError(ex, "AIT2 Suchtmittelnachweis");
          }
        }
        LoadAltdatenUebernahme();
      }
    }
    #region RadioButton: Akitvitäten

    /// <summary>
    /// Checking the radio button selects the legacy import tab through the shared tab-selection
    /// routine.
    /// </summary>
    private void rrbAltdatenUebernahme_Checked(object sender, RoutedEventArgs e)
    {
      SelectTabAndLoadData(rrbAltdatenUebernahme);
    }
    #endregion RadioButton: Akitvitäten

    #region private Methoden

    /// <summary>
    /// Forwards the import failure report to the common document preview as an import error report.
    /// </summary>
    private void datenUebernahme_FailureReportGenerated(object sender, AltdatenEventArgs e)
    {
      this.PreviewCreatedDocument(sender, new ListenEventArgs(e.Dokument, ListenArt.Importfehlerbericht, false, null));
    }

    /// <summary>
    /// Opens the report in a modeless viewer owned by this window.
    /// </summary>
    private void ShowFehlerbericht(object sender, AltdatenEventArgs e)
    {
      BerichtAnzeiger dlg = new BerichtAnzeiger(e.Dokument);
      dlg.Owner = this;
      dlg.Show();
    }

    /// <summary>
    /// Raised from the import thread, so the substance list refresh, the reload and the dialog
    /// close are marshalled to the UI thread. Closing the dialog is what lets ShowDialog in the
    /// import handler return.
    /// </summary>
    private void AltdatenUebernahme_Finished(object sender, EventArgs e)
    {
      this.Dispatcher.Invoke(
        new Action(() =>
        {
          mcb.Stammdaten_LoadSuchtmittelListe();
          ReloadAll(false);
          _dlgStatusDatenUebernahme.Close();
        })
      );
    }

    /// <summary>
    /// Closes the data-service status dialog at background priority, after pending UI work has run.
    /// </summary>
    private void FinishedDatendienst(object sender, EventArgs e)
    {
      Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
      {
        _dlgStatusDienst.Close();
      }));
    }
    #endregion private Methoden




    private void RibbonWindow_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
    }
  }
}
