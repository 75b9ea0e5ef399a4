/*
 * Lays out journal rows as drawn pages and packs them into a merged XPS document that is then
 * displayed. CreateKontrollliste loads the entries, simulates page breaks to split them into print
 * groups, and has RenderKontrollliste draw each group. Each group's drawing covers extra journal
 * positions, attached scanned documents, the sorted rows with nested group headers, and a closing
 * selection summary. The small DrawJournal_* helpers each draw one optional part of a row and
 * return the y position for the next part. A per-list-type status cache and a filter snapshot let
 * callers tell whether a rendered list is still current.
 */
using DraleRia;
using BLL.Events;
using DAL;
using DAL.ViewKlassen;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        /// <summary>
        /// Draws the lifted-remark text one line below the current row, indented 40 units past
        /// SM_STARTPOS plus addX, wrapped at 350 units. It returns the y position moved down by the
        /// wrapped text's height, or unchanged when there is no remark.
        /// </summary>
        private static int DrawJournal_BemerkungAufgehoben(int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_BemerkungAufgehoben))
            {
                FormattedText w;
                w = BOs.R.GetText(je.NEU_BemerkungAufgehoben, false, false, 10, Brushes.Black);
                w.MaxTextWidth = 350;

                cx.DrawText(w, new System.Windows.Point(SM_STARTPOS + 40 + addX, iPosY + DEFAULT_LINE_HEIGHT));
                iPosY += (int)w.Height;
            }

            return iPosY;
        }

        /// <summary>
        /// Draws a correction reference 2 units below iPosY at x = 40 + addX. It returns iPosY
        /// unchanged, so the caller must reserve the space itself; the bSpaceUsed flag does this by
        /// moving the stock line down.
        /// </summary>
        private static int DrawJournal_KorrekturReferenzen(int iPosY, TDrawingContext cx, int addX, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon))
            {
                string sText = "";
                if (!string.IsNullOrEmpty(je.NEU_Korrigiert))
                {
                    sText = "korrigiert " + je.NEU_Korrigiert;
                }
                // When both fields are filled, this later assignment replaces the first text, so
                // only the "korrigiert durch" reference is drawn.
                if (!string.IsNullOrEmpty(je.NEU_KorrigiertVon))
                {
                    sText = "korrigiert durch " + je.NEU_KorrigiertVon;
                }

                cx.DrawText(BOs.R.GetText(sText, false, false, 10), new System.Windows.Point(40 + addX, iPosY + 2));
            }

            return iPosY;
        }

        /// <summary>
        /// Draws the stock line only when NEU_LagerstandSG3 has a value. DecodeMenge turns the
        /// stored amount into display text based on the document type.
        /// </summary>
        private static int DrawJournal_SG3Bestand(int iPosY, TDrawingContext cx, int addX, JournalEintrag je, bool bSpaceUsed)
        {
            if (je.NEU_LagerstandSG3 != null)
            {
                // If any secondary text (partner, prescription, remark, correction) was drawn for
                // this row, the stock line moves one line down so it does not overlap that text.
                if (bSpaceUsed)
                {
                    iPosY = iPosY + DEFAULT_LINE_HEIGHT;
                }

                cx.DrawText(BOs.R.GetText("Bestand: " + LagerstandUmrechnung.DecodeMenge(je.NEU_LagerstandSG3.Value, je.NEU_BelegArt), false, false, 10), new System.Windows.Point(40 + addX, iPosY));
            }
            return iPosY;
        }

        /// <summary>
        /// Draws the "Erfasser / Signator" pair at x = 590, clipped to one line of SM_STARTPOS
        /// width with an ellipsis. It returns iPosY unchanged, and RenderKontrollliste ignores the
        /// return value.
        /// </summary>
        private static int DrawJournal_Erfasser(int iPosY, TDrawingContext cx, int SM_STARTPOS, JournalEintrag je)
        {
            //Erfasser
            FormattedText ft = BOs.R.GetText(je.NEU_Erfasser + " / " + je.NEU_Signator, false, false, 10, Brushes.Black, false, !je.NEU_Status);
            ft.MaxTextWidth = SM_STARTPOS;
            ft.MaxLineCount = 1;
            ft.Trimming = System.Windows.TextTrimming.CharacterEllipsis;

            cx.DrawText(ft, new System.Windows.Point(590, iPosY));

            return iPosY;
        }

        /// <summary>
        /// Draws the page head and returns the y position where the first journal row starts. The
        /// passed iPosY is ignored because the head always begins at the top of the page.
        /// </summary>
        private int DrawUeberschriften_JournalListe(string Kopf, Pen pLine1, int iPosY, TDrawingContext cx, int addX, string Month, bool bJahresabschluss)
        {
            iPosY = 0;
            cx.DrawText(BOs.R.GetText(Fixwerte.Anschrift, false, true, 16), new System.Windows.Point(720, iPosY));
            iPosY = ANSCHRIFT_HEIGHT;

            //Selektionsdaten
            string sText = "";
            // An explicit Kopf replaces the generated title. Otherwise the title gets month name
            // and year appended, except for document printing.
            if (Kopf == null)
            {
                if (AktuelleListe == ListenArt.BelegDruck)
                {
                    sText = GetDokumentUeberschrift();
                }
                else
                {
                    sText = GetDokumentUeberschrift() + " " + GetMonthName(Monat) + " " + Jahr.ToString();
                }
            }
            else
            {
                sText = Kopf;
            }

            // The title goes through PrepareDokUeberschrift by ref, so the drawn text can differ
            // from sText as built above.
            PrepareDokUeberschrift(ref sText);

            Brush b = new System.Windows.Media.SolidColorBrush(Color.FromRgb(90, 90, 90));

            cx.DrawText(BOs.R.GetText(sText, true, false, 20, b), new System.Windows.Point(40, iPosY));

            if (bJahresabschluss)
            {
                iPosY += 25;
                cx.DrawText(BOs.R.GetText("Jahresabschluss", true, false, 20, b), new System.Windows.Point(40, iPosY));
            }

            iPosY += 40;

            cx.DrawText(BOs.R.GetText(Month, true, false, 14), new System.Windows.Point(40 + addX, iPosY - 2));
            // Customer account and journal lists show a separate partial-quantity column at 720,
            // so "Menge" moves left to 595; other lists show only "Menge" at 720.
            if ((AktuelleListe == ListenArt.Kundenkonto) || (AktuelleListe == ListenArt.Journal))
            {
                cx.DrawText(BOs.R.GetText("Menge", false, true, 12), new System.Windows.Point(595, iPosY - 1));
                cx.DrawText(BOs.R.GetText("Teilmenge", false, true, 12), new System.Windows.Point(720, iPosY - 1));
            }
            else
            {
                cx.DrawText(BOs.R.GetText("Menge", false, true, 12), new System.Windows.Point(720, iPosY - 1));
            }
            iPosY += JOURNAL_HEADER_HEIGHT;

            // The rule spans x 40 to 720, the same width as the row separators and group header
            // bars.
            cx.DrawLine(pLine1, new System.Windows.Point(40, iPosY), new System.Windows.Point(720, iPosY));
            iPosY += 2;

            return iPosY;
        }

        /// <summary>
        /// Returns true only when a status was saved for this list type and its stored string
        /// equals CS exactly; no entry means not up to date.
        /// </summary>
        public bool IsUpToDate(ListenArt la, string CS)
        {
            var r = ListenStatus.FirstOrDefault(n => n.Item1 == la);
            if (r == null)
            {
                return false;
            }
            else
            {
                if (r.Item2 == CS)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Removes the stored status for one list type, so the next IsUpToDate for it returns
        /// false; doing nothing when absent is fine.
        /// </summary>
        public void ClearStatus(ListenArt la)
        {
            var r = ListenStatus.FirstOrDefault(n => n.Item1 == la);
            if (r != null)
            {
                ListenStatus.Remove(r);
            }
        }
        /// <summary>
        /// Keeps one tuple per list type by removing any existing entry before adding the new one.
        /// Tuples are immutable, so replacing is the only way to update the string.
        /// </summary>
        private void SaveStatus(ListenArt la, string CS)
        {
            var r = ListenStatus.FirstOrDefault(n => n.Item1 == la);
            if (r == null)
            {
                r = new Tuple<ListenArt, string>(la, CS);
                ListenStatus.Add(r);
            }
            else
            {
                ListenStatus.Remove(r);
                r = new Tuple<ListenArt, string>(la, CS);
                ListenStatus.Add(r);
            }
        }

        /// <summary>
        /// Builds a space-separated snapshot of every selection value. For example, a month of 3
        /// with no Abschluss ends in "3 x ". Abschluss contributes only its hash code, so a
        /// different object with an equal hash counts as the same filter.
        /// </summary>
        private string GetFilter()
        {
            string CurrentFilter = Stichtag.ToString() + " " + SMNr.ToString() + " " + Sortierung.ToString() + " " + StNr.ToString() + " " + KundenNr.ToString()
                                        + " " + LiefNr.ToString() + " " + StkSummen.ToString() + " " + Jahr.ToString() + " " + Monat.ToString() + " " + (Abschluss != null ? Abschluss.GetHashCode().ToString() : "x")
                                        + " ";

            return CurrentFilter;
        }

        private void SaveFilter()
        {
            _CurrentFilter = GetFilter();
        }

        /// <summary>
        /// Compares a freshly built snapshot with the one stored by SaveFilter; any changed
        /// selection value makes the strings differ.
        /// </summary>
        public bool CurrentFilterIsSame()
        {
            string CurrentFilter = GetFilter();
            return (_CurrentFilter == CurrentFilter);
        }

        /// <summary>
        /// Records the stem-data checksum for the current year under the current list type, but
        /// only when optimization is on; otherwise IsUpToDate keeps reporting the old state.
        /// </summary>
        private void DoSaveStatus()
        {
            if (EnableOptimization)
            {
                SaveStatus(AktuelleListe, ViewAccess.GetJournalSMStammCS(Jahr));
            }
        }

        /// <summary>
        /// Scanned attachments drawn after the journal positions in RenderKontrollliste; they are
        /// enumerated without a null check, so this must be set.
        /// </summary>
        public List<DraleRia.ScanDataAttached> KontrollListeAktuelleDokumente { get; set; }
        public List<DAL.Dokument> KontrollListeAlleDokumente { get; set; }
        /// <summary>
        /// Extra entries printed ahead of the real rows. RenderKontrollliste calls ToList on this,
        /// so it must not be null.
        /// </summary>
        public List<JournalEintrag> FiktiveJournalPositionenAktuellerBeleg { get; set; }
        /// <summary>
        /// Turns JournalPositionen into entries, splits them into print groups by simulating page
        /// breaks, and renders each group. The group results are merged into one XPS byte array and
        /// displayed. StatusInit reports the phases.
        /// </summary>
        public void CreateKontrollliste(bool bWithDocuments = true)
        {
            if (StatusInit != null)
            {
                StatusInit(this, new StatusChangedEventArgs("Datenabruf... ", AktuelleListe, 1));
            }

            // Each JournalPositionen pair gives one entry, in the same order, so later grouping
            // depends on that order.
            List<JournalEintrag> d = new List<JournalEintrag>();

            for (int i = 0; i < JournalPositionen.Count; i++)
            {
                d.Add(JournalEintrag.GetFromVWJournal(JournalPositionen[i].Item1, JournalPositionen[i].Item2));
            }

            // The status is stored before rendering, so it reflects the data just read rather than
            // when rendering finishes.
            DoSaveStatus();

            string sEinschraenkung = "";
            // With no rows, a note is picked for the output: a filter message for the control
            // list, otherwise a "no bookings in period" message.
            if (d.Count == 0)
            {
                if (AktuelleListe == ListenArt.Kontrollliste)
                {
                    sEinschraenkung = "Der aktuelle Filter schließt alle Zeilen aus!";
                }
                else
                {
                    sEinschraenkung = "Im angegebenen Zeitraum sind keine Buchungen evident.";
                }
            }

            string aktuellerBeleg = null;
            // This initial value is replaced by the first entry's grouping value whenever there
            // are rows.
            string currentGroupHeaders = "////////////\\\\\\\\\\";

            if (StatusInit != null)
            {
                StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, d.Count));
            }

            // The first group always exists, so an empty list still yields one group and one
            // rendered page.
            List<PrintGroup> printGroups = new List<PrintGroup>();
            PrintGroup aktuelleGruppe = new PrintGroup(true);
            printGroups.Add(aktuelleGruppe);

            int lineHeight = 0;
            // iPosY tracks a simulated layout only; nothing is drawn in this loop.
            int iPosY = JOURNAL_HEAD;
            if (d.Count > 0)
            {
                aktuellerBeleg = d[0].GetGroupHeaders();
                currentGroupHeaders = GetGroupingValue(d[0]);
            }

            int pageBreakCount = 0;
            for (int i1 = 0; i1 < d.Count; i1++)
            {
                JournalEintrag item = d[i1];

                string sCurrentGroupHeaders = item.GetGroupHeaders();

                // A break resets the simulated position to the head offset plus this row's height.
                // A new group starts only when the current group exceeds OPTIMIZATION_LINECOUNT or
                // the row's group headers change, so each group begins at a page boundary.
                if (CalcJournalzeilenPageBreak(iPosY, currentGroupHeaders, item, sCurrentGroupHeaders != aktuellerBeleg, out lineHeight))
                {
                    pageBreakCount++;
                    // PrintGroup muss nach den Zeilen getrennt werden bei Kontrollliste
                    if (aktuelleGruppe.GroupJE.Count > OPTIMIZATION_LINECOUNT || (aktuelleGruppe.GroupJE.Count > 0 && sCurrentGroupHeaders != aktuellerBeleg))
                    {
                        aktuellerBeleg = sCurrentGroupHeaders;
                        aktuelleGruppe = new PrintGroup(true);
                        printGroups.Add(aktuelleGruppe);
                        currentGroupHeaders = GetGroupingValue(item);
                    }
                    // The row that caused the break is placed as the first row of the new page.
                    iPosY = JOURNAL_HEAD + lineHeight;
                }
                else
                {
                    iPosY = iPosY + lineHeight;
                }
                aktuelleGruppe.GroupJE.Add(item);
            }

            if (StatusInit != null)
            {
                StatusInit(this, new StatusChangedEventArgs("Seitendarstellung ...", AktuelleListe, d.Count));
            }

            string WatermarkText = "";
            DateTime Now = DateTime.Now;
            string sDruckdatum = "Druck vom " + Now.ToString("dd.MM.yyyy") + ", " + Now.ToString("HH:mm:ss");
            // Each group is rendered separately. Its page results plus one part package made from
            // its visuals are collected in the group's lstXPSRes for merging.
            foreach (PrintGroup grp in printGroups)
            {
                List<TDrawingVisual> tempVisuals = new List<TDrawingVisual>();
                List<TDrawingContext> tempDCs = new List<TDrawingContext>();

                var ret = RenderKontrollliste(grp.GroupJE, sEinschraenkung, ref tempVisuals, ref tempDCs, WatermarkText, sDruckdatum, printGroups.Last() == grp);

                grp.lstXPSRes.AddRange(ret.lstResult);

                grp.lstXPSRes.Add(CreatePartPackage(ret.lstVisuals, ret.lstDCs, ret.sEinschraenkung, ret.bPreview, sDruckdatum));
            }

            // All groups share one print timestamp, so every part carries the same "Druck vom"
            // text.
            byte[] x = MergeXPS(sDruckdatum, printGroups);

            DisplayXPS(x, false);

            if (StatusInit != null)
            {
                StatusInit(this, new StatusChangedEventArgs("", AktuelleListe, 1));
            }
        }

        /// <summary>
        /// Draws one print group onto drawing visuals, adding pages as needed, and returns them
        /// with the page results already finished. The order is: extra journal positions, scanned
        /// attachments, the extra and real rows newest first, the selection block, then a second
        /// DoBelegdruck pass over the real rows.
        /// </summary>
        private CreateListeResult RenderKontrollliste(List<JournalEintrag> JournalZeilen, string Wasserzeichen, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs, string sEinschraenkung, string sDruckdatum, bool bIsLastGroup)
        {

            SolidColorBrush b = new System.Windows.Media.SolidColorBrush(Color.FromRgb(230, 230, 230));
            List<XPSResult> xpsResult = new List<XPSResult>();

            string aktuellerBeleg = "";
            List<string> currentGroupHeaders = new List<string>();

            Pen pLine = new Pen(Brushes.Black, 0.5);
            Pen pDoubleLine = new Pen(Brushes.Black, 1);

            int iPosY = 0;
            int iTotalRows = JournalZeilen.Count;
            int CountRows = 0;
            // Rows per progress step, never below 1. For example, 250 rows at 10 percent give 25,
            // and 5 rows at 10 percent give 0, which is raised to 1.
            int iPercentCount = Convert.ToInt32((iTotalRows * PercentNotify) / 100);
            if (iPercentCount == 0)
            {
                iPercentCount = 1;
            }

            string aktuellerBelegDruck = "////////////\\\\\\\\\\";

            if (tempVisuals == null)
            {
                tempVisuals = new List<TDrawingVisual>();
            }
            if (tempDCs == null)
            {
                tempDCs = new List<TDrawingContext>();
            }

            TDrawingVisual v = null;
            TDrawingContext cx = null;

            // An empty group still gets one blank page with a watermark, so the result is never
            // pageless.
            if (JournalZeilen.Count == 0)
            {
                v = CreateLeereSeite(tempVisuals, tempDCs);
                cx = tempDCs.Last();

                iPosY += 150;

                DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
            }

            int addX = 0;
            // These three list types draw a "#" number column at x 40, so the other columns shift
            // right by 50.
            if (AktuelleListe == ListenArt.BelegDruck || AktuelleListe == ListenArt.SelektiverJournalDruck || AktuelleListe == ListenArt.Kontrollliste)
            {
                addX = 50;
            }

            Pen pLine1 = new Pen(Brushes.Black, 1);

            // The first pass draws the extra journal positions. The constants are column positions
            // passed through unchanged, matching the quantity, unit and SM_STARTPOS values used
            // for rows below.
            int estimatedHeight = DoBelegdruck(true, FiktiveJournalPositionenAktuellerBeleg, Wasserzeichen, tempVisuals, tempDCs, b, ref aktuellerBeleg, ref currentGroupHeaders, pLine, pDoubleLine, ref iPosY, iTotalRows, ref CountRows, iPercentCount, ref aktuellerBelegDruck, ref v, ref cx, addX, 580, 610, 130, 65, pLine1);

            foreach (DraleRia.ScanDataAttached dok in KontrollListeAktuelleDokumente)
            {
                // A new page is started when less than the lower part of the page is free, or when
                // no page exists yet.
                if (iPosY > 300 || tempVisuals.Count == 0)
                {
                    DoKontrolllistePagebreak(tempVisuals, tempDCs, sEinschraenkung, sDruckdatum, xpsResult, ref iPosY, ref aktuellerBelegDruck, ref v, ref cx, null);
                    iPosY += DEFAULT_LINE_HEIGHT;
                }

                byte[] data = null;

                data = dok.BitmapHighRes;

                if (data != null)
                {
                    // GIF attachments are drawn with their stored rotation. The next item moves
                    // down by the image height plus a 25-unit gap.
                    if (dok.Typ == "GIF")
                    {
                        double H = DrawImageToXPS(data, dok.Rotation, iPosY, cx, pLine1);

                        iPosY += (int)H + 25;
                    }
                    else if (dok.Typ == "XPS")
                    {
                        KeyValuePair<XpsDocument, Uri> file = XPSHelper.GetXpsFromByteArray(data);

                        // Each XPS page is converted to GIF data and drawn unrotated. A page break
                        // is checked per page, so one multi-page attachment can span several
                        // output pages.
                        List<byte[]> pages = XPSHelper.GetAllPagesAsGIFFromXPS(file.Key, _disp);
                        for (int i1 = 0; i1 < pages.Count; i1++)
                        {
                            if (iPosY > 300)
                            {
                                DoKontrolllistePagebreak(tempVisuals, tempDCs, sEinschraenkung, sDruckdatum, xpsResult, ref iPosY, ref aktuellerBelegDruck, ref v, ref cx, null);
                                iPosY += DEFAULT_LINE_HEIGHT;
                            }


                            double H = DrawImageToXPS(pages[i1], 0, iPosY, cx, pLine1);

                            iPosY += (int)H + 25;
                        }

                        // The URI registered by GetXpsFromByteArray is released only after all its
                        // pages have been converted.
                        XPSHelper.ReleaseUri(file.Value);
                    }
                }

            }

            bool bFirstPage = true;

            //Journalzeilen + Fiktive Journaleinträge zunächst getrennt aufführen:
            List<JournalEintrag> journalZeilen = JournalZeilen.ToList();
            List<JournalEintrag> sortedList = new List<JournalEintrag>();
            // Extra entries are listed first in reverse order, then real rows by
            // NEU_JournalNummerSort descending. For example, extra A,B,C with rows 10,11,12 print
            // as C,B,A,12,11,10.
            List<JournalEintrag> listFiktivJePositionenAktuellerBeleg = FiktiveJournalPositionenAktuellerBeleg.ToList();
            listFiktivJePositionenAktuellerBeleg.Reverse();

            sortedList.AddRange(listFiktivJePositionenAktuellerBeleg);
            sortedList.AddRange(JournalZeilen.ToList().OrderByDescending(n => n.NEU_JournalNummerSort).ToList());

            foreach (JournalEintrag j in sortedList)
            {
                string sIndikator = j.GetGroupHeaders();

                // On the first page the break calculation is skipped by short-circuiting, so
                // estimatedHeight keeps the value from DoBelegdruck.
                bool bFirstRow = (bFirstPage || CalcJournalzeilenPageBreak(iPosY, aktuellerBelegDruck, j, sIndikator != aktuellerBeleg, out estimatedHeight));

                if ((bFirstRow) || (sortedList.IndexOf(j) == 0 && tempVisuals.Count > 0))
                {
                    // A new page is started for the very first row, on every page break, or when
                    // no visual exists yet.
                    if ((bFirstRow) || (tempVisuals.Count == 0))
                    {
                        DoKontrolllistePagebreak(tempVisuals, tempDCs, sEinschraenkung, sDruckdatum, xpsResult, ref iPosY, ref aktuellerBelegDruck, ref v, ref cx, j);
                    }

                    // Moves up 26 units so the column captions sit directly above the first row
                    // position left by the page break.
                    iPosY -= 26;

                    cx.DrawText(BOs.R.GetText("#", false, false, 12), new System.Windows.Point(40, iPosY));

                    cx.DrawText(BOs.R.GetText("Datum", false, false, 12), new System.Windows.Point(40 + addX, iPosY));
                    cx.DrawText(BOs.R.GetText("Beleg", false, false, 12), new System.Windows.Point(40 + addX + 65, iPosY));
                    cx.DrawText(BOs.R.GetText("Suchtmittel", false, false, 12), new System.Windows.Point(170 + addX, iPosY));

                    cx.DrawText(BOs.R.GetText("Menge", false, true, 12), new System.Windows.Point(595, iPosY - 1));
                    cx.DrawText(BOs.R.GetText("Teilmenge", false, true, 12), new System.Windows.Point(720, iPosY - 1));
                    iPosY += JOURNAL_HEADER_HEIGHT;

                    cx.DrawLine(pDoubleLine, new System.Windows.Point(40, iPosY), new System.Windows.Point(720, iPosY));
                    iPosY += 2;

                    BOs.R.DrawDebugRaster(cx);
                }

                bFirstPage = false;

                // Group headers are compared level by level. Once one level differs, the cached
                // list is cleared, so every deeper level is redrawn too. For example, going from
                // [X,Y] to [X,Z] draws only Z, while going to [W,Y] draws both W and Y.
                if (j.GetGroupHeaders() != aktuellerBeleg)
                {
                    aktuellerBeleg = sIndikator;

                    for (int i1 = 0; i1 < j.NEU_GroupHeaders.Count; i1++)
                    {
                        if (i1 >= currentGroupHeaders.Count || j.NEU_GroupHeaders[i1] != currentGroupHeaders[i1])
                        {
                            currentGroupHeaders.Clear();
                            cx.c.DrawRectangle(b, null, new System.Windows.Rect(40, iPosY, 680, GROUPHEADER_HEIGHT - 10));

                            // A blank level still gets a header bar reading "(keine Angabe)",
                            // indented by two spaces per level.
                            if (string.IsNullOrWhiteSpace(j.NEU_GroupHeaders[i1]))
                            {
                                cx.DrawText(BOs.R.GetText("".PadLeft(i1 * 2) + "(keine Angabe)", true, false, 14), new System.Windows.Point(40, iPosY));
                            }
                            else
                            {

                                cx.DrawText(BOs.R.GetText("".PadLeft(i1 * 2) + j.NEU_GroupHeaders[i1], true, false, 14), new System.Windows.Point(40, iPosY));
                            }
                            iPosY += GROUPHEADER_HEIGHT;
                        }
                    }

                    currentGroupHeaders = j.NEU_GroupHeaders.ToList();
                }

                // Entries with number 0 get no number in the "#" column.
                if (j.NEU_JournalNummer != 0)
                {
                    cx.DrawText(BOs.R.GetText(j.NEU_JournalNummer.ToString(), false, false, 11), new System.Windows.Point(40, iPosY));
                }

                cx.DrawText(BOs.R.GetText(j.NEU_DatumString, false, false, 11), new System.Windows.Point(40 + addX, iPosY));
                cx.DrawText(BOs.R.GetText(j.NEU_BelegText, false, false, 11, Brushes.Black, false, !j.NEU_Status), new System.Windows.Point(40 + addX + 65, iPosY));
                cx.DrawText(BOs.R.GetText(j.NEU_SuchtmittelBezeichnung, false, false, 11, Brushes.Black, false, !j.NEU_Status), new System.Windows.Point(170 + addX, iPosY));

                // Documentation-only rows skip the quantity columns, but their unit is still
                // drawn.
                if (!j.IstDokuZeile)
                {
                    if (j.NEU_Typ == (int)SuchtmittelTyp.Substanz)
                    {
                        cx.DrawText(BOs.R.GetGZ(j.NEU_MengeUI, null, false), new System.Windows.Point(580, iPosY));
                        cx.DrawText(BOs.R.GetNK(j.NEU_MengeUI, null), new System.Windows.Point(580, iPosY));
                    }
                    else
                    {
                        cx.DrawText(BOs.R.GetGZ(j.NEU_MengeUI, null, false), new System.Windows.Point(580, iPosY));
                        // The partial quantity is drawn only when it is not the empty string.
                        if (j.NEU_TeilMenge != "")
                        {
                            cx.DrawText(BOs.R.GetText(j.NEU_TeilMenge, false, true, 11), new System.Windows.Point(720, iPosY));
                        }
                    }
                }

                string einheit = LagerstandInfo.GetEinheit(j.NEU_Einheit, j.NEU_StueckZahlPkg, j.NEU_Bestellbar, j.NEU_Substanz, j.NEU_AnbruchZulaessig);

                cx.DrawText(BOs.R.GetText(einheit, false, false, 11), new System.Windows.Point(610, iPosY));
                iPosY += DEFAULT_LINE_HEIGHT;

                // Records whether any secondary text fills the second line, so the stock line can
                // be moved below it.
                bool bSpaceUsed = !string.IsNullOrWhiteSpace(j.NEU_GPName) || !string.IsNullOrEmpty(j.NEU_RezeptNummer) || !string.IsNullOrEmpty(j.NEU_SGVignetteNummer)
                                  || !string.IsNullOrEmpty(j.NEU_Bemerkung) || !string.IsNullOrEmpty(j.NEU_Korrigiert) || !string.IsNullOrEmpty(j.NEU_KorrigiertVon);

                if (!string.IsNullOrWhiteSpace(j.NEU_GPName))
                {
                    FormattedText fText = BOs.R.GetText(j.GPNameWithSVNr_KNr, false, false, 11);
                    // Partner names are cut to one 175-unit line with an ellipsis so they do not
                    // run into the prescription column at 415.
                    fText.MaxTextWidth = 175;
                    fText.MaxLineCount = 1;
                    fText.Trimming = System.Windows.TextTrimming.CharacterEllipsis;

                    cx.DrawText(fText, new System.Windows.Point(170 + addX, iPosY));
                }
                if (!string.IsNullOrEmpty(j.NEU_RezeptNummer) || (!string.IsNullOrEmpty(j.NEU_SGVignetteNummer)))
                {
                    cx.DrawText(BOs.R.GetText(j.NEU_RezeptNummer.Trim(), false, false, 10), new System.Windows.Point(415, iPosY));
                    cx.DrawText(BOs.R.GetText(j.NEU_SGVignetteNummer.Trim(), false, false, 10), new System.Windows.Point(500, iPosY));
                }
                if (!string.IsNullOrEmpty(j.NEU_Bemerkung))
                {
                    FormattedText w;
                    w = BOs.R.GetText(j.NEU_Bemerkung, false, false, 10, Brushes.Black, false, !j.NEU_Status);
                    w.MaxTextWidth = 350;

                    // Without a prescription number or partner, the remark takes the free second
                    // line itself. y is lowered one line first so that adding its height later
                    // does not leave a gap.
                    if (string.IsNullOrEmpty(j.NEU_RezeptNummer) && (string.IsNullOrWhiteSpace(j.NEU_GPName)))
                    {
                        cx.DrawText(w, new System.Windows.Point(170 + addX, iPosY));

                        iPosY -= DEFAULT_LINE_HEIGHT;
                    }
                    else
                    {
                        cx.DrawText(w, new System.Windows.Point(170 + addX, iPosY + DEFAULT_LINE_HEIGHT));
                    }

                    iPosY += (int)w.Height;
                }
                // The helpers run in this order because each one starts from the y value returned
                // by the previous one; SM_STARTPOS is 130 for both calls.
                iPosY = DrawJournal_BemerkungAufgehoben(iPosY, cx, addX, 130, j);
                iPosY = DrawJournal_KorrekturReferenzen(iPosY, cx, addX, j);
                iPosY = DrawJournal_SG3Bestand(iPosY, cx, addX, j, bSpaceUsed);

                DrawJournal_Erfasser(iPosY, cx, 130, j);

                iPosY += DEFAULT_LINE_HEIGHT;

                cx.DrawLine(pLine, new System.Windows.Point(40, iPosY), new System.Windows.Point(720, iPosY));
                iPosY += 2;

                CountRows++;

                // The watermark is drawn once per page, after that page's first row.
                if (bFirstRow)
                {
                    DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
                }

                if (StatusAdd != null)
                {
                    StatusAdd(this, new StatusChangedEventArgs(AktuelleListe));
                }
            }

            //Selektion
            if ((iPosY + 100 < MAX_HEIGHT) && (tempDCs.Count > 0))
            {
                // The selection block reuses the last page when at least 100 units remain;
                // otherwise it starts a new page at y = 50.
                cx = tempDCs.Last();
                iPosY += 10;
            }
            else
            {
                CreateNewEmptyVisual(tempVisuals, tempDCs, ref v, ref cx);
                iPosY = 50;
            }

            cx.DrawText(BOs.R.GetText("Selektion", true, false, 12), new System.Windows.Point(40, iPosY));
            iPosY += 15;

            // The control list has no year selection, so the year line is left out there.
            if (AktuelleListe != ListenArt.Kontrollliste)
            {
                cx.DrawText(BOs.R.GetText("Jahr", false, false, 11), new System.Windows.Point(40, iPosY));
                cx.DrawText(BOs.R.GetText(Jahr.ToString(), true, false, 11), new System.Windows.Point(100, iPosY));
                iPosY += JOURNAL_HEADER_HEIGHT;
            }

            cx.DrawText(BOs.R.GetText("Filtertext", false, false, 11), new System.Windows.Point(40, iPosY));
            cx.DrawText(BOs.R.GetText(FilterText, false, false, 11), new System.Windows.Point(100, iPosY));
            iPosY += JOURNAL_HEADER_HEIGHT;

            if (!string.IsNullOrWhiteSpace(SortierungsText))
            {
                cx.DrawText(BOs.R.GetText("Sortierung nach " + SortierungsText + ".", false, false, 11), new System.Windows.Point(40, iPosY));
                iPosY += JOURNAL_HEADER_HEIGHT;
            }
            iPosY += ANSCHRIFT_HEIGHT;
            // The second DoBelegdruck pass works on the copy of the real rows taken before
            // sorting, so it sees them in their original order.
            estimatedHeight = DoBelegdruck(false, journalZeilen, Wasserzeichen, tempVisuals, tempDCs, b, ref aktuellerBeleg, ref currentGroupHeaders, pLine, pDoubleLine, ref iPosY, iTotalRows, ref CountRows, iPercentCount, ref aktuellerBelegDruck, ref v, ref cx, addX, 580, 610, 130, 65, pLine1);

            // If no drawing context exists at this point, progress is reported as page 1/1 and one
            // empty page is created so the watermark has a target.
            if (cx == null)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new StatusChangedEventArgs(GetDokumentUeberschrift() + ", Seite 1/1", 100, AktuelleListe));
                }
                CreateNewEmptyVisual(tempVisuals, tempDCs, ref v, ref cx);
            }

            DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusChangedEventArgs(GetDokumentUeberschrift(), 100, AktuelleListe));
            }

            // The finished pages go out in xpsResult. The visuals and contexts of the unfinished
            // last page are returned so the caller can package them with CreatePartPackage.
            return new CreateListeResult(false, tempVisuals, tempDCs, sEinschraenkung, false, xpsResult);
        }
    }
}
