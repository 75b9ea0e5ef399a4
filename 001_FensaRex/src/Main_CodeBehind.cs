/*
 * Handles main-window events: journal loading, logout, the info dialog, user administration
 * actions and the signature revocation dialog. It also holds the substance, strength and supplier
 * handlers of several booking forms. The user actions share a flow: read the Benutzer selected in
 * listBoxBenutzer and stop if there is none. Then refuse to act on the logged-in user, check the
 * activation state, ask for Yes/No and call bzbo. Finally mcb.Stammdaten_LoadBenutzerListe reloads
 * the list. The substance and strength handlers feed the same OnSuchtmittelSelected and
 * OnStaerkeChanged path as the correction forms. The supplier handler copies the chosen supplier
 * into lbo and rebuilds the current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows;

using DAL;
using BLL;
using DraleRia;

using BelveDex;
using FensaRex.Dialoge;

namespace FensaRex
{
    public partial class Main
    {
        private void rtJournal_Selected(object sender, RoutedEventArgs e)
        {
            LoadJournalWithThread(true);
        }

        private void ambAbmelden_Click(object sender, RoutedEventArgs e)
        {
            DoLogout();
        }

        private void txtLStichtag_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// If CheckUnsavedChanges(true) returns true, logout is abandoned before any state changes.
        /// </summary>
        private void DoLogout()
        {
            if (CheckUnsavedChanges(true))
                return;

            // In practice mode, logout starts a fresh instance of the main executable instead of
            // returning to the login screen in place.
            if (DALFixwerte.UebungsModus)
            {
                try
                {
                    this.appButton.ClosePopupQuick();

                    // The 200 ms pause runs off the UI thread. The work that follows goes through
                    // Dispatcher.Invoke because it touches window state and pumps messages.
                    Thread th = new Thread(new ThreadStart(() =>
                    {
                        Thread.Sleep(200);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.Forms.Application.DoEvents();
                            this.SaveWindowAndZoom();
                            DocumentManager.ClientAliveSystem_Die();
                            // Passes "/nosplash" plus the current process id. For process id 4242
                            // the argument string is "/nosplash 4242".
                            var proc = Process.Start(DocumentManager.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE, "/nosplash " + Process.GetCurrentProcess().Id.ToString());

                            // WaitForExit runs inside Dispatcher.Invoke, so the UI thread of this
                            // window blocks until the started process exits.
                            proc.WaitForExit();
                        }));
                    }));
                    th.Start();
                }
                catch
                {
                    TMessageBox.ShowError("Fehler beim Abmelden! Bitte starten Sie das Programm erneut!", "JALVORA Suchtmittelnachweis");
                }
            }
            else
            {
                // Normal logout order: close the print preview, end the session, refresh
                // permission-dependent UI, show the login and update the title.
                CloseDruckvorschau();
                PermissionManager.Logout();
                PermissionManagerUI.UpdateAllPermissions();
                PermissionManagerUI.ShowLogin();
                this.SetTitle();

                // After a 400 ms delay, focus is moved to the user name field on the UI thread,
                // once the login view has been shown.
                Thread th = new Thread(new ThreadStart(() =>
                {
                    Thread.Sleep(400);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.txtBenutzer.Focus();
                    }));

                }));

                th.Start();
            }
        }

        private void ambInfo_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal. Owner is set so that CenterOwner can place it over the main
            // window.
            Window sanoInfo = new Bridalin_Info();
            sanoInfo.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            sanoInfo.Owner = this;
            sanoInfo.ShowDialog();
        }

        #region Stammdaten

        private void btnBenutzerKennwortRuecksetzen_Click(object sender, RoutedEventArgs e)
        {
            KennwortZuruecksetzen();
        }
        private void KennwortZuruecksetzen()
        {
            var b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            if (b == null)
                return;

            // The selected user is compared with the logged-in user by user name. The own password
            // can only be changed through the change-password function.
            if (b.BenutzerName == PermissionManager.GetCurrentUsername())
            {
                TMessageBox.ShowError("Sie versuchen das Kennwort des aktuell angemeldeten Benutzers zurückzusetzen. Dies ist leider nicht möglich. Ändern Sie das Kennwort des aktuell angemeldeten Benutzers über die Funktion \"Kennwort ändern\" im Anwendungsmenü (runder Button links oben).", "JALVORA Suchtmittelnachweis");
                return;
            }

            // Deactivated users keep their password; a reset is refused for them.
            if (b.istDeaktiviert)
            {
                TMessageBox.ShowError("Das Kennwort für '" + b.BenutzerName + "' kann nicht zurückgesetzt werden, da der Benutzer deaktiviert ist.", "Fehler beim Zurücksetzen des Kennworts");
                return;
            }

            // The reset runs only on Yes. The user list is reloaded whatever the answer.
            if (MessageBoxResult.Yes == TMessageBox.Show("Achtung! Die Rücksetzung eines Kennworts wird im System protokolliert!\r\n\r\nBeachten Sie bitte, dass eine Kennwort-Rücksetzung durch den jeweiligen Benutzer auf der Signaturvereinbarung zu bestätigen ist.\r\n\r\nWollen Sie das Kennwort auf '123' zurücksetzen?", "Kennwort zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
            {
                bzbo.KennwortZuruecksetzen(b);
                TMessageBox.Show("Das Kennwort wurde auf '123' zurückgesetzt!", MessageBoxImage.Asterisk);
            }
            mcb.Stammdaten_LoadBenutzerListe();
        }

        private void btnSignaturVereinbarungNachdrucken_Click(object sender, RoutedEventArgs e)
        {
            SignaturvereinbarungNachdrucken();
        }
        private void SignaturvereinbarungNachdrucken()
        {
            var b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            if (b == null)
                return;

            // The user who certifies and the user who signs must differ, so the logged-in user
            // cannot print their own signature agreement.
            if (b.BenutzerName == PermissionManager.GetCurrentUsername())
            {
                TMessageBox.ShowError("Fehler beim Drucken der Signaturvereinbarung: Zertifikator und Signator dürfen nicht ident sein!", "JALVORA Suchtmittelnachweis");
                return;
            }

            ListenBO lbo = null;
            // The ListenBO is built through the window's Dispatcher with the selected year, or the
            // current year, and the dispatcher itself. DocumentEvent is subscribed before
            // CreateSignaturvereinbarung runs, so the created document reaches
            // PreviewCreatedDocument.
            this.Dispatcher.Invoke(new Action(() =>
            {
                lbo = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), this.Dispatcher);

                lbo.InitConsts();
                // AktuelleListe and InitConsts are set before CreateSignaturvereinbarung, which
                // builds the document for user b.
                lbo.AktuelleListe = ListenArt.Signaturvereinbarung;

                lbo.DocumentEvent += new BLL.ListenBO.CreatedDocumentEvent(this.PreviewCreatedDocument);
            }));

            lbo.CreateSignaturvereinbarung(b);

            // Shows the generated document, passing null for both remaining arguments.
            this.PreviewDocument(lbo, null, null);
        }


        private void TryDeleteUser()
        {
            // Runs before the selection is read, with null as its argument.
            CheckUnchangedBenutzerDokumente(null);

            var b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            if (b == null)
                return;

            if (b.BenutzerName == PermissionManager.GetCurrentUsername())
            {
                TMessageBox.ShowError("Sie versuchen den aktuell angemeldeten Benutzer zu löschen. Dies ist leider nicht möglich. Melden Sie sich mit einem anderen Benutzer mit Superuser-Berechtigung an, um diese Löschung durchzuführen.", "Fehler beim Löschen");
                return;
            }

            // Deactivated users cannot be deleted.
            if(b.istDeaktiviert)
            {
                TMessageBox.ShowError("Der Benutzer '" + b.BenutzerName + "' wurde bereits gesperrt und kann nicht mehr gelöscht werden.", "Fehler beim Löschen");
                return;
            }

            // Deletion is also refused if any Position has this user as Signator or as Erfasser.
            // The check makes two separate Any queries on BLL.DT.ASEntities.Position, compared by
            // BenutzerNr.
            if (BLL.DT.ASEntities.Position.Any(n => n.Signator.BenutzerNr == b.BenutzerNr) || BLL.DT.ASEntities.Position.Any(n => n.Erfasser.BenutzerNr == b.BenutzerNr))
            {
                TMessageBox.ShowError("Der Benutzer '" + b.BenutzerName + "' hat bereits Belege erfasst bzw. signiert und kann nicht mehr gelöscht werden.", "Fehler beim Löschen");
                return;
            }

            if (MessageBoxResult.Yes == TMessageBox.Show("Achtung! Die Löschung eines Benutzers ist irreversibel!\r\n\r\nBeachten Sie bitte, dass die Löschung durch den jeweiligen Benutzer oder durch einen Zeugen auf der Signaturvereinbarung zu bestätigen ist.\r\n\r\nWollen Sie den Benutzer '" + b.BenutzerName + "' löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
            {
                // A failed delete shows the full exception text. The list is reloaded after
                // success or failure, but not when the user answers No.
                try
                {
                    bzbo.DeleteBenutzer(b);
                    TMessageBox.Show("Der Benutzer '" + b.BenutzerName + "' wurde erfolgreich gelöscht!");
                }
                catch (Exception ex)
                {
                    TMessageBox.ShowError("Fehler beim Löschen!\r\n\r\n" + ex.ToString(), "JALVORA Suchtmittelnachweis");
                }

                mcb.Stammdaten_LoadBenutzerListe();
            }
        }

        private void BenutzerReaktivieren()
        {
            var b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            if (b == null)
                return;

            // Only deactivated users can be reactivated.
            if (!b.istDeaktiviert)
            {
                TMessageBox.ShowError("Der Benutzer '" + b.BenutzerName + "' ist bereits aktiv.", "Fehler beim Aktivieren eines Benutzer ");
                return;
            }

            if (MessageBoxResult.Yes == TMessageBox.Show("Achtung! Die Reaktivierung eines Benutzers wird im System protkolliert. Führen Sie diese Funktion nur mit explizitem Einverständnis des zu reaktivierenden Benutzers durch!\r\n\r\nBeachten Sie bitte, dass die Reaktivierung durch den jeweiligen Benutzer oder durch einen Zeugen auf der Signaturvereinbarung zu bestätigen ist.\r\n\r\nWollen Sie den Benutzer '" + b.BenutzerName + "' reaktivieren?", "Benutzer reaktivieren", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
            {
                bzbo.BenutzerReaktivieren(b);
                TMessageBox.Show("Der Benutzer '" + b.BenutzerName + "' wurde wieder aktiviert.", MessageBoxImage.Asterisk);
                // The list is reloaded only after a confirmed reactivation.
                mcb.Stammdaten_LoadBenutzerListe();
            }
        }

        #endregion

        #region Listenbuchungen

        #region Sortlist

        /// <summary>
        /// Presets the signer in the dialog. With more than one user, or when the logged-in user
        /// has superuser permission, the current user is used; otherwise it is the single listed
        /// user. For example, ["A"] with no superuser gives "A", and ["A","B"] gives the current
        /// user. An empty list with no superuser gives null.
        /// </summary>
        private SignaturDialog GetSignaturAufhebenDialog(List<String> lstUser)
        {
            SignaturDialog sd=null;
            if (lstUser.Count > 1 || PermissionManager.GetPermissionBridalinSuperuser())
                sd = new SignaturDialog(PermissionManager.GetCurrentUsername());
            else
                sd = new SignaturDialog(lstUser.FirstOrDefault());

            sd.Owner = this;
            sd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The dialog is switched into revocation mode and returned without being shown.
            sd.SetSignaturAufheben();

            return sd;
        }
        #endregion
        #region Eigenbestandsbuchung
        /// <summary>
        /// Same flow as the correction-form substance handlers: OnSuchtmittelSelected does the
        /// lookup and its focus result is OR-ed into the event args.
        /// </summary>
        private bool acbEBSuchtmittel_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegSuchtmittel == sender);
            bool fca = OnSuchtmittelSelected(sender, e);
            e.FocusAlreadyChanged |= fca;
            return false;
        }
        /// <summary>
        /// Passes the strength selected before the change, or null, on to OnStaerkeChanged, and
        /// returns its false result.
        /// </summary>
        private bool acbEBStaerke_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            DAL.StaerkeStueck s = (_BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegStaerke == sender).cboBelegStaerke.GetPreviousValue() as PflegeListBoxItem)?.Content as StaerkeStueck;
            return this.OnStaerkeChanged(sender, e.IsTemporary, s);
        }
        #endregion
        #region Eigenentnahme

        private bool acbEESuchtmittel_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegSuchtmittel == sender);
            bool fca = OnSuchtmittelSelected(sender, e);
            e.FocusAlreadyChanged |= fca;
            return false;
        }

        /// <summary>
        /// Same strength flow as acbEBStaerke_SelectionChanged, here for the own-withdrawal form.
        /// </summary>
        private bool acbEEStaerke_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            DAL.StaerkeStueck s = (_BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegStaerke == sender).cboBelegStaerke.GetPreviousValue() as PflegeListBoxItem)?.Content as StaerkeStueck;
            return this.OnStaerkeChanged(sender, e.IsTemporary, s);
        }
        #endregion
        #region Lagerbuchung
        private bool acbLBSuchtmittel_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegSuchtmittel == sender);
            bool fca = OnSuchtmittelSelected(sender, e);
            e.FocusAlreadyChanged |= fca;
            return false;
        }
        /// <summary>
        /// Same strength flow as acbEBStaerke_SelectionChanged, here for the stock-booking form.
        /// </summary>
        private bool acbLBStaerke_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            DAL.StaerkeStueck s = (_BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cboBelegStaerke == sender).cboBelegStaerke.GetPreviousValue() as PflegeListBoxItem)?.Content as StaerkeStueck;
            return this.OnStaerkeChanged(sender, e.IsTemporary, s);
        }
        private bool acbLLieferant_SelectionChanged(object sender, BelveDex.PflegeControls.TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
        {
            // Temporary selections are ignored, so lbo changes only when a selection is final.
            if (e.IsTemporary)
                return false;
            // While _updatingListenMembers is set, the selection is not copied into lbo and no
            // list is rebuilt.
            if (!_updatingListenMembers)
            {
                // The supplier number and name come from the selected Lieferant through TryGetInt
                // and TryGetString.
                this.lbo.LiefNr = acbListenLieferant.SelectedItem.GetObject<Lieferant>().TryGetInt<Lieferant>(n => n.LieferantNr);
                this.lbo.LieferantText = acbListenLieferant.SelectedItem.GetObject<Lieferant>().TryGetString<Lieferant>(n => n.Name);
                // The current list is rebuilt, with argument false, only once AllMustFieldsSet
                // reports that every required field is filled.
                if (this.AllMustFieldsSet())
                    this.CreateCurrentList(false);
            }
            return false;
        }
        #endregion
        #endregion
    }
}
