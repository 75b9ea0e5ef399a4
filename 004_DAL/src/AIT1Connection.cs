using DAL.WaWi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BrasaVik;
using ZaldeVan;

namespace DAL
{
    /// <summary>
    /// Connection to the AIT (version 1) WaWi. Its Oracle database is read by the connect helper
    /// ("AIT2 SuchtmittelnachweisConnect.exe"): the test and the master data through its
    /// /testait.1 and /getait1stammdaten switches, the prescription lines through the helper
    /// started in AIT1 mode (30), which answers over the same shared memory block as the DRAMEVAN
    /// helper.
    /// </summary>
    public class AIT1Connection : IAnyConnection, IDisposable
    {
        private const string LOGACTION = "TORVANORConnect.AIT1";
        private const string SHAREDMEMORYNAME = "TORVANORConnect";
        private const string SHAREDMEMORYNAME_STAMMDATEN = "TORVANORConnectStammdaten";
        private const int MODE_AIT1 = 30;

        /// <summary>
        /// TNS name of the AIT database, as the callers pass it.
        /// </summary>
        private const string TNS = "ait";

        public static object AIT1_lck = new object();
        public static int CommProc_PId = -1;
        private static Boolean Tested = false;
        private static Boolean TestResult = false;

        /// <summary>
        /// Prüft, ob das Programm mit der AIT-Datenbank verbunden werden kann (Connect-Helper
        /// /testait.1). Das Ergebnis wird wie bei TestAIT2 in Tested bzw. TestResult gecachet.
        /// </summary>
        public static bool TestAIT1(string tns)
        {
            if (Tested)
                return TestResult;
            try
            {
                int exitCode = RunConnectExe("/testait.1 " + tns);
                TestResult = exitCode == ConnectProgramExitCodes.EXITCODE_AIT_1_FOUND;
                Tested = true;
                return TestResult;
            }
            catch (Exception e)
            {
                // A helper that cannot be started is not cached, so the next call tries again.
                Logging.WriteMessage("AIT1Connection.TestAIT1", "Fehler beim Testen der AIT-Verbindung.\r\n" + e.ToString());
                return false;
            }
        }

        private static int RunConnectExe(string arguments)
        {
            using (Process p = StartConnectExe(arguments))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private static Process StartConnectExe(string arguments)
        {
            Process p = new Process();
            p.StartInfo.FileName = OracleConnectionHelper.PrepareConnectExe() + @"\" + DALFixwerte.CONNECT_EXE;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            Logging.WriteMessage(LOGACTION, "Starte \"Connect-Prozess\": " + p.StartInfo.FileName + " " + arguments);
            p.Start();
            return p;
        }

        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        public AIT1Connection()
        {
        }

        /// <summary>
        /// Startet den Helper im AIT1-Modus, falls er nicht schon läuft.
        /// </summary>
        public void Init()
        {
            lock (AIT1_lck)
            {
                if (!IsCommProcRunning())
                {
                    using (Process p = StartConnectExe("/starthelper " + Process.GetCurrentProcess().Id.ToString() + " " + MODE_AIT1.ToString()))
                        CommProc_PId = p.Id;
                }
            }
        }

        private static bool IsCommProcRunning()
        {
            try
            {
                if (CommProc_PId != -1)
                {
                    using (Process p = Process.GetProcessById(CommProc_PId))
                        return !p.HasExited;
                }
            }
            catch (Exception)
            {
                CommProc_PId = -1;
            }
            return false;
        }

        /// <summary>
        /// The helper keeps running for the next query and ends with this process.
        /// </summary>
        public void DeInit()
        {
        }

        public void Dispose()
        {
            DeInit();
        }

        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            this.SchreibeLog = dlg;
        }

