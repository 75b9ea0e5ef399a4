/*
 * Decides whether an inventory or a year-end close can run, and records, lists and cancels such
 * closes. The constructor builds two rule tables that map combinations of nullable check flags to
 * a note, a status text and their colours. CheckIfInventurPossible and
 * CheckIfJahresAbschlussPossible get the flags from SPAccess and then copy the texts of the first
 * matching rule onto that result. In a rule, a null flag matches any input. The other methods read
 * and change Abschluss rows through DT.ASEntities, often reloading that set first with store
 * values winning, and wrap stored procedures that create or delete a year-end close. Next numbers
 * are the highest existing value plus one, or 1 when none exists.
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Objects;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Linq.Expressions;
using DAL;
using DAL.ViewKlassen;

namespace BLL
{
    /// <summary>
    /// The rule lists are per instance, so each new AbschlussBO rebuilds both tables in its
    /// constructor, including the short-lived instance created inside IsAbgeschlossen.
    /// </summary>
    public class AbschlussBO
    {
        private const bool STATUS = true;
        private const bool ERROR = false;

        private const bool INV_MOEGLICH = true;
        private const bool INV_NICHT_M = false;

        private const bool JA_MOEGLICH = true;
        private const bool JA_NICHT_M = false;
        List<DAbschlusspruefungsErgebnis> _lstGruende = new List<DAbschlusspruefungsErgebnis>();
        /// <summary>
        /// Inventory rule table. Entries are tried in insertion order and the first one whose
        /// non-null flags all equal the input's wins, so the order decides between overlapping
        /// rules.
        /// </summary>
        List<DInventurpruefungsErgebnis> _lstGruendeInv = new List<DInventurpruefungsErgebnis>();
        /// <summary>
        /// Year-end rule table with six nullable checks. It uses the same first-match lookup in
        /// insertion order, with null in a rule meaning any input value.
        /// </summary>
        List<DAbschlusspruefungsErgebnis> _lstGruendeAbschl = new List<DAbschlusspruefungsErgebnis>();

        public AbschlussBO()
        {
            SolidColorBrush Orange = new SolidColorBrush(Color.FromRgb(255, 146, 0));
            //Inventur
            this._lstGruendeInv.Add(
                new DInventurpruefungsErgebnis
                    {
                        DBLeer = true,
                        JahrAbgeschlossen = false,
                        NegativerBestand = null,
                        UnsignierteBelege = null,
                        Anmerkung = "Es wurden noch keinerlei Buchungen vorgenommen.",
                        Status = "Inventur nicht möglich.",
                        AnmerkungColor = Brushes.Black,
                        StatusColor = Brushes.Green
                    }
                );
            // The empty-database rule above needs JahrAbgeschlossen false and this one needs
            // DBLeer false. An input with both DBLeer and JahrAbgeschlossen true matches neither
            // and falls through to the fallback text in GetInventurPruefungsResult.
            this._lstGruendeInv.Add(
                new DInventurpruefungsErgebnis
                {
                    DBLeer = false,
                    JahrAbgeschlossen = true,
                    NegativerBestand = null,
                    UnsignierteBelege = null,
                    Anmerkung = "Das Jahr " + "jahr" + "(Heute) ist bereits abgeschlossen.",
                    Status = "Inventur nicht möglich.",
                    AnmerkungColor = Brushes.Black,
                    StatusColor = Brushes.Green
                }
            );
            // This rule and the next three cover a non-empty, open year and together span all four
            // true/false pairs of the stock and receipt flags. They have no null there, so a null
            // in either input flag matches none of them and gets the fallback.
            this._lstGruendeInv.Add(
                new DInventurpruefungsErgebnis
                {
                    DBLeer = false,
                    JahrAbgeschlossen = false,
                    NegativerBestand = true,
                    UnsignierteBelege = true,
                    Anmerkung = "Stellen Sie bitte die negativen Lagerstände richtig und signieren Sie die unsignierten Belege, um eine Inventur durchführen zu können.",
                    Status = "Inventur nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            this._lstGruendeInv.Add(
                new DInventurpruefungsErgebnis
                {
                    DBLeer = false,
                    JahrAbgeschlossen = false,
                    NegativerBestand = true,
                    UnsignierteBelege = false,
                    Anmerkung = "Stellen Sie bitte die negativen Lagerstände richtig, um eine Inventur durchführen zu können.",
                    Status = "Inventur nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            this._lstGruendeInv.Add(
                new DInventurpruefungsErgebnis
                {
                    DBLeer = false,
                    JahrAbgeschlossen = false,
                    NegativerBestand = false,
                    UnsignierteBelege = true,
                    Anmerkung = "Signieren Sie bitte die unsignierten Belege, um eine Inventur durchführen zu können.",
                    Status = "Inventur nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            // This is the only inventory combination that yields the "possible" status text. Its
            // note is empty, so callers showing Anmerkung display nothing.
            this._lstGruendeInv.Add(
                new DInventurpruefungsErgebnis
                {
                    DBLeer = false,
                    JahrAbgeschlossen = false,
                    NegativerBestand = false,
                    UnsignierteBelege = false,
                    Anmerkung = "",
                    Status = "Inventur möglich.",
                    AnmerkungColor = Brushes.Black,
                    StatusColor = Brushes.Green
                }
            );

            //Abschluss
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                    {
                        Check_1_NAD_g_NULL      = true,
                        Check_2_Heute_k_NAD     = null,
                        Check_3_Heute_gl_NAD    = null,
                        Check_4_Heute_g_NAD     = null,
                        Check_5_neg_Bestand     = null,
                        Check_6_unsig_Belege    = null,
                        Anmerkung = "Es wurden noch keinerlei Buchungen vorgenommen.",
                        Status = "Jahresabschluss nicht möglich.",
                        AnmerkungColor = Brushes.Black,
                        StatusColor = Brushes.Green
                    }
                );
            // Checks 1 and 2 are decided first. A true check 1 matches the rule above whatever the
            // other five are, and a true check 2 with check 1 false matches here whatever checks 3
            // to 6 are, because those are null in the rule.
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                    {
                        Check_1_NAD_g_NULL      = false,
                        Check_2_Heute_k_NAD     = true,
                        Check_3_Heute_gl_NAD    = null,
                        Check_4_Heute_g_NAD     = null,
                        Check_5_neg_Bestand     = null,
                        Check_6_unsig_Belege    = null,
                        Anmerkung = "Der Jahresabschluss " + "jahr" + "(NAD) ist frühestens zum NAD möglich.",
                        Status = "Jahresabschluss nicht möglich.",
                        AnmerkungColor = Brushes.Red,
                        StatusColor = Brushes.Red
                    }
                );

            // The four rules with check 3 true leave check 4 null and list all combinations of
            // checks 5 and 6. Example: input false,false,true,false,true,false passes checks 1 to
            // 5 here but fails on check 6 (true vs false), so the next rule matches.
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                    {
                        Check_1_NAD_g_NULL      = false,
                        Check_2_Heute_k_NAD     = false,
                        Check_3_Heute_gl_NAD    = true,
                        Check_4_Heute_g_NAD     = null,
                        Check_5_neg_Bestand     = true,
                        Check_6_unsig_Belege    = true,
                        Anmerkung = "Stellen Sie bitte die negativen Lagerstände richtig und signieren Sie die unsignierten Belege, um den Jahresabschluss " + "jahr" + "(NAD) durchführen zu können.",
                        Status = "Jahresabschluss nicht möglich.",
                        AnmerkungColor = Brushes.Red,
                        StatusColor = Brushes.Red
                    }
                );

            this._lstGruendeAbschl.Add(
               new DAbschlusspruefungsErgebnis
               {
                   Check_1_NAD_g_NULL = false,
                   Check_2_Heute_k_NAD = false,
                   Check_3_Heute_gl_NAD = true,
                   Check_4_Heute_g_NAD = null,
                   Check_5_neg_Bestand = true,
                   Check_6_unsig_Belege = false,
                   Anmerkung = "Stellen Sie bitte die negativen Lagerstände richtig, um den Jahresabschluss " + "jahr" + "(NAD) durchführen zu können.",
                   Status = "Jahresabschluss nicht möglich.",
                   AnmerkungColor = Brushes.Red,
                   StatusColor = Brushes.Red
               }
            );
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                {
                    Check_1_NAD_g_NULL = false,
                    Check_2_Heute_k_NAD = false,
                    Check_3_Heute_gl_NAD = true,
                    Check_4_Heute_g_NAD = null,
                    Check_5_neg_Bestand = false,
                    Check_6_unsig_Belege = true,
                    Anmerkung = "Signieren Sie bitte die unsignierten Belege, um den Jahresabschluss " + "jahr" + "(NAD) durchführen zu können.",
                    Status = "Jahresabschluss nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            // Within the check-3 group, only the case with no negative stock and no unsigned
            // receipts reports "possible", with a black note about the end of service.
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                {
                    Check_1_NAD_g_NULL = false,
                    Check_2_Heute_k_NAD = false,
                    Check_3_Heute_gl_NAD = true,
                    Check_4_Heute_g_NAD = null,
                    Check_5_neg_Bestand = false,
                    Check_6_unsig_Belege = false,
                    Anmerkung = "Führen Sie den Jahresabschluss erst nach Dienstende durch, sodass die Vollständigkeit der Belege für das Jahr " + "jahr" + "(NAD) gewährleistet ist.",
                    Status = "Jahresabschluss möglich.",
                    AnmerkungColor = Brushes.Black,
                    StatusColor = Brushes.Green
                }
            );
            // The four rules with check 4 true need check 3 false. An input with checks 1 to 4 all
            // false matches no year-end rule at all and receives the contact-support fallback.
            // With both check 3 and check 4 true, the check-3 group matches first because its
            // check 4 is null.
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                {
                    Check_1_NAD_g_NULL = false,
                    Check_2_Heute_k_NAD = false,
                    Check_3_Heute_gl_NAD = false,
                    Check_4_Heute_g_NAD = true,
                    Check_5_neg_Bestand = true,
                    Check_6_unsig_Belege = true,
                    Anmerkung = "Stellen Sie bitte ehestmöglich die negativen Lagerstände richtig und signieren Sie die unsignierten Belege, um den Jahresabschluss " + "jahr" + "(NAD) durchführen zu können.",
                    Status = "Jahresabschluss nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                {
                    Check_1_NAD_g_NULL = false,
                    Check_2_Heute_k_NAD = false,
                    Check_3_Heute_gl_NAD = false,
                    Check_4_Heute_g_NAD = true,
                    Check_5_neg_Bestand = true,
                    Check_6_unsig_Belege = false,
                    Anmerkung = "Stellen Sie bitte ehestmöglich die negativen Lagerstände richtig, um den Jahresabschluss " + "jahr" + "(NAD) durchführen zu können.",
                    Status = "Jahresabschluss nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                {
                    Check_1_NAD_g_NULL = false,
                    Check_2_Heute_k_NAD = false,
                    Check_3_Heute_gl_NAD = false,
                    Check_4_Heute_g_NAD = true,
                    Check_5_neg_Bestand = false,
                    Check_6_unsig_Belege = true,
                    Anmerkung = "Signieren Sie bitte ehestmöglich die unsignierten Belege, um den Jahresabschluss " + "jahr" + "(NAD) durchführen zu können.",
                    Status = "Jahresabschluss nicht möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Red
                }
            );
            // Unlike its check-3 counterpart, this "possible" rule keeps the note red while the
            // status is green.
            this._lstGruendeAbschl.Add(
                new DAbschlusspruefungsErgebnis
                {
                    Check_1_NAD_g_NULL = false,
                    Check_2_Heute_k_NAD = false,
                    Check_3_Heute_gl_NAD = false,
                    Check_4_Heute_g_NAD = true,
                    Check_5_neg_Bestand = false,
                    Check_6_unsig_Belege = false,
                    Anmerkung = "Bitte führen Sie den Jahresabschluss " + "jahr" + "(NAD) ehestmöglich durch.",
                    Status = "Jahresabschluss möglich.",
                    AnmerkungColor = Brushes.Red,
                    StatusColor = Brushes.Green
                }
            );

        }
        /*
         * Gibt das Ergebnis des beim Aufruf der Inventurprüfungsresultat gespeicherter SEG zurück
         */
        public DInventurpruefungsErgebnis GetInventurPruefungsResult(DInventurpruefungsErgebnis input)
        {
            // FirstOrDefault over the ordered list returns the first rule whose non-null flags
            // equal the input's, or null when no rule fits.
            var ret = (from n in this._lstGruendeInv
                       where CmpNullableBool(n.DBLeer, input.DBLeer) &&
                              CmpNullableBool(n.JahrAbgeschlossen, input.JahrAbgeschlossen) &&
                              CmpNullableBool(n.NegativerBestand, input.NegativerBestand) &&
                              CmpNullableBool(n.UnsignierteBelege,input.UnsignierteBelege)
                       select n).FirstOrDefault();
            
            // No rule matched, so the input is marked CanDo false and given a fixed red
            // contact-support note and status.
            if (ret == null)
            {
                input.CanDo = false;
                input.Anmerkung = "Bitte wenden Sie sich an den Kundendienst.";
                input.AnmerkungColor = Brushes.Red;
                input.Status = "Jahresabschluss nicht möglich.";
                input.StatusColor = Brushes.Red;
            }
            else
            {
                // Only the four display fields are copied from the matched rule. CanDo is not
                // touched on this path, so it keeps whatever value the caller's object already
                // holds.
                input.Anmerkung      = ret.Anmerkung;
                input.AnmerkungColor = ret.AnmerkungColor;
                input.Status         = ret.Status;
                input.StatusColor    = ret.StatusColor;
            }
            // The method returns the same object it received, changed in place, not a copy.
            return input;
        }
        /*
         * Gibt das Ergebnis des beim Aufruf der Abschlussprüfungsresultat gespeicherter SEG zurück
         */
        public DAbschlusspruefungsErgebnis GetAbschlussPruefungsResult(DAbschlusspruefungsErgebnis input)
        {
            // Same first-match lookup over all six checks. Example: an input with check 1 true
            // hits the first rule whatever the other five flags are, since they are null in that
            // rule.
            var ret = (from n in this._lstGruendeAbschl
                       where CmpNullableBool(n.Check_1_NAD_g_NULL, input.Check_1_NAD_g_NULL) &&
                              CmpNullableBool(n.Check_2_Heute_k_NAD, input.Check_2_Heute_k_NAD) &&
                              CmpNullableBool(n.Check_3_Heute_gl_NAD, input.Check_3_Heute_gl_NAD) &&
                              CmpNullableBool(n.Check_4_Heute_g_NAD, input.Check_4_Heute_g_NAD) &&
                              CmpNullableBool(n.Check_5_neg_Bestand, input.Check_5_neg_Bestand) &&
                              CmpNullableBool(n.Check_6_unsig_Belege, input.Check_6_unsig_Belege)
                       select n).FirstOrDefault();

            // Fallback for combinations outside the table, such as checks 1 to 4 all false. It is
            // the same fixed text as in the inventory lookup.
            if (ret == null)
            {
                input.CanDo = false;
                input.Anmerkung = "Bitte wenden Sie sich an den Kundendienst.";
                input.AnmerkungColor = Brushes.Red;
                input.Status = "Jahresabschluss nicht möglich.";
                input.StatusColor = Brushes.Red;
            }
            else
            {
                // Only texts and colours come from the rule. CanDo stays as set by the caller.
                input.Anmerkung = ret.Anmerkung;
                input.AnmerkungColor = ret.AnmerkungColor;
                input.Status = ret.Status;
                input.StatusColor = ret.StatusColor;
            }
            return input;
        }
        /*
         * Vergleicht die Tabelle mit der Eingabe( ggf. unter Nichtberücksichtigung der Nullable-Parameter)
         */
        private bool CmpNullableBool(Nullable<bool> bTable, Nullable<bool> bInput)
        {

            // A null table value is a wildcard and matches any input, including null.
            if (!bTable.HasValue) return true;
            // This uses lifted equality on Nullable<bool>. It holds only when both sides have the
            // same value, so table true against input null returns false, while null against null
            // never gets here because of the check above.
            if (bTable == bInput) return true;
                              
            return false;
        }

        /// <summary>
        /// Überprüft die Möglichkeit des Inventurabschlusses
        /// </summary>
        /// <returns></returns>
        public DInventurpruefungsErgebnis CheckIfInventurPossible()
        {
            // The flags are fetched for today's date without time, then translated into texts. The
            // lookup has to come second because it reads the flags filled by this call.
            DInventurpruefungsErgebnis ret = SPAccess.CheckCanDoInventur(DateTime.Now.Date);
            ret = this.GetInventurPruefungsResult(ret);
            return ret;
        }

        /// <summary>
        /// Bestimmt den Startpunkt der Inventur.
        /// </summary>
        /// <param name="CurrentJahr_1_1">Der Anfang des aktuellen Jahres</param>
        /// <returns></returns>
        public DateTime GetInventurStartPeriod(DateTime CurrentJahr_1_1)
        {
            DateTime retDate;
            // Takes the most recent closed record of any type, ordered by cut-off date. Records
            // that have been cancelled back to open are skipped.
            Abschluss abschluss = DT.ASEntities.Abschluss.Where(a => a.Status == (int)AbschlussStatus.Abgeschlossen).OrderByDescending(a => a.DatumStichtag).FirstOrDefault();
            if (abschluss != null)
            {
                // After a year-end close the start is 31 December of that close's year, not 1
                // January of the next year.
                if (abschluss.Typ == (int)AbschlussTyp.JahresAbschluss)
                {
                    retDate =  new DateTime(abschluss.Jahr, 12, 31);
                }
                else if (abschluss.DatumStichtag.Date < DateTime.Now.Date)
                {
                    // A cut-off before today moves the start to the following day, for example
                    // cut-off day D gives D + 1. AddDays keeps any time part stored in
                    // DatumStichtag.
                    retDate = abschluss.DatumStichtag.AddDays(1);
                }
                else
                {
                    // A cut-off of today or later is returned unchanged, so the start can lie in
                    // the future.
                    retDate = abschluss.DatumStichtag;
                }
            }
            else
            {
                // With no closed record, the caller's year start is used.
                retDate = CurrentJahr_1_1;
            }
            return retDate;
        }

        /// <summary>
        /// Liefert die minimalst mögliche Journalnummer für einen neue Inventur.
        /// Dies ist der nach dem Abschluss der vorigen Inventur 
        /// folgende Nummer des ersten Journals.
        /// </summary>
        /// <returns></returns>
        public int GetInventurMinJournalNr()
        {
            // Only closed inventory records count here. GetInventurStartPeriod, by contrast, also
            // considers year-end closes.
            Abschluss abschluss = DT.ASEntities.Abschluss.Where(a => a.Status == (int)AbschlussStatus.Abgeschlossen && a.Typ == (int)AbschlussTyp.Inventur).OrderByDescending(a => a.DatumStichtag).FirstOrDefault();
            if (abschluss != null)
            {
                // The range starts right after the last journal covered by the previous inventory,
                // for example JournalNummerBis 120 gives 121. .Value throws
                // InvalidOperationException if that field is null.
                return abschluss.JournalNummerBis.Value + 1;
            }
            else
            {
                // With no prior closed inventory, the range starts at journal 1.
                return 1;
            }
        }

        /// <summary>
        /// Liefert die maximal mögliche Journalnummer für einen neue Inventur.
        /// Dies ist die zur Zeit vergebene letzte Nummer.
        /// </summary>
        /// <returns></returns>
        public int GetInventurMaxJournalNr()
        {
            // The next number minus one is the last one assigned, for example next 57 gives 56.
            // When the next number is 1, the method returns 1 rather than 0, so on an empty
            // journal the minimum and maximum are both 1.
            int nr = BelegBO.GetNextJournalNummer();
            if (nr == 1)
                return 1;
            else
                return nr - 1;
        }

        /// <summary>
        /// Überprüft die Möglichkeit des Jahresabschlusses.
        /// </summary>
        /// <param name="BuchungsJahr">Das Jahr für das der Abschluss möglich sein soll.</param>
        /// <returns></returns>
        public DAbschlusspruefungsErgebnis CheckIfJahresAbschlussPossible(int BuchungsJahr)
        {
            DateTime Stichtag;
            // For the current year the cut-off is today, so the checks reflect the year so far.
            // Any other year, past or future, is checked as of its 31 December.
            if (BuchungsJahr == DateTime.Now.Year)
            {
                Stichtag = DateTime.Now.Date;
            }
            else
            {
                Stichtag = new DateTime(BuchungsJahr, 12, 31);
            }
            // The flags come from SPAccess for that cut-off, and the rule table then sets the
            // texts and colours on the same object.
            DAbschlusspruefungsErgebnis ret = SPAccess.CheckCanDoJahresAbschluss(Stichtag);
            ret = this.GetAbschlussPruefungsResult(ret);
            return ret;
        }

        /// <summary>
        /// Gibt die für einen Jahresabschluss nächst mögliche 
        /// Abschlussnummer in dem benutzten Jahr zurück.
        /// </summary>
        /// <returns></returns>
        public int GetNextJahresAbschlussNummer(int BuchungsJahr)
        {
            // Reloads the tracked Abschluss rows with store values winning before reading numbers.
            RefreshAbschlussListe();
            var query = DT.ASEntities.Abschluss.Where(ja => ja.Jahr == BuchungsJahr && ja.Typ == (int)AbschlussTyp.JahresAbschluss).Select(ja => ja.AbschlussNummer);
            // The filter ignores Status, so cancelled closes still take up their numbers. Example:
            // existing numbers 1 and 3 in the year give 4, and no rows give 1.
            if (!query.Any()) return 1;
            return query.Max() + 1;
        }

        /// <summary>
        /// Holt die nächste Inventur how auch Abschlussnummer in benutzten Jahr.
        /// </summary>
        /// <returns></returns>
        public int GetNextInventurNummer(int BuchungsJahr)
        {
            // Same reload as for year-end numbers, so changes made elsewhere to tracked rows are
            // seen.
            RefreshAbschlussListe();
            var query = DT.ASEntities.Abschluss.Where(ja => ja.Jahr == BuchungsJahr && ja.Typ == (int)AbschlussTyp.Inventur).Select(ja => ja.AbschlussNummer);
            // Inventory numbers are counted per year and type, separately from year-end numbers,
            // and cancelled records are included.
            if (!query.Any()) return 1;
            return query.Max() + 1;
        }

        /// <summary>
        /// Führt einen Jahresabschluss aus.
        /// </summary>
        /// <param name="JahresabschlussNr"></param>
        /// <param name="Jahr"></param>
        /// <param name="strBemerkung"></param>
        /// <returns></returns>
        public Abschluss DoCreateJahresabschluss(int JahresabschlussNr, int Jahr, string strBemerkung, Benutzer signator, TORVANOREntities en = null)
        {
            // When no context is passed, the shared context is used for the year-end procedure
            // below.
            en = en ?? DT.ASEntities;
            var abschluss = EntityObjectFactory.CreateAbschluss();
            abschluss.Jahr = Jahr;
            abschluss.DatumErfassung = DateTime.Now;
            // The cut-off is always 31 December of the given year, whatever day the close is run.
            abschluss.DatumStichtag = new DateTime(Jahr, 12, 31);
            abschluss.AbschlussNummer = JahresabschlussNr;
            abschluss.Status = (byte)AbschlussStatus.Abgeschlossen;
            abschluss.Typ = (byte)AbschlussTyp.JahresAbschluss;
            abschluss.Bemerkung = strBemerkung;
            // The current user becomes the recorder. The signator is optional, and when it is
            // null, Signator and its date stay unset and reach the procedure as DBNull.
            abschluss.Erfasser = PermissionManager.CurrentUser;
            abschluss.Sig_Erfasser_Datum = DateTime.Now;
            if (signator != null)
            {
                abschluss.Signator = signator;
                abschluss.Sig_Signator_Datum = DateTime.Now;
            }
            // The journal number is read before either stored procedure runs.
            abschluss.JournalNummer = BelegBO.GetNextJournalNummer();

            //Überprüfen wegen eventuellem ResetSeed
            DT.ASEntities.ExecuteStoreCommand("spCheckCanDoJahresabschluss @Jahr",new SqlParameter { ParameterName = "@Jahr", Value = abschluss.Jahr });

            // The close itself runs on en, while the check above always runs on DT.ASEntities.
            // @InsertSums is fixed to true and @AltbestandKey to DBNull. The returned result is
            // disposed at once because no rows are read from it.
            en.ExecuteStoreQuery<object>(
                @"spDoJahresAbschluss @Jahr, @Sig_Erfasser, @Sig_Erfasser_Datum, @Sig_Signator, @Sig_Signator_Datum, @InsertSums, @AltbestandKey", 
                new SqlParameter { ParameterName = "@Jahr", Value = Jahr },
                new SqlParameter { ParameterName = "@Sig_Erfasser", Value = abschluss.Erfasser != null ? abschluss.Erfasser.BenutzerNr : (object)DBNull.Value },
                new SqlParameter { ParameterName = "@Sig_Erfasser_Datum", Value = abschluss.Sig_Erfasser_Datum == null ? (object)DBNull.Value : abschluss.Sig_Erfasser_Datum },
                new SqlParameter { ParameterName = "@Sig_Signator", Value = abschluss.Signator != null ? abschluss.Signator.BenutzerNr : (object)DBNull.Value },
                new SqlParameter { ParameterName = "@Sig_Signator_Datum", Value = abschluss.Sig_Signator_Datum == null ? (object)DBNull.Value : abschluss.Sig_Signator_Datum },
                new SqlParameter { ParameterName = "@InsertSums", Value = true},
                new SqlParameter { ParameterName = "@AltbestandKey", Value = DBNull.Value}).Dispose();
            // The caller gets the entity with the values set above. The procedure receives only
            // the year and the signature values from it.
            return abschluss;
        }

        /// <summary>
        /// SaveChanges on the shared context writes all of its pending changes, not only this new
        /// record.
        /// </summary>
        public void AddAbschluss(Abschluss abschluss)
        {
            DT.ASEntities.AddToAbschluss(abschluss);
            DT.ASEntities.SaveChanges();
        }
        /// <summary>
        /// Gibt eine Liste aller Abschlüsse zurück.
        /// </summary>
        /// <returns></returns>
        public List<Abschluss> GetAbschluesse()
        {
            // Loads every Abschluss row into memory and sorts newest year first. Within a year it
            // sorts by cut-off day, then type, then full cut-off time, then entry time, all
            // descending.
            return
                (from a in
                     (from a in DT.ASEntities.Abschluss.ToList()
                     orderby a.Jahr descending, a.DatumStichtag.Date descending, a.Typ descending, a.DatumStichtag descending, a.DatumErfassung descending
                     select a).ToList()
                select a).ToList();
        }
        /// <summary>
        /// Hebt einen Jahresabschluss auf
        /// </summary>
        /// <param name="ab"></param>
        public void DoDeleteJahresabschluss(Abschluss ab, TORVANOREntities en = null)
        {
            en = en ?? DT.ASEntities;
            // The old timeout is kept so the deletion procedure can get 600 seconds, and the
            // context's previous value is put back afterwards.
            int? cmdTimeout = en.CommandTimeout;
            en.CommandTimeout = 600;
            en.ExecuteStoreQuery<object>("spDeleteJahresAbschluss @Jahr", new SqlParameter { ParameterName = "@Jahr", Value = ab.Jahr }).Dispose();
            en.CommandTimeout = cmdTimeout;
        }

        /// <summary>
        /// Hebt einen Abschluss auf.
        /// </summary>
        /// <param name="abschluss"></param>
        public void AbschluesseAufheben(Abschluss abschluss, string bemerkung, TORVANOREntities en = null)
        {
            en = en ?? DT.ASEntities;
            // Cancelling keeps the record and stores the reason. Setting the status to open
            // removes it from every query here that filters on Abgeschlossen, such as the
            // last-close lookups.
            abschluss.BemerkungAufgehoben = bemerkung;
            abschluss.Status = (byte)AbschlussStatus.Offen;
            DT.DetectSingleObjectChangesAndSave(en,abschluss);
        }

        /// <summary>
        /// Gibt das Datum zurück, wohin der letzte gültige Abschluss geht (Jahr/Monat).
        /// Ob Jahres Oder Inventurabschluss ist hier egal.
        /// </summary>
        /// <returns></returns>
        public DAbschlussInfo GetDateOfLastAnyAbschluss()
        {
            RefreshAbschlussListe();
            // "Latest" is decided by year and then journal number, not by cut-off date. Example:
            // two closed records in the same year with journal numbers 40 and 55 yield the one
            // with 55.
            var query = from n in DT.ASEntities.Abschluss
                        where (n.Typ == (int)AbschlussTyp.Inventur || n.Typ == (int)AbschlussTyp.JahresAbschluss) &&
                               n.Status == (int)AbschlussStatus.Abgeschlossen
                        orderby n.Jahr descending, n.JournalNummer descending
                        select n;

            Abschluss ab = query.FirstOrDefault();
            // Returns null when no closed inventory or year-end record exists, so callers must
            // check for it.
            if (ab == null) return null;
            return new DAbschlussInfo { Abschluss = ab, Abschlussdatum = ab.DatumStichtag };
        }
        /// <summary>
        /// Gibt das Datum des letzten gültigen Inventur zurück.
        /// </summary>
        /// <returns></returns>
        public DAbschlussInfo GetDateOfLastInventur()
        {
            RefreshAbschlussListe();
            // Same ordering by year and journal number as the any-type lookup, limited to closed
            // inventories.
            var query = from n in DT.ASEntities.Abschluss
                        where n.Typ == (int)AbschlussTyp.Inventur &&
                               n.Status == (int)AbschlussStatus.Abgeschlossen
                        orderby n.Jahr descending, n.JournalNummer descending
                        select n;

            Abschluss ab = query.FirstOrDefault();
            if (ab == null) return null;
            return new DAbschlussInfo { Abschluss = ab, Abschlussdatum = ab.DatumStichtag };
        }

        private static void RefreshAbschlussListe()
        {
            // StoreWins overwrites the in-memory values of the tracked Abschluss entities with
            // database values, discarding unsaved edits to them.
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Abschluss);
        }

        /// <summary>
        /// Gibt das Datum des letzten gültigen Jahresabschlusses zurück.
        /// </summary>
        /// <returns></returns>
        public DAbschlussInfo GetDateOfLastJahresAbschluss()
        {
            RefreshAbschlussListe();
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Abschluss);
            // Ordered by year only. When several closed year-end records share the top year, this
            // query does not fix which of them comes first.
            var query = from n in DT.ASEntities.Abschluss
                        where n.Typ == (int)AbschlussTyp.JahresAbschluss &&
                               n.Status == (int)AbschlussStatus.Abgeschlossen
                        orderby n.Jahr descending
                        select n;
            Abschluss ab = query.FirstOrDefault();
            // Returns null when there is no closed year-end record.
            if (ab == null) return null;
            return new DAbschlussInfo { Abschluss = ab, Abschlussdatum = ab.DatumStichtag };
        }
        /// <summary>
        /// Gibt das erste Datum der Jahres Abschlüsse zurück
        /// </summary>
        /// <returns></returns>
        public DAbschlussInfo GetDateOfFirstJahresAbschluss()
        {
            RefreshAbschlussListe();
            DT.ASEntities.Refresh(RefreshMode.StoreWins, DT.ASEntities.Abschluss);
            // Ascending year gives the earliest closed year-end record. It uses the same Status
            // filter as the latest-close lookup.
            var query = from n in DT.ASEntities.Abschluss
                        where n.Typ == (int)AbschlussTyp.JahresAbschluss &&
                               n.Status == (int)AbschlussStatus.Abgeschlossen
                        orderby n.Jahr
                        select n;
            Abschluss ab = query.FirstOrDefault();
            if (ab == null) return null;
            return new DAbschlussInfo { Abschluss = ab, Abschlussdatum = ab.DatumStichtag };
        }

        /// <summary>
        /// Gibt die Bemerkungen des letzten Jahresabschlusses im angegebenen Jahr zurück.
        /// </summary>
        /// <returns>Leerer Text, falls es in diesem Jahr keinen Jahresabschluss gibt.</returns>
        public string GetBemerkungOfLastJahresAbschlussAtSameYear(int CurrentJahr)
        {
            RefreshAbschlussListe();
            // Unlike the date lookups, this one ignores Status, so a cancelled close can supply
            // the text. It joins the remark and the cancellation remark with a line break, turning
            // null parts into empty strings, and yields an empty string when the year has no
            // record.
            var bemerkung = (from ja in
                                 (from ja in DT.ASEntities.Abschluss
                                 where ja.Typ == (int)AbschlussTyp.JahresAbschluss &&
                                       ja.Jahr == CurrentJahr
                                 orderby ja.AbschlussNr descending
                                 select ja)
                             select (ja.Bemerkung ?? "") + "\r\n" + (ja.BemerkungAufgehoben ?? "")).FirstOrDefault() ?? "";


            // Collapses the double break left when a part is empty and trims breaks at both ends.
            // Example: remark "A" with no cancellation remark gives "A\r\n", which trims to "A",
            // and two null parts give "".
            return bemerkung.Replace("\r\n\r\n", "\r\n").Trim(new[] { '\r', '\n' });
        }

        /// <summary>
        /// Gibt das Datum der ersten Buchung zurück.
        /// </summary>
        /// <returns></returns>
        public DateTime GetDateOfFirstBuchung()
        {
            // Receipts flagged IstEBBeleg are excluded. The cast to DateTime? lets FirstOrDefault
            // return null instead of DateTime.MinValue when no receipt remains.
            DateTime? retDate = (from beleg in DT.ASEntities.Beleg
                                 where beleg.IstEBBeleg == false
                                 orderby beleg.Datum
                                 select (DateTime?)beleg.Datum).FirstOrDefault();
            // With no such receipt, the current date and time is returned, so the result always
            // holds a date.
            if (retDate == null) return DateTime.Now;
            return (DateTime) retDate;
        }

        /// <summary>
        /// Gibt die anzahl der Buchungen für jahr zurück.
        /// </summary>
        /// <returns></returns>
        public int GetBuchungsCountForYear(int year)
        {
            // Counts positions rather than receipts, grouped by their receipt's year. A receipt
            // with three positions counts three.
            return (from n in DT.ASEntities.Position
                    where n.Beleg.Jahr == year
                    select n).Count();
        }

        public static bool IsAbgeschlossen(int Jahr)
        {
            // A fresh instance is created, which also rebuilds both rule tables, only to read the
            // latest closed year-end record.
            var boAbschluss = new AbschlussBO();
            DAbschlussInfo lastJahresAbschl = boAbschluss.GetDateOfLastJahresAbschluss();
            // No closed year-end record, or one without a cut-off date, means no year counts as
            // closed.
            if (lastJahresAbschl == null || !lastJahresAbschl.Abschlussdatum.HasValue)
                return false;
            // Every year up to and including the latest close's cut-off year counts as closed.
            // Example: a latest cut-off in year Y makes Y and all earlier years closed, and Y + 1
            // open.
            return Jahr <= lastJahresAbschl.Abschlussdatum.Value.Year;
        }
    }
}
