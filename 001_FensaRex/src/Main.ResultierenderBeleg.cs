/*
 * Builds the summary of a booking document: one row per strength/pack item, netting the original
 * positions against the current ones, then ranking, sorting and binding the rows to the state's
 * list view. Four Buchungsstatus fields plus one shared by every correction kind hold the open
 * documents; helper methods map a BelegArt to the right one, either to test it or to release it
 * while only viewing. The file also moves the ribbon to a document kind's tab, dims the journal or
 * a list viewer while work runs, and loads narcotic master data after a 250 ms pause once the list
 * selection settles.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Printing.Interop;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Windows.Xps;
using Ribbon.Ribbon;
using BLL;
using DAL;
using BelveDex;
using DraleRia;
using FensaRex.Dialoge;

namespace FensaRex
{
	public partial class Main : RibbonWindow
	{
		private void CalculateResultierendenBeleg(Buchungsstatus currState)
		{
			// Without both position lists and the target list view there is nothing to compute or
			// show, so the rows stay as they were.
			if (currState.BelegPositionenOriginal == null || currState.BelegPositionen == null ||
			    currState.lvBelegPositionenResultierenderBeleg == null) return;

			// Items come from both the original and the current positions, so one that was removed
			// or newly added still gets a row; Distinct and the null filter leave each item once
			// and skip positions without one.
			var alleStaerkeStuecke =
				currState.BelegPositionenOriginal.Select(n => n.Position.StaerkeStueck).Distinct().ToList();
			alleStaerkeStuecke.AddRange(currState.BelegPositionen.Select(n => n.Position.StaerkeStueck).Distinct());

			var relevanteStaerkeStuecke = alleStaerkeStuecke.Distinct().Where(n => n != null).ToList();

			// The result list is rebuilt from scratch on every call.
			currState.BelegPositionenResultierend.Clear();

			foreach (var ss in relevanteStaerkeStuecke)
			{
				//Original-Positionen, Vorzeichenkorrigiert

// ReSharper disable PossibleInvalidOperationException
				var mengeOriginal =
					currState.BelegPositionenOriginal.Where(n => n.Position.StaerkeStueck == ss).Sum(n => n.Position.Menge);

				// The original and current sums are added before decoding, e.g. 5 plus -3 gives a
				// net 2 for this item.
				var mengeOriginalNachher =
					currState.BelegPositionen.Where(n => n.Position.StaerkeStueck == ss).Sum(n => n.Position.Menge);

				// Piece count falls back from AbgabeStueck to StueckVoll to CalcStueckVoll, and a
				// position with none of them counts as 0.
				var stueckzahlOriginal =
					currState.BelegPositionenOriginal.Where(n => n.Position.StaerkeStueck == ss)
					         .Sum(n => (decimal) (n.Position.AbgabeStueck ?? n.Position.StueckVoll ?? n.Position.CalcStueckVoll ?? 0));

				var stueckzahlOriginalNachher =
					currState.BelegPositionen.Where(n => n.Position.StaerkeStueck == ss)
					         .Sum(n => (decimal) (n.Position.AbgabeStueck ?? n.Position.StueckVoll ?? n.Position.CalcStueckVoll ?? 0));
				// ReSharper restore PossibleInvalidOperationException

				var mengeOriginalDecoded = LagerstandUmrechnung.DecodeMenge(mengeOriginal + mengeOriginalNachher,
				                                                            (BelegArt) currState.BelegArtEcht);

				var stueckzahlOriginalDecoded = LagerstandUmrechnung.DecodeMenge(stueckzahlOriginal + stueckzahlOriginalNachher,
				                                                                 (BelegArt) currState.BelegArtEcht);

				var lsInfo = new LagerstandInfo
				             {
					             Bezeichnung = ss.BezeichnungLagerstand,
					             StaerkeStueckRef = ss
				             };

				lsInfo.MengeD = mengeOriginalDecoded;
				// Suchtmittel is loaded before IsSubstanz and Einheit are read from it.
				if (!ss.SuchtmittelReference.IsLoaded) ss.SuchtmittelReference.Load();

				if (ss.Suchtmittel.IsSubstanz)
				{
					// Substances show three decimals with group separators and the narcotic's
					// unit; other items show a whole number with the unit from GetEinheit.
					lsInfo.Menge = mengeOriginalDecoded.ToString("#,##0.000") + " " + ss.Suchtmittel.Einheit;
				}
				else
				{
					lsInfo.Menge = mengeOriginalDecoded.ToString("0");
					lsInfo.Menge += " " + LagerstandInfo.GetEinheit(ss);

					// The piece count takes the sign of the quantity, e.g. quantity -2 with a
					// piece count of 20 gives -20.
					if (mengeOriginalDecoded < 0)
					{
						stueckzahlOriginalDecoded = -1 * Math.Abs(stueckzahlOriginalDecoded);
					}
					else
					{
						stueckzahlOriginalDecoded = Math.Abs(stueckzahlOriginalDecoded);
					}
					lsInfo.Stueckzahl = stueckzahlOriginalDecoded.ToString();

					// The piece count is hidden when it is 0, when it equals quantity times pieces
					// per pack (e.g. -2 × 10 = -20), or when a pack holds one piece; otherwise it
					// is shown in parentheses with the unit, e.g. "(-20 mg)".
					if (lsInfo.Stueckzahl == "0" || (lsInfo.MengeD*ss.StueckZahl == stueckzahlOriginalDecoded) ||
					    (ss.StueckZahl.Value == 1))
					{
						lsInfo.Stueckzahl = "";
					}
					else
					{
						lsInfo.Stueckzahl += " " + ss.Suchtmittel.Einheit;
						lsInfo.Stueckzahl = "(" + lsInfo.Stueckzahl + ")";
					}
				}

				currState.BelegPositionenResultierend.Add(lsInfo);
			}


			// Rows whose quantity nets to 0 and that show no piece count are dropped.
			currState.BelegPositionenResultierend.RemoveAll(n => n.MengeD == 0 && n.Stueckzahl == "");

			foreach (var li in currState.BelegPositionenResultierend)
			{
				// A row for an item present in the original positions is ranked by the number of
				// the first such position.
				var origEintrag =
					currState.GetOrigPosMitSS()
					            .FirstOrDefault(n => n.Position.StaerkeStueck.StaerkeStueckNr == li.StaerkeStueckRef.StaerkeStueckNr);
				if (origEintrag != null) li.SortOrder = origEintrag.Position.PositionsNummer;
				else
				{
					var origEintragGeloescht =
						currState.GetOrigPosMitSS()
						         .FirstOrDefault(n => n.Position.StaerkeStueck.StaerkeStueckNr == li.StaerkeStueckRef.StaerkeStueckNr);
					if (origEintragGeloescht != null) li.SortOrder = 10000 + origEintragGeloescht.Position.PositionsNummer;
				}
			}

			// Fetched once and used for both the duplicate flags and the ranking below.
			var posMitSS = currState.GetPosMitSS();

			// A current position is flagged when more than one position with a strength/pack item
			// shares its StaerkeStueckNr, e.g. two positions both on item 42 are both flagged.
			foreach (var pe in currState.BelegPositionen)
				pe.Mehrfachbuchung = pe.Position.StaerkeStueck != null &&
				                     posMitSS.Count(n => n.Position.StaerkeStueck.StaerkeStueckNr == pe.Position.StaerkeStueck.StaerkeStueckNr) > 1;

			foreach (var li in currState.BelegPositionenResultierend)
			{
				// Only rows whose SortOrder is -2 get a rank from the current positions.
				if (li.SortOrder == -2)
				{
					var newEintrag =
						posMitSS
						         .FirstOrDefault(n => n.Position.StaerkeStueck.StaerkeStueckNr == li.StaerkeStueckRef.StaerkeStueckNr);
					// Adding 100000 keeps these ranks above the ones taken from original
					// positions, e.g. new position 2 becomes 100002 while original position 3
					// stays 3.
					if (newEintrag != null) li.SortOrder = 100000 + newEintrag.Position.PositionsNummer;
					else
					{
						var newEintragGeloescht =
							posMitSS
							         .FirstOrDefault(n => n.Position.StaerkeStueck.StaerkeStueckNr == li.StaerkeStueckRef.StaerkeStueckNr);
						if (newEintragGeloescht != null) li.SortOrder = 110000 + newEintragGeloescht.Position.PositionsNummer;
					}
				}
			}

			// The list is sorted, bound and refreshed so the view shows the rebuilt rows in rank
			// order.
			currState.BelegPositionenResultierend.Sort(LagerstandInfo.SortBySortOrderId);
			currState.lvBelegPositionenResultierenderBeleg.ItemsSource = currState.BelegPositionenResultierend;
			currState.lvBelegPositionenResultierenderBeleg.Refresh();
		}

		/// <summary>
		/// Correction kinds all share _BuchungsstatusKorrB; any kind without its own state counts
		/// as having no unsaved document.
		/// </summary>
		private bool IsUnsavedBelegActive(BelegArt ba)
		{
			switch (ba)
			{
				case BelegArt.LieferantenBeleg:
					return !_BuchungsstatusLB.StateIsEmpty;
				case BelegArt.KundenBeleg:
					return !_BuchungsstatusKB.StateIsEmpty;
				case BelegArt.EntsorgungsBeleg:
					return !_BuchungsstatusEB.StateIsEmpty;
				case BelegArt.ErsterfassungsBeleg:
					return !_BuchungsstatusEE.StateIsEmpty;
				case BelegArt.KorrekturLieferantenBeleg:
				case BelegArt.KorrekturKundenBeleg:
				case BelegArt.KorrekturEntsorgungsBeleg:
				case BelegArt.KorrekturErsterfassungsBeleg:
				case BelegArt.KorrekturBeleg:
				case BelegArt.PSEUDO_KorrekturBelegMitReferenz:
					return !_BuchungsstatusKorrB.StateIsEmpty;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns true only when that document is merely being viewed, and then it also cleans
		/// that state up before returning; a state being edited is left untouched and false comes
		/// back, as it does for kinds without a state.
		/// </summary>
		private bool CanOverrideActiveBeleg(BelegArt ba)
		{
			switch (ba)
			{
				case BelegArt.LieferantenBeleg:
					if (_BuchungsstatusLB.StateIsViewing)
					{
						CleanUpBeleg(_BuchungsstatusLB);
						return true;
					}
					return false;
				case BelegArt.KundenBeleg:
					if (_BuchungsstatusKB.StateIsViewing)
					{
						CleanUpBeleg(_BuchungsstatusKB);
						return true;
					}
					return false;
				case BelegArt.EntsorgungsBeleg:
					if (_BuchungsstatusEB.StateIsViewing)
					{
						CleanUpBeleg(_BuchungsstatusEB);
						return true;
					}
					return false;
				case BelegArt.ErsterfassungsBeleg:
					if (_BuchungsstatusEE.StateIsViewing)
					{
						CleanUpBeleg(_BuchungsstatusEE);
						return true;
					}
					return false;
				case BelegArt.KorrekturLieferantenBeleg:
				case BelegArt.KorrekturKundenBeleg:
				case BelegArt.KorrekturEntsorgungsBeleg:
				case BelegArt.KorrekturErsterfassungsBeleg:
				case BelegArt.KorrekturBeleg:
				case BelegArt.PSEUDO_KorrekturBelegMitReferenz:
					if (_BuchungsstatusKorrB.StateIsViewing)
					{
						CleanUpBeleg(_BuchungsstatusKorrB);
						return true;
					}
					return false;
				default:
					return false;
			}
		}

		private void SelectBelegTab(DAL.BelegArt ba)
		{
			// _BASelect holds the requested kind only while tabs and radio buttons change, so code
			// that runs during the switch can read it; it is null again afterwards.
			_BASelect = ba;
			switch (ba)
			{
				case DAL.BelegArt.LieferantenBeleg:
					rtBuchen.IsSelected = true;
					// Only unchecked buttons are set, so a button that is already checked raises
					// no second Checked event.
					if (rrbLieferantenBeleg.IsChecked == false) rrbLieferantenBeleg.IsChecked = true;
					break;
				case DAL.BelegArt.KundenBeleg:
					rtBuchen.IsSelected = true;
					if (rrbKundenBeleg.IsChecked == false) rrbKundenBeleg.IsChecked = true;
					break;
				case DAL.BelegArt.ErsterfassungsBeleg:
					rtSonderbuchungen.IsSelected = true;
					if (rrbErsterfassung.IsChecked == false)
						rrbErsterfassung.IsChecked = true;
					break;
				case DAL.BelegArt.EntsorgungsBeleg:
					rtBuchen.IsSelected = true;
					rrbEntsorgungsBeleg.IsChecked = true;
					break;
				case DAL.BelegArt.KorrekturEntsorgungsBeleg:
				case DAL.BelegArt.KorrekturKundenBeleg:
				case DAL.BelegArt.KorrekturLieferantenBeleg:
				case DAL.BelegArt.KorrekturErsterfassungsBeleg:
				case DAL.BelegArt.KorrekturBeleg:
					rtSonderbuchungen.IsSelected = true;
					if (rrbKorrekturbeleg.IsChecked == false) rrbKorrekturbeleg.IsChecked = true;
					break;
				// These kinds have no tab of their own and leave the ribbon as it is.
				case DAL.BelegArt.Anbruch:
					break;
				case DAL.BelegArt.PSEUDO_KorrekturBelegMitReferenz:
					break;
				case DAL.BelegArt.KorrekturAnbruch:
					break;
				case DAL.BelegArt.PSEUDO_Benutzer:
					break;
				case DAL.BelegArt.Inventur:
				case DAL.BelegArt.Jahresabschluss:
				case DAL.BelegArt.PSEUDO_AbschlussAufheben:
					rtAbschluss.IsSelected = true;
					if (rrbAbschlussAufheben.IsChecked == false) rrbAbschlussAufheben.IsChecked = true;
					break;
				default:
					break;
			}

			_BASelect = null;
		}

		/// <summary>
		/// Loads each position's strength/pack reference before wrapping it, so later comparisons
		/// on Position.StaerkeStueck find the data in place.
		/// </summary>
		private List<PositionsEintrag> CreatePositionsEintraege(Beleg beleg)
		{
			List<PositionsEintrag> posEintraege = new List<PositionsEintrag>();
			foreach (Position pos in beleg.Position)
			{
				if (!pos.StaerkeStueckReference.IsLoaded) pos.StaerkeStueckReference.Load();

				posEintraege.Add(new PositionsEintrag((BelegArt) beleg.BelegArt, new TempPosition(pos)));
			}
			return posEintraege;
		}

		/// <summary>
		/// Shows the busy indicator and dims and disables the journal and its buttons;
		/// StopJournalThrobber undoes each step.
		/// </summary>
		public void StartJournalThrobber()
		{
			cpbJournal.Start();
			lvJournal.Opacity = 0.2;
			lvJournal.IsEnabled = false;
			SetJournalButtons(false);
		}

		public void StopJournalThrobber()
		{
			cpbJournal.Stop();
			lvJournal.Opacity = 1.0;
			lvJournal.IsEnabled = true;
			SetJournalButtons(true);
		}

		private void SetJournalButtons(bool bIsEnabled)
		{
			cmbJahrJournal.IsEnabled = bIsEnabled;
			rbJournalDrucken.IsEnabled = bIsEnabled;
			rbJournalAuswahlDrucken.IsEnabled = bIsEnabled;
			rbJournalNichtSignierte.IsEnabled = bIsEnabled;
			rbJournalRegistrierte.IsEnabled = bIsEnabled;
			rbJournalOhneDokument.IsEnabled = bIsEnabled;
			rbJournalSignaturAlle.IsEnabled = bIsEnabled;
			// On enable, the edit, correction and sign buttons are left to
			// SetJournalRibbonIsEnabledStates, which decides them from the journal's state; on
			// disable they are switched off here.
			if (bIsEnabled)
			{
				SetJournalRibbonIsEnabledStates();
			}
			else
			{
				rbJournalBelegBearbeiten.IsEnabled = bIsEnabled;
				rbJournalKorrekturBeleg.IsEnabled = bIsEnabled;
				rbJournalSignieren.IsEnabled = bIsEnabled;
			}
		}

		public void StartListenThrobber(ListenArt listenArt)
		{
			UIElement dv = GetDocumentViewer(listenArt);
			BelveDex.Throbber.CircularProgressBar bar = GetThrobber(listenArt);
			// Not every list kind has a progress bar, so a null bar is skipped while the viewer is
			// still dimmed.
			if (bar != null)
				bar.Start();
			dv.Opacity = 0.2;
			dv.IsEnabled = false;
		}

		public void StopListenThrobber(ListenArt listenArt)
		{
			UIElement dv = GetDocumentViewer(listenArt);
			BelveDex.Throbber.CircularProgressBar bar = GetThrobber(listenArt);
			if (bar != null)
				bar.Stop();
			dv.Opacity = 1.0;
			dv.IsEnabled = true;
		}

		#region XAML-Events

		private void rrbSuchtmittel_Checked(object sender, RoutedEventArgs e)
		{
			SelectTabAndLoadData(rrbSuchtmittel);
		}

		private void listBoxSuchtmittel_EditElement(object sender, System.Windows.RoutedEventArgs e)
		{
			if (tiSuchtmittel.IsNotReadOnly) EditSuchtmittel();
		}

		private void listBoxSuchtmittel_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
		{
			// Stopping and restarting the timer on every change means the details load only 250 ms
			// after the last change, not once per step while scrolling.
			dtSuchtmittelStamm.Stop();
			// With nothing selected, an empty placeholder narcotic is used so the details code
			// never gets null.
			DAL.Suchtmittel sm = listBoxSuchtmittel.SelectedItem.GetObject<DAL.Suchtmittel>() ?? new DAL.Suchtmittel {IsEmpty = true};
			_currentSM = sm;
			_neuesSuchtmittel = null; // another narcotic chosen: the one begun with "Neu" is dropped
			rbGeschaeftsPartnerDeAktivieren.IsEnabled = !sm.IstDeaktiviert && BLL.PermissionManager.GetPermissionSuchtmittelDeaktivieren();
			rbGeschaeftsPartnerReAktivieren.IsEnabled = sm.IstDeaktiviert && BLL.PermissionManager.GetPermissionSuchtmittelReaktivieren();

			dtSuchtmittelStamm.Start();
		}

		#endregion XAML-Events

		/// <summary>
		/// Must run before the narcotic list can change selection, since the selection handler and
		/// LoadSuchtmitteldetails use this timer.
		/// </summary>
		private void InitStammdaten()
		{
			dtSuchtmittelStamm = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.Background, LoadSuchtmitteldetails,
			                                         Dispatcher);
		}

		private void LoadSuchtmitteldetails(object sender, EventArgs args)
		{
			// Stopping first makes each restart of the timer load the details once.
			dtSuchtmittelStamm.Stop();
			// A local copy of _currentSM is used for the whole load.
			DAL.Suchtmittel currentSM = _currentSM;

			SuchtmittelPflege.FillSuchtmittelFields(detailsSuchtmittel, currentSM);

			if (!currentSM.IsSubstanz)
			{
				// The binding is cleared before the new collection is set; only active entries are
				// listed, by strength and then pieces per pack for items, by contents for
				// substances.
				detailsSuchtmittel.lstStaerkeStueck.ItemsSource = null;
				var staerkeStuecke =
					new TObservableCollection<StaerkeStueck>(
						currentSM.StaerkeStueck.Where(n => n.IstAktiv).OrderBy(n => n.Staerke).ThenBy(n => n.StueckZahl).ToList());
				staerkeStuecke.ToList().ForEach(n => SuchtmittelPflege.SetReaktivierungVisibility(n));
				detailsSuchtmittel.lstStaerkeStueck.ItemsSource = staerkeStuecke;
			}
			else
			{
				detailsSuchtmittel.lstSubstanzGroesse.ItemsSource = null;
				var substanzUmrechnungen =
					new TObservableCollection<SubstanzUmrechnung>(
						currentSM.SubstanzUmrechnung.Where(n => n.IstAktiv).OrderBy(n => n.Mengeninhalt).ToList());
				substanzUmrechnungen.ToList().ForEach(n => SuchtmittelPflege.SetReaktivierungVisibility(n));
				detailsSuchtmittel.lstSubstanzGroesse.ItemsSource = substanzUmrechnungen;
			}

			// Removing each handler before adding it keeps one subscription however often the
			// details are loaded.
			detailsSuchtmittel.mnuReaktivierungStaerkeStueck.Click -= mnuReaktivierungStaerkeStueck_Click;
			detailsSuchtmittel.mnuReaktivierungStaerkeStueck.Click += mnuReaktivierungStaerkeStueck_Click;
			detailsSuchtmittel.mnuReaktivierungSubstanzGroesse.Click -= mnuReaktivierungSubstanzUmrechnung_Click;
			detailsSuchtmittel.mnuReaktivierungSubstanzGroesse.Click += mnuReaktivierungSubstanzUmrechnung_Click;

			detailsSuchtmittel.lstStaerkeStueck.ContextMenuOpening -= cmiStaerkeStueck_Opening;
			detailsSuchtmittel.lstStaerkeStueck.ContextMenuOpening += cmiStaerkeStueck_Opening;

			detailsSuchtmittel.lstSubstanzGroesse.ContextMenuOpening -= cmiStaerkeStueck_Opening;
			detailsSuchtmittel.lstSubstanzGroesse.ContextMenuOpening += cmiStaerkeStueck_Opening;
		}

		private void cmiStaerkeStueck_Opening(object sender, ContextMenuEventArgs e)
		{
			SuchtmittelPflege.cmiStaerkeStueck_ContextMenuOpening(sender, e);
		}
	}
}
