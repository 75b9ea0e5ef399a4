using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// Fixed values of the service: database numbers and names, connection strings, file and
    /// process names, download addresses and the switches kept in the registry.
    /// </summary>
    public static class Fixwerte
    {
        /// <summary>
        /// The three databases: 1 = store (TORVANOR), 2 = practice (TORVANOR_Ueb), 3 = update store
        /// (TORVANOR_Upd), the numbers that GetConnString, GetDBName and DBUpgradeMgmt take; DB's
        /// server-level operations use 4 (master).
        /// </summary>
        public enum EDBModus
        {
            MDE = 1,
            WS = 2,
            UPD = 3
        }

        public const string SQL_INSTANCE = Consts.DB_NAME_TORVANOR;

        public static string MAIN_EXE = Consts.MAIN_EXE;
        public static string MAIN_EXE_32 = global::DAL.DALFixwerte.MAIN_EXE_32;

        // Process names (without ".exe") that block an update while they run.
        public const string MAIN = "AIT2 Suchtmittelnachweis";
        public const string MAIN_32 = "AIT2 Suchtmittelnachweis32";
        public const string SCAN = "AIT2 SuchtmittelnachweisScan";
        public const string AIT2HILFE = "AIT2 SuchtmittelnachweisHilfe";
        public const string CONNECT = global::DAL.DALFixwerte.CONNECT;
        public const string SETUP = "msiexec";

        // Files of the program update ZIP (see ImportUpdate) and the files handed to the main
        // program with /ddxml and /ddxmlgestohlen; the data service is SM.zip (holding SM.xml), as
        // the main program's own import dialog names it.
        public const string SETUP_MSI = "AIT2Suchtmittelnachweis.msi";
        public const string SETUP_CAB = "SMWN1.cab";
        public const string DATENDIENST_ZIP = "SM.zip";
        public const string GESTOHLEN_ZIP = "Gestohlen.zip";
        public static string GESTOHLEN_XML = global::DAL.DatendienstManager.DATENDIENST_GESTOHLEN_XML;
        public const string GESTOHLEN_OUTPUTFOLDER = @"C:\DALTATROUpdate\Gestohlen";

        // Names of the downloads below the Stamm-URL of the Parameter table.
        public const string DOWNLOAD_PROG = "Update.zip";

        private static string _connStr;

        /// <summary>
        /// Base connection string, as read from the main program's config file.
        /// </summary>
        public static void SetConnStr(string connStr)
        {
            _connStr = connStr;
        }

        public static string GetDBName(int iDB)
        {
            switch (iDB)
            {
                case 2: return Consts.DB_NAME_TORVANOR_Ueb;
                case 3: return Consts.DB_NAME_TORVANOR_Upd;
                case 4: return "master";
                default: return Consts.DB_NAME_TORVANOR;
            }
        }

        public static string GetDBName(EDBModus modus)
        {
            return GetDBName((int)modus);
        }

        /// <summary>
        /// The base connection string pointed at database iDB; bAdmin connects as ProgAdmin. Null
        /// while no connection string has been read (the service then stops).
        /// </summary>
        public static string GetConnString(int iDB, bool bAdmin = false)
        {
            if (_connStr == null)
                return null;
            var csb = new SqlConnectionStringBuilder(_connStr) { InitialCatalog = GetDBName(iDB) };
            return bAdmin ? DAL.DBUpgradeMgmt.PrepareConnectionstring(csb.ToString()).ToString() : csb.ToString();
        }

        public static string GetConnString(EDBModus modus, bool bAdmin = false)
        {
            return GetConnString((int)modus, bAdmin);
        }

        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetDownloadURL()
        {
            return SuchtmittelnachweisService.DAL.DB.GetDownloadURL() + DOWNLOAD_PROG;
        }

        public static string GetDownloadURLXML()
        {
            return SuchtmittelnachweisService.DAL.DB.GetDownloadURL() + DATENDIENST_ZIP;
        }

        public static string GetDownloadURLXMLGestohlen()
        {
            return SuchtmittelnachweisService.DAL.DB.GetDownloadURL() + GESTOHLEN_ZIP;
        }

        public static bool IsServerInstallation()
        {
            return GetRegValue(Consts.REG_VALUE_SETUPTYPESERVER, "0") == "1";
        }

        public static bool IsEPInstallation()
        {
            return GetRegValue(Consts.REG_VALUE_SETUPTYPESINGLE, "0") == "1";
        }

        public static bool DisableGetUpdate
        {
            get { return GetRegValue(Consts.REG_VALUE_DISABLEGETUPDATE, "0") == "1"; }
        }

        public static bool DisableDoUpdate
        {
            get { return GetRegValue(Consts.REG_VALUE_DISABLEDOUPDATE, "0") == "1"; }
        }

        /// <summary>
        /// Process id of the running msiexec started by the update, -1 for none. Kept in the
        /// registry, because the installer replaces the service while it runs.
        /// </summary>
        public static int MSIExecPId
        {
            get
            {
                int pid;
                return int.TryParse(GetRegValue(Consts.REG_VALUE_MSIExecPId, "-1"), out pid) ? pid : -1;
            }
            set
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(Consts.REGPATH))
                {
                    key.SetValue(Consts.REG_VALUE_MSIExecPId, value.ToString());
                }
            }
        }

        private static string GetRegValue(string name, string defaultValue)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(Consts.REGPATH))
            {
                return (key?.GetValue(name, defaultValue) ?? defaultValue).ToString();
            }
        }
    }
}
