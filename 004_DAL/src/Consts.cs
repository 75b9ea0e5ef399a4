/*
 * Holds compile-time constants shared by server and client: the service executable name and its
 * command-line switches, the registry key and value names, process exit codes, five numbered step
 * states, date format strings and a fixed marker text.
 */
namespace DAL {
  public static class Consts {
    public const string AUTO_BUILD_DATETIME = "12.02.2026 13:48:48";
    // für den Server und den Client
    public const string SERVICE_EXE = "SuchtmittelnachweisService.exe";
    /// <summary>
    /// Command-line switches meant to be passed to SERVICE_EXE.
    /// </summary>
    public const string SERVICE_ARG_FORCEUPDATE = "/forceupdate";
    public const string SERVICE_ARG_FORCEBACKUP = "/forcebackup";
    public const string SERVICE_ARG_TESTSICHERUNGSSTRECKE = "/testsicherungsstrecke";
    /// <summary>
    /// REGPATH_BASE is the hive prefix and REGPATH the subkey below it; the REG_VALUE_ names are
    /// value names read under that key.
    /// </summary>
    public const string REGPATH_BASE = "HKEY_LOCAL_MACHINE\\";
    public const string REGPATH = @"Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis";
    public const string REG_VALUE_INSTALLATIONFOLDER = "InstallationFolder";
    public const string REG_VALUE_SENTRYENABLED = "SentryEnabled";
    public const string REG_VALUE_SETUPTYPECLIENT = "SetupTypeClient";
    public const string REG_VALUE_SETUPTYPESINGLE = "SetupTypeSingle";
    public const string REG_VALUE_SETUPTYPESERVER = "SetupTypeServer";

    /// <summary>
    /// Several groups reuse 0 for success (backup, parameter change, line test), so a caller must
    /// know which operation ran before reading an exit code of 0.
    /// </summary>
    public const int EXITCODE_DBBACKUP_SUCCESS = 0;
    public const int EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE = 51;
    public const int EXITCODE_DBBACKUP_ERROR_BACKUP = 52;
    public const int EXITCODE_PARAMETER_TABLE_EMPTY = 200;
    public const int EXITCODE_PARAMETER_INVALID_ARGS = 201;
    public const int EXITCODE_PARAMETER_MODIFIED_SUCCESS = 0;
    public const int EXITCODE_SERVICE_STARTED = 1;

    public const int EXITCODE_SICHERUNGSSTRECKETEST_OK = 0;
    public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR = 100;
    public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 = 101;

    public const int STATE_CREATE_SOURCE = 1;
    public const int STATE_COPY_TARGET = 2;
    public const int STATE_CONNECT_TARGET = 3;
    public const int STATE_DELETE_SOURCE = 4;
    public const int STATE_DELETE_TARGET = 5;
    /// <summary>
    /// Day comes before month and parts are separated by dots; HH gives a 24-hour clock.
    /// </summary>
    public const string DATEFORMAT_ONLYDATE = "dd.MM.yyyy";
    public const string DATEFORMAT = "dd.MM.yyyy HH:mm:ss";
    public const string DATEFORMAT_SHORTTIME = "dd.MM.yyyy HH:mm";
    public const string DOKUMENTATIONSBUCHUNG = "(Dokumentationsbuchung)";
  }
}
