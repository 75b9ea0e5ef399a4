using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ScanDAL
{
    /// <summary>
    /// Precompiles the program's assemblies with the framework's ngen.exe.
    /// </summary>
    public static class NGenHelper
    {
        /// <summary>
        /// Runs "ngen install" (or "uninstall") for each named assembly in the folder of the
        /// calling program, one after another. With bShowUI the ngen window is shown.
        /// </summary>
        public static void DoNGen(List<string> assemblies, bool bInstall, bool bWait, bool bShowUI)
        {
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string ngen = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
            foreach (string assembly in assemblies)
            {
                ProcessStartInfo psi = new ProcessStartInfo(ngen, (bInstall ? "install" : "uninstall") + " \"" + Path.Combine(dir, assembly) + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = !bShowUI,
                    WindowStyle = bShowUI ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden
                };
                using (Process p = Process.Start(psi))
                {
                    if (bWait)
                        p.WaitForExit();
                }
            }
        }
    }
}
