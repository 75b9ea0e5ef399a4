/*
 * Handles the journal list of the main window: signing selected bookings, enabling journal
 * commands from the current selection and permissions, and showing or printing generated XPS
 * lists. Signing first checks permission, then widens the selection to whole documents through
 * CheckAllBelegeMarkiert, drops rows that cannot be signed yet, asks for a user in a dialog and
 * writes every signature in one transaction before reloading the journal. Selective printing does
 * the same widening on a background STA thread and calls back to the dispatcher for status and
 * selection changes. Preview handlers load XPS documents into viewers, and lastSelected remembers
 * the ribbon tab to restore when the preview closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using Data = DraleRia;
using DAL;
using UI = BelveDex;
using System.Data.Entity;
using System.Threading;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using BLL;
using BLL.Events;
using FensaRex.Dialoge;
using BelveDex;
using DAL.ViewKlassen;
using Ribbon.Ribbon;
using System.Windows.Forms;
using DraleRia;
using System.Windows.Xps.Packaging;
using Ribbon;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SqlTypes;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;

namespace FensaRex
{
	public partial class Main : Ribbon.Ribbon.RibbonWindow 
	{

        /// <summary>
        /// Signs every booking line of each selected document, not just the clicked rows, in one
        /// database transaction. Nothing is written unless the dialog is confirmed.
        /// </summary>
        private void cmiSignaturSetzen_Click(object sender, RoutedEventArgs e)
        {
            if (BLL.PermissionManager.GetPermissionSignieren() == false)
            {
                TMessageBox.Show("Der aktuell angemeldete Benutzer verfügt nicht über die Berechtigung, Buchungen zu signieren. Melden Sie sich bitte mit einem Benutzer mit den erforderlichen Berechtigungen an.", System.Windows.MessageBoxImage.Warning);
                return;
            }

            var lstBetroffene = lvJournal.SelectedItems.OfType<VWJournal>().ToList();
            // Groups all rows of the list by document number plus document type, so document 17 of
            // type 3 gets the key "17 3" and the same number under another type is a separate
            // group.
            var lstAlleBelege = ((lvJournal.ItemsSource as TList<VWJournal>).ToList().GroupBy(n => n.BelegNummer.ToString() + " " + n.BelegArt.ToString()).ToList());
            var sUser = BLL.PermissionManager.GetCurrentUsername();

            bool bNichtAlleBelegzeilenMarkiert = false;
            List<VWJournal> lstAllePositionen;
            // Collects every row of each touched document into lstAllePositionen and sets the flag
            // when some of those rows were not selected.
            CheckAllBelegeMarkiert(lstBetroffene, lstAlleBelege, ref bNichtAlleBelegzeilenMarkiert, out lstAllePositionen);
            
            // Inventory and year-end rows with Status false and no signer are taken out of both
            // the work list and the selection; if nothing else remains, the method returns without
            // any message.
            var lstLaufb = lstAllePositionen.Where(n => 
                (n.BelegArt == (int)BelegArt.Inventur
                || n.BelegArt == (int)BelegArt.Inventur_EXT
                || n.BelegArt == (int)BelegArt.Jahresabschluss
                || n.BelegArt == (int)BelegArt.Jahresabschluss_EXT)
                && !n.Status
                && string.IsNullOrWhiteSpace(n.Signator)
            ).ToList();

            if (lstLaufb.Any())
            {
                foreach (var rem in lstLaufb)// von den zu verarbeitenden das davon abziehen was bereits gesendet und unbestätigt ist. diese 
                                             // werden nicht bei allen belegzeilen die selektiert sind angezeigt sondern bespw. nur eine der position
                                             // ansonsten wurden nämlich weitere sinnlose belege bei PvID, die noch nicht abgeschickt wurden erstellt
                {
                    lstAllePositionen.Remove(rem);
                    lvJournal.SelectedItems.Remove(rem);
                }
                if(lstAllePositionen.Count == 0)
                {
                    return;
                }
            }
            if (bNichtAlleBelegzeilenMarkiert)
            {
                // Shows the user every row that will be signed by adding the unselected rows of
                // the touched documents to the selection.
                ExpandJournalSelection(lstAllePositionen);
            }

            if (lstAllePositionen.Any(n => string.IsNullOrWhiteSpace(n.Signator)) == false)
            {
                TMessageBox.Show("Sämtliche gewählte Belege sind bereits signiert.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (Data.Fixwerte.Parameter.DokumentenArchiv)
            {
                // Only rows whose Signator is exactly the empty string are checked here; signing
                // stops when none of them has a document.
                if (lstAllePositionen.Where(n => n.Signator== "").All(n => !n.HatDokument))
                {
                    TMessageBox.Show("Sämtlichen gewählten unsignierten Belegen sind keine Dokumente zugeordnet. Eine Signatur ist nicht möglich.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // Counts document groups skipped because CheckCanSignDokumentArchiv refused a
            // position; the count is reported after the transaction.
            var aussortieren = 0;

            var sd = new SignaturDialog();
            sd.Owner = this;
            sd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (sd.ShowDialog() == true)
            {
                using (var cm = new CursorManager(this, true))
                {
                    try
                    {
                        using (DAL.TORVANOREntities ve = DT.GetNewEntities())
                        using (var dbTransaction = DT.BeginTransaction(ve))
                        {
                            List<Position> lstPositionenVorhanden = null;
                            // Above 15 rows, all positions of the first row's year are loaded with
                            // one query and looked up in memory; with 15 rows or fewer, each
                            // position is queried on its own. With 16 rows, for example, only the
                            // single year query runs.
                            if (lstAllePositionen.Count > 15)
                            {
                                lstPositionenVorhanden = jbo.GetPositionenFromYear(ve, lstAllePositionen.FirstOrDefault().Jahr);
                            }

                            foreach (var bl in lstAllePositionen.GroupBy(n => n.BelegNr))
                            {
                                // The chosen user is loaded through this context, so the entity
                                // assigned below belongs to the same context that saves it.
                                var ben = ve.Benutzer.First(n => n.BenutzerNr == sd.Benutzer.BenutzerNr);
                                foreach (var jou in bl.ToList())
                                {
                                    Position pos = null;

                                    if (lstAllePositionen.Count > 15)
                                    {
                                        pos = lstPositionenVorhanden.FirstOrDefault(n => n.PositionNr == jou.PositionNr);
                                    }
                                    else
                                    {
                                        pos = jbo.GetPositionFromJournal(jou, ve);
                                    }

                                    if (pos != null)
                                    {
                                        var bOk = jbo.CheckCanSignDokumentArchiv(pos);
                                        if (!bOk)
                                        {
                                            aussortieren ++;
                                            // Leaves the inner loop, so the remaining positions of
                                            // this document are not signed and the counter rises
                                            // once for this document.
                                            break;
                                        }
                                        // Existing signatures and their timestamps are kept; only
                                        // empty signer fields are filled.
                                        if (pos.Beleg.Signator == null)
                                        {
                                            pos.Beleg.Signator = ben;
                                            pos.Beleg.Sig_Signator_Datum = DateTime.Now;
                                        }
                                        if (pos.Signator == null)
                                        {
                                            pos.Signator = ben;
                                            pos.Sig_Signator_Datum = DateTime.Now;
                                        }
                                    }
                                    else if (jou.IsInventurOrAbschluss())
                                    {
                                        // Rows without a position that are inventory or year-end
                                        // entries are signed on the closing record whose number
                                        // equals the document number.
                                        var abschluss = ve.Abschluss.FirstOrDefault(n => n.AbschlussNr == jou.BelegNr);
                                        if (abschluss != null)
                                        {
                                            abschluss.Signator = ben;
                                            abschluss.Sig_Signator_Datum = DateTime.Now;
                                        }
                                    }
                                }
                            }

                            // Changes from all documents are saved and committed together; an
                            // exception before these two calls skips both.
                            ve.SaveChanges();
                            dbTransaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Restores the normal cursor before the error dialog appears.
                        cm.ShowDefault();
                        ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Signieren von Belegen. Der komplette Signaturvorgang wurde rückgängig gemacht!");
                    }
                }

                if(aussortieren > 0)
                {
                    TMessageBox.Show("Unter den selektierten Belegen befinden sich Belege ohne zugeordnete Dokumente - diese wurden nicht signiert.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Reloads the journal for the current year so the new signers show up in the list.
                LoadJournalListView(UIBindingHelper.Current.GetJahrOrNowInt());
            }
        }

        /// <summary>
        /// Chooses the document groups that contain at least one selected row. A group also counts
        /// when its type is the partner of the selected type: Anbruch with KundenBeleg, and
        /// KorrekturAnbruch with KorrekturKundenBeleg. All rows of the chosen groups go into
        /// lstAllePositionen. The flag is only ever set to true here, never reset.
        /// </summary>
        private static List<IGrouping<string, VWJournal>> CheckAllBelegeMarkiert(List<VWJournal> lstBetroffene, List<IGrouping<string, VWJournal>> lstAlleBelege, ref bool bNichtAlleBelegzeilenMarkiert, out List<VWJournal> lstAllePositionen)
        {
            var lstBelege = lstAlleBelege.Where(n => n.Any(m =>
            lstBetroffene.Any(sel => 
            sel.BelegNummer == m.BelegNummer 
            && (sel.BelegArt == m.BelegArt 
            || m.BelegArt == (int)BelegArt.Anbruch && sel.BelegArt == (int)BelegArt.KundenBeleg
            || m.BelegArt == (int)BelegArt.KundenBeleg && sel.BelegArt == (int)BelegArt.Anbruch
            || m.BelegArt == (int)BelegArt.KorrekturAnbruch && sel.BelegArt == (int)BelegArt.KorrekturKundenBeleg
            || m.BelegArt == (int)BelegArt.KorrekturKundenBeleg && sel.BelegArt == (int)BelegArt.KorrekturAnbruch))))
            .ToList();

            lstAllePositionen = new List<VWJournal>();

            foreach(var bl in lstBelege)
            {
                foreach(var zeile in bl)
                {
                    // A row counts as selected only on an exact match of number, type and
                    // position, so rows from a partner-type group always set the flag.
                    if(lstBetroffene.Any(n => n.BelegNummer == zeile.BelegNummer && n.BelegArt == zeile.BelegArt && n.PositionNr == zeile.PositionNr) == false)
                    {
                        bNichtAlleBelegzeilenMarkiert = true;
                    }

                    lstAllePositionen.Add(zeile);
                }
            }

            return lstBelege;
        }
    
        /// <summary>
        /// Returns true when any item has a non-empty signer other than aktUser; otherwise returns
        /// the value passed in. For example, signers "", "a", "a" with aktUser "a" give back the
        /// incoming value, while adding "b" gives true. The parameter is passed by value, so the
        /// caller's variable is unchanged.
        /// </summary>
        private static bool CheckFalscherSignator(List<VWJournal> lst, string aktUser, bool bSignatorFalsch)
		{
            foreach (var item in lst)
            {
                if (!String.IsNullOrEmpty(item.Signator))
                {
                    if (item.Signator != aktUser)
                    {
                        bSignatorFalsch = true;
                        break;
                    }
                }
            }

            return bSignatorFalsch;
        }

        private void lvJournal_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Recomputes the enabled state of the journal ribbon buttons whenever the selection
            // changes.
            SetJournalRibbonIsEnabledStates();
        }

        /// <summary>
        /// Editing is possible only when exactly one row is selected and the permission rules in
        /// GetPermissionBelegBearbeiten allow it.
        /// </summary>
        private bool BelegBearbeitenEnabled(List<VWJournal> lstJouSelected)
        {
            if (lstJouSelected.Count == 0) return false;

            if (lstJouSelected.Count > 1)
            {
                return false;
            }
            else
            {
                return GetPermissionBelegBearbeiten(lstJouSelected);
            }
        }

        /// <summary>
        /// Correction needs exactly one row, dated in a year after the year of the last year-end
        /// closing. It is refused for closing entries, without booking permission, or when
        /// CheckKorrigierenMoeglich fails. For example, when the last closing falls in the same
        /// year as the row, the method returns false.
        /// </summary>
        private bool KorrekturBelegEnabled(List<VWJournal> lstJouSelected)
        {
            if (lstJouSelected.Count == 0) return false;
            if (lstJouSelected.Count > 1)
            {
                return false;
            }
            else
            {
                var vwJouSelected = lstJouSelected.FirstOrDefault();
                var dt = abo.GetDateOfLastJahresAbschluss();
                if (dt != null)
                {
                    if (dt.Abschlussdatum.Value.Year >= vwJouSelected.Datum.Year)
                    {
                        return false;
                    }
                }
                var isAbschluss = IsAbschluss(vwJouSelected);
                return (!isAbschluss && BLL.PermissionManager.GetPermissionBuchen() && CheckKorrigierenMoeglich(lstJouSelected, lstJouSelected.FirstOrDefault()));
            }
        }


        /// <summary>
        /// With several rows, one row whose Signator is exactly empty is enough to enable signing;
        /// with one row, that row itself must be unsigned. Both cases need the signing permission.
        /// </summary>
        private bool SignierenEnabled(List<VWJournal> lstJouSelected)
        {
            if (lstJouSelected.Count == 0) return false;
            if (lstJouSelected.Count > 1)
            {
                if (!BLL.PermissionManager.GetPermissionSignieren()) return false;

                return lstJouSelected.Any(n => n.Signator == "");
            }
            else
            {
                var vwJouSelected = lstJouSelected.FirstOrDefault();
                return (BLL.PermissionManager.GetPermissionSignieren() && vwJouSelected.Signator == "");
            }
        }

        /// <summary>
        /// Applies the same enable rules as the context menu, so the ribbon buttons and the menu
        /// items stay in step.
        /// </summary>
        internal void SetJournalRibbonIsEnabledStates()
        {
            var lstJouSelected = lvJournal.SelectedItems.OfType<VWJournal>().ToList();

            rbJournalBelegBearbeiten.IsEnabled = BelegBearbeitenEnabled(lstJouSelected);
            rbJournalKorrekturBeleg.IsEnabled = KorrekturBelegEnabled(lstJouSelected);
            rbJournalSignieren.IsEnabled = SignierenEnabled(lstJouSelected);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var lstJouSelected = lvJournal.SelectedItems.OfType<VWJournal>().ToList();

            cmiBelegBearbeiten.IsEnabled = BelegBearbeitenEnabled(lstJouSelected);
            cmiPositionKorrigieren.IsEnabled = KorrekturBelegEnabled(lstJouSelected);
            cmiSignaturSetzen.IsEnabled = SignierenEnabled(lstJouSelected);

            // The confirmation-reset entry and its separator are shown only to superusers.
            sepBelegRueckbestaetigen.Visibility = PermissionManagerUI.GetVB(BLL.PermissionManager.GetPermissionSuperuser());
            cmiBelegRueckbestaetigen.Visibility = PermissionManagerUI.GetVB(BLL.PermissionManager.GetPermissionSuperuser());
        }

        /// <summary>
        /// Expects at least one element, because index 0 is read before the count is checked.
        /// Non-closing rows need booking permission; closing rows need the inventory, year-end or
        /// superuser permission.
        /// </summary>
        private static bool GetPermissionBelegBearbeiten(List<VWJournal> lstJouSelected)
        {
            var isAbschluss = IsAbschluss(lstJouSelected[0]);

            if (lstJouSelected.Count == 1
                 && ((!isAbschluss && BLL.PermissionManager.GetPermissionBuchen())
                      ||
                     (isAbschluss && (BLL.PermissionManager.GetPermissionInventur() || BLL.PermissionManager.GetPermissionJahresabschluss() || BLL.PermissionManager.GetPermissionSuperuser()))
                    )
                 )
            {
                return true;
            }

            return false;
        }

        private static bool IsAbschluss(VWJournal vwJouSelected)
        {
            // Only the _EXT variants of inventory and year-end count here; plain Inventur and
            // Jahresabschluss rows are not treated as closings.
            return (vwJouSelected.BelegArt == (int)BelegArt.Jahresabschluss_EXT || vwJouSelected.BelegArt == (int)BelegArt.Inventur_EXT);
        }

        /// <summary>
        /// Correction is refused for rows that are already corrected or are corrections themselves,
        /// for correction document types, and for document lines.
        /// </summary>
        private bool CheckKorrigierenMoeglich(List<VWJournal> lstJouSelected, VWJournal jou)
        {
            return lstJouSelected.Count == 1
                && jou.KorrigiertVonRef == null
                && jou.KorrigiertRef == null
                && jou.BelegArt != (int)BelegArt.KorrekturBeleg
                && jou.BelegArt != (int)BelegArt.KorrekturAnbruch
                && !jou.IstDokuZeile
                ;
        }

        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //immer zum jahrcombo wechseln und focus setzen
            cmbJahrJournal.Focus();
            // Marks the mouse event as handled so the click does not reach the controls inside the
            // panel.
            e.Handled = true;
        }

        #region Druckvorschau

        private void tabDruckvorschau_Selected(object sender, RoutedEventArgs e)
        {
            // Stores the ribbon's selected tab in lastSelected; CloseDruckvorschau selects it
            // again.
            lastSelected = rbnMenu.SelectedItem as TabItem;
        }

        private void btnCloseDruckvorschau_Click(object sender, RoutedEventArgs e)
        {
            CloseDruckvorschau();
        }

        /// <summary>
        /// Empties the viewer, hides the preview tab and goes back to the remembered tab.
        /// </summary>
        private void CloseDruckvorschau()
        {
            viewer.Clear();
            tabDruckvorschau.Visibility = PermissionManagerUI.GetVB(false);
            rbnMenu.SelectedItem = lastSelected;           
        }

        /// <summary>
        /// Runs on the dispatcher because the event can arrive from a worker thread. The viewer is
        /// chosen by the list type of the event's business object.
        /// </summary>
        private void ShowCreatedDocument(object o, ListenEventArgs e)
        {
            var document = e.Document;
            var currentLBO = e.ListenBO;

            if (document != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        var fixedSeq = document.GetFixedDocumentSequence();

                        var docvi = GetDocumentViewer(currentLBO.AktuelleListe);

                        docvi.Document = fixedSeq;

                        docvi.JobName = currentLBO.GetPrintTicketName();

                        docvi.XpsDocument = document;
                        docvi.XPSBytes = currentLBO.GetDocumentBytes();

                        // A partial document makes the viewer blink; a complete one stops the
                        // blinking.
                        if (e.PartOnly)
                        {
                            docvi.StartBlinking();
                        }
                        else
                        {
                            docvi.StopBlinking();
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (System.Windows.Markup.XamlParseException) { }
                    catch (System.Xaml.XamlParseException) { }

                    // Disposed-object and XAML parse errors are swallowed above, so the throbber,
                    // status and grid visibility are still reset afterwards.
                    StopListenThrobber(currentLBO.AktuelleListe);
                    UpdateStatus(this, new StatusChangedEventArgs("", 0, e.ListenArt));
                    Set_GridRezeptkontrolleHelper_Visibility();
                }));                
            }
        }
        
        /// <summary>
        /// Sends the generated document to the printer with the business object's print dialog and
        /// ticket name, then clears the status of that list type.
        /// </summary>
        private void PrintCreatedDocument(object o, ListenEventArgs e)
        {
            var lbo = o as ListenBO;
            var document = e.Document;
         
            if (lbo.PrintDialog != null)
            {
                BLL.XpsPrinter.PrintDocument(document, lbo.PrintDialog, lbo.GetPrintTicketName());
            }
            else
            {
                BLL.XpsPrinter.PrintDocument(document, lbo.PrintDialog, lbo.GetPrintTicketName());
            }

            if (e != null)
            {
                UpdateStatus(this, new StatusChangedEventArgs("", 0, e.ListenArt));
            }
        }

        /// <summary>
        /// Restores the arrow cursor on the UI thread first, then shows the preview.
        /// </summary>
        private void StopCursor_PreviewCreatedDocument(object o, ListenEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
            }));
            PreviewDocument(o as ListenBO, e.Document, e);
        }

        private void PreviewCreatedDocument(object o, ListenEventArgs e)
        {
            PreviewDocument(o as ListenBO, e.Document, e);
        }

        /// <summary>
        /// Falls back to the lbo field when no business object is passed, and asks it for the
        /// document when none is given. A missing document only clears the viewer and leaves the
        /// preview tab as it is.
        /// </summary>
        private void PreviewDocument(ListenBO listenbo = null, XpsDocument xdoc = null, ListenEventArgs e = null)
        {
            Dispatcher.Invoke(() =>
            {
                // HardCopy doc
                var document = xdoc ?? (listenbo ?? lbo).GetXpsDocument();
                if (document == null)
                {
                    viewer.XpsDocument = null;
                    viewer.Document = null;
                    return;
                }

                var fixedSeq = document.GetFixedDocumentSequence();

                // Makes the preview tab visible and selects it before the document is set.
                tabDruckvorschau.Visibility = System.Windows.Visibility.Visible;
                tabDruckvorschau.IsSelected = true;
                viewer.ScrollToTop();

                viewer.Document = fixedSeq;

                viewer.JobName = (listenbo ?? lbo).GetPrintTicketName();

                viewer.XpsDocument = document;
                viewer.XPSBytes = (listenbo ?? lbo).GetDocumentBytes();

                viewer.ScrollToTop();

                StopJournalThrobber();
                if (e != null)
                {
                    UpdateStatus(this, new StatusChangedEventArgs("", 0, e.ListenArt));
                }

                // A short-lived thread waits 250 ms and then moves focus to the dummy text box
                // through the dispatcher, so the focus change happens after this dispatcher call
                // has finished.
                Thread updateWnd = new Thread(() =>
                {
                    Thread.Sleep(250);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        DummyTextBoxDruckvorschau.Focus();
                    }));
                }
                );

                updateWnd.Start();
            }
            );
        }

        /// <summary>
        /// Resets the cursor on the UI thread and lets pending Windows Forms messages be processed.
        /// </summary>
        private void PrintFinished(object o, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                System.Windows.Forms.Application.DoEvents();
            }));
        }

        #endregion //Druckvorschau

        #region Journal
        private void rbJournalDrucken_Click(object sender, RoutedEventArgs e)
        {
            // Shows a starting status of 1 percent before the full journal list for the current
            // year is created.
            UpdateStatus(this, new StatusChangedEventArgs("Bereite Daten auf ...", 1, BLL.ListenArt.Journal));

            CreateCurrentList(BLL.ListenArt.Journal, UIBindingHelper.Current.GetLastOfCurrentYear());
        }

        private void rbJournalAuswahlDrucken_Click(object sender, RoutedEventArgs e)
        {
            PrintSelectedBelege();
        }

        /// <summary>
        /// Prints the selected documents in full, widening the selection to all of their rows
        /// first.
        /// </summary>
        private void PrintSelectedBelege()
        {
            StartJournalThrobber();

            // The list source and the selection are read here on the UI thread, before the worker
            // thread starts.
            var lstAll = (lvJournal.ItemsSource as TList<VWJournal>).ToList();
            
            var lstSelected = lvJournal.SelectedItems.OfType<VWJournal>().ToList();
            if (lstSelected.Count == 0)
            {
                StopJournalThrobber();
                TMessageBox.Show("Bitte wählen Sie Belege aus!", "JALVORA Suchtmittelnachweis");
                return;
            }

            Thread tr = new Thread(new ThreadStart(() =>
            {
                // Status updates at 20, 30 and 40 percent pass through UpdateStatusSync, because
                // the worker may not touch the window directly.
                UpdateStatusSync("Bereite Daten auf ...", 20, BLL.ListenArt.SelektiverJournalDruck);

                var lstBelege = lstAll.GroupBy(n => n.BelegNummer.ToString() + " " + n.BelegArt.ToString());

                UpdateStatusSync("Bereite Daten auf ...", 30, BLL.ListenArt.SelektiverJournalDruck);

                bool bNichtAlleBelegzeilenMarkiert = false;
                List<VWJournal> lstAlleBetroffenen;

                CheckAllBelegeMarkiert(lstSelected, lstBelege.ToList(), ref bNichtAlleBelegzeilenMarkiert, out lstAlleBetroffenen);

                UpdateStatusSync("Bereite Daten auf ...", 40, BLL.ListenArt.SelektiverJournalDruck);

                Dispatcher.Invoke(new Action(() => 
                { 
                    // Selection changes must run on the dispatcher because the ListView belongs to
                    // the UI thread.
                    ExpandJournalSelection(lstAlleBetroffenen);
                }));

                CreateCurrentList(BLL.ListenArt.SelektiverJournalDruck, UIBindingHelper.Current.GetLastOfCurrentYear(), lstAlleBetroffenen);
            }
            ));
            // The worker thread is set to STA before it starts, as WPF objects created on it
            // require.
            tr.SetApartmentState(ApartmentState.STA);
            tr.Start();
        }
    
        /// <summary>
        /// Blocks the calling thread until the status has been updated on the UI thread.
        /// </summary>
        private void UpdateStatusSync(string status, double percent, BLL.ListenArt la)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                UpdateStatus(this, new StatusChangedEventArgs(status, percent, la));
            }));
        }

        /// <summary>
        /// Adds only rows that are not yet selected, so nothing is added twice and the existing
        /// selection stays.
        /// </summary>
        private void ExpandJournalSelection(List<VWJournal> lstAlleBetroffenen)
        {
            foreach(var jou in lstAlleBetroffenen)
            {
                if(lvJournal.SelectedItems.Contains(jou) == false)
                {
                    lvJournal.SelectedItems.Add(jou);
                }
            }
        }

        /// <summary>
        /// Uses the same selective print path as the ribbon button.
        /// </summary>
        private void cmiBelegDrucken_Click(object sender, RoutedEventArgs e)
        {
            PrintSelectedBelege();
        }

        #endregion //Journal
    }
}
