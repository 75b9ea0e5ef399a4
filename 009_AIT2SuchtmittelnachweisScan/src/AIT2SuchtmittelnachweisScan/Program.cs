/*
 * Command-line entry point of a helper process that picks its work from the arguments. /ngenui and
 * /ngennoui native-compile the three listed assemblies, and /selectdevice stores a chosen scanner
 * in the current user's registry. /scan runs a scanner session through ScanLogic.DoScan and
 * uploads the pages. /postprocess renders a PNG thumbnail for a stored scan, and /file loads a
 * document from disk, turns it upright when needed and uploads it. With two or more arguments, a
 * connection string is decoded and the database is queried before the mode runs. Results go out
 * through the exit code, failures through German message boxes, and several paths end by killing
 * the process.
 */
using ScanWIA;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ScanDAL;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using AIT2SuchtmittelnachweisScan;

namespace AIT2SuchtmittelnachweisScan
{
    public class Program
    {

        /// <summary>
        /// The three file names handed to NGenHelper.DoNGen as the assemblies to process.
        /// </summary>
        public static string SCAN_EXE = "AIT2 SuchtmittelnachweisScan.exe";
        public static string DLL_SCANDAL = "ScanDAL.dll";
        public static string DLL_SCANWIA = "ScanWIA.dll";

