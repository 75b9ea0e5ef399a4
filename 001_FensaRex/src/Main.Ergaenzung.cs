using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelveDex;
using BelveDex.PflegeControls;
using BLL;
using DAL;
using DAL.ViewKlassen;
using DraleRia;
using FensaRex.Dialoge;
using Ribbon;
using Ribbon.Ribbon;

namespace FensaRex
{
    /// <summary>
    /// Window, ribbon, voucher-form, system and journal handlers of the main window that
    /// OnInitialized wires, and the checks after a login.
    /// </summary>
    public partial class Main
    {
        #region Fenster

        /// <summary>
        /// Closing: unsaved vouchers are asked for first; then window and zoom are kept, this
        /// client leaves the client-alive system and the upload of delivery confirmations stops.
        /// </summary>
        private void themainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CheckUnsavedChanges(true) || !CheckUnchangedBenutzerDokumente())
            {
                e.Cancel = true;
                return;
            }
            SaveWindowAndZoom();
            DocumentManager.ClientAliveSystem_Shutdown();
            UploadManager.CurrentManager?.Shutdown();
        }

        private void winMain_StateChanged(object sender, EventArgs e)
        {
            _lastlastWindowState = _lastWindowState;
            _lastWindowState = WindowState;
            ChangeGlassFrameHeight();
        }

        private void winMain_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Moved = false;
        }

        private void winMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                Moved = true;
        }

        private void winMain_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A drag that ended keeps its position for the next start.
            if (Moved && WindowState == WindowState.Normal && _Loaded)
            {
                ConfigStore.Left = (int)Left;
                ConfigStore.Top = (int)Top;
            }
            Moved = false;
        }

        /// <summary>Double click on the application button closes the program.</summary>
        private void appButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == appButton || e.Source == appButton)
                Close();
        }

        private void cboZoom_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The zoom box is changed with the arrows only; Enter returns to the page.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                TabZuordnung tz = lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI.IsSelected && n.RRB.IsChecked == true);
                if (tz != null)
                    FocusTabZuordnung(tz);
            }
        }

        /// <summary>The hidden text box of a ribbon tab hands the focus on to the page of that tab.</summary>
        private void DummyTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RibbonTab rt = rbnMenu.SelectedItem as RibbonTab;
            TabZuordnung tz = lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.RT == rt && n.RRB.IsChecked == true);
            if (tz != null)
                FocusTabZuordnung(tz);
        }

        private void DummyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Down)
            {
                e.Handled = true;
                DummyTextBox_GotFocus(sender, e);
            }
        }

        /// <summary>Alt+B: to the remark field of the voucher being entered.</summary>
        private void GoToBemerkungCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Buchungsstatus bs = _BuchungsstatusInfo.Selected;
            e.CanExecute = bs != null && bs.txtBelegBemerkung != null && bs.txtBelegBemerkung.IsVisible && bs.txtBelegBemerkung.IsEnabled;
            e.Handled = true;
        }

        private void GoToBemerkungCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox txt = _BuchungsstatusInfo.Selected?.txtBelegBemerkung;
            if (txt != null)
            {
                txt.Focus();
                txt.SelectAll();
            }
            e.Handled = true;
        }

        /// <summary>Ctrl+P in a document view prints through the viewer's own Print.</summary>
        private void CheckDocViewerCtrlP(KeyEventArgs e, TDocumentViewer dv)
        {
            if (dv == null || !dv.IsDisplayingDocument())
                return;
            e.Handled = true;
            dv.Print();
        }

        /// <summary>Ctrl+P prints, Ctrl+Plus/Minus zooms the document view that has the keyboard focus.</summary>
        private void CheckDocViewerShortcuts(KeyEventArgs e)
        {
            if (e.Handled || Keyboard.Modifiers != ModifierKeys.Control)
                return;
            TDocumentViewer dv = Ribbon.Ribbon.Ribbon.FindVisualParent<TDocumentViewer>(Keyboard.FocusedElement as DependencyObject ?? this);
            if (dv == null)
                return;
            if (e.Key == Key.P)
                CheckDocViewerCtrlP(e, dv);
            else if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                dv.CtrlPlus();
                e.Handled = true;
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                dv.CtrlMinus();
                e.Handled = true;
            }
        }

        #endregion

        #region Anwendungsmenü

        /// <summary>The vignette check runs as its own process (/vigcheck).</summary>
        private void ambSGVignettenprüfung_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(DocumentManager.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE, "/vigcheck");
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Starten der Vignettenprüfung!");
            }
        }

        /// <summary>Starts the remote-maintenance program shipped in the program's tools folder.</summary>
        private void ambFernwartung_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(Path.Combine(DocumentManager.GetAssemblyPath(), Fixwerte.FERNWARTPFAD, Fixwerte.BRIDALIN_FERNWARTUNG));
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Die Fernwartung konnte nicht gestartet werden. Bitte wenden Sie sich an den Kundendienst!");
            }
        }

        #endregion

        #region Nach der Anmeldung

        /// <summary>On the first login with a newer program version, its news are offered.</summary>
        private void CheckFirstLoginWithNewVersion(int iBenutzerNr)
        {
            Benutzer b = bzbo.en.Benutzer.FirstOrDefault(n => n.BenutzerNr == iBenutzerNr);
            if (b == null)
                return;

            Version vCurrent = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion ?? "1.0.0.0");
            Version vLast;
            if (!Version.TryParse(b.LastLoginWithVersion ?? "", out vLast))
                vLast = new Version(0, 0, 0, 0);
            if (vCurrent <= vLast)
                return;

            VersionHistoryEntry vhe = VersionHistory.GetLastEntryWithCurrentVersion(vLast, vCurrent);
            if (vhe != null && VersionHistory.ExistsEntryBetweenVersions(vLast, vCurrent)
                && MessageBoxResult.Yes == TMessageBox.Show("Sie arbeiten zum ersten Mal mit der Version " + vCurrent + ". Möchten Sie die Neuerungen dieser Version ansehen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))
                StartHilfe(vhe.URL);

            b.LastLoginWithVersion = vCurrent.ToString();
            bzbo.en.SaveChanges();
        }

        /// <summary>
        /// After the login of a user who may sign: unsigned vouchers of the working year are
        /// pointed out, and the journal can show them.
        /// </summary>
        private void CheckKontrollListe()
        {
            if (!PermissionManager.GetPermissionSignieren())
                return;
            int iUnsigniert = ViewAccess.GetJournal(UIBindingHelper.Current.GetJahrOrNowInt()).Where(n => string.IsNullOrWhiteSpace(n.Signator)).Select(n => n.BelegNr).Distinct().Count();
            if (iUnsigniert > 0
                && MessageBoxResult.Yes == TMessageBox.Show("Im Jahr " + UIBindingHelper.Current.GetJahrOrNowInt() + " gibt es " + iUnsigniert + " nicht signierte Belege. Möchten Sie diese im Journal anzeigen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))
            {
                rtJournal.IsSelected = true;
                rbJournalNichtSignierte.IsChecked = true;
                rbJournalNichtSignierte_Click(rbJournalNichtSignierte, null);
            }
        }

        /// <summary>
        /// After the login of a superuser: when a database missed the service's last daily backup
        /// (at the backup time of the parameters), a backup is offered to be run now through the
        /// service (/forcebackup).
        /// </summary>
        private void CheckSicherung()
        {
            if (!PermissionManager.GetPermissionSuperuser() || DALFixwerte.UebungsModus)
                return;

            DateTime dtFaellig = DateTime.Today.Add((Fixwerte.Parameter?.BackupTime ?? Fixwerte.DEFAULT_BACKUPTIME).TimeOfDay);
            if (dtFaellig > DateTime.Now)
                dtFaellig = dtFaellig.AddDays(-1);
            DateTime dtLetzte;
            try
            {
                // The oldest backup of the databases counts; one never backed up is the oldest.
                dtLetzte = SPAccess.GetBackupHistory().Select(n => n.LastBackup ?? DateTime.MinValue).DefaultIfEmpty(DateTime.MaxValue).Min();
            }
            catch (Exception ex)
            {
                DAL.Logging.WriteError(ex);
                return;
            }
            if (dtLetzte >= dtFaellig)
                return;

            if (MessageBoxResult.Yes != TMessageBox.Show("Die letzte Datensicherung " + (dtLetzte > DateTime.MinValue ? "ist vom " + dtLetzte.ToString(DAL.Consts.DATEFORMAT_SHORTTIME) : "wurde noch nie durchgeführt") + ". Möchten Sie jetzt eine Datensicherung durchführen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))
                return;

            string sService = Path.Combine(Fixwerte.GetInstallDirectory(), DAL.Consts.SERVICE_EXE);
            try
            {
                using (new CursorManager(this, true))
                using (Process p = Process.Start(new ProcessStartInfo(sService, DAL.Consts.SERVICE_ARG_FORCEBACKUP) { CreateNoWindow = true, UseShellExecute = false }))
                {
                    p.WaitForExit();
                    if (p.ExitCode == DAL.Consts.EXITCODE_DBBACKUP_SUCCESS)
                        TMessageBox.Show("Die Datensicherung wurde erfolgreich durchgeführt.", MessageBoxImage.Asterisk);
                    else if (p.ExitCode == DAL.Consts.EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE)
                        TMessageBox.ShowError("Der Dienst des Suchtmittelnachweises ist nicht erreichbar. Die Datensicherung konnte nicht durchgeführt werden!", "AIT2 Suchtmittelnachweis");
                    else
                        TMessageBox.ShowError("Bei der Datensicherung ist ein Fehler aufgetreten (Code " + p.ExitCode + ")!", "AIT2 Suchtmittelnachweis");
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Starten der Datensicherung!");
            }
        }

        /// <summary>
        /// Whether a voucher with input is still unsaved; with bAsk the user may discard it.
        /// Returns true when the caller must stop.
        /// </summary>
        private bool CheckUnsavedChanges(bool bAsk)
        {
            Buchungsstatus bs = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => (n.StateIsCreating || n.StateIsEditing) && !n.IsUIEmptyCheck());
            if (bs == null)
                return false;
            if (!bAsk)
                return true;
            if (MessageBoxResult.Yes == TMessageBox.Show("Der Beleg \"" + bs.Name + "\" wurde noch nicht gespeichert. Wollen Sie die Eingaben verwerfen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No))
            {
                ClearBeleg(bs, true);
                return false;
            }
            return true;
        }

        private void txtBenutzer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                txtPasswort.Focus();
                txtPasswort.SelectAll();
            }
        }

        #endregion

        #region Buchen

        private void LoadKundenBeleg()
        {
            SetStandardBelegDatum(_BuchungsstatusKB);
            SetBemerkungAktiv(_BuchungsstatusKB);
            LoadKundenBelegText();
            LoadKundenSuchtmittel();
            Reload_acbKBKunde(true);
            mcb.Buchen_CloseAllPopups();
            _BuchungsstatusKB.SelectFirstField(_BuchungsstatusKB);
        }

        /// <summary>The default voucher dates as the parameters choose them for each voucher kind.</summary>
        internal void SetStandardBelegDatumDefaults()
        {
            if (Fixwerte.Parameter == null)
                return;
            string sHeute = DateTime.Now.ToDateString();
            SetStandardBelegDatum((DatumAuswahl)Fixwerte.Parameter.LieferantenBelegDatum, sHeute, _BuchungsstatusLB);
            SetStandardBelegDatum((DatumAuswahl)Fixwerte.Parameter.KundenBelegDatum, sHeute, _BuchungsstatusKB);
            SetStandardBelegDatum((DatumAuswahl)Fixwerte.Parameter.EntsorgungsBelegDatum, sHeute, _BuchungsstatusEB);
        }

        private void tcBuchenMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tcSubTabControl_SelectionChanged(sender, e);
        }

        /// <summary>Ctrl+Tab inside the booking pages goes on to the next voucher kind.</summary>
        private void tcBuchenMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab || (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                return;
            e.Handled = true;
            RibbonRadioButton[] rrbs = { rrbLieferantenBeleg, rrbKundenBeleg, rrbEntsorgungsBeleg };
            int i = Array.FindIndex(rrbs, n => n.IsChecked == true);
            int iNext = (i + ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? rrbs.Length - 1 : 1)) % rrbs.Length;
            rrbs[iNext].IsChecked = true;
        }

        private void tiSonderbuchungen_Selected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != tiSonderbuchungen)
                return;
            if (rrbKorrekturbeleg.IsChecked != true && rrbErsterfassung.IsChecked != true)
                rrbKorrekturbeleg.IsChecked = true;
        }

        /// <summary>Jumps from the journal to the form of a voucher kind.</summary>
        private void JumpToBuchen(RibbonRadioButton rrb)
        {
            rtBuchen.IsSelected = true;
            if (rrb.IsChecked == true)
                SelectTabAndLoadData(rrb);
            else
                rrb.IsChecked = true;
        }

        private void ribJournalLieferantenBeleg_Click(object sender, RoutedEventArgs e) { JumpToBuchen(rrbLieferantenBeleg); }
        private void ribJournalKundenBeleg_Click(object sender, RoutedEventArgs e) { JumpToBuchen(rrbKundenBeleg); }
        private void ribJournalEntsorgungsBeleg_Click(object sender, RoutedEventArgs e) { JumpToBuchen(rrbEntsorgungsBeleg); }

        /// <summary>The Windows calculator.</summary>
        private void rbBuchenCalc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("calc.exe");
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowWarningWithOK("Der Rechner konnte nicht gestartet werden.\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>Stock as of the voucher date or as of today, for the voucher whose radio button was checked.</summary>
        private void radLagerstandBuchungsdatum_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized)
                return;
            RadioButton rb = sender as RadioButton;
            Buchungsstatus bs = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.Grid != null && n.Grid.IsAncestorOf(rb));
            if (bs == null || _IsInLagerstandBuchungsdatum_Checked > 0)
                return;
            _IsInLagerstandBuchungsdatum_Checked++;
            try
            {
                RefreshLagerstand(bs, true, rb);
            }
            finally
            {
                _IsInLagerstandBuchungsdatum_Checked--;
            }
        }

        /// <summary>Enter in the remark field confirms the position.</summary>
        private void txtBemerkung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Buchungsstatus bs = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.txtBelegBemerkung == sender);
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None && bs != null && bs.cmdPositionOK != null && bs.cmdPositionOK.IsEnabled)
            {
                e.Handled = true;
                bs.cmdPositionOK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>Plus and minus move the voucher date by a day.</summary>
        private void txtKBDatum_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TTextBox txt = sender as TTextBox;
            DateTime dt;
            if (txt == null || !DateTime.TryParse(txt.Text, out dt))
                return;
            int iDelta = (e.Key == Key.Add || e.Key == Key.OemPlus) ? 1 : (e.Key == Key.Subtract || e.Key == Key.OemMinus) ? -1 : 0;
            if (iDelta == 0)
                return;
            e.Handled = true;
            txt.Text = dt.AddDays(iDelta).ToDateString();
            txt.SelectAll();
        }

        /// <summary>The narcotics offered depend on the date, so they follow it.</summary>
        private void txtKBDatum_LostFocus(object sender, RoutedEventArgs e)
        {
            DateTime dt;
            if (DateTime.TryParse(txtKBDatum.Text, out dt))
                LoadKundenSuchtmittel();
        }

        private void txtKBRezeptNummer_KeyUp(object sender, KeyEventArgs e)
        {
            CheckKBSG_RezeptNummerValid();
        }

        private void txtKBSGVignette_KeyUp(object sender, KeyEventArgs e)
        {
            CheckKBSG_RezeptNummerValid();
        }

        /// <summary>
        /// Colours the prescription number and the vignette number by their validity (the stolen
        /// vignettes are checked when the voucher is saved).
        /// </summary>
        internal void CheckKBSG_RezeptNummerValid()
        {
            BelegnummerManager.CheckKBRezeptNummerValid(null, txtKBRezeptNummer);
            BelegnummerManager.CheckKBSGVignetteValid(null, txtKBSGVignette);
        }

        private void txtKBZaehlMengeSG2_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcSG3Menge(_BuchungsstatusKB);
        }

        /// <summary>
        /// With a counting quantity (SG2) the quantity of the position follows from the counted
        /// stock and the stock of the chosen package on the voucher date.
        /// </summary>
        private void CalcSG3Menge(Buchungsstatus currState)
        {
            if (currState.txtZaehlMengeSG2 == null || currState.txtBelegMenge == null)
                return;
            StaerkeStueck ss = currState.cboBelegStaerke?.SelectedItem.GetObject<StaerkeStueck>();
            decimal dZaehl;
            if (ss == null || !decimal.TryParse(currState.txtZaehlMengeSG2.Text, out dZaehl))
                return;

            int exceptBelegNr = currState.StateIsEditing && currState.CurrentBeleg != null ? currState.CurrentBeleg.BelegNr : 0;
            var lagerstand = lbbo.GetLagerstand(ss, currState.txtBelegDatum.Text, exceptBelegNr);
            if (lagerstand == null)
                return;
            decimal menge = LagerstandUmrechnung.GetSG3Positionsmenge(currState.txtZaehlMengeSG2.Text, currState.BelegArtEcht, lagerstand.Item2);
            currState.txtBelegMenge.Text = LagerstandUmrechnung.DecodeMenge(menge, currState.BelegArtEcht).ToString();
            currState.txtBelegMenge.ValidateAndFormat();
        }

        /// <summary>The customer's remark in full.</summary>
        private void txtKBInfoKundenBemerkung_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Kunde k = acbKBKunde.SelectedItem.GetObject<Kunde>();
            if (k != null && !string.IsNullOrEmpty(k.Bemerkung))
                TMessageBox.Show(k.Bemerkung, "Bemerkung zum Kunden " + k.NameDisplay);
        }

        private bool acbKBKunde_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            Kunde k = acbKBKunde.SelectedItem.GetObject<Kunde>();
            txtKBInfoKundenBemerkung.Text = k?.Bemerkung ?? "";
            txtKBInfoKundenBemerkung.Visibility = PermissionManagerUI.GetVB(!string.IsNullOrEmpty(k?.Bemerkung));
            return false;
        }

        /// <summary>A customer typed in but not known yet is created with the customer dialog.</summary>
        private object acbKBKunde_CreateNewElement(object sender, string SearchText)
        {
            var dlg = new KundenPflege(SearchText, "") { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dlg.ShowDialog();
            Kunde k = dlg.NewCreated as Kunde;
            if (k == null)
                return null;
            bboKB.en.Refresh(System.Data.Objects.RefreshMode.StoreWins, bboKB.en.Kunde);
            Reload_acbKBKunde(false, bboKB.GetKunde(k));
            return k;
        }

        /// <summary>A supplier typed in but not known yet is created with the supplier dialog.</summary>
        private object acbLBLieferant_CreateNewElement(object sender, string SearchText)
        {
            var dlg = new LieferantenPflege(SearchText) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dlg.ShowDialog();
            Lieferant l = dlg.NewCreated as Lieferant;
            if (l == null)
                return null;
            bboLB.en.Refresh(System.Data.Objects.RefreshMode.StoreWins, bboLB.en.Lieferant);
            Reload_acbLBLieferant(false, bboLB.GetLieferant(l));
            return l;
        }

        /// <summary>After a correction voucher is started from the journal, its first field gets the focus.</summary>
        private void SetFocusToFirstBuchenFieldKorrBeleg()
        {
            rrbKorrekturbeleg.IsChecked = true;
            if (_BuchungsstatusKorrB.Focusmanager != null)
                _BuchungsstatusKorrB.Focusmanager.TrySelectFirstWithDelay(Dispatcher);
            else
                txtKorrBDatum.Focus();
        }

        /// <summary>Selects in a stock or result list the rows of the package chosen in the position list.</summary>
        private static void FindAndSelectinPositionsListView(ListView lvPositionen, ListView lvTarget)
        {
            if (lvPositionen == null || lvTarget == null)
                return;
            PositionsEintrag pe = lvPositionen.SelectedItem as PositionsEintrag;
            int? iSS = pe?.Position?.StaerkeStueck?.StaerkeStueckNr;
            object match = iSS == null ? null : lvTarget.Items.OfType<object>().FirstOrDefault(n =>
                (n is LagerstandInfo && ((LagerstandInfo)n).StaerkeStueckRef != null && ((LagerstandInfo)n).StaerkeStueckRef.StaerkeStueckNr == iSS) ||
                (n is PositionsEintrag && ((PositionsEintrag)n).Position?.StaerkeStueck?.StaerkeStueckNr == iSS));
            lvTarget.SelectedItem = match;
            if (match != null)
                lvTarget.ScrollIntoView(match);
        }

        /// <summary>
        /// Journal lines for a list of vouchers: each line once (keys are the journal numbers) with
        /// its group headers; groups collects the groups of the journal view the lines are in.
        /// </summary>
        private void GetItemsAndGroups(HashSet<int> keys, List<Tuple<VWJournal, List<string>>> JP, List<TCollectionViewGroup> groups, List<object> items, List<string> headers)
        {
            TCollectionView view = lvJournal.ItemsSource == null ? null : System.Windows.Data.CollectionViewSource.GetDefaultView(lvJournal.ItemsSource) as TCollectionView;
            foreach (VWJournal vw in items.OfType<VWJournal>())
            {
                if (!keys.Add(vw.JournalNr))
                    continue;
                JP.Add(new Tuple<VWJournal, List<string>>(vw, new List<string>(headers)));
                TCollectionViewGroup g = view?.FindGroupFromItem(vw);
                if (g != null && !groups.Contains(g))
                    groups.Add(g);
            }
        }

        #endregion

        #region Stammdaten-Ribbon: Datendienst und Schnittstelle

        /// <summary>Imports a data-service file (narcotics and suppliers).</summary>
        private void rbSuchtmittelImportieren_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new DatendienstUpdateInfoDialog(false) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dlg.ShowDialog();
            mcb.Stammdaten_LoadSuchtmittelListe();
            mcb.Stammdaten_LoadLieferantenListe();
        }

        /// <summary>Merges locally kept narcotics into those of the data service.</summary>
        private void rbSuchtmittelUeberfuehren_Click(object sender, RoutedEventArgs e)
        {
            ShowSuchtmittelZusammenFuehrung(true);
        }

        /// <summary>Reads a PZN/barcode list (a header line, then "PZN;EAN" a line) into the PZN-EAN table.</summary>
        private void rbSuchtmittelEANImportieren_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog { Filter = "PZN/EAN-Dateien (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*" };
            if (ofd.ShowDialog(this) != true)
                return;
            string sResult;
            using (new CursorManager(this, true))
                sResult = DatendienstManager.ImportPZN_Strichcode(ofd.FileName);
            if (sResult == "OK")
                TMessageBox.Show("Die PZN/EAN-Zuordnungen wurden eingelesen.", MessageBoxImage.Asterisk);
            else
                TMessageBox.ShowError(sResult, "AIT2 Suchtmittelnachweis");
        }

        /// <summary>Exports the locally kept narcotics in the data-service format.</summary>
        private void rbSuchtmittelExportieren_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new DatendienstUpdateInfoDialog(true) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Deletes the whole narcotics and supplier master data (after confirmation); the database
        /// allows it only while no booking exists.
        /// </summary>
        private void rbSuchtmittelAlleLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (!SPAccess.CanDeleteAllSuchtmittelandLieferanten())
            {
                TMessageBox.ShowError("Der Suchtmittel- / Lieferantenstamm kann nicht gelöscht werden, da bereits Buchungen vorhanden sind!", "AIT2 Suchtmittelnachweis");
                return;
            }
            if (MessageBoxResult.Yes != TMessageBox.Show("Wollen Sie den gesamten Suchtmittel- und Lieferantenstamm löschen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No))
                return;
            try
            {
                using (new CursorManager(this, true))
                    SPAccess.DeleteAllSuchtmittelandLieferanten();
                Utils.LogWithNewEntities("Der Suchtmittel- und Lieferantenstamm wurde gelöscht.", Utils.LogEintragTyp.Benutzeraktion);
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Löschen des Suchtmittel- und Lieferantenstamms!");
            }
            mcb.Stammdaten_LoadSuchtmittelListe();
            mcb.Stammdaten_LoadLieferantenListe();
        }

        #endregion

        #region System

        private void tiSystem_Selected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != tiSystem)
                return;
            if (!new[] { rrbAltdatenUebernahme, rrbRueckbestaetitung, rrbReorganisation, rrbProtokoll }.Any(n => n.IsChecked == true))
                rrbProtokoll.IsChecked = true;
        }

        private void tcSystemMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tcSubTabControl_SelectionChanged(sender, e);
        }

        private void tiReorganisation_Selected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == tiReorganisation)
            {
                _ReorganisationEscapeCount = 0;
                LoadReorganisation();
            }
        }

        private void cboReorganisation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnReorganisationOK.IsEnabled = cboReorganisation.SelectedItem != null && !DALFixwerte.UebungsModus;
            if (cboReorganisation.SelectedItem != null)
                txtReorgStatus.Text = "Die Aufzeichnungen bis zum " + cboReorganisation.SelectedItem + " werden gelöscht.";
        }

        private void cboReorganisation_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                btnReorganisationOK.Focus();
            }
        }

        private void btnReorganisationOK_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                btnReorganisationOK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void btnReorganisationAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            CancelReorg();
        }

        /// <summary>Leaves the reorganisation without deleting anything.</summary>
        private void CancelReorg()
        {
            _ReorganisationEscapeCount = 0;
            LoadReorganisation();
            rtJournal.IsSelected = true;
            tiJournal.IsSelected = true;
        }

        /// <summary>Closes the take-over of the old data; in the take-over mode this ends the program.</summary>
        private void btnAltdatenuebernahmeSchließen_Click(object sender, RoutedEventArgs e)
        {
            if (IsAltdatenModus)
            {
                Close();
                return;
            }
            rtJournal.IsSelected = true;
            tiJournal.IsSelected = true;
        }

        private void cmdProtokollAktualisieren_Click(object sender, RoutedEventArgs e)
        {
            LoadProtokollListe(true);
        }

        /// <summary>Enter on the log heading refreshes the log.</summary>
        private void TextBlock_Protokoll_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.F5)
            {
                e.Handled = true;
                LoadProtokollListe(true);
            }
        }

        #endregion

        #region Druckvorschau

        /// <summary>Prints the document of the print preview on the default printer of the parameters.</summary>
        private void btnPrintDefaultPrinter_Click(object sender, RoutedEventArgs e)
        {
            viewer.PrintOnDefaultPrinter();
        }

        #endregion
    }
}
