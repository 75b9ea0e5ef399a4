/*
 * Reads and maintains journal, stock, scan-queue and parameter data in a SQL Server database
 * through ADO.NET. Every database method opens its own SqlConnection from the static
 * ConnectionString via GetConn and disposes it before returning, so nothing is shared between
 * calls except the connection strings and the BelegArt filter fragments. GetJournal gets its SQL
 * text from GetQueryTextJournalView and maps each row. It then links correction rows to the rows
 * they correct, by binary search over a BelegNr-sorted copy, with a recursive single-BelegNr query
 * as fallback. ConnectionString must be set before the first call, because GetConn calls Replace
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Media.Imaging;
using DAL.ViewKlassen;

namespace DAL
{
    public static class ViewAccess
    {
        /// <summary>
        /// Read by GetConn on every database call in this class; if it is null, GetConn throws
        /// NullReferenceException.
        /// </summary>
        public static string ConnectionString { get; set; }
        public static string ConnectionStringProgAdmin { get; set; }
        /// <summary>
        /// Removes the exact text ";MultipleActiveResultSets=True", leading semicolon included, so
        /// "Server=x;MultipleActiveResultSets=True;Database=y" becomes "Server=x;Database=y".
        /// Replace is case-sensitive, so a different casing or spacing of that option stays in the
        /// string.
        /// </summary>
        public static string GetConn()
        {
            return ConnectionString.Replace(";MultipleActiveResultSets=True", "");
        }
        /// <summary>
        /// Same stripping as GetConn, applied to ConnectionStringProgAdmin; a null value throws
        /// here too.
        /// </summary>
        public static string GetConnProgAdmin()
        {
            return ConnectionStringProgAdmin.Replace(";MultipleActiveResultSets=True", "");
        }

        /// <summary>
        /// Ready-made WHERE fragments with the enum value baked in as an integer, built once at
        /// type initialization. The trailing space lets them be joined with " OR " without words
        /// running together.
        /// </summary>
        public static readonly string ANBRUCH = "BelegArt = " + (int)BelegArt.Anbruch + " ";
        public static readonly string KORR_ANBRUCH = "BelegArt = " + (int)BelegArt.KorrekturAnbruch + " ";
        public static readonly string KUNDENBELEG = "BelegArt = " + (int)BelegArt.KundenBeleg + " ";
        public static readonly string KUNDENBELEG_KORR = "BelegArt = " + (int)BelegArt.KorrekturKundenBeleg + " ";
        public static readonly string LIEFERANTENBELEG = "BelegArt = " + (int)BelegArt.LieferantenBeleg + " ";
        public static readonly string LIEFERANTENBELEG_KORR = "BelegArt = " + (int)BelegArt.KorrekturLieferantenBeleg + " ";
        /// <summary>
        /// Starts with "AND", so it can only follow an existing condition, never stand directly
        /// after WHERE. It drops both inventory and year-end rows.
        /// </summary>
        public static readonly string JA_INV_EXCLUDE = "AND BelegArt <> " + BelegArt.Inventur.AsInt() + " AND BelegArt <> " + BelegArt.Jahresabschluss.AsInt();
        /// <summary>
        /// Stands without a leading AND, so it can open a WHERE clause; the same holds for the
        /// fragments below.
        /// </summary>
        public static readonly string INV_EXCLUDE = "BelegArt <> " + BelegArt.Inventur.AsInt();
        public static readonly string JA_EXCLUDE = "BelegArt <> " + BelegArt.Jahresabschluss.AsInt();
        public static readonly string JA_EXCLUDE_EXT = "BelegArt <> " + BelegArt.Jahresabschluss_EXT.AsInt();
        public static readonly string INV_INCLUDE = "BelegArt = " + BelegArt.Inventur_EXT.AsInt();
        public static readonly string JA_INCLUDE = "BelegArt = " + BelegArt.Jahresabschluss_EXT.AsInt();

        /// <summary>
        /// Jahr -1 means no year filter, and a value below -1 means "this year or later", e.g.
        /// -2022 gives Jahr &gt;= 2022. KundeNr or LieferantNr -2 selects all customer or supplier
        /// documents, and Monat &gt; 0 adds a month filter. A non-null iSpecific loads only rows
        /// with that BelegNr and skips all linking after the read.
        /// </summary>
        public static List<VWJournal> GetJournal(int Jahr, int KundeNr = -1, int LieferantNr = -1, int Monat = 0, int? iSpecific = null)
        {
            List<VWJournal> ret = new List<VWJournal>();
            Stopwatch myDBT = new Stopwatch();
            myDBT.Start();

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                String command = null;

                // The null passed in is not read; GetQueryTextJournalView returns the full command
                // text.
                command = GetQueryTextJournalView(Jahr, KundeNr, LieferantNr, Monat, command, iSpecific);

                using (SqlCommand comm1 = new SqlCommand(command, conn))
                {
                    // These branches must match the ones in GetQueryTextJournalView: @Jahr is
                    // added only when the text can reference it, and a negative Jahr is flipped
                    // back to the real year. For example, Jahr -2021 gives @Jahr = 2021 with "Jahr
                    // >= @Jahr".
                    if (Jahr < -1)
                        comm1.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = -Jahr;
                    else if (Jahr != -1)
                        comm1.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = Jahr;

                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            VWJournal JWLine = new VWJournal();

                            JWLine.JournalNr = DALH.GetValue<int>(r, "JournalNr");
                            JWLine.JournalNummer = DALH.GetValue<int>(r, "JournalNummer");
                            JWLine.PositionNr = DALH.GetValue<int>(r, "PositionNr");

                            JWLine.Jahr = DALH.GetValue<int>(r, "Jahr");
                            JWLine.Datum = DALH.GetValue<DateTime>(r, "Datum");

                            // SVNr is read before PostProcessGPName runs, because that method
                            // falls back to the SVNr when the cleaned name comes out empty.
                            JWLine.GPName = DALH.GetValueLeerstring<string>(r, "GPName");
                            JWLine.SVNr = DALH.GetValueLeerstring<string>(r, "SVNr");
                            ViewAccess.PostProcessGPName(JWLine);
                            JWLine.KundenNummer = DALH.GetValueLeerstring<string>(r, "KundenNummer");
                            
                            JWLine.BelegConfNr = DALH.GetValue<int>(r, "BelegConfNr");
                            JWLine.HCStatusInt = DALH.GetValue<int>(r, "ConfStatus");
                            // Keeps both forms: the raw code for logic and the German display text
                            // from GetHCStatus.
                            JWLine.HCStatus = GetHCStatus(JWLine.HCStatusInt);

                            JWLine.GesamtBezeichnung = DALH.GetValueLeerstring<string>(r, "GesamtBezeichnung", "(Dokumentationsbuchung)");
                            JWLine.Bezeichnung = DALH.GetValueLeerstring<string>(r, "Bezeichnung", "(Dokumentationsbuchung)");

                            JWLine.Staerke = DALH.GetValueLeerstring<string>(r, "Staerke");
                            JWLine.Menge = DALH.GetValue<decimal>(r, "Menge");
                            JWLine.AbgabeStueck = DALH.GetValue<int?>(r, "AbgabeStueck");

                            JWLine.StueckVoll = DALH.GetValue<int?>(r, "StueckVoll");

                            // A NULL column leaves LagerstandSG3 at its default and does not
                            // assign anything.
                            if (r["LagerstandSG3"] != DBNull.Value) JWLine.LagerstandSG3 = DALH.GetValue<decimal?>(r, "LagerstandSG3");

                            // The same column goes to two properties. EinheitTM keeps the raw unit
                            // for the TeilMenge text, while Einheit is replaced further down by
                            // LagerstandInfo.GetEinheit.
                            JWLine.EinheitTM = DALH.GetValueLeerstring<string>(r, "Einheit");
                            JWLine.Einheit = DALH.GetValueLeerstring<string>(r, "Einheit");

                            JWLine.BelegArt = DALH.GetValue<int>(r, "BelegArt");

                            JWLine.BelegNummer = DALH.GetValue<int>(r, "BelegNummer");
                            JWLine.BelegNr = DALH.GetValue<int>(r, "BelegNr");

                            JWLine.StaerkeStueckNr = DALH.GetValue<int>(r, "StaerkeStueckNr");
                            JWLine.StaerkeNr = DALH.GetValue<int>(r, "StaerkeNr");

                            JWLine.IstBestellbar = DALH.GetValue<bool>(r, "IstBestellbar");
                            JWLine.SuchtmittelNr = DALH.GetValue<int>(r, "SuchtmittelNr");

                            JWLine.StueckZahlPkg = DALH.GetValue<int>(r, "StueckZahlPkg");
                            JWLine.Typ = DALH.GetValue<byte>(r, "Typ");
                            JWLine.IstAnbruchZulaessig = DALH.GetValue<bool>(r, "IstAnbruchZulaessig");

                            // Only a value of exactly 1 sets the flag. HatDokumentText is set only
                            // for true rows, so false rows keep the default text.
                            JWLine.HatDokument = DALH.GetValueLeerstring<int>(r, "HatDokument") == 1;
                            if (JWLine.HatDokument)
                                JWLine.HatDokumentText = "ü";

                            JWLine.RezeptNummer = DALH.GetValueLeerstring<string>(r, "RezeptNummer");
                            JWLine.SGVignetteNummer = DALH.GetValueLeerstring<string>(r, "SGVignetteNummer");

                            // Overwrites the raw unit with the display unit derived from pack
                            // size, orderability, substance type and whether opened packs are
                            // allowed.
                            JWLine.Einheit = LagerstandInfo.GetEinheit(JWLine.Einheit, JWLine.StueckZahlPkg, JWLine.IstBestellbar, JWLine.Typ == (int)SuchtmittelTyp.Substanz, JWLine.IstAnbruchZulaessig);
                            // Shows the dispensed piece count only when it differs in magnitude
                            // from packs times pieces per pack. Example: Menge 0.5 and
                            // StueckZahlPkg 20 give 10, so AbgabeStueck 10 yields "" and 7 yields
                            // "(7 <EinheitTM>)". Math.Abs lets negative correction quantities
                            // compare equal to their positive counterparts.
                            if (JWLine.AbgabeStueck != null && (Math.Abs((decimal)JWLine.AbgabeStueck) != Math.Abs(JWLine.StueckZahlPkg * JWLine.Menge)))
                            {
                                JWLine.TeilMenge = "(" + ((int)JWLine.AbgabeStueck).ToString() + " " + JWLine.EinheitTM + ")";
                            }
                            else JWLine.TeilMenge = "";

                            JWLine.Signator = DALH.GetValueLeerstring<string>(r, "Signator");
                            // Any casing of the superuser account name is shown as "Superuser".
                            // The ?? guard lets a null name compare as an empty string.
                            if ((JWLine.Signator??"").ToLower() == "superuser") JWLine.Signator = "Superuser";

                            JWLine.Erfasser = DALH.GetValueLeerstring<string>(r, "Erfasser");
                            if ((JWLine.Erfasser??"").ToLower() == "superuser") JWLine.Erfasser = "Superuser";

                            JWLine.Korrigiert = DALH.GetValue<int>(r, "Korrigiert");
                            JWLine.KorrigiertVon = DALH.GetValue<int>(r, "KorrigiertVon");

                            JWLine.Bemerkung = DALH.GetValueLeerstring<string>(r, "Bemerkung");

                            JWLine.IstDokuZeile = DALH.GetValue<bool>(r, "IstDokuZeile");

                            JWLine.BemerkungAufgehoben = DALH.GetValueLeerstring<string>(r, "BemerkungAufgehoben");

                            JWLine.Status = DALH.GetValueLeerstring<bool>(r, "Status");

                            ret.Add(JWLine);
                        }
                    }
                }
            }
            
            // Single-BelegNr lookups return the raw rows. This also ends the recursion started
            // from the fallback queries below.
            if (iSpecific != null) return ret;

            // Sorted by BelegNr because FindFirstSorted uses List.BinarySearch with a BelegNr
            // comparer, which needs that order. Year-end and inventory rows are kept out, so
            // references never resolve to them.
            var sortList = ret.Where(n => n.BelegArt != (int)BelegArt.Jahresabschluss &&
                n.BelegArt != (int)BelegArt.Jahresabschluss_EXT &&
                n.BelegArt != (int)BelegArt.Inventur &&
                n.BelegArt != (int)BelegArt.Inventur_EXT)
                .OrderBy(n => n.BelegNr).ToList();


            // Resolves correction links in both directions and copies the document flag from
            // parent documents. Every lookup reads from ret, which is not modified during the
            // loop.
            for (int i = 0; i < ret.Count; i++)
            {
                var curLine = ret[i];
                if (curLine.Korrigiert != 0)
                {
                    curLine.KorrigiertRef = ret[i].KorrigiertRef = FindFirstSorted(ret[i].Korrigiert.Value, sortList);
                    // When the referenced BelegNr is not among the loaded rows, for example
                    // because of a month or partner filter, it is fetched with its own query. That
                    // query matches on BelegNr alone, because the iSpecific branch ignores the
                    // year filter. Each miss costs one extra connection and query.
                    if (curLine.KorrigiertRef == null) curLine.KorrigiertRef = GetJournal(Jahr, -1, -1, -1, curLine.Korrigiert).FirstOrDefault();
                }
                if (ret[i].KorrigiertVon != 0)
                {
                    curLine.KorrigiertVonRef = ret[i].KorrigiertVonRef = FindFirstSorted(ret[i].KorrigiertVon.Value, sortList);
                    if (curLine.KorrigiertVonRef == null) curLine.KorrigiertVonRef = GetJournal(Jahr, -1, -1, -1, curLine.KorrigiertVon).FirstOrDefault();
                }
                // An opened-pack row inherits the document flag of the customer document with the
                // same BelegNummer among the loaded rows. If none is loaded, it keeps its own
                // value.
                if (curLine.BelegArt == (int)BelegArt.Anbruch)
                {
                    var parentLine = ret.FirstOrDefault(n => n.BelegArt == (int)BelegArt.KundenBeleg && n.BelegNummer == curLine.BelegNummer);
                    if (parentLine != null)
                    {
                        curLine.HatDokument = parentLine.HatDokument;
                        if (curLine.HatDokument) curLine.HatDokumentText = "ü";
                    }
                }
                // Same inheritance for correction rows, taken from the matching customer
                // correction document.
                if (curLine.BelegArt == (int)BelegArt.KorrekturAnbruch)
                {
                    var parentLine = ret.FirstOrDefault(n => n.BelegArt == (int)BelegArt.KorrekturKundenBeleg && n.BelegNummer == curLine.BelegNummer);
                    if (parentLine != null)
                    {
                        curLine.HatDokument = parentLine.HatDokument;
                        if (curLine.HatDokument) curLine.HatDokumentText = "ü";
                    }
                }
            }

            // Rows with a JournalNummer get 10 × that number as sort key. Rows with 0 get 10 × (10
            // × max), with max increasing after each one, so they sort after the numbered rows in
            // list order. Example: highest number 250, so row 17 gets 170 and the first two
            // unnumbered rows get 25000 and 25100. With no rows, the 100000 default is never used.
            int max = 100000;
            if (ret.Count > 0) max = ret.Max(n => n.JournalNummer);
            ret.ForEach(n => n.JournalNummerSort = 10 * (n.JournalNummer != 0 ? n.JournalNummer : (10 * max++)));

            return ret;
        }

        /// <summary>
        /// Each Replace pass turns each pair of spaces into one, so runs of up to four spaces
        /// shrink to one. Spaces and commas are then trimmed from both ends, e.g. "Muster,  Anna, "
        /// becomes "Muster, Anna". The search field is copied before the SVNr fallback, so it never
        /// contains the bracketed "(SVNr)" text.
        /// </summary>
        public static void PostProcessGPName(VWJournalMinimal jo)
        {
            jo.GPName = jo.GPName.Replace("  ", " ").Replace("  ", " ").Trim(new char[] { ' ', ',' });
            jo.GPNameSearchField = jo.GPName;

            if (jo.GPName == "" && String.IsNullOrEmpty(jo.SVNr) == false)
                jo.GPName = "(" + jo.SVNr + ")";
        }

        /// <summary>
        /// Compares only BelegNr; the other fields of the probe object built in FindFirstSorted are
        /// irrelevant.
        /// </summary>
        class CompareJournalNr : IComparer<VWJournal>
        {
            int IComparer<VWJournal>.Compare(VWJournal x, VWJournal y)
            {
                return x.BelegNr.CompareTo(y.BelegNr);
            }
        }
        /// <summary>
        /// Returns null when no element has the given BelegNr. The list must be sorted ascending by
        /// BelegNr, or the result is undefined. With duplicate BelegNr values, List.BinarySearch
        /// may return any one of the matches, not necessarily the first.
        /// </summary>
        public static VWJournal FindFirstSorted(int searchBelegNr, List<VWJournal> predicateSortedList)
        {
            int i = predicateSortedList.BinarySearch(new VWJournal { BelegNr = searchBelegNr }, new CompareJournalNr());
            if (i < 0)
            {
                return null;
            }
            else
            {
                return predicateSortedList[i];
            }
        }

        /// <summary>
        /// Turns the numeric status code into German display text. 0 and -1 give an empty string,
        /// and any unlisted code, e.g. 6 or 8, gives "Unbekannt".
        /// </summary>
        public static string GetHCStatus(int HCStatus)
        {
            switch (HCStatus)
            {
                case 1:
                    return "Sendebereit";
                case 4:
                    return "Bestätigung abweichend";
                case 3:
                    return "Bestätigung OK";
                case 2:
                    return "Fehler b. Sendung";
                case 5:
                    return "Hochladen...";
                case 7:
                    return "Manuell gemeldet";
                case 9:
                    return "nachtr. korrigiert";
                case 10:
                    return "Verarbeitungsf. (HC)";
                case 0:
                case -1:
                    return "";
                default:
                    return "Unbekannt";
            }
        }

        /// <summary>
        /// Uses the same query builder as GetJournal but maps fewer columns, and does no correction
        /// linking or sort-key assignment.
        /// </summary>
        public static List<VWJournalMinimal> GetJournalMinimal(int Jahr, int KundeNr = -1, int LieferantNr = -1, int iMonat = 0)
        {
            List<VWJournalMinimal> ret = new List<VWJournalMinimal>();

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                String command = null;

                command = GetQueryTextJournalView(Jahr, KundeNr, LieferantNr, iMonat, command);
                command.Replace("vwJournal","vwJournalMinimal");

                using (SqlCommand comm1 = new SqlCommand(command, conn))
                {
                    if (Jahr != -1)
                        comm1.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = Jahr;

                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            VWJournalMinimal JWLine = new VWJournalMinimal();

                            JWLine.JournalNummer = DALH.GetValue<int>(r, "JournalNummer");
                            JWLine.Datum = DALH.GetValue<DateTime>(r, "Datum");

                            JWLine.GPName = DALH.GetValueLeerstring<string>(r, "GPName");
                            ViewAccess.PostProcessGPName(JWLine);
                            JWLine.KundenNummer = DALH.GetValueLeerstring<string>(r, "KundenNummer");

                            JWLine.GesamtBezeichnung = DALH.GetValueLeerstring<string>(r, "GesamtBezeichnung", "(Dokumentationsbuchung)");
                            JWLine.Bezeichnung = DALH.GetValueLeerstring<string>(r, "Bezeichnung", "(Dokumentationsbuchung)");

                            JWLine.Staerke = DALH.GetValueLeerstring<string>(r, "Staerke");
                            JWLine.SVNr = DALH.GetValueLeerstring<string>(r, "SVNr");
                            JWLine.Menge = DALH.GetValue<decimal>(r, "Menge");
                            JWLine.Einheit = DALH.GetValueLeerstring<string>(r, "Einheit");

                            JWLine.BelegArt = DALH.GetValue<int>(r, "BelegArt");
                            JWLine.BelegNummer = DALH.GetValue<int>(r, "BelegNummer");

                            JWLine.StaerkeStueckNr = DALH.GetValue<int>(r, "StaerkeStueckNr");
                            JWLine.StaerkeNr = DALH.GetValue<int>(r, "StaerkeNr");

                            JWLine.SuchtmittelNr = DALH.GetValue<int>(r, "SuchtmittelNr");

                            JWLine.StueckZahlPkg = DALH.GetValue<int>(r, "StueckZahlPkg");
                            JWLine.Typ = DALH.GetValue<byte>(r, "Typ");

                            ret.Add(JWLine);
                        }
                    }
                }
            }
            return ret;
        }

        private static string GetQueryTextJournalView(int Jahr, int KundeNr, int LieferantNr, int Monat, String command, int? iSpecific = null)
        {
            string monatFilter = "";
            string jahrFilter = "";
            string jahrFilterAnd = "";

            // Two forms of the filter are prepared because some branches put it straight after
            // WHERE and others append it to an existing condition.
            if (Jahr < -1)
            {
                jahrFilter = " Jahr >= @Jahr ";
                jahrFilterAnd = " AND Jahr >= @Jahr ";
            }
            else if (Jahr != -1)
            {
                jahrFilter = " Jahr = @Jahr ";
                jahrFilterAnd = " AND Jahr = @Jahr ";
            }

            // A single-document lookup returns early, ignoring year, month and partner filters and
            // the ORDER BY. It still excludes inventory and year-end rows.
            if (iSpecific != null)
            {
                command = "SELECT * FROM vwJournal WHERE BelegNr = " + iSpecific.ToString() + " " + JA_INV_EXCLUDE;
                return command;
            }

            if (Monat > 0)
                monatFilter = " AND MONTH(Datum) = " + Monat.ToString() + " ";

            // KundeNr is checked before LieferantNr, so when both are set, the supplier filter is
            // ignored. The unfiltered branch drops only year-end rows and keeps inventory rows.
            if (KundeNr == -1 && LieferantNr == -1)
            {
                command = "SELECT * FROM vwJournal WHERE " + JA_EXCLUDE + jahrFilterAnd + monatFilter;
            }
            else if (KundeNr != -1)
            {
                // -2 selects every customer document kind, including opened-pack rows and their
                // corrections, without restricting by customer.
                if (KundeNr == -2)
                    command = "SELECT * FROM vwJournal WHERE " + jahrFilter + monatFilter + JA_INV_EXCLUDE + " AND (" + KUNDENBELEG + " OR " + KUNDENBELEG_KORR + " OR " + ANBRUCH + " OR " + KORR_ANBRUCH + ")";
                else
                    command = "SELECT * FROM vwJournal WHERE " + jahrFilter + monatFilter + JA_INV_EXCLUDE + " AND KundeNr = " + KundeNr.ToString() + " AND (" + KUNDENBELEG + " OR " + KUNDENBELEG_KORR + " OR " + ANBRUCH + " OR " + KORR_ANBRUCH + ")";
            }
            else if (LieferantNr != -1)
            {
                // -2 likewise selects all supplier documents and their corrections for any
                // supplier.
                if (LieferantNr == -2)
                    command = "SELECT * FROM vwJournal WHERE " + jahrFilter + monatFilter + JA_INV_EXCLUDE + " AND (" + LIEFERANTENBELEG + " OR " + LIEFERANTENBELEG_KORR + ")";
                else
                    command = "SELECT * FROM vwJournal WHERE " + jahrFilter + monatFilter + JA_INV_EXCLUDE + " AND LieferantNr = " + LieferantNr.ToString() + " AND (" + LIEFERANTENBELEG + " OR " + LIEFERANTENBELEG_KORR + ")";
            }

            // Newest journal numbers come first; this ordering applies to every
            // non-single-document query.
            command += " ORDER BY JournalNummer DESC";
            return command;
        }

        /// <summary>
        /// Joins the journal value and the version number with no separator, e.g. "2023__" + value
        /// + version.
        /// </summary>
        public static string GetJournalSMStammCS(int jahr)
        {
            return GetJournalCS(jahr) + GetSMVersion();
        }

        /// <summary>
        /// The year and "__" prefix are always returned. A NULL or missing result still yields e.g.
        /// "2023__", so the year stays distinguishable.
        /// </summary>
        public static string GetJournalCS(int jahr)
        {
            string ret = "";
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                using (SqlCommand comm1 = new SqlCommand("exec spGetJournalCS @Jahr", conn))
                {
                    comm1.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = jahr;

                    Stopwatch dt = new Stopwatch();
                    dt.Start();
                    var res = comm1.ExecuteScalar();
                    dt.Stop();

                    if (res != DBNull.Value && res != null)
                    {
                        ret = res.ToString();
                    }
                }
            }
            return jahr.ToString() + "__" + ret;
        }

        /// <summary>
        /// The stored procedure gets no year; jahr only shapes the "jahr__" prefix of the returned
        /// string.
        /// </summary>
        public static string GetAbschlussCS(int jahr)
        {
            string ret = "";
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                using (SqlCommand comm1 = new SqlCommand("exec spGetAbschlussCS", conn))
                {
                    Stopwatch dt = new Stopwatch();
                    dt.Start();
                    var res = comm1.ExecuteScalar();
                    dt.Stop();

                    if (res != DBNull.Value && res != null)
                    {
                        ret = res.ToString();
                    }
                }
            }
            return jahr.ToString() + "__" + ret;
        }

        /// <summary>
        /// Unlike the two methods above, no prefix is added; NULL or no result gives "".
        /// </summary>
        public static string GetProtokollCS()
        {
            string ret = "";
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                using (SqlCommand comm1 = new SqlCommand("exec spGetProtokollCS", conn))
                {
                    var res = comm1.ExecuteScalar();

                    if (res != DBNull.Value && res != null)
                    {
                        ret = res.ToString();
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// All four arguments go to spGetLagerstand unchanged; the defaults -1 and -2 are passed
        /// through as values, not omitted. The descriptive columns are read only when
        /// bWithFullDetails is true, so otherwise those properties keep their defaults.
        /// </summary>
        public static List<VWLagerstand> GetLagerstand(DateTime stichtag, int StaerkeStueckNr = -1, int BelegNummerExclude = -2, bool bWithFullDetails = false)
        {
            List<VWLagerstand> ret = new List<VWLagerstand>();
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();

                // A batch that begins with a procedure name runs that procedure without EXEC.
                using (SqlCommand comm1 = new SqlCommand("spGetLagerstand @Stichtag, @StaerkeStueckNr, @BelegNummerExclude, @WithFullDetails", conn))
                {
                    comm1.Parameters.Add("@Stichtag", System.Data.SqlDbType.DateTime).Value = stichtag;
                    comm1.Parameters.Add("@StaerkeStueckNr", System.Data.SqlDbType.Int).Value = StaerkeStueckNr;
                    comm1.Parameters.Add("@BelegNummerExclude", System.Data.SqlDbType.Int).Value = BelegNummerExclude;
                    comm1.Parameters.Add("@WithFullDetails", System.Data.SqlDbType.Bit).Value = bWithFullDetails;


                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            VWLagerstand VWLine = new VWLagerstand();
                            VWLine.StaerkeStueckNr = DALH.GetValue<int>(r, "StaerkeStueckNr");

                            VWLine.Anzahl = DALH.GetValue<decimal>(r, "Anzahl");

                            VWLine.LastOrder = DALH.GetValue<DateTime>(r, "LastOrder");

                            if (bWithFullDetails)
                            {
                                VWLine.GesamtBezeichnung = DALH.GetValueLeerstring<string>(r, "GesamtBezeichnung");
                                VWLine.Bezeichnung = DALH.GetValueLeerstring<string>(r, "Bezeichnung");

                                VWLine.SuchtmittelNr = DALH.GetValue<int>(r, "SuchtmittelNr");

                                VWLine.Staerke = DALH.GetValueLeerstring<string>(r, "Staerke");
                                VWLine.StaerkeDisplay = DALH.GetValueLeerstring<string>(r, "StaerkeDisplay");

                                // The view's StueckZahl column fills StueckZahlPkg.
                                VWLine.StueckZahlPkg = DALH.GetValue<int>(r, "StueckZahl");
                                VWLine.Typ = DALH.GetValue<byte>(r, "Typ");
                            }
                            ret.Add(VWLine);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads MX as a 64-bit value from the first row, converted to text. An empty view gives
        /// "".
        /// </summary>
        public static string GetSMVersion()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT MX From vwSuchtmittelVersion", conn))
                {
                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            long MX = DALH.GetValue<long>(r, "MX");
                            return MX.ToString();
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Holds one row of vwSuchtmittelMitVersion: the raw LastChanged bytes and a 64-bit number
        /// derived from them.
        /// </summary>
        public class DVIdChangeset
        {
            public int Id { get; set; }
            public int RefId { get; set; }
            public int Typ { get; set; }
            public byte[] Changeset { get; set; }
            public long LChangeset { get; set; }
        }

        public static List<DVIdChangeset> GetSMWithVersion()
        {
            List<DVIdChangeset> ret = new List<DVIdChangeset>();
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT * FROM vwSuchtmittelMitVersion", conn))
                {
                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            DVIdChangeset id = new DVIdChangeset();
                            id.Id = DALH.GetValue<int>(r, "Id");
                            id.RefId = DALH.GetValue<int>(r, "RefNr");
                            id.Changeset = DALH.GetValue<byte[]>(r, "LastChanged");
                            id.Typ = DALH.GetValue<int>(r, "Typ");
                            // BitConverter reads the first eight bytes in the machine's byte
                            // order, little-endian on x86 and x64, so the number may not sort like
                            // the bytes do. A null array throws ArgumentNullException, and one
                            // shorter than eight bytes throws ArgumentException.
                            id.LChangeset = BitConverter.ToInt64(id.Changeset, 0);
                            ret.Add(id);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns "Changeset__Zeilen" from the first row of the table. READPAST skips locked rows
        /// instead of waiting. Any exception, or no row at all, gives "NULL". If either column is
        /// NULL, the SQL concatenation is NULL, and DBNull's ToString gives "" rather than "NULL".
        /// </summary>
        public static string GetDocumentQueueCS()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (SqlCommand comm1 = new SqlCommand("SELECT cast(Changeset as varchar(50)) + '__' + cast(Zeilen as varchar(50)) FROM TemporaryScanChangeset WITH(READPAST)", conn))
                    {
                        object o = comm1.ExecuteScalar();
                        if (o == null) return "NULL";
                        return o.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return "NULL";
            }
        }

        /// <summary>
        /// Loads unclaimed scans, those with ClientAliveSystemId IS NULL, for one queue in
        /// SortOrderId order, skipping locked rows. Any exception returns null instead of throwing,
        /// so null means failure while an empty list means an empty queue. A row with NULL
        /// ImageBytes fails the cast and makes the whole call return null.
        /// </summary>
        public static List<DTemporaryScan> GetDocumentQueue(int iQueue)
        {
            try
            {
                List<DTemporaryScan> ret = new List<DTemporaryScan>();
                using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (SqlCommand comm1 = new SqlCommand("SELECT * FROM TemporaryScan with(READPAST) WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL ORDER BY SortOrderId, TemporaryScanId", conn))
                    {
                        comm1.Parameters.Add("@QueueId", System.Data.SqlDbType.Int).Value = iQueue;

                        using (SqlDataReader r = comm1.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                DTemporaryScan doc = new DTemporaryScan();
                                doc.TemporaryScanId = DALH.GetValue<int>(r, "TemporaryScanId");
                                doc.SortOrderId = DALH.GetValue<int>(r, "SortOrderId");
                                doc.Typ = DALH.GetValue<string>(r, "Typ");

                                doc.SVNummer = DALH.GetValue<string>(r, "SVNr");
                                doc.RezeptNummer = DALH.GetValue<string>(r, "RezeptNr");
                                doc.VignetteNummer = DALH.GetValue<string>(r, "SGVignetteNr");
                                doc.NAR = DALH.GetValue<string>(r, "NAR");
                                doc.HERNAR = DALH.GetValue<string>(r, "HERNAR");
                                doc.Rotation = DALH.GetValue<int>(r, "Rotation");

                                doc.Data = (byte[])r["ImageBytes"];
                                // Missing low- or high-resolution images fall back to the main
                                // image bytes, so all three properties are filled whenever
                                // ImageBytes is.
                                doc.DataLowRes = r["ImageBytesLowRes"] == DBNull.Value ? doc.Data : (byte[])r["ImageBytesLowRes"];
                                doc.DataHighRes = r["ImageBytesHighRes"] == DBNull.Value ? doc.Data : (byte[])r["ImageBytesHighRes"];
                                doc.MetadataText = DALH.GetValue<string>(r, "MetadataText");

                                ret.Add(doc);
                            }
                        }
                    }
                }
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same filter, order and error handling as GetDocumentQueue, but only the two ordering
        /// keys are read, which avoids loading the image columns.
        /// </summary>
        public static List<DTemporaryScan> GetDocumentQueueOrderOnly(int iQueue)
        {
            try
            {
                List<DTemporaryScan> ret = new List<DTemporaryScan>();
                using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (SqlCommand comm1 = new SqlCommand("SELECT SortOrderId, TemporaryScanId FROM TemporaryScan WITH(READPAST) WHERE QueueId = @QueueId AND ClientAliveSystemId IS NULL ORDER BY SortOrderId, TemporaryScanId", conn))
                    {
                        comm1.Parameters.Add("@QueueId", System.Data.SqlDbType.Int).Value = iQueue;

                        using (SqlDataReader r = comm1.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                DTemporaryScan doc = new DTemporaryScan();
                                doc.TemporaryScanId = DALH.GetValue<int>(r, "TemporaryScanId");
                                doc.SortOrderId = DALH.GetValue<int>(r, "SortOrderId");
                                ret.Add(doc);
                            }
                        }
                    }
                }
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void RemoveTemporaryDocument(int Id)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // DEADLOCK_PRIORITY 5 is above the normal level of 0, so in a deadlock with
                // normal-priority sessions SQL Server picks the other session as victim. Unlike
                // the queue reads, exceptions propagate to the caller.
                using (SqlCommand comm1 = new SqlCommand("SET DEADLOCK_PRIORITY 5; DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId", conn))
                {
                    comm1.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = Id;
                    comm1.ExecuteNonQuery();
                }
            }
        }

        public static void UpdateRotation(int Id, int Rotation)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // Same deadlock priority as the delete. A missing id updates nothing and raises no
                // error.
                using (SqlCommand comm1 = new SqlCommand("SET DEADLOCK_PRIORITY 5; UPDATE TemporaryScan SET Rotation = @Rotation WHERE TemporaryScanId = @TemporaryScanId", conn))
                {
                    comm1.Parameters.Add("@Rotation", System.Data.SqlDbType.Int).Value = Rotation;
                    comm1.Parameters.Add("@TemporaryScanId", System.Data.SqlDbType.Int).Value = Id;
                    comm1.ExecuteNonQuery();
                }
            }
        }

        public static void RemoveAllTemporaryDocument(int iQueue)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // The whole queue is removed by the stored procedure. The procedure name alone
                // starts the batch.
                using (SqlCommand comm1 = new SqlCommand("spDeleteTemporaryDocumentQueue @QueueId", conn))
                {
                    comm1.Parameters.Add("@QueueId", System.Data.SqlDbType.Int).Value = iQueue;
                    comm1.ExecuteNonQuery();
                }
            }
        }

        public static int GetBuchungsCount()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // Counts positions without AltbestandKey and with a non-zero JournalNummer.
                // COUNT(*) returns an int, which is parsed back from its text.
                using (SqlCommand comm1 = new SqlCommand("SELECT Count(*) FROM Position WHERE AltbestandKey IS NULL AND JournalNummer <> 0", conn))
                {
                    return int.Parse(comm1.ExecuteScalar().ToString());
                }
            }
        }

        public static int GetBuchungsCountForYear(int Jahr)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // Counts one year's positions through their Beleg rows, leaving out those whose
                // Beleg has IstEBBeleg = 1.
                using (SqlCommand comm1 = new SqlCommand("SELECT Count(*) FROM Position INNER JOIN Beleg ON Beleg.BelegNr = Position.BelegNr WHERE Beleg.Jahr = @Jahr AND IstEBBeleg = 0", conn))
                {
                    comm1.Parameters.Add("@Jahr", System.Data.SqlDbType.Int).Value = Jahr;
                    return int.Parse(comm1.ExecuteScalar().ToString());
                }
            }
        }

        public static int GetBuchungsCountAll()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // Counts every Position row without any filter.
                using (SqlCommand comm1 = new SqlCommand("SELECT Count(*) FROM Position", conn))
                {
                    return int.Parse(comm1.ExecuteScalar().ToString());
                }
            }
        }

        public static List<DPZNEAN> GetPZNStrichcode()
        {
            List<DPZNEAN> ret = new List<DPZNEAN>();
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT * FROM PZNBarcode", conn))
                {
                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            DPZNEAN drow = new DPZNEAN();

                            // The PZN is normalised with DALH.PadPZN. The EAN is kept as stored,
                            // and a NULL EAN becomes "" through DBNull's ToString.
                            drow.PZN = DALH.PadPZN(r["PZN"].ToString());
                            drow.EAN = r["EAN"].ToString();

                            ret.Add(drow);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Holds one row of vwDistinctPZN, with a hash of the padded PZN for fast in-memory
        /// comparison.
        /// </summary>
        public class DPZNLine
        {
            public string PZN { get; set; }
            public int PZNHash { get; set; }
            public string GesamtBezeichnung { get; set; }
            public bool Flunitrazepam { get; set; }
            public bool IsSubstanz { get; set; }
            public int? StaerkeStueckNr { get; set; }
            public int Term { get; set; }
        }

        public static List<DPZNLine> GetPZNs()
        {
            List<DPZNLine> ret = new List<DPZNLine>();
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT * FROM vwDistinctPZN", conn))
                {
                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            DPZNLine drow = new DPZNLine();
                            drow.PZN = DALH.PadPZN(r["PZN"].ToString());
                            // string.GetHashCode is not guaranteed stable across processes or
                            // runtime versions, so this value must not be stored or compared
                            // between runs.
                            drow.PZNHash = drow.PZN.GetHashCode();
                            drow.GesamtBezeichnung = r["GesamtBezeichnung"].ToString();
                            drow.Flunitrazepam = DALH.GetValue<bool>(r, "Flunitrazepam");
                            drow.IsSubstanz = DALH.GetValue<bool>(r, "IsSubstanz");
                            drow.StaerkeStueckNr = DALH.GetValue<int?>(r, "StaerkeStueckNr");
                            drow.Term = DALH.GetValue<int>(r, "Term");
                            ret.Add(drow);
                        }
                    }
                }
            }
            return ret;
        }

        public static List<int> GetBuchungsjahre()
        {
            List<int> ret = new List<int>();
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // Years come newest first; callers get an empty list when the view has no rows.
                using (SqlCommand comm1 = new SqlCommand("SELECT Jahr FROM vwBuchungsjahresliste ORDER BY Jahr DESC", conn))
                {
                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            ret.Add(DALH.GetValue<int>(r, "Jahr"));
                        }
                    }
                }
            }
            return ret;
        }

        public static string GetDBVersion()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT Versionsnummer FROM DBVersion", conn))
                {
                    // Reads the first row only. No row gives null and the fallback text; a NULL
                    // column value throws InvalidCastException on the string cast.
                    string version = (string)comm1.ExecuteScalar();
                    if (version == null) return "unbekannte Version";
                    return version;
                }
            }
        }

        public static bool GetParameterExists()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT COUNT(*) FROM Parameter", conn))
                {
                    // COUNT(*) yields an int, so the direct cast holds. The Set and Get methods
                    // below use this as a guard against an empty table.
                    return ((int)comm1.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// Returns a German message instead of a value when the table is empty. Otherwise it gives
        /// "&lt;DRAMEVANMandantId&gt; via &lt;AVSTNS&gt;" from the first row, and "Unbekannt" if
        /// that row is gone by the second query.
        /// </summary>
        public static string GetDRAMEVANMandantId_TNS()
        {
            if (!GetParameterExists()) return "Parameter-Tabelle ist leer!";

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT DRAMEVANMandantId, AVSTNS FROM Parameter", conn))
                {
                    using (SqlDataReader r = comm1.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            return r["DRAMEVANMandantId"].ToString() + " via " + r["AVSTNS"].ToString();
                        }
                    }
                }
            }
            return "Unbekannt";

        }

        public static bool SetDRAMEVANMandantId(int MandantId)
        {
            if (!GetParameterExists()) return false;

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // No WHERE clause, so every Parameter row is updated. The method returns true when
                // at least one row was affected.
                using (SqlCommand comm1 = new SqlCommand("UPDATE Parameter SET DRAMEVANMandantId = @DRAMEVANMandantId", conn))
                {
                    comm1.Parameters.Add("@DRAMEVANMandantId", System.Data.SqlDbType.Int).Value = MandantId;
                    return comm1.ExecuteNonQuery() > 0;
                }
            }
        }
        public static bool SetAVSTNS(string TNS)
        {
            if (!GetParameterExists()) return false;

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("UPDATE Parameter SET AVSTNS = @AVSTNS", conn))
                {
                    // The parameter size of 50 truncates longer strings to 50 characters before
                    // they reach the server.
                    comm1.Parameters.Add("@AVSTNS", System.Data.SqlDbType.NVarChar, 50).Value = TNS;
                    comm1.ExecuteNonQuery();

                    return comm1.ExecuteNonQuery() > 0;
                }
            }
        }

        public static bool SetWaWiTyp(int WaWiTyp)
        {
            if (!GetParameterExists()) return false;

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                // Like the other setters, this updates every Parameter row and reports success by
                // the affected-row count.
                using (SqlCommand comm1 = new SqlCommand("UPDATE Parameter SET WawiTyp = @WaWiTyp", conn))
                {
                    comm1.Parameters.Add("@WaWiTyp", System.Data.SqlDbType.Int).Value = WaWiTyp;
                    comm1.ExecuteNonQuery();
                    return comm1.ExecuteNonQuery() > 0;
                }
            }
        }

        public static int GetWaWiTyp()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand comm1 = new SqlCommand("SELECT WawiTyp FROM Parameter", conn))
                {
                    object o = comm1.ExecuteScalar();
                    // Returns 0 when there is no row or the value is NULL. The direct cast needs
                    // the column to come back as int.
                    if(o != null && o != DBNull.Value) return (int)o;
                }
            }
            return 0;
        }

    }
}
