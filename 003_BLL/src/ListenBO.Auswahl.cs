using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BLL.BOs;
using DAL;
using static DraleRia.Fixwerte;

namespace BLL
{
    /// <summary>
    /// The selection a list is created for, and the two drawing steps of the control list that
    /// RenderKontrollliste calls.
    /// </summary>
    public partial class ListenBO : INotifyPropertyChanged
    {
        public ListenArt AktuelleListe { get; set; }
        public int Jahr { get; set; }
        public Monate Monat { get; set; }
        public System.DateTime Stichtag { get; set; }
        public System.DateTime? Stichtag2 { get; set; }
        public int Sortierung { get; set; }
        public string SortierungsText { get; set; }
        public string FilterText { get; set; }
        public int? KundenNr { get; set; }
        public int? LiefNr { get; set; }
        public int? SMNr { get; set; }
        public int? StNr { get; set; }
        public string StaerkeDisplay { get; set; }
        public string SuchtmittelText { get; set; }
        public string KundeText { get; set; }
        public string LieferantText { get; set; }
        public Abschluss Abschluss { get; set; }
        public int CurrentPageNumber { get; set; }
        public int PageCount { get; set; }
        public bool StkSummen { get; set; }
        public bool UniqueDocPath { get; set; }
        public bool EnableOptimization { get; set; }
        public PrintDialog PrintDialog { get; set; }

        /// <summary>
        /// Starts a page of the control list. Every OPTIMIZATION_PAGECOUNT pages the finished ones
        /// go into a part package (xpsResult), so long lists keep few open visuals. The title names
        /// the documents checked (BelegnummernText); iPosY ends 26 units below it, and the caller
        /// draws its column header 26 units higher.
        /// </summary>
        private void DoKontrolllistePagebreak(List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, string sEinschraenkung, string sDruckdatum, List<XPSResult> xpsResult,
            ref int iPosY, ref string aktuellerBelegDruck, ref TDrawingVisual v, ref TDrawingContext cx, JournalEintrag je)
        {
            // The check runs before the new page is created, so the page being started never goes
            // into the part package. Both lists are cleared together so visuals and contexts stay
            // matched by index.
            if (tempVisuals.Count >= OPTIMIZATION_PAGECOUNT)
            {
                xpsResult.Add(CreatePartPackage(tempVisuals, tempDCs, sEinschraenkung, false, sDruckdatum));
                tempVisuals.Clear();
                tempDCs.Clear();
            }
            // Without an entry, the grouping value from the previous page is kept.
            if (je != null)
                aktuellerBelegDruck = GetGroupingValue(je);
            DoJournalPageBreak(tempVisuals, tempDCs, GetDokumentUeberschrift() + " (" + BelegnummernText + ")", ref iPosY, ref v, ref cx);
            iPosY += 26;
        }

