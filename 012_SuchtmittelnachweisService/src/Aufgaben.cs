using BLL;
using BLL.BOs;
using DAL;
using Microsoft.Win32;
using SuchtmittelnachweisService.DAL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;
using BLL.XPSOpt;

namespace SuchtmittelnachweisService
{
    public static class Aufgaben
    {
        private const int MAX_ERRORCOUNT = 3;
        /// <summary>
        /// Separator between the database name and the timestamp in backup file names, so a
        /// database Lager gives Lager_at_ plus 14 digits plus .bak. The generation cleanup parses
        /// names on it, and the remote listing uses it in the pattern *_at_*.bak.
        /// </summary>
        public const string SEPERATOR = "_at_";
        public const int STATE_CREATE_SOURCE = 1;
        public const int STATE_COPY_TARGET = 2;
        public const int STATE_CONNECT_TARGET = 3;
        public const int STATE_DELETE_SOURCE = 4;
        public const int STATE_DELETE_TARGET = 5;

        // ++ Check if new SGER Prescriptions are available ++ //
        public static DateTime _dtFullSGDL = DateTime.Now.AddDays(-2);
        /// <summary>
        /// Set to 23 hours in the past, so DoCheckWarmupCache first updates statistics on the first
        /// call made more than one hour after the class is initialised (23 h back plus 1 h passes
        /// the 24 h threshold). After that it updates statistics at most once per 24 hours.
        /// </summary>
        public static DateTime _dtStatisticsUpdated = DateTime.Now.AddHours(-23);


        /// <summary>
        /// Imports delivery notes for recent days into TemporaryScan queue 0. It builds a PZN
        /// filter from active narcotics, fetches documents day by day through
        /// SAPBO.LadeLieferantebelege, and skips documents already booked in Beleg or already
        /// queued. It splits each remaining PDF into pages and inserts one queue row per page
        /// through spInsTemporaryScan. Each day runs in its own transaction, so an exception leaves
        /// earlier days committed, rolls back the current day and makes the method return null.
        /// </summary>
        public static ServiceMain.ServiceActionResult DoCheckForNewSGScheine()
        {
            try
            {
                // nProcessedCount counts inserted pages, not delivery notes, because it grows once
                // per spInsTemporaryScan call; a three-page PDF adds 3. nSkippedCount counts only
                // Beleg duplicates, not documents already in the queue.
                int nProcessedCount = 0;
                int nSkippedCount = 0;

                // Host names are compared case-insensitively. When the SQL Server host is another
                // machine, the task reports itself completed without importing, so only the
                // machine that hosts the database imports.
                if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0) // Client darf nur XML-Updates machen, falls Server nicht auf diesem PC ist
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client darf keine SG-Scheine importieren" };

                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    // ++ Parameter-Switch beachten bevor irgendetwas getan wird ++ //
                    if (DB.GetDisableSGSchein(cn, null)) return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "SG-Schein Import ist per Parameter deaktiviert" };



