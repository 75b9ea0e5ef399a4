/*
 * Builds a stock list of controlled substances as of Stichtag, draws it onto A4 drawing pages and
 * turns those pages into an XPS document. CreateBestandsliste loads and filters StaerkeStueck
 * entities while holding a lock on DT.ASEntities, pairs each one with its stock row, and merges
 * pairs into BestandslistenEintrag rows. CreateBestandsListeVisuals lays those rows out on pages
 * through CreateNewEmptyVisual and DrawUeberschriften_Bestandsliste. In store mode a call with
 * true leaves the pages open in tempVisualsStore and tempDCsStore, and a later call with false
 * adds to them and packages everything. CreatePackage stamps the footer on each page, closes the
 * contexts and writes XPS into the _ms and _package fields, which GetXpsDocument and
 * GetDocumentBytes read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using DraleRia;
using DraleRia.Sorter;
using BLL.BOs;
using BLL.Events;
using BLL.XPSOpt;
using DAL;
using DAL.ViewKlassen;
using WebDAL;

namespace BLL
{
	public partial class ListenBO : INotifyPropertyChanged
	{		
		#region Bestandsliste

		public void CreateBestandsliste(bool? Jahresabschluss = null, bool? bUseStoreMode = null)
		{
			// The whole load, filter and aggregation runs under a lock on the shared context, so
			// the Load and Refresh calls below never overlap with other users of DT.ASEntities;
			// SaveFilter runs after the lock is released.
			lock (DT.ASEntities)
			{
				#region Laden, Korrigieren der Liste der Suchtmittel

				List<StaerkeStueck> StaerkenAndStücke = (
						from p in DT.ASEntities.StaerkeStueck
						select p)
						.ToList();

				// Extensionmethods greifen hier nicht, weil die Methode Load im DataContext ausgerufen wird.
				foreach (StaerkeStueck s in StaerkenAndStücke)
				{
					// The loop and filters below read s.Suchtmittel, so the reference is loaded
					// first when the context has not loaded it yet.
					if (!s.SuchtmittelReference.IsLoaded)
					{
						s.SuchtmittelReference.Load();
					}
					// StoreWins overwrites the cached entity values with database values, so
					// pending changes in the context do not show up in the stock list.
					DT.ASEntities.Refresh(RefreshMode.StoreWins, s);	
				}

				// Flunis sind längst nicht mehr im Einsatz
				StaerkenAndStücke = (
					from n in StaerkenAndStücke
					where !n.Suchtmittel.Flunitrazepam
					select n)
					.ToList();

				#endregion Laden, Korrigieren der Liste der Suchtmittel

				// Collects the texts of the active filters, which are printed in the page header
				// and appended to the footer by GetFooter.
				string Einschraenkung = "";
				List<StaerkeStueck> tempStaerkenUndStuecke = StaerkenAndStücke.ToList();			

				DoSaveStatus();					

				// Sortieren der Suchtmittel
				try
				{					
					// Any exception thrown by ComparePG is swallowed, so a failing comparison
					// never aborts the list.
					tempStaerkenUndStuecke.Sort(this.ComparePG);
				}
				catch { }

				// Restricts the list to one substance when SMNr is set; together with the
				// StaerkeDisplay filter below, both restrictions apply at once and both texts end
				// up in Einschraenkung.
				if (SMNr != null)
				{
					BLLExtensionMethods.AddToSeperatedString(ref Einschraenkung, SuchtmittelText, "");
					StaerkenAndStücke = (
						from p in StaerkenAndStücke
						where p.Suchtmittel.SuchtmittelNr == SMNr
						select p)
						.ToList();
				}
				if (StaerkeDisplay != null)
				{
					BLLExtensionMethods.AddToSeperatedString(ref Einschraenkung, StaerkeDisplay, "");
					StaerkenAndStücke = (
						from p in StaerkenAndStücke
						where p.StaerkeDisplay == StaerkeDisplay
						select p)
						.ToList();
				}

				#region Settings

				List<SimpleKeyValuePair<StaerkeStueck, decimal>> skvp = new List<SimpleKeyValuePair<StaerkeStueck, decimal>>();

				// Stock rows as of Stichtag; below, each StaerkeStueck is matched to the first row
				// with the same StaerkeStueckNr.
				List<VWLagerstand> vwls = BusinessObjectFactory.CreateLagerstandBO().GetLagerstand(Stichtag, -1, -1);

				// Aufbereiten der Bestandsliste
				foreach (StaerkeStueck StcSuchtmittel in StaerkenAndStücke)
				{
					VWLagerstand lsx = vwls.FirstOrDefault(n => n.StaerkeStueckNr == StcSuchtmittel.StaerkeStueckNr);

					// Entries without a stock row are dropped entirely, so they never reach the
					// printed list.
					if (lsx != null && StcSuchtmittel.Suchtmittel.Flunitrazepam == false)
						skvp.Add(new SimpleKeyValuePair<StaerkeStueck, decimal>(StcSuchtmittel, lsx.Anzahl));
				}

				// The loop below merges only consecutive pairs with the same SuchtmittelNr and
				// Staerke, so this ordering decides which pairs end up summed into one line.
				skvp.Sort(StaerkeStueckFGS.CompareSMStaerkenAndStueckKVP);

				#endregion

				List<BestandslistenEintrag> bestaende = new List<BestandslistenEintrag>();

				// These start values match no real entry, so the first pair always opens a new
				// line.
				int lastSMNr = -1;
				string lastStaerke = "//////";
				BestandslistenEintrag be = null;

				for (int i = 0; i < skvp.Count; i++)
				{
					// With StkSummen on, all pack sizes of one substance and strength become a
					// single line holding StueckZahl times stock count; for example 3 packs of 10
					// and 2 packs of 20 give 30 + 40 = 70.
					if (skvp[i].Key.Suchtmittel.IstAnbruchZulaessig &&
						StkSummen == true) //Wenn das Suchtmittel einen Anbruch zulässt und die Stücksumme eingestellt ist
					{
						if (lastSMNr != skvp[i].Key.Suchtmittel.SuchtmittelNr ||
							lastStaerke != skvp[i].Key.Staerke)
						{
							be = new BestandslistenEintrag();
							be.BestandOutput = 0;
							be.EinheitOutput = skvp[i].Key.Suchtmittel.Einheit;
							be.GesamtBezeichnung = skvp[i].Key.Suchtmittel.Bezeichnung + ' ' +
								skvp[i].Key.StaerkeDisplay + " ... Stücksumme";
							be.IsSubstanz = skvp[i].Key.Suchtmittel.IsSubstanz;
							be.Staerke = skvp[i].Key.Staerke;
							

							bestaende.Add(be);
						}
						// The cast drops any fractional part of StueckZahl, so 2.5 counts as 2.
						int x = (int)skvp[i].Key.StueckZahl;
						decimal vol = (decimal)x * skvp[i].Value;
						be.BestandOutput += vol;
					}
					else
					{
						// Every other pair gets its own line with the stock count as it is.
						be = new BestandslistenEintrag();
						be.BestandOutput = skvp[i].Value;
						be.EinheitOutput = skvp[i].Key.Suchtmittel.Einheit;
						be.GesamtBezeichnung = skvp[i].Key.GesamtBezeichnung;
						be.IsSubstanz = skvp[i].Key.Suchtmittel.IsSubstanz;
						be.Staerke = skvp[i].Key.Staerke;
						be.StueckZahl = skvp[i].Key.StueckZahl;
						// This assignment replaces the Einheit set three lines above, so the unit
						// printed comes from LagerstandInfo.GetEinheit.
						be.EinheitOutput = LagerstandInfo.GetEinheit(skvp[i].Key);

						bestaende.Add(be);
					}

					// Tracked for both branches, so a pair that is not summed still counts as the
					// predecessor for the next comparison.
					lastSMNr = skvp[i].Key.Suchtmittel.SuchtmittelNr;
					lastStaerke = skvp[i].Key.Staerke;
				}

				string Wasserzeichen = "";

				// Any is false for an empty list too, so no entries and only-zero entries both get
				// this watermark; this check runs first, so a future date with no stock shows this
				// text rather than the future-date one.
				if (!bestaende.Any(n => n.BestandOutput != 0))
				{
					Wasserzeichen = "Zum angegebenen Datum sind keine Suchtmittelbestände evident.";
				}
				else if (Stichtag.Date > DateTime.Now.Date)
				{
					// For a future Stichtag the rows are discarded and only header and watermark
					// are printed.
					bestaende.Clear();
					Wasserzeichen = "Die Bestandsliste kann nicht für ein zukünftiges Datum berechnet werden.";
				}

				// When no Jahresabschluss value is passed, AbschlussBO decides it from the year of
				// Stichtag.
				CreateBestandsListeVisuals(bestaende, Wasserzeichen, Einschraenkung, Jahresabschluss ?? AbschlussBO.IsAbgeschlossen(Stichtag.Year), bUseStoreMode);
			}

			SaveFilter();
		}

		private void CreateBestandsListeVisuals(List<BestandslistenEintrag> bestaende, string Wasserzeichen, string sEinschraenkung, bool bJahresAbschluss, bool? bUseStoreMode = null)
		{
			Pen pLine1 = new Pen(Brushes.Black, 0.5);
			Pen pLine2 = new Pen(Brushes.Black, 1);

			int iPosY = 0;

			int iMax = bestaende.Count;
			int iC = 0;

			// Progress is reported every PercentNotify percent of the rows; for example 250 rows
			// at 10 percent give a step of 25. A result of 0 is raised to 1, so the modulo below
			// never divides by zero.
			int GroupBreak = Convert.ToInt32(iMax * this.PercentNotify / 100);
			if (GroupBreak == 0)
				GroupBreak = 1;

			List<TDrawingVisual> tempVisuals;
			List<TDrawingContext> tempDCs;

			// true starts new store lists and keeps them in the fields, false continues on the
			// stored lists from an earlier true call, and null uses private lists.
			if (bUseStoreMode == true)
			{
				this.tempVisualsStore = tempVisuals = new List<TDrawingVisual>();
				this.tempDCsStore = tempDCs = new List<TDrawingContext>();
			}
			else if (bUseStoreMode == false)
			{
				tempVisuals = tempVisualsStore;
				tempDCs = tempDCsStore;
			}
			else
			{
				tempVisuals = new List<TDrawingVisual>();
				tempDCs = new List<TDrawingContext>();
			}			

			TDrawingVisual v = null;
			TDrawingContext cx = null;

			foreach (BestandslistenEintrag be in bestaende)
			{
				// A new page is opened when the next row would reach MAX_HEIGHT or no page exists
				// yet; the header then sets iPosY to the first row position.
				if (iPosY + 15 >= MAX_HEIGHT || cx == null)
				{
					CreateNewEmptyVisual(tempVisuals, tempDCs, ref v, ref cx);
					iPosY = DrawUeberschriften_Bestandsliste(pLine2, iPosY, cx, bJahresAbschluss, sEinschraenkung);
				}

				// Rows with zero stock are skipped without drawing anything; negative stock is
				// printed in red.
				if (be.BestandOutput != 0)
				{
					Brush b = Brushes.Black;
					if (be.BestandOutput < 0)
						b = Brushes.Red;

					#region Bezeichnung

					cx.DrawText(R.GetText(be.GesamtBezeichnung, false, false, 12, b), new Point(40, iPosY));
					if (be.BestandOutput != 0)
					{
						if (!be.IsSubstanz)
						{
							#region Nicht-Substanz

							cx.DrawText(R.GetGZ(be.BestandOutput, b, false), new Point(660, iPosY));

							#endregion
						}
						else
						{
							#region Substanz

							string s = string.Format("{0:F3}", be.BestandOutput);
							// Substances draw both GetGZ and GetNK output at the same point, while
							// the other branch draws only GetGZ.
							cx.DrawText(R.GetGZ(be.BestandOutput, b, false), new Point(660, iPosY));
							cx.DrawText(R.GetNK(be.BestandOutput, b), new Point(660, iPosY));

							#endregion
						}
						cx.DrawText(R.GetText(be.EinheitOutput, false, false, 11, b), new Point(695, iPosY));
					}
					
					// Each row takes DEFAULT_LINE_HEIGHT plus a separator line and 2 extra units.
					iPosY += DEFAULT_LINE_HEIGHT;
					cx.DrawLine(pLine1, new Point(40, iPosY), new Point(720, iPosY));
					iPosY += 2;

					#endregion

					iC++;

					if ((iC % GroupBreak) == 0)
					{
						if (StatusChanged != null)
							StatusChanged(this, new StatusChangedEventArgs(
								"Suchtmittelbestand, Seite " + tempVisuals.Count.ToString(), (((double)iC / iMax) * 100), AktuelleListe));
					}

					// When the page is full, its watermark is drawn now, because the next row will
					// open a new page and leave this context behind.
					if (iPosY + 15 >= MAX_HEIGHT || cx == null)
					{
						DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
					}
				}
			}
			// cx is still null only when bestaende is empty, so this adds one page with header,
			// and the output always has at least one page.
			if (cx == null)
			{
				if (StatusChanged != null)
					StatusChanged(this, new StatusChangedEventArgs("Suchtmittelbestand, Seite 1/1", 100, AktuelleListe));

				CreateNewEmptyVisual(tempVisuals, tempDCs, ref v, ref cx);				
				iPosY = DrawUeberschriften_Bestandsliste(pLine2, iPosY, cx, bJahresAbschluss, sEinschraenkung);
			}

			// The last page gets its watermark here, as the check inside the loop only covers full
			// pages.
			DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

			if (StatusChanged != null)
				StatusChanged(this, new StatusChangedEventArgs("Suchtmittelbestand", 100, AktuelleListe));

			// Pages without a group get B for a finished list and A while storing; CreatePackage
			// numbers the pages of each group separately. Only the non-storing path packages the
			// pages and clears the store fields.
			if (bUseStoreMode != true)
			{
				foreach (TDrawingContext tDC in tempDCs)
				{
					if (string.IsNullOrEmpty(tDC.Group))
						tDC.Group = "B";
				}

				CreatePackage(tempVisuals, tempDCs, sEinschraenkung, false);
				SaveFilter();

				this.tempVisualsStore = null;
				this.tempDCsStore = null;
			}
			else
			{
				foreach (TDrawingContext tDC in tempDCs)
				{
					if (string.IsNullOrEmpty(tDC.Group))
						tDC.Group = "A";
				}
			}
		}

		private int DrawUeberschriften_Bestandsliste(Pen pLine1, int iPosY, TDrawingContext cx, bool bJahresAbschluss, string sEinschraenkung)
		{
			// The incoming position is ignored; every header starts at the top of the page.
			iPosY = 0;
			cx.DrawText(R.GetText(Fixwerte.Anschrift, false, true, 16), new Point(720, iPosY));
			iPosY = ANSCHRIFT_HEIGHT;

			Brush grau = new SolidColorBrush(Color.FromRgb(90, 90, 90));
			cx.DrawText(R.GetText("Suchtmittelbestand per " + Stichtag.ToString("dd.MM.yyyy"), true, false, 20, grau), new Point(40, iPosY));

			// The Jahresabschluss line only appears when the list is for 31 December, and it moves
			// the rest of the header down by 25.
			if (bJahresAbschluss && Stichtag.Month == 12 && Stichtag.Day == 31)
			{
				iPosY += 25;
				cx.DrawText(R.GetText("Jahresabschluss", true, false, 20, grau), new Point(40, iPosY));
			}

			iPosY += 40;

			if (!string.IsNullOrWhiteSpace(sEinschraenkung))
			{
				cx.DrawText(R.GetText("Eingeschränkt auf " + sEinschraenkung, true, false, 12), new Point(40, iPosY - 1));
			}

			cx.DrawText(R.GetText("Bestand", false, true, 12), new Point(720, iPosY - 1));
			iPosY += JOURNAL_HEADER_HEIGHT;

			cx.DrawLine(pLine1, new Point(40, iPosY), new Point(720, iPosY));
			iPosY += 2;

			// Returns the y position just below the header separator, where the first row goes.
			return iPosY;
		}

		private string GetSortierung()
		{
			// Returns the sorting text for the footer center, which is empty for lists that have
			// no selectable order and for unknown Sortierung values.
			if (AktuelleListe == default(ListenArt))
				return "";

			if (AktuelleListe == ListenArt.SelektiverJournalDruck)
				return BLLExtensionMethods.TopCharsDots("sort. nach: " + SortierungsText, 50);

			if (AktuelleListe == ListenArt.BelegDruck || AktuelleListe == ListenArt.Kontrollliste
				|| AktuelleListe == ListenArt.Importfehlerbericht)
				return "";

			if (AktuelleListe == ListenArt.Rezeptkontrolle)
				return "";

			if (Sortierung == 1)
				return "in Erfassungsreihenfolge";
			if (Sortierung == 2)
				return "nach Datum";
			if (Sortierung == 3)
				return "nach Beleg";

			return "";
		}

		private void CreatePackage(List<TDrawingVisual> visuals, List<TDrawingContext> dcs, string sEinschraenkung,
			bool bPreview, List<DAL.Dokument> lstDokumenteAppend = null)
		{
			// InitConsts is called before any page is drawn, and a null page list is replaced by
			// one empty page, so a document always has a page.
			InitConsts();

			if (visuals == null)
			{
				visuals = new List<TDrawingVisual>();
				visuals.Add(new TDrawingVisual());

				dcs = new List<TDrawingContext>();
				dcs.Add(visuals.Last().RenderOpen());
			}

			// Cover sheets and signature agreements get no footer, and their drawing contexts are
			// not closed here.
			if (AktuelleListe != ListenArt.Deckblatt && AktuelleListe != ListenArt.Signaturvereinbarung)
			{
				sEinschraenkung = GetFooter(sEinschraenkung);
				string sSortierung = GetSortierung();

				DateTime dtNow = DateTime.Now;

				int page = 1;
				int pagesingroup = 1;
                // The start value equals no real group, so the first page always starts a group,
                // and page numbering restarts at every group change with the page total counted
                // only within that group.
                string group = "xx";

                string notification = GetDokumentUeberschrift() + " Aufbereitung ...  ";
				for (int i = 0; i < dcs.Count; i++)
				{
					if (group != null && group != dcs[i].Group)
					{
						group = dcs[i].Group;
						page = 1;
						pagesingroup = dcs.Count(n => n.Group == group);
					}

                    if (i % 10 == 0 || i == dcs.Count)
					{
						if (StatusChanged != null)
							StatusChanged(this, new StatusChangedEventArgs(notification + i.ToString(), (i / dcs.Count), AktuelleListe));
					}

					dcs[i].c.DrawText(R.GetText("Druck vom " + dtNow.ToString("dd.MM.yyyy")
						+ ", " + dtNow.ToString("HH:mm:ss") + sEinschraenkung), new Point(40, 1030));
					// In preview the total page count is shown as a question mark.
					dcs[i].c.DrawText(R.GetText("Seite " + (page++).ToString() + " von " + (bPreview ? "?" : pagesingroup.ToString()), false, true),
						new Point(720, 1030));
					var tx = R.GetText(sSortierung);
					tx.TextAlignment = TextAlignment.Center;
					dcs[i].c.DrawText(tx, new Point(360, 1030));
					DrawDemo(dcs[i], this, Abschluss == null);

					// Each context is closed after its footer is drawn; the page content then
					// becomes final before serialization.
					dcs[i].c.Close();
				}
			}

			// With documents to append, the pages become one XPS part, each stored document is
			// added from DocumentManager, and all of it is merged in memory and displayed;
			// otherwise the XPS goes into _ms and subscribers of DocumentEvent get it.
			if (lstDokumenteAppend != null)
			{
				var p1 = VisualsToXPSPart(visuals, bPreview);

				visuals.Clear();
				dcs.Clear();

                var printGroup = new PrintGroup(false);
                printGroup.lstXPSRes.Add(p1);

                foreach (var d in lstDokumenteAppend)
                {
                    var tpl = DocumentManager.GetDocument(d.DokumentDBInfo, d.DokumentdatenId);
                    XPSResult xpsRes = new XPSResult();
                    xpsRes.ResultBytes = tpl.Item1;
                    xpsRes.IstDemo = d.IstDemo;

                    printGroup.lstXPSRes.Add(xpsRes);
                }

				using (var ms = new MemoryStream())
				{
                    var zipMgr = new ZipManager(ms);

					var lstPrintGroups = new List<PrintGroup>();
                    lstPrintGroups.Add(printGroup);

					int pageCount = MergePages(null, lstPrintGroups, null, ms, zipMgr);

					CreateMasterDocument(zipMgr, pageCount);

					zipMgr.Close();

					var bytes = ms.ToArray();
					DisplayXPS(bytes, bPreview);
				}
			}
			else
			{
				VisualsToXPS(visuals, bPreview);

				if (DocumentEvent != null)
				{
					DocumentEvent(this, new ListenEventArgs(GetXpsDocument(), AktuelleListe, bPreview, this));
				}
			}

			visuals.Clear(); dcs.Clear();
		}

		private string GetFooter(string sEinschraenkung)
		{
			if (AktuelleListe == ListenArt.Journal || AktuelleListe == ListenArt.Suchtmittelkonto
				|| AktuelleListe == ListenArt.Kundenkonto || AktuelleListe == ListenArt.Lieferantenkonto)
			{
				sEinschraenkung = "";
			}
			else
			{
				// The parameter text is added to the footer with a prefix only when filters are
				// present and a list type is set; journal and account lists never print it.
				if (sEinschraenkung.Length > 0 && AktuelleListe != default(ListenArt))
					sEinschraenkung = ". Parameter: " + sEinschraenkung;
			}
			return sEinschraenkung;
		}

		private void VisualsToXPS(List<TDrawingVisual> visuals, bool bPreview)
		{
			// _ms and _package stay in fields, because GetXpsDocument and GetDocumentBytes read
			// the result later.
			_ms = new MemoryStream();

			_package = Package.Open(_ms, FileMode.Create);

			Uri u;
			XpsDocument xd;

			// With UniqueDocPath a GUID makes every document URI distinct; without it, the same
			// list type reuses one URI.
			if (UniqueDocPath)
				_docPath = "pack://" + GetPrintTicketName() + (bPreview ? "_p" : "") + Guid.NewGuid().ToString("N") + ".xps";
			else
				_docPath = "pack://" + GetPrintTicketName() + (bPreview ? "_p" : "") + ".xps";

			u = new Uri(_docPath);

			try
			{
				// PackageStore.AddPackage throws when the URI is already registered, so an earlier
				// registration is removed first and a missing one is ignored.
				PackageStore.RemovePackage(u);
			}
			catch { }

			PackageStore.AddPackage(u, _package);

			xd = new XpsDocument(_package, CompressionOption.NotCompressed, u.AbsoluteUri);

			SerializerWriterCollator wr = XpsDocument.CreateXpsDocumentWriter(xd).CreateVisualsCollator();
			wr.BeginBatchWrite();

			PrintTicket pt = new PrintTicket();
			pt.PageOrientation = System.Printing.PageOrientation.Portrait;
			pt.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);

			int iCompleted = 0;
			foreach (TDrawingVisual v in visuals)
			{
				iCompleted++;

				wr.Write(v.GetCurrent(), pt);

				if (iCompleted % 10 == 0 || iCompleted == visuals.Count)
				{
					if (StatusChanged != null)
						StatusChanged(this, new StatusChangedEventArgs(GetDokumentUeberschrift() + " Aufbereitung ...  "
							+ iCompleted.ToString() + "/" + visuals.Count.ToString(), (iCompleted / visuals.Count), AktuelleListe));
				}
			}

			// EndBatchWrite is called only when at least one page was written.
			if (visuals.Count > 0)
			{
				wr.EndBatchWrite();
			}

			// Stores the number of pages written in PageCount.
			this.PageCount = visuals.Count;

			xd.Close();
		}

        private XPSResult CreatePartPackage(List<TDrawingVisual> visuals, List<TDrawingContext> dcs, string sEinschraenkung,
			bool bPreview, string sDruckdatum, List<DAL.Dokument> lstDokumenteAppend = null)
		{
			InitConsts();

			if (visuals == null)
			{
				visuals = new List<TDrawingVisual>();
				visuals.Add(new TDrawingVisual());

				dcs = new List<TDrawingContext>();
				dcs.Add(visuals.Last().RenderOpen());
			}

			// Unlike CreatePackage, cover sheets get a footer here; only signature agreements skip
			// it.
			if (AktuelleListe != ListenArt.Signaturvereinbarung)
			{

			sEinschraenkung = GetFooter(sEinschraenkung);
			string sSortierung = GetSortierung();

			string notification = GetDokumentUeberschrift() + " Aufbereitung ...  ";
			DateTime dtNow = DateTime.Now;

			int page = 1;
			int pagesingroup = 1;
			string group = "xx";

			for (int i = 0; i < dcs.Count; i++)
			{
				if (group != null && group != dcs[i].Group)
				{
					group = dcs[i].Group;
					page = 1;
					pagesingroup = dcs.Count(n => n.Group == group);
				}

				// Only the preview draws the current time and page counter; otherwise the footer
				// is drawn with fixed text, and page is not advanced.
				if (bPreview)
				{
					dcs[i].c.DrawText(R.GetText("Druck vom " + dtNow.ToString("dd.MM.yyyy")
						+ ", " + dtNow.ToString("HH:mm:ss") + sEinschraenkung), new Point(40, 1030));
					dcs[i].c.DrawText(R.GetText("Seite " + (page++).ToString() + " von " + (bPreview ? "?" : pagesingroup.ToString()), false, true),
						new Point(720, 1030));
					var tx = R.GetText(sSortierung);
					tx.TextAlignment = TextAlignment.Center;
					dcs[i].c.DrawText(tx, new Point(360, 1030));
				}
				else
				{

					dcs[i].c.DrawText(R.GetText("Druck vom 12.34.5678, 90:12:34" + sEinschraenkung), new Point(40, 1030));
					dcs[i].c.DrawText(R.GetText("Seite 12345 von 67890", false, true),
						new Point(720, 1030));
					var tx = R.GetText(sSortierung);
					tx.TextAlignment = TextAlignment.Center;
					dcs[i].c.DrawText(tx, new Point(360, 1030));

				}
				DrawDemo(dcs[i], this, Abschluss == null);

				dcs[i].c.Close();
			}

			}

			var res = VisualsToXPSPart(visuals, bPreview);

			visuals.Clear(); dcs.Clear();

            return res;
        }

        private XPSResult VisualsToXPSPart(List<TDrawingVisual> visuals, bool bPreview)
		{
            var xpsResult = new XPSResult();

			// A new GUID URI per call lets several parts exist in PackageStore at once; it is
			// removed again after the bytes are copied.
			Uri u = new Uri("pack://" + Guid.NewGuid().ToString() + (bPreview ? "_p" : "") + ".xps");

			using (var ms = new MemoryStream())
			{
				var _package = Package.Open(ms, FileMode.Create);

				PackageStore.AddPackage(u, _package);

				XpsDocument xd = new XpsDocument(_package, CompressionOption.NotCompressed, u.AbsoluteUri);

				SerializerWriterCollator wr = XpsDocument.CreateXpsDocumentWriter(xd).CreateVisualsCollator();
				wr.BeginBatchWrite();

				PrintTicket pt = new PrintTicket();
				pt.PageOrientation = System.Printing.PageOrientation.Portrait;
				pt.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);

				for (int i = 0; i < visuals.Count; i++)
				{
					// Checked before each page, so a cancelled run returns null and no bytes.
					if (_bCancelCreateJournal)
						return null;

					wr.Write(visuals[i].GetCurrent(), pt);

					// Each slot is set to null after writing, so the list keeps its length and
					// Pages below still counts every page.
					visuals[i] = null;
				}

				if (visuals.Count > 0)
				{
					wr.EndBatchWrite();
				}				

				xd.Close();
				xpsResult.Pages = visuals.Count;
				// Copied after xd.Close so the bytes contain the complete package.
				xpsResult.ResultBytes = ms.ToArray();
			}

			try
			{
				PackageStore.RemovePackage(u);
			}
			catch { }

			return xpsResult;
		}

		/// <summary>
		/// The new visual and its open context are added at the same index of both lists, which the
		/// footer loop and serializer rely on; the context stays open for drawing.
		/// </summary>
		private static void CreateNewEmptyVisual(List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, ref TDrawingVisual visual, ref TDrawingContext cx)
		{
			visual = new TDrawingVisual();
			visual.Offset = new Vector(40, 50);
			cx = visual.RenderOpen();
			tempVisuals.Add(visual);
			tempDCs.Add(cx);
		}

        public XpsDocument GetXpsDocument()
		{
			try
            {
                // The stored stream is rewound and reopened as a package; null comes back when
                // nothing was written yet or opening fails.
                if (this._ms != null && this._ms.CanSeek)
                {
                    this._ms.Seek(0, SeekOrigin.Begin);
                    _package = Package.Open(_ms, FileMode.Open);

                    return new XpsDocument(_package, CompressionOption.NotCompressed, _docPath);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public byte[] GetDocumentBytes()
        {
            // ToArray returns the whole stream content regardless of the current position.
            if (this._ms.CanSeek) return this._ms.ToArray();

            return null;
        }

        public byte[] GetDocumentBitmapThumb()
        {
            return ScanDAL.XPSHelper.GetDocumentBitmapThumbFromXPS(this.GetXpsDocument());
        }

        /// <summary>
        /// Adds a blank page with the same offset as CreateNewEmptyVisual and leaves its context
        /// open in dcs for the caller to draw on and close.
        /// </summary>
        private TDrawingVisual CreateLeereSeite(List<TDrawingVisual> visuals, List<TDrawingContext> dcs)
		{
			visuals.Add(new TDrawingVisual());
			dcs.Add(visuals.Last().RenderOpen());

			visuals.Last().Offset = new Vector(40, 50);
			return visuals.Last();
		}

		#endregion
	}
}
