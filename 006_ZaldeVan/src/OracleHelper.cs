/*
 * Reports whether the Oracle client is usable by launching tnsping with redirected output and no
 * window. A start that runs to exit counts as installed; failing to start it, which raises
 * Win32Exception, or any other exception returns false after logging.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZaldeVan
{
    public static class OracleHelper
    {
        private const string ORACLE_PING_EXE = "tnsping.exe";

        public static bool CheckOracleInstalled()
        {
            Logging.WriteMessage("CheckOracleInstalled", "Prüfe Oracle Clientkomponenten...");
            try
            {
                string sLogOut = string.Empty;
                ProcessStartInfo sInfo =
                            new ProcessStartInfo(ORACLE_PING_EXE)
                            {
                                RedirectStandardOutput = true,
                                CreateNoWindow = true,
                                UseShellExecute = false,
                            };

                Process process = Process.Start(sInfo);
                {
                    StreamReader sSout;

                    sSout = process.StandardOutput;

                    // WaitForExit has no timeout, so HasExited is true afterwards and the captured
                    // output, read after exit, does not change the result.
                    process.WaitForExit();


                    if (process.HasExited)
                    {
                        sLogOut = sSout.ReadToEnd().ToLower();

                        Logging.WriteMessage("CheckOracleInstalled", "Oracle Clientkomponenten OK!");
                        return true;
                    }
                    return false;
                }
            }
            catch (System.ComponentModel.Win32Exception w32exc)
            {
                Logging.WriteMessage("CheckOracleInstalled", "Win32Exception: " + w32exc.Message);
                return false;
            }
            catch (Exception e)
            {
                Logging.WriteError("Fehler beim Prüfen auf Oracle Clientkomponenten...\r\n" + e.ToString());
                return false;
            }
        }
    }
}
