/*
 * Fills and restyles the entry fields of the document editor held in a Buchungsstatus: the
 * Suchtmittel box, the dependent StaerkeStueck box, quantity, tablet count, SG2 count and remark.
 * A new Suchtmittel selection goes through SuchtmittelChanged into UpdateBelegStaerkeComboBox,
 * which filters the substance's packages by BelegArtEcht and active state, fills the second box
 * and may auto-select an entry. StaerkeChangedImpl and SetSG3Fields then set unit, number format
 * and the visibility of the SG2 and Anbruch fields. FillPositionFields loads a stored position
 * into these controls and needs the combo box lists to be filled already. The methods share state
 * only through the Buchungsstatus controls and the global Fixwerte parameters.
 */
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FensaRex
{
    public partial class Main
    {

        /// <summary>
        /// Loads a stored PositionsEintrag into the editor and returns true only when every field
        /// could be set. Doku documents get only the remark. Other documents need a StaerkeStueck
        /// with a Suchtmittel, otherwise false is returned and nothing is touched. Each failure
        /// path shows a message and returns false, so fields set before it stay filled.
        /// </summary>
        private bool FillPositionFields(Buchungsstatus currState, PositionsEintrag pe)
        {
            if (currState.IstDokuBeleg && pe != null && pe.Position != null)
            {
                // The other position fields are reset through ClearPosition before the remark is
                // written, so values from a previous position do not remain.
                ClearPosition(currState, false);

                currState.txtBelegBemerkung.Text = pe.Position.Bemerkung;

                return true;
            }

            else if (currState.IstDokuBeleg == false && pe != null && pe.Position != null && pe.Position.StaerkeStueck != null && pe.Position.StaerkeStueck.Suchtmittel != null)
            {
                // Selecting by SuchtmittelNr works only if the box's list already holds that
                // substance, so a null SelectedItem afterwards is reported as the list still
                // loading.
                currState.cboBelegSuchtmittel.SetSelectedItemContentByKey<Suchtmittel, Int32>(n => n.SuchtmittelNr, pe.Position.StaerkeStueck.Suchtmittel.SuchtmittelNr, false);
                if (currState.cboBelegSuchtmittel.SelectedItem == null)
                {
                    TMessageBox.Show("Fehler beim Laden der Position - Die Suchtmittelliste wird noch befüllt. Bitte wiederholen Sie den Vorgang in einigen Sekunden!");

                    return false;
                }

                // With the Anbruch parameter at 0, a position whose AbgabeStueck is set and
                // differs from StueckVoll is refused. For example, AbgabeStueck 10 with StueckVoll
                // 20 fails, while a null AbgabeStueck passes.
                if (Fixwerte.Parameter.Anbruch == 0 && pe.Position.AbgabeStueck.HasValue && pe.Position.AbgabeStueck != pe.Position.StueckVoll)
                {
                    TMessageBox.Show("Fehler beim Laden der Position - Durch die aktuelle Position entsteht Anbruch, welcher aber aufgrund der gewählten Anbruchsoption in den Parametern leider nicht angezeigt werden kann!");

                    return false;
                }

                // The Staerke box is rebuilt with bDoNotChangeFocus true, so no auto-selection or
                // focus move happens. The filter keeps the selected package by key, so the
                // selection made between the two rebuilds survives the second one.
                UpdateBelegStaerkeComboBox(currState, true, false);
                currState.cboBelegStaerke.SetSelectedItemContentByKey<StaerkeStueck, Int32>(n => n.StaerkeStueckNr, pe.Position.StaerkeStueck.StaerkeStueckNr, false);
                UpdateBelegStaerkeComboBox(currState, true, false);
                // When the package is still not selected, the rebuild, select and rebuild sequence
                // is run once more before the causes below are checked.
                if (currState.cboBelegStaerke.SelectedItem == null)
                {
                    UpdateBelegStaerkeComboBox(currState, true, false);
                    currState.cboBelegStaerke.SetSelectedItemContentByKey<StaerkeStueck, Int32>(n => n.StaerkeStueckNr, pe.Position.StaerkeStueck.StaerkeStueckNr, false);
                    UpdateBelegStaerkeComboBox(currState, true, false);
                }

                // Three causes for a still-empty Staerke box are told apart, in order: a package
                // that is not orderable on a LieferantenBeleg, a deactivated package while the
                // parameter hides deactivated items, and otherwise a list still being filled.
                if (currState.cboBelegStaerke.SelectedItem == null && pe.Position.StaerkeStueck.IstBestellbar == false && currState.BelegArtEcht == BelegArt.LieferantenBeleg)
                {
                    TMessageBox.Show("Fehler beim Laden der Position - Die aktuelle Position verwendet eine Packungsgröße, welche nicht bestellbar ist. Sie kann deshalb nicht angezeigt werden!");

                    return false;
                }

                else if (currState.cboBelegStaerke.SelectedItem == null && Fixwerte.Parameter.SuchtmittelauswahlDeaktivierte == 1 && pe.Position.StaerkeStueck.IstAktiv == false)
                {
                    TMessageBox.Show("Fehler beim Laden der Position - Die Anzeige von deaktivierten Suchtmitteln ist in den Parametern ausgeschaltet und die gewählte Packungsgröße ist deaktiviert. Sie kann deshalb nicht angezeigt werden!");

                    return false;
                }
                else if (currState.cboBelegStaerke.SelectedItem == null)
                {
                    TMessageBox.Show("Fehler beim Laden der Position - Die Packungsliste wird noch befüllt. Bitte wiederholen Sie den Vorgang in einigen Sekunden!");

                    return false;
                }

                if (currState.CurrentBeleg != null)
                {
                    int iBelegNr = currState.CurrentBeleg.BelegNr;
                }
                // The stored Menge is converted with DecodeMenge for the BelegArtEcht before
                // display. LagerstandSG3 goes into txtKBZaehlMengeSG2, a field of Main and not of
                // currState, and that field is emptied when the value is null.
                currState.txtBelegMenge.Text = LagerstandUmrechnung.DecodeMenge(pe.Position.Menge, currState.BelegArtEcht).ToString();
                if (pe.Position.LagerstandSG3.HasValue)
                    txtKBZaehlMengeSG2.Text = LagerstandUmrechnung.DecodeMenge(pe.Position.LagerstandSG3.Value, currState.BelegArtEcht).ToString();
                else
                    txtKBZaehlMengeSG2.Text = "";

                // ValidateAndFormat applies the FormatType that SetEinheit and SetBelegFieldStyles
                // set during the combo box updates above.
                currState.txtBelegMenge.ValidateAndFormat();
                // Only customer documents and their corrections show the tablet count. A null
                // AbgabeStueck falls back to StueckVoll.
                if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
                {
                    if (pe.Position.AbgabeStueck != null)
                        currState.txtTablettenZahl.Text = pe.Position.AbgabeStueck.ToString();
                    else
                        currState.txtTablettenZahl.Text = pe.Position.StueckVoll.ToString();

                    currState.txtTablettenZahl.ValidateAndFormat();
                }


                currState.txtBelegBemerkung.Text = pe.Position.Bemerkung;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Switches the quantity field by the tri-state result of IsPackungNeeded for the selected
        /// Suchtmittel. False makes the package optional, with decimal entry and default "0,000".
        /// True makes it required, with integer entry and default "0". Null empties the Staerke
        /// list and clears the quantity with no default.
        /// </summary>
        private void SetBelegFieldStyles(Buchungsstatus currState)
        {
            if (currState.cboBelegSuchtmittel == null)
                return;

            bool? bPackungNeeded = GetBelegBO(currState.BelegArt, true).IsPackungNeeded(ControlHelper.GetObject<Suchtmittel>(currState.cboBelegSuchtmittel.SelectedItem));
            if (bPackungNeeded == false)
            {

                currState.cboBelegStaerke.IsInputRequired = false;
                currState.cboBelegStaerke.Validate();
                currState.txtBelegMenge.FormatType = TextBoxFormatType.Decimal;
                currState.txtBelegMenge.DefaultValue = "0,000";
                currState.txtBelegMenge.ValidateAndFormat();
            }
            else if (bPackungNeeded == true)
            {
                currState.cboBelegStaerke.IsInputRequired = true;
                currState.txtBelegMenge.FormatType = TextBoxFormatType.Integer;
                currState.txtBelegMenge.DefaultValue = "0";
                currState.txtBelegMenge.ValidateAndFormat();
            }
            else
            {
                currState.cboBelegStaerke.IsInputRequired = false;
                currState.cboBelegStaerke.ItemsSource = null;
                currState.txtBelegMenge.DefaultValue = null;
                currState.txtBelegMenge.ClearNumberField();
            }
        }
        /// <summary>
        /// Writes the title of a new document into txtBelegText, but only while the state is
        /// creating or empty. Nothing happens when no current year is set. The title is computed on
        /// the calling thread, and the control is updated through Dispatcher.Invoke, which runs
        /// synchronously, so the text is set when the method returns.
        /// </summary>
        private void LoadBelegText(Buchungsstatus currState, BelegArt belegart)
        {
            if (UIBindingHelper.Current.Jahr == null)
                return;

            if (currState.StateIsCreating || currState.StateIsEmpty)
            {
                string BelegTitel = GetBelegTitel(belegart);
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (currState.txtBelegText != null)
                    {
                        currState.txtBelegText.Text = BelegTitel;
                        currState.SetBelegTextDependentWidth(belegart);
                    }
                }));
            }
        }

        /// <summary>
        /// The business object builds the title from the BelegArt, the next number from
        /// GetNextBelegNummer, and a flag that is true only when a year exists and is
        /// Abgeschlossen.
        /// </summary>
        private string GetBelegTitel(BelegArt belegart)
        {
            return GetBelegBO(belegart, true).GetBelegTitel(belegart, GetBelegBO(belegart, true).GetNextBelegNummer(belegart), UIBindingHelper.Current.Jahr != null && UIBindingHelper.Current.Jahr.Abgeschlossen);
        }

        /// <summary>
        /// Handles a new Suchtmittel selection. When the selection was cleared, the Staerke
        /// selection and quantity are reset and the styles recomputed before the Staerke box is
        /// rebuilt. The result is true only when the rebuild auto-selected a package and moved
        /// focus to the quantity.
        /// </summary>
        private bool SuchtmittelChanged(Buchungsstatus currState, bool bIsTemporary)
        {
            if (currState.cboBelegSuchtmittel == null)
                return false;

            var curSuchtmittel = ControlHelper.GetObject<Suchtmittel>(currState.cboBelegSuchtmittel.SelectedItem);
            if (curSuchtmittel == null)
            {
                currState.cboBelegStaerke.ResetSelection();
                currState.txtBelegMenge.ClearNumberField();
                SetBelegFieldStyles(currState);
            }
            return UpdateBelegStaerkeComboBox(currState, bIsTemporary, false);
        }

        /// <summary>
        /// Convenience overload that uses the state's own two boxes. Deactivated packages are
        /// offered only when the SuchtmittelauswahlDeaktivierte parameter is 0, and no BelegArt
        /// override is passed.
        /// </summary>
        private bool UpdateBelegStaerkeComboBox(Buchungsstatus currState, bool bDoNotChangeFocus, bool bShowAll = false)
        {
            var bDeaktivierteAnzeigen = Fixwerte.Parameter.SuchtmittelauswahlDeaktivierte == 0;
            return UpdateBelegStaerkeComboBox(currState, currState.cboBelegSuchtmittel, currState.cboBelegStaerke, bDoNotChangeFocus, bDeaktivierteAnzeigen, null, false);
        }

        /// <summary>
        /// Rebuilds the Staerke box for the substance chosen in boxSM, or empties it when there is
        /// none. Returns true only in the single-package case where the quantity field is visible
        /// and receives focus. Every other path restyles the fields, re-sorts the list and returns
        /// false.
        /// </summary>
        private bool UpdateBelegStaerkeComboBox(Buchungsstatus currState, TExtendedAutoCompleteBox boxSM, TExtendedAutoCompleteBox boxSS, bool bDoNotChangeFocus, bool bDeaktivierteAnzeigen, BelegArt? ba = null, bool bShowAll = false)
        {
            var suchtmittel = ControlHelper.GetObject<Suchtmittel>(boxSM.SelectedItem);
            var vorhandeneStaerkeStueck = ControlHelper.GetObject<StaerkeStueck>(boxSS.SelectedItem);

            if (suchtmittel != null)
            {
                SetSG3Fields(currState, suchtmittel, vorhandeneStaerkeStueck, bDoNotChangeFocus);
                var result = FilterStaerkeStueckAndAssignToACB(currState, boxSS, bShowAll, suchtmittel, ref vorhandeneStaerkeStueck, bDeaktivierteAnzeigen);

                if (boxSS.SelectedItem == null)
                {
                    // For a Substanz the first filtered entry is selected unless bDoNotChangeFocus
                    // is set. FirstOrDefault gives null when the filter left nothing.
                    if (suchtmittel.Typ == (byte)SuchtmittelTyp.Substanz) //immer das erste ausgewählt!
                    {
                        if (bDoNotChangeFocus == false)
                        {
                            boxSS.SetSelectedItem(result.FirstOrDefault());
                            StaerkeChangedImpl(currState, bDoNotChangeFocus, null);
                        }
                    }
                    else if (result.Count == 1 && bDoNotChangeFocus == false)
                    {
                        // A single remaining package is selected automatically, and focus jumps to
                        // the quantity so the user can type the amount at once.
                        boxSS.SetSelectedItem(result.FirstOrDefault());
                        StaerkeChangedImpl(currState, bDoNotChangeFocus, null);
                        if (currState.txtBelegMenge.Visibility == Visibility.Visible)
                        {
                            currState.txtBelegMenge.Focus();
                            return true;
                        }
                    }

                    // Reached whenever no package was selected before the rebuild, including after
                    // an auto-selection that did not return early. It clears the quantity, tablet
                    // and SG2 count fields.
                    currState.txtBelegMenge.ClearNumberField();
                    if (currState.txtTablettenZahl != null)
                    {
                        currState.txtTablettenZahl.ClearNumberField();
                    }
                    if (currState.txtZaehlMengeSG2 != null)
                    {
                        currState.txtZaehlMengeSG2.ClearNumberField();
                    }
                    // For a KundenBeleg with an SG2 substance, CalcSG3Menge is run on
                    // _BuchungsstatusKB.
                    if (currState.BelegArt == BelegArt.KundenBeleg && suchtmittel.SG2_Kz)
                    {
                        CalcSG3Menge(_BuchungsstatusKB);
                    }
                }

                // The Staerke box is enabled only when the substance box is enabled and the
                // substance is not a Substanz.
                boxSS.IsEnabled = boxSM.IsEnabled && suchtmittel.IsSubstanz == false;
            }
            else
            {
                boxSS.ItemsSource = null;
                boxSS.SetSelectedItem(null);
                SetSG3Fields(currState, null, null, bDoNotChangeFocus);
            }

            SetBelegFieldStyles(currState);
            boxSS.ReSortList();

            return false;
        }

        /// <summary>
        /// Filters the substance's packages by the visibility rule for BelegArtEcht, sorts them and
        /// assigns them to boxSS while keeping the earlier selection. The editing state forces
        /// show-all, so the package of an existing position stays selectable. Returns the filtered,
        /// sorted list. The ref parameter is overwritten with the box's current selection.
        /// </summary>
        private static List<StaerkeStueck> FilterStaerkeStueckAndAssignToACB(Buchungsstatus currState, TExtendedAutoCompleteBox boxSS, bool bShowAll, Suchtmittel suchtmittel, ref StaerkeStueck vorhandeneStaerkeStueck, bool bDeaktivierteAnzeigen)
        {
            bShowAll = bShowAll || currState.StateIsEditing;
            List<StaerkeStueck> result = null;
            if (currState.BelegArtEcht == BelegArt.LieferantenBeleg || currState.BelegArtEcht == BelegArt.KorrekturLieferantenBeleg)
            {
                result = suchtmittel.StaerkeStueck.Where(n => bShowAll || n.IsVisibleLieferantenBeleg()).ToList();
            }
            else if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
            {
                result = suchtmittel.StaerkeStueck.Where(n => bShowAll || n.IsVisibleKundenBeleg_Entsorgungsbeleg(Fixwerte.GetAnbruch_ohneBuchfuehrung())).ToList();
            }
            else if (currState.BelegArtEcht == BelegArt.ErsterfassungsBeleg || currState.BelegArtEcht == BelegArt.KorrekturErsterfassungsBeleg)
            {
                result = suchtmittel.StaerkeStueck.Where(n => bShowAll || n.IsVisibleErstErfassungsBeleg(Fixwerte.GetAnbruch_ohneBuchfuehrung())).ToList();
            }
            else if (currState.BelegArtEcht == BelegArt.EntsorgungsBeleg)
            {
                result = suchtmittel.StaerkeStueck.Where(n => bShowAll || n.IsVisibleKundenBeleg_Entsorgungsbeleg(Fixwerte.GetAnbruch_ohneBuchfuehrung())).ToList();
            }
            else if (currState.BelegArtEcht == BelegArt.KorrekturBeleg)
            {
                // Correction documents accept a package that is visible under either the supplier
                // rule or the customer and disposal rule.
                result = suchtmittel.StaerkeStueck.Where(n => bShowAll || n.IsVisibleLieferantenBeleg() || n.IsVisibleKundenBeleg_Entsorgungsbeleg(Fixwerte.GetAnbruch_ohneBuchfuehrung())).ToList();
            }
            else if (currState.BelegArtEcht == BelegArt.KorrekturEntsorgungsBeleg)
            {
                result = suchtmittel.StaerkeStueck.Where(n => bShowAll || n.IsVisibleLieferantenBeleg() || n.IsVisibleKundenBeleg_Entsorgungsbeleg(Fixwerte.GetAnbruch_ohneBuchfuehrung())).ToList();
            }
            else
            {
                // Any other BelegArt takes all packages unfiltered.
                result = suchtmittel.StaerkeStueck.ToList();
            }

            // Inactive packages are dropped only when deactivated items are not shown and show-all
            // is off.
            if (bDeaktivierteAnzeigen == false && bShowAll == false)
                result = result.Where(n => n.IstAktiv).ToList();

            // The selection is read before ItemsSource is replaced, so it can be restored by
            // StaerkeStueckNr afterwards.
            vorhandeneStaerkeStueck = ControlHelper.GetObject<StaerkeStueck>(boxSS.SelectedItem);

            // After sorting with CompareStaerkenAndStueck, each item's sorted position is stored
            // as OrderOverride. For three packages this gives 1, 2 and 3.
            result.Sort(DraleRia.Sorter.StaerkeStueckFGS.CompareStaerkenAndStueck);
            // Items are shown by BezeichnungUI, and inactive ones are marked through the predicate
            // passed to ToPflegeList.
            List<PflegeListBoxItem> PflegeList = ControlHelper.ToPflegeList(result, "BezeichnungUI", null, x => ((StaerkeStueck)x).IstAktiv == false, null, null, null);

            for (int i = 0; i < PflegeList.Count; i++)
            {
                PflegeList[i].OrderOverride = i + 1;
            }

            boxSS.ItemsSource = PflegeList;

            if (vorhandeneStaerkeStueck != null)
                boxSS.SetSelectedItemContentByKey<StaerkeStueck, Int32>(n => n.StaerkeStueckNr, vorhandeneStaerkeStueck.StaerkeStueckNr, false);

            return result;
        }
        /// <summary>
        /// Runs after a Staerke selection. It sets the unit and SG2 fields from the selected
        /// package's substance. It clears the quantity and tablet count when the package differs
        /// from ssPrevious.
        /// </summary>
        private void StaerkeChangedImpl(Buchungsstatus currState, bool bIsTemporary, StaerkeStueck ssPrevious)
        {
            if (currState.cboBelegStaerke.SelectedItem != null)
            {
                StaerkeStueck staerkestueck = ControlHelper.GetObject<StaerkeStueck>(currState.cboBelegStaerke.SelectedItem);
                if (staerkestueck != null && staerkestueck.Suchtmittel != null)
                {
                    SetSG3Fields(currState, staerkestueck.Suchtmittel, staerkestueck, bIsTemporary);
                }
                else
                {
                    SetSG3Fields(currState, null, null, bIsTemporary);
                }
            }


            var staerkeStueck = ControlHelper.GetObject<StaerkeStueck>(currState.cboBelegStaerke.SelectedItem);
            // A change means exactly one side is null, or both are set with different
            // StaerkeStueckNr. The same number on both sides leaves the fields untouched.
            if ((staerkeStueck == null && ssPrevious != null) || (staerkeStueck != null && ssPrevious == null) || (staerkeStueck != null && ssPrevious != null && staerkeStueck.StaerkeStueckNr != ssPrevious.StaerkeStueckNr))
            {
                // wenn ein anderes Stärke-Stück ausgewählt wird, muss Menge ggf. zurückgesetzt werden
                currState.txtBelegMenge.ClearNumberField();
                if (currState.txtTablettenZahl != null)
                {
                    currState.txtTablettenZahl.ClearNumberField();
                }
            }
        }


        /// <summary>
        /// Sets the unit, number format, SG2 count visibility and Anbruch columns for substance sm
        /// and package pg. A Substanz uses sm.Einheit with decimal entry; anything else uses "PKG"
        /// with integer entry. With no substance the unit is blank, and on customer documents the
        /// Staerke box is shown.
        /// </summary>
        private void SetSG3Fields(Buchungsstatus currState, Suchtmittel sm, StaerkeStueck pg, bool bTemporary)
        {
            if (sm == null)
            {
                SetEinheit(currState, false, "");

                if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
                {
                    SetVisbilitySG2Fields(currState, true, base.Dispatcher, bTemporary);
                }
            }
            else
            {
                if (sm.IsSubstanz)
                {
                    SetEinheit(currState, sm.IsSubstanz, sm.Einheit);
                }
                else
                {
                    SetEinheit(currState, sm.IsSubstanz, "PKG");
                }

                // An SG2 substance on a KundenBeleg shows the SG2 count field in place of the
                // Staerke box and recalculates SG3 unless the update is temporary. Anbruch fields
                // are hidden either way.
                if (sm.SG2_Kz)
                {
                    // Zählmenge als fixe Stückzahl!
                    if (currState.BelegArtEcht == BelegArt.KundenBeleg)
                    {
                        SetVisbilitySG2Fields(currState, false, base.Dispatcher, bTemporary);
                        SetZaehlmengeField(currState, sm);
                        if (bTemporary == false)
                        {
                            CalcSG3Menge(currState);
                        }
                    }
                    else
                    {
                        // alle anderen Belege
                        SetVisbilitySG2Fields(currState, true, base.Dispatcher, bTemporary);
                    }

                    ShowHideAnbruchFields(currState, true, sm.Einheit);
                }
                else
                {

                    SetVisbilitySG2Fields(currState, true, base.Dispatcher, bTemporary);
                    if (sm.IsSubstanz)
                    {
                        ShowHideAnbruchFields(currState, true, sm.Einheit);
                    }
                    else if (pg != null && pg.IsAnbruch())
                    {
                        // For an Anbruch package the quantity unit comes from
                        // LagerstandInfo.GetEinheit(pg) and not from the substance.
                        currState.txtBelegMenge.CustomExtension = DAL.LagerstandInfo.GetEinheit(pg);
                        currState.txtBelegMenge.ValidateAndFormat();
                        ShowHideAnbruchFields(currState, true, sm.Einheit);
                    }
                    else
                    {
                        // Plain packages take their format from SetBelegFieldStyles. The Anbruch
                        // column is shown only on customer documents that have an active Anbruch
                        // package of the same Staerke and allow Anbruch.
                        SetBelegFieldStyles(currState);

                        bool bContainsConvertableVP = false;
                        if (sm != null && pg != null)
                        {
                            if (currState.BelegArtEcht == BelegArt.KundenBeleg || currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg)
                            {
                                // IstAnbruchZulaessig is checked inside the predicate, so a false
                                // value makes Any false for every package.
                                bContainsConvertableVP = sm.StaerkeStueck.Any(p => p.IsAnbruch() && p.Staerke == pg.Staerke && sm.IstAnbruchZulaessig && p.IstAktiv);
                            }
                        }
                        ShowHideAnbruchFields(currState, !(bContainsConvertableVP), sm.Einheit);

                    }
                }
            }

            // A final reformat makes the quantity text match the unit and format set above.
            if (currState.txtBelegMenge != null)
            {
                currState.txtBelegMenge.ValidateAndFormat();
            }
        }

        /// <summary>
        /// Sets the quantity unit suffix and switches between decimal entry for a Substanz and
        /// integer entry otherwise, then reformats the current text.
        /// </summary>
        private void SetEinheit(Buchungsstatus currState, bool bIsSubstanz, string sEinheit)
        {
            currState.txtBelegMenge.CustomExtension = sEinheit;
            if (bIsSubstanz)
            {
                currState.txtBelegMenge.FormatType = TextBoxFormatType.Decimal;
            }
            else
            {
                currState.txtBelegMenge.FormatType = TextBoxFormatType.Integer;
            }
            currState.txtBelegMenge.ValidateAndFormat();
        }
        /// <summary>
        /// The SG2 count field takes the substance's unit and copies the quantity field's format
        /// type, so it must run after that format was set.
        /// </summary>
        private static void SetZaehlmengeField(Buchungsstatus currState, Suchtmittel sm)
        {
            currState.txtZaehlMengeSG2.CustomExtension = sm.Einheit;
            currState.txtZaehlMengeSG2.FormatType = currState.txtBelegMenge.FormatType;
            currState.txtZaehlMengeSG2.ValidateAndFormat();
        }
        /// <summary>
        /// Shows the Anbruch column, its spacer and the tablet tab stop only when the fields are
        /// not hidden and GetPkg_Stk_bei_Ausgang is true. Otherwise the widths become NOGRIDLENGTH.
        /// The same flag is stored in txtBelegMenge.Tag, and the tablet unit is set even when the
        /// fields are hidden.
        /// </summary>
        private static void ShowHideAnbruchFields(Buchungsstatus currState, bool bHideAnbruchsField, string einheit)
        {
            bool bShowAnbruchField = (bHideAnbruchsField == false);

            if (currState.colAnbruchSpace != null)
            {
                currState.colAnbruchSpace.Width = bShowAnbruchField && Fixwerte.GetPkg_Stk_bei_Ausgang() ? UIConsts.ANBRUCHSPACE : UIConsts.NOGRIDLENGTH;
            }

            if (currState.colAnbruch != null)
            {
                currState.colAnbruch.Width = bShowAnbruchField && Fixwerte.GetPkg_Stk_bei_Ausgang() ? UIConsts.ANBRUCH : UIConsts.NOGRIDLENGTH;
            }

            if (currState.txtTablettenZahl != null)
            {
                currState.txtTablettenZahl.IsTabStop = bShowAnbruchField && Fixwerte.GetPkg_Stk_bei_Ausgang() ? true : false;
                currState.txtTablettenZahl.CustomExtension = einheit;
                currState.txtTablettenZahl.ValidateAndFormat();
            }


            currState.txtBelegMenge.Tag = (bShowAnbruchField && Fixwerte.GetPkg_Stk_bei_Ausgang());
        }

        /// <summary>
        /// Switches between the Staerke box and the SG2 count field. True shows the Staerke label
        /// and box, hides the SG2 field and label, and enables panStueckAngabe; false reverses all
        /// of this. Each control is null-checked, so any of them may be absent.
        /// </summary>
        private static void SetVisbilitySG2Fields(Buchungsstatus currState, bool bHideZaehlmengeSG2, Dispatcher disp, bool bIsTemporary)
        {
            bool bShowZaehlmengeSG2 = (bHideZaehlmengeSG2 == false);

            if (currState.panStueckAngabe != null)
            {
                currState.panStueckAngabe.IsEnabled = bHideZaehlmengeSG2 == true;
            }

            if (currState.txtZaehlMengeSG2 != null)
            {
                currState.txtZaehlMengeSG2.Visibility = PermissionManagerUI.GetVB(bShowZaehlmengeSG2);
            }

            if (currState.lblZaehlMenge != null)
            {
                currState.lblZaehlMenge.Visibility = PermissionManagerUI.GetVB(bShowZaehlmengeSG2);
            }

            if (currState.lblStaerke != null)
            {
                currState.lblStaerke.Visibility = PermissionManagerUI.GetVB(bHideZaehlmengeSG2);
            }

            if (currState.cboBelegStaerke != null)
            {
                currState.cboBelegStaerke.Visibility = PermissionManagerUI.GetVB(bHideZaehlmengeSG2);
            }
        }
    }
}
