using System;
using System.Reflection;
using System.Windows.Forms;

using System.IO;
using System.Threading;

using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;

namespace ZaldeVan
{

    /// <summary>
    /// Klasse Logging, welche die logische Trennung fürs Logschreiben realisiert
    /// </summary>
    public static class Logging
    {
        private static bool _bConsoleAvailable;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Dateiprefix aller Logdateien
        /// </summary>
        private const string GLOBAL_dateiPrefix = "TORVANORConnect";
        private const string GLOBAL_ProgrammName = "ZaldeVan";

        private const bool bSoapExceptionHandling = false;

        /// <summary>
        /// Pfad, in welchem die Logdatei abgelegt werden soll
        /// </summary>
        private static string GLOBAL_pfad;

        /// <summary>
        /// Dateiendung für Logdatein
        /// </summary>
        private const string GLOBAL_dateiEndung = ".log";

        /// <summary>
        /// Wie lange soll eine Logdatei bestehen bleiben
        /// </summary>
        private const int KEEP_LOG_DURATION_DAYS = 10;

        /// <summary>
        /// FileStream intern, daran gehängt wird ein StreamWriter, der am Ende dann die resultierende Datei bekommen kann
        /// Vorteil an der Sache: Es darf auch auf eine Datei geschrieben werden, die von einer fremden Anwendung in Benutzung ist,
        /// falls dies aus Sicht des Betriebsystem prinzipiell möglich ist.
        /// </summary>
        private static FileStream GLOBAL_logDatei = null;

        /// <summary>
        /// Sperrobjekt, da mehrere Threads parallel Logausgaben generieren könnten
        /// </summary>
        private static object o_lck = new object();

        /// <summary>
        /// Statischer Konstruktor, der aufgerufen wird, wenn der statische Member der Klasse aufgerufen wird. 
        /// Bereitet die Logdateien vor, erstellt unter Umständen das Logverzeichnis
        /// </summary>
        static Logging()
        {
            _bConsoleAvailable = false;

            GLOBAL_pfad = "Log";
            // When the fixed folder is missing, the temp folder is used; the relative "Log" value
            // is always replaced in this constructor.
            if (Directory.Exists(@"C:\DorvaVia\Log"))
            {
                GLOBAL_pfad = @"C:\DorvaVia\Log\";
            }
            else
            {
                GLOBAL_pfad = GetTempPath();
            }

            // Console output happens only when the process has a console window at the time the
            // class is first used.
            if (GetConsoleWindow() != IntPtr.Zero)
                _bConsoleAvailable = true; 
        }

        static string GetTempPath()
        {
            // The trailing backslash keeps the value comparable with GLOBAL_pfad in OeffneLog.
            return Path.Combine(Path.GetTempPath(), "SMNW\\");
        }

        /// <summary>
        /// Property, um das vorher festgelegte Standardlogverzeichnis zu retourniere
        /// </summary>
        public static string GLOBAL_Pfad { get { return GLOBAL_pfad; } }

        /// <summary>
        /// Property für heutiges Datum Logdatei
        /// </summary>
        public static string GLOBAL_LogNameToday { get { return LogName(DateTime.Today); } }
        /// <summary>
        /// Property liefert den Dateiprefix für alle Logdateien zurück
        /// </summary>
        public static string GLOBAL_DateiPrefix { get { return GLOBAL_dateiPrefix; } }
        /// <summary>
        /// Property liefert die Dateiendung für alle Logdateien zurück
        /// </summary>
        public static string GLOBAL_DateiEndung { get { return GLOBAL_dateiEndung; } }

        /// <summary>
        /// Startet den Logbetrieb, in dem öffnet die Logdatei und löscht alte Logdateien.
        /// Hinweis: Am Anfang der Datei steht ein Hinweis auf die Versionsnummer.
        /// </summary>
        public static bool Start()
        {
            // The file must be open before old logs are cleared, otherwise the deletion messages
            // would have no target.
            if (OeffneLog() == false)
                return false;
            LoescheLogs();
            return true;
        }

