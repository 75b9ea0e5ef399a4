using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SuchtmittelnachweisService.DAL
{

    /// <summary>
    /// Walks the database from its stored version to the target version one step per transaction,
    /// so a failed step leaves every earlier step committed.
    /// </summary>
    public static class DBUpgradeMgmt
    {
        //Versionsnummer der letzten Datenbank. Immer auf höchste Release setzen, so wird nach neuste Version geupgradet.
        private const string LATESTDBVERSION = "33";
        /// <summary>
        /// Target for database 3; UpgradeInfosUPD gets no steps here, so any other stored version
        /// there ends as TooHighVersion.
        /// </summary>
        private const string LATESTDBVERSIONUPD = "1";

        //Liste aller Upgradeschritte von einer Version zur nächsten.
        public static List<DBUpgradeInfo> UpgradeInfos = new List<DBUpgradeInfo>();
        public static List<DBUpgradeInfo> UpgradeInfosUPD = new List<DBUpgradeInfo>();
        /// <summary>
        /// Each step's FromVersion must be unique, because the loop takes the first match; a gap in
        /// the chain stops the upgrade with TooHighVersion.
        /// </summary>
        static DBUpgradeMgmt()
        {
            UpgradeInfos.Add(new DBUpgradeInfo("15", "16", new DBVersion016()));
            UpgradeInfos.Add(new DBUpgradeInfo("16", "17", new DBVersion017()));
            UpgradeInfos.Add(new DBUpgradeInfo("17", "18", new DBVersion018()));
            UpgradeInfos.Add(new DBUpgradeInfo("18", "19", new DBVersion019()));
            UpgradeInfos.Add(new DBUpgradeInfo("19", "20", new DBVersion020()));
            UpgradeInfos.Add(new DBUpgradeInfo("20", "21", new DBVersion021()));
            UpgradeInfos.Add(new DBUpgradeInfo("21", "22", new DBVersion022()));
            UpgradeInfos.Add(new DBUpgradeInfo("22", "23", new DBVersion023()));
            UpgradeInfos.Add(new DBUpgradeInfo("23", "24", new DBVersion024()));
            UpgradeInfos.Add(new DBUpgradeInfo("24", "25", new DBVersion025()));
            UpgradeInfos.Add(new DBUpgradeInfo("25", "26", new DBVersion026()));
            UpgradeInfos.Add(new DBUpgradeInfo("26", "27", new DBVersion027()));
            UpgradeInfos.Add(new DBUpgradeInfo("27", "28", new DBVersion028()));
            UpgradeInfos.Add(new DBUpgradeInfo("28", "29", new DBVersion029()));
            UpgradeInfos.Add(new DBUpgradeInfo("29", "30", new DBVersion030()));
            UpgradeInfos.Add(new DBUpgradeInfo("30", "31", new DBVersion031()));
            UpgradeInfos.Add(new DBUpgradeInfo("31", "32", new DBVersion032()));
            // The last step must lead to LATESTDBVERSION, or the loop never reaches the target and
            // ends as TooHighVersion.
            UpgradeInfos.Add(new DBUpgradeInfo("32", LATESTDBVERSION, new DBVersion033()));
        }

        /// <summary>
        /// Prüft DB-Versionsnummer und führt Upgrade aus falls nötig
        /// Upgrade wird immer versucht bis DB-Version gleich LATESTDBVERSION ist...
        /// </summary>
        /// <returns>true falls Upgrade durchgelaufen / false falls nicht</returns>
        /// <param name="connectionstring">Connectionstring für DB-Verbindung</param>
        /// <param name="iDB">Nummer der zu ändernden Datenbank 1= Store, 2= Verleih, 3= Update</param>
        public static DBUpgradeResult CheckDBAndUpgrade(string connectionstring, int iDB)
        {
            // Always connects as ProgAdmin, whatever user the given string names.
            var cstring = PrepareConnectionstring(connectionstring);
            var upgradestufenbeginn = UpgradeInfos;
            var dbzielversionsnummer = LATESTDBVERSION;
            if (iDB == 3)
            {
                upgradestufenbeginn = UpgradeInfosUPD;
                dbzielversionsnummer = LATESTDBVERSIONUPD;
            }

            using (var connection = new SqlConnection(cstring.ToString()))
            {
                connection.Open();

                SqlTransaction st = null;
                try
                {
                    st = connection.BeginTransaction();
                    // The exclusive table lock held to the end of the transaction keeps a second
                    // caller from reading the same version and running the same step twice.
                    using (var command = new SqlCommand("SELECT Versionsnummer FROM DBVersion with(tablockx, holdlock)"))
                    {
                        command.Connection = connection;
                        command.Transaction = st;

                        var isempty = false;
                        string DbVersion = null;
                        try
                        {
                            // A missing DBVersion table throws here, which is read as an empty
                            // database that CreateDB has to build.
                            DbVersion = command.ExecuteScalar() as string;
                        }
                        catch (SqlException ex) when (ex.Number == 208)
                        {
                            isempty = true;

                        }
                        if (isempty)
                            return DBUpgradeResult.DBEmpty; // noch leer, da wird nichts gemacht, da das beim Anlegen ausgeführt wird.


                        if (DbVersion != null)
                        {
                            // Compares strings, so "33" and "033" count as different versions.
                            while (DbVersion != dbzielversionsnummer)
                            {
                                var upg = upgradestufenbeginn.FirstOrDefault(n => n.FromVersion == DbVersion);

                                if (upg != null)
                                {
                                    QUAVABEXEventlog.WriteInfo(2001, "Starte Datenbankupdate {" + Fixwerte.GetDBName(iDB) + ", " + upg.Upgradeskript.GetType() + "} ...");

                                    // 1. Löschungen und CreateViews initialisieren
                                    InitDBVersion(upg.Upgradeskript, true);

                                    // UpgradeDB macht die eigentliche Änderung der DB
                                    if (UpgradeDBImpl(upg.Upgradeskript, connection, st))
                                    {
                                        // The step script itself has to write the new number into
                                        // DBVersion; it is read back below under the lock.
                                        DbVersion = upg.ToVersion;

                                        // Committing per step keeps finished steps even if a later
                                        // one throws.
                                        st.Commit();
                                        st.Dispose();

                                        // The new transaction gets the next step, and also the
                                        // final commit once the target is reached.
                                        st = connection.BeginTransaction();
                                        command.Transaction = st;
                                        DbVersion = command.ExecuteScalar() as string;

                                        QUAVABEXEventlog.WriteInfo(2002, "Datenbankupdate beendet {" + Fixwerte.GetDBName(iDB) + ", " + upg.Upgradeskript.GetType() + "}");
                                        continue; // nächste Upgradestufe
                                    }

                                    // Returning here disposes the open transaction uncommitted, so
                                    // only the failed step is rolled back.
                                    return DBUpgradeResult.UpdateFailed;
                                }

                                // nix mehr zu updaten
                                return DBUpgradeResult.TooHighVersion;
                            }
                        }
                        else
                        {
                            // vernünftige Versionsnummer sollte es schon geben wenn wir hier sind
                            return DBUpgradeResult.UpdateFailed;
                        }
                        // alles upgedatet, nur noch committen
                    }
                    // Reached only when the stored version equals the target, either from the
                    // start or after the last step.
                    st.Commit();
                }
                finally
                {
                    // Null only when BeginTransaction threw; otherwise undoes whatever is still
                    // uncommitted.
                    st?.Dispose();
                }
            }

            return DBUpgradeResult.UpdateSuccessful;
        }

        /// <summary>
        /// creates complete DB. Connection is opened by this method
        /// </summary>
        /// <param name="dbversion">complete DB to create</param>
        /// <param name="connectionstring">valid connection to DB</param>
        public static void CreateDB(DBVersionBase dbversion, string connectionstring, string Datenbankname)
        {
            QUAVABEXEventlog.WriteInfo(2001, "Starte Datenbankupdate {" + Datenbankname + ", " + dbversion.GetType() + "} ...");

            var cstring = PrepareConnectionstring(connectionstring);

            // 1. CreateViews initialisieren
            InitDBVersion(dbversion, false);

            using (var connection = new SqlConnection(cstring.ToString()))
            {
                connection.Open();
                using (var st = connection.BeginTransaction())
                {
                    // 2. alles anlegen
                    dbversion.UpgradeDB(connection, st);

                    // commit erst zum Schluß, ist viel schneller...
                    st.Commit();

                    QUAVABEXEventlog.WriteInfo(2002, "Datenbankupdate beendet {" + Datenbankname + ", " + dbversion.GetType() + "}");
                }
            }
        }


        /// <summary>
        /// creates complete DB on an already opened connection
        /// </summary>
        /// <param name="dbversion">complete DB to create</param>
        /// <param name="cn">valid open connection to DB</param>
        /// <param name="st">transaktion of connection</param>
        public static void CreateDB(DBVersionBase dbversion, SqlConnection cn, SqlTransaction st, string Datenbankname)
        {
            QUAVABEXEventlog.WriteInfo(2101, "Starte Datenbankanlage {" + Datenbankname + ", " + dbversion.GetType() + "} ...");

            // 1. CreateViews initialisieren
            InitDBVersion(dbversion, false);

            // 2. alles anlegen
            dbversion.UpgradeDB(cn, st);

            QUAVABEXEventlog.WriteInfo(2102, "Datenbankanlage beendet {" + Datenbankname + ", " + dbversion.GetType() + "}");
        }


        /// <summary>
        /// Clears the lists first, because the same script object lives on in the static list and
        /// would otherwise run its statements twice on a second call.
        /// </summary>
        private static void InitDBVersion(DBVersionBase dbversion, bool bUpgrade)
        {
            // 1. alle Upgradestatements löschen
            dbversion.ClearLists();

            // 2. CreateViews initialisieren
            if (bUpgrade)
                ((IDBVersionInit)dbversion).InitUpgrade(); // nur die änderungen und Dazugekommenes...
            else
                ((IDBVersionInit)dbversion).InitTables(); // alle

            ((IDBVersionInit)dbversion).InitTriggers();
            ((IDBVersionInit)dbversion).InitViews();
            ((IDBVersionInit)dbversion).InitProcs();
        }

        private static bool UpgradeDBImpl(DBVersionBase dbversion, SqlConnection cn, SqlTransaction st)
        {
            // 1. neues Upgrade machen
            return dbversion.UpgradeDB(cn, st);
        }

        internal static SqlConnectionStringBuilder PrepareConnectionstring(string connectionstring)
        {
            return new SqlConnectionStringBuilder(connectionstring) { UserID = "ProgAdmin", Password = MiniCrypt.DecodeString("ENCODED_ADMIN_PASSWORD_PLACEHOLDER") };
        }

        /// <summary>
        /// VersionCurrent is never returned here; a current database gives UpdateSuccessful.
        /// </summary>
        public enum DBUpgradeResult
        {
            DBEmpty = 10,
            VersionCurrent = 20,
            UpdateSuccessful = 30,
            UpdateFailed = 40,
            TooHighVersion = 50
        }
    }

    /// <summary>
    /// One step from FromVersion to ToVersion, both held as strings.
    /// </summary>
    public class DBUpgradeInfo
    {
        public DBUpgradeInfo(string fromVersion, string toVersion, DBVersionBase upgradeSkript)
        {
            FromVersion = fromVersion;
            ToVersion = toVersion;
            Upgradeskript = upgradeSkript;
        }

        public string FromVersion { get; set; }
        public string ToVersion { get; set; }
        public DBVersionBase Upgradeskript { get; set; }
    }
}
