/*
 * Part of the main window that handles voucher entry on each booking tab, with each tab's controls
 * and flags held in a Buchungsstatus object. LoadBelegSuchtmittel builds the Suchtmittel list on a
 * worker thread, then merges it into the existing autocomplete items on the UI thread: it updates
 * items in place where possible and replaces the whole list otherwise.
 * LoadKorrekturBelegBelegReferenzen reloads the correction reference list only when a journal
 * change stamp differs from the cached one. The cancel, clear and save paths find the tab's
 * Buchungsstatus by matching the sender button, and DoSave picks a save path from the voucher type
 * and the caption of the position button.
 */
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using BLL;
using DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace FensaRex
{
    public partial class Main : Ribbon.Ribbon.RibbonWindow
    {
        #region public methods, used in different places
        internal void LoadBelegSuchtmittel(Buchungsstatus currState,
                                 TExtendedAutoCompleteBox suchtmittelbox, TTextBox txtDate,
                                 BelegBO pBBO, bool bSync = false)
        {
            // Last tick of today, 23:59:59.999, so the preparation call includes everything dated
            // today.
            DateTime dtMax = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999);
            // SuchtmittelauswahlSortierung 0 or 1 turns colouring on, and only 0 also makes colour
            // codes relevant; for example, value 1 gives colours without colour codes, and 2 gives
            // neither.
            bool bSuchtmittellisteFarben = (Fixwerte.Parameter.SuchtmittelauswahlSortierung == 1 || Fixwerte.Parameter.SuchtmittelauswahlSortierung == 0);
            bool bSuchtmittellisteFarbcodesRelevant = Fixwerte.Parameter.SuchtmittelauswahlSortierung == 0;
            // Deactivated entries are shown only when SuchtmittelauswahlDeaktivierte is 0; the
            // same flag drives the grey legend labels and the filtering below.
            bool bDeaktivierteAnzeigen = Fixwerte.Parameter.SuchtmittelauswahlDeaktivierte == 0;
            // The legend labels are optional per tab, so each is checked for null before it is
            // shown or hidden.
            if (currState.lblFarberklaerung != null && currState.lblBedeutung != null)
            {
                currState.lblFarberklaerung.Visibility = PermissionManagerUI.GetVB(bSuchtmittellisteFarben);
                currState.lblBedeutung.Visibility = PermissionManagerUI.GetVB(bSuchtmittellisteFarben);
                if (currState.lblFarberklaerungGrau1 != null)
                {
                    currState.lblFarberklaerungGrau1.Visibility = PermissionManagerUI.GetVB(bDeaktivierteAnzeigen);
                }
                if (currState.lblFarberklaerungGrau2 != null)
                {
                    currState.lblFarberklaerungGrau2.Visibility = PermissionManagerUI.GetVB(bDeaktivierteAnzeigen);
                }
            }

            // Read on the calling thread and captured by the lambda, so the sort mode used later
            // matches the parameter at the time of the call.
            int iSuchtmittellisteSortierung = DraleRia.Fixwerte.Parameter.SuchtmittelauswahlSortierung;

            // List preparation runs off the UI thread; only the merge into the controls is
            // marshalled back through the Dispatcher.
            Thread th = new Thread(() =>
			{
				List<Suchtmittel> sms = mcb.PrepareFLSuchtmittelListe(dtMax, pBBO, currState, bDeaktivierteAnzeigen);
				mcb.SetBackgroundSM(sms, currState.BelegArtEcht, bSuchtmittellisteFarben, bSuchtmittellisteFarbcodesRelevant);
				// Sorted by Order, then Bezeichnung, so items with equal Order appear
				// alphabetically.
				sms = sms.OrderBy(n => n.Order).ThenBy(n => n.Bezeichnung).ToList();

				// Invoke blocks this worker until the UI update has run, so with bSync the wait
				// below returns only after the list is refreshed.
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					if (suchtmittelbox != null)
					{
						// The current selection is kept so it can be restored if ItemsSource has
						// to be replaced.
						Suchtmittel sm = ControlHelper.GetObject<Suchtmittel>(suchtmittelbox.SelectedItem);
                        List <PflegeListBoxItem> oldSMs = new List<PflegeListBoxItem>();
                        if (suchtmittelbox.ItemsSource != null)
                        {
                            // Only items whose content is a Suchtmittel take part in the
                            // comparison; other entries in the box are ignored.
                            oldSMs = suchtmittelbox.ItemsSource.OfType<PflegeListBoxItem>().Where(n => n.Content is Suchtmittel).ToList<PflegeListBoxItem>();
                        }
                        Func<object, bool> IsDeaktiviert = n => ((Suchtmittel)n).IstDeaktiviert;
                        List<PflegeListBoxItem> newSMs = ControlHelper.ToPflegeList(sms, "Bezeichnung", deaktiviert: IsDeaktiviert).ToList<PflegeListBoxItem>();
                        // Each new item searches through mcb.SearchSuchtmittel instead of the
                        // box's default matching.
                        newSMs.ForEach(n => n.SearchFunctionOverride = mcb.SearchSuchtmittel);
                        // In-place update is tried only when the counts match, and each new item
                        // must then find an old item with the same IdTag (SuchtmittelNr). For
                        // example, five old and five new items where one new number is missing
                        // from the old list stops the loop, and the list is replaced as a whole.
                        bool sameCount = oldSMs.Count == newSMs.Count;
                        if (sameCount)
                        {
                            foreach (PflegeListBoxItem pli in newSMs)
                            {
                                if (pli.Content is Suchtmittel)
                                {
                                    Suchtmittel _sm = pli.Content as Suchtmittel;
                                    // IdTag is set on the new item for the lookup; old items carry
                                    // the IdTag given when they were assigned on the replacement
                                    // path.
                                    pli.IdTag = _sm.SuchtmittelNr;
                                    PflegeListBoxItem foundpli = oldSMs.FirstOrDefault(n => n.IdTag == pli.IdTag);
                                    if (foundpli != null)
                                    {
                                        Suchtmittel old_sm = foundpli.Content as Suchtmittel;
                                        // An unchanged LLastChanged means only the stock and
                                        // status fields, Background and Order are copied onto the
                                        // existing object; a changed one swaps in the new object.
                                        if (old_sm.LLastChanged == _sm.LLastChanged)
                                        {
                                            old_sm.FL_Lagerstand = _sm.FL_Lagerstand;
                                            old_sm.FL_SuchtmittelAktiv = _sm.FL_SuchtmittelAktiv;
                                            old_sm.FL_SuchtmittelAktivSet = _sm.FL_SuchtmittelAktivSet;
                                            old_sm.FL_SuchtmittelEingangInLetzten2Jahren = _sm.FL_SuchtmittelEingangInLetzten2Jahren;
                                            old_sm.FL_SuchtmittelLagerstandPositiv = _sm.FL_SuchtmittelLagerstandPositiv;
                                            old_sm.Background = _sm.Background;
                                            old_sm.Order = _sm.Order;
                                        }
                                        else
                                        {
                                            foundpli.Content = _sm;
                                        }
                                        // The item's own Background is set in both cases, so the
                                        // row colour follows the fresh data.
                                        foundpli.Background = _sm.Background;
                                    }
                                    else
                                    {
                                        sameCount = false;
                                        break;
                                    }
                                }
                            }

                            if (sameCount)
                            {
                                // Sort mode 0 sorts by Order and description, and any other value
                                // by description only, matching the ordering applied on the
                                // worker.
                                suchtmittelbox.SortMode = iSuchtmittellisteSortierung == 0 ? TExtendedAutoCompleteBox.SORTMODE_ORDER_AND_DESCRIPTION : TExtendedAutoCompleteBox.SORTMODE_DESCRIPTION;
                                suchtmittelbox.ReSortList();
                            }
                        }

                        // Items updated before a failed match stay changed, but they are then
                        // dropped when the new list replaces ItemsSource.
                        if (!sameCount)
                        {
                            foreach(PflegeListBoxItem pli in newSMs)
                            {
                                if(pli.Content is Suchtmittel)
                                {
                                    Suchtmittel _sm = pli.Content as Suchtmittel;
                                    pli.IdTag = _sm.SuchtmittelNr;
                                }
                            }
                            // Replacing ItemsSource loses the selection, so it is restored by
                            // SuchtmittelNr when the selected Suchtmittel still exists.
                            suchtmittelbox.ItemsSource = newSMs;
                            if (sm != null)
                            {
                                suchtmittelbox.SetSelectedItemContentByKey<Suchtmittel, int>(n => n.SuchtmittelNr, sm.SuchtmittelNr);
                            }
                        }

						Suchtmittel newSel = ControlHelper.GetObject<Suchtmittel>(suchtmittelbox.SelectedItem);
						if (newSel != null)
						{
							if (currState.cboBelegStaerke.ItemsSource != null)
							{
								List<PflegeListBoxItem> oldStaerkeStuecks = currState.cboBelegStaerke.ItemsSource.OfType<PflegeListBoxItem>().Where(n => n.Content is StaerkeStueck).ToList<PflegeListBoxItem>();

								// The Staerke items are refreshed in place only when both lists
								// have the same size and every old StaerkeStueckNr occurs in the
								// new Suchtmittel; otherwise the filter call below rebuilds them.
								if (oldStaerkeStuecks.Count == newSel.StaerkeStueck.Count && oldStaerkeStuecks.All(n => newSel.StaerkeStueck.Any(m=>m.StaerkeStueckNr == (n.Content as StaerkeStueck).StaerkeStueckNr)))
                                {
                                    foreach (PflegeListBoxItem pli in oldStaerkeStuecks)
                                    {
                                        StaerkeStueck _ss = pli.Content as StaerkeStueck;
                                        StaerkeStueck newSS_FL = newSel.StaerkeStueck.FirstOrDefault(n => n.StaerkeStueckNr == _ss.StaerkeStueckNr);
                                        if (newSS_FL == null)
                                        {
                                            break;
                                        }
                                        _ss.FL_Lagerstand = newSS_FL.FL_Lagerstand;
                                        _ss.FL_SuchtmittelAktiv = newSS_FL.FL_SuchtmittelAktiv;
                                        _ss.FL_SuchtmittelEingangInLetzten2Jahren = newSS_FL.FL_SuchtmittelEingangInLetzten2Jahren;
                                        _ss.FL_SuchtmittelLagerstandPositiv = newSS_FL.FL_SuchtmittelLagerstandPositiv;
                                        _ss.Background = newSS_FL.Background;
										_ss.Order = newSS_FL.Order;
										pli.Background = _ss.Background;
                                    }
                                }
							}

                            var selStaerkestueck = ControlHelper.GetObject<StaerkeStueck>(currState.cboBelegStaerke.SelectedItem);
                            // The current Staerke selection is passed by ref so the filter can
                            // keep or reset it against the new Suchtmittel.
                            FilterStaerkeStueckAndAssignToACB(currState, currState.cboBelegStaerke, false, newSel, ref selStaerkestueck, bDeaktivierteAnzeigen);
                        }
                    }
                    // Runs even when no Suchtmittel box was given, so the Staerke list is
                    // re-sorted after every refresh.
                    currState.cboBelegStaerke.ReSortList();
				}));
			});
            th.Start();
            if (bSync==true)
            {
                // Waits until the worker has finished, including its UI update; the message queue
                // is pumped meanwhile, since that update is dispatched to this thread.
                while (!th.Join(10))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Refreshes the correction reference list for the booking year of bboKorrB.
        /// </summary>
        private void LoadKorrekturBelegBelegReferenzen()
        {
            var latestCS = ViewAccess.GetJournalSMStammCS(bboKorrB.GetBuchungsJahr());
            // An unchanged change stamp means the shown list is current, so no vouchers are
            // loaded.
            if (latestCS == _Korrekturbeleg_UI_CS)
            {
                return;
            }
            // Loaded before the Dispatcher call, so the data access does not block the UI thread.
            List<Beleg> lstBelege = bboKorrB.GetBelege();
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                var selBeleg = ControlHelper.GetObject<Beleg>(acbKorrBBelegReferenz.SelectedItem);
                // Only vouchers whose CanCorrect returns true are offered, grouped by BelegArtText
                // with the highest BelegNummer first.
                var belegList = lstBelege.Where(n => n.CanCorrect()).ToList<Beleg>();
                belegList = belegList.OrderBy(n => n.BelegArtText).ThenByDescending(n => n.BelegNummer).ToList<Beleg>();
                acbKorrBBelegReferenz.ItemsSource = ControlHelper.ToPflegeList(belegList, "BelegText");
                if (selBeleg!=null)
                {
                    // The previous choice is restored by BelegNr after the items are replaced.
                    acbKorrBBelegReferenz.SetSelectedItemContentByKey<Beleg, int>(n => n.BelegNr, selBeleg.BelegNr);
                }
                // The stamp is cached only after the list has been rebuilt, so an exception during
                // the rebuild leaves the next call to retry.
                _Korrekturbeleg_UI_CS = latestCS;
            }));
        }
        #endregion

        private void btnBelegAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // The tab whose cancel button raised the click decides which Buchungsstatus is
            // cancelled.
            var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdBelegAbbrechen == sender);
            CancelBeleg(currState);
        }

        internal void CancelBeleg(Buchungsstatus currState)
        {

            // The state flags are read before CleanUpBeleg runs, so the decision below uses the
            // state as it was when cancel was pressed.
            bool StateIsEditing = currState.StateIsEditing;
            bool StateIsViewing = currState.StateIsViewing;
            // An empty voucher counts here only when Escape_EscapeCount is not 2.
            bool StateIsEmpty = currState.StateIsEmpty && currState.Escape_EscapeCount != 2;
            // A correction voucher being created only returns to the journal when it was opened
            // from the context menu.
            bool CreatingKorrB = currState.StateIsCreating && currState.BelegArt == BelegArt.KorrekturBeleg;
            bool Mit_Kontextmenue = currState.KorrekturMitKontextMenue;
            CleanUpBeleg(currState);
            // In every other case, such as creating a normal voucher, the current tab stays
            // selected after cleanup.
            if (StateIsEditing || StateIsViewing || StateIsEmpty || (CreatingKorrB && Mit_Kontextmenue))
            {
                rtJournal.IsSelected = true;
            }
        }



        internal void ClearPosition(Buchungsstatus currState)
        {
            // Clears the position and also drops the entry currently being edited.
            ClearPosition(currState, true);
        }
        internal void ClearPosition(Buchungsstatus currState, bool bClearCurrentlyEditedPositionsEintrag = true)
        {
            // Inventur and Jahresabschluss vouchers leave their fields untouched.
            if (currState.BelegArt == BelegArt.Inventur || currState.BelegArt == BelegArt.Jahresabschluss)
            {
                return;
            }
            currState.cboBelegSuchtmittel.ResetSelection();
            currState.cboBelegStaerke.ResetSelection();
            // The Staerke box is enabled exactly when the Suchtmittel box is.
            currState.cboBelegStaerke.IsEnabled = currState.cboBelegSuchtmittel.IsEnabled;
            currState.txtBelegMenge.DefaultValue = null;
            currState.txtBelegMenge.ClearNumberField();
            SetSG3Fields(currState, null, null, false);
            currState.txtBelegBemerkung.Clear();

            // BelegArtEcht, not BelegArt, chooses the extra clearing for customer and correction
            // vouchers.
            if (currState.BelegArtEcht == BelegArt.KundenBeleg)
            {
                mcb.Buchen_Kunden_ClearPosition();
            }

            if(currState.BelegArtEcht == BelegArt.KorrekturBeleg)
            {
                mcb.Buchen_Kunden_KorrB_ClearPosition();
            }
            LockUnlockPositionsField(true);

            mcb.Buchen_CloseAllPopups();

            // Callers pass false to clear the input fields while keeping the edited entry linked.
            if (bClearCurrentlyEditedPositionsEintrag)
            {
                currState.CurrentlyEditedPositionsEintrag = null;
            }
            // This caption is also how BemerkungOKAktiv and DoSave detect remark mode, so it must
            // stay in step with the literal compared there.
            if (currState.StateIsEditing)
            {
                currState.cmdPositionOK.Content = "Bemerkung OK";
            }
            else
            {
                currState.cmdPositionOK.Content = "Position OK";
            }

            try
            {
                currState.InEscapePressing = true; //sonst gibt es einen Fehler beim Transfer in CurrBelegPosItemSource weil diese Operation asynchron ausgeführt wird...
                currState.cboBelegSuchtmittel.SetFocus();
            }
            finally
            {
                // The flag is reset in finally, so an exception from SetFocus cannot leave it set.
                currState.InEscapePressing = false;
            }
        }

        private void btnBelegOK_Click(object sender, RoutedEventArgs e)
        {
            // The OK button that raised the click selects the tab's Buchungsstatus.
            var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdBelegOK == sender);
            DoSave(currState);
        }


        private void DoSave(Buchungsstatus currState)
        {
            // Inventur and Jahresabschluss have their own save paths and skip the position
            // handling and the stock refresh.
            if (currState.BelegArt == BelegArt.Inventur)
            {
                SaveInventur();
            }
            else if (currState.BelegArt == BelegArt.Jahresabschluss)
            {
                SaveAbschluss();
            }
            else
            {
                //UDZ_H2_003 - CheckBuchungsdatumVorAbschluss zu einer lokalen Variable machen
                int abortSaveOnWrongDateAccept = 1;
                System.Windows.FrameworkElement abortElement = null;
                List<string> dateAbortMessages = new List<string>();

                // First path: outside remark mode, with filled position fields and an enabled
                // button, the pending position is added before saving.
                if (!BemerkungOKAktiv(currState) && PositionFieldsFilled(currState) && currState.cmdPositionOK.IsEnabled)
				{
                    // May set abortSaveOnWrongDateAccept to a value other than 1, which stops only
                    // the save below; the position is still added.
                    CheckBuchungsdatumVorAbschluss(currState, ref abortSaveOnWrongDateAccept, ref abortElement, dateAbortMessages);

                    if (AddCurrentPosition(currState, true))
					{
						CalculateResultierendenBeleg(currState);
						// The negative-stock markers are cleared once the resulting voucher has
						// been recalculated.
						currState.LagerstandNegativ = null;
						currState.LagerstandNegativPer = null;
                        //UDZ_H2_003 - Speichern des Belegs aufs corresponding if (1) ändern
                        if (abortSaveOnWrongDateAccept == 1)
                        {
                            SaveBeleg();
                        }
                    }
				}
				else if (BemerkungOKAktiv(currState) && currState.cmdPositionOK.IsEnabled)
				{
					// In remark mode, the voucher is saved only when adding the remark returns 1
					// or 2.
					int addBemRes = AddCurrentBemerkung(currState, true);
					if (addBemRes == 1 || addBemRes == 2)
					{
						SaveBeleg();
					}
				}
				else if (currState.cmdPositionOK.IsEnabled && currState.CurrentlyEditedPositionsEintrag == null)
				{
					if(!String.IsNullOrEmpty(currState.txtBelegBemerkung.Text))
					{
                        //UDZ_H2_002 - Wenn Bemerkung immer noch nicht hinzugefügt wurde, muss Rückgabewert weiterbehandelt werden

						int addBemRes = AddCurrentBemerkung(currState, true);
						// A result of 0 means nothing was added and only a message is shown;
						// DOKUBUCHUNG_NOK does neither.
						if (addBemRes == 1 || addBemRes == ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_OK)
						{
							SaveBeleg();
						}
						else if (addBemRes == 0)
                        {
                            //erstmal message für Benutzer, das etwas hinzugefügt werden muss
                            TMessageBox.Show("Bitte fügen Sie dem Beleg vor der Buchung Positionen und/oder Dokumente hinzu.", MessageBoxImage.Exclamation);
						}
						else if (addBemRes == ADD_CURRENT_BEMERKUNG___DOKUBUCHUNG_NOK)
						{ }
					}
					else
					{
						SaveBeleg();
					}

				}
				else
				{
					// A disabled position button, or editing an existing entry outside remark
					// mode, saves without adding anything.
					SaveBeleg();
				}
				// The stock display is refreshed after each of these paths, whether or not a save
				// took place.
				RefreshLagerstand(currState, true, null);
			}
		}

		private bool BemerkungOKAktiv(Buchungsstatus currState)
		{
			// A missing button counts as not being in remark mode.
			return currState.cmdPositionOK != null && (string)currState.cmdPositionOK.Content == "Bemerkung OK";
		}
	}
}
