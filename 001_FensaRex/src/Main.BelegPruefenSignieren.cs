/*
 * Holds part of the main window's booking logic: duplicate-number checks before a beleg is saved,
 * signing and temporarily revoking signatures, syncing scanned documents with their database
 * assignment, and resetting the entry form. Most methods work on a Buchungsstatus, either passed
 * in or taken from _BuchungsstatusInfo.Selected, and read the number text boxes and the Entity
 * Framework context from GetBelegBO. State passes between methods in a fixed order: revoking a
 * signature sets TempSignaturAufgehoben and PreUnSign_DocumentCount on the beleg, DoSign later
 * reads both to choose how re-signing goes, and ClearBeleg resets the flag when editing ends.
 */
using BelveDex;
using DraleRia;
using FensaRex.Dialoge;
using BLL;
using DAL;
using Microsoft.Win32;
using Ribbon.Ribbon;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Objects;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Windows.Forms.Timer;

namespace FensaRex;

/// <summary>
///     Interaktionslogik für Main.xaml
/// </summary>
public partial class Main : RibbonWindow
{




    /// <summary>
    /// The currently selected booking state in Selected is what the click handler, the instance
    /// EnsureDokumentZuordnung overload and GetDocumentCount work on; those methods do nothing or
    /// return early when it is null.
    /// </summary>
    internal BuchungsstatusInfo _BuchungsstatusInfo;

