using System.Diagnostics;
using BLL;

namespace FensaRex
{
    /// <summary>Choices that the main program hands to its helper programs.</summary>
    public static class UIHelper
    {
        /// <summary>
        /// Lets the user choose the default scanner in the scan program (/selectdevice), which
        /// stores DefaultScanner and DefaultScannerName, and returns the stored choice as the
        /// settings show it: "Name (Id)". A cancelled choice returns the scanner set before.
        /// </summary>
        public static string QueryScannerId()
        {
            using (Process proc = DocumentManager.DoScannerSelection())
            {
                proc.Start();
                proc.WaitForExit();
            }
            ConfigStore.RequeryString("DefaultScanner");
            ConfigStore.RequeryString("DefaultScannerName");
            return ConfigStore.DefaultScannerName + " (" + ConfigStore.DefaultScanner + ")";
        }
    }
}
