/*
 * Builds the page visuals for two printed reports: the prescription control list, which shows open
 * prescription entries followed by a per-substance stock summary, and the customer account
 * journal. Both walk their rows while tracking a vertical position iPosY in page units. When the
 * next row would reach MAX_HEIGHT, they start a new TDrawingVisual/TDrawingContext pair through
 * CreateNewEmptyVisual, redraw that report's header block on it and put a watermark on pages as
 * they are left. Progress goes out through StatusChanged or StatusAdd. The control list can park
 * its pages in tempVisualsStore/tempDCsStore so a later call appends to them before one package is
 * built, while the journal hands its pages back through ref lists and a CreateListeResult.
 */
using DraleRia;
using BLL.BOs;
using BLL.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Net.Mime;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        /// <summary>
        /// Lays out the control list in two passes over the same page sequence: first the entries,
        /// each with one line per position, then the summary rows under their own heading. Every
        /// entry and summary row counts toward iAktuelleAnzahlEintraege, so progress is measured
        /// against both lists together. bUseStoreMode decides where the pages live and whether they
        /// are packaged here or left in the store for a following call.
        /// </summary>
        private void CreateRezeptkontrolleVisuals(List<KontrolllistenEintrag> lstEintraege, List<PendenzSummary> lstPendenzSummary, String Wasserzeichen,
            string sEinschraenkung = "", Boolean bJahresAbschluss = false, Boolean? bUseStoreMode = null)
        {
            var pLine = new Pen(Brushes.Black, 0.5);
            var pLine1 = new Pen(Brushes.Black, 1);
            Int32 iPosY = 0;

            // Total used as the 100 % mark for progress, e.g. 40 entries plus 10 summary rows give
            // 50, so row 25 reports 50 %.
            Int32 iGesamtAnzahl = lstEintraege.Count + lstPendenzSummary.Count;
            Int32 iAktuelleAnzahlEintraege = 0;

            // Number of rows between progress events. For small lists this rounds down to 0, and
            // it is raised to 1 because it is used as a modulo divisor below.
            Int32 iInfoUpdateIntervall = Convert.ToInt32(iGesamtAnzahl * PercentNotify / 100);
            if (iInfoUpdateIntervall == 0)
            {
                iInfoUpdateIntervall = 1;
            }

            List<TDrawingVisual> lstVisuals = null;
            List<TDrawingContext> lstDCs = null;

            // Damit wir alle erzeugten DC haben wollen wir also prüfen ob wir das NICHT machen sollen bzw. damit aus mehreren Modulen
            // etwas ausgelesen werden kann. So gibt es immer die gleiche Order der TDCs. wenn in die 2. Liste geschrieben wird
            if (bUseStoreMode == true)
            {
                // true starts a fresh page sequence and also publishes it to the shared store, so
                // that a later call with false keeps appending pages in the same order.
                tempVisualsStore = lstVisuals = new List<TDrawingVisual>();
                tempDCsStore = lstDCs = new List<TDrawingContext>();
            }
            else if (bUseStoreMode == false)
            {
                // false continues the sequence a previous store-mode call left behind. The store
                // fields must have been filled by that call, because the page loops add to these
                // lists.
                lstVisuals = tempVisualsStore;
                lstDCs = tempDCsStore;
            }
            else
            {
                // null renders a standalone document into private lists that are packaged at the
                // end of this method.
                lstVisuals = new List<TDrawingVisual>();
                lstDCs = new List<TDrawingContext>();
            }

            // Both stay null until the first page is opened; CreateNewEmptyVisual replaces them by
            // ref, and cx == null is used below as the "no page yet" test.
            TDrawingVisual visual = null;
            TDrawingContext cx = null;

            foreach (KontrolllistenEintrag je in lstEintraege)
            {
                // Entry height is 15 plus one line per position, e.g. 3 positions give 15 + 3 *
                // DEFAULT_LINE_HEIGHT.
                var iEintragHeight = GetKontrolllistenEintragHeight(je);

                // A break happens when the whole entry would reach MAX_HEIGHT, so an entry is
                // never split across pages. cx == null covers the very first entry.
                if ((iPosY + iEintragHeight) >= MAX_HEIGHT || cx == null)
                {
                    // Leere Visuals schaffen und die letzte Seite abschliessen
                    CreateNewEmptyVisual(lstVisuals, lstDCs, ref visual, ref cx);
                    // Da die letzte Seite erzeugt werdne muss, direkt die Überschriften darauf erzeugen
                    iPosY = DrawUeberschriften_Rezeptkontrolle(pLine1, iPosY, cx, bJahresAbschluss, sEinschraenkung);
                }

                // These x positions (40, 120, 340, 440) line up with the column titles drawn by
                // DrawUeberschriften_Rezeptkontrolle.
                cx.DrawText(je.Abgabedatum.GetText(), new Point(40, iPosY));
                cx.DrawText(je.RezeptNummer.GetText(), new Point(120, iPosY));
                cx.DrawText(je.SVNr.GetText(), new Point(340, iPosY));
                cx.DrawText(je.PatientName.GetText(), new Point(440, iPosY));

                foreach (var position in je.Positionen)
                {
                    // Each position gets its own line below the entry's header line, so the cursor
                    // moves down before drawing.
                    iPosY += 15;
                    // Substance quantities draw both the GZ and NK parts at the same anchor; other
                    // quantities draw only the GZ part.
                    if (!position.IsSubstanz)
                    {
                        cx.DrawText(position.Menge.GetGZ(), new Point(260, iPosY));
                    }
                    else
                    {
                        cx.DrawText(position.Menge.GetGZ(), new Point(260, iPosY));
                        cx.DrawText(position.Menge.GetNK(), new Point(260, iPosY));
                    }
                    cx.DrawText(position.SuchtmittelPZN.GetText(), new Point(290, iPosY));
                    cx.DrawText(position.Status.GetText(right: true), new Point(720, iPosY));
                }

                // Closes the entry with a thin separator: 13 down, the line, then 2 more, giving
                // 15 units after the last line.
                iPosY += 13;
                cx.DrawLine(pLine, new Point(40, iPosY), new Point(720, iPosY));
                iPosY += 2;

                iAktuelleAnzahlEintraege++;

                // Fires roughly every PercentNotify percent of rows. The page number in the text
                // is lstVisuals.Count, which in continued store mode also counts pages from the
                // earlier call.
                if (iAktuelleAnzahlEintraege % iInfoUpdateIntervall == 0 && StatusChanged != null)
                {
                    StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle, Seite " + lstVisuals.Count, ((double)iAktuelleAnzahlEintraege / (double)iGesamtAnzahl * 100.0), AktuelleListe));
                }

                // Wasserzeichen (muss vor Page-Break erzeugt werden, da neues Visual sonst nicht im Drawingcontext landet)
                if (iAktuelleAnzahlEintraege < lstEintraege.Count && (iPosY + GetKontrolllistenEintragHeight(lstEintraege[iAktuelleAnzahlEintraege])) >= MAX_HEIGHT)
                {
                    // Looks one entry ahead: if the next entry will force a break, the current
                    // page is about to be left and gets its watermark now, while cx still points
                    // at it.
                    DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
                }
            }

            // 2nd Part Summary
            if (lstPendenzSummary.Count > 0)
            {
                // The summary's needed space is measured on a copy so that the real cursor and
                // page stay untouched until the decision is made.
                Int32 iPosYSimuliert = iPosY;
                iPosYSimuliert += 39;

                // Höhe der Überschriften nur simulieren, ohne die aktuelle Seite zu verändern
                iPosYSimuliert = DrawUeberschriften_Rezeptkontrolle_Summary(pLine1, iPosYSimuliert, cx, bJahresAbschluss, sEinschraenkung, true, false);

                // Prüfen ob wir noch Platz für Überschriften + 3 Datenzeilen auf der aktuellen Seite haben, wenn nicht, dann neue Seite erzeugen und Überschriften
                var iEintragHeightSigle = GetPendenzSummaryEintragHeight(lstPendenzSummary.First());
                // Keeps the summary heading from standing alone at the bottom of a page: it needs
                // room for the heading plus three rows. If there were no entries, cx is still null
                // and the summary starts on its own first page.
                if ((iPosYSimuliert + iEintragHeightSigle * 3) >= MAX_HEIGHT || cx == null)
                {
                    // The page of the last entry is closed here, so it gets its watermark first.
                    if (cx != null)
                        DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
                    // Leere Visuals schaffen und die letzte Seite abschliessen
                    CreateNewEmptyVisual(lstVisuals, lstDCs, ref visual, ref cx);
                    // Passes bWithHeader true, so the new page gets the full page header (address,
                    // title, description) ahead of the summary columns. The helper restarts the
                    // cursor at 0, so the incoming iPosY does not matter.
                    iPosY = DrawUeberschriften_Rezeptkontrolle_Summary(pLine1, iPosY, cx, bJahresAbschluss, sEinschraenkung, false, true);
                }
                else
                {
                    // Same 39-unit gap that was added to the simulated position, so the real
                    // heading lands where the check measured it.
                    iPosY += 39;
                    // Aktuelle Seite: Überschriften neu hinzufügen wenn es noch Platz gibt
                    iPosY = DrawUeberschriften_Rezeptkontrolle_Summary(pLine1, iPosY, cx, bJahresAbschluss, sEinschraenkung, false, false);
                }

                foreach (var pSummary in lstPendenzSummary)
                {
                    // Summary rows have a constant height of 15, so the same value also predicts
                    // the height of the next row in the watermark check below.
                    var iEintragHeight = GetPendenzSummaryEintragHeight(pSummary);

                    // Page breaks inside the summary repeat the full header plus the summary
                    // column titles.
                    if ((iPosY + iEintragHeight) >= MAX_HEIGHT || cx == null)
                    {
                        // Leere Visuals schaffen und die letzte Seite abschliessen
                        CreateNewEmptyVisual(lstVisuals, lstDCs, ref visual, ref cx);
                        // Da die letzte Seite erzeugt werdne muss, direkt die Überschriften darauf erzeugen
                        iPosY = DrawUeberschriften_Rezeptkontrolle_Summary(pLine1, iPosY, cx, bJahresAbschluss, sEinschraenkung, false, true);
                    }

                    // Columns at 425, 575 and 695 sit under the right-aligned titles at 470, 620
                    // and 720.
                    cx.DrawText(pSummary.GesamtBezeichnung.GetText(), new Point(40, iPosY));

                    // Non-substance values pass null as the brush plus a true flag to GetGZ;
                    // substances draw GZ and NK at one anchor, as in the entry loop.
                    if (!pSummary.IsSubstanz)
                    {
                        cx.DrawText(pSummary.Lagerstand_Aktuell.GetGZ(null, true), new Point(425, iPosY));
                        cx.DrawText(pSummary.Lagerstand_RezeptSumme.GetGZ(null, true), new Point(575, iPosY));
                        // A negative remaining stock is drawn in red to stand out.
                        if (pSummary.Lagerstand_Restbestand < 0)
                        {
                            cx.DrawText(pSummary.Lagerstand_Restbestand.GetGZ(Brushes.Red, true), new Point(695, iPosY));
                        }
                        else
                        {
                            cx.DrawText(pSummary.Lagerstand_Restbestand.GetGZ(null, true), new Point(695, iPosY));
                        }
                    }
                    else
                    {
                        // Substance branch: current stock, prescription total and remainder each
                        // get both parts, with the remainder again in red when negative.
                        cx.DrawText(pSummary.Lagerstand_Aktuell.GetGZ(), new Point(425, iPosY));
                        cx.DrawText(pSummary.Lagerstand_Aktuell.GetNK(), new Point(425, iPosY));
                        cx.DrawText(pSummary.Lagerstand_RezeptSumme.GetGZ(), new Point(575, iPosY));
                        cx.DrawText(pSummary.Lagerstand_RezeptSumme.GetNK(), new Point(575, iPosY));
                        if (pSummary.Lagerstand_Restbestand < 0)
                        {
                            cx.DrawText(pSummary.Lagerstand_Restbestand.GetGZ(Brushes.Red), new Point(695, iPosY));
                            cx.DrawText(pSummary.Lagerstand_Restbestand.GetNK(Brushes.Red), new Point(695, iPosY));
                        }
                        else
                        {
                            cx.DrawText(pSummary.Lagerstand_Restbestand.GetGZ(), new Point(695, iPosY));
                            cx.DrawText(pSummary.Lagerstand_Restbestand.GetNK(), new Point(695, iPosY));
                        }
                    }

                    // Same 13 + line + 2 row spacing as the entry rows.
                    iPosY += 13;
                    cx.DrawLine(pLine, new Point(40, iPosY), new Point(720, iPosY));
                    iPosY += 2;

                    iAktuelleAnzahlEintraege++;

                    if (iAktuelleAnzahlEintraege % iInfoUpdateIntervall == 0 && StatusChanged != null)
                    {
                        StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle, Seite " + lstVisuals.Count, ((double)iAktuelleAnzahlEintraege / (double)iGesamtAnzahl * 100.0), AktuelleListe));
                    }

                    // Wasserzeichen (muss vor Page-Break erzeugt werden, da neues Visual sonst nicht im Drawingcontext landet)
                    if ((iPosY + iEintragHeight) >= MAX_HEIGHT || cx == null)
                    {
                        // The current row's height is used as the forecast for the next one, which
                        // holds because every summary row is 15 high; the page being left gets its
                        // watermark before the loop opens a new one.
                        DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
                    }
                }
            }


            // Reached only when both lists were empty, so no page exists yet; an empty list still
            // prints one page with the headers, reported as page 1/1.
            if (cx == null)
            {
                // None entries Rezeptkontrolle

                if (StatusChanged != null)
                {
                    StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle, Seite 1/1", ((double)100 / (double)100 * 100.0), AktuelleListe));
                }

                CreateNewEmptyVisual(lstVisuals, lstDCs, ref visual, ref cx);
 
                // Da die letzte Seite erzeugt werdne muss, direkt die Überschriften darauf erzeugen
                iPosY = DrawUeberschriften_Rezeptkontrolle(pLine1, iPosY, cx, bJahresAbschluss, sEinschraenkung);
            }

            // Watermarks the last page, which no look-ahead break has handled.
            DrawWasserzeichen(Wasserzeichen, cx,  Abschluss == null);

            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusChangedEventArgs("Rezeptkontrolle", ((double)100 / (double)100 * 100.0), AktuelleListe));
            }


            // 03.05.2019: leere Gruppen im Store ermöglichen da dies für SM-Certificate erforderlich ist. Hier ist A das Group Attribut wichtig für die identifikation beim Drucken
            if (bUseStoreMode == false || bUseStoreMode == null)
            {
                // Pages without a Group get "B" in this branch and "A" in store mode, so pages
                // from a store-mode call stay distinguishable from the ones added later when the
                // package is printed.
                foreach (var cxItem in lstDCs)
                {
                    if (String.IsNullOrEmpty(cxItem.Group))
                    {
                        cxItem.Group = "B";
                    }
                }

                // The visuals must still be alive while the package is built, which is why the
                // store is only released afterwards.
                CreatePackage(lstVisuals, lstDCs, sEinschraenkung, false);

                // The package is built, and SaveFilter runs, only in non-store modes; store mode
                // leaves everything for the follow-up call.
                SaveFilter();

                // Dispose Temp Store after creating XPS, since visuals have to be alive while creating
                tempVisualsStore = null;
                // Releasing both store fields makes a later call with bUseStoreMode == false fail
                // to find pages instead of appending to a finished document.
                tempDCsStore = null;
            }
            else
            {
                // Store mode only tags the pages; they stay in tempVisualsStore/tempDCsStore for
                // the next call to complete and package.
                foreach (var cxItem in lstDCs)
                {
                    if (String.IsNullOrEmpty(cxItem.Group))
                    {
                        cxItem.Group = "A";
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors how the entry loop advances: 15 for the closing separator block plus
        /// DEFAULT_LINE_HEIGHT per position line.
        /// </summary>
        private Int32 GetKontrolllistenEintragHeight(KontrolllistenEintrag b)
        {
            Int32 iHeight = 15;
            return iHeight + (b.Positionen.Count) * DEFAULT_LINE_HEIGHT;
        }

        /// <summary>
        /// Fixed height for every summary row, independent of its content.
        /// </summary>
        private Int32 GetPendenzSummaryEintragHeight(PendenzSummary b)
        {
            Int32 iHeight = 15;
            return iHeight;
        }

        /// <summary>
        /// Draws the control list's page header and returns the y where the first entry goes. The
        /// incoming iPosY is ignored and restarted at 0 because the header always starts at the top
        /// of a fresh page.
        /// </summary>
        private Int32 DrawUeberschriften_Rezeptkontrolle(Pen pLine1, Int32 iPosY, TDrawingContext cx, 
            Boolean bJahresAbschluss, string sEinschraenkung)
        {
            iPosY = 0;
            // The address is right-aligned against x = 720, the same right edge as the separator
            // lines.
            cx.DrawText(Fixwerte.Anschrift.GetText(right: true, fontsize: 16), new Point(720, iPosY));
            iPosY = ANSCHRIFT_HEIGHT;

            Brush headercolor = new SolidColorBrush(Color.FromRgb(90, 90, 90));

            cx.DrawText(("Rezeptkontrolle per " + Stichtag.ToString("dd.MM.yyyy")).GetText(bold: true, fontsize: 20, fillBrush: headercolor), new Point(40, iPosY));

            // 38 units below the title for the two italic description lines, which are
            // DEFAULT_LINE_HEIGHT apart.
            iPosY += 38;

            cx.DrawText("Zeigt offene und taxierte SG-Rezepte gemäß Rezeptabrechnung, deren Abgabe in den Zeitraum ab dem Stichtag fällt und die ".GetText(fillBrush: headercolor, isItalic: true), new Point(40, iPosY));
            cx.DrawText("in einem Zeitraum von 3 Monaten vor bis 3 Monate nach Abgabedatum im JALVORA Suchtmittelnachweis nicht verbucht wurden.".GetText(fillBrush: headercolor, isItalic: true), new Point(40, iPosY + DEFAULT_LINE_HEIGHT));

            // Net advance is 59 - DEFAULT_LINE_HEIGHT; the first column-title row is drawn 1 unit
            // above the resulting y.
            iPosY += 59;

            iPosY -= DEFAULT_LINE_HEIGHT;

            if (!String.IsNullOrWhiteSpace(sEinschraenkung))
            {
                cx.DrawText(("Eingeschränkt auf " + sEinschraenkung).GetText(bold: true), new Point(40, iPosY - 1));
            }

            // Titles sit at the same x as the entry fields, so the columns line up with the rows
            // drawn in CreateRezeptkontrolleVisuals.
            cx.DrawText("Abgabedatum".GetText(), new Point(40, iPosY - 1));
            cx.DrawText("Patient".GetText(), new Point(440, iPosY - 1));
            cx.DrawText("SVNr".GetText(), new Point(340, iPosY - 1));
            cx.DrawText("Rezeptnummer".GetText(), new Point(120, iPosY - 1));
            cx.DrawText("Status".GetText(right: true), new Point(720, iPosY - 1));

            // Second title row for the per-position columns (quantity at 260, narcotic at 290),
            // matching the position lines.
            iPosY += DEFAULT_LINE_HEIGHT;

            var txt = "Menge".GetText();
            // The quantity title is centred on x = 260, the anchor of the quantity values.
            txt.TextAlignment = TextAlignment.Center;
            cx.DrawText(txt, new Point(260, iPosY - 1));
            cx.DrawText("Suchtmittel".GetText(), new Point(290, iPosY - 1));

            // The heavier 1-unit line closes the header; the 2 units after it give the first data
            // row its gap.
            iPosY += JOURNAL_HEADER_HEIGHT;
            cx.DrawLine(pLine1, new Point(40, iPosY), new Point(720, iPosY));
            iPosY += 2;

            return iPosY;
        }


        /// <summary>
        /// Summary counterpart of the page header. bWithHeader chooses between the full page header
        /// (restarting at y = 0) and a sub-heading at the current y; bSimulateOnly runs the same y
        /// arithmetic without drawing, so the caller can measure the block. In simulate mode cx is
        /// never touched, so it may be null.
        /// </summary>
        private Int32 DrawUeberschriften_Rezeptkontrolle_Summary(Pen pLine1, Int32 iPosY, TDrawingContext cx, 
            Boolean bJahresAbschluss, string sEinschraenkung, Boolean bSimulateOnly = false, Boolean bWithHeader = true)
        {
            Brush headercolor = new SolidColorBrush(Color.FromRgb(90, 90, 90));

            if (bWithHeader)
            {
                // A full header always restarts at the top, so the incoming position only matters
                // when bWithHeader is false.
                iPosY = 0;
                if (!bSimulateOnly)
                {
                    cx.DrawText(Fixwerte.Anschrift.GetText(right: true, fontsize: 16), new Point(720, iPosY));
                }
                iPosY = ANSCHRIFT_HEIGHT;

                if (!bSimulateOnly)
                {
                    cx.DrawText(("Rezeptkontrolle per " + Stichtag.ToString("dd.MM.yyyy")).GetText(bold: true, fontsize: 20, fillBrush: headercolor), new Point(40, iPosY));
                }

                iPosY += 38;

                if (!bSimulateOnly)
                {
                    cx.DrawText("Zeigt offene und taxierte SG-Rezepte gemäß Rezeptabrechnung, deren Abgabe in den Zeitraum ab dem Stichtag fällt und die ".GetText(fillBrush: headercolor, isItalic: true), new Point(40, iPosY));
                    cx.DrawText("in einem Zeitraum von 3 Monaten vor bis 3 Monate nach Abgabedatum im JALVORA Suchtmittelnachweis nicht verbucht wurden.".GetText(fillBrush: headercolor, isItalic: true), new Point(40, iPosY + DEFAULT_LINE_HEIGHT));
                }

                // Same offsets as DrawUeberschriften_Rezeptkontrolle, so summary pages look like
                // entry pages up to the column titles.
                iPosY += 59;

                iPosY -= DEFAULT_LINE_HEIGHT;

                if (!bSimulateOnly)
                {
                    if (!String.IsNullOrWhiteSpace(sEinschraenkung))
                    {
                        cx.DrawText(("Eingeschränkt auf " + sEinschraenkung).GetText(bold: true), new Point(40, iPosY - 1));
                    }
                }
            }
            else
            {
                if (!bSimulateOnly)
                {
                    // Without the page header only the "betroffene Suchtmittel" sub-heading is
                    // drawn, followed by a 38-unit gap.
                    cx.DrawText("betroffene Suchtmittel".GetText(fillBrush: headercolor, fontsize: 14, bold: true), new Point(40, iPosY));
                }
                iPosY += 38;
            }


            // Column titles are right-aligned at 470, 620 and 720; the summary values are drawn at
            // 425, 575 and 695 below them.
            if (!bSimulateOnly)
            {
                cx.DrawText("Suchtmittel".GetText(), new Point(40, iPosY - 1));
                cx.DrawText("Lagerstand (aktuell)".GetText(right: true), new Point(470, iPosY - 1));
                cx.DrawText("abzgl. Rezeptsumme".GetText(right: true), new Point(620, iPosY - 1));
                cx.DrawText("Restbestand".GetText(right: true), new Point(720, iPosY - 1));
            }
            // These advances also run in simulate mode, which keeps the measured height equal to
            // the drawn height.
            iPosY += JOURNAL_HEADER_HEIGHT;

            if (!bSimulateOnly)
            {
                cx.DrawLine(pLine1, new Point(40, iPosY), new Point(720, iPosY));
            }
            iPosY += 2;

            return iPosY;
        }

        /// <summary>
        /// Renders journal rows into pages grouped by customer, breaking whenever
        /// CalcJournalzeilenPageBreak says so. The ref lists are created if null and handed back so
        /// the caller owns the pages. Every 50 pages are split off into part packages. Preview mode
        /// stops early after a limited number of pages.
        /// </summary>
        private CreateListeResult RenderKundenkonto(List<JournalEintrag> JournalZeilen,
            String Wasserzeichen, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs,
            string sEinschraenkung, string sDruckdatum, Boolean bJahresAbschluss, Boolean bPreview,
            string Kopf = null)
        {
            List<XPSResult> lstXPSResults = new List<XPSResult>();
            var pLine = new Pen(Brushes.Black, 0.5);
            var pLine1 = new Pen(Brushes.Black, 1);
            Int32 iPosY = 0;

            // Starting grouping value handed to the first page-break check, before any row has set
            // a real group through GetGroupingValue.
            string sNewGroupingAttr = "////////////\\\\\\\\\\";
            if (tempVisuals == null)
            {
                tempVisuals = new List<TDrawingVisual>();
            }

            if (tempDCs == null)
            {
                tempDCs = new List<TDrawingContext>();
            }

            TDrawingVisual visual = null;
            TDrawingContext cx = null;

            // Wenn es keine Kundenposition gibt so ist die Liste an "leer" dargestellt durch KundeText
            if (JournalZeilen.Count == 0)
            {
                // An empty journal still gets one page with the headers and KundeText, so the
                // document is never empty.
                visual = CreateLeereSeite(tempVisuals, tempDCs);
                cx = tempDCs.Last();

                // The returned y is the line under the column titles; KundeText sits just above
                // it, in the spot a customer heading would take.
                Int32 iPosY2 = DrawUeberschriften_Kundenkonto(iPosY, cx, Kopf, pLine1, bJahresAbschluss);

                cx.DrawText(KundeText.GetText(bold: true, fontsize: 14), new Point(40, iPosY2 - 1));
                iPosY += 150;
            }

            // Counts page breaks in preview mode only, separate from any row counter.
            Int32 iTableCount = 0;
            foreach (JournalEintrag je in JournalZeilen)
            {
                // Cancelling stops the loop between rows; the pages made so far are still
                // watermarked and returned below.
                if (_bCancelCreateJournal)
                {
                    break;
                }

                // Hier wird kontrolliert ob sich die Überschrift ändert und dann wird der Report umgebrochen
                // da pro Kundenkonto ein Report begonnen wird, hier wieder prüfen wegen Unterscheidung wo nötig
                je.GetGroupHeaders();

                // cx is still null before the first break, so the first row must trigger one for
                // the drawing calls below to have a page.
                var iNewHeightWillExceed = CalcJournalzeilenPageBreak(iPosY, sNewGroupingAttr, je, false, out Int32 iContentHeight);
                if (iNewHeightWillExceed)
                {
                    if (bPreview)
                    {
                        // ERFOLGT: vormals "iAktuelleAnzahlEintraege" fälschlicherweise verwendet, jetzt separater TableCounter
                        if (iTableCount++ > PREVIEW_PAGECOUNT)
                        {
                            // FastPreviewPrint Logik im Falle des Kundenabgleichs deaktivieren da dies in der Vorabfragsituation nichts macht
                            if (Kopf == null)
                            {
                                // With a Kopf given no package is built here; without one, the
                                // pages made so far are packaged for the preview.
                                CreatePackage(tempVisuals, tempDCs, sEinschraenkung, bPreview);
                            }
                            
                            // The row that triggered the break is not drawn yet, so the result
                            // always reports further pages.
                            return new CreateListeResult(false); //Abort the loop in preview mode after some pages
                        }
                    }

                    // 29.04.2019 Reportmanager Erstellung 50er Gruppen 
                    if (tempVisuals.Count >= 50)
                    {
                        // Runs before the new page is opened, so the page just left, already
                        // watermarked after its first row, goes into this part and the next part
                        // starts with the new page. Clearing also empties the caller's lists,
                        // since they are shared through ref.
                        lstXPSResults.Add(CreatePartPackage(tempVisuals, tempDCs, sEinschraenkung, bPreview, sDruckdatum));
                        tempVisuals.Clear();
                        tempDCs.Clear();
                    }

                    // Remembers the group of the row that opened this page, so the next break
                    // check can compare against it.
                    sNewGroupingAttr = GetGroupingValue(je);

                    // Neues Visual erst jetzt erzeugen, da der Wechsel der Gruppenüberschrift es erfordert die alte Seite mit abzuschliessen
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);

                    // The returned y is the column-title line; the customer heading is drawn 2
                    // units above it, then JOURNAL_HEADER_HEIGHT + 2 moves past the rule that
                    // DrawUeberschriften_Kundenkonto drew at y + JOURNAL_HEADER_HEIGHT.
                    iPosY = DrawUeberschriften_Kundenkonto(iPosY, cx, Kopf, pLine1, bJahresAbschluss);

                    if (!String.IsNullOrWhiteSpace(je.GPNameWithSVNr_KNr))
                    {
                        // Rows without customer data get a fixed "ohne Kundenangabe" heading
                        // instead of an empty one.
                        cx.DrawText(je.GPNameWithSVNr_KNr.GetText(bold: true, fontsize: 14), new Point(40, iPosY - 2));
                    }
                    else
                    {
                        cx.DrawText("ohne Kundenangabe".GetText(bold: true, fontsize: 14), new Point(40, iPosY - 2));
                    }

                    
                    iPosY += JOURNAL_HEADER_HEIGHT;
                    iPosY += 2;
                    BOs.R.DrawDebugRaster(cx);
                }

                // Columns at 40, 105 and 170, with quantity at 580 and unit at 610 through the
                // helper.
                cx.DrawText(je.NEU_DatumString.GetText(fontsize: 11), new Point(40 + 0, iPosY));
                cx.DrawText(je.NEU_BelegText.GetText(fontsize: 11), new Point(40 + 65, iPosY));
                cx.DrawText(je.NEU_SuchtmittelBezeichnung.GetText(fontsize: 11), new Point(170, iPosY));
                // Neue Darstellung abhängig von der Einheit
                DrawKundenkonto_MengeEinheit(iPosY, cx, 580, 610, je);

                // The comment, if any, moves iPosY by its wrapped height. The returned flag tells
                // the correction helper that the cursor has already moved down.
                var bHasComment = DrawKundenkonto_Bemerkung(ref iPosY, cx, 0, 130, je);
                iPosY = DrawKundenkonto_KorrekturReferenz(iPosY, cx, 0, je, bHasComment);

                // Same 13 + line + 2 separator spacing as in the control list.
                iPosY += 13;
                cx.DrawLine(pLine, new Point(40, iPosY), new Point(720, iPosY));
                iPosY += 2;

                // The flag belongs to the row that opened this page, so the watermark goes onto
                // the new page once, right after its first row. It is then in place before that
                // page can be packaged by a later 50-page split.
                if (iNewHeightWillExceed)
                {
                    // Wasserzeichen (muss vor Page-Break erzeugt werden, da neues Visual sonst nicht im Drawingcontext landet)
                    DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
                }

                // StatusAdd reports one finished row; in preview mode no row progress is sent.
                if (StatusAdd != null && !bPreview)
                {
                    StatusAdd(this, new StatusChangedEventArgs(AktuelleListe));
                }
            }

            // Only possible when rows existed but the loop was cancelled before the first page was
            // opened.
            if (cx == null)
            {
                // Noch keine Seite erzeugt: leere Seite anlegen, um eine Exception wegen eines leeren Dokuments zu verhindern

                if (StatusChanged != null)
                {
                    StatusChanged(this, new StatusChangedEventArgs(GetDokumentUeberschrift() + ", Seite 1/1", ((double)100 / (double)100 * 100.0), AktuelleListe));
                }

                CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
            }

            // Wasserzeichen über alles legen
            DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
            // false together with the pages and the part results; the caller gets every page that
            // is not already in a part package.
            return new CreateListeResult(false, tempVisuals, tempDCs, sEinschraenkung, bPreview, lstXPSResults); //Finished to create doc
        }

        /// <summary>
        /// Adds a small correction note under a row when it was corrected or is a correction. If
        /// both fields are set, the "korrigiert durch" text replaces the other. Returns the
        /// possibly advanced y.
        /// </summary>
        private static Int32 DrawKundenkonto_KorrekturReferenz(Int32 iPosY, TDrawingContext cx, Int32 addX, JournalEintrag je, Boolean bBemerkung)
        {
            if (!String.IsNullOrEmpty(je.NEU_Korrigiert) || !String.IsNullOrEmpty(je.NEU_KorrigiertVon))
            {
                // When a comment was drawn, iPosY has already moved by its height; otherwise the
                // note needs its own line.
                if (!bBemerkung)
                {
                    iPosY += DEFAULT_LINE_HEIGHT;
                }

                String txt = "";

                if (!String.IsNullOrEmpty(je.NEU_Korrigiert))
                {
                    txt = "korrigiert " + je.NEU_Korrigiert;
                }

                if (!String.IsNullOrEmpty(je.NEU_KorrigiertVon))
                {
                    txt = "korrigiert durch " + je.NEU_KorrigiertVon;
                }

                cx.DrawText(txt.GetText(fontsize: 10), new Point(40 + addX, iPosY));
            }
            return iPosY;
        }

        /// <summary>
        /// Draws a row's comment one line below the row, wrapped at 350 units. iPosY advances by
        /// the wrapped text height, e.g. two wrapped lines of 13 move it by 26. Returns whether a
        /// comment was drawn.
        /// </summary>
        private static Boolean DrawKundenkonto_Bemerkung(ref Int32 iPosY, TDrawingContext cx, Int32 addX, Int32 SM_STARTPOS, JournalEintrag je)
        {
            Boolean bReturn = false;
            if (!String.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                var txt = je.NEU_Bemerkung.GetText(fontsize: 10);
                txt.MaxTextWidth = 350;
                // With the call's SM_STARTPOS of 130 and addX of 0 this starts at x = 170, under
                // the narcotic name column.
                cx.DrawText(txt, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));

                iPosY = iPosY + (Int32)txt.Height;
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Draws quantity and unit for movement rows; MENGE530 and MENGE590 are only the x anchors
        /// (580 and 610 in the caller). Inventory and year-end rows, including the _EXT variants,
        /// and documentation rows get no quantity. iPosY is not changed.
        /// </summary>
        private static void DrawKundenkonto_MengeEinheit(Int32 iPosY, TDrawingContext cx, Int32 MENGE530, Int32 MENGE590, JournalEintrag je)
        {
            if (je.NEU_BelegArt != DAL.BelegArt.Inventur && je.NEU_BelegArt != DAL.BelegArt.Inventur_EXT && je.NEU_BelegArt != DAL.BelegArt.Jahresabschluss && je.NEU_BelegArt != DAL.BelegArt.Jahresabschluss_EXT && !je.IstDokuZeile)
            {
                // Substances draw both GZ and NK at the same anchor; other types draw GZ and, when
                // present, the partial quantity right-aligned at 720 under the Teilmenge title.
                if (je.NEU_Typ == (int)DAL.SuchtmittelTyp.Substanz)
                {
                    cx.DrawText(je.NEU_MengeUI.GetGZ(), new Point(MENGE530, iPosY));
                    cx.DrawText(je.NEU_MengeUI.GetNK(), new Point(MENGE530, iPosY));
                }
                else
                {
                    cx.DrawText(je.NEU_MengeUI.GetGZ(), new Point(MENGE530, iPosY));
                    if (je.NEU_TeilMenge != "")
                    {
                        cx.DrawText(je.NEU_TeilMenge.GetText(fontsize: 11, right: true), new Point(720, iPosY));
                    }
                }
                // The unit text is built from the row's unit, pack size, orderable, substance and
                // partial-use fields.
                var strEinheit = DAL.LagerstandInfo.GetEinheit(je.NEU_Einheit, je.NEU_StueckZahlPkg, je.NEU_Bestellbar, je.NEU_Substanz, je.NEU_AnbruchZulaessig);
                cx.DrawText(strEinheit.GetText(fontsize: 11), new Point(MENGE590, iPosY));
            }
        }

        /// <summary>
        /// Draws the journal page header and returns the y of the column-title line, not the y
        /// below it. The separator sits JOURNAL_HEADER_HEIGHT further down, and callers must add
        /// that themselves.
        /// </summary>
        private Int32 DrawUeberschriften_Kundenkonto(Int32 iPosY, TDrawingContext cx, string Kopf, Pen pLine1, Boolean bJahresAbschluss)
        {
            iPosY = 0;
            cx.DrawText(Fixwerte.Anschrift.GetText(right: true, fontsize: 16), new Point(720, iPosY));

            // Überschriften Kundenkonto
            iPosY = 70;

            // Zur Überschrift noch den Bereich hinzufügen, wenn ungleich den Vorgabewerten
            String sDokuUeberschrift = "";
            // An explicit Kopf replaces the whole title; otherwise the title is the document
            // heading, plus month name and year unless this is a document print (BelegDruck).
            if (Kopf == null)
            {
                // Bei einem Belegdruck enthält das Monatsfeld nur das Wort Dokumentationsnachweise
                if (AktuelleListe == ListenArt.BelegDruck)
                {
                    sDokuUeberschrift = GetDokumentUeberschrift();
                }
                else
                {
                    sDokuUeberschrift = GetDokumentUeberschrift() + " " + GetMonthName(Monat) + " " + Jahr;
                }
            }
            else
            {
                sDokuUeberschrift = Kopf;
            }

            // The title may be changed by reference here before it is drawn.
            PrepareDokUeberschrift(ref sDokuUeberschrift);

            Brush headercolor = new SolidColorBrush(Color.FromRgb(90, 90, 90));

            cx.DrawText(sDokuUeberschrift.GetText(bold: true, fontsize: 20, fillBrush: headercolor), new Point(40, iPosY));
            if (bJahresAbschluss)
            {
                iPosY += 25;
                cx.DrawText("Jahresabschluss".GetText(bold: true, fontsize: 20, fillBrush: headercolor), new Point(40, iPosY));
            }
            iPosY += 40;
            cx.DrawText("Menge".GetText(right: true, fontsize: 12), new Point(595, iPosY - 1));
            cx.DrawText("Teilmenge".GetText(right: true, fontsize: 12), new Point(720, iPosY - 1));

            // The rule is placed below the titles without moving iPosY, so callers can draw a
            // heading line between the titles and the rule.
            cx.DrawLine(pLine1, new Point(40, iPosY + JOURNAL_HEADER_HEIGHT), new Point(720, iPosY + JOURNAL_HEADER_HEIGHT));
            return iPosY;
        }
    }
}