        [STAThread]
        public static void Main(string[] args)
        {
            // Default result: every path that returns without setting the exit code, such as bad
            // arguments or a caught exception, reports -1.
            Environment.ExitCode = -1;
            string connectionString = "";
            

            if (args.Length == 1)
            {
                if (args[0] == "/ngenui" || args[0] == "/ngennoui")
                {
                    string[] AssembliesInDir = new string[] { SCAN_EXE, DLL_SCANWIA, DLL_SCANDAL };
                    // Since args holds just one entry here, the last flag is true for /ngenui and
                    // false for /ngennoui.
                    NGenHelper.DoNGen(new List<string>(AssembliesInDir), true, true, args.Contains("/ngenui"));
                    // Killing the process ends it at once, so nothing below runs for these two
                    // switches.
                    Process.GetCurrentProcess().Kill();
                }

            }

            if (args.Length == 1 && args[0] == "/selectdevice"){
                try
                {
                    // A null result leaves the registry untouched; the process is still killed.
                    Tuple<string,string> scannerSelection = Utils.ShowDeviceSelection();
                    if (scannerSelection != null)
                    {
                        // CreateSubKey opens the key or creates it; Item1 goes to DefaultScanner
                        // and Item2 to DefaultScannerName.
                        RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis");
                        key.SetValue("DefaultScanner", scannerSelection.Item1);
                        key.SetValue("DefaultScannerName", scannerSelection.Item2);
                        // Closing writes the values out before the process is killed.
                        key.Close();
                    }
                    Process.GetCurrentProcess().Kill();
                }
                catch (System.Runtime.InteropServices.COMException ex2)
                {
                // Only COM errors are caught here; they are turned into a user message by
                // ScannerException.
                ScannerException(ex2.ErrorCode);
                Process.GetCurrentProcess().Kill();
                }
            }

            // Filled from the database only when a connection string is given; of the modes below,
            // only /postprocess and /file copy it into ScanLogic.DisableSGScheinSharp.
            bool bSGScheinSharp = false;

            // With two or more arguments, args[1] is a base64 connection string and is decoded
            // into connectionString; /scan takes the scanner id from args[4].
            if (args.Length != 0  && args.Length != 1 )
            {
                // Any failure here, whether bad base64, an unreachable server or a failing query,
                // shows "Fehler 2" and returns with exit code -1 before any mode runs; the
                // connection exists only for this one read and is disposed right after.
                try
                {
                    connectionString = ScanDALUtils.DecodeFrom64(args[1]);
                    using (SqlConnection Conn = new SqlConnection(connectionString))
                    {
                        Conn.Open();
                        bSGScheinSharp = ScanDataAccess.GetDisableSGScheinSharp(Conn);
                    }
                }
                catch (Exception ex)
                {
                    Application.EnableVisualStyles();
                    MessageBox.Show("Fehler 2 beim Aufruf des Bildverarbeitungsprogramms!");
                    return;
                }
            }

            // Argument layout for /scan: args[2] queue, args[3] alive id, args[5] dark value,
            // args[6] rotation, args[7] brightness offset.
            if (args.Length == 8 && args[0] == "/scan")
            {
                long lAliveId = 0;
                int iQUEUE = 0;
                int iDARK = 0;
                int iROTATE = 0;
                int iHELLIGKEITSOFFSET = 0;
                // All five numbers must parse; if any fails, "Fehler (2)" is shown and the method
                // returns with exit code -1.
                if (int.TryParse(args[2], out iQUEUE)
                    && long.TryParse(args[3], out lAliveId)
                    && int.TryParse(args[5], out iDARK)
                    && int.TryParse(args[6], out iROTATE)
                    && int.TryParse(args[7], out iHELLIGKEITSOFFSET)
                    )
                {
                    try
                    {
                        // The exit code becomes the number of uploaded pages, or 0 when the
                        // scanner could not be set up; the registry path is the key /selectdevice
                        // writes, and duplex is always off here.
                        Environment.ExitCode = ScanLogic.DoScan(connectionString, iQUEUE, lAliveId, args[4], @"Software\Obleza Telnovia Apotheker-AG\AIT2 Suchtmittelnachweis", iDARK, iROTATE, iHELLIGKEITSOFFSET, false);
                    }
                    catch (WiaOperationException ex)
                    {
                        // In this and every later catch the exit code stays -1 and Main returns
                        // normally after the message.
                        Application.EnableVisualStyles();

                        // The WIA error code goes through int because ScannerException takes an
                        // int and casts it back to uint.
                        ScannerException((int)ex.ErrorCode);
                    }
                    catch (FileNotFoundException ex)
                    {
                        Application.EnableVisualStyles();
                        MessageBox.Show("Fehler beim Scannen!\r\n\r\nDer Fehlercode weist auf ein Problem mit dem Scannertreiber oder dem Scanner hin. Möglicherweise löst ein Neustart des Computers oder eine Deinstallation und neuerliche Installation des Scannertreibers das Problem. Bitte wenden Sie sich an Ihren Kundenbetreuer.\r\n" + ex.ToString());
                    }
                    catch (InvalidOperationException ex)
                    {
                        Application.EnableVisualStyles();
                        MessageBox.Show("Fehler beim Scannen!\r\n\r\nDer Fehlercode weist auf ein Problem mit dem Scannertreiber oder dem Scanner hin. Möglicherweise löst ein Neustart des Computers oder eine Deinstallation und neuerliche Installation des Scannertreibers das Problem. Bitte wenden Sie sich an Ihren Kundenbetreuer.\r\n" + ex.ToString());
                    }
                    catch (Exception ex)
                    {
                        Application.EnableVisualStyles();
                        MessageBox.Show("Fehler beim Scannen!\r\n\r\nDetaillierter Fehler:\r\n" + ex.ToString());
                    }
                }
                else
                {
                    Application.EnableVisualStyles();
                    MessageBox.Show("Fehler (2) beim Aufruf des Bildverarbeitungsprogramms!");
                    return;
                }
            }
            else
                if (args.Length == 7 && args[0] == "/postprocess")
            {
                int iQUEUE = 0;
                long lAliveId = 0;
                int iScanId = 0;
                int iMode = 0;
                if (int.TryParse(args[3], out iScanId) && int.TryParse(args[4], out iQUEUE) && long.TryParse(args[5], out lAliveId) && int.TryParse(args[6], out iMode))
                {
                    try
                    {
                        ScanData.InitLibs();
                        ScanData.InitLibsX86Only();
                        List<ScanData> lstScanData = new List<ScanData>();

                        // The list holds a single entry: the stored scan loaded by its id.
                        lstScanData.Add(DocumentScan.GetImage(connectionString, iScanId));
                        ScanLogic.DisableSGScheinSharp = bSGScheinSharp;
                        foreach (ScanData sd in lstScanData)
                        {
                            // Up to five render attempts, stopping at the first non-null result;
                            // if all five return null, null is passed on to the upload, and an
                            // exception from PDF2PNG is not retried but goes to the outer catch.
                            for (int i = 0; i < 5; i++)
                            {
                                sd.BitmapThumb = DebenuMgr.PDF2PNG(sd.ImageBytes);
                                if (sd.BitmapThumb != null)
                                    break;
                            }
                            // Up to five upload attempts, retried only when the message contains
                            // "deadlock" in any case; every failure sleeps 150 ms first, and any
                            // other error is rethrown, so five deadlocks in a row end the loop
                            // silently after about 750 ms.
                            for (int i = 0; i < 5; i++)
                            {
                                try
                                {
                                    DocumentScan.UploadThumb(connectionString, iScanId, sd.BitmapThumb);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    System.Threading.Thread.Sleep(150);
                                    if (ex.Message.ToLower().Contains("deadlock"))
                                        continue;
                                    else
                                        throw;
                                }
                            }

                        }
                        Process.GetCurrentProcess().Kill();
                        Environment.ExitCode = lstScanData.Count;
                        Environment.Exit(Environment.ExitCode);
                    }
                    catch (Exception ex)
                    {
                        Application.EnableVisualStyles();
                        // Unlike the /file handler, this message also includes the full exception
                        // text.
                        MessageBox.Show("Fehler beim Verarbeiten der Datei: \r\n" + args[2] + "\r\n" + ex.GetType().ToString() + "\r\n" + ex.ToString());
                    }

                }
                else
                {
                    Application.EnableVisualStyles();
                    MessageBox.Show("Fehler beim Aufruf des Bildverarbeitungsprogramms!");
                    return;
                }
            }
            else

                if (args.Length == 7 && args[0] == "/file")
            {
                int iQUEUE = 0;
                long lAliveId = 0;
                int iScanId = 0;
                int iMode = 0;
                if (int.TryParse(args[3], out iScanId) && int.TryParse(args[4], out iQUEUE) && long.TryParse(args[5], out lAliveId) && int.TryParse(args[6], out iMode))
                {
                    try
                    {
                        ScanData.InitLibs();
                        ScanData.InitLibsX86Only();
                        ScanLogic.DisableSGScheinSharp = bSGScheinSharp;
                        // ScanLogic.PDF2Image is passed as the conversion callback and renders
                        // through DebenuMgr.PDF2PNG.
                        List<ScanData> lstScanData = DocumentScan.DoLoadDokumentFromFile(args[2], iQUEUE, ScanLogic.PDF2Image);
                        foreach (ScanData sd in lstScanData)
                        {
                            double Angle = 0;
                            // Starts from 0 and takes the angle from the page's barcodes; it also
                            // fills eRezId, SgNr, SvNr, NAR and HERNAR on the ScanData.
                            Angle = ScanLogic.GetRotation(sd.lstBarcodes, sd, Angle);

                            // A Bitmap built from a stream needs that stream open for as long as
                            // the Bitmap is used; both thumbnails and SetData must be in place
                            // before CheckAngleRotate, which flips them and reads docScan.Data.
                            MemoryStream ms2 = new MemoryStream(sd.BitmapLowRes);
                            sd.docScan.Thumb1_BMP = new Bitmap(ms2);
                            MemoryStream ms3 = new MemoryStream(sd.BitmapHighRes);
                            sd.docScan.Thumb2_BMP = new Bitmap(ms3);

                            sd.docScan.SetData(sd.ImageBytes);
                            ScanLogic.CheckAngleRotate(sd.docScan, sd.docScan, sd, Angle);
                        }


                        // The real scan id is passed here, whereas DoScan uploads with 0.
                        ScanData.UploadImages(lstScanData, connectionString, iScanId, iQUEUE, lAliveId);



                        Environment.ExitCode = lstScanData.Count;

                        Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception ex)
                    {
                        Application.EnableVisualStyles();
                        MessageBox.Show("Fehler beim Verarbeiten der Datei: \r\n" + args[2] + "\r\n" + ex.GetType().ToString());
                    }

                }
                else
                {
                    Application.EnableVisualStyles();
                    MessageBox.Show("Fehler beim Aufruf des Bildverarbeitungsprogramms!");
                    return;
                }
            }
            else
            {
                // Reached with no arguments, an unknown mode, or a known mode with the wrong
                // argument count.
                Application.EnableVisualStyles();
                MessageBox.Show("Bitte starten Sie zum Scannen den AIT2 Suchtmittelnachweis!");
            }




        }


