/*
 * Builds a per-article stock ledger for one year or month and shows it as an XPS document, and
 * runs the stock list for one or two reference dates. For each StaerkeStueckNr the ledger prints
 * an opening balance, one row per posting with incoming or outgoing quantity and running balance,
 * and a closing balance. CreateSuchtmittelkonto fetches and filters the journal rows and sorts
 * them. It then either stops after a preview pass or splits the rows into print groups. Each group
 * is rendered by CreateSuchtmittelkontoVisuals on its own STA thread, and the parts are merged
 * into one package. The _bCreatingJournal and _bCancelCreateJournal flags are shared between runs
 * so that a new request cancels and waits for one already in progress.
 */
using DraleRia;
using BLL.BOs;
using BLL.Events;
using BLL.XPSOpt;
using DAL;
using DAL.ViewKlassen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        /// <summary>
        /// Entry point for the ledger. bJahresabschluss overrides the closed-year check; when it is
        /// null, AbschlussBO.IsAbgeschlossen(Jahr) decides whether the year-end line is printed in
        /// the header.
        /// </summary>
        public void CreateSuchtmittelkonto(bool? bJahresabschluss = null)
        {
            // While a previous build is still running, it is asked to stop and polled every 100
            // ms. The running build checks _bCancelCreateJournal between groups and rows and
            // returns, and its finally block clears _bCreatingJournal, which ends this wait.
            while (_bCreatingJournal)
            {
                _bCancelCreateJournal = true;
                System.Threading.Thread.Sleep(100);
            }

            // The flags are reset under the lock, so this run starts uncancelled and marks itself
            // as the active build.
            lock (lck_Listen)
            {
                _bCancelCreateJournal = false;
                _bCreatingJournal = true;
            }

            try
            {
            StatusInit?.Invoke(this, new StatusChangedEventArgs("Datenabruf... ", AktuelleListe, 1));

            // The whole data fetch and rendering runs inside lck_Listen, so two builds never
            // render at the same time.
            lock (lck_Listen)
            {
                int iMonth = (int)Monat;

                DateTime dt = DateTime.Now;
                // The print timestamp is taken once here and passed to every part package and to
                // the merge, so all pages show the same time.
                string sDruckdatum = "Druck vom " + dt.ToString("dd.MM.yyyy") + ", " + dt.ToString("HH:mm:ss");

                // Iterates the journal rows for the year (and month when Monat is not 0), leaving
                // out inventory and year-end postings so only real movements count toward the
                // balance.
                List<VWJournalMinimal> posList = ViewAccess.GetJournalMinimal(Jahr, -1, -1, iMonth).Where(n =>
                    n.BelegArt != (int)BelegArt.Inventur &&
                    n.BelegArt != (int)BelegArt.Jahresabschluss &&
                    n.BelegArt != (int)BelegArt.Inventur_EXT &&
                    n.BelegArt != (int)BelegArt.Jahresabschluss_EXT).ToList();

                string sEinschraenkung = "";
                DoSaveStatus();

                DateTime dt2;
                // dt2 is the day before the reporting period, and the opening balances are read
                // for that day. For Monat 3 it is 1 March minus one day, the last day of February.
                // For Monat 0 it is the last day of the previous year.
                if (iMonth != 0)
                {
                    BLLExtensionMethods.AddToSeperatedString(ref sEinschraenkung, GetMonthName(Monat) + " " + Jahr.ToString(), ",");
                    dt2 = new DateTime(Jahr, iMonth, 1).AddDays(-1);
                }
                else
                {
                    dt2 = new DateTime(Jahr, 1, 1).AddDays(-1);
                }

                // The stock per article at dt2 serves two purposes: opening balances when drawing,
                // and finding articles that have stock but no postings in the period.
                List<VWLagerstand> lstLagerstand = ViewAccess.GetLagerstand(dt2, (int)Fixwerte.Lagerorte.Alle, (int)Fixwerte.Lagerarten.Alle, true);
                // Articles with a nonzero opening stock and no journal row get a dummy row below.
                // Their account then still appears with opening and closing balance, while the
                // dummy draws no entry row itself.
                List<VWLagerstand> lstLagerstandFiltered = lstLagerstand.Where(n => posList.Any(m => m.StaerkeStueckNr == n.StaerkeStueckNr) == false && n.Anzahl != 0).ToList();
                for (int i = 0; i < lstLagerstandFiltered.Count; i++)
                {
                    posList.Add(new VWJournalMinimal()
                    {
                        StaerkeStueckNr = lstLagerstandFiltered[i].StaerkeStueckNr,
                        SuchtmittelNr = lstLagerstandFiltered[i].SuchtmittelNr,
                        IsSuchtmittelkontoDummy = true,
                        GesamtBezeichnung = lstLagerstandFiltered[i].GesamtBezeichnung,
                        Bezeichnung = lstLagerstandFiltered[i].Bezeichnung,
                        Staerke = lstLagerstandFiltered[i].Staerke,
                        StueckZahlPkg = lstLagerstandFiltered[i].StueckZahlPkg,
                        Typ = (int)lstLagerstandFiltered[i].Typ
                    });
                }

                // Rows without a positive SuchtmittelNr are dropped, including dummy rows built
                // from stock entries that carry none.
                posList.RemoveAll(n => n.SuchtmittelNr <= 0);
                // Each active filter narrows posList and appends its text to sEinschraenkung, a
                // comma-separated description that is passed on to the rendered pages.
                if (SMNr != null)
                {
                    posList = posList.Where(n => n.SuchtmittelNr == SMNr).ToList();
                    BLLExtensionMethods.AddToSeperatedString(ref sEinschraenkung, SuchtmittelText, ",");
                }

                if (StaerkeDisplay != null)
                {
                    posList = posList.Where(n => n.StaerkeNr == StNr).ToList();
                    BLLExtensionMethods.AddToSeperatedString(ref sEinschraenkung, StaerkeDisplay, ",");
                }

                JournalHelper.CalculateBelegText(posList);

                //Sortierung
                if (Sortierung == (int)Fixwerte.JournalSortierung.Beleg)
                {
                    // BelegArtText is filled only for this ordering because it is one of its sort
                    // keys.
                    posList.ForEach(n => n.BelegArtText = Beleg.BelegTextEx(n.BelegArt, -1, false));
                    // All three orderings start with Bezeichnung, Staerke and StueckZahlPkg. The
                    // page and group breaks below detect a new account only by a change of
                    // StaerkeStueckNr between consecutive rows, so they rely on this ordering
                    // keeping each account's rows together.
                    posList = posList.OrderBy(n => n.Bezeichnung).ThenBy(bz => bz.Staerke, new DraleRia.Sorter.StaerkeStueckSorter()).ThenBy(n => n.StueckZahlPkg).ThenBy(n => n.BelegArtText).ThenBy(bz => bz.BelegNummer).ThenBy(bz => bz.JournalNummer).ToList();
                }
                else if (Sortierung == (int)Fixwerte.JournalSortierung.Datum)
                {
                    posList = posList.OrderBy(n => n.Bezeichnung).ThenBy(bz => bz.Staerke, new DraleRia.Sorter.StaerkeStueckSorter()).ThenBy(n => n.StueckZahlPkg).ThenBy(bz => bz.Datum).ThenBy(bz => bz.JournalNummer).ToList();
                }
                else
                {
                    posList = posList.OrderBy(n => n.Bezeichnung).ThenBy(bz => bz.Staerke, new DraleRia.Sorter.StaerkeStueckSorter()).ThenBy(n => n.StueckZahlPkg).ThenBy(bz => bz.JournalNummer).ToList();
                }

                // If CurrentPageNumber is still below PREVIEW_PAGECOUNT, a preview pass is drawn
                // first, and the full build is skipped when it reports no further pages. Otherwise
                // the preview is not drawn at all (short-circuit) and the full build runs.
                if (CurrentPageNumber < PREVIEW_PAGECOUNT && CreateSuchtmittelkontoVisuals(posList, lstLagerstand, sEinschraenkung, bJahresabschluss ?? AbschlussBO.IsAbgeschlossen(Jahr), true).MorePages == false)
                {
                    //do nothing
                }
                else
                {
                    if (_bCancelCreateJournal == false)
                    {
                        StatusInit?.Invoke(this, new StatusChangedEventArgs("Suchtmittelkonto ...", AktuelleListe, posList.Count));
                        // Rows are packed into print groups that are rendered independently. A new
                        // group starts only at an account change, and only once the current group
                        // holds more than OPTIMIZATION_LINECOUNT rows, so one account is never
                        // split across groups.
                        List<PrintGroup> lstGroups = new List<PrintGroup>();
                        PrintGroup pg = new PrintGroup();
                        lstGroups.Add(pg);
                        int iOldSSNr = -1;
                        List<int> lstBreaks = new List<int>();

                        for (int i = 0; i < posList.Count; i++)
                        {
                            VWJournalMinimal jm = posList[i];

                            if (SuchtmittelkontoPageBreak(iOldSSNr, jm.StaerkeStueckNr))
                            {
                                if (iOldSSNr != jm.StaerkeStueckNr)
                                {
                                    lstBreaks.Add(iOldSSNr);
                                }

                                if (pg.Group.Count > OPTIMIZATION_LINECOUNT)
                                {
                                    lstBreaks.Clear();
                                    pg = new PrintGroup();
                                    lstGroups.Add(pg);
                                }
                            }

                            pg.Group.Add(jm);
                            iOldSSNr = posList[i].StaerkeStueckNr;
                        }

                        // Each group is rendered on a dedicated STA thread, because WPF drawing
                        // objects need an STA thread. The Parallel.ForEach worker blocks on Join,
                        // so the groups still run concurrently with each other. Each group writes
                        // only its own lstXPSRes.
                        Parallel.ForEach(lstGroups, (currentForEachGroup) =>
                        {
                            if (_bCancelCreateJournal == false)
                            {
                                var thread = new System.Threading.Thread((a) => //schickt das Arbeitspaket an einen neuen Thread
                                {
                                    List<VWJournalMinimal> JournalZeilenGroup = currentForEachGroup.Group;
                                    var ans = CreateSuchtmittelkontoVisuals(JournalZeilenGroup, lstLagerstand, sEinschraenkung, bJahresabschluss ?? AbschlussBO.IsAbgeschlossen(Jahr), false); //Fill canvas list
                                    currentForEachGroup.lstXPSRes.Add(CreatePartPackage(ans.lstVisuals, ans.lstDCs, ans.sEinschraenkung, ans.bPreview, sDruckdatum)); //Fill journal with contents
                                });
                                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                                thread.Start();
                                thread.Join();
                            }
                        });

                        // On cancel, the method returns without merging or displaying, and
                        // SaveFilter is skipped. The finally block still clears _bCreatingJournal.
                        if (_bCancelCreateJournal)
                        {
                            _bCreatingJournal = false;
                            return;
                        }

                        byte[] buffer = null;
                        if (_bCancelCreateJournal == false)
                        {
                            // The total page count is summed over all part packages before
                            // merging, so the " von N" text handed to MergePages is known up front
                            // for every page.
                            int iGesamtPageCount = lstGroups.Sum(n => n.lstXPSRes.Sum(m => m.Pages));
                            string sPageCount = " von " + iGesamtPageCount.ToString();

                            StatusInit?.Invoke(this, new StatusChangedEventArgs("Druckaufbereitung... ", AktuelleListe, lstGroups.Count));

                            using (MemoryStream ms = new MemoryStream())
                            {
                                // MergePages writes the parts into the zip held by ms and returns
                                // a count that CreateMasterDocument uses. The manager is closed
                                // before ms.ToArray(), so the bytes are taken after the manager
                                // has finished writing.
                                ZipManager manager = new ZipManager(ms);
                                int res_c = MergePages(sDruckdatum, lstGroups, sPageCount, ms, manager);

                                CreateMasterDocument(manager, res_c);

                                manager.Close();
                                buffer = ms.ToArray();
                            }
                        }

                        if (_bCancelCreateJournal == false)
                        {
                            DisplayXPS(buffer);
                        }
                    }
                }
                SaveFilter();
                _bCreatingJournal = false;
            }
            }
            finally
            {
                _bCreatingJournal = false;
            }
        }

        /// <summary>
        /// Draws the rows of one group as pages and returns them as visuals and drawing contexts.
        /// In preview mode it stops early after a few pages. The running balance bestand is reset
        /// from lstLagerstand at each new account and carried across page breaks within the same
        /// account.
        /// </summary>
        private CreateListeResult CreateSuchtmittelkontoVisuals(List<VWJournalMinimal> JournalZeilen, List<VWLagerstand> lstLagerstand, string sEinschraenkung, bool bJahresabschluss, bool bPreview)
        {
            Pen pLine05 = new Pen(Brushes.Black, 0.5);
            Pen pLine1 = new Pen(Brushes.Black, 1);

            int iPosY = 0;

            int iTotalEntries = JournalZeilen.Count;
            int iCurrentIndex = 0;
            // Scales the row count by PercentNotify. For example, 200 rows with PercentNotify 10
            // gives 20.
            int iPercentNotify = Convert.ToInt32((iTotalEntries * PercentNotify) / 100d);

            List<TDrawingVisual> lstVisuals = new List<TDrawingVisual>();
            List<TDrawingContext> lstDCs = new List<TDrawingContext>();
            TDrawingVisual visual = null;
            TDrawingContext dc = null;

            // Header details
            DateTime dtToday = DateTime.Today;

            // Data collection variables
            decimal bestand = 0m;

            // Page break variables
            int iOldSSNr = -1;
            int iPageCount = 0;

            // Conditions for drawing an empty list of journal entries
            if (JournalZeilen.Count == 0)
            {
                visual = CreateLeereSeite(lstVisuals, lstDCs);
                dc = lstDCs.FirstOrDefault();
                iPosY = DrawUeberschriften_Suchtmittelkonto(iPosY, dc, SuchtmittelText + " " + StaerkeDisplay, pLine1, bJahresabschluss);
                DrawWasserzeichen("Im angegebenen Zeitraum sind keine Buchungen oder Suchtmittelbestände evident.", dc, (Abschluss == null));
            }

            // Set up data display format
            string sFormat = "";
            bool bAnfangsbestand = false;

            foreach (var jm in JournalZeilen)
            {
                if (_bCancelCreateJournal)
                {
                    break;
                }
                else
                {
                    // Header for each substance type
                    if ((iPosY + 15) >= MAX_HEIGHT || iOldSSNr != jm.StaerkeStueckNr)
                    {
                        // End of previous list for the same substance type
                        if (SuchtmittelkontoPageBreak(iOldSSNr, jm.StaerkeStueckNr))
                        {
                            dc.DrawText(R.GetText("Endbestand"), new Point(40, iPosY));
                            dc.DrawText(R.GetText(bestand.ToString(sFormat), false, true), new Point(720, iPosY));
                            iPosY += DEFAULT_LINE_HEIGHT;

                            dc.DrawLine(pLine05, new Point(40, iPosY), new Point(720, iPosY));
                            iPosY += 2;

                            bAnfangsbestand = false;
                        }

                        R.DrawDebugRaster(dc);

                        // Get starting balance from complete list entries
                        // Show new starting balance after page break
                        if (SuchtmittelkontoPageBreak(iOldSSNr, jm.StaerkeStueckNr) || iOldSSNr == -1)
                        {
                            VWLagerstand ls = lstLagerstand.FirstOrDefault(n => n.StaerkeStueckNr == jm.StaerkeStueckNr);
                            if (ls == null) bestand = 0; else bestand = ls.Anzahl;
                        }

                        DateTime dtEntry = jm.Datum;
                        iOldSSNr = jm.StaerkeStueckNr;

                        // Conditions for breaking out of the drawing loop
                        // Active only if on preview mode and journal does not have multiple substance types or last journal entry of last substance type
                        if (bPreview == true)
                        {
                            // Post-increment compares the count before this page. With
                            // PREVIEW_PAGECOUNT 3, headers with old counts 0 to 3 are drawn, and
                            // the fifth header triggers the early return.
                            if ((iPageCount++) > PREVIEW_PAGECOUNT)
                            {
                                CreatePackage(lstVisuals, lstDCs, sEinschraenkung, bPreview);
                                // The row that triggered the break is not drawn yet, so the
                                // result always reports further pages.
                                return new CreateListeResult(false);
                            }
                        }

                        CreateNewEmptyVisual(lstVisuals, lstDCs, ref visual, ref dc);
                        iPosY = DrawUeberschriften_Suchtmittelkonto(iPosY, dc, jm.GesamtBezeichnung, pLine1, bJahresabschluss);
                        iPosY += 2;

                        // Substances are shown with three decimals and other types as whole
                        // numbers. Under an English culture, 1234.5 becomes "1,234.500" or
                        // "1,235".
                        if (jm.Typ == (int)SuchtmittelTyp.Substanz)
                        {
                            sFormat = "#,##0.000"; // In G.
                        }
                        else
                        {
                            sFormat = "#,##0"; // Tabletten
                        }

                        // The first page of an account labels the balance as opening balance;
                        // later pages of the same account label the carried value as "Übertrag".
                        if (bAnfangsbestand == true)
                        {
                            // Drawing a page break and starting with a new page
                            dc.DrawText(R.GetText("Übertrag"), new Point(40, iPosY));
                        }
                        else
                        {
                            // Drawing starting balance with the initial balance from complete list
                            dc.DrawText(R.GetText("Anfangsbestand"), new Point(40, iPosY));
                            bAnfangsbestand = true;
                        }
                        dc.DrawText(R.GetText(bestand.ToString(sFormat), false, true), new Point(720, iPosY));

                        iPosY += DEFAULT_LINE_HEIGHT;

                        dc.DrawLine(pLine05, new Point(40, iPosY), new Point(720, iPosY));
                        iPosY += 2;
                    }

                    // Each journal entry
                    if (jm.IsSuchtmittelkontoDummy == false)
                    {
                        if (jm.Typ == (int)SuchtmittelTyp.Substanz)
                        {
                            sFormat = "#,##0.000"; // In Gramm
                        }
                        else
                        {
                            sFormat = "#,##0"; // Tabletten
                        }

                        dc.DrawText(R.GetText(jm.Datum.ToString("dd.MM.yyyy")), new Point(40, iPosY));
                        dc.DrawText(R.GetText(jm.BelegText), new Point(110, iPosY));

                        FormattedText ft = R.GetText(jm.GPNameWithSVNr_KNr);
                        ft.MaxTextWidth = 230;
                        ft.MaxLineCount = 1;
                        // The partner text is cut to one line of 230 units with an ellipsis, so it
                        // cannot run into the quantity columns starting at 485.
                        ft.Trimming = System.Windows.TextTrimming.CharacterEllipsis;
                        dc.DrawText(ft, new Point(190, iPosY));

                        int iBelegart = jm.BelegArt;
                        int[] iBelegartenPlus = new int[] { (int)BelegArt.LieferantenBeleg, (int)BelegArt.ErsterfassungsBeleg, (int)BelegArt.KorrekturKundenBeleg, (int)BelegArt.KorrekturEntsorgungsBeleg, (int)BelegArt.KorrekturAnbruch, (int)BelegArt.Anbruch, (int)BelegArt.KorrekturBeleg };

                        string sValue = "";

                        decimal decPolarity = 1m;

                        // Menge is added with its sign, so the running balance follows the stored
                        // quantity whichever column it is printed in.
                        bestand = bestand + (jm.Menge * decPolarity);

                        // Incoming document types are printed in the Eingang column at 485 as
                        // stored. A KorrekturBeleg counts as incoming only when Menge is positive.
                        // Otherwise, and for all other types, the negated quantity goes into the
                        // Ausgang column at 605. For example, Menge -5 on an outgoing type shows 5
                        // under Ausgang and lowers bestand by 5.
                        if (iBelegartenPlus.Contains(iBelegart))
                        {
                            if ((iBelegart == (int)BelegArt.KorrekturBeleg && jm.Menge > 0) || iBelegart != (int)BelegArt.KorrekturBeleg)
                            {
                                sValue = (jm.Menge * decPolarity).ToString(sFormat);
                                dc.DrawText(R.GetText(sValue, false, true), new Point(485, iPosY));
                            }
                            else
                            {
                                sValue = ((jm.Menge * -1) * decPolarity).ToString(sFormat);
                                dc.DrawText(R.GetText(sValue, false, true), new Point(605, iPosY));
                            }
                        }
                        else
                        {
                            sValue = ((jm.Menge * -1) * decPolarity).ToString(sFormat);
                            dc.DrawText(R.GetText(sValue, false, true), new Point(605, iPosY));
                        }

                        dc.DrawText(R.GetText(bestand.ToString(sFormat), false, true), new Point(720, iPosY));
                        iPosY += DEFAULT_LINE_HEIGHT;

                        dc.DrawLine(pLine05, new Point(40, iPosY), new Point(720, iPosY));
                        iPosY += 2;
                        iCurrentIndex++;

                        if (bPreview == false)
                        {
                            // Status progress is reported per drawn entry only in the full build,
                            // not during the preview pass.
                            StatusAdd?.Invoke(this, new StatusChangedEventArgs(AktuelleListe));
                        }
                    }
                }
            }

            // Drawing the final balance
            if (dc != null && JournalZeilen.Count > 0)
            {
                dc.DrawText(R.GetText("Endbestand"), new Point(40, iPosY));
                dc.DrawText(R.GetText(bestand.ToString(sFormat), false, true), new Point(720, iPosY));
                iPosY += DEFAULT_LINE_HEIGHT;

                dc.DrawLine(pLine05, new Point(40, iPosY), new Point(720, iPosY));
                iPosY += 2;
            }

            return new CreateListeResult(false, lstVisuals, lstDCs, sEinschraenkung, bPreview);
        }

        /// <summary> Draws the page header for the suchtmittelkonto </summary>
        private int DrawUeberschriften_Suchtmittelkonto(int iPosY, TDrawingContext cx, string GesamtBezeichnung, Pen pLine1, bool bJahresabschluss)
        {
            // The incoming iPosY is ignored: the header is always drawn from the top of a fresh
            // page, and the returned value is the y of the rule under the column titles.
            iPosY = 0;
            cx.DrawText(R.GetText(Fixwerte.Anschrift, false, true, 16), new Point(720, iPosY));
            iPosY = ANSCHRIFT_HEIGHT;

            Brush b = new SolidColorBrush(System.Windows.Media.Color.FromRgb(90, 90, 90));

            string sMainHeader = "Suchtmittelkonto " + GetMonthName(Monat) + " " + Jahr;
            PrepareDokUeberschrift(ref sMainHeader);
            cx.DrawText(R.GetText(sMainHeader, true, false, 20, b), new Point(40, iPosY));

            // The year-end line shifts the rest of the header down by 25 units.
            if (bJahresabschluss == true)
            {
                iPosY = iPosY + 25;
                cx.DrawText(R.GetText("Jahresabschluss", true, false, 20, b), new Point(40, iPosY));
            }
            iPosY = iPosY + 40;

            // The column titles sit at the same x positions (485, 605, 720) that the entry rows
            // use for incoming, outgoing and balance values.
            cx.DrawText(R.GetText("Eingang", false, true, 12), new Point(485, iPosY - 1));
            cx.DrawText(R.GetText("Ausgang", false, true, 12), new Point(605, iPosY - 1));
            cx.DrawText(R.GetText("Bestand", false, true, 12), new Point(720, iPosY - 1));

            cx.DrawText(R.GetText(GesamtBezeichnung, true, false, 14), new Point(40, iPosY - 2));

            iPosY = iPosY + JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(40, iPosY), new Point(720, iPosY));

            return iPosY;
        }

        /// <summary>
        /// True only when there was a previous account and the number changed. (-1, 7) gives false,
        /// (7, 7) gives false, and (7, 9) gives true.
        /// </summary>
        private bool SuchtmittelkontoPageBreak(int oldSSNr, int currentSSNr)
        {
            return ((oldSSNr != -1) && oldSSNr != currentSSNr);
        }

        /// <summary>
        /// Without a second reference date, one list is built. With Stichtag2 set, the list is
        /// built for Stichtag with flag true, then Stichtag is switched to Stichtag2 for a second
        /// build with flag false, and afterwards the original Stichtag is restored.
        /// </summary>
        public void CreateBestandsliste()
        {
            DateTime backupStichtag = this.Stichtag;
            DateTime? backupStichtag2 = this.Stichtag2;

            if (backupStichtag2 == null)
            {
                CreateBestandsliste(null, null);
                return;
            }
            else
            {
                CreateBestandsliste(null, true);
                this.Stichtag = backupStichtag2.Value;
                CreateBestandsliste(null, false);
                this.Stichtag = backupStichtag;
            }
        }
    }
}