    /// <summary>
    /// Result convention: Item1 true means the normal save should not go on. Item2 null then means
    /// the user cancelled, and a non-null SaveBelegResult carries the duplicate lists for a control
    /// list. (false, null) means no warning stopped the save.
    /// </summary>
    private Tuple<bool, SaveBelegResult> SaveBelegImpl_CheckKundenbelegNummern(CursorManager cm, Buchungsstatus currState)
    {
        // Refreshes first so duplicates saved since the last query are counted; the three lookups
        // below all read the refreshed data.
        BelegnummerManager.Refresh();
        var duplicateREZEPT = BelegnummerManager.GetWithRezeptnummer(txtKBRezeptNummer.Text);
        var duplicateSGV = BelegnummerManager.GetWithVignetteNummer(txtKBSGVignette.Text);
        var isGestohlen = BelegnummerManager.IsGestohlen(txtKBSGVignette.Text);

        // When an existing beleg is edited, it would match its own prescription and vignette
        // numbers, so it and its Anbruch beleg are removed from both lists. Without this, every
        // save of an unchanged beleg would raise a duplicate warning.
        if (currState.StateIsEditing && currState.CurrentBeleg != null)
        {
            duplicateREZEPT.RemoveAll(n => n.BelegNr == currState.CurrentBeleg.BelegNr);
            duplicateSGV.RemoveAll(n => n.BelegNr == currState.CurrentBeleg.BelegNr);

            // The reference must be loaded before AnbruchBeleg is read, or the related beleg may
            // be null even though one exists.
            currState.CurrentBeleg.AnbruchBelegReference.Load();
            if (currState.CurrentBeleg.AnbruchBeleg != null)
            {
                duplicateREZEPT.RemoveAll(n => n.BelegNr == currState.CurrentBeleg.AnbruchBeleg.BelegNr);
                duplicateSGV.RemoveAll(n => n.BelegNr == currState.CurrentBeleg.AnbruchBeleg.BelegNr);
            }
        }

        // Only one of the three branches runs, and the combined case must be tested first. For
        // example, one vignette match and two prescription matches give a single dialog naming
        // both counts, not two separate dialogs.
        if (duplicateREZEPT.Count > 0 && duplicateSGV.Count > 0)
        {
            // Resets the cursor so the user does not see a busy cursor while the dialog waits for
            // input.
            _ = cm.ShowDefault();
            var result = TMessageBox.Show3CustomButtons(
                "Achtung! Die angegebene Vignettennummer " + txtKBSGVignette.Text.Trim() + " wird gegenwärtig bereits in " +
                $"{duplicateSGV.Count}" + " Beleg" + (duplicateSGV.Count == 1 ? "" : "en") + " innerhalb der letzten drei Monate verwendet. " +
                "\r\nDie aktuell verwendete Rezeptnummer " + txtKBRezeptNummer.Text.Trim() + " wird gegenwärtig bereits in " +
                $"{duplicateREZEPT.Count}" + " Beleg" + (duplicateREZEPT.Count == 1 ? "" : "en") + " innerhalb der letzten drei Monate verwendet. " +
                "\r\n\r\nGrundsätzlich ist diese Buchung zulässig, stellen Sie jedoch mit der Kontrollliste sicher, dass Sie nicht ein- und denselben Beleg mehrmals erfassen.\r\nMöchten Sie eine Kontrolliste mit den bisherigen Buchungen zum Prüfen öffnen?", "JALVORA Suchtmittelnachweis", "_Fortfahren", "_Prüfen", "_Abbrechen", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxResult.Cancel);
            // Only Cancel and No are handled here. Yes leaves the switch and continues to the
            // stolen-vignette check, so confirming a duplicate does not skip that warning.
            switch (result)
            {
                case MessageBoxResult.Cancel:
                    return new Tuple<bool, SaveBelegResult>(true, null);
                case MessageBoxResult.No:
                    // No is answered with the review data. The merged list uses Union, so a beleg
                    // that matches both numbers appears only once in lstBelegeDoppeltAll, as far
                    // as the element type's equality allows.
                    return new Tuple<bool, SaveBelegResult>(true, new SaveBelegResult
                    {
                        WarningNummerUnique = true,
                        lstBelegeSGVignette = duplicateSGV,
                        lstBelegeDoppeltAll = duplicateREZEPT.Union(duplicateSGV).ToList(),
                        BelegnummernText = "Belege mit Vignettennummer " + txtKBSGVignette.Text.Trim() + " /\r\n Rezeptnummer " + txtKBRezeptNummer.Text.Trim(),
                        FilterText = "(innerhalb der letzten 3 Monate)",
                    });
            }
        }
        else if (duplicateSGV.Count > 0)
        {
            _ = cm.ShowDefault();
            var result = TMessageBox.Show3CustomButtons(
                "Achtung! Die angegebene Vignettennummer " + txtKBSGVignette.Text.Trim() + " wird gegenwärtig bereits in " +
                duplicateSGV.Count + " Beleg" + (duplicateSGV.Count == 1 ? "" : "en") + " innerhalb der letzten drei Monate verwendet. Grundsätzlich ist diese Buchung zulässig, stellen Sie jedoch mit der Kontrollliste sicher, dass Sie nicht ein- und denselben Beleg mehrmals erfassen.\r\nMöchten Sie eine Kontrolliste mit den bisherigen Buchungen zum Prüfen öffnen?", "JALVORA Suchtmittelnachweis", "_Fortfahren", "_Prüfen", "_Abbrechen", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxResult.Cancel);
            switch (result)
            {
                case MessageBoxResult.Cancel:
                    return new Tuple<bool, SaveBelegResult>(true, null);
                case MessageBoxResult.No:
                    return new Tuple<bool, SaveBelegResult>(true, new SaveBelegResult
                    {
                        WarningNummerUnique = true,
                        lstBelegeSGVignette = duplicateSGV,
                        lstBelegeDoppeltAll = duplicateSGV,
                        BelegnummernText = "Belege mit Vignettennummer " + txtKBSGVignette.Text.Trim(),
                        FilterText = "(innerhalb der letzten 3 Monate)",
                    });
            }
        }
        else if (duplicateREZEPT.Count > 0)
        {
            _ = cm.ShowDefault();
            var result = TMessageBox.Show3CustomButtons(
                "Die aktuell verwendete Rezeptnummer " + txtKBRezeptNummer.Text.Trim() + " wird gegenwärtig bereits in " +
                duplicateREZEPT.Count + " Beleg" + (duplicateREZEPT.Count == 1 ? "" : "en") + " innerhalb der letzten drei Monate verwendet. Grundsätzlich ist diese Buchung zulässig, stellen Sie jedoch mit der Kontrollliste sicher, dass Sie nicht ein- und denselben Beleg mehrmals erfassen.\r\nMöchten Sie eine Kontrolliste mit den bisherigen Buchungen zum Prüfen öffnen?", "JALVORA Suchtmittelnachweis", "_Fortfahren", "_Prüfen", "_Abbrechen", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxResult.Cancel);
            switch (result)
            {
                case MessageBoxResult.Cancel:
                    return new Tuple<bool, SaveBelegResult>(true, null);
                case MessageBoxResult.No:
                    return new Tuple<bool, SaveBelegResult>(true, new SaveBelegResult
                    {
                        WarningNummerUnique = true,
                        lstBelegeRezeptnummer = duplicateREZEPT,
                        lstBelegeDoppeltAll = duplicateREZEPT,
                        BelegnummernText = "Belege mit Rezeptnummer " + txtKBRezeptNummer.Text.Trim(),
                        FilterText = "(innerhalb der letzten 3 Monate)",
                    });
            }
        }

        // Checked after the duplicate dialogs and only reached if none of them returned. Closing
        // this OK/Cancel dialog with a false dialog result stops the save without review data.
        if (isGestohlen == true)
        {
            if (new TMessageBox("ACHTUNG! Die SG-Vignette des vorliegenden Rezeptes wurde beim BMG als gestohlen oder in Verlust geraten gemeldet!",
                "JALVORA Suchtmittelnachweis", MessageBoxButton.OKCancel, MessageBoxImage.Hand, MessageBoxResult.Cancel)
                .ShowDialog() == false)
            {
                return new Tuple<bool, SaveBelegResult>(true, null);
            }
        }

        return new Tuple<bool, SaveBelegResult>(false, null);
    }

