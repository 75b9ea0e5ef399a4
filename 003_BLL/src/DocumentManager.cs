/*
 * Turns scanned pages into A4 PDFs, splits PDFs into single pages, stores document bytes and
 * creates matching Dokument entities, and builds unstarted Process objects that run the scan
 * executable in different modes. It also keeps this process registered in a client-alive table
 * through stored procedures. ClientAliveSystem_StartThread runs a heartbeat loop that registers
 * when no ClientName is known, waits WAITSECONDS, and re-registers whenever the alive check fails.
 * The claim, give-back and delete calls for temporary scans send the id held in the shared static
 * fields, so they rely on that registration. ClientAliveSystem_Shutdown stops the loop and
 * unregisters.
 */
using DraleRia;
using DAL;
using EO.Pdf;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;

namespace BLL
{
    /// <summary>
    /// The static fields are process-wide and shared by the heartbeat thread and every caller
    /// thread.
    /// </summary>
    public static class DocumentManager
    {
        public const string DOKUMENTTYP_TIFF = "TIFF";
        public const string DOKUMENTTYP_GIF = "GIF";
        public const string DOKUMENTTYP_ePDF = "ePDF";
        public const string DOKUMENTTYP_PDF = "PDF";
        public const string DOKUMENTTYP_XPS = "XPS";

        /// <summary>
        /// Compares case-sensitively against the two constants, so "gif" or null return false.
        /// </summary>
        public static bool IsResizeType(string Type)
        {
            if (Type == DOKUMENTTYP_GIF || Type == DOKUMENTTYP_TIFF)
                return true;

            return false;
        }

        /// <summary>
        /// Loads the bytes as a PDF and, if it has more than one page, saves each page as its own
        /// document, so a 3-page input yields 3 arrays. With one page (or none) the list holds the
        /// original array itself rather than a re-saved copy.
        /// </summary>
        public static List<byte[]> SplitSinglePages(byte[] baPDF)
        {
            List<byte[]> lstReturn = new List<byte[]>();

            using (MemoryStream ms00 = new MemoryStream(baPDF))
            {
                PdfDocument destDoc = new PdfDocument(ms00);
                if (destDoc.Pages.Count > 1)
                {
                    for (int i = 0; i < destDoc.Pages.Count; i++)
                    {
                        using (MemoryStream ms01 = new MemoryStream())
                        {
                            // Clones the single page at index i into a new document and serialises
                            // it to bytes.
                            destDoc.Clone(i, 1).Save(ms01);
                            lstReturn.Add(ms01.ToArray());
                        }
                    }

                    return lstReturn;
                }
                else
                    return new List<byte[]>() { baPDF };
            }
        }

        /// <summary>
        /// Seconds the heartbeat loop waits between alive checks.
        /// </summary>
        const int WAITSECONDS = 20;

