/*
 * Handlers of the main window for merging self-maintained substance and supplier records into
 * service-maintained ones, for the legacy-import page, for deleting imported or newly entered
 * bookings, and for opening the help page. LoadAltdatenUebernahme counts bookings and sets the
 * enabled state and visibility of the import and delete buttons. Both delete handlers call it
 * again before acting and only go on if their button is still enabled, so the page state stays the
 * single gate. After a deletion, cached entities are refreshed, the page state is recomputed and
 * the dependent lists are reloaded. The merge dialogs are modal; the lists are reloaded once they
 * close.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BelveDex;
using FensaRex.Dialoge;
using BLL;
using System.Data.Objects;
using DAL;
using Microsoft.Win32;
using System.Windows.Markup;
using Ribbon.Ribbon;
using System.Windows.Resources;
using WebDAL;
using ScanDAL;

namespace FensaRex
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : RibbonWindow

    {
        #region Suchtmittel Zusammenfuehrung

        /// <summary>
        /// Runs in four steps: a connection probe, an optional welcome dialog, building the source
        /// and target lists, then the modal merge dialog and list reloads. A failed probe only
        /// shows a message; execution then continues to the dialogs.
        /// </summary>
        private void ShowSuchtmittelZusammenFuehrung(bool bWithInfo)
        {
            try
            {
                using (TORVANOREntities en = DT.GetNewEntities())
                {
                    // ExecuteStoreQuery sends the command when it is called, so the call alone
                    // shows whether the connection works. The result is disposed at once without
                    // reading any rows.
                    en.ExecuteStoreQuery<object>("exec spGetJournalCS {0}", DateTime.Now.Year).Dispose();
                }
            }
            catch (Exception ex)
            {
                TMessageBox.Show("Fehler beim Testen der Datenbankverbindung für die Überführung. \r\n\r\n" + ex.ToString(), MessageBoxImage.Asterisk);
            }

            if (bWithInfo)
            {
                var f = new SMZfWillkommen();
                f.Owner = this;
                f.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                f.ShowDialog();
            }

            // The cursor manager shows the wait cursor for the whole block and is reset to default
            // before each message box or dialog, so the user does not see a busy cursor while
            // reading.
            using (CursorManager cm = new CursorManager(this, true))
            {
                // Sources for the merge are entries that are not deactivated and are maintained
                // locally (DD_Eigenpflege set).
                var lstSM = DatendienstManager.GetSuchtmittelListe(sbo.en);
                lstSM = lstSM.Where(n => !n.IstDeaktiviert).ToList();
                lstSM = lstSM.Where(n => n.DD_Eigenpflege).ToList();
                foreach (var s in lstSM)
                {
                    // Strengths marked inactive are removed from each source entry's
                    // StaerkenListe, so the dialog only offers active strengths for merging.
                    s.StaerkenListe.RemoveAll(n => !n.IstAktiv);
                }

                // With no source entries there is nothing to merge, so the method returns before
                // the targets are loaded and before anything is reloaded.
                if (lstSM.Count == 0)
                {
                    cm.ShowDefault();
                    TMessageBox.Show("Es befinden sich keine eigengepflegten, aktiven Suchtmittel in der Datenbank!", MessageBoxImage.Asterisk);
                    return;
                }

                // Targets are fetched by a separate call and keep only active entries that are not
                // self-maintained, i.e. the opposite of the source filter.
                var lstOSM = DatendienstManager.GetSuchtmittelListe(sbo.en);
                lstOSM = lstOSM.Where(n => !n.DD_Eigenpflege && !n.IstDeaktiviert).ToList();

                var f = new SuchtmittelZusammenfuehrung(false);
                f.SetLists(lstOSM, lstSM);
                f.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                f.Owner = this;
                cm.ShowDefault();
                f.ShowDialog();
                // The wait cursor comes back after the dialog closes, because the reloads below
                // can take a while. They run whether or not anything was merged.
                cm.ShowWait();

                mcb.Stammdaten_LoadSuchtmittelListe();
                mcb.Stammdaten_LoadLieferantenListe();
            }
        }

        /// <summary>
        /// Same flow as the substance merge, but with no connection probe and no welcome dialog.
        /// Sources are self-maintained suppliers from a call with false as second argument; targets
        /// come from a call with true and keep only suppliers that are not self-maintained.
        /// </summary>
        private void ShowLieferantenZusammenFuehrung()
        {
            using (CursorManager cm = new CursorManager(this, true))
            {
                var lstL = DatendienstManager.GetLieferantenListe(gpbo.en, false);
                lstL = lstL.Where(n => n.DD_Eigenpflege).ToList();
                if (lstL.Count == 0)
                {
                    cm.ShowDefault();
                    TMessageBox.Show("Es befinden sich keine eigengepflegten und aktiven Lieferanten in der Datenbank!", MessageBoxImage.Asterisk);
                    return;
                }

                var lstOL = DatendienstManager.GetLieferantenListe(gpbo.en, true);
                lstOL = lstOL.Where(n => !n.DD_Eigenpflege).ToList();

                var f = new LieferantenZusammenfuehrung();
                f.SetLists(lstOL, lstL);
                f.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                f.Owner = this;
                cm.ShowDefault();
                f.ShowDialog();
                cm.ShowWait();

                mcb.Stammdaten_LoadLieferantenListe();
            }
        }

        #endregion

        #region Altdatenübernahme

        /// <summary>
        /// A Position or Abschluss row counts as legacy when AltbestandKey is set and as new when
        /// it is null; both tables are summed into the two counters. Example: 40 new positions, 5
        /// new closings and no legacy rows give iRowCountNeu = 45 and iRowCountAlt = 0.
        /// </summary>
        private void LoadAltdatenUebernahme()
        {
            int iRowCount = 0;
            int iRowCountNeu = 0;
            int iRowCountAlt = 0;

            using (TORVANOREntities en = DT.GetNewEntities())
            {
                iRowCountNeu = en.Position.Where(n => n.AltbestandKey == null).Count();
                iRowCountAlt = en.Position.Where(n => n.AltbestandKey != null).Count();
                iRowCountNeu += en.Abschluss.Where(n => n.AltbestandKey == null).Count();
                iRowCountAlt += en.Abschluss.Where(n => n.AltbestandKey != null).Count();
                iRowCount = iRowCountAlt + iRowCountNeu;
            }

            // Deleting legacy data is only enabled once no new data is left, so when both kinds
            // exist the new data must be deleted first. Deleting new data is enabled whenever at
            // least one new row exists.
            btnAltdatenuebernahmeAltDatenLoeschen.IsEnabled = iRowCountAlt > 0 && iRowCountNeu == 0;
            btnAltdatenuebernahmeNeuDatenLoeschen.IsEnabled = iRowCountNeu > 0;

            // The format "#,###,##0" shows 0 as "0" and 12345 with the current culture's group
            // separator, e.g. "12,345" or "12.345".
            txtAltdatenuebernahmeStatus.Text = iRowCountAlt.ToString("#,###,##0") + " Buchungen aus AIT Suchtmittelnachweis.";
            txtAltdatenuebernahmeStatus2.Text = iRowCountNeu.ToString("#,###,##0") + " Buchungen aus JALVORA Suchtmittelnachweis.";

            // Only a completely empty database enables the import button. The delete-button
            // visibilities are changed only in the branches below, so otherwise they keep whatever
            // an earlier call set.
            if (iRowCount == 0)
            {
                txtAltdatenuebernahmeStatus3.Text = "Leere Datenbank - bereit zur Altdatenübernahme.";
                btnAltdatenuebernahmeStarten.IsEnabled = true;
            }
            else if (iRowCountNeu > 0 && iRowCountAlt == 0)
            {
                btnAltdatenuebernahmeStarten.IsEnabled = false;

                // Under 50 new rows every user gets the delete button (the argument is true in
                // this branch). From 50 rows on, only a superuser does. Example: 45 new rows make
                // it visible for anyone, 60 rows only for a superuser.
                if (iRowCountNeu < 50)
                {
                    txtAltdatenuebernahmeStatus3.Text = "Datenbank mit neuen Daten - vor einer Altdatenübernahme müssen alle neuen Daten gelöscht werden.\r\n\r\nBitte beachten Sie, dass bei einer Löschung von Neudaten die zugeordneten Dokumente verloren gehen. Diese müssen zuvor als Datei exportiert bzw. gedruckt und in Folge beim neuerlichen Buchen wieder importiert bzw. gescannt werden.";
                    btnAltdatenuebernahmeNeuDatenLoeschen.Visibility = PermissionManagerUI.GetVB(iRowCountNeu != 0);
                    return;
                }
                else if (PermissionManager.GetPermissionBridalinSuperuser())
                {
                    txtAltdatenuebernahmeStatus3.Text = "Datenbank mit neuen Daten - vor einer Altdatenübernahme müssen alle neuen Daten gelöscht werden.\r\n\r\nBitte beachten Sie, dass bei einer Löschung von Neudaten die zugeordneten Dokumente verloren gehen. Diese müssen zuvor als Datei exportiert bzw. gedruckt und in Folge beim neuerlichen Buchen wieder importiert bzw. gescannt werden.";
                    btnAltdatenuebernahmeNeuDatenLoeschen.Visibility = PermissionManagerUI.GetVB(true);
                    return;
                }
                else
                {
                    txtAltdatenuebernahmeStatus3.Text = "Datenbank mit neuen Daten - eine Altdatenübernahme ist nicht mehr möglich.";
                    btnAltdatenuebernahmeNeuDatenLoeschen.Visibility = PermissionManagerUI.GetVB(false);
                }
            }
            else if (iRowCountNeu > 0 && iRowCountAlt > 0)
            {
                btnAltdatenuebernahmeStarten.IsEnabled = false;

                // A superuser sees both delete buttons here, but the legacy button stays disabled
                // by the rule above until the new rows are gone.
                if (PermissionManager.GetPermissionBridalinSuperuser())
                {
                    txtAltdatenuebernahmeStatus3.Text = "Datenbank mit Altdaten und neuen Daten - vor einer neuerlichen Altdatenübernahme müssen zuerst die neuen Daten und in Folge die Altdaten gelöscht werden.\r\n\r\nBitte beachten Sie, dass bei einer Löschung von Neudaten die zugeordneten Dokumente verloren gehen. Diese müssen zuvor als Datei exportiert bzw. gedruckt und in Folge beim neuerlichen Buchen wieder importiert bzw. gescannt werden.";
                    btnAltdatenuebernahmeAltDatenLoeschen.Visibility = PermissionManagerUI.GetVB(true);
                    btnAltdatenuebernahmeNeuDatenLoeschen.Visibility = PermissionManagerUI.GetVB(true);
                    return;
                }
                else
                {
                    txtAltdatenuebernahmeStatus3.Text = "Altdaten bereits importiert - eine neuerliche Altdatenübernahme ist nicht mehr möglich.\r\n\r\nHinweis: Sofern Sie weitere eingegepflegte Suchtmittel oder Lieferanten auf datendienstgepflegte überführen möchten, können Sie dies in den Stammdaten durchführen.";
                    btnAltdatenuebernahmeNeuDatenLoeschen.Visibility = PermissionManagerUI.GetVB(false);
                    btnAltdatenuebernahmeAltDatenLoeschen.Visibility = PermissionManagerUI.GetVB(false);
                }
            }
            else if (iRowCountAlt > 0)
            {
                btnAltdatenuebernahmeStarten.IsEnabled = false;

                if (PermissionManager.GetPermissionBridalinSuperuser())
                {
                    txtAltdatenuebernahmeStatus3.Text = "Altdaten bereits importiert - vor einer neuerlichen Altdatenübernahme müssen die Altdaten gelöscht werden.\r\n\r\n";
                    btnAltdatenuebernahmeAltDatenLoeschen.Visibility = PermissionManagerUI.GetVB(true);
                    return;
                }
                else
                {
                    txtAltdatenuebernahmeStatus3.Text = "Altdaten bereits importiert - eine neuerliche Altdatenübernahme ist nicht mehr möglich.\r\n\r\nHinweis: Sofern Sie weitere eingegepflegte Suchtmittel oder Lieferanten auf datendienstgepflegte überführen möchten, können Sie dies in den Stammdaten durchführen.";
                    btnAltdatenuebernahmeAltDatenLoeschen.Visibility = PermissionManagerUI.GetVB(false);
                }
            }
        }

        #endregion

        #region Journal Events

        /// <summary>
        /// Walks up the visual tree from the clicked element until it finds a ListViewItem. A
        /// double-click on the header, scrollbar or empty space reaches the root, yields null and
        /// does not open the editor.
        /// </summary>
        private void lvJournal_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep != null)
            {
                BelegBearbeiten();
            }
        }
        #endregion

        #region tiStammdaten
        private void tiStammdaten_Selected(object sender, RoutedEventArgs e)
        {
            PermissionManagerUI.SubUpdateStammdaten();
            _BuchungsstatusInfo.Select(tiBenutzer);
        }
        #endregion

        #region LVProtokoll Speichern
        private void lvProtokoll_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Altdaten Button

        /// <summary>
        /// Recomputes the page state first, so a button left enabled from an earlier state cannot
        /// start a deletion the current counts no longer allow. Cancelling the input box does
        /// nothing.
        /// </summary>
        private void btnAltdatenuebernahmeNeuDatenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (CursorManager cm = new CursorManager(this, true))
                {
                    LoadAltdatenUebernahme();
                    if (!btnAltdatenuebernahmeNeuDatenLoeschen.IsEnabled) return;

                    var f = new InputBox("Neue Daten komplett löschen", "Achtung, Sie sind im Begriff, sämtliche mit dem neuen JALVORA Suchtmittelnachweis erfassten Daten zu löschen.\r\n\r\nGeben Sie als Bestätigung \"alle löschen\" ein, wenn Sie diese Operation durchführen möchten!", Dialoge.ValueType.String, "", "imgLoeschen", "Bestätigung:");
                    f.Owner = this;
                    f.Width = 470;
                    f.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                    cm.ShowDefault();
                    if (f.ShowDialog().Value)
                    {
                        cm.ShowWait();

                        // The typed text must match "alle löschen" exactly, including case and
                        // spacing; any other input leads to the refusal message.
                        if (f.Result == "alle löschen")
                        {
                            string sSummary;
                            // The stopwatch measures only the stored-procedure call; the duration
                            // in milliseconds goes into the summary that is written to the log.
                            Stopwatch s = new Stopwatch();
                            s.Start();
                            SPAccess.DeleteNewData(1);
                            s.Stop();
                            sSummary = "Neue Daten komplett gelöscht, Dauer: " + s.ElapsedMilliseconds.ToString() + " ms.";
                            Utils.LogWithNewEntities(sSummary, (int)Utils.LogEintragTyp.NeueDatenGelöscht, -1, -1);

                            // Cached entities are refreshed before the page state is recomputed,
                            // so the dependent views read the post-deletion state. Only this
                            // handler also clears BelegnummerManager after deleting new data.
                            ReloadAll(true);
                            LoadAltdatenUebernahme();

                            cm.ShowDefault();
                            TMessageBox.Show("Neue Daten erfolgreich gelöscht!");

                            ReloadListenJahresabschlussListe();
                            FillJournalComboBox(true);
                            ReloadAbschlussListe();
                            BelegnummerManager.Clear();
                        }
                        else
                        {
                            TMessageBox.Show("Die Löschung wurde wegen einer ungültigen Bestätigung nicht durchgeführt!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TMessageBox.ShowError("Fehler beim Löschen der neuen Daten!\r\n\r\nAusführliche Fehlermeldung:\r\n" + ex.ToString(), "JALVORA Suchtmittelnachweis");
            }
        }

        /// <summary>
        /// Same sequence as the new-data deletion, but gated by the legacy button, which is enabled
        /// only when no new rows exist. Here the wait cursor is set only after the confirmation
        /// text has been accepted.
        /// </summary>
        private void btnAltdatenuebernahmeAltDatenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (CursorManager cm = new CursorManager(this, true))
                {
                    LoadAltdatenUebernahme();
                    if (!btnAltdatenuebernahmeAltDatenLoeschen.IsEnabled) return;

                    var f = new InputBox("Altdaten komplett löschen", "Achtung, Sie sind im Begriff, sämtliche mit dem alten AIT Suchtmittelnachweis erfassten Daten zu löschen.\r\n\r\nGeben Sie als Bestätigung \"alle löschen\" ein, wenn Sie diese Operation durchführen möchten!", Dialoge.ValueType.String, "", "imgLoeschen", "Bestätigung:");
                    f.Owner = this;
                    f.Width = 470;
                    f.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                    cm.ShowDefault();
                    if (f.ShowDialog().Value)
                    {
                        if (f.Result == "alle löschen")
                        {
                            cm.ShowWait();

                            string sSummary;
                            Stopwatch s = new Stopwatch();
                            s.Start();
                            SPAccess.DeleteOldData(1);
                            s.Stop();
                            sSummary = "Alte Daten komplett gelöscht, Dauer: " + s.ElapsedMilliseconds.ToString() + " ms.";
                            Utils.LogWithNewEntities(sSummary, (int)Utils.LogEintragTyp.AltDatenGelöscht, -1, -1);

                            ReloadAll(true);
                            LoadAltdatenUebernahme();

                            cm.ShowDefault();
                            TMessageBox.Show("Altdaten erfolgreich gelöscht!");

                            ReloadListenJahresabschlussListe();
                            FillJournalComboBox(true);
                            ReloadAbschlussListe();
                        }
                        else
                        {
                            TMessageBox.Show("Die Löschung wurde wegen einer ungültigen Bestätigung nicht durchgeführt!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TMessageBox.ShowError("Fehler beim Löschen der Altdaten!\r\n\r\nAusführliche Fehlermeldung:\r\n" + ex.ToString(), "JALVORA Suchtmittelnachweis");
            }
        }

        /// <summary>
        /// Overwrites the tracked entities of the shared ASEntities context with store values
        /// (StoreWins), discarding local changes to them. Beleg and Position are refreshed only
        /// when bPositionen is true. Both callers here pass true.
        /// </summary>
        private static void ReloadAll(bool bPositionen)
        {
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Suchtmittel);
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.StaerkeStueck);
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.SubstanzUmrechnung);

            if (bPositionen)
            {
                DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Beleg);
                DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Position);
            }

            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Dokument);
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.DokumentZuordnung);
        }

        #endregion

        #region Ein/Ausbuchungsdatum

        private void txtEEDatum_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Hilfemenü

        private void ambHilfe_Click(object sender, RoutedEventArgs e)
        {
            StartHilfe();
        }

        /// <summary>
        /// Opens the help start page by passing an empty suffix.
        /// </summary>
        private static void StartHilfe()
        {
            StartHilfe("");
        }

        /// <summary>
        /// The suffix is appended to the help base address, and that address is used as FileName,
        /// so the process start hands it to the shell rather than to an executable.
        /// </summary>
        private static void StartHilfe(string URLSuffix)
        {
            Process p = null;
            try
            {
                string sFile = Path.Combine(Logging.GLOBAL_Pfad, "TORVANORHilfe");

                p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "https://hilfe.narcotics-register.example/" + URLSuffix
                    }
                };
                Logging.WriteMessage("AIT2Hilfe", "Aufruf AIT2Hilfe: \"" + p.StartInfo.FileName + "\" " + p.StartInfo.Arguments);
                ControlHelper.AllowSetForegroundWindow(-1);
                // Process.Start returns false when an already running process takes the address.
                // That case still counts as a successful start; real failures throw.
                p.Start();

                // Old help log files in the global log path are pruned only after the start did
                // not throw.
                Logging.LoescheLogs(Logging.GLOBAL_Pfad, "TORVANORHilfe", ".log");
            }
            catch (Exception ex)
            {
                string strMessage = "Die Hilfe steht nicht zur Verfügung. Bitte wenden Sie sich an den Kundendienst!\r\n\r\n (Code: ";
                // ExitCode throws for a process that was never started or has no associated
                // process, so the inner catch falls back to "?". A failed start therefore usually
                // yields "(Code: ?)".
                if (p != null)
                {
                    try
                    {
                        strMessage += p.ExitCode.ToString();
                    }
                    catch
                    {
                        strMessage += "?";
                    }
                }
                else
                {
                    strMessage += "?";
                }
                strMessage += ")";
                TMessageBox.ShowError(strMessage, ex, "JALVORA Suchtmittelnachweis");
            }
        }

        /// <summary>
        /// Binding to port 0 on the loopback address lets the operating system pick a free port.
        /// The port is read from the bound endpoint and the listener is stopped again. Any
        /// exception yields -1 instead of a port number.
        /// </summary>
        private static int FreeTcpPort()
        {
            try
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                return port;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Leaving this text box calls QueryWawiData with false.
        /// </summary>
        private void txtKBSGVignette_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            QueryWawiData(false);
        }

        #endregion
    }
}
