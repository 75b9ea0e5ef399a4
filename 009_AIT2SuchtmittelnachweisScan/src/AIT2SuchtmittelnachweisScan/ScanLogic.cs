/*
 * Runs one scanner session for Program and holds the page helpers it shares with the file path.
 * DoScan sets up the imaging libraries and the selected scanner, scans the sheets, sorts them by
 * ScanId and uploads them. GetRotation reads codes and an angle from a page's barcodes, and
 * CheckAngleRotate turns the page's thumbnails and image upside down when that angle is near 180
 * degrees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.IO;
using ScanDAL;
using System.Drawing.Imaging;
using System.Windows.Threading;
using DebenuPDFLibraryDLL1115;
using ScanWIA;

namespace AIT2SuchtmittelnachweisScan
{
    public partial class ScanLogic
    {

        /// <summary>
        /// Process-wide setting; Program sets it from the database before the /postprocess and
        /// /file work.
        /// </summary>
        public static bool DisableSGScheinSharp { get; set; }

        internal static int DoScan(string ConnectionString, int iQueue, long lAliveId, string scannerId, string REGPATH, int iDark, int iRotate, int iHelligkeitsOffset, bool bDuplex)
        {

            ScanLogic so = new ScanLogic();
            // If the scanner cannot be set up, nothing is scanned or uploaded and 0 is returned.
            if (!so.Init(scannerId, REGPATH, bDuplex))
                return 0;

            var ret = so.DoBelegScan(iDark, iRotate, iHelligkeitsOffset, bDuplex);

            if (ret.Count > 0)
            {
                // Sorting by ScanId sets the order in which the pages reach UploadImages.
                ret = ret.OrderBy(n => n.ScanId).ToList();
                ScanData.UploadImages(ret, ConnectionString, 0, iQueue, lAliveId);

            }
            return ret.Count;
        }

        private bool Init(string scannerId, string REGPATH, bool bDuplex)
        {
            ScanData.InitLibs();
            ScanData.InitLibsX86Only();


            if (!ScanWIA.Utils.InitScanner(scannerId, REGPATH, bDuplex))
            {
                return false;
            }
            return true;

        }

        public static byte[] PDF2Image(byte[] pdf, System.Windows.Threading.Dispatcher disp)
        {

            return DebenuMgr.PDF2PNG(pdf);
        }

        /// <summary>
        /// Copies HasFeeder, Image and PostProcessing_iDark from the ScanWIA result into
        /// DocumentScan's own result type.
        /// </summary>
        public static DocumentScan.WiaScanResult2 ScanImageConv(IDisposable ScannerAdapter, ImageFormat imageFormat, int iDark, int iRotate, int iHelligkeitsOffset, int iIteration)
        {
            var r = ScanWIA.Utils.ScanImage(ScannerAdapter, imageFormat, iDark, iRotate, iHelligkeitsOffset, iIteration);

            return new DocumentScan.WiaScanResult2()
            {
                HasFeeder = r.HasFeeder,
                Image = r.Image,
                PostProcessing_iDark = r.PostProcessing_iDark
            };
        }



        /// <summary>
        /// Walks the non-eroded barcodes in order, so the last qualifying one sets the angle; SG
        /// vignettes set SgNr but not the angle, and with no match the input angle comes back.
        /// Example: a printed RezeptId at 0 followed by a NAR at 180 returns 180.
        /// </summary>
        public static double GetRotation(List<Barcode> lstBarcodes, ScanData sd, double Angle)
        {
            foreach (Barcode b in lstBarcodes.Where(b => !b.Erode))
            {

                if ((b.Typ == BarcodeTyp.RezeptId) && Barcode.IsAufgedruckteRezeptNummer(b.Code))
                    Angle = b.Angle;
                if (b.Typ == BarcodeTyp.eRezId)
                {
                    Angle = b.Angle;
                    sd.eRezId = b.Code;
                }
                if (b.Typ == BarcodeTyp.SGVignette && Barcode.IsSGNummer(b.Code))
                    sd.SgNr = b.Code;
                if ((b.Typ == BarcodeTyp.SVNr && Barcode.IsSvnr(b.Code)))
                {
                    sd.SvNr = b.Code;
                    Angle = b.Angle;
                }
                if (b.Typ == BarcodeTyp.NAR)
                {
                    sd.NAR = b.Code;
                    Angle = b.Angle;
                }
                if (b.Typ == BarcodeTyp.HERNAR)
                {
                    sd.HERNAR = b.Code;
                    Angle = b.Angle;
                }

            }
            return Angle;
        }
        public static void CheckAngleRotate(DocumentScan docScan, DocumentScan ds, ScanData sd, double Angle)
        {
            // Only angles from 160 to 200 count as upside down: 175 flips the page, while 90 or 0
            // leave everything unchanged.
            if (Angle != 0 && Angle >= 160 && Angle <= 200)
            {

                docScan.Thumb1_BMP.RotateFlip(RotateFlipType.Rotate180FlipNone);
                docScan.Thumb2_BMP.RotateFlip(RotateFlipType.Rotate180FlipNone);
                // The flipped thumbnails are saved into the DocumentScan first, so their bytes can
                // be copied into the ScanData.
                docScan.SaveThumbs();
                sd.BitmapLowRes = ds.BitmapThumb;
                sd.BitmapHighRes = ds.BitmapHighRes;
                using (MemoryStream ms = new MemoryStream(ds.Data))
                {
                    Bitmap bm3 = new Bitmap(ms);
                    bm3.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    using (MemoryStream ms2 = new MemoryStream())
                    {
                        // The full image is re-encoded as GIF, whatever format ds.Data held.
                        bm3.Save(ms2, ImageFormat.Gif);
                        sd.ImageBytes = ms2.ToArray();
                    }
                }
            }
        }
    }
}
