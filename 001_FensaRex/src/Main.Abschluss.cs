using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelveDex;
using BLL;
using DAL;
using DAL.ViewKlassen;
using DraleRia;

namespace FensaRex
{
    /// <summary>
    /// Stocktaking (Inventur), year-end closing (Jahresabschluss), the list of closings, and the
    /// date checks of the voucher forms that rest on the closings.
    /// </summary>
    public partial class Main
    {
        private void rrbInventur_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbInventur);
        }

        private void rrbJahresAbschluss_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbJahresAbschluss);
        }

        private void tcAbschlussMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tcSubTabControl_SelectionChanged(sender, e);
        }

        private void tiAbschluss_Selected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up from the nested tab items as well, so only the event raised by
            // tiAbschluss itself refreshes the page.
            if (e.OriginalSource != tiAbschluss)
                return;
            if (tiInventur.IsSelected) CheckCanDoInventur();
            else if (tiJahresAbschluss.IsSelected) CheckCanDoJahresabschluss();
        }

        /// <summary>The year the next year-end closing is for: the earliest year not closed yet (the current one can be closed on 31 December).</summary>
        private int GetJahresabschlussJahr()
        {
            int iMinOpen = UIBindingHelper.Current.GetMinOpenJahr();
            // -1 means no open year; the year before the current one is closed then.
            return iMinOpen != -1 ? iMinOpen : DateTime.Now.Year - 1;
        }

        /// <summary>Whether a stocktaking is possible now, with status and recommendation.</summary>
        private void CheckCanDoInventur()
        {
            DInventurpruefungsErgebnis res = abo.CheckIfInventurPossible();
            DAbschlussInfo letzte = abo.GetDateOfLastInventur();
            // Shows "keine" when there was no stocktaking, or when it has no date.
            txtILetzteUeberpruefung.Text = letzte != null && letzte.Abschlussdatum.HasValue ? letzte.Abschlussdatum.Value.ToShortDateString() : "keine";
            txtIJournalnummern.Text = abo.GetInventurMinJournalNr() + " - " + abo.GetInventurMaxJournalNr();
            txtIStatus.Text = res.Status;
            // A result without a color is shown in black.
            txtIStatus.Foreground = res.StatusColor ?? Brushes.Black;
            txtIEmpfehlung.Text = res.Anmerkung;
            txtIEmpfehlung.Foreground = res.AnmerkungColor ?? Brushes.Black;
            // OK is enabled only when the check allows it (a null CanDo counts as no) and the user
            // has the right.
            cmdIOK.IsEnabled = res.CanDo == true && PermissionManager.GetPermissionInventur();
        }

        /// <summary>Whether the year-end closing of the open year is possible, with status and recommendation.</summary>
        private void CheckCanDoJahresabschluss()
        {
            int iJahr = GetJahresabschlussJahr();
            DAbschlusspruefungsErgebnis res = abo.CheckIfJahresAbschlussPossible(iJahr);
            txtJAJahr.Text = iJahr.ToString();
            txtJAZaehler.Text = abo.GetNextJahresAbschlussNummer(iJahr).ToString();
            txtJAStatus.Text = res.Status;
            txtJAStatus.Foreground = res.StatusColor ?? Brushes.Black;
            txtJAEmpfehlung.Text = res.Anmerkung;
            txtJAEmpfehlung.Foreground = res.AnmerkungColor ?? Brushes.Black;
            // The same rule as for the stocktaking: the check must allow it and the user must have
            // the right.
            cmdJAOK.IsEnabled = res.CanDo == true && PermissionManager.GetPermissionJahresabschluss();
        }

        private void LoadJahresAbschluss()
        {
            CheckCanDoJahresabschluss();
        }

        private void cmdIOK_Click(object sender, RoutedEventArgs e) { SaveInventur(); }
        private void cmdIAbbrechen_Click(object sender, RoutedEventArgs e) { CancelBeleg(_BuchungsstatusInv); }
        private void cmdJAOK_Click(object sender, RoutedEventArgs e) { SaveAbschluss(); }
        private void cmdJAAbbrechen_Click(object sender, RoutedEventArgs e) { CancelBeleg(_BuchungsstatusJA); }

        /// <summary>The stock list of today, to check it before the stocktaking.</summary>
        private void cmdIBestandslisteDrucken_Click(object sender, RoutedEventArgs e)
        {
            using (new CursorManager(this))
                LoadBestandslisteXPSIntoQueue(DateTime.Now.Date);
        }

        /// <summary>The lists of the year-end closing for 31 December of the year to close.</summary>
        private void cmdJABestandslisteDrucken_Click(object sender, RoutedEventArgs e)
        {
            using (new CursorManager(this))
                LoadAbschlussListenXPSIntoQueue(new DateTime(GetJahresabschlussJahr(), 12, 31));
        }

        /// <summary>Attaches the documents of the page to a closing before it is saved.</summary>
        private System.Collections.Generic.List<int> AttachAbschlussDokumente(Abschluss a, Buchungsstatus bs, TORVANOREntities en)
        {
            var lst = bs.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
            // With no documents the closing is saved without a DokumentZuordnung, and null means
            // there are no temporary scans to delete.
            if (lst == null || lst.Count == 0)
                return null;
            a.DokumentZuordnung = EntityObjectFactory.CreateDokumentZuordnung();
            // The returned ids are the temporary scans, which the caller deletes after the save.
            return EnsureDokumentZuordnung(a.DokumentZuordnung, lst, a.Jahr, en, Dispatcher, true).ListTemporaryReferenceId;
        }

        /// <summary>Records the stocktaking of today, signed, with its documents.</summary>
        private void SaveInventur()
        {
            // Shift+Return saves without the OK button: the check of the business object decides here too.
            CheckCanDoInventur();
            // Rechecked on every save, since the state may have changed after the button was
            // enabled.
            if (!cmdIOK.IsEnabled)
                return;
            if (chkIBestandslisteGeprueft.IsChecked != true)
            {
                TMessageBox.ShowError("Bitte bestätigen Sie, dass die Bestandsliste geprüft wurde!", "AIT2 Suchtmittelnachweis");
                chkIBestandslisteGeprueft.Focus();
                return;
            }

            // The signature is asked for only after all checks pass, so a refused save asks for no
            // signature.
            SignResult sr = DoSign(GetDocumentCount());
            if (!sr.CanContinue)
                return;

            try
            {
                using (new CursorManager(this, true))
                {
                    // The stocktaking is always for today: year, capture date and key date all
                    // come from the clock.
                    int iJahr = DateTime.Now.Year;
                    Abschluss a = EntityObjectFactory.CreateAbschluss();
                    a.Jahr = iJahr;
                    a.DatumErfassung = DateTime.Now;
                    a.DatumStichtag = DateTime.Now.Date;
                    a.AbschlussNummer = abo.GetNextInventurNummer(iJahr);
                    a.Status = (byte)AbschlussStatus.Abgeschlossen;
                    a.Typ = (byte)AbschlussTyp.Inventur;
                    a.Bemerkung = txtIBemerkung.Text.Trim();
                    a.JournalNummerVon = abo.GetInventurMinJournalNr();
                    a.JournalNummerBis = abo.GetInventurMaxJournalNr();
                    // The user is taken from the same context as the closing, since Entity
                    // Framework cannot relate entities of two contexts.
                    a.Erfasser = DT.ASEntities.Benutzer.FirstOrDefault(n => n.BenutzerNr == PermissionManager.CurrentUser.BenutzerNr);
                    a.Sig_Erfasser_Datum = DateTime.Now;
                    if (sr.Signator != null)
                    {
                        a.Signator = DT.ASEntities.Benutzer.FirstOrDefault(n => n.BenutzerNr == sr.Signator.BenutzerNr);
                        a.Sig_Signator_Datum = DateTime.Now;
                    }
                    a.JournalNummer = BelegBO.GetNextJournalNummer();
                    // Documents are attached before AddAbschluss, so they are saved together with
                    // the closing.
                    var lstTemp = AttachAbschlussDokumente(a, _BuchungsstatusInv, DT.ASEntities);
                    abo.AddAbschluss(a);
                    // The temporary scans are deleted only after AddAbschluss returns; a failed
                    // save jumps to catch and keeps them.
                    lstTemp?.ForEach(n => DocumentManager.ClientAliveSystem_DeleteTemporaryScanWithThread(n));

                    Utils.LogWithNewEntities("Inventur erstellt (" + a.DatumStichtag.ToShortDateString() + ") Inv/" + a.AbschlussNummer, Utils.LogEintragTyp.Benutzeraktion, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());
                }
                // The success box is shown after the cursor scope has ended, so no wait cursor
                // stays up during it.
                TMessageBox.Show("Die Inventur wurde erfolgreich durchgeführt.", MessageBoxImage.Asterisk);
                FillJournalComboBox(false);
                ReloadAbschlussListe();
                CleanUpBeleg(_BuchungsstatusInv);
            }
            catch (Exception ex)
            {
                // The half-built closing is dropped from the context, so a later save does not
                // carry it along.
                DT.RejectChanges(DT.ASEntities);
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Durchführen der Inventur!");
            }
        }

        /// <summary>Records the year-end closing of the open year, signed, with its documents.</summary>
        private void SaveAbschluss()
        {
            CheckCanDoJahresabschluss();
            if (!cmdJAOK.IsEnabled)
                return;
            // Every item of the checklist must be ticked; the first unticked one gets the focus.
            foreach (var chk in new[] { chkJASM2, chkJABestandslisteGeprueft, chkJADeckblatt, chkJASuchtmittelKonten, chkJABestandsliste, chkJALieferantenkonten, chkJAJournal, chkJAKundenkonten })
            {
                if (chk.IsChecked != true)
                {
                    TMessageBox.ShowError("Bitte bestätigen Sie alle Punkte der Checkliste des Jahresabschlusses!", "AIT2 Suchtmittelnachweis");
                    chk.Focus();
                    return;
                }
            }

            SignResult sr = DoSign(GetDocumentCount());
            if (!sr.CanContinue)
                return;

            // The year is read before try, so the error message can name it.
            int iJahr = GetJahresabschlussJahr();
            try
            {
                using (new CursorManager(this, true))
                {
                    // The signator is taken from the same context as the closing.
                    Benutzer signator = sr.Signator == null ? null : DT.ASEntities.Benutzer.FirstOrDefault(n => n.BenutzerNr == sr.Signator.BenutzerNr);
                    Abschluss a = abo.DoCreateJahresabschluss(abo.GetNextJahresAbschlussNummer(iJahr), iJahr, txtJABemerkung.Text.Trim(), signator);
                    var lstTemp = AttachAbschlussDokumente(a, _BuchungsstatusJA, DT.ASEntities);
                    abo.AddAbschluss(a);
                    lstTemp?.ForEach(n => DocumentManager.ClientAliveSystem_DeleteTemporaryScanWithThread(n));

                    Utils.LogWithNewEntities("Jahresabschluss erstellt (" + iJahr + ") Abschl/" + a.AbschlussNummer, Utils.LogEintragTyp.Benutzeraktion, iJahr, UIBindingHelper.Current.GetMinOpenJahr());
                }
                TMessageBox.Show("Der Jahresabschluss " + iJahr + " wurde erfolgreich durchgeführt.", MessageBoxImage.Asterisk);
                FillJournalComboBox(true);
                ReloadListenJahresabschlussListe();
                ReloadAbschlussListe();
                CleanUpBeleg(_BuchungsstatusJA);
            }
            catch (Exception ex)
            {
                DT.RejectChanges(DT.ASEntities);
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Durchführen des Jahresabschlusses für " + iJahr + "!");
            }
        }

        private void lstAbschluesse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles from selectors inside the list as well, so only the list's
            // own event loads the details.
            if (e.OriginalSource == lstAbschluesse)
                LoadAbschlussDetails();
        }

        /// <summary>Remark, reversal remark and documents of the closing chosen in the list of closings.</summary>
        private void LoadAbschlussDetails()
        {
            Abschluss a = lstAbschluesse.SelectedItem as Abschluss;
            // With no selection the remarks are emptied.
            txtAA_AbschlussBemerkung.Text = a?.Bemerkung ?? "";
            txtAA_AufhebenBemerkung.Text = a?.BemerkungAufgehoben ?? "";

            var lst = pvLBAA.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
            // Without a document list only the remarks are shown.
            if (lst == null)
                return;
            // Cleared first, so the documents of the previously chosen closing do not stay in the
            // list.
            lst.Clear();
            if (a != null)
            {
                // Loaded explicitly, so that DokumentZuordnung is filled before it is read.
                a.DokumentZuordnungReference.Load();
                EnsureLoadDocumentsFromBeleg(_BuchungsstatusAA, a.DokumentZuordnung, lst);
            }
        }

        /// <summary>After the login: reminds of a year-end closing that is due.</summary>
        private void CheckAbschluss()
        {
            if (!PermissionManager.GetPermissionJahresabschluss())
                return;
            // Only the year before the current one is checked; older open years trigger no
            // reminder.
            int iJahr = DateTime.Now.Year - 1;
            // A year without bookings triggers no reminder.
            if (!AbschlussBO.IsAbgeschlossen(iJahr) && abo.GetBuchungsCountForYear(iJahr) > 0)
                TMessageBox.Show("Der Jahresabschluss für das Jahr " + iJahr + " wurde noch nicht durchgeführt. Bitte führen Sie ihn zeitnah durch (Abschluss - Jahresabschluss).", MessageBoxImage.Information);
        }

        #region Datumsprüfungen der Belegfelder

        /// <summary>A voucher date in the future is refused.</summary>
        private bool CheckMeldung8ZukuenftigesDatum(TTextBox txt, DateTime datum)
        {
            // Only the dates are compared, so today is allowed. False means no objection; true
            // means refused, and the box is emptied.
            if (datum.Date <= DateTime.Now.Date)
                return false;
            TMessageBox.ShowError("Das Datum " + datum.ToShortDateString() + " liegt in der Zukunft. Bitte geben Sie ein gültiges Datum ein!", "AIT2 Suchtmittelnachweis");
            txt.Clear();
            return true;
        }

        /// <summary>A voucher date before the first year-end closing (start of the records) is refused.</summary>
        private bool CheckMeldung7VorAufzeichnungsbeginn(TTextBox txt, DateTime datum)
        {
            // The message is shown without a check; the caller decides when the date is too early.
            // True means refused.
            TMessageBox.ShowError("Das Datum " + datum.ToShortDateString() + " liegt vor dem Beginn der Aufzeichnungen (erster Jahresabschluss). Bitte geben Sie ein gültiges Datum ein!", "AIT2 Suchtmittelnachweis");
            txt.Clear();
            return true;
        }

        /// <summary>A voucher date in a closed year is refused.</summary>
        private bool CheckMeldung5AbgeschlossenesJahr(TTextBox txt, DateTime datum)
        {
            TMessageBox.ShowError("Das Jahr " + datum.Year + " ist bereits abgeschlossen. In ein abgeschlossenes Jahr kann nicht gebucht werden!", "AIT2 Suchtmittelnachweis");
            txt.Clear();
            return true;
        }

        /// <summary>A voucher date before the last stocktaking is refused.</summary>
        private bool CheckMeldung6Inventur(TTextBox txt, Buchungsstatus currState, DateTime datum, DAbschlussInfo letzteInventur)
        {
            // letzteInventur and its Abschlussdatum must be set, since Value throws when the date
            // is null.
            TMessageBox.ShowError("Das Datum " + datum.ToShortDateString() + " liegt vor der letzten Inventur vom " + letzteInventur.Abschlussdatum.Value.ToShortDateString() + ". Vor einer Inventur kann nicht mehr gebucht werden!", "AIT2 Suchtmittelnachweis");
            txt.Clear();
            return true;
        }

        /// <summary>
        /// The voucher date lies in another year than the one chosen: the user may switch the
        /// working year to it; otherwise the date is removed.
        /// </summary>
        private bool CheckMeldung4JahrUmstellen(TTextBox txt, Buchungsstatus currState, DateTime datum)
        {
            // Yes is the default answer.
            if (MessageBoxResult.Yes == TMessageBox.Show("Das Datum " + datum.ToShortDateString() + " liegt nicht im gewählten Jahr " + UIBindingHelper.Current.GetJahrOrNowInt() + ". Wollen Sie auf das Jahr " + datum.Year + " umstellen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))
            {
                // The combo is refilled before a year it does not list yet is selected.
                if (!UIBindingHelper.Current.Jahre.Any(n => n.Jahr == datum.Year))
                    FillJournalComboBox(false);
                SelectJahr(datum.Year);
                RefreshLagerstand(currState, true);
            }
            else
            {
                txt.Clear();
            }
            // True either way: the date check ends here, with the year switched or the date
            // removed.
            return true;
        }

        /// <summary>
        /// Before the very first booking of an empty database the take-over of the old data is
        /// offered: true = take over, false = initial capture instead, null = go on as entered.
        /// </summary>
        internal bool? DoCheckAltdatenuebernahmeEmpfohlen(DateTime? dtBelegDatum, Buchungsstatus currState)
        {
            // Offered only when both booking counts are zero; otherwise the booking goes on
            // unasked.
            if (ViewAccess.GetBuchungsCount() != 0 || ViewAccess.GetBuchungsCountAll() != 0)
                return null;

            // Yes means take over the old data, No means initial capture, Cancel means go on;
            // Cancel is also the default and the Esc result.
            MessageBoxResult res = TMessageBox.Show3CustomButtons(
                "Achtung!\r\n\r\nSie sind gerade im Begriff, als allererste Buchung einen Beleg zu erfassen. Sofern Sie zuvor den AIT Suchtmittelnachweis verwendet haben, wird eine Altdatenübernahme empfohlen, andernfalls eine Ersterfassung der Bestände.\r\n\r\nWie möchten Sie fortfahren?",
                "AIT2 Suchtmittelnachweis", "_Altdatenübernahme", "_Ersterfassung", "_Fortfahren", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel, MessageBoxResult.Cancel);
            if (res == MessageBoxResult.Yes)
                return true;
            if (res == MessageBoxResult.No)
                return false;
            return null;
        }

        /// <summary>
        /// Booking into a year other than the current one that holds no booking yet is confirmed
        /// first; false clears the voucher.
        /// </summary>
        internal bool CheckEmptyJahrKorrekt(Buchungsstatus currState)
        {
            DateTime dt;
            // A missing or unparsable voucher date falls back to the chosen year, or the current
            // one.
            int iJahr = currState.txtBelegDatum != null && DateTime.TryParse(currState.txtBelegDatum.Text, out dt) ? dt.Year : UIBindingHelper.Current.GetJahrOrNowInt();
            // The current year, or a year that already has bookings, is never asked about.
            if (iJahr == DateTime.Now.Year || abo.GetBuchungsCountForYear(iJahr) > 0)
                return true;
            // No is the default, so Enter alone does not book into the empty year.
            return MessageBoxResult.Yes == TMessageBox.Show("Im Jahr " + iJahr + " wurden noch keine Buchungen erfasst. Wollen Sie wirklich in das Jahr " + iJahr + " buchen?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        }

        #endregion
    }
}
