/*
 * Builds and checks a practice copy of the application database, a second database whose name is
 * the real one plus "_Ueb". ExistsUebungsDB reports whether that copy holds data and whether it is
 * in use. CreateUebungsDB first checks that both databases have the same version. Inside one
 * serializable transaction it then empties the copy's tables in reverse order and refills them
 * from the real database, using INSERT…SELECT statements generated from column metadata. It
 * overwrites the name, address and licence in Parameter and finally writes the UebungsInfo row.
 * Progress goes out through three events, and Cancel stops the copy between statements.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;
using DAL.ViewKlassen;

namespace DAL
{
    public class DUebungsModusCreate
    {
        public const string UEBSUFFIX = "_Ueb";

        public delegate void IntEventHandler(int iProgress);

        /// <summary>
        /// The events are raised on the thread running CreateUebungsDB, and only when a handler is
        /// attached.
        /// </summary>
        public event IntEventHandler ReportMax;
        public event IntEventHandler ReportCurr;
        public event IntEventHandler ReportFinished;

        public class ExistsUebungsDBResult
        {
            public ExistsUebungsDBResult(string datum, bool befuellt, bool inVerwendung)
            {
                Datum = datum;
                Befuellt = befuellt;
                DBInVerwendung = inVerwendung;
            }

            public string Datum { get; set; }
            public bool Befuellt { get; set; }
            public bool DBInVerwendung { get; set; }
        }

        public static ExistsUebungsDBResult ExistsUebungsDB()
        {
            // The practice database is reached by appending the suffix to the catalog of the
            // ProgAdmin connection string.
            SqlConnectionStringBuilder bConnString = new SqlConnectionStringBuilder(ViewAccess.GetConnProgAdmin());
            bConnString.InitialCatalog = bConnString.InitialCatalog + UEBSUFFIX;

            using (SqlConnection c = new SqlConnection(bConnString.ConnectionString))
            {
                c.Open();
                using (SqlCommand cmBelegDatum = new SqlCommand("SELECT TOP 1 Datum FROM Beleg ORDER BY Datum DESC"))
                {
                    cmBelegDatum.Connection = c;
                    // This is null when Beleg has no rows.
                    object oBelegDatum = cmBelegDatum.ExecuteScalar();

                    // Runs the cleanup procedure before the count below, so the count sees
                    // ClientAliveSystem after that procedure's changes.
                    cmBelegDatum.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
                    cmBelegDatum.ExecuteNonQuery();

                    cmBelegDatum.CommandText = "SELECT COUNT(*) FROM ClientAliveSystem WHERE Scan = 0";
                    // Any row with Scan = 0 marks the copy as in use.
                    bool bDBInVerwendung = (int)cmBelegDatum.ExecuteScalar() > 0;

                    cmBelegDatum.CommandText = "SELECT Dirty FROM UebungsInfo";
                    object oIsDirty = cmBelegDatum.ExecuteScalar();
                    // A NULL Dirty or an empty UebungsInfo gives a non-bool result, which counts
                    // as not dirty.
                    bool bIsDirty = oIsDirty is bool && ((bool)oIsDirty) == true;

                    // Befuellt is true only when there is a Beleg date and the copy is not dirty.
                    // An empty Beleg table, or a dirty copy even with rows, returns ("", false,
                    // inUse).
                    if (oBelegDatum is DateTime && !bIsDirty)
                        return new ExistsUebungsDBResult(((DateTime)oBelegDatum).ToDateString(), true, bDBInVerwendung);
                    else
                        return new ExistsUebungsDBResult("", false, bDBInVerwendung);
                }
            }
        }

        /// <summary>
        /// Returns false and sets ErrorMessage on a version mismatch or any exception. A cancelled
        /// run still returns true.
        /// </summary>
        public bool CreateUebungsDB(bool bIsRegistered)
        {
            try
            {
                SqlConnectionStringBuilder bConnString = new SqlConnectionStringBuilder(ViewAccess.GetConnProgAdmin());
                String realDB = bConnString.InitialCatalog;
                bConnString.InitialCatalog = bConnString.InitialCatalog + UEBSUFFIX;
                String uebDB = bConnString.InitialCatalog;

                string sRealVersion;
                string sUebVersion;

                // Both versions are read on one ProgAdmin connection through three-part names.
                using (SqlConnection c = new SqlConnection(ViewAccess.GetConnProgAdmin()))
                {
                    c.Open();

                    using (SqlCommand cmVersion = new SqlCommand("SELECT VersionsNummer FROM " + realDB + ".dbo.DBVersion"))
                    {
                        cmVersion.Connection = c;
                        sRealVersion = cmVersion.ExecuteScalar() as string;
                    }

                    using (SqlCommand cmVersion = new SqlCommand("SELECT VersionsNummer FROM " + uebDB + ".dbo.DBVersion"))
                    {
                        cmVersion.Connection = c;
                        sUebVersion = cmVersion.ExecuteScalar() as string;
                    }
                }

                // The version strings are compared as they are, so a null on one side only counts
                // as different. The method stops before anything is changed.
                if (sRealVersion != sUebVersion)
                {
                    ErrorMessage = "Die Datenbankversion der Übungsdatenbank ist abweichend!";
                    return false;
                }

                // This list sets the copy order, and the delete phase reverses it.
                List<String> lTablesToCopy = new List<string>();
                lTablesToCopy.Add("TemporaryScan");
                lTablesToCopy.Add("Benutzer");
                lTablesToCopy.Add("Kunde");
                lTablesToCopy.Add("Lieferant");
                lTablesToCopy.Add("Suchtmittel");
                lTablesToCopy.Add("StaerkeStueck");
                lTablesToCopy.Add("SubstanzUmrechnung");
                lTablesToCopy.Add("TemporaryCheckDisable");
                lTablesToCopy.Add("TempLockTable");
                lTablesToCopy.Add("PZNBarcode");
                lTablesToCopy.Add("Parameter");
                lTablesToCopy.Add("Beleg");
                lTablesToCopy.Add("Position");
                lTablesToCopy.Add("Abschluss");
                lTablesToCopy.Add("Protokoll");
                lTablesToCopy.Add("DokumentZuordnung");
                lTablesToCopy.Add("DokumentDBInfo");
                lTablesToCopy.Add("Dokument");
                lTablesToCopy.Add("GestohlenInfo");

                if (ReportMax != null)
                    ReportMax(lTablesToCopy.Count * 2);

                int iCurr = 0;

                using (SqlConnection c = new SqlConnection(ViewAccess.GetConnProgAdmin()))
                {
                    c.Open();
                    // All deletes and inserts commit together. If an exception leaves the using
                    // block before Commit, disposing the uncommitted SqlTransaction rolls
                    // everything back.
                    using (SqlTransaction st = c.BeginTransaction(IsolationLevel.Serializable))
                    {
                        List<string> lStmts = new List<string>();

                        List<string> lTablesReversed = new List<String>(lTablesToCopy);
                        lTablesReversed.Reverse();

                        // In reverse, GestohlenInfo is emptied first and TemporaryScan last.
                        // Position, Beleg and Dokument each get their ReorgFlag update just before
                        // their DELETE.
                        foreach (string sTable in lTablesReversed)
                        {
                            if (sTable == "Position")
                                lStmts.Add("UPDATE " + uebDB + ".dbo.Position SET ReorgFlag = 1 WHERE ReorgFlag = 0");
                            if (sTable == "Beleg")
                                lStmts.Add("UPDATE " + uebDB + ".dbo.Beleg SET ReorgFlag = 1 WHERE ReorgFlag = 0");
                            if (sTable == "Dokument")
                                lStmts.Add("UPDATE " + uebDB + ".dbo.Dokument SET ReorgFlag = 1 WHERE ReorgFlag = 0");

                            lStmts.Add(GetDeleteStmt(uebDB, sTable));
                        }

                        foreach (string sTable in lStmts)
                        {
                            // Cancel is checked only between statements, so a statement already
                            // running completes.
                            if (_Cancel)
                                break;

                            using (SqlCommand cm = new SqlCommand())
                            {
                                cm.CommandText = sTable;
                                cm.Transaction = st;
                                cm.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;

                                cm.Connection = c;
                                cm.ExecuteNonQuery();

                                if (ReportCurr != null)
                                    ReportCurr(++iCurr);
                            }
                        }

                        lStmts.Clear();
                        // Statements are built per table, then executed and reported before the
                        // next table is taken.
                        foreach (string sTable in lTablesToCopy)
                        {
                            if (_Cancel)
                                break;
                            lStmts.AddRange(GetInsertStmt(realDB, uebDB, sTable));
                            if (sTable == "TemporaryScan")
                            {
                                // After TemporaryScan is copied, one changeset row records its
                                // highest LastChanged as bigint (0 when the table is empty) and
                                // its row count.
                                lStmts.Add("INSERT INTO " + uebDB + ".dbo.TemporaryScanChangeset(Changeset, Zeilen)\r\nSELECT Coalesce(Max(Cast(LastChanged as bigint)),0), COUNT(*) FROM " + uebDB + ".dbo.TemporaryScan");
                            }
                            if (sTable == "Parameter")
                            {
                                // Parameter is overwritten after its copy; Lizenz becomes '2340'
                                // only when bIsRegistered is true, otherwise ''.
                                if (bIsRegistered)
                                    lStmts.Add("UPDATE " + uebDB + ".dbo.Parameter SET Name = 'Übungsapotheke', Straße = 'Übungsstraße 47', Ort = '2340 Übungsdorf', Lizenz = '2340'");
                                else
                                    lStmts.Add("UPDATE " + uebDB + ".dbo.Parameter SET Name = 'Übungsapotheke', Straße = 'Übungsstraße 47', Ort = '2340 Übungsdorf', Lizenz = ''");
                            }

                            foreach (String sTableStmt in lStmts)
                            {
                                using (SqlCommand cm = new SqlCommand())
                                {
                                    cm.Transaction = st;
                                    cm.CommandText = sTableStmt;
                                    cm.CommandTimeout = DALFixwerte.LONG_SQLCOMMANDTIMEOUT;

                                    cm.Connection = c;
                                    cm.ExecuteNonQuery();
                                }
                            }

                            if (ReportCurr != null)
                                ReportCurr(++iCurr);

                            lStmts.Clear();
                        }

                        // This also runs after Cancel, with _Cancel as the Dirty flag. A
                        // cancelled, partly filled copy is committed with Dirty = 1, and
                        // ExistsUebungsDB then reports it as not filled.
                        SetUebungsInfo(uebDB, c, st, _Cancel);

                        st.Commit();
                    }
                }

                // ReportFinished is raised with -1 after a cancel too.
                if (ReportFinished != null)
                    ReportFinished(-1);

                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Replaces the contents of UebungsInfo with a single row: UebungsDatenbank 1 and Dirty
        /// taken from bDirty.
        /// </summary>
        private static void SetUebungsInfo(String TODB, SqlConnection cn, SqlTransaction st, Boolean bDirty)
        {
            using (SqlCommand cm = new SqlCommand())
            {
                cm.Transaction = st;
                cm.Connection = cn;
                cm.CommandText = "DELETE FROM " + TODB + ".dbo.UebungsInfo";
                cm.ExecuteNonQuery();
                cm.CommandText = "INSERT INTO " + TODB + ".dbo.UebungsInfo(UebungsDatenbank, Dirty) VALUES(1, " + (bDirty ? "1" : "0") + ")";
                cm.ExecuteNonQuery();
            }
        }

        public void Cancel()
        {
            _Cancel = true;
        }

        /// <summary>
        /// Nothing resets this flag. After Cancel, later CreateUebungsDB calls on the same instance
        /// skip every delete and copy and only mark the copy dirty.
        /// </summary>
        private Boolean _Cancel
        {
            get;
            set;
        }

        private static string GetDeleteStmt(string toDB, string strTable)
        {
            return "DELETE FROM " + toDB + ".dbo." + strTable;
        }

        /// <summary>
        /// Reads the column list from sys.columns over a separate GetConn connection, outside the
        /// copy transaction. For a table with ID (identity), Name and a timestamp column, it
        /// returns IDENTITY_INSERT ON, "INSERT INTO ueb.dbo.T(ID, Name) SELECT ID, Name FROM
        /// real.dbo.T" and IDENTITY_INSERT OFF.
        /// </summary>
        private static List<string> GetInsertStmt(string fromDB, string toDB, string strTable)
        {
            bool bIsIdentity = false;
            List<String> sList = new List<string>();
            List<String> sColumns = new List<string>();

            using (SqlConnection c = new SqlConnection(ViewAccess.GetConn()))
            {
                c.Open();
                using (SqlCommand cm = new SqlCommand())
                {
                    cm.CommandText =
                        "SELECT c.*, cast(c.system_type_id as int) as systype from sys.columns c where object_id = (SELECT Object_ID FROM sys.tables where name = @TableName)";
                    cm.Parameters.AddWithValue("@TableName", strTable);
                    cm.Connection = c;
                    using (SqlDataReader dr = cm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // One identity column is enough to wrap the insert in IDENTITY_INSERT
                            // ON and OFF.
                            bIsIdentity |= dr.GetValue<bool>("is_identity");
                            // Timestamp columns cannot take explicit values, so the server fills
                            // them in the copy.
                            if (dr.GetValue<int>("systype") != 189) // 189: timestamp
                            {
                                sColumns.Add(dr.GetValue<String>("name"));
                            }
                        }
                    }
                }
            }

            if (bIsIdentity)
                sList.Add("SET IDENTITY_INSERT " + toDB + ".dbo." + strTable + " ON");

            string sInsert = "INSERT INTO " + toDB + ".dbo." + strTable + "(";
            string sColumnList = "";
            foreach (string sSpalte in sColumns)
            {
                sColumnList += sSpalte + ", ";
            }
            // Removes the trailing separator; "ID, Name, " becomes "ID, Name".
            sColumnList = sColumnList.TrimEnd(new char[] { ' ', ',' });
            // The same list is used for both target and source, so values match columns by
            // position.
            sInsert += sColumnList + ") SELECT " + sColumnList + " FROM " + fromDB + ".dbo." + strTable;
            sList.Add(sInsert);

            if (bIsIdentity)
                sList.Add("SET IDENTITY_INSERT " + toDB + ".dbo." + strTable + " OFF");

            return sList;
        }

        public string ErrorMessage
        {
            get;
            set;
        }
    }
}
