/*
 * Runs as a Windows service, or as a plain process through OnStartNotAService, that prepares its
 * environment and databases on a background init thread before starting a randomized timer. The
 * init thread checks prerequisites and configuration, runs housekeeping steps, and creates or
 * upgrades the SQL databases. While the main database reports TooHighVersion, it keeps trying a
 * program update. Once initialization finishes, each timer tick or control call runs DoWork, which
 * walks the ServiceAction list in order under a lock and executes every action whose wait interval
 * has elapsed. OnStop sets a shared shutdown flag and event, which every init step and each DoWork
 * pass check so they can end early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SuchtmittelnachweisService
{

    public class ServiceMain : ServiceBase
    {
        /// <summary>
        /// Created only at the end of a successful initialization, so it is null before that, and
        /// OnStop checks for null before stopping it.
        /// </summary>
        System.Timers.Timer _timer;

        /// <summary>
        /// Volatile because OnStop sets it on the service control thread while the init thread and
        /// DoWork read it on other threads.
        /// </summary>
        volatile bool _bShutdown;
        /// <summary>
        /// Becomes true only after every init step has passed without a shutdown request, and it
        /// never returns to false.
        /// </summary>
        volatile bool _bInitialized;
        /// <summary>
        /// Serves as an interruptible sleep for the init thread. SetShutdown sets it and nothing
        /// resets it, so once shutdown starts every later WaitOne returns at once.
        /// </summary>
        ManualResetEvent ShutdownEvent = new ManualResetEvent(false);
        bool _bIPCInitialized = false;
        /// <summary>
        /// Stays empty until InitServiceActions runs, so a DoWork call before that logs a count of
        /// 0 and executes nothing. DoWork also locks on this list.
        /// </summary>
        List<ServiceAction> _lstWork = new List<ServiceAction>();

        private IContainer components = null;

        public ServiceMain()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "SMNWService";
        }

        /// <summary>
        /// The flag is set before the event, so a thread woken by the event already sees the flag
        /// as true.
        /// </summary>
        void SetShutdown()
        {
            _bShutdown = true;
            ShutdownEvent.Set();
        }

        public bool Initialized { get { return _bInitialized; } }
        public bool InShutdown { get { return _bShutdown; } }

        #region Output
        public delegate void dlgOutput(string output);
        public dlgOutput DoOutput { get; set; }

        /// <summary>
        /// Every message goes to the file log, and it also goes to the optional DoOutput callback
        /// when a host has assigned one.
        /// </summary>
        void Output(string output)
        {
            if (DoOutput != null)
                DoOutput(output);
            Logging.WriteMessage("DoOutput", output);
        }
        #endregion

        #region Aktionen
        const string SERVICEACTION_CHECKNEW_VERSION_HTTPS = "CheckNewVersionHTTPs";
        const string SERVICEACTION_CHECKNEW_DATENDIENSTVERSION_HTTPS = "CheckNewDatendienstVersionHTTPs";
        const string SERVICEACTION_CHECKNEW_GESTOHLEN_VERSION_HTTPS = "CheckNewGestohlenVersionHTTPs";
        const string SERVICEACTION_CHECKFORUPDATE_IN_LOCALDB = "CheckForUpdateInLocalDBServer";
        const string SERVICEACTION_CHECKFORUPDATE_DATENDIENST_INLOCALDB = "CheckForUpdateInLocalDBDatendienst";
        const string SERVICEACTION_CHECKFORUPDATE_GESTOHLEN_INLOCALDB = "CheckForUpdateInLocalDBGestohlen";
        const string SERVICEACTION_CHECK_FOR_BACKUP = "CheckForBackup";
        const string SERVICEACTION_CHECK_FOR_NEW_EREZEPTE = "DoCheckForNewERezepte";
        const string SERVICEACTION_CHECK_FOR_NEW_SGSCHEINE = "DoCheckForNewSGScheine";
        const string SERVICEACTION_CHECK_WARMUPCACHE = "DoCheckWarmupCache";

        /// <summary>
        /// One scheduled task: a label, a minimum gap in minutes between completed runs, the
        /// delegate to call, and the time of the last completed run.
        /// </summary>
        public class ServiceAction
        {
            public ServiceAction(string bez, int waitMinutes, dlgDoExec DoAction)
            {
                Bezeichnung = bez;
                WaitMinutes = waitMinutes;
                Do = DoAction;
                // Starting 200 days in the past makes each action due on the first DoWork pass,
                // because the largest interval in the list is 60 minutes.
                LastExec = DateTime.Now.AddDays(-200);
            }

            public string Bezeichnung { get; set; }

            public int WaitMinutes { get; set; }
            public delegate ServiceActionResult dlgDoExec();
            public dlgDoExec Do { get; set; }
            public DateTime LastExec { get; set; }
            /// <summary>
            /// True when LastExec plus WaitMinutes lies strictly before now. For example, with 15
            /// minutes and LastExec at 10:00, it first returns true just after 10:15.
            /// </summary>
            public bool ShouldExec()
            {
                return (LastExec.AddMinutes(WaitMinutes) < DateTime.Now);
            }
        }
        /// <summary>
        /// Result of one action, as DoWork reads it. MarkAsCompleted restarts the action's
        /// interval, BeSilent ends the current pass, Status is logged, and ActionResult is what the
        /// forced public methods return.
        /// </summary>
        public class ServiceActionResult
        {
            public bool MarkAsCompleted { get; set; }
            public bool ActionResult { get; set; }
            public bool BeSilent { get; set; }
            public string Status { get; set; }
        }
        #endregion

        #region IPC
        /// <summary>
        /// The flag is set before listening starts, so OnStop calls IPC.Shutdown whenever listening
        /// was attempted.
        /// </summary>
        void InitIPC()
        {
            _bIPCInitialized = true;
            SuchtmittelnachweisService.IPC.IPC.SetService(this);
            SuchtmittelnachweisService.IPC.IPC.StartListenAsync();
        }
        #endregion

        #region Init

        /// <summary>
        /// Legt das Aktions-Array an
        /// </summary>
        void InitServiceActions()
        {
            // The list is rebuilt from scratch, and its order is the execution order within a
            // pass. A BeSilent result stops the actions that follow it until the next pass.
            // Intervals are 60 minutes for the three version checks, 15 for the local DB checks
            // and backup, 5 for ERezepte, and 30 for SGScheine and the warmup cache.
            _lstWork = new List<ServiceAction>();
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKNEW_VERSION_HTTPS, 60,
                DoCheckNewVersionHTTPs));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKNEW_DATENDIENSTVERSION_HTTPS, 60,
                DoCheckNewDatendienstVersionHTTPs));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKNEW_GESTOHLEN_VERSION_HTTPS, 60,
                DoCheckNewGestohlenVersionHTTPs));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_IN_LOCALDB, 15,
                DoCheckForUpdate_InLocalDB));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_DATENDIENST_INLOCALDB, 15,
                DoCheckForDatendienst_InLocalDB));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECKFORUPDATE_GESTOHLEN_INLOCALDB, 15,
                DoCheckForGestohlen_InLocalDB));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECK_FOR_BACKUP, 15,
                DoCheckForBackup));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECK_FOR_NEW_EREZEPTE, 5,
                DoCheckForNewERezepte));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECK_FOR_NEW_SGSCHEINE, 30,
                DoCheckForNewSGScheine));
            _lstWork.Add(new ServiceAction(SERVICEACTION_CHECK_WARMUPCACHE, 30,
                DoCheckWarmupCache));
        }

        /// <summary>
        /// Wird vom Control aufgerufen, um die Aufgaben zwangsweise auszuführen.
        /// </summary>
        public void DoWorkForce()
        {
            // Moving every LastExec back one year makes all actions due, so the following DoWork
            // call runs each of them, subject to BeSilent and shutdown breaks.
            if (_lstWork != null)
                _lstWork.ForEach(n => n.LastExec = DateTime.Now.AddYears(-1));
            // This Aufgaben timestamp is also moved two days back before the pass.
            Aufgaben._dtFullSGDL = DateTime.Now.AddDays(-2);

            Output("DoWorkForce");
            DoWork();
        }
        /// <summary>
        /// Bypasses the schedule and the _lstWork lock and calls the local-DB update check with
        /// force set. LastExec is not touched, and a null result is reported as false.
        /// </summary>
        public bool DoWorkForceUpdate()
        {
            Output("DoWorkForceUpdate");
            var res = DoCheckForUpdate_InLocalDB(true);
            return (res != null) ? res.ActionResult : false;
        }

        /// <summary>
        /// Forced version check over HTTPS, outside the schedule. A null result gives false.
        /// </summary>
        public bool DoForceGetUpdate()
        {
            Output("DoForceGetUpdate");
            var res = DoCheckNewVersionHTTPs(true);
            return (res != null) ? res.ActionResult : false;
        }

        /// <summary>
        /// Forced backup check, outside the schedule and without changing the backup action's
        /// LastExec. A null result gives false.
        /// </summary>
        public bool DoWorkForceBackup()
        {
            Output("DoWorkForceBackup");
            var res = DoCheckForBackup(true);
            return (res != null) ? res.ActionResult : false;
        }

        /// <summary>
        /// Wird vom Control aufgerufen um regulär eine Aufgabe auszuführen
        /// </summary>
        public void DoWorkRegular()
        {
            Output("DoWorkRegular");
            DoWork();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Because the timer is stopped here and started again only
        /// after DoWork returns, ticks cannot overlap even though AutoReset is true.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer stoppen da der Timer ja an dieser Stelle nicht weiterläuft
            _timer.Stop();
            // Timer-Metrik ggf. anpassen an die Last
            _timer.Interval = GetRandomCollectWait(300000, 180000);
            // Aufgaben starten
            Output("_timer_Elapsed");
            DoWork();
            // Timer erst am Schluß wieder einschalten, denn DoWork kann auch was länger dauern.
            _timer.Start();
        }
        /// <summary>
        /// These wrappers exist in pairs. The parameterless forms match dlgDoExec, so they can sit
        /// in the action list with force off, and the bool forms serve the forced public calls.
        /// </summary>
        private ServiceActionResult DoCheckNewVersionHTTPs(bool bForce)
        {
            return Aufgaben.DoCheckNewVersionHTTPs(bForce);
        }
        private ServiceActionResult DoCheckNewVersionHTTPs()
        {
            return Aufgaben.DoCheckNewVersionHTTPs(false);
        }
        private ServiceActionResult DoCheckNewDatendienstVersionHTTPs()
        {
            return Aufgaben.DoCheckNewDatendienstVersionHTTPs();
        }
        private ServiceActionResult DoCheckNewGestohlenVersionHTTPs()
        {
            return Aufgaben.DoCheckNewGestohlenVersionHTTPs();
        }
        private ServiceActionResult DoCheckForUpdate_InLocalDB()
        {
            return Aufgaben.DoCheckForUpdate_InLocalDB(false);
        }
        private ServiceActionResult DoCheckForUpdate_InLocalDB(bool bForce)
        {
            return Aufgaben.DoCheckForUpdate_InLocalDB(bForce);
        }
        private ServiceActionResult DoCheckForDatendienst_InLocalDB()
        {
            return Aufgaben.DoCheckForDatendienst_InLocalDB();
        }
        private ServiceActionResult DoCheckForNewERezepte()
        {
            return Aufgaben.DoCheckForNewERezepte();
        }
        private ServiceActionResult DoCheckForNewSGScheine()
        {
            return Aufgaben.DoCheckForNewSGScheine();
        }
        private ServiceActionResult DoCheckWarmupCache()
        {
            return Aufgaben.DoCheckWarmupCache();
        }

        private ServiceActionResult DoCheckForGestohlen_InLocalDB()
        {
            return Aufgaben.DoCheckForGestohlen_InLocalDB();
        }

        private ServiceActionResult DoCheckForBackup()
        {
            return DoCheckForBackup(false);
            
        }
        private ServiceActionResult DoCheckForBackup(bool bForce)
        {
            return Aufgaben.DoCheckForBackup(bForce);
        }
        /// <summary>
        /// Runs one pass over the action list. The lock serializes passes coming from the timer and
        /// from the control methods, so two passes never execute actions at the same time.
        /// </summary>
        void DoWork()
        {
            Output("DoWork");
            lock (_lstWork)
            {
                Output(" DoWork.lock.Begin {Workcount: " + _lstWork.Count.ToString() + "}");
                foreach (var i in _lstWork)
                {
                    // An action is due when LastExec is at or before now minus its interval. With
                    // WaitMinutes 5 at 12:00, the cut-off is 11:55, so a LastExec of 11:55 runs
                    // and 11:56 is skipped.
                    var halfagobacks = DateTime.Now.AddMinutes(-i.WaitMinutes);
                    if (i.LastExec <= halfagobacks)
                    {
                        if (i.Do == null)
                            continue;
                        Output(" DoWork.lock.Do(" + i.Bezeichnung + ")");

                        ServiceActionResult res = null;
                        try
                        {
                            // Exceptions are caught per action so one failure does not end the
                            // pass. res stays null, the action is skipped, and its LastExec is
                            // unchanged, so it is due again on the next pass.
                            res = i.Do();
                        }
                        catch(Exception ex)
                        {
                            Output(" Fehler beim Ausführen der Aufgabe \"" + i.Bezeichnung + "\": " + ex.ToString());
                        }
                        if (res == null)
                            continue;

                        Output("");
                        Output("  -> Status:  " + res.Status);
                        Output("");
                        Output(" DoWork.lock.EndDo (res.MarkAsCompleted = " + res.MarkAsCompleted + ", res.ActionResult = " + res.ActionResult + ")");
                        // Only a completed result restarts the interval. Otherwise the action
                        // stays due and runs again on the next pass, 5 to 8 minutes later.
                        if (res.MarkAsCompleted)
                            i.LastExec = DateTime.Now;

                        // A BeSilent result ends the whole pass, and the actions after this one
                        // wait for the next pass.
                        if (res.BeSilent)
                            break;

                        // Shutdown is checked after each executed action, so a stop request ends
                        // the pass before the next due action starts.
                        if (_bShutdown)
                            break;
                    }
                    else
                        Output(" DoWork.lock.Skip(" + i.Bezeichnung + ") {" + i.LastExec + " > " + halfagobacks.ToString() +"}");
                }
            }
            Output(" DoWork.lock.End");
        }
        /// <summary>
        /// The result is Min plus a fraction of MaxAdd, with NextDouble in [0,1). For 300000 and
        /// 180000 that gives 300000 to 479999 ms, roughly 5 to 8 minutes, which spreads the passes
        /// out. A new Random is created on each call.
        /// </summary>
        private int GetRandomCollectWait(int Min, int MaxAdd)
        {
            Random r = new Random();
            return Min + (int)(MaxAdd * r.NextDouble());
        }


        #endregion

        #region START
        /// <summary>
        /// IPC starts first, so control commands can arrive while initialization is still running.
        /// The slow work runs on tInitThread, so OnStart returns without waiting for it. The true
        /// argument selects ServiceBase.Stop as the failure path.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Output("Service wird gestartet");
            base.OnStart(args);
            InitIPC();
            tInitThread = new Thread(StartServiceInitThread);
            tInitThread.Start(true);
        }

        /// <summary>
        /// Same start-up as OnStart, but false makes the init failure paths call
        /// Program.QuitProgram instead of stopping a service.
        /// </summary>
        public void OnStartNotAService()
        {
            InitIPC();
            tInitThread = new Thread(StartServiceInitThread);
            tInitThread.Start(false);
        }

        /// <summary>
        /// Gives callers outside the class access to the protected OnStop, for the non-service
        /// mode.
        /// </summary>
        public void CallOnStop()
        {
            this.OnStop();
        }

        /// <summary>
        /// The timer is stopped first so no new pass starts. SetShutdown then wakes the init thread
        /// and makes running loops exit, and IPC is shut down only if InitIPC ran.
        /// </summary>
        protected override void OnStop()
        {
            Output("Service wird beendet");
            if (_timer != null)
                _timer.Stop();
            SetShutdown();
            if (_bIPCInitialized)
                SuchtmittelnachweisService.IPC.IPC.Shutdown();
            base.OnStop();
        }

        #endregion

        Thread tInitThread = null;
        /// <summary>
        /// Waits at most 15 seconds and then returns, even if the init thread is still running. It
        /// returns immediately when no init thread was started.
        /// </summary>
        public void JoinInitThread()
        {
            if (tInitThread != null)
                tInitThread.Join(15000);
        }
        /// <summary>
        /// Runs the whole initialization in sequence. Almost every step is skipped once _bShutdown
        /// is set. A failing prerequisite stops the service or quits the process, a database error
        /// exits with 1531 so Windows can restart the service, and any other exception exits with
        /// 1550.
        /// </summary>
        private void StartServiceInitThread(object obRunAsService)
        {
            try
            {
                bool bRunAsService = (bool)obRunAsService;
                // TESTEN OB SQL SERVER VORHANDEN
                if (Fixwerte.IsServerInstallation() || Fixwerte.IsEPInstallation())
                {
                    // On server or EP installations the named SQL Server service must be
                    // registered. If it is not, the service logs event 1400 and ends instead of
                    // continuing without a database.
                    if (ServiceController.GetServices().Where(n => n.ServiceName == "MSSQL$TORVANOR").FirstOrDefault() == null)
                    {
                        QUAVABEXEventlog.WriteInfo(1400, "SQL-Server MSSQL$TORVANOR (noch) nicht vorhanden, Dienst wird beendet");
                        if (bRunAsService)
                        {
                            // Waits up to 2.5 seconds before stopping. The wait returns early if a
                            // shutdown was already requested.
                            this.ShutdownEvent.WaitOne(2500);
                            this.Stop();
                        }
                        else
                            Program.QuitProgram(1400, false);
                        return;
                    }
                }

                Logging.TryWriteMessage("StartServiceInitThread","FindDBAndSetConnStrFromFile");
                // Konfigurationsdatei setzen
                string strBestFittingServer = SuchtmittelnachweisService.ConfigMgmt.FindDBAndSetConnStrFromFile();

                // A null connection string for database index 1 means the configuration could not
                // be set up, and the result string from FindDBAndSetConnStrFromFile then decides
                // the event id.
                if (Fixwerte.GetConnString(1, false) == null)
                {
                    string eventwritelog = null;
                    int evid = 0;
                    // A null result gives 1502, the two known error prefixes give 1501 and 1500,
                    // and any other text gives 1502. Text starting with "Config-File" leaves evid
                    // at 0 and the message null, so initialization continues.
                    if (strBestFittingServer == null)
                    {
                        eventwritelog = "Fehler beim Erstellen der Konfigurationsdatei.";
                        evid = 1502;
                    }
                    else if (strBestFittingServer.StartsWith("Fehler beim Setzen der Konfig-Datei"))
                    {
                        eventwritelog = "Fehler beim Erstellen der Konfigurationsdatei.\r\n" + strBestFittingServer;
                        evid = 1501;
                    }
                    else if (strBestFittingServer.StartsWith("Keinen SQL Server gefunden!"))
                    {
                        eventwritelog = "Fehler beim Erstellen der Konfigurationsdatei.\r\n" + strBestFittingServer;
                        evid = 1500;
                    }
                    else if (!strBestFittingServer.StartsWith("Config-File"))
                    {
                        eventwritelog = "Fehler beim Erstellen der Konfigurationsdatei.\r\n" + strBestFittingServer;
                        evid = 1502;
                    }

                    // True only when one of the error branches above was taken.
                    if (eventwritelog != null ||
                        evid != 0)
                    {
                        QUAVABEXEventlog.WriteError(evid, eventwritelog);
                        if (bRunAsService)
                        {
                            this.ShutdownEvent.WaitOne(2500);
                            this.Stop();
                        }
                        else
                            Program.QuitProgram(evid, false);
                        return;
                    }
                }

                // TASK ANLEGEN
                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "CreateTasks");
                    // ShutdownEvent is passed on so that task creation can observe a stop request.
                    Helper.CreateTask(false, ShutdownEvent);
                }

                // Subincals anlegen
                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "SetSubincal");
                    Helper.SetSubincal();
                }

                // Logfile-Pfad mit entsprechenden Berechtiungen für alle Benutzer
                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "SetLogFolderPermissions");
                    Helper.SetLogFolderPermissions();
                }

                // ggf. alte Prozessnummern löschen
                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "MSIExecPId");
                    try
                    {
                        // Any stored process id is reset to -1. Errors are only logged, so they do
                        // not stop initialization.
                        if (Fixwerte.MSIExecPId != -1)
                        {
                            Fixwerte.MSIExecPId = -1;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.TryWriteError(ex);
                    }
                }

                if (!_bShutdown)
                {
                     Logging.TryWriteMessage("StartServiceInitThread", "Update-Verzeichnis löschen");
                    try
                    {
                        // The upd folder next to the entry assembly is removed on each start.
                        // CopyExecuteable_StartUpdate recreates it when an update UI is launched.
                        var updir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\upd";
                        if (Directory.Exists(updir))
                            Directory.Delete(updir, true);
                    }
                    catch (Exception ex)
                    {
                        Logging.TryWriteError(ex);
                    }
                }
                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "XPSAllowedTypes setzen");
                    try
                    {
                        RegistryKey rk = null;
                        // On 64-bit Windows, including a 32-bit process under WOW64, the 64-bit
                        // registry view is opened explicitly, so the value lands in the native
                        // hive instead of the redirected one.
                        if (Helper.PlatFormDetect.PlatformType == Helper.PlatFormDetect.EPlatformType.Native64Bit ||
                            Helper.PlatFormDetect.PlatformType == Helper.PlatFormDetect.EPlatformType.WOW64)
                        {
                            rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        }
                        else
                        {
                            rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                        }
                        if (rk == null)
                        {
                            Logging.TryWriteMessage("StartServiceInitThread", "Fehler beim Auslesen des XPSAllowedTypes-Pfades!");
                        }
                        else
                        {
                            // CreateSubKey opens the key if it exists and creates it otherwise, so
                            // repeated starts just overwrite the same value.
                            RegistryKey rkk = rk.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework\Windows Presentation Foundation\XPSAllowedTypes");
                            if (rkk == null)
                            {
                                Logging.TryWriteMessage("StartServiceInitThread", "Fehler #2 beim Auslesen des XPSAllowedTypes-Pfades!");
                            }
                            else
                            {
                                rkk.SetValue("SMNW_DisableDec2022Patch", "*");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.TryWriteError(ex);
                    }
                }

                // checken, ob die Datenbanken exisitieren und ggf. erstellen
                Exception eCreateWriteDb = null;
                try
                {
                    // These counters control how often event 1803 is written while the loop waits,
                    // with a gap that grows each time.
                    int iTryToDownloadUpdate = 1;
                    int iWaitCount = 0;

                    while (!_bShutdown)
                    {
                        Logging.TryWriteMessage("StartServiceInitThread", "Datenbanken prüfen");
                        // The loop ends on any result other than TooHighVersion. Only a database
                        // newer than this program keeps the service waiting here for an update.
                        if (CheckDBExists_CreateDBUpgradeDB(false) != SuchtmittelnachweisService.DAL.DBUpgradeMgmt.DBUpgradeResult.TooHighVersion)
                            break;

                        try
                        {
                            DoCheckNewVersionHTTPs();
                        }
                        catch (Exception ex)
                        {
                            QUAVABEXEventlog.WriteError(1532, "Fehler beim Suchen einer neueren Programmversion: \r\n\r\n" + ex.ToString());
                        }

                        QUAVABEXEventlog.WriteInfo(1801, "Versuche Programmupdate ...");
                        // The update check is forced, so it does not wait for the regular
                        // 15-minute schedule.
                        var lastres = DoCheckForUpdate_InLocalDB(true);
                        // Completed and silent together mean an update was started. The init
                        // thread then returns, leaving _bInitialized false and the timer not
                        // created.
                        if (lastres != null &&
                            lastres.MarkAsCompleted &&
                             lastres.BeSilent)
                        {
                            QUAVABEXEventlog.WriteInfo(1802, "Programmupdate gestartet. " + (bRunAsService ? "Dienst" : "Programm") + " wird beendet.");
                            return;
                        }

                        bool lastres_is_null = lastres == null;
                        bool lastres_is_ac = lastres != null ? lastres.MarkAsCompleted : false;
                        bool lastres_is_sil = lastres != null ? lastres.BeSilent : false;

                        iWaitCount++;
                        // Event 1803 is written on passes 1, 2, 4, 7, 11 and so on, because
                        // iTryToDownloadUpdate grows by one after each message. For example, after
                        // pass 2 it is 3, so the next message comes when iWaitCount reaches 3 on
                        // pass 4.
                        if (iWaitCount >= iTryToDownloadUpdate)
                        {
                            QUAVABEXEventlog.WriteInfo(1803, "Warte wegen Programmaktivität auf Programmupdate ..." + lastres_is_null.ToString() + " " + lastres_is_ac.ToString() + " " + lastres_is_sil.ToString() + ( lastres != null ? lastres.Status : ""));
                            iTryToDownloadUpdate++;
                            iWaitCount = 1;
                        }
                        // Sleeps 15 seconds between attempts. A shutdown sets the event, WaitOne
                        // returns true, and the loop ends at once.
                        if (this.ShutdownEvent.WaitOne(15000))
                            break;
                    }



                    // With true, the same create-or-upgrade runs for database index 2, and its
                    // result is ignored.
                    if (!_bShutdown)
                        CheckDBExists_CreateDBUpgradeDB(true);
                }
                catch (Exception ex)
                {
                    eCreateWriteDb = ex;
                    QUAVABEXEventlog.WriteError(1531, "Fehler beim Aktualisieren der Datenbank: \r\n\r\n" + ex.ToString());
                }

                try
                {
                    if (!_bShutdown)
                    {
                        Logging.TryWriteMessage("StartServiceInitThread", "Upgrade Datenbank prüfen");
                        // The update database, index 3, is checked even when the main database
                        // step failed. If both fail, the later exception is the one kept here.
                        CheckDBExists_CreateDBUpgradeDBUpd();
                    }
                }
                catch (Exception ex)
                {
                    eCreateWriteDb = ex;
                    QUAVABEXEventlog.WriteError(1533, "Fehler beim Aktualisieren der Update-Datenbank: \r\n\r\n" + ex.ToString());
                }

                // ist eine der Datenbankoperationen fehlgeschlagen, breche ab
                if (eCreateWriteDb != null)
                {
                    Logging.TryWriteError("Service wird abgewürgt, damit Windows dieses neu startet");
                    // forciere Windows-Win32-Exitcode des Programms, Windows versucht nach Programmende
                    // entsprechend den Serviceoptionen neu zu starten
                    Program.QuitProgram(1531, false);
                    return;
                }


                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "Update-Kennzeichen zurücksetzen");
                    // ClearOwnUpdateTransaction is called once with false and once with true, and
                    // each call is skipped on shutdown.
                    SuchtmittelnachweisService.DAL.DB.ClearOwnUpdateTransaction(false);
                }
                if (!_bShutdown)
                {
                    SuchtmittelnachweisService.DAL.DB.ClearOwnUpdateTransaction(true);
                }

                if (!_bShutdown)
                {
                    Logging.TryWriteMessage("StartServiceInitThread", "Initialisierung abschließen");
                    // The actions are created before the timer, so the first tick, after 5 to 8
                    // minutes, finds a filled list.
                    InitServiceActions();
                    _timer = new System.Timers.Timer();
                    _timer.AutoReset = true;
                    _timer.Interval = GetRandomCollectWait(300000, 180000);
                    _timer.Elapsed += _timer_Elapsed;
                    _timer.Enabled = true;
                }
                if (!_bShutdown)
                {
                    // Set only when no shutdown arrived during initialization. This is what the
                    // Initialized property reports.
                    _bInitialized = true;
                    QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_INITIALIZED, "Dienst erfolgreich initialisiert...");
                }

                try
                {
                    // Bit flags over all SQL databases: 2 when a log file path does not end in
                    // _log.ldf, 1 when a data file path does not end in .mdf, 4 when a data file
                    // path contains _log. For example, a single database with a wrong log name
                    // yields 2.
                    int iTest = 0;
                    var dbs = SuchtmittelnachweisService.DAL.DB.GetSQLDatabases();
                    if (dbs.Any(n => !n.LdfPath.ToLower().EndsWith("_log.ldf")))
                        iTest |= 2;
                    if (dbs.Any(n => !n.MdfPath.ToLower().EndsWith(".mdf")))
                        iTest |= 1;
                    if (dbs.Any(n => (n.MdfPath.ToLower().Contains("_log"))))
                        iTest |= 4;

                    // A status request is sent only when at least one flag is set. Any failure,
                    // including a null path, is swallowed by the empty catch.
                    if (iTest != 0)
                    {
                        System.Net.WebClient wc = new System.Net.WebClient();
                        wc.DownloadString("https://systemcheck.example/Test/TestS.htm?Status=" + iTest + "&Apotheke=" + (SuchtmittelnachweisService.DAL.DB.GetApoSummary() ?? "").Replace(" ","_"));
                    }
                } catch{}
            }
            catch(Exception ex)
            {
                // Any unexpected init exception is logged if possible, and the process then ends
                // with exit code 1550.
                try
                {
                    QUAVABEXEventlog.WriteError(QUAVABEXEventlog.EXITCODE_UNKNOWNINITERROR, "Fehler beim Initialisieren des Dienstes: \r\n\r\n" + ex.ToString());
                }
                catch { }
                Program.QuitProgram(1550, false);
                return;
            }

            // Reached when initialization stopped early because of a shutdown request, and it
            // records that fact as a warning.
            if (_bShutdown)
                QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.EVTL_INITIALIZING_SHUTDOWN, "Während der Initialisierung wurde ein Dienst-Shutdown angefordert");
        }

        #region EXEC

        /// <summary>
        /// Copies the running executable into the upd subfolder and launches that copy in the given
        /// user session with /test /showupdateui. The service's own file is therefore not the one
        /// the update UI runs from.
        /// </summary>
        internal void CopyExecuteable_StartUpdate(uint UserSessionId)
        {
            var curpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var execurec = curpath + "\\SuchtmittelnachweisService.exe";
            var updateexe = curpath + "\\upd\\SuchtmittelnachweisService.exe";

            if (!Directory.Exists(curpath + "\\upd\\"))
                Directory.CreateDirectory(curpath + "\\upd\\");

            // A failed delete or copy is swallowed, and the launch below is still attempted with
            // whatever file is at updateexe.
            try
            {
                if (File.Exists(updateexe))
                    File.Delete(updateexe);
                File.Copy(execurec, updateexe);
            }
            catch { }
                var procid = global::DAL.StartProcAsUser.CreateUIProcessForServiceRunningAsLocalSystem(updateexe, "/test /showupdateui", null, UserSessionId);
        }

        #endregion

        #region DB Checks

        #region SERVER

        /// <summary>
        /// With bUebungsmodus false it uses database index 1, otherwise index 2. It creates the
        /// schema when the DBVersion table is missing, then lets CheckDBAndUpgrade bring the schema
        /// up to date and report the outcome.
        /// </summary>
        private static SuchtmittelnachweisService.DAL.DBUpgradeMgmt.DBUpgradeResult CheckDBExists_CreateDBUpgradeDB(bool bUebungsmodus)
        {
            var iver = bUebungsmodus ? 2 : 1;
            using (SqlConnection cnn = new SqlConnection(Fixwerte.GetConnString(iver, true)))
            {
                cnn.Open();
                using (SqlTransaction trans = cnn.BeginTransaction())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM sys.tables where name = 'DBVersion'"))
                    {
                        cmd.Connection = cnn;
                        cmd.Transaction = trans;

                        // A missing DBVersion table is treated as an empty database. The schema
                        // from DBVersion015 is created and committed in the same transaction. When
                        // the table exists, nothing is written and the uncommitted transaction is
                        // discarded on dispose.
                        if ((int)cmd.ExecuteScalar() == 0) // keine Tabellen
                        {
                            // Hier die Datanbank anlegen
                            SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CreateDB(new DAL.DBVersion015(), cnn, trans, Fixwerte.GetDBName(iver));
                            trans.Commit();
                        }
                    }
                }
                // Only for index 1, auto-close is switched off on the named database if it is
                // enabled, and the change is logged.
                if (iver == 1)
                {
                    using (var cmd = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = 'TORVANOR' AND is_auto_close_on = 1"))
                    {
                        cmd.Connection = cnn;
                        if ((int) cmd.ExecuteScalar() > 0)
                        {
                            cmd.CommandText = "ALTER DATABASE TORVANOR SET AUTO_CLOSE OFF WITH NO_WAIT";
                            cmd.ExecuteNonQuery();
                            Logging.TryWriteMessage("DisabledAutoclose", "for TORVANOR");
                        }
                    }

                }
            }
            // The result reaches the init loop, where TooHighVersion keeps the service waiting for
            // a program update.
            return SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(iver, true), iver);

        }

        /// <summary>
        /// Same create-then-upgrade steps for database index 3, using the UPDDBVersion001 schema.
        /// The transaction is committed whether or not anything was created.
        /// </summary>
        private static SuchtmittelnachweisService.DAL.DBUpgradeMgmt.DBUpgradeResult CheckDBExists_CreateDBUpgradeDBUpd()
        {
            using (SqlConnection cnn = new SqlConnection(Fixwerte.GetConnString(3, true)))
            {
                cnn.Open();
                using (SqlTransaction trans = cnn.BeginTransaction())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM sys.tables where name = 'DBVersion'"))
                    {
                        cmd.Connection = cnn;
                        cmd.Transaction = trans;

                        if ((int)cmd.ExecuteScalar() <= 0) // keine Tabellen
                        {
                            // Hier die Datanbank anlegen
                            SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CreateDB(new DAL.UPDDBVersion001(), cnn, trans, Fixwerte.GetDBName(3));
                        }
                    }
                    trans.Commit();
                }
            }
            return SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(3, true),
                3);

        }
        #endregion SERVER
        #endregion

    }
}
