using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;

namespace SuchtmittelnachweisService
{
    /// <summary>
    /// Windows-side helpers of the service: platform and rights checks, the scheduled start task,
    /// the service and log folder permissions, and the signature check of update files.
    /// </summary>
    public static class Helper
    {
        public static class PlatFormDetect
        {
            public enum EPlatformType
            {
                Native32Bit,
                Native64Bit,
                WOW64
            }

            public static EPlatformType PlatformType
            {
                get
                {
                    if (!Environment.Is64BitOperatingSystem)
                        return EPlatformType.Native32Bit;
                    return Environment.Is64BitProcess ? EPlatformType.Native64Bit : EPlatformType.WOW64;
                }
            }
        }

        public static bool IsElevated
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        private const string TASKNAME = Consts.SERVICE_NAME + " Start";

        /// <summary>
        /// Registers the scheduled task that starts the service (/start) at system start, unless
        /// it exists already; bForce registers it again. A shutdown stops the wait for schtasks.
        /// </summary>
        public static void CreateTask(bool bForce, ManualResetEvent shutdownEvent)
        {
            if (!bForce && RunProcess("schtasks", "/Query /TN \"" + TASKNAME + "\"", 30000, shutdownEvent).Item1 == 0)
                return;

            string exe = Path.Combine(Fixwerte.GetAssemblyPath(), Consts.SERVICE_EXE);
            var res = RunProcess("schtasks", "/Create /F /TN \"" + TASKNAME + "\" /SC ONSTART /RU SYSTEM /TR \"\\\"" + exe + "\\\" /start\"", 30000, shutdownEvent);
            Logging.TryWriteMessage("CreateTask", res.Item1 + " " + res.Item2);
        }

        /// <summary>
        /// SubInACL-like step: lets the built-in users start, stop and query the service, so the
        /// program can restart it without administrator rights.
        /// </summary>
        public static void SetSubincal()
        {
            const string ace = "(A;;RPWPLCRC;;;BU)";
            string sddl = StartProcessReturnStdOut("sc", "sdshow " + Consts.SERVICE_NAME, 30000).Trim();
            if (!sddl.StartsWith("D:") || sddl.Contains(ace))
                return;

            int iSacl = sddl.IndexOf("S:", StringComparison.Ordinal);
            sddl = iSacl < 0 ? sddl + ace : sddl.Insert(iSacl, ace);
            Logging.TryWriteMessage("SetSubincal", StartProcessReturnStdOut("sc", "sdset " + Consts.SERVICE_NAME + " " + sddl, 30000));
        }

        /// <summary>
        /// Gives the built-in users modify rights on the log folder, so program and service can
        /// write the same log files.
        /// </summary>
        public static void SetLogFolderPermissions()
        {
            var di = new DirectoryInfo(Logging.GLOBAL_Pfad);
            if (!di.Exists)
                di.Create();

            DirectorySecurity ds = di.GetAccessControl();
            ds.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            di.SetAccessControl(ds);
        }

        private static RSACryptoServiceProvider _rsa;

        /// <summary>
        /// Sets the public key (RSA key XML) that VerifySignedHash checks against.
        /// </summary>
        public static void SetKey(string publicKeyXml)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(publicKeyXml);
            _rsa = rsa;
        }

        /// <summary>
        /// True when signature (Base64) is the SHA-256 RSA signature of data under the key of
        /// SetKey; a malformed signature is false as well.
        /// </summary>
        public static bool VerifySignedHash(byte[] data, string signature)
        {
            try
            {
                return _rsa.VerifyData(data, "SHA256", Convert.FromBase64String((signature ?? "").Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a program and returns its standard output; after the timeout the output read so
        /// far is returned.
        /// </summary>
        public static string StartProcessReturnStdOut(string fileName, string arguments, int timeoutMs)
        {
            try
            {
                return RunProcess(fileName, arguments, timeoutMs, null).Item2;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static Tuple<int, string> RunProcess(string fileName, string arguments, int timeoutMs, ManualResetEvent shutdownEvent)
        {
            using (var proc = new Process())
            {
                proc.StartInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                var output = new System.Text.StringBuilder();
                proc.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                proc.Start();
                proc.BeginOutputReadLine();

                var end = DateTime.Now.AddMilliseconds(timeoutMs);
                while (!proc.WaitForExit(500))
                {
                    if (DateTime.Now > end || (shutdownEvent != null && shutdownEvent.WaitOne(0)))
                        lock (output) return new Tuple<int, string>(-1, output.ToString());
                }
                proc.WaitForExit();
                lock (output) return new Tuple<int, string>(proc.ExitCode, output.ToString());
            }
        }

        /// <summary>
        /// Cuts suffix off the end of s once, e.g. "TORVANOR.mdf".TrimEnd(".mdf") gives "TORVANOR".
        /// </summary>
        public static string TrimEnd(this string s, string suffix)
        {
            return s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? s.Substring(0, s.Length - suffix.Length) : s;
        }
    }
}
