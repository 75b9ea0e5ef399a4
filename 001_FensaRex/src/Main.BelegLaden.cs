/*
 * Prepares, resets and validates the entry tabs of the main ribbon window for customer, supplier,
 * disposal, first-capture and correction Belege, and for inventory and year-end closing. Each Load
 * method passes its tab's Buchungsstatus object to the shared helpers LoadBelegText and
 * LoadBelegSuchtmittel, sets the default date and remark state, and selects the first field; each
 * CleanUp method resets controls and then calls the matching Load method. ValidatePosition checks
 * a single position line, and ValidateBeleg checks a whole Beleg before booking. Both collect
 * messages in a list and show them together through ShowErrorMessageBox. Ribbon handlers switch
 * tabs or start scanning with a mode argument of 0, 1 or 2.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BelveDex;
using DraleRia;
using DAL;
using BLL;
using System.Media;
using ScanDAL;
using Ribbon.Ribbon;
using Microsoft.Win32;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;

#pragma warning disable 414

namespace FensaRex
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : RibbonWindow
    {
        #region Initialization, Load and Clear Beleg-UIs

        /// <summary>
        /// Kundenbeleg
        /// </summary>
        private void LoadKundenBelegText()
        {
            // Passes the customer tab's state and the KundenBeleg kind to the shared text loader.
            // The supplier, disposal, first-capture and correction variants below differ only in
            // these two arguments.
            LoadBelegText(_BuchungsstatusKB, BelegArt.KundenBeleg);
        }

        /// <summary>
        ///  Kundenbeleg
        /// </summary>
        private void LoadKundenSuchtmittel()
        {
            // The shared loader gets the tab's state, its Suchtmittel autocomplete box, its date
            // box and the customer BelegBO. Every tab in this file passes false as the last
            // argument.
            LoadBelegSuchtmittel(_BuchungsstatusKB, acbKBSuchtmittel, txtKBDatum, bboKB, false);
        }

        /// <summary>
        /// Cleans up the active Kundenbeleg.
        /// Resets EditingState in UI and reloads the Beleg from the last state.
        /// </summary>
        private void CleanUpKundenBeleg()
        {
            // Clearing through mcb first means the reload that follows starts from an empty
            // customer Beleg instead of showing the edited values again.
            this.mcb.Buchen_Kunden_ClearBeleg();
            LoadKundenBeleg();
        }

        /// <summary>
        /// Lieferantenbeleg
        /// </summary>
        private void LoadLieferantenBeleg()
        {
            // Date and remark come first, then texts, the default supplier and the Suchtmittel
            // list. The supplier list reload and popup closing follow, and the first field is
            // selected last, after all lists are filled.
            SetStandardBelegDatum(_BuchungsstatusLB);
            this.SetBemerkungAktiv(_BuchungsstatusLB);
            LoadLieferantenBelegText();
            SetStandardLieferant();
            LoadLieferantenSuchtmittel();
            // Refills the supplier autocomplete after SetStandardLieferant has run, so the default
            // supplier is already set when the list is rebuilt.
            this.Reload_acbLBLieferant(true);
            this.mcb.Buchen_CloseAllPopups();
            _BuchungsstatusLB.SelectFirstField(_BuchungsstatusLB);
        }

        /// <summary>
        /// Lieferantenbeleg
        /// </summary>
        private void LoadLieferantenBelegText()
        {
            LoadBelegText(_BuchungsstatusLB, BelegArt.LieferantenBeleg);
        }

        /// <summary>
        /// Lieferantenbeleg
        /// </summary>
        private void LoadLieferantenSuchtmittel()
        {
            LoadBelegSuchtmittel(_BuchungsstatusLB, acbLBSuchtmittel, txtLBDatum, bboLB, false);
        }

        /// <summary>
        /// Lieferantenbeleg
        /// </summary>
        private void CleanUpLieferantenBeleg()
        {
            // Clears the supplier-specific fields and then runs the full load, which sets the
            // standard date and standard supplier again. The supplier box is therefore refilled
            // right after being reset.
            ClearLieferantenBeleg();
            LoadLieferantenBeleg();
        }

        /// <summary>
        /// Lieferantenbeleg
        /// </summary>
        private void ClearLieferantenBeleg()
        {
            // Resets the supplier box to its default and empties the reference texts, the stored
            // LagerAuftragsNummer and the status line, so the next supplier Beleg does not inherit
            // them.
            acbLBLieferant.ResetValue_ToDefaultValue();
            txtLBHerbapoint.Text = "";
            txtLBBelegNummer.Text = "";
            _BuchungsstatusLB.LagerAuftragsNummer = "";
            txtStatusLieferantenbeleg.Text = "";
            this.mcb.Buchen_CloseAllPopups();
        }

        /// <summary>
        /// Entsorgungsbeleg
        /// </summary>
        private void LoadEntsorgungsBeleg()
        {
            // The disposal tab has no supplier step but otherwise follows the supplier tab's
            // order: date, remark, texts, Suchtmittel list, first field.
            SetStandardBelegDatum(_BuchungsstatusEB);
            this.SetBemerkungAktiv(_BuchungsstatusEB);
            LoadEntsorgungsBelegText();
            LoadEntsorgungsSuchtmittel();
            SetStandardBelegDatum(_BuchungsstatusEB);
            _BuchungsstatusEB.SelectFirstField(_BuchungsstatusEB);
        }

        /// <summary>
        /// Entsorgungsbeleg
        /// </summary>
        private void LoadEntsorgungsBelegText()
        {
            LoadBelegText(_BuchungsstatusEB, BelegArt.EntsorgungsBeleg);
        }

        /// <summary>
        /// Entsorgungsbeleg
        /// </summary>
        private void LoadEntsorgungsSuchtmittel()
        {
            LoadBelegSuchtmittel(_BuchungsstatusEB, acbEBSuchtmittel, txtEBDatum, bboEB, false);
        }

        /// <summary>
        /// Entsorgungsbeleg
        /// </summary>
        private void CleanUpEntsorgungsBeleg()
        {
            // Unlike the supplier cleanup, this one reloads the tab first and only then empties
            // the status text.
            LoadEntsorgungsBeleg();
            txtStatusEntsorgungsbeleg.Text = "";
        }

        /// <summary>
        /// Ersterfassungsbeleg
        /// </summary>
        private void LoadErstErfassungsBeleg()
        {
            // On the first-capture tab, texts and the Suchtmittel list are loaded before the
            // remark state and the default date, the reverse of the supplier and disposal order.
            LoadErstErfassungsBelegText();
            LoadErstErfassungsSuchtmittel();
            this.SetBemerkungAktiv(_BuchungsstatusEE);
            SetStandardBelegDatum(_BuchungsstatusEE);
            _BuchungsstatusEE.SelectFirstField(_BuchungsstatusEE);
        }

        /// <summary>
        /// Korrekturbeleg
        /// </summary>
        private void LoadKorrekturBeleg()
        {
            LoadKorrekturBelegText();
            LoadKorrekturBelegSuchtmittel();
            // Reference Belege are loaded before the date and before the check below, so an
            // already selected reference can be applied in the same pass.
            LoadKorrekturBelegBelegReferenzen();
            SetStandardBelegDatum(_BuchungsstatusKorrB);
            // If the reference list already has a selection, its Beleg is applied as if the user
            // had just chosen it. With no selection, the tab starts without a reference.
            if (acbKorrBBelegReferenz.SelectedItem != null)
            {
                KorrBReferenzSelectedValueApplied(acbKorrBBelegReferenz.SelectedItem.Content as Beleg);
            }
            acbKorrBBelegReferenz.Focus();
            _BuchungsstatusKorrB.SelectFirstField(_BuchungsstatusKorrB);
        }

        /// <summary>
        /// Ersterfassungsbeleg
        /// </summary>
        private void LoadErstErfassungsBelegText()
        {
            LoadBelegText(_BuchungsstatusEE, BelegArt.ErsterfassungsBeleg);
        }

        /// <summary>
        /// Ersterfassungsbeleg
        /// </summary>
        private void LoadErstErfassungsSuchtmittel()
        {
            LoadBelegSuchtmittel(_BuchungsstatusEE, acbEESuchtmittel, txtEEDatum, bboEE, false);
        }

        /// <summary>
        /// Korrekturbeleg
        /// </summary>
        private void LoadKorrekturBelegText()
        {
            LoadBelegText(_BuchungsstatusKorrB, BelegArt.KorrekturBeleg);
        }

        /// <summary>
        /// Korrekturbeleg
        /// </summary>
        private void LoadKorrekturBelegSuchtmittel()
        {
            LoadBelegSuchtmittel(_BuchungsstatusKorrB, acbKorrBSuchtmittel, txtKorrBDatum, bboKorrB, false);
        }

        /// <summary>
        /// Ersterfassungsbeleg
        /// </summary>
        private void CleanUpErstErfassungsBeleg()
        {
            LoadErstErfassungsBeleg();
            txtStatusErsterfassungsbeleg.Text = "";
        }


        /// <summary>
        /// Korrekturbeleg
        /// </summary>
        private void CleanUpKorrekturBeleg()
        {
            LoadKorrekturBeleg();
            txtStatusKorrekturBeleg.Text = "";
        }

        /// <summary>
        /// Inventur
        /// </summary>
        private void CleanUpInventur()
        {
            // Only the inventory check box and remark are reset here. The focus request is issued
            // before LoadInventur, which runs last.
            this.chkIBestandslisteGeprueft.IsChecked = false;
            txtIBemerkung.Clear();
            _BuchungsstatusInv.Focusmanager.TrySelectFirstWithDelay(this.Dispatcher);
            LoadInventur();
        }

        /// <summary>
        /// Unticks every year-end check box and clears the remark before the focus request and
        /// reload, so a new year-end closing starts with nothing marked as done.
        /// </summary>
        private void CleanUpJahresabschluss()
        {
            this.chkJABestandsliste.IsChecked = false;
            this.chkJABestandslisteGeprueft.IsChecked = false;
            this.chkJADeckblatt.IsChecked = false;
            this.chkJAJournal.IsChecked = false;
            this.chkJAKundenkonten.IsChecked = false;
            this.chkJALieferantenkonten.IsChecked = false;
            this.chkJASM2.IsChecked = false;
            this.chkJASuchtmittelKonten.IsChecked = false;
            txtJABemerkung.Clear();
            _BuchungsstatusJA.Focusmanager.TrySelectFirstWithDelay(this.Dispatcher);
            LoadJahresAbschluss();
        }

        #endregion

        #region Validation
        /// <summary>
        /// Validiert eine Belegposition für korrekte Eingabe
        /// </summary>
        /// <param name="currState">Der aktuelle Belegzustand</param>
        /// <param name="bImplicit">True - Validieren wie bei implizitem Hinzufügen (Zeigt keine Meldungen an, ...)</param>
        /// <returns></returns>
        private ValidatePositionResult ValidatePosition(Buchungsstatus currState, bool bImplicit)
        {
            // Every failing rule adds a text to messages and sets valid to false. The pattern
            // toFocus = toFocus ?? control keeps the first failing control as the focus target.
            // refreshUIMsgs is set only when the Suchtmittel is missing on a normal Beleg; it
            // later enables the offer to switch to a documentation booking.
            List<string> messages = new List<string>();
            decimal dcMenge;
            bool valid = true;
            bool refreshUIMsgs = false;
            FrameworkElement toFocus = null;

            //Eine DokuBuchung kann hier es explizit von der Gui übergeben werden
            if (currState.IstDokuBeleg)
            {
                // In a documentation Beleg a position must not carry a Suchtmittel, so having no
                // selected Suchtmittel is the valid case.
                if (currState.cboBelegSuchtmittel.SelectedItem.GetObject<Suchtmittel>() == null)
                {
                    valid = true;
                }
                else
                {
                    valid = false;
                    messages.Add("Die Verwendung von Suchtmittel-Positionen ist in einem Dokumentationsbeleg nicht zulässig!");
                    // Because of ??, the Suchtmittel box stays the focus target when the remark
                    // check below also fails.
                    toFocus = toFocus ?? currState.cboBelegSuchtmittel;
                    valid = false;
                }
                // The remark is required only on an explicit add. When bImplicit is true, or when
                // the tab has no remark box, this check is skipped.
                if (bImplicit == false && currState.txtBelegBemerkung != null && string.IsNullOrEmpty(currState.txtBelegBemerkung.Text))
                {
                    valid = false;
                    messages.Add("Bitte fügen Sie dieser Dokumentationsbeleg-Position eine Bemerkung hinzu!");
                    toFocus = toFocus ?? currState.txtBelegBemerkung;
                    valid = false;
                }
            }
            else
            {
                // For normal Belege the Suchtmittel, Stärke and Menge checks form an else-if
                // chain, so only the first of these three that fails is reported.
                if (currState.cboBelegSuchtmittel.SelectedItem.GetObject<Suchtmittel>() == null)
                {
                    messages.Add("Das gewählte Suchtmittel ist ungültig!");
                    toFocus = toFocus ?? currState.cboBelegSuchtmittel;
                    valid = false;
                    // Only this branch sets refreshUIMsgs, which allows the documentation-booking
                    // question at the end of the method.
                    refreshUIMsgs = true;
                }
                else if (currState.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>() == null)
                {
                    messages.Add("Die gewählte Stärke ist ungültig!");
                    toFocus = toFocus ?? currState.cboBelegStaerke;
                    valid = false;
                }
                else if (!currState.txtBelegMenge.IsValid || !decimal.TryParse(currState.txtBelegMenge.Text, out dcMenge) || dcMenge == 0)
                {
                    messages.Add("Die Mengenangabe ist ungültig!");
                    toFocus = toFocus ?? currState.txtBelegMenge;
                    valid = false;
                }
                else
                {
                    // Reads the customer tab's counting field txtKBZaehlMengeSG2. While that field
                    // is not shown with the visibility returned by
                    // PermissionManagerUI.GetVB(true), the Menge is parsed again under the same
                    // non-zero rule.
                    if (txtKBZaehlMengeSG2.Visibility != PermissionManagerUI.GetVB(true)
                        && (!decimal.TryParse(currState.txtBelegMenge.Text, out dcMenge) || dcMenge == 0))
                    {
                        messages.Add("Die Mengenangabe ist ungültig!");
                        toFocus = toFocus ?? currState.txtBelegMenge;
                        valid = false;
                    }
                    else if (currState.BelegArt == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
                    {
                        // A non-zero width of colAnbruch means the Anbruch column is shown. In
                        // that case, the piece count is checked against the pack count instead of
                        // the counting field.
                        if (currState.colAnbruch.Width.Value > 0)
                        {
                            // Piece count and pack count must both parse as Int32, which is
                            // stricter than the decimal check above: a pack count of "1,5" is
                            // rejected here.
                            if (!currState.txtTablettenZahl.IsValid || !Int32.TryParse(currState.txtTablettenZahl.Text, out int intAnzahl))
                            {
                                messages.Add("Die angegebene Stückzahl ist ungültig!");
                                toFocus = toFocus ?? currState.txtTablettenZahl;
                                valid = false;
                            }
                            else if (!currState.txtBelegMenge.IsValid || !Int32.TryParse(currState.txtBelegMenge.Text, out int intPackungsanzahl))
                            {
                                messages.Add("Die angegebene Packungszahl ist ungültig!");
                                toFocus = toFocus ?? currState.txtBelegMenge;
                                valid = false;
                            }
                            else
                            {
                                var ssbo = currState.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>();
                                // StueckZahl is the number of pieces in one pack of the selected
                                // strength. The pack count comes from txtBelegMenge, which is
                                // already known to be non-zero at this point.
                                var stkzahl = ssbo.TryGetInt<StaerkeStueck>(n => n.StueckZahl).Value;

                                // Only strictly opposite signs are rejected. For example, -5
                                // pieces with 1 pack fails, and -5 pieces with -1 pack passes.
                                if ((intAnzahl < 0 && intPackungsanzahl > 0) || (intAnzahl > 0 && intPackungsanzahl < 0))
                                {
                                    messages.Add("Die angegebene Stückzahl ist ungültig - Die Vorzeichen von Packungsanzahl und Stückzahl müssen ident sein!");
                                    toFocus = toFocus ?? currState.txtTablettenZahl;
                                    valid = false;
                                }
                                else
                                {
                                    // Absolute values let a negative booking use the same window
                                    // as a positive one. Example: StueckZahl 20 and 3 packs give
                                    // from = 41 and to = 60.
                                    int stFrom = Math.Abs(intAnzahl);
                                    int pkgCnt = Math.Abs(intPackungsanzahl);
                                    int stkCntOne = Math.Abs(stkzahl);
                                    int from = ((pkgCnt - 1) * stkCntOne) + 1;
                                    int to = pkgCnt * stkCntOne;

                                    // A piece count that would fit into fewer packs is too high a
                                    // pack count. Example: 40 pieces with 3 packs of 20 gives 40
                                    // <= 40, and the message shows "3 PKG = 41 bis 60".
                                    if (stFrom <= ((pkgCnt - 1) * stkCntOne))
                                    {
                                        messages.Add($"Die angegebene Stückzahl ist ungültig - Die Anzahl der Packungen ist für die Stückzahl zu hoch! ... ({ pkgCnt} PKG = { from } bis { to } { ssbo.Suchtmittel.Einheit })");
                                        toFocus = toFocus ?? currState.txtTablettenZahl;
                                        valid = false;
                                    }

                                    // A piece count above all packs together means too few packs.
                                    // Example: 61 pieces with 3 packs of 20 exceeds 60. The two
                                    // ranges do not overlap, so at most one of the two messages is
                                    // added.
                                    if (stFrom > pkgCnt * stkCntOne)
                                    {
                                        messages.Add($"Die angegebene Stückzahl ist ungültig - Die Anzahl der Packungen ist für die Stückzahl zu niedrig! ... ({ pkgCnt} PKG = { from } bis { to } { ssbo.Suchtmittel.Einheit })");
                                        toFocus = toFocus ?? currState.txtTablettenZahl;
                                        valid = false;
                                    }
                                }
                            }
                        }
                        else if (txtKBZaehlMengeSG2.Visibility == PermissionManagerUI.GetVB(true))
                        {
                            // An invalid counting quantity adds a message but sets no focus
                            // target.
                            if (!txtKBZaehlMengeSG2.IsValid)
                            {
                                valid = false;
                                messages.Add("Die angegebene Zählmenge ist ungültig!");
                            }
                            //Check, ob bereits der selbe Stärkeeintrag auf der anderen Seite existiert
                            if (currState.CurrentlyEditedPositionsEintrag != null)
                            {
                                if (currState.BelegPositionen.Count(n => n.Position.StaerkeStueck == currState.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>()) > 1)
                                {
                                    valid = false;
                                    messages.Add("Sie können dieselbe Stärke eines Suchtmittels gem. Anhang III pro Beleg nur einmal buchen!");
                                }
                            }
                            else if (currState.BelegPositionen.Count(n => n.Position.StaerkeStueck == currState.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>()) > 0)
                            {
                                valid = false;
                                messages.Add("Sie können dieselbe Stärke eines Suchtmittels gem. Anhang III pro Beleg nur einmal buchen!");
                            }
                        }
                    }
                }
            }

            // The documentation-booking offer appears only when the missing Suchtmittel is the
            // single message, a remark is filled in and the Beleg has no positions yet. If the
            // user accepts, success is returned without an error box; otherwise the error box
            // follows.
            if (refreshUIMsgs && !string.IsNullOrEmpty(currState.txtBelegBemerkung.Text) && currState.BelegPositionen.Count == 0 && messages.Count == 1)
            {
                if (DoAsk_BeginDokumentationsbeleg())
                {
                    return new ValidatePositionResult()
                    {
                        Result = true, BeginDokumentationsBeleg = true
                    };
                }
            }
            // The error box is shown whenever valid is false. The focus target is returned for the
            // caller to use.
            if (valid == false) { ShowErrorMessageBox(messages); }
            return new ValidatePositionResult() { Result = valid, ToFocus = toFocus };
        }

        /// <summary>
        /// Nachfragen, ob wir in die Doku-Buchung UI wechseln sollen.
        /// </summary>
        /// <returns></returns>
        private static bool DoAsk_BeginDokumentationsbeleg()
        {
            // Returns true only when the user picks the button mapped to Yes. No is passed as the
            // default result.
            return MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Es wurden keine Positionen erfasst. \r\n\r\nWollen Sie eine Dokumentationsbuchung ohne Positionen vornehmen oder zurück in den Beleg?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, "_Dokumentationsbuchung", "_Zurück");
        }


        /// <summary>
        /// Validiert, ob alle notwendigen Positionsdaten zur Buchung auf der angezeigten Seite vorhanden sind und sich in gültigen Grenzen befinden.
        /// </summary>
        /// <returns>Bei gültiger Eingabe true</returns>
        private bool PositionFieldsFilled(Buchungsstatus currState)
        {
            //Menge ist nicht validierbar, wenn nicht mengen-/textbasiert
            if (!String.IsNullOrEmpty(currState.txtBelegMenge.Text)
                && currState.txtBelegMenge.Text != "0,000"
                && currState.txtBelegMenge.Text != "0")
            {
                // Returns true as soon as any single position field holds input. The texts "0,000"
                // and "0" count as empty, so a zero amount alone does not count as started input.
                return true;
            }

            if (currState.cboBelegSuchtmittel.SelectedItem.GetObject<Suchtmittel>() != null)
            {
                return true;
            }

            if (currState.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>() != null)
            {
                return true;
            }

            // A documentation Beleg with a position being edited counts as filled even when every
            // field is empty.
            if (currState.IstDokuBeleg && currState.CurrentlyEditedPositionsEintrag != null)
            {
                return true;
            }

            // All fields are empty and no documentation position is being edited.
            return false;
        }
        #endregion

        #region Buchung

        #region ValidateBeleg

        /// <summary>
        /// Aktuelle BuchungsBO
        /// </summary>
        /// <returns></returns>
        internal BelegBO GetBelegBO()
        {
            // Uses the BelegArt of the tab state that is currently selected.
            return GetBelegBO(_BuchungsstatusInfo.Selected.BelegArt);
        }

        /// <summary>
        /// Maps a BelegArt to the business object of the tab that handles it. Anbruch shares the
        /// customer object, every correction variant including the pseudo kind shares bboKorrB, and
        /// any kind not listed returns bboDefault.
        /// </summary>
        internal BelegBO GetBelegBO(BelegArt art, bool ExceptionWhenUnknown = true)
        {
            if (art == BelegArt.LieferantenBeleg)
                return bboLB;
            if (art == BelegArt.Anbruch || art == BelegArt.KundenBeleg)
                return bboKB;
            if (art == BelegArt.EntsorgungsBeleg)
                return bboEB;
            if (art == BelegArt.ErsterfassungsBeleg)
                return this.bboEE;
            if (art == BelegArt.KorrekturBeleg ||
                art == BelegArt.PSEUDO_KorrekturBelegMitReferenz ||
                art == BelegArt.KorrekturKundenBeleg ||
                art == BelegArt.KorrekturErsterfassungsBeleg ||
                art == BelegArt.KorrekturAnbruch ||
                art == BelegArt.KorrekturLieferantenBeleg ||
                art == BelegArt.KorrekturEntsorgungsBeleg)
                return bboKorrB;

            return bboDefault;
        }

        /// <summary>
        /// Validiert einen Beleg
        /// </summary>
        /// <param name="currState">Der aktuelle Belegzustand</param>
        /// <returns></returns>
        private ValidateBelegResult ValidateBeleg(Buchungsstatus currState)
        {
            // valid is a counter that starts at 1, and each failed rule subtracts 1. So 1 means no
            // failure and 0 means exactly one. Example: a Beleg whose only problem is having no
            // positions ends at 0, which the documentation-Beleg case below relies on.
            int valid = 1;
            FrameworkElement toFocus = null;
            List<string> messages = new List<string>();
            bool datumOk = false;
            bool keineBelegpositionen = false;
            bool dokuBelegOhneDokument = false;
            bool possibleDokuBeleg = false;

            // datumOk is cleared only when the date box is invalid. A wrong year or a future date
            // still leaves it true, since the text then parses and the correction-date comparison
            // can use it.
            datumOk = true;
            if (!currState.txtBelegDatum.IsValid)
            {
                messages.Add("Es muss ein gültiges Datum angegeben werden!");
                toFocus = toFocus ?? currState.txtBelegDatum;
                valid -= 1;
                datumOk = false;
            }
            else if (UIBindingHelper.Current.Jahr == null || UIBindingHelper.Current.Jahr.Jahr != DateTime.Parse(currState.txtBelegDatum.Text).Year)
            {
                messages.Add("Das Belegdatum muss im aktuellen Buchungsjahr liegen!");
                toFocus = toFocus ?? currState.txtBelegDatum;
                valid -= 1;
            }
            else if (DateTime.Parse(currState.txtBelegDatum.Text).Date > DateTime.Now.Date)
            {
                //Verlinkung: ER 13
                messages.Add("Buchungen zu einem zukünftigen Datum sind nicht zulässig!");
                toFocus = toFocus ?? currState.txtBelegDatum;
                valid -= 1;
            }

            // An empty position list costs one point and is flagged, so it can later be turned
            // into a documentation Beleg.
            if (currState.BelegPositionen.Count == 0)
            {
                messages.Add("Bitte fügen Sie dem Beleg Positionen hinzu!\r\n  -) Alternative: Für einen Dokumentationsbeleg wird mind. ein Dokument benötigt.");
                toFocus = toFocus ?? currState.cboBelegSuchtmittel;
                keineBelegpositionen = true;
                valid -= 1;
            }

            // BelegArtEcht decides which header rules apply. Supplier Belege need a valid
            // supplier, customer Belege add nothing, and all other kinds check the correction date
            // against the original.
            if (currState.BelegArtEcht == BelegArt.LieferantenBeleg)
            {
                if (!acbLBLieferant.IsValid
                   || acbLBLieferant.SelectedItem.GetObject<Lieferant>() == null)
                {
                    messages.Add("Es muss ein Lieferant ausgewählt werden!");
                    toFocus = toFocus ?? acbLBLieferant;
                    valid -= 1;
                }
            }
            else if (currState.BelegArtEcht == BelegArt.KundenBeleg)
            {

            }
            else
            {
                if (datumOk && currState.BelegArt == BelegArt.KorrekturBeleg)
                {
                    var org = currState.cboBelegReferenz.SelectedItem.GetObject<Beleg>();
                    // Rejects a correction dated before its referenced original Beleg. If no
                    // reference is selected, the check is skipped.
                    if (org != null && org.Datum > DateTime.Parse(currState.txtBelegDatum.Text))
                    {
                        messages.Add("Das Datum des Korrekturbelegs darf nicht vor dem Originalbeleg liegen.");
                        toFocus = toFocus ?? currState.txtBelegDatum;
                        valid -= 1;
                    }
                }
            }

            // Stops at the first Anbruch position that is not allowed, so the message and the
            // deduction happen once, however many such positions exist.
            foreach (var currPos in currState.BelegPositionen)
            {
                if (IsAnbruchAndNotAllowed(currState, currPos))
                {
                    messages.Add("Anbruchsbuchungen sind aufgrund der gewählten Programmparameter nicht mehr möglich.");
                    valid -= 1;
                    break;
                }
            }

            //Dokumente zum Beleg zuordnen
            var queue = (currState.lstDokumente.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>);
            // Counts documents that are not yet stored (DBDokument null) or are stored and not
            // deleted. cntAll also counts deleted ones.
            var cntCurrent = queue.Where(n => n.DBDokument == null || n.DBDokument.IstGeloescht == false).Count();
            var cntAll = queue.Count();

            // With archive duty and no document at all, an empty Beleg only sets
            // dokuBelegOhneDokument and loses a point without a message. Trace: no positions and
            // no documents give 1 - 1 - 1 = -1, so the documentation patch below, which needs 0,
            // does not apply.
            if (cntAll == 0 && Fixwerte.Parameter.DokumentenArchivPflicht)
            {
                if (keineBelegpositionen)
                {
                    dokuBelegOhneDokument = true;
                    valid -= 1;
                }
                else
                {
                    messages.Add("Die Buchung kann erst nach Zuordnung des gescannten Dokuments abgeschlossen werden!");
                    valid -= 1;
                }
            }

            //Ist die Validierung erfolgreich, der Beleg kein Doku-Beleg, noch kein aktives Dokument vorhanden und der Beleg bereits signiert gewesen und derzeit temprär
            //aufgehoben
            if (cntAll != 0 && cntCurrent == 0 && currState.StateIsEditing && currState.CurrentBeleg.TempSignaturAufgehoben && currState.CurrentBeleg.PreUnSign_DocumentCount > 0)
            {
                // Applies while editing a Beleg whose signature is temporarily lifted, which had
                // documents before unsigning, and whose attached documents are now all deleted.
                messages.Add("Die Buchung kann erst nach Zuordnung von mindestens einem gültigen Dokument abgeschlossen werden!");
                valid -= 1;
            }

            //Ein Doku-Beleg darf keine Suchtmittel-Positionen enthalten
            if (currState.IstDokuBeleg)
            {
                // A documentation Beleg fails if any position is not a documentation line or
                // carries a StaerkeStueck.
                if (currState.BelegPositionen.Any(n => n.Position.IstDokuZeile == false || n.Position.StaerkeStueck != null))
                {
                    messages.Add("Die Verwendung von Suchtmittel-Positionen in einem Dokumentationsbeleg ist nicht zulässig!");
                    valid -= 1;
                }
            }

            // Each reference field may hold at most 20 characters. A field that is null on the
            // current tab is skipped.
            if (currState.txtKBRezeptnummer != null && currState.txtKBRezeptnummer.Text.Length > 20)
            {
                messages.Add("Die Text im Feld \"Rezeptnummer\" darf maximal 20-stellig sein.");
                valid -= 1;
            }
            if (currState.txtKBSGVignettenummer != null && currState.txtKBSGVignettenummer.Text.Length > 20)
            {
                messages.Add("Die Text im Feld \"Vignettennummer\" darf maximal 20-stellig sein.");
                valid -= 1;
            }
            if (currState.txtLBBelegNummer != null && currState.txtLBBelegNummer.Text.Length > 20)
            {
                messages.Add("Die Text im Feld \"Belegnummer\" darf maximal 20-stellig sein.");
                valid -= 1;
            }

            // Closing-date and lock checks run only when every rule above has passed, so their
            // messages never appear together with others. New Belege are checked against the last
            // closing; edited ones are checked for a lock by a closing unless their signature is
            // temporarily lifted.
            if (valid == 1)
            {
                if (currState.StateIsCreating)
                {
                    //Check, ob das Datum gültig ist (= mehr als die letzte Buchung, sowie nicht VOR der letzten Inventur
                    CheckBuchungsdatumVorAbschluss(currState, ref valid, ref toFocus, messages);
                }
                else
                {
                    var bbo = GetBelegBO(currState.BelegArtEcht);
                    if (bbo.IsLockedByAbschluss(currState.CurrentBeleg) && currState.CurrentBeleg.TempSignaturAufgehoben == false)
                    {
                        valid -= 1;
                        messages.Add("Der aktuelle Beleg ist signiert. Heben Sie bitte vor der Bearbeitung die Signatur temporär auf, oder brechen Sie die Bearbeitung ab!");
                    }
                }
            }

            // Exactly one failure, and that failure is the missing positions. If the state allows
            // a documentation Beleg, validation passes silently and PossibleDokuBeleg is set;
            // otherwise the single message is shown.
            if (valid == 0 & keineBelegpositionen)
            {
                //Dokumentationsbeleg-Patch
                if (currState.IsPossibleDokuBeleg())
                {
                    valid = 1;
                    possibleDokuBeleg = currState.IsPossibleDokuBeleg();
                }
                else
                {
                    ShowErrorMessageBox(messages);
                }
            }
            else if (valid <= 0)
            {
                ShowErrorMessageBox(messages);
            }

            // Result is true only when the counter is back at 1, or was set to 1 by the
            // documentation case above.
            return new ValidateBelegResult() {
                Result = valid == 1, ToFocus = toFocus, DokuBelegOhneDokument = dokuBelegOhneDokument, KeineBelegPositionen = keineBelegpositionen, PossibleDokuBeleg = possibleDokuBeleg

            };
        }

        /// <summary>
        /// Prüft ob die aktuell im Beleg eingegeben Daten nach dem letzten Inventurstichtag liegen
        /// </summary> 
        /// <param name="isValid"></param>
        private void CheckBuchungsdatumVorAbschluss(Buchungsstatus currState, ref int isValid, ref FrameworkElement toFocus, List<string> messages)
        {
            // Fetches the most recent closing of any type; when there is none, nothing is checked.
            var letzteInvent = this.abo.GetDateOfLastAnyAbschluss();

            if (letzteInvent != null)
            {
                // An inventory blocks only dates strictly before its day, while a year-end closing
                // also blocks its own day. Example: an inventory on 31.03 allows a Beleg on 31.03,
                // but a year-end closing on 31.12 rejects a Beleg on 31.12.
                if ((letzteInvent.Abschluss.Typ == (int)AbschlussTyp.Inventur && letzteInvent.Abschlussdatum.Value.Date > DateTime.Parse(currState.txtBelegDatum.Text))
                    ||
                    (letzteInvent.Abschluss.Typ == (int)AbschlussTyp.JahresAbschluss && letzteInvent.Abschlussdatum.Value.Date >= DateTime.Parse(currState.txtBelegDatum.Text))
                )
                {
                    isValid -= 1;

                    //Meldung zum Inventurstichtag
                    if (letzteInvent.Abschluss.Typ == (int)AbschlussTyp.Inventur)
                    {
                        // The inventory message shows the closing with ToDateTimeString; the
                        // year-end message below uses ToDateString.
                        messages.Add("Sie können nicht vor der Inventur vom " + letzteInvent.Abschlussdatum.Value.ToDateTimeString() + " buchen!");
                        toFocus = toFocus ?? currState.txtBelegDatum;
                        // Records the rejected Beleg date in LastInventurMeldung. Both closing
                        // types do the same.
                        currState.LastInventurMeldung = DateTime.Parse(currState.txtBelegDatum.Text);
                    }
                    else
                    {
                        messages.Add("Sie können nicht vor dem Jahresabschluss vom " + letzteInvent.Abschlussdatum.Value.ToDateString() + " buchen!");
                        toFocus = toFocus ?? currState.txtBelegDatum;
                        currState.LastInventurMeldung = DateTime.Parse(currState.txtBelegDatum.Text);
                    }


                }
            }
        }
        #endregion

        #region Fehlermeldungen

        private void ShowErrorMessageBox(List<string> messages)
        {
            // Shows all messages in one modal dialog owned by this window. EndAddingErrorMessage
            // is called after the last message and before ShowDialog, and the call blocks until
            // the dialog is closed.
            ErrorMessageBox emb = new ErrorMessageBox();
            emb.Owner = this;
            messages.ForEach(s =>
            {
                emb.AddErrorMessage(s);
            });
            emb.EndAddingErrorMessage();
            emb.ShowDialog();
        }
        #endregion

        #endregion

        #region Auswahlstatus von Beleg/Inventur

        #region Buchen
        /// <summary>
        /// KB ausgewählt
        /// </summary>
        private void rrbKundenBeleg_Checked(object sender, RoutedEventArgs e)
        {
            // The customer, supplier and disposal ribbon buttons each delegate to their DoLoad
            // method.
            DoLoadKundenbeleg();
        }

        /// <summary>
        /// LB ausgewählt
        /// </summary>
        private void rrbLieferantenBeleg_Checked(object sender, RoutedEventArgs e)
        {
            DoLoadLieferantenBeleg();
            // Only selecting the supplier Beleg also calls SetRueckBestaetigung, after the tab has
            // been loaded.
            SetRueckBestaetigung();
        }

        /// <summary>
        /// EB ausgewählt
        /// </summary>
        private void rrbEntsorgungsBeleg_Checked(object sender, RoutedEventArgs e)
        {
            DoLoadEntsorgungsbeleg();
        }

        /// <summary>
        /// LB ausgewählt (incl. Handling quick-and-dirty UI-Logik)
        /// </summary>
        private void DoLoadLieferantenBeleg()
        {
            // Wegen Designer
            if (this.IsInitialized)
            {
                // Checked events can fire while the window is still being built, so the
                // IsInitialized guard skips loading then. The tab item is selected before loading,
                // so the visible tab matches the Beleg being prepared.
                tiLieferantenBeleg.IsSelected = true;
                LoadLieferantenBeleg();
            }
        }

        /// <summary>
        /// KB ausgewählt (incl. Handling quick-and-dirty UI-Logik)
        /// </summary>
        private void DoLoadKundenbeleg()
        {
            // Wegen Designer
            if (this.IsInitialized)
            {
                // Same pattern as the supplier handler: select the customer tab, then load it.
                tiKundenBeleg.IsSelected = true;
                LoadKundenBeleg();
            }
        }

        /// <summary>
        /// EB ausgewählt (incl. Handling quick-and-dirty UI-Logik)
        /// </summary>
        private void DoLoadEntsorgungsbeleg()
        {
            // Wegen Designer
            if (this.IsInitialized)
            {
                // Same pattern for the disposal tab.
                tiEntsorgungsBeleg.IsSelected = true;
                LoadEntsorgungsBeleg();
            }
        }

        private void DoLoadKorrekturbeleg()
        {
            //Wegen Designer
            if (this.IsInitialized)
            {
                // Selects the correction tab before LoadKorrekturBeleg applies any preselected
                // reference.
                tiKorrekturBeleg.IsSelected = true;
                LoadKorrekturBeleg();
            }
        }

        private void DoLoadErsterfassungsbeleg()
        {
            //Wegen Designer
            if (this.IsInitialized)
            {
                // Selects the first-capture tab before loading its texts and lists.
                tiErsterfassung.IsSelected = true;
                LoadErstErfassungsBeleg();
            }
        }

        #endregion

        #region Erfassung

        /// <summary>
        /// LBerfassung Dokumentscannen
        /// </summary>
        private void rbBelegScan_Click(object sender, RoutedEventArgs e)
        {
            // mcb works out the queue index from the selected tab's document queue. The second
            // argument is 0 here, and 1 and 2 in the two handlers below. These three Beleg scan
            // handlers reset the cursor to Arrow afterwards.
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 0);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// LBerfassung Dokumentscannen
        /// </summary>

        private void rbBelegScanDunkel_Click(object sender, RoutedEventArgs e)
        {
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 1);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// LBerfassung Dokumente scannen
        /// </summary>
        private void rbBelegScanHell_Click(object sender, RoutedEventArgs e)
        {
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 2);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Belegerfassung Dokumentscannen
        /// </summary>
        private void rbAbschlussBelegScan_Click(object sender, RoutedEventArgs e)
        {
            // The closing scan handlers pass 0, 1 and 2 like the Beleg variants but do not reset
            // the cursor afterwards.
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 0);
        }

        /// <summary>
        /// Belegerfassung Dokumentscannen
        /// </summary>

        private void rbAbschlussBelegScanDunkel_Click(object sender, RoutedEventArgs e)
        {
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 1);
        }

        /// <summary>
        /// Belegerfassung Dokumente scannen
        /// </summary>
        private void rbAbschlussBelegScanHell_Click(object sender, RoutedEventArgs e)
        {
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 2);
        }

        /// <summary>
        /// Sonderbuchungen Dokumentscannen
        /// </summary>
        private void rbSonderbuchungenBelegScan_Click(object sender, RoutedEventArgs e)
        {
            // The special-booking scan handlers follow the same 0, 1, 2 pattern, also without
            // resetting the cursor.
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 0);
        }

        /// <summary>
        /// Sonderbuchungen Dokumentscannen
        /// </summary>
        private void rbSonderbuchungenBelegScanDunkel_Click(object sender, RoutedEventArgs e)
        {
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 1);
        }

        /// <summary>
        /// Sonderbuchungen Dokumente scannen
        /// </summary>
        private void rbSonderbuchungenBelegScanHell_Click(object sender, RoutedEventArgs e)
        {
            DoBelegScanUI(mcb.GetQueueIndex(_BuchungsstatusInfo.Selected.lstDokumente.DokumenteQueue.ItemsSource as DraleRia.TObservableCollection<DraleRia.ScanDataAttached>), 2);
        }


        #endregion
        #endregion
    }
}
