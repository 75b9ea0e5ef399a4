/*
 * Handles entering positions on a Beleg in the main window: date defaults, the position and remark
 * OK button, optional replacement of whole packs by Anbruch stock, and the Lagerstand refresh
 * after each change. A click on cmdPositionOK is mapped to its Buchungsstatus, which carries the
 * controls and positions of one Beleg tab. The click then either copies the remark to all
 * positions or runs AddCurrentPosition. AddCurrentPosition validates, builds or updates a
 * TempPosition, may call CheckCanSubstitute, AskUseAnbruch and UseAnbruch in that order to split
 * the quantity, and ends with RefreshLagerstand. RefreshLagerstand reads the bound list views
 * through GetLagerstandFromUI, picks today or the Beleg date and passes the work to
 * DoCalcLagerstandAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DAL;
using BelveDex;
using DraleRia;
using BelveDex.PflegeControls;
using BLL;
using Microsoft.Win32;
using Ribbon.Ribbon;

namespace FensaRex
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        #region Lagerstand

        /// <summary>
        /// Runs at most once per Beleg kind, tracked by the bStd...Set fields of this window. The
        /// first call for a kind clears the date box and refreshes the Lagerstand without
        /// recalculation. Nothing happens while Fixwerte.Parameter is null or for Beleg kinds
        /// without a case here.
        /// </summary>
        internal void SetStandardBelegDatum(Buchungsstatus currState)
        {
            if (Fixwerte.Parameter != null)
            {
                switch (currState.BelegArt)
                {
                    case BelegArt.KundenBeleg:
                        // The flag is set only when a date box exists, so a Buchungsstatus without
                        // one leaves the flag unset and a later call can still clear the box.
                        if (!bStdKundenBelegSet && currState.txtBelegDatum != null)
                        {
                            currState.txtBelegDatum.Clear();
                            bStdKundenBelegSet = true;

                            RefreshLagerstand(currState, false);
                        }
                        break;
                    case BelegArt.LieferantenBeleg:
                        if (!bStdLieferantenBelegSet && currState.txtBelegDatum != null)
                        {
                            currState.txtBelegDatum.Clear();
                            bStdLieferantenBelegSet = true;

                            RefreshLagerstand(currState, false);
                        }
                        break;
                    case BelegArt.EntsorgungsBeleg:
                        if (!bStdEntsorgungsBelegSet && currState.txtBelegDatum != null)
                        {
                            currState.txtBelegDatum.Clear();
                            bStdEntsorgungsBelegSet = true;

                            RefreshLagerstand(currState, false);
                        }
                        break;
                    case BelegArt.ErsterfassungsBeleg:
                        if (!bStdErstErfassungsBelegSet)
                        {
                            currState.txtBelegDatum.Clear();
                            bStdErstErfassungsBelegSet =true ;

                            RefreshLagerstand(currState, false);
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the date box's default according to the DatumAuswahl choice. TagesDatum uses toSet
        /// and Vorbeleg uses the date of the previous Beleg; both apply only while the current Jahr
        /// is not closed. Every other path falls through to the end and sets an empty default,
        /// including KeinVorschlag and a closed year.
        /// </summary>
        internal void SetStandardBelegDatum(DatumAuswahl da, string toSet, Buchungsstatus currState)
        {
            switch (da)
            {
                case DatumAuswahl.KeinVorschlag:
                    break;
                case DatumAuswahl.TagesDatum:
                    {
                        // The expression reads as (!Jahr?.Abgeschlossen) ?? true, so a missing
                        // Jahr counts as open and the default is still applied; only a Jahr with
                        // Abgeschlossen true skips to the empty default.
                        if (!UIBindingHelper.Current.Jahr?.Abgeschlossen ?? true)
                        {
                            // Dispatcher.Invoke blocks until the delegate has run on the UI thread
                            // at Background priority, so the return below happens after the
                            // default has been set and validated.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                currState.txtBelegDatum.DefaultValue = toSet;
                                currState.txtBelegDatum.ValidateAndFormat();
                            }));
                            return;
                        }
                    }
                    break;
                case DatumAuswahl.Vorbeleg:
                    {
                        if (!UIBindingHelper.Current.Jahr?.Abgeschlossen ?? true)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                if (currState.VorbelegDatum != null && UIBindingHelper.Current.Jahr != null)
                                {
                                    // A previous Beleg date from a year other than the open Jahr
                                    // is discarded. For example, a Vorbeleg from the year before
                                    // Jahr.Jahr leaves the default empty instead of proposing a
                                    // date outside the open year.
                                    if (currState.VorbelegDatum.Value.Year != UIBindingHelper.Current.Jahr.Jahr)
                                    {
                                        currState.VorbelegDatum = null;
                                    }
                                }
                                if (currState.VorbelegDatum != null)
                                {
                                    currState.txtBelegDatum.DefaultValue = currState.VorbelegDatum.Value.ToDateString();
                                }
                                else
                                {
                                    currState.txtBelegDatum.DefaultValue = "";
                                }
                                currState.txtBelegDatum.ValidateAndFormat();

                            }));
                            return;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Reached for KeinVorschlag, unlisted values and a closed Jahr; the empty default is
            // validated so the box shows the cleared state.
            currState.txtBelegDatum.DefaultValue = "";
            currState.txtBelegDatum.ValidateAndFormat();
        }



        private void btnBelegPositionOK_Click(object sender, RoutedEventArgs e)
        {
            // Each Beleg tab has its own Buchungsstatus, and the sender identifies which one. A
            // click from a button not registered in the list is ignored.
            var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdPositionOK == sender);
            if (currState == null) return;

            // The caption decides the mode. AddCurrentPosition sets it to Bemerkung OK while an
            // existing Beleg is edited, so a click then only copies the remark to all positions.
            if ((sender as Button).Content as string == "Bemerkung OK")
            {
                // Bemerkungen übernehmen
                var ret = AddCurrentBemerkung(currState, false);

                // Result 2 means positions exist but the remark box is empty; focus goes back to
                // the remark box so the user can type one.
                if (ret == 2)
                {
                    TMessageBox.Show("Eine leere Bemerkung kann nicht für alle Positionen übernommen werden. \r\n\r\nBitte geben Sie zuerst in das Feld \"Bemerkung\" eine neue Bemerkung ein, um diese dann für alle Positionen zu übernehmen.",
                        MessageBoxImage.Asterisk);
                    if (currState.txtBelegBemerkung != null)
                        currState.txtBelegBemerkung.Focus();
                }
            }
            else
            {
                // The Lagerstand refresh with recalculation and the resulting Beleg computation
                // run whether or not AddCurrentPosition accepted the position.
                AddCurrentPosition(currState, false);
                RefreshLagerstand(currState, true);
                CalculateResultierendenBeleg(currState);
            }


        }

        /// <summary>
        /// Returns 0 when nothing was done or the user declined, and 1 when the remark was copied
        /// to all positions. It returns 2 when positions exist but the remark is empty. It returns
        /// one of the two ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG constants when an empty Beleg was
        /// offered to become a Dokumentationsbeleg.
        /// </summary>
        private int AddCurrentBemerkung(Buchungsstatus currState, bool bImplicit)
        {
            if (currState.BelegPositionen.Count == 0)
            {
                // An empty Beleg can become a Dokumentationsbeleg only if it is not one yet, the
                // Buchungsstatus allows it and no StaerkeStueck is chosen in the strength combo.
                // Every other empty case returns 0.
                if (currState.IstDokuBeleg == false 
                    && currState.IsPossibleDokuBeleg()
                    && ControlHelper.GetObject<StaerkeStueck>(currState.cboBelegStaerke.SelectedItem) == null)
                {
                    // Zeile in Dokumentationsbeleg setzen
                    if (DoAsk_BeginDokumentationsbeleg())
                    {
                        // Documentation mode is switched on before AddCurrentPosition, so that
                        // call takes the documentation branch and stores a line with Menge 0 that
                        // carries only the remark.
                        currState.SetIstDokuBeleg(true);
                        currState.StateChanged();

                        AddCurrentPosition(currState, bImplicit);

                        return ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_OK;
                    }
                    else
                    {
                        return ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK;
                    }
                }

                return 0;
            }
            else
            {
                if (string.IsNullOrEmpty(currState.txtBelegBemerkung.Text))
                {
                    return 2;
                }

                // The text overwrites the remark of each position and marks it changed only after
                // confirmation. The box is then cleared and focus moves to the Beleg OK button.
                if (MessageBoxResult.Yes == TMessageBox.Show("Sind Sie sicher, dass Sie die aktuelle Bemerkung für alle Positionen übernehmen möchten?", "JALVORA Suchtmittelnachweis", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes))
                {
                    foreach (PositionsEintrag item in currState.BelegPositionen)
                    {
                        item.Position.Bemerkung = currState.txtBelegBemerkung.Text;
                        item.Position.BemerkungGeandert = true;
                    }
                    currState.txtBelegBemerkung.Clear();
                    if (currState.lvBelegPositionen != null)
                        currState.lvBelegPositionen.Items.Refresh();

                    currState.cmdBelegOK.Focus();
                }
                else
                {
                    return 0;
                }
                return 1;
            }

        }

        /// <summary>
        /// Turns the input fields into a position. It validates, then either updates the entry
        /// being edited or appends a new one, and fills Menge, strength and Anbruch data. Finally
        /// it clears the inputs and refreshes the Lagerstand. Returns false only when validation
        /// fails.
        /// </summary>
        private bool AddCurrentPosition(Buchungsstatus currState, bool bImplicit)
        {
            var ret = ValidatePosition(currState, bImplicit);

            // The documentation flag is taken from the validation result even when the result
            // itself is negative.
            if (ret.BeginDokumentationsBeleg)
            {
                currState.SetIstDokuBeleg(true);
            }

            if (!ret.Result)
            {
                // TExtendedAutoCompleteBox is focused through its own SetFocus; every other
                // control uses the standard Focus.
                if (ret.ToFocus != null)
                {
                    if (ret.ToFocus is TExtendedAutoCompleteBox)
                    {
                        ((ret.ToFocus as TExtendedAutoCompleteBox)).SetFocus();
                    }
                    else
                    {
                        ret.ToFocus.Focus();
                    }
                }
                return false;
            }
            bool useAnbruchInstead = false;
            bool usePartialAnbruchInstead = false;
            StaerkeStueck ss = null;
            // Documentation lines carry no strength, so ss stays null for them.
            if (currState.IstDokuBeleg)
            {
                ss = null;
            }
            else
            {
                ss = ControlHelper.GetObject<StaerkeStueck>(currState.cboBelegStaerke.SelectedItem);
            }

            int TablettenZahl = 0;

            PositionsEintrag currentPos;
            TempPosition position1 = null;

            //***
            PositionsEintrag newEmptyPositionsEintragWhenNewItem = null;
            // A placeholder entry is appended before the real one. Per the comment below, the
            // Suchtmittel combo restrictions and maximum stock are worked out with it in the list
            // while the position is built. It is also the entry UseAnbruch fills with the whole
            // packs when a partial Anbruch split is chosen. If it still has no StaerkeStueck at
            // the end, it is removed again.
            if (!currState.IstDokuBeleg)
            {
                // Um eine neue Position einrichten zu können, müssen die Beschränkungen im Suchtmittelcombo angepasst werden
                // (und somit auch der Maximalbestand neu ermittelt werden)

                position1 = new TempPosition()
                {
                    PositionsNummer =
                      currState.BelegPositionen != null ? currState.BelegPositionen.Count + 1 : 1
                };

                currState.BelegPositionen.Add(new PositionsEintrag(currState.BelegArtEcht, position1));
                newEmptyPositionsEintragWhenNewItem = currState.BelegPositionen.Last();
            }
            //***
            

            bool isEditingPosition = false;
            
            
            // Editing reuses the selected entry and ends edit mode at once; otherwise a new entry
            // is appended after the placeholder. Example: with two positions the placeholder gets
            // number 3 and the new entry number 4. If the placeholder is removed later, the new
            // entry is renumbered to 3.
            if (currState.CurrentlyEditedPositionsEintrag != null)
            {
                isEditingPosition = true;

                currentPos = currState.CurrentlyEditedPositionsEintrag;
                currState.CurrentlyEditedPositionsEintrag = null;
                int idx = currState.lvBelegPositionen.Items.IndexOf(currentPos);
            }
            else
            {
                var newPosition = new TempPosition()
                {
                    PositionsNummer =
                      currState.BelegPositionen != null ? currState.BelegPositionen.Count + 1 : 1
                };

                currState.BelegPositionen.Add(new PositionsEintrag(currState.BelegArtEcht, newPosition));
                currentPos = currState.BelegPositionen.Last();
                int count = currState.BelegPositionen.Count;
            }

            if (!currState.IstDokuBeleg)
            {
                currentPos.Position.StaerkeStueck = ss;

                // The SG2 path applies only when this Buchungsstatus has an SG2 count box and the
                // window's KB count box is visible. Menge is then derived from that count and the
                // second value of the GetLagerstand result, and the count itself is stored encoded
                // as LagerstandSG3.
                if (currState.txtZaehlMengeSG2 != null && txtKBZaehlMengeSG2.Visibility == PermissionManagerUI.GetVB(true))
                {
                    // When an existing Beleg is edited, its own number is passed as exceptBelegNr
                    // to the stock lookup; a new Beleg passes 0.
                    int exceptBelegNr = 0;
                    if (currState.StateIsEditing)
                        exceptBelegNr = currState.CurrentBeleg.BelegNr;

                    var pkgGRundungsErgebnis = lbbo.GetLagerstand(ss, currState.txtBelegDatum.Text, exceptBelegNr);

                currentPos.Position.Menge =
                    LagerstandUmrechnung.GetSG3Positionsmenge(this.txtKBZaehlMengeSG2.Text,
                                                                currState.BelegArtEcht, pkgGRundungsErgebnis.Item2);

                    currentPos.Position.LagerstandSG3 =
                        LagerstandUmrechnung.EncodeMenge(Decimal.Parse(this.txtKBZaehlMengeSG2.Text), currState.BelegArtEcht);
                }
                else
                {
                    // Otherwise the typed quantity is encoded for the real Beleg kind by
                    // LagerstandUmrechnung.EncodeMenge.
                    currentPos.Position.Menge =
                        LagerstandUmrechnung.EncodeMenge(Convert.ToDecimal(currState.txtBelegMenge.Text), currState.BelegArtEcht);
                }

                bool bStueckMengeSet = false;
                bool bTablettenZahlParseResult = false;

                // The tablet count is read here only while the Anbruch column is visible (width
                // above 0). bTablettenZahlParseResult later decides whether AbgabeStueck gets a
                // value.
                if (currState.colAnbruch != null && currState.colAnbruch.Width.Value > 0)
                {
                    bTablettenZahlParseResult = Int32.TryParse(currState.txtTablettenZahl.Text, out TablettenZahl);
                }

                // Substitution by Anbruch is offered only when the fixed setting allows it. The
                // position must also have no EF position, the strength must not be a Substanz, and
                // a positive tablet count must be entered. Teilersetzung starts at -1 and keeps
                // that value when no partial split is found.
                if (Fixwerte.GetPkg_durch_Stk_bei_Ausgang_ersetzen())
                {
                    int Teilersetzung = -1;
                    if (!currentPos.Position.ExistsEFPosition)
                    {                        

                        // This parse does not depend on the Anbruch column, so TablettenZahl can
                        // be set here even when the earlier parse was skipped.
                        if (ss != null && !ss.Suchtmittel.IsSubstanz
                            && currState.txtTablettenZahl != null && Int32.TryParse(currState.txtTablettenZahl.Text, out TablettenZahl) && TablettenZahl > 0)
                        {
                            Teilersetzung = CheckCanSubstitute(currState, ss, TablettenZahl, currentPos.Position, Teilersetzung, out bool bCanSubstitute, out bool bCanSubstitutePartial);
                            AskUseAnbruch(ref useAnbruchInstead, ref usePartialAnbruchInstead,
                                           ss, TablettenZahl, Teilersetzung, bCanSubstitute, bCanSubstitutePartial, currentPos.Position);
                        }
                    }

                    // UseAnbruch runs even when no question was asked; with both flags false it
                    // changes nothing and returns false. A true result tells FillAnbruchsMetaData
                    // that the piece fields were already set.
                    if (UseAnbruch(currState, useAnbruchInstead, usePartialAnbruchInstead,
                        ss, currentPos.Position, position1, ss, Teilersetzung, TablettenZahl))
                    {
                        bStueckMengeSet = true;
                    }
                }
                
                FillAnbruchsMetaData(currState, TablettenZahl, currentPos.Position, bStueckMengeSet, bTablettenZahlParseResult);
            }
            else
            {
                // Documentation lines book no quantity.
                currentPos.Position.Menge = 0;
            }



            // BemerkungGeandert has to be computed before the new text is assigned; afterwards old
            // and new text would always compare equal.
            currentPos.Position.BemerkungGeandert = currentPos.Position.Bemerkung != currState.txtBelegBemerkung.Text;
            currentPos.Position.Bemerkung = currState.txtBelegBemerkung.Text;
            currentPos.Position.IstDokuZeile = currState.IstDokuBeleg;


            //***
            // Um die zuletzt hinzugefügte temporäre Position wieder zurecht zu rücken, müssen die Beschränkungen im Suchtmittelcombo wieder zurückgesetzt werden,
            // (und somit auch der Maximalbestand neu ermittelt werden)
            if (!currState.IstDokuBeleg)
            {
                // The placeholder survives only if UseAnbruch filled it with the whole-pack part
                // of a partial split. Otherwise it is removed, and a new entry moves up one
                // number, while an edited entry keeps its number.
                if (position1 != null && position1.StaerkeStueck == null)
                {
                    currState.BelegPositionen.Remove(newEmptyPositionsEintragWhenNewItem);
                    if (!isEditingPosition)
                        currentPos.Position.PositionsNummer--;
                }
            }
            //***
            
            currState.lvBelegPositionen.Items.Refresh();
            currState.lvBelegPositionen.ScrollIntoView(currentPos);
            ClearPosition(currState);
            RefreshLagerstand(currState, true);

            currState.cboBelegSuchtmittel.SetFocus();

            // The caption set here selects the branch of btnBelegPositionOK_Click for the next
            // click. It is Bemerkung OK for an edited Beleg. Otherwise it is Position OK, the new
            // entry is selected, and the Lagerstand list is synchronised with the position list.
            if (currState.StateIsEditing)
            {
                currState.cmdPositionOK.Content = "Bemerkung OK";
            }
            else
            {
                currState.cmdPositionOK.Content = "Position OK";
                currState.lvBelegPositionen.SelectedItem = currentPos;
                currState.lvBelegPositionen.ScrollIntoView(currState.lvBelegPositionen.SelectedItem);

                SyncPositionsListviewWithLagerstand(currState.lvBelegPositionen);
            } 
            return true;
        }

        /// <summary>
        /// Sets the piece fields only for customer Belege and their corrections, and only when
        /// UseAnbruch has not already set them. StueckVoll comes from CalcStueckVoll, and
        /// AbgabeStueck is the tablet count if it parsed, else null. All other Beleg kinds get both
        /// fields cleared.
        /// </summary>
        private static void FillAnbruchsMetaData(Buchungsstatus currState, int? TablettenZahl, TempPosition position, bool bStueckMengeSet, bool bTablettenZahlParseResult)
        {
            if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
            {
                if (!bStueckMengeSet)
                {
                    position.StueckVoll = position.CalcStueckVoll;
                    position.AbgabeStueck = bTablettenZahlParseResult ? TablettenZahl : null;
                }
            }
            else
            {
                position.AbgabeStueck = null;
                position.StueckVoll = null;
            }
        }

        /// <summary>
        /// Asks at most one question, because CheckCanSubstitute sets either bCanSubstitute or
        /// bCanSubstitutePartial, never both; the answer becomes the matching ref flag. The partial
        /// message shows the split. For example, Teilersetzung 2, StueckZahl 20 and 50 tablets give
        /// 2 x 20 + 10 Anbruch = 50.
        /// </summary>
        private static void AskUseAnbruch(ref bool useAnbruchInstead, ref bool usePartialAnbruchInstead, StaerkeStueck ss, int? TablettenZahl, int Teilersetzung, bool bCanSubstitute, bool bCanSubstitutePartial, TempPosition position)
        {
            if (bCanSubstitute && TablettenZahl != null && TablettenZahl > 0)
            {
                string einheit = ss.Suchtmittel.Einheit;
                MessageBoxResult ergUseAnbruch = TMessageBox.Show("Für die erforderliche Menge von " +
                                                         TablettenZahl.ToString()
                                                         + " " + einheit +
                                                         " \"" + ss.BezeichnungMitStaerke + "\"" +
                                                         " ist genügend Anbruch vorhanden. " +
                                                         "Möchten Sie den Anbruch verwenden?",
                                                            "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

                useAnbruchInstead = ergUseAnbruch == MessageBoxResult.Yes;
            }

            if (bCanSubstitutePartial && TablettenZahl != null && TablettenZahl > 0)
            {
                string einheit = ss.Suchtmittel.Einheit;
                string infoMengenaufteilung = "Mengenaufteilung: " +
                                            Teilersetzung + " x " + ss.StueckZahl + " " + einheit +
                                            " + " + (TablettenZahl - Teilersetzung * ss.StueckZahl) + " " + einheit +
                                            " Anbruch = " + TablettenZahl + " " + einheit;

                MessageBoxResult ergPartialUseAnbruch = TMessageBox.Show("Für die erforderliche Menge von " +
                                                          TablettenZahl.ToString()
                                                          + " " + einheit +
                                                          " \"" + ss.BezeichnungMitStaerke + "\"" +
                                                          " kann teilweise Anbruch verwendet werden. " +
                                                          "Möchten Sie den Anbruch verwenden?" + "\r\n\r\n" + infoMengenaufteilung,
                                                          "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

                usePartialAnbruchInstead = ergPartialUseAnbruch == MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Rewrites the positions for the chosen substitution and returns true if one was applied.
        /// In the full case the position moves to the Anbruch of the selected strength and books
        /// the whole tablet count. In the partial case the position books the rest from the
        /// Anbruch, and the placeholder books the whole packs of the selected strength.
        /// </summary>
        private static bool UseAnbruch(Buchungsstatus currState, bool useAnbruchInstead, bool usePartialAnbruchInstead, StaerkeStueck ss, TempPosition position, TempPosition positionOptionalPartialAnbruch, StaerkeStueck selectedStaerkeStueck, int TeilersetzungGanzePackungen, int? TablettenZahl)
        {
            if (useAnbruchInstead && TablettenZahl != null)
            {
                // GetAnbruch gives the Anbruch variant of the selected strength; the caller passes
                // ss for both strength parameters.
                position.StaerkeStueck = selectedStaerkeStueck.GetAnbruch();
                position.Menge = LagerstandUmrechnung.EncodeMenge((decimal)TablettenZahl
                                        , currState.BelegArtEcht);
                position.AbgabeStueck = null;
                position.StueckVoll = null;

                return true;
            }

            if (usePartialAnbruchInstead && TablettenZahl != null)
            {
                position.StaerkeStueck = selectedStaerkeStueck.GetAnbruch();
                // Rest taken from the Anbruch. Example: 50 tablets, StueckZahl 20 and
                // Teilersetzung 2 give 50 - 2*20 = 10, while the placeholder below receives the 2
                // packs encoded.
                position.Menge = LagerstandUmrechnung.EncodeMenge(
                                        ((decimal)(TablettenZahl - TeilersetzungGanzePackungen * ss.StueckZahl)), 
                                            currState.BelegArtEcht);
                position.AbgabeStueck = null;
                position.StueckVoll = null;


                positionOptionalPartialAnbruch.StaerkeStueck = selectedStaerkeStueck;
                positionOptionalPartialAnbruch.Menge = LagerstandUmrechnung.EncodeMenge(TeilersetzungGanzePackungen
                                        , currState.BelegArtEcht);

                // The whole-pack entry gets CalcStueckVoll as both AbgabeStueck and StueckVoll,
                // while the Anbruch entry has them cleared.
                positionOptionalPartialAnbruch.AbgabeStueck = positionOptionalPartialAnbruch.CalcStueckVoll;
                positionOptionalPartialAnbruch.StueckVoll = positionOptionalPartialAnbruch.CalcStueckVoll;

                return true;
            }

            return false;
        }


        /// <summary>
        /// Decides whether the entered tablet count can come fully or partly from the Anbruch of
        /// the chosen strength. It returns the number of whole packs for a partial split, or the
        /// passed Teilersetzung unchanged. Only customer Belege and their corrections are checked.
        /// The strength must not be a Substanz, must not itself be an Anbruch and must have one.
        /// </summary>
        private int CheckCanSubstitute(Buchungsstatus currState, StaerkeStueck ss, int? TablettenZahl, TempPosition position, int Teilersetzung, out bool bCanSubstitute, out bool bCanSubstitutePartial)
        {
            bCanSubstitute = false;
            bCanSubstitutePartial = false;

            if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
            {
                if (!ss.Suchtmittel.IsSubstanz && !ss.IsAnbruch() && ss.ExistsAnbruch())
                {
                    if (TablettenZahl != null)
                    {
                        StaerkeStueck anbruchDieserSGPackung = ss.GetAnbruch();

                        // The other positions of this Beleg are counted; the one being built is
                        // left out.
                        List<TempPosition> tempPositionenGesamt = 
                            currState.BelegPositionen.GetTempPositionen()
                            .Where(n => n != position).ToList();

                        #region MengenkorrekturIncoming - Ermittlung der Menge die mit der jeweiligen Staerke uns gelingen
                        decimal MengenkorrekturIncoming = 0;
                        // An unparsable Beleg date falls back to the current time for the stock
                        // query.
                        if (!DateTime.TryParse(currState.txtBelegDatum.Text, out DateTime holeDatum))
                            holeDatum = DateTime.Now;
                        Tuple<StaerkeStueck, decimal> mengeAnbruchVorhanden = lbbo.GetLagerstand(anbruchDieserSGPackung, holeDatum, -2);
                        // Positions that already use the same Anbruch change the available amount.
                        // Positions booking the Anbruch directly contribute their Menge. Other
                        // strengths of the same pack contribute the Anbruch share computed by
                        // BelegBO.GetAnbruch, and nothing when it returns null.
                        foreach (var pos in tempPositionenGesamt.Where(n => n.StaerkeStueck != null
                                    && n.StaerkeStueck.GetAnbruch() == anbruchDieserSGPackung).ToList())
                        {
                            Tuple<StaerkeStueck, decimal> anbrVorher;
                            if (pos.StaerkeStueck == anbruchDieserSGPackung)
                            {
                                MengenkorrekturIncoming += pos.Menge;
                            }
                            else
                            {
                                anbrVorher = BelegBO.GetAnbruch(pos.Menge, pos.StaerkeStueck, pos.AbgabeStueck);
                                if (anbrVorher != null)
                                {
                                    MengenkorrekturIncoming += anbrVorher.Item2;
                                }
                            }
                        }
                        #endregion

                        // Anbruch stock at the date plus the correction from the other positions;
                        // if this reaches the tablet count, full substitution is possible.
                        decimal mengeAnbruchEsGehtAuf = mengeAnbruchVorhanden.Item2 + MengenkorrekturIncoming;

                        if (mengeAnbruchEsGehtAuf >= (decimal)TablettenZahl)
                        {
                            bCanSubstitute = true;
                        }
                        else
                        {
                            // Searches for the smallest number of whole packs i, up to 999, that
                            // covers the count together with the Anbruch. Example: 10 available,
                            // pack size 20 and 50 tablets give i = 2, since 40 + 10 >= 50 and 40 <
                            // 50, so Teilersetzung is 2. If i packs alone already cover the count,
                            // no partial split is offered; if no i fits, both flags stay false.
                            int sgpPackungsGr = ss.StueckZahl.Value;
                            for (int i = 0; i < 1000; i++) // laeuft bis Anzahl 20.000 durch bei maximaler Packungsgroesse 20
                            {
                                if (((i * sgpPackungsGr) + mengeAnbruchVorhanden.Item2 + MengenkorrekturIncoming) 
                                                            >= (decimal)TablettenZahl)
                                {
                                    if (((i * sgpPackungsGr) < (int)TablettenZahl))
                                    {
                                        Teilersetzung = i;
                                        bCanSubstitutePartial = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return Teilersetzung;
        }

        /// <summary>
        /// Returns false when the list view is missing. A list already bound to the view replaces
        /// lstLagerstand, so later changes go to the displayed list. If none is bound, the passed
        /// list is bound and the view refreshed.
        /// </summary>
        private bool GetLagerstandFromUI(ref TList<LagerstandInfo> lstLagerstand, TListView lvBelegPositionenLagerstand)
        {
            if (lvBelegPositionenLagerstand != null)
            {
                if (lvBelegPositionenLagerstand.ItemsSource is TList<LagerstandInfo>)
                    lstLagerstand = lvBelegPositionenLagerstand.ItemsSource as TList<LagerstandInfo>;
                else
                {
                    lvBelegPositionenLagerstand.ItemsSource = lstLagerstand;
                    lvBelegPositionenLagerstand.Refresh();
                }
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Recomputes the Lagerstand lists before and after the Beleg, and with Recalc empties both
        /// lists first. When neither the today option nor a valid Beleg date is available, the info
        /// panels are shown and the lists are displayed without calculation.
        /// </summary>
        private void RefreshLagerstand(Buchungsstatus currState, bool Recalc, RadioButton rbSender = null)
        {
            if (currState.BelegPositionen == null)
            {
                return;
            }

            // bIsKorrBeleg1 holds the IsNotKorrBeleg result and is passed to the calculation;
            // bIsKorrBeleg2 is its negation and switches the correction panels of the window.
            bool bIsKorrBeleg1 = Beleg.IsNotKorrBeleg((int)currState.BelegArt);
            bool bIsKorrBeleg2 = !Beleg.IsNotKorrBeleg((int)currState.BelegArt);

            TList<LagerstandInfo> lstLagerstand1 = new TList<LagerstandInfo>();
            TList<LagerstandInfo> lstLagerstand2 = new TList<LagerstandInfo>();

            // The single & makes both lookups run, so both views are bound or read. The method
            // stops only when both views are missing and the Beleg is not a KorrekturBeleg.
            if (!GetLagerstandFromUI(ref lstLagerstand1, currState.lvBelegPositionenLagerstandVorher)
                & !GetLagerstandFromUI(ref lstLagerstand2, currState.lvBelegPositionenLagerstandNachher)
                && currState.BelegArt != BelegArt.KorrekturBeleg)
            {   // KorrBelegAusgang : Ist nur für Anbruch/Stueck/SG2 wegen Dose wichtig.
                // SG1(KB-Ausgang) würde Entfernen, wenn Ursachenbeleg da ist.
                return;
            }
            // The lists may be the ones read from the views, so after detaching ItemsSource the
            // displayed lists themselves are emptied.
            if (Recalc)
            {
                if (currState.lvBelegPositionenLagerstandVorher != null)
                    currState.lvBelegPositionenLagerstandVorher.ItemsSource = null;
                if (currState.lvBelegPositionenLagerstandNachher != null)
                    currState.lvBelegPositionenLagerstandNachher.ItemsSource = null;

                lstLagerstand2.Clear();
                lstLagerstand1.Clear();
            }

            // datBuchung stays the current time when today's stock is requested, because the ||
            // below then skips the parse; otherwise it receives the parsed Beleg date.
            DateTime datBuchung = DateTime.Now;

            bool bLagerstandBerechnungPerHeute = false;
            bLagerstandBerechnungPerHeute = GetIsLagerstandBerechnungPerHeute(currState, rbSender);

            // datBuchungNull is the parsed Beleg date or null; it goes to the date display and the
            // calculation whatever the today option says.
            DateTime? datBuchungNull = default (DateTime?);
            if (currState.txtBelegDatum != null)
            {
                if (DateTime.TryParse(currState.txtBelegDatum.Text, out DateTime datum2))
                {
                    datBuchungNull = datum2;
                }
                else
                    datBuchungNull = default;
            }

            if (bLagerstandBerechnungPerHeute
                || (currState.txtBelegDatum != null && DateTime.TryParse(currState.txtBelegDatum.Text, out datBuchung)))
            {
                if (currState.stpLVInfoLagerstand != null)
                    currState.stpLVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(false);
                if (bIsKorrBeleg2)
                {
                    stpKorrB2LVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(false);
                    stpKorrB2LVInfoLagerstandVorher.Visibility = PermissionManagerUI.GetVB(false);
                }

                // Without positions no calculation is started; only the Beleg date is shown.
                if (currState.BelegPositionen.Count == 0)
                {
                    DisplayBuchungsdatum(currState, datBuchungNull);
                    return;
                }

                PrepareListsForCalcLagerstand(currState, out var currPos, out var usedSGs);

                // Passes the positions and strengths in use, both lists and both dates to
                // DoCalcLagerstandAsync, together with the two throbbers of this Buchungsstatus.
                DoCalcLagerstandAsync(currState, currState.throbberLagerstandInfo, currState.throbberLagerstandInfoVorher, Recalc, bIsKorrBeleg1, lstLagerstand1, lstLagerstand2, datBuchung, datBuchungNull, currPos, usedSGs, bLagerstandBerechnungPerHeute);
            }
            else
            {
                if (currState.stpLVInfoLagerstand != null)
                    currState.stpLVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(true);
                if (bIsKorrBeleg2)
                {
                    stpKorrB2LVInfoLagerstand.Visibility = PermissionManagerUI.GetVB(true);
                    stpKorrB2LVInfoLagerstandVorher.Visibility = PermissionManagerUI.GetVB(true);
                }

                // With no usable date the info panels stay visible, and the views are refreshed
                // with the lists as they are, which are empty after a Recalc.
                RefreshLagerstandListViews(currState, lstLagerstand1, lstLagerstand2);
                DisplayBuchungsdatum(currState, null);

            }
        }

        /// <summary>
        /// Chooses which radio pair decides the today option. Without a sender, or with a button of
        /// the first pair, radLagerstandHeute is read. A button of the Nach pair reads
        /// radLagerstandHeuteNach, and any other sender gives false.
        /// </summary>
        private static bool GetIsLagerstandBerechnungPerHeute(Buchungsstatus currState, RadioButton rbSender)
        {
            bool bLagerstandBerechnungPerHeute = false;
            if (rbSender == null)
                bLagerstandBerechnungPerHeute = currState.radLagerstandHeute != null
                                           && currState.radLagerstandHeute.IsChecked == true;
            else
            {
                if (rbSender == currState.radLagerstandHeute
                         || rbSender == currState.radLagerstandBuchungsdatum)
                {
                    bLagerstandBerechnungPerHeute = currState.radLagerstandHeute != null
                                               && currState.radLagerstandHeute.IsChecked == true;
                }
                else
                    if (rbSender == currState.radLagerstandHeuteNach
                             || rbSender == currState.radLagerstandBuchungsdatumNach)
                {
                    bLagerstandBerechnungPerHeute = currState.radLagerstandHeuteNach != null
                                               && currState.radLagerstandHeuteNach.IsChecked == true;
                }
            }

            return bLagerstandBerechnungPerHeute;
        }
    }
}
