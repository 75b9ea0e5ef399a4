/*
 * Renders two list printouts onto page visuals: a supplier account listing grouped per supplier,
 * and a receipt printout that can append scanned documents. Each page is a
 * TDrawingVisual/TDrawingContext pair kept in the tempVisuals/tempDCs lists, which the caller
 * passes by ref. Both renderers walk the journal entries and first ask a page-break check whether
 * the next row fits below MAX_HEIGHT and keeps the same grouping value. On a break they open a
 * page and draw its headings, then draw the row through small helpers that take the vertical
 * position iPosY and usually return it advanced. Previews stop after PREVIEW_PAGECOUNT page
 * breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using DAL;
using DraleRia;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Media.Imaging;
using EO.Pdf;
using ScanDAL;
using System.Windows.Xps.Serialization;
using System.Printing;
using BLL.Events;
using BLL.BOs;
using System.Windows.Threading;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        #region Render Lieferantenkonto

        /// <summary>
        /// Lays out the supplier account pages and returns the still-unpackaged pages together with
        /// any finished part packages. It does not call CreatePackage itself except when a preview
        /// stops early without a Kopf.
        /// </summary>
        ListenBO.CreateListeResult RenderLieferantenkonto(List<JournalEintrag> JournalZeilen, String Wasserzeichen,
            ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs,
            String sEinschraenkung, String sDruckdatum, Boolean bJahresAbschluss, Boolean bPreview, String Kopf = null)
        {
            SolidColorBrush dkGrey = new SolidColorBrush(Color.FromRgb(230, 230, 230));

            var CompletePackages = new List<ListenBO.XPSResult>();
            var bGroupHeadersNew = new List<string>();
            var pLine1 = new Pen(Brushes.Black, 0.5);
            var pLine2 = new Pen(Brushes.Black, 1);

            Int32 iPosY = 0;
            Int32 iDataRows = 0;
            Int32 JournalCount = JournalZeilen.Count;
            Int32 iRows = 0;
            Int32 iUpdates = Convert.ToInt32(((Double)JournalCount * PercentNotify) / 100);

            // Starts as a fixed sentinel string, so unless an entry's grouping value equals it,
            // the first entry forces a page break, which creates the first page and its headings.
            String sOldValue = "////////////\\\\\\\\\\";

            //Treffer wurden gefunden, jetzt fangen wir mal an:
            if (tempVisuals == null) tempVisuals = new List<TDrawingVisual>();
            if (tempDCs == null) tempDCs = new List<TDrawingContext>();

            TDrawingVisual cv = null;
            TDrawingContext ctx = null;

            // With no entries, a single blank page gets the headings and LieferantText. The loop
            // below then does nothing, and only the watermark and the result follow.
            if (JournalZeilen.Count == 0)
            {
                cv = CreateLeereSeite(tempVisuals, tempDCs);
                ctx = tempDCs.Last();

                iPosY = DrawUeberschriften_Lieferantenkonto(ctx, pLine2, iPosY, bJahresAbschluss, Kopf);
                ctx.DrawText(R.GetText(LieferantText, true, false, 14), new Point(40, iPosY - 2));
                iPosY += 150;
            }
         
            int iDokX = 0;
            // These list types get a 50-pixel wider margin for the date, receipt and narcotic
            // columns. All other list types print them from x=40.
            if (this.AktuelleListe == ListenArt.BelegDruck || AktuelleListe== ListenArt.SelektiverJournalDruck || AktuelleListe == ListenArt.Kontrollliste)
            {
                iDokX = 50;
            }

            Int32 iCurrentHeight;
            Int32 iPreviewCounter = 0;

            // iPosY is the running y position on the current page. Every drawing step below reads
            // it and then moves it down.
            foreach (JournalEintrag je in JournalZeilen)
            {
                // Cancelling only ends the loop. The watermark and the result are still produced
                // for the pages drawn so far.
                if (_bCancelCreateJournal)
                    break;
                var bGroupHeaders = je.GetGroupHeaders();

                // Passes false for the group-header flag, so no group-header height goes into the
                // estimate. A break comes from overflow or from a new supplier grouping value.
                Boolean bPageBreak = CalcJournalzeilenPageBreakLieferantenkonto(iPosY, sOldValue, je, false, out iCurrentHeight);
                if (bPageBreak)
                {
                    if (bPreview)
                    {
                        // Previews stop once more than PREVIEW_PAGECOUNT page breaks have been
                        // seen; the stopping entry is not drawn yet, so the result always reports
                        // further pages.
                        if (iPreviewCounter++ > PREVIEW_PAGECOUNT)
                        {
                            if (Kopf == null)
                                CreatePackage(tempVisuals, tempDCs, sEinschraenkung, bPreview);
                            return new ListenBO.CreateListeResult(false);
                        }
                    }

                    // Once 50 or more pages are held, they go into a part package and both lists
                    // are emptied. CompletePackages collects these packages in order, and only the
                    // pages after the last split stay in tempVisuals.
                    if (tempVisuals.Count >= 50)
                    {
                        CompletePackages.Add(CreatePartPackage(tempVisuals, tempDCs, sEinschraenkung, bPreview, sDruckdatum));
                        tempVisuals.Clear();
                        tempDCs.Clear();
                    }

                    // Remembered so that the next break check detects when the grouping value
                    // changes again.
                    sOldValue = GetGroupingValue(je);

                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref cv, ref ctx);

                    // The headings method restarts at the top of the page and returns the heading
                    // row's y. The supplier name is printed 2 pixels above it, or a fixed
                    // placeholder when the name is blank.
                    iPosY = DrawUeberschriften_Lieferantenkonto(ctx, pLine2, iPosY, bJahresAbschluss, Kopf);
                    if (string.IsNullOrWhiteSpace(je.GPNameWithSVNr_KNr))
                        ctx.DrawText(R.GetText("ohne Lieferantenangabe", true, false, 14), new Point(40, iPosY - 2));
                    else
                        ctx.DrawText(R.GetText(je.GPNameWithSVNr_KNr, true, false, 14), new Point(40, iPosY - 2));


                    // Skips past the heading row. The heading method has already drawn the rule at
                    // this offset.
                    iPosY += JOURNAL_HEADER_HEIGHT;



                    iPosY += 2;
                    R.DrawDebugRaster(ctx);
                }


                // Date and receipt text start at x=40+iDokX, with the receipt 65 pixels further
                // right. The narcotic name starts at x=170+iDokX.
                ctx.DrawText(R.GetText(je.NEU_DatumString, false, false, 11), new Point(40 + iDokX, iPosY));
                ctx.DrawText(R.GetText(je.NEU_BelegText, false, false, 11), new Point(40 + iDokX + 65, iPosY));
                ctx.DrawText(R.GetText(je.NEU_SuchtmittelBezeichnung, false, false, 11), new Point(170 + iDokX, iPosY));

                DrawLieferantenkonto_MengeEinheit(iPosY, ctx, je);

                bool bBemerkung = false;

                // A remark moves iPosY down by its measured height and sets bBemerkung. The
                // correction line below uses that flag to decide whether it still needs its own
                // line.
                DrawLieferantenkonto_Bemerkung(ref iPosY, ctx, iDokX, 130, je, ref bBemerkung);

                iPosY = DrawLieferantenkonto_KorrekturReferenz(iPosY, ctx, iDokX, je, bBemerkung);


                // Closes the row: one line height, a thin rule from x=40 to 720, then 2 pixels of
                // spacing. The break estimate adds the same 2 + DEFAULT_LINE_HEIGHT.
                iPosY += DEFAULT_LINE_HEIGHT;
                ctx.DrawLine(pLine1, new Point(40, iPosY), new Point(720, iPosY));
                iPosY += 2;

                iDataRows++;

                // The watermark is drawn on a page right after its first row, so it lies over that
                // row.
                if (bPageBreak)
                {
                    DrawWasserzeichen(Wasserzeichen, ctx, Abschluss == null);
                }


                // Reports each drawn row, but only for real output, never for previews.
                if (StatusAdd != null && !bPreview)
                {
                    StatusAdd(this, new StatusChangedEventArgs(this.AktuelleListe));
                }

            }


            // ctx is still null only if no page was ever created, for example when cancelled
            // before the first entry. A 1/1, 100% status is then sent, and an empty page is made
            // so the watermark has a target.
            if (ctx == null)
            {
                if (StatusChanged != null) StatusChanged(this, new StatusChangedEventArgs(this.GetDokumentUeberschrift() + ", Seite 1/1", 100, this.AktuelleListe));
                CreateNewEmptyVisual(tempVisuals, tempDCs, ref cv, ref ctx);
            }



            DrawWasserzeichen(Wasserzeichen, ctx, Abschluss == null);

            // Returns the remaining pages, the filter text, the preview flag and the part packages
            // for the caller to assemble.
            return new ListenBO.CreateListeResult(false, tempVisuals, tempDCs, sEinschraenkung, bPreview, CompletePackages);
        }

        /// <summary>
        /// Prints the amount and unit for ordinary movements. Inventory and year-end entries, and
        /// their _EXT variants, are skipped, and so are document rows. iPosY is not changed here.
        /// </summary>
        private static void DrawLieferantenkonto_MengeEinheit(int iPosY, TDrawingContext cx, JournalEintrag je)
        {
            if (je.NEU_BelegArt != BelegArt.Inventur && je.NEU_BelegArt != BelegArt.Inventur_EXT &&
                je.NEU_BelegArt != BelegArt.Jahresabschluss && je.NEU_BelegArt != BelegArt.Jahresabschluss_EXT &&
                !je.IstDokuZeile)
            {
                // For substances, both R.GetGZ and R.GetNK texts are drawn at the same point
                // x=660. Other types draw only the R.GetGZ text.
                if (je.NEU_Typ == (int)SuchtmittelTyp.Substanz)
                {
                    cx.DrawText(R.GetGZ(je.NEU_MengeUI, null, false), new Point(660, iPosY));
                    cx.DrawText(R.GetNK(je.NEU_MengeUI, null), new Point(660, iPosY));
                }
                else
                {
                    cx.DrawText(R.GetGZ(je.NEU_MengeUI, null, false), new Point(660, iPosY));
                }

                // The unit label comes from the entry's unit, package size, orderable, substance
                // and partial-use values and is printed at x=695.
                string Bezeichnung = DAL.LagerstandInfo.GetEinheit(je.NEU_Einheit, je.NEU_StueckZahlPkg, je.NEU_Bestellbar, je.NEU_Substanz, je.NEU_AnbruchZulaessig);

                cx.DrawText(R.GetText(Bezeichnung, false, false, 11), new Point(695, iPosY));
            }
        }
        /// <summary>
        /// Draws the remark one line below the row, wrapped at 350 pixels and starting at
        /// x=40+SM_STARTPOS+addX. iPosY then moves down by the wrapped text's height, so a
        /// three-line remark moves it by three text lines.
        /// </summary>
        private static void DrawLieferantenkonto_Bemerkung(ref Int32 iPosY, TDrawingContext cx, Int32 addX, Int32 SM_STARTPOS, JournalEintrag je, ref bool bBemerkung)
        {
            if (!string.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                FormattedText tb = R.GetText(je.NEU_Bemerkung, false, false, 10);
                tb.MaxTextWidth = 350;
                cx.DrawText(tb, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));
                iPosY += (Int32)tb.Height;
                bBemerkung = true;
            }
        }

        /// <summary>
        /// Draws a correction note when either correction field is set and returns the new y.
        /// Without a remark, it first moves one line down so the note sits below the row.
        /// </summary>
        private static Int32 DrawLieferantenkonto_KorrekturReferenz(Int32 iPosY, TDrawingContext cx,
            Int32 addX, JournalEintrag je, Boolean bBemerkung)
        {
            if (!string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon))
            {
                if (!bBemerkung)
                    iPosY += DEFAULT_LINE_HEIGHT;

                string text = "";
                // When both fields are set, the second assignment wins. With Korrigiert "12" and
                // KorrigiertVon "15", the text reads "korrigiert durch 15".
                if (!string.IsNullOrEmpty(je.NEU_Korrigiert)) text = "korrigiert " + je.NEU_Korrigiert;
                if (!string.IsNullOrEmpty(je.NEU_KorrigiertVon)) text = "korrigiert durch " + je.NEU_KorrigiertVon;

                cx.DrawText(R.GetText(text, false, false, 10), new Point(40 + addX, iPosY));
            }
            return iPosY;
        }

        /// <summary>
        /// Draws the page header and returns the y of the column heading row. The incoming iPosY is
        /// ignored, because headings always start at the top of a page.
        /// </summary>
        private Int32 DrawUeberschriften_Lieferantenkonto(TDrawingContext cx, Pen pLine1, Int32 iPosY, Boolean bJahresabschluss, String Kopf)
        {

            iPosY = 0;
            // The address is placed at x=720, the right end of the 40–720 rules used throughout.
            cx.DrawText(R.GetText(Fixwerte.Anschrift, false, true, 16), new Point(720, iPosY));

            iPosY = ANSCHRIFT_HEIGHT;

            string ueb;
            // A supplied Kopf replaces the computed title. Without it, the document title is used,
            // and every list type except BelegDruck adds the month name and year.
            if (Kopf == null)
            {
                if (AktuelleListe == ListenArt.BelegDruck)
                {
                    ueb = this.GetDokumentUeberschrift();
                }
                else
                {
                    ueb = this.GetDokumentUeberschrift() + " " + this.GetMonthName(this.Monat) + " " + this.Jahr.ToString();
                }
                // One pass turns each double space into a single one. An empty month name in
                // "Title  2024" gives "Title 2024", but three spaces still leave two.
                ueb = ueb.Replace("  ", " ");
            }
            else
            {
                ueb = Kopf;
            }

            PrepareDokUeberschrift(ref ueb);

            Brush col = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            cx.DrawText(R.GetText(ueb, true, false, 20, col), new Point(40, iPosY));

            if (bJahresabschluss)
            {
                iPosY += 25;
                cx.DrawText(R.GetText("Jahresabschluss", true, false, 20, col), new Point(40, iPosY));
            }


            iPosY += 40;
            cx.DrawText(R.GetText("Menge", false, true, 12), new Point(720, iPosY - 1));



            // The rule is drawn one heading height below the returned y, which is why callers add
            // JOURNAL_HEADER_HEIGHT after drawing their heading text.
            cx.DrawLine(pLine1, new Point(40, iPosY + JOURNAL_HEADER_HEIGHT), new Point(720, iPosY + JOURNAL_HEADER_HEIGHT));

            return iPosY;
        }

        /// <summary>
        /// Estimates the next row's height in currentHeight. It reports a break when the row would
        /// reach MAX_HEIGHT or when the entry's grouping value differs from OldValue.
        /// </summary>
        private Boolean CalcJournalzeilenPageBreakLieferantenkonto(Int32 iPosY, string OldValue, JournalEintrag je, Boolean bGroupHeader, out Int32 currentHeight)
        {
            currentHeight = 0;
            if (bGroupHeader)
                currentHeight += GROUPHEADER_HEIGHT;

            // These list types reserve one more line per row. For the other list types the
            // estimate is only the row line plus the rule spacing.
            if (this.AktuelleListe == ListenArt.Journal || this.AktuelleListe == ListenArt.Kundenkonto || this.AktuelleListe == ListenArt.SelektiverJournalDruck || this.AktuelleListe == ListenArt.Kontrollliste)
            {
                currentHeight += DEFAULT_LINE_HEIGHT;
            }

            // 2 pixels for the rule spacing plus one line for the row itself, matching the steps
            // that close a row.
            currentHeight += 2;
            currentHeight += DEFAULT_LINE_HEIGHT;

            if (!string.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                // A remark with at least ANSCHRIFT_HEIGHT characters, or one with a line break, is
                // measured as formatted text at the same 350-pixel width used for drawing. A
                // shorter one counts as a flat 11 pixels.
                if (je.NEU_Bemerkung.Length >= ANSCHRIFT_HEIGHT || je.NEU_Bemerkung.Contains('\n'))
                {
                    FormattedText tb = R.GetText(je.NEU_Bemerkung, false, false, 10);
                    tb.MaxTextWidth = 350;
                    currentHeight += (Int32)tb.Height;
                }
                else
                {
                    currentHeight += 11;
                }
            }
            else if (!string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon))
            {
                currentHeight += DEFAULT_LINE_HEIGHT;
            }

            // Example: with iPosY at MAX_HEIGHT-20 and a 30-pixel row, 30 ≥ 20 gives a break even
            // within the same supplier.
            if ((iPosY + currentHeight) >= MAX_HEIGHT || OldValue != GetGroupingValue(je))
            {
                return true;
            }
            return false;
        }


        #endregion
        #region Render Belegdruck

        /// <summary>
        /// Lays out the receipt printout with group headings and several lines per entry. For
        /// BelegDruck it then appends the documents attached to the receipt or closing. Unless a
        /// Kopf is given, it packages the pages itself.
        /// </summary>
        private ListenBO.CreateListeResult RenderBelegdruck(List<JournalEintrag> JournalZeilen, String Wasserzeichen,
            ref List<TDrawingVisual> tempVisuals,
            ref List<TDrawingContext> tempDCs,
            String sEinschraenkung,
            Boolean bPreview,
            String Kopf = null,
            Boolean bWithDocuments = true /* Wenn BelegDruck: Dokumente mit ausdrucken*/)
        {

            SolidColorBrush dkGrey = new SolidColorBrush(Color.FromRgb(230, 230, 230));

            String sOldGroupHeaders = "";
            List<string> bGroupHeadersOld = new List<string>();
            var pLine1 = new Pen(Brushes.Black, 0.5);
            var pLine2 = new Pen(Brushes.Black, 1);

            Int32 iPosY = 0;

            Int32 JournalCount = JournalZeilen.Count;

            Int32 iRows = 0;

            Int32 iUpdates;
            // Status is sent every iUpdates rows.
            iUpdates = Convert.ToInt32((JournalCount * this.PercentNotify) / 100);
            // A small list can make the interval 0. Raising it to 1 keeps the modulo below from
            // dividing by zero and gives a status on every row.
            if (iUpdates == 0) iUpdates = 1;

            String sOldValue = "////////////\\\\\\\\\\";

            //Treffer wurden gefunden, jetzt fangen wir mal an:
            if (tempVisuals == null) tempVisuals = new List<TDrawingVisual>();
            if (tempDCs == null) tempDCs = new List<TDrawingContext>();

            TDrawingVisual cv = null;
            TDrawingContext ctx = null;

            // With no entries, only a blank page is created, 150 pixels down and without headings.
            if (JournalZeilen.Count == 0)
            {
                cv = CreateLeereSeite(tempVisuals, tempDCs);
                ctx = tempDCs.Last();

                iPosY += 150;
            }

            Int32 iDokX = 50;

            Int32 iCurrentHeight;
            Int32 iPreviewCounter = 0;

            foreach (JournalEintrag je in JournalZeilen)
            {
                var bGroupHeaders = je.GetGroupHeaders();

                // The group-header flag is set when the entry's combined header string differs
                // from the last one drawn. The break check can then make room for group headings.
                Boolean bPageBreak = CalcJournalzeilenPageBreak(iPosY, sOldValue, je, bGroupHeaders != sOldGroupHeaders, out iCurrentHeight);

                if (bPageBreak)
                {
                    if (bPreview)
                    {
                        if (iPreviewCounter++ > PREVIEW_PAGECOUNT)
                        {
                            if (Kopf == null)
                                CreatePackage(tempVisuals, tempDCs, sEinschraenkung, bPreview);
                            // When the preview stops, the result is true only if the stopping
                            // entry is the list's last one.
                            return new ListenBO.CreateListeResult(JournalZeilen.Last() == je);
                        }
                    }

                    sOldValue = GetGroupingValue(je);

                    // DoJournalPageBreak opens the next page and sets iPosY and ctx, and the
                    // column headings follow on it.
                    DoJournalPageBreak(tempVisuals, tempDCs, Kopf, ref iPosY, ref cv, ref ctx);

                    ctx.DrawText(R.GetText("#", false, false, 12), new Point(40, iPosY));
                    ctx.DrawText(R.GetText("Datum", false, false, 12), new Point(40 + iDokX, iPosY));
                    ctx.DrawText(R.GetText("Beleg", false, false, 12), new Point(40 + iDokX + 65, iPosY));

                    // When the entry that opens the page is a document row, the narcotic, amount
                    // and partial-amount headings are left out.
                    if (je.IstDokuZeile == false)
                    {
                        ctx.DrawText(R.GetText("Suchtmittel", false, false, 12), new Point(170 + iDokX, iPosY));
                        ctx.DrawText(R.GetText("Menge", false, true, 12), new Point(595, iPosY - 1));
                        ctx.DrawText(R.GetText("Teilmenge", false, true, 12), new Point(720, iPosY - 1));
                    }


                    iPosY += JOURNAL_HEADER_HEIGHT;

                    ctx.DrawLine(pLine2, new Point(40, iPosY), new Point(720, iPosY));

                    iPosY += 2;
                    R.DrawDebugRaster(ctx);
                }



                // Group headings are redrawn only when the combined header string changes.
                // sOldGroupHeaders and bGroupHeadersOld then take the new values.
                if (je.GetGroupHeaders() != sOldGroupHeaders)
                {
                    sOldGroupHeaders = bGroupHeaders;

                    for (int i = 0; i < je.NEU_GroupHeaders.Count; i++)
                    {
                        // Only levels that differ from the previous entry's list, or are beyond
                        // its length, are drawn. From [A,B] to [A,C], only "  C" at level 1 is
                        // drawn, indented two spaces per level.
                        if (i >= bGroupHeadersOld.Count || je.NEU_GroupHeaders[i] != bGroupHeadersOld[i])
                        {
                            ctx.c.DrawRectangle(dkGrey, null, new System.Windows.Rect(40, iPosY, 680, 20));
                            // Blank header values print as "(keine Angabe)" on the same grey
                            // 680×20 band.
                            if (string.IsNullOrWhiteSpace(je.NEU_GroupHeaders[i]))
                                ctx.DrawText(R.GetText("".PadLeft(i * 2) + "(keine Angabe)", true, false, 14), new Point(40, iPosY));
                            else
                                ctx.DrawText(R.GetText("".PadLeft(i * 2) + je.NEU_GroupHeaders[i], true, false, 14), new Point(40, iPosY));
                            iPosY += GROUPHEADER_HEIGHT;
                        }
                    }

                    bGroupHeadersOld = je.NEU_GroupHeaders;
                }



                ctx.DrawText(R.GetText(je.NEU_JournalNummer.ToString(), false, false, 11), new Point(40, iPosY));
                ctx.DrawText(R.GetText(je.NEU_DatumString, false, false, 11), new Point(40 + iDokX, iPosY));
                // The receipt and narcotic texts pass !NEU_Status as the last GetText argument,
                // and so does the Erfasser text.
                ctx.DrawText(R.GetText(je.NEU_BelegText, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(40 + iDokX + 65, iPosY));
                ctx.DrawText(R.GetText(je.NEU_SuchtmittelBezeichnung, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(170 + iDokX, iPosY));

                // Draws the amount at x=580 and the unit at x=610 and always moves one line down.
                // The parameter names do not match these positions.
                iPosY = DrawBelegdruck_MengeEinheit(iPosY, ctx, 580, 610, je);

           

                // True when any second-line content exists. If a stock value is present, it is
                // then moved down one line to clear that content.
                Boolean bSpaceNeeded = !string.IsNullOrWhiteSpace(je.NEU_GPName) || !string.IsNullOrEmpty(je.NEU_RezeptNummer) || !string.IsNullOrEmpty(je.NEU_SGVignetteNummer) || !string.IsNullOrEmpty(je.NEU_Bemerkung) || !string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon);

                // The business partner and the prescription or vignette number share the second
                // line and leave iPosY unchanged.
                DrawBelegdruck_Geschaeftspartner(iPosY, ctx, iDokX, 130, je);
                DrawBelegdruck_RezeptNummerSGVignette(iPosY, ctx, je);

                // Each remark moves iPosY by its own height, so an active remark and a cancelled
                // remark stack.
                iPosY = DrawBelegdruck_Bemerkung(iPosY, ctx, iDokX, 130, je);
                iPosY = DrawBelegdruck_BemerkungAufgehoben(iPosY, ctx, iDokX, 130, je);

                // The correction note is drawn 2 pixels below the current y and does not move it.
                DrawBelegdruck_KorrekturReferenz(iPosY, ctx, iDokX, je);

                iPosY = DrawBelegdruck_LagerstandSG3(iPosY, ctx, iDokX, je, bSpaceNeeded);

                // The Erfasser line adds the final line height, the thin rule and 2 pixels of
                // spacing for the entry.
                iPosY = DrawBelegdruck_Erfasser(pLine1, iPosY, ctx, 130, je);

                iRows++;

                if (bPageBreak)
                {
                    DrawWasserzeichen(Wasserzeichen, ctx, Abschluss == null);
                }

                // Example: 200 rows with an interval of 10 send status at rows 10, 20, …. The
                // percentage is iRows/JournalCount·100, and the page number is the current page
                // count.
                if ((iRows % iUpdates) == 0)
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new StatusChangedEventArgs(this.GetDokumentUeberschrift() + " Seite " + tempVisuals.Count.ToString(), ((Double)iRows / (Double)JournalCount) * 100, this.AktuelleListe));
                    }
                }
            }

            #region Dokumente

            // Attached documents are appended only for a receipt printout, and only from the first
            // entry; with no entries nothing is appended.
            if (this.AktuelleListe == ListenArt.BelegDruck && JournalZeilen.Count > 0)
            {
                DokumentZuordnung dzuo = null;

                // Documents are looked up through the first entry's NEU_BelegNr. It names a
                // receipt, or a closing for the two _EXT types.
                JournalEintrag je = JournalZeilen.FirstOrDefault();

                if (je.NEU_BelegArt != BelegArt.Inventur_EXT && je.NEU_BelegArt != BelegArt.Jahresabschluss_EXT)
                {
                    Int32 BelegNr = je.NEU_BelegNr;
                    // The receipt is loaded, then its document assignment, which is refreshed from
                    // the database so that stored values win over cached ones.
                    Beleg b = DT.ASEntities.Beleg.Where(n => n.BelegNr == BelegNr).FirstOrDefault();
                    b.DokumentZuordnungReference.Load();

                    if (b.DokumentZuordnung != null)
                    {
                        b.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, b.DokumentZuordnung);
                        // Nachladen
                        b.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, b.DokumentZuordnung.Dokument);
                    }

                    dzuo = b.DokumentZuordnung;

                }
                else // Abschlüsse
                {
                    // For _EXT inventory or year-end entries, the same number is used as a closing
                    // number.
                    Int32 AbschlussNr = je.NEU_BelegNr;
                    Abschluss b = DT.ASEntities.Abschluss.Where(n => n.AbschlussNr == AbschlussNr).FirstOrDefault();
                    b.DokumentZuordnungReference.Load();

                    if (b.DokumentZuordnung != null)
                    {
                        b.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, b.DokumentZuordnung);                        
                    }

                    dzuo = b.DokumentZuordnung;
                }

                // Nothing is appended when bWithDocuments is false or no assignment exists.
                if (bWithDocuments && dzuo != null)
                {

                    var borderPen = new Pen(Brushes.Black, 1);

                    // Refreshes the assignment again before loading its documents. ToList takes a
                    // snapshot in SortIndex order before any drawing starts.
                    dzuo.GetContext().Refresh(System.Data.Objects.RefreshMode.StoreWins, dzuo);
                    dzuo.Dokument.Load();
                    foreach (Dokument dok in dzuo.Dokument.OrderBy(n => n.SortIndex).ToList())
                    {
                        if (!dok.IstGeloescht)
                        {
                            // Deleted documents are skipped. XPS documents count only when
                            // ShouldPrintXPSAsImage holds for the first entry, while other types
                            // always count.
                            if (dok.Typ != "XPS" || ShouldPrintXPSAsImage(je))
                            {
                                if (!dok.DokumentDBInfoReference.IsLoaded)
                                    dok.DokumentDBInfoReference.Load();

                                // A document starts on a new page when the current page is already
                                // past y=300.
                                if (iPosY > 300)
                                {
                                    DoJournalPageBreak(tempVisuals, tempDCs, Kopf, ref iPosY, ref cv, ref ctx);
                                }

                                Tuple<Byte[], Byte[]> doc = null;
                                String errorMsg = "";
                                try
                                {
                                    // If loading fails, a bold error line naming the storage GUID,
                                    // storage name and data id is drawn. The loop then moves on to
                                    // the next document, so one missing file does not stop the
                                    // printout.
                                    doc = DocumentManager.GetDocument(dok.DokumentDBInfo, dok.DokumentdatenId);
                                }
                                catch (Exception)
                                {
                                    errorMsg = "Dokument nicht gefunden! {" + dok.DokumentDBInfo.DBGuid.ToString() + ": " + dok.DokumentDBInfo.Name + ", " + dok.DokumentdatenId.ToString() + "}";
                                    ctx.DrawText(R.GetText(errorMsg, true), new Point(20, iPosY));
                                    iPosY += DEFAULT_LINE_HEIGHT;
                                    continue;
                                }

                                if (doc != null)
                                {
                                    // GIF documents draw the first byte array, and ePDF documents
                                    // the second. Each image advances iPosY by its returned height
                                    // plus a 25-pixel gap.
                                    if (dok.Typ == "GIF")
                                    {
                                        Double res = DrawImageToXPS(doc.Item1, dok.Rotation, iPosY, ctx, borderPen);
                                        iPosY += ((Int32)res + 25);
                                    }
                                    else if (dok.Typ == "ePDF")
                                    {
                                        Double res = DrawImageToXPS(doc.Item2, dok.Rotation, iPosY, ctx, borderPen);
                                        iPosY += ((Int32)res + 25);
                                    }
                                    else if (dok.Typ == "XPS")
                                    {
                                        // XPS documents are turned into one GIF per page on the
                                        // dispatcher. Each page gets the same y>300 page-break
                                        // check, is drawn without rotation, and has its URI
                                        // released afterwards.
                                        var xps = ScanDAL.XPSHelper.GetXpsFromByteArray(doc.Item1);
                                        if (ShouldPrintXPSAsImage(je))
                                        {
                                            List<Byte[]> XPSpagestoGIF = ScanDAL.XPSHelper.GetAllPagesAsGIFFromXPS(xps.Key, this._disp);
                                            for (Int32 i = 0; i < XPSpagestoGIF.Count; i++)
                                            {
                                                if (iPosY > 300)
                                                {
                                                    DoJournalPageBreak(tempVisuals, tempDCs, Kopf, ref iPosY, ref cv, ref ctx);
                                                }
                                                Double res = DrawImageToXPS(XPSpagestoGIF[i], 0, iPosY, ctx, borderPen);
                                                iPosY += ((Int32)res + 25);
                                            }

                                            ScanDAL.XPSHelper.ReleaseUri(xps.Value);
                                        }
                                    }
                                }
                            }
                        } //if (!dok.IstGeloescht)
                    }
                } // if (bWithDocuments && dzuo != null)
            }

            #endregion


            // ctx is still null only if no page was created, for example with entries but no page
            // break. An empty page is then created for the watermark.
            if (ctx == null)
            {
                if (StatusChanged != null) StatusChanged(this, new StatusChangedEventArgs(this.GetDokumentUeberschrift() + ", Seite 1/1", 100, this.AktuelleListe));
                CreateNewEmptyVisual(tempVisuals, tempDCs, ref cv, ref ctx);
            }

            DrawWasserzeichen(Wasserzeichen, ctx, Abschluss == null);

            // With a Kopf, no package is built here. The pages stay in the tempVisuals and tempDCs
            // lists the caller holds.
            if (Kopf == null)
                CreatePackage(tempVisuals, tempDCs, sEinschraenkung, bPreview);
            if (StatusChanged != null) StatusChanged(this, new StatusChangedEventArgs(this.GetDokumentUeberschrift(), 100, this.AktuelleListe));

            // A finished run returns false, as the supplier listing does.
            return new ListenBO.CreateListeResult(false);
        }

        /// <summary>
        /// True for every receipt type except inventory and year-end, including their _EXT
        /// variants. It decides whether XPS attachments are printed as page images.
        /// </summary>
        private static bool ShouldPrintXPSAsImage(JournalEintrag je)
        {
            return je.NEU_BelegArt != BelegArt.Inventur && je.NEU_BelegArt != BelegArt.Inventur_EXT &&
                je.NEU_BelegArt != BelegArt.Jahresabschluss && je.NEU_BelegArt != BelegArt.Jahresabschluss_EXT;
        }

        private static int DrawBelegdruck_MengeEinheit(int iPosY, TDrawingContext cx, int MENGE530, int MENGE590, JournalEintrag je)
        {
            if (je.NEU_BelegArt != BelegArt.Inventur && je.NEU_BelegArt != BelegArt.Inventur_EXT &&
                je.NEU_BelegArt != BelegArt.Jahresabschluss && je.NEU_BelegArt != BelegArt.Jahresabschluss_EXT &&
                !je.IstDokuZeile)
            {
                if (je.NEU_Typ == (int)SuchtmittelTyp.Substanz)
                {
                    cx.DrawText(R.GetGZ(je.NEU_MengeUI, null, false), new Point(MENGE530, iPosY));
                    cx.DrawText(R.GetNK(je.NEU_MengeUI, null), new Point(MENGE530, iPosY));
                }
                else
                {
                    cx.DrawText(R.GetGZ(je.NEU_MengeUI, null, false), new Point(MENGE530, iPosY));
                    // For non-substances, a non-empty partial amount is printed at x=720 in the
                    // partial-amount column.
                    if (je.NEU_TeilMenge != "")
                        cx.DrawText(R.GetText(je.NEU_TeilMenge, false, true, 11), new Point(720, iPosY));
                }

                string Bezeichnung = DAL.LagerstandInfo.GetEinheit(je.NEU_Einheit, je.NEU_StueckZahlPkg, je.NEU_Bestellbar, je.NEU_Substanz, je.NEU_AnbruchZulaessig);

                cx.DrawText(R.GetText(Bezeichnung, false, false, 11), new Point(MENGE590, iPosY));
            }

            // The line advance happens even for skipped types, so every entry reserves its first
            // line.
            iPosY += DEFAULT_LINE_HEIGHT;
            return iPosY;
        }
        /// <summary>
        /// Prints "Erfasser / Signator" at x=590, limited to SM_STARTPOS pixels on one line and cut
        /// with an ellipsis. It then moves one line down, draws the entry's closing rule and adds 2
        /// pixels.
        /// </summary>
        private static int DrawBelegdruck_Erfasser(Pen pLine, int iPosY, TDrawingContext cx, int SM_STARTPOS, JournalEintrag je)
        {
            FormattedText tb = R.GetText(je.NEU_Erfasser + " / " + je.NEU_Signator, false, false, 10, Brushes.Black, false, !je.NEU_Status);
            tb.MaxTextWidth = SM_STARTPOS;
            tb.MaxLineCount = 1;
            tb.Trimming = System.Windows.TextTrimming.CharacterEllipsis;
            cx.DrawText(tb, new Point(590, iPosY));

            iPosY += DEFAULT_LINE_HEIGHT;
            cx.DrawLine(pLine, new Point(40, iPosY), new Point(720, iPosY));
            iPosY += 2;
            return iPosY;
        }

        /// <summary>
        /// Prints the decoded stock value at x=40+addX. When other second-line content exists, it
        /// moves one line down first and returns that y without advancing past the text.
        /// </summary>
        private static int DrawBelegdruck_LagerstandSG3(int iPosY, TDrawingContext cx, Int32 addX, JournalEintrag je, Boolean bSpaceUsed)
        {
            if (je.NEU_LagerstandSG3 != null)
            {
                if (bSpaceUsed)
                {
                    iPosY += DEFAULT_LINE_HEIGHT;
                }

                cx.DrawText(R.GetText("Bestand: " + DraleRia.LagerstandUmrechnung.DecodeMenge(je.NEU_LagerstandSG3.Value, je.NEU_BelegArt), false, false, 10), new Point(40 + addX, iPosY));
            }
            return iPosY;
        }

        /// <summary>
        /// Same text rule as the supplier version, where KorrigiertVon wins over Korrigiert, but
        /// drawn at y+2 without moving iPosY.
        /// </summary>
        private static void DrawBelegdruck_KorrekturReferenz(Int32 iPosY, TDrawingContext cx, Int32 addX, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon))
            {
                string text = "";
                if (!string.IsNullOrEmpty(je.NEU_Korrigiert)) text = "korrigiert " + je.NEU_Korrigiert;
                if (!string.IsNullOrEmpty(je.NEU_KorrigiertVon)) text = "korrigiert durch " + je.NEU_KorrigiertVon;

                cx.DrawText(R.GetText(text, false, false, 10), new Point(40 + addX, iPosY + 2));
            }
        }

        /// <summary>
        /// Draws the cancelled remark one line below y, wrapped at 350 pixels, with false as the
        /// last GetText argument, and advances by its height.
        /// </summary>
        private static Int32 DrawBelegdruck_BemerkungAufgehoben(Int32 iPosY, TDrawingContext cx, Int32 addX, Int32 SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_BemerkungAufgehoben))
            {
                FormattedText tb = R.GetText(je.NEU_BemerkungAufgehoben, false, false, 10, Brushes.Black, false, false);
                tb.MaxTextWidth = 350;
                cx.DrawText(tb, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));
                iPosY += (Int32)tb.Height;
            }
            return iPosY;
        }



        #endregion
    }
}