        /// <summary>
        /// Legt das benötigte Logverzeichnis an, Öffnet die entsprechende Logdatei
        /// </summary>
        private static bool OeffneLog()
        {
            try
            {
                if (Directory.Exists(GLOBAL_pfad) == false)
                {
                    Directory.CreateDirectory(GLOBAL_pfad);
                }
            }
            catch
            {
                // If the directory cannot be created, the temp folder is used instead. That folder
                // is not created here, so a later open may still fail.
                GLOBAL_pfad = GetTempPath();
            }

            bool bOPENED = false;
            int instance = 0;
            string strLogPath = GLOBAL_LogNameToday;

            // The loop ends only when a file opens or an exception escapes; the temp switch can
            // happen at most once, but numbering has no upper bound.
            while (!bOPENED)
            {
                try
                {
                    // Logdatei anlegen
                    try
                    {
                        // Append keeps earlier runs of the same day in one file, and
                        // FileShare.Read lets other readers open the log while this process holds
                        // it for writing.
                        GLOBAL_logDatei = File.Open(strLogPath, FileMode.Append, FileAccess.Write, FileShare.Read);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // On an access denial the path switches once to the temp folder and the
                        // numbering restarts; if the temp folder is already in use, the exception
                        // propagates to the caller.
                        if (GLOBAL_pfad != GetTempPath())
                        {
                            GLOBAL_pfad = GetTempPath();
                            Directory.CreateDirectory(GLOBAL_pfad);
                            strLogPath = GLOBAL_LogNameToday;
                            instance = 0;
                            continue;
                        }
                        throw; 
                    }
                    bOPENED = true;
                }
                catch (IOException ex)
                {
                    // Only this HRESULT moves on to the next numbered file; any other IOException
                    // propagates, so Start does not return false for it.
                    if (Marshal.GetHRForException(ex) == -2147024864)
                    {
                        instance++;
                        // With instance 2 the name becomes prefix + yyyyMMdd + "_2" + ".log" in
                        // the current folder.
                        strLogPath = LogName(DateTime.Today, instance);
                        continue;
                    }
                    throw;                    
                }
            }

            // Versionsnummer in Logdatei schreiben (schreiben und nicht anschreiben, darum Filemode.Append)
            // Dabei setzen wir lock, da mehrere Threads parallel Logausgaben generieren könnten.
            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite == true)
                {
                    // The writer is not disposed, because disposing it would close the shared
                    // FileStream. Flush pushes the text to the stream instead.
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.WriteLine(LogZeile("Meldung", GLOBAL_ProgrammName + " gestartet (PID=" + Process.GetCurrentProcess().Id.ToString() + ")"));

                    // A missing entry assembly or missing version info must not stop logging, so
                    // such failures skip only the version and command-line lines.
                    try
                    {
                        // Hole die Versionsnummer aus dem gerade ausgeführtem Assembly heraus.
                        Assembly oAssembly = Assembly.GetEntryAssembly();
                        sw.WriteLine(LogZeile("Version", FileVersionInfo.GetVersionInfo(oAssembly.Location).FileVersion));
                        sw.WriteLine(LogZeile("CommandLine", Environment.CommandLine));
                    }
                    catch
                    {
                    }

                    sw.Flush();
                }
            }

