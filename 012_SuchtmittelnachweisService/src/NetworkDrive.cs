using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// Connects the backup share (UNC path) with the given credentials through the Windows
    /// networking API, without a drive letter.
    /// </summary>
    public class NetworkDrive
    {
        public string ShareName { get; set; }
        public bool PromptForCredentials { get; set; }
        /// <summary>
        /// UnMapDrive closes the connection even while files on it are open.
        /// </summary>
        public bool Force { get; set; }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        private const int RESOURCETYPE_DISK = 1;
        private const int CONNECT_INTERACTIVE = 0x08;
        private const int CONNECT_PROMPT = 0x10;

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        public void MapDrive(string username, string password)
        {
            var nr = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = ShareName.TrimEnd('\\') };
            int flags = PromptForCredentials ? CONNECT_INTERACTIVE | CONNECT_PROMPT : 0;
            int res = WNetAddConnection2(nr, string.IsNullOrEmpty(password) ? null : password, string.IsNullOrEmpty(username) ? null : username, flags);
            if (res != 0)
                throw new Win32Exception(res);
        }

        public void UnMapDrive()
        {
            int res = WNetCancelConnection2(ShareName.TrimEnd('\\'), 0, Force);
            if (res != 0)
                throw new Win32Exception(res);
        }
    }
}