    /// <summary>
    /// Same result convention as the customer-side check, but only one number, the order number, is
    /// looked up, scoped by the state's LagerAuftragsNummer.
    /// </summary>
    private Tuple<bool, SaveBelegResult> SaveBelegImpl_CheckLieferantenbelegNummern(CursorManager cm, Buchungsstatus currState)
    {
        BelegnummerManager.Refresh();
        var duplicate = BelegnummerManager.GetWithAuftragsnummer(txtLBBelegNummer.Text, currState.LagerAuftragsNummer);
        if (currState.StateIsEditing && currState.CurrentBeleg != null)
        {
            // Removes the edited beleg from its own duplicate list. Unlike the customer check, no
            // linked Anbruch beleg is excluded here.
            duplicate.RemoveAll(n => n.BelegNr == currState.CurrentBeleg.BelegNr);
        }


        if (duplicate.Count > 0)
        {
            string currNummer = txtLBBelegNummer.Text.Trim();
            _ = cm.ShowDefault();
            var result = TMessageBox.Show3CustomButtons("Die aktuell verwendete Auftragsnummer " + currNummer + " wird gegenwärtig bereits in " +
                duplicate.Count + " Beleg" + (duplicate.Count == 1 ? "" : "en") + " innerhalb des letzten Monats verwendet. Grundsätzlich ist diese Buchung zulässig, stellen Sie jedoch mit der Kontrollliste sicher, dass Sie nicht ein- und denselben Beleg mehrmals erfassen.\r\nMöchten Sie eine Kontrolliste mit den bisherigen Buchungen zum Prüfen öffnen?", "JALVORA Suchtmittelnachweis", "_Fortfahren", "_Prüfen", "_Abbrechen", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.Cancel)
            {
                return new Tuple<bool, SaveBelegResult>(true, null);
            }

            // Any result other than Yes or Cancel is treated as a request to review, so No returns
            // the list of matching belege. Yes falls through to the (false, null) result.
            if (MessageBoxResult.Yes != result)
            {
                return new Tuple<bool, SaveBelegResult>(true, new SaveBelegResult
                {
                    WarningNummerUnique = true,
                    lstBelegeAuftrag = duplicate,
                    lstBelegeDoppeltAll = duplicate,
                    BelegnummernText = "Belege mit Auftragsnummer " + currNummer,
                    FilterText = "(innerhalb des letzten Monats)",
                });
            }
        }

        return new Tuple<bool, SaveBelegResult>(false, null);
    }