            return true;
        }

        /// <summary>
        /// Löscht alle alten Logdateien, welche nach dem Standardlöschschema im Logverzeichnis standen
        /// </summary>
        private static void LoescheLogs()
        {
            LoescheLogs(GLOBAL_pfad, GLOBAL_DateiPrefix, GLOBAL_DateiEndung);
        }

        /// <summary>
        /// Löscht alle alten Logdateien mit dem angegebenen Prefix und der angegebenen Endung im Verzeichnis
        /// </summary>
        public static void LoescheLogs(string strPfad, string strDateiPrefix, string strDateiEndung)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                lock (o_lck)
                {
                    if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite == true)
                    {
                        StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                        sw.WriteLine(LogZeile("Meldung", "Lösche alte Logfiles..."));
                        sw.Flush();
                    }
                }
                // Deletion messages are collected in sb and written in one block afterwards, so
                // the lock is not held while files are deleted.
                ClearOldLogs_Impl(sb, strPfad, strDateiPrefix, strDateiEndung);

                lock (o_lck)
                {
                    if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite == true)
                    {
                        StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                        sw.Write(sb);
                        sw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
               // Errors from enumerating the folder are logged here and are not passed on, so
               // Start still returns true.
               WriteError(ex);
            }
        }

        /// <summary>
        /// Löschfunktion
        /// </summary>
        /// <param name="sb">Sammelt die Logzeilen zu den gelöschten Dateien</param>
        public static void ClearOldLogs_Impl(StringBuilder sb, string strPfad, string strDateiPrefix, string strDateiEndung)
        {
            string strAuswerteName;
            string strZugriff;

            foreach (var x in Directory.GetFiles(strPfad))
            {
                // The file name is cut off by the length of strPfad, so the paths returned must
                // begin with strPfad exactly as it was passed in.
                strZugriff = x.Substring(strPfad.Length);

                // Prüfung, ob immer noch richtiger Prefix und Endung
                if ((strZugriff.StartsWith(strDateiPrefix) && strZugriff.EndsWith(strDateiEndung)) == false)
                    continue;

                // This is the part between the prefix and the extension. For a plain daily file it
                // holds the eight digits yyyyMMdd.
                strAuswerteName = strZugriff.Substring(strDateiPrefix.Length, strZugriff.Length - strDateiPrefix.Length - strDateiEndung.Length);

                // Prüfung, im Namen irgendwas Logähnliches steht (Name muss mindestens das Datum enthalten, ansonsten übergehen)
                bool bTestDatumDefault = (strAuswerteName.Length == 8);
                // Names longer than eight characters count only if they contain an underscore,
                // which matches the numbered form written by LogName.
                bool bTestDatumOhneInstance = (strAuswerteName.Length > 8 && strAuswerteName.Contains("_") == true);
                // This handles a form that starts with "-". It reads year, month and day from
                // fixed offsets 1, 6 and 9, so it expects a separator character between the parts.
                bool bTestDatumMitSerialnummer = (strAuswerteName.Length >= 11 && strAuswerteName.StartsWith("-"));

                if (bTestDatumDefault == false &&
                        bTestDatumOhneInstance == false &&
                        bTestDatumMitSerialnummer == false)
                {
                    continue;
                }

                // Prüfung, im Name irgendwann das Datum steht
                bool bParsed = false;
                DateTime dtdateinameGefunden = DateTime.MaxValue.AddYears(-1);

                if (bTestDatumDefault == true ||
                    bTestDatumOhneInstance == true)
                {
                    // sonst Umwandlung in DateTime
                    bParsed = DateTime.TryParse(strAuswerteName.Substring(6, 2) + "." + strAuswerteName.Substring(4, 2) + "." + strAuswerteName.Substring(0, 4), out dtdateinameGefunden);
                }
                else if (bTestDatumMitSerialnummer == true)
                {
                    // sonst Umwandlung in DateTime
                    bParsed = DateTime.TryParse(strAuswerteName.Substring(9, 2) + "." + strAuswerteName.Substring(6, 2) + "." + strAuswerteName.Substring(1, 4), out dtdateinameGefunden);
                }

                if (bParsed == true)
                {
                    // Prüfung, ob das Datum mehr als x Tage zurückliegt
                    if (dtdateinameGefunden.AddDays(KEEP_LOG_DURATION_DAYS).CompareTo(DateTime.Today) < 0)
                    {
                        try
                        {
                            File.Delete(x);
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex);
                        }

                        lock (o_lck)
                        {
                            sb.AppendLine(LogZeile("Meldung", string.Format("Veraltete Logdatei '{0}' erfolgreich gelöscht.", x)));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Schreibt 'normale' Meldungen in die Konsole (falls vorhanden) und in die Logdatei
        /// </summary>        
        public static void WriteMessage(string typ, string fehler)
        {
            if (_bConsoleAvailable)
            {                
                Console.WriteLine(LogZeile(typ, fehler));
            }

            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite == true)
                {
                    // Every call creates a new writer on the same stream under the lock, so lines
                    // from several threads do not interleave.
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.WriteLine(LogZeile(typ, fehler));
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Schreibt 'normale' Meldungen, Fehler beim Schreiben werden ignoriert
        /// </summary>        
        public static void TryWriteMessage(string typ, string fehler)
        {
            try
            {
                WriteMessage(typ, fehler);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Schreibt Fehlermeldungen in die Konsole (falls vorhanden) und in die Logdatei
        /// </summary>        
        public static void WriteError(string fehler)
        {
            if (_bConsoleAvailable)
                Console.WriteLine(fehler);
            
            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite == true)
                {
                    // Only the message goes to the console, while the file line also gets the
                    // timestamp, thread and type prefix.
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.WriteLine(LogZeile("Fehlermeldung", fehler));
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Schreibt Fehlermeldungen, Fehler beim Schreiben werden ignoriert
        /// </summary>        
        public static void TryWriteError(string fehler)
        {
            try
            {
                WriteError(fehler);
            }
            catch
            {

            }
        }   

        /// <summary>
        /// Eine Abstraktionsschicht für Schreibprozesse
        /// Wichtige Änderung bei dieser Version: Bricht nicht mehr den Process ab, die
        /// aufrufende Methode entscheidet selbst, was zu tun ist.
        /// Methode ist normalerweise die eigentlich anzuwendende Methode, ewtl. muss noch 
        /// Programmabbruch gemacht werden
        /// </summary>
        /// <param name="e">Aufgetretener Fehler</param>
        public static void WriteError(Exception e)
        {
            if (_bConsoleAvailable)            
                Console.WriteLine(GetExceptionText(e));

            lock (o_lck)
            {
                if (GLOBAL_logDatei != null && GLOBAL_logDatei.CanWrite == true)
                {
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.Write(GetExceptionText(e));
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Eine Abstraktionsschicht für Schreibprozesse
        /// Wichtige Änderung bei dieser Version: Bricht nicht mehr den Process ab, die
        /// aufrufende Methode entscheidet selbst, was zu tun ist.
        /// Methode ist normalerweise die eigentlich anzuwendende Methode, ewtl. muss noch 
        /// Programmabbruch gemacht werden
        /// </summary>
        /// <param name="e">Aufgetretener Fehler</param>
        public static void TryWriteError(Exception e)
        {
            try
            {
                WriteError(e);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Generiert in einer Methode aus der Exceptionklasse eine Zeichnekette mit topdown
        /// alle wichtigen Informationen
        /// </summary>
        /// <param name="e">Exception</param>
        /// <returns>Exception auf einer Zeichenkette</returns>
        public static string GetExceptionText(Exception e)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(LogZeile("Exception][Message", e.Message));
            // The leading line break puts the stack trace below the header, not beside it.
            sb.AppendLine(LogZeile("Exception][StackTrace", "\r\n" + e.StackTrace));

            Exception inner = e.InnerException;

            //solange inner nicht null ist, soll weiter nachgeschaut werden
            while (inner != null)
            {
                sb.AppendLine(LogZeile("Exception][InnerException][Message", inner.Message));
                sb.AppendLine(LogZeile("Exception][InnerException][StackTrace", inner.StackTrace));

                inner = inner.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Schließt das aktuell offende Logfile aus (wird normalerweise vom Programm selbst nicht benötigt)
        /// </summary>
        public static void Close()
        {
            lock (o_lck)
            {
                if (GLOBAL_logDatei != null)
                {
                    //Logdateiende schreiben
                    StreamWriter sw = new StreamWriter(GLOBAL_logDatei);
                    sw.WriteLine(LogZeile("Meldung", GLOBAL_ProgrammName + " beendet (PID=" + Process.GetCurrentProcess().Id.ToString() + ", MEM=" + Process.GetCurrentProcess().WorkingSet64.ToString() + ")"));
                    // Closing the writer also closes the FileStream, so the following Close has no
                    // further effect. Setting the field to null makes later writes do nothing
                    // until the file is opened again.
                    sw.Close();
                    GLOBAL_logDatei.Close();
                    GLOBAL_logDatei = null;
                }
            }
        }

        public static void TryClose()
        {
            try
            {
                Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Kleiner Wrapper, um die Formatierung einer Logzeile möglichst in einer Methode zu kapseln
        /// </summary>
        private static string LogZeile(string typ, string text)
        {
            DateTime dt = DateTime.Now;

            // The line holds the time to milliseconds, the managed thread id and the type, for
            // example "[14:02:07.015][5][Meldung]: text".
            return "[" + dt.ToString("HH:mm:ss.fff") + "]" + "[" + Thread.CurrentThread.ManagedThreadId.ToString() + "]" + "[" + typ + "]: " + text;
        }

        /// <summary>
        /// Hilfsmethode, um aus einem beliebigen Datum einen Logdateinamen zu erstellen
        /// </summary>        
        private static string LogName(DateTime tag, int instance = 0)
        {
            // Month and day are padded to two digits, so day 5 of month 3 gives "0305". This keeps
            // the date part exactly eight characters, as ClearOldLogs_Impl expects.
            string logName = GLOBAL_dateiPrefix + tag.Year.ToString() + tag.Month.ToString().PadLeft(2, '0') + tag.Day.ToString().PadLeft(2, '0')
                                + (instance > 0 ? "_" + instance.ToString() : "")
                                + GLOBAL_dateiEndung;

            // The name depends on GLOBAL_pfad at call time, so it changes after a fallback to the
            // temp folder.
            return Path.Combine(GLOBAL_pfad, logName);
        }

    }
}
