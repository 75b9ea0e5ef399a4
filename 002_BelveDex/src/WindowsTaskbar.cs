/*
 * Sets the process's explicit AppUserModelID through shell32, which the Windows taskbar uses to
 * group its windows, calling it only on Windows version 6.1 or later.
 */
using System;
using System.Runtime.InteropServices;

namespace BelveDex
{
    public class WindowsTaskbar
    {
        private const string Shell32 = "shell32.dll";

        [DllImport("shell32.dll", EntryPoint = "SetCurrentProcessExplicitAppUserModelID")]
        private static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)]
                                                                           string AppID);

        public static void SetAppUserModelID(string AppID)
        {
            if (Environment.OSVersion.Version.Major > 6 ||
                Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1)
            {
                SetCurrentProcessExplicitAppUserModelID(AppID);
            }
        }
    }
}
