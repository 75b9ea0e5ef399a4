/*
 * Bridges a host program and Oracle prescription databases as a child process steered by its
 * command line. Main matches the switch and argument count. The helper and debug switches start
 * DoWork on a thread that polls a per-process shared-memory block for prescription queries, runs
 * them through the DRAMEVAN or AIT1 query classes and writes the result rows back one record at a
 * time. The other switches run one-shot lookups or tests and report through the log, a
 * shared-memory reply or the process exit code. Main sets _Mode and Main_PId before the thread
 * starts, and CheckShutdown ends the worker loops once the parent pid no longer resolves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using BrasaVik;


namespace ZaldeVan
{
    public class ConnectProgram
    {
        /// <summary>
        /// Process id of the launching program, parsed from args[1] by the helper and debug
        /// switches. A failed int.TryParse writes 0 into it and that branch does not match;
        /// CheckShutdown polls this id to decide when to stop.
        /// </summary>
        private static int Main_PId = -1;
        /// <summary>
        /// Query family chosen by the helper switch. It stays 0 under /debug, so DoWork reads
        /// requests but neither query branch runs, and every request is answered with the single
        /// "Keine Daten gefunden!" end record.
        /// </summary>
        private static int _Mode = 0;

        /// <summary>
        /// Mode codes arrive as the third argument and are matched as strings, so "20" selects
        /// DRAMEVAN while "020" or " 20" falls through to the unknown-type exit.
        /// </summary>
        private const int MODE_DRAMEVAN = 20;
        private const int MODE_AIT1 = 30;

        static void Main(string[] args)
        {
            // Registered before anything else so that an exception escaping any later step,
            // including one thrown on the worker thread, is logged and the log closed before the
            // process dies.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Without arguments the program was started directly: the message box waits for the
            // user, then Kill ends the process at once, before logging has been started.
            if (args.Length == 0)
            {
                MessageBox.Show("Bitte starten Sie die normale Programmversion mittels \"AIT2 Suchtmittelnachweis.exe\"", "AIT2 Suchtmittelnachweis");
                Process.GetCurrentProcess().Kill();
            }
            // Logging must be running before any DoOutput or CheckOracleOrDie call, since both
            // write to it.
            Logging.Start();
            Logging.WriteMessage("Argumente", "Startargumente: " + string.Join(" ", args));
            // Helper mode expects "/starthelper <parent pid> <mode>". The parent pid drives
            // CheckShutdown, and the mode picks DRAMEVAN (20) or AIT1 (30) queries in DoWork.
            if (args.Length == 3 && args[0].ToLower() == "/starthelper" && int.TryParse(args[1], out Main_PId))
            {
                if (args[2] == MODE_DRAMEVAN.ToString())
                {
                    _Mode = MODE_DRAMEVAN;
                    // Kills the process when tnsping cannot be run, so neither the diagnostics
                    // below nor the worker thread start.
                    CheckOracleOrDie();
                    // In DRAMEVAN mode, schema and table diagnostics are logged before the worker
                    // starts. GetMandantInfos catches its own failures, while a failure in
                    // GetTableColumDetails ends Main before the worker thread is created.
                    GetMandantInfos(args);
                    GetTableColumDetails(args);

                    // Join keeps Main alive until DoWork returns after shutdown; an error inside
                    // DoWork ends the process through ExitAndLog instead, so Main never resumes.
                    Thread th1 = new Thread(DoWork);
                    th1.Start();
                    DoOutput("Thread gestartet!");

                    th1.Join();
                }
                else if (args[2] == MODE_AIT1.ToString())
                {
                    _Mode = MODE_AIT1;
                    CheckOracleOrDie();

                    // Same worker as DRAMEVAN mode without the schema diagnostics; DoWork picks
                    // the query family per request from _Mode.
                    Thread th1 = new Thread(DoWork);
                    th1.Start();
                    DoOutput("Thread gestartet!");

                    th1.Join();
                }
                else
                {
                    DoOutput("Unbekannter Helper-Typ: " + args[2]);

                    // Ends with the unknown-type code without touching Oracle or shared memory.
                    ExitAndLog(ConnectProgramExitCodes.EXITCODE_UNKNOWN_TYP);
                }
            }
            else if (args.Length == 2 && args[0].ToLower() == "/debug" && int.TryParse(args[1], out Main_PId))
            {
                // Debug mode runs the worker with _Mode still 0 and skips the diagnostics; it ends
                // only through the parent-pid check or an error in DoWork.
                WriteLineAligned("AIT.2 SuchtmittelnachweisConnect - Debugmodus");
                CheckOracleOrDie();

                Thread th1 = new Thread(DoWork);
                th1.Start();

                th1.Join();
            }
            else if (args.Length == 2 && args[0].ToLower() == "/getkunde")
            {
                // Looks up one customer by SVNr against the fixed TNS "avsprod.world" and mandant
                // "1". The list holds a single pre-filled line and the printout reads OUT_Data[0],
                // so it shows whatever QueryKunde leaves in that first entry.
                if (OracleHelper.CheckOracleInstalled())
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");

                    AVSDBLineData param1 = new AVSDBLineData();
                    param1.SVNr = args[1];

                    AVSDBParamData param = new AVSDBParamData();
                    param.IN_TNS = "avsprod.world";
                    param.IN_Mandant_ID = "1";
                    param.OUT_Data = new List<AVSDBLineData>();
                    param.OUT_Data.Add(param1);

                    AVSDBQuery.QueryKunde(param, null, args[1]);

                    DoOutput("Kunde:");
                    DoOutput("KundeNr: " + (param.OUT_Data[0].KundeNr).ToString());
                    DoOutput("Titel: " + (param.OUT_Data[0].Titel).ToString());
                    DoOutput("Vorname: " + (param.OUT_Data[0].Vorname).ToString());
                    DoOutput("Nachname: " + (param.OUT_Data[0].Nachname).ToString());
                    DoOutput("Strasse: " + (param.OUT_Data[0].Strasse).ToString());
                    DoOutput("PLZ: " + (param.OUT_Data[0].PLZ).ToString());
                    DoOutput("Ort: " + (param.OUT_Data[0].Ort).ToString());
                    DoOutput("Telefon: " + (param.OUT_Data[0].Telefon).ToString());
                    DoOutput("EMail: " + (param.OUT_Data[0].EMail).ToString());
                    DoOutput("SVNr: " + (param.OUT_Data[0].SVNr).ToString());

                    ExitAndLog(ConnectProgramExitCodes.EXITCODE_OK);
                }
                else
                {
                    // No ExitAndLog here: Main returns and the process ends with exit code 0.
                    Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
                }
            }
            else if ((args.Length == 1 || args.Length == 2) && args[0].ToLower() == "/getavsmandant")
            {
                // With one argument the diagnostics fall back to "avsprod.world"; with two,
                // args[1] is used as the TNS name.
                if (OracleHelper.CheckOracleInstalled())
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");

                    GetMandantInfos(args);
                    GetTableColumDetails(args);

                    ExitAndLog(ConnectProgramExitCodes.EXITCODE_OK);
                }
                else
                    Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
            }
            else if (args.Length == 2 && args[0].ToLower() == "/getavsmandantasreturncode")
            {
                if (OracleHelper.CheckOracleInstalled())
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");
                    // The mandant found for TNS args[1] is handed back to the caller as the
                    // process exit code.
                    int Ret = AVSDBQuery.GetBestMandant(args[1]);

                    ExitAndLog(Ret);
                }
                else
                    Console.WriteLine("Oracle-Verbindung funktioniert nicht!");
            }
            else if (args.Length == 3 && args[0].ToLower() == "/getait1stammdaten")
            {
                // Answers a master-data request through the shared-memory block named by args[1];
                // args[2] is the key passed to GetStammdaten. The reply is written in every case,
                // with empty fields when the query returns null or Oracle is unavailable, so the
                // requester always receives a record flagged non-empty.
                SharedMemInterop.CInterOpDataStammdaten iod = new SharedMemInterop.CInterOpDataStammdaten();
                string MemName = args[1];
                using (CSharedMem<SharedMemInterop.CInterOpDataStammdaten> mem = new CSharedMem<SharedMemInterop.CInterOpDataStammdaten>("TORVANORConnectStammdaten", MemName, false))
                {
                    if (OracleHelper.CheckOracleInstalled())
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");

                        AIT1DBStammData StammData;
                        StammData = AIT1DBQuery.GetStammdaten(args[2]);
                        if (StammData != null)
                        {
                            iod.m_strIDF = StammData.IDF;
                            iod.m_strUsername = StammData.User;
                            iod.m_strKennwort = StammData.Password;
                        }

                        iod.m_nIsNotEmpty = 1;
                        mem.WriteAndWaitOnRead(iod);
                    }
                    else
                    {
                        Console.WriteLine("Oracle-Verbindung funktioniert nicht!");

                        iod.m_nIsNotEmpty = 1;
                        mem.WriteAndWaitOnRead(iod);
                    }
                }
            }
            else if (args.Length == 3 && args[0].ToLower() == "/getait1iodrivers")
            {
                // Same request and reply pattern as /getait1stammdaten, for IO-driver settings:
                // args[1] names the block, args[2] is the lookup key, and a debug dump of the same
                // lookup is logged before the typed query fills the record.
                SharedMemInterop.CInterOpDataIODrivers iod = new SharedMemInterop.CInterOpDataIODrivers();
                string MemName = args[1];
                using (CSharedMem<SharedMemInterop.CInterOpDataIODrivers> mem = new CSharedMem<SharedMemInterop.CInterOpDataIODrivers>("TORVANORConnectIODrivers", MemName, false))
                {
                    if (OracleHelper.CheckOracleInstalled())
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");

                        DoOutput(AIT1DBQuery.GetIODrivers_Debug(args[2]));

                        AIT1DBIODrivers IODrivers = AIT1DBQuery.GetIODrivers(args[2]);
                        if (IODrivers != null)
                        {
                            iod.m_CLID = IODrivers.CLID;
                            iod.m_ConnectedTo_CLID = IODrivers.ConnectedTo_CLID;
                            iod.m_ConnectedTo_Driver = IODrivers.ConnectedTo_Driver;
                            iod.m_ConnectedTo_Node = IODrivers.ConnectedTo_Node;
                            iod.m_Databits = IODrivers.Databits;
                            iod.m_Handshake = IODrivers.Handshake;
                            iod.m_Parity = IODrivers.Parity;
                            iod.m_Speed = IODrivers.Speed;
                            iod.m_Stopbits = IODrivers.Stopbits;
                            iod.m_strDriver = IODrivers.Driver;
                        }

                        iod.m_nIsNotEmpty = 1;
                        mem.WriteAndWaitOnRead(iod);
                    }
                    else
                    {
                        Console.WriteLine("Oracle-Verbindung funktioniert nicht!");

                        iod.m_nIsNotEmpty = 1;
                        mem.WriteAndWaitOnRead(iod);
                    }
                }
            }
            else if (args.Length == 4 && args[0].ToLower() == "/testavsq")
            {
                // Test switch with mandant args[1], TNS args[2] and args[3] passed to TestAVSQ.
                // The outcome is reported only by exit code: FOUND on success, FOUND_ERROR when
                // the query throws, NOTFOUND when tnsping cannot be run.
                if (OracleHelper.CheckOracleInstalled())
                {
                    try
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");

                        AVSDBParamData param = new AVSDBParamData();
                        param.IN_Date = DateTime.Now;
                        param.IN_Mandant_ID = args[1];
                        param.IN_TNS = args[2];
                        AVSDBQuery.TestAVSQ(param, args[3]);

                        ExitAndLog(ConnectProgramExitCodes.EXITCODE_DRAMEVAN_FOUND);
                    }
                    catch (Exception e)
                    {
                        DoOutput(e.Message);
                        DoOutput(e.ToString());

                        ExitAndLog(ConnectProgramExitCodes.EXITCODE_DRAMEVAN_FOUND_ERROR);
                    }
                }
                else
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");


                    ExitAndLog(ConnectProgramExitCodes.EXITCODE_DRAMEVAN_NOTFOUND);
                }
            }
            else if (args.Length == 3 && args[0].ToLower() == "/testavs")
            {
                // Probes DRAMEVAN with a dummy prescription number. With three arguments the
                // diagnostic helpers never see args[2]: their args.Length == 2 test fails, so they
                // query "avsprod.world", while GetRezeptPositionen uses mandant args[1] and TNS
                // args[2].
                if (OracleHelper.CheckOracleInstalled())
                {
                    try
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");

                        GetOracleInfos(args);
                        GetMandantInfos(args);
                        GetTableColumDetails(args);

                        AVSDBParamData param = new AVSDBParamData();
                        param.IN_Date = DateTime.Now;
                        // Only whether the query throws matters; the returned rows are not
                        // inspected.
                        param.IN_Rezeptnummer = "123456789";
                        param.IN_Mandant_ID = args[1];
                        param.IN_TNS = args[2];
                        AVSDBQuery.GetRezeptPositionen(param);

                        ExitAndLog(ConnectProgramExitCodes.EXITCODE_DRAMEVAN_FOUND);
                    }
                    catch(Exception e)
                    {
                        DoOutput(e.ToString());

                        ExitAndLog(ConnectProgramExitCodes.EXITCODE_DRAMEVAN_FOUND_ERROR);
                    }
                }
                else
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");


                    ExitAndLog(ConnectProgramExitCodes.EXITCODE_DRAMEVAN_NOTFOUND);
                }
            }
            else if (args.Length == 2 && args[0].ToLower() == "/testait.1")
            {
                // AIT1 test against TNS args[1], using the same exit-code scheme as /testavs but
                // with the AIT_1 codes.
                if (OracleHelper.CheckOracleInstalled())
                {
                    try
                    {
                        DoOutput("Oracle-Verbindung erfolgreich getestet!");
                        AIT1DBParamData param = new AIT1DBParamData();
                        param.IN_Date = DateTime.Now;
                        param.IN_Rezeptnummer = "123456789";
                        param.IN_TNS = args[1];
                        AIT1DBQuery.GetRezeptPositionen(param);

                        ExitAndLog(ConnectProgramExitCodes.EXITCODE_AIT_1_FOUND);
                    }
                    catch (Exception e)
                    {
                        DoOutput(e.ToString());

                        ExitAndLog(ConnectProgramExitCodes.EXITCODE_AIT_1_FOUND_ERROR);
                    }
                }
                else
                {
                    DoOutput("Oracle-Verbindung erfolgreich getestet!");


                    ExitAndLog(ConnectProgramExitCodes.EXITCODE_AIT_1_NOTFOUND);
                }
            }
        }

        /// <summary>
        /// Only Exception instances are logged; the runtime still terminates the process after this
        /// handler returns.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if(e.ExceptionObject is Exception)
            {
                HandleException((Exception)e.ExceptionObject);
            }
        }

        /// <summary>
        /// Each step has its own try so a failure while writing still lets Close run, and nothing
        /// thrown here can escape the handler.
        /// </summary>
        static void HandleException(Exception e)
        {
            try { Logging.WriteError("Unbehandelte Ausnahme: " + e.Message + "\r\n" + e.ToString()); }
            catch { }
            try { Logging.Close(); }
            catch { }
        }

        /// <summary>
        /// Environment.Exit ends the whole process, worker thread included, so no code after a call
        /// to this runs; from DoWork it is how an error stops the helper.
        /// </summary>
        private static void ExitAndLog(int ReturnCode)
        {
            DoOutput("Exit with Returncode " + ReturnCode.ToString());
            Environment.Exit(ReturnCode);
        }

        /// <summary>
        /// Logs column details of five DRAMEVAN tables. The TNS is args[1] only when exactly two
        /// arguments were given, otherwise "avsprod.world", so in helper mode with three arguments
        /// it is always the fixed name. There is no try here, so the first failing table skips the
        /// rest and the exception reaches the caller.
        /// </summary>
        private static void GetTableColumDetails(string[] args)
        {
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "DRAMEVAN_RZA_P"));
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "DRAMEVAN_RZA_K"));
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "DRAMEVAN_PROD"));
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "DRAMEVAN_KND"));
            DoOutput(AVSDBQuery.GetTableColumnDetails(args.Length == 2 ? args[1] : "avsprod.world", "DRAMEVAN_PLZ"));
        }

        /// <summary>
        /// Three independent queries, each in its own try, so one failure is logged and the next
        /// still runs; the TNS choice follows the same two-argument rule as GetTableColumDetails.
        /// </summary>
        private static void GetMandantInfos(string[] args)
        {
            try
            {
                DoOutput(AVSDBQuery.GetSchemaOverview(args.Length == 2 ? args[1] : "avsprod.world"));
            }
            catch(Exception e)
            {
                DoOutput("Fehler bei GetSchemaOverview: " + e.ToString());
            }
            try
            {
                DoOutput(AVSDBQuery.GetMandantInformationen(args.Length == 2 ? args[1] : "avsprod.world"));
            }
            catch(Exception e)
            {
                DoOutput("Fehler bei GetMandantInformationen: " + e.ToString());
            }
            try
            {
                DoOutput(AVSDBQuery.GetMandantUsage(args.Length == 2 ? args[1] : "avsprod.world"));
            }
            catch(Exception e)
            {
                DoOutput("Fehler bei GetMandantUsage: " + e.ToString());
            }
        }

        /// <summary>
        /// Called only by /testavs; same TNS fallback rule, and any exception goes to that switch's
        /// catch.
        /// </summary>
        private static void GetOracleInfos(string[] args)
        {
            DoOutput(AVSDBQuery.GetOracleInfos(args.Length == 2 ? args[1] : "avsprod.world"));
        }

        /// <summary>
        /// Kill ends the process immediately, without an exit code from ExitAndLog, so the log is
        /// closed first to keep the termination message.
        /// </summary>
        private static void CheckOracleOrDie()
        {
            if (!OracleHelper.CheckOracleInstalled())
            {
                Logging.WriteMessage("Programmbeendigung", "Ende aufgrund von nicht vorhandenen Oracle-Clientkomponenten!");
                Logging.TryClose();
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Every message goes to the log prefixed with the local time; nothing is written to the
        /// console.
        /// </summary>
        public static void DoOutput(string sOut)
        {
            Logging.WriteMessage("DoOutput", DateTime.Now.ToString() + ": " + sOut);
        }

        /// <summary>
        /// Set only by CheckShutdown, which runs on the worker thread, and read by the worker
        /// loops, so one thread both writes and reads the flag.
        /// </summary>
        private static bool _bShutdown = false;
        /// <summary>
        /// Starts at 1, so the first parent check happens on the 49th CheckShutdown call; after the
        /// reset to 0, checks come every 50 calls.
        /// </summary>
        private static int _iCnt = 1;

        public static void DoWork()
        {
            try
            {
                // The block name is a fixed GUID prefix plus this helper's own process id, so each
                // helper has its own block and the parent, knowing the child pid, can open it by
                // name.
                string memName = "E54596AE-6690-44F2-B3D1-D8A1E74286C4_" + Process.GetCurrentProcess().Id.ToString();

                DoOutput("Öffne SharedMemory: " + memName);

                while (!_bShutdown)
                {
                    // The inner loop runs until shutdown, so this outer loop only reopens the
                    // block after the inner loop ends, which happens only when shutdown is set. An
                    // exception inside leaves DoWork through the outer catch, which ends the helper
                    // with the mode's error exit code.
                    using (CSharedMem<SharedMemInterop.CInterOpDataRezept> mem = new CSharedMem<SharedMemInterop.CInterOpDataRezept>("TORVANORConnect", memName, false))
                    {
                        while (!_bShutdown)
                        {
                            SharedMemInterop.CInterOpDataRezept iod = new SharedMemInterop.CInterOpDataRezept();
                            // A record is handled only when Read succeeds and the non-empty flag
                            // is set; otherwise the loop sleeps 500 ms before checking shutdown
                            // and polling again.
                            if (mem.Read(ref iod) && iod.m_nIsNotEmpty != 0)
                            {
                                DoOutput("Read! " + iod.m_nType.ToString());

                                // Only query requests cause database work; any other type goes to
                                // the stale-record cleanup branch below.
                                if (iod.m_nType == SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTPOSABFRAGE_QUERY)
                                {
                                    List<AnyDBLineData> listQuery = new List<AnyDBLineData>();
                                    if (_Mode == MODE_DRAMEVAN)
                                    {
                                        DoOutput("DRAMEVAN with \"" + iod.m_strRezeptNummer + "\"");
                                        // Prescription numbers longer than 12 characters with a
                                        // leading "2" lose that first digit before the DRAMEVAN query,
                                        // e.g. "2123456789012" (13 chars) becomes "123456789012".
                                        // Shorter numbers, or ones with another first digit, pass
                                        // unchanged.
                                        if (iod.m_strRezeptNummer != null && iod.m_strRezeptNummer.Length > 12 && iod.m_strRezeptNummer.StartsWith("2"))
                                            iod.m_strRezeptNummer = iod.m_strRezeptNummer.Substring(1);
                                        AVSDBParamData param = new AVSDBParamData();
                                        param.IN_Date = iod.m_dtDatum;
                                        param.IN_Rezeptnummer = iod.m_strRezeptNummer;
                                        param.IN_SVNr = iod.m_strSVNummer;
                                        param.IN_VignetteNummer = iod.m_strSGVignetteNummer;
                                        param.IN_Mandant_ID = iod.m_nMandantId.ToString();
                                        param.IN_TNS = iod.m_TNS;
                                        DoOutput("Query with \"" + iod.m_strRezeptNummer + "\" \"" + iod.m_strSGVignetteNummer + "\" \"" + iod.m_strSVNummer + "\" \"" + iod.m_dtDatum.ToString() + "\"");
                                        Stopwatch stopwatch = new Stopwatch();
                                        stopwatch.Start();
                                        // The stopwatch times just the database query, and the
                                        // Result line reports its row count and duration.
                                        AVSDBQuery.GetRezeptPositionen(param);
                                        stopwatch.Stop();
                                        DoOutput("Result: " + param.OUT_Data.Count.ToString() + " lines, " + stopwatch.ElapsedMilliseconds.ToString() + " ms");
                                        if(param.OUT_Data != null)
                                        {
                                            listQuery.AddRange(param.OUT_Data);
                                        }
                                    }
                                    else if(_Mode == MODE_AIT1)
                                    {
                                        AIT1DBParamData param = new AIT1DBParamData();
                                        param.IN_Date = iod.m_dtDatum;
                                        param.IN_Rezeptnummer = iod.m_strRezeptNummer;
                                        param.IN_SVNr = iod.m_strSVNummer;
                                        param.IN_VignetteNummer = iod.m_strSGVignetteNummer;
                                        param.IN_TNS = iod.m_TNS;
                                        DoOutput("Query with " + iod.m_strRezeptNummer + " " + iod.m_strSGVignetteNummer + " " + iod.m_strSVNummer + " " + iod.m_dtDatum.ToString());
                                        Stopwatch stopwatch = new Stopwatch();
                                        stopwatch.Start();
                                        AIT1DBQuery.GetRezeptPositionen(param);
                                        stopwatch.Stop();
                                        DoOutput("Result: " + param.OUT_Data.Count.ToString() + " lines, " + stopwatch.ElapsedMilliseconds.ToString() + " ms");
                                        if (param.OUT_Data != null)
                                        {
                                            listQuery.AddRange(param.OUT_Data);
                                        }
                                    }

                                    // With no rows, one END record carrying the message is the
                                    // whole reply.
                                    if (listQuery.Count == 0)
                                    {
                                        iod.m_strMessage = "Keine Daten gefunden!";
                                        iod.m_nType = SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTABFRAGE_RESPONSE_END;
                                        iod.m_nIsNotEmpty = 1;
                                        if (mem.WriteAndWaitOnRead(iod))
                                        {
                                            DoOutput("Success! {no Data}");
                                        }
                                        else
                                        {
                                            DoOutput("Error while waiting! {no Data}");
                                        }

                                        // Waits up to 60 × 250 ms, about 15 s, for the reader to
                                        // mark the block empty (flag 0, type EMPTY); if it never
                                        // does, the loop simply ends and the worker goes back to
                                        // polling.
                                        for (int i = 0; i < 60; i++)
                                        {
                                            if (mem.Read(ref iod) && iod.m_nIsNotEmpty == 0 && iod.m_nType == SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTPOSABFRAGE_EMPTY)
                                            {
                                                break;
                                            }
                                            System.Threading.Thread.Sleep(250);
                                            DoOutput("Sleep 250 Content-Type:" + iod.m_nType.ToString());

                                        }
                                    }
                                    else
                                    {
                                        // Each row is sent as its own record and waited on before
                                        // the next. The last row's record is typed END and earlier
                                        // ones RESPONSE, e.g. three rows go out as RESPONSE,
                                        // RESPONSE, END.
                                        foreach (AnyDBLineData Row in listQuery)
                                        {
                                            int iF = listQuery.IndexOf(Row);

                                            iod.m_strMessage = "Alles OK!";
                                            if (iF == listQuery.Count - 1) // übertragung beenden..
                                                iod.m_nType = SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTABFRAGE_RESPONSE_END;
                                            else
                                                iod.m_nType = SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTABFRAGE_RESPONSE;

                                            // iod is reused: after the first row it holds the
                                            // record last read in the acknowledgement loop, so any
                                            // field not assigned here carries over from that read.
                                            iod.Menge = Row.Menge;
                                            iod.MengeStueck = Row.MengeStueck;
                                            iod.PZN = Row.PZN;
                                            iod.MagistralTyp = Row.MagistralTyp;
                                            iod.IsMagistral = Row.IsMagistral;
                                            iod.m_dtDatum = Row.Datum;
                                            iod.Titel = Row.Titel;
                                            iod.Nachname = Row.Nachname;
                                            iod.Vorname = Row.Vorname;
                                            iod.Strasse = Row.Strasse;
                                            iod.PLZ = Row.PLZ;
                                            iod.Ort = Row.Ort;
                                            iod.EMail = Row.EMail;
                                            iod.Telefon = Row.Telefon;
                                            iod.SVNr = Row.SVNr;
                                            iod.KundeNr = Row.KundeNr;
                                            iod.m_nIsNotEmpty = 1;
                                            if (mem.WriteAndWaitOnRead(iod))
                                            {
                                                DoOutput("Success! {" + iF.ToString() + "}");
                                            }
                                            else
                                            {
                                                DoOutput("Error while waiting! {" + iF.ToString() + "}");
                                            }

                                            // Same 15 s acknowledgement wait as the no-data reply,
                                            // once per row, so a reader that never clears the
                                            // block can hold four rows for up to 60 s.
                                            for (int i = 0; i < 60; i++)
                                            {
                                                if (mem.Read(ref iod) && iod.m_nIsNotEmpty == 0 && iod.m_nType == SharedMemInterop.CInterOpDataRezept.TYPE_REZEPTPOSABFRAGE_EMPTY)
                                                {
                                                    break;
                                                }
                                                System.Threading.Thread.Sleep(250);
                                                DoOutput("Sleep 250 Content-Type:" + iod.m_nType.ToString());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A non-query record is logged and, after a 1 s pause, cleared
                                    // by Cleanup with a fresh empty record if its timestamp is
                                    // more than 30 s old; e.g. stamped 10:00:00 and checked at
                                    // 10:00:31, it is older than the 10:00:01 cutoff and is
                                    // cleared.
                                    DoOutput("Ignore-UnknownType " + iod.m_nType.ToString());
                                    System.Threading.Thread.Sleep(1000);
                                    if (iod.m_nIsNotEmpty == 1)
                                    {
                                        if (iod.m_dt_Timestamp < DateTime.Now.AddSeconds(-30))
                                        {
                                            BrasaVik.SharedMemConnectHelper.Cleanup(SharedMemInterop.CreateCInterOpDataRezept(),mem);
                                            DoOutput("SharedMemory Cleaned! " + iod.m_dt_Timestamp.ToString() + " " + DateTime.Now.AddSeconds(-30).ToString());
                                        }
                                    }
                                }
                            }
                            else
                                System.Threading.Thread.Sleep(500);


                            // Called after every pass, so the parent lookup inside runs about
                            // every 50 passes, roughly 25 s when idle at 500 ms per pass.
                            CheckShutdown();
                        }
                    }

                    CheckShutdown();
                }
            }
            catch(Exception e)
            {
                DoOutput(e.ToString());
                // The error code follows the mode; /debug, with _Mode 0, reports the DRAMEVAN
                // error code.
                ExitAndLog(_Mode == MODE_AIT1 ? ConnectProgramExitCodes.EXITCODE_AIT_1_FOUND_ERROR : ConnectProgramExitCodes.EXITCODE_DRAMEVAN_FOUND_ERROR);
            }
        }

        /// <summary>
        /// Counts calls and, on each 50th, looks up the parent pid. GetProcessById throws when no
        /// process has that id, and any exception here counts as the parent being gone, setting
        /// _bShutdown; a found Process object is disposed at once since only its existence matters.
        /// </summary>
        private static void CheckShutdown()
        {
            _iCnt++;
            if ((_iCnt % 50) == 0)
            {
                _iCnt = 0;
                try { Process.GetProcessById(Main_PId).Dispose(); }
                catch
                {
                    _bShutdown = true;
                    DoOutput("PId " + Main_PId.ToString() + " nicht mehr gefunden ... Beende Programm!");
                }
            }
        }

        /// <summary>
        /// Frames a description and the exception text between two centred banners after two blank
        /// lines, all through WriteLine.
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

        /// <summary>
        /// Centres text between dash runs so the line is 76 characters: 74 minus the text length is
        /// split, with the odd dash on the right. "Fehler aufgetreten:" (19 characters) leaves 55,
        /// giving 27 dashes left and 28 right; text of 74 or more characters is written unframed.
        /// </summary>
        private static void WriteLineAligned(string text)
        {
            int l = 74 - text.Length;
            if (l <= 0) { WriteLine(text); return; }
            int l1 = l / 2;
            int l2 = (l / 2) + (l % 2);

            WriteLine(new string('-', l1) + " " + text + " " + new string('-', l2));
        }

        private static void WriteLine(string text)
        {
        }
    }
}
