/*
 * Handles part of the main ribbon window: switching ribbon tabs, maintaining parameters, logging
 * into the real or the practice (Übungs) database, and loading the journal list. A tab change
 * keeps the ribbon radio buttons in line with their tab items, then loads and focuses the matching
 * view. Login checks credentials through PermissionManager, then either starts practice mode
 * through UebungsDialog or updates the UI and runs follow-up checks. The journal is loaded by
 * LoadJournalListView on a worker thread started by LoadJournalWithThread, with every UI access
 * marshalled through Dispatcher.Invoke. The fields _JournalJahr, _JournalJahrCS, _LastYear and
 * _JournalStatusUpdateCS decide whether a call reloads everything, only refreshes status columns,
 * or does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using BelveDex;
using DraleRia;
using FensaRex.Dialoge;
using BLL;
using DAL;
using DAL.ViewKlassen;
using Microsoft.Win32;
using Ribbon.Ribbon;

namespace FensaRex
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        #region Parameter

        private void rbnMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly added item counts; rt stays null when the selection was cleared
            // or the item is not a RibbonTab, and then no branch below runs.
            Ribbon.Ribbon.RibbonTab rt = e.AddedItems.Count > 0 ? e.AddedItems[0] as Ribbon.Ribbon.RibbonTab : null;
            if (rt != null)
            {
                if (rt == rtStart)
                {
                    tbLoginApothekenName.Text = DraleRia.Fixwerte.Parameter.Name;
                }
                else
                {
                    // Tabs registered in lstRibbonRadioButtonTabItemZuordnung link each ribbon
                    // radio button (RRB) to a TabItem (TI); the other tabs are handled by the
                    // else-if branches.
                    if (lstRibbonRadioButtonTabItemZuordnung.Any(n => n.RT == rt))
                    {
                        List<TabZuordnung> lstTApplyTo = lstRibbonRadioButtonTabItemZuordnung.Where(n => n.RT == rt).ToList();

                        if (lstTApplyTo.Count > 0)
                        {
                            // A radio button is checked only when none of this tab's buttons is
                            // checked yet, so a choice the user already made is kept.
                            if (lstTApplyTo.All(n => n.RRB.IsChecked == false))
                            {
                                foreach (TabZuordnung tzSelected in lstTApplyTo)
                                {
                                    // The TabItem that is already selected and visible wins first;
                                    // the break stops after one button, because these radio
                                    // buttons are meant to allow one checked at a time.
                                    if (tzSelected.TI.IsSelected && tzSelected.TI.Visibility == Visibility.Visible)
                                    {
                                        tzSelected.RRB.IsChecked = true;
                                        break;
                                    }
                                }

                                // Fallback when no visible TabItem was selected: check the first
                                // visible radio button; if none is visible, all stay unchecked.
                                if (lstTApplyTo.All(n => n.RRB.IsChecked == false))
                                {
                                    TabZuordnung tzFirstVisible = lstTApplyTo.FirstOrDefault(n => n.RRB.Visibility == Visibility.Visible);
                                    if (tzFirstVisible != null)
                                    {
                                        tzFirstVisible.RRB.IsChecked = true;
                                    }
                                }
                            }
                        }

                        // OrderByDescending on a bool puts true first, so the mapping whose
                        // TabItem is selected comes ahead of the rest; with no selected TabItem,
                        // the first mapping in list order is taken.
                        TabZuordnung tz = lstRibbonRadioButtonTabItemZuordnung.Where(n => n.RT == rt).OrderByDescending(n => n.TI.IsSelected).FirstOrDefault();
                        DoOnlyLoadData(tz.RRB);       
                
                        if (tz != null)
                        {
                            FocusTabZuordnung(tz);
                        }
                    }
                    else if (rt == rtJournal)
                    {
                        tiJournal_Selected(null, null);
                    }
                    else if (rt == tabDruckvorschau)
                    {
                        tiDruckvorschau.IsSelected = true;
                    }
                }
            }

            // Runs after the tab handling for any of the three journal-related tabs; a null rt
            // matches none of them.
            if (rt == rtJournal || rt == rtBuchen || rt == rtListen)
            {
                FillJournalComboBox(false);
            }
        }

        private void ambParameter_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the shared _pbo created in LoadParameter and edits the same
            // DraleRia.Fixwerte.Parameter object that the rest of the window reads.
            Window w = new Dialoge.ParameterPflege(DraleRia.Fixwerte.Parameter, this.ambParameter.IsDialogReadOnly, _pbo);
            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            w.Owner = this;
            w.ShowDialog();
            // Everything below runs after the modal dialog closes, whatever the user chose,
            // because parameter changes can affect defaults, stock display, license and journal
            // contents.
            using (new CursorManager(this))
            {
                // Clearing the stored marker makes the comparison in LoadJournalListView fail, so
                // the journal is rebuilt in full even if the marker from GetJournalSMStammCS has
                // not changed.
                _JournalJahrCS = "";
                LoadJournalListView(UIBindingHelper.Current.GetJahrOrNowInt());
                SetStandardBelegDatumDefaults();
                SetStandardLieferant();
                SetLagerstandsanzeige();
                if (_BuchungsstatusInfo.Selected != null && _BuchungsstatusInfo.Selected.cboBelegSuchtmittel != null)
                {
                    // force reload of BelegSuchtmittel with potentially changed Inhaltdeklaration or PackungsgroesseVip
                    LoadBelegSuchtmittel(_BuchungsstatusInfo.Selected, _BuchungsstatusInfo.Selected.cboBelegSuchtmittel, _BuchungsstatusInfo.Selected.txtBelegDatum, this.GetBelegBO(), false);
                }
                CheckCanDoInventur();
                CheckCanDoJahresabschluss();

                // The license is initialised again because it is derived from the parameters that
                // may just have been edited.
                DraleRia.Fixwerte.InitLicense();
            }
        }

        private void ambKennwortAendern_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally for the user currently logged in through PermissionManager.
            Window w = new Dialoge.KennwortAendern(PermissionManager.CurrentUser);
            w.Owner = this;
            w.ShowDialog();
        }

        private void ambBeenden_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills DraleRia.Fixwerte.Parameter and ParameterEntities and keeps _pbo for later use in
        /// ambParameter_Click; code that reads Fixwerte.Parameter depends on this having run first.
        /// </summary>
        private void LoadParameter()
        {
            _pbo = BLL.BusinessObjectFactory.CreateParameterBO();
            // Log lines written while the parameters are read are tagged with "LoadParameter".
            DraleRia.Fixwerte.Parameter = _pbo.GetParameter(new DAL.AnyConnectionHelper.dlgSchreibeLog(sMessage => DAL.Logging.WriteMessage("LoadParameter", sMessage)));
            DraleRia.Fixwerte.ParameterEntities = _pbo.GetEntities();
            DraleRia.Fixwerte.InitLicense();
        }
        #endregion

        #region Anmelden
        private void btnAnmelden_Click(object sender, RoutedEventArgs e)
        {
            // Any exception during login shows an error and returns, so the follow-up checks after
            // the try block run only after a login that got that far.
            try
            {
                using (CursorManager cm = new CursorManager(this))
                {
                    Benutzer BenutzerEchtdaten;
                    bool ValidEchtdatenLogin;
                    bool IsInaktiv;
                    // TryLogin only checks the credentials against the real data and reports
                    // through out values; the actual login happens later through
                    // PermissionManager.Login or the practice-mode start.
                    PermissionManager.TryLogin(this.txtBenutzer.Text, this.txtPasswort.Password, out BenutzerEchtdaten, out ValidEchtdatenLogin, out IsInaktiv);
                    if (IsInaktiv)
                    {
                        // The UI thread is held for 600 ms before the message, so every rejected
                        // attempt takes at least that long; ShowDefault resets the wait cursor so
                        // the message box is not shown under it.
                        Thread.Sleep(600);
                        cm.ShowDefault();
                        ExceptionManager.ShowErrorWithOK("Der Benutzer ist deaktiviert!");
                    }
                    else if (!ValidEchtdatenLogin)
                    {
                        Thread.Sleep(600);
                        cm.ShowDefault();
                        ExceptionManager.ShowErrorWithOK("Der Benutzername und/oder das Kennwort ist falsch!");
                    }

                    // On failure the focus goes to the field to correct: the user name box if it
                    // is empty, otherwise the password box, with its text selected so it can be
                    // typed over.
                    if (!ValidEchtdatenLogin)
                    {
                        if (String.IsNullOrEmpty(txtBenutzer.Text))
                        {
                            txtBenutzer.Focus();
                            txtBenutzer.SelectAll();
                        }
                        else
                        {
                            txtPasswort.Focus();
                            txtPasswort.SelectAll();
                        }
                        return;
                    }

                    // When the program is already in practice mode, the login goes straight into
                    // practice mode; StartModus gets false as its first argument here, while
                    // btnUeben_Click passes true.
                    if (DALFixwerte.UebungsModus)
                    {
                        DocumentManager.ClientAliveSystem_Die(); // altes Ding nicht verwenden, wechsel führt sonst zu exit
                        UebungsDialog.StartModus(false, this.txtBenutzer.Text, this.txtPasswort.Password, cm);
                    }
                    else
                    {
                        Tuple<bool, bool> loginResult = PermissionManager.Login(this.txtBenutzer.Text, this.txtPasswort.Password);
                        // Item1 is true for a successful login and Item2 for an expired one; only
                        // a login that succeeded and is not expired updates the UI, anything else
                        // returns before the follow-up checks.
                        if (loginResult.Item1/*isLogin*/ && !loginResult.Item2/*abgelaufen*/)
                        {
                            PermissionManagerUI.HideLogin();
                            PermissionManagerUI.UpdateAllPermissions();

                            // Order matters: the login panel is hidden and permissions are applied
                            // before the title, practice-mode display and last-login time are
                            // updated.
                            mcb.ResetUIAfterLogin();

                            SetTitle();
                            SetUebungsmodusVisibility();
                            SPAccess.SetLastLogin(PermissionManager.CurrentUser.BenutzerNr);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Login!");
                return;
            }
            // Follow-up checks run in this order after a successful login, ending with a delayed
            // journal selection.
            CheckAbschluss(); 
            CheckSicherung();
            CheckLoadJournal(this.cmbJahrJournal, false);
            CheckFirstLoginWithNewVersion(PermissionManager.CurrentUser.BenutzerNr);
            CheckKontrollListe();
            SelectJournalDelayed();
        }

        /// <summary>
        /// Practice login: the same credentials are checked twice, against the real database and
        /// with the last argument true against the practice database, and the two results plus the
        /// state of the practice database pick the path.
        /// </summary>
        private void btnUeben_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (CursorManager cm = new CursorManager(this))
                {
                    Benutzer BenutzerEchtdaten;
                    bool ValidEchtdatenLogin;
                    bool IsInaktiv;
                    PermissionManager.TryLogin(this.txtBenutzer.Text, this.txtPasswort.Password, out BenutzerEchtdaten, out ValidEchtdatenLogin, out IsInaktiv);
                    Benutzer BenutzerUebungsmodus;
                    bool ValidUebungsdatenLogin;
                    bool IsInaktiv2;
                    PermissionManager.TryLogin(this.txtBenutzer.Text, this.txtPasswort.Password, out BenutzerUebungsmodus, out ValidUebungsdatenLogin, out IsInaktiv2, true);
                    // Only when both checks fail is the login rejected, with the inactive message
                    // taking priority, as in btnAnmelden_Click.
                    if (!ValidEchtdatenLogin && !ValidUebungsdatenLogin)
                    {
                        if (IsInaktiv)
                        {
                            Thread.Sleep(600);
                            cm.ShowDefault();
                            ExceptionManager.ShowErrorWithOK("Der Benutzer ist deaktiviert!");
                        }
                        else
                        {
                            Thread.Sleep(600);
                            cm.ShowDefault();
                            ExceptionManager.ShowErrorWithOK("Der Benutzername und/oder das Kennwort ist falsch!");
                        }
                        if (String.IsNullOrEmpty(txtBenutzer.Text))
                        {
                            txtBenutzer.Focus();
                            txtBenutzer.SelectAll();
                        }
                        else
                        {
                            txtPasswort.Focus();
                            txtPasswort.SelectAll();
                        }
                        return;
                    }

                    // Befuellt tells whether the practice database holds data, DBInVerwendung
                    // whether it is in use; Datum is shown in the messages as the last booking.
                    DUebungsModusCreate.ExistsUebungsDBResult exists = DUebungsModusCreate.ExistsUebungsDB();

                    // Valid in both databases: the four combinations of Befuellt and
                    // DBInVerwendung are handled one by one below.
                    if (ValidUebungsdatenLogin && ValidEchtdatenLogin)
                    {
                        // typischer Startvorgang
                        if (exists.Befuellt && exists.DBInVerwendung)
                        {
                            // ideal: Di Übungsdatenbank ist eh schon in Verwendung (=wahrscheinlich schon zuhause anmeldet) und der 2. Benutzer will sich auch anmelden, dann geht das. Es kann Fehler produzieren, wenn mehrere Anwender den gleichen Übungsbenutzer verwenden und auf dem gleichen Beleg im Übungsmodus arbeiten (Stichwort Clientalivesystem vs 3-minutes intervall discard)
                            if (System.Windows.MessageBoxResult.OK == TMessageBox.Show("Die Übungsdatenbank ist befüllt (letzte Buchung am " + exists.Datum + ") und gerade in Verwendung. Klicken Sie OK, um sich anzumelden!", "JALVORA Suchtmittelnachweis", System.Windows.MessageBoxButton.OKCancel))
                            {
                                cm.ShowWait();
                                // The practice credentials are checked again right before
                                // switching; on false the message has already been shown and the
                                // switch is cancelled.
                                if (!CheckUebungsDBCredentials(cm))
                                {
                                    return;
                                }
                                DocumentManager.ClientAliveSystem_Die(); // altes Ding nicht verwenden, wechsel führt sonst zu exit
                                UebungsDialog.StartModus(true, this.txtBenutzer.Text, this.txtPasswort.Password, cm);
                            }
                            else
                            {
                                return;
                            }
                        }
                        else if (exists.Befuellt && !exists.DBInVerwendung)
                        {
                            // Yes ("Gleich üben") uses the existing practice data; No ("Vorher
                            // kopieren") opens UebungsDialog, which gets the credentials and the
                            // cursor manager.
                            if (System.Windows.MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Die Übungsdatenbank ist befüllt und gerade nicht in Verwendung. " +
                                "\r\nMöchten Sie mit der bestehenden Datenbank (letzte Buchung am " + exists.Datum + ") üben, oder die aktuelle Echtdatenbank vorher in die Übungsdatenbank kopieren?"
                                , "JALVORA Suchtmittelnachweis", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes, "Gleich üben", "Vorher kopieren"))
                            {
                                cm.ShowWait();
                                if (!CheckUebungsDBCredentials(cm))
                                {
                                    return;
                                }
                                DocumentManager.ClientAliveSystem_Die(); // altes Ding nicht verwenden, wechsel führt sonst zu exit
                                UebungsDialog.StartModus(true, this.txtBenutzer.Text, this.txtPasswort.Password, cm);
                            }
                            else
                            {
                                UebungsDialog ud2 = new UebungsDialog(cm);
                                ud2.Owner = this;
                                ud2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                ud2.Username = this.txtBenutzer.Text;
                                ud2.Password = this.txtPasswort.Password;
                                // The method returns only if the dialog did not close with true
                                // and Success is false; either signal lets execution reach the end
                                // of the block.
                                if (ud2.ShowDialog() != true && !ud2.Success)
                                {
                                    return;
                                }
                            }
                        }
                        else if (!exists.Befuellt && exists.DBInVerwendung)
                        {
                            // kann ja nicht sein, dass eine leere Abfragetabelle gerade in Verwendung ist - ist doch sowieso immer leer, wenn Programmstart
                            cm.ShowWait();
                            UebungsDialog.StartModus(true, this.txtBenutzer.Text, this.txtPasswort.Password, cm);
                        }
                        else if (!exists.Befuellt && !exists.DBInVerwendung)
                        {
                            // bei diesem Benutzer wurde noch nie Übungsmodus gestartet bzw. eine leere Datenbank
                            UebungsDialog ud2 = new UebungsDialog(cm);
                            ud2.Owner = this;
                            ud2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            ud2.Username = this.txtBenutzer.Text;
                            ud2.Password = this.txtPasswort.Password;
                            if (ud2.ShowDialog() != true && !ud2.Success)
                            {
                                return;
                            }
                        }
                        // dann weiter unten 
                    }
                    else if (ValidEchtdatenLogin)
                    {
                        // Valid only in the real database: the user has to get into the practice
                        // database through UebungsDialog, which is refused while that database is
                        // in use.
                        if (exists.DBInVerwendung)
                        {
                            TMessageBox.ShowError("Eine Anmeldung mit Ihrem Benutzer ist nur in der Echtdatenbank möglich, die Übungsdatenbank wird jedoch gerade verwendet. Die Echtdatenbank kann deshalb nicht automatisch in die Übungsdatenbank kopiert werden. Bitten Sie den anderen Benutzer in der Übungsdatenbank Ihren Benutzer anzulegen / Ihr Kennwort rückzusetzen, oder probieren Sie die Anmeldung in einer Minute nochmals, sofern der andere Benutzer den Übungsmodus bereits verlassen hat.", "JALVORA Suchtmittelnachweis");
                        }
                        else
                        {
                            cm.ShowWait();
                            UebungsDialog ud2 = new UebungsDialog(cm);
                            ud2.Owner = this;
                            ud2.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            ud2.Username = this.txtBenutzer.Text;
                            ud2.Password = this.txtPasswort.Password;
                            // The dialog result is not evaluated in this branch; the method ends
                            // after the dialog in both cases.
                            ud2.ShowDialog();
                        }
                    }
                    else if (ValidUebungsdatenLogin)
                    {
                        // nur Übungsbenutzer gefunden, im Übungsmodus starten
                        cm.ShowWait();
                        DocumentManager.ClientAliveSystem_Die(); // altes Ding nicht verwenden, wechsel führt sonst zu exit
                        UebungsDialog.StartModus(true, this.txtBenutzer.Text, this.txtPasswort.Password, cm);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Login!");
                return;
            }
        }

        /// <summary>
        /// Repeats the practice-database login check from btnUeben_Click and reports problems
        /// itself; true means the caller may switch databases.
        /// </summary>
        private bool CheckUebungsDBCredentials(CursorManager cm)
        {
            Benutzer BenutzerUebungsmodus;
            bool ValidUebungsdatenLogin;
            bool IsInaktiv2;
            PermissionManager.TryLogin(this.txtBenutzer.Text, this.txtPasswort.Password, out BenutzerUebungsmodus, out ValidUebungsdatenLogin, out IsInaktiv2, true);

            // An inactive user gets its own message before the general invalid-login message; the
            // cursor is reset first so the message is not shown under the wait cursor.
            if (IsInaktiv2)
            {
                cm.ShowDefault();
                TMessageBox.ShowError("Der Benutzer ist in der Übungsdatenbank deaktiviert!", "JALVORA Suchtmittelnachweis");
                return false;
            }
            else if (!ValidUebungsdatenLogin)
            {
                cm.ShowDefault();
                TMessageBox.ShowError("Eine Anmeldung ist mit diesen Benutzerdaten in der Übungsdatenbank nicht möglich!", "JALVORA Suchtmittelnachweis");
                return false;
            }
            return true;
        }
        #endregion

        #region Journal
        private bool IsJournalLoaded { get; set; } 

        /// <summary>
        /// Called on a worker thread from LoadJournalWithThread and directly from
        /// ambParameter_Click, so every UI access goes through Dispatcher.Invoke while the database
        /// reads run on the calling thread.
        /// </summary>
        internal void LoadJournalListView(int jahr)
        {
            // A change of year shows the throbber at once and records the new year; the stored
            // marker is not cleared here and is compared below as usual.
            if (jahr != _JournalJahr)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    SetNoJournalzeilenInfoVisibilityHidden();

                    StartJournalThrobber();
                });
                _JournalJahr = jahr;
            }

            // The marker from GetJournalSMStammCS stands for the journal state of this year; if it
            // matches the last fully loaded one, only the status columns are refreshed.
            string sNewCS = ViewAccess.GetJournalSMStammCS(jahr);

            // eigenes Journal => bitte updaten zum Journal mit letzter Änderung
            // eigenes Journal schon geladen, dann nicht nochmals laden

            if (sNewCS == _JournalJahrCS)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    UpdateBelegConfStatusInJournal();
                });
                return;
            }

            // Resetting to 0 makes the next UpdateBelegConfStatusInJournal request status updates
            // from the start, since the rows are about to be replaced.
            _JournalStatusUpdateCS = 0;


            // Änderung im Journal ist passiert - nur wenn der Check überhaupt Änderungen detektiert

            if (!sNewCS.StartsWith("0 "))
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    StartJournalThrobber();
                    SetNoJournalzeilenInfoVisibilityHidden();

                    Beleg.Init();
                });
            }

            bool bProcessGestohlen = false;
            // The radio button is read on the UI thread; the value decides whether GetJournalData
            // already does the Gestohlen post-processing off the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                bProcessGestohlen = rbJournalRegistrierte.IsChecked == true;
            });
            DraleRia.TList<DAL.ViewKlassen.VWJournal> posList = GetJournalData(jahr, bProcessGestohlen);


            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                // Row colours: the background comes from the document type, and the text is black
                // for normal documents and red for correction documents.
                for (int i = 0; i < posList.Count; i++)
                {
                    VWJournal vsj = posList[i];
                    vsj.Background= Beleg.GetBackground(vsj.BelegArt);
                    if (Beleg.IsNotKorrekturbeleg(vsj.BelegArt))
                    {
                        vsj.ForegroundBrush = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        vsj.ForegroundBrush = System.Windows.Media.Brushes.Red;
                    }
                }
            });

            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                // The current selection is saved before ItemsSource is replaced, because replacing
                // it loses the selected items.
                var lastSelected = lvJournal.SelectedItems.OfType<VWJournal>().ToList();
                // The handler removes itself once containers are generated, so each reload adds it
                // for exactly one restore pass.
                lvJournal.ItemContainerGenerator.StatusChanged += lvJournal_ItemContainerGenerator_StatusChanged;                
                if (lastSelected.Count > 0)
                {
                    // Only the first saved item is matched, by PositionNr; no match sets
                    // SelectedItem to null.
                    lvJournal.SelectedItem = posList.FirstOrDefault(n => n.PositionNr == lastSelected.FirstOrDefault().PositionNr);
                }                

                // The JournalNr values of all saved items are kept for the container handler,
                // which selects every matching row after the list is rebuilt.
                lstSelectedJournal = new HashSet<int>(lastSelected.Select(n => n.JournalNr).ToList());

                // If the radio button was checked after it was read above, the Gestohlen step is
                // done here on the UI thread, so the list shown always matches the current radio
                // button state.
                if (rbJournalRegistrierte.IsChecked == true && bProcessGestohlen == false)
                {
                    BLL.JournalHelper.PostProcessJournalGestohlen(posList);
                }
                // Automatic selection of the first item is turned off while the source is swapped,
                // so it does not override the selection being restored, and turned on again
                // afterwards.
                lvJournal.AutoSelectFirstItem = false;
                lvJournal.ItemsSource = null;
                lvJournal.ItemsSource = new TList<VWJournal>(posList);
                lvJournal.AutoSelectFirstItem = true;
                SetNoJournalzeilenInfoVisibility();
                SetJournalRibbonIsEnabledStates();                
                StopJournalThrobber();
                lvJournal.Focus();
                // The marker is stored only at the very end; if anything before this fails, the
                // next call finds a different marker and loads everything again.
                _JournalJahrCS = sNewCS;
            });
        }

        /// <summary>
        /// Runs on the UI thread and updates only the HCStatus of rows already shown, without
        /// reloading the journal.
        /// </summary>
        private void UpdateBelegConfStatusInJournal()
        {
            var lst = SPAccess.BelegConfGetStatusUpdates(_JournalStatusUpdateCS);
            if (lst.Count == 0)
            {
                return;
            }
            // Keyed by Item1, the BelegConfNr; each Item1 must be unique in lst, because
            // Dictionary.Add throws on a repeated key.
            var dictFound = new Dictionary<int, Tuple<int, int, long>>();
            for (int i = 0; i < lst.Count; i++)
            {
                dictFound.Add(lst[i].Item1, lst[i]);
            }
            if (lvJournal != null && lvJournal.ItemsSource!=null)
            {
                var vsjList = lvJournal.ItemsSource.OfType<VWJournal>().ToList();
                foreach (var vsj in vsjList)
                {
                    // Rows with HCStatusInt of -1 are left out, and so are rows whose BelegConfNr
                    // has no update.
                    if (vsj.HCStatusInt!=-1 && dictFound.ContainsKey(vsj.BelegConfNr))
                    {
                        vsj.HCStatus = ViewAccess.GetHCStatus(dictFound[vsj.BelegConfNr].Item2);
                        vsj.HCStatusChanged();
                    }
                }
                // The highest Item3 becomes the starting point for the next request; for updates
                // with Item3 5, 9 and 7 it becomes 9. With no ItemsSource the value is not
                // advanced, so the same updates are requested again next time.
                _JournalStatusUpdateCS = lst.Max(n => n.Item3);
            }
        }

        /// <summary>
        /// Subscribed in LoadJournalListView; it waits for ContainersGenerated, because items can
        /// only be added to SelectedItems reliably once their containers exist.
        /// </summary>
        private void lvJournal_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator icg = sender as ItemContainerGenerator;
            if (icg != null)
            {
                if (icg.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // Unsubscribes at once, so later regenerations, for example from scrolling, do
                    // not change the selection again.
                    icg.StatusChanged -= lvJournal_ItemContainerGenerator_StatusChanged;
                    if (lstSelectedJournal != null)
                    {
                        var vsjList = lvJournal.ItemsSource.OfType<VWJournal>().ToList();
                        foreach (var vsjFound in vsjList.Where(n => lstSelectedJournal.Contains(n.JournalNr)).ToList())
                        {
                            lvJournal.SelectedItems.Add(vsjFound);
                        }
                        // Setting it to null marks the saved selection as used, so a later call
                        // does not apply it a second time.
                        lstSelectedJournal = null;
                    }
                    // If none of the previous rows still exists, the first row is selected so the
                    // journal is never shown without a selection while it has items.
                    if (lvJournal.SelectedItems.Count == 0 && lvJournal.Items.Count > 0)
                    {
                        lvJournal.SelectedItems.Add(lvJournal.Items[0]);
                    }
                }
            }
        }

        private void SetNoJournalzeilenInfoVisibilityHidden()
        {
            panJournalNoFilterResultInformation.Visibility = Visibility.Hidden;
            panJournalNoDataAvailableInformation.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Zeigt Meldungen die darüber informieren, warum Zeilen im Journal fehlen:
        /// Durch einen gesetzten Jahreswert in den Benutzerparameters
        /// Durch Filterfunktionalität (Artikelname enthalten)
        /// </summary>
        private void SetNoJournalzeilenInfoVisibility()
        {
            // Both panels are hidden first, so at most one is visible afterwards.
            panJournalNoFilterResultInformation.Visibility = Visibility.Hidden;
            panJournalNoDataAvailableInformation.Visibility = Visibility.Hidden;

            // No items at all shows the no-data panel; items that are all filtered out (e.g. 40
            // items, 0 visible after the filter) show the filter panel instead.
            if (lvJournal.GetAllItemCount() == 0)
            {
                panJournalNoDataAvailableInformation.Visibility = Visibility.Visible;
            }
            else if (lvJournal.GetCurrentItemCount() == 0)
            {
                panJournalNoFilterResultInformation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Static and without UI access, so it can run on the worker thread; the steps run in
        /// order: load, document text, sort text, general post-processing, UI post-processing, then
        /// optionally Gestohlen.
        /// </summary>
        private static DraleRia.TList<VWJournal> GetJournalData(int jahr, bool bProcessGestohlen, int? iBelegNr = null)
        {
            DraleRia.TList<VWJournal> posList = new DraleRia.TList<VWJournal>(ViewAccess.GetJournal(jahr, -1, -1, 0, iBelegNr));

            BLL.JournalHelper.CalculateBelegText(posList);
            BLL.JournalHelper.CalculateBelegTextSort(posList);

            BLL.JournalHelper.PostProcessJournalData(posList);
            BLL.JournalHelper.PostProcessJournalDataUIOnly(posList);
            if (bProcessGestohlen)
            {
                BLL.JournalHelper.PostProcessJournalGestohlen(posList);
            }
            return posList;
        }

        /// <summary>
        /// The same year twice in a row is ignored; _LastYear is set before the thread starts, so a
        /// second request for the same year made while loading also returns at once.
        /// </summary>
        private void LoadJournalWithThread(int Jahr)
        {
            if (_LastYear == Jahr)
            {
                return;
            }

            _LastYear = Jahr;

            // The load runs as a Reports operation of TThreadManager, and LoadJournalListView then
            // marshals its UI work back itself.
            BelveDex.TThreadManager.Current.StartThread(new ThreadStart(() => LoadJournalListView(Jahr)), TThreadOperation.Reports);
        }

        private void LoadJournalWithThread(bool force)
        {
            // Without a year in UIBindingHelper nothing is loaded, even with force set to true.
            if (UIBindingHelper.Current.Jahr == null)
            {
                return;
            }

            // force only skips the same-year check; for example, with _LastYear 2023 and year
            // 2023, force false returns and force true loads again.
            if (_LastYear == UIBindingHelper.Current.GetJahrOrNowInt() && !force)
            {
                return;
            }

            _LastYear = UIBindingHelper.Current.GetJahrOrNowInt();

            // The year is read again inside the lambda when the thread runs, not taken from the
            // _LastYear value stored above.
            BelveDex.TThreadManager.Current.StartThread(new ThreadStart(() => LoadJournalListView(UIBindingHelper.Current.GetJahrOrNowInt())), TThreadOperation.Reports);
        }

        /// <summary>
        /// Starts the cpbSuchtmittel progress control, and StopSuchtmittelThrobber stops it; unlike
        /// the journal throbber calls these do not go through Dispatcher.Invoke, so as WPF controls
        /// they must be called on the UI thread.
        /// </summary>
        public void StartSuchtmittelThrobber()
        {
            this.cpbSuchtmittel.Start();
        }

        public void StopSuchtmittelThrobber()
        {
            this.cpbSuchtmittel.Stop();
        }

        #endregion
    }
}
