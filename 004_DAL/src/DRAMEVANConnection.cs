/*
 * Queries an external connect helper process for prescription data and maps its answers to line
 * and customer records. Init starts the helper when none is running and keeps its process id in a
 * static field that every instance shares. GetPositionData then exchanges fixed-layout records
 * with that helper through a shared-memory segment whose name includes that id. It does this under
 * a static lock, so only one query runs at a time. Answers become DRAMEVANLineData entries, and
 * the static Kunde helpers copy such a line's customer fields into a Kunde. TestDRAMEVAN runs the
 * helper separately as a one-off check.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DAL;
using DAL.WaWi;

using static ZaldeVan.SharedMemInterop;
using BrasaVik;
using ZaldeVan;
using DAL.ViewKlassen;

namespace DAL
{
    public class DRAMEVANConnection : IAnyConnection, IDisposable
    {
        private const string LOGACTIONSUFFIX = ".Scan1";
        private const string LOGACTION = "TORVANORConnect";
        private const string SHAREDMEMORYNAME = "TORVANORConnect";

        public static object DRAMEVAN_lck = new object();
        /// <summary>
        /// Process id of the helper, or -1 when none is known. It is static, so all instances share
        /// one helper and one shared-memory name.
        /// </summary>
        public static int CommProc_PId = -1;
        /// <summary>
        /// Set when Init starts a helper and cleared when a query ends. While it is set,
        /// GetPositionData waits 400 ms instead of 150 ms between polls.
        /// </summary>
        private bool bCommProcStartedRecently;

        /// <summary>
        /// Because the lock object is static, GetPositionData calls from any instance are
        /// serialized on the single shared-memory segment.
        /// </summary>
        public static object obj_lck = new object();

        /// <summary>
        /// Runs the helper with "/testavs" and waits for it to exit. Only when the exit code is 50
        /// and MandantId is "-1" does it start a second run with "/getavsmandantasreturncode" and
        /// return that run's exit code. Every other outcome returns -1.
        /// </summary>
        public static int TestDRAMEVAN(string MandantId, string AVSTNS)
        {
            Process p = new Process();
            p.StartInfo.FileName = DAL.OracleConnectionHelper.PrepareConnectExe() + @"\" + DALFixwerte.CONNECT_EXE;
            p.StartInfo.Arguments = "/testavs " + MandantId + " " + AVSTNS;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.Start();

            p.WaitForExit();
            if (p.ExitCode == 50 && MandantId == "-1")
            {
                Process p1 = new Process();
                p1.StartInfo.FileName = DAL.OracleConnectionHelper.PrepareConnectExe() + @"\" + DALFixwerte.CONNECT_EXE;
                p1.StartInfo.Arguments = "/getavsmandantasreturncode " + AVSTNS;
                p1.StartInfo.CreateNoWindow = true;
                p1.StartInfo.UseShellExecute = false;
                p1.Start();
                p1.WaitForExit();
                return p1.ExitCode;
            }
            return -1;
        }

        public DRAMEVANConnection()
        {
        }

        public void Init()
        {
            Init(true);
        }

        public void Init(bool bDoRecurse)
        {
            if (!IsCommProcRunning())
            {
                Process p = new Process();
                p.StartInfo.FileName = DAL.OracleConnectionHelper.PrepareConnectExe() + @"\" + DALFixwerte.CONNECT_EXE;
                // The helper receives this process's id and the value 20 as arguments.
                p.StartInfo.Arguments = "/starthelper " + Process.GetCurrentProcess().Id.ToString() + " 20";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Starte \"Connect-Prozess\" von File: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                p.Start();
                // The id is stored before the nested Init, so that call's running check looks at
                // the process just started.
                CommProc_PId = p.Id;

                // The nested call repeats the running check, and passing false stops it from
                // recursing further.
                if (bDoRecurse)
                    Init(false);

                bCommProcStartedRecently = true;
            }
        }

        /// <summary>
        /// Returns true only while CommProc_PId names a process that has not exited. GetProcessById
        /// throws for an id with no process. The catch then resets the id to -1, so the next Init
        /// starts a fresh helper.
        /// </summary>
        private static bool IsCommProcRunning()
        {
            bool bRelaunch = false;
            try
            {
                if (CommProc_PId != -1)
                {
                    Process p = Process.GetProcessById(CommProc_PId);
                    if (p != null)
                    {
                        if (!p.HasExited)
                        {
                            bRelaunch = true;
                        }
                        p.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                CommProc_PId = -1;
                bRelaunch = false;
            }
            return bRelaunch;
        }

        public void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg)
        {
            SchreibeLog = dlg;
        }

        public AnyConnectionHelper.dlgSchreibeLog SchreibeLog { get; set; }

        public AnyStammData GetStammdaten()
        {
            return new AnyStammData();
        }

        /// <summary>One answer record of the connect helper as a WaWi line (also AIT1Connection's).</summary>
        internal static T ToLineData<T>(CInterOpDataRezept rez) where T : AnyLineData, new()
        {
            // Text fields may arrive null or padded; each becomes "" or its trimmed value. The PZN
            // instead goes through DALH.PadPZN.
            return new T()
            {
                Datum = rez.m_dtDatum,
                Menge = rez.Menge,
                MengeStueck = rez.MengeStueck,
                PZN = DALH.PadPZN(rez.PZN),
                MagistralTypSet = rez.MagistralTyp,
                IsMagistralSet = rez.IsMagistral,

                KundeNr = rez.KundeNr,
                Titel = (rez.Titel ?? "").Trim(),
                Vorname = (rez.Vorname ?? "").Trim(),
                Nachname = (rez.Nachname ?? "").Trim(),
                Strasse = (rez.Strasse ?? "").Trim(),
                PLZ = (rez.PLZ ?? "").Trim(),
                Ort = (rez.Ort ?? "").Trim(),
                EMail = (rez.EMail ?? "").Trim(),
                Telefon = (rez.Telefon ?? "").Trim(),
                SVNr = (rez.SVNr ?? "").Trim()
            };
        }

        /// <summary>
        /// Only DeInit uses this connection, closing and disposing it.
        /// </summary>
        private OleDbConnection _conn = new OleDbConnection();

        /// <summary>
        /// Sends one query built from data's IN_ fields and appends each answer to data.OUT_Data.
        /// OUT_Data stays null if the helper never sends an answer record.
        /// </summary>
        public void GetPositionData(AnyParamData data)
        {
            CInterOpDataRezept rez = default(CInterOpDataRezept);
            lock (obj_lck)
            {
                // The name combines a fixed prefix with the helper's process id, so it belongs to
                // the helper Init started. With no helper known, it ends in "_-1".
                string SHARED_MEM_NAME = "E54596AE-6690-44F2-B3D1-D8A1E74286C4_" + DRAMEVANConnection.CommProc_PId.ToString();
                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Öffne SharedMemory: " + SHARED_MEM_NAME);
                using (CSharedMem<CInterOpDataRezept> SharedMemWithHelper = CSharedMem<CInterOpDataRezept>.OpenExisting(SHAREDMEMORYNAME, SHARED_MEM_NAME, IsCommProcRunning))
                {
                    // Drain phase: waits up to 50 rounds of 150 ms (7.5 s) for the slot to be
                    // free. A failed read or an empty slot ends the wait at once. A record older
                    // than 15 s is cleared, so a stale record does not keep the slot occupied.
                    for (int i = 0; i < 50; i++)
                    {
                        bool bResult = SharedMemWithHelper.Read(ref rez);
                        if (!bResult || rez.m_nIsNotEmpty == 0)
                        {
                            break;
                        }
                        if (rez.m_nIsNotEmpty == 1)
                        {
                            if (rez.m_dt_Timestamp < DateTime.Now.AddSeconds(-15))
                            {
                                CInterOpDataRezept data2 = SharedMemInterop.CreateCInterOpDataRezept();
                                data2 = data2 = SharedMemConnectHelper.Cleanup(data2, SharedMemWithHelper);
                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "SharedMemory Cleaned!");
                            }
                        }
                        Thread.Sleep(150);
                    }

                    // The request has type 10 and carries date, prescription number, vignette
                    // number, SV number, client id and TNS.
                    CInterOpDataRezept request = SharedMemInterop.CreateCInterOpDataRezept();

                    request.m_nType = 10;
                    request.m_dtDatum = data.IN_Date;
                    request.m_strRezeptNummer = data.IN_Rezeptnummer;
                    request.m_strSGVignetteNummer = data.IN_VignetteNummer;
                    request.m_strSVNummer = data.IN_SVNr;
                    request.m_nMandantId = data.IN_MandantID;
                    request.m_TNS = data.IN_TNS;

                    if (SharedMemWithHelper.Write(request))
                    {
                        // The pause is meant to keep the new request from being overwritten by a
                        // write of the previous exchange.
                        Thread.Sleep(500); //Sonst kann es vorkommen, dass er die mem-struktur eine Millisekunde nach dem vorigen Write überschreibt
                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "WriteAndWaitOnRead!");

                        // Counts how often the 50-round poll budget has been extended. At most 3
                        // extensions allow up to 4 × 50 rounds while the helper stays alive.
                        int iNoContWithTimeout = 0;
                        for (int i = 0; i < 50; i++)
                        {
                            bool bResult = SharedMemWithHelper.Read(ref rez);
                            // Types 11 and 12 carry one answer record each, and type 12 also ends
                            // the query.
                            if (bResult && rez.m_nIsNotEmpty != 0 && (rez.m_nType == 11 || rez.m_nType == 12))
                            {
                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Success! \r\n" + rez.m_strMessage);
                                // Setting i to 0 (1 after the loop's increment) gives each further
                                // record a fresh budget of rounds.
                                i = 0;
                                if (data.OUT_Data == null)
                                    data.OUT_Data = new List<AnyLineData>();

                                // The helper's no-data message adds no line, but OUT_Data has
                                // already been created. An empty list therefore means the helper
                                // answered without records.
                                if (rez.m_strMessage != "Keine Daten gefunden!")
                                {
                                    data.OUT_Data.Add(ToLineData<DRAMEVANLineData>(rez));
                                }

                                // Clearing the slot after each record lets the helper write the
                                // next one.
                                request = SharedMemConnectHelper.Cleanup(request, SharedMemWithHelper);
                                if (rez.m_nType == 12)
                                {
                                    bCommProcStartedRecently = false;
                                    // This early return skips the reset at the end of the method,
                                    // so the flag is cleared here as well.
                                    return;
                                }
                                continue;
                            }

                            // The slot still holds the type-10 request that was written, so no
                            // answer has arrived yet.
                            if (bResult && rez.m_nIsNotEmpty != 0 && rez.m_nType == 10)
                            {
                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Abfrage läuft noch ... {" + rez.m_nType.ToString() + "," + rez.m_nIsNotEmpty.ToString() + ", "
                                    + bResult.ToString() + ", " + bCommProcStartedRecently.ToString() + ", " + i.ToString() + ", " + iNoContWithTimeout.ToString() + "}");
                                if (bCommProcStartedRecently)
                                    Thread.Sleep(400);
                                else
                                    Thread.Sleep(150);
                                // On the last round, the budget starts over (at most three times)
                                // only if the helper process is still alive. Otherwise the loop
                                // ends and the method returns with whatever was collected.
                                if (i + 1 == 50 && iNoContWithTimeout < 3 && DRAMEVANConnection.IsCommProcRunning())
                                {
                                    i = 0;
                                    iNoContWithTimeout++;
                                }
                            }
                            else
                            {
                                // A failed read or any other type is logged and retried after 250
                                // ms; it does not end the loop early.
                                Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "Error  - unerwarteter Response-Typ: {" + rez.m_nType.ToString() + "," + rez.m_nIsNotEmpty.ToString() + ", "
                                    + bResult.ToString() + "}");
                                Thread.Sleep(250);
                            }
                        }
                    }
                    else
                    {
                        // The write failed, so nothing was sent and OUT_Data stays unchanged.
                        Logging.WriteMessage(LOGACTION + LOGACTIONSUFFIX, "No Data Available!");
                        Thread.Sleep(500);
                    }
                }
            }
            bCommProcStartedRecently = false;
        }

        /// <summary>
        /// Setting _conn to null makes later DeInit or Dispose calls do nothing. The helper process
        /// is not touched here.
        /// </summary>
        public void DeInit()
        {
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }

        public void Dispose()
        {
            DeInit();
        }

        public Kunde HelperCreateKunde(AnyLineData line)
        {
            return CreateKunde(line);
        }

        /// <summary>
        /// CreateKunde and UpdateKunde both fill fields through UpdateKundenfields, and the Helper
        /// methods are instance wrappers around them.
        /// </summary>
        public static Kunde CreateKunde(AnyLineData line)
        {
            Kunde lNewKunde = new Kunde();
            UpdateKundenfields(line, lNewKunde);
            return lNewKunde;
        }

        public void HelperUpdateKunde(AnyLineData line, Kunde kd)
        {
            UpdateKunde(line, kd);
        }

        /// <summary>
        /// Nulls become "". Each value goes through DALH.TopChars with a per-field number: 100 for
        /// names, 80 for street and town, 10 for PLZ and SVNr, 50 for phone and mail. Titel,
        /// Vorname, Telefon, EMail and SVNr are trimmed first; Nachname, Strasse, PLZ and Ort are
        /// passed as they are.
        /// </summary>
        private static void UpdateKundenfields(AnyLineData line, Kunde kd)
        {
            kd.KundenNummer = line.KundeNr;
            kd.Titel = DALH.TopChars((line.Titel ?? "").Trim(), 100);
            kd.Nachname = DALH.TopChars(line.Nachname ?? "", 100);
            kd.Vorname = DALH.TopChars((line.Vorname ?? "").Trim(), 100);

            kd.Strasse = DALH.TopChars(line.Strasse ?? "", 80);
            kd.PLZ = DALH.TopChars(line.PLZ ?? "", 10);
            kd.Ort = DALH.TopChars(line.Ort ?? "", 80);
            kd.Telefon = DALH.TopChars((line.Telefon ?? "").Trim(), 50);
            kd.Mail = DALH.TopChars((line.EMail ?? "").Trim(), 50);
            kd.SVNr = DALH.TopChars((line.SVNr ?? "").Trim(), 10);
        }

        public static void UpdateKunde(AnyLineData line, Kunde kd)
        {
            UpdateKundenfields(line, kd);
        }
        /// <summary>
        /// GetShortName and GetShortNameDoublePoint return the same label "Scan", the second with a
        /// colon and a space.
        /// </summary>
        public string GetShortName()
        {
            return "Scan";
        }
        public string GetShortNameDoublePoint()
        {
            return "Scan: ";
        }
    }
}