    /// <summary>
    /// For every position that has a StaerkeStueck, marks it active and clears IstDeaktiviert on
    /// its Suchtmittel. Positions without a StaerkeStueck are skipped. The changes are only made on
    /// the entities, so they persist only when the caller saves the context.
    /// </summary>
    private void AktiviereSuchtmittel(Buchungsstatus currState, List<Position> positionen)
    {
        TORVANOREntities en = GetBelegBO(currState.BelegArtEcht).en;
        foreach (Position p in positionen)
        {
            if (p.StaerkeStueck != null)
            {
                p.StaerkeStueck.IstAktiv = true;

                if (p.StaerkeStueck.Suchtmittel != null)
                {
                    p.StaerkeStueck.Suchtmittel.IstDeaktiviert = false;
                }
            }
        }
    }


    // Signatur temporär aufheben
    private void btnBelegSignaturTemporaerAufheben_Click(object sender, RoutedEventArgs e)
    {
        // The handler returns silently if no booking state is selected or no beleg is loaded, so
        // the button has no effect in those cases.
        Buchungsstatus currState = _BuchungsstatusInfo.Selected;
        if (currState == null)
        {
            return;
        }

        Beleg beleg = currState.CurrentBeleg;
        if (beleg == null)
        {
            return;
        }

        // Loads the correction link before testing it. A beleg that already has a correction must
        // not be unsigned; the message tells the user to edit the correction beleg instead.
        beleg.KorrigiertVonReference.Load();
        if (beleg.KorrigiertVon != null)
        {
            TMessageBox.Show("Das Aufheben der Signatur eines bereits korrigierten Belegs ist unzulässig! Bitte ändern Sie stattdessen den Korrekturbeleg!",
                "JALVORA Suchtmittelnachweis");
            return;
        }

        // An unsigned beleg has nothing to revoke, so the handler stops before building a dialog
        // from a null signer.
        if (beleg == null || beleg.Signator == null)
        {
            return;
        }

        // The dialog is given only the original signer's user name, which ties the revocation to
        // that user.
        List<string> names = new()
        {
            beleg.Signator.BenutzerName
        };
        SignaturDialog sigDialog = GetSignaturAufhebenDialog(names);

        sigDialog.SetTemporaerAufheben();
        bool? dialogResult = sigDialog.ShowDialog();

        // On success the signer and signing date are cleared and TempSignaturAufgehoben is set.
        // DoSign reads that flag later to let a user without signing rights re-sign, and
        // ClearBeleg resets it when editing is abandoned.
        if (dialogResult == true)
        {
            beleg.Signator = null;
            beleg.Sig_Signator_Datum = null;
            beleg.TempSignaturAufgehoben = true;
            currState.SetBelegStatusEditing();

            // PreUnSign_DocumentCount records how many documents were assigned before the
            // signature was lifted. DoSign later refuses to re-sign when this number is above zero
            // but the archive check fails, so documents cannot be removed while the beleg is
            // unsigned. With no assignment or no document collection, the count is 0.
            if (!beleg.DokumentZuordnungReference.IsLoaded)
            {
                beleg.DokumentZuordnungReference.Load();
            }

            if (beleg.DokumentZuordnung == null)
            {
                beleg.PreUnSign_DocumentCount = 0;
            }
            else
            {
                beleg.PreUnSign_DocumentCount = beleg.DokumentZuordnung.Dokument == null ? 0 : beleg.DokumentZuordnung.Dokument.Count;
            }
            bool bIstLagerbuchungGesperrtJahr = GetBelegBO((BelegArt)beleg.BelegArt).IsLockedByAbschluss(beleg);
            // Signator has just been set to null, so the last argument is false here. The lock
            // status for a closed year still decides which fields become editable.
            SetBelegFieldsForEdit(currState, (BelegArt)beleg.BelegArt, true, bIstLagerbuchungGesperrtJahr, (beleg.Signator != null));
            // The button is disabled so the same beleg cannot be unsigned twice while it is being
            // edited.
            currState.cmdSignaturTemporaerAufheben.IsEnabled = false;
            currState.Focusmanager.SelectFirst();
        }
    }

    private EnsureDokumentZuordnungResult EnsureDokumentZuordnung(DokumentZuordnung dokZuo, int Jahr, TORVANOREntities en, Dispatcher disp, bool bAdd = false)
    {
        // Takes the document list from the items source of the selected state's document view, so
        // the database is synced with exactly what the user sees in that list, in that order.
        TObservableCollection<ScanDataAttached> lstDoks = _BuchungsstatusInfo.Selected.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
        return EnsureDokumentZuordnung(dokZuo, lstDoks, Jahr, en, disp, bAdd);
    }

