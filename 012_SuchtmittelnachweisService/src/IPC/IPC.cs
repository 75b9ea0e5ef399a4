/*
 * Runs three named-pipe servers inside the service and provides matching client calls, so a
 * console process on the same machine can check that the service is alive, send it commands and
 * watch its output live. Each server loop runs on its own thread and accepts one client at a time.
 * On any exception a loop waits 500 ms and rebuilds its pipe, and it keeps going until _bShutdown
 * is set. Commands on the In pipe go through DoCommand, and a "bye" or "bye2" line in the reply
 * tells SendIn where the answer stops. An Attach session turns on buffering in the shared output
 * list, which WriteToIPC fills and DoCommand drains to the client under lock_output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Pipes;
using System.IO;
using System.Threading;

namespace SuchtmittelnachweisService.IPC
{
    public static class IPC
    {
        #region Constants
        /// <summary>
        /// Pipe names shared by the server loops and the client calls, so both sides must use the
        /// same strings. The Hello pipe only answers liveness checks, the In pipe carries commands,
        /// and the Attach pipe streams buffered output.
        /// </summary>
        public const string PIPENAMEHELLO = "SMWNService{AAAAAAA1-5C26-4D6A-9A8A-D19CE4F1C0C7}";
        public const string PIPENAMEIN = "SMWNService{22B20F61-5C26-4D6A-9A8A-D19CE4F1C0C7}";
        public const string PIPENAMEATTACH = "SMWNService{22B20F61-5C26-AAAA-9A8A-D19CE4F1C0C7}";
        #endregion

        #region private properties
        /// <summary>
        /// Volatile so the server threads see the flag that Shutdown sets on another thread. Each
        /// loop tests it only after a client has disconnected or the pipe failed, which is why
        /// Shutdown also connects to every pipe.
        /// </summary>
        private static volatile bool _bShutdown = false;
        /// <summary>
        /// Service whose work methods DoCommand calls. SetService must run before DoWork,
        /// ForceDoWork, ForceGetUpdate, ForceUpdate, ForceBackup or ImportUpdateZIP arrive,
        /// otherwise those branches hit a null reference.
        /// </summary>
        private static ServiceMain _service = null;

        #region ouput attach
        /// <summary>
        /// Lines buffered for an attached client. WriteToIPC fills it and the Attach case of
        /// DoCommand empties it, both under lock_output.
        /// </summary>
        private static List<string> output = new List<string>();
        private static readonly object lock_output = new object();
        /// <summary>
        /// True while an Attach session is active. Volatile so WriteToIPC can test it without
        /// taking the lock, and it is always changed under lock_output together with clearing the
        /// list.
        /// </summary>
        private static volatile bool _output = false;
        #endregion
        #endregion

        #region Server

        #region WriteToIPC
        /// <summary>
        /// Queues a line for the attached console. With no attach session the line is dropped, so
        /// nothing piles up in memory while no one is listening.
        /// </summary>
        public static void WriteToIPC(string s)
        {
            if (_output)
            {
                lock (lock_output)
                {
                    output.Add(s);
                }
            }
        }
        #endregion

        #region SetService
        /// <summary>
        /// Keeps one service reference that is shared by all pipe threads.
        /// </summary>
        public static void SetService(ServiceMain service)
        {
            _service = service;
        }
        #endregion

        #region ListenAsync
        /// <summary>
        /// Starts the three server loops on new foreground threads and returns at once. Those
        /// threads keep the process alive until each loop ends after Shutdown.
        /// </summary>
        public static void StartListenAsync()
        {
            Thread t1 = new Thread(new ThreadStart(CreatePipeServerIn));
            t1.Start();

            Thread t2 = new Thread(new ThreadStart(CreatePipeServerAttach));
            t2.Start();

            Thread t3 = new Thread(new ThreadStart(CreatePipeServerHello));
            t3.Start();
        }
        #endregion

        #region ListenSync
        /// <summary>
        /// Starts the same loops as StartListenAsync but blocks the caller on the Hello thread
        /// only. It returns once that loop has seen _bShutdown, and the In and Attach threads are
        /// not awaited.
        /// </summary>
        public static void StartListenSync()
        {
            Thread t1 = new Thread(new ThreadStart(CreatePipeServerIn));
            t1.Start();

            Thread t2 = new Thread(new ThreadStart(CreatePipeServerAttach));
            t2.Start();

            Thread t3 = new Thread(new ThreadStart(CreatePipeServerHello));
            t3.Start();
            t3.Join();
        }
        #endregion
        #endregion

        #region Client

        #region AreYouThere...
        /// <summary>
        /// Connects to the Hello pipe and returns true only if a reply line equals "I AM HERE". A
        /// connect timeout in milliseconds, a stream that closes without that line, or any logged
        /// exception all give false.
        /// </summary>
        public static bool SendAreYouHere(int timeout = 2000)
        {
            bool bRes = false;
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", PIPENAMEHELLO, PipeDirection.InOut))
                {
                    Logging.TryWriteMessage("ConsoleHello", "Connect", null);
                    client.Connect(timeout); //ms
                    Logging.TryWriteMessage("ConsoleHello", "Connect durchgeführt", null);
                    StreamWriter sw = new StreamWriter(client);
                    // AutoFlush sends the request line at once; otherwise the text would stay in
                    // the writer buffer and the server's ReadLine would never return.
                    sw.AutoFlush = true;
                    sw.WriteLine("ARE U HERE?");
                    StreamReader sr = new StreamReader(client);
                    string temp;
                    // Reads until the expected reply arrives or the server closes its end, which
                    // makes ReadLine return null.
                    while ((temp = sr.ReadLine()) != null)
                    {
                        Logging.TryWriteMessage("ConsoleHello", $"Antwort vom Server: {temp}", null);
                        if(temp == "I AM HERE")
                        {
                            bRes = true;
                            break;
                        }
                    }
                    // Disposing the reader also closes the pipe, so the writer's later dispose can
                    // fail while flushing; the errors are ignored because the using block disposes
                    // the client anyway.
                    try { sr.Dispose(); } catch { }
                    try { sw.Dispose(); } catch { }
                }
                
            }
            catch(Exception ex)
            {
                Logging.TryWriteMessage("ConsoleHello", ex.ToString(), null);
                return bRes;
            }
            return bRes;
        }
        #endregion

        #region In
        /// <summary>
        /// Sends one command line on the In pipe and returns the server's answer. It returns "" on
        /// timeout, on error, or when the pipe closes before a terminator line arrives.
        /// </summary>
        public static string SendIn(string command, int timeout = 60000)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", PIPENAMEIN, PipeDirection.InOut))
                {
                    Logging.TryWriteMessage("ConsoleIn", "Connect", null);
                    client.Connect(timeout); //ms
                    Logging.TryWriteMessage("ConsoleIn", "Connect durchgeführt", null);
                    StreamWriter sw = new StreamWriter(client);
                    sw.AutoFlush = true;
                    sw.WriteLine(command);
                    StreamReader sr = new StreamReader(client);
                    string temp;
                    // res holds the newest line and last the one before it, giving a two-line
                    // window. After lines A then B, last is A and res is B.
                    string res = "";
                    string last = "";
                    while ((temp = sr.ReadLine()) != null)
                    {
                        Logging.TryWriteMessage("ConsoleIn", $"A: {temp}", null);
                        // "bye" returns only the line just before it. A reply "3 found\r\nbye" is
                        // read as "3 found" and then "bye", giving "3 found"; for a multi-line
                        // answer only the final line is returned.
                        if (temp == "bye")
                        {
                            return res;
                        }
                        else if (temp == "bye2")
                        {
                            // "bye2" returns the two lines before it joined by CRLF.
                            // TestSicherungsstrecke sends "OK", a detail line and then "bye2", so
                            // the caller gets "OK\r\n" followed by the detail.
                            return last + "\r\n" + res;
                        }
                        last = res;
                        res = temp;
                    }
                    try { sr.Dispose(); } catch { }
                    try { sw.Dispose(); } catch { }
                }

            }
            catch (Exception ex)
            {
                Logging.TryWriteMessage("ConsoleIn", ex.ToString(), null);
            }
            return "";
        }
        #endregion

        #region InAttach
        /// <summary>
        /// Sends one line on the Attach pipe and logs each reply until "bye" or until the pipe
        /// closes. Any line other than "bye" starts a five-minute output session on the server,
        /// while "bye" only ends the connection.
        /// </summary>
        public static void SendInAttach(string command, int timeout = 60000)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", PIPENAMEATTACH, PipeDirection.InOut))
                {
                    Logging.TryWriteMessage("ConsoleAttach", "Connect", null);
                    client.Connect(timeout); //ms
                    Logging.TryWriteMessage("ConsoleAttach", "Connect durchgeführt", null);
                    StreamWriter sw = new StreamWriter(client);
                    sw.AutoFlush = true;
                    sw.WriteLine(command);
                    StreamReader sr = new StreamReader(client);
                    string temp;
                    while ((temp = sr.ReadLine()) != null)
                    {
                        Logging.TryWriteMessage("ConsoleAttach", $"A: {temp}", null);
                        if (temp == "bye")
                        {
                            break;
                        }
                    }
                    try { sr.Dispose(); } catch { }
                    try { sw.Dispose(); } catch { }
                }

            }
            catch (Exception ex)
            {
                Logging.TryWriteMessage("ConsoleAttach", ex.ToString(), null);
            }
        }
        #endregion

        #endregion

        #region Server

        #region CreatePipeServerIn
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this method. The outer loop rebuilds
        /// the pipe after any exception and pauses 500 ms so a repeating failure does not spin,
        /// while the inner loop reuses one pipe instance for successive clients.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static void CreatePipeServerIn()
        {
            Logging.TryWriteMessage("ConsoleIn", "ThreadStart", null);
            do
            {
                try
                {
                    var ps = new PipeSecurity();
                    // Grants read/write access on the pipe to the world SID, so console processes
                    // running under other accounts than the service can connect.
                    ps.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                    // With one instance, a second client waits in Connect until this one
                    // disconnects or its timeout runs out; the pipe uses message mode with
                    // 200-byte in and out buffers.
                    using (NamedPipeServerStream server = new NamedPipeServerStream(PIPENAMEIN, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 200, 200, ps))
                    {
                        _commpipe = server;

                        do
                        {
                            Logging.TryWriteMessage("ConsoleIn", "WaitForConnection", null);
                            server.WaitForConnection();
                            Logging.TryWriteMessage("ConsoleIn", "Connection erhalten", null);
                            StreamReader sr = new StreamReader(server);
                            StreamWriter sw = new StreamWriter(server);
                            sw.AutoFlush = true;
                            string temp;
                            // One connection can carry several commands, and each line is answered
                            // with DoCommand's result. The session ends on a "bye" line or when
                            // the client closes its end.
                            while ((temp = sr.ReadLine()) != null)
                            {
                                if (temp == "bye")
                                {
                                    break;
                                }
                                Logging.TryWriteMessage("ConsoleIn", $"Received from client: {temp}", null);
                                
                                string res = DoCommand(temp, sw);
                                // WriteLine adds its own line break after the "\r\nbye" that
                                // DoCommand appends, so the terminator arrives as a separate line
                                // that the client can match.
                                sw.WriteLine(res);
                                Logging.TryWriteMessage("ConsoleIn", $"Anwser to client: {res}", null);
                            }
                            // Waits until the client has read everything written before
                            // disconnecting, so the last reply is not cut off, and then frees the
                            // pipe for the next WaitForConnection.
                            server.WaitForPipeDrain();
                            try { server.Disconnect(); } catch { }
                        } while (!_bShutdown);
                        _commpipe = null;
                    }
                }
                catch (Exception ec)
                {
                    Thread.Sleep(500);
                }
            } while (!_bShutdown);
        }
        #endregion

        #region CreatePipeServerAttach
        /// <summary>
        /// Serves one attach session per connection. On connect it enables buffering, and the first
        /// line other than "bye" runs the Attach command, which streams buffered output for five
        /// minutes.
        /// </summary>
        public static void CreatePipeServerAttach()
        {
            Logging.TryWriteMessage("ConsoleAttach", "ThreadStart", null);
            do
            {
                try
                {
                    var ps = new PipeSecurity();
                    ps.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                    using (NamedPipeServerStream server = new NamedPipeServerStream(PIPENAMEATTACH, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 200, 200, ps))
                    {
                        _commpipeattach = server;

                        do
                        {
                            Logging.TryWriteMessage("ConsoleAttach", "WaitForConnection", null);
                            server.WaitForConnection();
                            Logging.TryWriteMessage("ConsoleAttach", "Connection erhalten", null);
                            // Setting the flag and clearing the list under one lock means the
                            // session only sees lines written after the client connected.
                            lock (lock_output)
                            {
                                _output = true;
                                output.Clear();
                            }
                            StreamReader sr = new StreamReader(server);
                            StreamWriter sw = new StreamWriter(server);
                            sw.AutoFlush = true;
                            string temp;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                if (temp == "bye")
                                {
                                    break;
                                }
                                Logging.TryWriteMessage("ConsoleAttach", $"Received from client: {temp}", null);

                                // The line's content is ignored because any first line starts
                                // Attach; the break after it allows only one session per
                                // connection.
                                string res = DoCommand("Attach", sw);
                                sw.WriteLine(res);
                                Logging.TryWriteMessage("ConsoleAttach", $"Anwser to client: {res}", null);
                                break;
                            }
                            server.WaitForPipeDrain();
                            try { server.Disconnect(); } catch { }
                            // Buffering is switched off after each session so WriteToIPC stops
                            // collecting lines. The catch below does the same, so a failed session
                            // does not leave buffering on.
                            lock (lock_output)
                            {
                                _output = false;
                                output.Clear();
                            }
                        } while (!_bShutdown);
                        _commpipeattach = null;
                    }
                }
                catch (Exception ec)
                {
                    lock (lock_output)
                    {
                        _output = false;
                        output.Clear();
                    }
                    Thread.Sleep(500);
                }
            } while (!_bShutdown);
        }
        #endregion

        #region Attach

        /// <summary>
        /// Collects service output during DoWork and ForceDoWork; it is static and is cleared after
        /// each of those commands returns its text.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
        private static void AddToStringBuilder(string s)
        {
            sb.AppendLine(s);
        }
        /// <summary>
        /// Splits one command line, runs the matching action and returns the text to send back,
        /// which for most commands ends in a "bye" or "bye2" line. Unknown commands, including
        /// "hi", return just "bye".
        /// </summary>
        private static string DoCommand(string command, StreamWriter sw)
        {
            string res = null;
            Logging.TryWriteMessage("DoCommand", command ?? "", null);
            string parameter = "";
            // Splits at the first space: "ForceUpdate 42" gives the command "ForceUpdate" and the
            // parameter "42". Everything after that space is kept and trimmed, so "ImportUpdateZIP
            // a b.zip" gets the parameter "a b.zip".
            if (command.Contains(" "))
            {
                parameter = command.Substring(command.IndexOf(" "));
                parameter = parameter.Trim();
                command = command.Substring(0, command.IndexOf(" "));
            }

            switch (command)
            {
                case "Hello":
                    return "bye";
                case "FindSQL":
                    res = ConfigMgmt.FindSQLAndCreateConfigFile();
                    return res + "\r\nbye";
                case "ListSQL":
                    res = ConfigMgmt.ListSQLs();
                    return res + "\r\nbye";
                case "DoWork":
                    {
                        // Routes the service's output delegate into sb for this run and then
                        // restores the previous one. The collected text is returned and sb is
                        // cleared for the next command.
                        var old = _service.DoOutput;
                        _service.DoOutput = new ServiceMain.dlgOutput(AddToStringBuilder);
                        _service.DoWorkRegular();
                        _service.DoOutput = old;
                        res = sb.ToString();
                        sb.Clear();
                        return res + "\r\nbye";
                    }
                case "ForceDoWork":
                    {
                        var old = _service.DoOutput;
                        _service.DoOutput = new ServiceMain.dlgOutput(AddToStringBuilder);
                        _service.DoWorkForce();
                        _service.DoOutput = old;
                        res = sb.ToString();
                        sb.Clear();
                        return res + "\r\nbye";
                    }
                case "UpgradeDB":
                    // Checks and upgrades the normal, training and legacy databases in that order,
                    // one result per line.
                    var r = SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_NORMAL, true), SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_NORMAL);
                    res = r.ToString() + "\r\n";
                    r = SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_TRAINING, true), SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_TRAINING);
                    res += r.ToString() + "\r\n";
                    r = SuchtmittelnachweisService.DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_LEGACY, true), SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_LEGACY);
                    res += r.ToString() + "";
                    return res + "\r\nbye";
                case "ForceGetUpdate":
                    if (_service.DoForceGetUpdate())
                    {
                        return "ForceGetUpdate: True\r\nbye";
                    }
                    else
                    {
                        return "ForceGetUpdate: False\r\nbye";
                    }
                case "ForceUpdate":
                    {

                        int iNewVersion = -1;
                        // The parameter must parse as an integer, and that number is later passed
                        // to CopyExecuteable_StartUpdate as the new version.
                        if (!int.TryParse(parameter, out iNewVersion))
                        {
                            return "Invalid Argument!";
                        }
                        bool bFound = false;
                        SuchtmittelnachweisService.DAL.DUpdateInfo updateInfo;
                        // Reloads the connection string from file and proceeds only if the normal
                        // database reports an available update. The forced update work then runs
                        // before the update start.
                        ConfigMgmt.FindDBAndSetConnStrFromFile();
                        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Fixwerte.GetConnString(SuchtmittelnachweisService.DAL.TransPortStatics.DBType.DB_NORMAL, false)))
                        {
                            conn.Open();
                            // Update-Tabelle auslesen
                            if (Aufgaben.UpdateAvailable(conn, out updateInfo))
                            {
                                bFound = true;
                            }
                        }
                        if (!bFound)
                        {
                            return "NoUpdateAvailable\r\nbye";
                        }

                        _service.DoWorkForceUpdate();

                        _service.CopyExecuteable_StartUpdate((uint)iNewVersion);
                    }
                    return "bye";
                case "ForceBackup":
                    // The reply is "OK" or "Fehler", depending on the backup result, which is also
                    // logged.
                    bool bRes = _service.DoWorkForceBackup();
                    Logging.TryWriteMessage("Console", bRes.ToString(), null);
                    if (bRes)
                    {
                        return "OK\r\nbye";
                    }
                    else
                    {
                        return "Fehler\r\nbye";
                    }
                case "ForceBackupTest":
                    // /forcebackuptest: the backup-path test, answered like ForceBackup.
                    return (Aufgaben.TestSicherungsstrecke().Item1 ? "OK" : "Fehler") + "\r\nbye";
                case "TestSicherungsstrecke":
                    // Ends with bye2 so that SendIn returns both the status line and the detail
                    // line.
                    var tup = Aufgaben.TestSicherungsstrecke();
                    Logging.TryWriteMessage("Console", tup.Item1.ToString(), null);
                    if (tup.Item1)
                    {
                        return "OK\r\n" + tup.Item2 + "\r\nbye2";
                    }
                    else
                    {
                        return "Fehler\r\n" + tup.Item2 + "\r\nbye2";
                    }
                case "ImportUpdateZIP":
                    try
                    {
                        // Waits for the service to finish initializing, polling every 500 ms for
                        // up to 10 minutes. It gives up early if shutdown starts, and bLogWaiting
                        // makes the waiting message appear only once.
                        var start = DateTime.Now;
                        TimeSpan ts = new TimeSpan(0, 10, 0);
                        bool bLogWaiting = true;
                        while (!_service.Initialized)
                        {
                            if (bLogWaiting)
                            {
                                Logging.TryWriteMessage("DoCommand", "Warte auf Dienstinitialisierung", null);
                                bLogWaiting = false;
                            }
                            if (_service.InShutdown)
                            {
                                return "Dienst-Beendigung wurde angefordert!\r\nbye";
                            }
                            if (DateTime.Now - start > ts)
                            {
                                return "Timeout beim Warten auf die Dienst-Initialisierung!\r\nbye";
                            }
                            Thread.Sleep(500);
                        }
                        QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_3, "Programmupdate wird hochgeladen...");
                        ConfigMgmt.FindDBAndSetConnStrFromFile();
                        return ImportUpdate.ImportFile(parameter) + "\r\nbye";
                    }
                    catch (Exception ex)
                    {
                        QUAVABEXEventlog.WriteError(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_4, "Fehler beim Hochladen des Updates!\r\n\r\n" + ex.ToString());
                        return "Fehler beim Hochladen des Updates:\r\n" + ex.ToString() + "\r\nbye";
                    }
                case "ResetUpdFlag":
                    // res is still null here, but string concatenation treats null as empty, so
                    // the reply starts with "Normal: ". The first call passes false and the second
                    // true.
                    res += "Normal: " + SuchtmittelnachweisService.DAL.DB.ClearAllUpdTransactions(false) + "\r\n";
                    res += "Übungsmodus: " + SuchtmittelnachweisService.DAL.DB.ClearAllUpdTransactions(true) + "\r\n";
                    return res + "\r\nbye";
                case "Attach":
                    sw.WriteLine("An die Ausgabe angehängt für 5 Minuten...");
                    var start_ = DateTime.Now;
                    // Runs on the Attach server thread and writes and clears whatever WriteToIPC
                    // buffered every 500 ms. The test stays true until five minutes after start_:
                    // at start_ + 4:59 it holds, at start_ + 5:01 it fails.
                    while (start_ > DateTime.Now.AddMinutes(-5))
                    {
                        lock (lock_output)
                        {
                            if (output.Count > 0)
                            {
                                foreach (string s in output)
                                {
                                    sw.WriteLine(s);
                                }
                                output.Clear();
                            }
                        }
                        Thread.Sleep(500);
                    }
                    // Switches buffering off when the window ends so WriteToIPC stops collecting;
                    // the server loop does the same after the disconnect.
                    lock(lock_output)
                    {
                        _output = false;
                        output.Clear();
                    }
                    return "bye";
                case "hi":
                default:
                    return "bye";
            }
        }
        #endregion

        #region CreatePipeServerHello
        /// <summary>
        /// Answers the first line of each connection with "I AM HERE", whatever that line says,
        /// then stops reading and disconnects, which is all SendAreYouHere checks for.
        /// </summary>
        public static void CreatePipeServerHello()
        {
            Logging.TryWriteMessage("ConsoleHello", "ThreadStart", null);
            do
            {
                try
                {
                    var ps = new PipeSecurity();
                    ps.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                    using (NamedPipeServerStream server = new NamedPipeServerStream(PIPENAMEHELLO, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 200, 200, ps))
                    {
                        _hellopipe = server;

                        do
                        {
                            Logging.TryWriteMessage("ConsoleHello", "WaitForConnection", null);
                            server.WaitForConnection();
                            Logging.TryWriteMessage("ConsoleHello", "Connection erhalten", null);
                            StreamReader sr = new StreamReader(server);
                            StreamWriter sw = new StreamWriter(server);
                            sw.AutoFlush = true;
                            string temp;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                Logging.TryWriteMessage("ConsoleHello", $"Received from server: {temp}", null);
                                string res = "I AM HERE";
                                sw.WriteLine(res);
                                Logging.TryWriteMessage("ConsoleHello", $"Anwser to client: {res}", null);
                                break;
                            }
                            server.WaitForPipeDrain();
                            try { server.Disconnect(); } catch { }
                        } while (!_bShutdown);
                        _hellopipe = null;
                    }
                }
                catch (Exception ec)
                {
                    Thread.Sleep(500);
                }
            } while (!_bShutdown);
        }
        #endregion

        #endregion

        #region Shutdown
        /// <summary>
        /// The flag must be set before the wake-up calls, because each server loop is blocked in
        /// WaitForConnection and tests _bShutdown only after a client has come and gone. Sending
        /// "bye" to Attach skips the five-minute session, and "hi" on In returns just "bye".
        /// </summary>
        internal static void Shutdown()
        {
            //wartet bis bei diesen Pipes gelesen wird und kann dann beendet werden, läuft weiter in schlaufe, da Fehler beim Close
            _bShutdown = true;
            SendInAttach("bye", 5000);
            SendIn("hi", 5000);
            SendAreYouHere(1000);
        }
        #endregion
        /// <summary>
        /// Hold the pipe that each server loop is using; each is set when its pipe is created and
        /// reset to null when its inner loop ends.
        /// </summary>
        private static NamedPipeServerStream _hellopipe = null;
        private static NamedPipeServerStream _commpipe = null;
        private static NamedPipeServerStream _commpipeattach = null;
    }
}
