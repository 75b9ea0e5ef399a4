/*
 * Sets up and drives Sentry error reporting for the host process. InitSentryV3, which V1 and V2
 * wrap, runs under a lock and does nothing if Sentry is already active. It hooks an assembly
 * resolver, loads registry settings into the shared _infos, and picks the release and environment
 * from the process, machine and domain. It also registers a before-send filter that drops known
 * noisy exceptions and repeats. LogExceptionV1 and its variants capture an exception with
 * registry-based scope tags. They then block for up to 2.5 seconds while the queue is flushed.
 * Shutdown disposes the SDK so that init can run again.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Sentry;
using Sentry.Extensibility;
using Microsoft.Win32;

namespace DAL
{
    public static class QUAVABEXSentry
    {
        /// <summary>
        /// Shared by every method and by the nested AIT2ErrInfos. They stay null until InitSentryV3
        /// stores them, so log output before init is silently lost.
        /// </summary>
        private static Action<string> _logDebug;
        private static Action<string> _logInfo;
        private static Action<string> _logWarning;
        private static Action<string> _logErrorOrFatal;

        /// <summary>
        /// Folder of this assembly, where Current_AssemblyResolve looks for missing assemblies.
        /// While it is null, the resolver returns null.
        /// </summary>
        private static string _SentryDllLocation = null;

        /// <summary>
        /// Handle returned by SentrySdk.Init. A non-null value makes InitSentryV3 return early, and
        /// Shutdown disposes it and clears it. Both happen under _activeSentryLck.
        /// </summary>
        private static IDisposable _activeSentry;
        private static readonly object _activeSentryLck = new object();

        /// <summary>
        /// Registry settings, created once by DoInitInfos. They are read by the before-send filter,
        /// by scope configuration and by each capture.
        /// </summary>
        private static AIT2ErrInfos _infos = null;

        /// <summary>
        /// State for repeat detection, guarded by lck_SkipException. Each dropped repeat moves
        /// _lastExDt forward, so a steady stream of identical exceptions less than 15 seconds apart
        /// stays suppressed for as long as it continues.
        /// </summary>
        private static object lck_SkipException = new object();
        private static DateTime _lastExDt = DateTime.Now.AddDays(-1);
        private static Exception _lastEx = null;

        /// <summary>
        /// kernel32 entry points for loading a native library and looking up an exported function
        /// by name, using ANSI strings.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr hmodule, string procName);

        /// <summary>
        /// Native function signatures: this one uses stdcall with two ANSI string arguments, and
        /// the ones below use cdecl.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void AIT2ERR_SetTag([MarshalAs(UnmanagedType.LPStr)]string szTag, [MarshalAs(UnmanagedType.LPStr)]string szValue);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InitAIT2Err_RO();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void TestSentryCrash_RO();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GetERTest();



        /// <summary>
        /// Sends all four levels to the same callback.
        /// </summary>
        public static string InitSentryV1(Action<string> log)
        {
            return InitSentryV2(log,log,log,log);
        }

        /// <summary>
        /// Keeps the SDK's default shutdown timeout and leaves capture of AppDomain unhandled
        /// exceptions switched on.
        /// </summary>
        public static string InitSentryV2(Action<string> logDebug, Action<string> logInfo, Action<string> logWarning, Action<string> logErrorOrFatal)
        {
            return InitSentryV3(logDebug, logInfo, logWarning, logErrorOrFatal, null,true,false);
        }
            

        /// <summary>
        /// Returns a multi-line text of what happened during init. The text is
        /// "SentryAlreadyInited" when Sentry is active, and a disabled notice when the registry
        /// turns reporting off. The disabled notice is returned before the closing logDebug call,
        /// so it is not logged.
        /// </summary>
        public static string InitSentryV3(Action<string> logDebug, Action<string> logInfo, Action<string> logWarning, Action<string> logErrorOrFatal, TimeSpan? shutdownTimeout, bool withUnhandledIntegration, bool withUnobservedTaskExIntegration)
        {
            // Serialises init with Shutdown and with other init calls, so only one caller can
            // create _activeSentry.
            lock (_activeSentryLck)
            {
                if (_activeSentry != null)
                {
                    return "SentryAlreadyInited";
                }
                // Stored before the try block, so the resolver, DoInitInfos and the catch handler
                // below can already log.
                _logDebug = logDebug;
                _logInfo = logInfo;
                _logWarning = logWarning;
                _logErrorOrFatal = logErrorOrFatal;
                System.Text.StringBuilder sbLog = new System.Text.StringBuilder();
                try
                {
                    var currentDomain = AppDomain.CurrentDomain;
                    var currentAsm = System.Reflection.Assembly.GetExecutingAssembly();
                    if (currentAsm != null)
                    {
                        _SentryDllLocation = System.IO.Path.GetDirectoryName(currentAsm.Location);
                    }
                    // From here on, assemblies the runtime cannot locate are looked for next to
                    // this assembly.
                    currentDomain.AssemblyResolve += Current_AssemblyResolve;

                    DoInitInfos();

                    // Returns without initialising the SDK, so _activeSentry stays null and a
                    // later call runs this whole setup again.
                    if (_infos.bERDisabled)
                    {
                        return "Sentry Disabled by ERDisabled Registry Key";
                    }

                    // This assignment replaces the process-wide protocol setting, affecting every
                    // ServicePointManager-based connection in the process, not only Sentry's.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;


                    string channel = "";
                    bool bKnown = false;
                    // Any one of three things marks a development install: a non-zero test-system
                    // value, this machine name, or this user domain. The names are compared
                    // case-insensitively.
                    bKnown |= _infos.lERTestsystem != 0L;
                    bKnown |= (string.Compare("ait2demo",Environment.MachineName,true) == 0);
                    bKnown |= (string.Compare("prirenex", Environment.UserDomainName, true) == 0);

                    string sKey = "https://SENTRY_PUBLIC_KEY@er.example/1";

                    // Lower-case process name plus ".exe", used below to choose the application
                    // part of the environment name.
                    string exeName = Process.GetCurrentProcess().ProcessName.ToLower() + ".exe";
                    bool bInComServer;
                    try
                    {
                        bInComServer = new StackTrace().GetFrames().ToList().Any(e => e.GetMethod().DeclaringType.FullName.ToLower().Contains("aitcomsvrbase"));
                    }
                    catch { }

                    // For example, a run on a machine named "AIT2DEMO" gets channel "Dev.", and
                    // any other unmatched machine gets "Prod.".
                    if (bKnown)
                    {
                        channel = "Dev.";
                    }
                    else
                    {
                        channel = "Prod.";
                    }

                    _activeSentry = SentrySdk.Init(o =>
                    {
                        // A proxy is set only when the registry holds a non-blank address;
                        // otherwise the SDK's default connection is used.
                        o.HttpProxy = string.IsNullOrWhiteSpace(_infos.szERProxy) ? null : new System.Net.WebProxy(_infos.szERProxy);

                        string versionNum = Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;

                        string app = "TORVANOR";
                        // Both UI executable names map to "TORVANOR.UI" and the service maps to
                        // "TORVANOR.SVC". Any other executable keeps "TORVANOR".
                        if (exeName == "ait2 suchtmittelnachweis.exe" || exeName == "ait2 suchtmittelnachweis32.exe")
                        {
                            app = "TORVANOR.UI";
                        }
                        else if (exeName == "suchtmittelnachweisservice.exe")
                        {
                            app = "TORVANOR.SVC";
                        }

                        o.Release = "TORVANOR@" + versionNum;
                        // For example "Prod." + "TORVANOR.SVC" gives the environment
                        // "Prod.TORVANOR.SVC".
                        o.Environment = channel + app;
                        // DSN stands for Data Source Name.
                        o.Dsn = sKey;
                        // A sample rate of 1 keeps every event, so the filter below is the only
                        // thing that drops events.
                        o.SampleRate = 1f;

                            // With Debug on, the SDK writes its diagnostics through the custom
                            // logger. Its Debug minimum lets every diagnostic level reach the
                            // callbacks.
                            o.Debug = true;
                        o.DiagnosticLogger = new QUAVABEXCustom_DiagnosticLogger(_logDebug, _logInfo, _logWarning, _logErrorOrFatal, SentryLevel.Debug);
                        // When the value is null, the SDK's default shutdown timeout applies.
                        if (shutdownTimeout != null)
                        {
                            o.ShutdownTimeout = (TimeSpan)shutdownTimeout;
                        }

                        // Enable Global Mode since this is a client app
                        o.AutoSessionTracking = true;
                        o.IsGlobalModeEnabled = true;

                        if (!withUnhandledIntegration)
                        {
                            o.DisableAppDomainUnhandledExceptionCapture();
                        }

                        // Runs for each outgoing event, and returning null discards it. Repeat
                        // detection is active here, so even exceptions passed through
                        // LogExceptionV1Impl can still be dropped as repeats. The two tags are set
                        // at send time and reflect the moment of sending. For example, 90.6
                        // minutes since Start rounds to "91", and 0.3 minutes rounds to 0 and is
                        // raised to "1".
                        o.SetBeforeSend((SentryEvent sentryEvent) =>
                        {

                            // Events without an exception pass a null here. The filter then keeps
                            // them, and null becomes the new reference for repeat detection.
                            if (QUAVABEXSentry.CheckSkipException(sentryEvent.Exception,true))
                            {
                                _logInfo?.Invoke("QUAVABEXSentry.BeforeSend skipped Exception");
                                return null;
                            }
                            else
                            {
                                if (_infos != null)
                                {
                                    sentryEvent.SetTag("ait2.minutesrunning", Math.Max(Math.Round((DateTime.Now - _infos.Start).TotalMinutes, 0), 1).ToString());
                                }
                                sentryEvent.SetTag("ait2.hourofday", DateTime.Now.Hour.ToString());

                                return sentryEvent;
                            }
                        });
                    });
                    // Applies the registry tags to the global scope once. _infos is already loaded
                    // here because DoInitInfos ran above.
                    SentrySdk.ConfigureScope(scope => 
                    {
                            _infos?.ConfigureScope(scope);

                        }
                    );
                    // Ended by DeInitSentryV1 with status Exited.
                    SentrySdk.StartSession();
                    sbLog.AppendLine("Sentry StartSession Done!");
                    LogInfoAndSB(sbLog, "Sentry Initialisierung ohne besondere Vorkommnisse abgeschlossen!");
                }
                catch (Exception e)
                {
                    // Any failure during init is caught and reported in the returned text. If
                    // SentrySdk.Init itself threw, _activeSentry is still null.
                    LogErrorAndSB(sbLog, "Sentry Initialisierung fehlerhaft: " + e.ToString());
                }

                string ret = sbLog.ToString();
                if (logDebug != null)
                {
                    logDebug(ret);
                }
                return ret;
            }
        }

        /// <summary>
        /// Writes a line both to the matching callback and to the text that InitSentryV3 returns.
        /// </summary>
        private static void LogInfoAndSB(System.Text.StringBuilder sbLog, string text)
        {
            _logInfo?.Invoke(text);
            sbLog.AppendLine(text);
        }

        private static void LogErrorAndSB(System.Text.StringBuilder sbLog, string text)
        {
            _logErrorOrFatal?.Invoke(text);
            sbLog.AppendLine(text);
        }


        /// <summary>
        /// Only ends the current session with status Exited; the SDK stays initialised until
        /// Shutdown is called.
        /// </summary>
        public static string DeInitSentryV1()
        {
            SentrySdk.EndSession(SessionEndStatus.Exited);
            return "OK";
        }

        /// <summary>
        /// Returns true when the exception should not be reported. With bDupCheck, a kept exception
        /// becomes the new reference for repeat detection. Monitor locks are re-entrant, so the
        /// nested call for inner exceptions does not block. Any error inside the check is logged
        /// and gives false, so the event is still sent.
        /// </summary>
        private static bool CheckSkipException(Exception ex, bool bDupCheck)
        {
            try
            {
                lock (lck_SkipException)
                {
                    bool bRet = CheckSkipExceptionImpl(ex, bDupCheck);
                    if ((!bRet) && bDupCheck)
                    {
                        _lastEx = ex;
                        _lastExDt = DateTime.Now;
                    }
                    return bRet;
                }
            }
            catch (Exception e)
            {
                _logErrorOrFatal?.Invoke("CheckSkipException hat einen Fehler verursacht: " + e.ToString());
            }
            return false;
        }

        /// <summary>
        /// First checks for a repeat of the last reported exception, then applies a fixed list of
        /// skip rules, and finally recurses into the inner exception. Two exceptions count as equal
        /// when they have the same exact type and the same ToString text, which covers the message,
        /// the stack trace and any inner exceptions.
        /// </summary>
        private static bool CheckSkipExceptionImpl(Exception ex, bool bDupCheck)
        {
            Exception curEx = ex;
            if (bDupCheck)
            {
                var pLast = _lastEx;
                if ((pLast != null) && (curEx != null))
                {
                    if (curEx.GetType() == pLast.GetType())
                    {
                        if (curEx.ToString() == pLast.ToString())
                        {
                            //last exception is same type, same message, same stacktrace ..
                            string exType = curEx.GetType().ToString();
                            // For example, with identical exceptions at 10:00:00 and 10:00:10, the
                            // second is dropped and the window restarts at 10:00:10. A third one
                            // at 10:00:30 is outside the window and goes on to the rules below.
                            if (_lastExDt > DateTime.Now.AddSeconds(-15))
                            {
                                //and in timewindow
                                _logDebug?.Invoke("CheckSkipException.SameAsLast.ExTyp: " + exType);
                                _logDebug?.Invoke("CheckSkipException.SameAsLastMessage: " + curEx.Message);
                                _logDebug?.Invoke("CheckSkipException.SameAsLastStacktrace: " + curEx.StackTrace);
                                _lastExDt = DateTime.Now;
                                return true;
                            }
                            else
                            {
                                _logDebug?.Invoke("CheckSkipException.SameAsLast.OutsideTimeWindow: " + exType);
                            }
                        }
                    }
                }
            }

            // A null exception skips every rule and gives false.
            if (curEx != null)
            {
                string exType = curEx.GetType().ToString();
                _logDebug?.Invoke("CheckSkipException.ExTyp: " + exType);
                _logDebug?.Invoke("CheckSkipException.Message: " + curEx.Message);
                _logDebug?.Invoke("CheckSkipException.Stacktrace: " + curEx.StackTrace);
                    
                    
                    
                    
                    
                    
                    // Compares the exact runtime type by its full name, so this file needs no
                    // reference to those assemblies and subclasses never match.
                    if (curEx.GetType().ToString() == "System.Threading.Tasks.TaskCanceledException")
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 100");
                    return true;
                }


                    // These four SqlException rules match German message texts only, so the same
                    // errors reported in another language are not skipped.
                    if (curEx.GetType().ToString() == "System.Data.SqlClient.SqlException")
                {
                        if (curEx.Message?.Contains("Netzwerkbezogener oder instanzspezifischer Fehler beim Herstellen einer Verbindung mit SQL Server") ?? false)
                        {
                            _logDebug?.Invoke("CheckSkipException -> true, Pos 200");
                            return true;
                        }
                    }
                if (curEx.GetType().ToString() == "System.Data.SqlClient.SqlException")
                {
                    if (curEx.Message?.Contains("Es konnte eine Verbindung mit dem Server hergestellt werden, doch während des Anmeldevorgangs trat ein Fehler auf.") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 201");
                        return true;
                    }
                }
                if (curEx.GetType().ToString() == "System.Data.SqlClient.SqlException")
                {
                    if (curEx.Message?.Contains("SHUTDOWN ist in Bearbeitung.") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 202");
                        return true;
                    }
                }
                if (curEx.GetType().ToString() == "System.Data.SqlClient.SqlException")
                {
                    if (curEx.Message?.Contains("Fehler auf Übertragungsebene beim Empfang von Ergebnissen vom Server.") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 203");
                        return true;
                    }
                }



                // The card-reader rules below require the method name in the stack trace and the
                // code in either the message or the stack trace.
                if (CheckMessage(curEx, "CardReaderBase.StatusPostV1", "CA-02200"))
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 300");
                    return true;
                }
                    if (CheckMessage(curEx, "CardReaderBase.StatusPostV1", "CA-02002"))
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 301");
                    return true;
                }
                    if (CheckMessage(curEx, "CardReaderBase.StatusPostV1", "CA-02110"))
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 302");
                    return true;
                }



                    // This rule skips any exception whose stack trace mentions StatusPostV2 and
                    // also contains "403" anywhere.
                    if (curEx.StackTrace?.Contains("CardReaderBase.StatusPostV2") ?? false)
                {
                    if (curEx.StackTrace?.Contains("403") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 400");
                        return true;
                    }
                }


                if (CheckMessage(curEx, "CardReaderBase.StatusPostV2", "GN-54000"))
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 500");
                    return true;
                }

                if (CheckMessage(curEx, "CardReaderBase.StatusPostV2", "GN-13000"))
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 501");
                    return true;
                }

                // Matches the text in either the stack trace or the message.
                if (curEx.GetType().ToString() == "System.ServiceModel.CommunicationException")
                {
                    if ((curEx.StackTrace?.Contains("Test closed connection") ?? false) ||
                        (curEx.Message?.Contains("Test closed connection") ?? false))
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 600");
                        return true;

                    }
                }

                // These three rules skip communication failures whose message names that host.
                if (curEx.GetType().ToString() == "System.ServiceModel.CommunicationException")
                {
                    if (curEx.Message?.Contains("sozialversicherung.at") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 601");
                        return true;

                    }
                }
                if (curEx.GetType().ToString() == "System.ServiceModel.CommunicationObjectAbortedException")
                {
                    if (curEx.Message?.Contains("sozialversicherung.at") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 602");
                        return true;

                    }
                }
                if (curEx.GetType().ToString() == "System.ServiceModel.EndpointNotFoundException")
                {
                    if (curEx.Message?.Contains("sozialversicherung.at") ?? false)
                    {
                        _logDebug?.Invoke("CheckSkipException -> true, Pos 603");
                        return true;
                    }
                }

                // Only reached when no rule matched the outer exception, and the inner result is
                // then returned as the final answer. This walks the whole InnerException chain, so
                // a wrapped exception that matches a rule is skipped too. For an
                // AggregateException, only its first inner exception is checked.
                if (curEx.InnerException != null)
                {
                    _logDebug?.Invoke("CheckSkipException -> true, Pos 700");
                    return CheckSkipException(curEx.InnerException,bDupCheck);
                }
            }
            _logDebug?.Invoke("CheckSkipException -> false");
            return false;
        }

        /// <summary>
        /// Both conditions must hold. For example, a stack trace with "CardReaderBase.StatusPostV1"
        /// and a message containing "CA-02002" gives true, while the code without the method name
        /// in the stack trace gives false.
        /// </summary>
        private static bool CheckMessage(Exception ex2Check, string strSearchInStackTrace, string strSearchInStackTraceOrMessage)
        {
            if (ex2Check.StackTrace?.Contains(strSearchInStackTrace) ?? false)
            {
                if (ex2Check.Message?.Contains(strSearchInStackTraceOrMessage) ?? false)
                {
                    return true;
                }
                if (ex2Check.StackTrace?.Contains(strSearchInStackTraceOrMessage) ?? false)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Settings read from the registry, always through the 32-bit view. For most values, the
        /// current user's entry wins over the machine entry. After a failed read, properties keep
        /// their defaults (0, null, false).
        /// </summary>
        public class AIT2ErrInfos
        {
            private const string AIT2ERR_REG_VALUE_ERTEST = "ERTest";
            private const string AIT2ERR_REG_VALUE_ERDISABLED = "ERDisabled";
            private const string AIT2ERR_REG_VALUE_ERPROXY = "ERProxy";
            private const string AIT2ERR_REG_VALUE_BETRIEBSNUMMER = "Betriebsnummer";
            private const string AIT2ERR_REG_VALUE_BETRIEBSNAME = "Betriebsname";
            private const string AIT2ERR_REG_VALUE_APOTHEKER = "Apotheker";
            private const string AIT2ERR_REG_VALUE_TESTSYSTEM = "ERTestsystem";
            private const string AIT2ERR_REG_VALUE_ERDEBUG = "ERDebug";
            private const string AIT2ERR_REG_KEY = @"Software\BralaVik Apotheker-AG\AIT2";

            public static bool IsERTestSetV1()
            {
                try
                {
                    // The 32-bit registry view means a 64-bit process reads the same values a
                    // 32-bit process would.
                    using (RegistryKey userKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(AIT2ERR_REG_KEY))
                    {
                        if (userKey != null)
                        {
                            // Only DWORD values come back as int. A string or QWORD value becomes
                            // null here and counts as not set.
                            int? ert32 = userKey?.GetValue(AIT2ERR_REG_VALUE_ERTEST) as int?;
                            if ((ert32 != null) && (ert32 != 0))
                            {
                                return true;
                            }
                        }

                        // Checked even when the user key is missing; a null key inside using is
                        // allowed.
                        using (RegistryKey machKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(AIT2ERR_REG_KEY))
                        {
                            if (machKey != null)
                            {
                                int? ert32 = machKey?.GetValue(AIT2ERR_REG_VALUE_ERTEST) as int?;
                                if ((ert32 != null) && (ert32 != 0))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logWarning?.Invoke("IsERTestSetV1: " + e.ToString());
                }
                return false;
            }
            /// <summary>
            /// Any non-zero ERDisabled value in either hive stops reading at once, and Load then
            /// sets nothing else. Exceptions are swallowed, so the properties read so far keep
            /// their values and the rest stay at their defaults.
            /// </summary>
            public void Load() {
                try
                {
                    using (RegistryKey userKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(AIT2ERR_REG_KEY))
                    {
                        using (RegistryKey machKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(AIT2ERR_REG_KEY))
                        {
                            object obj = null;

                            obj = userKey?.GetValue(AIT2ERR_REG_VALUE_ERDISABLED);
                            if (obj is int) {
								bERDisabled |= ((int)obj != 0);
							}
							if (bERDisabled)
							{
								return;
							}

							obj = machKey?.GetValue(AIT2ERR_REG_VALUE_ERDISABLED);
                            if (obj is int)
                            {
                                bERDisabled |= ((int)obj != 0);
                            }
							if (bERDisabled)
							{
								return;
							}

							obj = userKey?.GetValue(AIT2ERR_REG_VALUE_BETRIEBSNUMMER);
                            // The machine value is used only when the user value is absent, not
                            // when it has the wrong type. For example, a user string "123" blocks
                            // the machine lookup and leaves the number at 0.
                            if (obj == null)
                            {
                                obj = machKey?.GetValue(AIT2ERR_REG_VALUE_BETRIEBSNUMMER);
                            }
                            if (obj is int)
                            {
                                lBetriebsNummer = (int)obj;
                            }

                            obj = userKey?.GetValue(AIT2ERR_REG_VALUE_BETRIEBSNAME);
                            if (obj == null)
                            {
                                obj = machKey?.GetValue(AIT2ERR_REG_VALUE_BETRIEBSNAME);
                            }
                            if (obj is string)
                            {
                                szBetriebsname = (string)obj;
                            }

                            obj = userKey?.GetValue(AIT2ERR_REG_VALUE_APOTHEKER);
                            if (obj == null)
                            {
                                obj = machKey?.GetValue(AIT2ERR_REG_VALUE_APOTHEKER);
                            }
                            if (obj is string)
                            {
                                szApotheker = (string)obj;
                            }

                            obj = userKey?.GetValue(AIT2ERR_REG_VALUE_ERDEBUG);
                            if (obj == null)
                            {
                                obj = machKey?.GetValue(AIT2ERR_REG_VALUE_ERDEBUG);
                            }
                            if (obj is int)
                            {
                                lERDebug = (int)obj;
                            }

                            obj = userKey?.GetValue(AIT2ERR_REG_VALUE_ERPROXY);
                            if (obj == null)
                            {
                                obj = machKey?.GetValue(AIT2ERR_REG_VALUE_ERPROXY);
                            }
                            if (obj is string)
                            {
                                szERProxy = (string)obj;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            public long lBetriebsNummer { get; set; }
            public long lERTestsystem { get; set; }
            public long lERDebug { get; set; }
            public string szBetriebsname { get; set; }
            public string szApotheker { get; set; }
            public bool bERDisabled { get; set; }
            public string szERProxy { get; set; }
            /// <summary>
            /// Set when the instance is created, which happens on the first DoInitInfos call. The
            /// "minutes running" tags count from then, not from process start.
            /// </summary>
            public DateTime Start { get; private set; } = DateTime.Now;
            public string TargetFramework { get; internal set; }
            public string RuntimeFramework { get; internal set; }

            /// <summary>
            /// Called once on the global scope at init and again on each capture's scope. Version,
            /// node and process are looked up on every call.
            /// </summary>
            public void ConfigureScope(Scope scope)
            {
                _logDebug?.Invoke("called ConfigureScope");
                var pInfos = this;
                scope.SetTag("ait2.betrieb", pInfos.szBetriebsname);
                scope.SetTag("ait2.apotheker", pInfos.szApotheker);

                scope.SetTag("ait2.betriebsnummer", pInfos.lBetriebsNummer.ToString());
                scope.SetTag("ait2.version", Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion);
                scope.SetTag("ait2.node", Environment.MachineName);
                scope.SetTag("ait2.process", Process.GetCurrentProcess().ProcessName.ToLower() + ".exe");

                scope.SetTag("ait2.minutesrunning", Math.Max(Math.Round((DateTime.Now - pInfos.Start).TotalMinutes,0),1).ToString());
                scope.SetTag("ait2.hourofday", DateTime.Now.Hour.ToString());

                // The framework tags are added only when those values have been set.
                if (!string.IsNullOrEmpty(pInfos.TargetFramework))
                {
                    scope.SetTag("ait2.targetframework", pInfos.TargetFramework);
                }
                if (!string.IsNullOrEmpty(pInfos.RuntimeFramework))
                {
                    scope.SetTag("ait2.runtimeframework", pInfos.RuntimeFramework);
                }

                // In a capture, LogExceptionV1Impl sets the level again after this call, so its
                // requested level wins.
                scope.Level = SentryLevel.Error;
            }
		}

        /// <summary>
        /// Reports at Warning level.
        /// </summary>
        public static void LogExceptionV1(Exception ex)
        {
            LogExceptionV1Impl(ex,SentryLevel.Warning);
        }

        public static void LogExceptionV1Info(Exception ex)
        {
            //Warning ist default .. in Quellcode lassen und Impl..
            LogExceptionV1Impl(ex, SentryLevel.Info);
        }

        public static void LogExceptionV1Debug(Exception ex)
        {
            //Warning ist default .. in Quellcode lassen und Impl..
            LogExceptionV1Impl(ex, SentryLevel.Debug);
        }

        /// <summary>
        /// Serialises CaptureException calls from different threads.
        /// </summary>
        private static object lck_logex = new object();
        private static void LogExceptionV1Impl(Exception ex, SentryLevel lev)
        {
            _logErrorOrFatal?.Invoke("QUAVABEXSentry.LogExceptionV1Impl ... " + lev.ToString());

            // Levels below Error are checked against the skip rules here, without repeat
            // detection, so this check never updates _lastEx. Error-level captures go straight to
            // the SDK. The before-send filter still checks all of them with repeat detection.
            if (lev < SentryLevel.Error)
            {
                if (CheckSkipException(ex,false))
                {
                    _logErrorOrFatal?.Invoke("QUAVABEXSentry.LogExceptionV1 -> skipped ");
                    return;
                }
            }
            // Makes sure the registry tags are available even if they have not been loaded yet.
            DoInitInfos();
            SentryId capturedId = SentryId.Empty;
            lock(lck_logex)
            {
				capturedId = SentrySdk.CaptureException(ex, (Scope scope) =>
                    {
						_infos?.ConfigureScope(scope);
						scope.Level = lev;
                    });
			}

			_logInfo?.Invoke("QUAVABEXSentry.LogException.CaptureException ... " + capturedId.ToString());

			// Blocks the calling thread for at most 2.5 seconds, the same bound given to the flush
			// and to the wait.
			SentrySdk.FlushAsync(new TimeSpan(0, 0, 0, 2, 500)).Wait(2500);
		}

        /// <summary>
        /// Returns the flush task without waiting for it.
        /// </summary>
        public static Task Flush(TimeSpan timeout)
        {
            return SentrySdk.FlushAsync(timeout);
        }

        /// <summary>
        /// Uses the init lock, so after this a new InitSentryV3 call can initialise again.
        /// </summary>
        public static void Shutdown()
        {
            lock (_activeSentryLck)
            {
                _activeSentry?.Dispose();
                _activeSentry = null;
            }
        }

        /// <summary>
        /// Error level skips the pre-check in LogExceptionV1Impl, but the before-send filter still
        /// applies.
        /// </summary>
        public static void LogExceptionV1Unhandled(Exception ex)
        {
            LogExceptionV1Impl(ex, SentryLevel.Error);
        }

        /// <summary>
        /// _infos is assigned only after Load returns, so it never points to an instance still
        /// being filled.
        /// </summary>
        private static void DoInitInfos()
        {
            if (_infos == null)
            {
                _logDebug?.Invoke("Initing Infos");
                var pInfos = new AIT2ErrInfos();
                pInfos.Load();
                _infos = pInfos;
            }
        }

		public static bool IsERTestSetV1()
        {
            return AIT2ErrInfos.IsERTestSetV1();
        }





        #region AsmLoad

        /// <summary>
        /// Names already seen; each requested assembly name is logged only once.
        /// </summary>
        private static List<string> _lstResolved = new List<string>();

        /// <summary>
        /// Looks for a file named after the simple assembly name in this assembly's folder,
        /// ignoring version, culture and key. For example, a request for "Sentry, Version=...,
        /// PublicKeyToken=..." maps to "&lt;folder&gt;\Sentry.dll". Returning null lets the load
        /// fail as it would without this handler.
        /// </summary>
        private static System.Reflection.Assembly Current_AssemblyResolve(object sender, ResolveEventArgs args)
        {

            bool bSkip = false;
            lock (_lstResolved)
            {
                bSkip = _lstResolved.Contains(args.Name);
                if (!bSkip)
                {
                    _lstResolved.Add(args.Name);
                }
            }
            if (!bSkip)
            {
                _logInfo?.Invoke("QUAVABEXSentry.Current_AssemblyResolve: " + args.Name);
            }

            if (_SentryDllLocation == null)
            {
                return null;
            }

            var asmName = new System.Reflection.AssemblyName(args.Name);
            string asmSrc = _SentryDllLocation + "\\" + asmName.Name + ".dll";

            if (System.IO.File.Exists(asmSrc))
            {
                // LoadFrom loads the file found in this folder as the answer to the request.
                var ass = System.Reflection.Assembly.LoadFrom(asmSrc);
                if (ass != null)
                {
                    _logInfo?.Invoke("QUAVABEXSentry.Current_AssemblyResolve: redirected " + asmSrc);
                }
                return ass;
            }

            return null;
        }


        #endregion AsmLoad



    }
}