    /// <summary>
    /// Returns 0 when no state is selected. Otherwise it counts the entries in the displayed
    /// document list, including new scans not yet saved.
    /// </summary>
    public int GetDocumentCount()
    {
        if (_BuchungsstatusInfo.Selected == null)
        {
            return 0;
        }

        TObservableCollection<ScanDataAttached> lst = _BuchungsstatusInfo.Selected.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
        return lst.Count;
    }

    /// <summary>
    /// Brings the DokumentZuordnung in the context in line with lstDoks by updating, adding,
    /// removing and re-sorting documents. Nothing is saved here. The returned flag says whether
    /// anything changed, and the list holds every temporary reference seen.
    /// </summary>
    private static EnsureDokumentZuordnungResult EnsureDokumentZuordnung(DokumentZuordnung dokZuo, TObservableCollection<ScanDataAttached> lstDoks, int Jahr, TORVANOREntities en, Dispatcher disp, bool bAdd = false)
    {
        // With no assignment there is nothing to sync, so the result is false and has no temporary
        // references.
        if (dokZuo == null)
        {
            return new EnsureDokumentZuordnungResult(false);
        }

        bool bRefreshDoks = false;
        List<int> lstTemporaryReferences = new();
        foreach (ScanDataAttached sda in lstDoks)
        {
            // A temporary ePDF entry without its high-resolution bitmap ends the whole sync with a
            // false result. Entries earlier in the list may already have been updated or added to
            // the context by then.
            if (sda.TemporaryReference > 0 && sda.Typ == "ePDF" && sda.BitmapHighRes == null)
            {
                return new EnsureDokumentZuordnungResult(false);
            }
            if (sda.DBDokument != null && sda.DBDokument.DokumentDBInfo != null)
            {
                //Dokument updaten
                if (sda.RotationChanged())
                {
                    sda.DBDokument.Rotation = sda.Rotation;
                    bRefreshDoks = true;
                }

                // Compares the entry with the stored document data and writes new bytes only when
                // they differ. The timestamp is set only when something was actually written.
                if (sda.HasDocumentChanged(DocumentManager.GetDocument(sda.DBDokument.DokumentDBInfo, sda.DBDokument.DokumentdatenId)))
                {
                    DocumentManager.UpdateDocument(en, dokZuo, sda.DBDokument, sda.ImageBytes, sda.BitmapHighRes, sda.Typ, sda.Pages, Jahr);
                    sda.DBDokument.Zeitpunkt = DateTime.Now;
                    bRefreshDoks = true;
                }
                // Reassigns a document that came from another assignment, such as one moved
                // between belege, so it ends up under this one.
                if (sda.DBDokumentZuordnung != dokZuo)
                {
                    sda.DBDokumentZuordnung = dokZuo;
                    sda.DBDokument.Zeitpunkt = DateTime.Now;
                    bRefreshDoks = true;
                }
            }
            else
            {
                // Dokument neu hinzufügen
                sda.DBDokument = DocumentManager.AddDocument(en, dokZuo, sda.ImageBytes, sda.BitmapHighRes, sda.Typ, sda.Pages, sda.Rotation, Jahr);
                // New scans are added through DocumentManager and linked here. Each one sets the
                // refresh flag.
                sda.DBDokumentZuordnung = dokZuo;
                bRefreshDoks = true;
            }
            if (sda.TemporaryReference > 0)
            {
                lstTemporaryReferences.Add(sda.TemporaryReference);
            }
        }

        // When bAdd is true, documents are only added or updated. Otherwise any stored document no
        // longer present in lstDoks is removed from the collection and deleted from the context.
        if (!bAdd)
        {
            // Dokumente löschen
            foreach (Dokument dok in dokZuo.Dokument.Where(n => !lstDoks.Any(y => y.DBDokument == n)).ToList())
            {
                _ = dokZuo.Dokument.Remove(dok);
                en.DeleteObject(dok);
                bRefreshDoks = true;
            }
        }
        //sortieren
        int sortindex = 1;

        // Sort indexes are renumbered from 1 in display order. For example, three entries get 1, 2
        // and 3, whatever their earlier indexes were. Every entry has a DBDokument by this point,
        // because the first loop either had one or created one.
        foreach (ScanDataAttached sda in lstDoks.ToList())
        {
            sda.DBDokument.SortIndex = sortindex++;
        }

        return new EnsureDokumentZuordnungResult(bRefreshDoks, lstTemporaryReferences);
    }

