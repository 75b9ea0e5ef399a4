/*
 * Writes timestamped log lines for the service to one daily file and, when the process has a
 * console window, to the console as well. The static constructor picks the log directory and
 * detects the console. Start must then open today's file, falling back to the temp folder on
 * access errors or to a numbered name on sharing violations. It then deletes log files whose name
 * dates are more than KEEP_LOG_DURATION_DAYS days old. All writers share the single FileStream
 * GLOBAL_logDatei under the o_lck lock, and they skip the file while it is null, that is before
 * Start and after Close.
 */
using DAL;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SuchtmittelnachweisService
{
    public static class Logging
    {
        /// <summary>
        /// Set once by the static constructor; when false, the Write methods write only to the
        /// file.
        /// </summary>
        private static bool _bConsoleAvailable = false;

        #region ConsoleWindow-Test

        /// <summary>
        /// The function returns the handle to the console window associated with the calling process.
        /// </summary>
        /// <returns>
        /// Returns the handle to the console window associated with the calling process. If no window is associated with the calling
        /// process this function returns IntPtr.Zero. The window may be hidden.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetConsoleWindow();

        #endregion

        #region Globale Daten zum Programmablauf

        // setze diese Werte entsprechend in jedem Programm neu (Programmname [+Version])
        private const string GLOBAL_dateiPrefix = "SMNWService";
        /// <summary>
        /// Appears in the start line written by OeffneLog and in the end line written by Close.
        /// </summary>
        private const string GLOBAL_ProgrammName = "DALTATRO2 Suchtmittelnachweis Service";

        private const bool bSoapExceptionHandling = false;

        /// <summary>
        /// enthält den Pfad der LOG-Dateien
        /// </summary>
        private static string GLOBAL_pfad = "Log"; 
        /// <summary>
        /// die Dateiendung der LogDatei
        /// </summary>
        private const string GLOBAL_dateiEndung = ".log";

        /// <summary>
        /// Retention used by ClearOldLogs_Impl: a file is deleted only when its name date plus this
        /// many days is before today.
        /// </summary>
        private const int KEEP_LOG_DURATION_DAYS = 30;
        #endregion

        #region Globale Fileobjekte

        /// <summary>
        /// according to https://docs.microsoft.com/de-de/troubleshoot/windows-server/system-management-components/file-sharing-behavior-when-multiple-process-open-file :
        /// Also Process B has FILE_SHARE_READ permissions on the file and will generate one additional handle to this file.
        ///     So,if there is both FILE_SHARE_READ and FILE_SHARE_WRITE permissions,Process A and Process B can both write to the same sequential file.
        ///     But if the File is prefetched, only process A can write to it (process B cannot). Therefore this type of design is not suitable.
        /// 
        /// For DALTATROWinService solution is FILE_SHARE_READ. This will allow resolver to read the log file.
        /// </summary>
        private static FileStream GLOBAL_logDatei = null;
        #endregion

        /// <summary>
        /// Both branches replace the "Log" initial value of GLOBAL_pfad, so every path built later
        /// is absolute and ends with a backslash. ClearOldLogs_Impl needs that trailing backslash
        /// to cut the file name off a full path.
        /// </summary>
        static Logging()
        {
            if (Directory.Exists(@"C:\DALTATROUpdate\Log"))
            {
                GLOBAL_pfad = @"C:\DALTATROUpdate\Log\";
            }
            else
            {
                GLOBAL_pfad = GetTempPath();
            }

            // check, if there is a console
            if (GetConsoleWindow() != IntPtr.Zero) _bConsoleAvailable = true;
        }

        /// <summary>
        /// The trailing separator matters: ClearOldLogs_Impl strips strPfad.Length characters from
        /// each full path, and OeffneLog compares GLOBAL_pfad with this value to tell whether it
        /// has already fallen back.
        /// </summary>
        private static string GetTempPath()
        {
            return Path.Combine(Path.GetTempPath(), "SMNW\\");
        }

   
        #region Properties
        public static string GLOBAL_Pfad
        {
            get { return GLOBAL_pfad; }
        }

        public static string GLOBAL_LogNameToday
        {
            // Name of today's first file, without a counter suffix; OeffneLog may end up using a
            // numbered variant instead.
            get { return LogName(DateTime.Today, 0); }
        }

        public static string GLOBAL_DateiPrefix
        {
            get { return GLOBAL_dateiPrefix; }
        }

        public static string GLOBAL_DateiEndung
        {
            get { return GLOBAL_dateiEndung; }
        }
        #endregion

        #region Startet das Logging

        /// <summary>
        /// Startet das Logging: <br/>
        /// Öffnet das LogFile mit entsprechenden Ergänzungen <br/>
        /// Löscht alte LogFiles
        /// </summary>
        public static bool Start()
        {
            // Opening comes first so that the deletion messages from LoescheLogs land in the newly
            // opened file. OeffneLog either returns true or throws, so errors while opening reach
            // the caller as exceptions.
            if (!OeffneLog())
                return false;
            LoescheLogs();
            return true;
        }
        #endregion

        #region Logdatei öffnen und ggfs. anlegen
        /// <summary>
        /// Öffnet das LogFile mit entsprechendem Namen (+ggfs. Zählern) im Read-/Write-Modus
        /// </summary>
        private static bool OeffneLog()
        {
            #region ggfs. Logverzeichnis anlegen
            // Any failure to create the directory switches GLOBAL_pfad to the temp folder without
            // creating that folder here.
            try
            {
                if (!Directory.Exists(GLOBAL_pfad))
                    Directory.CreateDirectory(GLOBAL_pfad);
            }
            catch
            {
                GLOBAL_pfad = GetTempPath();
            }
            #endregion

            bool bOpened = false;
            int iIndex = 0;

            string logfileToday = GLOBAL_LogNameToday;
            // Loops until a file is open. A continue inside a do-while jumps to the while test,
            // which re-enters because bOpened is still false.
            do
            {
                try
                {
                    try
                    {
                        // Append keeps earlier entries of the same day. FileShare.Read lets other
                        // processes read the file while this one writes, but a second writer gets
                        // a sharing violation.
                        GLOBAL_logDatei = File.Open(logfileToday, FileMode.Append, FileAccess.Write, FileShare.Read);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // UnauthorizedAccessException is not an IOException, so it needs its own
                        // catch. The first time, the method switches to the temp folder and
                        // restarts at counter 0. If the temp folder is already in use, the
                        // exception leaves the method.
                        if (GLOBAL_pfad != GetTempPath())
                        {
                            GLOBAL_pfad = GetTempPath();
                            Directory.CreateDirectory(GLOBAL_pfad);
                            logfileToday = GLOBAL_LogNameToday;
                            iIndex = 0;
                            continue;
                        }
                        else
                            throw ex;
                    }
                    bOpened = true;
                }
                catch (IOException ex2)
                {
                    int ee = Marshal.GetHRForException(ex2);
                    // Another process holds the file, so the next numbered name is tried and
                    // counting continues until a name opens. For example, counter 1 gives prefix +
                    // yyyyMMdd + "_1" + ".log".
                    if (ee == -2147024864) // Sharing Violation
                    {
                        iIndex++;
                        logfileToday = LogName(DateTime.Today, iIndex);
                        continue;
                    }
                    else
                        throw;
                }
            }
            while (!bOpened);

            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                {
                    // The writer is flushed but not disposed, because disposing a StreamWriter
                    // would also close the shared FileStream. Every write method below creates its
                    // writer the same way.
                    StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                    log.WriteLine(LogZeile("Meldung", $"{GLOBAL_ProgrammName} gestartet (PID={Process.GetCurrentProcess().Id})"));
                    // GetEntryAssembly can return null when the process is started from unmanaged
                    // code. Any failure here only drops the version and command line lines.
                    try
                    {
                        var path = System.Reflection.Assembly.GetEntryAssembly();
                        FileVersionInfo v = FileVersionInfo.GetVersionInfo(path.Location);
                        log.WriteLine(LogZeile("Version", v.FileVersion));
                        log.WriteLine(LogZeile("CommandLine", Environment.CommandLine));
                    }
                    catch { }
                    log.Flush();
                }
            }
            return true;
        }
        #endregion

        #region Alte Logfiles löschen
        private static void LoescheLogs()
        {
            LoescheLogs(GLOBAL_pfad, GLOBAL_DateiPrefix, GLOBAL_DateiEndung);
        }

        public static void LoescheLogs(string strPfad, string strDateiPrefix, string strDateiEndung)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // The lock is held only for the announcement line. The directory scan runs outside
                // the lock, and its messages are collected in sb and written as one block
                // afterwards.
                lock (o_lck)
                {
                    if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                    {
                        StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                        log.WriteLine(LogZeile("Meldung", "Lösche alte Logfiles..."));
                        log.Flush();
                    }
                }

                ClearOldLogs_Impl(sb, strPfad, strDateiPrefix, strDateiEndung);
                lock (o_lck)
                {
                    if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                    {
                        StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                        log.Write(sb);
                        log.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as a missing directory are logged rather than thrown, so Start still
                // returns normally.
                WriteError(e);
            }
        }

        /// <summary>
        /// Recognizes three name shapes after the prefix: exactly 8 characters (yyyyMMdd), more
        /// than 8 with an underscore (yyyyMMdd_N), and at least 11 starting with a dash
        /// (-yyyy-MM-dd). Other files in the directory are left alone.
        /// </summary>
        public static void ClearOldLogs_Impl(StringBuilder sb, string strPfad, string strDateiPrefix, string strDateiEndung)
        {
            string
                strDatum,
                strString,
                strBasename
            ;
            bool
                isDATE,
                isVariant,
                isMixed
            ;

            foreach (string strLogFilename in Directory.GetFiles(strPfad))
            {
                // Assumes strPfad is exactly the directory part of each path GetFiles returns,
                // trailing separator included. Otherwise the name starts with a separator, the
                // prefix test below fails, and the file is skipped.
                strBasename = strLogFilename.Substring(strPfad.Length);
                if (strBasename.StartsWith(strDateiPrefix) && strBasename.EndsWith(strDateiEndung))
                {
                    // Example: a file named prefix + 8 digits + "_2" + ".log" leaves the digits
                    // plus "_2" as strDatum. That counts as the variant shape, and the counter is
                    // ignored for the date.
                    strDatum = strBasename.Substring(strDateiPrefix.Length, strBasename.Length - strDateiPrefix.Length - strDateiEndung.Length);

                    // invariant date value generated with tag.ToString("u").Substring(0,10).Replace("-","");
                    isDATE = strDatum.Length == 8;

                    // old: variantLogname with _COUNTER suffix
                    isVariant = strDatum.Length > 8 && strDatum.Contains("_");

                    // older: YYYY-MM-DD as filename, no suffix
                    isMixed = strDatum.Length >= 11 && strDatum.StartsWith("-");

                    if (isDATE || isVariant || isMixed)
                    {
                        bool b = false;
                        DateTime alt = DateTime.MaxValue.AddYears(-1);

                        strString = strLogFilename;

                        // The date is rebuilt as day.month.year and parsed by DateTime.TryParse
                        // under the current culture; if parsing fails, b stays false and the file
                        // is kept. The plain and variant shapes read the year from positions 0-3,
                        // the month from 4-5 and the day from 6-7. The dash shape reads them from
                        // positions 1-4, 6-7 and 9-10.
                        if (isDATE || isVariant)
                            b = DateTime.TryParse($"{strDatum.Substring(6, 2)}.{strDatum.Substring(4, 2)}.{strDatum.Substring(0, 4)}", out alt);
                        else if (isMixed)
                            b = DateTime.TryParse($"{strDatum.Substring(9, 2)}.{strDatum.Substring(6, 2)}.{strDatum.Substring(1, 4)}", out alt);
                        else continue;

                        // KEEP_LOG_DURATION_DAYS Tage Aufbewahrungsfrist für LogFiles
                        if (b && alt.AddDays(KEEP_LOG_DURATION_DAYS).CompareTo(DateTime.Today) < 0)
                        {
                            // Reached when name date + KEEP_LOG_DURATION_DAYS is before today. A
                            // name date 31 days back gives yesterday and is deleted; one exactly
                            // 30 days back equals today and is kept. A failed delete is logged
                            // through WriteError, and the loop goes on with the next file.
                            try
                            {
                                File.Delete(strLogFilename);
                            }
                            catch (Exception ex2)
                            {
                                WriteError(ex2);
                            }

                            lock (o_lck)
                                sb.AppendLine(LogZeile("Meldung", $"Veraltete Logdatei '{strString}' erfolgreich gelöscht."));
                        }
                    }

                }
            }
        }

        #endregion

        #region Schreiben in die Logdatei
        /// <summary>
        /// Console output is split so that only the message text takes the optional color, while
        /// the prefix stays in the current color; ResetColor restores the color afterwards. The
        /// file line is written whether or not a console exists, and exceptions propagate to the
        /// caller.
        /// </summary>
        public static void WriteMessage(string typ, string fehler, ConsoleColor? color = null)
        {
            if(_bConsoleAvailable)
            {
                Console.Write(LogZeile(typ, fehler, true));
                if (color != null) Console.ForegroundColor = color.Value;
                Console.WriteLine(LogZeile(typ, fehler, false));
                if (color != null) Console.ResetColor();
            }

            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                {
                    StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                    log.WriteLine(LogZeile(typ, fehler));
                    log.Flush();
                }
            }
        }

        /// <summary>
        /// does not throw; any exception is swallowed.
        /// </summary>
        public static void TryWriteMessage(string typ, string fehler, ConsoleColor? color = null)
        {
            try { WriteMessage(typ, fehler, color); } catch { }
        }

        /// <summary>
        /// The console gets the bare text; the file gets a timestamped line tagged Fehlermeldung.
        /// </summary>
        public static void WriteError(string fehler)
        {
            if (_bConsoleAvailable)
            {
                Console.WriteLine(fehler);
            }

            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                {
                    StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                    log.WriteLine(LogZeile("Fehlermeldung", fehler));
                    log.Flush();
                }
            }
        }

        /// <summary>
        /// does not throw; any exception is swallowed.
        /// </summary>
        public static void TryWriteError(string fehler)
        {
            try { WriteError(fehler); } catch { }
        }

        /// <summary>
        /// Console and file both receive the multi-line text built by GetExceptionText.
        /// </summary>
        public static void WriteError(Exception e)
        {
            if (_bConsoleAvailable)
            {
                Console.WriteLine(GetExceptionText(e));
            }
            // If this call throws, the file entry below is not written.
            QUAVABEXSentry.LogExceptionV1Info(e);
            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite)
                {
                    StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                    log.Write(GetExceptionText(e));
                    log.Flush();
                }
            }

        }

        /// <summary>
        /// does not throw; any exception is swallowed.
        /// </summary>
        public static void TryWriteError(Exception e)
        {
            try { WriteError(e); } catch { }
        }

        /// <summary>
        /// The typ arguments contain "][" so that the brackets added by LogZeile yield nested tags,
        /// e.g. [Exception][Message]. The outer stack trace starts on its own line. Each inner
        /// exception down the chain adds one message line and one stack trace line.
        /// </summary>
        public static string GetExceptionText(Exception e)
        {
            StringBuilder s = new StringBuilder();

            s.AppendLine(LogZeile("Exception][Message", e.Message));
            s.AppendLine(LogZeile("Exception][StackTrace", $"\r\n{e.StackTrace}"));
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
                s.AppendLine(LogZeile("Exception][InnerException][Message", inner.Message));
                s.AppendLine(LogZeile("Exception][InnerException][StackTrace", inner.StackTrace));
            }

            return s.ToString();
        }
        #endregion

        #region Logdatei schliessen
        /// <summary>
        /// Writes the end line with PID and working set, then closes. Closing the writer also
        /// closes the shared stream. Setting the field to null makes later writes skip the file and
        /// makes a second Close do nothing.
        /// </summary>
        public static void Close()
        {
            lock (o_lck)
            {
                if (GLOBAL_logDatei != null)
                {
                    StreamWriter log = new StreamWriter(GLOBAL_logDatei);
                    log.WriteLine(LogZeile("Meldung", $"{GLOBAL_ProgrammName} beendet (PID={Process.GetCurrentProcess().Id}, MEM={Process.GetCurrentProcess().WorkingSet64})"));
                    log.Close();
                    GLOBAL_logDatei.Close();
                    GLOBAL_logDatei = null;
                }
            }
        }

        /// <summary>
        /// does not throw; any exception is swallowed.
        /// </summary>
        public static void TryClose()
        {
            try { Close(); } catch { }
        }
        #endregion

        #region LogZeilen- und Dateinamen erstellen
        /// <param name="bPrefixOrSuffix">- null: both Prefix and Suffix formatted string are produceed<br/>- true: only the Prefix<br/>- false: only the Suffix<br/></param>
        private static string LogZeile(string typ, string text, bool? bPrefixOrSuffix = null)
        {
            // Each line starts with [HH:mm:ss.fff][managed thread id][typ]: , e.g.
            // [14:03:07.512][5][Meldung]: text. The date appears only in the file name.
            DateTime t = DateTime.Now;
            string
                sTyp = $"[{t.ToString("HH:mm:ss.fff")}][{Thread.CurrentThread.ManagedThreadId}][{typ}]: ",
                sText = text
            ;
            // Comparing the nullable directly with true and then false lets null fall through to
            // the combined form.
            if (bPrefixOrSuffix == true) // Wichtig wegen .Value (auch bei Nullable-Bool)
                return sTyp;

            if (bPrefixOrSuffix == false)
                return sText;

            return $"{sTyp}{sText}";
        }
        /// <summary>
        /// Builds prefix + year + two-digit month + two-digit day + optional _counter + extension
        /// inside GLOBAL_pfad. For example, month 3, day 5 and instance 2 end in 0305_2.log, while
        /// instance 0 adds no suffix. GLOBAL_pfad is read on each call, so names follow a fallback
        /// to the temp folder.
        /// </summary>
        private static string LogName(DateTime tag, int instance = 0)
        {
            return
                 Path.Combine(GLOBAL_pfad,
                     $"{GLOBAL_dateiPrefix}{tag.Year}{tag.Month.ToString().PadLeft(2, '0')}{tag.Day.ToString().PadLeft(2, '0')}{((instance > 0) ? "_" + instance : "")}{GLOBAL_dateiEndung}");

        }
        #endregion

        /// <summary>
        /// Guards every access to GLOBAL_logDatei and the appends to sb. As a field initializer, it
        /// is set before the static constructor body runs.
        /// </summary>
        private static object o_lck = new object();
    }
}