                    // Collects the PZNs of narcotics that are not deactivated and not flagged
                    // Flunitrazepam and that have a conversion row (SubstanzUmrechnung) or a
                    // strength row (StaerkeStueck) not marked inactive. UNION removes PZNs found
                    // in both halves. The WHERE clauses test SU.IstAktiv and SS.IstAktiv, so rows
                    // where the LEFT JOIN found no partner give NULL there and drop out.
                    string strSQL = "SELECT PZN /*, SU.IstAktiv, SM.IstDeaktiviert*/ FROM Suchtmittel SM LEFT JOIN SubstanzUmrechnung SU ON SU.SuchtmittelNr = SM.SuchtmittelNr\r\n  WHERE NOT SU.IstAktiv = 0 AND NOT SM.IstDeaktiviert = 1 AND SM.Flunitrazepam = 0\r\n  AND PZN IS NOT NULL\r\n  UNION\r\n  SELECT PZN /*, SS.IstAktiv, SM.IstDeaktiviert*/ FROM Suchtmittel SM LEFT JOIN StaerkeStueck SS ON SM.SuchtmittelNr = SS.SuchtmittelNr\r\n  WHERE NOT SS.IstAktiv = 0 AND NOT SM.IstDeaktiviert = 1 AND SM.Flunitrazepam = 0\r\n  AND PZN IS NOT NULL";
                    List<string> lst = new List<string>();
                    using (SqlCommand cm = new SqlCommand(strSQL))
                    {
                        cm.CommandTimeout = 25;
                        cm.Connection = cn;
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Each PZN is padded with DALH.PadPZN, so the list holds the same
                                // form that the filter delegate builds from the loader's value
                                // before comparing.
                                lst.Add(global::DAL.DALH.PadPZN(DALH.GetValue<string>(dr, "PZN")));
                            }
                        }
                    }

                    // Holds the date of the newest successful DatendienstInfo row of type 4, or
                    // null when there is none. The value is passed unchanged to the loader for
                    // every day.
                    DateTime? dtLastSuccessDL = null;
                    using (SqlCommand cm = new SqlCommand("SELECT TOP 1 Datum FROM DatendienstInfo WHERE Typ = 4 AND Success = 1 ORDER BY DatendienstInfoId DESC"))
                    {
                        cm.CommandTimeout = 25;
                        cm.Connection = cn;
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                dtLastSuccessDL = DALH.GetValue<DateTime?>(dr, "Datum");
                            }
                        }
                    }

                    SAPBO webBO = new SAPBO();
                    // Supplies the IDF, user, password and URL read through DB.GetHerbaData, which
                    // are passed unchanged to every daily loader call.
                    var webcreds = DB.GetHerbaData();
                    
                    // Filter handed to the SAP loader: a PZN passes only if its padded form is in
                    // the list read above. Any() scans the whole list on each call.
                    WebDAL.SAPConnection.dlgTestPZN dlg = (string pzn) =>
                    {
                        string strpzn = global::DAL.DALH.PadPZN(pzn);
                        return lst.Any((string n) => n == strpzn);
                    };
                    
                    // Adapter that lets the loader write category/text pairs through
                    // Logging.WriteMessage.
                    Action<string, string> logger = (a, b) =>
                    {
                        Logging.WriteMessage(a, b);
                    };

                    Logging.WriteMessage("SG-Schein-Import", "Lade Lieferungen tageweise für definierten Zeitraum ...");

                    // Normally the loop covers the day before yesterday through today, which is
                    // three days. When the last full run is older than one day it starts seven
                    // days back, which is eight days. _dtFullSGDL starts two days in the past, so
                    // the first run after start is always a full one.
                    DateTime dtCurrentDay = DateTime.Now.Date.AddDays(-2);
                    bool bFullDL = _dtFullSGDL < DateTime.Now.AddDays(-1);
                    if (bFullDL)
                    {
                        dtCurrentDay = DateTime.Now.Date.AddDays(-7);
                    }

                    // Each pass fetches one calendar day, from dtCurrentDay to the following
                    // midnight. DateTime.Now.Date is read again on every pass, so a run that
                    // crosses midnight also fetches the new day.
                    while (dtCurrentDay <= DateTime.Now.Date)
                    {
                        // One ReadCommitted transaction per day. The day's inserts and the table
                        // lock below end together at the commit; disposing the transaction without
                        // a commit rolls them back.
                        using (var tn = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                        {

                            // The documents are fetched before the exclusive lock is taken, so the
                            // remote call does not run while the lock is held.
                            List<DALieferscheinInfo> lstLieferscheinInfo = SAPBO.LadeLieferantebelege(webcreds.IDF, webcreds.User, webcreds.Pwd, webcreds.URL, dlg, cn, tn, dtLastSuccessDL, logger, dtCurrentDay, dtCurrentDay.AddDays(1));

                            // Takes an exclusive table lock on TempLockTable and holds it until
                            // the transaction ends, so the e-prescription import, which runs the
                            // same statement, waits. LOCK_TIMEOUT makes SQL Server give up with an
                            // error after 20 000 ms, inside the 25 s command timeout.
                            using (SqlCommand cm = new SqlCommand("SET LOCK_TIMEOUT 20000; SELECT * FROM TempLockTable WITH(TABLOCKX,HOLDLOCK)"))
                            {
                                cm.CommandTimeout = 25;
                                cm.Transaction = tn;
                                cm.Connection = cn;
                                cm.ExecuteNonQuery();
                            }

                            foreach (var lieferschein in lstLieferscheinInfo)
                            {
                                string strDupInfo = null;

                                // Duplicate test: a Beleg dated within the last seven months with
                                // the same AuftragsNummer (the document's BelegNummer) and
                                // LagerAuftragsNummer (its HUID). The concatenated DupInfo is used
                                // only in the log line; any non-empty value counts as a duplicate.
                                using (SqlCommand cm = new SqlCommand("SELECT cast(BelegNr as nvarchar(100)) + '_' + cast(Datum as nvarchar(100)) + '_' + cast(AuftragsNummer as nvarchar(100)) + '_' + cast(LagerAuftragsNummer as nvarchar(100)) as DupInfo FROM Beleg WHERE AuftragsNummer = @AuftragsNummer AND LagerAuftragsNummer = @LagerAuftragsNummer AND Datum > @TODAY_MINUS_7M"))
                                {
                                    cm.Transaction = tn;
                                    cm.Connection = cn;

                                    cm.Parameters.Add("@AuftragsNummer", SqlDbType.NVarChar, 20).Value = lieferschein.BelegNummer;
                                    cm.Parameters.Add("@LagerAuftragsNummer", SqlDbType.NVarChar, 20).Value = lieferschein.HUID;
                                    // The cut-off is today's date minus seven months. An identical
                                    // booking older than that does not block the import.
                                    cm.Parameters.Add("@TODAY_MINUS_7M", SqlDbType.DateTime).Value = DateTime.Now.Date.AddMonths(-7);

                                    using (SqlDataReader dr = cm.ExecuteReader())
                                    {
                                        if (dr.Read())
                                        {
                                            strDupInfo = DALH.GetValue<string>(dr, "DupInfo");
                                        }
                                    }
                                }

                                if (!string.IsNullOrEmpty(strDupInfo))
                                {
                                    Logging.WriteMessage("SG-Schein-Import", "Skip Dup " + strDupInfo + " ... " + lieferschein.GetForLog());
                                    nSkippedCount++;
                                    continue;
                                }

                                int nImgAlreadyExistsCountForThisDocID = 0;
                                // Second guard: if any TemporaryScan row already carries this
                                // document's HERNAR, the document counts as queued. It is skipped
                                // without raising nSkippedCount. A null HERNAR is sent as DBNull,
                                // and under default ANSI_NULLS HERNAR = NULL matches nothing, so
                                // such documents are never treated as queued.
                                using (SqlCommand cm = new SqlCommand("SELECT COUNT(*) FROM TemporaryScan WHERE HERNAR = @HERNAR"))
                                {
                                    cm.Transaction = tn;
                                    cm.Connection = cn;
                                    cm.Parameters.Add("@HERNAR", SqlDbType.NVarChar, 50).Value = lieferschein.GetHerNAR() ?? (object)DBNull.Value;
                                    nImgAlreadyExistsCountForThisDocID = (int)cm.ExecuteScalar();
                                }

                                if (nImgAlreadyExistsCountForThisDocID > 0)
                                {
                                    Logging.WriteMessage("SG-Schein-Import", "Skip SG-Schein " + lieferschein.GetForLog() + ", already in Queue");
                                    continue;
                                }

                                Logging.WriteMessage("SG-Schein-Import", "Import SG-Schein " + lieferschein.GetForLog().ToString());

                                // Every page of the PDF becomes its own queue row. All pages of
                                // one document share the same SortOrderId, HERNAR and metadata.
                                List<byte[]> lstSinglePages = DocumentManager.SplitSinglePages(lieferschein.PDFData);
                                for (int i = 0; i < lstSinglePages.Count; i++)
                                {
                                    using (SqlCommand cm = new SqlCommand("exec spInsTemporaryScan @SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation, @MetadataText"))
                                    {
                                        cm.Transaction = tn;
                                        cm.Connection = cn;

                                        // The sort key is offset by 100000, so LieferscheinInfoNr
                                        // 42 gives 100042. The e-prescription import applies the
                                        // same offset to its log id.
                                        cm.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = 100000 + lieferschein.LieferscheinInfoNr;
                                        // Delivery notes go to queue 0. E-prescriptions use queue
                                        // 1, and the cleanup DELETE in DoCheckForNewERezepte
                                        // touches only queue 1, so rows written here are never
                                        // removed by it.
                                        cm.Parameters.Add("@QueueId", SqlDbType.Int).Value = 0;
                                        cm.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = DBNull.Value;
                                        cm.Parameters.Add("@Typ", SqlDbType.NVarChar, 10).Value = "ePDF";
                                        cm.Parameters.Add("@ImageBytes", SqlDbType.VarBinary).Value = lstSinglePages[i];
                                        cm.Parameters.Add("@ImageBytesLowRes", SqlDbType.VarBinary).Value = DBNull.Value;
                                        cm.Parameters.Add("@ImageBytesHighRes", SqlDbType.VarBinary).Value = DBNull.Value;
                                        cm.Parameters.Add("@SVNr", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                        cm.Parameters.Add("@RezeptNr", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                        cm.Parameters.Add("@SGVignetteNr", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                        cm.Parameters.Add("@NAR", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                        // This is the same HERNAR value the queued-check above
                                        // searches for, so that check finds these rows on a later
                                        // run.
                                        cm.Parameters.Add("@HERNAR", SqlDbType.NVarChar, 50).Value = lieferschein.GetHerNAR() ?? (object)DBNull.Value;
                                        cm.Parameters.Add("@Rotation", SqlDbType.Int).Value = 0;
                                        // The metadata has three lines: the document date as
                                        // dd.MM.yy, the order number and the handling unit. The
                                        // parameter is declared with size 100, and an input string
                                        // longer than the declared size is cut to it when sent.
                                        cm.Parameters.Add("@MetadataText", SqlDbType.NVarChar, 100).Value = lieferschein.BelegDatum.ToString("dd.MM.yy") + "\r\nBelegnummer: " +  lieferschein.BelegNummer + "\r\nHandling Unit: " + lieferschein.HUID;

                                        // When the procedure returns a value, it is logged as the
                                        // new id. The page counts as processed even when nothing
                                        // comes back.
                                        object oNewID = cm.ExecuteScalar();
                                        nProcessedCount++;
                                        if ((oNewID != null) && (oNewID != DBNull.Value))
                                        {
                                            Logging.WriteMessage("SG-Schein-Import", "Imported SG-Schein " + lieferschein.GetForLog() + " -> " + oNewID.ToString());
                                        }
                                    }
                                }
                            }
                            // Commits the day's inserts and releases the table lock. A day where
                            // every document was skipped commits only the lock.
                            tn.Commit();
                        }
                        dtCurrentDay = dtCurrentDay.AddDays(1);
                    }
                    if (bFullDL)
                    {
                        // Marks the full seven-day scan as done, so the next full scan waits at
                        // least one day. This line runs only when every day finished without an
                        // exception.
                        _dtFullSGDL = DateTime.Now;
                    }
                }

                return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = nProcessedCount.ToString() + " SG-Scheine erfolgreich importiert, " + nSkippedCount.ToString() + " skipped" };
            }
            catch (Exception)
            {
                // Any exception, including a lock timeout, ends the run with null and writes
                // nothing to the log here. Days already committed stay in the queue.
                return null;
            }
        }
        // ^^ Check if new SGER Prescriptions are available ^^ //

        public static ServiceMain.ServiceActionResult DoCheckWarmupCache()
        {
            // Writes the SentryEnabled flag into the registry on every machine. Then, only on the
            // database host, it either updates statistics for Beleg, Position and BelegConf (at
            // most once per 24 h) or runs DB.WarmupCache; one call never does both. Any exception
            // returns null.
            try
            {
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    // RegistryView.Registry32 targets the 32-bit view of HKLM, which is the
                    // WOW6432Node branch on 64-bit Windows. CreateSubKey opens the key for writing
                    // or creates it. The value written is the string "1" or "0" taken from the
                    // database setting.
                    RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    RegistryKey skSMNW2 = rk.CreateSubKey(@"Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis", true);
                    skSMNW2.SetValue("SentryEnabled", DB.GetSentryEnabled(cn) ? "1" : "0");
                }

                // The host check comes after the registry write, so clients still receive the flag
                // but do not cache.
                if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0) // Client darf nur XML-Updates machen, falls Server nicht auf diesem PC ist
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client darf keine Daten cachen" };


                if (_dtStatisticsUpdated < DateTime.Now.AddDays(-1))
                {
                    // Statistics use the connection string variant (1, true), which backups and
                    // index rebuilds also use; the cache warmup below uses plain (1).
                    using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
                    {
                        cn.Open();

                        Stopwatch st = Stopwatch.StartNew();
                        // Updates the three tables one after another on one connection. The total
                        // time is logged in milliseconds.
                        DB.UpdateStatistics(cn, "Beleg");
                        DB.UpdateStatistics(cn, "Position");
                        DB.UpdateStatistics(cn, "BelegConf");
                        st.Stop();

                        Logging.WriteMessage("UpdateStatistics", "UpdateStatistics " + st.ElapsedMilliseconds.ToString());

                        // The timestamp is set only after all three updates succeed. After an
                        // exception, the next call tries statistics again instead of warming the
                        // cache.
                        _dtStatisticsUpdated = DateTime.Now;

                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = true,
                            MarkAsCompleted = true,
                            Status = "OK"
                        };
                    }
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                    {
                        cn.Open();

                        Stopwatch st = Stopwatch.StartNew();
                        // DB.WarmupCache runs on every host call that does not update statistics.
                        // Its duration is logged under spWarmupCache.
                        DB.WarmupCache(cn);
                        st.Stop();

                        Logging.WriteMessage("spWarmupCache", "spWarmupCache " + st.ElapsedMilliseconds.ToString());

                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = true,
                            MarkAsCompleted = true,
                            Status = "OK"
                        };
                    }
                }
                
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ++ Check if new Rez e-Prescriptions are available ++ //
        private static int _nAIT2ELGATooOld = 0;

        /// <summary>
        /// Imports e-prescription XPS documents from a second database into TemporaryScan queue 1.
        /// Only WawiTyp 10 and 30 run the import; every other value returns "nicht aktiv". Entries
        /// are read in id order after the stored last processed id, at most 15 per run. Every
        /// entry, imported or skipped, moves that id forward inside one local transaction that is
        /// committed once at the end.
        /// </summary>
        public static ServiceMain.ServiceActionResult DoCheckForNewERezepte()
        {
            try
            {
                if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0) // Client darf nur XML-Updates machen, falls Server nicht auf diesem PC ist
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client darf keine e-Rezepte importieren" };

                // After more than three login failures that mention TORVANORUser, the import stays
                // off until the process restarts. The counter is static and is never reset in this
                // class.
                if (_nAIT2ELGATooOld > 3)
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "AIT2 ELGA zu alt - Import ist bis zum Neustart deaktiviert" };

                // This list is filled from the remote log before any local write, so the remote
                // reader is closed before the local commands run.
                List<DeRezSGLog> lstEntries = new List<DeRezSGLog>();

                int nProcessedCount = 0;
                int nSkippedCount = 0;

                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    // ++ Parameter-Switch beachten bevor irgendetwas getan wird ++ //
                    if (DB.GetDisableSGERez(cn, null)) return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "e-Rezept Import ist per Parameter deaktiviert" };

                    // One local transaction covers the watermark read, the lock, the cleanup
                    // DELETE, the inserts and the watermark updates. The remote database is read
                    // outside it.
                    using (SqlTransaction tn = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        // This is the watermark: log ids up to and including it are already
                        // handled. It is rewritten for each entry in the loop below.
                        int nMyLastProcessedSGERezeptNr = DB.GetLastProcessedSGERezeptNr(cn, tn);
                        // WawiTyp selects the branch of the switch and is read inside the same
                        // transaction as the watermark.
                        int n2WawiTyp = DB.GetWawiTyp(cn, tn);
                                     
                        switch (n2WawiTyp)
                        {
                            case 10:
                            case 30:
                                // This default connection is used when DB.GetSGERezConn returns an
                                // empty or whitespace string; otherwise the stored string replaces
                                // it. In both cases the fixed user id and the password from
                                // MiniCrypt.DecodeString are appended after a semicolon.
                                string conn10 = "data source=SERVER\\AIT2DB;Initial Catalog=AIT2ELGA";
                                string pwd = MiniCrypt.DecodeString("ENCODED_PASSWORD_PLACEHOLDER");
                                string user = "user id=TORVANORUser;password=" + pwd + ";";
                                string sger_cn = DB.GetSGERezConn(cn, tn);
                                if (string.IsNullOrWhiteSpace(sger_cn))
                                {
                                    conn10 += ";" + user;
                                }
                                else
                                {
                                    conn10 = sger_cn + ";" + user;
                                }
                                using (SqlConnection cn2 = new SqlConnection(conn10))
                                {
                                    try
                                    {
                                        cn2.Open();
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only a connection error whose message names TORVANORUser
                                        // is treated as the remote database being too old for this
                                        // login. Any other open failure is rethrown and lands in
                                        // the outer catch.
                                        if (ex.Message.Contains("TORVANORUser"))
                                        {
                                            _nAIT2ELGATooOld++;
                                            return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "AIT2 ELGA zu alt - Import wurde bis zum Neustart deaktiviert" };
                                        }
                                        throw;
                                    }

                                    // Reads the next 15 log entries after the watermark, oldest
                                    // first. Reading stops at the first entry younger than three
                                    // minutes that has no XPS yet. That entry and all later ones
                                    // are read again on a later run, because the watermark only
                                    // moves over entries in lstEntries.
                                    using (SqlCommand cm2 = new SqlCommand("SELECT TOP 15 * FROM eRezSGLog WHERE eRezSGLogId > @eRezSGLogId ORDER BY eRezSGLogId"))
                                    {
                                        cm2.Connection = cn2;
                                        // Only ids strictly greater than the watermark are
                                        // returned.
                                        cm2.Parameters.Add("@eRezSGLogId", SqlDbType.Int).Value = nMyLastProcessedSGERezeptNr;

                                        using (SqlDataReader dr = cm2.ExecuteReader())
                                        {
                                            while (dr.Read())
                                            {
                                                DeRezSGLog rez = DeRezSGLog.Get(dr);
                                                if ((rez.At > DateTime.Now.AddMinutes(-3)) && (!rez.XPSVorhanden))
                                                {
                                                    Logging.WriteMessage("eRezSGLogImport", "Eintrag hat noch kein XPS und ist zu neu -> Abbruch ... " + rez.GetForLog());
                                                    break;
                                                }
                                                lstEntries.Add(rez);
                                            }
                                        }
                                    }

                                    // Takes the same exclusive TempLockTable lock as the
                                    // delivery-note import and holds it until the commit, so the
                                    // two imports never write to the queue at the same time.
                                    using (SqlCommand cm = new SqlCommand("SET LOCK_TIMEOUT 20000; SELECT * FROM TempLockTable WITH(TABLOCKX,HOLDLOCK)"))
                                    {
                                        cm.CommandTimeout = 25;
                                        cm.Transaction = tn;
                                        cm.Connection = cn;
                                        cm.ExecuteNonQuery();
                                    }
                                    // Before importing, removes queue-1 scans whose prescription
                                    // number appears in a Beleg dated within the last 210 days and
                                    // whose metadata text contains that number, so prescriptions
                                    // booked since leave the queue. Rows with a NULL RezeptNr fail
                                    // both the equality test and the LIKE test, so they are never
                                    // removed.
                                    using (SqlCommand cm = new SqlCommand(@"DELETE FROM TemporaryScan 
                                                     WHERE EXISTS(SELECT * FROM Beleg B WHERE B.RezeptNummer = TemporaryScan.RezeptNr AND Datum > dateadd(d, -210, getdate()))
                                                       AND MetadataText LIKE '%'+RezeptNr+'%' AND QueueId = 1"))
                                    {
                                        cm.Transaction = tn;
                                        cm.Connection = cn;
                                        cm.ExecuteNonQuery();
                                    }


                                    foreach (var rez in lstEntries)
                                    {
                                        string strDupInfo = null;

                                        // Any Beleg dated within the last seven months with the
                                        // same prescription number marks the entry as a duplicate.
                                        // DupInfo is used only for the log line.
                                        using (SqlCommand cm = new SqlCommand("SELECT cast(BelegNr as nvarchar(100)) + '_' + cast(Datum as nvarchar(100)) + '_' + cast(Rezeptnummer as nvarchar(100)) as DupInfo FROM Beleg WHERE RezeptNummer = @RezeptNummer AND Datum > @TODAY_MINUS_7M"))
                                        {
                                            cm.Transaction = tn;
                                            cm.Connection = cn;

                                            cm.Parameters.Add("@RezeptNummer", SqlDbType.NVarChar, 12).Value = rez.eRezId;
                                            cm.Parameters.Add("@TODAY_MINUS_7M", SqlDbType.DateTime).Value = DateTime.Now.Date.AddMonths(-7);

                                            using (SqlDataReader dr = cm.ExecuteReader())
                                            {
                                                if (dr.Read())
                                                {
                                                    strDupInfo = DALH.GetValue<string>(dr, "DupInfo");
                                                }
                                            }
                                        }

                                        // For an entry that should produce a booking proposal but
                                        // has no XPS, the XPS data of the latest log entry with
                                        // XPS for the same prescription id is copied over. This
                                        // runs before the skip checks, so the lookup also happens
                                        // for entries that are then skipped as duplicates.
                                        if (rez.StatusFuerBuchungsvorschlag && (!rez.XPSVorhanden))
                                        {
                                            // The transaction argument is null because the remote
                                            // connection has none.
                                            DeRezSGLog rez2 = DeRezSGLog.GetLastWithXPS(cn2, null, rez.eRezId);
                                            if ((rez2 != null) && rez2.XPSVorhanden)
                                            {
                                                Logging.WriteMessage("eRezSGLogImport", " Adding XPS from " + rez2.eRezSGLogId.ToString() + " to " + rez.eRezSGLogId.ToString() + " (" + rez.eRezId + ") ... " + rez.GetForLog());
                                                rez.XPSData = rez2.XPSData;
                                            }
                                        }

                                        // Skip checks run in a fixed order: duplicate, status not
                                        // relevant for a booking proposal, no XPS, IB flag,
                                        // partial flag. Only the first reason that matches is
                                        // logged, and it adds one to nSkippedCount.
                                        if (!string.IsNullOrEmpty(strDupInfo))
                                        {
                                            Logging.WriteMessage("eRezSGLogImport", "Skip Dup " + strDupInfo + " ... " + rez.GetForLog());
                                            nSkippedCount++;
                                        }
                                        else if (!rez.StatusFuerBuchungsvorschlag)
                                        {
                                            Logging.WriteMessage("eRezSGLogImport", "Skip eRezSGLog != Abgabe/Ändern ... " + rez.GetForLog());
                                            nSkippedCount++;
                                        }
                                        else if (!rez.XPSVorhanden)
                                        {
                                            Logging.WriteMessage("eRezSGLogImport", "Skip eRezSGLog ohne XPS ... " + rez.GetForLog());
                                            nSkippedCount++;
                                        }
                                        else if (rez.IBFlag == true)
                                        {
                                            Logging.WriteMessage("eRezSGLogImport", "Skip eRezSGLog mit IB-Flag ... " + rez.GetForLog());
                                            nSkippedCount++;
                                        }
                                        else if (rez.TeilFlag == true)
                                        {
                                            Logging.WriteMessage("eRezSGLogImport", "Skip eRezSGLog mit Teil-Flag ... " + rez.GetForLog());
                                            nSkippedCount++;
                                        }
                                        else
                                        {
                                            int nImgAlreadyExistsCountForThisDocID = 0;
                                            // Checks whether the prescription is already queued.
                                            // Such entries are logged but not counted as skipped,
                                            // and the watermark still moves past them. A null
                                            // eRezId is sent as DBNull and matches no row.
                                            using (SqlCommand cm = new SqlCommand("SELECT COUNT(*) FROM TemporaryScan WHERE RezeptNr = @RezeptNr"))
                                            {
                                                cm.Transaction = tn;
                                                cm.Connection = cn;
                                                cm.Parameters.Add("@RezeptNr", SqlDbType.NVarChar, 50).Value = rez.eRezId ?? (object)DBNull.Value;
                                                nImgAlreadyExistsCountForThisDocID = (int)cm.ExecuteScalar();
                                            }

                                            if (nImgAlreadyExistsCountForThisDocID > 0)
                                            {
                                                Logging.WriteMessage("eRezSGLogImport", "Skip eRezSGLog " + rez.eRezSGLogId.ToString() + ", already in Queue");
                                            }
                                            else
                                            {
                                                Logging.WriteMessage("eRezSGLogImport", "Import eRezSGLog " + rez.eRezSGLogId.ToString());

                                                using (SqlCommand cm = new SqlCommand("exec spInsTemporaryScan @SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation, @MetadataText"))
                                                {
                                                    cm.Transaction = tn;
                                                    cm.Connection = cn;

                                                    // The sort key is 100000 plus the remote log id, so
                                                    // eRezSGLogId 7 gives 100007.
                                                    cm.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = 100000 + rez.eRezSGLogId;
                                                    cm.Parameters.Add("@QueueId", SqlDbType.Int).Value = 1;
                                                    cm.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = DBNull.Value;
                                                    // The type is XPS here, where delivery notes use
                                                    // ePDF. Queue 1 is the one the cleanup DELETE above
                                                    // works on.
                                                    cm.Parameters.Add("@Typ", SqlDbType.NVarChar, 10).Value = "XPS";
                                                    cm.Parameters.Add("@ImageBytes", SqlDbType.VarBinary).Value = rez.XPSData;
                                                    cm.Parameters.Add("@ImageBytesLowRes", SqlDbType.VarBinary).Value = DBNull.Value;
                                                    cm.Parameters.Add("@ImageBytesHighRes", SqlDbType.VarBinary).Value = DBNull.Value;
                                                    cm.Parameters.Add("@SVNr", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                                    cm.Parameters.Add("@RezeptNr", SqlDbType.NVarChar, 50).Value = rez.eRezId ?? (object)DBNull.Value;
                                                    cm.Parameters.Add("@SGVignetteNr", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                                    cm.Parameters.Add("@NAR", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                                    cm.Parameters.Add("@HERNAR", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                                                    cm.Parameters.Add("@Rotation", SqlDbType.Int).Value = 0;
                                                    // The metadata has three lines: the log date as
                                                    // dd.MM.yy, the prescription id, and "Privat" when
                                                    // eRezTyp is 'P', otherwise an empty third line. The
                                                    // cleanup DELETE later looks for the prescription id
                                                    // in this text.
                                                    cm.Parameters.Add("@MetadataText", SqlDbType.NVarChar, 100).Value = rez.At.ToString("dd.MM.yy") + "\r\n" + rez.eRezId + "\r\n" + ((rez.eRezTyp == 'P') ? "Privat" : "");

                                                    object oNewID = cm.ExecuteScalar();
                                                    nProcessedCount++;
                                                    if ((oNewID != null) && (oNewID != DBNull.Value))
                                                    {
                                                        Logging.WriteMessage("eRezSGLogImport", "Imported eRezSGLog " + rez.eRezSGLogId.ToString() + " -> " + oNewID.ToString());
                                                    }
                                                }
                                            }
                                        }
                                        // Moves the watermark past this entry whatever branch was
                                        // taken, so skipped entries are not read again. The write
                                        // belongs to tn and persists only through the commit
                                        // below.
                                        DB.UpdateLastProcessedSGERezeptNr(cn, tn, rez.eRezSGLogId);
                                    }

                                    // One commit for the lock, the cleanup DELETE, the inserts and
                                    // the watermark. With no entries read, it still commits the
                                    // DELETE.
                                    tn.Commit();
                                }
                                return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = nProcessedCount.ToString() + " SG e-Rezepte erfolgreich importiert, " + nSkippedCount.ToString() + " skipped" };
                            // Every WawiTyp other than 10 and 30 ends here without opening the
                            // remote database. The transaction is disposed uncommitted after doing
                            // only reads.
                            default:
                                return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "SG e-Rezept Import nicht aktiv" };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception through TryWriteError, then returns null. Disposing the
                // transaction rolls back this run's inserts and watermark updates, so the same
                // entries are read again next time.
                Logging.TryWriteError(ex);

                return null;
            }
        }
        // ^^ Check if new Rez e-Prescriptions are available ^^ //

        // ++ Check if new Datendienst is availables as HTTPS ++ //
        public static ServiceMain.ServiceActionResult DoCheckNewDatendienstVersionHTTPs()
        {
            // Polls the data-service ZIP URL and stores a newer file. A HEAD request with a 20 s
            // timeout supplies Content-Length and Last-Modified. Three checks decide that nothing
            // is new; otherwise the file is downloaded, its first .xml entry is found, and
            // VerarbeiteDatendienstUpdateZIP verifies and stores it. The request object is created
            // before the try block, so an exception from WebRequest.Create reaches the caller
            // instead of a result.
            WebRequest webRequest = WebRequest.Create(Fixwerte.GetDownloadURLXML());
            webRequest.Timeout = 20000;
            webRequest.Method = "HEAD";
            string strLastModified = null;
            string strContentLength = null;
            try
            {
                if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0) // Client darf nur XML-Updates machen, falls Server nicht auf diesem PC ist
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client darf keinen Datendienst herunterladen" };

                // Removes stored update entries marked for deletion before anything new is added.
                // CleanupOldUpdateVersion swallows its own errors, so a failed cleanup does not
                // stop the download.
                CleanupOldUpdateVersion(); // cleanup first!


                using (WebResponse response = webRequest.GetResponse())
                {
                    strContentLength = response.Headers.Get("Content-Length");
                    strLastModified = response.Headers.Get("Last-Modified");
                    response.Close();
                }

                DateTime dtLastChanged;
                long lContentLength;

                // Both header values must parse, otherwise the task completes with an error status
                // and downloads nothing. The parsed time is compared with stored times for exact
                // equality below.
                if (!DateTime.TryParse(strLastModified, out dtLastChanged) ||
                    !long.TryParse(strContentLength, out lContentLength))
                {
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Fehler beim Parsen des HTTP-Timestamps" };
                }

                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    // The first check (DU1) matches when an update is stored, no download was
                    // recorded, and the sizes are equal. The second (DI) matches when the recorded
                    // download has the same Last-Modified time and size. The third (DU2) matches
                    // when the stored update has both the same size and time. Example: stored size
                    // 1000 with no download record and a server size of 1000 stops at DU1 even if
                    // the date differs; a server size of 1200 fails all three and the file is
                    // downloaded.
                    DUpdateInfo uiCurrentUpd = DUpdateInfo.GetLastUpdateInfoFromStore('S', cn, null);
                    // The last download record of type 'S' is read through DB without the open
                    // connection.
                    var ddi = DB.GetLastDownloadInfo('S');

                    if ((uiCurrentUpd != null) && (ddi == null) && (uiCurrentUpd.FileSize == lContentLength))
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein neuerer Datendienst verfügbar {DU1, " + strContentLength + ", " + strLastModified + "}"
                        };
                    }

                    if ((ddi != null) && (ddi.LastModifiedDate == dtLastChanged) && (ddi.FileSize == lContentLength))
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein neuerer Datendienst verfügbar {DI, " + strContentLength + ", " + strLastModified + "}"
                        };
                    }

                    if ((uiCurrentUpd != null) && (uiCurrentUpd.FileSize == lContentLength) && (uiCurrentUpd.LastModifiedDate == dtLastChanged))
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein neuerer Datendienst verfügbar {DU2, " + strContentLength + ", " + strLastModified + "}"
                        };
                    }

                    byte[] baNewFile = null;
                    using (WebClient wc = new WebClient())
                    {
                        // Fetches the whole file with a GET. The size and date recorded later come
                        // from the HEAD request, not from the bytes received.
                        baNewFile = wc.DownloadData(Fixwerte.GetDownloadURLXML());
                    }

                    ZipInManager z = new ZipInManager(baNewFile);
                    // Takes the first entry in the ZIP root whose name ends with .xml. EndsWith is
                    // case-sensitive here, so an entry ending in .XML is not found.
                    var zi = z.GetFilesFromFolder("").FirstOrDefault((ZipFileInfo n) => n.FileName.EndsWith(".xml"));
                    if (zi == null)
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein XML-File in ZIP-File gefunden"
                        };
                    }

                    var dlbytes = zi.Content;

                    // The file is recorded as Downloaded before processing and as Processed
                    // afterwards, whatever VerarbeiteDatendienstUpdateZIP returned. Both records
                    // carry the HEAD values, so after either one the DI check treats this server
                    // file as known.
                    DB.SetLastDownloadInfo(new DB.DDownloadInfo()
                    {
                        CheckedTime = DateTime.Now,
                        FileSize = lContentLength,
                        LastModifiedDate = dtLastChanged,
                        ResultText = "Downloaded",
                        Typ = 'S'
                    });

                    ServiceMain.ServiceActionResult sar = VerarbeiteDatendienstUpdateZIP(dtLastChanged, lContentLength, baNewFile, zi);

                    DB.SetLastDownloadInfo(new DB.DDownloadInfo()
                    {
                        CheckedTime = DateTime.Now,
                        FileSize = lContentLength,
                        LastModifiedDate = dtLastChanged,
                        ResultText = "Processed",
                        Typ = 'S'
                    });

                    return sar;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message goes to the event log. The result is marked
                // completed, with the exception type in the status.
                QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.WARNING_DOWNLOAD_DATENDIENST, "Fehler beim Herunterladen einer neuen Datendienstversion aus dem Internet." + "\r\n" + ex.Message.ToString());
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "Exception (" + ex.GetType().ToString() + ") beim Herunterladen"
                };
            }
        }

        /// <summary>
        /// Checks the hash embedded in the XML and stores the original ZIP bytes. The root element
        /// carries Hash and Datum attributes. Hash is removed, then the hash is recomputed over the
        /// remaining XML text with Datum as the second argument. On a match, the ZIP goes into the
        /// file store under a fresh GUID key and an update record of type 'S' is added; both are
        /// committed only when that insert reports success. A root without Hash or Datum makes the
        /// attribute lookup return null and throws to the caller.
        /// </summary>
        public static ServiceMain.ServiceActionResult VerarbeiteDatendienstUpdateZIP(DateTime dtLastChanged, long lContentLength, byte[] baNewFile, ZipFileInfo zi)
        {
            string strCryptedContent = null;

            // StreamReader reads the bytes as UTF-8 unless a byte-order mark names another
            // encoding.
            using (MemoryStream stmZI = new MemoryStream(zi.Content))
            {
                using (StreamReader reader = new StreamReader(stmZI))
                {
                    strCryptedContent = reader.ReadToEnd();
                }
            }

            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(strCryptedContent);

            XmlElement elm=doc.DocumentElement;
            string strStoredHash = elm.Attributes["Hash"].Value;
            elm.RemoveAttribute("Hash"); // Attribut wieder entfernen - muss bei Hashberechnung unberücksichtigt bleiben

            string strDate = elm.Attributes["Datum"].Value;
            string strGenHash = DALH.GenerateHash(DALH.GetXmlText(doc), strDate);

            // On a mismatch both hashes go into the status, and MarkAsCompleted is false.
            if (strGenHash != strStoredHash)
            {
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = false,
                    Status = "Fehler beim Einspielen des ZIP-Files ... ungültiger Hash {" + strGenHash + ", " + strStoredHash + "}"
                };
            }

            // Uses two connections, each with its own transaction. The file goes into the store
            // over connection (3, true); the update record goes over connection (1). The record is
            // committed first, then the file. If InsLastUpdate returns false, neither is committed
            // and both roll back on dispose.
            using (SqlConnection cnMstrWr = new SqlConnection(Fixwerte.GetConnString(3, true)))
            {
                cnMstrWr.Open();

                using (SqlTransaction tnMstrWr = cnMstrWr.BeginTransaction())
                {
                    Guid guid = Guid.NewGuid();
                    // The GUID makes the store key unique per import. The readable name is
                    // SMNW_xml_ plus the Datum value, limited through TopChars with 50.
                    string strStoreKey = @"SMNW_xml_" + guid.ToString("D");

                    FileStoreDAL.AddFile(DALH.TopChars(@"SMNW_xml_" + strDate, 50), "", strStoreKey, baNewFile, cnMstrWr, tnMstrWr);


                    using (SqlConnection cnMstrRd = new SqlConnection(Fixwerte.GetConnString(1)))
                    {
                        cnMstrRd.Open();

                        using (SqlTransaction tnMstrRd = cnMstrRd.BeginTransaction())
                        {
                            // Type 'S' is the type the data-service checks and
                            // DoCheckForDatendienst_InLocalDB read back.
                            if (DUpdateInfo.InsLastUpdate(strStoreKey, lContentLength, dtLastChanged, 'S', strDate, cnMstrRd, tnMstrRd))
                            {
                                tnMstrRd.Commit();
                                tnMstrWr.Commit();

                                return new ServiceMain.ServiceActionResult()
                                {
                                    BeSilent = false,
                                    ActionResult = true,
                                    MarkAsCompleted = true,
                                    Status = "ZIP-File erfolgreich eingespielt {" + strDate + ", " + strGenHash + "}"
                                };
                            }
                        }
                    }
                }
            }
            // Reached when InsLastUpdate returns false. Both transactions have been disposed
            // uncommitted by this point.
            return new ServiceMain.ServiceActionResult()
            {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = false,
                Status = "Fehler beim Einspielen des ZIP-Files"
            };
        }
        // ^^ Check if new Datendienst is available ^^ //

        // ++ Check if new version is availables as HTTPS ++ //
        public static ServiceMain.ServiceActionResult DoCheckNewVersionHTTPs(bool bForce)
        {
            // Polls the program update URL and stores a newer setup ZIP. The steps run in this
            // order: setting switch, host check, no running setup, cleanup, HEAD request, the
            // three "nothing new" checks, download, Downloaded record, signature check,
            // VerarbeiteProgZip, Processed record. bForce relaxes only the DI check. Exceptions go
            // to the event log as a warning and return a completed failure.
            try
            {
                // Fixwerte.DisableGetUpdate turns off only this download. Installing is governed
                // by Fixwerte.DisableDoUpdate in DoCheckForUpdate_InLocalDB.
                if (Fixwerte.DisableGetUpdate)
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Update deaktiviert" };

                if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0) // Client darf nur XML-Updates machen, falls Server nicht auf diesem PC ist
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client darf keine Updates herunterladen" };

                // While a process named Fixwerte.SETUP runs, the task returns with MarkAsCompleted
                // false.
                if (CheckRunningProcsSetup()) return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Setup läuft noch" };

                CleanupOldUpdateVersion(); // cleanup first!

                WebRequest webRequest = WebRequest.Create(Fixwerte.GetDownloadURL());
                webRequest.Timeout = 20000;
                webRequest.Method = "HEAD";
                string strLastModified = null;
                string strContentLength = null;

                using (WebResponse response = webRequest.GetResponse())
                {
                    strContentLength = response.Headers.Get("Content-Length");
                    strLastModified = response.Headers.Get("Last-Modified");
                    response.Close();
                }

                DateTime dtLastChanged;
                long lContentLength;

                if (DateTime.TryParse(strLastModified, out dtLastChanged) &&
                    long.TryParse(strContentLength, out lContentLength))
                {
                    using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                    {
                        cn.Open();

                        DUpdateInfo uiCurrentUpd = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn, null);
                        var ddi = DB.GetLastDownloadInfo('X');

                        // DU1 is checked first. With no download record, a size match alone ends
                        // the check, even when bForce is set.
                        if ((uiCurrentUpd != null) && (ddi == null) && (uiCurrentUpd.FileSize == lContentLength))
                        {
                            return new ServiceMain.ServiceActionResult()
                            {
                                BeSilent = false,
                                ActionResult = false,
                                MarkAsCompleted = true,
                                Status = "Keine neuere Version verfügbar {DU1, " + strContentLength + ", " + strLastModified + "}"
                            };
                        }

                        if ((ddi != null) && (ddi.LastModifiedDate == dtLastChanged) && (ddi.FileSize == lContentLength))
                        {
                            // With bForce, a recorded download that matches the server file is
                            // fetched again only if its result is still Downloaded, which means no
                            // Processed record followed it. Without bForce, or once the result is
                            // Processed, the DI match ends the check. The inner ddi != null test
                            // repeats the outer one.
                            if ((!bForce) || ((ddi != null) && (ddi.ResultText != "Downloaded")))
                            {
                                return new ServiceMain.ServiceActionResult()
                                {
                                    BeSilent = false,
                                    ActionResult = false,
                                    MarkAsCompleted = true,
                                    Status = "Keine neuere Version verfügbar {DI, " + strContentLength + ", " + strLastModified + "}"
                                };
                            }
                        }

                        // DU2 applies even with bForce, so a forced run never fetches a file that
                        // matches the newest stored package in both size and date.
                        if ((uiCurrentUpd != null) && (uiCurrentUpd.FileSize == lContentLength) && (uiCurrentUpd.LastModifiedDate == dtLastChanged))
                        {
                            return new ServiceMain.ServiceActionResult()
                            {
                                BeSilent = false,
                                ActionResult = false,
                                MarkAsCompleted = true,
                                Status = "Keine neuere Version verfügbar {DU2, " + strContentLength + ", " + strLastModified + "}"
                            };
                        }

                        byte[] baNewFile = null;
                        using (WebClient wc = new WebClient())
                        {
                            baNewFile = wc.DownloadData(Fixwerte.GetDownloadURL());
                        }

                        // Recorded before the signature check, so a file that fails the check is
                        // still listed as Downloaded. On later runs the DI check then skips it
                        // unless bForce is set.
                        DB.SetLastDownloadInfo(new DB.DDownloadInfo()
                        {
                            CheckedTime = DateTime.Now,
                            FileSize = lContentLength,
                            LastModifiedDate = dtLastChanged,
                            ResultText = "Downloaded",
                            Typ = 'X'
                        });

                        using (System.IO.MemoryStream stmIn = new System.IO.MemoryStream(baNewFile))
                        {   // ++ Check signature ++ //
                            try
                            {
                                // CheckZipFileSignature must return exactly "OK". Any other text
                                // goes into the status, and an exception from the check is logged
                                // with a generic status.
                                string strCheckResult = ImportUpdate.CheckZipFileSignature(stmIn);
                                if (strCheckResult != "OK")
                                    return new ServiceMain.ServiceActionResult()
                                    {
                                        BeSilent = false,
                                        ActionResult = false,
                                        MarkAsCompleted = true,
                                        Status = "Fehler bei der Hashprüfung der Datei {" + strCheckResult + "}"
                                    };
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteError("Fehler bei der Signaturprüfung der heruntergeladenen Datei!" + Environment.NewLine + ex.ToString());
                                return new ServiceMain.ServiceActionResult()
                                {
                                    BeSilent = false,
                                    ActionResult = false,
                                    MarkAsCompleted = true,
                                    Status = "Fehler #2 bei der Hashprüfung der Datei"
                                };
                            }
                        }   // ^^ Check signature ^^ //

                        // The Processed record follows whatever VerarbeiteProgZip returned,
                        // including a wrong build type or an older version.
                        ServiceMain.ServiceActionResult sar = VerarbeiteProgZip(dtLastChanged, lContentLength, baNewFile);
                        
                        DB.SetLastDownloadInfo(new DB.DDownloadInfo()
                        {
                            CheckedTime = DateTime.Now,
                            FileSize = lContentLength,
                            LastModifiedDate = dtLastChanged,
                            ResultText = "Processed",
                            Typ = 'X'
                        });

                        return sar;
                    }
                }
                else
                {
                    return new ServiceMain.ServiceActionResult()
                    {
                        BeSilent = false,
                        ActionResult = false,
                        MarkAsCompleted = true,
                        Status = "Datum konnte nicht geparsed werden"
                    };
                }
            }
            catch (Exception ex)
            {
                QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.WARNING_DOWNLOAD_UPDATE, "Fehler beim Herunterladen einer neuen Programmversion aus dem Internet." + "\r\n" + ex.Message.ToString());
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "Exception (" + ex.GetType().ToString() + ") beim Herunterladen"
                };
            }
        }

        /// <summary>
        /// Reads Info.txt from the ZIP: the first CRLF-separated line is the version and the second
        /// is the build type. After the build-type check, the version is compared with the newest
        /// stored 'X' update. A strictly older package is skipped with a success result; an equal
        /// or newer one is stored under a GUID key with an update record, both committed together
        /// as in the data-service path. Example: text consisting of a version line, CRLF, BRIDALIN,
        /// CRLF splits into three entries, and only the first two are used.
        /// </summary>
        public static ServiceMain.ServiceActionResult VerarbeiteProgZip(DateTime dtLastChanged, long lContentLength, byte[] baNewFile)
        {
            ZipInManager z = new ZipInManager(baNewFile, "Info.txt");
            // Only an entry named exactly Info.txt in the ZIP root counts.
            var zi = z.GetFilesFromFolder("").FirstOrDefault((ZipFileInfo n) => n.FileName == "Info.txt");
            if (zi == null)
            {
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "ZIP-File enthielt keine Info-Datei"
                };
            }

            string strFileInfoVerFromZIP = "";
            string strBuidType = "";
            using (MemoryStream stm = new MemoryStream(zi.Content))
            {
                using (StreamReader reader = new StreamReader(stm))
                {
                    // Splits only on CRLF. A file with bare LF line breaks yields one entry and is
                    // rejected as an unknown layout.
                    string[] saInfoLines = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    if (saInfoLines.Length >= 2)
                    {
                        strFileInfoVerFromZIP = saInfoLines[0];
                        strBuidType = saInfoLines[1];
                    }
                    else
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Unbekannter Info-Dateiaufbau"
                        };
                    }
                }
            }

            // Only packages of build type BRIDALIN are accepted. Any other value is left unmarked
            // so the task is repeated.
            if (strBuidType != "BRIDALIN")
            {
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = false,
                    Status = "Falscher Buildtyp"
                };
            }

            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
            {
                cn.Open();

                DUpdateInfo uiCurrentUpd = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn, null);

                if (uiCurrentUpd != null)
                {
                    // new Version throws on text that is not a dotted number, and the exception
                    // reaches the caller's catch. The comparison is numeric per component, so 1.10
                    // counts as newer than 1.9. Only a strictly older package is skipped.
                    Version verFromZip = new Version(strFileInfoVerFromZIP);
                    Version verCurrent = new Version(uiCurrentUpd.FileInfoVersion);
                    if (verFromZip < verCurrent)
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = true,
                            MarkAsCompleted = true,
                            Status = "Update-ZIP übersprungen, da älter als die Version der DB {" + strFileInfoVerFromZIP + ", " + strBuidType + ", DB: " + verCurrent?.ToString() + "}"
                        };
                    }
                }
            }

            using (SqlConnection cnMstrWr = new SqlConnection(Fixwerte.GetConnString(3, true)))
            {
                cnMstrWr.Open();

                using (SqlTransaction tnMstrWr = cnMstrWr.BeginTransaction())
                {
                    Guid guid = Guid.NewGuid();
                    // The readable name is SMNW_zip_ plus the version text. The GUID key links the
                    // file to the record.
                    string strStoreKey = @"SMNW_zip_" + guid.ToString("D");
                    FileStoreDAL.AddFile(@"SMNW_zip_" + strFileInfoVerFromZIP, "", strStoreKey, baNewFile, cnMstrWr, tnMstrWr);

                    using (SqlConnection cnMstrRd = new SqlConnection(Fixwerte.GetConnString(1)))
                    {
                        cnMstrRd.Open();

                        using (SqlTransaction tnMstrRd = cnMstrRd.BeginTransaction())
                        {
                            // Type 'X' is what UpdateAvailable and the download checks read back.
                            // Commit order is the same as in the data-service path: record first,
                            // then file.
                            if (DUpdateInfo.InsLastUpdate(strStoreKey, lContentLength, dtLastChanged, 'X', strFileInfoVerFromZIP, cnMstrRd, tnMstrRd))
                            {
                                tnMstrRd.Commit();
                                tnMstrWr.Commit();

                                return new ServiceMain.ServiceActionResult()
                                {
                                    BeSilent = false,
                                    ActionResult = true,
                                    MarkAsCompleted = true,
                                    Status = "Update-ZIP erfolgreich in den Datenspeicher eingespielt {" + strFileInfoVerFromZIP + ", " + strBuidType + "}"
                                };
                            }
                        }
                    }
                }
            }

            return new ServiceMain.ServiceActionResult()
            {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = false,
                Status = "Fehler beim Speichern des Update-ZIPs in den Datenspeicher."
            };
        }

        
        // ^^ Check if new version is available ^^ //

        public static void CleanupOldUpdateVersion()
        {
            // Deletes the update records selected by DUpdateInfo.GetUpdateInfoFromStoreToDelete
            // together with their stored files. Record deletes run in the connection (1)
            // transaction and file deletes in the store transaction; both are committed after the
            // loop, records first. An exception before the commits rolls both back. Every
            // exception is swallowed, so callers cannot tell whether anything was removed.
            try
            {
                using (SqlConnection cnDtRd = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cnDtRd.Open();
                    using (SqlTransaction tnDtRd = cnDtRd.BeginTransaction())
                    {
                        var lst = DUpdateInfo.GetUpdateInfoFromStoreToDelete(cnDtRd, tnDtRd);

                        using (SqlConnection cnMstrWr = new SqlConnection(Fixwerte.GetConnString(3, true)))
                        {
                            cnMstrWr.Open();

                            using (SqlTransaction tnMstrWr = cnMstrWr.BeginTransaction())
                            {
                                foreach (DUpdateInfo ui in lst)
                                {
                                    DUpdateInfo.DelUpdateInfo(ui.UpdateInfoId, cnDtRd, tnDtRd);
                                    FileStoreDAL.DeleteFile(ui.FileId, cnMstrWr, tnMstrWr);
                                }
                                tnDtRd.Commit();
                                tnMstrWr.Commit();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when at least one process named Fixwerte.SETUP exists. The Process objects
        /// are only counted and are disposed at once; the array length stays readable after that.
        /// </summary>
        private static bool CheckRunningProcsSetup()
        {
            var procs = System.Diagnostics.Process.GetProcessesByName(Fixwerte.SETUP);
            if (procs.Length > 0)
            {
                DisposeProcArray(procs);
                return (procs.Length > 0);
            }
            return false; // nichts gefunden
        }
        // ++ Update v2 ++ //
        private static volatile bool _bUpdateStarted = false;

        /// <summary>
        /// Installs the newest stored program package when it is newer than the installed main
        /// program. The volatile _bUpdateStarted flag rejects overlapping calls silently. Program
        /// activity and database users are checked before the package is loaded and again after;
        /// with bForce, running programs are killed instead and user activity is not asked. The MSI
        /// and CAB are written to the upd folder and msiexec is started without waiting. Exceptions
        /// clear the flag, go to the event log and return null.
        /// </summary>
        public static ServiceMain.ServiceActionResult DoCheckForUpdate_InLocalDB(bool bForce = false)
        {
            try
            {
                // The early returns below for a disabled update, activity, no newer package or a
                // missing file clear the flag again, so a later call can try again.
                if (_bUpdateStarted) return new ServiceMain.ServiceActionResult() { BeSilent = true, ActionResult = false, MarkAsCompleted = true, Status = "Update bereits gestartet" };
                _bUpdateStarted = true;

                if (Fixwerte.DisableDoUpdate)
                {
                    _bUpdateStarted = false;
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Update ist deaktiviert" };
                }


                // With bForce and a running program, all matching programs are killed. Without
                // bForce, a running program stops the update. With bForce and nothing running,
                // neither branch acts.
                if (bForce && CheckRunningProcs())
                {
                    KillRunningProcs();
                }
                else if (CheckRunningProcs())
                {
                    _bUpdateStarted = false;
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein Update wegen Programmaktivität" };
                }


                // IsUserInDBActive is asked only without bForce.
                if ((!bForce) && DB.IsUserInDBActive(false))
                {
                    _bUpdateStarted = false;
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein Update wegen DB-Aktivität" };
                }

                // Update zu finden?
                byte[] baFileSetupZIP = null;
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    DUpdateInfo di;
                    // UpdateAvailable returns false both when no package is stored and when the
                    // installed program is not older. di, null or not, picks which status text is
                    // shown.
                    if (!UpdateAvailable(cn, out di))
                    {
                        _bUpdateStarted = false;
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = di == null ? "Kein Update verfügbar" : "Kein neueres Update verfügbar" };
                    }

                    // Loads the package bytes from the file store. Null means the stored file is
                    // gone, and the task returns with MarkAsCompleted false.
                    baFileSetupZIP = FileStoreDAL.GetFile(di.FileId);
                    if (baFileSetupZIP == null)
                    {
                        _bUpdateStarted = false;
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Update-Datei nicht gefunden" };
                    }
                }

                // Repeats the activity checks with the package in memory, so a program started in
                // the meantime still blocks the install. Inside the !bForce branch below, bForce
                // == false always passes true to IsUserInDBActive.
                if (bForce && CheckRunningProcs())
                {
                    KillRunningProcs();
                }
                else if (CheckRunningProcs())
                {
                    _bUpdateStarted = false;
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein Update wegen Programmaktivität {2}" };
                }

                if (!bForce)
                {
                    if (DB.IsUserInDBActive(bForce == false))
                    {
                        _bUpdateStarted = false;
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein Update wegen DB-Aktivität {2}" };
                    }
                }

                // Sets the flag again before the install; it was set at the start and no path
                // reaching this line cleared it.
                _bUpdateStarted = true;

                ZipInManager z = new ZipInManager(baFileSetupZIP);
                var pp = z.GetFilesFromFolder("");
                // The MSI and the CAB must both be in the ZIP root under the exact names from
                // Fixwerte.
                var fi = pp.FirstOrDefault((n) => n.FileName == Fixwerte.SETUP_MSI);
                var fiCab = pp.FirstOrDefault((n) => n.FileName == Fixwerte.SETUP_CAB);

                if ((fi == null) || (fiCab == null))
                {
                    // A damaged package returns ActionResult true with the two "missing" flags in
                    // the status, so a ZIP without only the CAB gives {False, True}.
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = "Update beschädigt {" + (fi == null).ToString() + ", " + (fiCab == null).ToString() + "}" };
                }

                string strTmpFolder = Program.BaseDir + @"\upd\";

                if (!Directory.Exists(strTmpFolder))
                    Directory.CreateDirectory(strTmpFolder);

                // FileMode.Create overwrites files left by an earlier run. The CAB is written
                // before the MSI.
                using (FileStream fs = new FileStream(strTmpFolder + Fixwerte.SETUP_CAB, FileMode.Create))
                {
                    fs.Write(fiCab.Content, 0, fiCab.Content.Length);
                    fs.Flush();
                }

                using (FileStream fs = new FileStream(strTmpFolder + Fixwerte.SETUP_MSI, FileMode.Create))
                {
                    fs.Write(fi.Content, 0, fi.Content.Length);
                    fs.Flush();
                }

                Process proc = new Process();
                // Runs msiexec from the Windows system32 folder: /i installs, /qn shows no user
                // interface, /norestart prevents a reboot. The MSI path is quoted so spaces in
                // BaseDir work.
                proc.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\system32\msiexec.exe";
                proc.StartInfo.Arguments = @"/i """ + strTmpFolder + Fixwerte.SETUP_MSI + @""" /qn /norestart";
                proc.Start();
                // The process id is kept in Fixwerte.MSIExecPId, and the method returns without
                // waiting for the install.
                Fixwerte.MSIExecPId = proc.Id;

                return new ServiceMain.ServiceActionResult() { BeSilent = true, ActionResult = true, MarkAsCompleted = true, Status = "Update gestartet, Dienst wartet" };
            }
            catch (Exception ex)
            {
                _bUpdateStarted = false;
                // The full exception text goes to the event log with id 1820, after the flag is
                // cleared.
                QUAVABEXEventlog.WriteError(1820, "Es ist ein Fehler beim Starten vom Update aufgetreten:" + "\r\n" + ex.ToString());
                return null;
            }
        }
        
        /// <summary>
        /// Returns true only when a package of type 'X' is stored, the registry holds an
        /// installation folder, the main program exists there, and its file version is lower than
        /// the stored version text. di is set from the store before any check, so callers get it
        /// even on a false result. A missing registry value or a missing file gives false.
        /// </summary>
        public static bool UpdateAvailable(SqlConnection cn, out DUpdateInfo di)
        {
            di = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn, null);
            if (di == null) return false;

            // Registry.GetValue returns the default "[null]" when the value is missing and null
            // when the key is missing; the ?? maps both cases to the same sentinel.
            string strVersion = (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis", "InstallationFolder", "[null]") ?? "[null]").ToString();
            if (strVersion != "[null]")
            {
                string strMainExe = Path.Combine(strVersion, Consts.MAIN_EXE);
                if (File.Exists(strMainExe))
                {
                    Version verInstalled = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(strMainExe).FileVersion);
                    Version verDl = new Version(di.FileInfoVersion);
                    // Versions are compared per component. An installed version equal to or newer
                    // than the stored one returns false.
                    if (verInstalled < verDl)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks five process names in turn (MAIN, MAIN_32, SCAN, AIT2HILFE, CONNECT) and returns
        /// true at the first name with any process; the names after it are not queried. The Process
        /// objects of a matching name are disposed right after counting.
        /// </summary>
        private static bool CheckRunningProcs()
        {
            var procs = System.Diagnostics.Process.GetProcessesByName(Fixwerte.MAIN);
            if (procs.Length > 0)
            {
                DisposeProcArray(procs);
                return (procs.Length > 0);
            }

            var procs32 = System.Diagnostics.Process.GetProcessesByName(Fixwerte.MAIN_32);
            if (procs32.Length > 0)
            {
                DisposeProcArray(procs32);
                return (procs32.Length > 0);
            }

            var procsScan = System.Diagnostics.Process.GetProcessesByName(Fixwerte.SCAN);
            if (procsScan.Length > 0)
            {
                DisposeProcArray(procsScan);
                return (procsScan.Length > 0);
            }

            var procsScanHelper = System.Diagnostics.Process.GetProcessesByName(Fixwerte.AIT2HILFE);
            if (procsScanHelper.Length > 0)
            {
                DisposeProcArray(procsScanHelper);
                return (procsScanHelper.Length > 0);
            }

            var procsConnect = System.Diagnostics.Process.GetProcessesByName(Fixwerte.CONNECT);
            if (procsConnect.Length > 0)
            {
                DisposeProcArray(procsConnect);
                return (procsConnect.Length > 0);
            }

            return false; // nichts gefunden
        }

        /// <summary>
        /// Kills every process with any of the same five names, one name after another. Kill starts
        /// termination and does not wait for the process to end. The return value is always false.
        /// </summary>
        private static bool KillRunningProcs()
        {
            var procs = System.Diagnostics.Process.GetProcessesByName(Fixwerte.MAIN);
            if (procs.Length > 0)
            {
                KillAndDisposeProcArray(procs);
            }

            var procs32 = System.Diagnostics.Process.GetProcessesByName(Fixwerte.MAIN_32);
            if (procs32.Length > 0)
            {
                KillAndDisposeProcArray(procs32);
            }

            var procsScan = System.Diagnostics.Process.GetProcessesByName(Fixwerte.SCAN);
            if (procsScan.Length > 0)
            {
                KillAndDisposeProcArray(procsScan);
            }
            var procsScanHelp = System.Diagnostics.Process.GetProcessesByName(Fixwerte.AIT2HILFE);
            if (procsScanHelp.Length > 0)
            {
                KillAndDisposeProcArray(procsScanHelp);
            }

            var procsConnect = System.Diagnostics.Process.GetProcessesByName(Fixwerte.CONNECT);
            if (procsConnect.Length > 0)
            {
                KillAndDisposeProcArray(procsConnect);
            }

            return false;
        }

        /// <summary>
        /// Releases the handles of the given processes without ending them.
        /// </summary>
        private static void DisposeProcArray(System.Diagnostics.Process[] pExes)
        {
            for (int i = 0; i < pExes.Length; i++)
            {
                pExes[i].Dispose();
            }
        }

        /// <summary>
        /// Kills and then disposes each process in array order. An exception from Kill leaves the
        /// loop and propagates.
        /// </summary>
        private static void KillAndDisposeProcArray(System.Diagnostics.Process[] pExes)
        {
            for (int i = 0; i < pExes.Length; i++)
            {
                pExes[i].Kill();
                pExes[i].Dispose();
            }
        }
        // ^^ Update v2 ^^ //

        // ++ Datendienst v2 ++ //
        public static ServiceMain.ServiceActionResult DoCheckForDatendienst_InLocalDB()
        {
            // Hands the newest stored data-service ZIP to the main program. The stored version
            // text must parse as dd.MM.yyyy HH:mm:ss under de-DE, and nothing is done when it
            // equals DB.GetLastDatendienstInfo. Otherwise the ZIP is written to the upd folder,
            // and the main executable runs with /ddxml and the file path while this call blocks
            // until it exits. Exit codes 0, 6002 and 6003 count as success; any other code returns
            // with MarkAsCompleted false and the code in the status.
            try
            {
                byte[] baFileXML = null;
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    DUpdateInfo di = DUpdateInfo.GetLastUpdateInfoFromStore('S', cn, null);
                    if (di == null)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein Datendienst-Update in lokaler DB" };
                    }
                    DateTime dtAlreadyDLDatendienstVersion;
                    CultureInfo provider = new CultureInfo("de-DE");
                    // Text in any other layout returns a completed failure that names the stored
                    // text.
                    if (!DateTime.TryParseExact(di.FileInfoVersion, "dd.MM.yyyy HH:mm:ss", provider, DateTimeStyles.None, out dtAlreadyDLDatendienstVersion))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Update beschädigt {" + di.FileInfoVersion + "}" };
                    }

                    DateTime dtLastStdDatendienstVersionProcessed = DB.GetLastDatendienstInfo(); // Standarddatendienst
                    // The two dates are compared for exact equality. If they differ at all, older
                    // or newer, the import runs.
                    if (dtAlreadyDLDatendienstVersion == dtLastStdDatendienstVersionProcessed)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Aktuellster Datendienst bereits eingespielt" };
                    }

                    string strVersion = (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis", "InstallationFolder", "[null]") ?? "[null]").ToString();
                    string strMainExe = null;
                    if (strVersion != "[null]")
                    {
                        strMainExe = Path.Combine(strVersion, Consts.MAIN_EXE);
                    }

                    // File.Exists returns false for a null path, so a missing registry entry also
                    // ends here.
                    if (!File.Exists(strMainExe))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Hauptprogramm-EXE nicht gefunden" };
                    }

                    baFileXML = FileStoreDAL.GetFile(di.FileId);
                    if (baFileXML == null)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Update in lokaler DB nicht gefunden" };
                    }

                    ZipInManager z = new ZipInManager(baFileXML);
                    var pp = z.GetFilesFromFolder("");
                    // The XML entry is only checked for presence; the whole ZIP is written to
                    // disk, not the XML alone.
                    var fi = pp.FirstOrDefault((n) => n.FileName.EndsWith(".xml"));
                    if (fi == null)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein XML in ZIP-File gefunden" };
                    }

                    string strTmpFolder = Program.BaseDir + @"\upd\";

                    if (!Directory.Exists(strTmpFolder)) Directory.CreateDirectory(strTmpFolder);
                    File.WriteAllBytes(strTmpFolder + Fixwerte.DATENDIENST_ZIP, baFileXML);

                    Process proc = new Process();
                    proc.StartInfo.FileName = strMainExe;
                    proc.StartInfo.Arguments = @"/ddxml """ + strTmpFolder + Fixwerte.DATENDIENST_ZIP + @"""";
                    proc.Start();
                    // WaitForExit has no timeout, so this task waits as long as the main program
                    // runs.
                    proc.WaitForExit();
                    int nExitCode = proc.ExitCode;

                    if ((nExitCode == 6003) || (nExitCode == 6002) || (nExitCode == 0))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = "Datendienst erfolgreich importiert" };
                    }
                    else
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Datendienst fehlerhaft {" + nExitCode.ToString() + "}" };
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        // ^^ Datendienst v2 ^^ //

        private static int ErrorCounter = 0;
        /// <summary>
        /// The day the error counter belongs to. DoCheckForBackup compares it with today's date at
        /// the start and resets the counter once per calendar day.
        /// </summary>
        private static DateTime ErrorCounter_Date = DateTime.Now.Date;

        /// <summary>
        /// Timestamp layout used in backup and test file names: 14 digits from year to second. The
        /// generation cleanup parses names with the same string.
        /// </summary>
        private static string DT_FORMATSTRING = "yyyyMMddHHmmss";
        /// <summary>
        /// Backs up each database from DB.GetBackupHistory to the configured folder when it is due,
        /// deletes generations beyond settings.Generations, and can copy each file to the second
        /// location (Sicherungsstrecke). Before that it rebuilds fragmented indexes once a day and
        /// works through copies listed by DB.GetSicherungsstreckeToDo. A run with a failed backup
        /// raises ErrorCounter. The result tells apart all succeeded, some succeeded, none
        /// succeeded and nothing due.
        /// </summary>
        public static ServiceMain.ServiceActionResult DoCheckForBackup(bool bForce)
        {
            bool bSuccessCreation = true;
            bool bShowMessageBoxFinally = false;
            int nProcessedCount = 0;

            // ++ Resettung vom ErrorCounter überwachen ++ //
            if (ErrorCounter_Date != DateTime.Now.Date)
            {
                ErrorCounter = 0;
                ErrorCounter_Date = DateTime.Now.Date;
            }

            // Example: after three runs today with a failed backup, ErrorCounter is 3 and unforced
            // calls return at once; the first call on the next day resets it to 0. bForce ignores
            // the counter.
            if (!bForce && (ErrorCounter >= 3))
            { // Task nicht mehr erneut durchführen
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "Aufgrund von zu vielen Fehlern beendet"
                };
            } // ^^ Resettung vom ErrorCounter überwachen ^^ //

            // Without bForce only the server machine backs up. With bForce a client runs too, and
            // then the client branches below apply: old generations are deleted through
            // DB.DeleteFile, and the second-location copy is only recorded with status 2.
            bool bIAmTheServer = DB.IsProgramRunningOnServer();
            if (!bForce && !bIAmTheServer) // if not the one to backup
            {
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "Client führt keine Sicherung durch"
                };
            }

            // ++ Indizes täglich überprüfen, falls die SmNw schon länger als 30 Minuten läuft ++ //
            try
            {
                // The rebuild waits until the process has run for 30 minutes and then happens once
                // per calendar day. Errors are only logged and never block the backup.
                if (_LastIndizesReorg < DateTime.Today)
                {
                    if (Process.GetCurrentProcess().StartTime < DateTime.Now.AddMinutes(-30))
                    { // Process muss schon eine Zeitlang laufen, bevor er die Reorg macht
                        ReorgIndizes(Fixwerte.GetConnString(1, true));
                        _LastIndizesReorg = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteMessage("ReorgIndizes", "Fehler: " + ex.ToString());
            } // ^^ Indizes täglich überprüfen, falls die SmNw schon länger als 30 Minuten läuft ^^ //

            // settings may be null. The copy block below tests for this, and the parameter check
            // after it returns.
            var settings = DB.GetBackupSettings();
            NetworkDrive nd = null;
            bool bErrorNetworkDrive = false;

            // ++ SicherungStrecke beginnen ++ //
            if ((settings != null) && settings.SicherungsstreckeAktiv && bIAmTheServer)
            {
                // On the server, the copies listed by DB.GetSicherungsstreckeToDo are done first.
                // Each is closed in the history with 1 after the copy call returns, or with 0 on
                // an exception or when mapping failed. The boolean from DoSicherungsstrecke is
                // only logged.
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
                {
                    cn.Open();
                    var lstRemoteToCopy = DB.GetSicherungsstreckeToDo();
                    if (lstRemoteToCopy.Count > 0)
                    {
                        Logging.WriteMessage("LateCopySicherungsstrecke", "Noch zu duplizierende Files gefunden ... {" + lstRemoteToCopy.Count.ToString() + "}");

                        // Maps the share once for the whole list. nd stays set afterwards, and the
                        // backup loop reuses it instead of mapping again.
                        PrepareNetworkDrive(settings, ref nd, ref bErrorNetworkDrive);

                        foreach (var db in lstRemoteToCopy)
                        {
                            if (!bErrorNetworkDrive)
                            {
                                try
                                {
                                    Logging.WriteMessage("LateCopySicherungsstrecke", @"Kopiere {""" + db.FromPath + @"""} -> {""" + db.ToPath + @"""}");

                                    var retFinSR = DoSicherungsstrecke(settings, nd, db, SEPERATOR, db.FromPath, db.ToPath);

                                    Logging.WriteMessage("LateCopySicherungsstrecke", "Ergebnis: " + retFinSR.ToString());

                                    DB.FinishSicherungsstreckeHistory(cn, db.SicherungsstreckeHistoryNr, DateTime.Now, 1);
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteMessage("LateCopySicherungsstrecke", "Fehler: " + ex.ToString());

                                    DB.FinishSicherungsstreckeHistory(cn, db.SicherungsstreckeHistoryNr, DateTime.Now, 0);
                                    
                                }
                            }
                            else
                            {
                                // When mapping failed, each listed copy is closed with 0 without
                                // trying it.
                                DB.FinishSicherungsstreckeHistory(cn, db.SicherungsstreckeHistoryNr, DateTime.Now, 0);

                            }

                        }
                    }
                }
            }
            // ^^ SicherungStrecke beginnen ^^ //

            var lst = DB.GetBackupHistory();

            // Without a backup time or a path, the task returns with MarkAsCompleted false.
            if ((settings == null) || ((settings.Time == null) || string.IsNullOrWhiteSpace(settings.Path)))
            {
                return new ServiceMain.ServiceActionResult()
                {
                    MarkAsCompleted = false,
                    ActionResult = false,
                    BeSilent = false,
                    Status = "Ungültige Parameter"
                };
            }

            foreach (var db in lst)
            {
                bool bReCheckNecessary = false;
                // Decides whether a database is due. Example with backup time 22:00: a last backup
                // today at 22:30 means done; a last backup yesterday, or today at 21:00, means due
                // once the clock reaches 22:00 and not before. Without a recorded backup, or with
                // bForce, it is due at once.
                if ((!bForce) && (db.LastBackup != null))
                {
                    DateTime dtToday = DateTime.Today;
                    DateTime dtNow = DateTime.Now;
                    DateTime dtBackupTime = new DateTime(dtToday.Year, dtToday.Month, dtToday.Day, settings.Time.Value.Hour, settings.Time.Value.Minute, settings.Time.Value.Second);

                    if (!((db.LastBackup.Value.Date < dtToday) || ((db.LastBackup.Value.Date == dtToday) && (db.LastBackup.Value < dtBackupTime))))
                    { // Sicherung bereits vorhanden
                        bReCheckNecessary = false;
                    }
                    else if (dtNow >= dtBackupTime)
                        bReCheckNecessary = true;
                }
                else
                    bReCheckNecessary = true;

                if (bReCheckNecessary)
                {
                    // The share is mapped only when some database is due and the copy block has
                    // not created a NetworkDrive already.
                    if (nd == null) PrepareNetworkDrive(settings, ref nd, ref bErrorNetworkDrive);

                    try
                    {
                        // A failure to create the folder is only written to the event log, and the
                        // backup is still attempted.
                        DB.CreateSubFolder(settings.Path);
                    }
                    catch (Exception ex)
                    {
                        QUAVABEXEventlog.WriteError(QUAVABEXEventlog.ERROR_BACKUP_FOLDER, "Fehler beim Anlegen des Sicherungsordners {" + settings.Path + "}" + ex.ToString());
                    }

                    try
                    {
                        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1, true)))
                        {
                            cn.Open();


                            // The file name is the database name, SEPERATOR, the 14-digit
                            // timestamp and .bak.
                            string strNewFName = db.DBName + SEPERATOR + DateTime.Now.ToString(DT_FORMATSTRING) + ".bak";
                            string strFullPath = System.IO.Path.Combine(settings.Path, strNewFName);
                            // BACKUP DATABASE accepts variables for both the database name and the
                            // disk path, so plain parameters work here. SQL Server resolves the
                            // path on the database host. The 900 s timeout bounds each single
                            // backup.
                            using (SqlCommand cm = new SqlCommand("BACKUP DATABASE @DBName TO DISK = @FullPath"))
                            {
                                cm.CommandTimeout = 900;
                                cm.Connection = cn;
                                cm.Parameters.Add("@DBName", SqlDbType.NVarChar, 128).Value = db.DBName;
                                cm.Parameters.Add("@FullPath", SqlDbType.NVarChar, 4000).Value = strFullPath;
                                cm.ExecuteNonQuery();
                            }

                            // ++ Alte Sicherungen löschen (wenn das File den SEPERATOR beinhaltet und ein parsebarer Zeitstempel im Namen ist dann löschen falls > Generationsname ++ //
                            {
                                // Lists the backup files in the folder through DB.GetBackupFiles
                                // and keeps those whose names parse with SEPERATOR and
                                // DT_FORMATSTRING and belong to this database, compared
                                // case-insensitively. Example: 5 matching files with Generations 3
                                // means the 2 oldest are deleted. Files whose names do not parse
                                // are never touched.
                                List<DB.DSQLBackupFile> lstAllBackupFiles = DB.GetBackupFiles(settings.Path);


                                lstAllBackupFiles.ForEach((n) => n.Parsed = n.Parse(SEPERATOR, DT_FORMATSTRING));

                                lstAllBackupFiles = lstAllBackupFiles.Where(n => n.Parsed && n.DBName.ToLower() == db.DBName.ToLower()).ToList();

                                if (lstAllBackupFiles.Count > settings.Generations)
                                { // ++ löschen! ++ //
                                    // Sorts by the parsed timestamp, oldest first, and takes count
                                    // minus Generations files from the front.
                                    foreach (var bf in lstAllBackupFiles.OrderBy((n) => n.DateTime_DateTime).Take<DB.DSQLBackupFile>(lstAllBackupFiles.Count - settings.Generations).ToList<DB.DSQLBackupFile>())
                                    {
                                        string strFullFNToDelete = System.IO.Path.Combine(settings.Path, bf.Name);
                                        try
                                        {
                                            // On the server the file is deleted through the file
                                            // system; a forced run on a client deletes through
                                            // DB.DeleteFile. A failed delete is logged and sets
                                            // the final event-log note, but the backup still
                                            // counts as successful.
                                            if (bIAmTheServer)
                                            {
                                                Logging.WriteMessage("CleanBackupGenerations2", "Lösche alte Backup-Datei: " + strFullFNToDelete);

                                                File.Delete(strFullFNToDelete);

                                                Logging.WriteMessage("CleanBackupGenerations2", "Alte Backup-Datei gelöscht: " + strFullFNToDelete);
                                            }
                                            else
                                            {
                                                Logging.WriteMessage("CleanBackupGenerations", "Lösche alte Backup-Datei: " + strFullFNToDelete);

                                                DB.DeleteFile(strFullFNToDelete);

                                                Logging.WriteMessage("CleanBackupGenerations", "Alte Backup-Datei gelöscht: " + strFullFNToDelete);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            bShowMessageBoxFinally = true;
                                            Logging.WriteError("Fehler beim Löschen einer alten Backup-Datei {" + strFullFNToDelete + "}");
                                            Logging.WriteError(ex);
                                        }
                                    }
                                }
                            } // ^^ Alte Sicherungen löschen (wenn das File den SEPERATOR beinhaltet und ein parsebarer Zeitstempel im Namen ist dann löschen falls > Generationsname ^^ //

                            // ++ SicherungsStrecke ++ //
                            if (settings.SicherungsstreckeAktiv)
                            {
                                bool bSuccessSSTR = true;

                                try
                                {
                                    // A client only records the copy with status 2 and does not
                                    // copy. The server copies at once, unless mapping failed, and
                                    // records 1 or 0.
                                    if (!bIAmTheServer)
                                    {
                                        DB.InsSicherungsstreckeHistory(cn, db.DBName, strFullPath, System.IO.Path.Combine(settings.SicherungsstreckePfad, strNewFName), DateTime.Now, 2);
                                    }
                                    else
                                    {
                                        if (bErrorNetworkDrive)
                                            bSuccessSSTR = false;
                                        else
                                            bSuccessSSTR = DoSicherungsstrecke(settings, nd, db, SEPERATOR, strFullPath, System.IO.Path.Combine(settings.SicherungsstreckePfad, strNewFName));

                                        DB.InsSicherungsstreckeHistory(cn, db.DBName, strFullPath, System.IO.Path.Combine(settings.SicherungsstreckePfad, strNewFName), DateTime.Now, bSuccessSSTR ? 1 : 0);

                                        if (!bSuccessSSTR)
                                            bShowMessageBoxFinally = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception during copy or remote cleanup records the copy
                                    // with 0 and sets the final event-log note. The backup itself
                                    // still counts.
                                    Logging.WriteError("Fehler beim Kopieren/Bereinigen der Sicherungsstrecke:" + Environment.NewLine + ex.ToString());
                                    DB.InsSicherungsstreckeHistory(cn, db.DBName, strFullPath, System.IO.Path.Combine(settings.SicherungsstreckePfad, strNewFName), DateTime.Now, 0);
                                    bShowMessageBoxFinally = true;
                                }
                            }
                            // ^^ SicherungsStrecke ^^ //
                        }

                        // The count rises after the backup command, the generation cleanup and the
                        // copy step; copy problems do not lower it.
                        nProcessedCount++;
                    }
                    catch (Exception ex)
                    {
                        // This database counts as failed. Later databases are still processed, and
                        // bSuccessCreation stays false for the rest of the run.
                        QUAVABEXEventlog.WriteError(QUAVABEXEventlog.ERROR_BACKUP, "Fehler beim Sichern {" + db.DBName + "}: " + Environment.NewLine + ex.ToString()); bSuccessCreation = false;
                    }
                }
            }
            // Unmaps the share whenever a NetworkDrive was created, whether or not mapping
            // succeeded. Errors are only logged.
            if ((settings.SicherungsstreckeAktiv) && (nd != null))
            {
                try
                {
                    nd.UnMapDrive();
                }
                catch (Exception ex)
                {
                    Logging.WriteError("Fehler beim Schließen der Netzwerkverbindung der Sicherungsstrecke:" + Environment.NewLine + ex.ToString());
                }
            }

            // ErrorCounter rises by one per run, however many databases failed.
            if (!bSuccessCreation) ErrorCounter++;

            if (bSuccessCreation && nProcessedCount > 0)
                QUAVABEXEventlog.WriteInfo(155, nProcessedCount.ToString() + " Datenbanke(n) erfolgreich um " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " gesichert!");

            if (bShowMessageBoxFinally)
                QUAVABEXEventlog.WriteInfo(56, "Fehler bei der Sicherungsstrecke um " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " aufgetreten!");

            // Chooses the result: success when at least one backup ran and none failed; partial
            // when some failed and at least one succeeded; none when backups failed and none
            // succeeded; otherwise nothing was due. ActionResult is false whenever a copy or
            // cleanup problem set bShowMessageBoxFinally, even after successful backups.
            if ((bSuccessCreation && (nProcessedCount > 0)))
                return new ServiceMain.ServiceActionResult()
                {
                    MarkAsCompleted = bSuccessCreation,
                    ActionResult = bSuccessCreation && (nProcessedCount > 0) && !bShowMessageBoxFinally,
                    BeSilent = false,
                    Status = "Sicherung erfolgreich (" + nProcessedCount.ToString() + " DBs)"
                };

            if ((!bSuccessCreation && (nProcessedCount > 0)))
                return new ServiceMain.ServiceActionResult()
                {
                    MarkAsCompleted = bSuccessCreation,
                    ActionResult = bSuccessCreation && (nProcessedCount > 0) && !bShowMessageBoxFinally,
                    BeSilent = false,
                    Status = "Einige, aber nicht alle Sicherungen erfolgreich (" + nProcessedCount.ToString() + " DBs)"
                };

            if ((!bSuccessCreation && (nProcessedCount <= 0)))
                return new ServiceMain.ServiceActionResult()
                {
                    MarkAsCompleted = bSuccessCreation,
                    ActionResult = false,
                    BeSilent = false,
                    Status = "Keine Sicherung erfolgreich!"
                };

            return new ServiceMain.ServiceActionResult()
            {
                MarkAsCompleted = bSuccessCreation,
                ActionResult = !bShowMessageBoxFinally,
                BeSilent = false,
                Status = "Keine Sicherung erforderlich!"
            };
        }


        /// <summary>
        /// Try to connect a network drive
        /// </summary>
        /// <param name="settings">gets SicherungsstreckeAktiv, SicherungsstreckePfad, SicherungsstreckeBenutzer, SicherungsstreckeKennwort</param>
        /// <param name="nd">Instance and Mapping of share</param>
        /// <param name="bErrorNetworkDrive">set to true if mapping didn't work</param>
        private static void PrepareNetworkDrive(DB.BackupSettings settings, ref NetworkDrive nd, ref bool bErrorNetworkDrive)
        {
            // Maps only when the second location is active and its path starts with a backslash,
            // as UNC paths do. For other paths nd stays null, and DoSicherungsstrecke may
            // impersonate instead. An existing mapping is removed first and errors there are
            // ignored. PromptForCredentials false is set before mapping.
            if (settings.SicherungsstreckeAktiv && (settings.SicherungsstreckePfad.StartsWith(@"\")))
            {
                nd = new NetworkDrive();
                nd.ShareName = settings.SicherungsstreckePfad;
                nd.PromptForCredentials = false;

                try
                {
                    nd.UnMapDrive();
                }
                catch { }

                try
                {
                    nd.MapDrive(settings.SicherungsstreckeBenutzer, settings.SicherungsstreckeKennwort);
                }
                catch (Exception ex)
                {
                    Logging.WriteMessage("PrepareNetworkDrive", "Fehler beim Verbinden der Sicherungsstrecke: " + settings.SicherungsstreckePfad + "\r\n" + ex.ToString());
                    bErrorNetworkDrive = true;
                }
            }
        }

        /// <summary>
        /// With a NetworkDrive object (nd set), the copy runs without impersonation. Without one, a
        /// non-empty SicherungsstreckeBenutzer is split at the backslash into domain and account,
        /// with the account going into strPw and "." as the domain when there is no backslash, and
        /// the copy runs inside an Impersonator for that account. An empty user copies without
        /// impersonation. Example: CORP\backup gives domain CORP and account backup.
        /// </summary>
        private static bool DoSicherungsstrecke(DB.BackupSettings settings, NetworkDrive nd, DB.DBBackupStatus db, string SEPERATOR, string strFullLocalPath, string strFullRemotePath)
        {
            bool bRet = true;
            string strDBName = db.DBName;

            if (nd == null)
            {
                string strPw = "";
                string strDomain = ".";
                if (settings.SicherungsstreckeBenutzer.Contains('\\'))
                {
                    strDomain = settings.SicherungsstreckeBenutzer.Split('\\')[0];
                    strPw = settings.SicherungsstreckeBenutzer.Split('\\')[1];
                }
                else
                {
                    strPw = settings.SicherungsstreckeBenutzer;
                }

                if (!string.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
                {
                    using (Impersonator i = new Impersonator(strPw, strDomain, settings.SicherungsstreckeKennwort))
                    {
                        bRet = CopyAndDeleteOldFiles(settings, strDBName, SEPERATOR, strFullLocalPath, strFullRemotePath);
                    }
                }
                else
                {
                    bRet = CopyAndDeleteOldFiles(settings, strDBName, SEPERATOR, strFullLocalPath, strFullRemotePath);
                }
            }
            else
            {
                bRet = CopyAndDeleteOldFiles(settings, strDBName, SEPERATOR, strFullLocalPath, strFullRemotePath);
            }
            return bRet;
        }

        // ++ Hilfsmethoden Sicherungsstrecke ++ //
        private static bool CopyAndDeleteOldFiles(DB.BackupSettings settings, string strDBName, string SEPERATOR, string strFullLocalPath, string strFullRemotePath)
        {
            // Copies the local backup to the remote path without overwriting, so File.Copy throws
            // when the target exists. Then it removes the oldest remote files of this database
            // beyond settings.Generations, parsing names the same way as the local cleanup. The
            // first failed delete returns false and leaves the rest; copy errors propagate to the
            // caller.
            Logging.WriteMessage("CleanBackupGenerationsRemote", "Kopiere Backup-Datei nach: " + strFullRemotePath);
            File.Copy(strFullLocalPath, strFullRemotePath, false);

            // ++ Alte Sicherungen löschen (wenn das File den SEPERATOR beinhaltet und ein parsebarer Zeitstempel im Namen ist dann löschen falls > Generationsname ++ //
            List<DB.DSQLBackupFile> lstAllBackupFiles2 = new DirectoryInfo(settings.SicherungsstreckePfad).GetFiles("*" + SEPERATOR + "*.bak").Select((n) => new DB.DSQLBackupFile() { Name = n.Name }).ToList<DB.DSQLBackupFile>();
            lstAllBackupFiles2.ForEach((n) => n.Parsed = n.Parse(SEPERATOR, DT_FORMATSTRING));

            lstAllBackupFiles2 = lstAllBackupFiles2.Where(n => n.Parsed && n.DBName.ToLower() == strDBName.ToLower()).ToList();

            // Example: 4 remote files of this database with Generations 3 removes the single
            // oldest.
            if (lstAllBackupFiles2.Count > settings.Generations)
            { // ++ löschen! ++ //
                foreach (var bf in lstAllBackupFiles2.OrderBy((n) => n.DateTime_DateTime).Take<DB.DSQLBackupFile>(lstAllBackupFiles2.Count - settings.Generations).ToList<DB.DSQLBackupFile>())
                {
                    string strFullFNToDelete = System.IO.Path.Combine(settings.SicherungsstreckePfad, bf.Name);
                    try
                    {
                        Logging.WriteMessage("CleanBackupGenerationsRemote", "Lösche alte Backup-Datei: " + strFullFNToDelete);

                        File.Delete(strFullFNToDelete);

                        Logging.WriteMessage("CleanBackupGenerationsRemote", "Alte Backup-Datei gelöscht: " + strFullFNToDelete);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteError("Fehler beim Löschen einer alten Remote-Backup-Datei {" + strFullFNToDelete + "}");
                        Logging.WriteError(ex);
                        return false; // DOS-FEHLER _> AUSSTEIGEN
                    }
                }
            }

            return true;
        }
        // ^^ Hilfsmethoden Sicherungsstrecke ^^ //

        public static Tuple<bool, int> TestSicherungsstrecke()
        {
            // Checks that the second location is writable by creating an empty file in the backup
            // folder, copying it there and deleting both. nStep records the action in progress,
            // and on failure it is returned with false after the error and the output of "net use"
            // are logged. Missing settings return (false, 0); an inactive second location returns
            // (true, 0) without touching files. Codes: 1 create local, 3 map or impersonate, 2
            // copy, 5 delete remote, 4 delete local.
            int nStep = 0;
            try
            {
                var settings = DB.GetBackupSettings();

                if (settings == null)
                    return new Tuple<bool, int>(false, 0);
                if (settings.SicherungsstreckeAktiv)
                {
                    // The test file name is a fixed prefix, the 14-digit timestamp and the
                    // extension .baktest, so each run uses a fresh name.
                    string strTestFN = "TORVANOR_Upd_at_" + DateTime.Now.ToString(DT_FORMATSTRING) + ".baktest";

                    if (settings.SicherungsstreckePfad.StartsWith(@"\"))
                    {
                        // ++ polymorphismus ++ //
                        NetworkDrive nd = null;
                        // For a UNC path a NetworkDrive is prepared only when a user is
                        // configured, and here Force is set as well. Without a user, the copy uses
                        // the service's own access.
                        if (!string.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
                        {
                            nd = new NetworkDrive();
                            nd.ShareName = settings.SicherungsstreckePfad;
                            nd.PromptForCredentials = false;
                            nd.Force = true;

                            try
                            {
                                nd.UnMapDrive();
                            }
                            catch { }
                        }
                        // ^^ polymorphismus ^^ //

                        nStep = 1; File.Create(System.IO.Path.Combine(settings.Path, strTestFN)).Close();
                        // nd?.MapDrive skips mapping when no user is configured.
                        nStep = 3; nd?.MapDrive(settings.SicherungsstreckeBenutzer, settings.SicherungsstreckeKennwort);
                        // Overwrite is true here, unlike the backup copy, so a leftover test file
                        // does not make the test fail.
                        nStep = 2; File.Copy(System.IO.Path.Combine(settings.Path, strTestFN), System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN), true);
                        nStep = 5; File.Delete(System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN));
                        nStep = 4; File.Delete(System.IO.Path.Combine(settings.Path, strTestFN));

                        // ++ polymorphismus ++ //
                        if (nd != null)
                            nd.UnMapDrive();
                        // ^^ polymorphismus ^^ //
                    }
                    else
                    {
                        string strPw = "";
                        string strDomain = ".";
                        // The user is split the same way as in DoSicherungsstrecke: a domain
                        // before the backslash, the account after it in strPw, and "." as the
                        // domain otherwise.
                        if (settings.SicherungsstreckeBenutzer.Contains('\\'))
                        {
                            strDomain = settings.SicherungsstreckeBenutzer.Split('\\')[0];
                            strPw = settings.SicherungsstreckeBenutzer.Split('\\')[1];
                        }
                        else
                        {
                            strPw = settings.SicherungsstreckeBenutzer;
                        }

                        nStep = 1; File.Create(System.IO.Path.Combine(settings.Path, strTestFN)).Close();



                        nStep = 3;
                        if (!string.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
                        {
                            using (Impersonator i = new Impersonator(strPw, strDomain, settings.SicherungsstreckeKennwort))
                            {
                                nStep = 2; File.Copy(System.IO.Path.Combine(settings.Path, strTestFN), System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN), true);
                                nStep = 5; File.Delete(System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN));
                            }
                        }
                        else
                        {
                            nStep = 2; File.Copy(System.IO.Path.Combine(settings.Path, strTestFN), System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN), true);
                            nStep = 5; File.Delete(System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN));
                        }



                        nStep = 4; File.Delete(System.IO.Path.Combine(settings.Path, strTestFN));
                    }
                    // Removes the remote test file once more after either branch. File.Delete does
                    // not throw when the file is already gone.
                    nStep = 4; File.Delete(System.IO.Path.Combine(settings.SicherungsstreckePfad, strTestFN));

                    return new Tuple<bool, int>(true, 0);

                }
                else
                    return new Tuple<bool, int>(true, 0);
            }
            catch (Exception ex)
            {
                // The output of "net use" (30 s limit) lists current network connections in the
                // error log, next to the step code.
                Logging.WriteError("Fehler {" + nStep.ToString() + "} beim Prüfen der Sicherungsstrecke!" + Environment.NewLine +
                                    Helper.StartProcessReturnStdOut("net", @"use", 30000) + Environment.NewLine + ex.ToString());
                return new Tuple<bool, int>(false, nStep);
            }
        }

        /// <summary>
        /// Starts two days in the past, so the first DoCheckForBackup call made after the 30-minute
        /// wait rebuilds indexes. It is then set after each rebuild and compared with
        /// DateTime.Today.
        /// </summary>
        private static DateTime _LastIndizesReorg = DateTime.Now.AddDays(-2);

        /// <summary>
        /// Rebuilds every index of the connected database whose fragmentation exceeds 20 percent
        /// and that has more than 50 pages, per partition when an index has several. Heaps
        /// (index_id 0) are excluded, and the LIMITED scan mode reads only the upper index levels.
        /// The script runs as one batch with a 600 s timeout. Errors inside it are caught by
        /// TRY/CATCH and only printed, so ExecuteNonQuery mostly does not raise them and the
        /// duration is logged anyway.
        /// </summary>
        public static void ReorgIndizes(string connstr)
        {
            using (SqlConnection cn = new SqlConnection(connstr))
            {
                cn.Open();
                using (SqlCommand cm = new SqlCommand(@"IF OBJECT_ID('tempdb..#work_to_do') IS NOT NULL 
                                                DROP TABLE tempdb..#work_to_do

                                                BEGIN TRY
                                                --BEGIN TRAN

                                                -- Ensure a USE  statement has been executed first.

                                                    SET NOCOUNT ON;

                                                        DECLARE @objectid INT;
                                                        DECLARE @indexid INT;
                                                        DECLARE @partitioncount BIGINT;
                                                        DECLARE @schemaname NVARCHAR(130);
                                                        DECLARE @objectname NVARCHAR(130);
                                                        DECLARE @indexname NVARCHAR(130);
                                                        DECLARE @partitionnum BIGINT;
                                                        DECLARE @partitions BIGINT;
                                                        DECLARE @frag FLOAT;
                                                        DECLARE @pagecount INT;
                                                        DECLARE @command NVARCHAR(4000);

                                                        DECLARE @page_count_minimum SMALLINT
                                                        SET @page_count_minimum = 50

                                                    DECLARE @fragmentation_minimum FLOAT
                                                    SET @fragmentation_minimum = 20.0

                                                -- Conditionally select tables and indexes from the sys.dm_db_index_physical_stats function
                                                --and convert object and index IDs to names.

                                                    SELECT object_id AS objectid,
                                                            index_id AS indexid,
                                                            partition_number AS partitionnum,
                                                            avg_fragmentation_in_percent AS frag,
                                                            page_count AS page_count
                                                    INTO    #work_to_do
                                                    FROM    sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL,
                                                                                            'LIMITED')
                                                    WHERE avg_fragmentation_in_percent > @fragmentation_minimum
                                                            AND index_id > 0
                                                            AND page_count > @page_count_minimum;

                                                        IF CURSOR_STATUS('global', 'partitions') >= -1
                                                BEGIN
                                                  PRINT 'partitions CURSOR DELETED';
                                                        CLOSE partitions
                                                    DEALLOCATE partitions
                                                END
                                                -- Declare the cursor for the list of partitions to be processed.
                                                    DECLARE partitions CURSOR LOCAL
                                                    FOR
                                                        SELECT *
                                                        FROM    #work_to_do;

                                                -- Open the cursor.
                                                    OPEN partitions;

                                                        --Loop through the partitions.
                                                            WHILE(1 = 1)
                                                        BEGIN;
                                                        FETCH NEXT
                                                FROM partitions
                                                INTO @objectid, @indexid, @partitionnum, @frag, @pagecount;

                                                        IF @@FETCH_STATUS < 0
                                                                BREAK;

                                                        SELECT @objectname = QUOTENAME(o.name),
                                                                @schemaname = QUOTENAME(s.name)
                                                            FROM sys.objects AS o
                                                                  JOIN sys.schemas AS s ON s.schema_id = o.schema_id
                                                            WHERE o.object_id = @objectid;

                                                        SELECT @indexname = QUOTENAME(name)
                                                            FROM sys.indexes
                                                          WHERE   object_id = @objectid
                                                                    AND index_id = @indexid;

                                                        SELECT @partitioncount = COUNT(*)
                                                            FROM sys.partitions
                                                          WHERE   object_id = @objectid
                                                                    AND index_id = @indexid;

                                                        SET @command = N'ALTER INDEX ' + @indexname + N' ON '
                                                            + @schemaname + N'.' + @objectname + N' REBUILD';

                                                        IF @partitioncount > 1
                                                                SET @command = @command + N' PARTITION='
                                                                    + CAST(@partitionnum AS NVARCHAR(10));

                                                        EXEC(@command);
                                                        --print(@command); //uncomment for testing

                                                        PRINT N'Rebuilding index ' + @indexname + ' on table '
                                                            + @objectname;
                                                        PRINT N'  Fragmentation: ' + CAST(@frag AS VARCHAR(15));
                                                        PRINT N'  Page Count:    ' + CAST(@pagecount AS VARCHAR(15));
                                                        PRINT N' ';
                                                        END;

                                                        --Close and deallocate the cursor.
                                                    CLOSE partitions;
                                                        DEALLOCATE partitions;

                                                        --Drop the temporary table.
                                                    DROP TABLE #work_to_do;
                                                --COMMIT TRAN

                                                END TRY
                                                BEGIN CATCH
                                                --ROLLBACK TRAN
                                                    PRINT 'ERROR ENCOUNTERED:' + ERROR_MESSAGE()
                                                END CATCH", cn))
                {
                    cm.CommandTimeout = 600;
                    Stopwatch st = Stopwatch.StartNew();
                    cm.ExecuteNonQuery();
                    Logging.WriteMessage("ReorgIndizes", "Dauer in ms " + st.ElapsedMilliseconds.ToString());
                }
            }
        }


        // ++ SG Gestohlen ++ //
        public static ServiceMain.ServiceActionResult DoCheckNewGestohlenVersionHTTPs()
        {
            // Polls the stolen-list ZIP URL with the same checks, records and error handling as
            // DoCheckNewDatendienstVersionHTTPs, using type 'G' for the stored update and the
            // download record. The event-log warning reuses the data-service warning id and text.
            WebRequest webRequest = WebRequest.Create(Fixwerte.GetDownloadURLXMLGestohlen());
            webRequest.Timeout = 20000;
            webRequest.Method = "HEAD";
            string strLastModified = null;
            string strContentLength = null;
            try
            {
                if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0) // Client darf nur XML-Updates machen, falls Server nicht auf diesem PC ist
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client darf keinen Datendienst herunterladen" };

                CleanupOldUpdateVersion(); // cleanup first!

                using (WebResponse response = webRequest.GetResponse())
                {
                    strContentLength = response.Headers.Get("Content-Length");
                    strLastModified = response.Headers.Get("Last-Modified");
                    response.Close();
                }

                DateTime dtLastChanged;
                long lContentLength;

                if (!DateTime.TryParse(strLastModified, out dtLastChanged) ||
                    !long.TryParse(strContentLength, out lContentLength))
                {
                    return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Fehler beim Parsen des HTTP-Timestamps" };
                }

                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    // Reads the newest stored 'G' update and the last 'G' download record for the
                    // three "nothing new" checks, in the same order as the data-service poll.
                    DUpdateInfo uiCurrentUpd = DUpdateInfo.GetLastUpdateInfoFromStore('G', cn, null);
                    var ddi = DB.GetLastDownloadInfo('G');

                    if ((uiCurrentUpd != null) && (ddi == null) && (uiCurrentUpd.FileSize == lContentLength))
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein neuerer Gestohlen-Datendienst verfügbar {DU1, " + strContentLength + ", " + strLastModified + "}"
                        };
                    }

                    if ((ddi != null) && (ddi.LastModifiedDate == dtLastChanged) && (ddi.FileSize == lContentLength))
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein neuerer Gestohlen-Datendienst verfügbar {DI, " + strContentLength + ", " + strLastModified + "}"
                        };
                    }

                    if ((uiCurrentUpd != null) && (uiCurrentUpd.FileSize == lContentLength) && (uiCurrentUpd.LastModifiedDate == dtLastChanged))
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein neuerer Gestohlen-Datendienst verfügbar {DU2, " + strContentLength + ", " + strLastModified + "}"
                        };
                    }

                    byte[] baNewFile = null;
                    using (WebClient wc = new WebClient())
                    {
                        baNewFile = wc.DownloadData(Fixwerte.GetDownloadURLXMLGestohlen());
                    }

                    ZipInManager z = new ZipInManager(baNewFile);
                    var zi = z.GetFilesFromFolder("").FirstOrDefault((ZipFileInfo n) => n.FileName.EndsWith(".xml"));
                    if (zi == null)
                    {
                        return new ServiceMain.ServiceActionResult()
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = true,
                            Status = "Kein XML-File in Gestohlen-ZIP-File gefunden"
                        };
                    }

                    var dlbytes = zi.Content;

                    DB.SetLastDownloadInfo(new DB.DDownloadInfo()
                    {
                        CheckedTime = DateTime.Now,
                        FileSize = lContentLength,
                        LastModifiedDate = dtLastChanged,
                        ResultText = "Downloaded",
                        Typ = 'G'
                    });

                    // Processed is recorded whatever VerarbeiteGestohlenUpdateZIP returned,
                    // including a hash mismatch.
                    ServiceMain.ServiceActionResult sar = VerarbeiteGestohlenUpdateZIP(dtLastChanged, lContentLength, baNewFile, zi);

                    DB.SetLastDownloadInfo(new DB.DDownloadInfo()
                    {
                        CheckedTime = DateTime.Now,
                        FileSize = lContentLength,
                        LastModifiedDate = dtLastChanged,
                        ResultText = "Processed",
                        Typ = 'G'
                    });

                    return sar;
                }
            }
            catch (Exception ex)
            {
                QUAVABEXEventlog.WriteWarning(QUAVABEXEventlog.WARNING_DOWNLOAD_DATENDIENST, "Fehler beim Herunterladen einer neuen Datendienstversion aus dem Internet." + "\r\n" + ex.Message.ToString());
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = true,
                    Status = "Exception (" + ex.GetType().ToString() + ") beim Herunterladen"
                };
            }
        }

        /// <summary>
        /// Differs from the data-service variant in what is hashed: both Hash and Datum are removed
        /// from the root before hashing, and the fixed string "noSalt" replaces Datum as the second
        /// argument. The Datum value still names the stored file and goes into the update record of
        /// type 'G'. A root without either attribute throws to the caller.
        /// </summary>
        public static ServiceMain.ServiceActionResult VerarbeiteGestohlenUpdateZIP(DateTime dtLastChanged, long lContentLength, byte[] baNewFile, ZipFileInfo zi)
        {
            string strCryptedContent = null;

            using (MemoryStream stmZI = new MemoryStream(zi.Content))
            {
                using (StreamReader reader = new StreamReader(stmZI))
                {
                    strCryptedContent = reader.ReadToEnd();
                }
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(strCryptedContent);

            XmlElement elm = doc.DocumentElement;
            string strStoredHash = elm.Attributes["Hash"].Value;
            elm.RemoveAttribute("Hash"); // Attribut wieder entfernen - muss bei Hashberechnung unberücksichtigt bleiben

            string strDate = elm.Attributes["Datum"].Value;
            elm.RemoveAttribute("Datum");

            string strGenHash = DALH.GenerateHash(DALH.GetXmlText(doc), "noSalt");

            if (strGenHash != strStoredHash)
            {
                return new ServiceMain.ServiceActionResult()
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = false,
                    Status = "Fehler beim Einspielen des Gestohlen-ZIP-Files ... ungültiger Hash {" + strGenHash + ", " + strStoredHash + "}"
                };
            }

            using (SqlConnection cnMstrWr = new SqlConnection(Fixwerte.GetConnString(3, true)))
            {
                cnMstrWr.Open();

                using (SqlTransaction tnMstrWr = cnMstrWr.BeginTransaction())
                {
                    Guid guid = Guid.NewGuid();
                    string strStoreKey = @"GESTOHLEN_xml_" + guid.ToString("D");
                    // The readable name is GESTOHLEN_xml_ plus the Datum value, limited through
                    // TopChars with 50; the GUID key stays unique per import.
                    FileStoreDAL.AddFile(DALH.TopChars(@"GESTOHLEN_xml_" + strDate, 50), "", strStoreKey, baNewFile, cnMstrWr, tnMstrWr);

                    using (SqlConnection cnMstrRd = new SqlConnection(Fixwerte.GetConnString(1)))
                    {
                        cnMstrRd.Open();

                        using (SqlTransaction tnMstrRd = cnMstrRd.BeginTransaction())
                        {
                            // The record is committed first, then the file. If InsLastUpdate
                            // returns false, both roll back on dispose and the method falls
                            // through to the failure result.
                            if (DUpdateInfo.InsLastUpdate(strStoreKey, lContentLength, dtLastChanged, 'G', strDate, cnMstrRd, tnMstrRd))
                            {
                                tnMstrRd.Commit();
                                tnMstrWr.Commit();
                                return new ServiceMain.ServiceActionResult()
                                {
                                    BeSilent = false,
                                    ActionResult = true,
                                    MarkAsCompleted = true,
                                    Status = "Gestohlen-ZIP-File erfolgreich in Datenspeicher eingespielt {" + strDate + ", " + strGenHash + "}"
                                };
                            }
                        }
                    }
                }
            }
            return new ServiceMain.ServiceActionResult()
            {
                BeSilent = false,
                ActionResult = false,
                MarkAsCompleted = false,
                Status = "Fehler beim Einspielen des Gestohlen-ZIP-Files in den Datenspeicher."
            };
        }

        /// <summary>
        /// Works like DoCheckForDatendienst_InLocalDB for type 'G', running the main program with
        /// /ddxmlgestohlen, and adds one step. When the output folder exists, the XML from the
        /// newest stored ZIP is written there before the "already processed" check, so the file on
        /// disk is refreshed even when the import itself is skipped. Any exception returns null.
        /// </summary>
        public static ServiceMain.ServiceActionResult DoCheckForGestohlen_InLocalDB()
        {
            try
            {
                byte[] baFileXML = null;
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();

                    DUpdateInfo di = DUpdateInfo.GetLastUpdateInfoFromStore('G', cn, null);
                    if (di == null)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein Gestohlen-Update in lokaler DB" };
                    }
                    DateTime dtAlreadyDLDatendienstVersion;
                    CultureInfo provider = new CultureInfo("de-DE");
                    if (!DateTime.TryParseExact(di.FileInfoVersion, "dd.MM.yyyy HH:mm:ss", provider, DateTimeStyles.None, out dtAlreadyDLDatendienstVersion))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Gestohlen-Update beschädigt {" + di.FileInfoVersion + "}" };
                    }

                    // ++ Gestohlen-XML lokal im Output-Folder speichern ++ //
                    var outputfile = Fixwerte.GESTOHLEN_OUTPUTFOLDER + "\\" + Fixwerte.GESTOHLEN_XML;
                    if (Directory.Exists(Fixwerte.GESTOHLEN_OUTPUTFOLDER))
                    {
                        ZipFileInfo zfiXML;
                        // GetXMLFileFromZip returns false only when the stored file is gone. A ZIP
                        // without an XML entry returns true with zfiXML null.
                        if (!GetXMLFileFromZip(out baFileXML, di, out zfiXML))
                        {
                            return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Gestohlen-Update in lokaler DB nicht gefunden" };
                        }
                        SaveGestohlenToFileSystem(zfiXML, outputfile);
                    }
                    // ^^ Gestohlen-XML lokal im Output-Folder speichern ^^ //

                    DateTime dtLastGestohlenDatendienstVersionProcessed = DB.GetLastGestohlenInfo();
                    // The dates are compared for exact equality with the last processed
                    // stolen-list date. The file written above is not undone when this returns.
                    if (dtAlreadyDLDatendienstVersion == dtLastGestohlenDatendienstVersionProcessed)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Aktuellster Gestohlen-Datendienst bereits eingespielt" };
                    }

                    string strVersion = (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis", "InstallationFolder", "[null]") ?? "[null]").ToString();
                    string strMainExe = null;
                    if (strVersion != "[null]")
                    {
                        strMainExe = Path.Combine(strVersion, Consts.MAIN_EXE);
                    }

                    if (!File.Exists(strMainExe))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Hauptprogramm-EXE nicht gefunden" };
                    }

                    ZipFileInfo zi;
                    // Reads the ZIP from the store again; the earlier read happens only when the
                    // output folder exists.
                    if (!GetXMLFileFromZip(out baFileXML, di, out zi))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Gestohlen-Update in lokaler DB nicht gefunden" };
                    }

                    // Reached when the ZIP holds no entry whose name ends with .xml.
                    if (zi == null)
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Kein XML in Gestohlen-ZIP-File gefunden" };
                    }

                    string strTmpFolder = Program.BaseDir + @"\upd\";

                    if (!Directory.Exists(strTmpFolder)) Directory.CreateDirectory(strTmpFolder);
                    // Overwrites the previous stolen-list ZIP of the same name in the shared upd
                    // folder.
                    File.WriteAllBytes(strTmpFolder + Fixwerte.GESTOHLEN_ZIP, baFileXML);

                    Process proc = new Process();
                    proc.StartInfo.FileName = strMainExe;
                    proc.StartInfo.Arguments = @"/ddxmlgestohlen """ + strTmpFolder + Fixwerte.GESTOHLEN_ZIP + @"""";
                    proc.Start();
                    proc.WaitForExit();
                    int nExitCode = proc.ExitCode;

                    // Exit codes 0, 6002 and 6003 count as success. Any other code returns with
                    // MarkAsCompleted false and the code in the status.
                    if ((nExitCode == 6003) || (nExitCode == 6002) || (nExitCode == 0))
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = "Gestohlen-Datendienst erfolgreich importiert" };
                    }
                    else
                    {
                        return new ServiceMain.ServiceActionResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Gestohlen-Datendienst fehlerhaft {" + nExitCode.ToString() + "}" };
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the stored ZIP for di and finds its first entry whose name ends with .xml. It
        /// returns false only when the store has no file. bZip is set either way, and zfiXML may be
        /// null on a true result.
        /// </summary>
        private static bool GetXMLFileFromZip(out byte[] bZip, DUpdateInfo di, out ZipFileInfo zfiXML)
        {
            zfiXML = null;
            bZip = FileStoreDAL.GetFile(di.FileId);
            if (bZip == null)
            {
                return false;
            }

            ZipInManager z = new ZipInManager(bZip);
            var pp = z.GetFilesFromFolder("");
            zfiXML = pp.FirstOrDefault((n) => n.FileName.EndsWith(".xml"));
            return true;
        }

        /// <summary>
        /// Writes the XML only when it differs from the file on disk in length or last-write time.
        /// After writing, the file's time is set to the ZIP entry's time so the next comparison
        /// matches. The old file is renamed to .old first, and that copy is removed afterwards if
        /// possible. Any error is logged and swallowed. Example: same length and same time means no
        /// write; same length with a different entry time means the file is rewritten.
        /// </summary>
        private static void SaveGestohlenToFileSystem(ZipFileInfo zfiXML, string outputfile)
        {
            try
            {
                if (Directory.Exists(Fixwerte.GESTOHLEN_OUTPUTFOLDER))
                {
                    if (File.Exists(outputfile))
                    {
                        System.IO.FileInfo fifile = new System.IO.FileInfo(outputfile);
                        // Compares the byte count of the entry content with the file length, and
                        // the entry's DateTime with the file's last-write time exactly.
                        if ((fifile.Length == zfiXML.Content.Length) && (fifile.LastWriteTime == zfiXML.Entry.DateTime))
                        {
                            Logging.WriteMessage("SaveGestohlenToFileSystem", "Datei bereits aktuell im Dateisystem");
                            return;
                        }
                    }
                    try
                    {
                        // Clears a leftover .old file first, because File.Move throws when the
                        // target name already exists.
                        if (File.Exists(outputfile + ".old")) File.Delete(outputfile + ".old");
                    }
                    catch { }

                    if (File.Exists(outputfile))
                    {
                        File.Move(outputfile, outputfile + ".old"); // Versuch bestehende Datei vorher wegzugeben
                    }
                    File.WriteAllBytes(outputfile, zfiXML.Content);
                    // Copies the entry's time onto the file, which is what the comparison above
                    // relies on.
                    File.SetLastWriteTime(outputfile, zfiXML.Entry.DateTime);
                    Logging.WriteMessage("SaveGestohlenToFileSystem", "Datei wurde im Dateisystem aktualisiert");

                    try
                    {
                        if (File.Exists(outputfile + ".old")) File.Delete(outputfile + ".old"); // Aufräumen, wenn möglich
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteError(ex);
            }
        }
        // ^^ SG Gestohlen ^^ //
    }
}