        /// <summary>
        /// Maps a WIA/COM error code to a German message; the uint cast lets negative int codes
        /// match the uint constants, e.g. 0x80210002 arrives as -2145320958 and matches the
        /// paper-jam case only after the cast.
        /// </summary>
        private static void ScannerException(int errorcode)
        {
            Application.EnableVisualStyles();
            switch ((uint)errorcode)
            {
                case (uint)WiaScannerError.ScannerOffline:
                case (uint)WiaScannerError.ScannerNotAvailable:
                    {
                        MessageBox.Show("Bitte stellen Sie sicher, dass der Scanner angeschlossen und eingeschaltet ist!", "Fehler beim Scannen",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    }

                case 0x80210002:
                    {
                        MessageBox.Show("Bitte beheben Sie den Papierstau!", "Fehler beim Scannen",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    }

                case (uint)WiaScannerError.LibraryNotInstalled:
                    {
                        MessageBox.Show("Die erforderliche WIA-Bibliothek ist nicht installiert. Bitte wenden Sie sich an den Kundendienst!", "Fehler beim Scannen",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    }
                default:
                    {
                        MessageBox.Show("Fehler beim Scannen ... Bitte wenden Sie sich an den Kundendienst!",
                        "Fehler beim Scannen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    }
                
            }
        }

    }
}
