/*
 * Reads recipe positions and customer data from an Oracle database over ODBC, and builds text
 * reports about Mandants, tables, schemas and the server version. Every query gets the one static
 * connection through GetConnection, so the TNS name only matters when that connection must be
 * opened anew. GetRezeptPositionen fills the caller's OUT_Data with one line per position, then
 * calls QueryKunde per line to add customer and address fields in place. The report methods pass
 * their open reader to QueryFormatter.FormatQuery and return its text under a heading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Linq;
using BrasaVik;

namespace ZaldeVan
{
    /// <summary>
    /// One recipe position joined with its customer: GetRezeptPositionen sets Datum, Menge, PZN,
    /// SVNr and the Magistral fields, and QueryKunde sets the customer and address fields.
    /// </summary>
    public class AnyDBLineData
    {
        public DateTime Datum { get; set; }
        public string Zeit { get; set; }
        public string Rezeptnummer { get; set; }
        public string SGVignetteNr { get; set; }
        public string RezeptNr { get; set; }
        public string RezeptPosNr { get; set; }
        public decimal Menge { get; set; }
        public decimal MengeStueck { get; set; }
        public string PZN { get; set; }

        public string KundeNr { get; set; }
        public string SVNr { get; set; }
        public string Nachname { get; set; }
        public string Vorname { get; set; }
        public string Titel { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string Strasse { get; set; }
        public string EMail { get; set; }
        public string Telefon { get; set; }
        
        public int MagistralTyp { get; set; }
        public bool IsMagistral { get; set; }
    }
    
    public class AVSDBQuery
    {
        /// <summary>
        /// The full string is part 1 + TNS name + part 2, with user and password taken from
        /// ConnectInteropNames.
        /// </summary>
        private static readonly string DRAMEVAN_CONNECTIONSTRING1 = @"Driver={Microsoft ODBC for Oracle};Server=";
        private static readonly string DRAMEVAN_CONNECTIONSTRING2 = @";Uid=" + ConnectInteropNames.SecondaryUser + @";Pwd=" + ConnectInteropNames.SecondaryPassword + @";";

        /// <summary>
        /// One connection shared by every method; it is opened on first use and replaced when it is
        /// no longer open.
        /// </summary>
        private static OdbcConnection _conn = null;

        /// <summary>
        /// An open connection is returned as is, even if TNS names another server. Otherwise any
        /// old instance is disposed and a new one opened for TNS. If Open() throws, _conn keeps the
        /// unopened instance, which the next call disposes and replaces.
        /// </summary>
        private static OdbcConnection GetConnection(string TNS)
        {
            if (_conn != null && _conn.State == ConnectionState.Open)
                return _conn;

            if (_conn != null)
                _conn.Dispose();

            _conn = new OdbcConnection(GetConnectionString(TNS));
            _conn.Open();
            return _conn;
        }

        /// <summary>
        /// The first array gives the headings and the second the matching column names.
        /// </summary>
        public static string GetMandantInformationen(string TNS)
        {
            OdbcConnection cn = GetConnection(TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand("SELECT * FROM dramevan.DRAMEVAN_R_MANDT"))
            {
                rezeptCmd.Connection = cn; 
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    return "DRAMEVAN-Mandanten-Informationen:\r\n" +
                        QueryFormatter.FormatQuery(dr,
                            new string[] { "Mandant-Id"      , "Mandant-Bezeichnung"      , "Mandant-Bezeichnung2" },
                            new string[] { "CSD_MANDT_ID", "DRAMEVAN_R_MANDT_BEZ_1_R", "DRAMEVAN_R_MANDT_BEZ_2_R" }
                            );
                }
            }
        }

        /// <summary>
        /// Example: TNS "ORCL" yields "Driver={Microsoft ODBC for
        /// Oracle};Server=ORCL;Uid=...;Pwd=...;", with TNS inserted verbatim.
        /// </summary>
        internal static string GetConnectionString(string TNS)
        {
            return DRAMEVAN_CONNECTIONSTRING1 + TNS + DRAMEVAN_CONNECTIONSTRING2;
        }


        public static string GetMandantUsage(string TNS)
        {
            OdbcConnection cn = GetConnection(TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand("SELECT CSD_MANDT_ID, COUNT(*) as Cnt FROM dramevan.DRAMEVAN_KND GROUP BY CSD_MANDT_ID"))
            {
                rezeptCmd.Connection = cn;
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    return "Kunden-Anzahl je nach Mandant:\r\n" +
                        QueryFormatter.FormatQuery(dr,
                            new string[] { "Mandant-Id", "Kunden-Datensätze" },
                            new string[] { "CSD_MANDT_ID", "Cnt" }
                            );
                }
            }
        }

        public class MandantInfo
        {
            public int MandantId { get; set; }
            public long Count { get; set; }
        }

        /// <summary>
        /// Returns the Mandant ID with the most customer records, or -1 when the customer table is
        /// empty. Example: counts {1: 40, 3: 900, 7: 12} give 3. OrderByDescending is stable, so on
        /// a tie the Mandant read first wins.
        /// </summary>
        public static int GetBestMandant(string TNS)
        {
            List<MandantInfo> infos = new List<MandantInfo>();

            OdbcConnection cn = GetConnection(TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand("SELECT CSD_MANDT_ID, COUNT(*) as Cnt FROM dramevan.DRAMEVAN_KND GROUP BY CSD_MANDT_ID"))
            {
                rezeptCmd.Connection = cn;
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        MandantInfo i = new MandantInfo();
                        // Oracle NUMBER values are read as decimal and then cast; an explicit
                        // decimal cast throws OverflowException if the value does not fit int or
                        // long.
                        i.MandantId = (int) DALH.GetValue<decimal>(dr, "CSD_MANDT_ID");
                        i.Count = (long)     DALH.GetValue<decimal>(dr, "Cnt"         );
                        infos.Add(i);
                    }
                }
            }

            var mi = infos.OrderByDescending(x => x.Count).FirstOrDefault();

            if (mi != null)
                return mi.MandantId;

            return -1;
        }

        /// <summary>
        /// Lists one row per column, in COLUMN_ID order, for every visible table named exactly
        /// strTableName, across all owners. The match is case-sensitive, so unquoted Oracle names
        /// must be passed in upper case.
        /// </summary>
        public static string GetTableColumnDetails(string TNS, string strTableName)
        {
            OdbcConnection cn = GetConnection(TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand("SELECT OWNER, CHAR_LENGTH, TABLE_NAME, COLUMN_NAME, DATA_TYPE, DATA_LENGTH, DATA_PRECISION, NULLABLE, COLUMN_ID FROM all_tab_columns WHERE TABLE_NAME = ? ORDER BY TABLE_NAME, COLUMN_ID"))
            {
                rezeptCmd.Connection = cn;
                // The ? placeholder is bound by position, not by name.
                rezeptCmd.Parameters.Add("?", OdbcType.VarChar, 30).Value= strTableName;
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    return "Detailinfos Tabelle \"" + strTableName + "\":\r\n" +
                        QueryFormatter.FormatQuery(dr,
                            new string[] { "OWNER", "CHAR_LENGTH", "TABLE_NAME", "COLUMN_NAME", "DATA_TYPE", "DATA_LENGTH", "DATA_PRECISION", "NULLABLE", "COLUMN_ID" },
                            null
                            );
                }
            }
        }

        /// <summary>
        /// The inner query reduces columns to one row per owner and table, so the outer COUNT gives
        /// tables per owner: 3 tables of 10 columns count 3, not 30.
        /// </summary>
        public static string GetSchemaOverview(string TNS)
        {
            OdbcConnection cn = GetConnection(TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand("SELECT OWNER, COUNT(*) as Cnt FROM (SELECT OWNER, TABLE_NAME FROM all_tab_columns GROUP BY OWNER, TABLE_NAME) x GROUP BY OWNER"))
            {
                rezeptCmd.Connection = cn;
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    return "Schemaübersicht:\r\n" +
                        QueryFormatter.FormatQuery(dr,
                            new string[] { "OWNER", "CNT" },
                            null
                            );
                }
            }
        }

        public static string GetOracleInfos(string TNS)
        {
            OdbcConnection cn = GetConnection(TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand("SELECT * FROM v$version"))
            {
                rezeptCmd.Connection = cn;
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    return "Versionsübersicht:\r\n" +
                        QueryFormatter.FormatQuery(dr,
                            new string[] { "BANNER" },
                            null
                            );
                }
            }
        }

        /// <summary>
        /// Runs the given SQL text and writes each row to the console as one "name: value" line per
        /// column, then "--". OUT_Data is reset and stays empty. The result is true unless the
        /// query throws.
        /// </summary>
        public static bool TestAVSQ(AVSDBParamData data, string query)
        {
            data.OUT_Data = new List<AVSDBLineData>();
            OdbcConnection cn = GetConnection(data.IN_TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand(query, cn))
            {
                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            Console.WriteLine(dr.GetName(i) + ": " + dr[i]);
                        }
                        Console.WriteLine("--");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The subquery picks the Mandant's highest header ID whose DRAMEVAN_RZA_K_NR_RZ or
        /// DRAMEVAN_RZA_K_TX_EREZ_ID equals IN_Rezeptnummer. Only that header's positions are
        /// returned, and only if its insert date is inside the window. An unknown recipe leaves
        /// OUT_Data empty and still returns true.
        /// </summary>
        public static bool GetRezeptPositionen(AVSDBParamData data)
        {
            // Replaced rather than appended to, so results from an earlier call on the same object
            // are dropped.
            data.OUT_Data = new List<AVSDBLineData>();

            OdbcConnection cn = GetConnection(data.IN_TNS);
            using (OdbcCommand rezeptCmd = new OdbcCommand(
                @""+
                @"SELECT /*+RULE */ *" +
                @"       FROM dramevan.dramevan_rza_p p, dramevan.dramevan_rza_k k, dramevan.dramevan_prod prod" +
                @"       WHERE k.csd_mandt_id = ?" +
                @"         AND k.dramevan_rza_k_id = " +
                @"                (SELECT max(dramevan_rza_k_id) max_dramevan_rza_k_id FROM dramevan.dramevan_rza_k WHERE csd_mandt_id = ? AND (dramevan_rza_k_nr_rz = ? OR DRAMEVAN_RZA_K_TX_EREZ_ID = ?) )" +
                @"         AND k.csd_mandt_id = p.csd_mandt_id" +
                @"         AND k.dramevan_rza_k_id = p.dramevan_rza_k_id" +
                @"         AND prod.csd_mandt_id = p.csd_mandt_id" +
                @"         AND prod.dramevan_prod_id = p.dramevan_prod_id" +
                @"         AND k.insertdate BETWEEN ? AND  ?" +
                @"",
                cn))
            {
                // Bindings follow the order of the ? marks: Mandant twice, recipe number twice,
                // then the two window bounds.
                rezeptCmd.Parameters.Add("?", OdbcType.Numeric).Value = data.IN_Mandant_ID;
                rezeptCmd.Parameters.Add("?", OdbcType.Numeric).Value = data.IN_Mandant_ID;
                rezeptCmd.Parameters.Add("?", OdbcType.VarChar, 13).Value = data.IN_Rezeptnummer;
                rezeptCmd.Parameters.Add("?", OdbcType.VarChar, 13).Value = data.IN_Rezeptnummer;
                // Window from two months before to one month after IN_Date. For a day in month 5
                // it runs from the same day of month 3 to that of month 6, and AddMonths clamps
                // the day when a target month is shorter.
                rezeptCmd.Parameters.Add("?", OdbcType.Date).Value = data.IN_Date.AddMonths(-2);
                rezeptCmd.Parameters.Add("?", OdbcType.Date).Value = data.IN_Date.AddMonths(1);

                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        AVSDBLineData ald = new AVSDBLineData();
                        ald.Menge = DALH.GetValue<decimal>(dr, "DRAMEVAN_RZA_P_ME");
                        // A NULL column reads as DBNull, whose ToString() is an empty string, so
                        // the field becomes "" rather than null.
                        ald.PZN = dr["DRAMEVAN_PROD_ALIAS"].ToString();
                        ald.Datum = DALH.GetValue<DateTime>(dr, "INSERTDATE");
                        // Every position is marked non-magistral with type 0.
                        ald.MagistralTyp = 0;
                        ald.IsMagistral = false;
                        ald.SVNr = dr["DRAMEVAN_RZA_K_NR_P"].ToString();

                        data.OUT_Data.Add(ald);
                    }
                }
            }

            // Runs once per line, so an SVNr shared by several lines is queried once for each, and
            // every call updates all lines with that SVNr.
            foreach (var ald in data.OUT_Data)
            {
                string sSVNr = ald.SVNr;
                QueryKunde(data, cn, sSVNr);
            }
            
            return true;
        }

        /// <summary>
        /// Copies name, title, address and contact fields of the customer with sSVNr into every
        /// OUT_Data line whose SVNr equals sSVNr. Only the first matching row is used, and with no
        /// match the lines stay unchanged. A null cn is replaced by the shared connection.
        /// </summary>
        public static void QueryKunde(AVSDBParamData data, OdbcConnection cn, string sSVNr)
        {
            if (cn == null)
                cn = GetConnection(data.IN_TNS);

            // The (+) marks are Oracle outer joins: customers without a postal code or title still
            // match, and those columns then read as "".
            using (OdbcCommand rezeptCmd = new OdbcCommand(
                @"" +
                @"SELECT /*+RULE */ * " +
                @"       FROM dramevan.dramevan_knd knd, dramevan.dramevan_plz plz, dramevan.dramevan_titel tit" +
                @"       WHERE knd.csd_mandt_id = ?" +
                @"        AND plz.csd_mandt_id(+) = ?" +
                @"        AND knd.dramevan_plz_id = plz.dramevan_plz_id(+)" +
                @"        AND knd.dramevan_titel_id = tit.dramevan_titel_id(+)" +
                @"        AND knd.DRAMEVAN_KND_SVNR = ?" +
                @"",
                cn))
            {
                // In ? order: Mandant for customers, Mandant for postal codes, then the SVNr.
                rezeptCmd.Parameters.Add("?", OdbcType.Numeric).Value = data.IN_Mandant_ID;
                rezeptCmd.Parameters.Add("?", OdbcType.Numeric).Value = data.IN_Mandant_ID;
                rezeptCmd.Parameters.Add("?", OdbcType.VarChar, 10).Value = sSVNr;

                using (OdbcDataReader dr = rezeptCmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        foreach (var ald in data.OUT_Data)
                        {
                            Console.WriteLine("ald.sSVNr \"" + ald.SVNr + "\", \"" + sSVNr + "\" \"" + dr["DRAMEVAN_KND_SVNR"] + "\"");
                            // Exact, case-sensitive comparison; after a match SVNr is overwritten
                            // with the database value.
                            if (ald.SVNr == sSVNr)
                            {
                                ald.KundeNr = dr["DRAMEVAN_KND_ID"].ToString();
                                ald.Titel = dr["DRAMEVAN_TITEL_ALIAS"].ToString();
                                ald.Nachname = dr["DRAMEVAN_KND_NNAM"].ToString();
                                ald.Vorname = dr["DRAMEVAN_KND_VNAM"].ToString();
                                ald.SVNr = dr["DRAMEVAN_KND_SVNR"].ToString();
                                ald.Strasse = dr["DRAMEVAN_ADR_ANS_1"].ToString();
                                ald.Ort = dr["DRAMEVAN_PLZ_TEXT"].ToString();
                                ald.PLZ = dr["DRAMEVAN_PLZ_ALIAS"].ToString();
                                ald.EMail = dr["DRAMEVAN_ADR_EMAIL"].ToString();
                                // Prefix and number are joined with "/"; Trim removes only
                                // whitespace, so two empty parts give "/".
                                ald.Telefon = (dr["DRAMEVAN_ADR_TEL_1_P"].ToString() + "/" + dr["DRAMEVAN_ADR_TEL_1_S"].ToString()).Trim();
                            }
                        }
                    }
                }
            }
        }
    }
}
