using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ScanDAL;
using ScanWIA;

namespace AIT2SuchtmittelnachweisScan
{
    public partial class ScanLogic
    {
        /// <summary>Brightness shift of the post-processing for a dark or bright scan.</summary>
        private const float POSTPROCESSING_BRIGHTNESS = 0.15f;

        /// <summary>
        /// Scans pages as long as the feeder holds paper (one page on the flatbed). Each page is
        /// deskewed, its barcodes and prescription number are read into the page data, and with
        /// iRotate 1 a page lying upside down is turned. ScanId is the page's running number.
        /// </summary>
        internal List<ScanData> DoBelegScan(int iDark, int iRotate, int iHelligkeitsOffset, bool bDuplex)
        {
            List<ScanData> lst = new List<ScanData>();
            using (IDisposable adapter = Utils.GetWiaScannerAdapter())
            {
                DocumentScan.WiaScanResult2 r;
                int iIteration = 0;
                do
                {
                    r = ScanImageConv(adapter, ImageFormat.Bmp, iDark, iRotate, iHelligkeitsOffset, iIteration);
                    lst.Add(ProcessPage(r, iRotate, iIteration));
                    iIteration++;
                }
                while (r.HasFeeder);
            }
            return lst;
        }

        private static ScanData ProcessPage(DocumentScan.WiaScanResult2 r, int iRotate, int iScanId)
        {
            ScanData sd = new ScanData { Typ = "GIF", ScanId = iScanId, docScan = new DocumentScan() };
            using (MemoryStream ms = new MemoryStream(r.Image))
            using (Bitmap scan = new Bitmap(ms))
            using (Bitmap bmp = AdjustBrightness(scan, r.PostProcessing_iDark))
            {
                sd.ImageBytes = DeSkew.ProcessImage(bmp, bmp);
            }

            byte[] low = null, high = null;
            DocumentScan.Scale(sd.ImageBytes, ref low, ref high);
            sd.BitmapLowRes = low;
            sd.BitmapHighRes = high;
            sd.lstBarcodes = Barcode.GetBarcodes(new Bitmap(new MemoryStream(sd.ImageBytes)));
            sd.RezeptNr = sd.lstBarcodes.FirstOrDefault(b => b.Typ == BarcodeTyp.RezeptId && Barcode.IsRezeptNummer(b.Code))?.Code;

            double Angle = GetRotation(sd.lstBarcodes, sd, 0);
            if (iRotate == 1)
            {
                sd.docScan.Thumb1_BMP = new Bitmap(new MemoryStream(sd.BitmapLowRes));
                sd.docScan.Thumb2_BMP = new Bitmap(new MemoryStream(sd.BitmapHighRes));
                sd.docScan.SetData(sd.ImageBytes);
                CheckAngleRotate(sd.docScan, sd.docScan, sd, Angle);
            }
            return sd;
        }

        /// <summary>
        /// A scanner without a brightness setting leaves the dark or bright scan to this step.
        /// </summary>
        private static Bitmap AdjustBrightness(Bitmap bmp, int iDark)
        {
            float shift = iDark == WiaScannerAdapter.SCAN_DUNKEL ? -POSTPROCESSING_BRIGHTNESS
                        : iDark == WiaScannerAdapter.SCAN_HELL ? POSTPROCESSING_BRIGHTNESS : 0;
            Bitmap res = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppRgb);
            res.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
            using (Graphics g = Graphics.FromImage(res))
            using (ImageAttributes attr = new ImageAttributes())
            {
                attr.SetColorMatrix(new ColorMatrix(new[]
                {
                    new float[] { 1, 0, 0, 0, 0 },
                    new float[] { 0, 1, 0, 0, 0 },
                    new float[] { 0, 0, 1, 0, 0 },
                    new float[] { 0, 0, 0, 1, 0 },
                    new float[] { shift, shift, shift, 0, 1 }
                }));
                g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attr);
            }
            return res;
        }
    }
}
