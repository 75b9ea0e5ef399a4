/*
 * Reads and writes settings, locks, download and backup bookkeeping in SQL Server, and runs
 * server-level database administration. Methods that take a SqlConnection, and often a
 * SqlTransaction, run inside the caller's open connection and transaction. The other methods open
 * their own short-lived connection from Fixwerte.GetConnString. The update-lock methods coordinate
 * through ClientAliveSystem rows: IsUserInDBActive checks for other clients and can register this
 * process, and the ClearOwn/ClearAll methods remove those registrations. The restore, attach,
 * detach and permission helpers are meant to be chained by the caller, for example restoring a
 * database and then calling RepairUserPermissions on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace SuchtmittelnachweisService.DAL
{
    public static class DB
    {
        /// <summary>
        /// Returns true if other clients are registered in either database, checking the flag-false
        /// connection first. || stops early, so when the first check finds clients the second
        /// database is neither checked nor locked. When the first check finds none, both checks
        /// run, and with bLock each database gets its own lock row.
        /// </summary>
        public static bool IsUserInDBActive(bool bLock)
        {
            return IsUserInDBActiveImpl(false, bLock) || IsUserInDBActiveImpl(true, bLock);
        }



        /// <summary>
        /// Uses the caller's open connection and transaction. TOP 1 without ORDER BY takes
        /// whichever row the server returns first. A missing row makes ExecuteScalar return null,
        /// and a NULL column returns DBNull; neither is a bool, so both give false.
        /// </summary>
        public static bool GetDisableSGERez(SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "SELECT TOP 1 DisableSGERez FROM Parameter";
                object o = cmd.ExecuteScalar();
                if (o is bool)
                    return (bool)o;

                return false;
            }
        }


        /// <summary>
        /// Same pattern as GetDisableSGERez: any non-bool result, including no row or NULL, falls
        /// back to false.
        /// </summary>
        public static bool GetDisableSGSchein(SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "SELECT TOP 1 DisableSGSchein FROM Parameter";
                object o = cmd.ExecuteScalar();
                if (o is bool)
                    return (bool)o;

                return false;
            }
        }


        /// <summary>
        /// Same pattern as GetDisableSGERez, for the DisableSGScheinSharp column; any non-bool
        /// result gives false.
        /// </summary>
        public static bool GetDisableSGScheinSharp(SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "SELECT TOP 1 DisableSGScheinSharp FROM Parameter";
                object o = cmd.ExecuteScalar();
                if (o is bool)
                    return (bool)o;

                return false;
            }
        }



        /// <summary>
        /// Returns -1 when there is no row, the column is NULL, or it is not an int. Callers can
        /// use that value to tell that no number has been stored yet.
        /// </summary>
        public static int GetLastProcessedSGERezeptNr( SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "SELECT TOP 1 SGERezeptNr FROM Parameter";
                object o = cmd.ExecuteScalar();
                if (o is int)
                    return (int)o;

                return -1;
            }
        }



        /// <summary>
        /// The table name is pasted into the statement text as given, so it must be a valid table
        /// name. The statement runs without a transaction on the caller's open connection.
        /// </summary>
        internal static void UpdateStatistics(SqlConnection cn, string strTableName)
        {
            using (SqlCommand comm = new SqlCommand())
            {
                comm.Connection = cn;
                comm.CommandText = "UPDATE STATISTICS " + strTableName + " WITH FULLSCAN";
                comm.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns an empty string rather than null when the row is missing or the column is NULL.
        /// </summary>
        public static string GetSGERezConn(SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "SELECT TOP 1 SGERezConn FROM Parameter";
                object o = cmd.ExecuteScalar();
                if (o is string)
                    return (string)o;

                return "";
            }
        }




        /// <summary>
        /// Returns -1 when the row is missing or the value is not an int, for example when it is
        /// NULL.
        /// </summary>
        public static int GetWawiTyp(SqlConnection cn, SqlTransaction st)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "SELECT TOP 1 WawiTyp FROM Parameter";
                object o = cmd.ExecuteScalar();
                if (o is int)
                    return (int)o;

                return -1;
            }
        }


        /// <summary>
        /// The UPDATE has no WHERE clause, so it writes the number into every row of Parameter. The
        /// readers above take only TOP 1.
        /// </summary>
        public static void UpdateLastProcessedSGERezeptNr(SqlConnection cn, SqlTransaction st, int id)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = st;
                cmd.CommandText = "UPDATE Parameter SET SGERezeptNr = @SGERezeptNr";
                SqlParameter p;

                p = cmd.Parameters.Add("@SGERezeptNr", SqlDbType.Int);
                p.Value = id;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// cn must already be open. The procedure runs inside a transaction that is always rolled
        /// back, so any data it changes is discarded. Only the work the server keeps after the
        /// rollback remains.
        /// </summary>
        internal static void WarmupCache(SqlConnection cn)
        {
            using (SqlTransaction tr = cn.BeginTransaction())
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = cn;
                cmd.Transaction = tr;


                // Rolling back instead of committing keeps the warm-up from leaving changes in the
                // database.
                cmd.CommandText = "exec spWarmupCache";
                cmd.ExecuteNonQuery();
                tr.Rollback();
            }
        }

        /// <summary>
        /// The flag picks connection string 2 when true and 1 when false. The method first commits
        /// a cleanup in its own connection. It then counts clients in a second connection, so the
        /// cleanup is already visible to the count.
        /// </summary>
        private static bool IsUserInDBActiveImpl(bool bUebungsmodus, bool bLock)
        {
            int i_ubung_nr = bUebungsmodus ? 2 : 1;

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(i_ubung_nr, false)))
            {
                cn.Open();
                using (SqlTransaction st = cn.BeginTransaction())
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = cn;
                    cmd.Transaction = st;
                    // Committed separately, so stale rows stay removed even when the count below
                    // leads to an early return that rolls back the second transaction.
                    cmd.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
                    cmd.ExecuteNonQuery();

                    st.Commit();
                }
            }

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(i_ubung_nr, false)))
            {
                cn.Open();
                using (SqlTransaction st = cn.BeginTransaction())
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = cn;
                    cmd.Transaction = st;

                    // In LIKE, _ matches any single character. Rows whose Node contains UPD with
                    // at least one character on each side are excluded from the count, which
                    // leaves the count of other clients.
                    cmd.CommandText = "SELECT COUNT(*) FROM ClientAliveSystem WHERE Node NOT LIKE '%_UPD_%'";
                    int iClientUpdate = (int)cmd.ExecuteScalar();


                    // A count of 0 means no other clients. The method then returns false, after
                    // optionally registering this process. Any other count returns true without
                    // registering.
                    if (iClientUpdate == 0)
                    {
                        if (bLock)
                        {
                            // Registers this process in ClientAliveSystem. The transaction is
                            // committed only on this path; on the others the using block disposes
                            // it uncommitted.
                            cmd.CommandText = "exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan";
                            SqlParameter p;
                            p = cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50);
                            p.Value = Guid.NewGuid().ToString();

                            p = cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25);
                            // The Node carries the _UPD_ marker, so the count above excludes this
                            // registration later. For example, machine SRV01 with process id 4312
                            // gives SRV01_UPD_4312.
                            p.Value = Environment.MachineName + "_UPD_" + Process.GetCurrentProcess().Id;

                            p = cmd.Parameters.Add("@KillOther", SqlDbType.Bit);
                            p.Value = false;

                            p = cmd.Parameters.Add("@Scan", SqlDbType.Bit);
                            p.Value = false;

                            cmd.ExecuteNonQuery();
                            st.Commit();
                        }

                        return false;
                    }

                    else
                        return true;
                }
            }
        }




        /// <summary>
        /// Passes only the machine name, without process id, to the delete procedure. Any
        /// exception, including a failed connection, is swallowed, so the caller is never told
        /// whether the lock was cleared.
        /// </summary>
        public static void ClearOwnUpdateTransaction(bool bUebungsmodus)
        {
            try
            {
                // true selects connection string 2, false selects 1, matching
                // IsUserInDBActiveImpl.
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(bUebungsmodus ? 2 : 1, false)))
                {
                    cn.Open();
                    using (SqlTransaction st = cn.BeginTransaction())
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Transaction = st;
                            cmd.Connection = cn;

                            cmd.CommandText = "exec spClientAliveSystem_DeleteDBUpdLock @Node";

                            SqlParameter p;
                            p = cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25);
                            p.Value = Environment.MachineName;

                            cmd.ExecuteNonQuery();
                        }
                        st.Commit();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Holds one download check record as read by GetLastDownloadInfo and written by
        /// SetLastDownloadInfo.
        /// </summary>
        public class DDownloadInfo
        {
            public int DownloadInfoId { get; set; }
            public char Typ { get; set; }
            public long FileSize { get; set; }
            public DateTime LastModifiedDate { get; set; }
            public DateTime CheckedTime { get; set; }
            public string ResultText { get; set; }
        }

        /// <summary>
        /// Filled only in part by each reader. GetBackupHistory sets DBName and LastBackup;
        /// GetSicherungsstreckeToDo sets DBName, the two paths and the history number.
        /// </summary>
        public class DBBackupStatus
        {
            public string DBName { get; set; }
            public DateTime? LastBackup { get; set; }
            public DateTime? DBCreateDate { get; set; }
            public string FromPath { get; set; }
            public string ToPath { get; set; }
            public int SicherungsstreckeHistoryNr { get; set; }
        }

        /// <summary>
        /// Built by GetBackupSettings. The Kennwort property holds the decrypted password, or an
        /// empty string when none is stored.
        /// </summary>
        public class BackupSettings
        {
            public DateTime? Time { get; set; }
            public string Path { get; set; }
            public int Generations { get; set; }

            public bool SicherungsstreckeAktiv { get; set; }
            public string SicherungsstreckePfad { get; set; }
            public string SicherungsstreckeBenutzer { get; set; }
            public string SicherungsstreckeKennwort { get; set; }
        }

        /// <summary>
        /// Describes one backup file found by GetBackupFiles. Only Name is set there, and the other
        /// fields are filled by Parse.
        /// </summary>
        public class DSQLBackupFile
        {
            public bool Parsed { get; set; }
            public string Name { get; set; }
            public string DBName { get; set; }
            public string DateTime_String { get; set; }
            public DateTime DateTime_DateTime { get; set; }

            /// <summary>
            /// Splits Name on the separator into exactly two parts and strips a case-sensitive .bak
            /// suffix. It then parses the rest with the given format under de-DE culture. For
            /// separator "#", the name Apo#X.bak gives DBName Apo and DateTime_String X, and then X
            /// must match the format. Parse does not set Parsed. On failure, fields set before the
            /// failing step, such as DBName, keep their new values.
            /// </summary>
            public bool Parse(string SEPERATOR, string DT_FORMATSTRING)
            {
                string[] words = Name.Split(new string[] { SEPERATOR }, StringSplitOptions.None);
                // A name without the separator gives one part, and a name with it twice gives
                // three; both are rejected.
                if (words.Length != 2)
                    return false;

                DBName = words[0];

                if (words[1].EndsWith(".bak"))
                    words[1] = words[1].Substring(0, words[1].Length - 4); //remove .bak
                else
                    return false;
                DateTime_String = words[1];
                DateTime dt;
                // Fixed German culture, so parsing month or day names in the format does not
                // depend on the machine's culture.
                CultureInfo ci = new CultureInfo("de-DE");
                if (!DateTime.TryParseExact(DateTime_String, DT_FORMATSTRING, ci, DateTimeStyles.None, out dt))
                    return false;
                DateTime_DateTime = dt;

                return true;
            }
        }

        /// <summary>
        /// Groups one database with its data file and log file, as built by GetSQLDatabases.
        /// </summary>
        public class DSQLDatabase
        {
            public string Name { get; set; }
            public string MdfPath { get; set; }
            public string LdfPath { get; set; }
            public string MdfName { get; set; }
            public string LdfName { get; set; }
        }

        /// <summary>
        /// Names containing a space or a semicolon are rejected with a console message instead of
        /// an exception. Other names are bracket-quoted with ] doubled, so a]b becomes [a]]b].
        /// </summary>
        public static void DeleteDB(string name)
        {
            if (name.Contains(" ") || name.Contains(";"))
            {
                Console.WriteLine("Name enthielt ungültige Zeichen!");
                return;
            }

            // Server-level DDL uses connection string 4 with the true flag, like the other
            // administration methods.
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("DROP DATABASE [" + name.Replace("]", "]]") + "]"))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                    Console.WriteLine("OK");
                }
            }
        }



        /// <summary>
        /// Passes % as the node to the same delete procedure that ClearOwnUpdateTransaction uses.
        /// It returns the row count ExecuteNonQuery reports, or 0 when any exception occurs, so a
        /// failure and an empty table give the same result.
        /// </summary>
        public static int ClearAllUpdTransactions(bool bUebungsmodus)
        {
            try
            {
                int ubungsNr = bUebungsmodus ? 2 : 1;
                int rows = 0;

                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(ubungsNr, false)))
                {
                    cn.Open();
                    using (SqlTransaction st = cn.BeginTransaction())
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Transaction = st;
                            cmd.Connection = cn;

                            cmd.CommandText = "exec spClientAliveSystem_DeleteDBUpdLock @Node";

                            SqlParameter p;
                            p = cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25);
                            p.Value = "%";

                            rows = cmd.ExecuteNonQuery();
                        }
                        st.Commit();
                    }
                }

                return rows;
            }
            catch
            {
            }

            return 0;
        }




        /// <summary>
        /// Asks SQL Server for the machine name it runs on. IsProgramRunningOnServer compares this
        /// name with the local one.
        /// </summary>
        public static string GetSQLHostName()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('MachineName')", cn))
                {
                    return cmd.ExecuteScalar().ToString();
                }
            }
        }




        /// <summary>
        /// Builds CREATE DATABASE ... FOR ATTACH from literals. The name is bracket-quoted with ]
        /// doubled and the paths are quoted with ' doubled, so O'Brien.mdf becomes 'O''Brien.mdf'.
        /// </summary>
        public static void AttachDB(string strDBName, string strMDF, string strLDF)
        {
            List<DSQLDatabase> lst = new List<DSQLDatabase>();

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();

                string strAttach = "CREATE DATABASE [" + strDBName.Replace("]", "]]") + "] ON PRIMARY ( FILENAME = '" + strMDF.Replace("'", "''") + "') LOG ON ( FILENAME = '" + strLDF.Replace("'", "''") + "' ) FOR ATTACH";

                using (SqlCommand cmd = new SqlCommand(strAttach, cn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Switching to SINGLE_USER WITH ROLLBACK IMMEDIATE first rolls back and disconnects other
        /// sessions. Without that step, sp_detach_db fails while the database is in use.
        /// </summary>
        public static void DetachDB(string strDBName)
        {
            List<DSQLDatabase> lst = new List<DSQLDatabase>();

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand("ALTER DATABASE [" + strDBName.Replace("]", "]]") + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE"))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand("EXEC master.dbo.sp_detach_db @DBName"))
                {
                    cmd.Connection = cn;
                    SqlParameter pName;
                    pName = cmd.Parameters.Add("@DBName", SqlDbType.NVarChar, 255);
                    pName.Value = strDBName;

                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Reads the backup's file list, builds one MOVE clause per logical file into targetPath,
        /// then restores. It returns the full RESTORE text that was executed.
        /// </summary>
        public static string RestoreDB(string strDBName, string BackupFileName, string targetPath)
        {
            List<DSQLDatabase> lst = new List<DSQLDatabase>();

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();

                //get logical file names
                string strRestoreCmd = "";
                using (SqlCommand cmd = new SqlCommand("RESTORE FILELISTONLY FROM DISK = @Path"))
                {
                    cmd.Connection = cn;
                    SqlParameter pName;
                    pName = cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 500);
                    pName.Value = BackupFileName;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Example with database Apo, target C:\Db and files Apo_Data (type D) and
                        // Apo_Log (type L): the clauses are MOVE 'Apo_Data' TO 'C:\Db\Apo.mdf',
                        // MOVE 'Apo_Log' TO 'C:\Db\Apo_log.ldf'.
                        while (dr.Read())
                        {
                            if (strRestoreCmd != "")
                                strRestoreCmd += ", ";

                            strRestoreCmd += " MOVE '" + dr["LogicalName"].ToString().Replace("'", "''") + "' TO '" + (targetPath + "\\" + strDBName.ToString()).Replace("'", "''");
                            // Only type D becomes .mdf. Every other file type is given the
                            // _log.ldf name.
                            if (dr["Type"].ToString() == "D")
                                strRestoreCmd += ".mdf";
                            else
                                strRestoreCmd += "_log.ldf";
                            strRestoreCmd += "'";
                        }
                    }
                }

                // FILE = 1 restores the first backup set in the file. The path stays a parameter,
                // and only the database name and the MOVE clauses are written into the text.
                strRestoreCmd = "RESTORE DATABASE [" + strDBName.Replace("]", "]]") + "] FROM DISK = @Path WITH FILE = 1, " + strRestoreCmd;

                using (SqlCommand cmd = new SqlCommand(strRestoreCmd))
                {
                    cmd.Connection = cn;
                    SqlParameter pName;
                    pName = cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 500);
                    pName.Value = BackupFileName;

                    cmd.ExecuteNonQuery();
                }

                return strRestoreCmd;
            }
        }


        /// <summary>
        /// Switches the connection to the given database with USE, then remaps database users to
        /// logins there with sp_change_users_login.
        /// </summary>
        public static void RepairUserPermissions(string strDBName)
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();

                bool retry = true;
                int retries = 0;
                // Retries USE every 500 ms while the SqlException has the error code checked
                // below, for at most 50 attempts. After the 50th failure, or on an exception with
                // any other code, the loop ends without rethrowing. The remapping below then still
                // runs.
                while (retry)
                {
                    retry = false;
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand("USE [" + strDBName.Replace("]", "]]") + "]", cn))
                            cmd.ExecuteNonQuery();
                    }
                    catch (SqlException sqlex)
                    {
                        if (sqlex.ErrorCode == -2146232060)
                        {
                            Thread.Sleep(500);
                            retries++;

                            if (retries < 50)
                                retry = true;
                        }
                    }
                }

                // Databases whose name ends in _Upd skip the Prog mapping; the other two mappings
                // run for every database.
                if (!strDBName.EndsWith("_Upd"))
                {
                    using (SqlCommand cmd = new SqlCommand("exec sp_change_users_login 'Update_One', 'Prog', 'Prog'", cn))
                        cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand("exec sp_change_users_login 'Update_One', 'ProgAdmin', 'ProgAdmin'", cn))
                    cmd.ExecuteNonQuery();

                using (SqlCommand cmd = new SqlCommand("exec sp_change_users_login 'Update_One', 'Bridalin', 'Bridalin'", cn))
                    cmd.ExecuteNonQuery();
            }
        }



        /// <summary>
        /// Concatenates Name and Ort with a space, from the first row the server returns.
        /// </summary>
        public static string GetApoSummary()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand("SELECT Name + ' ' + Ort as Apo FROM Parameter", cn))
                {
                    return (string)cmd.ExecuteScalar();
                }
            }
        }


        /// <summary>
        /// Returns null when the procedure yields no row. A NULL Typ becomes a space because of the
        /// " " fallback, and ResultText is read with the Leerstring helper.
        /// </summary>
        public static DDownloadInfo GetLastDownloadInfo(char Typ)
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spGetLastDownloadInfo @Typ", cn))
                {
                    cmd.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = Typ;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return new DDownloadInfo
                            {
                                DownloadInfoId = DALH.GetValue<int>(dr, "DownloadInfoId"),
                                Typ = (DALH.GetValue<string>(dr, "Typ") ?? " ")[0],
                                FileSize = DALH.GetValue<long>(dr, "FileSize"),
                                LastModifiedDate = DALH.GetValue<DateTime>(dr, "LastModifiedDate"),
                                CheckedTime = DALH.GetValue<DateTime>(dr, "CheckedTime"),
                                ResultText = DALH.GetValueLeerstring<string>(dr, "ResultText")
                            };
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Writes every field of di through spSetLastDownloadInfo. DownloadInfoId is not passed.
        /// </summary>
        public static void SetLastDownloadInfo(DDownloadInfo di)
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spSetLastDownloadInfo @Typ, @FileSize, @LastModifiedDate, @CheckedTime, @ResultText", cn))
                {
                    cmd.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = di.Typ;
                    cmd.Parameters.Add("@FileSize", SqlDbType.Int).Value = di.FileSize;
                    cmd.Parameters.Add("@LastModifiedDate", SqlDbType.DateTime).Value = di.LastModifiedDate;
                    cmd.Parameters.Add("@CheckedTime", SqlDbType.DateTime).Value = di.CheckedTime;
                    cmd.Parameters.Add("@ResultText", SqlDbType.NVarChar, 255).Value = di.ResultText;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the Datum of the first row, or the fixed fallback value built below when there
        /// is no row, so callers always get a DateTime.
        /// </summary>
        public static DateTime GetLastDatendienstInfo()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spGetLastEingespieltenDatendienst", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return (DateTime)dr["Datum"];
                        }
                    }
                }
            }

            return new DateTime(1900, 01, 01);
        }

        /// <summary>
        /// Same pattern as GetLastDatendienstInfo, using spGetLastGestohlenInfo.
        /// </summary>
        public static DateTime GetLastGestohlenInfo()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spGetLastGestohlenInfo", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return (DateTime)dr["Datum"];
                        }
                    }
                }
            }

            return new DateTime(1900, 01, 01);
        }




        /// <summary>
        /// Returns one entry per row with only DBName and LastBackup set. LastBackup stays null
        /// when the column is NULL.
        /// </summary>
        public static List<DBBackupStatus> GetBackupHistory()
        {
            List<DBBackupStatus> l = new List<DBBackupStatus>();
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spBackup_GetBackupHistory ", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DBBackupStatus bs = new DBBackupStatus();
                            bs.DBName = DALH.GetValueLeerstring<string>(dr, "DBName");
                            bs.LastBackup = DALH.GetValue<DateTime?>(dr, "LastBackup");
                            l.Add(bs);
                        }
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Lists pending copy jobs. SicherungsstreckeHistoryNr identifies the row that
        /// FinishSicherungsstreckeHistory later updates.
        /// </summary>
        public static List<DBBackupStatus> GetSicherungsstreckeToDo()
        {
            List<DBBackupStatus> l = new List<DBBackupStatus>();
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spGetSicherungsstreckeToDo ", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DBBackupStatus bs = new DBBackupStatus();
                            bs.DBName = DALH.GetValueLeerstring<string>(dr, "DBName");
                            bs.FromPath = DALH.GetValueLeerstring<string>(dr, "FromPath");
                            bs.ToPath = DALH.GetValueLeerstring<string>(dr, "ToPath");
                            bs.SicherungsstreckeHistoryNr= DALH.GetValue<int>(dr, "SicherungsstreckeHistoryNr");
                            l.Add(bs);
                        }
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Returns null when no settings row exists. The stored password is decrypted only when it
        /// is not blank, and otherwise set to an empty string.
        /// </summary>
        public static BackupSettings GetBackupSettings()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spBackup_GetSettings ", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            BackupSettings bs = new BackupSettings();
                            bs.Path = DALH.GetValueLeerstring<string>(dr, "BackupPath");
                            bs.Time = DALH.GetValue<DateTime?>(dr, "BackupTime");
                            bs.Generations = DALH.GetValue<int>(dr, "BackupGenerations");
                            bs.SicherungsstreckeAktiv = DALH.GetValueLeerstring<bool>(dr, "SicherungsstreckeAktiv");
                            bs.SicherungsstreckePfad = DALH.GetValue<string>(dr, "SicherungsstreckePfad");
                            bs.SicherungsstreckeBenutzer = DALH.GetValue<string>(dr, "SicherungsstreckeBenutzer");
                            bs.SicherungsstreckeKennwort = DALH.GetValue<string>(dr, "SicherungsstreckeKennwort");
                            // A null, empty or whitespace value is never passed to Decrypt.
                            if (!string.IsNullOrWhiteSpace(bs.SicherungsstreckeKennwort))
                            {
                                byte[] key = new byte[32]; // KEY_PLACEHOLDER
                                byte[] iv = new byte[16]; // IV_PLACEHOLDER
                                using (RijndaelHelper h = new RijndaelHelper(key, iv))
                                {
                                    bs.SicherungsstreckeKennwort = h.Decrypt(bs.SicherungsstreckeKennwort);
                                }
                            }
                            else
                                bs.SicherungsstreckeKennwort = "";
                            return bs;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// The path is listed by a server-side procedure, so it must be reachable from the SQL
        /// Server machine. Only Name is filled; callers call Parse for the other fields.
        /// </summary>
        public static List<DSQLBackupFile> GetBackupFiles(string sPath)
        {
            List<DSQLBackupFile> lst = new List<DSQLBackupFile>();
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spBackup_GetBackupFiles @Path", cn))
                {
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DSQLBackupFile bf = new DSQLBackupFile();
                            bf.Name = DALH.GetValueLeerstring<string>(dr, "Name");
                            lst.Add(bf);
                        }
                    }
                }

            }
            return lst;
        }

        /// <summary>
        /// The catalog returns one row per file, and rows are merged into one entry per database
        /// name with a linear search. The system databases are excluded.
        /// </summary>
        public static List<DSQLDatabase> GetSQLDatabases()
        {
            List<DSQLDatabase> lst = new List<DSQLDatabase>();

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(4, true)))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand(
@"SELECT db.name as DBName, files.name as FileName, files.physical_name as FilePath, files.type_desc as Type
                                                 FROM sys.master_files files INNER JOIN sys.databases db ON db.database_id = files.database_id
                                                 WHERE db.Name NOT IN('master', 'model', 'msdb', 'tempdb')", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string DBName = DALH.GetValueLeerstring<string>(dr, "DBName");
                            string FileName = DALH.GetValueLeerstring<string>(dr, "FileName");
                            string FilePath = DALH.GetValueLeerstring<string>(dr, "FilePath");
                            string Type = DALH.GetValueLeerstring<string>(dr, "Type");
                            DSQLDatabase db = lst.FirstOrDefault((n) => n.Name == DBName);
                            if (db == null)
                            {
                                db = new DSQLDatabase();
                                db.Name = DBName;
                                lst.Add(db);
                            }

                            // Only ROWS and LOG files are kept, and other file types are ignored.
                            // If a database has several data files, the last one read is the one
                            // stored.
                            if (Type == "ROWS")
                            {
                                db.MdfPath = FilePath;
                                db.MdfName = FileName;
                            }
                            else if (Type == "LOG")
                            {
                                db.LdfPath = FilePath;
                                db.LdfName = FileName;
                            }
                        }
                    }
                }
            }
            return lst;
        }


        /// <summary>
        /// The delete runs through a stored procedure on the server, so sPath is resolved on the
        /// SQL Server machine.
        /// </summary>
        public static void DeleteFile(string sPath)
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand("exec spBackup_DeleteBackupFile @Path", cn))
                {
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns true whenever the call does not throw, so a failure shows up as an exception and
        /// not as false.
        /// </summary>
        public static bool CreateSubFolder(string sPath)
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec master.dbo.xp_create_subdir @Path", cn))
                {
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
        }

        /// <summary>
        /// Throws an exception with message NotFound when the procedure returns no row, and never
        /// returns null for a missing row.
        /// </summary>
        internal static string GetDownloadURL()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spSettings_GetURL", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return DALH.GetValue<string>(dr, "StammURL");
                        }
                    }
                }
            }
            throw new Exception("NotFound");
        }



        /// <summary>
        /// Holds web service address and login values. The constructor is the only place that sets
        /// all four at once.
        /// </summary>
        public class WebserviceCreds
        {
            public WebserviceCreds(string url, string user, string pwd, string idf)
            {
                URL = url;
                User = user;
                Pwd = pwd;
                IDF = idf;
            }
            public string User { get; set; }
            public string Pwd { get; set; }
            public string IDF { get; set; }
            public string URL { get; set; }
        }

        


        /// <summary>
        /// Reads the first Parameter row and throws NotFound when the table is empty.
        /// </summary>
        internal static WebserviceCreds GetHerbaData()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, false)))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand("SELECT WebserviceURL, WebserviceUser, WebservicePassword, WebserviceIDF FROM Parameter", cn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return new WebserviceCreds(
                                DALH.GetValue<string>(dr, "WebserviceURL"),
                                DALH.GetValue<string>(dr, "WebserviceUser"),
                                DALH.GetValue<string>(dr, "WebservicePassword"),
                                DALH.GetValue<string>(dr, "WebserviceIDF"));
                        }
                    }
                }
            }
            throw new Exception("NotFound");
        }



        /// <summary>
        /// Uses the caller's open connection and returns false when Parameter has no row.
        /// </summary>
        internal static bool GetSentryEnabled(SqlConnection sqlConn)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT SentryEnabled FROM Parameter", sqlConn))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return DALH.GetValue<bool>(dr, "SentryEnabled");
                    }
                }
            }
            return false;
        }



        /// <summary>
        /// Records one copy result with its time and status code on the caller's open connection.
        /// </summary>
        internal static void InsSicherungsstreckeHistory(SqlConnection cn, string DBName, string FromPath, string ToPath, DateTime When, int CopyAndDeleteResult)
        {
            using (SqlCommand cmd = new SqlCommand("exec spInsSicherungsstreckeHistory @DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus", cn))
            {
                cmd.Parameters.Add("@DBName", SqlDbType.NVarChar, 500).Value = DBName;
                cmd.Parameters.Add("@FromPath", SqlDbType.NVarChar, 500).Value = FromPath;
                cmd.Parameters.Add("@ToPath", SqlDbType.NVarChar, 500).Value = ToPath;
                cmd.Parameters.Add("@CopyWhen", SqlDbType.DateTime).Value = When;
                cmd.Parameters.Add("@CopyStatus", SqlDbType.Int).Value = CopyAndDeleteResult;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The parameters are passed to the procedure in the order number, status, time, which
        /// differs from this method's argument order.
        /// </summary>
        internal static void FinishSicherungsstreckeHistory(SqlConnection cn, int SicherungsstreckeHistoryNr, DateTime dt, int CopyStatus)
        {
            using (SqlCommand cmd = new SqlCommand("exec spFinishSicherungsstreckeToDo @SicherungsstreckeHistoryNr, @CopyStatus, @CopyWhen", cn))
            {
                cmd.Parameters.Add("@SicherungsstreckeHistoryNr", SqlDbType.Int).Value = SicherungsstreckeHistoryNr;
                cmd.Parameters.Add("@CopyStatus", SqlDbType.Int).Value = CopyStatus;
                cmd.Parameters.Add("@CopyWhen", SqlDbType.DateTime).Value = dt;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Compares the SQL Server host name with the local machine name, ignoring case. A true
        /// result means SQL Server runs on this machine. Each call opens a new connection.
        /// </summary>
        public static bool IsProgramRunningOnServer()
        {
            return( string.Compare(GetSQLHostName(), Environment.MachineName, true) == 0);
        }
    }
}
