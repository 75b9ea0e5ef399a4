using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// Runs the code inside its using block with the network credentials of another user (local
    /// identity unchanged), e.g. to write to a share; Dispose ends it.
    /// </summary>
    public class Impersonator : IDisposable
    {
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private IntPtr _token = IntPtr.Zero;
        private WindowsImpersonationContext _context;

        public Impersonator(string userName, string domainName, string password)
        {
            if (!LogonUser(userName, domainName, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out _token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            _context = WindowsIdentity.Impersonate(_token);
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Undo();
                _context = null;
            }
            if (_token != IntPtr.Zero)
            {
                CloseHandle(_token);
                _token = IntPtr.Zero;
            }
        }
    }
}
