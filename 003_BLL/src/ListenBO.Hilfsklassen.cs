/*
 * Lays out journal-based print lists and an error report as pages of drawing visuals, and holds
 * the nested data carriers and comparers used around them. DoSortAndGroup orders journal rows by
 * the active list type and Sortierung and stamps each row with a group header.
 * DoVorberechnungJournal then walks the rows, measures each with a page-break calculator, and
 * splits them into PrintGroup chunks at page or group boundaries. All page arithmetic tracks a y
 * offset against a usable bottom of 980, and DoJournalPageBreak opens a new visual with the
 * address and heading. DMinRezept and its comparer treat prescriptions as equal when their
 * 13-character padded numbers match and their dates lie within 91 days.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media;
using DraleRia;
using DAL;
using DAL.ViewKlassen;
using BLL.Events;
using BLL.BOs;
using System.Windows;

namespace BLL
{
    public partial class ListenBO : INotifyPropertyChanged
    {
        /// <summary>
        /// One object shared by every ListenBO instance because it is static; volatile makes each
        /// thread read the current reference.
        /// </summary>
        static public volatile object lck_Listen = new object();

        #region DokumentCreation

        /// <summary>
        /// Returns a newly built, sorted list (ToList), so the caller's list keeps its order and
        /// the return value must be used. Sortierung 3 orders by receipt type and number, 2 by
        /// date, and any other value by journal number alone, each within the list type's primary
        /// key. LINQ OrderBy is stable, so full ties keep their input order.
        /// </summary>
        private List<JournalEintrag> DoSortAndGroup(List<JournalEintrag> JournalZeilen)
        {
            if (AktuelleListe == ListenArt.Kundenkonto)
            {
                if (Sortierung == 3)
                {
                    JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_GPName).ThenBy(n => n.NEU_SVNr).ThenBy(n => n.NEU_BelegArtText).ThenBy(bz => bz.NEU_BelegNummer).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                }
                else
                {
                    if (Sortierung == 2)
                    {
                        JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_GPName).ThenBy(n => n.NEU_SVNr).ThenBy(bz => bz.NEU_Datum).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                    }
                    else
                    {
                        JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_GPName).ThenBy(n => n.NEU_SVNr).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                    }
                }
                // Each row gets exactly one header; customer accounts are grouped by name plus an
                // identifying number.
                for (int i = 0; i < JournalZeilen.Count; i++)
                {
                    // A blank or whitespace-only SVNr falls back to the customer number, so rows
                    // without SVNr still get an identifier in their header.
                    if (string.IsNullOrEmpty(JournalZeilen[i].NEU_SVNr) || string.IsNullOrWhiteSpace(JournalZeilen[i].NEU_SVNr.Trim()))
                    {
                        // Replace drops empty parentheses: name "Meier" with a blank customer
                        // number gives "Meier ()" and then "Meier " with the trailing space kept.
                        JournalZeilen[i].NEU_GroupHeaders = new List<string>() { (JournalZeilen[i].NEU_GPName + " (" + JournalZeilen[i].NEU_KundenNummer.Trim() + ")").Replace("()", "") };
                    }
                    else
                    {
                        JournalZeilen[i].NEU_GroupHeaders = new List<string>() { (JournalZeilen[i].NEU_GPName + " (" + JournalZeilen[i].NEU_SVNr.Trim() + ")").Replace("()", "") };
                    }
                }
            }
            else if (AktuelleListe == ListenArt.Lieferantenkonto)
            {
                if (Sortierung == 3)
                {
                    JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_GPName).ThenBy(n => n.NEU_BelegArtText).ThenBy(bz => bz.NEU_BelegNummer).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                }
                else
                {
                    if (Sortierung == 2)
                    {
                        JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_GPName).ThenBy(n => n.NEU_Datum).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                    }
                    else
                    {
                        JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_GPName).ThenBy(n => n.NEU_JournalNummerSort).ToList();
                    }
                }
                for (int i = 0; i < JournalZeilen.Count; i++)
                {
                    // Supplier accounts are grouped by name only, matching the name-first sort
                    // above.
                    JournalZeilen[i].NEU_GroupHeaders = new List<string>() { JournalZeilen[i].NEU_GPName };
                }
            }
            else
            {
                // Every other list type is grouped by calendar month; only the month number is
                // used, so rows from the same month of different years fall into one group.
                if (Sortierung == 3)
                {
                    JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_Datum.Month).ThenBy(n => n.NEU_BelegArtText).ThenBy(bz => bz.NEU_BelegNummer).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                }
                else
                {
                    if (Sortierung == 2)
                    {
                        JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_Datum.Month).ThenBy(bz => bz.NEU_Datum).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                    }
                    else
                    {
                        JournalZeilen = JournalZeilen.OrderBy(n => n.NEU_Datum.Month).ThenBy(bz => bz.NEU_JournalNummerSort).ToList();
                    }
                }
                for (int i = 0; i < JournalZeilen.Count; i++)
                {
                    // The header is the month name, which keeps it in step with the month-number
                    // sort.
                    JournalZeilen[i].NEU_GroupHeaders = new List<string>() { GetMonthName((Fixwerte.Monate)JournalZeilen[i].NEU_Datum.Month) };
                }
            }
            return JournalZeilen;
        }

        /// <summary>
        /// Splits the rows into PrintGroup chunks that later rendering can handle one by one,
        /// simulating page positions without drawing. PrevGroupHeaders and OldValue are ref so the
        /// caller sees the header and grouping value current at the end. An empty input still
        /// leaves one empty group in lstGrouped and the ref values untouched.
        /// </summary>
        private void DoVorberechnungJournal(List<JournalEintrag> JournalZeilen, ref string PrevGroupHeaders, ref string OldValue, bool bJahresabschluss, List<PrintGroup> lstGrouped)
        {
            PrintGroup aktuelles = new PrintGroup(JE: true);
            lstGrouped.Add(aktuelles);
            int currentHeight = 0;
            // Year-end lists reserve a different header height, so the first row starts lower or
            // higher on the page.
            int iPosY = bJahresabschluss ? JOURNAL_HEAD_ABSCHLUSS : JOURNAL_HEAD;
            if (JournalZeilen.Count > 0)
            {
                // Seeding from the first row keeps the first row from counting as a group change.
                PrevGroupHeaders = JournalZeilen[0].GetGroupHeaders();
                OldValue = GetGroupingValue(JournalZeilen[0]);
            }
            for (int i = 0; i < JournalZeilen.Count; i++)
            {
                JournalEintrag je = JournalZeilen[i];
                string GroupHeaders = je.GetGroupHeaders();
                bool pagebreak = false;
                if (AktuelleListe == ListenArt.Lieferantenkonto)
                {
                    // Both calculators return true when the row would pass the page bottom or its
                    // grouping value differs from OldValue, and they report the row's height
                    // through currentHeight.
                    pagebreak = CalcJournalzeilenPageBreakLieferantenkonto(iPosY, OldValue, je, false, out currentHeight);
                }
                else
                {
                    pagebreak = CalcJournalzeilenPageBreak(iPosY, OldValue, je, false, out currentHeight);
                }
                if (pagebreak)
                {
                    // A break opens a new chunk only once the current chunk exceeds
                    // OPTIMIZATION_LINECOUNT rows or the group header changed, so small page runs
                    // of one group stay together; OldValue and PrevGroupHeaders move forward only
                    // when a chunk is opened.
                    if (aktuelles.GroupJE.Count > OPTIMIZATION_LINECOUNT || (aktuelles.GroupJE.Count > 0 && GroupHeaders != PrevGroupHeaders))
                    {
                        PrevGroupHeaders = GroupHeaders;
                        aktuelles = new PrintGroup(JE: true);
                        lstGrouped.Add(aktuelles);
                        OldValue = GetGroupingValue(je);
                    }
                    // After any break the row sits at the top of a fresh page, so the next
                    // position is the header height plus this row's height.
                    iPosY = (bJahresabschluss ? JOURNAL_HEAD_ABSCHLUSS : JOURNAL_HEAD) + currentHeight;
                }
                else
                {
                    iPosY += currentHeight;
                }
                // The row is added after the decision, so it becomes the first entry of a newly
                // opened chunk.
                aktuelles.GroupJE.Add(je);
            }
        }

        /// <summary>
        /// Collapses runs of spaces to one; the loop is needed because one Replace pass turns four
        /// spaces into two and three into two, and a further pass turns two into one. Tabs and line
        /// breaks are left as they are.
        /// </summary>
        private void PrepareDokUeberschrift(ref string dokUeberschrift)
        {
            while (dokUeberschrift.Contains("  "))
            {
                dokUeberschrift = dokUeberschrift.Replace("  ", " ");
            }
        }

        /// <summary>
        /// Starts a new page: a fresh visual and context are created through the ref parameters,
        /// the address is drawn at the top right, and iPosY is left at the first free line below
        /// the heading.
        /// </summary>
        private void DoJournalPageBreak(List<TDrawingVisual> tempVisuals, List<TDrawingContext> tempDCs, string Kopf, ref int iPosY, ref TDrawingVisual visual, ref TDrawingContext cx)
        {
            CreateNewEmptyVisual(tempVisuals, tempDCs, ref visual, ref cx);
            iPosY = 0;
            // The address is drawn at y 0 before iPosY is moved to 70 for the heading.
            cx.DrawText(R.GetText(Fixwerte.Anschrift, false, true, 16.0), new Point(720.0, iPosY));
            iPosY = 70;
            string text = "";
            // Without an explicit Kopf, every list type except receipt printing adds the month
            // name and year to the heading.
            if (Kopf == null)
            {
                if (AktuelleListe == ListenArt.BelegDruck)
                {
                    text = GetDokumentUeberschrift();
                }
                else
                {
                    text = GetDokumentUeberschrift() + " " + GetMonthName(Monat) + " " + Jahr.ToString();
                }
            }
            else
            {
                text = Kopf;
            }
            PrepareDokUeberschrift(ref text);
            // Despite the variable name, the brush is a dark grey, RGB 90, 90, 90.
            Brush blue = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            cx.DrawText(R.GetText(text, true, false, 20.0, blue), new Point(40.0, iPosY));
            // The heading takes 40 units; a CRLF anywhere in it adds one more 40-unit line,
            // however many line breaks it has.
            iPosY += 40;
            if (text.Contains("\r\n"))
            {
                iPosY += 40;
            }
        }

        #endregion

        /// <summary>
        /// Estimates the height a journal row needs and decides whether it must start a new page.
        /// Every row takes at least DEFAULT_LINE_HEIGHT plus 2, and the listed list types add a
        /// second line.
        /// </summary>
        private bool CalcJournalzeilenPageBreak(int iPosY, string OldValue, JournalEintrag je, bool bGroupHeader, out int currentHeight)
        {
            currentHeight = 0;
            if (bGroupHeader)
            {
                currentHeight += GROUPHEADER_HEIGHT;
            }
            if (AktuelleListe == ListenArt.Journal || AktuelleListe == ListenArt.Kundenkonto || AktuelleListe == ListenArt.Lieferantenkonto || AktuelleListe == ListenArt.SelektiverJournalDruck || AktuelleListe == ListenArt.Kontrollliste)
            {
                currentHeight += DEFAULT_LINE_HEIGHT;
            }
            currentHeight += 2;

            currentHeight += DEFAULT_LINE_HEIGHT;
            if (!string.IsNullOrEmpty(je.NEU_Bemerkung))
            {
                // The remark's character count is compared with ANSCHRIFT_HEIGHT; long or
                // multi-line remarks are measured as 10-point text wrapped at 350 units, shorter
                // ones count 11. For a Journal row with a short remark and a patient name that
                // gives 2 * DEFAULT_LINE_HEIGHT + 2 + 11.
                if (je.NEU_Bemerkung.Length >= ANSCHRIFT_HEIGHT || je.NEU_Bemerkung.Contains("\n"))
                {
                    FormattedText ttf = R.GetText(je.NEU_Bemerkung, false, false, 10.0);
                    ttf.MaxTextWidth = 350.0;
                    currentHeight += (int)ttf.Height;
                }
                else
                {
                    currentHeight += 11;
                }
                // With neither prescription number nor partner name the remark takes that line's
                // place, so one line height is taken back.
                if (string.IsNullOrEmpty(je.NEU_RezeptNummer) && string.IsNullOrWhiteSpace(je.NEU_GPName))
                {
                    currentHeight -= DEFAULT_LINE_HEIGHT;
                }
            }
            // The cancellation remark is sized the same way but never gives a line back.
            if (!string.IsNullOrEmpty(je.NEU_BemerkungAufgehoben))
            {
                if (je.NEU_BemerkungAufgehoben.Length >= ANSCHRIFT_HEIGHT || je.NEU_BemerkungAufgehoben.Contains("\n"))
                {
                    FormattedText ttf2 = R.GetText(je.NEU_BemerkungAufgehoben, false, false, 10.0);
                    ttf2.MaxTextWidth = 350.0;
                    currentHeight += (int)ttf2.Height;
                }
                else
                {
                    currentHeight += 11;
                }
            }
            // A break is due when the row would reach y 980 or its grouping value differs from
            // OldValue, so each new group starts on a new page.
            if (iPosY + currentHeight >= 980 || OldValue != GetGroupingValue(je))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only account lists and the journal return a grouping key; every other list type gets an
        /// empty string, so for them only page height causes breaks.
        /// </summary>
        private string GetGroupingValue(JournalEintrag je)
        {
            string OldValue = "";
            switch (AktuelleListe)
            {
                case ListenArt.Kundenkonto:
                case ListenArt.Lieferantenkonto:
                    OldValue = je.NEU_GPName;
                    break;
                case ListenArt.Journal:
                    // "MMMM" gives the full month name in the current culture and ignores the
                    // year.
                    OldValue = je.NEU_Datum.ToString("MMMM");
                    break;
            }
            return OldValue;
        }

        /// <summary>
        /// Draws an error report: for each description its records, then an optional section about
        /// mismatched Anbruch data, and hands all pages to CreatePackage without preview. lstDaten
        /// is read at the same index as lstBeschreibung, so it needs at least as many entries. With
        /// all inputs empty no page is created and CreatePackage receives empty lists.
        /// </summary>
        public void CreateFehlerbericht(List<string> lstBeschreibung, List<IEnumerable<DbDataRecord>> lstDaten, List<Tuple<string, List<string>>> lstFehlerbeschreibungenAnbruch)
        {
            TDrawingVisual visual = null; TDrawingContext cx = null; List<TDrawingVisual> lstVis = new List<TDrawingVisual>(); List<TDrawingContext> lstContext = new List<TDrawingContext>();
            int currentHeight = 0;
            for (int i = 0; i < lstBeschreibung.Count; i++)
            {
                string beschreibung = lstBeschreibung[i];
                IEnumerable<DbDataRecord> daten = lstDaten[i];
                // Checking cx for null opens the first page only when something is drawn; each new
                // page starts at y 50, and a 14-unit line must end by 980.
                if (currentHeight + 14 > 980 || cx == null)
                {
                    CreateNewEmptyVisual(lstVis, lstContext, ref visual, ref cx);
                    currentHeight = 50;
                }
                // The description in red takes two 14-unit lines of space.
                cx.DrawText(R.GetText(beschreibung, true, false, 14.0, Brushes.Red), new Point(40.0, currentHeight));
                currentHeight += 28;

                foreach (DbDataRecord zeile in daten)
                {
                    if (currentHeight + 14 > 980 || cx == null)
                    {
                        CreateNewEmptyVisual(lstVis, lstContext, ref visual, ref cx);
                        currentHeight = 50;
                    }
                    // The record's fields are trimmed and joined with single spaces, skipping
                    // empty ones; a null stk shows as "0", so that field is never skipped.
                    string[] split = new string[] { zeile.GetStringOrEmptyIfNull("pzn").Trim(), zeile.GetStringOrEmptyIfNull("Bez").Trim(), zeile.GetStringOrEmptyIfNull("staerke").Trim(), zeile.GetInt16("stk").GetValueOrDefault().ToString(), zeile.GetStringOrEmptyIfNull("einh").Trim() };
                    string ausgabe = string.Join(" ", split.Where((string s) => !string.IsNullOrEmpty(s)).ToArray());
                    cx.DrawText(R.GetText(ausgabe, false, false, 12.0), new Point(40.0, currentHeight));
                    currentHeight += 14;
                }
                // A blank line separates the description blocks.
                currentHeight += 14;
            }
            if (lstFehlerbeschreibungenAnbruch.Count > 0)
            {
                if (currentHeight + 14 > 980 || cx == null)
                {
                    CreateNewEmptyVisual(lstVis, lstContext, ref visual, ref cx);
                    currentHeight = 50;
                }
                cx.DrawText(R.GetText("Die Bezeichnungen / Stärken / Einheiten der verschiedenen Anbrüche und Original-\r\nPackungsgrößen stimmen bei den folgenden Suchtmitteln nicht überein - bitte stellen\r\nSie die Daten richtig!", true, false, 14.0, Brushes.Red), new Point(40.0, currentHeight));
                // The fixed three-line notice takes 64 units.
                currentHeight += 64;
                for (int j = 0; j < lstFehlerbeschreibungenAnbruch.Count; j++)
                {
                    // Each entry reserves one header height per detail line plus one for the
                    // title, so an entry with 3 details needs 4 JOURNAL_HEADER_HEIGHT and moves to
                    // a new page as a whole when it does not fit.
                    int benoetigt = JOURNAL_HEADER_HEIGHT * lstFehlerbeschreibungenAnbruch[j].Item2.Count + JOURNAL_HEADER_HEIGHT;
                    if (currentHeight + benoetigt > 980 || cx == null)
                    {
                        CreateNewEmptyVisual(lstVis, lstContext, ref visual, ref cx);
                        currentHeight = 50;
                    }
                    // Title and details are joined without a separator, so any line breaks must
                    // come from the strings themselves.
                    cx.DrawText(R.GetText(lstFehlerbeschreibungenAnbruch[j].Item1 + string.Join("", lstFehlerbeschreibungenAnbruch[j].Item2), false, false, 12.0), new Point(40.0, currentHeight));
                    currentHeight += benoetigt + JOURNAL_HEADER_HEIGHT;
                }
            }
            CreatePackage(lstVis, lstContext, "", bPreview: false, null);
        }

        /// <summary>
        /// True only for the prescription-control list with a Stichtag more than three months
        /// before the current local time; a Stichtag four months back gives true, two months back
        /// false.
        /// </summary>
        public bool IsLongDurationExpected()
        {
            if (AktuelleListe == ListenArt.Rezeptkontrolle)
            {
                DateTime bis3Monate = DateTime.Now.AddMonths(-3);
                if (Stichtag < bis3Monate)
                {
                    return true;
                }
            }
            return false;
        }

        #region Classes and Records

        /// <summary>
        /// Holds a prescription's positions, keyed for dictionaries by number plus date and
        /// compared by number within a date window.
        /// </summary>
        public class DMinRezept
        {
            public string RezeptNummer { get; private set; }
            /// <summary>
            /// Left-pads with '2' to 13 characters, so numbers of different lengths compare in one
            /// form: "12345678901" becomes "2212345678901"; longer numbers stay as they are.
            /// </summary>
            public string RezeptNummerCmp13 => RezeptNummer.PadLeft(13, '2');
            public DateTime Datum { get; set; }
            public List<DMinPosition> Positionen { get; set; }
            /// <summary>
            /// The hash is computed once in the constructor; RezeptNummer has a private setter, so
            /// the cached hash stays valid.
            /// </summary>
            int RezeptNummerCmp13Hash { get; set; }

            /// <summary>
            /// The key is the number followed by the date as eight digits of year, month and day,
            /// so the same number on different days gives different keys.
            /// </summary>
            static public string BuildDictKey(string RezeptNummer, DateTime Datum)
            {
                return RezeptNummer + Datum.ToString("yyyyMMdd");
            }

            public DMinRezept(string RezeptNummer, DateTime Datum)
            {
                this.RezeptNummer = RezeptNummer;
                this.Datum = Datum;
                RezeptNummerCmp13Hash = RezeptNummerCmp13.GetHashCode();
                Positionen = new List<DMinPosition>();
            }

            /// <summary>
            /// true, wenn alle Werte gleich sind außer DiffDays ist +-91
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            internal bool ExceptCompare(DMinRezept obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (RezeptNummerCmp13 != obj.RezeptNummerCmp13)
                {
                    return false;
                }
                // TimeSpan.Days truncates toward zero, so a difference of 91 days and some hours
                // still counts as within the window.
                TimeSpan ts = Datum - obj.Datum;
                if(ts.Days < -91 || ts.Days > 91)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// The hash covers only the padded number, not the date, so two prescriptions that
            /// ExceptCompare treats as equal always share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                return RezeptNummerCmp13Hash;
            }
        }

        /// <summary>
        /// Compares dictionary entries by their values only, ignoring the keys, and uses
        /// DMinRezept.ExceptCompare as equality.
        /// </summary>
        private class ExceptCompareDMinRezept : IEqualityComparer<KeyValuePair<string, DMinRezept>>
        {
            public bool Equals(KeyValuePair<string, DMinRezept> x, KeyValuePair<string, DMinRezept> y)
            {
                // An entry with a null value never counts as equal, not even to another null
                // entry.
                if (x.Value == null)
                {
                    return false;
                }
                return x.Value.ExceptCompare(y.Value);
            }

            /// <summary>
            /// Null values hash to 0 so they can still be placed in hash-based sets.
            /// </summary>
            public int GetHashCode(KeyValuePair<string, DMinRezept> obj)
            {
                if(obj.Value == null)
                {
                    return 0;
                }
                return obj.Value.GetHashCode();
            }
        }

        /// <summary>
        /// A prescription position: PZN, amount and the related line data.
        /// </summary>
        public class DMinPosition
        {
            public string PZN { get; set; }
            public decimal Menge { get; set; }
            public DAL.WaWi.AnyLineData LineData { get; set; }
        }

        public class LambdaComparer<T> : IEqualityComparer<T>
        {
            readonly Func<T, T, bool> _expression;
            /// <summary>
            /// Constructs a comparator that returns "Equals" from an equality comparison
            /// lambda.
            /// </summary>
            /// <param name="lambda">The lambda expression to use as the underlying
            /// comparator</param>
            public LambdaComparer(Func<T, T, bool> lambda)
            {
                _expression = lambda;
            }
            public bool Equals(T x, T y)
            {
                return _expression(x, y);
            }

            /// <summary>
            /// Always returns '0' to force the use of the "Equals" comparison above
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int GetHashCode(T obj)
            {
                // Because every element lands in the same bucket, hash-based LINQ operations
                // compare each element against all earlier ones, so their cost grows quadratically
                // with the count.
                return 0;
            }
        }

        /// <summary>
        /// Totals per item for the pending-stock view; Mengen keeps each added amount as a separate
        /// entry instead of a running sum.
        /// </summary>
        public class PendenzSummary
        {
            public string GesamtBezeichnung { get; set; }
            public string PZN { get; set; }
            public decimal Lagerstand_Aktuell { get; set; }
            public decimal Lagerstand_RezeptSumme { get; set; }
            public decimal Lagerstand_Restbestand { get; set; }

            public bool IsSubstanz { get; set; }

            /// <summary>
            /// Flunitrazepam wird separat ausgewiesen
            /// </summary>
            public bool Flunitrazepam { get; set; }

            public int StaerkeStueckNr { get; set; }

            public List<decimal> Mengen { get; set; }

            /// <summary>
            /// Adds one amount to the summary list, merging by StaerkeStueckNr when one can be
            /// resolved and by padded PZN otherwise. The list is only modified, never replaced,
            /// despite the ref. A PZN found in lstUmrechnung is redirected to its item's first
            /// StaerkeStueck; otherwise lstStaerkeStueck is searched for the PZN directly.
            /// </summary>
            static public void AddMenge(ref List<PendenzSummary> lst, List<SubstanzUmrechnung> lstUmrechnung, List<StaerkeStueck> lstStaerkeStueck, string pzn, decimal Menge, bool bIsMagistral)
            {
                int StaerkeStueckNr = -1;
                // Padding first makes the PZN comparable with the PZNFormatted values in both
                // lookup lists.
                pzn = DALH.PadPZN(pzn);
                SubstanzUmrechnung found = lstUmrechnung.FirstOrDefault(n => n.PZNFormatted == pzn);
                if (found != null)
                {
                    // The referenced Suchtmittel and its StaerkeStueck collection are loaded
                    // before their First() is read.
                    found.SuchtmittelReference.Load();
                    found.Suchtmittel.StaerkeStueck.Load();
                    if (found.Suchtmittel.StaerkeStueck.First() != null)
                    {
                        if (!bIsMagistral)
                        {
                            // Amount 2 with Mengeninhalt 30 is added as 60; magistral amounts are
                            // added as given.
                            Menge *= found.Mengeninhalt.Value; //Menge ist bereits der Umgerechnete Faktor!
                        }
                        // The amount is credited to the first StaerkeStueck's PZN, so all PZNs
                        // mapped to the same item share one summary.
                        pzn = found.Suchtmittel.StaerkeStueck.First().PZNFormatted;
                        StaerkeStueckNr = found.Suchtmittel.StaerkeStueck.First().StaerkeStueckNr;
                    }
                }
                else
                {
                    StaerkeStueck ss = lstStaerkeStueck.FirstOrDefault(n => n.PZNFormatted == pzn);
                    if (ss != null)
                    {
                        StaerkeStueckNr = ss.StaerkeStueckNr;
                    }
                }
                PendenzSummary temp = null;
                // -1 marks "no StaerkeStueck found", so only then does the PZN act as the key.
                if (StaerkeStueckNr != -1)
                {
                    temp = lst.FirstOrDefault(n => n.StaerkeStueckNr == StaerkeStueckNr);
                }
                else
                {
                    temp = lst.FirstOrDefault(n => n.PZN == pzn);
                }
                // A new summary keeps the PZN and number of the first call that created it; later
                // calls merged by number leave them unchanged.
                if (temp == null)
                {
                    temp = new PendenzSummary();
                    temp.PZN = pzn;
                    temp.Mengen = new List<decimal>();
                    temp.StaerkeStueckNr = StaerkeStueckNr;
                    lst.Add(temp);
                }
                temp.Mengen.Add(Menge);
            }
        }

        /// <summary>
        /// One control-list row: item, strength and stock output plus the prescription and patient
        /// it belongs to, with its positions.
        /// </summary>
        public class KontrolllistenEintrag
        {
            public string GesamtBezeichnung { get; set; }
            public string Staerke { get; set; }
            public decimal Stueck { get; set; }
            public bool IsSubstanz { get; set; }
            public int? StueckZahl { get; set; }
            public decimal BestandOutput { get; set; }
            public string EinheitOutput { get; set; }
            public string RezeptNummer { get; set; }
            public string Abgabedatum { get; set; }
            public string SVNr { get; set; }
            public string PatientName { get; set; }
            public List<KontrollPosition> Positionen { get; set; }
        }

        /// <summary>
        /// One position of a control-list row, with amount, item, PZN and status text.
        /// </summary>
        public class KontrollPosition
        {
            public decimal Menge { get; set; }
            public string Suchtmittel { get; set; }
            public string SuchtmittelPZN { get; set; }
            public string Status { get; set; }
            public bool IsSubstanz { get; set; } //Eigentlich nicht nötig - bei substanzen ist die Einheit IMMER G
        }

        /// <summary>
        /// One stock-list row with the item, strength and the stock already prepared for output
        /// with its unit.
        /// </summary>
        public class BestandslistenEintrag
        {
            public string GesamtBezeichnung { get; set; }
            public string Staerke { get; set; }
            public decimal Stueck { get; set; }
            public bool IsSubstanz { get; set; }
            public int? StueckZahl { get; set; }
            public decimal BestandOutput { get; set; }
            public string EinheitOutput { get; set; }
        }

        /// <summary>
        /// A rendered document: page count and bytes, plus a demo flag.
        /// </summary>
        public class XPSResult
        {
            public int Pages { get; set; }
            public byte[] ResultBytes { get; set; }
            public bool IstDemo { get; set; }
        }

        public class DokumentRef
        {
            public DokumentDBInfo DokDBInfo { get; set; }
            public int DokumentDatenId { get; set; }
        }

        /// <summary>
        /// Carries a page batch and whether more pages follow; MorePages is the negation of the
        /// argument, so new CreateListeResult(true) means no further pages.
        /// </summary>
        public class CreateListeResult
        {
            public CreateListeResult(bool bNoMorePages)
            {
                // This constructor leaves every list and string null; only MorePages is set.
                MorePages = !bNoMorePages;
            }

            public CreateListeResult(bool bNoMorePages, List<TDrawingVisual> lstVisuals, List<TDrawingContext> lstDCs, string sEinschraenkung, bool bPreview, List<XPSResult> lstResult = null)
            {
                MorePages = !bNoMorePages;
                this.lstVisuals = lstVisuals;
                this.lstDCs = lstDCs;
                this.sEinschraenkung = sEinschraenkung;
                this.bPreview = bPreview;
                this.lstResult = lstResult;
            }
            public List<TDrawingVisual> lstVisuals { get; set; }
            public List<TDrawingContext> lstDCs { get; set; }
            public List<XPSResult> lstResult { get; set; }
            public string sEinschraenkung { get; set; }
            public bool bPreview { get; set; }
            public bool MorePages { get; set; }
        }

        /// <summary>
        /// A chunk of rows rendered together, from either minimal view rows or journal entries.
        /// </summary>
        public class PrintGroup
        {
            public PrintGroup(bool JE = false)
            {
                // Only the list matching JE is created; the other stays null, so callers must read
                // Group or GroupJE according to how the group was built.
                if (!JE)
                    Group = new List<VWJournalMinimal>();
                else
                    GroupJE = new List<JournalEintrag>();
                // The result list always exists, so rendered output can be appended without a null
                // check.
                lstXPSRes = new List<XPSResult>();
            }
            public List<VWJournalMinimal> Group { get; set; }
            public List<JournalEintrag> GroupJE { get; set; }
            public List<XPSResult> lstXPSRes { get; set; }
        }

        /// <summary>
        /// Signature for handlers notified when a document has been created, with the details in
        /// ListenEventArgs.
        /// </summary>
        public delegate void CreatedDocumentEvent(object o, ListenEventArgs le);

        #endregion

        #region Abgeleitete Eigenschaften

        /// <summary>
        /// Ohne Wasserzeichen
        /// </summary>
        public bool NoTestversionWasserzeichen { get; set; }

        // Belegnummern - irgend so ein Kauderwelsch wie 1,2,3-5,6
        public string BelegnummernText { get; set; }

        /// <summary>
        /// Druckt das Dokument automatisch
        /// </summary>
        public bool AutoCreate { get; set; }

        #endregion
    }
}
