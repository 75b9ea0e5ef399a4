/*
 * Handles the correction voucher (Korrekturbeleg) part of the main window. The user picks an
 * original voucher, the code checks it, and then rebuilds the correction's positions, voucher
 * type, date and preview documents around that choice. KorrBReferenzSelectedValueApplied is the
 * hub: it runs a chain of checks, and on each rejection it clears the reference box, switches back
 * to the unreferenced layout through ChangeKorrekturbelegTyp and removes generated preview
 * documents. Most methods read and write the shared _BuchungsstatusKorrB state. The file also
 * holds the handlers for moving, deleting and reversing position lines, and a date check that runs
 * when a date field loses keyboard focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using DAL;
using Ribbon;

namespace FensaRex {
	public partial class Main : Ribbon.Ribbon.RibbonWindow, System.Windows.Markup.IComponentConnector {

		#region KorrB - Methoden

		/// <summary>
		/// Returns true only when an original voucher was accepted and its positions were loaded.
		/// It returns false both when a check rejects the voucher and when the reference was
		/// cleared. With no argument, it takes the voucher from the current selection of the
		/// reference autocomplete box.
		/// </summary>
		private bool KorrBReferenzSelectedValueApplied(Beleg belegZuKorrigieren = null) {
			Buchungsstatus currState = _BuchungsstatusKorrB;
			if (belegZuKorrigieren == null) {
				belegZuKorrigieren = this.acbKorrBBelegReferenz.SelectedItem.GetObject<Beleg>();
			}

			if (belegZuKorrigieren != null) {

				// A voucher that is already corrected is rejected only while a new correction is
				// being created. In other states it may stay referenced.
				if (belegZuKorrigieren.KorrigiertVon != null && currState.StateIsCreating && (belegZuKorrigieren.KorrigiertVon != null)) {
					TMessageBox.Show("Dieser Beleg wird bereits durch einen anderen Beleg korrigiert. Mehrfachkorrekturen sind leider nicht möglich!\r\n\r\nErstellen Sie zum weiteren Korrigieren einen Korrekturbeleg ohne Belegereferenz.", MessageBoxImage.Warning);
					this.acbKorrBBelegReferenz.SetSelectedItem(null);
					ChangeKorrekturbelegTyp(currState, null);
					ClearAssignedGeneratedKorrB();
					return false;
				}

				// Only matters while creating, because another open tab that is viewing or editing
				// the same voucher number would conflict with the new correction.
				if (currState.StateIsCreating && this.CheckIfOriginalBelegIsInEditMode(belegZuKorrigieren)) {
					TMessageBox.Show("Der gewählte Beleg ist in Bearbeitung. Bitte buchen Sie diesen Beleg fertig oder verwerfen Sie ihn, bevor Sie ihn für eine Korrektur laden.", MessageBoxImage.Warning);
					this.acbKorrBBelegReferenz.SetSelectedItem(null);
					ChangeKorrekturbelegTyp(currState, null);
					ClearAssignedGeneratedKorrB();
					return false;
				}

				if (belegZuKorrigieren.IstDokuBeleg) {
					TMessageBox.Show("Der gewählte Beleg ist ein Dokumentationsbeleg und kann deshalb nicht korrigiert werden.", MessageBoxImage.Warning);
					this.acbKorrBBelegReferenz.SetSelectedItem(null);
					ChangeKorrekturbelegTyp(currState, null);
					ClearAssignedGeneratedKorrB();
					return false;
				}

				// The signature prompt is skipped when this same voucher number was already
				// approved for co-signing, so selecting it again does not ask a second time.
				if (currState.BeiKorrekturOriginalBelegMitSignieren == null || currState.BeiKorrekturOriginalBelegMitSignieren.BelegNr != belegZuKorrigieren.BelegNr) {
					if (CheckSignaturStatusOriginalBeleg(belegZuKorrigieren) == false) {
						this.acbKorrBBelegReferenz.SetSelectedItem(null);
						// On this path the shared _BuchungsstatusKorrB is passed instead of
						// currState; both refer to the same object here.
						ChangeKorrekturbelegTyp(_BuchungsstatusKorrB, null);
						ClearAssignedGeneratedKorrB();
						return false;
					}
				}

				// The original voucher's preview is queued only if it is not already generated;
				// stale temporary documents are removed first.
				if (this.CheckKorrekturbelegDokumentAlreadyGenerated(belegZuKorrigieren) == false) {
					ClearAssignedGeneratedKorrB();
					this.GenerateOriginalBelegXPS(belegZuKorrigieren);
				}

				if (belegZuKorrigieren != null) {
					if (belegZuKorrigieren.BelegArt == (int)BelegArt.LieferantenBeleg) {
						// A supplier voucher cannot be the original while any listed position has
						// a strength that is not orderable.
						if (currState.lvBelegPositionen.ItemsSource.OfType<PositionsEintrag>().ToList().Any(pe => pe.Position.StaerkeStueck != null && pe.Position.StaerkeStueck.IstBestellbar == false)) {
							TMessageBox.ShowError("Die Positionsliste beinhaltet derzeit mindestens eine Position, welche nicht bestellbar ist. Sie können deshalb keinen Lieferantenbeleg als Originalbeleg auswählen!", "JALVORA Suchtmittelnachweis");
							this.acbKorrBBelegReferenz.SetSelectedItem(null);
							ChangeKorrekturbelegTyp(_BuchungsstatusKorrB, null);
							ClearAssignedGeneratedKorrB();
							return false;
						}
					}
				}

				// Runs after all rejection checks, so the date field is filled only for a voucher
				// that was accepted.
				SetNewKorrBelegDatum(belegZuKorrigieren);

				// Customer vouchers are exempt inside CheckClearAnbruch, so partial-piece
				// quantities survive only when the original is a customer voucher.
				CheckClearAnbruch(currState, belegZuKorrigieren);

				// The flag makes the position type switch happen only on the change from no
				// reference to a reference. Switching from one original directly to another keeps
				// the types already set.
				if (currState.BelegReferenzGesetzt == false) {
					BelegArt baKorrektur = Beleg.GetStornoBelegArt((BelegArt)belegZuKorrigieren.BelegArt);
					currState.BelegReferenzGesetzt = true;
					currState.lvBelegPositionen.ItemsSource.OfType<PositionsEintrag>().ToList().ForEach(n => n.BelegArt = baKorrektur);
					currState.lvBelegPositionenOhneRef.ItemsSource.OfType<PositionsEintrag>().ToList().ForEach(n => n.BelegArt = baKorrektur);
					currState.lvBelegPositionen.Items.Refresh();
				}

				currState.lvBelegPositionen.Items.Refresh();

			} else {
				CheckClearAnbruch(currState, null);
				// This is the reverse change: every position in both lists falls back to the plain
				// KorrekturBeleg type.
				if (currState.BelegReferenzGesetzt == true) {
					currState.BelegReferenzGesetzt = false;
					currState.lvBelegPositionen.ItemsSource.OfType<PositionsEintrag>().ToList().ForEach(n => n.BelegArt = BelegArt.KorrekturBeleg);
					currState.lvBelegPositionenOhneRef.ItemsSource.OfType<PositionsEintrag>().ToList().ForEach(n => n.BelegArt = BelegArt.KorrekturBeleg);
					currState.lvBelegPositionen.Items.Refresh();
				}

				ClearAssignedGeneratedKorrB();

				// The date is cleared only if it still equals the value filled in automatically,
				// so a date the user typed survives removing the reference.
				if (this.txtKorrBDatum.Text == this.txtKorrBDatum.AutomaticallySet) {
					this.txtKorrBDatum.Text = "";
					this.txtKorrBDatum.ValidateAndFormat();
				}

				// Dropping the reference also drops any pending co-signing of the previous
				// original.
				currState.BeiKorrekturOriginalBelegMitSignieren = null;
			}
			// Both branches reach this point, so the original's position list is emptied before it
			// is reloaded or left empty.
			currState.BelegPositionenOriginal.Clear();
			ChangeKorrekturbelegTyp(currState, belegZuKorrigieren);

			if (belegZuKorrigieren != null) {
				// The voucher text follows the reversal type of the original (GetStornoBelegArt).
				// Without a reference it uses the plain correction type.
				LoadBelegText(_BuchungsstatusKorrB, Beleg.GetStornoBelegArt((BelegArt)belegZuKorrigieren.BelegArt));
			} else {
				this.LoadBelegText(_BuchungsstatusKorrB, BelegArt.KorrekturBeleg);
			}
			UpdateBelegStaerkeComboBox(currState, true);
			// The strength combo is rebuilt first, so the strength change is applied to whatever
			// it now has selected.
			StaerkeChangedImpl(currState, true, currState.cboBelegStaerke.SelectedItem.GetObject<StaerkeStueck>());
			if (belegZuKorrigieren == null) {
				RefreshLagerstand(currState, true);
				return false;
			} else {
				// The original's positions are loaded on demand before CreatePositionsEintraege
				// reads them.
				if (!belegZuKorrigieren.Position.IsLoaded) {
					belegZuKorrigieren.Position.Load();
				}
				currState.BelegPositionenOriginal.AddRange(this.CreatePositionsEintraege(belegZuKorrigieren));
				currState.lvBelegPositionenOriginalBeleg.Refresh();
				this.txtKorrBDatum.Focus();
				this.CalculateResultierendenBeleg(currState);
				// Reversing single lines of the original is only enabled while a new correction is
				// being created.
				this.cmdKorrBZeilestornieren.IsEnabled = currState.StateIsCreating;
			}
			return true;
		}

		/// <summary>
		/// Prüft ob der ausgewählte Originalbeleg gerade bereits in bearbeitung ist.
		/// </summary>
		/// <param name="belegZuKorrigieren">Der Beleg, welcher geprüft werden soll.</param>
		/// <returns>TRUE = Der übergebene Beleg ist in Bearbeitung.</returns>
		private bool CheckIfOriginalBelegIsInEditMode(Beleg belegZuKorrigieren) {
			// True if any booking state that is viewing or editing currently shows a voucher with
			// the same BelegNr. States that are creating are ignored, and states without a current
			// voucher never match.
			return _BuchungsstatusInfo.lstBuchungsstatus.Any(n => {
				if (n.CurrentBeleg != null) {
					if ((n.StateIsViewing || n.StateIsEditing) && n.CurrentBeleg.BelegNr == belegZuKorrigieren.BelegNr) {
						return true;
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Prüft unseren Beleg, ob er noch keine Signatur hat. Falls das der Fall ist, wird eine Abfrage angezeigt.
		/// Der Beleg wird nachträglich signiert, wenn der User dies explizit erlaubt.
		/// </summary>
		/// <param name="belegZuKorrigieren">Der Beleg, den wir prüfen.</param>
		private bool CheckSignaturStatusOriginalBeleg(Beleg belegZuKorrigieren) {

			// The signer reference is loaded before the null test; otherwise an unloaded reference
			// would read as unsigned.
			if (!belegZuKorrigieren.SignatorReference.IsLoaded) {
				belegZuKorrigieren.SignatorReference.Load();
			}

			if (belegZuKorrigieren.Signator != null) {
				return true;
			}

			// Without signing permission the method refuses at once, without offering the
			// co-signing prompt.
			if (BLL.PermissionManager.GetPermissionSignieren() == false) { //User hat keine Berechtigung, nachträglich zu signieren! 
				TMessageBox.ShowError("Bei Korrektur eines nicht signierten Beleges ist dieser Beleg zwingend gemeinsam mit dem Korrekturbeleg zu signieren. Leider fehlt Ihnen die Berechtigung zum Signieren eines Beleges. Bitten Sie einen Benutzer mit der Berechtigung \"Signieren\" den Originalbeleg zu signieren!", "JALVORA Suchtmittelnachweis");
				return false;
			}

			// Only an explicit "Fortfahren" (Yes) records the voucher on the correction state for
			// signing together with the correction. Any other answer returns false and records
			// nothing.
			if (System.Windows.MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Bei Korrektur eines nicht signierten Beleges ist dieser Beleg zwingend gemeinsam mit dem Korrekturbeleg zu signieren. Wollen Sie fortfahren?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, "Fortfahren", "Abbrechen")) {
				_BuchungsstatusKorrB.BeiKorrekturOriginalBelegMitSignieren = belegZuKorrigieren;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Prüft, ob der Beleg gerade in Bearbeitung ist. Falls das der Fall ist, wird eine Meldung angezeigt.
		/// </summary>
		///  <param name="belegZuKorrigieren">Der Beleg, den wir prüfen.</param>
		private bool CheckSignaturStatusOriginalBelegShowMeldung(Beleg belegZuKorrigieren) {

			// Only the edit-mode check runs here: the method shows a warning and returns false
			// when another tab has the voucher open for viewing or editing.
			if (this.CheckIfOriginalBelegIsInEditMode(belegZuKorrigieren) == true) {
				TMessageBox.Show("Der gewählte Originalbeleg befindet sich momentan in Bearbeitung. Bitte speichern Sie den Originalbeleg ab, bevor Sie ihn korrigieren.", MessageBoxImage.Warning);
				return false;
			}

			return true;
		}

		/// <summary>Prüft ob wir die Anbruchsmeldung anzeigen müssen.</summary>
		private static void CheckClearAnbruch(Buchungsstatus currState, Beleg bOriginalBelegReferenz) {
			//Anbruchprüfung, aber nicht bei einem Kundenbeleg als Referenz
			if (bOriginalBelegReferenz == null || bOriginalBelegReferenz.BelegArt != (int)BelegArt.KundenBeleg) {
				// A partial piece (Anbruch) is a position whose AbgabeStueck is set and differs
				// from StueckVoll. For example, StueckVoll 10 with AbgabeStueck 4 is reset to 10.
				// The message is shown once, however many lines were reset.
				var lstBelegPositionen = currState.lvBelegPositionen.ItemsSource.OfType<PositionsEintrag>().ToList();
				if (lstBelegPositionen.Any(pe => pe.Position.AbgabeStueck != null && pe.Position.AbgabeStueck != pe.Position.StueckVoll)) { //Prüfen, ob wir Stück gesetzt haben -> dann hätten wir einen Anbruch erzeugt
					foreach (PositionsEintrag pe in lstBelegPositionen.Where(pe => pe.Position.AbgabeStueck != null && pe.Position.AbgabeStueck != pe.Position.StueckVoll).ToList()) {
						//Jetzt den Anbruch entfernen
						pe.Position.AbgabeStueck = pe.Position.StueckVoll;
					}
					currState.lvBelegPositionen.Items.Refresh();
					TMessageBox.Show("Die Positionsliste beinhaltet derzeit mindestens eine Position, aus der Anbruch entstehen würde. Die Angabe von Stückmengen ist nur bei Korrektur-Kundenbelegen möglich, weshalb die Positionen entsprechend korrigiert wurden!");
				}
			}
		}

		/// <summary>
		/// Fills the date only when the field is empty. With no closing at all, the original's date
		/// is used. If the last closing is later than the original's date, the field stays empty
		/// and gets the focus. Otherwise the original's date is used, and focus moves on to the
		/// substance field.
		/// </summary>
		private void SetNewKorrBelegDatum(Beleg b1) {
			//Wir setzen den Wert NUR dann, wenn er noch nicht gesetzt wurde (LEER)!
			if (String.IsNullOrEmpty(this.txtKorrBDatum.Text)) {
				var lastAnbschluss = this.abo.GetDateOfLastAnyAbschluss();
				if (lastAnbschluss == null) {
					this.txtKorrBDatum.Text = b1.Datum.ToDateString(); //null ist dann der Fall, wenn noch kein Beleg im System gebucht wurde / es also noch keinen Abschluss gibt. In diesem Fall setzen wir einfach das Korrektur - Datum auf das OriginalbelegDatum.
					this.txtKorrBDatum.ValidateAndFormat();
					// AutomaticallySet records the filled-in value, so later code can tell an
					// automatic date from one the user typed.
					this.txtKorrBDatum.AutomaticallySet = this.txtKorrBDatum.Text;
					this.acbKorrBSuchtmittel.SetFocus();
					return;
				}
				if (lastAnbschluss.Abschlussdatum.HasValue) {
					if (lastAnbschluss.Abschlussdatum.Value.Date > b1.Datum) {
						//Das Datum darf nicht gesetzt werden, da der Letzte Abschluss ein höheres Datum hatte als unser Beleg
						if (this.txtKorrBDatum.Text == this.txtKorrBDatum.AutomaticallySet) {
							this.txtKorrBDatum.Text = "";
							this.txtKorrBDatum.ValidateAndFormat();
						}
						// AutomaticallySet now matches the (empty) field, so clearing the
						// reference later treats it as untouched.
						this.txtKorrBDatum.AutomaticallySet = this.txtKorrBDatum.Text;
						this.txtKorrBDatum.Focus();
						return;
					}
				}
				this.txtKorrBDatum.Text = b1.Datum.ToDateString(); //Der letzte Abschluss liegt nicht nach dem Originalbeleg, deshalb wird das Datum des Originalbelegs gesetzt.
				this.txtKorrBDatum.ValidateAndFormat();
				this.txtKorrBDatum.AutomaticallySet = this.txtKorrBDatum.Text;
				this.acbKorrBSuchtmittel.SetFocus();
			}
		}

		/// <summary>
		/// The preview of the original is only queued while the reference box is enabled.
		/// </summary>
		private void GenerateOriginalBelegXPS(Beleg b) {
			//Den XPS Generierer triggern!
			if (this.acbKorrBBelegReferenz.IsEnabled) { //Nur wenn die Belegreferenz-ComboBox enabled ist
				LoadOriginalbelegXPSIntoQueue(b);
			}
		}

		/// <summary>
		/// Only documents marked IsTemporaryGenerated are removed from the preview list; other
		/// documents stay. If the viewer is showing a removed document, the viewer is cleared.
		/// </summary>
		private void ClearAssignedGeneratedKorrB() {
			TObservableCollection<ScanDataAttached> tocPreviewListeDocumente = this.pvLBKorrB.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>;
			foreach (ScanDataAttached sda in tocPreviewListeDocumente.Where(n => n.IsTemporaryGenerated == true).ToList()) {
				lock (tocPreviewListeDocumente) {
					tocPreviewListeDocumente.Remove(sda);
				}

				if (this.dvKorrBBeleg.CurrentDocument == sda) {
					this.dvKorrBBeleg.Clear();
				}
			}
		}

		/// <summary>
		/// With a voucher and not in edit mode, BelegArtEcht becomes the original's reversal type
		/// and the referenced layout is shown. Otherwise the unreferenced layout is shown, and
		/// BelegArtEcht is reset only when the state's own BelegArt is KorrekturBeleg.
		/// </summary>
		private void ChangeKorrekturbelegTyp(Buchungsstatus currState, Beleg b, bool bEdit = false) {
			if ((b != null) && (!bEdit)) {
				currState.BelegArtEcht = Beleg.GetStornoBelegArt((BelegArt)b.BelegArt);
				this.gridKorrBMitBelegReferenz.Visibility = PermissionManagerUI.GetVB(true);
				this.gridKorrBOhneBelegReferenz.Visibility = PermissionManagerUI.GetVB(false);
			} else {
				//Ohne Belegreferenz wird im Korrekturbeleg-Modus die echte Belegart auf Korrekturbeleg ohne Referenz gesetzt.
				if ((BelegArt)currState.BelegArt == BelegArt.KorrekturBeleg) {
					currState.BelegArtEcht = BelegArt.KorrekturBeleg; //Somit können wir immer auf diese Variable zugreifen, für den Fall der Korrektur
				}

				this.gridKorrBMitBelegReferenz.Visibility = PermissionManagerUI.GetVB(false);
				this.gridKorrBOhneBelegReferenz.Visibility = PermissionManagerUI.GetVB(true);

				//Ohne Referenzbeleg müssen die Positionen des Originalbelegs gelöscht werden!
				_BuchungsstatusKorrB.BelegPositionenOriginal.Clear();
			}
		}

		#endregion

		#region KorrB - Buttons

		/// <summary>Handler für den Löschen BelegPosition - Button.</summary>
		private void cmdKorrBPositionDel_Click(object sender, RoutedEventArgs e) {
			// Deleting a line changes the totals, so the resulting voucher is recalculated.
			Buchungsstatus currState = _BuchungsstatusKorrB;
			DelPosition(currState);
			this.CalculateResultierendenBeleg(currState);
		}

		/// <summary>Handler für den BelegPosition hinaufschieben - Button.</summary>
		private void cmdKorrBPositionUp_Click(object sender, RoutedEventArgs e) {
			// Moving a line changes the order, so the running stock is refreshed before the
			// resulting voucher is recalculated.
			Buchungsstatus currState = _BuchungsstatusKorrB;
			MovePosition(Direction.Up, currState);
			RefreshLagerstand(currState, true);
			this.CalculateResultierendenBeleg(currState);
		}

		/// <summary>Handler für den BelegPosition hinabschieben - Button.</summary>
		private void cmdKorrBPositionDown_Click(object sender, RoutedEventArgs e) {
			Buchungsstatus currState = _BuchungsstatusKorrB;
			MovePosition(Direction.Down, currState);
			RefreshLagerstand(currState, true);
			this.CalculateResultierendenBeleg(currState);
		}

		/// <summary>Handler für den BelegPosition hinaufschieben - Button.</summary>
		private void cmdKorrB2PositionUp_Click(object sender, RoutedEventArgs e) {
			// Unlike the first pair of handlers, this pair and the delete handler below refresh
			// the stock but do not recalculate the resulting voucher.
			Buchungsstatus currState = _BuchungsstatusKorrB;
			MovePosition(Direction.Up, currState);
			RefreshLagerstand(currState, true);
		}

		/// <summary>Handler für den BelegPosition hinabschieben - Button.</summary>
		private void cmdKorrB2PositionDown_Click(object sender, RoutedEventArgs e) {
			Buchungsstatus currState = _BuchungsstatusKorrB;
			MovePosition(Direction.Down, currState);
			RefreshLagerstand(currState, true);
		}

		/// <summary>Handler für den Löschen BelegPosition - Button.</summary>
		private void cmdKorrB2PositionDel_Click(object sender, RoutedEventArgs e) {
			Buchungsstatus currState = _BuchungsstatusKorrB;
			DelPosition(currState);
			RefreshLagerstand(currState, true);
		}

		#endregion

		#region KorrB - Rremes

		/// <summary>
		/// Checking the correction ribbon option loads the correction mode.
		/// </summary>
		private void rrbKorrekturbeleg_Checked(object sender, RoutedEventArgs e) {
			this.DoLoadKorrekturbeleg();
		}

		#endregion

		/// <summary>
		/// Adds a negated copy of each selected line of the original. For example, Menge 5 and
		/// AbgabeStueck 2 become -5 and -2. The loop stops at the first line that is a partial
		/// piece (Anbruch) that is not allowed; lines added before that stop stay in the list.
		/// </summary>
		private void cmdKorrBZeilestornieren_Click(object sender, RoutedEventArgs e) {
			Buchungsstatus currState = _BuchungsstatusKorrB;

			foreach (PositionsEintrag pe in currState.lvBelegPositionenOriginalBeleg.SelectedItems.OfType<PositionsEintrag>().ToList<PositionsEintrag>()) {
				if (IsAnbruchAndNotAllowed(currState, pe)) {
					TMessageBox.ShowError("Anbruchsbuchungen sind aufgrund der gewählten Programmparameter nicht mehr möglich. Die gewählte Buchungszeile kann daher auch nicht mehr storniert werden.", "JALVORA Suchtmittelnachweis");
					return;
				}
				BLL.TempPosition p = new BLL.TempPosition {
					StaerkeStueck = pe.Position.StaerkeStueck,
					Menge = pe.Position.Menge * -1,
					AbgabeStueck = pe.Position.AbgabeStueck * -1
				};
				// StueckVoll is derived from the negated values through CalcStueckVoll.
				p.StueckVoll = p.CalcStueckVoll;
				// A null AbgabeStueck stays null after the multiplication, so it falls back to the
				// full piece count.
				if (p.AbgabeStueck == null) {
					p.AbgabeStueck = p.StueckVoll;
				}

				// The first line gets number 1; each later line gets the highest existing number
				// plus 1. Existing numbers 1, 2 and 5 give 6.
				if (currState.BelegPositionen.Count == 0) {
					p.PositionsNummer = 1;
				} else {
					p.PositionsNummer = currState.BelegPositionen.Max(n => n.Position.PositionsNummer) + 1;
				}

				PositionsEintrag peNachher = new PositionsEintrag(currState.BelegArtEcht, p);

				currState.BelegPositionen.Add(peNachher);
			}

			currState.lvBelegPositionen.Refresh();
			this.CalculateResultierendenBeleg(currState);
		}

		/// <summary>
		/// Only customer and customer-correction vouchers can refuse, and only when the Anbruch
		/// parameter is 0. The result is then true for a line that is a partial piece, meaning both
		/// counts are set and differ. Any other voucher type or parameter value returns false.
		/// </summary>
		private static bool IsAnbruchAndNotAllowed(Buchungsstatus currState, PositionsEintrag pe) {
			if (currState.BelegArtEcht == BelegArt.KorrekturKundenBeleg || currState.BelegArtEcht == BelegArt.KundenBeleg) {
				if (Fixwerte.Parameter.Anbruch == 0) {
					if (!pe.Position.StaerkeStueck.IsAnbruch() || pe.Position.StaerkeStueck.IsVisibleKundenBeleg_Entsorgungsbeleg(Fixwerte.Parameter.Anbruch == 0)) {
						return pe.Position.StueckVoll != null && pe.Position.AbgabeStueck != null && pe.Position.StueckVoll != pe.Position.AbgabeStueck;
					} else {
						// A strength that counts as a partial piece (Anbruch) and is not visible
						// for customer vouchers is always refused.
						return true;
					}
				}
			}
			return false;
		}

		private void cmdPositionLeft_Click(object sender, RoutedEventArgs e) {
			//Den currState über den sender herausholen
			Buchungsstatus currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.cmdPositionLeft == sender || n.cmdPositionLeft2 == sender);
			ShowCurrentPosition(currState);
		}

		private void txtBenutzer_GotFocus(object sender, RoutedEventArgs e) {

		}

		/// <summary>Bei GotFocus eines Textfeldes wird der Focus auf den gesamten Inhalt gelegt.</summary>
		private void GotFocus_SelectAll(object sender, RoutedEventArgs e) {
			// Handles TextBox and PasswordBox alike; any other sender is left alone.
			if (sender is TextBox)
				(sender as TextBox).SelectAll();
			if (sender is PasswordBox)
				(sender as PasswordBox).SelectAll();
		}

		/// <summary>
		/// The lists are reloaded on the UI thread. Only the automatic creation of the current
		/// report runs on a background thread, registered under the Reports operation.
		/// </summary>
		private void tiListen_Selected(object sender, RoutedEventArgs e) {
			PermissionManagerUI.SubUpdateListen();
			ReloadListenSuchtmittel();
			ReloadListenKunden();
			ReloadListenLieferant();
			ReloadListenJahresabschlussListe();
			this.Set_GridRezeptkontrolleHelper_Visibility();
			TThreadManager.Current.StartThread(new System.Threading.ThreadStart(() => {
				if (this.lbo.AutoCreate) {
					this.CreateCurrentList(this.lbo, false);
				}
			}), TThreadOperation.Reports);
		}

		private bool acbLBLieferant_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e) {
			// Reruns the voucher number check whenever the supplier selection changes; it always
			// returns false.
			CheckLBBelegNummerValid(this.txtLBBelegNummer.Text);
			return false;
		}

		private void txtLBDatum_TextChanged(object sender, TextChangedEventArgs e) {
		}

		private void txtEBDatum_TextChanged(object sender, TextChangedEventArgs e) {
		}

		private void txtKBDatum_TextChanged(object sender, TextChangedEventArgs e) {
		}

		#region Buchungsdatum prüfen

		internal void txtLBDatum_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			// Setting Handled on PreviewLostKeyboardFocus cancels the focus change, so a true
			// result keeps the caret in the date field.
			e.Handled = DoCheckBuchungsdatum(sender as TTextBox);
		}

		internal void txtKBDatum_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			e.Handled = DoCheckBuchungsdatum(sender as TTextBox);
		}

		internal void txtEBDatum_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			e.Handled = DoCheckBuchungsdatum(sender as TTextBox);
		}

		internal void txtEEDatum_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			e.Handled = DoCheckBuchungsdatum(sender as TTextBox);
		}

		internal void txtKorrBDatum_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			e.Handled = DoCheckBuchungsdatum(sender as TTextBox);
		}

		/// <summary>Prüft das Buchungsdatum und zeigt bei Bedarf die entsprechenden Meldungen an.</summary>
		/// <returns>TRUE = Der Fokus bleibt auf dem Datumsfeld.</returns>
		private bool DoCheckBuchungsdatum(TTextBox txt) {
			// A call made while a check is still running returns true at once without checking.
			// The finally block decrements the counter on every exit path.
			if (IsInDoCheckBuchungsdatum > 0) {
				return true;
			}
			try {
				IsInDoCheckBuchungsdatum++;
				Buchungsstatus currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.txtBelegDatum == txt);
				// When the state does not allow check messages, focus may leave without any
				// checks.
				if (!currState.CanShowCheckMeldung()) {
					return false;
				}

				DateTime datum = DateTime.MinValue;
				txt.ValidateAndFormat();
				// For a valid date, the future-date message is checked first. If it reports true,
				// focus may leave without the remaining checks.
				if (txt.IsValid && DateTime.TryParse(txt.Text, out datum)) {
					if (CheckMeldung8ZukuenftigesDatum(txt, datum)) {
						return false;
					}
				} else if (!String.IsNullOrEmpty(txt.Text)) {
					// Invalid text is rejected, cleared and keeps the focus, unless the reference
					// popup is open. In that case it falls through with datum still MinValue.
					if (currState.cboBelegReferenz == null || !currState.cboBelegReferenz.IsPopupOpen) {
						txt.EnableRedBorder(true);
						TMessageBox.ShowError("Bitte geben Sie ein gültiges Datum ein!", "JALVORA Suchtmittelnachweis");
						txt.DisableRedBorder(true);
						txt.Clear();
						return true;
					}
				}

				// No usable date: only the stock is refreshed, and focus may leave.
				if (datum == DateTime.MinValue) {
					RefreshLagerstand(currState, true);
					return false;
				}

				// The checks run in a fixed order: before recording began, an already closed year,
				// an earlier inventory, then a year other than the working year. Each of the first
				// three ends the check with focus released as soon as its message method returns
				// true.
				var ersterJahresabschluss = this.abo.GetDateOfFirstJahresAbschluss();
				if (ersterJahresabschluss != null) {
					if (ersterJahresabschluss.Abschlussdatum.Value.Year > datum.Year && CheckMeldung7VorAufzeichnungsbeginn(txt, datum)) {
						return false;
					}
				}

				var letzterJahresabschluss = this.abo.GetDateOfLastJahresAbschluss();
				if (letzterJahresabschluss != null) {
					// Uses >=, so a date in the same year as the last year-end closing already
					// triggers the closed-year message.
					if (letzterJahresabschluss.Abschlussdatum.Value.Year >= datum.Year && CheckMeldung5AbgeschlossenesJahr(txt, datum)) {
						return false;
					}
				}

				var letzteInventur = this.abo.GetDateOfLastInventur();
				if (letzteInventur != null) {
					if (letzteInventur.Abschlussdatum.Value.Date > datum.Date && CheckMeldung6Inventur(txt, currState, datum, letzteInventur)) {
						return false;
					}
				}

				// This is the only message check that keeps the focus in the field: a true result
				// returns true, so the stock is not refreshed.
				if (UIBindingHelper.Current.GetJahrOrNowInt() != datum.Year && CheckMeldung4JahrUmstellen(txt, currState, datum)) {
					return true;
				}

				// Reached when no message check stopped the flow; the stock is refreshed for the
				// date that was entered.
				RefreshLagerstand(currState, true);
				return false;
			} finally {
				IsInDoCheckBuchungsdatum--;
			}
		}

		#endregion

	}

}
