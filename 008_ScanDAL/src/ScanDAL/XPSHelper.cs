using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;

namespace ScanDAL
{
    /// <summary>
    /// XPS documents held in memory: opened from bytes under a unique package URI, rendered page by
    /// page to images, and released again through that URI.
    /// </summary>
    public static class XPSHelper
    {
        /// <summary>Resolution of the page images in dpi.</summary>
        public const double PAGE_DPI = 150;

        /// <summary>
        /// The package stays registered under the returned URI until ReleaseUri is called.
        /// </summary>
        public static KeyValuePair<XpsDocument, Uri> GetXpsFromByteArray(byte[] data)
        {
            Uri uri = new Uri("pack://" + Guid.NewGuid().ToString("N") + ".xps");
            Package package = Package.Open(new MemoryStream(data), FileMode.Open, FileAccess.Read);
            PackageStore.AddPackage(uri, package);
            XpsDocument doc = new XpsDocument(package, CompressionOption.Maximum, uri.AbsoluteUri);
            return new KeyValuePair<XpsDocument, Uri>(doc, uri);
        }

        public static void ReleaseUri(Uri uri)
        {
            Package package = PackageStore.GetPackage(uri);
            PackageStore.RemovePackage(uri);
            package?.Close();
        }

        /// <summary>
        /// Renders every page on the calling thread, which must be STA, and returns them as GIF.
        /// Nothing is handed to disp: DocumentManager.GetPDFFromScanData passes the dispatcher of a
        /// thread that waits in Join for its worker, so an Invoke there would never return.
        /// </summary>
        public static List<byte[]> GetAllPagesAsGIFFromXPS(XpsDocument doc, Dispatcher disp)
        {
            List<byte[]> pages = new List<byte[]>();
            DocumentPaginator paginator = doc.GetFixedDocumentSequence().DocumentPaginator;
            for (int i = 0; i < paginator.PageCount; i++)
                pages.Add(Encode(RenderPage(paginator, i, PAGE_DPI), new GifBitmapEncoder()));
            return pages;
        }

        /// <summary>
        /// The first page as a PNG whose longest side is DocumentScan.THUMB_SIZE.
        /// </summary>
        public static byte[] GetDocumentBitmapThumbFromXPS(XpsDocument doc)
        {
            DocumentPaginator paginator = doc.GetFixedDocumentSequence().DocumentPaginator;
            DocumentPage page = paginator.GetPage(0);
            double dpi = 96.0 * DocumentScan.THUMB_SIZE / Math.Max(page.Size.Width, page.Size.Height);
            return Encode(RenderPage(paginator, 0, dpi), new PngBitmapEncoder());
        }

        public static BitmapImage GetBitmapImageFromByteArray(byte[] data)
        {
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = new MemoryStream(data);
            img.EndInit();
            img.Freeze();
            return img;
        }

        private static BitmapSource RenderPage(DocumentPaginator paginator, int index, double dpi)
        {
            DocumentPage page = paginator.GetPage(index);
            int w = (int)Math.Ceiling(page.Size.Width * dpi / 96.0);
            int h = (int)Math.Ceiling(page.Size.Height * dpi / 96.0);
            DrawingVisual white = new DrawingVisual();
            using (DrawingContext dc = white.RenderOpen())
                dc.DrawRectangle(Brushes.White, null, new System.Windows.Rect(page.Size));
            RenderTargetBitmap bmp = new RenderTargetBitmap(w, h, dpi, dpi, PixelFormats.Pbgra32);
            bmp.Render(white);
            bmp.Render(page.Visual);
            return bmp;
        }

        private static byte[] Encode(BitmapSource src, BitmapEncoder encoder)
        {
            encoder.Frames.Add(BitmapFrame.Create(src));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
