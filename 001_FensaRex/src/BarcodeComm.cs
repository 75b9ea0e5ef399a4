using System;
using System.Diagnostics;
using System.IO;
using BLL;

namespace FensaRex
{
    /// <summary>
    /// Barcode communication with the merchandise system AIT1 (WaWi mode IAL_AIT1): before the
    /// vignette check reads barcodes, AITStart.exe from the program folder is run with raised
    /// rights so that the check can talk to the merchandise system.
    /// </summary>
    public static class BarcodeComm
    {
        public const string AITSTART_EXE = "AITStart.exe";

        /// <summary>
        /// Runs AITStart.exe elevated and waits for it. A missing file or a failed start throws to
        /// the caller, which shows the error and goes on with the check.
        /// </summary>
        public static void Elevate(Action<string, string> writeMessage, Action<string> writeError)
        {
            string sExe = Path.Combine(DocumentManager.GetAssemblyPath(), AITSTART_EXE);
            writeMessage("BarcodeComm", "Starte " + sExe);

            using (Process p = new Process { StartInfo = { FileName = sExe, Verb = "runas", UseShellExecute = true } })
            {
                p.Start();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    writeError(AITSTART_EXE + " wurde mit Code " + p.ExitCode + " beendet.");
                else
                    writeMessage("BarcodeComm", AITSTART_EXE + " beendet.");
            }
        }
    }
}
