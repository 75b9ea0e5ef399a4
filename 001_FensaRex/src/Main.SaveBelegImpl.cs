/*
 * Books the Beleg open in the selected booking view. It validates the form, runs checks on the
 * Beleg numbers for the Beleg type, waits for a stock calculation for the booking date and warns
 * when stock would turn negative. It then asks for confirmation, lets the user sign, fills a new
 * or existing Beleg entity and saves it through the business layer. Most aborts return null; a
 * failed validation or a declined confirmation falls through to a SaveBelegResult built with null.
 * The view's LagerstandNegativ and LagerstandNegativPer act as a per-date cache, and
 * _bIsCalcLagerstand is polled while the asynchronous calculation runs. Signing happens before the
 * entity is filled, so positions already added to the context are deleted again whenever signing
 * stops the booking.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using BLL;
using DAL;
using Ribbon.Ribbon;

namespace FensaRex
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : RibbonWindow
    {
        #region Buchung
        /// <summary>
        /// Saves the selected view's Beleg and returns the result to the caller. The cursor manager
        /// is reset to the default cursor before most message boxes, so a wait cursor does not stay
        /// up behind a dialog. A SaveBelegResult(true) means the view was only being viewed. A
        /// result carrying ListTemporaryReferenceId means a create or edit was saved.
        /// </summary>
        private SaveBelegResult SaveBelegImpl(CursorManager cm)
        {
            var ukb = _BuchungsstatusInfo.Selected;
            // Validation yields a pass/fail flag, an optional control to focus, and a hint that
            // the Beleg may be a documentation booking with no positions.
            var vc = ValidateBeleg(ukb);

            if (!vc.Result)
            {
                // On failure the grid is re-enabled so the user can correct input, and execution
                // skips the whole booking block down to the final return.
                ukb.Grid.IsEnabled = true;

                if (vc.ToFocus != null)
                {
                    // The auto-complete box has its own SetFocus. A text box also gets its whole
                    // text selected so the bad value can be overtyped at once.
                    if (vc.ToFocus is TExtendedAutoCompleteBox)
                    {
                        (vc.ToFocus as TExtendedAutoCompleteBox).SetFocus();
                    }
                    else if (vc.ToFocus is TTextBox)
                    {
                        vc.ToFocus.Focus();
                        (vc.ToFocus as TTextBox).SelectAll();
                    }
                    else
                        vc.ToFocus.Focus();
                }
            }

            if (vc.Result)
            {
                // An edited Beleg whose documents could not all be loaded is refused outright, so
                // that saving does not change a document set that is only partly present.
                if (ukb.StateIsEditing && !ukb.CurrentBeleg.AllDokumentsLoaded)
                {
                    cm.ShowDefault();
                    TMessageBox.ShowError("Der aktuelle Beleg kann nicht gespeichert werden, da beim Laden nicht alle Dokumente gefunden wurden. Bitte wenden Sie sich an den Kundendienst!", "JALVORA Suchtmittelnachweis");
                    return null;
                }

                if (ukb.BelegArtEcht == BelegArt.KundenBeleg)
                {
                    // Each helper returns a pair: Item1 true means stop here and hand Item2 back
                    // as the result. Item1 false means the numbers passed and the booking goes on.
                    var saveBelegResult = SaveBelegImpl_CheckKundenbelegNummern(cm, ukb);
                    if (saveBelegResult.Item1)
                        return saveBelegResult.Item2;
                }
                if (ukb.BelegArtEcht == BelegArt.LieferantenBeleg)
                {
                    var saveBelegResult = SaveBelegImpl_CheckLieferantenbelegNummern(cm, ukb);
                    if (saveBelegResult.Item1)
                        return saveBelegResult.Item2;
                }

                if (ukb.BelegArt == BelegArt.LieferantenBeleg)
                {
                    // Supplier-specific format check. For a supplier whose name contains the given
                    // substring, case-insensitive, the Beleg number must be exactly ten numeric
                    // characters. "0123456789" passes, while "12345ABCDE" and "123456789" fail.
                    string text = ukb.txtLBBelegNummer.Text;
                    Lieferant l = ukb.cboLBBelegLieferant.SelectedItem.GetObject<Lieferant>();
                    if (l != null && (l.Name.ToLower().Contains("herba")))
                    {
                        if (text.Length != 10 || text.ToCharArray().Any(n => !char.IsNumber(n)))
                        {
                            // The format question is asked only when no position has a negative
                            // quantity. For example, a Beleg with a position of -5 skips the
                            // prompt and continues.
                            if (ukb.BelegPositionen.All(n => n.Position.Menge >= 0))
                            {
                                // Either answer aborts the save: Yes opens the supplier list, No
                                // places the caret at the end of the Beleg number. LastFocused is
                                // set so the focus manager returns to that control.
                                if (TMessageBox.Show2CustomButtons("Die angegebene Belegnummer entspricht nicht dem beim Lieferanten \"" + l.Name + "\" erwarteten Format. Ist der Lieferant richtigzustellen oder die Belegnummer richtigzustellen?", "JALVORA Suchtmittelnachweis",
                                                 "_Lieferant richtigstellen", "Beleg_nummer richtigstellen",
                                                 MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, MessageBoxResult.No) == MessageBoxResult.Yes)
                                {
                                    ukb.cboLBBelegLieferant.OpenPopup();
                                    ukb.Focusmanager.LastFocused = ukb.cboLBBelegLieferant;
                                    return null;
                                }
                                else
                                {
                                    ukb.txtLBBelegNummer.Select(ukb.txtLBBelegNummer.Text.Length, 0);
                                    ukb.Focusmanager.LastFocused = ukb.txtLBBelegNummer;
                                    return null;
                                }
                            }
                        }
                    }
                }

                // Set to true only when this call starts a fresh stock calculation. In that case
                // the cached result is cleared again after it has been read.
                bool neuberechnen = false;
                var lstLagerstandVorher = new TList<LagerstandInfo>();
                var lstLagerstandNachher = new TList<LagerstandInfo>();
                DateTime bdate = DateTime.Parse(ukb.txtBelegDatum.Text);

                // A cached negative-stock flag is reused only if it was computed for exactly this
                // booking date. Any other date, or no cached value, forces a new calculation.
                if (ukb.LagerstandNegativ != null && ukb.LagerstandNegativPer == bdate)
                {
                    //Lagerstand für dieses Belegdatum bereits berechnet
                }
                else
                {
                    neuberechnen = true;
                    // The flag is reset to false before the calculation so that the value read
                    // later reflects only this run.
                    ukb.LagerstandNegativ = false;

                    // The non-short-circuit & makes both lists get filled from the UI even when
                    // the first call fails. The abort happens only when both calls return false,
                    // and never for Inventur or Ersterfassung Belege.
                    if (!GetLagerstandFromUI(ref lstLagerstandVorher, ukb.lvBelegPositionenLagerstandVorher)
                       & !GetLagerstandFromUI(ref lstLagerstandNachher, ukb.lvBelegPositionenLagerstandNachher))
                    {
                        if (ukb.BelegArt != BelegArt.Inventur && ukb.BelegArt != BelegArt.ErsterfassungsBeleg)
                            return null;
                    }

                    List<Tuple<StaerkeStueck, decimal, StaerkeStueck>> lstAnbruch;
                    List<StaerkeStueck> lstDistinctBetroffene;
                    // The Anbruch triples and the distinct affected StaerkeStueck list are built
                    // first, because the asynchronous calculation takes them as input.
                    PrepareListsForCalcLagerstand(ukb, out lstAnbruch, out lstDistinctBetroffene);
                    DoCalcLagerstandAsync(ukb, null, null, true, false, lstLagerstandVorher, lstLagerstandNachher,
											bdate,
											DateTime.Parse(ukb.txtBelegDatum.Text),
                                            lstAnbruch, lstDistinctBetroffene, false);
                }

                // Busy-waits for the calculation. DoEvents keeps the message loop pumping so the
                // background work can report back to the UI thread while this method blocks.
                var dtStart = DateTime.Now;
                while (_bIsCalcLagerstand)
                {
                    System.Windows.Forms.Application.DoEvents();
                    // After three seconds the loop checks whether the calculation operation for
                    // this Beleg is still queued or alive. If it is gone but the flag is still
                    // set, the booking is dropped with an error; if it is still alive, waiting
                    // continues.
                    if ((DateTime.Now - dtStart).TotalMilliseconds > 3000)
                    {
                        //noch etwas warten, aber nicht ewig und manchmal nach parsing bzw. ak muss man danach halt nochmal klicken, aber es funktioniert dann
                        if (!TThreadManager.Current.IsQueuedOrAlive(GetTThreadOperationForCurrentbeleg(ukb))
                            && _bIsCalcLagerstand)
                        {
                            TMessageBox.ShowError("Es ist ein temporäres Problem bei der Lagerstandsberechnung aufgetreten. Der Beleg wurde nicht gebucht, bitte wiederholen Sie die Buchung."
                                      + "\r\n\r\n" + "Sofern das Problem öfters auftritt, wenden Sie sich bitte an den Kundendienst.", "JALVORA Suchtmittelnachweis");
                            return null;
                        }
                    }
                }

                // Read the result before clearing the cache. The clearing below happens only for a
                // fresh calculation, so the next save recomputes instead of trusting a value tied
                // to this run.
                bool lagerstandNegativ = ukb.LagerstandNegativ.Value;
                if (neuberechnen)
                {
                    ukb.LagerstandNegativ = null;
                    ukb.LagerstandNegativPer = null;
                }
                // Negative stock does not block the booking; the user may continue or go back, and
                // any answer other than Yes aborts with null.
                if (lagerstandNegativ)
                {
                    var mbLagerstand = new TMessageBox("Nach Durchführung dieser Buchung ist der Lagerstand für ein oder mehrere in diesem Beleg angeführte Suchtmittel zum Buchungsstichtag negativ. Wollen Sie dennoch mit der Buchung fortfahren, oder zurück in den Beleg, um die Lagerstände zu prüfen?",
                        "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
                    mbLagerstand.SetTexts("_Fortfahren", "_Zurück");
                    if (MessageBoxResult.Yes != mbLagerstand.ShowDialog(true, false))
                    {
                        return null;
                    }
                }

                if (ukb.StateIsCreating)
                {
                    // For a new Beleg the title is regenerated. If it no longer matches the one
                    // shown, another Beleg took the displayed number in the meantime. The user is
                    // told the new number and may cancel.
                    var text = GetBelegTitel(ukb.BelegArtEcht);
                    if (ukb.txtBelegText.Text != text)
                    {
                        cm.ShowDefault();
                        if (MessageBoxResult.Cancel == TMessageBox.Show("Bitte beachten Sie, dass zwischenzeitlich andere Belege gebucht wurden und die angezeigte Belegnummer bereits verbraucht ist!\r\n\r\n(Dies ist nur dann relevant, wenn sie die Belegnummern händisch auf den Originaldokumenten vermerken.)\r\n\r\nNeue Belegnummer: " + text + "\r\nBisher angezeigte Belegnummer: " + ukb.txtBelegText.Text,
                    "JALVORA Suchtmittelnachweis", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel))
                            return null;
                    }

                    // An unlicensed installation that is no longer allowed to run in free mode
                    // cannot create new Belege. Edits are not affected by this check.
                    if (!Fixwerte.IsRegistered() && !Fixwerte.FreeModeAllowed())
                    {
                        cm.ShowDefault();
                        TMessageBox.ShowError("Das Programm wurde noch nicht lizenziert und lässt im Testbetrieb nur 100 Buchungszeilen zu. Die aktuelle Buchung kann ohne Lizenz nicht mehr durchgeführt werden.\r\nBitte rufen Sie +43 (1) 555-0100, um das Programm zu lizenzieren.", "JALVORA Suchtmittelnachweis");
                        return null;
                    }
                }

                // This number is used only in the confirmation text. For a new Beleg the actual
                // number is fetched again when the entity is filled, so the message can differ if
                // another booking happens in between.
                int belegnummer = 0;
                string kürzel = GetBelegBO().GetBelegKuerzel(ukb.BelegArtEcht);
                if (ukb.StateIsEditing)
                {
                    belegnummer = ukb.CurrentBeleg.BelegNummer;
                }
                else if (ukb.StateIsCreating)
                {
                    belegnummer = GetBelegBO().GetNextBelegNummer(ukb.BelegArtEcht);
                }

                MessageBoxResult res;

                if ((ukb.StateIsEditing || ukb.StateIsCreating))
                {
                    // When validation suggests a Beleg without positions, the user is asked
                    // whether to book it as documentation. OK marks it as such and adds the
                    // current position. Cancel leaves res at Cancel, so the save is skipped and
                    // the final return runs.
                    if (vc.PossibleDokuBeleg)
                    {
                        var mbDoku = new TMessageBox("Zu diesem Beleg wurden noch keine Positionen erfasst. Wollen Sie eine Dokumentationsbuchung ohne Positionen vornehmen oder zurück in den Beleg?",
                            "JALVORA Suchtmittelnachweis", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                        mbDoku.SetTexts("_Dokumentationsbuchung", "_Zurück");
                        res = mbDoku.ShowDialog(true, false);
                        if (res == MessageBoxResult.OK)
                        {
                            ukb.SetIstDokuBeleg(true);
                            AddCurrentPosition(ukb, true);
                        }
                    }
                    else
                    {
                        var mbBuchen = new TMessageBox("Der Beleg wird unter der Belegnummer " + Environment.NewLine + "  " + kürzel + " " + belegnummer + "/" + GetBelegBO().GetBuchungsJahr() + Environment.NewLine + "gebucht. Wollen Sie die Buchung durch- " + Environment.NewLine + "führen oder zurück in den Beleg?",
                            "JALVORA Suchtmittelnachweis", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        mbBuchen.SetTexts("_Buchen", "_Zurück");
                        res = mbBuchen.ShowDialog(true, false);
                    }
                }
                else
                {
                    // In any other view state no confirmation is asked and the booking goes ahead
                    // directly.
                    res = MessageBoxResult.OK;
                }

                if (res == MessageBoxResult.OK)
                {
                    // The signer resolved from signing. It stays null when signing is skipped,
                    // either because the Beleg was already signed or because the user continued
                    // unsigned.
                    Benutzer s = null;

                    Beleg k = null;

                    if (ukb.StateIsEditing)
                    {
                        k = ukb.CurrentBeleg;
                    }

                    EnsureDokumentZuordnungResult ddresult = null;

                    // For a correction that must be signed together with its original, the
                    // original is refreshed from the database and then loaded again through the
                    // business object. Its relationships may have changed since the form was
                    // opened. Its Anbruch Beleg is refreshed the same way.
                    if (ukb.BeiKorrekturOriginalBelegMitSignieren != null)
                    {
                        //refresh own original belegs = actually get them first, because the IList<> datatype is not supported and still the relationship might have changed
                        var bz = ukb.BeiKorrekturOriginalBelegMitSignieren;
                        bz.GetContext().Refresh(RefreshMode.StoreWins, bz);
                        bz = GetBelegBO(BelegArt.PSEUDO_KorrekturBelegMitReferenz, true).GetBeleg(bz);
                        ukb.BeiKorrekturOriginalBelegMitSignieren = bz;


                        if (bz.AnbruchBeleg != null)
                            bz.GetContext().Refresh(RefreshMode.StoreWins, bz.AnbruchBeleg);
                    }


                    // Builds the position entities from the UI rows. New ones are in the Added
                    // state in the context until saved.
                    var pos = ukb.BelegPositionen.GetPositionen(GetBelegBO());

                    if (ukb.StateIsCreating || ukb.StateIsEditing)
                    {
                        // Signing is offered for a new Beleg or for an existing one without a
                        // signer. DoSign receives the number of attached documents that are either
                        // not yet stored or not flagged as deleted.
                        if ((k != null && k.Signator == null) || k == null)
                        {
                            var sr = DoSign((ukb.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>).Where(n => n.DBDokument == null || n.DBDokument.IstGeloescht == false).Count(), pos, k);
                            if (!sr.Signed)
                            {
                                // Unsigned is not acceptable when the Beleg's temporary signature
                                // was lifted and a later Inventur or year-end closing locks it.
                                // Added positions are deleted from the context first, so a later
                                // SaveChanges does not persist them.
                                if (k != null && k.TempSignaturAufgehoben && GetBelegBO().IsLockedByAbschluss(k))
                                {
                                    pos.Where(n => n.EntityState == EntityState.Added).ToList().ForEach(n => GetBelegBO().en.DeleteObject(n));
                                    cm.ShowDefault();
                                    TMessageBox.ShowError("Auf den gegenständlichen Beleg folgt bereits eine Inventur/Jahresabschluss. Der Beleg MUSS signiert werden!", "JALVORA Suchtmittelnachweis");
                                    return null;
                                }
                                // A correction of an unsigned original must be signed together
                                // with it, so declining to sign aborts in that case as well.
                                if (ukb.BeiKorrekturOriginalBelegMitSignieren != null)
                                {
                                    pos.Where(n => n.EntityState == EntityState.Added).ToList().ForEach(n => GetBelegBO().en.DeleteObject(n));
                                    cm.ShowDefault();
                                    TMessageBox.ShowError("Der gegenständliche Korrekturbeleg korrigiert einen UNSIGNIERTEN Beleg. Die beiden Belege MÜSSEN bei der Buchung gemeinsam signiert werden!", "JALVORA Suchtmittelnachweis");
                                    return null;
                                }
                                else if (sr.CanContinue)
                                {
                                    cm.ShowDefault();
                                }
                                else
                                {
                                    pos.Where(n => n.EntityState == EntityState.Added).ToList().ForEach(n => GetBelegBO().en.DeleteObject(n));
                                    return null;
                                }
                            }
                            else if (!sr.CanContinue)
                            {
                                pos.Where(n => n.EntityState == EntityState.Added).ToList().ForEach(n => GetBelegBO().en.DeleteObject(n));
                                return null;
                            }

                            s = GetBelegBO().GetBenutzer(sr.Signator);
                        }
                    }

                    if (ukb.StateIsCreating)
                    {
                        // A new Beleg entity is created and attached to the context before its
                        // fields are set. Its number is taken freshly here, which is the number
                        // that actually gets saved.
                        k = EntityObjectFactory.CreateBeleg();

                        GetBelegBO().en.AddToBeleg(k);

                        k.Jahr = GetBelegBO().GetBuchungsJahr();
                        k.BelegArt = (int)ukb.BelegArtEcht;
                        k.BelegNummer = GetBelegBO().GetNextBelegNummer(ukb.BelegArtEcht);
                        k.Datum = DateTime.Parse(ukb.txtBelegDatum.Text);
                        k.ErfassungsDatum = DateTime.Now;
                        k.IstDokuBeleg = ukb.IstDokuBeleg;

                        var erfasser = GetBelegBO().GetBenutzer(BLL.PermissionManager.CurrentUser);
                        // Each new position gets the current user as Erfasser and a timestamp, and
                        // is attached to the new Beleg.
                        foreach (var kt in pos)
                        {
                            kt.Erfasser = erfasser;
                            kt.Sig_Erfasser_Datum = DateTime.Now;
                            kt.Beleg = k;
                        }
                    }

                    if (ukb.StateIsCreating || ukb.StateIsEditing)
                    {
                        // Makes sure any Beleg, old or new, has an Erfasser: it defaults to the
                        // current user at the time of saving.
                        if (k.Erfasser == null)
                        {
                            var i = GetBelegBO().GetBenutzer(BLL.PermissionManager.CurrentUser);
                            k.Erfasser = i;
                            k.Sig_Erfasser_Datum = DateTime.Now;
                        }
                        if (ukb.BelegArtEcht == BelegArt.KundenBeleg)
                        {
                            // Empty vignette and prescription numbers are stored as null rather
                            // than as empty strings.
                            if (!String.IsNullOrEmpty(txtKBSGVignette.Text))
                            {
                                k.SGVignetteNummer = txtKBSGVignette.Text;
                            }
                            else
                            {
                                k.SGVignetteNummer = null;
                            }


                            if (!String.IsNullOrEmpty(txtKBRezeptNummer.Text))
                            {
                                k.RezeptNummer = txtKBRezeptNummer.Text;
                            }
                            else
                            {
                                k.RezeptNummer = null;
                            }

                            CheckKBSG_RezeptNummerValid();
                        }


                        if (ukb.BelegArtEcht == BelegArt.KundenBeleg)
                        {
                            k.Kunde = acbKBKunde.SelectedItem.GetObject<Kunde>(); // als erstes setzen, dass dokuzuord korret ist
                            // A customer that is booked against on a new Beleg is reactivated if
                            // it had been deactivated. The list of temporarily created customers
                            // is cleared once a Kunden Beleg is saved.
                            if (ukb.StateIsCreating && k.Kunde != null)
                            {
                                k.Kunde.istDeaktiviert = false;
                            }
                            _lstTemporaereKunden.Clear();
                        }
                        if (ukb.BelegArtEcht == BelegArt.LieferantenBeleg)
                        {
                            // The selected supplier is resolved through the business object before
                            // assignment. It is reactivated on creation, and the order and
                            // warehouse order numbers come from the form.
                            k.Lieferant = GetBelegBO().GetLieferant(acbLBLieferant.SelectedItem.GetObject<Lieferant>());
                            if (ukb.StateIsCreating && k.Lieferant != null)
                            {
                                k.Lieferant.istDeaktiviert = false;
                            }
                            k.Auftragsnummer = txtLBBelegNummer.Text;
                            k.LagerAuftragsNummer = ukb.LagerAuftragsNummer;
                        }
                        // For corrections and Anbruch Belege, the Beleg chosen in the reference
                        // box becomes the corrected one, with the back link set on it and on its
                        // Anbruch Beleg. The Anbruch reference is loaded lazily before it is read.
                        if (ukb.BelegArtEcht == BelegArt.KorrekturLieferantenBeleg || ukb.BelegArtEcht == BelegArt.Anbruch ||
                            ukb.BelegArtEcht == BelegArt.KorrekturAnbruch || ukb.BelegArtEcht == BelegArt.KorrekturKundenBeleg || ukb.BelegArtEcht == BelegArt.KorrekturEntsorgungsBeleg || ukb.BelegArtEcht == BelegArt.KorrekturErsterfassungsBeleg)
                        {
                            k.Korrigiert = ukb.cboBelegReferenz.SelectedItem.GetObject<Beleg>();

                            if (k.Korrigiert != null)
                            {
                                k.Korrigiert.KorrigiertVon = k;

                                if (!k.Korrigiert.AnbruchBelegReference.IsLoaded)
                                    k.Korrigiert.AnbruchBelegReference.Load();
                                if (k.Korrigiert.AnbruchBeleg != null)
                                    k.Korrigiert.AnbruchBeleg.KorrigiertVon = k;
                            }
                        }
                        else
                        {
                            // For any other type, an earlier reference is dropped. The corrected
                            // Beleg's Anbruch Beleg loses its back link before Korrigiert is
                            // cleared.
                            if (k.Korrigiert != null)
                            {
                                if (!k.Korrigiert.AnbruchBelegReference.IsLoaded)
                                    k.Korrigiert.AnbruchBelegReference.Load();
                                if (k.Korrigiert.AnbruchBeleg != null)
                                    k.Korrigiert.AnbruchBeleg.KorrigiertVon = null;
                            }
                            k.Korrigiert = null;
                        }

                        // A correction always inherits customer, supplier, order numbers, vignette
                        // and prescription number from the corrected Beleg. This overrides the
                        // form values set above.
                        if (k.Korrigiert != null)
                        {
                            k.Korrigiert.KundeReference.Load();
                            k.Kunde = k.Korrigiert.Kunde;
                            k.Korrigiert.LieferantReference.Load();
                            k.Lieferant = k.Korrigiert.Lieferant;
                            k.Auftragsnummer = k.Korrigiert.Auftragsnummer;
                            k.LagerAuftragsNummer = k.Korrigiert.LagerAuftragsNummer;
                            k.SGVignetteNummer = k.Korrigiert.SGVignetteNummer;
                            k.RezeptNummer = k.Korrigiert.RezeptNummer;
                        }

                        // A document assignment is created only when documents are present and
                        // none exists yet. EnsureDokumentZuordnung then syncs it, and its result
                        // feeds the edit log text and the returned reference ids.
                        if (k.DokumentZuordnung == null && GetDocumentCount() > 0)
                        {
                            var dokuZu =  EntityObjectFactory.CreateDokumentZuordnung();
                            GetBelegBO().en.AddToDokumentZuordnung(dokuZu);
                            dokuZu.Beleg = k;
                        }
                        ddresult = EnsureDokumentZuordnung(k.DokumentZuordnung, k.Jahr, GetBelegBO().en, this.Dispatcher, false);

                        if (ukb.StateIsCreating)
                        {
                            k.ErfassungsDatum = DateTime.Now; //stimmt nicht genau, ist aber jetzt eh nicht mehr relevant
                        }


                        // An unsigned Beleg takes the signer from the signing step, which may be
                        // null, and the current time. Each position is then stamped with the
                        // Beleg's signer and Erfasser data so that header and positions match.
                        if (k.Signator == null)
                        {
                            k.Signator = s;
                            k.Sig_Signator_Datum = DateTime.Now;

                            foreach (var kt in pos)
                            {
                                kt.Signator = k.Signator;
                                kt.Sig_Signator_Datum = k.Sig_Signator_Datum;
                                kt.Erfasser = k.Erfasser;
                                kt.Sig_Erfasser_Datum = k.Sig_Erfasser_Datum;
                            }
                        }

                        //auch den anbruch, sisg amd. gleich signieren
                        if (ukb.BeiKorrekturOriginalBelegMitSignieren != null)
                        {
                            var zz = ukb.BeiKorrekturOriginalBelegMitSignieren;
                            if (!zz.SignatorReference.IsLoaded)
                                zz.SignatorReference.Load();
                            if (zz.Signator == null)
                            {
                                zz.Signator = s; //müsste haargenau derselbe benutzer wie vorann sein, natürlich
                                zz.Sig_Signator_Datum = k.Sig_Signator_Datum;

                                if (!zz.Position.IsLoaded)
                                    zz.Position.Load();
                                foreach (var kt in zz.Position)
                                {
                                    kt.Signator = zz.Signator;
                                    kt.Sig_Signator_Datum = zz.Sig_Signator_Datum;
                                }
                            }

                            if (!zz.AnbruchBelegReference.IsLoaded)
                                zz.AnbruchBelegReference.Load();
                            if (zz.AnbruchBeleg != null)
                            {
                                if (!zz.AnbruchBeleg.SignatorReference.IsLoaded)
                                    zz.AnbruchBeleg.SignatorReference.Load();
                                if (zz.AnbruchBeleg.Signator == null)
                                {
                                    zz.AnbruchBeleg.Signator = s; //müsste haargenau derselbe benutzer wie vorann sein, natürlich
                                    zz.AnbruchBeleg.Sig_Signator_Datum = k.Sig_Signator_Datum;

                                    if (!zz.AnbruchBeleg.Position.IsLoaded)
                                        zz.AnbruchBeleg.Position.Load();
                                    foreach (var kt in zz.AnbruchBeleg.Position)
                                    {
                                        kt.Signator = zz.AnbruchBeleg.Signator;
                                        kt.Sig_Signator_Datum = zz.AnbruchBeleg.Sig_Signator_Datum;
                                    }
                                }
                            }
                        }
                    }

                    // Edits go through UpdateBelegAndSave. The log line notes whether documents
                    // changed and whether any position's remark changed; Max over the booleans is
                    // true as soon as one is true.
                    if (ukb.StateIsEditing)
                    {
                        GetBelegBO().UpdateBelegAndSave(k, pos, s);
                        Utils.LogWithNewEntities(k.BelegText + " geändert"
                                                    + (ddresult.Result ? "-> Dokument(e) geändert" : "")
                                                    + (ukb.BelegPositionen.Max(n => n.Position.BemerkungGeandert) ? "-> Bemerkung geändert" : ""),
                                              (int)Utils.LogEintragTyp.BelegGeaendert, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());
                    }
                    else if (ukb.StateIsCreating)
                    {
                        // For a new Beleg, a stored SAP request matching the order numbers is
                        // looked up. Its lines are turned into (PZN, quantity, description,
                        // position number) tuples and passed with its customer id to
                        // AddBelegAndSave.
                        var lstSAPPos = new List<Tuple<string, decimal, string, int>>();
                        var hst = WebDAL.SAPConnection.GetRequestFromHistory(k.Auftragsnummer, k.LagerAuftragsNummer);
                        if (hst != null && hst.OUT_Data != null)
                        {
                            lstSAPPos.AddRange(hst.OUT_Data.Select(n => new Tuple<string, decimal, string, int>(n.PZN, n.Menge, n.Bezeichnung, n.PosNr)).ToArray());
                        }

                        // The substances used in the positions are activated before the new Beleg
                        // is saved.
                        AktiviereSuchtmittel(ukb, pos);

                        GetBelegBO().AddBelegAndSave(k, pos, s, lstSAPPos, hst == null ? null : hst.OUT_CustomerId);
                        Utils.LogWithNewEntities(k.BelegText + " gebucht",
                                              (int)Utils.LogEintragTyp.BelegGebucht, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());
                    }

                    // After a new booking, the supplier and the date are kept as defaults for the
                    // next Beleg. The per-type "standard set" flag is cleared so that
                    // SetStandardBelegDatumDefaults fills the defaults in again.
                    if (ukb.StateIsCreating)
                    {
                        if (ukb.BelegArtEcht == BelegArt.LieferantenBeleg)
                        {
                            _VorbelegLieferant = k.Lieferant;
                        }

                        ukb.VorbelegDatum = k.Datum;


                        if (ukb.BelegArtEcht == BelegArt.KundenBeleg)
                        {
                            bStdKundenBelegSet = false;
                        }
                        else if (ukb.BelegArtEcht == BelegArt.LieferantenBeleg)
                        {
                            bStdLieferantenBelegSet = false;
                        }
                        else if (ukb.BelegArtEcht == BelegArt.EntsorgungsBeleg)
                        {
                            bStdEntsorgungsBelegSet = false;
                        }
                        else if (ukb.BelegArtEcht == BelegArt.ErsterfassungsBeleg)
                        {
                            bStdErstErfassungsBelegSet = false;
                        }

                        SetStandardBelegDatumDefaults();
                    }

                    // The view state is read before CleanUpBeleg runs, so the branch below decides
                    // on the state that this save ran in.
                    var creating = ukb.StateIsCreating;
                    var editing = ukb.StateIsEditing;
                    var viewing = ukb.StateIsViewing;
                    var korrektur = ukb.KorrekturMitKontextMenue;

                    if (ukb.Grid != null)
                    {
                        ukb.Grid.IsEnabled = true;
                    }
                    CleanUpBeleg(ukb);

                    // Edits and context-menu corrections switch to the journal. New Belege keep
                    // the form open with focus on the first field and a fresh document slot.
                    // Viewing switches to the journal and returns SaveBelegResult(true).
                    if (editing || korrektur)
                    {
                        rtJournal.IsSelected = true;
                        tiJournal.IsSelected = true;
                    }
                    else if (creating)
                    {
                        ukb.Focusmanager.SelectFirst(false, null);
                        AddOneDocument(ukb);
                    }
                    else if (viewing)
                    {
                        rtJournal.IsSelected = true;
                        tiJournal.IsSelected = true;

                        return new SaveBelegResult(true);
                    }

                    // A completed create or edit returns the temporary reference ids gathered
                    // while the document assignment was ensured.
                    return new SaveBelegResult(ddresult.ListTemporaryReferenceId);
                }
            }

            // Reached when validation failed or the user did not confirm the booking; the result
            // carries null.
            return new SaveBelegResult(null);
        }
        #endregion
    }
}
