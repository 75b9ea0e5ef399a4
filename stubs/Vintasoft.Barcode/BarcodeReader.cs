// Stand-in for Vintasoft.Barcode (not served by any registry): only the members that ScanDAL's
// Barcode class calls. The decoding is handed on to ZXing.Net. ScanInterval and MinConfidence are
// kept as settings only: ZXing chooses its own scan rows and reports no confidence; ThresholdMode
// has the one mode Barcode sets, GlobalOtsu, which the reader always uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using ZXing;
using ZXing.Common;

namespace Vintasoft.Barcode
{
    [Flags]
    public enum BarcodeType
    {
        Code128 = 1,
        Code39Extended = 2,
        PDF417 = 4
    }

    public enum ScanDirection
    {
        All = 15
    }

    public enum ThresholdMode
    {
        GlobalOtsu
    }

    public class ReaderSettings
    {
        public BarcodeType ScanBarcodeTypes { get; set; }
        public ScanDirection ScanDirection { get; set; } = ScanDirection.All;
        public int ExpectedBarcodes { get; set; } = 1;
        public bool AutomaticRecognition { get; set; }
        public int ScanInterval { get; set; } = 5;
        public int MinConfidence { get; set; }
        public bool TryTransmitGS1Value { get; set; }
        public bool RemovePeas { get; set; }
        public ThresholdMode ThresholdMode { get; set; }
        public bool Erode { get; set; }
    }

    public class RegionInfo
    {
        /// <summary>Direction of the code in degrees (0..360), 180 for a code lying upside down.</summary>
        public double Angle { get; set; }
    }

    public interface IBarcodeInfo
    {
        string Value { get; }
        BarcodeType BarcodeType { get; }
        int ReadingQuality { get; }
        RegionInfo Region { get; }
    }

    internal class BarcodeInfo : IBarcodeInfo
    {
        public string Value { get; set; }
        public BarcodeType BarcodeType { get; set; }
        public int ReadingQuality { get; set; }
        public RegionInfo Region { get; set; }
    }

    public class BarcodeReader
    {
        public ReaderSettings Settings { get; } = new ReaderSettings();

        public IBarcodeInfo[] ReadBarcodes(Image image)
        {
            var formats = new List<BarcodeFormat>();
            if ((Settings.ScanBarcodeTypes & BarcodeType.Code128) != 0) formats.Add(BarcodeFormat.CODE_128);
            if ((Settings.ScanBarcodeTypes & BarcodeType.Code39Extended) != 0) formats.Add(BarcodeFormat.CODE_39);
            if ((Settings.ScanBarcodeTypes & BarcodeType.PDF417) != 0) formats.Add(BarcodeFormat.PDF_417);

            byte[] gray;
            int w, h;
            ToGray(image, out gray, out w, out h);
            if (Settings.RemovePeas)
                RemovePeas(gray, w, h);
            if (Settings.Erode)
                gray = ErodeDark(gray, w, h);

            // GlobalOtsu is one threshold for the whole page.
            var reader = new BarcodeReaderGeneric(null, ls => new GlobalHistogramBinarizer(ls), null)
            {
                AutoRotate = Settings.ScanDirection == ScanDirection.All || Settings.AutomaticRecognition,
                Options = new DecodingOptions
                {
                    TryHarder = true,
                    PossibleFormats = formats,
                    UseCode39ExtendedMode = (Settings.ScanBarcodeTypes & BarcodeType.Code39Extended) != 0,
                    AssumeGS1 = Settings.TryTransmitGS1Value
                }
            };

            var source = new RGBLuminanceSource(gray, w, h, RGBLuminanceSource.BitmapFormat.Gray8);
            Result[] results = reader.DecodeMultiple(source) ?? new Result[0];

            var found = new List<IBarcodeInfo>();
            foreach (var r in results)
            {
                if (found.Any(f => f.Value == r.Text))
                    continue;
                found.Add(new BarcodeInfo
                {
                    Value = r.Text,
                    BarcodeType = r.BarcodeFormat == BarcodeFormat.CODE_128 ? BarcodeType.Code128
                                : r.BarcodeFormat == BarcodeFormat.PDF_417 ? BarcodeType.PDF417 : BarcodeType.Code39Extended,
                    // ZXing reports no reading quality: a decoded code counts as fully read.
                    ReadingQuality = 100,
                    Region = new RegionInfo { Angle = GetAngle(r) }
                });
                if (Settings.ExpectedBarcodes > 0 && found.Count >= Settings.ExpectedBarcodes)
                    break;
            }
            return found.ToArray();
        }

        /// <summary>
        /// ZXing reports how far it turned the page or row to read the code (ORIENTATION, 90/180/270);
        /// otherwise the direction from the first to the last end point of the code gives the angle
        /// in degrees.
        /// </summary>
        private static double GetAngle(Result r)
        {
            double angle = 0;
            var p = r.ResultPoints;
            if (r.ResultMetadata != null && r.ResultMetadata.ContainsKey(ResultMetadataType.ORIENTATION))
                angle = Convert.ToDouble(r.ResultMetadata[ResultMetadataType.ORIENTATION]);
            else if (p != null && p.Length >= 2 && p[0] != null && p[p.Length - 1] != null)
                angle = Math.Atan2(-(p[p.Length - 1].Y - p[0].Y), p[p.Length - 1].X - p[0].X) * 180 / Math.PI;
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        private static void ToGray(Image image, out byte[] gray, out int w, out int h)
        {
            w = image.Width;
            h = image.Height;
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, 0, 0, w, h);
                }
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var raw = new byte[data.Stride * h];
                Marshal.Copy(data.Scan0, raw, 0, raw.Length);
                bmp.UnlockBits(data);
                gray = new byte[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int i = y * data.Stride + x * 4;
                        gray[y * w + x] = (byte)((raw[i] * 29 + raw[i + 1] * 150 + raw[i + 2] * 77) >> 8);
                    }
            }
        }

        /// <summary>Single dark pixels whose eight neighbours are all light are turned white.</summary>
        private static void RemovePeas(byte[] gray, int w, int h)
        {
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                {
                    if (gray[y * w + x] >= 128)
                        continue;
                    bool alone = true;
                    for (int yy = y - 1; yy <= y + 1 && alone; yy++)
                        for (int xx = x - 1; xx <= x + 1; xx++)
                            if ((yy != y || xx != x) && gray[yy * w + xx] < 128) { alone = false; break; }
                    if (alone)
                        gray[y * w + x] = 255;
                }
        }

        /// <summary>
        /// Grey-level erosion over 2x2: each pixel takes the darkest of itself and its right, lower
        /// and lower-right neighbours, so gaps and breaks in bars close.
        /// </summary>
        private static byte[] ErodeDark(byte[] gray, int w, int h)
        {
            var res = new byte[gray.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    byte min = 255;
                    for (int yy = y; yy <= Math.Min(h - 1, y + 1); yy++)
                        for (int xx = x; xx <= Math.Min(w - 1, x + 1); xx++)
                            if (gray[yy * w + xx] < min) min = gray[yy * w + xx];
                    res[y * w + x] = min;
                }
            return res;
        }
    }
}
