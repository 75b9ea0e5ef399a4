/*
 * Wraps one OLE DB connection to the pharmacy system's database and implements the connection
 * contract used by the rest of the program. Init must run before any query: it replaces the
 * unopened connection from the field initializer with an opened one, and DeInit or Dispose closes
 * it. TestAIT2 opens and closes a connection once per process and keeps the outcome in static
 * fields. GetStammdaten and GetPositionData run fixed SQL with positional parameters and turn the
 * rows into AIT2StammData or AIT2LineData objects. The static customer helpers copy line fields
 * into a Kunde, and InsertGsVig replaces the vignette blacklist and its timestamp within one
 * transaction.
 */
using DAL.WaWi;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace DAL
{
    /// <summary>
    /// Each instance owns its own connection, while the test result and the two lock objects are
    /// static and shared by all instances.
    /// </summary>
    public class AIT2Connection : IAnyConnection, IDisposable
    {
        /// <summary>
        /// Prüft, ob das Programm mit der AIT2-Datenbank verbunden werden kann.
        /// Verwendet die statischen Felder Tested bzw. TestResult, damit das Ergebnis "gecachet" werden kann.
        /// Setzt Tested-Flag
        /// </summary>
        /// <returns>True wenn Verbindung getestet werden konnte sonst false</returns>
        public static bool TestAIT2()
        {
            // A cached answer is only used once Tested is set, which happens on success or on an
            // InvalidOperationException; any other failure leaves Tested false, so the next call
            // tests again.
            if (Tested)
                return TestResult;
            // The test uses a throwaway instance, so it never touches a connection held by another
            // instance.
            AIT2Connection conn = new AIT2Connection();
            try
            {
                // Opening the connection is the whole test; no query runs, so a reachable server
                // with missing table rights still counts as success.
                conn.Init();
                conn.DeInit();
                Tested = true;
                TestResult = true;
                return true;
            }
            catch (Exception e)
            {
                Logging.WriteMessage("AIT2Connection.TestAIT2", "Fehler beim Testen der AIT2-Verbindung.\r\n" + e.ToString());
                // Errors from closing the half-opened connection are swallowed so that the method
                // can still record the result and return false.
                try
                { conn.Dispose(); }
                catch { }

                // Only this exception type caches the failure; for example, a network error inside
                // Open leaves the test repeatable on the next call.
                if (e is InvalidOperationException)
                {
                    TestResult = false;
                    Tested = true;
                }

                return false;
            }
        }

        public static object AIT2_lck = new object();
        /// <summary>
        /// Serialises the WaWi query of the customer Beleg with the booking and customer creation
        /// that follow it.
        /// </summary>
        public static object JALVORA_lck = new object();
        /// <summary>
        /// These static flags are read and written without a lock, so concurrent first calls may
        /// each run their own test.
        /// </summary>
        private static Boolean Tested = false;
        private static Boolean TestResult = false;
        /// <summary>
        /// Delegate der für Änderung des Status-Labels (BACKGROUND-THREAD --> invoke auf das Textfeld machen) zuständig ist.
        /// </summary>
        /// <param name="sOut">Der zu schreibende Text.</param>
        public delegate void dlgUpdateStatus(string sOut);

        /// <summary>
        /// Starts as an unopened connection rather than null; queries issued before Init therefore
        /// fail when they are executed, not when the command is built.
        /// </summary>
        private OleDbConnection _conn = new OleDbConnection();

        /// <summary>
        /// Delegate für die Ausgabe der Logging-Informationen.
        /// </summary>
        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public AIT2Connection()
        {
        }

        /// <summary>
        /// Verbindungsaufbau.
        /// </summary>
        public void Init()
        {
            const string password = "password";
            const string userid = "DBS1";
            const string userpassword = "<DB_PASSWORD>";
            const string username = "user";

            // The connection keywords are assembled from the constants, so the string carries
            // "user ID=" followed by the user and "password=" followed by the password. A second
            // call to Init replaces the field without closing the earlier connection.
            _conn = new OleDbConnection("Provider=IBMDADB2;Data Source=PROKAS2;" + username + " ID=" + userid + ";" + password + "=" + userpassword + ";DB2CODEPAGE=437");
            // Open throws if the data source cannot be reached, and TestAIT2 relies on that
            // exception.
            _conn.Open();
        }

        /// <summary>
        /// Verbindungsabbau.
        /// </summary>
        public void DeInit()
        {
            // The null check makes DeInit and Dispose idempotent: a second call finds the field
            // null and does nothing until Init assigns a new connection.
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }

        /// <summary>
        /// Gibt die Verbindung frei.
        /// </summary>
        public void Dispose()
        {
            DeInit();
        }

        /// <summary>
        /// Setzt den Delegate, welcher für die Ausgabe der Logging-Informationen zuständig ist.
        /// </summary>
        /// <param name="dlg">Delegate, der die Zeichenfolge in den Log schreibt</param>
        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            this.SchreibeLog = dlg;
        }

        /// <summary>
        /// Liest die Apothekendaten aus der AIT2.
        /// </summary>
        /// <returns>Apothekendaten (nur IDF, User, und Password).</returns>
        public AnyStammData GetStammdaten()
        {
            // If no rows match, the object is returned with IDF, User and Password left at their
            // defaults.
            AIT2StammData data = new AIT2StammData();

            // Returns the rows for field numbers 127 and 128 of each partner whose name matches
            // the pattern and whose field 127, upper-cased, ends with the given suffix. Ordering
            // by partner and field number keeps the two rows of one partner next to each other.
            string query = @"
                          SELECT F.GP_Nr, GP_Feld_Nr, GP_Feld_Wert, GP_Spez.KUNDEN_NR IDF
                                FROM PROKAS.B_GP_Feld F
                                INNER JOIN PROKAS.E_GP G ON F.GP_NR = G.GP_Nr
                                INNER JOIN PROKAS.E_GP_Lft_Spez GP_Spez ON G.GP_Nr = GP_Spez.GP_Nr
                                WHERE GP_Feld_Nr IN (127, 128)
		                          AND EXISTS (SELECT * 
                                                 FROM PROKAS.B_GP_Feld F2
                                                WHERE F2.GP_Feld_Nr = 127 
                                                  AND UPPER(F2.GP_Feld_Wert) LIKE '%APPUSER'
                                                  AND F2.GP_Nr = F.GP_Nr) 
                                  AND UPPER(G.GP_Name) LIKE 'HERBA%'
                                ORDER BY GP_Nr, GP_Feld_Nr
                      ";

            List<Tuple<string, string, string>> lstData = new List<Tuple<string, string, string>>();
            using (OleDbCommand cmd = GetOleDbCommand(query))
            {
                cmd.CommandType = CommandType.Text;

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Every row is kept as a (partner number, field number, value) triple of
                        // strings, so the pairing below can be done after the reader has closed.
                        lstData.Add(new Tuple<string, string, string>(dr["GP_Nr"].ToString(), dr["GP_Feld_Nr"].ToString(), dr["GP_Feld_Wert"].ToString()));
                        string strIdf = dr["IDF"].ToString();

                        // The IDF is taken from the first row that yields a non-empty digit
                        // prefix. For a row whose IDF starts with a letter, the result is "", the
                        // check still passes on the next row, and that row is tried instead.
                        if (string.IsNullOrWhiteSpace(data.IDF))
                        {
                            strIdf.Trim();
                            data.IDF = "";
                            // Keeps only the leading digits and stops at the first other
                            // character; for example, "12345 AB" becomes "12345". char.IsNumber
                            // also accepts non-ASCII numeric characters.
                            foreach (char c in strIdf.ToCharArray())
                            {
                                if (!char.IsNumber(c))
                                    break;

                                data.IDF += c.ToString();
                            }
                        }
                    }
                }
            }

            // Picks, in reader order, the first partner number that has both a 127 row and a 128
            // row. For example, with rows (10,127), (11,127) and (11,128), partner 10 is skipped
            // and 11 is chosen.
            string sGPNr = lstData.Select(n => n.Item1).FirstOrDefault(n => lstData.Any(m => m.Item1 == n && m.Item2 == "127") && lstData.Any(m => m.Item1 == n && m.Item2 == "128"));
            if (sGPNr != null)
            {
                // Neither FirstOrDefault can return null here, because sGPNr was chosen only when
                // both the 127 row and the 128 row exist.
                data.User = lstData.FirstOrDefault(n => n.Item1 == sGPNr && n.Item2 == "127").Item3;
                data.Password = lstData.FirstOrDefault(n => n.Item1 == sGPNr && n.Item2 == "128").Item3;
            }

            return data;
        }

        /// <summary>
        /// Liest die Positionsdaten aus mit einer Kontrollliste (ohne Rezeptnummer) oder mit einem Scan (mit Rezeptnummer).
        /// </summary>
        /// <param name="data">Input-Datenstruktur mit den notwendigen Informationen.</param>
        public void GetPositionData(AnyParamData data)
        {
            // Without a delegate no progress is reported, and bForceLog keeps its default of
            // false.
            this.GetPositionData(data, null);
        }

        /// <summary>
        /// Liest die Positionsdaten aus mit einer Kontrollliste (ohne Rezeptnummer) oder mit einem Scan (mit Rezeptnummer).
        /// </summary>
        /// <param name="data">Input-Datenstruktur mit den notwendigen Informationen.</param>
        /// <param name="dlgUpdStatus">Delegate, der den Status weiter zum Backgroundworker weitergibt (für GUI).</param>
        public void GetPositionData(AnyParamData data, dlgUpdateStatus dlgUpdStatus, bool bForceLog = false)
        {
            // The control-list query returns every position created on or after the one date
            // parameter. The first branch gives one row per ordinary position with its factor as
            // Menge. The branch labelled magistral expands each such position into its E and F
            // ingredient rows, using ingredient Menge times Faktor, or times 1 when Faktor is
            // null. For a standing order, AnzahlVerordnungen sums x*y over the AUX values "x-y";
            // for example, "5-3" and "1-1" give 15+1=16. Otherwise it is 1, and it is NULL in the
            // first branch.
            const string queryKK = @"
                  SELECT V.Rez_Nr RezeptNr, VP.Rez_Pos_Nr RezeptPosNr, '2' || V.Ext_Rez_Nr Rezeptnummer, CAST(NULL AS VARCHAR(13)) Vignettennummer, V.Entst_Datum Datum, V.Entst_Zeit Zeit,
                          V.ABR_Stapel_Status,
                          VP.PZ_Nr PZN, VP.Faktor Menge, RP.Typ AS RPTyp, 1 AS VorgTyp,
                          GP.GP_Nr KundeNr, GP.GP_Name Nachname, GP.GP_VName Vorname, GP.GP_Tit AS Titel, GP.GP_PLZ PLZ, GP.GP_Ort Ort, GP.GP_Str Strasse,
                          (SELECT MIN(Vers_Nr) FROM PROKAS.E_GP_Kd_Spez WHERE GP_Nr = GP.GP_Nr) SVNr,
                         GPExp.GP_Tit as GPExpTitel, GPExp.GP_Name GPExpNachname,
                          VP.Rez_Nr TaxVorgangNummer, VP.Rez_Pos_Nr TaxVorgangPosNummer, CAST(NULL AS INTEGER) MagPosNummer, CAST(NULL AS INTEGER) AnzahlVerordnungen
                  FROM PROKAS.E_Tax_Vorg_Pos VP 
                      INNER JOIN PROKAS.E_Tax_Vorg V ON V.Rez_Nr = VP.Rez_Nr
                      LEFT JOIN PROKAS.E_GP GPExp ON V.Bed_Nr = GPExp.GP_Nr AND GPExp.GP_Nr <> 1
                      LEFT JOIN PROKAS.E_GP GP ON V.GP_Kd_Nr = GP.GP_Nr AND GP.GP_Nr <> 1 --AND UPPER(GP.GP_Name) <> '<ANONYMUS>'
                      LEFT JOIN PROKAS.E_AT_RezVorgang RV ON VP.AM_Bezug_GP_Nr = RV.Vorg_Nr
                      LEFT JOIN PROKAS.E_AT_RezVorg_Pos RP ON RV.Vorg_Nr = RP.Vorg_Nr AND RP.Typ = 'E'
                  WHERE V.Entst_Datum >= ?
                    AND VP.PZ_NR <> 9999927
                  UNION ALL
                      -- Magistrale Positionen
                      SELECT V.Rez_Nr RezeptNr, VP.Rez_Pos_Nr RezeptPosNr, '2' || V.Ext_Rez_Nr Rezeptnummer, CAST(NULL AS VARCHAR(13)) Vignettennummer, V.Entst_Datum Datum, V.Entst_Zeit Zeit, 
                              V.ABR_Stapel_Status,
                               RP.PZ_Nr PZN, (RP.Menge * NVL(VP.Faktor, 1)) Menge, RP.Typ AS RPTyp, 2 AS VorgTyp,
                              GP.GP_Nr KundeNr, GP.GP_Name Nachname, GP.GP_VName Vorname, GP.GP_Tit AS Titel, GP.GP_PLZ PLZ, GP.GP_Ort Ort, GP.GP_Str Strasse,
                              (SELECT MIN(Vers_Nr) FROM PROKAS.E_GP_Kd_Spez WHERE GP_Nr = GP.GP_Nr) SVNr,
                             GPExp.GP_Tit as GPExpTitel, GPExp.GP_Name GPExpNachname,
                              VP.Rez_Nr TaxVorgangNummer, VP.Rez_Pos_Nr TaxVorgangPosNummer, RP.Vorg_Pos_Nr MagPosNummer,
                              CASE WHEN EXISTS (SELECT * FROM PROKAS.E_AT_RezVorg_Pos Dauer WHERE Dauer.PZ_Nr = 777770002 AND Typ = 'S' AND AUX = '1' AND Dauer.Vorg_Nr = RP.Vorg_Nr) -- Ist Dauerverordnung
                                  -- alle Datensätze mit PZN 777770003 und AUX in der Form von 1-1, 5-3, x-y umrechnen
                                  THEN (SELECT SUM(INTEGER(SUBSTR(AUX, 1, POSSTR(AUX, '-') - 1)) * INTEGER(SUBSTR(AUX, POSSTR(AUX, '-') + 1))) FROM PROKAS.E_AT_RezVorg_Pos Dauer WHERE Dauer.PZ_Nr = 777770003 AND Typ = 'S' AND Dauer.Vorg_Nr = RP.Vorg_Nr)
                                  ELSE 1 --> keine Dauerverordnung --> 1 Verordnung
                              END AnzahlVerordnungen
                      FROM PROKAS.E_Tax_Vorg_Pos VP 
                          INNER JOIN PROKAS.E_Tax_Vorg V ON V.Rez_Nr = VP.Rez_Nr
                          LEFT JOIN PROKAS.E_GP GPExp ON V.Bed_Nr = GPExp.GP_Nr AND GPExp.GP_Nr <> 1
                          LEFT JOIN PROKAS.E_GP GP ON V.GP_Kd_Nr = GP.GP_Nr AND GP.GP_Nr <> 1 --AND UPPER(GP.GP_Name) <> '<ANONYMUS>'
                          LEFT JOIN PROKAS.E_AT_RezVorgang RV ON VP.AM_Bezug_GP_Nr = RV.Vorg_Nr
                          LEFT JOIN PROKAS.E_AT_RezVorg_Pos RP ON RV.Vorg_Nr = RP.Vorg_Nr AND (RP.Typ = 'E' OR RP.Typ = 'F')
                      WHERE V.Entst_Datum >= ?
                        AND VP.PZ_NR = 9999927
                    ORDER BY Datum ASC, Zeit ASC, Rezeptnummer ASC, TaxVorgangNummer ASC, TaxVorgangPosNummer ASC, MagPosNummer ASC
                 ";

            // Built the same way, but each branch filters on a date window and the external recipe
            // number, which makes six positional parameters. The sort is newest first, so the
            // first row belongs to the most recent process. This query has no ABR_Stapel_Status
            // column.
            const string queryNormal = @"
                  SELECT V.Rez_Nr RezeptNr, VP.Rez_Pos_Nr RezeptPosNr, '2' || V.Ext_Rez_Nr Rezeptnummer, CAST(NULL AS VARCHAR(13)) Vignettennummer, V.Entst_Datum Datum, V.Entst_Zeit Zeit, 
                   VP.PZ_Nr PZN, VP.Faktor Menge, RP.Typ AS RPTyp, 1 AS VorgTyp,
                   GP.GP_Nr KundeNr, GP.GP_Name Nachname, GP.GP_VName Vorname, GP.GP_Tit AS Titel, GP.GP_PLZ PLZ, GP.GP_Ort Ort, GP.GP_Str Strasse,
                   (SELECT MIN(Vers_Nr) FROM PROKAS.E_GP_Kd_Spez WHERE GP_Nr = GP.GP_Nr) SVNr,
                     GPExp.GP_Tit as GPExpTitel, GPExp.GP_Name GPExpNachname,
                   VP.Rez_Nr TaxVorgangNummer, VP.Rez_Pos_Nr TaxVorgangPosNummer, CAST(NULL AS INTEGER) MagPosNummer, CAST(NULL AS INTEGER) AnzahlVerordnungen
                        FROM PROKAS.E_Tax_Vorg_Pos VP 
                            INNER JOIN PROKAS.E_Tax_Vorg V ON V.Rez_Nr = VP.Rez_Nr
                            LEFT JOIN PROKAS.E_GP GPExp ON V.Bed_Nr = GPExp.GP_Nr AND GPExp.GP_Nr <> 1
                            LEFT JOIN PROKAS.E_GP GP ON V.GP_Kd_Nr = GP.GP_Nr AND GP.GP_Nr <> 1 --AND UPPER(GP.GP_Name) <> '<ANONYMUS>'
                            LEFT JOIN PROKAS.E_AT_RezVorgang RV ON VP.AM_Bezug_GP_Nr = RV.Vorg_Nr
                            LEFT JOIN PROKAS.E_AT_RezVorg_Pos RP ON RV.Vorg_Nr = RP.Vorg_Nr AND RP.Typ = 'E'
                        WHERE V.Entst_Datum BETWEEN ? AND ?
                         AND V.Ext_Rez_Nr = ?
                         AND VP.PZ_NR <> 9999927
                    UNION ALL
                        -- Magistrale Positionen
                        SELECT V.Rez_Nr RezeptNr, VP.Rez_Pos_Nr RezeptPosNr, '2' || V.Ext_Rez_Nr Rezeptnummer, CAST(NULL AS VARCHAR(13)) Vignettennummer, V.Entst_Datum Datum, V.Entst_Zeit Zeit, 
                               RP.PZ_Nr PZN, (RP.Menge * NVL(VP.Faktor, 1)) Menge, RP.Typ AS RPTyp, 2 AS VorgTyp,
                               GP.GP_Nr KundeNr, GP.GP_Name Nachname, GP.GP_VName Vorname, GP.GP_Tit AS Titel, GP.GP_PLZ PLZ, GP.GP_Ort Ort, GP.GP_Str Strasse,
                               (SELECT MIN(Vers_Nr) FROM PROKAS.E_GP_Kd_Spez WHERE GP_Nr = GP.GP_Nr) SVNr,
                               GPExp.GP_Tit as GPExpTitel, GPExp.GP_Name GPExpNachname,
                               VP.Rez_Nr TaxVorgangNummer, VP.Rez_Pos_Nr TaxVorgangPosNummer, RP.Vorg_Pos_Nr MagPosNummer,
                               CASE WHEN EXISTS (SELECT * FROM PROKAS.E_AT_RezVorg_Pos Dauer WHERE Dauer.PZ_Nr = 777770002 AND Typ = 'S' AND AUX = '1' AND Dauer.Vorg_Nr = RP.Vorg_Nr) -- Ist Dauerverordnung
                                    -- alle Datensätze mit PZN 777770003 und AUX in der Form von 1-1, 5-3, x-y umrechnen
                                    THEN (SELECT SUM(INTEGER(SUBSTR(AUX, 1, POSSTR(AUX, '-') - 1)) * INTEGER(SUBSTR(AUX, POSSTR(AUX, '-') + 1))) FROM PROKAS.E_AT_RezVorg_Pos Dauer WHERE Dauer.PZ_Nr = 777770003 AND Typ = 'S' AND Dauer.Vorg_Nr = RP.Vorg_Nr)
                                    ELSE 1 --> keine Dauerverordnung --> 1 Verordnung
                               END AnzahlVerordnungen
                        FROM PROKAS.E_Tax_Vorg_Pos VP 
                            INNER JOIN PROKAS.E_Tax_Vorg V ON V.Rez_Nr = VP.Rez_Nr
                            LEFT JOIN PROKAS.E_GP GPExp ON V.Bed_Nr = GPExp.GP_Nr AND GPExp.GP_Nr <> 1
                            LEFT JOIN PROKAS.E_GP GP ON V.GP_Kd_Nr = GP.GP_Nr AND GP.GP_Nr <> 1 --AND UPPER(GP.GP_Name) <> '<ANONYMUS>'
                            LEFT JOIN PROKAS.E_AT_RezVorgang RV ON VP.AM_Bezug_GP_Nr = RV.Vorg_Nr
                            LEFT JOIN PROKAS.E_AT_RezVorg_Pos RP ON RV.Vorg_Nr = RP.Vorg_Nr AND (RP.Typ = 'E' OR RP.Typ = 'F')
                        WHERE V.Entst_Datum BETWEEN ? AND ?
                         AND V.Ext_Rez_Nr = ?
                         AND VP.PZ_NR = 9999927
                      ORDER BY Datum DESC, Zeit DESC, Rezeptnummer DESC, TaxVorgangNummer ASC, TaxVorgangPosNummer ASC, MagPosNummer ASC
                 ";

            string query = data.IsKontrollListe ? queryKK : queryNormal;

            if (data.IN_SVNr != null)
                data.IN_SVNr = DALH.TopChars(data.IN_SVNr.Trim(), 12);

            if (data.IN_Rezeptnummer != null)
            {
                data.IN_Rezeptnummer = DALH.TopChars(data.IN_Rezeptnummer, 13);
                // A 12-character number is treated as an e-prescription id. Prefixing '2' gives it
                // the same 13-character form that the queries produce with '2' || Ext_Rez_Nr; for
                // example, "123456789012" becomes "2123456789012".
                if (data.IN_Rezeptnummer.Length == 12)
                { //E-Rezept-Nr --> Führende 2 = Verwendung als A_NR_MAGISTRALE
                    data.IsERezId = true;
                    data.IN_Rezeptnummer = '2' + data.IN_Rezeptnummer;
                }
            }
            if (data.IN_VignetteNummer != null)
            {
                data.IN_VignetteNummer = DALH.TopChars(data.IN_VignetteNummer, 13);
            }

            using (OleDbCommand cmd = GetOleDbCommand(query))
            {
                cmd.CommandType = CommandType.Text;
                if (data.IsKontrollListe)
                {
                    // OLE DB binds "?" markers by position and ignores the names, so the same date
                    // is added twice, once for each UNION branch.
                    cmd.Parameters.AddWithValue("@Datum", data.IN_Date);
                    cmd.Parameters.AddWithValue("@Datum", data.IN_Date);
                }
                else
                {
                    string cRezNr = data.IN_Rezeptnummer;
                    if (cRezNr != null)
                    {
                        // Drops the first character so that the value compares with Ext_Rez_Nr,
                        // which has no prefix. For example, "2123456789012" becomes
                        // "123456789012". For any other 13-character input, its own first
                        // character is dropped too.
                        cRezNr = cRezNr.Substring(1);
                    }

                    // The window runs from two months before to one month after IN_Date; for an
                    // input in May that is March to June. For e-prescription numbers it reaches
                    // back six months instead.
                    DateTime dateVon = data.IN_Date.AddMonths(-2);
                    DateTime dateBis = data.IN_Date.AddMonths(1);
                    if (ScanDAL.Barcode.IsERezeptNummer(cRezNr))
                    {
                        dateVon = data.IN_Date.AddMonths(-6);
                        dateBis = data.IN_Date.AddMonths(1);
                    }

                    // The six parameters follow the order of the markers: from, to and number for
                    // the first branch, then again for the second. A null number is bound as
                    // DBNull, and "= NULL" matches no row in SQL.
                    cmd.Parameters.Add("@DatumVon1", OleDbType.Date).Value = dateVon;
                    cmd.Parameters.Add("@DatumBis1", OleDbType.Date).Value = dateBis;
                    cmd.Parameters.AddWithValue("@RezeptNummer", cRezNr ?? (object)DBNull.Value);

                    cmd.Parameters.Add("@DatumVon2", OleDbType.Date).Value = dateVon;
                    cmd.Parameters.Add("@DatumBis2", OleDbType.Date).Value = dateBis;
                    cmd.Parameters.AddWithValue("@RezeptNummer", cRezNr ?? (object)DBNull.Value);
                }

                if (SchreibeLog != null)
                {
                    if (data.IsKontrollListe)
                    {
                        this.SchreibeLog("AIT2: " + query + " " + data.IN_Date.ToString());
                    }
                    else
                    {
                        this.SchreibeLog("AIT2: " + query + " " + data.IN_Date.ToString() + ", " + (data.IN_SVNr ?? "[noSV]") + ", " + (data.IN_Rezeptnummer ?? "[noRez]") + ", " + (data.IN_VignetteNummer ?? "[noVig]") + ", ");
                    }
                }

                // Rows are logged one by one for single lookups, or for control lists when
                // bForceLog is set, and only if a log delegate exists. The bitwise | evaluates
                // both operands.
                bool bExtraLog = (!data.IsKontrollListe | bForceLog) && this.SchreibeLog != null;

                List<AnyLineData> data_Out = new List<AnyLineData>();
                long lngCounter = 0; // Nur für Eventausführung: Schreibaufkommen der Statusleiste reduzieren.

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    // Column indexes are looked up once, by name, before the loop. A missing
                    // column yields -1, as for ABR_Stapel_Status in the single-lookup query, which
                    // is read only in the control-list branch.
                    int ncDatum = GetColumnID(dr, "Datum");
                    var ncZeit = GetColumnID(dr, "Zeit"); // Bisher nicht genutzt
                    int ncSVNr = GetColumnID(dr, "SVNr");
                    int ncGPExpTitel = GetColumnID(dr, "GPExpTitel");
                    int ncGPExpNachname = GetColumnID(dr, "GPExpNachname");

                    int ncRezeptnummer = GetColumnID(dr, "Rezeptnummer");
                    int ncVignettennummer = GetColumnID(dr, "Vignettennummer");
                    int ncRezeptNr = GetColumnID(dr, "RezeptNr");
                    int ncRezeptPosNr = GetColumnID(dr, "RezeptPosNr");
                    int ncPZN = GetColumnID(dr, "PZN");
                    int ncNachname = GetColumnID(dr, "Nachname");
                    int ncVorname = GetColumnID(dr, "Vorname");

                    int ncRPTyp = GetColumnID(dr, "RPTyp");
                    int ncVorgTyp = GetColumnID(dr, "VorgTyp");
                    int ncMenge = GetColumnID(dr, "Menge");
                    int ncAnzVerord = GetColumnID(dr, "AnzahlVerordnungen");

                    int ncKundeNr = GetColumnID(dr, "KundeNr");
                    int ncTitel = GetColumnID(dr, "Titel");
                    int ncPlz = GetColumnID(dr, "PLZ");
                    int ncOrt = GetColumnID(dr, "Ort");
                    int ncStrasse = GetColumnID(dr, "Strasse");
                    int ncAbrStapelStatus = GetColumnID(dr, "ABR_Stapel_Status");

                    // Both queries supply RPTyp and VorgTyp, so this is true for them. If either
                    // column were missing, every row would take the plain Menge path.
                    bool bMagFound = ncRPTyp != -1 && ncVorgTyp != -1;

                    while (dr.Read())
                    {
                        AIT2LineData row = new AIT2LineData();

                        row.Datum = DALH.GetValue<DateTime>(dr, ncDatum);

                        // The counter is pre-incremented, so rows 10000, 20000 and so on report
                        // the year and month of the current row, joined by a slash and without
                        // leading zeros.
                        if ((++lngCounter) % 10000 == 0)
                        {
                            // Bei jedem 10.000ten Datensatz die UI aktualisieren
                            if (dlgUpdStatus != null)
                                dlgUpdStatus(row.Datum.Year.ToString() + "/" + row.Datum.Month.ToString());
                        }

                        row.Rezeptnummer = dr[ncRezeptnummer].ToString();
                        // For e-prescription lookups the leading '2' is stripped from each row, so
                        // the rows show the 12-character id. The length check keeps a single "2"
                        // unchanged.
                        if (data.IsERezId && row.Rezeptnummer != null && row.Rezeptnummer.Length > 1 && row.Rezeptnummer[0] == '2')
                        {
                            row.Rezeptnummer = row.Rezeptnummer.Substring(1);
                        }

                        // When the customer join found nothing, the value is DBNull, whose
                        // ToString is "", so SVNr ends up as an empty string rather than null.
                        row.SVNr = dr[ncSVNr].ToString();
                        row.SVNr = (row.SVNr ?? "").Trim();

                        row.GPExpTitel = DALH.GetValueLeerstring<string>(dr, ncGPExpTitel);
                        row.GPExpNachname = DALH.GetValueLeerstring<string>(dr, ncGPExpNachname);

                        row.SGVignetteNr = dr[ncVignettennummer].ToString();
                        row.RezeptNr = dr[ncRezeptNr].ToString();
                        row.RezeptPosNr = dr[ncRezeptPosNr].ToString();
                        row.PZN = DALH.PadPZN(dr[ncPZN].ToString());

                        row.Nachname = dr[ncNachname].ToString();
                        row.Vorname = dr[ncVorname].ToString();

                        // VorgTyp 1 comes from the ordinary branch and 2 from the magistral
                        // branch. For magistral F rows the quantity goes into MengeStueck, and all
                        // other rows use Menge.
                        if (bMagFound)
                        {
                            row.RPTyp = DALH.GetValue<string>(dr, ncRPTyp);
                            row.VorgTyp = DALH.GetValue<int>(dr, ncVorgTyp);
                            if (row.VorgTyp == 1)
                            {
                                row.SetMagistralTyp(MagistralTyp.Undefiniert, false);
                            }
                            else if (row.VorgTyp == 2)
                            {
                                row.SetMagistralTyp(MagistralTyp.Magistrale, true);
                            }

                            if (row.VorgTyp == 2 && row.RPTyp == "F")
                            {
                                row.MengeStueck = (decimal)DALH.GetValue<double>(dr, ncMenge); // Anm. seit 02.07.2020 AIT2: Zahlen in REZ_VORG_POS.MENGE auf 3 Nachkommastellen gerundet (äquivalent zu AIT)
                            }
                            else
                            {
                                row.Menge = (decimal)DALH.GetValue<double>(dr, ncMenge);
                            }

                        }
                        else
                            row.Menge = (decimal)DALH.GetValue<double>(dr, ncMenge);

                        // AnzahlVerordnungen is only non-null in the magistral branch, and also
                        // only when the standing-order sum finds rows. Menge is then recomputed
                        // from the raw column times that count, which fills Menge even for F rows.
                        // For example, Menge 2.5 with a count of 16 gives Menge 40, and for an F
                        // row MengeStueck 40 as well.
                        object objAnzVerord = dr[ncAnzVerord];
                        if (objAnzVerord != DBNull.Value)
                        {
                            int anzVerord = (int)objAnzVerord;

                            decimal decMenge = 0;
                            if (dr[ncMenge] != DBNull.Value)
                                decMenge = (decimal)(Double)dr[ncMenge];

                            row.Menge = decMenge * anzVerord;
                            row.MengeStueck = (row.MengeStueck) * anzVerord;
                        }

                        // Customer and address fields are filled only for single lookups;
                        // control-list rows get the billing batch status instead, read as a short.
                        if (data.IsKontrollListe == false)
                        {
                            row.KundeNr = dr[ncKundeNr].ToString();
                            row.Titel = dr[ncTitel].ToString();
                            row.PLZ = dr[ncPlz].ToString();
                            row.Ort = dr[ncOrt].ToString();
                            row.Strasse = dr[ncStrasse].ToString();
                        }
                        else
                        {
                            row.Abr_Stapel_Status = (short)dr[ncAbrStapelStatus];
                        }

                        if (bExtraLog)
                            this.SchreibeLog("AIT2: Pos " + row.PZN + " " + row.RezeptNr + " " + row.SVNr + " " + row.SGVignetteNr + " " + row.Datum.ToString() + " " + row.Menge.ToString() + " " + row.Nachname + " " + row.KundeNr);

                        data_Out.Add(row);
                    }
                }

                // Keeps only the rows of the first row's process number. Because the query sorts
                // newest first, older processes that share the same external number are dropped.
                if (data.IsKontrollListe == false && data_Out.Count > 0)
                {
                    // Nur die erste gefundene RezeptNr anzeigen
                    AnyLineData first = data_Out.FirstOrDefault();
                    data_Out = data_Out.Where(n => n.RezeptNr == first.RezeptNr).ToList();
                }

                // Removes the '2' added above, so IN_Rezeptnummer holds the 12-character id again
                // when the caller reads it.
                if (data.IsERezId)
                { // Bei E-Rezepten wird in der DB die erste 2 zur Unterscheidung von Rezepten/Magistralen vorangestellt (ohne dies würden 12-stellige E-Rezepte mit Rezepten, die mit 0 beginnen, kollidieren).
                  // Diese zurücksetzen, da ansonsten der Druck der KT-Infos nicht funktioniert (Select auf die AIT2 DB innerhalb der Druckroutine).
                    data.IN_Rezeptnummer = data.IN_Rezeptnummer.Substring(1);

                }
                // OUT_Data is replaced even when no rows matched, so the caller then gets an empty
                // list.
                data.OUT_Data = data_Out;
            }
        }

        /// <summary>
        /// Hilfsfunktion zum Anlegen eines OleDbCommand.
        /// </summary>
        /// <param name="query">Datenbankabfrage</param>
        /// <returns>OleDbCommand-Objekt.</returns>
        private OleDbCommand GetOleDbCommand(string query)
        {
            // Every command uses whatever _conn currently holds. After DeInit that is null, and
            // before Init it is unopened, so execution throws until Init has run. The timeout is
            // 600 seconds.
            OleDbCommand cmd = new OleDbCommand(query, _conn);
            cmd.CommandTimeout = 600;
            return cmd;
        }

        /// <summary>
        /// Hilfsfunktion zur Überprüfung, ob eine Spalte existiert.
        /// </summary>
        /// <param name="dr">Der OleDbDataReader</param>
        /// <param name="columnName">Der zu überprüfende Spaltenname</param>
        /// <returns>true, falls die Spalte gefunden wird</returns>
        private static bool HasColumn(OleDbDataReader dr, string columnName)
        {
            // Compares names without regard to case and returns true on the first match; this is
            // the same loop as GetColumnID, but it returns a flag instead of an index.
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Hilfsfunktion zur Ermittlung des Spaltenindexes von einem Spaltenname.
        /// </summary>
        /// <param name="dr">Der OleDbDataReader</param>
        /// <param name="columnName">Der zu überprüfende Spaltenname</param>
        /// <returns>Spaltenindex falls die Spalte gefunden wird, ansonsten -1</returns>
        private static int GetColumnID(OleDbDataReader dr, string columnName)
        {
            // Returns the first matching index; with duplicate column names the later ones are
            // never found.
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// AIT2-Knoten werden im Kunden-Objekt erstellt.
        /// </summary>
        /// <param name="line">Zeile, die für die Erstellung des Kunden verwendet wird.</param>
        /// <returns>Der erstellte Kunde.</returns>
        public Kunde HelperCreateKunde(AnyLineData line)
        {
            // Instance wrapper that lets a caller holding a connection object reach the static
            // CreateKunde.
            return CreateKunde(line);
        }
        /// <summary>
        /// AIT2-Knoten werden im Kunden-Objekt erstellt.
        /// </summary>
        /// <param name="line">Zeile, die für die Erstellung des Kunden verwendet wird.</param>
        /// <returns>Der erstellte Kunde.</returns>
        public static Kunde CreateKunde(AnyLineData line)
        {
            Kunde kd = new Kunde();
            // Passing true copies every field, even when the name is anonymous, so a new customer
            // is never left empty.
            UpdateKundenfields(line, kd, true);

            return kd;
        }

        /// <summary>
        /// Hilfsfunktion um festzustellen, ob der Kundenname "<Anonymus>" ist.
        /// </summary>
        /// <param name="nachname"></param>
        public static bool IsAnonymous(string nachname)
        {
            // Matches without regard to case anywhere in the name; for example, "X <ANONYMUS>" is
            // true. A null name gives false.
            return nachname?.ToLower().Contains("<anonymus>") ?? false;
        }
        /// <summary>
        /// AIT2-Knoten werden im Kunden-Objekt aktualisiert.
        /// </summary>
        /// <param name="line">Zeile, die für die Erstellung des Kunden verwendet wird.</param>
        /// <param name="kd">Kunde, der aktualisiert werden soll</param>
        /// <param name="bNeu">Neuer Kunde wird angelegt</param>
        private static void UpdateKundenfields(AnyLineData line, Kunde kd, bool bNeu)
        {
            // The bitwise | evaluates both operands. Identity fields are copied for new customers
            // or when the line is not anonymous. Names and title are trimmed and turned from null
            // into "", while address fields are copied as they are.
            if (!IsAnonymous(line.Nachname) | bNeu) // Wenn Anonym, nicht updaten, weil muss immer gleich sein sonst bricht die Übersicht der Kunden-Historie
            {
                kd.KundenNummer = line.KundeNr;
                kd.Nachname = (line.Nachname ?? "").Trim();
                kd.Vorname = (line.Vorname ?? "").Trim();
                kd.Titel = (line.Titel ?? "").Trim();

                kd.Strasse = line.Strasse;
                kd.PLZ = line.PLZ;
                kd.Ort = line.Ort;
                kd.SVNr = line.SVNr;
            }

            // fehlende SVNr bei bereits angelegtem bzw. leerem Kunden nachtragen
            if (String.IsNullOrEmpty(kd.SVNr) && !String.IsNullOrEmpty(line.SVNr))
                kd.SVNr = line.SVNr;
        }
        /// <summary>
        /// AIT2-Knoten werden im Kunden-Objekt aktualisiert.
        /// </summary>
        /// <param name="line">Zeile, die für die Erstellung des Kunden verwendet wird.</param>
        /// <param name="kd">Kunde, der aktualisiert werden soll</param>
        public void HelperUpdateKunde(AnyLineData line, Kunde kd)
        {
            UpdateKunde(line, kd);
        }
        /// <summary>
        /// AIT2-Knoten werden im Kunden-Objekt aktualisiert.
        /// </summary>
        /// <param name="line">Zeile, die für die Erstellung des Kunden verwendet wird.</param>
        /// <param name="kd">Kunde, der aktualisiert werden soll</param>
        public static void UpdateKunde(AnyLineData line, Kunde kd)
        {
            // With false, an anonymous line leaves the stored fields unchanged apart from a
            // missing SVNr.
            UpdateKundenfields(line, kd, false);
        }

        /// <summary>
        /// Liefert den Short-Name des Warenwirtschaftssystems.
        /// </summary>
        /// <returns>Short-Name des Warenwirtschaftssystems.</returns>
        public string GetShortName()
        {
            return "AIT2";
        }
        /// <summary>
        /// Liefert den Short-Name des Warenwirtschaftssystems mit Doppelpunkt.
        /// </summary>
        /// <returns>Short-Name des Warenwirtschaftssystems + ":".</returns>
        public string GetShortNameDoublePoint()
        {
            return "AIT2: ";
        }


        /// <summary>
        /// Fügt die Gestohlen-Informationen in die AIT2 ein (die Tabelle wird geleert und alle Einträge werden neu eingefügt, danach wird der Timestamp aktualisiert).
        /// </summary>
        /// <param name="lst">Liste der DGestohlenInfo (von- bis-Werten).</param>
        /// <param name="dtDatendienstTimestamp">aktueller Stand der Datendienstdaten</param>
        /// <returns>True falls alles in Ordnung (bzw. Insert/Update ausgeführt wurde)</returns>
        public bool InsertGsVig(List<DGestohlenInfo> lst, DateTime dtDatendienstTimestamp)
        {
            try
            {
                // The delete, the insert loop and the timestamp update all run in one transaction.
                // If any step throws, the using block disposes it without Commit, the statements
                // are rolled back, and the method logs the error and returns false. An empty list
                // still empties the table and moves the timestamp.
                const string queryInsert = @"INSERT INTO PROKAS.E_SG_VIGNETTE_BLACKLIST(SG_VIGNETTE_VON, SG_VIGNETTE_BIS) VALUES(?, ?)";

                const string queryTruncate = @"DELETE FROM PROKAS.E_SG_VIGNETTE_BLACKLIST;";

                const string queryTimestamp = @"UPDATE PROKAS.E_STAMM SET STAMM_WERT = ? WHERE STAMM_KURZ = ?";

                // Only the date part is stored, formatted as day.month.year with four-digit year.
                string sTimestamp = dtDatendienstTimestamp.Date.ToString("dd.MM.yyyy"); // Standard Format Datenbank
                const string sTimestampKey = "SGVDDD";

                // BeginTransaction needs an open connection, so Init must have run first.
                using (OleDbTransaction tr = _conn.BeginTransaction())
                {
                    using (OleDbCommand cmd = GetOleDbCommand(queryTruncate))
                    {
                        // Each command must be enlisted in the pending transaction; OLE DB rejects
                        // commands on a connection with an open transaction whose Transaction
                        // property is unset.
                        cmd.Transaction = tr;
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    using (OleDbCommand cmd = GetOleDbCommand(queryInsert))
                    {
                        cmd.Transaction = tr;
                        cmd.CommandType = CommandType.Text;

                        // SG Vignette werden über Parameter-Objekte eingefügt
                        OleDbParameter pSG_Vignette_Von = cmd.Parameters.Add("?", OleDbType.Char, 12);
                        // Both parameters are created once and only their values change per range,
                        // so every insert reuses the same command. Values are bound as character
                        // data of size 12.
                        OleDbParameter pSG_Vignette_Bis = cmd.Parameters.Add("?", OleDbType.Char, 12);

                        foreach (DGestohlenInfo di in lst)
                        {
                            pSG_Vignette_Von.Value = di.From.ToString();
                            pSG_Vignette_Bis.Value = di.To.ToString(); // aktuelle Werte

                            cmd.ExecuteNonQuery(); // und ausführen
                        }
                    }

                    // Blacklist gestohlen Timestamp Update
                    using (OleDbCommand cmd = GetOleDbCommand(queryTimestamp))
                    {
                        cmd.Transaction = tr;
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add("?", OleDbType.Char, 12).Value = sTimestamp;
                        cmd.Parameters.Add("?", OleDbType.Char, 12).Value = sTimestampKey;

                        cmd.ExecuteNonQuery(); // und ausführen
                    }

                    // The new blacklist and its timestamp become visible together only here.
                    tr.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                if (this.SchreibeLog != null)
                    this.SchreibeLog("AIT2.InsertGsVig: " + ex.ToString());
                return false;
            }
        }
    }
}
