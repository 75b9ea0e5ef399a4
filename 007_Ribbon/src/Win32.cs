namespace Ribbon
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 declarations used by the ribbon window and the application (window placement, DWM glass).
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Field order and sizes of these structs must match the native layouts; reordering breaks
        /// the marshaling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            /// <summary>
            /// Native order is left, right, top, bottom; ExtendGlass sets only cyBottomHeight.
            /// </summary>
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must stay the first field; the constructor fills it with the size of the struct.
            /// </summary>
            public int length;
            public uint flags;
            public uint showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;

            /// <summary>
            /// Windows expects length to hold the size of the structure.
            /// </summary>
            public WINDOWPLACEMENT()
            {
                // default(WINDOWPLACEMENT) and array elements skip this constructor and keep
                // length 0.
                length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            }
        }

        public enum ShowWindowCommands : uint
        {
            /// <summary>
            /// Values must equal the native SW_ constants.
            /// </summary>
            SW_SHOWNORMAL = 1
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Private: callers go through IsGlassEnabled.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool pfEnabled);

        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);

        /// <summary>
        /// True while desktop composition (glass) is on; false where DWM is not available.
        /// </summary>
        public static bool IsGlassEnabled
        {
            get
            {
                bool enabled;
                // Any result other than S_OK counts as no glass, whatever enabled holds.
                return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
            }
        }
    }
}
