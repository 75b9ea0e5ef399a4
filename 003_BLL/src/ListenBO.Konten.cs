/*
 * Builds printable list documents as XPS packages: a selective journal or control list, a voucher
 * print, or a supplier account, customer account or journal. Journal rows come either from the
 * stored JournalPositionen or from a DAL view query, are turned into JournalEintrag objects and
 * sorted. Large outputs are then split into PrintGroup chunks at page boundaries. Each chunk is
 * rendered on a separate thread inside Parallel.ForEach, and its XPS parts are collected in the
 * group's lstXPSRes before MergeXPS joins them for DisplayXPS. The flags _bCreatingJournal and
 * _bCancelCreateJournal, together with lck_Listen, let a new request cancel and wait out a running
 * one, and StatusInit reports progress.
 */
namespace BLL
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.IO.Packaging;
	using System.Windows;
	using System.Windows.Documents;

	using DAL;
	using DAL.ViewKlassen;
	using BLL.Events;

	using static DraleRia.Fixwerte;
	using System.Drawing.Printing;
	using System.Printing;

	using EO.Pdf;
	using System.ComponentModel;

	public partial class ListenBO : INotifyPropertyChanged
	{
		#region Methoden

		/// <summary>
		///  Erstellt ein normales selektives Journal ODER einen Beleg für eine massenhafte Zwischenablage (hier kann auf die einzelne Output-View nicht vertraut werden, wir müssen den Datensatz kennen)
		/// </summary>
		public void CreateSelektivesJournal_OR_CreateBeleg(bool bWithDocuments = true)
		{
			//Zuerst alle Journalzeilen als JournalEintrag-Objekte abspeichern, damit die Daten vom Kontext im Thread bekannt sind
			if (StatusInit != null)
				StatusInit(this, new StatusChangedEventArgs("Datenabruf... ", AktuelleListe, 1));
			// Each JournalPositionen entry is a pair whose Item1 and Item2 both go to
			// GetFromVWJournal, and the list keeps the positions' order.
			List<JournalEintrag> JournalZeilen = new List<JournalEintrag>();
			for (int i = 0; i < JournalPositionen.Count; i++)
				JournalZeilen.Add(JournalEintrag.GetFromVWJournal(JournalPositionen[i].Item1, JournalPositionen[i].Item2));

			DoSaveStatus();

			// The watermark stays empty whenever there are rows. An empty result gets a message by
			// list type: filter-driven lists say the filter excluded everything, and the others
			// say the period had no bookings.
			string Wasserzeichen = "";

			if (JournalZeilen.Count == 0)
			{
				if (AktuelleListe == ListenArt.SelektiverJournalDruck || AktuelleListe == ListenArt.Kontrollliste)
					Wasserzeichen = "Der aktuelle Filter schließt alle Zeilen aus!";
				else
					Wasserzeichen = "Im angegebenen Zeitraum sind keine Buchungen evident.";
			}

			#region Vorgerenderte Listen erstellen (->XPS)

			// These start as null and are passed by ref only in the voucher branch; the journal
			// branch uses its own per-thread lists.
			List<TDrawingVisual> tempVisuals = null;
			List<TDrawingContext> tempDCs = null;
			string PrevGroupHeaders = null;
            // Placeholder grouping value; it is replaced by the first row's grouping value
            // whenever at least one row exists.
            string OldValue = "////////////\\\\\\\\\\";

			#region (Subprozedur) CreateListe für Journal oder Kontrolliste (->XPS)

			if (AktuelleListe == ListenArt.SelektiverJournalDruck || AktuelleListe == ListenArt.Kontrollliste)
			{
				if (StatusInit != null)
					StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, JournalZeilen.Count));

				#region Seitenumbrüche berechnen

				// The list starts with one group, so the first rows always have a group to land in
				// even before any page break.
				List<PrintGroup> lstGrouped = new List<PrintGroup>();
				PrintGroup PG = new PrintGroup(true);
				lstGrouped.Add(PG);

				int headerheight;
				// BlockHeight is the height already used on the current page, starting with the
				// page head.
				int BlockHeight = JOURNAL_HEAD; //Kopfzeile
				if (JournalZeilen.Count > 0)
				{
					PrevGroupHeaders = JournalZeilen[0].GetGroupHeaders();
					OldValue = GetGroupingValue(JournalZeilen[0]);
				}
				
				for (int i = 0; i < JournalZeilen.Count; i++)
				{
					JournalEintrag JE = JournalZeilen[i];
					string GroupHeaders = JE.GetGroupHeaders();

					// The out value headerheight is the height this row adds; the flag tells the
					// calculation whether the group headers differ from the last group's headers.
					if (CalcJournalzeilenPageBreak(BlockHeight, OldValue, JE, GroupHeaders != PrevGroupHeaders, out headerheight))
					{
						//Neue Seite beim entv. Druck
						//Neue Teilliste beim GV-Vorschaudruck
						//Hier: BlockHeight KOMPLETT ERSETZEN!
						if (PG.GroupJE.Count > OPTIMIZATION_LINECOUNT || (PG.GroupJE.Count > 0 && GroupHeaders != PrevGroupHeaders))
						{
							PrevGroupHeaders = GroupHeaders;
							PG = new PrintGroup(true);
							lstGrouped.Add(PG);
							OldValue = GetGroupingValue(JE);
						}
						
						// The row that caused the break opens the new page, so the height restarts
						// at page head plus this row.
						BlockHeight = JOURNAL_HEAD + headerheight;
					}
					else
					{
						BlockHeight += headerheight; //Zeile noch nicht auf eigene Seite verschoben
					}

					// The row is added after any group switch, so it belongs to the newly opened
					// group when a break created one.
					PG.GroupJE.Add(JE);
				}
				#endregion

				#region Parallel zu erstellender Druck auf Seite herausbrechen + XPS erstellen
				if (StatusInit != null)
					StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, JournalZeilen.Count));
				// The selective journal has no restriction text. The print date is formatted once
				// so every part package carries the same stamp.
				string sEinschraenkung = "";
				DateTime dCreated = DateTime.Now;
				string sDruckdatum = "Druck vom " + dCreated.ToString("dd.MM.yyyy") + ", " + dCreated.ToString("HH:mm:ss");

				// The last-group flag is a reference comparison against lstGrouped.Last(), so
				// exactly one group gets true.
				Parallel.ForEach(lstGrouped, currentForEachGroup =>
				{
					Thread T = new Thread(delegate (object oArg)
					{
						List<TDrawingVisual> tempV = new List<TDrawingVisual>();
						List<TDrawingContext> tempD = new List<TDrawingContext>();

						CreateListeResult CLR = RenderJournalSelektiv(currentForEachGroup.GroupJE, Wasserzeichen, ref tempV, ref tempD, sEinschraenkung, sDruckdatum, lstGrouped.Last() == currentForEachGroup);

						// Within a group, the renderer's own results come first and the part
						// package built from its visuals is appended after them.
						currentForEachGroup.lstXPSRes.AddRange(CLR.lstResult);
						currentForEachGroup.lstXPSRes.Add(CreatePartPackage(CLR.lstVisuals, CLR.lstDCs, CLR.sEinschraenkung, CLR.bPreview, sDruckdatum));
					});
					SetThreadSettingsAndJoin(T);
				});
				// Parallel.ForEach returns only after every body has run, so MergeXPS sees the
				// lists the threads filled.
				byte[] bXPSPackage = MergeXPS(sDruckdatum, lstGrouped);
				DisplayXPS(bXPSPackage);
				#endregion
			}
			#endregion

			#region Wenn Beleg: CreateBeleg (->XPS)
			else if (AktuelleListe == ListenArt.BelegDruck)
			{
				// Cleared so documents from an earlier call are not handed to CreatePackage again.
				lstDokumenteAppend.Clear();

				// Rows are grouped by sortable voucher title and the groups ordered by that key;
				// rows inside a voucher are ordered by NEU_JournalNummer. For example, titles B2
				// and A1 render as A1 first, then B2.
				foreach (var Belege in JournalZeilen.GroupBy(n => n.GetBelegPrintTitleSortable()).OrderBy(n => n.First().GetBelegPrintTitleSortable()).ToList()) //Spezifisch für Prüfung nach sortierbarem Belegnamen (innerhalb von view verschieden?!)
				{
					RenderBelegdruck(Belege.ToList().OrderBy(n => n.NEU_JournalNummer).ToList(), Wasserzeichen, ref tempVisuals, ref tempDCs, "", false, Belege.First().GetBelegPrintTitle(), bWithDocuments);

					//Ergebnissen ein Merkmal hinterlassen, bestimmung der Druckreihefolge erst in CreatePackage!
					foreach (TDrawingVisual tempvisual in tempVisuals)
					{
						// tempVisuals keeps growing across vouchers because it is passed by ref.
						// Only items still without a Group get the current voucher title, so items
						// tagged in an earlier pass keep theirs.
						if (tempvisual.Group == null)
							tempvisual.Group = Belege.First().GetBelegPrintTitle();
					}

					foreach (TDrawingContext tempc in tempDCs)
					{
						if (tempc.Group == null)
							tempc.Group = Belege.First().GetBelegPrintTitle();
					}
				}

				// All vouchers' visuals go into one package together with lstDokumenteAppend.
				CreatePackage(tempVisuals, tempDCs, "", false, lstDokumenteAppend);
			}
			#endregion
			#endregion

			// Resets the status display with empty text once either branch has finished.
			if (StatusInit != null)
				StatusInit(this, new StatusChangedEventArgs("", AktuelleListe, 1));
		}

		/// <summary>
		/// Erstellt ein Lieferantenkonto, ein Kundenkonto oder ein Journal
		/// </summary>
		public void CreateLiefKtoORKundenKtoORJournal()
		{
			// Passing null makes the closing state come from AbschlussBO for the chosen year.
			CreateLiefKtoORKundenKtoORJournal(null);
		}

		public void CreateLiefKtoORKundenKtoORJournal(bool? bJahresabschluss = null)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			//Kontrollstelle: durch einen Abschlussklick im zweiten Durchgläufer kann dieser beendet werden
			if (_bCreatingJournal) _bCancelCreateJournal = true;
			while (_bCreatingJournal) Thread.Sleep(100);
			// Reached only after any earlier run has cleared _bCreatingJournal after being asked
			// to cancel. The cancel request is reset so it cannot abort this run, and this run
			// marks itself active.
			lock (lck_Listen)
			{
				_bCancelCreateJournal = false;
				_bCreatingJournal = true;
			}

			try
			{
			//Status in XAML setzen! (In DAL.. Monitor-Dialog)
			if (StatusInit != null)
				StatusInit(this, new StatusChangedEventArgs("Datenabruf... ", AktuelleListe, 1));

			lock (lck_Listen)
			{
				//Einschränkung abspeichern
				string sEinschraenkung = "";
				// A month value of 0 means no month filter; any other value keeps only rows of
				// that month.
				int iMonat = (int)Monat;
				#region Datenabruf + Einschränkungsspeicherung + Liste einmalig berechnen
				List<VWJournal> JournalZeilenUngefiltert = null;
				// Stays 0 and is passed to every GetJournal call below.
				byte bEF_Id = 0;

				// The restriction text gains the supplier or customer text only when a specific
				// number is selected.
				if (AktuelleListe == ListenArt.Lieferantenkonto)
				{
					if (LiefNr != null) //Abfragen für welches LiefNr?
					{
						JournalZeilenUngefiltert = DAL.ViewAccess.GetJournal(Jahr, -1, LiefNr.Value, bEF_Id).ToList();
						BLLExtensionMethods.AddToSeperatedString(ref sEinschraenkung, LieferantText, ",");
					}
					else
						JournalZeilenUngefiltert = DAL.ViewAccess.GetJournal(Jahr, -1, -2, bEF_Id).ToList();
				}
				else if (AktuelleListe == ListenArt.Kundenkonto)
				{
					if (KundenNr != null) //Abfragen für welches KundenNr?
					{
						JournalZeilenUngefiltert = DAL.ViewAccess.GetJournal(Jahr, KundenNr.Value, -1, bEF_Id).ToList();
						BLLExtensionMethods.AddToSeperatedString(ref sEinschraenkung, KundeText, ",");
					}
					else
						JournalZeilenUngefiltert = DAL.ViewAccess.GetJournal(Jahr, -2, -1, bEF_Id).ToList();
				}
				else
					JournalZeilenUngefiltert = DAL.ViewAccess.GetJournal(Jahr, -1, -1, bEF_Id).ToList();

				if (iMonat != 0)
				{
					// For example, iMonat = 3 keeps only rows dated in March, and the restriction
					// text gains the month name followed by Jahr.
					JournalZeilenUngefiltert = JournalZeilenUngefiltert.Where(n => n.Datum.Month == iMonat).ToList();
					BLLExtensionMethods.AddToSeperatedString(ref sEinschraenkung, GetMonthName(Monat) + " " + Jahr, ",");
				}
				
				// Post-processing and voucher text run on the view rows before conversion, so the
				// JournalEintrag objects below are built from processed rows.
				JournalHelper.PostProcessJournalData(JournalZeilenUngefiltert);
				JournalHelper.CalculateBelegText(JournalZeilenUngefiltert);
				
				DoSaveStatus();
				#endregion

				#region Topitems abspeichern
				List<JournalEintrag> JournalZeilen = new List<JournalEintrag>();
				for (int i = 0; i < JournalZeilenUngefiltert.Count; i++)
				{
					VWJournal V = JournalZeilenUngefiltert[i];
					// Unlike the selective path, no second value is passed for these rows.
					JournalZeilen.Add(JournalEintrag.GetFromVWJournal(V, null));
				}
				#endregion

				//Sortierung: Belegname und Belegnummer + Gruppierung für teilw. Linien
				JournalZeilen = DoSortAndGroup(JournalZeilen);

				// Customer rows without a partner name are dropped after sorting; the watermark
				// then separates the no-customer-selected case.
				if (AktuelleListe == ListenArt.Kundenkonto)
					JournalZeilen.RemoveAll(n => string.IsNullOrWhiteSpace(n.NEU_GPName));

				string Wasserzeichen = "";
				if (JournalZeilen.Count == 0)
				{
					if (AktuelleListe == ListenArt.Kundenkonto && KundenNr == null)
						Wasserzeichen = "Im angegebenen Zeitraum sind keine Buchungen mit Kundennamen evident.";
					else
						Wasserzeichen = "Im angegebenen Zeitraum sind keine Buchungen evident.";
				}

				DateTime dNow = DateTime.Now;
				string sDruckdatum = "Druck vom " + dNow.ToString("dd.MM.yyyy") + ", " + dNow.ToString("HH:mm:ss");

				#region Vorgerenderte Lieferantenkonto/Kundenkonto/Journal/Kontrollliste erstellen (-> XPS)

				List<TDrawingVisual> tempVisuals = null;
				List<TDrawingContext> tempDCs = null;
				string PrevGroupHeaders = null;
                string OldValue = "////////////\\\\\\\\\\";
				#region (Subprozedur) CreateListe für Lieferantenkonto/Kundenkonto/Journal (-> XPS)
				// A value from the caller wins; otherwise the year's closing state is used, so the
				// value is never null when the render methods read .Value.
				bJahresabschluss = bJahresabschluss ?? AbschlussBO.IsAbgeschlossen(Jahr);

				if (AktuelleListe == ListenArt.Kundenkonto)
				{
					// False means the run was cancelled, so SaveFilter is skipped; the finally
					// block still clears the active flag.
					if (!RootRenderKundenkonto(bJahresabschluss, sEinschraenkung, JournalZeilen, Wasserzeichen, sDruckdatum, ref tempVisuals, ref tempDCs, ref PrevGroupHeaders, ref OldValue))
						return;
				}

				else if (AktuelleListe == ListenArt.Lieferantenkonto)
				{
					if (!RootRenderLieferantenkonto(bJahresabschluss, sEinschraenkung, JournalZeilen, Wasserzeichen, sDruckdatum, ref tempVisuals, ref tempDCs, ref PrevGroupHeaders, ref OldValue))
						return;
				}
				else if (AktuelleListe == ListenArt.Journal)
				{
					if (!RootRenderJournal(bJahresabschluss, sEinschraenkung, JournalZeilen, Wasserzeichen, sDruckdatum, ref tempVisuals, ref tempDCs, ref PrevGroupHeaders, ref OldValue))
						return;
				}
				#endregion
				#endregion

				#region Letzten Filter speichern
				// The filter is saved only after a render that was not cancelled.
				SaveFilter();
				#endregion
			}
			}
			finally
			{
				// Runs on every exit path, including exceptions and early returns, so a waiting
				// caller stops polling.
				_bCreatingJournal = false;
			}
			sw.Stop();
		}

		/// <summary>
		/// First tries a preview render of all rows while CurrentPageNumber is below
		/// PREVIEW_PAGECOUNT; if that reports no further pages, the method returns true. Otherwise
		/// it splits the rows with DoVorberechnungJournal, renders each group without preview,
		/// merges and displays. It returns false only on cancellation.
		/// </summary>
		private bool RootRenderKundenkonto(bool? bJahresabschluss, string sEinschraenkung, List<JournalEintrag> JournalZeilen, string Wasserzeichen, string sDruckdatum, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs, ref string PrevGroupHeaders, ref string OldValue)
		{
			if (CurrentPageNumber < PREVIEW_PAGECOUNT && !RenderKundenkonto(JournalZeilen, Wasserzeichen, ref tempVisuals, ref tempDCs, sEinschraenkung, sDruckdatum, bJahresabschluss.Value, true).MorePages)
				return true;

			//Statusänderung setzen (wichtig für komplette DB-Druck-Operation) -> in der DAL!
			if (StatusInit != null)
				StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, JournalZeilen.Count));

			List<PrintGroup> lstGrouped = new List<PrintGroup>();
			// Fills lstGrouped and advances the shared header and grouping values passed by ref.
			DoVorberechnungJournal(JournalZeilen, ref PrevGroupHeaders, ref OldValue, bJahresabschluss.Value, lstGrouped);

			Parallel.ForEach(lstGrouped, currentForEachGroup =>
			{
				Thread T = new Thread(delegate (object oArg)
				{
					List<TDrawingVisual> tempV = new List<TDrawingVisual>();
					List<TDrawingContext> tempD = new List<TDrawingContext>();

					CreateListeResult CLR = RenderKundenkonto(currentForEachGroup.GroupJE, Wasserzeichen, ref tempV, ref tempD, sEinschraenkung, sDruckdatum, bJahresabschluss.Value, false);

					currentForEachGroup.lstXPSRes.AddRange(CLR.lstResult);
					currentForEachGroup.lstXPSRes.Add(CreatePartPackage(CLR.lstVisuals, CLR.lstDCs, CLR.sEinschraenkung, CLR.bPreview, sDruckdatum));
				});
				SetThreadSettingsAndJoin(T);
			});
			
			// Cancellation is checked after all groups are rendered and again after merging; the
			// method clears the active flag itself and nothing is displayed.
			if (_bCancelCreateJournal)
			{
				_bCreatingJournal = false;
				return false;
			}

			byte[] bXPSPackage = MergeXPS(sDruckdatum, lstGrouped);
			if (_bCancelCreateJournal)
			{
				_bCreatingJournal = false;
				return false;
			}
			DisplayXPS(bXPSPackage);
			return true;
		}

		private bool RootRenderLieferantenkonto(bool? bJahresabschluss, string sEinschraenkung, List<JournalEintrag> JournalZeilen, string Wasserzeichen, string sDruckdatum, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs, ref string PrevGroupHeaders, ref string OldValue)
		{
			// Same preview shortcut as the customer account: the second render condition is
			// evaluated only while the page number is below PREVIEW_PAGECOUNT.
			if (CurrentPageNumber < PREVIEW_PAGECOUNT && !RenderLieferantenkonto(JournalZeilen, Wasserzeichen, ref tempVisuals, ref tempDCs, sEinschraenkung, sDruckdatum, bJahresabschluss.Value, true).MorePages)
				return true;

			//Statusänderung setzen (wichtig für komplette DB-Druck-Operation) -> in der DAL!
			if (StatusInit != null)
				StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, JournalZeilen.Count));

			List<PrintGroup> lstGrouped = new List<PrintGroup>();
			DoVorberechnungJournal(JournalZeilen, ref PrevGroupHeaders, ref OldValue, bJahresabschluss.Value, lstGrouped);

			Parallel.ForEach(lstGrouped, currentForEachGroup =>
			{
				// Checks the cancel flag before starting each group's thread and again before
				// packaging, so a cancelled run does less work. Any partial results are discarded
				// by the check after the loop.
				if (!_bCancelCreateJournal)
				{
					Thread T = new Thread(delegate (object oArg)
					{
						List<TDrawingVisual> tempV = new List<TDrawingVisual>();
						List<TDrawingContext> tempD = new List<TDrawingContext>();

						CreateListeResult CLR = RenderLieferantenkonto(currentForEachGroup.GroupJE, Wasserzeichen, ref tempV, ref tempD, sEinschraenkung, sDruckdatum, bJahresabschluss.Value, false);

						currentForEachGroup.lstXPSRes.AddRange(CLR.lstResult);
						if (!_bCancelCreateJournal)
							currentForEachGroup.lstXPSRes.Add(CreatePartPackage(CLR.lstVisuals, CLR.lstDCs, CLR.sEinschraenkung, CLR.bPreview, sDruckdatum));
					});
					SetThreadSettingsAndJoin(T);
				}
			});

			if (_bCancelCreateJournal)
			{
				_bCreatingJournal = false;
				return false;
			}

			byte[] bXPSPackage = MergeXPS(sDruckdatum, lstGrouped);
			DisplayXPS(bXPSPackage);
			return true;
		}

		private bool RootRenderJournal(bool? bJahresabschluss, string sEinschraenkung, List<JournalEintrag> JournalZeilen, string Wasserzeichen, string sDruckdatum, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs, ref string PrevGroupHeaders, ref string OldValue)
		{
			if (CurrentPageNumber < PREVIEW_PAGECOUNT && !RenderJournal(JournalZeilen, Wasserzeichen, ref tempVisuals, ref tempDCs, sEinschraenkung, sDruckdatum, bJahresabschluss.Value, true).MorePages)
				return true;

			//Statusänderung setzen (wichtig für komplette DB-Druck-Operation) -> in der DAL!
			if (StatusInit != null)
				StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, JournalZeilen.Count));

			List<PrintGroup> lstGrouped = new List<PrintGroup>();
			// Splits the rows the same way as the other account lists, using the caller's closing
			// state.
			DoVorberechnungJournal(JournalZeilen, ref PrevGroupHeaders, ref OldValue, bJahresabschluss.Value, lstGrouped);

			Parallel.ForEach(lstGrouped, currentForEachGroup =>
			{
				if (!_bCancelCreateJournal)
				{
					Thread T = new Thread(delegate (object oArg)
					{
						List<TDrawingVisual> tempV = new List<TDrawingVisual>();
						List<TDrawingContext> tempD = new List<TDrawingContext>();

						CreateListeResult CLR = RenderJournal(currentForEachGroup.GroupJE, Wasserzeichen, ref tempV, ref tempD, sEinschraenkung, sDruckdatum, bJahresabschluss.Value, false);

						currentForEachGroup.lstXPSRes.AddRange(CLR.lstResult);
						currentForEachGroup.lstXPSRes.Add(CreatePartPackage(CLR.lstVisuals, CLR.lstDCs, CLR.sEinschraenkung, CLR.bPreview, sDruckdatum));
					});
					SetThreadSettingsAndJoin(T);
				}
			});
			
			// Only the cancel check after the loop makes the method return false.
			if (_bCancelCreateJournal)
			{
				_bCreatingJournal = false;
				return false;
			}

			byte[] bXPSPackage = null;
			bXPSPackage = MergeXPS(sDruckdatum, lstGrouped);
			// A cancel that arrives during MergeXPS suppresses the display, yet the method still
			// returns true, so the caller goes on to SaveFilter.
			if (!_bCancelCreateJournal) DisplayXPS(bXPSPackage);
			return true;
		}
		#endregion
	}
}