        /// <summary>
        /// Draws journal lines as the receipt printout does, with the column positions given
        /// (quantity, unit, start of the substance column, receipt column). bFirstPage starts a
        /// new page before the first line; otherwise the lines continue at iPosY. A new page gets
        /// the control list's title and the column header. Returns the height of the last line.
        /// </summary>
        private int DoBelegdruck(bool bFirstPage, List<JournalEintrag> JournalZeilen, string Wasserzeichen, List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs,
            SolidColorBrush b, ref string aktuellerBeleg, ref List<string> currentGroupHeaders, Pen pLine, Pen pDoubleLine, ref int iPosY, int iTotalRows, ref int CountRows,
            int iPercentCount, ref string aktuellerBelegDruck, ref TDrawingVisual v, ref TDrawingContext cx, int addX, int MENGE, int EINHEIT, int SM_STARTPOS, int BELEG, Pen pLine1)
        {
            // Stays 0 when JournalZeilen is empty. Otherwise it holds the estimate of the last
            // line.
            int estimatedHeight = 0;
            foreach (JournalEintrag je in JournalZeilen)
            {
                string sIndikator = je.GetGroupHeaders();
                // bFirstPage is tested after the call, so CalcJournalzeilenPageBreak runs for
                // every line and estimatedHeight is always set. A header change adds the
                // group-header height to the estimate.
                bool bNewPage = CalcJournalzeilenPageBreak(iPosY, aktuellerBelegDruck, je, sIndikator != aktuellerBeleg, out estimatedHeight) || bFirstPage;
                if (bNewPage)
                {
                    bFirstPage = false;
                    // The grouping value is taken again at every new page, so later lines are
                    // measured against this page's account or month.
                    aktuellerBelegDruck = GetGroupingValue(je);
                    DoJournalPageBreak(tempVisuals, tempDCs, GetDokumentUeberschrift() + " (" + BelegnummernText + ")", ref iPosY, ref v, ref cx);

                    cx.DrawText(R.GetText("#", false, false, 12), new Point(40, iPosY));
                    cx.DrawText(R.GetText("Datum", false, false, 12), new Point(40 + addX, iPosY));
                    cx.DrawText(R.GetText("Beleg", false, false, 12), new Point(40 + addX + BELEG, iPosY));
                    cx.DrawText(R.GetText("Suchtmittel", false, false, 12), new Point(40 + SM_STARTPOS + addX, iPosY));
                    // Right-aligned headings end at x, so they end at 595 and 720 above the number
                    // columns. They sit one unit higher than the left headings.
                    cx.DrawText(R.GetText("Menge", false, true, 12), new Point(595, iPosY - 1));
                    cx.DrawText(R.GetText("Teilmenge", false, true, 12), new Point(720, iPosY - 1));
                    iPosY += JOURNAL_HEADER_HEIGHT;
                    cx.DrawLine(pDoubleLine, new Point(40, iPosY), new Point(720, iPosY));
                    iPosY += 2;
                }

                if (sIndikator != aktuellerBeleg)
                {
                    aktuellerBeleg = sIndikator;
                    // Headers are drawn from the first level that differs onward. Clearing
                    // currentGroupHeaders makes every deeper level count as changed. Example:
                    // ["A","X"] followed by ["A","Y"] draws only "Y", but ["A","X"] followed by
                    // ["B","X"] draws both.
                    for (int i = 0; i < je.NEU_GroupHeaders.Count; i++)
                    {
                        if (i >= currentGroupHeaders.Count || je.NEU_GroupHeaders[i] != currentGroupHeaders[i])
                        {
                            currentGroupHeaders = new List<string>();
                            // The shaded band is 10 units shorter than the space the header takes,
                            // which leaves a gap before the next line.
                            cx.c.DrawRectangle(b, null, new Rect(40, iPosY, 680, GROUPHEADER_HEIGHT - 10));
                            string sHeader = string.IsNullOrWhiteSpace(je.NEU_GroupHeaders[i]) ? "(keine Angabe)" : je.NEU_GroupHeaders[i];
                            cx.DrawText(R.GetText("".PadLeft(i * 2) + sHeader, true, false, 14), new Point(40, iPosY));
                            iPosY += GROUPHEADER_HEIGHT;
                        }
                    }
                    currentGroupHeaders = je.NEU_GroupHeaders;
                }

                // A journal number of 0 marks a line that is not booked yet.
                if (je.NEU_JournalNummer != 0)
                    cx.DrawText(R.GetText(je.NEU_JournalNummer.ToString(), false, false, 11), new Point(40, iPosY));
                cx.DrawText(R.GetText(je.NEU_DatumString, false, false, 11), new Point(40 + addX, iPosY));
                // When NEU_Status is false, the document and substance texts are struck through.
                cx.DrawText(R.GetText(je.NEU_BelegText, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(40 + addX + BELEG, iPosY));
                cx.DrawText(R.GetText(je.NEU_SuchtmittelBezeichnung, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(40 + SM_STARTPOS + addX, iPosY));

                // The quantity helper returns the new y. The partner and prescription helpers
                // below do not, so they draw on the same row and the remark helper moves y.
                iPosY = DrawBelegdruck_MengeEinheit(iPosY, cx, MENGE, EINHEIT, je);

                // True when any text drawn by the next helpers is present. It is worked out before
                // they run and passed to the stock line.
                bool bSpaceUsed = !string.IsNullOrWhiteSpace(je.NEU_GPName) || !string.IsNullOrEmpty(je.NEU_RezeptNummer) || !string.IsNullOrEmpty(je.NEU_SGVignetteNummer)
                                  || !string.IsNullOrEmpty(je.NEU_Bemerkung) || !string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon);
                DrawBelegdruck_Geschaeftspartner(iPosY, cx, addX, SM_STARTPOS, je);
                DrawBelegdruck_RezeptNummerSGVignette(iPosY, cx, je);
                iPosY = DrawBelegdruck_Bemerkung(iPosY, cx, addX, SM_STARTPOS, je);
                iPosY = DrawBelegdruck_BemerkungAufgehoben(iPosY, cx, addX, SM_STARTPOS, je);
                DrawBelegdruck_KorrekturReferenz(iPosY, cx, addX, je);
                iPosY = DrawBelegdruck_LagerstandSG3(iPosY, cx, addX, je, bSpaceUsed);
                iPosY = DrawBelegdruck_Erfasser(pLine, iPosY, cx, SM_STARTPOS, je);

                // The watermark is drawn once per page, after that page's first line, so it lies
                // over that line.
                if (bNewPage)
                    DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

                CountRows++;
                // iPercentCount must not be 0, or the modulo throws. tempVisuals.Count counts only
                // the pages since the last part package.
                if (CountRows % iPercentCount == 0 && StatusChanged != null && iTotalRows > 0)
                    StatusChanged(this, new Events.StatusChangedEventArgs(GetDokumentUeberschrift() + " Seite " + tempVisuals.Count.ToString(), (double)CountRows / iTotalRows * 100, AktuelleListe));
            }
            return estimatedHeight;
        }
    }
}
