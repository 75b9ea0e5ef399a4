using System;
using System.Runtime.InteropServices;

namespace BelveDex
{
    /// <summary>
    /// user32 declarations used by the controls and the application.
    /// </summary>
    public static class BDSPInvoke
    {
        /// <summary>
        /// Special insert-after handles of SetWindowPos. -1 puts the window above all non-topmost
        /// windows, -2 takes it out of the topmost band.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        /// <summary>
        /// Flags for SetWindowPos. Combined, they keep position and size and leave activation
        /// unchanged.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    }
}
