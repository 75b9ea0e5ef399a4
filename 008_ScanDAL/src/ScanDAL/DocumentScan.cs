using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace ScanDAL
{
    /// <summary>
    /// The images of one page while it is processed: the full image (Data) and its two scaled
    /// copies, the thumbnail (Thumb1) and the high-resolution view (Thumb2).
    /// </summary>
    public class DocumentScan
    {
        /// <summary>Longest side of the thumbnail in pixels.</summary>
        public const int THUMB_SIZE = 200;
        /// <summary>Longest side of the high-resolution view in pixels.</summary>
        public const int HIGHRES_SIZE = 1600;

        public class WiaScanResult2
        {
            public byte[] Image { get; set; }
            public bool HasFeeder { get; set; }
            public int PostProcessing_iDark { get; set; }
        }

        public Bitmap Thumb1_BMP { get; set; }
        public Bitmap Thumb2_BMP { get; set; }

        /// <summary>Thumb1 as saved by SaveThumbs.</summary>
        public byte[] BitmapThumb { get; private set; }
        /// <summary>Thumb2 as saved by SaveThumbs.</summary>
        public byte[] BitmapHighRes { get; private set; }

        public byte[] Data { get; private set; }

        public void SetData(byte[] data)
        {
            Data = data;
        }

        /// <summary>
        /// Stores both thumbnails as GIF in BitmapThumb and BitmapHighRes.
        /// </summary>
        public void SaveThumbs()
        {
            BitmapThumb = ToGif(Thumb1_BMP);
            BitmapHighRes = ToGif(Thumb2_BMP);
        }

        /// <summary>
        /// Makes the thumbnail and the high-resolution view of an image, both GIF with the aspect
        /// ratio kept. An image already smaller than a target keeps its size.
        /// </summary>
        public static void Scale(byte[] image, ref byte[] lowRes, ref byte[] highRes)
        {
            using (MemoryStream ms = new MemoryStream(image))
            using (Bitmap bmp = new Bitmap(ms))
            {
                using (Bitmap b = Resize(bmp, THUMB_SIZE))
                    lowRes = ToGif(b);
                using (Bitmap b = Resize(bmp, HIGHRES_SIZE))
                    highRes = ToGif(b);
            }
        }

        private static Bitmap Resize(Bitmap bmp, int maxSide)
        {
            double f = Math.Min(1.0, (double)maxSide / Math.Max(bmp.Width, bmp.Height));
            int w = Math.Max(1, (int)Math.Round(bmp.Width * f));
            int h = Math.Max(1, (int)Math.Round(bmp.Height * f));
            Bitmap res = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            using (Graphics g = Graphics.FromImage(res))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.Clear(Color.White);
                g.DrawImage(bmp, 0, 0, w, h);
            }
            return res;
        }

        private static byte[] ToGif(Image img)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                img.Save(ms, ImageFormat.Gif);
                return ms.ToArray();
            }
        }

        public static ScanData GetImage(string connectionString, int temporaryScanId)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                return ScanDataAccess.GetImage(cn, temporaryScanId);
            }
        }

        /// <summary>
        /// Stores the rendered image of a PDF as its high-resolution image.
        /// </summary>
        public static void UploadThumb(string connectionString, int temporaryScanId, byte[] thumb)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                ScanDataAccess.UpdateHighRes(cn, temporaryScanId, thumb);
            }
        }

        /// <summary>
        /// Loads a file as pages: a PDF is rendered through pdfConverter, an image file gives one
        /// page per frame (multi-page TIFF). Each page is stored as GIF with its thumbnails, the
        /// barcodes read from it and its prescription number.
        /// </summary>
        public static List<ScanData> DoLoadDokumentFromFile(string file, int queue, Func<byte[], Dispatcher, byte[]> pdfConverter)
        {
            byte[] data = File.ReadAllBytes(file);
            if (Path.GetExtension(file).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                data = pdfConverter(data, Dispatcher.CurrentDispatcher);

            List<ScanData> lst = new List<ScanData>();
            using (MemoryStream ms = new MemoryStream(data))
            using (Bitmap bmp = new Bitmap(ms))
            {
                int frames = bmp.GetFrameCount(FrameDimension.Page);
                for (int i = 0; i < frames; i++)
                {
                    bmp.SelectActiveFrame(FrameDimension.Page, i);
                    byte[] page = ToGif(bmp);
                    byte[] low = null, high = null;
                    Scale(page, ref low, ref high);
                    List<Barcode> codes = Barcode.GetBarcodes(new Bitmap(bmp));
                    lst.Add(new ScanData
                    {
                        Typ = "GIF",
                        Filename = Path.GetFileNameWithoutExtension(file),
                        ImageBytes = page,
                        BitmapLowRes = low,
                        BitmapHighRes = high,
                        ScanId = i,
                        lstBarcodes = codes,
                        RezeptNr = codes.FirstOrDefault(b => b.Typ == BarcodeTyp.RezeptId && Barcode.IsRezeptNummer(b.Code))?.Code,
                        docScan = new DocumentScan()
                    });
                }
            }
            return lst;
        }
    }
}
