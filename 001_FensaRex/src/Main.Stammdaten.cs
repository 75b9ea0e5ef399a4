using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelveDex;
using BLL;
using DAL;
using DraleRia;
using FensaRex.Dialoge;
using Ribbon;

namespace FensaRex
{
    /// <summary>
    /// The master-data pages (narcotics, suppliers, customers, users): their context menus, the
    /// business-partner ribbon buttons and the documents of a user.
    /// </summary>
    public partial class Main
    {
        /// <summary>A narcotic being created in the detail control (saved by the next "Ändern").</summary>
        private Suchtmittel _neuesSuchtmittel = null;

        private void rrbLieferanten_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbLieferanten);
        }

        private void rrbKunden_Checked(object sender, RoutedEventArgs e)
        {
            SelectTabAndLoadData(rrbKunden);
        }

        private void tcStammDatenMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The outer tab control keeps ribbon and voucher state in step the same way as the
            // inner ones.
            tcSubTabControl_SelectionChanged(sender, e);
        }

        private void tiStammdaten_Unselected(object sender, RoutedEventArgs e)
        {
            // Unselected bubbles up from the inner tab items. Only the page's own deselection
            // triggers the question.
            if (e.OriginalSource == tiStammdaten)
                CheckUnchangedBenutzerDokumente();
        }

        private void tiBenutzer_Unselected(object sender, RoutedEventArgs e)
        {
            // Same filter: inner tab items of the user page must not trigger the question.
            if (e.OriginalSource == tiBenutzer)
                CheckUnchangedBenutzerDokumente();
        }

        /// <summary>
        /// A page chosen in one of the inner tab controls (by code or by its header) selects its
        /// voucher state and checks the ribbon's radio button of that page, so ribbon and page
        /// stay in step.
        /// </summary>
        private void tcSubTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tc = sender as TabControl;
            // SelectionChanged bubbles up from the list boxes and combo boxes inside the pages.
            // Only a page change of this tab control itself is handled.
            if (tc == null || e.OriginalSource != tc)
                return;
            // The voucher state of the page becomes the selected one (none for pages without a form).
            if (tc.SelectedItem is TTabItem)
                _BuchungsstatusInfo.Select((TTabItem)tc.SelectedItem);
            // Pages without an assigned ribbon button leave the ribbon unchanged.
            TabZuordnung tz = lstRibbonRadioButtonTabItemZuordnung.FirstOrDefault(n => n.TI == tc.SelectedItem);
            // Setting the button raises its Checked handler, which selects the tab and loads its
            // data. That happens only if the button was not checked yet.
            if (tz != null && tz.RRB.IsChecked != true)
                tz.RRB.IsChecked = true;
        }

        #region Neu / Bearbeiten / Löschen / (De)Aktivieren nach Seite

        /// <summary>Creates a new entry on the master-data page that is shown.</summary>
        private void NewGeschaeftspartner()
        {
            if (tiSuchtmittel.IsSelected)
                NewSuchtmittel();
            else if (tiLieferanten.IsSelected)
                ShowPflegeDialog(new LieferantenPflege(), () => mcb.Stammdaten_LoadLieferantenListe());
            else if (tiKunden.IsSelected)
                ShowPflegeDialog(new KundenPflege(), () => mcb.Stammdaten_LoadKundenListe());
            else if (tiBenutzer.IsSelected)
                ShowPflegeDialog(new BenutzerPflege(), () => mcb.Stammdaten_LoadBenutzerListe());
        }

        private void EditGeschaeftspartner()
        {
            if (tiSuchtmittel.IsSelected)
                EditSuchtmittel();
            else if (tiLieferanten.IsSelected)
                EditLieferant();
            else if (tiKunden.IsSelected)
                EditKunde();
            else if (tiBenutzer.IsSelected)
                EditBenutzer();
        }

        /// <summary>A new entry created by the dialog is selected and scrolled to by the reload.</summary>
        private void ShowPflegeDialog(TDialogWindow dlg, Action reload)
        {
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowDialog();
            // Only the field of the created type takes the new entry; the other two keep their
            // value, and all three keep it when nothing was created (NewCreated null). The reload
            // after this uses them to select the new entry.
            mcb.Stammdaten_Lieferant_Created = dlg.NewCreated as Lieferant ?? mcb.Stammdaten_Lieferant_Created;
            mcb.Stammdaten_Kunde_Created = dlg.NewCreated as Kunde ?? mcb.Stammdaten_Kunde_Created;
            mcb.Stammdaten_Benutzer_Created = dlg.NewCreated as Benutzer ?? mcb.Stammdaten_Benutzer_Created;
            reload();
            // Runs after the reload, so the rights are applied to the refreshed list.
            PermissionManagerUI.SubUpdateStammdaten();
        }

        private void EditLieferant()
        {
            Lieferant l = listBoxLieferanten.SelectedItem.GetObject<Lieferant>();
            if (l != null)
                ShowPflegeDialog(new LieferantenPflege(l), () => mcb.Stammdaten_LoadLieferantenListe());
        }

        private void EditKunde()
        {
            Kunde k = listBoxKunden.SelectedItem.GetObject<Kunde>();
            if (k != null)
                ShowPflegeDialog(new KundenPflege(k), () => mcb.Stammdaten_LoadKundenListe());
        }

        private void EditBenutzer()
        {
            // Pending document changes of the user are asked about before the dialog opens. The
            // answer is not used to stop the edit.
            CheckUnchangedBenutzerDokumente();
            Benutzer b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            if (b != null)
                ShowPflegeDialog(new BenutzerPflege(b), () => mcb.Stammdaten_LoadBenutzerListe());
        }

        /// <summary>An empty narcotic in the detail control; the next "Ändern" saves it.</summary>
        private void NewSuchtmittel()
        {
            _neuesSuchtmittel = EntityObjectFactory.CreateSuchtmittel();
            // The detail fields are filled from the new object and unlocked at once. The next
            // "Ändern" therefore saves instead of only unlocking.
            _neuesSuchtmittel.DD_Eigenpflege = true;
            SuchtmittelPflege.FillSuchtmittelFields(detailsSuchtmittel, _neuesSuchtmittel);
            detailsSuchtmittel.IsReadOnlyUserEdit = false;
            detailsSuchtmittel.txtBezeichnung.Focus();
        }

        /// <summary>
        /// First call: the details of the chosen narcotic become editable. Second call: the fields
        /// are saved (a new narcotic is inserted) and the list is reloaded.
        /// </summary>
        private void EditSuchtmittel()
        {
            // A narcotic being created takes precedence over the list selection, so the second
            // "Ändern" saves the new one even if the list selection has moved.
            Suchtmittel sm = _neuesSuchtmittel ?? listBoxSuchtmittel.SelectedItem.GetObject<Suchtmittel>();
            if (sm == null)
                return;

            // First stage only unlocks the fields. NewSuchtmittel already unlocks them, so for a
            // new narcotic the next call goes straight on to saving.
            if (detailsSuchtmittel.IsReadOnlyUserEdit)
            {
                detailsSuchtmittel.IsReadOnlyUserEdit = false;
                detailsSuchtmittel.txtBezeichnung.Focus();
                return;
            }

            SuchtmittelPflege.UpdateSuchtmittelFromFields(detailsSuchtmittel, sm);
            // An empty or blank name keeps the fields editable and keeps _neuesSuchtmittel, so the
            // user can correct it and press "Ändern" again.
            if (string.IsNullOrWhiteSpace(sm.Bezeichnung))
            {
                TMessageBox.ShowError("Bitte geben Sie eine Bezeichnung ein!", "AIT2 Suchtmittelnachweis");
                detailsSuchtmittel.txtBezeichnung.Focus();
                return;
            }

            // Insert and update write the changes to the protocol themselves.
            try
            {
                // New rows of the detail control go onto the narcotic before the insert or update,
                // so they are stored with it.
                SuchtmittelPflege.AddNeueZeilen(detailsSuchtmittel, sm);
                if (_neuesSuchtmittel != null)
                {
                    sbo.InsertSuchtmittel(sm);
                    // Set only for an insert, so the reload can select the new narcotic.
                    mcb.Stammdaten_Suchtmittel_Created = sm;
                }
                else
                    sbo.UpdateSuchtmittel(sm);
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Speichern des Suchtmittels!");
                // On failure the fields stay editable and a new narcotic stays pending, so the
                // same call can retry the save.
                return;
            }

            // Cleared only after a successful save; the next "Ändern" then works on the list
            // selection again.
            _neuesSuchtmittel = null;
            detailsSuchtmittel.IsReadOnlyUserEdit = true;
            mcb.Stammdaten_LoadSuchtmittelListe();
        }

        private void DeaktiviereSuchtmittel(bool bDeaktivieren)
        {
            Suchtmittel sm = listBoxSuchtmittel.SelectedItem.GetObject<Suchtmittel>();
            // No dialog and no update when the narcotic already has the requested state.
            if (sm == null || sm.IstDeaktiviert == bDeaktivieren)
                return;
            if (MessageBoxResult.Yes != TMessageBox.Show("Wollen Sie das Suchtmittel '" + sm.Bezeichnung + "' " + (bDeaktivieren ? "deaktivieren" : "reaktivieren") + "?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes))
                return;
            sm.IstDeaktiviert = bDeaktivieren;
            // The update writes the change to the protocol; the next data-service export carries a reactivation.
            sbo.UpdateSuchtmittel(sm);
            // A deactivation withdraws a reactivation still waiting for the export.
            if (bDeaktivieren) DatendienstManager.lstReaktivierungSuchtmittel.Remove(sm.SuchtmittelNr);
            else DatendienstManager.lstReaktivierungSuchtmittel.Add(sm.SuchtmittelNr);
            mcb.Stammdaten_LoadSuchtmittelListe();
        }

        private void DeaktiviereKunde(bool bDeaktivieren)
        {
            Kunde k = listBoxKunden.SelectedItem.GetObject<Kunde>();
            // No dialog and no update when the customer already has the requested state.
            if (k == null || k.istDeaktiviert == bDeaktivieren)
                return;
            if (MessageBoxResult.Yes != TMessageBox.Show("Wollen Sie den Kunden '" + k.NameDisplay + "' " + (bDeaktivieren ? "deaktivieren" : "reaktivieren") + "?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes))
                return;
            k.istDeaktiviert = bDeaktivieren;
            gpbo.UpdateKunde(k);
            // The customer update is logged here explicitly. The narcotic update writes its
            // protocol itself.
            Utils.LogWithNewEntities("Der Kunde '" + k.NameDisplay + "' wurde " + (bDeaktivieren ? "deaktiviert." : "reaktiviert."), Utils.LogEintragTyp.Kunde);
            mcb.Stammdaten_LoadKundenListe();
        }

        /// <summary>Whether the user may change the entries of the page shown (the rights set the pages' IsNotReadOnly).</summary>
        private bool StammdatenSeiteAenderbar
        {
            // False when no master-data page is selected, so the ribbon's new, edit and delete
            // buttons then do nothing.
            get { return new[] { tiSuchtmittel, tiLieferanten, tiKunden, tiBenutzer }.Any(n => n.IsSelected && n.IsNotReadOnly); }
        }

        private void rbGeschaeftsPartnerNeu_Click(object sender, RoutedEventArgs e)
        {
            if (StammdatenSeiteAenderbar) NewGeschaeftspartner();
        }

        private void rbGeschaeftsPartnerAendern_Click(object sender, RoutedEventArgs e)
        {
            if (StammdatenSeiteAenderbar) EditGeschaeftspartner();
        }

        private void rbGeschaeftsPartnerLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (!StammdatenSeiteAenderbar) return;
            if (tiSuchtmittel.IsSelected) DeleteSuchtmittel();
            else if (tiLieferanten.IsSelected) DeleteLieferant();
            else if (tiKunden.IsSelected) DeleteKunde();
            else if (tiBenutzer.IsSelected) TryDeleteUser();
        }

        private void rbGeschaeftsPartnerDeAktivieren_Click(object sender, RoutedEventArgs e)
        {
            // This is not gated by StammdatenSeiteAenderbar. Each method checks the selection and
            // asks before it changes anything.
            if (tiSuchtmittel.IsSelected) DeaktiviereSuchtmittel(true);
            else if (tiLieferanten.IsSelected) DeaktiviereLieferant(true);
            else if (tiKunden.IsSelected) DeaktiviereKunde(true);
            else if (tiBenutzer.IsSelected) DeaktiviereBenutzer(true);
        }

        private void rbGeschaeftsPartnerReAktivieren_Click(object sender, RoutedEventArgs e)
        {
            if (tiSuchtmittel.IsSelected) DeaktiviereSuchtmittel(false);
            else if (tiLieferanten.IsSelected) DeaktiviereLieferant(false);
            else if (tiKunden.IsSelected) DeaktiviereKunde(false);
            else if (tiBenutzer.IsSelected) BenutzerReaktivieren();
        }

        #endregion

        #region Kontextmenüs der Stammdatenlisten

        private void cmiSuchtmittelNeu_Click(object sender, RoutedEventArgs e) { NewSuchtmittel(); }
        private void cmiSuchtmittelBearbeiten_Click(object sender, RoutedEventArgs e) { EditSuchtmittel(); }
        private void cmiSuchtmittelLoeschen_Click(object sender, RoutedEventArgs e) { DeleteSuchtmittel(); }
        private void cmiSuchtmittelDeaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereSuchtmittel(true); }
        private void cmiSuchtmittelReaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereSuchtmittel(false); }

        /// <summary>
        /// Opens the dialog directly, independent of which page is selected. The menu's Opened
        /// handler has already applied the right.
        /// </summary>
        private void cmiLieferantNeu_Click(object sender, RoutedEventArgs e) { ShowPflegeDialog(new LieferantenPflege(), () => mcb.Stammdaten_LoadLieferantenListe()); }
        private void cmiLieferantBearbeiten_Click(object sender, RoutedEventArgs e) { EditLieferant(); }
        private void cmiLieferantLoeschen_Click(object sender, RoutedEventArgs e) { DeleteLieferant(); }
        private void cmiLieferantDeaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereLieferant(true); }
        private void cmiLieferantReaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereLieferant(false); }

        private void cmiKundeNeu_Click(object sender, RoutedEventArgs e) { ShowPflegeDialog(new KundenPflege(), () => mcb.Stammdaten_LoadKundenListe()); }
        private void cmiKundeBearbeiten_Click(object sender, RoutedEventArgs e) { EditKunde(); }
        private void cmiKundeLoeschen_Click(object sender, RoutedEventArgs e) { DeleteKunde(); }
        private void cmiKundeDeaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereKunde(true); }
        private void cmiKundeReaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereKunde(false); }

        private void cmiBenutzerNeu_Click(object sender, RoutedEventArgs e) { ShowPflegeDialog(new BenutzerPflege(), () => mcb.Stammdaten_LoadBenutzerListe()); }
        private void cmiBenutzerBearbeiten_Click(object sender, RoutedEventArgs e) { EditBenutzer(); }
        private void cmiBenutzerLoeschen_Click(object sender, RoutedEventArgs e) { TryDeleteUser(); }
        private void cmiBenutzerDeaktivieren_Click(object sender, RoutedEventArgs e) { DeaktiviereBenutzer(true); }
        private void cmiBenutzerReaktivieren_Click(object sender, RoutedEventArgs e) { BenutzerReaktivieren(); }
        private void cmiBenutzerKennwortRuecksetzen_Click(object sender, RoutedEventArgs e) { KennwortZuruecksetzen(); }
        private void cmiBenutzerSignaturvereinbarung_Click(object sender, RoutedEventArgs e) { SignaturvereinbarungNachdrucken(); }

        /// <summary>The menu entries follow the chosen entry and the user's rights.</summary>
        private void cmiSuchtmittelpflege_Opened(object sender, RoutedEventArgs e)
        {
            Suchtmittel sm = listBoxSuchtmittel.SelectedItem.GetObject<Suchtmittel>();
            bool bEdit = PermissionManager.GetPermissionSuchtmittel();
            cmiSuchtmittelNeu.IsEnabled = bEdit;
            cmiSuchtmittelBearbeiten.IsEnabled = bEdit && sm != null;
            cmiSuchtmittelLoeschen.IsEnabled = bEdit && sm != null;
            // Deactivating and reactivating have rights of their own and do not depend on the edit
            // right.
            cmiSuchtmittelDeaktivieren.IsEnabled = sm != null && !sm.IstDeaktiviert && PermissionManager.GetPermissionSuchtmittelDeaktivieren();
            cmiSuchtmittelReaktivieren.IsEnabled = sm != null && sm.IstDeaktiviert && PermissionManager.GetPermissionSuchtmittelReaktivieren();
        }

        private void cmiLieferantenpflege_Opened(object sender, RoutedEventArgs e)
        {
            Lieferant l = listBoxLieferanten.SelectedItem.GetObject<Lieferant>();
            bool bEdit = PermissionManager.GetPermissionGeschaeftspartner();
            cmiLieferantNeu.IsEnabled = bEdit;
            cmiLieferantBearbeiten.IsEnabled = bEdit && l != null;
            cmiLieferantLoeschen.IsEnabled = bEdit && l != null;
            cmiLieferantDeaktivieren.IsEnabled = bEdit && l != null && !l.istDeaktiviert;
            cmiLieferantReaktivieren.IsEnabled = bEdit && l != null && l.istDeaktiviert;
        }

        private void cmiKundenpflege_Opened(object sender, RoutedEventArgs e)
        {
            Kunde k = listBoxKunden.SelectedItem.GetObject<Kunde>();
            bool bEdit = PermissionManager.GetPermissionGeschaeftspartner();
            cmiKundeNeu.IsEnabled = bEdit;
            cmiKundeBearbeiten.IsEnabled = bEdit && k != null;
            cmiKundeLoeschen.IsEnabled = bEdit && k != null;
            cmiKundeDeaktivieren.IsEnabled = bEdit && k != null && !k.istDeaktiviert;
            cmiKundeReaktivieren.IsEnabled = bEdit && k != null && k.istDeaktiviert;
        }

        private void cmiBenutzerpflege_Opened(object sender, RoutedEventArgs e)
        {
            Benutzer b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            bool bEdit = PermissionManager.GetPermissionSuperuser();
            cmiBenutzerNeu.IsEnabled = bEdit;
            cmiBenutzerBearbeiten.IsEnabled = bEdit && b != null;
            cmiBenutzerLoeschen.IsEnabled = bEdit && b != null;
            cmiBenutzerKennwortRuecksetzen.IsEnabled = bEdit && b != null;
            // Reprinting the signature agreement needs only a chosen user, not the superuser
            // right.
            cmiBenutzerSignaturvereinbarung.IsEnabled = b != null;
            cmiBenutzerDeaktivieren.IsEnabled = b != null && !b.istDeaktiviert && PermissionManager.GetPermissionBenutzerDeaktivieren();
            cmiBenutzerReaktivieren.IsEnabled = b != null && b.istDeaktiviert && PermissionManager.GetPermissionBenutzerReaktivieren();
        }

        /// <summary>A right click first selects the entry under the mouse, so the menu acts on it.</summary>
        private static void SelectItemUnderMouse(PflegeListBox lb, MouseButtonEventArgs e)
        {
            // Walks up from the element that was hit to its list item. A click on an empty area of
            // the list leaves the selection unchanged.
            DependencyObject d = e.OriginalSource as DependencyObject;
            while (d != null && !(d is ListBoxItem))
                d = System.Windows.Media.VisualTreeHelper.GetParent(d);
            if (d is ListBoxItem)
                ((ListBoxItem)d).IsSelected = true;
        }

        private void listBoxSuchtmittel_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) { SelectItemUnderMouse(listBoxSuchtmittel, e); }
        private void listBoxLieferanten_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) { SelectItemUnderMouse(listBoxLieferanten, e); }
        private void listBoxKunden_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) { SelectItemUnderMouse(listBoxKunden, e); }
        private void listBoxBenutzer_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) { SelectItemUnderMouse(listBoxBenutzer, e); }

        /// <summary>No menu while the narcotic's details are being edited.</summary>
        private void listBoxSuchtmittel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Handling the event keeps the menu closed while the details are editable, so no other
            // narcotic can be acted on in the middle of an edit.
            if (!detailsSuchtmittel.IsReadOnlyUserEdit)
                e.Handled = true;
        }

        #endregion

        #region Auswahl und Bearbeiten in den Listen

        private void listBoxLieferanten_EditElement(object sender, RoutedEventArgs e)
        {
            if (tiLieferanten.IsNotReadOnly) EditLieferant();
        }

        private void listBoxKunten_EditElement(object sender, RoutedEventArgs e)
        {
            if (tiKunden.IsNotReadOnly) EditKunde();
        }

        private void listBoxBenutzer_EditElement(object sender, RoutedEventArgs e)
        {
            if (tiBenutzer.IsNotReadOnly) EditBenutzer();
        }

        private void listBoxLieferanten_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            Lieferant l = listBoxLieferanten.SelectedItem.GetObject<Lieferant>();
            LieferantenPflege.InitializeFields(l, detailsLieferant);
            // Both buttons are disabled when no supplier is chosen.
            rbGeschaeftsPartnerDeAktivieren.IsEnabled = l != null && !l.istDeaktiviert && PermissionManager.GetPermissionGeschaeftspartner();
            rbGeschaeftsPartnerReAktivieren.IsEnabled = l != null && l.istDeaktiviert && PermissionManager.GetPermissionGeschaeftspartner();
        }

        private void listBoxKunten_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            Kunde k = listBoxKunden.SelectedItem.GetObject<Kunde>();
            // The detail fields are filled only for a chosen customer. The buttons below are
            // disabled when none is chosen.
            if (k != null)
                KundenPflege.InitializeFields(k, detailsKunde);
            rbGeschaeftsPartnerDeAktivieren.IsEnabled = k != null && !k.istDeaktiviert && PermissionManager.GetPermissionGeschaeftspartner();
            rbGeschaeftsPartnerReAktivieren.IsEnabled = k != null && k.istDeaktiviert && PermissionManager.GetPermissionGeschaeftspartner();
        }

        /// <summary>Before the search jumps to another user, unsaved documents of the current one are handled.</summary>
        private bool listBoxBenutzer_PreSearchEvent()
        {
            // False, from a cancel or a failed save, keeps the search on the current user.
            return CheckUnchangedBenutzerDokumente();
        }

        /// <summary>The user's details and signed agreement documents.</summary>
        private void listBoxBenutzer_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            Benutzer b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            // Without a chosen user, the details, buttons and documents of the previous one stay
            // as they are.
            if (b == null)
                return;
            BenutzerPflege.FillFields(detailsBenutzer, b);
            // For users the ribbon buttons follow the deactivation rights rather than the
            // business-partner right.
            rbGeschaeftsPartnerDeAktivieren.IsEnabled = !b.istDeaktiviert && PermissionManager.GetPermissionBenutzerDeaktivieren();
            rbGeschaeftsPartnerReAktivieren.IsEnabled = b.istDeaktiviert && PermissionManager.GetPermissionBenutzerReaktivieren();

            var lst = pvLBBenutzer.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
            if (lst != null)
            {
                // While the counter is above zero, DocumentChanged does not mark the documents as
                // changed and CheckUnchangedBenutzerDokumente does not ask. Filling the list is
                // therefore not taken for a user edit.
                IsIn_CheckUnchangedBenutzerDokumente++;
                try
                {
                    // The previous user's documents are removed before the chosen user's are
                    // loaded.
                    lst.Clear();
                    b.DokumentZuordnungReference.Load();
                    EnsureLoadDocumentsFromBeleg(_BuchungsstatusBenutzer, b.DokumentZuordnung, lst);
                }
                finally
                {
                    // Decremented in finally, so a failing load cannot leave the change tracking
                    // switched off.
                    IsIn_CheckUnchangedBenutzerDokumente--;
                }
            }
            // The freshly loaded documents count as unchanged.
            SetBenutzerDokument_Changed(false);
        }

        #endregion

        #region Dokumente der Benutzer

        /// <summary>Changed documents of a user show as an enabled save button (adding documents enables it directly).</summary>
        internal void SetBenutzerDokument_Changed(bool bChanged)
        {
            // Saving and discarding are enabled and disabled together.
            SetBenutzerDokument_SpeichernEnabled(bChanged);
            SetBenutzerDokument_VerwerfenEnabled(bChanged);
        }

        internal void SetBenutzerDokument_SpeichernEnabled(bool bEnabled)
        {
            cmdBenutzerDokumenteSpeichern.IsEnabled = bEnabled;
        }

        internal void SetBenutzerDokument_VerwerfenEnabled(bool bEnabled)
        {
            cmdBenutzerDokumenteVerwerfen.IsEnabled = bEnabled;
        }

        private void pvLBBenutzer_DocumentChanged(object sender, EventArgs e)
        {
            // Only a change made by the user marks the documents as changed. Loads inside the
            // guarded sections do not.
            if (IsIn_CheckUnchangedBenutzerDokumente == 0)
                SetBenutzerDokument_Changed(true);
        }

        private void cmdBenutzerDokumenteSpeichern_Click(object sender, RoutedEventArgs e)
        {
            SaveBenutzerDokumente();
        }

        private void cmdBenutzerDokumenteVerwerfen_Click(object sender, RoutedEventArgs e)
        {
            SetBenutzerDokument_Changed(false);
            // Passes null for the event args, so that handler must not read them. It reloads the
            // stored documents of the same user and drops the edits.
            listBoxBenutzer_SelectedItemChanged(listBoxBenutzer, null);
        }

        /// <summary>Stores the documents shown for the chosen user as that user's document assignment.</summary>
        private void SaveBenutzerDokumente()
        {
            Benutzer b = listBoxBenutzer.SelectedItem.GetObject<Benutzer>();
            var lst = pvLBBenutzer.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
            if (b == null || lst == null)
                return;
            try
            {
                // The reference is loaded before the null test, so an existing assignment is
                // reused and not replaced by a new one.
                b.DokumentZuordnungReference.Load();
                if (b.DokumentZuordnung == null)
                    b.DokumentZuordnung = EntityObjectFactory.CreateDokumentZuordnung();
                var res = EnsureDokumentZuordnung(b.DokumentZuordnung, lst, DateTime.Now.Year, bzbo.en, Dispatcher, true);
                // Temporary scans are deleted only after the save succeeded. On an exception they
                // stay, and the save button stays enabled.
                bzbo.en.SaveChanges();
                if (res.ListTemporaryReferenceId != null)
                    res.ListTemporaryReferenceId.ForEach(n => DocumentManager.ClientAliveSystem_DeleteTemporaryScanWithThread(n));
                SetBenutzerDokument_Changed(false);
            }
            catch (Exception ex)
            {
                ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Speichern der Benutzerdokumente!");
            }
        }

        /// <summary>
        /// Asks whether changed documents of the chosen user are to be saved. Returns true when
        /// the caller may go on (saved, discarded or nothing changed), false on cancel.
        /// </summary>
        private bool CheckUnchangedBenutzerDokumente(object o = null)
        {
            // Nothing changed, or a check or document load is already running: the caller may go
            // on without a question. This also keeps the Unselected handlers from asking a second
            // time while the dialog is open.
            if (!cmdBenutzerDokumenteSpeichern.IsEnabled || IsIn_CheckUnchangedBenutzerDokumente > 0)
                return true;

            // Raised while the dialog is open, so nested calls return true at once.
            IsIn_CheckUnchangedBenutzerDokumente++;
            try
            {
                MessageBoxResult res = TMessageBox.Show("Die Dokumente des Benutzers wurden geändert. Wollen Sie die Änderungen speichern?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (res == MessageBoxResult.Yes)
                    SaveBenutzerDokumente();
                else if (res == MessageBoxResult.No)
                    SetBenutzerDokument_Changed(false);
            }
            finally
            {
                IsIn_CheckUnchangedBenutzerDokumente--;
            }
            // Cancel, or a save that failed, keeps the changes: the caller stops.
            return !cmdBenutzerDokumenteSpeichern.IsEnabled;
        }

        #endregion

        #region Stärken und Substanzgrößen reaktivieren

        private void mnuReaktivierungStaerkeStueck_Click(object sender, RoutedEventArgs e)
        {
            StaerkeStueck ss = detailsSuchtmittel.lstStaerkeStueck.SelectedItem as StaerkeStueck;
            if (ss == null)
                return;
            ss.IstAktiv = true;
            // Marked for the next data-service export, which hands the reactivation on.
            if (!DatendienstManager.lstReaktivierungStaerkeStueck.Contains(ss.StaerkeStueckNr))
                DatendienstManager.lstReaktivierungStaerkeStueck.Add(ss.StaerkeStueckNr);
            // The change is saved through the context of sbo, which is the context that loaded the
            // detail list.
            sbo.en.SaveChanges();
            Utils.LogWithNewEntities("Die Packung '" + ss.GesamtBezeichnung + "' wurde reaktiviert.", Utils.LogEintragTyp.Benutzeraktion);
            mcb.Stammdaten_LoadSuchtmittelListe();
        }

        private void mnuReaktivierungSubstanzUmrechnung_Click(object sender, RoutedEventArgs e)
        {
            SubstanzUmrechnung su = detailsSuchtmittel.lstSubstanzGroesse.SelectedItem as SubstanzUmrechnung;
            if (su == null)
                return;
            su.IstAktiv = true;
            // Same duplicate check as for the packages: one entry per number until the next
            // export.
            if (!DatendienstManager.lstReaktivierungSubstanzUmrechnung.Contains(su.SubstanzUmrechnungNr))
                DatendienstManager.lstReaktivierungSubstanzUmrechnung.Add(su.SubstanzUmrechnungNr);
            sbo.en.SaveChanges();
            // Logged by number, since a substance size has no display name used here.
            Utils.LogWithNewEntities("Die Substanzgröße Nr. " + su.SubstanzUmrechnungNr + " wurde reaktiviert.", Utils.LogEintragTyp.Benutzeraktion);
            mcb.Stammdaten_LoadSuchtmittelListe();
        }

        #endregion
    }
}