        /// <summary>
        /// Renders the scan items in list order, then appends each optional Beleg image as an
        /// unrotated page, and returns the saved PDF bytes. XPS items are rasterised page by page
        /// through XPSHelper, PDF and ePDF items use their BitmapHighRes image, and every other
        /// type uses ImageBytes directly. The rendering runs on an STA thread that the caller
        /// blocks on with Join, so the method stays synchronous.
        /// </summary>
        public static byte[] GetPDFFromScanData(List<ScanDataAttached> lstSDA, List<byte[]> lstOptionalBeleg, Dispatcher CurrentDispatcher)
        {
            EO.Pdf.Runtime.AddLicense("YOUR-EO-PDF-LICENSE-KEY");

            PdfDocument doc = new PdfDocument();

            // Holds the worker's exception so it can be rethrown on the calling thread after Join.
            // Without this, an unhandled exception on a plain Thread would end the process.
            Exception workerError = null;
            Thread t = new Thread(() =>
            {
                          try
                          {
                            foreach (var sda in lstSDA)
                            {
                                if (sda.Typ == DOKUMENTTYP_XPS)
                                {
                                    var xps = XPSHelper.GetXpsFromByteArray(sda.ImageBytes);
                                    List<byte[]> lstData = XPSHelper.GetAllPagesAsGIFFromXPS(xps.Key, CurrentDispatcher);

                                    for (int i = 0; i < lstData.Count; i++)
                                    {
                                        AddPage(doc, lstData[i], sda.Rotation);
                                        // Drops each page buffer once its page is added, so it can
                                        // be collected while later pages are processed.
                                        lstData[i] = null;
                                    }
                                    lstData = null;

                                    // Runs only after every page of this XPS item has been added.
                                    XPSHelper.ReleaseUri(xps.Value);
                                }
                                else if (sda.Typ == DOKUMENTTYP_ePDF || sda.Typ == DOKUMENTTYP_PDF)
                                {
                                    AddPage(doc, sda.BitmapHighRes, sda.Rotation);
                                }
                                else
                                {
                                    AddPage(doc, sda.ImageBytes, sda.Rotation);
                                }
                            }
                          }
                          catch (Exception ex)
                          {
                              workerError = ex;
                          }
            });
            // The apartment must be set before Start. WPF and XPS rendering require STA threads.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (workerError != null)
                ExceptionDispatchInfo.Capture(workerError).Throw();

            // Null skips the extra pages. Otherwise they follow all scan pages, with rotation 0.
            if (lstOptionalBeleg != null)
            {
                for (int i = 0; i < lstOptionalBeleg.Count; i++)
                {
                    AddPage(doc, lstOptionalBeleg[i], 0);
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                doc.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Appends one A4 page and places the image on it. Pixel sizes are converted to points with
        /// a factor of 72/96. Only a rotation of exactly 180 changes the image, so other values
        /// such as 90 are ignored.
        /// </summary>
        private static void AddPage(PdfDocument doc, byte[] bytes, int rotation)
        {
            PdfPage pg = doc.Pages.Add();

            pg.Size = new EO.Pdf.Drawing.PdfSize(PdfPageSizes.A4.Width, PdfPageSizes.A4.Height);

            Image img = null;
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                img = Image.FromStream(ms);
                if (rotation == 180)
                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);

              EO.Pdf.Contents.PdfImageContent cont = new EO.Pdf.Contents.PdfImageContent(new EO.Pdf.Drawing.PdfImage(img));
                // Example: an image of 800 x 600 gives scalex 0.992 and scaley 1.871.
                double scalex = 793.7/img.Width;
                double scaley = 1122.5/img.Height;
                // Both ratios at or above 1 means the image is drawn at natural size. Example: 400
                // x 300 px becomes 300 x 225 pt, translated to ((590-300)/2, (830-225)/2) = (145,
                // 302.5).
                if (scalex >= 1 && scaley >= 1)
                {
                    cont.GfxMatrix.Translate((590f - img.Width / 96f * 72f) / 2f, 
                                            (830f - img.Height / 96f * 72f) / 2f);
                    cont.GfxMatrix.Scale(img.Width / 96f * 72f, img.Height / 96f * 72f);
                }
                else
                {
                    // Otherwise the smaller ratio scales both sides uniformly. Example: 800 x 600
                    // at 0.992 becomes about 595.3 x 446.5 pt. x = max(0, (595.27-595.3)/2) = 0
                    // and y = (841.88-446.5)/2 ≈ 197.7, and Math.Max keeps negative offsets at 0.
                    cont.GfxMatrix.Translate(Math.Max(0, (595.27f - (float)Math.Min(scalex, scaley) * img.Width/96*72) / 2),
                                            Math.Max(0, (841.88f - (float)Math.Min(scalex, scaley) * img.Height/96*72) / 2));
                    cont.GfxMatrix.Scale((float)Math.Min(scalex, scaley) * img.Width / 96 * 72, (float)Math.Min(scalex, scaley) * img.Height / 96 * 72);
                }
                pg.Contents.Add(cont);
            }
        }

        /// <summary>
        /// Stores the bytes through DocumentStore.AddToStore first, because the new Dokument needs
        /// the returned id and database info. It then wraps the Dokument in a new DokumentZuordnung
        /// flagged IstQueue and adds both to en. No save call is made in this method.
        /// </summary>
        public static DokumentZuordnung AddDocumentWithNewZuordnung(TORVANOREntities en, byte[] data, byte[] data2, string type, int Pages, int Rotation, int Jahr)
        {
            var dsr = DocumentStore.AddToStore(en, data, data2, Jahr);

            Dokument dk = new Dokument();
            dk.DokumentdatenId = dsr.DokumentId;
            dk.DokumentDBInfo = dsr.DokumentDB;
            dk.Typ = type;
            if (dk.Typ == DOKUMENTTYP_XPS)
            {
                // IstDemo is set only for XPS, and it is true when Fixwerte.IsRegistered() returns
                // false. Other types keep the entity's default.
                dk.IstDemo = !Fixwerte.IsRegistered();
            }
            dk.Zeitpunkt = DateTime.Now;
            dk.Seiten = Pages;
            dk.Rotation = Rotation;

            DokumentZuordnung dz = new DokumentZuordnung();
            dz.Dokument.Add(dk);
            dz.IstQueue = true;

                en.AddToDokument(dk);
                en.AddToDokumentZuordnung(dz);

            return dz;
        }

        /// <summary>
        /// Same as AddDocumentWithNewZuordnung, but attaches the new Dokument to the caller's
        /// existing DokumentZuordnung and adds only the Dokument to en.
        /// </summary>
        public static Dokument AddDocument(TORVANOREntities en, DokumentZuordnung dz, byte[] data, byte[] data2, string type, int Pages, int Rotation, int Jahr)
        {
            var dsr = DocumentStore.AddToStore(en, data, data2, Jahr);

            Dokument dk = new Dokument();
            dk.DokumentdatenId = dsr.DokumentId;
            dk.DokumentDBInfo = dsr.DokumentDB;
            dk.Typ = type;
            if (dk.Typ == DOKUMENTTYP_XPS)
            {
                dk.IstDemo = !Fixwerte.IsRegistered();
            }
            dk.Zeitpunkt = DateTime.Now;
            dk.Seiten = Pages;
            dk.Rotation = Rotation;

            dz.Dokument.Add(dk);
            
                en.AddToDokument(dk);
            return dk;
        }

        /// <summary>
        /// Writes the bytes as a new store entry and repoints dk to it. Rotation and IstDemo keep
        /// their previous values.
        /// </summary>
        public static Dokument UpdateDocument(TORVANOREntities en, DokumentZuordnung dz, Dokument dk, byte[] data, byte[] data2, string type, int Pages, int Jahr)
        {
            var dsr = DocumentStore.AddToStore(en, data, data2, Jahr);

            dk.DokumentdatenId = dsr.DokumentId;
            dk.DokumentDBInfo = dsr.DokumentDB;
            dk.Typ = type;
            dk.Zeitpunkt = DateTime.Now;
            dk.Seiten = Pages;
            return dk;
        }

        /// <summary>
        /// Returns whatever DocumentStore.GetFromStore returns for the given database info and id.
        /// </summary>
        public static Tuple<byte[], byte[]> GetDocument( DokumentDBInfo dokumentDBInfo, int DokumentId)
        {
            return DocumentStore.GetFromStore(dokumentDBInfo, DokumentId);
        }

        /// <summary>
        /// The scan executable is looked up in this directory by every Process builder below.
        /// </summary>
        public static string GetAssemblyPath()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            return System.IO.Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// Returns an unstarted Process, so the caller must call Start. The arguments are the
        /// /postprocess switch, the Base64-encoded connection string, a quoted fixed text in the
        /// position where GetFromFile passes its path, then id, queue, alive id and a trailing 0.
        /// </summary>
        public static Process PostProcess(int id, int iQueue, long AliveId)
        {
            Process proc = new Process();

            proc.StartInfo.FileName = GetAssemblyPath() + "\\" + Fixwerte.SCAN_EXE;
            proc.StartInfo.Arguments = "/postprocess " + ScanDALUtils.EncodeTo64(DAL.ViewAccess.GetConn()) + " " +
                                                          "\"" + "(placeholder)" + "\" " +
                                                          id.ToString() + " " +
                                                          iQueue.ToString() + " " +
                                                          AliveId.ToString() + " " +
                                                          "0";

            return proc;
        }

        /// <summary>
        /// Same layout as PostProcess with the /file switch and the given path quoted. Example:
        /// file scan.tif, id 5, queue 2, alive id 17 gives /file &lt;b64&gt; "scan.tif" 5 2 17 0.
        /// </summary>
        public static Process GetFromFile(string file, int id, int iQueue, long AliveId)
        {
            Process proc = new Process();

            proc.StartInfo.FileName = GetAssemblyPath() + "\\" + Fixwerte.SCAN_EXE;
            proc.StartInfo.Arguments = "/file " + ScanDALUtils.EncodeTo64(DAL.ViewAccess.GetConn()) + " " + 
                                                          "\"" + file + "\" " +
                                                          id.ToString() + " " +
                                                          iQueue.ToString() + " " +
                                                          AliveId.ToString() + " " +
                                                          "0";

            return proc;
        }

        /// <summary>
        /// Null, empty or whitespace scanner ids become "1". The arguments then follow in this
        /// order: queue, alive id, scanner id, dark, rotate, brightness offset, all space-separated
        /// and unquoted.
        /// </summary>
        public static Process DoBelegScan(int iQueue, long lAliveId, string scannerGuid, int iDark, int iRotate, int iHelligkeitsOffset)
        {
            if (string.IsNullOrWhiteSpace(scannerGuid))
                scannerGuid = "1";
            Process proc = new Process();

            proc.StartInfo.FileName = GetAssemblyPath() + "\\" + Fixwerte.SCAN_EXE;
            proc.StartInfo.Arguments = "/scan " + ScanDALUtils.EncodeTo64(DAL.ViewAccess.GetConn()) + " " + 
                                                          iQueue.ToString() + " " +
                                                          lAliveId.ToString() + " " + 
                                                          scannerGuid + " " + 
                                                          iDark.ToString() + " " + 
                                                          iRotate.ToString() + " " +
                                                          iHelligkeitsOffset.ToString();

            return proc;
        }

        /// <summary>
        /// Unstarted Process with only the /selectdevice switch, so no connection string is passed.
        /// </summary>
        public static Process DoScannerSelection()
        {
            Process proc = new Process();

            proc.StartInfo.FileName = GetAssemblyPath() + "\\" + Fixwerte.SCAN_EXE;
            proc.StartInfo.Arguments = "/selectdevice";

            return proc;
        }

        public static string GetDokumentQueueChangeset()
        {
            return ViewAccess.GetDocumentQueueCS();
        }

        public static List<DTemporaryScan> GetDokumentQueue(int iQueue)
        {
            return ViewAccess.GetDocumentQueue(iQueue);
        }

        /// <summary>
        /// Registration state shared by the heartbeat thread and callers. ClientName null means no
        /// registration has been read yet, and an id of -1 means none is active.
        /// </summary>
        private static bool ClientAliveSystem_bShutdown = false;
        private static string ClientAliveSystem_ClientName = null;
        private static string ClientAliveSystem_Node = null;
        private static long ClientAliveSystem_ClientAliveSystemId = -1;

        /// <summary>
        /// Registers through spClientAliveSystem_GetId. It sends a fresh GUID as thread id, machine
        /// name plus process id as node, and KillOther and Scan both false. The first returned row
        /// fills name, node and id. If no row comes back, the previous values remain.
        /// </summary>
        public static void ClientAliveSystem_GetId()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString(); ;
                    cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    cmd.Parameters.Add("@KillOther", SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@Scan", SqlDbType.Bit).Value = false;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            ClientAliveSystem_ClientName = dr["ClientName"].ToString();
                            ClientAliveSystem_Node = dr["Node"].ToString();
                            ClientAliveSystem_ClientAliveSystemId = DALH.GetValue<long>(dr, "ClientAliveSystemId");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure with the node suffixed "_Scan" and Scan true. The id is returned to the
        /// caller instead of being stored in the static fields, and the result is null when no row
        /// is read.
        /// </summary>
        public static long? ClientAliveSystem_GetId_ForScan()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString(); ;
                    cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + "_Scan";
                    cmd.Parameters.Add("@KillOther", SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@Scan", SqlDbType.Bit).Value = true;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return DALH.GetValue<long>(dr, "ClientAliveSystemId"); ;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the cleanup procedure with KillOther false. Exceptions reach the caller.
        /// </summary>
        public static void ClientAliveSystem_CleanupThreads()
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_CleanupThreads @KillOther"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@KillOther", SqlDbType.Bit).Value = false;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets the flag before unregistering so the loop exits at its next one-second check. Any
        /// exception from the unregister call is swallowed.
        /// </summary>
        public static void ClientAliveSystem_Shutdown()
        {
            ClientAliveSystem_bShutdown = true;
            try
            {
                ClientAliveSystem_Die();
            }
            catch
            {
                /* Dont matter */
            }
        }

        /// <summary>
        /// Clears the flag and starts a foreground thread, which keeps the process alive until
        /// Shutdown sets the flag. Each call starts another loop over the same static fields.
        /// </summary>
        public static void ClientAliveSystem_StartThread()
        {
            ClientAliveSystem_bShutdown = false;

            Thread t = new Thread(ClientAliveSystem_Tick);
            t.Start();
        }

        /// <summary>
        /// Registers if no ClientName is known, waits WAITSECONDS, and leaves if shut down.
        /// Otherwise it re-registers when the alive check fails. If GetId reads no row, ClientName
        /// stays null and the next pass tries again.
        /// </summary>
        private static void ClientAliveSystem_Tick()
        {
            while (!ClientAliveSystem_bShutdown)
            {
                if (ClientAliveSystem_ClientName == null)
                    ClientAliveSystem_GetId();

                ClientAliveSystem_WaitForSeconds(WAITSECONDS);

                if (ClientAliveSystem_bShutdown)
                    break;

                if (!ClientAliveSystem_Alive())
                    ClientAliveSystem_GetId();
            }
        }

        /// <summary>
        /// Sleeps in one-second steps and checks the flag after each, so a 20-second wait ends
        /// within about a second of Shutdown. A value of zero or less returns at once.
        /// </summary>
        private static void ClientAliveSystem_WaitForSeconds(int seconds)
        {
            if (ClientAliveSystem_bShutdown)
                return;

            for (int i = 0; i < seconds; i++)
            {
                Thread.Sleep(1000);
                if (ClientAliveSystem_bShutdown)
                    return;
            }
        }

        /// <summary>
        /// Counts only a DBNull scalar as dead, so a null scalar (no row at all) returns true. Any
        /// exception, such as a failed connection, returns false, which makes the callers
        /// re-register.
        /// </summary>
        public static bool ClientAliveSystem_Alive()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_Alive @ClientAliveSystemId"))
                    {
                        cmd.Connection = conn;
                        cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                        return !(cmd.ExecuteScalar() == DBNull.Value);
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the same procedure and check as ClientAliveSystem_Alive and returns the same bool.
        /// </summary>
        public static bool ClientAliveSystem_Count()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_Alive @ClientAliveSystemId"))
                    {
                        cmd.Connection = conn;
                        cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                        return !(cmd.ExecuteScalar() == DBNull.Value);
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resets the id to -1 but keeps ClientName, so the loop re-registers only through the
        /// alive check and not through its null test.
        /// </summary>
        public static void ClientAliveSystem_Die()
        {
            _DieWithId(ClientAliveSystem_ClientAliveSystemId);
            ClientAliveSystem_ClientAliveSystemId = -1;
        }

        /// <summary>
        /// Unregisters a scan registration from ClientAliveSystem_GetId_ForScan and leaves the
        /// static fields untouched.
        /// </summary>
        public static void ClientAliveSystem_DieForScan(long ClientAliveSystemId)
        {
            _DieWithId(ClientAliveSystemId);
        }

        /// <summary>
        /// Passes the given alive id, not the stored one, to the procedure. Exceptions reach the
        /// caller.
        /// </summary>
        public static void ClearDokumentsWithClientAliveSystemId(long ClientAliveSystemId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClearDokumentsWithClientAliveSystemId @ClientAliveSystemId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystemId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void ActivateDokumentsWithClientAliveSystemId(long ClientAliveSystemId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spActivateDokumentsWithClientAliveSystemId @ClientAliveSystemId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystemId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The cast to bool throws if the procedure returns null or DBNull.
        /// </summary>
        public static bool CheckKBBarcodeFound(long ClientAliveSystemId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spCheckKBBarcodeFound @ClientAliveSystemId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystemId;
                    return (bool)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Moves the temporary scans tied to the given alive id into targetQueueId through the
        /// stored procedure.
        /// </summary>
        public static void MoveTemporaryScansToOtherQueue(long ClientAliveSystemId, int targetQueueId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spMoveTemporaryScansToOtherQueue @ClientAliveSystemId, @QueueId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystemId;
                    cmd.Parameters.Add("@QueueId", SqlDbType.Int).Value = targetQueueId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The cast to bool throws if the procedure returns null or DBNull.
        /// </summary>
        public static bool CheckLBBarcodeFound(long ClientAliveSystemId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spCheckLBBarcodeFound @ClientAliveSystemId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystemId;
                    return (bool)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Shared by Die and DieForScan. Exceptions propagate, and Shutdown is the only caller here
        /// that swallows them.
        /// </summary>
        private static void _DieWithId(long ClientAliveSystemId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_Die @ClientAliveSystemId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystemId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// History of claims (true) and give-backs (false) with timestamps. No code in this class
        /// removes entries.
        /// </summary>
        public static List<Tuple<int, bool, DateTime>> lstMarkList = new List<Tuple<int, bool, DateTime>>();
        /// <summary>
        /// Claims a queued scan for this client. A repeated claim for the same scan within 500 ms
        /// is skipped, but only when the last entry is a claimed one for that same id.
        /// </summary>
        public static void ClientAliveSystem_MarkTemporaryScanWithThread(int TemporaryScanId)
        {
            // Example: Mark(42) at t and again at t+200 ms skips the second call, while t+600 ms
            // runs it. A GiveBack(42) in between adds a false entry, so the next Mark(42) runs at
            // once.
            var last = lstMarkList.LastOrDefault();
            if (last != null)
            {
                if (last.Item1 == TemporaryScanId && last.Item2)
                {
                    if (DateTime.Now.Subtract(last.Item3).TotalMilliseconds < 500)
                        return;
                }
            }

            // Re-registers first if the stored id no longer counts as alive, so the claim is sent
            // under a current id.
            CheckAlive();

            // Recorded before the database call, so even a failed call suppresses an immediate
            // repeat for 500 ms.
            lstMarkList.Add(new Tuple<int, bool, DateTime>(TemporaryScanId, true, DateTime.Now));

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_MarkTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;
                    string erg = cmd.ExecuteScalar().ToString();
                }
            }
        }

        private static void CheckAlive()
        {
            if (!ClientAliveSystem_Alive())
                ClientAliveSystem_GetId();
        }

        /// <summary>
        /// The false entry lets a following Mark of the same id skip the 500 ms check. Unlike Mark,
        /// this method does no alive check before sending the stored id.
        /// </summary>
        public static void ClientAliveSystem_GiveBackTemporaryScanWithThread(int TemporaryScanId, int SortOrderId)
        {
            lstMarkList.Add(new Tuple<int, bool, DateTime>(TemporaryScanId, false, DateTime.Now));

            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_GiveBackTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId, @SortOrderId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;
                    cmd.Parameters.Add("@SortOrderId", SqlDbType.Int).Value = SortOrderId;
                    string erg = cmd.ExecuteScalar().ToString();
                }
            }
        }

        /// <summary>
        /// Sends the stored id without an alive check and adds no entry to lstMarkList.
        /// </summary>
        public static void ClientAliveSystem_DeleteTemporaryScanWithThread(int TemporaryScanId)
        {
            using (SqlConnection conn = new SqlConnection(ViewAccess.GetConn()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("exec spClientAliveSystem_DeleteTemporaryScanWithThread @ClientAliveSystemId, @TemporaryScanId"))
                {
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@ClientAliveSystemId", SqlDbType.BigInt).Value = ClientAliveSystem_ClientAliveSystemId;
                    cmd.Parameters.Add("@TemporaryScanId", SqlDbType.Int).Value = TemporaryScanId;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
