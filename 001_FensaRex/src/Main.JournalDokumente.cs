/*
 * Handles the journal and the document previews in the main window: it confirms receipts for the
 * selected journal rows, switches the journal's hidden filter, and keeps each booking area's
 * preview lists in step with its document viewer. Clicking an assigned list goes through
 * SelectDocumentBeleg, which waits briefly on a worker thread and then works on the UI thread.
 * Clicking a queue list goes through SelectDocumentQueue, which runs at once. Both end in
 * CheckNoDocument, which checks nine triples of booking state, preview list and viewer. That check
 * is skipped while a DocumentSelect thread operation is active, unless it is forced.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Xps.Serialization;
using System.Xml.Serialization;
using BelveDex;
using BelveDex.PflegeControls;
using DraleRia;
using BLL;
using DAL;
using DAL.ViewKlassen;
using Microsoft.Win32;
using ScanDAL;

#endregion

namespace FensaRex
{
	public partial class Main : Ribbon.Ribbon.RibbonWindow
	{
		#region RibbonControl

		/// <summary>
		/// Gathers one Beleg per distinct BelegNr among the selected rows and adds a confirmation
		/// to each. The returned number is then written to every journal row with that BelegNr, not
		/// only the selected ones. Example: rows 5 and 6 belong to B1 and row 7 to B2, and rows 6
		/// and 7 are selected; that gives two Belege, and if B1 gets confirmation 12, rows 5 and 6
		/// both get BelegConfNr 12.
		/// </summary>
		private void cmiBelegRueckbestaetigen_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				using (new CursorManager(this))
				{
					// Alle Journalzeilen
					var lstallJournal = lvJournal.Items.OfType<VWJournal>().ToList();
					// Markierte Journalzeilen
					var lstJournalsorts = lvJournal.SelectedItems.OfType<VWJournal>().OrderBy(n => n.JournalNr).ToList();
					// Liste mit Belegen
					List<Beleg> lstBelege = new List<Beleg>();
					// Alle Belegnummern der markierten Journalzeilen ermitteln
					// und zugehörige Belege aufsammeln
					var bbo = GetBelegBO(BelegArt.KorrekturBeleg, true);
					// Both paths of the inner loop break after the first row, so only the first
					// row of each BelegNr group is used to find the Beleg. If that row has no
					// position, the group adds nothing.
					foreach (var g in lstJournalsorts.GroupBy(n => n.BelegNr))
					{
						foreach (var jn in g)
						{
						    Position pos;
						    pos = jbo.GetPositionFromJournal(jn, bbo.en);
							if(pos == null)
							{
								break;
							}
							// Loads the reference on demand so that pos.Beleg is filled in before
							// it is added.
							if (!pos.BelegReference.IsLoaded)
							{
								pos.BelegReference.Load();
							}
							lstBelege.Add(pos.Beleg);
							break;
						}
					}

					foreach (Beleg b in lstBelege)
					{
						// Beleg mit Rückbestätigung versehen, bzw. Rückbestätigung protokollieren
						var newconf = bbo.AddBelegConf_Impl(b, null, Fixwerte.Parameter.WebserviceIDF);
						// Only a positive return counts as a new confirmation; zero or less leaves
						// the journal rows unchanged.
						if (newconf > 0)
						{
							// Zugehörige Journalzeilen (alle) aktualisieren
							lstallJournal.Where(n => n.BelegNr == b.BelegNr).ToList().ForEach(n => n.BelegConfNr = newconf);
						}
					}

					if(UploadManager.CurrentManager != null)
					{
						UploadManager.CurrentManager.FastMode = true;
					}

					// Refreshes the confirmation status shown in the journal after all Belege have
					// been handled.
					UpdateBelegConfStatusInJournal();
				}
			}
			catch (Exception ex)
			{
				// Shows the full exception text and then still refreshes the journal status, so
				// confirmations made before the failure appear.
				TMessageBox.Show("Fehler bei der Erstellung der Rückbestätigungszeilen:\r\n\r\n" + ex.ToString());
				using (new CursorManager(this))
				{
					UpdateBelegConfStatusInJournal();
				}
			}
		}


		#endregion


		#region Journal

		/// <summary>
		/// Each filter button clears the hidden filter before setting its own condition, so filters
		/// never stack. The three radio states are set by hand so that only one stays checked.
		/// </summary>
		private void rbJournalOhneDokument_Click(object sender, RoutedEventArgs e)
		{
			lvJournal.ClearInvisibleFilterString();
			lvJournal.SetInvisibleFilterString("Dokument=False");
			rbJournalOhneDokument.IsChecked = true;
			rbJournalNichtSignierte.IsChecked = false;
			rbJournalRegistrierte.IsChecked = false;
			SetNoJournalzeilenInfoVisibility();
		}
		private void rbJournalNichtSignierte_Click(object sender, RoutedEventArgs e)
		{
			lvJournal.ClearInvisibleFilterString();
			lvJournal.SetInvisibleFilterString("Signierte=False");
			rbJournalOhneDokument.IsChecked = false;
			rbJournalNichtSignierte.IsChecked = true;
			rbJournalRegistrierte.IsChecked = false;
			SetNoJournalzeilenInfoVisibility();
		}
		private void rbJournalRegistrierte_Click(object sender, RoutedEventArgs e)
		{
			// GESTOHLEN wird nur beim Ziehen des Filters, oder beim Neusortieren, ansonsten rein per Filter bestimmt...
			if (lvJournal.ItemsSource != null)
			{
				// Startmenge aktualisieren
				JournalHelper.PostProcessJournalGestohlen(lvJournal.ItemsSource.OfType<VWJournal>().ToList());
			}
			// Runs after the Gestohlen post-processing above, so the Registrierte filter works on
			// the updated rows.
			lvJournal.ClearInvisibleFilterString();
			lvJournal.SetInvisibleFilterString("Registrierte=True");
			rbJournalOhneDokument.IsChecked = false;
			rbJournalNichtSignierte.IsChecked = false;
			rbJournalRegistrierte.IsChecked = true;
			SetNoJournalzeilenInfoVisibility();
		}
		internal void rbJournalSignaturAlle_Click(object sender, RoutedEventArgs e)
		{
			lvJournal.ClearInvisibleFilterString();
			// An empty filter string shows all journal rows and leaves every filter button
			// unchecked.
			lvJournal.SetInvisibleFilterString("");
			rbJournalOhneDokument.IsChecked = false;
			rbJournalNichtSignierte.IsChecked = false;
			rbJournalRegistrierte.IsChecked = false;
			SetNoJournalzeilenInfoVisibility();
		}
		#endregion Journal


		#region Geschäftsbuchungen
		private void lstDokumente_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectDocumentBeleg(sender);
		}
		private void lstDokumente_MouseDown(object sender, MouseButtonEventArgs e)
		{
			SelectDocumentBeleg(sender);
		}
		private void lstDokumenteQueue_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SelectDocumentQueue(sender);
		}
		private void lstDokumenteQueue_MouseDown(object sender, MouseButtonEventArgs e)
		{
			SelectDocumentQueue(sender);
		}
		/// <summary>
		/// Finds the booking state whose preview list owns the sender, checking the assigned, queue
		/// and both trash lists. The work runs on a worker thread that sleeps 300 ms and then moves
		/// everything to the UI thread through the Dispatcher.
		/// </summary>
		private void SelectDocumentBeleg(object sender)
		{
			var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.lstDokumente.Dokumente == sender
			|| n.lstDokumente.DokumenteQueue == sender  || n.lstDokumente.DokumenteTrash == sender|| n.lstDokumente.DokumenteQueueTrash == sender);
			TThreadManager.Current.StartThread(
				new ThreadStart(new Action(() => { Thread.Sleep(300); object it = null; Type type = null; bool zugeordnet = false; this.Dispatcher.Invoke(() => 
				{
					if (sender is ListBox)
					{
						it = (sender as ListBox).SelectedItem; type = sender.GetType();
						// A document counts as assigned only when the sender is the Dokumente list
						// of its own parent preview list box.
						zugeordnet = ((sender as TListBox).plbParent != null) && ((sender as TListBox).plbParent.Dokumente == sender);
					}
					if (it is ScanDataAttached)
					{
						ScanDataAttached sda = it as ScanDataAttached;
						{
							// The document is reloaded only when the selection changes, so
							// clicking the shown item again does not load it again.
							if (currState.docBelegViewer.CurrentDocument != sda)
							{
								currState.docBelegViewer.CurrentDocument = sda;
								currState.docBelegViewer.SetDocument(sda, DocumentManager.IsResizeType(sda.Typ));
							}
							// Assigned documents pass false and the text "zum Beleg zugeordnet";
							// queued ones pass true and "in der Warteschlange". Both also pass
							// whether the database document is marked deleted.
							if (zugeordnet)
							{
								currState.docBelegViewer.SetSource("zum Beleg zugeordnet", false, sda.DBDokument != null && sda.DBDokument.IstGeloescht, currState.StateIsViewing);
							}
							else
							{
								currState.docBelegViewer.SetSource("in der Warteschlange", true, sda.DBDokument != null && sda.DBDokument.IstGeloescht, currState.StateIsViewing);
							}
						}
					}
					// Focus moves only when no drag and drop and no context menu is active. In
					// viewing mode the last focused control is restored; otherwise the first one
					// is selected.
					if (!currState.lstDokumente.IsDragDropActive
					&& !currState.lstDokumente.IsContextMenuOpen
					&& !currState.lstDokumente.IsContextMenuQueueOpen
					&& currState.Focusmanager != null)
					{
						if (currState.StateIsViewing)
						{
							currState.Focusmanager.TrySelectLastFocused();
						}
						else
						{
							currState.Focusmanager.SelectFirst(false);
						}
					}
					// Passes true so that the DocumentSelect check in CheckNoDocument, which this
					// thread's own operation may meet, does not skip the check.
					CheckNoDocument(true);
				}); })), TThreadOperation.DocumentSelect, true);
		}
		/// <summary>
		/// Runs at once on the UI thread, with no delay. It matches only the Dokumente and
		/// DokumenteQueue lists, always labels the document as queued, and always selects the first
		/// focus target.
		/// </summary>
		private void SelectDocumentQueue(object sender)
		{
			var currState = _BuchungsstatusInfo.lstBuchungsstatus.FirstOrDefault(n => n.lstDokumente.Dokumente == sender
			|| n.lstDokumente.DokumenteQueue == sender);
			object it = null; Type type = null;
			if (sender is ListBox)
			{
				it = (sender as ListBox).SelectedItem; type = sender.GetType();
			}
			if (it is ScanDataAttached)
			{
				ScanDataAttached sda = it as ScanDataAttached;
				{
					if (currState.docBelegViewer.CurrentDocument != sda)
					{
						currState.docBelegViewer.CurrentDocument = sda;
						currState.docBelegViewer.SetDocument(sda.BitmapHighRes, sda.ImageBytes, DocumentManager.IsResizeType(sda.Typ));
					}
					currState.docBelegViewer.SetSource("in der Warteschlange", true, sda.DBDokument != null && sda.DBDokument.IstGeloescht, currState.StateIsViewing);
				}
			}
			if (!currState.lstDokumente.IsDragDropActive && !currState.lstDokumente.IsContextMenuOpen && !currState.lstDokumente.IsContextMenuQueueOpen
				&& currState.Focusmanager != null)
			{
				currState.Focusmanager.SelectFirst(false);
			}
			// Not forced, so it does nothing while a DocumentSelect thread operation is still
			// active.
			CheckNoDocument();
		}
		/// <summary>
		/// The trash lists do not change the viewer; they only run the consistency check again.
		/// </summary>
		private void lstDokumenteQueueTrash_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CheckNoDocument();
		}
		private void lstDokumenteTrash_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CheckNoDocument();
		}

		/// <summary>
		/// Example: (x, null) gives true, (x, x) gives false, and (null, y) gives false.
		/// </summary>
		bool IstO1UngleichNullUndO1ungleichO2(object o1, object o2) => (o1 != null) && (o2 != o1);
		/// <summary>
		/// If both lists have a selection, any selection that is not the viewer's current document
		/// is cleared; this can clear both. If neither list has a selection, the viewer is emptied.
		/// Finally the label and the item's selection are applied again for whichever list holds
		/// the shown document.
		/// </summary>
		void CheckifSelectedDocumentExists(Buchungsstatus currState, PreviewListBox pvLB, TDocumentViewer dv)
		{
			#region Deselect both
			if (pvLB.Dokumente.SelectedItem != null && pvLB.DokumenteQueue.SelectedItem != null)
			{
				// Somehow both are selected...
				if (IstO1UngleichNullUndO1ungleichO2(pvLB.Dokumente.SelectedItem, dv.CurrentDocument))
				{
					pvLB.Dokumente.SelectedItem = null;
				}
				if (IstO1UngleichNullUndO1ungleichO2(pvLB.DokumenteQueue.SelectedItem, dv.CurrentDocument))
				{
					pvLB.DokumenteQueue.SelectedItem = null;
				}
			}
			#endregion
			// An empty list has no selected item, so this branch runs only when neither list has a
			// selection.
			if (pvLB.Dokumente.Items.Count == 0 || pvLB.Dokumente.SelectedItem == null)
			{
				if (pvLB.DokumenteQueue.Items.Count == 0 || pvLB.DokumenteQueue.SelectedItem == null)
				{
					dv.CurrentDocument = null;
					dv.SetDocument((byte[])null, (byte[])null, true);
					dv.ClearZugeordnet();
				}
			}
			if (pvLB.Dokumente.SelectedItem != null && pvLB.Dokumente.SelectedItem == dv.CurrentDocument)
			{
				currState.docBelegViewer.SetSource("zum Beleg zugeordnet", false, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);
				// ContainerFromItem gives null when no container has been created for the item,
				// hence the check before IsSelected is set.
				var sender = pvLB.Dokumente.ItemContainerGenerator.ContainerFromItem(pvLB.Dokumente.SelectedItem) as ListBoxItem;
				if (sender != null)
				{
					sender.IsSelected = true;
				}
			}
			if (pvLB.DokumenteQueue.SelectedItem != null && pvLB.DokumenteQueue.SelectedItem == dv.CurrentDocument)
			{
				currState.docBelegViewer.SetSource("in der Warteschlange", true, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);
				var sender = pvLB.DokumenteQueue.ItemContainerGenerator.ContainerFromItem(pvLB.DokumenteQueue.SelectedItem) as ListBoxItem;
				if (sender != null)
				{
					sender.IsSelected = true;
				}
			}
		}
		/// <summary>
		/// Only refreshes the source label and the deleted flag for the list whose selection is
		/// shown; no selection is changed.
		/// </summary>
		void CheckGeloeschtMarkierung(Buchungsstatus currState, PreviewListBox pvLB, TDocumentViewer dv)
		{
			if (pvLB.Dokumente.SelectedItem != null && pvLB.Dokumente.SelectedItem == dv.CurrentDocument)
			{
				currState.docBelegViewer.SetSource("zum Beleg zugeordnet", false, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);
			}
			if (pvLB.DokumenteQueue.SelectedItem != null && pvLB.DokumenteQueue.SelectedItem == dv.CurrentDocument)
			{
				currState.docBelegViewer.SetSource("in der Warteschlange", true, dv.CurrentDocument.DBDokument != null && dv.CurrentDocument.DBDokument.IstGeloescht, currState.StateIsViewing);
			}
		}

		/// <summary>
		/// Without bForce the check is left out while documents are being selected on a thread, so
		/// lists that are still being updated are not judged.
		/// </summary>
		public void CheckNoDocument(bool bForce = false)
		{
			if (!bForce)
			{
				// Während einer Aktualisierung der Listen und Threads und Exclusives NICHT
				if (TThreadManager.Current.IsActive(TThreadOperation.DocumentSelect))
				{
					return;
				}
			}

			// Each call pairs one booking area's state, its preview list and its own viewer; the
			// areas do not depend on each other.
			CheckifSelectedDocumentExists(_BuchungsstatusLB, pvLBLB, dvLieferantenBeleg);
			CheckifSelectedDocumentExists(_BuchungsstatusKB, pvLBKB, dvKundenBeleg);
			CheckifSelectedDocumentExists(_BuchungsstatusEB, pvLBEB, dvEntsorgungsBeleg);
			CheckifSelectedDocumentExists(_BuchungsstatusEE, pvLBEE, dvErsterfassungsBeleg);
			CheckifSelectedDocumentExists(_BuchungsstatusKorrB, pvLBKorrB, dvKorrBBeleg);
			CheckifSelectedDocumentExists(_BuchungsstatusInv, pvLBI, dvInventur);
			CheckifSelectedDocumentExists(_BuchungsstatusJA, pvLBJA, dvAbschluss);
			CheckifSelectedDocumentExists(_BuchungsstatusAA, pvLBAA, dvAbschlussAufheben);
			CheckifSelectedDocumentExists(_BuchungsstatusBenutzer, pvLBBenutzer, dvBenutzer);

		}
		/// <summary>
		/// Refreshes the deleted marking for the same nine areas, for example after a document's
		/// deleted state has changed.
		/// </summary>
		public void EnsureGeloeschtMarkierung()
		{
			CheckGeloeschtMarkierung(_BuchungsstatusLB, pvLBLB, dvLieferantenBeleg);
			CheckGeloeschtMarkierung(_BuchungsstatusKB, pvLBKB, dvKundenBeleg);
			CheckGeloeschtMarkierung(_BuchungsstatusEE, pvLBEE, dvErsterfassungsBeleg);
			CheckGeloeschtMarkierung(_BuchungsstatusEB, pvLBEB, dvEntsorgungsBeleg);
			CheckGeloeschtMarkierung(_BuchungsstatusKorrB, pvLBKorrB, dvKorrBBeleg);
			CheckGeloeschtMarkierung(_BuchungsstatusInv, pvLBI, dvInventur);
			CheckGeloeschtMarkierung(_BuchungsstatusJA, pvLBJA, dvAbschluss);
			CheckGeloeschtMarkierung(_BuchungsstatusAA, pvLBAA, dvAbschlussAufheben);
			CheckGeloeschtMarkierung(_BuchungsstatusBenutzer, pvLBBenutzer, dvBenutzer);
		}
		#endregion Geschäftsbuchungen



		private void tiBuchen_Selected(object sender, RoutedEventArgs e)
		{
			InitializeBuchen();
		}

		/// <summary>
		/// Every command bound here may always run.
		/// </summary>
		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#region Sonderbuchungen allgemein

		private void tiSuchtmittel_KeyDown(object sender, KeyEventArgs e)
		{
			CheckNewGeschaeftsPartnerKeydown(e);
		}
		/// <summary>
		/// Modifiers must be exactly Control, so Ctrl+Shift+N is ignored. The key is marked handled
		/// only when the permission check passes.
		/// </summary>
		void CheckNewGeschaeftsPartnerKeydown(KeyEventArgs e)
		{
			// new geschaeftspartner
			if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control && PermissionManager.GetPermissionGeschaeftspartner())
			{
				e.Handled = true;
				NewGeschaeftspartner();
			}
		}

		private void tcSonderbuchungenMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			tcSubTabControl_SelectionChanged(sender, e);
		}

		/// <summary>
		/// Only a final, non-temporary selection applies the reference, and whether that changed
		/// focus is reported back. The method always returns false.
		/// </summary>
		bool acbKorrBBelegReferenz_SelectionChanged(object sender, TExtendedAutoCompleteBox.AcbSelectionChangedEventArgs e)
		{
			if(e.IsTemporary == false)
			{
				e.FocusAlreadyChanged = KorrBReferenzSelectedValueApplied(null);
			}
			return false;
		}

		/// <summary>
		/// Looks only at generated temporary documents in the assigned list and compares their
		/// TemporaryBelegId with the Beleg's. The list's ItemsSource must be a
		/// TObservableCollection of ScanDataAttached.
		/// </summary>
		private bool CheckKorrekturbelegDokumentAlreadyGenerated(Beleg b)
		{
			var lst = ((pvLBKorrB.Dokumente.ItemsSource as TObservableCollection<ScanDataAttached>).Where(n => n.IsTemporaryGenerated)).ToList();
			var BelegId = b.GetTemporaryBelegId();
			return lst.Any(n => n.TemporaryBelegId == BelegId);
		}
		#endregion

	}
}
