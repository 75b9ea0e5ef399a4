/*
 * Routes the main window's keyboard input and loads saved receipts from the journal back into the
 * booking panels. RibbonWindow_PreviewKeyDown decides by the selected ribbon tab and sub-tab
 * whether a key moves focus, opens a year selector, saves, escapes, counts reorganisation escapes
 * or closes the print preview. Journal edit and correction commands resolve the selected journal
 * row to a main Position, run permission and signature checks, and then call EditBeleg. EditBeleg
 * picks the Buchungsstatus panel for the receipt type, fills it with positions, documents, partner
 * and status fields, and sets where focus lands. LoadOriginalbelegXPSIntoQueue prints a receipt
 * from its journal rows into a fresh queue and shows the result.
 */
using BelveDex;
using DraleRia;
using BLL;
using DAL;
using DAL.ViewKlassen;
using Microsoft.Win32;
using Ribbon.Ribbon;
using ScanDAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace FensaRex
{
    /// <summary>
    /// Hauptfenster
    /// </summary>
    public partial class Main : RibbonWindow
    {
        #region Events

        /// <summary>
        /// KeyEventhandler für alle Usercontrols und Klassen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape with the application menu popup open only closes the popup. Returning here
            // keeps the same key press out of the booking and reorganisation Escape handling
            // further down.
            if (appButton.AppButtonPopup.IsOpen && e.Key == Key.Escape)
            {
                appButton.ClosePopup();
                e.Handled = true;
                return;
            }

            // Tab pressed while a ribbon tab header is the source moves focus into the tab's
            // content. The first choice is a mapped tab item; otherwise a fixed control for each
            // ribbon tab is used.
            if ((e.OriginalSource is RibbonTab) && e.Key == Key.Tab)
            {
                // Only visible mapped tab items are considered, so a hidden tab item that still
                // reports IsSelected cannot take the focus.
                var items = lstRibbonRadioButtonTabItemZuordnung.Where(n => n.TI.Visibility == Visibility.Visible).ToList();
                foreach (var item in items)
                {
                    // The first selected entry that has an FM gets SelectFirst(false), and the key
                    // is consumed.
                    if (item.TI.IsSelected && item != null && item.FM != null)
                    {
                        item.FM.SelectFirst(false);
                        e.Handled = true;
                        return;
                    }
                }

                // Reached only when no mapped tab item took the focus.
                if (e.OriginalSource == rtJournal)
                {
                    lvJournal.Focus();
                    e.Handled = true;
                    return;
                }
                else if (e.OriginalSource == rtStammdaten)
                {
                    // The search text box of the selected master-data list gets focus. Tab is
                    // consumed even when none of these four sub-tabs is selected, so the default
                    // Tab navigation never runs from this header.
                    if (tiSuchtmittel.IsSelected)
                        listBoxSuchtmittel.SetFocusToTextBox();
                    else if (tiLieferanten.IsSelected)
                        listBoxLieferanten.SetFocusToTextBox();
                    else if (tiKunden.IsSelected)
                        listBoxKunden.SetFocusToTextBox();
                    else if (tiBenutzer.IsSelected)
                        listBoxBenutzer.SetFocusToTextBox();
                    e.Handled = true;
                    return;
                }
                else if (e.OriginalSource == rtSystem)
                {
                    // As with master data, Tab is consumed here even if no listed sub-tab matched.
                    if (tiRueckbestaetigung.IsSelected)
                        confUpload.conf.lvLieferungen.Focus();
                    else if (tiProtokoll.IsSelected)
                        lvProtokoll.Focus();
                    else if (tiReorganisation.IsSelected)
                        mcb._fmReorganisation.SelectFirst(false);

                    e.Handled = true;
                    return;
                }
            }

            // The selected booking panel is read once. It is null-checked only in the booking
            // branch, which is the only branch that uses it.
            Buchungsstatus bs = _BuchungsstatusInfo.Selected;

            // The branches below form one else-if chain, so each key press runs at most one of
            // them. CheckDocViewerShortcuts at the end runs after whichever branch ran, including
            // branches that set Handled.
            if (e.Key == Key.F1)
            {
                StartHilfe();
                e.Handled = true;
            }
            else if ((e.Key == Key.F4) && (rtJournal.IsSelected || rtListen.IsSelected || rtBuchen.IsSelected || rtSonderbuchungen.IsSelected))
            {
                // F4 opens the year selector of whichever of the four year-filtered ribbon tabs is
                // active.
                if (rtJournal.IsSelected)
                    cmbJahrJournal.FocusAndOpenPopup();
                else if (rtListen.IsSelected)
                    cmbJahrListen.FocusAndOpenPopup();
                else if (rtBuchen.IsSelected)
                    cmbJahrBuchen.FocusAndOpenPopup();
                else if (rtSonderbuchungen.IsSelected)
                    cmbJahrSonderbuchungen.FocusAndOpenPopup();
                e.Handled = true;
            }
            else if (((e.Key == Key.F4) && rtSystem.IsSelected && tiProtokoll.IsSelected && Keyboard.Modifiers == ModifierKeys.None))
            {
                // The text is selected before the field is focused, so typing replaces the old
                // count. The modifier check keeps combinations out of this branch.
                txtProtokollAnzahl.SelectAll();
                txtProtokollAnzahl.Focus();
                e.Handled = true;
            }
            else if (bs != null && ((rtBuchen.IsSelected || rtSonderbuchungen.IsSelected) || (rtAbschluss.IsSelected && tiAbschlussverwaltung.IsSelected == false)))
            {
                // Used on the booking and special-booking tabs, and on the closing tab except in
                // the closing management view. Shift+Return saves the panel, Escape goes to the
                // panel's escape logic, and other keys are reported as other input.
                if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    DoSave(bs);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    bs.Escape_EscapePressed(e.Source);
                    e.Handled = true;
                }
                else if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.LWin || e.Key == Key.RWin || e.Key == Key.Apps || e.Key == Key.System)
                {
                }
                    else
                        {
                    // Bare modifier keys go to the empty branch above, so pressing Shift ahead of
                    // Return is not reported as other input. Handled is not set here, so the key
                    // still reaches the focused control.
                    bs.Escape_OtherInput(e.Source);
                }
            }
            else if (tiSystem.IsSelected && tiReorganisation.IsSelected)
            {
                if (e.Key == Key.Escape)
                {
                    // Escape presses in reorganisation are counted, and any other key resets the
                    // count. For example, Escape, Escape gives count 1, which reloads, then count
                    // 2, which cancels and resets to 0. Escape, A, Escape reloads twice and never
                    // cancels.
                    _ReorganisationEscapeCount++;
                    e.Handled = true;
                }
                else
                {
                    _ReorganisationEscapeCount = 0;
                }

                if (_ReorganisationEscapeCount == 1)
                    LoadReorganisation();
                else if (_ReorganisationEscapeCount == 2)
                {
                    CancelReorg();
                    _ReorganisationEscapeCount = 0;
                }
            }
            else if (!tiSystem.IsSelected || !tiProtokoll.IsSelected)
            {
                // Reached unless the system tab is showing the protocol view. Ctrl+P in the
                // confirmation view goes to the print check for that view's document viewer, and
                // Escape closes the print preview.
                if (tiSystem.IsSelected && tiRueckbestaetigung.IsSelected)
                {
                    if (e.Key == Key.P && Keyboard.Modifiers == ModifierKeys.Control)
                        CheckDocViewerCtrlP(e, confUpload.conf.docViewer);
                }
                else if (tabDruckvorschau.IsSelected && e.Key == Key.Escape)
                {
                    e.Handled = true;
                    CloseDruckvorschau();
                }
            }

            // Receives the event with whatever Handled state the branches above left on it.
            CheckDocViewerShortcuts(e);
        }

        /// <summary>
        /// The ribbon button and the journal button both call BelegBearbeiten, so they share the
        /// same loading and permission path.
        /// </summary>
        private void BelegBearbeiten_Click(object sender, RoutedEventArgs e)
        {
            BelegBearbeiten();
        }

        private void rbJournalBelegBearbeiten_Click(object sender, RoutedEventArgs e)
        {
            BelegBearbeiten();
        }

        private void rbJournalKorrektur_Click(object sender, RoutedEventArgs e)
        {
            PositionKorrigieren();
        }

        /// <summary>
        /// Resolves the selected journal row to a Position through the receipt-type business object
        /// for that row. Returns null when no row is selected or no position is found.
        /// </summary>
        private Position GetHauptPosition()
        {
            VWJournal vw = (lvJournal.SelectedItem as VWJournal);
            if (vw != null)
            {
                var position = jbo.GetPositionFromJournal(vw, GetBelegBO((BelegArt)vw.BelegArt, true).en);
                // For part-pack rows the correction applies to the matching main position, not
                // to the selected row.
                if (position != null && (position.Beleg.BelegArt == (int)BelegArt.Anbruch || position.Beleg.BelegArt == (int)BelegArt.KorrekturAnbruch))
                {
                    // For part-pack and part-pack correction receipts, the correlating main
                    // position replaces the row's own position.
                    position = GetBelegBO((BelegArt)vw.BelegArt, true).GetCorrelatingHauptPosition(position);
                }
                return position;
            }
            return null;
        }

        private VWJournal GetSelectedJournalEntry()
        {
            return lvJournal.SelectedItem as VWJournal;
        }

        //Siehe auch: rbJournalBelegBearbeiten_Click und BelegBearbeiten_Click
        private void BelegBearbeiten()
        {
            // The position's and receipt's properties are loaded before the permission check and
            // before EditBeleg fills the booking panel from them.
            Position position = GetHauptPosition();
            if (position != null)
            {
                JournalBO.LoadAllPositionProperties(position);
                JournalBO.LoadAllBelegProperties(position.Beleg);

                if (!CheckBuchenPermission(position.Beleg))
                    return;

                EditBeleg(position.Beleg);
            }
            else
            {
                // Rows that map to no position are checked for annual closing and inventory
                // entries. These open the closing tab and select the matching closing by number
                // and type, instead of loading a booking panel.
                VWJournal vw = lvJournal.SelectedItem as VWJournal;
                if (vw != null)
                {
                    if (vw.BelegArt == (int)BelegArt.Jahresabschluss_EXT)
                    {
                        if (!CheckAbschlussPermission())
                            return;

                        SelectBelegTab(BelegArt.Jahresabschluss);

                        // If lstAbschluesse holds no closing with this number and type,
                        // FirstOrDefault yields null and the list selection is cleared.
                        Abschluss abschluss = lstAbschluesse.Items.OfType<Abschluss>().FirstOrDefault(n => n.AbschlussNummer == vw.BelegNummer && n.Typ == (int)AbschlussTyp.JahresAbschluss);
                        lstAbschluesse.SelectedItem = abschluss;
                    }
                    else if (vw.BelegArt == (int)BelegArt.Inventur_EXT)
                    {
                        if (!CheckInventurPermission())
                            return;

                        SelectBelegTab(BelegArt.Inventur);

                        Abschluss abschluss = lstAbschluesse.Items.OfType<Abschluss>().FirstOrDefault(n => n.AbschlussNummer == vw.BelegNummer && n.Typ == (int)AbschlussTyp.Inventur);
                        lstAbschluesse.SelectedItem = abschluss;
                    }
                }
            }
        }

        /// <summary>
        /// Viewing an annual closing needs any one of the superuser, inventory or annual-closing
        /// permissions. The warning and false come only when all three are false.
        /// </summary>
        private bool CheckAbschlussPermission()
        {
            if (PermissionManager.GetPermissionSuperuser() == false && 
                PermissionManager.GetPermissionInventur() == false && 
                PermissionManager.GetPermissionJahresabschluss() == false)
            {
                TMessageBox.Show("Der aktuell angemeldete Benutzer besitzt leider keine der erforderlichen Berechtigungen zum Ansehen eines Jahresabschlusses in der Abschlussverwaltung (erforderlich: \"Superuser\" / \"Inventur\" / \"Jahresabschluss\"). Verwenden Sie zum Ansehen des Belegs bitte die Funktion \"Beleg drucken\" zur Druckvorschau, oder melden Sie sich mit einem Benutzer mit den erforderlichen Berechtigungen an!", MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same three-permission rule as CheckAbschlussPermission, with an
        /// inventory-specific message.
        /// </summary>
        private bool CheckInventurPermission()
        {
            if (PermissionManager.GetPermissionSuperuser() == false && 
                PermissionManager.GetPermissionInventur() == false && 
                PermissionManager.GetPermissionJahresabschluss() == false)
            {
                TMessageBox.Show("Der aktuell angemeldete Benutzer besitzt leider keine der erforderlichen Berechtigungen zum Ansehen einer Inventur in der Abschlussverwaltung (erforderlich: \"Superuser\" / \"Inventur\" / \"Jahresabschluss\"). Verwenden Sie zum Ansehen des Belegs bitte die Funktion \"Beleg drucken\" zur Druckvorschau, oder melden Sie sich mit einem Benutzer mit den erforderlichen Berechtigungen an!", MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Two gates apply in order: first booking permission, then the receipt must not be the one
        /// currently chosen as reference in the correction panel.
        /// </summary>
        private bool CheckBuchenPermission(Beleg belegZuBearbeiten)
        {
            if (PermissionManager.GetPermissionBuchen() == false)
            {
                TMessageBox.Show("Der aktuell angemeldete Benutzer verfügt nicht über die Berechtigung, Buchungen vorzunehmen, und kann daher auch keine Buchungen laden. Verwenden Sie die Funktion \"Beleg drucken\", um den gesamten Beleg und allfällig zugeordnete Dokumente einzusehen.", MessageBoxImage.Warning);
                return false;
            }

            // The comparison uses BelegNr. If nothing is selected in the reference combo, or
            // another receipt is selected, this gate passes.
            Beleg b = ControlHelper.GetObject<Beleg>(_BuchungsstatusKorrB.cboBelegReferenz.SelectedItem);
            if (b != null && b.BelegNr == belegZuBearbeiten.BelegNr)
            {
                TMessageBox.Show("Der aktuell gewählte Beleg wird gerade korrigiert und kann daher nicht bearbeitet werden.", MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs only booking permission; unlike CheckBuchenPermission, it does not look at the
        /// correction reference.
        /// </summary>
        private bool CheckKorrigierenPermission()
        {
            if (PermissionManager.GetPermissionBuchen() == false)
            {
                TMessageBox.Show("Der aktuell angemeldete Benutzer verfügt nicht über die Berechtigung, Buchungen vorzunehmen. Melden Sie sich bitte mit einem Benutzer mit den erforderlichen Berechtigungen an.", MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
    
        private void PositionKorrigieren_Click(object sender, RoutedEventArgs e)
        {
            PositionKorrigieren();
        }

        private void PositionKorrigieren()
        {
            // Permission is checked before the journal row is resolved, so the message appears
            // even when no row is selected.
            if (!CheckKorrigierenPermission())
                return;

            Position position = GetHauptPosition();
            if (position != null)
            {
                // Both signature checks on the original receipt must pass. Either one returning
                // false stops the correction before any panel is changed.
                if (!CheckSignaturStatusOriginalBeleg(position.Beleg))
                    return;

                if (!CheckSignaturStatusOriginalBelegShowMeldung(position.Beleg))
                    return;

                // Korrektur true makes EditBeleg switch to the correction panel for the resolved
                // main position.
                EditBeleg(position.Beleg, position, GetSelectedJournalEntry(), true);
            }
        }

        private void EditBeleg(Beleg beleg)
        {
            // Plain editing passes no position, so the position-match condition in the main
            // overload holds for any receipt.
            EditBeleg(beleg, null, GetSelectedJournalEntry());
        }
    
        /// <summary>
        /// Loads a saved receipt into the booking panel for its type, either for editing or, with
        /// Korrektur, as the basis of a correction. Only customer, supplier, disposal and
        /// first-entry receipts, or the five correction types, are loaded, and only when position
        /// is null or belongs to this receipt. An unsaved receipt already open in the target tab
        /// blocks the load unless it can be overridden.
        /// </summary>
        private void EditBeleg(Beleg beleg, Position position, VWJournal item, bool Korrektur = false)
        {
            if (beleg == null)
                return;
            // belegArt keeps the stored type for the eligibility check, while baSelect may be
            // replaced by the correction type below.
            BelegArt belegArt = (BelegArt)beleg.BelegArt;
            BelegArt baSelect = (BelegArt)beleg.BelegArt;
            Buchungsstatus bs = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.BelegArt == baSelect);
        
            // The using block disposes the CursorManager on every exit path. In the blocked case,
            // ShowDefault is called on it before the message box appears.
            using (CursorManager cm = new CursorManager(this))
            {
                // In correction mode, or when the stored type is a correction type, the target
                // type comes from GetStornoBelegArt and the panel registered for KorrekturBeleg is
                // used.
                if (Korrektur || !Beleg.IsNotKorrekturbeleg(beleg.BelegArt))
                {
                    baSelect = Beleg.GetStornoBelegArt(baSelect);
                    bs = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.BelegArt == BelegArt.KorrekturBeleg);
                }

                // True only when the resolved target type is one of the five correction types
                // listed.
                bool bIstKorrigiert = baSelect == BelegArt.KorrekturLieferantenBeleg || baSelect == BelegArt.KorrekturKundenBeleg || baSelect == BelegArt.KorrekturEntsorgungsBeleg || baSelect == BelegArt.KorrekturErsterfassungsBeleg || baSelect == BelegArt.KorrekturAnbruch;

                // Example: a KundenBeleg loaded with a null position passes. A correction whose
                // position belongs to a different receipt loads nothing and shows no message.
                if ( (position == null || position.Beleg == beleg) 
                    && (belegArt == BelegArt.KundenBeleg || belegArt == BelegArt.LieferantenBeleg || belegArt == BelegArt.EntsorgungsBeleg || belegArt == BelegArt.ErsterfassungsBeleg || bIstKorrigiert))
                {
                    // The lock state is read before the panel changes and is later passed to
                    // SetBelegFieldsForEdit.
                    bool bLockedByAbschluss = GetBelegBO((BelegArt)beleg.BelegArt, true).IsLockedByAbschluss(beleg);

                    bool bColidingActiveBelegFound = IsUnsavedBelegActive(baSelect);
                    if (bColidingActiveBelegFound && CanOverrideActiveBeleg(baSelect))
                        bColidingActiveBelegFound = false;

                    if (bColidingActiveBelegFound == false)
                    {
                        SelectBelegTab(baSelect);
                        // The panel is reused across loads, so the confirm button caption is set
                        // for the current mode every time.
                        if (Korrektur)
                            bs.cmdPositionOK.Content = "Position OK";
                        else
                            bs.cmdPositionOK.Content = "Bemerkung OK";
                        // CurrentBeleg is assigned only when editing. In correction mode, the
                        // original receipt is reached through the reference selection further
                        // down.
                        if (Korrektur == false)
                            bs.CurrentBeleg = beleg;

                        if (bIstKorrigiert || Korrektur)
                            ChangeKorrekturbelegTyp(bs, beleg, !Korrektur);

                        // The last argument is true only when editing a receipt that has a
                        // Signator.
                        SetBelegFieldsForEdit(bs, baSelect, !Korrektur, bLockedByAbschluss, !Korrektur && beleg.Signator != null);
                        SetBemerkungAktiv(bs);

                        // The editable list is always cleared. When correcting a correction-type
                        // receipt, the original list is filled from the receipt that
                        // bboKorrB.GetBeleg returns and the editable list stays empty. Otherwise
                        // the receipt's own positions fill the editable list.
                        bs.BelegPositionen.Clear();

                        if (bIstKorrigiert && Korrektur)
                        {
                            bs.BelegPositionenOriginal.Clear();
                            bs.BelegPositionenOriginal.AddRange(CreatePositionsEintraege(bboKorrB.GetBeleg(beleg)));
                        }
                        else
                        {
                            bs.BelegPositionen.AddRange(CreatePositionsEintraege(beleg));
                        }

                        // When the receipt records a corrected receipt, the reference list is
                        // reloaded and that receipt is selected by BelegNr before its values are
                        // applied.
                        if (acbKorrBBelegReferenz != null && beleg.Korrigiert != null)
                        {
                            LoadKorrekturBelegBelegReferenzen();
                            acbKorrBBelegReferenz.SetSelectedItemContentByKey((Beleg o) => o.BelegNr, beleg.Korrigiert.BelegNr);
                            KorrBReferenzSelectedValueApplied(beleg.Korrigiert);
                        }

                        if (Korrektur == false)
                        {
                            // The title text and its dependent width are set only when editing.
                            bs.txtBelegText.Text = GetBelegBO((BelegArt)beleg.BelegArt, true).GetBelegTitel(baSelect, beleg.BelegNummer, false);
                            bs.SetBelegTextDependentWidth(baSelect);
                        }

                        bs.lvBelegPositionen.Refresh();
                        if (bs.lvBelegPositionenOriginalBeleg != null)
                        {
                            bs.lvBelegPositionenOriginalBeleg.ItemsSource = bs.BelegPositionenOriginal;
                            bs.lvBelegPositionenOriginalBeleg.Refresh();
                        }

                        if (bs.lvBelegPositionen.Items.Count > 0)
                            bs.lvBelegPositionen.ScrollIntoView(bs.lvBelegPositionen.Items[0]);

                        if (Korrektur == false)
                            bs.txtBelegDatum.Text = beleg.Datum.ToShortDateString();
                        // Runs in both modes. In correction mode it formats whatever date text the
                        // field already holds.
                        bs.txtBelegDatum.ValidateAndFormat();

                        RefreshLagerstand(bs, true);

                        CalculateResultierendenBeleg(bs);

                        // The collection from Documents_BackToQueue is handed, together with the
                        // receipt's attachments, to EnsureLoadDocumentsFromBeleg. That call's
                        // result is stored in AllDokumentsLoaded, and only when editing.
                        TObservableCollection<ScanDataAttached> Dokumente = Documents_BackToQueue(bs);

                        // Attachments are loaded only if not already loaded.
                        // KorrigiertVonReference is loaded every time because the status texts
                        // below test KorrigiertVon.
                        if (beleg.DokumentZuordnungReference.IsLoaded == false)
                            beleg.DokumentZuordnungReference.Load(); // Lade Dokument anhänge aus DB

                        if (Korrektur == false)
                            beleg.AllDokumentsLoaded = EnsureLoadDocumentsFromBeleg(bs, beleg.DokumentZuordnung, Dokumente);

                        beleg.KorrigiertVonReference.Load();

                        if (baSelect == BelegArt.KundenBeleg)
                        {
                            // If SetSelectedItem leaves the combo empty for a receipt that has a
                            // customer, and the combo has items, the selection falls back to a
                            // match on KundeNr.
                            acbKBKunde.SetSelectedItem(beleg.Kunde);
                            if (beleg.Kunde != null && acbKBKunde.SelectedItem == null)
                            {
                                if (acbKBKunde.ItemsSource.OfType<PflegeListBoxItem>().Count<PflegeListBoxItem>() > 0)
                                acbKBKunde.SetSelectedItemContentByKey((Kunde k) => k.KundeNr, beleg.Kunde.KundeNr);
                            }

                            if (beleg.KorrigiertVon != null)
                            {
                                txtStatusKundenbeleg.Text = "Sie bearbeiten einen bereits korrigierten Beleg!";
                            }
                            else
                            {
                                txtStatusKundenbeleg.Text = "Sie bearbeiten einen bereits verbuchten Beleg!";
                            }

                            txtKBSGVignette.Text = beleg.SGVignetteNummer;
                            txtKBRezeptNummer.Text = beleg.RezeptNummer;
                            CheckKBSG_RezeptNummerValid();
                        }
                        else if (baSelect == BelegArt.ErsterfassungsBeleg)
                        {
                            if (beleg.KorrigiertVon != null)
                            {
                                txtStatusErsterfassungsbeleg.Text = "Sie bearbeiten einen bereits korrigierten Beleg!";
                            }
                            else
                            {
                                txtStatusErsterfassungsbeleg.Text = "Sie bearbeiten einen bereits verbuchten Beleg!";
                            }
                        }
                        else if (baSelect == BelegArt.EntsorgungsBeleg)
                        {
                            if (beleg.KorrigiertVon != null)
                            {
                                txtStatusEntsorgungsbeleg.Text = "Sie bearbeiten einen bereits korrigierten Beleg!";
                            }
                            else
                            {
                                txtStatusEntsorgungsbeleg.Text = "Sie bearbeiten einen bereits verbuchten Beleg!";
                            }
                        }
                        else if (bIstKorrigiert || baSelect == BelegArt.KorrekturBeleg)
                            txtStatusKorrekturBeleg.Text = "Sie bearbeiten einen bereits verbuchten Beleg!";

                        else if (baSelect == BelegArt.LieferantenBeleg)
                        {
                            acbLBLieferant.SetSelectedItem(beleg.Lieferant);
                            if (beleg.Lieferant != null && acbLBLieferant.SelectedItem == null)
                            {
                                // The same fallback as for customers, here matching on
                                // LieferantNr.
                                if (acbLBLieferant.ItemsSource.OfType<PflegeListBoxItem>().Count<PflegeListBoxItem>() > 0)
                                    acbLBLieferant.SetSelectedItemContentByKey((Lieferant k) => k.LieferantNr, beleg.Lieferant.LieferantNr);
                            }

                            if (beleg.KorrigiertVon != null)
                            {
                                txtStatusLieferantenbeleg.Text = "Sie bearbeiten einen bereits korrigierten Beleg!";
                            }
                            else
                            {
                                txtStatusLieferantenbeleg.Text = "Sie bearbeiten einen bereits verbuchten Beleg!";
                            }

                            // Copies the supplier order number into its field and the warehouse
                            // order number onto the panel.
                            txtLBBelegNummer.Text = beleg.Auftragsnummer;
                            bs.LagerAuftragsNummer = beleg.LagerAuftragsNummer;
                        }

                        // When correcting a correction-type receipt, the reference is selected
                        // again and the special-booking tab is opened. The date is taken from the
                        // reference and focus goes to the first booking field. The status text
                        // then replaces the one set in the chain above.
                        if (bIstKorrigiert && Korrektur)
                        {
                            Beleg referencedBeleg = bboKorrB.GetBeleg(beleg);

                            LoadKorrekturBelegBelegReferenzen();

                            acbKorrBBelegReferenz.SetSelectedItem(referencedBeleg);
                            tiSonderbuchungen.IsSelected = true;
                            KorrBReferenzSelectedValueApplied(referencedBeleg);
                            SetNewKorrBelegDatum(referencedBeleg);
                            SetFocusToFirstBuchenFieldKorrBeleg();
                            txtStatusKorrekturBeleg.Text = "Sie erstellen soeben einen Korrekturbeleg!";
                        }

                        LockUnlockBelegFields(false);
                        if (Korrektur)
                        {
                            // Temporarily lifting the signature is enabled only when editing a
                            // receipt that has a Signator.
                            bs.cmdSignaturTemporaerAufheben.IsEnabled = false;
                        }
                        else
                        {
                            bs.cmdSignaturTemporaerAufheben.IsEnabled = beleg.Signator != null;
                        }

                        if (bs.cmdSignaturTemporaerAufheben != null)
                        {
                            // Focus target: the signature button when it is enabled. Otherwise,
                            // when editing, the partner combo or remark field for the panel type;
                            // in correction mode, none. The selection is then run with a delay on
                            // the window's Dispatcher.
                            if (bs.cmdSignaturTemporaerAufheben.IsEnabled)
                            {
                                bs.Focusmanager.LastFocused = bs.cmdSignaturTemporaerAufheben;
                            }
                            else
                            {
                                if (Korrektur == false)
                                {
                                    if (bs.BelegArt == BelegArt.LieferantenBeleg)
                                        bs.Focusmanager.LastFocused = bs.cboLBBelegLieferant;
                                    else if (bs.BelegArt == BelegArt.KundenBeleg)
                                        bs.Focusmanager.LastFocused = bs.cboKBBelegKunde;
                                    else if (bs.BelegArt == BelegArt.EntsorgungsBeleg || bs.BelegArt == BelegArt.KorrekturBeleg || bs.BelegArt == BelegArt.ErsterfassungsBeleg)
                                        bs.Focusmanager.LastFocused = bs.txtBelegBemerkung;
                                }
                                else
                                {
                                    bs.Focusmanager.LastFocused = null;
                                }
                            }
                            bs.Focusmanager.TrySelectLastFocusedWithDelay(Dispatcher);
                        }

                        if (Korrektur == true)
                        {
                            // Set only in correction mode; this method never clears it.
                            bs.KorrekturMitKontextMenue = true;
                        }
                    }
                    else
                    {
                        // The target tab is still selected so the open receipt is visible. The
                        // cursor is reset before the modal message appears.
                        SelectBelegTab(baSelect);
                        string belegName = Beleg.GetBelegName(baSelect, true);
                        cm.ShowDefault();
                        TMessageBox.Show("Ein " + belegName + " ist bereits in Bearbeitung. Bitte buchen Sie diesen Beleg fertig oder verwerfen Sie ihn, bevor Sie einen neuen Beleg laden.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        #endregion

        #region OriginalXPS

        /// <summary>
        /// Prints a receipt from its journal rows and shows the printout as a temporary scan item.
        /// If the year from GetJahrOrNowInt has no journal rows for b.BelegNr, it returns without
        /// doing anything.
        /// </summary>
        private void LoadOriginalbelegXPSIntoQueue(Beleg b)
        {
            List<Tuple<VWJournal, List<string>>> metadataList = new List<Tuple<VWJournal, List<string>>>();
            List<VWJournal> lstRefObjects;

            List<VWJournal> lstAllBelegE = GetJournalData(UIBindingHelper.Current.GetJahrOrNowInt(), false, b.BelegNr).ToList();
            VWJournal tmp = lstAllBelegE.FirstOrDefault();
            if (tmp == null)
                return;
            bool bAllMarked = false;

            List<VWJournal> lstSelect = new List<VWJournal>();
            lstSelect.Add(tmp);

            // The group key joins number and type. For example, BelegNummer 17 with BelegArt 3
            // gives "17 3", so rows of the same number but a different type fall into separate
            // groups.
            List<IGrouping<string, VWJournal>> lstgrp = lstAllBelegE.GroupBy((VWJournal n) => n.BelegNummer.ToString() + " " + n.BelegArt.ToString()).ToList();
            // Only the first row is passed as the selection; lstRefObjects receives the rows that
            // go into the printout.
            CheckAllBelegeMarkiert(lstSelect, lstgrp, ref bAllMarked, out lstRefObjects);
            ListenBO lb = new ListenBO(UIBindingHelper.Current.GetJahrOrNowInt(), Dispatcher);
            // Each row is paired with an empty string list before the print run.
            lb.JournalPositionen = lstRefObjects.Select((VWJournal n) => new Tuple<VWJournal, List<string>>(n, new List<string>())).ToList();
            lb.AktuelleListe = ListenArt.BelegDruck;
            // Printing is set to the receipt-print list without the test-version watermark.
            lb.NoTestversionWasserzeichen = true;
            lb.CreateSelektivesJournal_OR_CreateBeleg(true);
            TObservableCollection<ScanDataAttached> Queue = InitBelegQueue();
            ScanDataAttached ScanObject = null;
            // AddXPS starts with a null ScanObject, so the returned item is the one used from here
            // on.
            ScanObject = AddXPS(Queue, ScanObject, lb);
            // The temporary id and flag are set before ShowScanData displays the item.
            ScanObject.TemporaryBelegId = b.GetTemporaryBelegId();
            ScanObject.IsTemporaryGenerated = true;
            ShowScanData(ScanObject);
        }

        #endregion

    }
}