        /// <summary>
        /// Liest die Apothekendaten (IDF, User, Passwort) über den Connect-Helper aus der AIT.
        /// </summary>
        public AnyStammData GetStammdaten()
        {
            AIT1StammData data = new AIT1StammData();
            string memName = Guid.NewGuid().ToString();
            using (Process p = StartConnectExe("/getait1stammdaten " + memName + " " + TNS))
            using (CSharedMem<SharedMemInterop.CInterOpDataStammdaten> mem = CSharedMem<SharedMemInterop.CInterOpDataStammdaten>.OpenExisting(SHAREDMEMORYNAME_STAMMDATEN, memName, () => !p.HasExited))
            {
                SharedMemInterop.CInterOpDataStammdaten sd = new SharedMemInterop.CInterOpDataStammdaten();
                // The helper creates the block and writes one record, then waits until it is read.
                for (int i = 0; i < 100; i++)
                {
                    if (mem.Read(ref sd) && sd.m_nIsNotEmpty == 1)
                    {
                        data.IDF = sd.m_strIDF;
                        data.User = sd.m_strUsername;
                        data.Password = sd.m_strKennwort;
                        mem.Write(new SharedMemInterop.CInterOpDataStammdaten());
                        break;
                    }
                    if (p.HasExited)
                        break;
                    Thread.Sleep(150);
                }
            }
            return data;
        }

        /// <summary>
        /// Sends one prescription query to the AIT1 helper and collects its answer lines (type 11,
        /// the last one type 12) into data.OUT_Data.
        /// </summary>
        public void GetPositionData(AnyParamData data)
        {
            lock (AIT1_lck)
            {
                string memName = "E54596AE-6690-44F2-B3D1-D8A1E74286C4_" + CommProc_PId.ToString();
                using (CSharedMem<SharedMemInterop.CInterOpDataRezept> mem = CSharedMem<SharedMemInterop.CInterOpDataRezept>.OpenExisting(SHAREDMEMORYNAME, memName, IsCommProcRunning))
                {
                    SharedMemInterop.CInterOpDataRezept rez = default(SharedMemInterop.CInterOpDataRezept);
                    SharedMemInterop.CInterOpDataRezept request = SharedMemInterop.CreateCInterOpDataRezept();
                    request.m_nType = 10;
                    request.m_dtDatum = data.IN_Date;
                    request.m_strRezeptNummer = data.IN_Rezeptnummer;
                    request.m_strSGVignetteNummer = data.IN_VignetteNummer;
                    request.m_strSVNummer = data.IN_SVNr;
                    request.m_TNS = data.IN_TNS;

                    if (!mem.Write(request))
                    {
                        Logging.WriteMessage(LOGACTION, "No Data Available!");
                        return;
                    }
                    if (SchreibeLog != null)
                        SchreibeLog("AIT: " + data.IN_Date.ToString() + ", " + (data.IN_SVNr ?? "[noSV]") + ", " + (data.IN_Rezeptnummer ?? "[noRez]") + ", " + (data.IN_VignetteNummer ?? "[noVig]"));

                    // Each answer restarts the count of 50 polls, so only a silent helper times out.
                    for (int i = 0; i < 50; i++)
                    {
                        if (mem.Read(ref rez) && rez.m_nIsNotEmpty != 0 && (rez.m_nType == 11 || rez.m_nType == 12))
                        {
                            i = 0;
                            if (data.OUT_Data == null)
                                data.OUT_Data = new List<AnyLineData>();
                            if (rez.m_strMessage != "Keine Daten gefunden!")
                            {
                                data.OUT_Data.Add(DRAMEVANConnection.ToLineData<AIT1LineData>(rez));
                            }
                            // Clearing the slot tells the helper it may write the next line.
                            SharedMemConnectHelper.Cleanup(request, mem);
                            if (rez.m_nType == 12)
                                return;
                            continue;
                        }
                        Thread.Sleep(150);
                    }
                    Logging.WriteMessage(LOGACTION, "Timeout beim Warten auf den Connect-Helper!");
                }
            }
        }

        public Kunde HelperCreateKunde(AnyLineData line)
        {
            return AIT2Connection.CreateKunde(line);
        }

        public void HelperUpdateKunde(AnyLineData line, Kunde kd)
        {
            AIT2Connection.UpdateKunde(line, kd);
        }

        public string GetShortName()
        {
            return "AIT";
        }

        public string GetShortNameDoublePoint()
        {
            return "AIT: ";
        }
    }
}