    /// <summary>
    /// The SignResult tells the caller who signed, if anyone. SignResult(null) and SignResult(null,
    /// false, false) are separate outcomes the caller tells apart. DokumentCount and positionen are
    /// only passed on to jbo.CheckCanSignDokumentArchiv; with no positions, that check is skipped
    /// and treated as passed.
    /// </summary>
    private SignResult DoSign(int DokumentCount = -1, List<Position> positionen = null, Beleg beleg = null)
    {
        // Benutzer kann nicht signieren, zurück in den Beleg.
        if (!PermissionManager.GetPermissionSignieren())
        {
            // A user without signing rights can still get through when this beleg's signature was
            // only lifted temporarily, so the beleg can be re-signed.
            if (beleg == null || !beleg.TempSignaturAufgehoben)
            {
                return new SignResult(null);
            }
        }

        // Vollautomatik aktiviert...
        if (Fixwerte.Parameter.Signatur && Fixwerte.Parameter.SignaturAutomatisch &&
           PermissionManager.GetCurrentUsername().ToLower() != "superuser" && PermissionManager.GetPermissionSignieren())
        {
            if (positionen == null || jbo.CheckCanSignDokumentArchiv(positionen.FirstOrDefault(), DokumentCount))
            {
                return new SignResult(PermissionManager.CurrentUser, true);
            }

            TMessageBox msgAutomatisch = new(
                "Die Buchung kann nicht automatisch signiert werden, da noch kein gescanntes Dokument zugeordnet wurde. Wollen Sie zurück in den Beleg oder ohne Signatur fortfahren?",
                "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes);
            msgAutomatisch.SetTexts("_Zurück", "_Fortfahren");
            // If the archive check fails, the user chooses. A No result gives SignResult(null);
            // any other result, including the default Yes, gives SignResult(null, false, false).
            return msgAutomatisch.ShowDialog(true, false) == MessageBoxResult.No
                ? new SignResult(null)
                : new SignResult(null, false, false);
        }

        // When a signature is not required after every booking, a normal user with signing rights
        // gets no dialog and the booking stays unsigned. The superuser account and users without
        // rights fall through to the steps below.
        if (!Fixwerte.Parameter.SignaturNachJederBuchung
            && PermissionManager.GetCurrentUsername().ToLower() != "superuser" && PermissionManager.GetPermissionSignieren())
        {
            return new SignResult(null);
        }

        // wenn Dokument zugeorget oder dokumentenarchiv nicht verwendet wird
        if (positionen == null || jbo.CheckCanSignDokumentArchiv(positionen.FirstOrDefault(), DokumentCount))
        {
            SignaturDialog signaturDialog = new() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            bool? dialogResult = signaturDialog.ShowDialog();

            return !(dialogResult == true)
                ? new SignResult(null)
                : new SignResult(signaturDialog.Benutzer, true);
        }

        // Wiederaufgehobene Signatur
        if (beleg != null && beleg.TempSignaturAufgehoben && beleg.PreUnSign_DocumentCount > 0)
        {
            _ = TMessageBox.ShowError(
            "Die Buchung kann nicht gespeichert werden, da kein gültiges gescanntes Dokument zugeordnet wurde und das elektronische Dokumentenarchiv aktiviert ist.\r\nOrdnen Sie bitte ein Dokument zu, oder brechen Sie die Bearbeitung ab.",
            "JALVORA Suchtmittelnachweis");
            return new SignResult(null, false, false);
        }
        if (beleg != null && beleg.TempSignaturAufgehoben && beleg.PreUnSign_DocumentCount == 0)
        {
            SignaturDialog signaturDialog = new() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            bool? dialogResult = signaturDialog.ShowDialog();

            return !(dialogResult == true)
                ? new SignResult(null, false, false)
                : new SignResult(signaturDialog.Benutzer, true);
        }

        // In the remaining cases the archive check fails, and the user chooses as in automatic
        // mode, with the same mapping of results.
        TMessageBox msgBox = new(
            "Die Buchung kann nicht signiert werden, da noch kein gescanntes Dokument zugeordnet wurde. Wollen Sie zurück in den Beleg oder ohne Signatur fortfahren?",
            "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes);
        msgBox.SetTexts("_Zurück", "_Fortfahren");
        return msgBox.ShowDialog(true, false) == MessageBoxResult.No
            ? new SignResult(null)
            : new SignResult(null, false, false);
    }

    private void LockUnlockPositionsField(bool unlock)
    {
    }
    private void LockUnlockBelegFields(bool unlock)
    {
    }

    /// <summary>
    /// Resets the whole entry area for the state's beleg kind. IsInCleanUpBeleg is a counter, not a
    /// flag, so nested calls stay balanced, and the finally block lowers it even if a step throws.
    /// Code elsewhere can test it to ignore events raised while fields are being cleared.
    /// </summary>
    internal void CleanUpBeleg(Buchungsstatus currState)
    {
        try
        {
            currState.IsInCleanUpBeleg++;

            ClearBeleg(currState);
            ClearPosition(currState);

            // Every correction kind shares one cleanup and also clears the selected correction
            // reference. Kinds not listed, such as Inventur_EXT or Jahresabschluss_EXT, get no
            // kind-specific cleanup but still go through the common steps.
            switch (currState.BelegArt)
            {
                case BelegArt.KundenBeleg:
                    CleanUpKundenBeleg();
                    break;
                case BelegArt.LieferantenBeleg:
                    CleanUpLieferantenBeleg();
                    break;
                case BelegArt.EntsorgungsBeleg:
                    CleanUpEntsorgungsBeleg();
                    break;
                case BelegArt.ErsterfassungsBeleg:
                    CleanUpErstErfassungsBeleg();
                    break;
                case BelegArt.KorrekturKundenBeleg:
                case BelegArt.KorrekturLieferantenBeleg:
                case BelegArt.KorrekturEntsorgungsBeleg:
                case BelegArt.KorrekturBeleg:
                case BelegArt.KorrekturErsterfassungsBeleg:
                case BelegArt.PSEUDO_KorrekturBelegMitReferenz:
                    CleanUpKorrekturBeleg();
                    KorrBReferenzSelectedValueApplied(null);
                    break;
                case BelegArt.Inventur:
                    CleanUpInventur();
                    break;
                case BelegArt.Jahresabschluss:
                    CleanUpJahresabschluss();
                    break;
            }

            // Runs after the fields are cleared, so the empty-UI state, dependent controls and the
            // displayed stock all reflect the reset form.
            currState.ResetIsUIEmtpy();
            currState.StateChanged();
            RefreshLagerstand(currState, true);
        }
        finally
        {
            currState.IsInCleanUpBeleg--;
        }
    }

    /// <summary>
    /// Leaves the edit, view or create mode of the current beleg and clears its form. With
    /// bNoBackToQueue set, the assigned documents stay put instead of returning to the queue.
    /// </summary>
    internal void ClearBeleg(Buchungsstatus currState, bool bNoBackToQueue = false)
    {
        if (currState.StateIsEditing)
        {
            // The flag is reset while the beleg reference is still available, then the beleg is
            // detached from the state. After that, the context's pending changes are handed to
            // RejectChanges.
            currState.CurrentBeleg.TempSignaturAufgehoben = false;
            currState.CurrentBeleg = null;

            BLL.DT.RejectChanges(GetBelegBO().en);
        }
        else if (currState.StateIsViewing)
        {
            currState.CurrentBeleg = null;
        }
        else if (currState.StateIsCreating)
        {
            // also reset istdokubeleg here as otherwise default in buchung getOrCreateState is used...
            currState.SetIstDokuBeleg(false);
        }

        // Only the number fields of the current kind are cleared. LagerAuftragsNummer is reset
        // together with the supplier number because the supplier duplicate check scopes its lookup
        // by it.
        if (currState.BelegArt == BelegArt.LieferantenBeleg)
        {
            txtLBBelegNummer.Clear();
            currState.LagerAuftragsNummer = "";
        }

        if (currState.BelegArt == BelegArt.KundenBeleg)
        {
            txtKBRezeptNummer.Clear();
            txtKBSGVignette.Clear();
        }
        // Closing, inventory and year-end kinds, including the pseudo kind that lifts a closing,
        // keep their beleg fields, positions and document viewer. The common resets below still
        // apply to them.
        if (currState.BelegArt != BelegArt.PSEUDO_AbschlussAufheben &&
            currState.BelegArt != BelegArt.Inventur &&
            currState.BelegArt != BelegArt.Jahresabschluss &&
            currState.BelegArt != BelegArt.Inventur_EXT &&
            currState.BelegArt != BelegArt.Jahresabschluss_EXT)
        {
            currState.txtBelegDatum.Clear();
            currState.txtBelegBemerkung.Clear();
            currState.BelegPositionen.Clear();
            currState.lvBelegPositionen.Items.Refresh();

            // The viewer is cleared only when its source is an assigned document, so a document
            // the viewer shows from another source is left alone.
            if (currState.docBelegViewer.GetSource_Zugeordnet())
            {
                currState.docBelegViewer.Clear();
            }

            if (currState.BelegPositionen != null)
            {
                currState.BelegPositionen.Clear();
            }

            if (currState.BelegPositionenOriginal != null)
            {
                currState.BelegPositionenOriginal.Clear();
            }

            if (currState.BelegPositionenResultierend != null)
            {
                currState.BelegPositionenResultierend.Clear();
            }

            if (currState.cboBelegReferenz != null)
            {
                currState.cboBelegReferenz.SetSelectedItem(null);
            }

            if (currState.lvBelegPositionenOriginalBeleg != null)
            {
                currState.lvBelegPositionenOriginalBeleg.Refresh();
            }

            if (currState.lvBelegPositionen != null)
            {
                currState.lvBelegPositionen.Refresh();
            }

            if (currState.lvBelegPositionenResultierenderBeleg != null)
            {
                currState.lvBelegPositionenResultierenderBeleg.Refresh();
            }

            // After the lists are emptied, the fields are set up as for a new, unsigned, unlocked
            // beleg of the real kind, open popups are closed and the correction type is reset.
            LockUnlockBelegFields(true);
            SetBelegFieldsForEdit(currState, currState.BelegArtEcht, false, false, false);
            mcb.Buchen_CloseAllPopups();
            ChangeKorrekturbelegTyp(currState, null, false);

        }

        // Bei manueller freigabe von Ok z.b. bei klick in die felder einer Position, das Dokument nicht
        // wieder zurückversenden. -> 
        if (!bNoBackToQueue)
        {
            Documents_BackToQueue(currState);
        }

        // The OK button text and the disabled revoke button are restored only for kinds that have
        // these controls in use, using the same exclusion list as above.
        if (currState.BelegArt != BelegArt.PSEUDO_AbschlussAufheben &&
            currState.BelegArt != BelegArt.Inventur &&
            currState.BelegArt != BelegArt.Jahresabschluss &&
            currState.BelegArt != BelegArt.Inventur_EXT &&
            currState.BelegArt != BelegArt.Jahresabschluss_EXT)
        {
            currState.cmdPositionOK.Content = "Position OK";
            currState.cmdSignaturTemporaerAufheben.IsEnabled = false;
        }

        // The per-beleg flags are cleared so the next beleg starts with no inventory message,
        // reference, correction options, ERP skip or checked date carried over.
        currState.LastInventurMeldung = null;
        currState.BelegReferenzGesetzt = false;
        currState.BeiKorrekturOriginalBelegMitSignieren = null;
        currState.SkipSearchERP = false;
        currState.KorrekturMitKontextMenue = false;
        currState.NoCheckErsterfassung = false;

        currState.CheckedBuchungsdatum = -1;

        // The focus manager forgets the last field and selects the first one again the next time
        // it is asked.
        if (currState.Focusmanager != null)
        {
            currState.Focusmanager.LastFocused = null;
            currState.Focusmanager.MustSelectFirst = true;
        }
    }

    private void LoadInventur()
    {
        CheckCanDoInventur();
    }
}
