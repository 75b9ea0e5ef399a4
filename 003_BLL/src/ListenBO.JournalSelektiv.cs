/*
 * Lays out journal entries as drawn pages for two list renderings, a selective journal and a plain
 * journal. Each renderer walks the entries in order and asks CalcJournalzeilenPageBreak before
 * each entry whether to open a new page. On a break it starts a fresh visual with headings. It
 * then hands the entry to small Draw helpers, most of which take the vertical position iPosY and
 * return it moved down. The page lists tempVisuals and tempDCs come in by ref and are created when
 * null. Whenever 50 or more visuals have built up at a break, they are turned into a part package
 * and cleared, and the remaining pages and finished packages are returned together in a
 * CreateListeResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DAL;
using DraleRia;
using System.IO.Compression;
using System.Windows.Media;
using System.Windows;
using System.Printing;
using WebDAL;
using BLL.Events;
using EO.Pdf;
using System.Windows.Controls;
using BLL.BOs;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using ScanDAL;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        #region Journal
        /// <summary>
        /// Draws the remark and returns the new y. When a prescription number or partner name
        /// occupies the current line, the remark goes one DEFAULT_LINE_HEIGHT lower and y grows by
        /// the text height. Otherwise the remark is drawn on the current line and y is first pulled
        /// back one line, so the result is iPosY plus text height minus one line height. Without a
        /// remark, y comes back unchanged.
        /// </summary>
        private static int DrawBelegdruck_Bemerkung(int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                FormattedText text = R.GetText(je.NEU_Bemerkung, false, false, 10, Brushes.Black, false, !je.NEU_Status);
                // Capping the width at 350 makes long remarks wrap, and the wrapped height is what
                // moves y further down.
                text.MaxTextWidth = 350;

                if ((!string.IsNullOrEmpty(je.NEU_RezeptNummer)) || (!string.IsNullOrWhiteSpace(je.NEU_GPName)))
                {
                    cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));
                }
                else
                {
                    cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY));
                    iPosY -= DEFAULT_LINE_HEIGHT;
                }

                iPosY += (int)text.Height;

            }
            return iPosY;
        }

        /// <summary>
        /// Prints the prescription number at x 415 and the vignette number at x 500 on the given
        /// line whenever either one is non-empty; y is not moved.
        /// </summary>
        private static void DrawBelegdruck_RezeptNummerSGVignette(int iPosY, TDrawingContext cx, JournalEintrag je)
        {
            if ((!string.IsNullOrEmpty(je.NEU_RezeptNummer))||(!string.IsNullOrEmpty(je.NEU_SGVignetteNummer)))
            {
                cx.DrawText(R.GetText(je.NEU_RezeptNummer.Trim(), false, false, 10), new Point(415, iPosY));
                cx.DrawText(R.GetText(je.NEU_SGVignetteNummer.Trim(), false, false, 10), new Point(500, iPosY));
            }
        }

        /// <summary>
        /// The blank test is on NEU_GPName, but the text shown is GPNameWithSVNr_KNr, cut to one
        /// line of 175 units with an ellipsis.
        /// </summary>
        private static void DrawBelegdruck_Geschaeftspartner(int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrWhiteSpace(je.NEU_GPName))
            {
                FormattedText text = R.GetText(je.GPNameWithSVNr_KNr, false, false, 11);
                text.MaxTextWidth = 175;
                text.MaxLineCount = 1;
                text.Trimming = TextTrimming.CharacterEllipsis;
                cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY));
            }
        }
        #endregion

        #region JournalSelektiv
        /// <summary>
        /// Renders one group of selective journal entries onto pages and, when bIsLastGroup is set,
        /// appends a selection summary. Pages from earlier calls stay in the ref lists, while group
        /// header state starts fresh on each call. Drawing an entry needs cx, which only the
        /// empty-list branch or a page break sets, so the first entry of a call relies on
        /// CalcJournalzeilenPageBreak reporting a break.
        /// </summary>
        private CreateListeResult RenderJournalSelektiv(List<JournalEintrag> JournalZeilen, string Wasserzeichen, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs, string sEinschraenkung, string sDruckdatum, bool bIsLastGroup)
        {
            // Light gray fill for the group header bands, which span the 680-unit content width
            // from x 40 to 720.
            var _brush = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            List<XPSResult> CompletePackages = new List<XPSResult>();
            // Joined group header text of the previous entry; a change feeds the page break
            // decision and triggers reprinting of header bands.
            string LastKopfdatenString = "";
            // Header levels already printed, compared level by level against each new entry's
            // NEU_GroupHeaders.
            List<string> CurrentGroupHeaders = new List<string>();

            var _pen = new Pen(Brushes.Black, 0.5);
            var _penDark = new Pen(Brushes.Black, 1);

            int iPosY = 0;
            #region Beleg-Variable
            int AnzahlZeilen = JournalZeilen.Count;
            int iCurrentLine = 0;
            int Notifyline = Convert.ToInt32(AnzahlZeilen * PercentNotify / 100);
            #endregion

            // Start value for the grouping comparison in CalcJournalzeilenPageBreak; each page
            // break replaces it with GetGroupingValue of the entry that opens the page.
            string LastGroupingValue = "////////////\\\\\\\\\\";

            // Creating the lists here also sets the caller's variables through ref, so the caller
            // works with the same pages.
            if (tempVisuals == null)
                tempVisuals = new List<TDrawingVisual>();

            if (tempDCs == null)
                tempDCs = new List<TDrawingContext>();


            // Current page and its drawing context; both stay null until the empty-list branch or
            // the first page break sets them.
            TDrawingVisual current = null;
            TDrawingContext cx = null;

            // With no entries, one empty page is still produced, positioned 150 down and
            // watermarked, so the output has a page.
            if (JournalZeilen.Count == 0)
            {
                current = CreateLeereSeite(tempVisuals, tempDCs);
                cx = tempDCs.Last();
                iPosY = 50 + 100;
                DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);
            }

            int addX = 0;
            // These three list kinds print the journal number at x 40, so every other row column
            // shifts right by 50.
            if ((AktuelleListe == ListenArt.BelegDruck) || (AktuelleListe == ListenArt.SelektiverJournalDruck) || (AktuelleListe == ListenArt.Kontrollliste))
            {
                addX = 50;
            }

            int iPageBreakValue;

            foreach (JournalEintrag je in JournalZeilen)
            {
                var currentKopfdatenString = je.GetGroupHeaders();

                // The fourth argument tells CalcJournalzeilenPageBreak whether this entry's group
                // headers differ from the previous entry's.
                bool bJournalzeilenPageBreak = CalcJournalzeilenPageBreak(iPosY, LastGroupingValue, je, currentKopfdatenString != LastKopfdatenString, out iPageBreakValue);

                if (bJournalzeilenPageBreak)
                {
                    // Flushing at 50 pages keeps the working lists bounded. The cleared lists are
                    // the caller's own through ref, so from then on finished pages live only in
                    // CompletePackages.
                    if (tempVisuals.Count >= 50)  // neues Package anlegen
                    {
                        CompletePackages.Add(CreatePartPackage(tempVisuals, tempDCs, sEinschraenkung, false, sDruckdatum));

                        tempVisuals.Clear();
                        tempDCs.Clear();
                    }

                    LastGroupingValue = GetGroupingValue(je);

                    // CreateNewEmptyVisual replaces current and cx, so all drawing below goes to
                    // the new page.
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref current, ref cx);

                    iPosY = 0;

                    // A page starts at y 0 with the address at x 720, then y jumps to
                    // ANSCHRIFT_HEIGHT for the heading.
                    cx.DrawText(R.GetText(DraleRia.Fixwerte.Anschrift, false, true, 16), new Point(720, iPosY));
                    iPosY = ANSCHRIFT_HEIGHT;

                    // The heading is the document title alone for BelegDruck, the title plus
                    // BelegnummernText in parentheses for Kontrollliste, and the title with month
                    // name and year for every other list kind; PrepareDokUeberschrift may then
                    // rewrite it through ref.
                    string sDokU = "";
                    if (AktuelleListe == ListenArt.BelegDruck)
                        sDokU = GetDokumentUeberschrift();
                    else if (AktuelleListe == ListenArt.Kontrollliste)
                        sDokU = GetDokumentUeberschrift() + " (" + BelegnummernText + ")";
                    else
                        sDokU = GetDokumentUeberschrift() + " " + GetMonthName(Monat) + " " + Jahr.ToString();

                    PrepareDokUeberschrift(ref sDokU);

                    Brush brushDarkGray = new SolidColorBrush(Color.FromRgb(90,90,90));
                    var ftDokU = R.GetText(sDokU, true, false, 20, brushDarkGray);

                    cx.DrawText(ftDokU, new Point(40, iPosY));
                    // Kontrollliste advances by the measured heading height plus 8, so a heading
                    // of any height is followed correctly; the other kinds get a fixed 40.
                    if (AktuelleListe == ListenArt.Kontrollliste)
                        iPosY += (int)ftDokU.Height + 8;
                    else
                        iPosY += 40;
                    
                    // Captions line up with the row fields drawn later: number at 40, date at 40
                    // plus addX, document at 105 plus addX, substance at 170 plus addX, and
                    // quantity and part quantity at 595 and 720.
                    cx.DrawText(R.GetText("#", false, false, 12), new Point(40, iPosY));
                    cx.DrawText(R.GetText("Datum", false, false, 12), new Point(40 + addX, iPosY));
                    cx.DrawText(R.GetText("Beleg", false, false, 12), new Point(40 + addX+65, iPosY));
                    cx.DrawText(R.GetText("Suchtmittel", false, false, 12), new Point(170 + addX, iPosY));
                    cx.DrawText(R.GetText("Menge", false, true, 12), new Point(595, iPosY - 1));
                    cx.DrawText(R.GetText("Teilmenge", false, true, 12), new Point(720, iPosY - 1));

                    iPosY += JOURNAL_HEADER_HEIGHT;

                    // Dark rule under the captions; the 2 units added after it keep the first row
                    // off the line.
                    cx.DrawLine(_penDark, new Point(40, iPosY), new Point(720, iPosY));
                    iPosY += 2;

                    R.DrawDebugRaster(cx);
                }

                if (je.GetGroupHeaders() != LastKopfdatenString)
                {
                    LastKopfdatenString = currentKopfdatenString;

                    // Once a level differs, the cleared CurrentGroupHeaders makes every deeper
                    // level print too. Example: printed [A, B] and new [A, C] prints only C. New
                    // [X, B] prints X at level 0, then B, because the count is now 0.
                    for (var i = 0; i < je.NEU_GroupHeaders.Count; i++)
                    {
                        // if there was no header or other header then that one -> print it
                        if ((i >= CurrentGroupHeaders.Count) || (je.NEU_GroupHeaders[i] != CurrentGroupHeaders[i]))
                        {
                            CurrentGroupHeaders.Clear();
                            // Each printed level gets a gray band 20 high across the content
                            // width, behind its text.
                            cx.c.DrawRectangle(_brush, null, new System.Windows.Rect(40, iPosY, 680, 20));

                            // Each level is indented by two spaces per depth, and a blank level
                            // prints as (keine Angabe) so the band has text.
                            if (string.IsNullOrWhiteSpace(je.NEU_GroupHeaders[i]))
                                cx.DrawText(R.GetText("".PadLeft(i * 2) + "(keine Angabe)", true, false, 14), new Point(40, iPosY));
                            else
                                cx.DrawText(R.GetText("".PadLeft(i * 2) + je.NEU_GroupHeaders[i], true, false, 14), new Point(40, iPosY));

                            iPosY += GROUPHEADER_HEIGHT;
                        }
                    }

                    // The entry's NEU_GroupHeaders list becomes the reference for the next
                    // comparison.
                    CurrentGroupHeaders = je.NEU_GroupHeaders;
                }

                // The row's first line holds journal number, date, document text and substance.
                // Document and substance pass !NEU_Status as the last R.GetText flag, as the
                // remark and author lines do.
                cx.DrawText(R.GetText(je.NEU_JournalNummer.ToString(), false, false, 11), new Point(40, iPosY));

                cx.DrawText(R.GetText(je.NEU_DatumString, false, false, 11), new Point(40 + addX, iPosY));
                cx.DrawText(R.GetText(je.NEU_BelegText, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(40 + addX+65, iPosY));
                cx.DrawText(R.GetText(je.NEU_SuchtmittelBezeichnung, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(170 + addX, iPosY));

                // Quantity and unit go on the row line at 580 and 610; the helper then moves y to
                // the next line, where the detail fields start.
                iPosY = DrawJournalSelektiv_MengeEinheit(iPosY, cx, 580, 610, je);

                // True when any detail field is filled; it makes the stock line move one more line
                // down instead of being drawn over those details.
                bool wasSpaceUsed = (!string.IsNullOrWhiteSpace(je.NEU_GPName)) || (!string.IsNullOrEmpty(je.NEU_RezeptNummer))|| (!string.IsNullOrEmpty(je.NEU_SGVignetteNummer)) || (!string.IsNullOrEmpty(je.NEU_Bemerkung)) || (!string.IsNullOrEmpty(je.NEU_Korrigiert)) || (!string.IsNullOrEmpty(je.NEU_KorrigiertVon));

                // Partner and prescription fields sit on the second line and leave y unchanged;
                // the remark helpers below are what move it.
                DrawJournalSelektiv_Geschaeftspartner(iPosY, cx, addX, 130, je);

                DrawJournalSelektiv_RezeptNummer(iPosY, cx, je);

                iPosY = DrawJournalSelektiv_Bemerkung(iPosY, cx, addX, 130, je);

                iPosY = DrawJournalSelektiv_BemerkungAufgehoben(iPosY, cx, addX, 130, je);

                // The correction note is drawn 2 units below the current y; its return value is
                // ignored, so y stays.
                DrawJournalSelektiv_KorrekturReferenzen(iPosY, cx, addX, je);

                iPosY = DrawJournalSelektiv_LagerstandSG3(iPosY, cx, addX, je, wasSpaceUsed);

                // Author and signer go at x 590 on the current line, and the helper moves y one
                // line down for the separator rule.
                iPosY = DrawJournalSelektiv_Erfasser(iPosY, cx, 130, je);

                cx.DrawLine(_pen, new Point(40, iPosY), new Point(720, iPosY));
                iPosY += 2;

                iCurrentLine++;

                // The watermark is drawn once per page, after the content of the entry that opened
                // it.
                if (bJournalzeilenPageBreak)
                    DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

                // One progress tick per entry.
                StatusAdd?.Invoke(this, new StatusChangedEventArgs(AktuelleListe));
            }

            // Groupendung
            if (bIsLastGroup)
            {
                // The summary needs about 100 units. If it fits below the last row on an existing
                // page, it continues there after a gap of 10; otherwise a fresh page starts at y
                // 50.
                if ((iPosY + 100 < MAX_HEIGHT) && (tempDCs.Count > 0))
                {
                    cx = tempDCs.Last();
                    iPosY += 10;
                }
                else
                {
                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref current, ref cx);
                    iPosY = 50;
                }


                cx.DrawText(R.GetText("Selektion", true, false, 12), new Point(40, iPosY));

                iPosY += 15;
                // Year is left out for Kontrollliste; filter text is printed for every kind, and
                // sort text only when set.
                if (AktuelleListe != ListenArt.Kontrollliste)
                {
                    cx.DrawText(R.GetText("Jahr", false, false, 11), new Point(40, iPosY));
                    cx.DrawText(R.GetText(Jahr.ToString(), true, false, 11), new Point(100, iPosY));
                    iPosY += JOURNAL_HEADER_HEIGHT;
                }
                cx.DrawText(R.GetText("Filtertext", false, false, 11), new Point(40, iPosY));
                cx.DrawText(R.GetText(FilterText, false, false, 11), new Point(100, iPosY));

                iPosY += JOURNAL_HEADER_HEIGHT; // nur wegen der Optik

                if (!string.IsNullOrWhiteSpace(SortierungsText))
                {
                    cx.DrawText(R.GetText("Sortierung nach " + SortierungsText + ".", false, false, 11), new Point(40, iPosY));
                    iPosY += JOURNAL_HEADER_HEIGHT; // nur wegen der Optik
                }
            }

            // If no page was opened, status reports page 1/1 and one empty page is created so the
            // watermark and the result have a page.
            if (cx == null)
            {
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(GetDokumentUeberschrift() + ", Seite 1/1", 100, AktuelleListe));

                CreateNewEmptyVisual(tempVisuals, tempDCs, ref current, ref cx);
            }

            DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

            StatusChanged?.Invoke(this, new StatusChangedEventArgs(GetDokumentUeberschrift(), 100, AktuelleListe));

            // Pages not yet packaged stay in tempVisuals and tempDCs; finished part packages
            // travel in CompletePackages.
            return new CreateListeResult(false, tempVisuals, tempDCs, sEinschraenkung, false, CompletePackages);
        }

        /// <summary>
        /// Draws quantity and unit for ordinary movements and always advances y by one line.
        /// Inventory and year-end rows, including their _EXT variants, and rows with IstDokuZeile
        /// get no quantity. A substance prints both R.GetGZ and R.GetNK at MENGE530; other types
        /// print R.GetGZ there, plus NEU_TeilMenge at 720 when it is not the empty string. Callers
        /// pass 580 and 610 for MENGE530 and MENGE590.
        /// </summary>
        private static int DrawJournalSelektiv_MengeEinheit(int iPosY, TDrawingContext cx, int MENGE530, int MENGE590, JournalEintrag je)
        {
            if ((je.NEU_BelegArt != BelegArt.Inventur) && (je.NEU_BelegArt != BelegArt.Inventur_EXT) && (je.NEU_BelegArt != BelegArt.Jahresabschluss) && (je.NEU_BelegArt != BelegArt.Jahresabschluss_EXT) && (!je.IstDokuZeile))
            {
                if (je.NEU_Typ == (int)SuchtmittelTyp.Substanz)
                {
                    cx.DrawText(R.GetGZ(je.NEU_MengeUI), new Point(MENGE530, iPosY));
                    cx.DrawText(R.GetNK(je.NEU_MengeUI), new Point(MENGE530, iPosY));
                }
                else
                {
                    cx.DrawText(R.GetGZ(je.NEU_MengeUI), new Point(MENGE530 , iPosY));
                    if (je.NEU_TeilMenge != "")
                        cx.DrawText(R.GetText(je.NEU_TeilMenge, false, true, 11), new Point(720, iPosY));
                }

                // The unit text is built by LagerstandInfo.GetEinheit from five fields of the
                // entry.
                string sEinheit = LagerstandInfo.GetEinheit(je.NEU_Einheit, je.NEU_StueckZahlPkg, je.NEU_Bestellbar, je.NEU_Substanz, je.NEU_AnbruchZulaessig);

                cx.DrawText(R.GetText(sEinheit, false, false, 11), new Point(MENGE590, iPosY));
            }

            iPosY += DEFAULT_LINE_HEIGHT;
            return iPosY;
        }

        /// <summary>
        /// Prints NEU_Erfasser and NEU_Signator joined by a slash at x 590, on one line of
        /// SM_STARTPOS width with an ellipsis. Callers pass 130, so the text ends by 720, the right
        /// edge of the rules. Returns y one line lower.
        /// </summary>
        private static int DrawJournalSelektiv_Erfasser(int iPosY, TDrawingContext cx, int SM_STARTPOS, JournalEintrag je)
        {
            FormattedText text = R.GetText(je.NEU_Erfasser + " / " + je.NEU_Signator, false, false, 10, Brushes.Black, false, !je.NEU_Status);
            text.MaxTextWidth = SM_STARTPOS;
            text.MaxLineCount = 1;
            text.Trimming = TextTrimming.CharacterEllipsis;
            cx.DrawText(text, new Point(590, iPosY));

            iPosY += DEFAULT_LINE_HEIGHT;
            return iPosY;
        }
        /// <summary>
        /// Adds a Bestand line when NEU_LagerstandSG3 has a value, one DEFAULT_LINE_HEIGHT lower if
        /// other detail fields were drawn. The returned y is the Bestand line itself, so the author
        /// text drawn next at x 590 shares that line.
        /// </summary>
        private static int DrawJournalSelektiv_LagerstandSG3(int iPosY, TDrawingContext cx, int addX, JournalEintrag je, bool bSpaceUsed)
        {
            if (je.NEU_LagerstandSG3.HasValue)
            {
                if (bSpaceUsed) iPosY += DEFAULT_LINE_HEIGHT;
                // The stored value is converted by LagerstandUmrechnung.DecodeMenge together with
                // NEU_BelegArt before printing.
                cx.DrawText(R.GetText("Bestand: " + LagerstandUmrechnung.DecodeMenge(je.NEU_LagerstandSG3.Value, je.NEU_BelegArt).ToString(), false, false, 10), new Point(40 + (addX), iPosY));
            }

            return iPosY;
        }
        /// <summary>
        /// Same drawing as DrawBelegdruck_Geschaeftspartner, returning y unchanged. With
        /// SM_STARTPOS 130 and addX 50, the name spans x 220 to 395, left of the prescription
        /// column at 415.
        /// </summary>
        private static int DrawJournalSelektiv_Geschaeftspartner(int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrWhiteSpace(je.NEU_GPName))
            {
                FormattedText text = R.GetText(je.GPNameWithSVNr_KNr, false, false, 11);
                text.MaxTextWidth = 175;
                text.MaxLineCount = 1;
                text.Trimming = TextTrimming.CharacterEllipsis;
                cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY));
            }
            return iPosY;
        }
        /// <summary>
        /// Draws both numbers when either is set, at 415 and 500, and returns y unchanged.
        /// </summary>
        private static int DrawJournalSelektiv_RezeptNummer(int iPosY, TDrawingContext cx, JournalEintrag je)
        {
            if ((!string.IsNullOrEmpty(je.NEU_RezeptNummer))||(!string.IsNullOrEmpty(je.NEU_SGVignetteNummer)))
            {
                cx.DrawText(R.GetText(je.NEU_RezeptNummer.Trim(), false, false, 10), new Point(415, iPosY));
                cx.DrawText(R.GetText(je.NEU_SGVignetteNummer.Trim(), false, false, 10), new Point(500, iPosY));
            }

            return iPosY;
        }

        /// <summary>
        /// Same placement rule as DrawBelegdruck_Bemerkung. Take a line height of 15 and a two-line
        /// remark 26 high at y 100. With a partner present, the text starts at 115 and 126 is
        /// returned. Without one, it starts at 100 and 100 minus 15 plus 26, which is 111, is
        /// returned.
        /// </summary>
        private static int DrawJournalSelektiv_Bemerkung(int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                FormattedText text = R.GetText(je.NEU_Bemerkung, false, false, 10, Brushes.Black, false, !je.NEU_Status);
                text.MaxTextWidth = 350;

                if ((!string.IsNullOrEmpty(je.NEU_RezeptNummer))||(!string.IsNullOrWhiteSpace(je.NEU_GPName)))
                {
                    cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));
                }
                else
                {
                    cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY));
                    iPosY -= DEFAULT_LINE_HEIGHT;
                }

                iPosY += (int)text.Height;

            }
            return iPosY;
        }

        /// <summary>
        /// Prints the cancellation remark one line below y with the last flag false, and moves y by
        /// its wrapped height.
        /// </summary>
        private static int DrawJournalSelektiv_BemerkungAufgehoben(int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_BemerkungAufgehoben))
            {
                FormattedText text = R.GetText(je.NEU_BemerkungAufgehoben, false, false, 10, Brushes.Black, false, false);
                text.MaxTextWidth = 350;
                cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));
                iPosY += (int)text.Height;
            }

            return iPosY;
        }
        /// <summary>
        /// Builds the note from NEU_Korrigiert or NEU_KorrigiertVon. When both are set, the second
        /// assignment wins and only korrigiert durch is printed. The note is drawn 2 below y, and y
        /// is returned unchanged.
        /// </summary>
        private static int DrawJournalSelektiv_KorrekturReferenzen(int iPosY, TDrawingContext cx, int addX, JournalEintrag je)
        {
            if (!string.IsNullOrEmpty(je.NEU_Korrigiert) || !string.IsNullOrEmpty(je.NEU_KorrigiertVon))
            {
                string sInhalt = "";

                if (!string.IsNullOrEmpty(je.NEU_Korrigiert))
                    sInhalt = "korrigiert " + je.NEU_Korrigiert;

                if (!string.IsNullOrEmpty(je.NEU_KorrigiertVon))
                    sInhalt = "korrigiert durch " + je.NEU_KorrigiertVon;

                cx.DrawText(R.GetText(sInhalt, false, false, 10), new Point(40 + addX, iPosY + 2));
            }
            return iPosY;
        }

        #endregion

        #region Journal
        /// <summary>
        /// Renders the plain journal. Unlike the selective variant, it stops when
        /// _bCancelCreateJournal is set, prints no group bands or selection summary, and puts the
        /// month of each page's opening entry into that page's heading. In preview mode it stops
        /// after a page limit and returns CreateListeResult(false) alone.
        /// </summary>
        private CreateListeResult RenderJournal(List<JournalEintrag> JournalZeilen, string Wasserzeichen, ref List<TDrawingVisual> tempVisuals, ref List<TDrawingContext> tempDCs, string sEinschraenkung, string sDruckdatum, bool bJahresabschluss, bool bPreview, string Kopf = null)
        {
            var _brush = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            List<XPSResult> CompletePackages = new List<XPSResult>();
            List<string> CurrentGroupHeaders = new List<string>();

            var _pen = new Pen(Brushes.Black, 0.5);
            var _penDark = new Pen(Brushes.Black, 1);

            int iPosY = 0;
            #region Beleg-Variable
            int AnzahlZeilen = JournalZeilen.Count;
            int iCurrentLine = 0;
            int Notifyline = Convert.ToInt32(AnzahlZeilen * PercentNotify / 100);
            #endregion

            string LastGroupingValue = "////////////\\\\\\\\\\";

            if (tempVisuals == null)
                tempVisuals = new List<TDrawingVisual>();

            if (tempDCs == null)
                tempDCs = new List<TDrawingContext>();


            TDrawingVisual current = null;
            TDrawingContext cx = null;

            int addX = 0;
            int PreviewPageCount = 0;

            if ((AktuelleListe == ListenArt.BelegDruck) || (AktuelleListe == ListenArt.SelektiverJournalDruck) || (AktuelleListe == ListenArt.Kontrollliste))
            {
                addX = 50;
            }

            // With no entries, the page still gets its headings with an empty month, and y moves
            // 150 further.
            if (JournalZeilen.Count == 0)
            {
                current = CreateLeereSeite(tempVisuals, tempDCs);
                cx = tempDCs.Last();

                iPosY = DrawUeberschriften_JournalListe(Kopf, _penDark, iPosY, cx, addX, "", bJahresabschluss);

                iPosY += 100 + 50;
            }

            int iPageBreakValue;

            foreach (JournalEintrag je in JournalZeilen)
            {
                // Checked before each entry, so a cancel keeps the pages already drawn and still
                // returns them below.
                if (_bCancelCreateJournal)
                    break;

                var currentKopfdatenString = je.GetGroupHeaders();

                // Passes false for the header change, unlike the selective journal.
                bool bJournalzeilenPageBreak = CalcJournalzeilenPageBreak(iPosY, LastGroupingValue, je, false, out iPageBreakValue);

                if (bJournalzeilenPageBreak)
                {
                    if (bPreview)
                    {
                        // The post-increment compares the old count. With PREVIEW_PAGECOUNT 3,
                        // breaks one to four compare 0 to 3 and pass, and the fifth compares 4 and
                        // stops, so four pages are drawn.
                        if (PreviewPageCount++ > PREVIEW_PAGECOUNT)
                        {
                            if (Kopf == null)
                            {
                                CreatePackage(tempVisuals, tempDCs, sEinschraenkung, bPreview);
                            }
                            // The entry at the cut-off is not drawn yet, so the result always
                            // reports further pages. When a Kopf is given, nothing is packaged here.
                            return new CreateListeResult(false);

                        }
                    }

                    // Same 50-page flush as the selective journal, with the preview flag passed on
                    // to the part package.
                    if (tempVisuals.Count >= 50)  // neues Package anlegen
                    {
                        CompletePackages.Add(CreatePartPackage(tempVisuals, tempDCs, sEinschraenkung, bPreview, sDruckdatum));

                        tempVisuals.Clear();
                        tempDCs.Clear();
                    }

                    LastGroupingValue = GetGroupingValue(je);


                    CreateNewEmptyVisual(tempVisuals, tempDCs, ref current, ref cx);

                    // DrawUeberschriften_JournalListe returns the y where rows begin; the month
                    // name comes from the date of the entry that opens the page.
                    iPosY = DrawUeberschriften_JournalListe(Kopf, _penDark, iPosY, cx, addX, GetMonthName((DraleRia.Fixwerte.Monate)(je.NEU_Datum.Month)), bJahresabschluss);

                    R.DrawDebugRaster(cx);
                }

                // Only these list kinds print the journal number, matching the 50-unit shift in
                // addX.
                if ((AktuelleListe == ListenArt.BelegDruck) || (AktuelleListe == ListenArt.SelektiverJournalDruck) || (AktuelleListe == ListenArt.Kontrollliste))
                {
                    cx.DrawText(R.GetText(je.NEU_JournalNummer.ToString(), false, false, 11), new Point(40, iPosY));
                }

                cx.DrawText(R.GetText(je.NEU_DatumString, false, false, 11), new Point(40 + addX, iPosY));
                cx.DrawText(R.GetText(je.NEU_BelegText, false, false, 11), new Point(40 + addX+65, iPosY));
                cx.DrawText(R.GetText(je.NEU_SuchtmittelBezeichnung, false, false, 11, Brushes.Black, false, !je.NEU_Status), new Point(170 + addX, iPosY));

                // Quantity is drawn on the row line without moving y; the next line advances it.
                DrawJournal_MengeTeilMengeEinheit(iPosY, cx, 580, 610, je);

                iPosY += DEFAULT_LINE_HEIGHT;

                bool wasSpaceUsed = (!string.IsNullOrWhiteSpace(je.NEU_GPName)) || (!string.IsNullOrEmpty(je.NEU_RezeptNummer)) || (!string.IsNullOrEmpty(je.NEU_SGVignetteNummer)) || (!string.IsNullOrEmpty(je.NEU_Bemerkung)) || (!string.IsNullOrEmpty(je.NEU_Korrigiert)) || (!string.IsNullOrEmpty(je.NEU_KorrigiertVon));

                // Each detail helper returns the space flag, so it ends true once any of them has
                // drawn.
                wasSpaceUsed = DrawJournal_Geschaeftspartner(iPosY, cx, 130, je, wasSpaceUsed);

                wasSpaceUsed = DrawJournal_Rezeptnummer(iPosY, cx, je, wasSpaceUsed);

                // The remark helper writes y through ref and also returns it; both give the same
                // value.
                iPosY = DrawJournal_Bemerkung(ref iPosY, cx, addX, 130, je, ref wasSpaceUsed);

                iPosY = DrawJournal_BemerkungAufgehoben(iPosY, cx, addX, 130, je);

                iPosY = DrawJournal_KorrekturReferenzen(iPosY, cx, addX, je);

                iPosY = DrawJournal_SG3Bestand(iPosY, cx, addX, je, wasSpaceUsed);

                iPosY = DrawJournal_Erfasser(iPosY, cx, 130, je);

                // An extra line of space before the separator rule.
                iPosY += DEFAULT_LINE_HEIGHT;
                cx.DrawLine(_pen, new Point(40, iPosY), new Point(720, iPosY));
                iPosY += 2;

                iCurrentLine++;

                if (bJournalzeilenPageBreak)
                    DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

                // Progress ticks are raised only for real output, not in preview.
                if ((StatusAdd != null) && (bPreview == false))
                    StatusAdd(this, new StatusChangedEventArgs(AktuelleListe));
            }


            if (cx == null)
            {
                if (StatusChanged != null)
                    StatusChanged(this, new StatusChangedEventArgs(GetDokumentUeberschrift() + ", Seite 1/1", 100, AktuelleListe));

                CreateNewEmptyVisual(tempVisuals, tempDCs, ref current, ref cx);
            }

            DrawWasserzeichen(Wasserzeichen, cx, Abschluss == null);

            return new CreateListeResult(false, tempVisuals, tempDCs, sEinschraenkung, bPreview, CompletePackages);
        }
        
        /// <summary>
        /// Draws quantity, part quantity and unit only for Kundenkonto and Journal lists, and only
        /// for ordinary movement rows under the same exclusions as the selective helper. It leaves
        /// y untouched.
        /// </summary>
        private void DrawJournal_MengeTeilMengeEinheit(int iPosY, TDrawingContext cx, int MENGE530, int MENGE590, JournalEintrag je)
        {
            if ((je.NEU_BelegArt != BelegArt.Inventur) && (je.NEU_BelegArt != BelegArt.Inventur_EXT) && (je.NEU_BelegArt != BelegArt.Jahresabschluss) && (je.NEU_BelegArt != BelegArt.Jahresabschluss_EXT) && (!je.IstDokuZeile))
            {
                if ((AktuelleListe == ListenArt.Kundenkonto) || (AktuelleListe == ListenArt.Journal))
                {
                    if (je.NEU_Typ == (int)SuchtmittelTyp.Substanz)
                    {
                        cx.DrawText(R.GetGZ(je.NEU_MengeUI), new Point(MENGE530, iPosY));
                        cx.DrawText(R.GetNK(je.NEU_MengeUI), new Point(MENGE530, iPosY));
                    }
                    else
                    {
                        cx.DrawText(R.GetGZ(je.NEU_MengeUI), new Point(MENGE530, iPosY));
                        if (je.NEU_TeilMenge != "")
                            cx.DrawText(R.GetText(je.NEU_TeilMenge, false, true, 11), new Point(720, iPosY));
                    }

                    string sEinheit = LagerstandInfo.GetEinheit(je.NEU_Einheit, je.NEU_StueckZahlPkg, je.NEU_Bestellbar, je.NEU_Substanz, je.NEU_AnbruchZulaessig);

                    cx.DrawText(R.GetText(sEinheit, false, false, 11), new Point(MENGE590, iPosY));

                }
            }
        }

        /// <summary>
        /// Draws the partner at x 40 plus SM_STARTPOS, without addX, and returns true once drawn;
        /// otherwise the incoming flag passes through.
        /// </summary>
        private static bool DrawJournal_Geschaeftspartner(int iPosY, TDrawingContext cx, int SM_STARTPOS, JournalEintrag je, bool bSpaceUsed)
        {
            if (!string.IsNullOrWhiteSpace(je.NEU_GPName))
            {
                FormattedText text = R.GetText(je.GPNameWithSVNr_KNr, false, false, 11);
                text.MaxTextWidth = 175;
                text.MaxLineCount = 1;
                text.Trimming = TextTrimming.CharacterEllipsis;
                cx.DrawText(text, new Point(40 + SM_STARTPOS, iPosY));
                bSpaceUsed = true;
            }

            return bSpaceUsed;
        }
        /// <summary>
        /// Only a prescription number triggers this. The vignette number is printed beside it at
        /// 465, but never on its own.
        /// </summary>
        private static bool DrawJournal_Rezeptnummer(int iPosY, TDrawingContext cx, JournalEintrag je, bool bSpaceUsed)
        {
            if (!string.IsNullOrEmpty(je.NEU_RezeptNummer))
            {
                cx.DrawText(R.GetText(je.NEU_RezeptNummer.Trim(), false, false, 11), new Point(365, iPosY));
                cx.DrawText(R.GetText(je.NEU_SGVignetteNummer.Trim(), false, false, 11), new Point(465, iPosY));

                bSpaceUsed = true;
            }

            return bSpaceUsed;
        }
        /// <summary>
        /// Same placement as the selective remark; it writes y through ref, returns it too, and
        /// marks the space as used.
        /// </summary>
        private static int DrawJournal_Bemerkung(ref int iPosY, TDrawingContext cx, int addX, int SM_STARTPOS, JournalEintrag je, ref bool bSpaceUsed)
        {
            if (!string.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                FormattedText text = R.GetText(je.NEU_Bemerkung, false, false, 10, Brushes.Black, false, !je.NEU_Status);
                text.MaxTextWidth = 350;

                if ((!string.IsNullOrEmpty(je.NEU_RezeptNummer))||(!string.IsNullOrWhiteSpace(je.NEU_GPName)))
                {
                    cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY + DEFAULT_LINE_HEIGHT));
                }
                else
                {
                    cx.DrawText(text, new Point(40 + SM_STARTPOS + addX, iPosY));
                    iPosY = iPosY - DEFAULT_LINE_HEIGHT;
                }

                bSpaceUsed = true;
                iPosY = iPosY + (int)text.Height;

            }
            return iPosY;
        }
        #endregion
    }
}
