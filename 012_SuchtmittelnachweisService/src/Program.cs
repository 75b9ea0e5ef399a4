/*
 * Runs as the Windows service when the service control manager starts it without arguments.
 * Otherwise it acts as a command-line tool driven by one or two arguments. Main sets up logging
 * and an optional error-reporting hook, records the base directory and file version, then hands
 * each switch to one of three paths: a local helper, an IPC request to the running service, or
 * database work done in this process. The database maintenance commands share one sequence: check
 * elevation, require the named SQL Server instance running on this machine, read its data folder
 * from the registry, stop the update service, change the databases, repair permissions and restart
 * the update service. QuitProgram is the common exit, so no code after a QuitProgram call runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using DAL;
using SuchtmittelnachweisService.DAL;
using Microsoft.Win32;
using BLL.XPSOpt;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// Hauptprogramm des Datendienstes.
    /// </summary>
    internal static class Program
    {
        #region "Felder"
        /// <summary>
        /// Folder of the entry assembly. Main sets it before any command runs; until then it is
        /// null. The install helpers and the version lookup build the executable path from it.
        /// </summary>
        private static string _baseDir = null;
        /// <summary>
        /// File version of the service executable in _baseDir. Main reads and logs it, and every
        /// one-argument command prints it in its banner line.
        /// </summary>
        private static string _version = null;
        /// <summary>
        /// Reentrancy flag for StartUpdateService. While one start is in progress, a second call,
        /// for example from the Ctrl+C handler through QuitProgram, returns null at once instead of
        /// starting the service again.
        /// </summary>
        static bool bIsInStartUpdateService = false;
        #endregion

        /// <summary>
        /// Ermittelt den Verzeichnisnamen, aus welchem der Dienst gestartet wurde.
        /// </summary>
        public static string BaseDir
        {
            get
            {
                // Returns null if read before Main has filled in _baseDir.
                return Program._baseDir;
            }
        }

        #region "Exitcodes"

        /// <summary>
        /// Exitcode der anzeigt, dass der Programmaufruf falsch verwendet wird.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_INVALIDPARAMCOUNT = 7000;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_1 = 7001;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_2 = 7002;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_3 = 7003;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_4 = 7004;

        /// <summary>
        /// Exitcode der anzeigt, dass die Datendienst-Update-Datei nicht am angegebenen Pfad gefunden wird.
        /// </summary>
        public const int EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH = 7010;

        /// <summary>
        /// Exitcode der anzeigt, dass der Programmaufruf falsch verwendet wird.
        /// </summary>
        public const int EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_INVALIDPARAMCOUNT = 7100;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_ERROR_1 = 7101;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_ERROR_2 = 7102;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_ERROR_3 = 7103;

        /// <summary>
        /// Exitcode der anzeigt, dass ungültige Dateiinhalte von der Ausführung 
        /// ausgeschlossen wurden.
        /// </summary>
        public const int EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_ERROR_4 = 7104;

        /// <summary>
        /// Exitcode der anzeigt, dass die Datendienst-Update-Datei nicht am angegebenen Pfad gefunden wird.
        /// </summary>
        public const int EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_INVALIDFILEPATH = 7110;

        #endregion

        /// <summary>
        /// Beendet das Programm - wenn gewünscht, werden erst die entsprechenden SQL-Dienste wieder gestartet 
        /// </summary>
        /// <param name="nExitCode">Exitcode</param>
        /// <param name="bStartServices">Wenn true, dann werden SQL-Dienste und Update-Dienst (wenn erforderlich) gestartet</param>
        public static void QuitProgram(int nExitCode, bool bStartServices = false)
        {
            // With bStartServices set, the SQL Server instance is started before the update
            // service, and each helper waits until its service reports Running. Either helper ends
            // the process with code 2 through a nested QuitProgram call if its service is not
            // registered.
            if (bStartServices)
            {
                StartSQLService();

                StartUpdateService();
            }

            // The log is closed here because Environment.Exit ends the process without returning,
            // so no caller gets a chance to close it afterwards.
            Logging.TryClose();

            // Environment.Exit never returns, so every statement a caller places after QuitProgram
            // is unreachable in practice. For example, GetSQLServerPath relies on this to stop at
            // its error checks.
            Environment.Exit(nExitCode);
        }

        

        /// <summary>
        /// ProgrammEinstiegspunkt
        /// </summary>
        /// <param name="args">Startup-Argumente</param>
        static void Main(string[] args)
        {
            // Registered before anything else, so an exception that escapes any later step of Main
            // goes to HandleException and is written to the event log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                // If the log file cannot be opened, the error goes to the event log instead and
                // the program carries on regardless.
                Logging.Start();
            }
            catch (Exception ex)
            {
                QUAVABEXEventlog.WriteError(QUAVABEXEventlog.EVTL_ERROR_INIT_LOGGING, "Fehler beim Initialisieren des Logfiles:\r\n" + ex.ToString());
            }

            // Reads a flag from the 32-bit registry view. If the subkey is missing, the
            // null-conditional makes the comparison false, and a missing value falls back to "0";
            // both cases count as disabled. Only the exact string "1" enables reporting.
            if ("1" == (string)RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis", false)?.GetValue("SentryEnabled", "0"))
            {
                // The callback passes the reporting library's own messages into the log under the
                // "Sentry" category.
                QUAVABEXSentry.InitSentryV1(s =>
                {
                    Logging.TryWriteMessage("Sentry", s);
                });
                Logging.WriteMessage("Sentry", "Sentry ist aktiv.");
            }
            else
            {
                Logging.WriteMessage("Sentry", "Sentry ist deaktiviert.");
            }

            // The raw arguments are logged joined by spaces, so an empty argument list logs an
            // empty string.
            Logging.WriteMessage("Parameter", String.Join(" ", args));

            // Taken from the entry assembly location, not the working directory, so the path stays
            // correct when the service control manager starts the process from another folder.
            _baseDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The version comes from the executable file in the base directory, built as _baseDir
            // plus a backslash plus the file name.
            _version = FileVersionInfo.GetVersionInfo(_baseDir + "\\" + "SuchtmittelnachweisService.exe").FileVersion;

            Logging.WriteMessage("Version", _version);

            // The argument count picks the mode: 0 means service, 1 means a single switch, 2 means
            // a switch plus a value. Any other count does nothing and falls through to the final
            // TryClose.
            if (args.Length == 0)
            {
                //im Benutzerkontext:
                if (Environment.UserInteractive)
                {
                    //Fehlermeldung und Programmende
                    Logging.TryWriteMessage("Programmstart", "Dieses Programm kann ohne Parameter nur als Dienst gestartet werden!");
                    // Started interactively without arguments, the program only logs a hint and
                    // ends with code 0. The return after Exit is never reached.
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    //sonst Dienst ausführen
                    System.ServiceProcess.ServiceBase[] ServicesToRun = new System.ServiceProcess.ServiceBase[]
                        { new ServiceMain() };
                    // ServiceBase.Run blocks until the service has stopped. Only then does the
                    // code below wait for the service's init thread to finish, so the process does
                    // not end while initialization is still running.
                    System.ServiceProcess.ServiceBase.Run(ServicesToRun);

                    //Warte bis der Dienst endet ... (wahrscheinlich bei Dienstenende)
                    if (ServicesToRun[0] is ServiceMain)
                    {
                        (ServicesToRun[0] as ServiceMain).JoinInitThread();
                    }
                }
            }

            else if (args.Length == 1)
            {
                // Each switch is compared after ToLower, so matching ignores case. With one
                // argument, args.Any is the same as checking args[0].
                WriteLineAligned("SMNWService Version " + _version);

                //Dienst installieren
                if (args.Any(n => n.ToLower() == "/install"))
                {
                    // Installation is followed by SetServiceMode, which changes startup type and
                    // dependencies only if the service is registered by then.
                    DoInstall(args);
                    SetServiceMode();
                }
                //Dienst deinstallieren
                else if (args.Any(n => n.ToLower() == "/uninstall"))
                {
                    DoUnInstall();
                }
                //Dienst starten
                else if (args.Any(n => n.ToLower() == "/start"))
                {
                    // A successful start from Stopped gives exit code 1. Every other outcome,
                    // including service not found, not stopped or an exception, gives 0.
                    if (DoStart())
                        QuitProgram(1);
                    else
                        QuitProgram(0);
                }
                //Dienst starten mit Sleep
                else if (args.Any(n => n.ToLower() == "/starts"))
                {
                    // Unlike /start, this repeats the start command and polls its status each
                    // second, and it reports success to the event log.
                    DoStartS();
                }
                //Dienst stoppen
                else if (args.Any(n => n.ToLower() == "/stop"))
                {
                    DoStop();
                }
                //Dienst neu starten
                else if (args.Any(n => n.ToLower() == "/restart"))
                {
                    DoRestart();
                }
                //Dienst neu starten mit Sleep
                else if (args.Any(n => n.ToLower() == "/restarts"))
                {
                    // Stop, then the polling start. This differs from /restart, which issues one
                    // start and waits without a time limit.
                    DoStop();
                    DoStartS();
                }
                //Dienst status abfragen
                else if (args.Any(n => n.ToLower() == "/status"))
                {
                    Status();
                }
                //Sicherungsstrecke testen
                else if (args.Any(n => n.ToLower() == "/testsicherungsstrecke"))
                {
                    // TestSicherungsstrecke always ends the process, with 0, 100, or 101 plus the
                    // number the service reports.
                    TestSicherungsstrecke();
                }
                //Programm zum Forcieren der Update-Installation aus mit Dienst verbundener Programmausführung
                else if (args.Any(n => n.ToLower() == "/forceupdate"))
                {
                    // A single IPC handshake with argument 2000. If the service does not answer,
                    // no branch below runs and Main reaches its normal end without a message.
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        // The caller's session id is sent with the command. Only the reply
                        // "NoUpdateAvailable" counts as failure; any other reply ends with code 0.
                        if (SuchtmittelnachweisService.IPC.IPC.SendIn("ForceUpdate " + Process.GetCurrentProcess().SessionId) == "NoUpdateAvailable")
                        {
                            MessageBox.Show("Fehler beim Update: Es ist keine aktuellere Version verfügbar! Bitte wenden Sie sich an den Kundendienst!", "AIT2 Suchtmittelnachweis", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // The message box is shown before the exit, so this switch needs a
                            // desktop session to finish.
                            QuitProgram(50);
                        }
                        else
                        {
                            QuitProgram(0);
                        }
                    }
                }
                //Programm zum Anfordern eines neuen Updates aus mit Dienst verbundener Programmausführung
                else if (args.Any(n => n.ToLower() == "/forcegetupdate"))
                {
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // The service's reply text is printed unchanged, and the program then ends
                        // with 0.
                        WriteLine(SuchtmittelnachweisService.IPC.IPC.SendIn("ForceGetUpdate"));
                        QuitProgram(0);
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                //Update-Sicherung
                else if (args.Any(n => n.ToLower() == "/forcebackup"))
                {
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // Only the exact reply "OK" maps to the success exit code; every other
                        // reply maps to the backup error code. An unreachable service gets its own
                        // code.
                        if (SuchtmittelnachweisService.IPC.IPC.SendIn("ForceBackup " + Process.GetCurrentProcess().SessionId) == "OK")
                        {
                            QuitProgram(Consts.EXITCODE_DBBACKUP_SUCCESS);
                        }
                        else
                        {
                            QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_BACKUP);
                        }
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                        QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE);
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcebackuptest"))
                {
                    // Same handshake and exit-code mapping as /forcebackup; only the command sent
                    // to the service differs.
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        if (SuchtmittelnachweisService.IPC.IPC.SendIn("ForceBackupTest " + Process.GetCurrentProcess().SessionId) == "OK")
                        {
                            QuitProgram(Consts.EXITCODE_DBBACKUP_SUCCESS);
                        }
                        else
                        {
                            QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_BACKUP);
                        }
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                        QuitProgram(Consts.EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE);
                    }
                }
                //UpdateUI anzeigen
                else if (args.Any(n => n.ToLower() == "/showupdateui"))
                {
                    //UpdateUI starten...
                    Updatestatus dlgUpdatestatus = new Updatestatus();
                    // ShowDialog blocks until the status window closes; the program then ends with
                    // 0.
                    dlgUpdatestatus.ShowDialog();
                    QuitProgram(0);
                }
                //SQL-Server suchen
                else if (args.Any(n => n.ToLower() == "/detectsql"))
                {
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        // The reply to FindSQL is ignored here; the command only triggers the work
                        // inside the service.
                        SuchtmittelnachweisService.IPC.IPC.SendIn("FindSQL");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                //SQL-Datenbank auflisten
                else if (args.Any(n => n.ToLower() == "/listsql"))
                {
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        SuchtmittelnachweisService.IPC.IPC.SendIn("ListSQL");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/dowork"))
                {
                    Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
                    if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        SuchtmittelnachweisService.IPC.IPC.SendIn("DoWork");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/forcedowork"))
                {
                    // CheckIfServiceIsAvailable retries up to ten more times, six seconds apart.
                    // /dowork above makes only one attempt.
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        SuchtmittelnachweisService.IPC.IPC.SendIn("ForceDoWork");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/resetupdflag"))
                {
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        SuchtmittelnachweisService.IPC.IPC.SendIn("ResetUpdFlag");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/createdb"))
                {
                    // Runs in this process without the service. The connection configuration is
                    // loaded first, then three databases are created, one per Fixwerte mode, each
                    // with its own connection string and name.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    DAL.DBUpgradeMgmt.CreateDB(new DAL.DBVersion015(), Fixwerte.GetConnString(Fixwerte.EDBModus.MDE), Fixwerte.GetDBName(Fixwerte.EDBModus.MDE));
                    DAL.DBUpgradeMgmt.CreateDB(new DAL.DBVersion015(), Fixwerte.GetConnString(Fixwerte.EDBModus.WS), Fixwerte.GetDBName(Fixwerte.EDBModus.WS));
                    DAL.DBUpgradeMgmt.CreateDB(new DAL.UPDDBVersion001(), Fixwerte.GetConnString(Fixwerte.EDBModus.UPD), Fixwerte.GetDBName(Fixwerte.EDBModus.UPD));
                }
                else if (args.Any(n => n.ToLower() == "/upgradedb"))
                {
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        SuchtmittelnachweisService.IPC.IPC.SendIn("UpgradeDB");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/upgradedbloc"))
                {
                    // Upgrades the three databases locally instead of through the service, and
                    // logs each result as text. The mode order matches /createdb.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();


                    Logging.TryWriteMessage("Console", DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.EDBModus.MDE), 1).ToString());
                    Logging.TryWriteMessage("Console", DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.EDBModus.WS), 2).ToString());
                    Logging.TryWriteMessage("Console", DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.EDBModus.UPD), 3).ToString());
                }
                //Datenbanken migrieren: detach
                else if (args.Any(n => n.ToLower() == "/detachdb"))
                {
                    // False means a plain detach: the user is asked to confirm, and the closing
                    // hints are printed.
                    DoDetachDB(false);
                }
                //Kurzdokumentation anzeigen
                else if (args.Any(n => n.ToLower() == "/?"))
                {
                    // Help text lists only the database migration switches, not all commands
                    // handled above.
                    Console.WriteLine("");
                    Console.WriteLine("");
                    Console.WriteLine("Kurzdokumentation für die Datenbankverwaltung:");
                    Console.WriteLine("/detachdb ... Entfernt alle Datenbanken aus dem SQL-Server.");
                    Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
                    Console.WriteLine("                Ausführung auf ALTEM Server.");

                    Console.WriteLine("/attachdb ... Hängt alle nicht vorhandenen Datenbanken im SQL-Server ein.");
                    Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
                    Console.WriteLine("                Ausführung auf NEUEM Server.");

                    Console.WriteLine("/restoredb ... Hängt alle Datenbanken ab, verschiebt die Dateien und");
                    Console.WriteLine("                stellt Sicherungsdateien wieder her.");
                    Console.WriteLine("                Einsatzbeispiel: Restore aus einer Backupdatei.");

                    Console.WriteLine("/reattachdb ... Hängt alle vorhandenen Datenbanken im SQL-Server erneut ein. ()");
                    Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
                    Console.WriteLine("                Ausführung auf NEUEM Server.");
                }
                //Dienst und SQL-Server stoppen
                else if (args.Any(n => n.ToLower() == "/stopall"))
                {
                    // The update service is stopped before the SQL Server instance. /startall and
                    // QuitProgram start them in the opposite order.
                    CheckIsElevated();

                    StopUpdateService();
                    StopSQLService();

                    QuitProgram(0);
                }
                //Dienst und SQL-Server starten
                else if (args.Any(n => n.ToLower() == "/startall"))
                {
                    CheckIsElevated();

                    // Everything happens inside QuitProgram: both services are started and the
                    // process ends with code 0.
                    QuitProgram(0, true);
                }
                //Datenbank auflisten (SQL-Server mit starten)
                else if (args.Any(n => n.ToLower() == "/listdbs"))
                {
                    ConfigMgmt.FindDBAndSetConnStrFromFile();

                    // Starts the SQL Server instance if needed and retries the listing until the
                    // server answers.
                    StartSQLAndListDBs();

                    QuitProgram(0);
                }
                //Datenbank restoren
                else if (args.Any(n => n.ToLower() == "/restoredb"))
                {
                    // Interactive restore. It detaches the databases, moves their files into a
                    // timestamped backup folder, waits for the user to copy .bak files into a
                    // timestamped restore folder, restores them, and repairs permissions.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();

                    WriteLine("\r\n");
                    WriteLine("Willkommen bei der Datenbankrücksicherung von TORVANOR!");

                    CheckIsElevated();

                    //Prüfen ob SQL $TORVANOR installiert und in Betrieb ...
                    ServiceController db = GetSQLService(true);
                    // Restoring is only allowed on the SQL Server host with MSSQL$TORVANOR
                    // running. Otherwise the program ends with 88000.
                    if (db == null || db.Status != ServiceControllerStatus.Running || string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
                    {
                        // QuitProgram does not return, so a missing, stopped or remote instance
                        // ends the command with code 88000.
                        WriteLine("Das Wiederherstellen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$TORVANOR muss gestartet sein!");

                        QuitProgram(88000);
                    }

                    //SQL-Server-Pfad auslesen
                    string strDefaultDataPath = GetSQLServerPath();

                    //Update-Dienst beenden ...
                    StopUpdateService();

                    // The update service was stopped just before this prompt, so until the final
                    // StartUpdateService it stays down unless Ctrl+C runs the handler, which
                    // restarts both services.
                    WriteLine("");
                    WriteLine("Bitte bestätigen Sie, jetzt mittels ENTER, dass");
                    WriteLine("alle Datenbanken ABGEHÄNGT werden sollen!");
                    WriteLine("");
                    WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);

                    // From here on, Ctrl+C ends the program through CtrlCHandler, which restarts
                    // SQL Server and the update service before exiting with 88007.
                    Console.CancelKeyPress += CtrlCHandler;
                    // Console.ReadLine returns null when input is closed, for example redirected
                    // from an empty source. The code then waits 200 seconds and returns without
                    // changing anything.
                    if (Console.ReadLine() == null)
                    {
                        Thread.Sleep(200000);
                        return;
                    }

                    // Both folder names use the same DateTime.Now value in the format
                    // yyyyMMdd_HHmmss, so the backup and restore folders of one run always share
                    // the same suffix.
                    DateTime now = DateTime.Now;
                    String strDateSuffixRestore = "restore_" + now.ToString("yyyyMMdd_HHmmss");
                    String strDateSuffixBackup = "backup_" + now.ToString("yyyyMMdd_HHmmss");

                    //Backupverzeichnis anlegen...
                    Directory.CreateDirectory(strDefaultDataPath + "\\" + strDateSuffixBackup);

                    //Restoreverzeichnis anlegen...
                    Directory.CreateDirectory(strDefaultDataPath + "\\" + strDateSuffixRestore);

                    //Alle Datenbanken abhängen wenn SQL-Server läuft...
                    DetachAllDBs(false);

                    //Sicherstellen, dass alle SQL-Server beendet sind ...
                    db = StopSQLService();

                    // Databases are detached while the server is running, then the service is
                    // stopped. The five-second pause sits between stopping the service and moving
                    // its files.
                    WriteLine("Warte 5 Sekunden...");
                    Thread.Sleep(5000);
                    
                    //Alle Dateien in das Backupverzeichnis umbenennen...
                    DirectoryInfo dirSQLFiles = new DirectoryInfo(strDefaultDataPath);

                    //Log-Dateien ...
                    foreach (FileInfo itm in dirSQLFiles.GetFiles("TORVANOR*.ldf"))
                    {
                        // Each log file is moved into the backup subfolder under its own name.
                        // Update-database files are left in place because DetachAllDBs(false) kept
                        // those databases attached.
                        string strSourcePath = itm.FullName;
                        string strTargetPath = Path.GetDirectoryName(strSourcePath) + "\\" + strDateSuffixBackup + "\\" + itm.Name;

                        //Updatedaten nicht löschen!!
                        if (!itm.Name.StartsWith("TORVANOR_Upd"))
                        {
                            WriteLine("Verschiebe ... " + strSourcePath);
                            WriteLine(" nach: " + strTargetPath);
                            File.Move(strSourcePath, strTargetPath);
                        }
                    }

                    //MDF-Dateien ...
                    foreach (FileInfo itm in dirSQLFiles.GetFiles("TORVANOR*.mdf"))
                    {
                        // Data files follow the same rule as the log files. After both loops, the
                        // data folder no longer holds the other databases' files, so the restore
                        // can create them fresh.
                        string strSourcePath = itm.FullName;
                        string strTargetPath = Path.GetDirectoryName(strSourcePath) + "\\" + strDateSuffixBackup + "\\" + itm.Name;

                        //Updatedaten nicht löschen!!
                        if (!itm.Name.StartsWith("TORVANOR_Upd"))
                        {
                            WriteLine("Verschiebe ... " + strSourcePath);
                            WriteLine(" nach: " + strTargetPath);

                            File.Move(strSourcePath, strTargetPath);
                        }
                    }

                    // The restore folder path is printed in quotes so it can be copied as-is even
                    // if it contains spaces.
                    WriteLine("");
                    WriteLine("Bitte kopieren Sie jetzt ALLE rückzusichernden Datenbanksicherungen nach:\r\n", ConsoleColor.Yellow);
                    WriteLine("\"" + strDefaultDataPath + "\\" + strDateSuffixRestore + "\"", ConsoleColor.Yellow);
                    WriteLine("");
                    WriteLine("Und bestätigen Sie danach mittels Enter!");
                    WriteLine("");
                    WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);

                    try
                    {
                        // Opening the folder in Explorer is only a convenience; if it fails, the
                        // error is swallowed and the console prompt still works.
                        System.Diagnostics.Process.Start("explorer.exe", "/e," + "\"" + strDefaultDataPath + "\\" + strDateSuffixRestore + "\"");
                    }
                    catch
                    {
                    }

                    if (Console.ReadLine() == null)
                    {
                        Thread.Sleep(200000);
                        return;
                    }

                    // Repeats until the restore folder holds at most one backup per database name.
                    // The folder is read again after every Enter, so the user can fix the files
                    // and confirm once more.
                    while (true)
                    {
                        //Suchen ob im Verzeichnis für den Restore nur pro Datenbank genau eine *.bak-Datei liegt.
                        var vecDupl = new List<string>();
                        foreach (FileInfo itm in new DirectoryInfo(strDefaultDataPath + "\\" + strDateSuffixRestore).GetFiles("TORVANOR*.bak"))
                        {
                            if (itm.Name.Contains("_at_"))
                            {
                                string strDatabase = itm.Name.Split(new string[] { "_at_" }, StringSplitOptions.None)[0];
                                vecDupl.Add(strDatabase);
                            }
                        }

                        // The database name is the part before "_at_". For example, two files
                        // named "A_at_1.bak" and "A_at_2.bak" give the list [A, A]; its count of 2
                        // is greater than the distinct count of 1, so the user is asked again.
                        if (vecDupl.Count > vecDupl.Distinct().Count())
                        {
                            WriteLine("FEHLER: Bitte kopieren Sie in den Ordner nur eine Sicherungsdatei pro Datenbank,", ConsoleColor.Red);
                            WriteLine("da sonst ein inkonsistenter Zustand entstehen könnte.", ConsoleColor.Red);
                            WriteLine("");
                            WriteLine("Und bestätigen Sie danach mittels Enter!");
                            WriteLine("");
                            WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);

                            if (Console.ReadLine() == null)
                            {
                                Thread.Sleep(200000);
                                return;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    //SQL-Server starten
                    StartSQLAndListDBs();

                    //alle Dateien im Restore-Verzeichnis rückspielen z.B.
                    //TORVANORx32UPD_at_2012-04-18_07-06-00_60.bak
                    foreach (FileInfo itm in new DirectoryInfo(strDefaultDataPath + "\\" + strDateSuffixRestore).GetFiles("TORVANOR*.bak"))
                    {
                        // Files named with "_at_" are restored into the database named by the text
                        // before it, for example "X_at_stamp.bak" into database X. Files without
                        // that marker are skipped and only reported.
                        if (itm.Name.Contains("_at_"))
                        {
                            string strDatabase = itm.Name.Split(new string[] { "_at_" }, StringSplitOptions.None)[0];

                            WriteLine("Stelle Datei wieder her:\r\n");
                            WriteLine(strDatabase + ": \"" + itm.FullName + "\"");
                            WriteLine("");

                            // DB.RestoreDB receives the data path as the target folder and returns
                            // text, which is printed as it is.
                            WriteLine(DB.RestoreDB(strDatabase, itm.FullName, strDefaultDataPath));
                            WriteLine("");
                        }
                        else
                        {
                            WriteLine("Unbekanntes Dateiformat: \"" + itm.FullName + "\"", ConsoleColor.Red);
                        }
                    }

                    WriteLine("--");
                    // Permissions are repaired for every database the server lists afterwards,
                    // including ones that were not restored.
                    foreach (DB.DSQLDatabase db2 in DB.GetSQLDatabases())
                    {
                        WriteLine("Prüfe Berechtigungen für DB: " + db2.Name);
                        DB.RepairUserPermissions(db2.Name);
                    }

                    WriteLine("--");
                    WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
                    WriteLine("--");
                    
                    //Update-Dienst wieder starten ...
                    StartUpdateService();

                    // Reached only after every restore step ran without an exception, so exit code
                    // 0 means the whole sequence completed.
                    QuitProgram(0);
                }
                //Datenbank migrieren: attach
                else if (args.Any(n => n.ToLower() == "/attachdb"))
                {
                    DoAttachDb(false);
                }
                //Datenbanken migrieren: reattach
                else if (args.Any(n => n.ToLower() == "/reattachdb"))
                {
                    // True for both calls means no questions and no hints. All databases, update
                    // databases included, are detached, and every data file without a matching
                    // database is then attached again.
                    DoDetachDB(true);
                    DoAttachDb(true);
                }
                //Datenbanken migrieren: wenn notwendig re-attach
                else if (args.Any(n => n.ToLower() == "/reattachdbcheck"))
                {
                    ConfigMgmt.FindDBAndSetConnStrFromFile();

                    // The path is lowercased here, and each database path below is lowercased too,
                    // so the prefix test ignores case.
                    string strDefaultDataPath = GetSQLServerPath();
                    strDefaultDataPath = strDefaultDataPath.ToLower();
                    // A reattach is triggered if any database has its data or log file outside the
                    // default data folder. For example, with data folder "d:\data", a database
                    // whose log lies in "c:\old" matches.
                    if (StartSQLAndListDBs().Any(n => n.MdfPath.ToLower().StartsWith(strDefaultDataPath) == false || n.LdfPath.ToLower().StartsWith(strDefaultDataPath) == false))
                    {
                        DoDetachDB(true);
                        DoAttachDb(true);
                    }
                    else
                    {
                        WriteLine("Es wurde keine Datenbank mit Handlungsbedarf gefunden!");
                    }
                }
                else if (args.Any(n => n.ToLower() == "/notasservice"))
                {
                    // Runs the service logic in this process on its own thread. RunWithConsole
                    // sleeps forever after initialization, so Join blocks until the process is
                    // killed.
                    Thread thx = new Thread(RunWithConsole);
                    thx.Start();
                    thx.Join();
                }
                else
                {
                    // Reached by any single argument that matches none of the switches above.
                    Logging.TryWriteMessage("Console", "Unbekannte Argumente angegeben!");
                }
            }
            else if (args.Length == 2)
            {
                //Hochladen des Programmupdates verarbeiten ...
                if (args.Any(n => n.ToLower() == "/uploadprogupdate"))
                {
                    // Here the switch and the file path come as two arguments, and args[1] is read
                    // as the path. The keyword itself is matched anywhere in the list.
                    QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_1, "Verarbeite Programmupdate ... {" + args[1] + "}");

                    Logging.TryWriteMessage("Console", "Warte 10 Sekunden...");
                    // The fixed ten-second wait comes before the file existence check.
                    Thread.Sleep(10000);
                    Logging.TryWriteMessage("Console", "Fertig gewartet...");

                    // A missing file ends the program with the data-service code
                    // EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH (7010).
                    if (!File.Exists(args[1]))
                    {
                        Logging.TryWriteMessage("Console", "Programmupdate nicht gefunden! {" + args[1] + "}");
                        QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_2, "Programmupdate nicht gefunden!");

                        QuitProgram(EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH);
                        return;
                    }
                    
                    // The path is sent inside quotes within the command string, and the service's
                    // reply is logged.
                    if (CheckIfServiceIsAvailable())
                    {
                        Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                        Logging.TryWriteMessage("Console", SuchtmittelnachweisService.IPC.IPC.SendIn("ImportUpdateZIP \"" + args[1] + "\""));
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                    }
                }
                //Datendienst-Updatepaket hochladen.
                else if (args.Any(n => n.ToLower() == "/uploadddupdate"))
                {
                    try
                    {
                        // Processed in this process, not by the service. A missing file gives
                        // 7010, an unreadable file gives 7001, and an archive without an .xml
                        // entry in its root gives 7002.
                        if (!File.Exists(args[1]))
                        {
                            QuitProgram(EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH);
                            return;
                        }
                        ConfigMgmt.FindDBAndSetConnStrFromFile();
                        byte[] binGzip = null;
                        try
                        {
                            binGzip = File.ReadAllBytes(args[1]);
                        }
                        catch
                        {
                            QuitProgram(EXITCODE_UPLOAD_DD_UPDATE_ERROR_1);
                            return;
                        }
                        FileInfo fiUpfile = new FileInfo(args[1]);
                        // The whole file is held in memory as bytes, and ZipInManager reads the
                        // archive from that array.
                        ZipInManager zipmgr = new ZipInManager(binGzip, null);
                        // Only entries in the root folder ("") are searched, and the first one
                        // whose name ends in ".xml" is used, so archives with several XML files
                        // use whichever comes first in the listing.
                        var fil = zipmgr.GetFilesFromFolder("").FirstOrDefault(n => n.FileName.EndsWith(".xml"));
                        if (fil == null)
                        {
                            QuitProgram(EXITCODE_UPLOAD_DD_UPDATE_ERROR_2);
                            return;
                        }
                        // Besides the bytes and the XML entry, the file's last write time and
                        // length are passed. A null result is logged but not treated as an error.
                        ServiceMain.ServiceActionResult sRes = Aufgaben.VerarbeiteDatendienstUpdateZIP(
                            fiUpfile.LastWriteTime, fiUpfile.Length, binGzip, fil);
                        if (sRes == null)
                        {
                            Logging.TryWriteMessage("Console", "sRes war Null");
                        }
                        else
                        {
                            Logging.TryWriteMessage("Console", "sRes:" + sRes.Status);
                        }

                        // Cleanup runs after every run that gets this far, whatever status the
                        // processing returned.
                        Aufgaben.CleanupOldUpdateVersion();

                    }
                    catch (Exception ex)
                    {
                        // The inner try keeps a failure while logging or writing to the event log
                        // from escaping Main. Only the exception message is recorded, not its
                        // stack trace.
                        try
                        {
                            Logging.TryWriteMessage("Console", "Fehler beim Hochladen des Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.WARNING_UPLOAD_DD_UPDATE, "Fehler beim Hochladen des Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                        }
                        catch
                        {

                        }
                    }
                }
                //Gestohlen-Datendienst-Updatepaket hochladen.
                else if (args.Any(n => n.ToLower() == "/uploadgestohlenupdate"))
                {
                    try
                    {
                        // Same steps as /uploadddupdate, but with its own exit-code range (7110,
                        // 7101, 7102) and its own processing method.
                        if (!File.Exists(args[1]))
                        {
                            QuitProgram(EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_INVALIDFILEPATH);
                            return;
                        }
                        ConfigMgmt.FindDBAndSetConnStrFromFile();
                        byte[] binGzip = null;
                        try
                        {
                            binGzip = File.ReadAllBytes(args[1]);
                        }
                        catch
                        {
                            QuitProgram(EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_ERROR_1);
                            return;
                        }
                        FileInfo fiUpfile = new FileInfo(args[1]);
                        ZipInManager zipmgr = new ZipInManager(binGzip, null);
                        var fil = zipmgr.GetFilesFromFolder("").FirstOrDefault(n => n.FileName.EndsWith(".xml"));
                        if (fil == null)
                        {
                            QuitProgram(EXITCODE_UPLOAD_GESTOHLEN_DD_UPDATE_ERROR_2);
                            return;
                        }
                        ServiceMain.ServiceActionResult sRes = Aufgaben.VerarbeiteGestohlenUpdateZIP(
                            fiUpfile.LastWriteTime, fiUpfile.Length, binGzip, fil);
                        if (sRes == null)
                        {
                            Logging.TryWriteMessage("Console", "sRes war Null");
                        }
                        else
                        {
                            Logging.TryWriteMessage("Console", "sRes:" + sRes.Status);
                        }

                        Aufgaben.CleanupOldUpdateVersion();

                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Logging.TryWriteMessage("Console", "Fehler beim Hochladen des Gestohlen-Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.WARNING_UPLOAD_GESTOHLEN_DD_UPDATE, "Fehler beim Hochladen des Gestohlen-Datendienst-ZIPs:\r\n" + ex.Message.ToString());
                        }
                        catch
                        {

                        }
                    }
                }
                //DB löschen
                else if (args.Any(n => n.ToLower() == "/deletedb"))
                {
                    // args[1] is passed to DB.DeleteDB as given, after the connection
                    // configuration has been loaded; the program then ends with 0.
                    ConfigMgmt.FindDBAndSetConnStrFromFile();
                    DB.DeleteDB(args[1]);
                    QuitProgram(0);
                }
                else if (args.Any(n => n.ToLower() == "/setsqlpath"))
                {
                    //Registrykey öffnen
                    RegistryKey basekey = null;
                    // Native 64-bit and WOW64 both use the 64-bit registry view; otherwise the
                    // 32-bit view is opened. This is the same choice GetSQLServerPath makes.
                    if (Helper.PlatFormDetect.PlatformType == Helper.PlatFormDetect.EPlatformType.Native64Bit || Helper.PlatFormDetect.PlatformType == Helper.PlatFormDetect.EPlatformType.WOW64)
                    {
                        //64bit
                        basekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    }
                    else
                    {
                        //32bit
                        basekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                    }
                    if (basekey == null)
                    {
                        WriteLine("Fehler beim Auslesen des SQL-Server-Pfades!");
                        QuitProgram(88001);
                    }

                    // Three instance subkeys are tried in order, and the first one that exists is
                    // used. Unlike GetSQLServerPath, the key is opened writable because its values
                    // are changed below.
                    RegistryKey skMSSQL16 = basekey.OpenSubKey(
                        @"Software\Microsoft\Microsoft SQL Server\MSSQL16.TORVANOR\MSSQLServer", true);

                    if (skMSSQL16 == null)
                    {
                        skMSSQL16 = basekey.OpenSubKey(
                            @"Software\Microsoft\Microsoft SQL Server\MSSQL12.TORVANOR\MSSQLServer", true);
                        if (skMSSQL16 == null)
                        {

                            skMSSQL16 = basekey.OpenSubKey(
                                @"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.TORVANOR\MSSQLServer", true);
                            if (skMSSQL16 == null)
                            {
                                WriteLine("Fehler 2 beim Auslesen des SQL-Server-Pfades!");
                                QuitProgram(88002);
                            }
                        }
                    }


                    //Werte auslesen
                    String strDataPath = skMSSQL16.GetValue("DefaultData", "").ToString();
                    String strLogPath = skMSSQL16.GetValue("DefaultLog", "").ToString();

                    WriteLine("Datenpfad:");
                    WriteLine(strDataPath);
                    WriteLine("Logpfad:");
                    WriteLine(strLogPath);

                    // Data and log folder are both set to the same argument, which keeps them
                    // equal as GetSQLServerPath requires. The old and new values are printed
                    // before and after for comparison.
                    skMSSQL16.SetValue("DefaultData", args[1]);
                    skMSSQL16.SetValue("DefaultLog", args[1]);

                    WriteLine("Pfad gesetzt - neue Werte:");

                    strDataPath = skMSSQL16.GetValue("DefaultData", "").ToString();
                    strLogPath = skMSSQL16.GetValue("DefaultLog", "").ToString();

                    WriteLine("Datenpfad:");
                    WriteLine(strDataPath);
                    WriteLine("Logpfad:");
                    WriteLine(strLogPath);

                }
            }
            //Programm endet ...
            Logging.TryClose();
        }

        /// <summary>
        /// Attaches every data file in the SQL Server data folder that does not match a current
        /// database. In reattach mode the welcome text and the copy prompt are left out, so it runs
        /// without input after DoDetachDB(true).
        /// </summary>
        static void DoAttachDb(bool bReAttachMode)
        {
            //LocalDB/Konfigurierungsdatei prüfen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            if (!bReAttachMode)
            {
                WriteLine("\r\n");
                WriteLine("Willkommen bei der Datenbankmigration von TORVANOR!");
            }

            // The elevation check may ask the user a question, so it comes after configuration
            // loading but before any service is touched.
            CheckIsElevated();

            //Prüfen ob SQL $TORVANOR installiert und in Betrieb ...
            ServiceController db = GetSQLService(true);
            // This runs only on the SQL Server host itself. The instance MSSQL$TORVANOR must exist
            // and be running, or the program ends with 88000.
            if (db == null || db.Status != ServiceControllerStatus.Running || string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
            {
                WriteLine("Das Anfügen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$TORVANOR muss gestartet sein!", ConsoleColor.Red);

                QuitProgram(88000);
            }

            //SQL-Server-Pfad auslesen
            string strDefaultDataPath = GetSQLServerPath();

            //Update-Dienst beenden ...
            StopUpdateService();

            //SQL-Server sicherheitshalber beenden
            db = StopSQLService();

            // The SQL Server instance is already stopped here, so the user can copy data files
            // into its folder without them being locked by the server.
            if (!bReAttachMode)
            {
                WriteLine("");
                WriteLine("Bitte kopieren Sie die zu übernehmenden Datenbanken jetzt nach");
                WriteLine("\"" + strDefaultDataPath + "\"");
                WriteLine("und bestätigen Sie den Abschluss mittels Enter!");
                WriteLine("");
                WriteLine("Warte auf (Enter) ...", ConsoleColor.Yellow);

                Console.CancelKeyPress += CtrlCHandler;
                // End of input (null) aborts after 200 seconds without attaching anything. The
                // update and SQL services then stay stopped.
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(200000);
                    return;
                }
            }

            //Datenbanken auflisten
            List<DB.DSQLDatabase> lstDatabases = StartSQLAndListDBs();

            //Datenbanken anhängen
            DirectoryInfo dirSQLFiles = new DirectoryInfo(strDefaultDataPath);

            //schauen ob eine neue Datenbank abgehängt wurde ...
            List<FileInfo> vecFilesFound =
                dirSQLFiles.GetFiles("TORVANOR*.mdf").ToList().Where(n => !lstDatabases.Any(m => m.Name == n.Name.TrimEnd(".mdf"))).ToList()
                .ToList();

            //Gefundene Datenbanken anfügen...
            if (vecFilesFound.Count > 0)
            {
                WriteLine("Liste der anzuhängenden Datenbanken:");
                WriteLine("--");
                foreach (FileInfo fiMDF in vecFilesFound)
                {
                    WriteLine(fiMDF.Name.TrimEnd(".mdf") + " --> " + fiMDF.FullName);
                }
                WriteLine("--");

                foreach (FileInfo fiMDF in vecFilesFound)
                {
                    //DB-Pfad ermitteln ...
                    string strDBName = fiMDF.Name.TrimEnd(".mdf");

                    //DB-Namen mit Space nicht updaten
                    if (strDBName.Contains(" "))
                    {
                        WriteLine("Datenbank '" + strDBName + "' wird übersprungen, da ein Leerzeichen im Datenbank-Namen enthalten ist.", ConsoleColor.Red);
                        continue;
                    }

                    WriteLine("Hänge Datenbank an: " + strDBName);

                    string strPathMDF = fiMDF.FullName;
                    // The log file name comes from the MDF name, for example "TORVANOR.mdf"
                    // becomes "TORVANOR_log.ldf" in the same folder.
                    string strPathLDF = fiMDF.FullName.Replace(".mdf", "_log.ldf");

                    WriteLine("DBPath: " + strPathMDF);
                    WriteLine("LogPath: " + strPathLDF);

                    DB.AttachDB(strDBName, strPathMDF, strPathLDF);

                    // The attach line is printed again after DB.AttachDB returns, so each database
                    // shows once before and once after its attach.
                    WriteLine(fiMDF.Name.TrimEnd(".mdf") + " --> " + fiMDF.FullName);
                }
            }

            WriteLine("--");
            // Runs even when nothing was attached, so /attachdb can also be used just to repair
            // permissions and restart the update service.
            foreach (DB.DSQLDatabase db2 in DB.GetSQLDatabases())
            {
                WriteLine("Prüfe Berechtigungen für DB: " + db2.Name);
                DB.RepairUserPermissions(db2.Name);
            }

            WriteLine("--");
            WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
            WriteLine("--");

            //Update-Dienst wieder starten ...
            StartUpdateService();

            // Always ends the process, so in /reattachdb and /reattachdbcheck nothing after
            // DoAttachDb runs.
            QuitProgram(0);
        }

        /// <summary>
        /// Detaches all databases. In plain mode it asks for confirmation and keeps the update
        /// databases attached? No: it passes true to DetachAllDBs, so every database, update
        /// databases included, is detached in both modes.
        /// </summary>
        static void DoDetachDB(bool bReAttachMode)
        {
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            CheckIsElevated();

            //Prüfen ob SQL $TORVANOR installiert und in Betrieb ...
            ServiceController db = GetSQLService(true);
            // Same server-side requirement as attach and restore, but a failure here ends with
            // 89000 instead of 88000.
            if (db == null || db.Status != ServiceControllerStatus.Running || string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
            {
                WriteLine("Das Trennen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$TORVANOR muss gestartet sein!");

                QuitProgram(89000);
            }

            WriteLine("");
            if (!bReAttachMode)
            {
                WriteLine("Sind Sie sicher, dass Sie alle Datenbanken TRENNEN möchten? (j/n)");
                // Anything other than "j", including end of input, ends the program with 89001
                // before any service is stopped.
                if ((Console.ReadLine() ?? "").ToLower() != "j")
                {
                    //Abbruch
                    QuitProgram(89001);
                }
            }

            //Update-Dienst beenden ...
            StopUpdateService();

            // Unlike the restore path, the update service is not started again here. In reattach
            // mode DoAttachDb starts it afterwards; after a plain detach it stays stopped.
            DetachAllDBs(true);

            if (!bReAttachMode)
            {
                WriteLine("!!!!!!Achtung!!!!!!");
                WriteLine("Entfernen Sie jetzt bitte sämtliche nicht mehr benötigte Datenbankdateien aus dem Datenbankverzeichnis, ");
                WriteLine("da ansonsten möglicherweise die zukünftige Anlage von Dokumentendatenbanken nicht automatisch funktioniert.");
                WriteLine("Damit TORVANOR anschließend wieder funktioniert, müssen zumindest die Datenbanken:");
                WriteLine("TORVANOR");
                WriteLine("TORVANOR_Ueb");
                WriteLine("TORVANOR_Upd");
                WriteLine("sowie allfällig zugehörige Dokumentendatenbanken wieder ins Verzeichnis kopiert werden,");
                WriteLine("und mittels /attachdb angehängt werden!");
            }
            WriteLine("--");
            if (!bReAttachMode)
            {
                WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
            }
            WriteLine("--");
        }

        /// <summary>
        /// Starts the SQL Server instance if needed and repeats the listing every ten seconds until
        /// it succeeds. There is no attempt limit, so a server that never answers keeps this loop
        /// running.
        /// </summary>
        static List<DB.DSQLDatabase> StartSQLAndListDBs()
        {
            //SQL-Dienst starten
            StartSQLService();

            List<DB.DSQLDatabase> lstDatabases = null;
            while (lstDatabases == null)
            {
                try
                {
                    lstDatabases = ShowCurrentDatabases();
                }
                catch (Exception ex)
                {
                    // Resetting to null keeps the while condition true, so the next pass tries the
                    // listing again after the wait.
                    lstDatabases = null;
                    
                    WriteLine("Ausnahme beim Abfragen der Datenbanken ... vermutlich ist der SQL-Server noch nicht bereit.");
                    WriteLine("Detaillierte Fehlermeldung:");
                    WriteLine("");
                    WriteLine(ex.ToString());
                    WriteLine("");

                    WriteLine("");
                    WriteLine("Warte 10 Sekunden, bis SQL-Server bereit ist ...");
                    Thread.Sleep(10 * 1000);
                }
            }

            return lstDatabases;
        }

        static List<DB.DSQLDatabase> DetachAllDBs(bool bUpdateDB)
        {
            // The list is read and printed before anything is detached, and the same list is
            // returned. It describes the databases as they were, not what is still attached.
            List<DB.DSQLDatabase> lstDatabases = ShowCurrentDatabases();

            WriteLine("Trenne Datenbanken...");

            WriteLine("--");
            foreach (DB.DSQLDatabase dbITM in lstDatabases)
            {
                // When bUpdateDB is false, databases whose names start with TORVANOR_Upd stay
                // attached. Every other database is detached.
                if (!dbITM.Name.StartsWith("TORVANOR_Upd") || bUpdateDB)
                {
                    WriteLine("Trenne Datenbank: " + dbITM.Name);
                    DB.DetachDB(dbITM.Name);
                }
            }

            WriteLine("--");
            return lstDatabases;
        }

        /// <summary>
        /// Gibt das SQL-Server-Verzeichnis aus
        /// </summary>
        /// <returns></returns>
        static string GetSQLServerPath()
        {
            //Registrykey öffnen
            RegistryKey basekey = null;
            // Native 64-bit and WOW64 both use the 64-bit view, so a 32-bit process on a 64-bit
            // system also reads the instance keys from the 64-bit registry.
            if (Helper.PlatFormDetect.PlatformType == Helper.PlatFormDetect.EPlatformType.Native64Bit || Helper.PlatFormDetect.PlatformType == Helper.PlatFormDetect.EPlatformType.WOW64)
            {
                //64bit
                basekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                //32bit
                basekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            }
            if (basekey == null)
            {
                WriteLine("Fehler beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88001);
            }

            // Opened read-only. The three instance subkeys are tried in order and the first one
            // found wins; if none exists, the program ends with 88002.
            RegistryKey skMSSQL16 = basekey.OpenSubKey(
                @"Software\Microsoft\Microsoft SQL Server\MSSQL16.TORVANOR\MSSQLServer");

            if (skMSSQL16 == null)
            {
                skMSSQL16 = basekey.OpenSubKey(
                    @"Software\Microsoft\Microsoft SQL Server\MSSQL12.TORVANOR\MSSQLServer");
                if (skMSSQL16 == null)
                {

                    skMSSQL16 = basekey.OpenSubKey(
                        @"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.TORVANOR\MSSQLServer");
                    if (skMSSQL16 == null)
                    {
                        WriteLine("Fehler 2 beim Auslesen des SQL-Server-Pfades!");
                        QuitProgram(88002);
                    }
                }
            }

            //Werte auslesen
            String strDataPath = skMSSQL16.GetValue("DefaultData", "").ToString();
            String strLogPath = skMSSQL16.GetValue("DefaultLog", "").ToString();

            // An empty data folder gives 88003 and an empty log folder gives 88004. A missing
            // value counts as empty because of the "" default.
            if (String.IsNullOrEmpty(strDataPath))
            {
                WriteLine("Fehler 3 beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88003);
            }

            if (String.IsNullOrEmpty(strLogPath))
            {
                WriteLine("Fehler 4 beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88004);
            }

            WriteLine("");
            WriteLine("SQL-Server-Daten-Pfad ermittelt: ");
            WriteLine(strDataPath);
            // The folders are compared as exact strings, so they must match character for
            // character. Any difference ends with 88005, because restore and attach expect data
            // and log files in one folder.
            if (strDataPath != strLogPath)
            {
                WriteLine("Abweichenden SQL-Server-Log-Pfad ermittelt: ");
                WriteLine(strLogPath);
                WriteLine("Fehler 5 beim Auslesen des SQL-Server-Pfades!");
                QuitProgram(88005);
            }

            // Only returned when all checks passed, since every failed check ends the process
            // first.
            return strDataPath;
        }

        /// <summary>
        /// Stellt sicher, dass Administrator-Rechte vorhanden sind oder fragt diese an ...
        /// </summary>
        static void CheckIsElevated()
        {
            // If not elevated, the user may still choose to go on with "j"; any other answer, or
            // end of input, ends with code 5.
            if (!Helper.IsElevated)
            {
                WriteLine("Achtung! Zur Ausführung des Programms werden Administrator-Rechte benötigt,\r\n welche Sie derzeit nicht besitzen. Möchten Sie trotzdem fortfahren? (j/n)", ConsoleColor.Yellow);
                if ((Console.ReadLine() ?? "").ToLower() != "j")
                {
                    //Abbruch
                    QuitProgram(5);
                }
            }

        }

        /// <summary>
        /// Bei Strg + C im Console.ReadLine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        static void CtrlCHandler(object sender, ConsoleCancelEventArgs args)
        {
            // Passing true restarts both services before exiting with 88007, so an aborted restore
            // or attach does not leave them stopped. The handler does not cancel the event, so the
            // runtime's default termination also applies.
            WriteLine("Strg+C erhalten ... Programm wird beendet!");
            QuitProgram(88007, true);
        }

        /// <summary>
        /// Zeigt eine Liste der existierenden (DB-)Datenbanken aus.
        /// </summary>
        static List<DB.DSQLDatabase> ShowCurrentDatabases()
        {
            WriteLine("Liste der bestehenden Datenbanken:");
            WriteLine("--");
            // Every database is printed as its name followed by the data and log file names and
            // paths, with a blank line between entries but not before the first one.
            List<DB.DSQLDatabase> lstDatabases = DB.GetSQLDatabases();
            bool bFirst = true;
            foreach (DB.DSQLDatabase db in lstDatabases)
            {
                if (!bFirst)
                {
                    WriteLine("");
                }
                WriteLine("DB: " + db.Name);
                WriteLine(" " + db.MdfName + " ... ");
                WriteLine("  " + db.MdfPath);
                WriteLine(" " + db.LdfName + " ... ");
                WriteLine("  " + db.LdfPath);

                bFirst = false;
            }
            WriteLine("--");
            return lstDatabases;
        }

        /// <summary>
        /// SQL-Dienst starten wenn notwendig
        /// </summary>
        /// <returns>Dienst-Objekt</returns>
        static ServiceController StartSQLService()
        {
            // Without the flag, GetSQLService ends the program with code 2 if the instance service
            // is not registered, so db is never null here.
            ServiceController db = GetSQLService();

            if (db.Status != ServiceControllerStatus.Running)
            {
                WriteLine("Starte Datenbank-Dienst...");
                db.Start();
                // WaitForStatus without a timeout blocks until the service reports Running.
                db.WaitForStatus(ServiceControllerStatus.Running);
                WriteLine("Datenbank-Dienst läuft.");
            }

            return db;
        }

        /// <summary>
        /// Update-Dienst starten wenn notwendig
        /// </summary>
        /// <returns>Dienst-Objekt</returns>
        static ServiceController StartUpdateService()
        {
            // A second call made while a start is in progress returns null at once instead of a
            // controller.
            if (bIsInStartUpdateService)
            {
                return null;
            }
            try
            {
                // The flag is reset in finally, so an exception from Start or WaitForStatus still
                // allows later calls.
                bIsInStartUpdateService = true;
                ServiceController db = GetUpdateService();

                if (db.Status != ServiceControllerStatus.Running)
                {
                    WriteLine("Starte Update-Dienst ...");
                    db.Start();
                    db.WaitForStatus(ServiceControllerStatus.Running);
                    WriteLine("Update-Dienst läuft.");
                }
                return db;
            }
            finally
            {
                bIsInStartUpdateService = false;
            }
        }

        /// <summary>
        /// Update-Dienst stoppen
        /// </summary>
        /// <returns></returns>
        static ServiceController StopUpdateService()
        {
            ServiceController db = GetUpdateService();

            // Only a Running service gets a stop command; any other state, pending states
            // included, is reported as already stopped.
            if (db.Status == ServiceControllerStatus.Running)
            {
                WriteLine("Beende Update-Dienst ...");
                db.Stop();
                db.WaitForStatus(ServiceControllerStatus.Stopped);
                WriteLine("Update-Dienst beendet.");
            }
            else
            {
                WriteLine("Update-Dienst bereits beendet!");
            }

            return db;
        }

        /// <summary>
        /// Update-Dienst-Object auslesen ...
        /// </summary>
        /// <returns>Dienst-Objekt</returns>
        static ServiceController GetUpdateService()
        {
            // Searched by the fixed service name among all registered services. If it is missing,
            // the program ends with code 2, so callers always get a controller.
            ServiceController db = ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault();
            if (db == null)
            {
                WriteLine("Fehler: Update-Dienst nicht gefunden! Ist TORVANOR korrekt installiert?");

                QuitProgram(2);
            }

            return db;
        }

        /// <summary>
        /// SQL-Dienst stoppen wenn notwendig
        /// </summary>
        /// <returns>Dienst-Objekt</returns>
        static ServiceController StopSQLService()
        {
            ServiceController db = GetSQLService();

            if (db.Status == ServiceControllerStatus.Running)
            {
                WriteLine("Beende Datenbank-Dienst...");
                db.Stop();
                db.WaitForStatus(ServiceControllerStatus.Stopped);
                WriteLine("Datenbank-Dienst beendet.");
            }
            else
            {
                WriteLine("Datenbank-Dienst bereits beendet!");
            }

            return db;
        }

        /// <summary>
        /// SQL-Dienst-Objekt auslesen ...
        /// </summary>
        /// <returns>Dienst-Objekt</returns>
        static ServiceController GetSQLService(bool bIgnoreError = false)
        {
            // The instance service name is fixed. With bIgnoreError the method returns null, which
            // lets the server checks print their own message and exit code.
            ServiceController db = ServiceController.GetServices().Where(n => n.ServiceName == "MSSQL$TORVANOR").FirstOrDefault();
            if (db == null)
            {
                if (bIgnoreError)
                {
                    return db;
                }

                WriteLine("Fehler: Datenbank-Dienst nicht gefunden! Ist TORVANOR korrekt als Server- oder Einzelplatzversion installiert?");

                QuitProgram(2);
            }

            return db;
        }

        /// <summary>
        /// Prüft ob der Dienst verfügbar ist
        /// </summary>
        static bool CheckIfServiceIsAvailable()
        {
            Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
            int nTry = 1;
            bool bSend = false;
            // SendAreYouHere is called before the counter check, so the service is tried 11 times
            // in total with 10 pauses of six seconds between them. For example, if only the third
            // try succeeds, there were two pauses and nTry is 3.
            while (!(bSend = SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000)) && nTry <= 10)
            {
                Thread.Sleep(6000);
                nTry++;
                Logging.TryWriteMessage("Console", nTry.ToString() + ". Versuch für kontaktiere Dienst...");
            }
            return bSend;
        }

        /// <summary>
        /// Wird aufgerufen wenn Ausnahmen unbehandelt aufgetreten sind
        /// </summary>
        /// <param name="sender">Eventsender</param>
        /// <param name="e">Event-Argumente</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exception objects that are not of type Exception are ignored.
            if (e.ExceptionObject is Exception)
            {
                HandleException(e.ExceptionObject as Exception);
            }
        }

        /// <summary>
        /// Behandelt Ausnahmen
        /// </summary>
        /// <param name="e">Ausnahme</param>
        private static void HandleException(Exception e)
        {
            // Each step has its own empty catch, so a failing event-log write still lets the log
            // be closed, and neither failure raises a second exception inside the handler.
            try
            {
                QUAVABEXEventlog.WriteError(QUAVABEXEventlog.ERROR_UNHANDLED_EXCEPTION, "Unbehandelte Ausnahme: " + e.Message + "\r\n" + e.ToString());
            }
            catch
            {
            }
            try
            {
                Logging.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the service class outside the service control manager. Output is switched to the
        /// log only after Initialized becomes true, polled every 400 ms. Thread.Sleep(-1) then
        /// blocks this thread forever.
        /// </summary>
        static void RunWithConsole()
        {
            ServiceMain sm = new ServiceMain();
            sm.OnStartNotAService();
            while (!sm.Initialized)
            {
                Thread.Sleep(400);

            }
            sm.DoOutput = WriteLine_Simple;

            Thread.Sleep(-1);
        }

        /// <summary>
        /// Installs only when no service with the fixed name is registered yet, so running it again
        /// only prints a note. Errors from the installer are printed, not raised.
        /// </summary>
        static void DoInstall(string[] args)
        {
            try
            {
                string[] saArgs = null;
                if (args.Length >= 3)
                {
                    // With at least three arguments, the account name and password come from
                    // args[1] and args[2]; otherwise the local option is passed. The executable
                    // path is always last.
                    saArgs = new string[4]
                    {
                        "/LogFile="
                        ,"/username=" + args[1]
                        ,"/password=" + args[2]
                        ,_baseDir + "\\" + "SuchtmittelnachweisService.exe"
                    };
                }
                else
                {
                    saArgs = new string[3]
                    {
                        "/LogFile="
                        ,"/LOCAL=TRUE"
                        ,_baseDir + "\\" + "SuchtmittelnachweisService.exe"
                    };
                }


                //prüfen, ob der Dienst bereits installiert wurde ...
                if (ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault() == null)
                {
                    WriteLineAligned("Ausgabe der Installation:");

                    ManagedInstallerClass.InstallHelper(saArgs);
                    WriteLineAligned("Ende der Ausgabe der Installation");
                }
                else
                {
                    WriteLine("Dienst ist bereits im Dienstmanager gelistet und wird daher nicht erneut installiert!");
                }

            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Installieren des Dienstes", ex0);
            }
        }

        static void DoUnInstall()
        {
            try
            {
                // The uninstall arguments include "/u", and they are passed only if the service is
                // registered.
                if (ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault() != null)
                {
                    string[] saArgs = new string[3]
                    {
                        "/LogFile="
                        ,"/u"
                        ,_baseDir + "\\" + "SuchtmittelnachweisService.exe"
                    };
                    WriteLineAligned("Ausgabe der Deinstallation");
                    ManagedInstallerClass.InstallHelper(saArgs);
                    WriteLineAligned("Ende der Ausgabe der Deinstallation");
                }
                else
                {
                    WriteLine("Der Dienst ist nicht mehr im Dienstmanager gelistet und kann daher nicht deinstalliert werden!");
                }
            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Deinstallieren des Dienstes", ex0);
            }
        }

        static void SetServiceMode()
        {
            if (ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault() != null)
            {
                try
                {
                    // Called only after a successful lookup, so a service that failed to install
                    // prints the not-listed message instead.
                    SVCInstaller.SetStartupTypeAndDependencies();
                    WriteLine("ServiceMode gesetzt!");
                }
                catch (Exception ex0)
                {
                    WriteException("Fehler beim Ändern des Startmodus", ex0);
                }
            }
            else
            {
                WriteLine("Der Dienst ist nicht im Dienstmanager gelistet und kann daher nicht geändert werden!");
            }
        }

        static bool DoStart()
        {
            try
            {
                // Only a Stopped service is started. Any other state, including StartPending,
                // returns false with that state logged.
                ServiceController servCntr = ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault();
                if (servCntr != null)
                {
                    if (servCntr.Status == ServiceControllerStatus.Stopped)
                    {
                        Logging.TryWriteMessage("Console", "Dienst wird gestartet...");
                        servCntr.Start();
                        Logging.TryWriteMessage("Console", "Startbefehl gesetzt...");
                        servCntr.WaitForStatus(ServiceControllerStatus.Running);
                        Logging.TryWriteMessage("Console", "Dienst wurde gestartet!");
                        return true;
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Dienst kann nicht gestartet werden. Der Status lautet: " + servCntr.Status.ToString());
                        return false;
                    }
                }
                else
                {
                    Logging.TryWriteMessage("Console", "Dienst wurde nicht gefunden!");
                    return false;
                }
            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Starten des Dienstes", ex0);
                return false;
            }
        }

        static void DoStartS()
        {
            try
            {
                ServiceController servCntr = ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault();
                if (servCntr != null)
                {
                    if (servCntr.Status == ServiceControllerStatus.Stopped)
                    {
                        // Up to 50 start rounds, each polling once a second for at most 45
                        // seconds. The post-decrement means zähler already reads 49 during the
                        // first round, so a first-round success writes 49 to the event log.
                        int zähler = 50;
                        while (zähler-- > 0)
                        {
                            WriteLine("Dienst wird gestartet...");
                            servCntr.Start();
                            WriteLine("Startbefehl gesetzt...");
                            WriteLine(servCntr.Status.ToString());
                            string strMessageForEventLOG = "";
                            for (int i = 0; i < 45; i++)
                            {
                                Thread.Sleep(1000);

                                servCntr.Refresh();
                                WriteLine("Dienstart: ");
                                if (servCntr.Status == ServiceControllerStatus.Running)
                                {
                                    WriteLine("!");
                                    // The event-log text collects one character per poll: a dot
                                    // while waiting and "!" on success. For example, success on
                                    // the fourth second gives "...!".
                                    strMessageForEventLOG = strMessageForEventLOG + "!";
                                    break;
                                }
                                else
                                {
                                    WriteLine(".");
                                    strMessageForEventLOG = strMessageForEventLOG + ".";
                                    continue;
                                }
                            }
                            WriteLine("");
                            if (servCntr.Status == ServiceControllerStatus.Running)
                            {
                                servCntr.Refresh();
                                WriteLine("Dienst läuft...");

                                QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.INFO_SERVICE_STARTS, "Dienststart: " + zähler.ToString() + "\r\n" + strMessageForEventLOG);

                                break;
                            }
                        }
                    }
                    else
                    {
                        WriteLine("Dienst kann nicht gestartet werden. Der Status lautet: " + servCntr.Status.ToString());
                    }
                }
                else
                {
                    WriteLine("Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Starten des Dienstes (/starts)", ex0);
            }
        }

        static void DoStop()
        {
            try
            {
                ServiceController servCntr = ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault();
                if (servCntr != null)
                {
                    // CanStop is false when the service is not running, so this branch reports the
                    // current status instead of stopping.
                    if (servCntr.CanStop)
                    {
                        WriteLine("Dienst wird beendet...");
                        servCntr.Stop();
                        WriteLine("Stopbefehl gesetzt...");
                        servCntr.WaitForStatus(ServiceControllerStatus.Stopped);
                        WriteLine("Dienst wurde beendet!");
                    }
                    else
                    {
                        WriteLine("Dienst kann nicht beendet werden. Status lautet: " + servCntr.Status.ToString());
                    }
                }
                else
                {
                    WriteLine("Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Beenden des Dienstes", ex0);
            }
        }

        static void DoRestart()
        {
            try
            {
                ServiceController servCntr = ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault();
                if (servCntr != null)
                {
                    // A stopped service cannot be stopped, so this branch skips straight to the
                    // start below. The start is sent in both cases, so a service that was not
                    // running is started too.
                    if (servCntr.CanStop)
                    {
                        Logging.TryWriteMessage("Console", "Dienst läuft, Stopbefehl wird gesetzt...");
                        servCntr.Stop();
                        Logging.TryWriteMessage("Console", "Stopbefehl gesetzt...");
                        servCntr.WaitForStatus(ServiceControllerStatus.Stopped);
                        Logging.TryWriteMessage("Console", "Dienst wurde beendet!");
                    }
                    else
                    {
                        Logging.TryWriteMessage("Console", "Dienst läuft nicht.");
                    }
                    Logging.TryWriteMessage("Console", "Dienst wird gestartet...");
                    servCntr.Start();
                    Logging.TryWriteMessage("Console", "Startbefehl gesetzt...");
                    servCntr.WaitForStatus(ServiceControllerStatus.Running);
                    Logging.TryWriteMessage("Console", "Dienst wurde gestartet!");
                }
                else
                {
                    Logging.TryWriteMessage("Console", "Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex0)
            {
                WriteLine(ex0.ToString());
            }
        }

        static void Status()
        {
            try
            {
                ServiceController servCntr = ServiceController.GetServices().Where(n => n.ServiceName == "SMNWService").FirstOrDefault();
                if (servCntr != null)
                {
                    // Prints the status read when the controller was looked up.
                    Logging.TryWriteMessage("Console", "Status des Dienstes SMNWService: " + servCntr.Status.ToString());
                }
                else
                {
                    Logging.TryWriteMessage("Console", "Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Abfragen des Dienststatus", ex0);
            }
        }

        static void TestSicherungsstrecke()
        {
            Logging.TryWriteMessage("Console", "Kontaktiere Dienst...");
            if (SuchtmittelnachweisService.IPC.IPC.SendAreYouHere(2000))
            {
                Logging.TryWriteMessage("Console", "Antwort vom Dienst erhalten! Sende Befehl...");
                string ret = SuchtmittelnachweisService.IPC.IPC.SendIn("TestSicherungsstrecke");
                // A reply starting with "OK" gives exit code 0. Otherwise the "Fehler" line is
                // removed and the rest is parsed as a number plus 101; for example, "Fehler\r\n3"
                // gives 104.
                if (ret.StartsWith("OK"))
                {
                    QuitProgram(0);
                }
                ret = ret.Replace("Fehler\r\n", "");
                QuitProgram(101 + int.Parse(ret));
            }
            else
            {
                Logging.TryWriteMessage("Console", "Keine Antwort erhalten! Dienst nicht gestartet?");
                // Code 100 means the service did not answer; codes of 101 and above carry the
                // service's error number.
                QuitProgram(100);
            }
        }

        static void Register()
        {
            try
            {
                // True means the event-log source was created by this call; false means it already
                // existed.
                if (SVCInstaller.RegisterEventlogSource())
                {
                    WriteLine("Ereignislog-Quelle wurde erfolgreich angelegt!");
                }
                else
                {
                    WriteLine("Ereignislog-Quelle existiert bereits!");
                }
            }
            catch (Exception ex0)
            {
                WriteException("Fehler beim Registrieren der Ereignislog-Quelle", ex0);
            }
        }

        /// <summary>
        /// Errors are written through WriteLine between two banner lines and include the full
        /// exception text with its stack trace.
        /// </summary>
        private static void WriteException(string Beschreibung, Exception ex)
        {
            WriteLine("");
            WriteLine("");
            WriteLineAligned("Fehler aufgetreten:");
            WriteLine(Beschreibung + " ... \r\n");
            WriteLine(ex.ToString());
            WriteLineAligned("Ende der Ausgabe");
        }

        private static void WriteLineAligned(string text)
        {
            // Centers the text in dashes for a width of 74. For a 20-character text, spaceleft is
            // 54, and fit and fil are both 27. For 21 characters, spaceleft is 53, fit is 26 and
            // fil is 27, so the odd dash goes to the right. Text of 74 characters or more is
            // printed without dashes.
            int spaceleft = 74 - text.Length;
            if (spaceleft <= 0)
            {
                WriteLine(text);
                return;
            }
            int fit = spaceleft / 2;
            int fil = spaceleft / 2 + spaceleft % 2;
            WriteLine("".PadLeft(fit, '-') + " " + text + " " + "".PadLeft(fil, '-'));
        }

        private static void WriteLine_Simple(string text)
        {
            // Has the plain one-argument shape used for ServiceMain.DoOutput in RunWithConsole,
            // and writes under the "Out" category without color.
            Logging.TryWriteMessage("Out", text);
        }

        private static void WriteLine(string text, ConsoleColor? color = null)
        {
            // Every console message in this class goes through the log writer under "Out", with an
            // optional color for prompts and errors.
            Logging.TryWriteMessage("Out", text, color);
        }

        private static void WriteLineClean(string text)
        {
            // Same as WriteLine but with an empty category and no color.
            Logging.TryWriteMessage("", text);
        }

    }


}
