/*
 * Fixed names, registry paths, database names, a date format and process exit codes shared across
 * the service. MAIN_EXE and the two Disable…Update value names are static fields rather than
 * constants, so they are read at run time and can be reassigned.
 */
namespace SuchtmittelnachweisService
{
	public static class Consts
	{
		public const string AUTO_BUILD_DATETIME = "12.02.2026 13:48:48";

		public const string SERVICE_EXE = "SuchtmittelnachweisService.exe";

		public const string DISPLAYNAME = "AIT2 Suchtmittelnachweis Updateservice";

		public const string SERVICE_NAME = "SMNWService";

		/// <summary>
		/// Windows names a named SQL Server instance's service MSSQL$&lt;instance&gt;; here that is
		/// the TORVANOR instance that also appears in the registry paths below.
		/// </summary>
		public const string SQLSERVER_SERVICE_NAME = "MSSQL$TORVANOR";

		public const string SERVICEDESCRIPTION = "Suchtmittelnachweis-Dienst zur Durchfuehrung von Wartungsaufgaben";

		/// <summary>
		/// Same literal that QUAVABEXEventlog passes as the event log source.
		/// </summary>
		public const string EventLogSourceOwn = "SMNWService";

		public const string REGPATH_BASE = "HKEY_LOCAL_MACHINE\\";

		public const string REGPATH = "Software\\Obleza Telnovia Apotheker-AG\\AIT2 Suchtmittelnachweis";

		public const string REG_VALUE_INSTALLATIONFOLDER = "InstallationFolder";

		public const string REG_VALUE_SENTRYENABLED = "SentryEnabled";

		public const string REG_VALUE_FIRSTSTART = "FirstStart";

		public const string REG_VALUE_MSIExecPId = "MSIExecPId";

		/// <summary>
		/// Instance registry keys by SQL Server major version: MSSQL10_50 is SQL Server 2008 R2,
		/// MSSQL12 is 2014 and MSSQL16 is 2022. DefaultData and DefaultLog are value names under
		/// these keys.
		/// </summary>
		public const string REG_SQL08_PATH = "Software\\Microsoft\\Microsoft SQL Server\\MSSQL10_50.TORVANOR\\MSSQLServer";

		public const string REG_SQL14_PATH = "Software\\Microsoft\\Microsoft SQL Server\\MSSQL12.TORVANOR\\MSSQLServer";

		public const string REG_SQL22_PATH = "Software\\Microsoft\\Microsoft SQL Server\\MSSQL16.TORVANOR\\MSSQLServer";

		public const string REG_VALUE_DATA_PATH = "DefaultData";

		public const string REG_VALUE_LOG_PATH = "DefaultLog";

		/// <summary>
		/// Day, month, four-digit year, then 24-hour time with seconds.
		/// </summary>
		public const string DATEFORMAT = "dd.MM.yyyy HH:mm:ss";

		/// <summary>
		/// Exit code 0 means success for both the backup and the Sicherungsstrecke test; failures
		/// use 51/52 and 100/101 respectively.
		/// </summary>
		public const int EXITCODE_DBBACKUP_SUCCESS = 0;

		public const int EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE = 51;

		public const int EXITCODE_DBBACKUP_ERROR_BACKUP = 52;

		public static string MAIN_EXE = "AIT2 Suchtmittelnachweis.exe";

		public const string REG_VALUE_SETUPTYPECLIENT = "SetupTypeClient";

		public const string REG_VALUE_SETUPTYPESINGLE = "SetupTypeSingle";

		public const string REG_VALUE_SETUPTYPESERVER = "SetupTypeServer";

		public const string DB_NAME_TORVANOR_Prefix = "TORVANOR";

		/// <summary>
		/// The main database and its _Upd and _Ueb variants share the TORVANOR prefix.
		/// </summary>
		public const string DB_NAME_TORVANOR = "TORVANOR";

		public const string DB_NAME_TORVANOR_Upd = "TORVANOR_Upd";

		public const string DB_NAME_TORVANOR_Ueb = "TORVANOR_Ueb";

		public static string REG_VALUE_DISABLEGETUPDATE = "DisableGetUpdate";

		public static string REG_VALUE_DISABLEDOUPDATE = "DisableDoUpdate";

		public const int EXITCODE_SICHERUNGSSTRECKETEST_OK = 0;

		public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR = 100;

		public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 = 101;

		public const string DOWNLOADED = "Downloaded";

		public const string PROCESSED = "Processed";
	}
}
