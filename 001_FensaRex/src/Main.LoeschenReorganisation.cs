/*
 * Handles the maintenance actions of the main window: it deactivates or reactivates suppliers and
 * users, deletes substances, customers and suppliers, runs the data reorganisation, and lifts
 * closed Inventur or Jahresabschluss records. Most actions read the current list selection through
 * ControlHelper.GetObject or an "as" cast. They then check deletability or permissions, ask for
 * confirmation through TMessageBox, and apply the change through the business objects gpbo, bzbo,
 * sysbo and abo or through a fresh entity context. Afterwards they reload the affected list
 * through mcb or ReloadAbschlussListe. Lifting an Abschluss runs in a transaction on DT.ASEntities
 * and, when a signator exists, needs a signature dialog before the commit.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Objects;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BelveDex;
using FensaRex.Dialoge;
using BLL;
using Ribbon;
using DAL;
using PrintDialog = System.Windows.Controls.PrintDialog;
using Point = System.Windows.Point;

namespace FensaRex
{
	public partial class Main
	{
		/// <summary>
		/// Sets the selected supplier's istDeaktiviert flag to bDeaktivieren. Nothing happens when
		/// no supplier is selected or when the flag already has the requested value, so calling
		/// this twice in a row asks only once.
		/// </summary>
		private void DeaktiviereLieferant(Boolean bDeaktivieren)
		{

			Lieferant lSelektierterLieferant = ControlHelper.GetObject<Lieferant>(listBoxLieferanten.SelectedItem);
			if (lSelektierterLieferant != null && lSelektierterLieferant.istDeaktiviert != bDeaktivieren)
			{
				MessageBoxResult res;
				if (bDeaktivieren == true)
				{
					res = TMessageBox.Show("Wollen Sie den Lieferanten '" + lSelektierterLieferant.Name + "' deaktivieren?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
				}
				else
				{
					res = TMessageBox.Show("Wollen Sie den Lieferanten '" + lSelektierterLieferant.Name + "' reaktivieren?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
				}

				if (res == MessageBoxResult.Yes)
				{
					// The flag changes on the list object itself and is only written by
					// gpbo.en.SaveChanges after the log entry; answering No leaves the object
					// untouched.
					lSelektierterLieferant.istDeaktiviert = bDeaktivieren;

					if (bDeaktivieren == true)
					{
						Utils.LogWithNewEntities("Der Lieferant '" + lSelektierterLieferant.Name + "' wurde deaktiviert.", (int)Utils.LogEintragTyp.Lieferantenpflege_Deaktivierung);
					}
					else
					{
						Utils.LogWithNewEntities("Der Lieferant '" + lSelektierterLieferant.Name + "' wurde reaktiviert.", (int)Utils.LogEintragTyp.Lieferantenpflege_Reaktivierung);
					}
					gpbo.en.SaveChanges();
				}
				// The supplier list is reloaded whether the user answered Yes or No.
				mcb.Stammdaten_LoadLieferantenListe();
			}
		}

		private void DeaktiviereBenutzer(Boolean bDeaktivieren)
		{

            // Runs before the selection is read, so it happens even when nothing is selected or
            // the requested state already applies.
            CheckUnchangedBenutzerDokumente();
			Benutzer lSelektierterBenutzer = ControlHelper.GetObject<Benutzer>(listBoxBenutzer.SelectedItem);
			if (lSelektierterBenutzer != null && lSelektierterBenutzer.istDeaktiviert != bDeaktivieren)
			{
				// The logged-in user is matched by BenutzerName against
				// PermissionManager.GetCurrentUsername() and can never deactivate or reactivate
				// their own account here.
				if (lSelektierterBenutzer.BenutzerName == PermissionManager.GetCurrentUsername())
				{
					TMessageBox.ShowError("Sie versuchen den aktuell angemeldeten Benutzer zu deaktivieren. Dies ist leider nicht möglich. Melden Sie sich mit einem anderen Benutzer mit Superuser-Berechtigung an, um diese Deaktivierung durchzuführen.", "JALVORA Suchtmittelnachweis");
					return;
				}

				// The three wording variants fill the single confirmation text. sWarnung stays
				// empty on reactivation, so that prompt reads "Achtung! " followed directly by the
				// blank lines.
				String sAktion = "";
				String sAktionAP = "";
				String sAktionErgebnis = "";
				string sWarnung = "";

				if (bDeaktivieren == true)
				{
					sAktion = "Deaktivierung";
					sAktionErgebnis = "deaktiviert";
					sAktionAP = "deaktivieren";
					sWarnung = "Die " + sAktion + " eines Benutzers ist irreversibel!";
				}
				else
				{
					sAktion = "Reaktivierung";
					sAktionErgebnis = "reaktiviert";
					sAktionAP = "reaktivieren";
				}

				if (TMessageBox.Show("Achtung! " + sWarnung + "\r\n\r\nBeachten Sie bitte, dass die " + sAktion + " durch den jeweiligen Benutzer oder durch einen Zeugen auf der Signaturvereinbarung zu bestätigen ist.\r\n\r\nWollen Sie den Benutzer '" + lSelektierterBenutzer.BenutzerName + "' " + sAktionAP + "?" , "Benutzer " + sAktionAP, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					if (bDeaktivieren == true)
					{
						// The state change and its persistence happen entirely inside bzbo. This
						// method only shows the result and reloads the list, and unlike the
						// supplier case it reloads only after Yes.
						bzbo.BenutzerDeaktivieren(lSelektierterBenutzer);
					}
					else
					{
						bzbo.BenutzerReaktivieren(lSelektierterBenutzer);
					}



					TMessageBox.Show("Der Benutzer '" + lSelektierterBenutzer.BenutzerName + "' wurde " + sAktionErgebnis + ".", MessageBoxImage.Asterisk);
					mcb.Stammdaten_LoadBenutzerListe();
				}
			}
		}

		/// <summary>
		/// Deletes the selected substance in three stages. First SPAccess.CanDeleteSuchtmittel must
		/// allow it. Next the data-service flags DD_Eigenpflege and DD_Exportiert, combined with
		/// the Bridalin superuser permission, set doDelete and force. Finally the rows are removed
		/// in a new entity context inside a transaction.
		/// </summary>
		private void DeleteSuchtmittel()
		{
			Suchtmittel sof = ControlHelper.GetObject<Suchtmittel>(listBoxSuchtmittel.SelectedItem);
			if (sof != null)
			{
				using (CursorManager cm = new CursorManager(this, true))
				{
					if (!SPAccess.CanDeleteSuchtmittel(sof.SuchtmittelNr))
					{
						// Restores the cursor from the CursorManager scope before the error box
						// appears; the return then leaves the using block.
						cm.ShowDefault();
                        TMessageBox.ShowError("Das Suchtmittel konnte nicht gelöscht werden!\r\nSobald mit einem Suchtmittel Buchungen durchgeführt wurden, kann dieses nur mehr deaktiviert werden!", "JALVORA Suchtmittelnachweis");
                        return;
					}
				}

				bool doDelete = false;
				// force is set only when the superuser has confirmed the export warning, and it
				// skips the ordinary Yes/No question further down.
				bool force = false;
				// A non-self-maintained entry that was already exported may be deleted only by a
				// Bridalin superuser. That user must confirm the data-service warning explicitly,
				// and the default button is No.
				if (!sof.DD_Eigenpflege && sof.DD_Exportiert && (PermissionManager.GetPermissionBridalinSuperuser() == true))
				{
					if (System.Windows.MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Achtung! Sie löschen ein bereits für den Datendienst exportiertes Suchtmittel und entziehen sich somit der Möglichkeit, Änderungen für dieses Suchtmittel künftig noch an andere Apotheken zu übertragen. Wollen Sie mit der Löschung fortfahren?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, "Fortfahren", "Abbrechen"))
					{
						doDelete = true;
						force = true;
					}
					else
					{
						return;
					}
				}
				else
				{
					// This condition reduces to: self-maintained entries, or non-exported ones
					// when the user is a Bridalin superuser. Everything else falls through to the
					// data-service message below.
					if (sof.DD_Eigenpflege || (PermissionManager.GetPermissionBridalinSuperuser() == true && sof.DD_Eigenpflege && !sof.DD_Exportiert) || (PermissionManager.GetPermissionBridalinSuperuser() == true && !sof.DD_Eigenpflege && !sof.DD_Exportiert))
					{
						doDelete = true;
					}
				}

				// Worked case: an entry that is not self-maintained but is exported, with a user
				// who is not a Bridalin superuser. The first branch fails on the permission, and
				// every term of the second condition is false, so doDelete stays false and the
				// warning at the end is shown.
				if (doDelete == true)
				{
					if (force || System.Windows.MessageBoxResult.Yes == TMessageBox.Show("Wollen Sie das Suchtmittel '" + sof.Bezeichnung + "' löschen?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question))
					{
						try
						{
							// The deletion does not use the list object sof. It re-reads the
							// substance by SuchtmittelNr in a separate TORVANOREntities context,
							// so pending changes in other contexts are not involved.
							using (TORVANOREntities en = DT.GetNewEntities())
							{
								using (DbTransaction trans = DT.BeginTransaction(en))
								{
									Suchtmittel sm = en.Suchtmittel.Where(p => p.SuchtmittelNr == sof.SuchtmittelNr).FirstOrDefault();
									// StaerkeStueck and SubstanzUmrechnung rows are deleted before
									// the substance itself. ToList takes a snapshot first, because
									// DeleteObject detaches each child from the collection being
									// iterated.
									sm.LoadReferences();
									sm.StaerkeStueck.ToList().ForEach(p => en.DeleteObject(p));
									sm.SubstanzUmrechnung.ToList().ForEach(p => en.DeleteObject(p));
									en.DeleteObject(sm);
									en.SaveChanges();
									// Commit follows SaveChanges, and the log entry is written
									// only after the commit succeeded.
									trans.Commit();
									Utils.LogWithNewEntities("Das Suchtmittel '" + sof.Bezeichnung + "' wurde gelöscht!", (int)Utils.LogEintragTyp.Suchtmittelpflege_Loeschung);
								}
							}
						}
						catch
						{
							// Any exception, from the query, the save or the commit, ends in this
							// same message. The substance list reload below still runs in every
							// case once the deletion was confirmed.
							TMessageBox.ShowError("Das Suchtmittel konnte nicht gelöscht werden. Sobald mit einem Suchtmittel Buchungen durchgeführt wurden, kann dieses nur mehr deaktiviert werden!", "Fehler");
						}
						mcb.Stammdaten_LoadSuchtmittelListe();
					}
				}
				else
				{
					TMessageBox.Show("Datendienstgepflegte Suchtmittel können deaktiviert, jedoch nicht gelöscht werden.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		private void DeleteKunde()
		{
			// Deletability is decided only by gpbo.ValidateKundeToDelete. If deletion is allowed,
			// the list is reloaded whether or not the user confirms.
			Kunde kof = ControlHelper.GetObject<Kunde>(listBoxKunden.SelectedItem);
			if (kof != null)
			{
				if (gpbo.ValidateKundeToDelete(kof) == true)
				{
					if (TMessageBox.Show("Wollen Sie den Kunden '" + kof.NameDisplay + "' löschen?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, true) == MessageBoxResult.Yes)
						gpbo.DeleteKunde(kof);

					mcb.Stammdaten_LoadKundenListe();
				}
				else
				{
					if (kof != null)
					{
						TMessageBox.Show("Der Kunde '" + kof.NameDisplay + "' wurde bereits für Buchungen verwendet und kann nicht mehr gelöscht werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Stop, true);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the data-service rules of DeleteSuchtmittel but has no force flag, so even after
		/// the superuser confirms the export warning, the normal Yes/No question still follows.
		/// Deletability is checked twice: by SPAccess.CanDeleteLieferant up front and by
		/// gpbo.ValidateLieferantToDeleteBuchungen just before deletion.
		/// </summary>
		private void DeleteLieferant()
		{
			Lieferant lof = ControlHelper.GetObject<Lieferant>(listBoxLieferanten.SelectedItem);

			// Operator precedence evaluates this as (lof != null) == true, which is a plain null
			// check.
			if (lof != null == true)
			{
				if (SPAccess.CanDeleteLieferant(lof.LieferantNr) == false)
				{
					TMessageBox.Show("Der Lieferant '" + lof.Name + "' wurde bereits für Buchungen verwendet und kann nicht mehr gelöscht werden!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Stop, true);
					return;
				}

				bool doDelete = false;
				if (!lof.DD_Eigenpflege && lof.DD_Exportiert && (PermissionManager.GetPermissionBridalinSuperuser() == true))
				{
					if (System.Windows.MessageBoxResult.Yes == TMessageBox.ShowCustomButtons("Achtung! Sie löschen einen bereits für den Datendienst exportierten Lieferanten und entziehen sich somit der Möglichkeit, Änderungen für diesen Lieferanten künftig noch an andere Apotheken zu übertragen. Wollen Sie mit der Löschung fortfahren?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, "Fortfahren", "Abbrechen"))
					{
						doDelete = true;
					}
					else
					{
						return;
					}
				}
				else
				{

					// Same rule as for substances: self-maintained suppliers, or non-exported ones
					// for a Bridalin superuser, may be deleted; anything else gets the warning
					// below.
					if (lof.DD_Eigenpflege || (PermissionManager.GetPermissionBridalinSuperuser() == true && lof.DD_Eigenpflege && !lof.DD_Exportiert) || (PermissionManager.GetPermissionBridalinSuperuser() == true && !lof.DD_Eigenpflege && !lof.DD_Exportiert))
					{
						doDelete = true;
					}
				}

				if (doDelete == true)
				{
					if (gpbo.ValidateLieferantToDeleteBuchungen(lof) == true)
					{
						if (TMessageBox.Show("Wollen Sie den Lieferanten '" + lof.Name + "' löschen?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
							gpbo.DeleteLieferant(lof);

						mcb.Stammdaten_LoadLieferantenListe();
					}
					else
					{
						if (lof != null)
						{
							TMessageBox.Show("Der Lieferant '" + lof.Name + "' wurde bereits für Buchungen verwendet und kann nicht mehr gelöscht werden!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Stop, true);
						}
					}
				}
				else
				{
					TMessageBox.Show("Datendienstgepflegte Lieferanten können deaktiviert, jedoch nicht gelöscht werden.", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		private void LoadReorganisation()
		{
			// The "dddd" part yields the weekday name in the current culture, followed by day,
			// month and year separated by dots.
			txtReorganisatonsDatum.Text = DateTime.Now.ToString("dddd, dd.MM.yyyy");
			// The returned strings are later parsed with DateTime.Parse in
			// btnReorganisationOK_Click, so they must be in a format the current culture accepts.
			// The first entry serves as the recommended cut-off.
			List<String> lDaten = sysbo.GetReorganisationsDaten();
			cboReorganisation.ItemsSource = lDaten;
			// Index 0 is set even on an empty list; the combo box is then disabled below, which
			// keeps the start button without a selection.
			cboReorganisation.SelectedIndex = 0;

			if (lDaten.Count > 0)
			{
				cboReorganisation.IsEnabled = true;
				txtReorgEmpfehlung.Text = "Die Suchtmittelaufzeichnungen können bis zum " + lDaten.First() + " gelöscht werden.";
				txtReorgStatus.Text = "Reorganisation möglich.";
			}
			else
			{
				cboReorganisation.IsEnabled = false;
				txtReorgEmpfehlung.Text = "Es liegen keine Suchtmittelaufzeichnungen vor, die älter als 3 Jahre sind.";
				txtReorgStatus.Text = "Reorganisation nicht möglich.";
			}
		}

		private void btnReorganisationOK_Click(object sender, RoutedEventArgs e)
		{
			// In practice mode the reorganisation is refused before any confirmation or cursor
			// change.
			if (DALFixwerte.UebungsModus == true)
			{
				TMessageBox.Show("Die Reorganisation ist im Übungsmodus nicht möglich!");
				return;
			}

			using (CursorManager cm = new CursorManager(this, true))
			{
				try
				{
					// The parsed date is passed only when an item is selected and the user clicked
					// OK; Cancel does nothing.
					if ((cboReorganisation.SelectedItem != null) && (System.Windows.MessageBoxResult.OK == TMessageBox.Show("Die Reorganisation wird abhängig von der Geschwindigkeit Ihres Datenbankservers einige Sekunden bis einige Minuten dauern. Klicken Sie OK zum Starten!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk)))
					{
						// The cursor alternates: wait during Reorganisiere, default for the
						// success box, wait again while the tab and journal reload, then default.
						cm.ShowWait();
						sysbo.Reorganisiere(DateTime.Parse(cboReorganisation.SelectedItem.ToString()));
						cm.ShowDefault();
						TMessageBox.Show("Die Reorganisation wurde erfolgreich abgeschlossen!");
						cm.ShowWait();

						LoadReorganisation();
						// After success the view switches to the journal tab and refills its combo
						// box with true; the reorganisation tab itself is reloaded first by
						// LoadReorganisation.
						tiJournal.IsSelected = true;
						FillJournalComboBox(true);
						cm.ShowDefault();
					}
				}
                catch (Exception ex)
                {
                    // The cursor is reset before the error box, and the full exception text
                    // including its stack trace is shown.
                    cm.ShowDefault();
					TMessageBox.ShowError("Fehler bei der Reorganisation:\r\n\r\n" + ex.ToString(), "JALVORA Suchtmittelnachweis");
                }
				
			}
		}

		private void LoadAbschlussAufheben()
		{
			// ReloadAbschlussListe already ends by calling LoadAbschlussDetails, and the details
			// are then loaded once more here.
			ReloadAbschlussListe();
			LoadAbschlussDetails();
		}

		private void ReloadAbschlussListe()
		{
			// The previous selection is re-applied after ItemsSource changes. If it does not
			// resolve to an item of the new list, the first entry is selected; an empty list
			// leaves no selection.
			Abschluss aSelection = lstAbschluesse.SelectedItem as Abschluss;

			List<Abschluss> aList = abo.GetAbschluesse();
			lstAbschluesse.ItemsSource = aList;
			lstAbschluesse.SelectedItem = aSelection;

			if (lstAbschluesse.SelectedItem == null && aList.Count > 0)
			{
				lstAbschluesse.SelectedItem = aList[0];
			}

			LoadAbschlussDetails();
		}

		/// <summary>
		/// Lifts the selected Abschluss after these checks in order: type-specific permission,
		/// being the newest closed entry, and not carrying an AltbestandKey. Each type then follows
		/// confirm, transaction, optional signature dialog, abo calls, commit, log and success box.
		/// The refresh at the end runs after success, No or failure, but not after the early
		/// returns.
		/// </summary>
		private void btnAAOK_Click(object sender, RoutedEventArgs e)
		{
			// These flags decide which argument, if any, FillJournalComboBox receives after the
			// work.
			Boolean bInventurChanges = false;
			Boolean bJahresabschlussChanges = false;

			Abschluss abschluss = lstAbschluesse.SelectedItem as Abschluss;
			if (abschluss != null)
			{
				using (CursorManager cm = new CursorManager(this, false))
				{

					// Lifting needs Superuser or the permission matching the type: Inventur for
					// inventories, Jahresabschluss for year-end closings.
					if (abschluss.Typ == (int)AbschlussTyp.Inventur && (PermissionManager.GetPermissionSuperuser() == false) && (PermissionManager.GetPermissionInventur() == false))
					{
						TMessageBox.Show("Zum Aufheben einer Inventur Sie die Berechtigung \"Superuser\" oder \"Inventur\". Bitte melden Sie sich mit einem Benutzer mit der entsprechenden Berechtigung an!", MessageBoxImage.Warning);
						return;
					}
					if (abschluss.Typ == (int)AbschlussTyp.JahresAbschluss && (PermissionManager.GetPermissionSuperuser() == false) && (PermissionManager.GetPermissionJahresabschluss() == false))
					{
						TMessageBox.Show("Zum Aufheben eines Jahresabschlusses benötigen Sie die Berechtigung \"Superuser\" oder \"Jahresabschluss\". Bitte melden Sie sich mit einem Benutzer mit der entsprechenden Berechtigung an!", MessageBoxImage.Warning);
						return;
					}

					List<Abschluss> lstAs = lstAbschluesse.Items.OfType<Abschluss>().Where(n => n.Status == (int)AbschlussStatus.Abgeschlossen).ToList();
					// Abschlüsse that are not in status Abgeschlossen are filtered out, and the
					// first remaining list entry counts as the latest one. This relies on
					// GetAbschluesse returning the newest first. If none is closed, the
					// selection is rejected.
					if (lstAs.FirstOrDefault() != abschluss)
					{
						TMessageBox.Show("Sie können immer nur den chronologisch letzten Abschluss aufheben. Bitte heben Sie zuerst den letzten Abschluss auf!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}

					// Records with an AltbestandKey value are refused before any confirmation or
					// transaction.
					if (abschluss.AltbestandKey.HasValue == true)
					{
						TMessageBox.Show("Sie können keine Abschlüsse aus dem alten Suchtmittelnachweis aufheben!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}

					if (abschluss.Typ == (int)AbschlussTyp.JahresAbschluss)
					{
						try
						{
							if (System.Windows.MessageBoxResult.Yes == TMessageBox.Show("Möchten Sie den Jahresabschluss für das Jahr " + abschluss.Jahr.ToString() + " aufheben?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, true))
							{
								cm.ShowWait();

								// The transaction is opened before the signature dialog, so the
								// dialog runs while it is open. Returning at a refused signature
								// leaves it uncommitted and skips the refresh at the end of the
								// method.
								using (DbTransaction trans = DT.BeginTransaction(DT.ASEntities))
								{
									List<string> lNames = new List<string>();

									// lNames carries at most the signator's user name into
									// GetSignaturAufhebenDialog. The dialog is always created but
									// only shown when a signator exists; without one, lifting goes
									// ahead with no signature step.
									if (abschluss.Signator != null)
									{
										lNames.Add(abschluss.Signator.BenutzerName);
									}

									SignaturDialog sAufhebenDialog = GetSignaturAufhebenDialog(lNames);
									cm.ShowDefault();

									if (abschluss.Signator != null)
									{
										if (sAufhebenDialog.ShowDialog() != true)
										{
											cm.ShowDefault();
											TMessageBox.Show("Ohne Aufhebung der Signatur kann der Jahresabschluss nicht rückgängig gemacht werden!");
											return;
										}
									}
									cm.ShowWait();

									// For a year-end closing, DoDeleteJahresabschluss runs before
									// AbschluesseAufheben, which receives the remark text. Both
									// happen inside the open transaction and are committed
									// together.
									abo.DoDeleteJahresabschluss(abschluss);
									abo.AbschluesseAufheben(abschluss, txtAA_AufhebenBemerkung.Text);
									txtAA_AufhebenBemerkung.Clear();
									trans.Commit();
								}

								// The log entry is written after the transaction scope has closed.
								// It carries the year, AbschlussNr, the "Abschl/" number, the
								// current year and the lowest open year from UIBindingHelper.
								Utils.LogWithNewEntities("Jahresabschluss aufgehoben (" + abschluss.Jahr.ToString() + ") AbschlussNr: " + abschluss.AbschlussNr.ToString() + ", Abschl/" + abschluss.AbschlussNummer.ToString(), (int)Utils.LogEintragTyp.Jahresabschluss_Aufhebung, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());

								cm.ShowDefault();

								TMessageBox.Show("Der Jahresabschluss für das Jahr " + abschluss.Jahr.ToString() + " wurde erfolgreich aufgehoben!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								bJahresabschlussChanges = true;
							}
						}
						catch (Exception ex)
						{
							// The year-end error path resets the window cursor to Arrow and pumps
							// the message queue twice with WinForms DoEvents before logging and
							// showing the exception; the Inventur path does not.
							Cursor = System.Windows.Input.Cursors.Arrow;
							System.Windows.Forms.Application.DoEvents();
							System.Windows.Forms.Application.DoEvents();

							Utils.LogWithNewEntities("Jahresabschluss aufheben - Fehler (" + abschluss.Jahr.ToString() + ") \r\n" + ex.ToString(), (int)Utils.LogEintragTyp.Jahresabschluss_AufhebungFehler, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());
							ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Aufheben des Jahresabschlusses für das Jahr " + abschluss.Jahr.ToString());
						}
					}
					else
					{
						try
						{
							// Inventories are identified to the user by DatumStichtag instead of a
							// year.
							if (System.Windows.MessageBoxResult.Yes == TMessageBox.Show("Möchten Sie die Inventur vom " + abschluss.DatumStichtag.ToDateTimeString() + " aufheben?", "JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, true))
							{
								cm.ShowWait();

								using (DbTransaction trans = DT.BeginTransaction(DT.ASEntities))
								{
									List<string> lNames = new List<string>();

									if (abschluss.Signator != null)
									{
										lNames.Add(abschluss.Signator.BenutzerName);
									}

									SignaturDialog sAufhebenDialog = GetSignaturAufhebenDialog(lNames);
									cm.ShowDefault();

									if (abschluss.Signator != null)
									{
										if (sAufhebenDialog.ShowDialog() != true)
										{
											cm.ShowDefault();
											TMessageBox.Show("Ohne Aufhebung der Signatur kann die Inventur nicht rückgängig gemacht werden!");
											return;
										}
									}
									cm.ShowWait();

									// Unlike the year-end branch, lifting an inventory calls only
									// AbschluesseAufheben, with no preceding deletion step.
									abo.AbschluesseAufheben(abschluss, txtAA_AufhebenBemerkung.Text);
									txtAA_AufhebenBemerkung.Clear();
									trans.Commit();
								}

								Utils.LogWithNewEntities("Inventur aufgehoben (" + abschluss.DatumStichtag.ToDateTimeString() + ") AbschlussNr: " + abschluss.AbschlussNr.ToString() + ", Inv/" + abschluss.AbschlussNummer.ToString(), (int)Utils.LogEintragTyp.Inventur_Aufhebung, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());
								cm.ShowDefault();

								TMessageBox.Show("Die Inventur vom " + abschluss.DatumStichtag.ToDateTimeString() + " wurde erfolgreich aufgehoben!", "JALVORA Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								bInventurChanges = true;
							}
						}
						catch (Exception ex)
						{
							Utils.LogWithNewEntities("Inventur aufheben - Fehler (" + abschluss.DatumStichtag.ToDateTimeString() + ") \r\n" + ex.ToString(), (int)Utils.LogEintragTyp.Inventur_AufhebungFehler, UIBindingHelper.Current.GetJahrInt(), UIBindingHelper.Current.GetMinOpenJahr());
							ExceptionManager.ShowErrorWithExceptionAndOK(ex, "Fehler beim Aufheben der Inventur vom " + abschluss.DatumStichtag.ToDateTimeString());
						}

					}

					// Journal state and the can-do checks for inventory and year-end closing are
					// refreshed even when the user answered No or an exception was caught.
					jbo.ResetProperties();
					CheckCanDoInventur();
					CheckCanDoJahresabschluss();

					if (bInventurChanges)
					{
						// Inventory changes refill the journal combo box with false, year-end
						// changes with true; when nothing changed, it is not refilled.
						FillJournalComboBox(false);
					}
					else if (bJahresabschlussChanges)
					{
						FillJournalComboBox(true);
					}

					// ReloadAbschlussListe restores the old selection, and the following lines
					// override it with the first list entry before loading the details again.
					ReloadAbschlussListe();

					if (lstAbschluesse.Items.Count > 0)
					{
						lstAbschluesse.SelectedItem = lstAbschluesse.Items[0];
					}

					LoadAbschlussDetails();
				}
			}
		}

		private void rrbErsterfassung_Checked(object sender, RoutedEventArgs e)
		{
			// The IsInitialized guard skips selecting the tab while the window is still
			// initializing, when a radio button's initial Checked state can already raise this
			// handler.
			if (IsInitialized == true)
			{
				this.tiErsterfassung.IsSelected = true;
			}
		}

		private void rrbReorganisation_Checked(object sender, RoutedEventArgs e)
		{
			// The Reorganisation and Benutzer buttons leave tab selection and loading to
			// SelectTabAndLoadData.
			this.SelectTabAndLoadData(rrbReorganisation);
		}

		private void rrbBenutzer_Checked(object sender, RoutedEventArgs e)
		{
			this.SelectTabAndLoadData(rrbBenutzer);
		}

		private void rrbAbschlussAufheben_Checked(object sender, RoutedEventArgs e)
		{
			// Abschlussverwaltung selects its tab directly and then reloads the list and details,
			// with no IsInitialized guard.
			tiAbschlussverwaltung.IsSelected = true;
			LoadAbschlussAufheben();
		}
	}
}
