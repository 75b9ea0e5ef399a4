/*
 * Reads SQL Server connection settings from the current user's registry, opens one connection and
 * turns prescription rows into line objects for the caller. A caller constructs the object,
 * optionally sets the SchreibeLog delegate, calls Init to open the instance connection, then calls
 * GetStammdaten or GetPositionData, and finally DeInit or Dispose to close it. GetPositionData
 * joins prescriptions, sale positions, mixture components and patient contact data, derives
 * quantities depending on whether a row is a mixture component, then drops rows by prescription
 * type or position code. Static helpers copy a line's person fields into a Kunde object, and
 * static flags are shared by all instances in the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using BrasaVik;
using DAL.WaWi;

namespace DAL
{
    public class ApoConnection : IAnyConnection, IDisposable
    {
        #region Konstanten
        private const string LOGACTIONSUFFIX = ".Apo";
        private const string LOGACTION = "TORVANORConnect";
        private const string SHAREDMEMORYNAME = "TORVANORConnect";
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that GetConnectionString reads through the 32-bit
        /// registry view, so on 64-bit Windows the lookup goes to the WOW6432Node branch.
        /// </summary>
        private const string REGPATH = @"Software\VB and VBA Program Settings\ApotronikXP\DBConnection";
        /// <summary>
        /// Read only in GetPositionData: when no row has RezeptTyp "RT", rows with PosCode "B" are
        /// kept only if this is true.
        /// </summary>
        public bool MitBesorgerZeilenBeiRV { get; private set; }
        public static object APO_lck = new object();
        /// <summary>
        /// Static, so the schema dump in GetPositionData happens once per process across all
        /// instances, not once per connection.
        /// </summary>
        public static bool SchemaQueried = false;
        #endregion


        #region Fehler-Details
        public static int CommProc_PId = -1;
        public static object obj_lck = new object();
        #endregion

        #region Instanz-Variablen
        /// <summary>
        /// Starts as an unopened connection with no connection string; Init replaces it, so Init
        /// must succeed before any query method runs, because commands need an open connection.
        /// </summary>
        private SqlConnection _conn = new SqlConnection();
        #endregion

        public ApoConnection(bool bMitBesorgerZeilenBeiRV)
        {
            // The parameterless constructor leaves this false, which makes GetPositionData drop
            // "B" rows whenever no "RT" row is present.
            MitBesorgerZeilenBeiRV = bMitBesorgerZeilenBeiRV;
        }
        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }
        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }


        /// <summary>
        /// Teste die DB APO.
        /// Kann beispielsweise vom Installationsprogramm verwendet werden.
        /// </summary>
        /// <param name="SchreibeLog"></param>
        /// <returns></returns>
        public static bool TestAPO(AnyConnectionHelper.dlgSchreibeLog SchreibeLog)
        {
            // Returns false both when the registry key is missing and when opening fails, but only
            // the failure to open is logged; the connection is closed right away, so this only
            // checks that server, database and credentials are reachable.
            try
            {
                SqlConnectionStringBuilder scsb;
                if (GetConnectionString(out scsb))
                {
                    using (SqlConnection conn = new SqlConnection(scsb.ConnectionString))
                    {
                        conn.Open();
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (SchreibeLog != null)
                {
                    // A throwaway instance is created only because GetShortName is an instance
                    // method.
                    SchreibeLog("Fehler beim Testen der " + new ApoConnection().GetShortName() + " Schnittstelle:" + "\r\n" + ex.Message);
                }
                return false;
            }
        }

        public ApoConnection()
        {
        }

        #region Private Methoden

        public void Init()
        {
            // Forwards the SchreibeLog property as the delegate.
            Init(SchreibeLog);
        }
        public void Init(AnyConnectionHelper.dlgSchreibeLog SchreibeLog)
        {
            SqlConnectionStringBuilder scsb;
            // If the registry key is missing, nothing is opened and _conn keeps its previous
            // value, with no exception raised here.
            if (GetConnectionString(out scsb))
            {
                _conn = new SqlConnection(scsb.ConnectionString);
                _conn.Open();
            }
        }

        /// <summary>
        /// Reads the column metadata of one table from INFORMATION_SCHEMA over _conn and returns a
        /// heading line followed by the formatted result; the two string arrays passed to the
        /// formatter pair display headings with column names by index, so they must stay in the
        /// same order and length.
        /// </summary>
        private string GetTableSchema(string TableName)
        {
            #region QUERY
            string query =
                  @"SELECT 
                                  TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, CHARACTER_OCTET_LENGTH, 
                                  NUMERIC_PRECISION, NUMERIC_PRECISION_RADIX,	NUMERIC_SCALE, DATETIME_PRECISION, COLLATION_CATALOG, COLLATION_SCHEMA, COLLATION_NAME
                                FROM 
                                information_schema.columns WHERE TABLE_NAME = @TableName";
            #endregion

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = query;

                cmd.Connection = _conn;
                // 128 matches the length of SQL Server identifiers, and binding the name as a
                // parameter keeps it out of the query text.
                cmd.Parameters.Add("@TableName", SqlDbType.NVarChar, 128).Value = TableName;
                using (SqlDataReader oit_reader = cmd.ExecuteReader())
                {
                    return "Tabellen-Schema: " + TableName + "\r\n" + QueryFormatter.FormatQuery(oit_reader,
                        new string[] { "Tab_Sch", "Table-Name", "Column-Name", "Col-Pos", "Default", "NULL?", "Datatype", "CharMaxLen", "CharOctLen", "NumPrec", "NumPrecRad", "NumScale", "DatPrec", "CollaCat", "CollaSchem", "CollaName" },
                        new string[] { "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION", "COLUMN_DEFAULT", "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "CHARACTER_OCTET_LENGTH", "NUMERIC_PRECISION", "NUMERIC_PRECISION_RADIX", "NUMERIC_SCALE", "DATETIME_PRECISION", "COLLATION_CATALOG", "COLLATION_SCHEMA", "COLLATION_NAME" }
                        );
                }
            }
        }

        /// <summary>
        /// Bau einen SqlConnectionStringBuilder,
        /// der in conn.ConnectionString benutzt werden kann.
        /// </summary>
        /// <param name="scsb"></param>
        /// <returns></returns>
        private static bool GetConnectionString(out SqlConnectionStringBuilder scsb)
        {
            RegistryKey reg32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            var api1Subkey = reg32.OpenSubKey(REGPATH, false);
            if (api1Subkey != null)
            {
                // Each missing value falls back to "?", so a key that exists but lacks values
                // still returns true, and the failure only shows up when the connection is opened.
                string datenbankname = api1Subkey.GetValue("Datenbankname", "?").ToString();
                string server = api1Subkey.GetValue("Server", "?").ToString();
                string pw = api1Subkey.GetValue("SQLPw", "?").ToString();
                string usr = api1Subkey.GetValue("SQLUser", "?").ToString();

                scsb = new SqlConnectionStringBuilder();
                scsb.UserID = usr;
                scsb.Password = pw;
                scsb.DataSource = server;
                scsb.InitialCatalog = datenbankname;
                // SQL Server authentication with the stored user and password instead of the
                // Windows account.
                scsb.IntegratedSecurity = false;

                return true;
            }
            scsb = null;
            return false;
        }
        public static string GetAssemblyPath()
        {
            // Directory of the process's entry assembly, not of this library.
            var assemblyLocation = System.Reflection.Assembly.GetEntryAssembly().Location;
            var serverPath = Path.GetDirectoryName(assemblyLocation);
            return serverPath;
        }


        /// <summary>
        /// Takes only the first matching row; with no match the returned object keeps its default
        /// field values, and with several matches the query has no ORDER BY, so which row wins is
        /// not fixed.
        /// </summary>
        public AnyStammData GetStammdaten()
        {
            AnyStammData ret = new AnyStammData();
            // In LIKE the underscore matches any single character, so the second condition
            // requires at least one character before APPUSER at the end of EPHARMUser.
            using (SqlCommand cmdIDF = new SqlCommand(@"SELECT DFUArgeGHKennung, DFUArgeApoIDF, EPHARMUser, EPHARMPassword
                       FROM Person INNER JOIN PersonLieferant ON Person.PersonCode = PersonLieferant.PersonCode
                       WHERE AnzeigeName LIKE '%HERBA%' AND EPHARMUser LIKE '%_APPUSER'", _conn))
            {
                using (SqlDataReader sdr = cmdIDF.ExecuteReader())
                {
                    if (sdr.Read())
                    {
                        ret.IDF = sdr["DFUArgeApoIDF"].ToString();
                        ret.User = sdr["EPHARMUser"].ToString();
                        ret.Password = sdr["EPHARMPassword"].ToString();
                    }
                }
            }
            return ret;
        }

        public static object obj_lck_Stammdaten = new object();
        /// <summary>
        /// Ermittle die Daten des Rezeptes - übergebe die Ergebnisse in data.OUT_Data
        /// </summary>
        /// <param name="data"></param>
        public void GetPositionData(AnyParamData data)
        {
            // The schema dump needs an open _conn and runs only when a log delegate is set;
            // without one the flag stays false and the dump is attempted again on a later call
            // that has a delegate.
            if (!SchemaQueried && SchreibeLog != null)
            {
                // Ausgabe des Tabellen-Schemata
                SchreibeLog(GetTableSchema("Person") + "\r\n");
                SchreibeLog(GetTableSchema("PersonKontakt") + "\r\n");
                SchreibeLog(GetTableSchema("PersonLieferant") + "\r\n");
                SchreibeLog(GetTableSchema("Rezept") + "\r\n");
                SchreibeLog(GetTableSchema("VerkaufPosition") + "\r\n");
                SchreibeLog(GetTableSchema("ProduktionMischungPosition") + "\r\n");
                SchemaQueried = true;
            }



            // Any earlier result in data.OUT_Data is replaced, not extended.
            data.OUT_Data = new List<AnyLineData>();
            // The first UNION branch returns normal sale positions (MagId NULL); the second
            // returns one row per mixture component with a non-NULL quantity, prefixed "[Mag] ".
            // UNION also removes identical rows. The person is outer-joined by SVNr and restricted
            // to active status, and only PositionTyp M or A survives. For Telefon, ascending
            // PersonKontaktArtCode puts MOBIL before TELEFON, then the most recently changed entry
            // wins.
            using (SqlCommand ora_cmd = new SqlCommand(@"
                          SELECT x.*,
                          Titel, Vorname, Nachname, SVNr, 
	                              REPLACE(PersonCode, 'K', '') as Kundennummer, 
	                              (SELECT TOP 1 Bezeichnung FROM PersonKontakt (NOLOCK) WHERE PersonKontaktArtCode IN('TELEFON', 'MOBIL') AND PersonCode = Person.PersonCode ORDER BY PersonKontaktArtCode ASC, ISNULL(LogUpdateDate,LogInsertDate) DESC) as Telefon,
	                              (SELECT TOP 1 Bezeichnung FROM PersonKontakt (NOLOCK) WHERE PersonKontaktArtCode IN('EMAIL') AND PersonCode = Person.PersonCode ORDER BY ISNULL(LogUpdateDate,LogInsertDate) DESC) as EMail
                          FROM
                          (
	                          SELECT 
	                          RZ.Datum, RZ.RezeptNummer, PosCode,
	                          RZ.RezeptId, RZ.RezeptTyp, RZ.SVNrPatient,
	                          RZ.SgVignette, 
	                          VerkaufPositionID, VerkaufId, PositionTyp, MagId, 
	                          Position, PZN, Bezeichnung, Menge, Anzahl, cast(NULL as int) as Anbruch, 'Norm' as PosTyp
	                          FROM
		                          Rezept RZ 
		                          INNER JOIN VerkaufPosition VP 
				                          ON RZ.RezeptId = VP.RezeptId
		                          LEFT JOIN Person Pers
			                              ON RZ.SVNrPatient = Pers.SVNr
		                          --LEFT JOIN Rezept RZV
	                              --  ON RZV.TaxierungRezeptId = RZ.RezeptId
	                          WHERE 
	                          RZ.RezeptNummer = @RezeptNummer
                            AND MagId IS NULL AND RZ.Datum BETWEEN @DatumVon AND @DatumBis
                            --AND (PosCode IS NULL OR RezeptTyp = 'RT' OR PosCode <> 'B')
	                          UNION 
	                          SELECT 
	                          RZ.Datum, RZ.RezeptNummer, PosCode,
	                          RZ.RezeptId, RZ.RezeptTyp, RZ.SVNrPatient,
	                          RZ.SgVignette, 
	                          VerkaufPositionID, VerkaufId, PositionTyp, MagId, 
	                          Position, PMP.PZN, '[Mag] ' + PMP.Bezeichnung as Bezeichnung, PMP.Menge, Anzahl, Anbruch, 'Mag' as PosTyp
	                          FROM
		                          Rezept RZ 
		                          INNER JOIN VerkaufPosition VP 
				                          ON RZ.RezeptId = VP.RezeptId
		                          LEFT JOIN ProduktionMischungPosition PMP 
				                          ON PMP.ProduktionMischungID = VP.MagId
		                          --LEFT JOIN Rezept RZV
	                              --  ON RZV.TaxierungRezeptId = RZ.RezeptId
	                          WHERE 
                              RZ.RezeptNummer = @RezeptNummer
	                            AND PMP.Menge IS NOT NULL AND MagId IS NOT NULL AND RZ.Datum BETWEEN @DatumVon AND @DatumBis
                              --AND (PosCode IS NULL OR RezeptTyp = 'RT' OR PosCode <> 'B')
                          )  x
                          LEFT JOIN Person ON x.SVNrPatient = Person.SVNr AND Person.Status = 'A'
                          WHERE PositionTyp IN('M', 'A') -- M = Magistrale, A = normale Auftragspositionen
                          ", _conn))
            {
                // The parameter is declared with 13 characters, the same limit passed to TopChars.
                ora_cmd.Parameters.Add("@RezeptNummer", SqlDbType.NVarChar, 13).Value = data.IN_Rezeptnummer.TopChars(13);
                ora_cmd.Parameters.Add("@SGVignetteNr", SqlDbType.NVarChar, 12).Value = "E-" + data.IN_VignetteNummer.TopChars(12);
                // The date window runs from two months before IN_Date to one month after it, and
                // both BETWEEN bounds are inclusive.
                ora_cmd.Parameters.Add("@DatumVon", SqlDbType.DateTime).Value = data.IN_Date.AddMonths(-2);
                ora_cmd.Parameters.Add("@DatumBis", SqlDbType.DateTime).Value = data.IN_Date.AddMonths(1);

                using (SqlDataReader ora_reader = ora_cmd.ExecuteReader())
                {
                    while (ora_reader.Read())
                    {
                        ApoLineData line = new ApoLineData();
                        // Added before its fields are set, so the list keeps every row in reader
                        // order.
                        data.OUT_Data.Add(line);

                        line.Datum = ora_reader.GetValue<DateTime>("Datum");
                        line.Rezeptnummer = ora_reader.GetValueLeerstring<string>("RezeptNummer");
                        line.RezeptNr = ora_reader.GetValueLeerstring<Guid>("RezeptId").ToString();
                        line.RezeptTyp = ora_reader.GetValueLeerstring<string>("RezeptTyp");
                        line.SGVignetteNr = ora_reader.GetValueLeerstring<string>("SgVignette");
                        // Strips an "E-" or "D-" prefix, so "E-1234" becomes "1234"; any other
                        // value is kept unchanged.
                        if (line.SGVignetteNr.StartsWith("E-"))
                            line.SGVignetteNr = line.SGVignetteNr.Substring("E-".Length);
                        else if (line.SGVignetteNr.StartsWith("D-"))
                            line.SGVignetteNr = line.SGVignetteNr.Substring("D-".Length);

                        // Position is read as an int and stored as text.
                        line.RezeptPosNr = ora_reader.GetValue<int>("Position").ToString();
                        line.PZN = ora_reader.GetValueLeerstring<string>("PZN").PadPZN();

                        line.PosTyp =
                            ora_reader.GetValueLeerstring<string>("PosTyp");
                        line.PosCode =
                            ora_reader.GetValueLeerstring<string>("PosCode");
                        var menge = ora_reader.GetValue<double?>("Menge");
                        var anzahl = ora_reader.GetValue<double?>("Anzahl");
                        var anbruch = ora_reader.GetValue<double?>("Anbruch");
                        // For a mixture component without Anbruch, Menge is Menge times Anzahl,
                        // for example 2.5 × 4 = 10; with Anbruch, Menge is 0 and MengeStueck is
                        // Anbruch times Anzahl, for example 3 × 2 = 6.
                        if (line.PosTyp == "Mag")
                        {
                            line.SetMagistralTyp(1, true);

                            // The query's WHERE makes Menge non-NULL for these rows, but Anzahl
                            // must also be non-NULL here, because .Value on an empty nullable
                            // throws InvalidOperationException.
                            if (anbruch == null)
                                line.Menge = (decimal)menge.Value * (decimal)anzahl.Value;
                            else
                            {
                                line.Menge = 0;
                                line.MengeStueck = (decimal)anbruch.Value * (decimal)anzahl.Value;
                            }
                        }
                        else
                        {
                            line.SetMagistralTyp(0, false);

                            // Normal positions take only Anzahl as the quantity; their Menge
                            // column is ignored.
                            line.Menge = (decimal)anzahl.Value;
                        }

                        // These columns come from the outer join, so they are NULL in the result
                        // when no active person matches the patient's SVNr.
                        line.SVNr = ora_reader.GetValueLeerstring<string>("SVNr");
                        line.Titel = ora_reader.GetValueLeerstring<string>("Titel");
                        line.Vorname = ora_reader.GetValueLeerstring<string>("Vorname");
                        line.Nachname = ora_reader.GetValueLeerstring<string>("Nachname");
                        line.KundeNr = ora_reader.GetValueLeerstring<string>("Kundennummer");
                        line.Telefon = ora_reader.GetValueLeerstring<string>("Telefon");
                        line.EMail = ora_reader.GetValueLeerstring<string>("EMail");
                    }
                }
            }
            //Testfall Rezept und RezVermerk 
            if (data.OUT_Data.Any(n => ((ApoLineData)n).RezeptTyp == "RT"))
            {
                // When an "RT" row exists, every "RV" row is removed and "B" rows stay regardless
                // of the flag; the casts hold because the list was filled only with ApoLineData
                // above.
                data.OUT_Data.RemoveAll(n => ((ApoLineData)n).RezeptTyp == "RV");
            }
            else
            {
                // Without any "RT" row, "RV" rows remain and "B" rows are removed unless
                // MitBesorgerZeilenBeiRV is set.
                if (!MitBesorgerZeilenBeiRV)
                    data.OUT_Data.RemoveAll(n => ((ApoLineData)n).PosCode == "B");
            }
        }
        #endregion

        public void DeInit()
        {
            // _conn is set to null afterwards, so a second call does nothing; any query method
            // used after this needs a new Init.
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }
        public void Dispose()
        {
            // Disposing only closes the connection through DeInit.
            DeInit();
        }

        /// <summary>
        /// Instance wrappers that forward to the static Kunde helpers.
        /// </summary>
        public Kunde HelperCreateKunde(AnyLineData line)
        {
            return CreateKunde(line);
        }
        public static Kunde CreateKunde(AnyLineData line)
        {
            Kunde kd = new Kunde();
            UpdateKundenfields(line, kd);
            return kd;
        }
        public void HelperUpdateKunde(AnyLineData line, Kunde kd)
        {
            UpdateKunde(line, kd);
        }
        static private void UpdateKundenfields(AnyLineData line, Kunde kd)
        {
            // KundenNummer is copied as it is and can stay null. Titel, Vorname, Telefon, Mail and
            // SVNr are null-replaced and trimmed, while Nachname, Strasse, PLZ and Ort are only
            // null-replaced, so their surrounding spaces are kept.
            kd.KundenNummer = line.KundeNr;
            kd.Titel = (line.Titel ?? "").Trim();
            kd.Vorname = (line.Vorname ?? "").Trim();
            kd.Nachname = line.Nachname ?? "";
            kd.Strasse = line.Strasse ?? "";
            kd.PLZ = line.PLZ ?? "";
            kd.Ort = line.Ort ?? "";
            kd.Telefon = (line.Telefon ?? "").Trim();
            kd.Mail = (line.EMail ?? "").Trim();
            kd.SVNr = (line.SVNr ?? "").Trim();
        }
        public static void UpdateKunde(AnyLineData line, Kunde kd)
        {
            UpdateKundenfields(line, kd);
        }

        public string GetShortName()
        {
            // Fixed label that TestAPO puts into its error message.
            return "Scan2";
        }
        public string GetShortNameDoublePoint()
        {
            return "Scan: ";
        }
    } // class ApoConnection
} // namespace
