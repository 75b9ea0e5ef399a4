/*
 * Starts a program inside an interactive Windows user session from a process that may have no
 * desktop, using Win32 token, terminal-services, profile and process-creation calls.
 * CreateUIProcessForServiceRunningAsLocalSystem picks a session and reads its user name and token.
 * It then builds that user's environment, loads the profile and calls CreateProcessAsUser, and
 * returns the new process id. On some failure codes it falls back to SimpleProcessStart, which
 * runs the program under the current account, and on one code it returns -5.
 * GetCurrentUserSessions separately lists active or disconnected sessions that have a user name.
 * An optional StreamWriter receives trace lines throughout.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Reflection;
using System.Collections.Generic;
namespace DAL
{
    public class StartProcAsUser
    {
        #region Interop

        private const Int32 TOKEN_QUERY = 0x00000008;
        private const Int32 TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const Int32 SE_PRIVILEGE_ENABLED = 0x00000002;
        public const int ERROR_NO_TOKEN = 0x000003F0;
        public const int RPC_S_INVALID_BINDING = 0x000006AE;
        private static uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        private static uint STANDARD_RIGHTS_READ = 0x00020000;
        private static uint TOKEN_ASSIGN_PRIMARY = (UInt32)0x00000001;
        private static uint TOKEN_DUPLICATE = (UInt32)0x00000002;
        private static uint TOKEN_IMPERSONATE = (UInt32)0x00000004;
        private static uint TOKEN_QUERY_SOURCE = (UInt32)0x00000010;
        private static uint TOKEN_ADJUST_GROUPS = (UInt32)0x00000040;
        private static uint TOKEN_ADJUST_DEFAULT = (UInt32)0x00000080;
        private static uint TOKEN_ADJUST_SESSIONID = (UInt32)0x00000100;

        /// <summary>
        /// Access masks are built by OR-ing single bits. Example: TOKEN_READ = 0x00020000 |
        /// 0x00000008 = 0x00020008.
        /// </summary>
        private static uint TOKEN_READ = (STANDARD_RIGHTS_READ | TOKEN_QUERY);
        private static uint TOKEN_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED |
                                              TOKEN_ASSIGN_PRIMARY |
                                              TOKEN_DUPLICATE |
                                              TOKEN_IMPERSONATE |
                                              TOKEN_QUERY |
                                              TOKEN_QUERY_SOURCE |
                                              TOKEN_ADJUST_PRIVILEGES |
                                              TOKEN_ADJUST_GROUPS |
                                              TOKEN_ADJUST_DEFAULT |
                                              TOKEN_ADJUST_SESSIONID);
        /// <summary>
        /// Enables or disables privileges on an open token. Here it is called with a one-entry
        /// TOKEN_PRIVILEGES, buffer length 0 and no previous-state output.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public extern static bool AdjustTokenPrivileges(
           IntPtr in_hToken,
           [MarshalAs(UnmanagedType.Bool)]bool DisableAllPrivileges,
           ref TOKEN_PRIVILEGES NewState,
           UInt32 BufferLength,
           IntPtr PreviousState,
           IntPtr ReturnLength
        );

        [DllImport("advapi32.dll", SetLastError = true)]
        public extern static bool OpenProcessToken(
           IntPtr ProcessHandle,
           UInt32 DesiredAccess,
           out IntPtr TokenHandle
        );

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool LookupPrivilegeValue(
           string lpSystemName,
           string lpName,
           out LUID lpLuid
        );

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool CreateEnvironmentBlock(out IntPtr out_ptrEnvironmentBlock, IntPtr in_ptrTokenHandle, bool in_bInheritProcessEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(UInt32 in_nSessionID, out IntPtr out_ptrTokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UInt32 WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Order matters because the value is passed to the API as an integer; WTSUserName is the
        /// sixth member and therefore 5.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// No CharSet is given, so the default Ansi entry point is used, which is why returned
        /// names are read with PtrToStringAnsi. The buffer it returns must be released with
        /// WTSFreeMemory.
        /// </summary>
        [DllImport("Wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out UInt32 pBytesReturned);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr memory);

        public struct LUID
        {
            public UInt32 m_nLowPart;
            public UInt32 m_nHighPart;
        }

        /// <summary>
        /// Holds exactly one LUID and attribute pair, so m_nPrivilegeCount must be 1 for the layout
        /// to match what the API reads.
        /// </summary>
        public struct TOKEN_PRIVILEGES
        {
            public Int32 m_nPrivilegeCount;
            public LUID m_oLUID;
            public Int32 m_nAttributes;
        }
        #endregion

        #region Process Functions

        /// <summary>
        /// The members follow the native order, so WTSActive is 0 and WTSDisconnected is 4.
        /// GetCurrentUserSessions compares against these integer values.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }


        // Additional Windows API Function required to support Process and Thread spawning functionality

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public int Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// cb must be set to the marshalled size before CreateProcessAsUser is called, as
        /// CreateUIProcessForServiceRunningAsLocalSystem does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Receives the new process and thread handles and ids. The handles are closed in the
        /// finally block of CreateUIProcessForServiceRunningAsLocalSystem.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessID;
            public Int32 dwThreadID;
        }

        /// <summary>
        /// dwSize and lpUserName must be filled before LoadUserProfile is called. On success the
        /// call writes the loaded registry handle into hProfile.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROFILEINFO
        {
            public int dwSize;
            public int dwFlags;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpUserName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpProfilePath;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpDefaultPath;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpServerName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpPolicyPath;
            public IntPtr hProfile;
        }

        public enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        public enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        }

        /// <summary>
        /// These are Win32 creation flags that are combined with |. The launcher passes
        /// CREATE_UNICODE_ENVIRONMENT | CREATE_NO_WINDOW.
        /// </summary>
        public enum CreationFlags
        {
            CREATE_SUSPENDED = 0x00000004,
            CREATE_NEW_CONSOLE = 0x00000010,
            CREATE_NEW_PROCESS_GROUP = 0x00000200,
            CREATE_UNICODE_ENVIRONMENT = 0x00000400,
            CREATE_SEPARATE_WOW_VDM = 0x00000800,
            CREATE_DEFAULT_ERROR_MODE = 0x04000000,
            CREATE_NO_WINDOW = 0x08000000, // Tell console applications to not create a new window
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CreateProcessAsUser(
            IntPtr in_ptrUserTokenHandle,
            String in_strApplicationName,
            String in_strCommandLine,
            ref SECURITY_ATTRIBUTES in_oProcessAttributes,
            ref SECURITY_ATTRIBUTES in_oThreadAttributes,
            bool in_bInheritHandles,
            CreationFlags in_eCreationFlags,
            IntPtr in_ptrEnvironmentBlock,
            String in_strCurrentDirectory,
            ref STARTUPINFO in_oStartupInfo,
            ref PROCESS_INFORMATION in_oProcessInformation);

        /// <summary>
        /// Version must be 1. With IntPtr.Zero as server it enumerates the local machine and writes
        /// an array of WTS_SESSION_INFO records plus their count.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int WTSEnumerateSessions(
            IntPtr hServer,
         [MarshalAs(UnmanagedType.U4)] int Reserved,
         [MarshalAs(UnmanagedType.U4)] int Version,
             ref IntPtr ppSessionInfo,
         [MarshalAs(UnmanagedType.U4)] ref int pCount);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private extern static bool WTSQueryUserToken(
            int sessionId,
            out IntPtr tokenHandle);

        /// <summary>
        /// Field order and types must match the native record so that PtrToStructure can read each
        /// array element. The station name is an Ansi pointer, matching the Ansi import above.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;

            [MarshalAs(UnmanagedType.LPStr)]
            public String pWinStationName;

            public WTS_CONNECTSTATE_CLASS State;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateTokenEx(
    IntPtr existingToken,
    UInt32 desiredAccess,
    IntPtr tokenAttributes,
    SECURITY_IMPERSONATION_LEVEL impersonationLevel,
    TOKEN_TYPE tokenType,
    out IntPtr newToken);
        /// <summary>
        /// Opens the given process's token for adjust and query, looks up the named privilege on
        /// the local system, and enables it. The method returns false at the first step that fails
        /// and true only after AdjustTokenPrivileges reports success.
        /// </summary>
        public static bool AdjustProcessTokenPrivileges(IntPtr in_ptrProcessHandle, String in_strTokenToEnable)
        {
            IntPtr l_ptrToken2 = IntPtr.Zero;

            if (!OpenProcessToken(in_ptrProcessHandle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out l_ptrToken2))
            {
                return false;
            }

            LUID l_oLUID;

            if (!LookupPrivilegeValue(String.Empty, in_strTokenToEnable, out l_oLUID))
            {
                return false;
            }

            TOKEN_PRIVILEGES l_oNewState;

            // One entry with SE_PRIVILEGE_ENABLED turns on exactly this privilege and leaves all
            // others unchanged.
            l_oNewState.m_nPrivilegeCount = 1;
            l_oNewState.m_oLUID = l_oLUID;
            l_oNewState.m_nAttributes = SE_PRIVILEGE_ENABLED;

            if (!AdjustTokenPrivileges(l_ptrToken2, false, ref l_oNewState, 0, IntPtr.Zero, IntPtr.Zero))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the program with the current process's own account and session. It returns the
        /// new process id, or -1 if Start reports that no process was started.
        /// </summary>
        public static int SimpleProcessStart(String in_strTarget, String in_strArguments)
        {
            Process l_oProcess = new Process();
            l_oProcess.StartInfo.FileName = in_strTarget;
            l_oProcess.StartInfo.Arguments = in_strArguments;

            if (l_oProcess.Start())
            {
                return l_oProcess.Id;
            }
            else
            {
                return -1;
            }
        }

        public static int CreateUIProcessForServiceRunningAsLocalSystem(String in_strTarget, String in_strArguments)
        {
            // UInt32.MaxValue tells the full overload to use the active console session, and the
            // null writer turns tracing off.
            return StartProcAsUser.CreateUIProcessForServiceRunningAsLocalSystem(in_strTarget, in_strArguments, null, UInt32.MaxValue);
        }
        /// <summary>
        /// Null-tolerant trace helper, so every caller can pass an optional writer without its own
        /// check.
        /// </summary>
        static void write(string text, StreamWriter sw)
        {
            if (sw != null)
            {
                sw.WriteLine(text);
            }
        }
        public static List<Session> GetCurrentUserSessions(StreamWriter sw)
        {
            List<Session> output = new List<Session>();

            IntPtr l_ptrSessionList = IntPtr.Zero;
            Int32 l_nSessionCount = 0;

            // The return value is not checked. If the call leaves the count at 0, the loop does
            // not run and an empty list is returned.
            WTSEnumerateSessions(
                        System.IntPtr.Zero,
                        0,
                        1,
                        ref l_ptrSessionList,
                        ref l_nSessionCount);

            // Step width of the native array. For example, this is 24 bytes in a 64-bit process,
            // so record i starts at base + 24 * i.
            Int32 l_nDataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));

            // Walks the native array with a 64-bit integer offset, so each step adds the size of
            // one record.
            Int64 l_nCurrentSession = (Int64)l_ptrSessionList;

            for (Int32 i = 0; i < l_nSessionCount; i++)
            {
                string sDomainUser = "";
                WTS_SESSION_INFO l_oSessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure(
                                                      (System.IntPtr)l_nCurrentSession,
                                                      typeof(WTS_SESSION_INFO));

                // State 0 is WTSActive, so only active and disconnected sessions are queried for a
                // user name.
                if (l_oSessionInfo.State == 0 ||
                        WTS_CONNECTSTATE_CLASS.WTSDisconnected == l_oSessionInfo.State)
                {
                    IntPtr l_ptrUsername = IntPtr.Zero;
                    UInt32 l_nUsernameLength = 0;
                    if (StartProcAsUser.WTSQuerySessionInformation(System.IntPtr.Zero, l_oSessionInfo.SessionID, StartProcAsUser.WTS_INFO_CLASS.WTSUserName, out l_ptrUsername, out l_nUsernameLength))
                    {

                        Session s = new Session()
                        {
                            Username = Marshal.PtrToStringAnsi(l_ptrUsername),
                            SessionId = l_oSessionInfo.SessionID
                        };
                        // Sessions whose user name is empty are left out of the result but still
                        // appear in the trace line below.
                        if (!string.IsNullOrEmpty(s.Username))
                        {
                            sDomainUser = s.Username;
                            output.Add(s);
                        }

                        // The name was already copied into a managed string, so the native buffer
                        // can be freed here.
                        StartProcAsUser.WTSFreeMemory(l_ptrUsername);
                    }
                }
                if (sw != null)
                {
                    sw.WriteLine("GetCurrentUserSessions " + i.ToString() + " " + l_oSessionInfo.SessionID.ToString() + " " + l_oSessionInfo.pWinStationName
                       + " " + l_oSessionInfo.State.ToString()
                       + " " + sDomainUser);
                }
                // Moves to the next record after each iteration, including skipped ones, so the
                // offset stays aligned with i.
                l_nCurrentSession += l_nDataSize;
            }

            return output;
        }

        public static int CreateUIProcessForServiceRunningAsLocalSystem(String in_strTarget, String in_strArguments, StreamWriter sw, uint sess)
        {
            write("init CreateUIProcessForServiceRunningAsLocalSystem ", sw);
            PROCESS_INFORMATION l_oProcessInfo = new PROCESS_INFORMATION();
            SECURITY_ATTRIBUTES l_oSecurityAttributes = new SECURITY_ATTRIBUTES();
            STARTUPINFO l_oStartupInfo = new STARTUPINFO();
            PROFILEINFO l_oProfileInfo = new PROFILEINFO();

            IntPtr l_ptrUserToken = new IntPtr(0);
            UInt32 l_nConsoleSessionId = UInt32.MaxValue;
            String l_strActiveUserName = "";
            Int32 l_nProcessId = -1;
            IntPtr l_ptrUsername = IntPtr.Zero;
            UInt32 l_nUsernameLength = 0;

            try
            {
                // UInt32.MaxValue acts as a marker for the active console session; any other value
                // is used directly as the session id.
                if (sess == UInt32.MaxValue)
                {
                    l_nConsoleSessionId = StartProcAsUser.WTSGetActiveConsoleSessionId();
                }
                else
                {
                    l_nConsoleSessionId = sess;
                }
                write("WTSGetActiveConsoleSessionId " + l_nConsoleSessionId.ToString(), sw);

                // WTSGetActiveConsoleSessionId returns 0xFFFFFFFF when no session is attached to
                // the console, so that value means no session was found.
                if (l_nConsoleSessionId == UInt32.MaxValue)
                {
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to WTSGetActiveConsoleSessionId failed,  GetLastError returns: " + Marshal.GetLastWin32Error().ToString());
                }

                if (!StartProcAsUser.WTSQuerySessionInformation(System.IntPtr.Zero, (int)l_nConsoleSessionId, StartProcAsUser.WTS_INFO_CLASS.WTSUserName, out l_ptrUsername, out l_nUsernameLength))
                {
                    int l_nWTSQSIError = Marshal.GetLastWin32Error();
                    write("WTSQuerySessionInformation error " + l_nWTSQSIError.ToString(), sw);

                    // RPC_S_INVALID_BINDING leads to a start under the current account instead of
                    // failing. Any other error throws, and the catch below wraps it again.
                    if (l_nWTSQSIError != StartProcAsUser.RPC_S_INVALID_BINDING)
                    {
                        throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to WTSQuerySessionInformation failed,  GetLastError returns: " + Marshal.GetLastWin32Error().ToString());
                    }
                    else
                    {
                        l_nProcessId = StartProcAsUser.SimpleProcessStart(in_strTarget, in_strArguments);
                        return l_nProcessId;
                    }
                }
                // The string is copied before WTSFreeMemory releases the buffer, and it is later
                // used as the profile user name.
                l_strActiveUserName = Marshal.PtrToStringAnsi(l_ptrUsername);

                write("l_strActiveUserName " + l_strActiveUserName, sw);
                StartProcAsUser.WTSFreeMemory(l_ptrUsername);
                write("freemem", sw);

                if (!StartProcAsUser.WTSQueryUserToken(l_nConsoleSessionId, out l_ptrUserToken))
                {
                    int l_nLastError = Marshal.GetLastWin32Error();
                    write("WTSQueryUserToken 1 lasterror " + l_nLastError.ToString(), sw);
                    // The prefix ++ changes l_nConsoleSessionId itself, so later steps use the
                    // incremented id. Example: session 0 fails, session 1 is tried, and if that
                    // succeeds the block checking for id 1 re-reads the user name for session 1.
                    if (!StartProcAsUser.WTSQueryUserToken(++l_nConsoleSessionId, out l_ptrUserToken))
                    {
                       
                        l_nLastError = Marshal.GetLastWin32Error();
                        write("WTSQueryUserToken 2 lasterror " + l_nLastError.ToString(), sw);
                        // ERROR_NO_TOKEN leads to SimpleProcessStart. Any other error is accepted
                        // only when the process runs as SYSTEM (English or German account name)
                        // and the code is 1245; everything else throws.
                        if (StartProcAsUser.ERROR_NO_TOKEN != l_nLastError)
                        {
                            WindowsIdentity l_oSystemIdentity = WindowsIdentity.GetCurrent();
                            write("WindowsIdentity " + l_oSystemIdentity.Name, sw);
                            if ((@"NT AUTHORITY\SYSTEM" != l_oSystemIdentity.Name) && (@"NT-AUTORITÄT\SYSTEM" != l_oSystemIdentity.Name))
                            {
                                write("wronguser " + l_nLastError.ToString(), sw);
                                throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to WTSQueryUserToken failed and querying the process' account identity results in an identity which does not match 'NT AUTHORITY\\SYSTEM' but instead returns the name:" + l_oSystemIdentity.Name + "  GetLastError returns: " + l_nLastError.ToString());
                            }
                            if (1245 != l_nLastError)
                            {
                                write("!=1245 " + l_nLastError.ToString(), sw);
                                throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to WTSQueryUserToken failed, GetLastError returns: " + l_nLastError.ToString());
                            }
                            write("==1245 " + l_nLastError.ToString(), sw);
                            return -5; // 1245 - no active desktop
                        }

                        l_nProcessId = StartProcAsUser.SimpleProcessStart(in_strTarget, in_strArguments);
                        return l_nProcessId;
                    }


                }

                IntPtr l_ptrEnvironmentBlock = IntPtr.Zero;
                // Builds the user's own environment without inheriting this process's variables.
                // The block is Unicode, which is why CREATE_UNICODE_ENVIRONMENT is passed below.
                if (!StartProcAsUser.CreateEnvironmentBlock(out l_ptrEnvironmentBlock, l_ptrUserToken, false))
                {
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to CreateEnvironmentBlock failed, GetLastError returns: " + Marshal.GetLastWin32Error().ToString());
                }

                // Only after the retry has moved to session 1, or when session 1 was passed in, is
                // the user name refreshed so it belongs to the token actually held.
                if (l_nConsoleSessionId == 1)
                {
                    StartProcAsUser.WTSQuerySessionInformation(System.IntPtr.Zero, (int)l_nConsoleSessionId, StartProcAsUser.WTS_INFO_CLASS.WTSUserName, out l_ptrUsername, out l_nUsernameLength);
                    l_strActiveUserName = Marshal.PtrToStringAnsi(l_ptrUsername);
                    StartProcAsUser.WTSFreeMemory(l_ptrUsername);
                }


                // The size fields must equal the marshalled struct sizes, otherwise the native
                // calls reject or misread the structs.
                l_oSecurityAttributes.Length = System.Runtime.InteropServices.Marshal.SizeOf(l_oSecurityAttributes);
                l_oStartupInfo.cb = System.Runtime.InteropServices.Marshal.SizeOf(l_oStartupInfo);
                l_oProfileInfo.dwSize = System.Runtime.InteropServices.Marshal.SizeOf(l_oProfileInfo);
                l_oProfileInfo.lpUserName = l_strActiveUserName;
                write("lpusername", sw);
                // Loads the registry hive of the user named in lpUserName for the token.
                // CreateProcessAsUser runs only after this succeeds.
                if (!StartProcAsUser.LoadUserProfile(l_ptrUserToken, ref l_oProfileInfo))
                {
                    write("LoadUserProfile", sw);
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to LoadUserProfile failed, GetLastError returns: " + Marshal.GetLastWin32Error().ToString());
                }

                // The command line is the target in quotes followed by the arguments, so paths
                // with spaces stay one token. Example: target C:\T\a b.exe with args /x gives
                // "C:\T\a b.exe" /x. A null current directory makes the child use this process's
                // directory.
                if (!StartProcAsUser.CreateProcessAsUser(
                                      l_ptrUserToken,
                                      in_strTarget,
                                      "\"" + in_strTarget + "\" " + in_strArguments,
                                      ref l_oSecurityAttributes,
                                      ref l_oSecurityAttributes,
                                      false,
                                      StartProcAsUser.CreationFlags.CREATE_UNICODE_ENVIRONMENT | StartProcAsUser.CreationFlags.CREATE_NO_WINDOW,
                                      l_ptrEnvironmentBlock,
                                      null,
                                      ref l_oStartupInfo,
                                      ref l_oProcessInfo))
                {
                    write("CreateProcessAsUser", sw);
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->The call to CreateProcessAsUser failed, GetLastError returns: " + Marshal.GetLastWin32Error().ToString());
                }

                // Only the id is kept. Closing the handles in finally does not stop the child
                // process.
                l_nProcessId = l_oProcessInfo.dwProcessID;
            }
            catch (Exception e)
            {
                // Every exception from the try block, including the ones thrown deliberately
                // above, leaves as a plain Exception carrying only the inner message.
                throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name + "->An unhandled exception was caught spawning the process, the exception was: " + e.Message);
            }
            finally
            {
                // These handles are set only when CreateProcessAsUser succeeded, so the checks
                // skip them on earlier exits.
                if (l_oProcessInfo.hProcess != IntPtr.Zero)
                {
                    StartProcAsUser.CloseHandle(l_oProcessInfo.hProcess);
                }
                if (l_oProcessInfo.hThread != IntPtr.Zero)
                {
                    StartProcAsUser.CloseHandle(l_oProcessInfo.hThread);
                }
                StartProcAsUser.CloseHandle(l_oProfileInfo.hProfile);
            }

            return l_nProcessId;
        }
        #endregion

        #region Profile functions

        /// <summary>
        /// Declared with the Unicode charset, so PROFILEINFO's LPTStr fields are marshalled as wide
        /// strings to match.
        /// </summary>
        [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern Boolean LoadUserProfile(IntPtr hToken, ref PROFILEINFO lpProfileInfo);

        #endregion
    }

    /// <summary>
    /// One row of the GetCurrentUserSessions result: a non-empty user name and the session id it
    /// was read from.
    /// </summary>
    public class Session
    {
        public string Username { get; set; }
        public int SessionId { get; set; }

    }
}
