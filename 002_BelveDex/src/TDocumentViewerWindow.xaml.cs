/*
 * Hosts the document viewer in a window and can render a document to a cropped, optionally
 * sharpened PNG thumbnail. PDF2PNG reuses one cached window and, once the window is shown, lets a
 * worker thread load the document and capture screenshots on the UI dispatcher, retrying while no
 * thumbnail appears. Results are cached by key in lstDoks. Without a key, the caller pumps
 * messages until a thumbnail appears or the run ends, then crops the page area and sharpens it.
 * JumpToPosition drives a state machine over the scroll viewer's SizeChanged and LayoutUpdated
 * events to restore window size, pages across, zoom and scroll offsets, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using DraleRia;
using Microsoft.Web.WebView2.Wpf;
using Application = System.Windows.Application;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using Bitmap = System.Drawing.Bitmap;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Pen = System.Windows.Media.Pen;
using Color = System.Drawing.Color;

namespace BelveDex
{
    /// <summary>
    /// Interaction logic for TDocumentViewerWindow.xaml
    /// </summary>
    public partial class TDocumentViewerWindow : Ribbon.TDialogWindow
    {
        public TDocumentViewerWindow()
        {
            InitializeComponent();

            NoZoomWithMouseWheel = true;

            this.Title = ControlHelper.AppTitle + " - " + this.Title;
            Loaded += TDocumentViewerWindow_Loaded;
            ShowInTaskbar = true;
            Closed += TDocumentViewerWindow_Closed;
        }

        void TDocumentViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this window with TDocumentViewer through AddSubWindow once the window has
            // loaded.
            TDocumentViewer.AddSubWindow(this);
        }

        #region "PDF2PNG"

        /// <summary>
        /// Cache of rendered thumbnails keyed by string. Every access is locked on the list itself
        /// because the capture worker adds to it from another thread. A capture that produced
        /// nothing is stored with a null thumbnail.
        /// </summary>
        public static List<Tuple<string, byte[]>> lstDoks = new List<Tuple<string, byte[]>>();

        /// <summary>
        /// The one window reused for thumbnail capture; it is cleared when the capture worker
        /// closes it.
        /// </summary>
        private static TDocumentViewerWindow _docWindowScreenshot = null;

        /// <summary>
        /// STA !!!
        /// </summary>
        public static byte[] PDF2PNG(System.Windows.Threading.Dispatcher disp, ScanDataAttached sda, bool bDisableSharpen, string key = null)
        {
            // Document with key?
            if (key != null)
            {
                lock (lstDoks)
                {
                    // A cached entry for the key returns at once, even if its stored thumbnail is
                    // null.
                    var doc = lstDoks.FirstOrDefault(n => n.Item1 == key);
                    if (doc != null)
                        return doc.Item2;
                }
            }

            TDocumentViewerWindow docViewer = null;
            // Set once the worker has stored its result or showing the window failed; the keyless
            // wait below stops on it.
            var bFinished = false;
            try
            {
                // Create window for displaying document

                // Use cached window
                docViewer = _docWindowScreenshot ?? (_docWindowScreenshot = new TDocumentViewerWindow());

                // Setup window
                docViewer.Height = 1050;
                // A 750 by 1050 portrait page shape, placed near the top edge; the Loaded handler
                // rescales it to fit the screen.
                docViewer.Width = 750;
                docViewer.Top = -50;
                docViewer.WindowStartupLocation = WindowStartupLocation.Manual;
                docViewer.docViewer.EnsurePDFViewer();

                // Runs when the window is shown: it sizes the window to the full working-area
                // height of its screen and starts the capture worker.
                docViewer.Loaded += (sender, e1) =>
                {
                    var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(docViewer).Handle);
                    docViewer.Height = screen.WorkingArea.Height;
                    // The width keeps the 750:1050 ratio using integer arithmetic. A working area
                    // 1040 high gives 1040 * 750 / 1050 = 742.
                    docViewer.Width = screen.WorkingArea.Height * 750 / 1050;

                    // Take Screenshot asynchronously
                    var tc = new Thread(() =>
                    {
                        // Reloads the document and takes one screenshot; the rounds below reload
                        // and retry if no thumbnail appears.
                        var bDone = false;
                        if (!bDone)
                        {
                            // A short pause comes before loading the document. Both steps below
                            // run on the UI dispatcher because the viewer belongs to that thread.
                            Thread.Sleep(250);
                            disp.Invoke(() =>
                            {
                                docViewer.docViewer.SetDocument(sda, false);
                            });
                            disp.Invoke(() =>
                            {
                                var sw = Stopwatch.StartNew();

                                // Pumps messages for 2.5 seconds on the UI thread so the loaded
                                // document can render before the screenshot is taken.
                                while (sw.ElapsedMilliseconds < 2500)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }

                                bDone = docViewer.docViewer.TakeWebScreenshot(false);
                            });

                        }

                        // Runs two rounds, each polling up to 40 times at 250 ms (about 10 seconds
                        // per round) for a thumbnail. A round that ends without one reloads the
                        // document and captures again.
                        for (int j = 0; j < 2; j++)
                        {
                            for (int i = 0; i < 40; i++)
                            {
                                if (docViewer?.GetThumb() != null)
                                    break;
                                Thread.Sleep(250);
                            }

                            if (docViewer?.GetThumb() == null)
                            {
                                //  Retry with attached PDF (for scan files)
                                disp.Invoke(() =>
                                {
                                    docViewer.docViewer.SetDocument(sda, false);
                                    var sw = Stopwatch.StartNew();
                                    while (sw.ElapsedMilliseconds < 2500)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    bDone = docViewer.docViewer.TakeWebScreenshot(false);
                                });
                            }
                        }

                        lock (lstDoks)
                        {
                            // The result is stored even when no thumbnail arrived, so a later
                            // lookup with this key returns the same null.
                            lstDoks.Add(new Tuple<string, byte[]>(key, docViewer.GetThumb()));
                        }
                        bFinished = true;

                        // Close Window => Screenshot 
                        new Thread(() =>
                        {
                            // Closing goes through the dispatcher from yet another thread. The
                            // cached window is cleared only if it is still this one, so the next
                            // call builds a new window.
                            disp.Invoke(() =>
                            {
                                docViewer.Close();
                                if (_docWindowScreenshot == docViewer)
                                    _docWindowScreenshot = null;
                            });
                        }).Start();
                    });
                    tc.Start();
                };

                // Show is invoked on the dispatcher from a separate thread; any failure to show
                // marks the run finished so the wait below ends.
                new Thread(delegate ()
                {
                    try
                    {
                        disp.Invoke(() =>
                        {
                            try
                            {
                                docViewer.Show();
                            }
                            catch (Exception)
                            {
                                bFinished = true;
                            }

                        });
                    }
                    catch (Exception)
                    {
                        bFinished = true;
                    }
                }).Start2("TDocumentViewerWindow.PDF2PNG.ShowDialog");
            }
            catch (Exception ex)
            {

            }

            // Document with key?
            if (key == null)
            {
                // With no key this loops, pumping messages, until the worker's capture gives a
                // thumbnail or the window could not be shown or the worker has finished.
                while (docViewer != null && !bFinished && docViewer.GetThumb() == null)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // This is the uncropped screenshot; without one there is nothing to crop.
                var thumbBytes = docViewer?.GetThumb();
                if (thumbBytes == null)
                    return (null);
                // Find whitesection and crop document image
                var iCountUpdated = 0;
                using (var ms = new MemoryStream(thumbBytes))
                {

                    using (var image = System.Drawing.Image.FromStream(ms))
                    {
                        var bitmap = image as Bitmap;

                        // These are fallback margins, but because any missed edge returns null
                        // below, they never reach the crop.
                        int left = 15;
                        int top = 50;
                        int right = image.Width - 15;
                        int bottom = image.Height - 15;

                        // Scans row 50 from the left for the first pure white pixel, which is
                        // taken as the page's left edge.
                        for (int x = 0; x < image.Width; x++)
                        {
                            var pixel = bitmap.GetPixel(x, 50);
                            if (pixel.R == 255 && pixel.G == 255 && pixel.B == 255)
                            {
                                left = x;
                                iCountUpdated++;
                                break;
                            }
                        }
                        // Scans column 50 from the top for the first pure white pixel, which is
                        // taken as the top edge.
                        for (int y = 0; y < image.Height; y++)
                        {
                            var pixel = bitmap.GetPixel(50, y);
                            if (pixel.R == 255 && pixel.G == 255 && pixel.B == 255)
                            {
                                top = y;
                                iCountUpdated++;
                                break;
                            }
                        }
                        // Right and bottom edges are sought only within the last 99 pixels of the
                        // row or column.
                        for (int x = 1; x < Math.Min(100, image.Width); x++)
                        {
                            var pixel = bitmap.GetPixel(image.Width - x, 50);
                            if (pixel.R == 255 && pixel.G == 255 && pixel.B == 255)
                            {
                                right = image.Width - x;
                                iCountUpdated++;
                                break;
                            }
                        }
                        for (int y = 1; y < Math.Min(100, image.Height); y++)
                        {
                            var pixel = bitmap.GetPixel(50, image.Height - y);
                            if (pixel.R == 255 && pixel.G == 255 && pixel.B == 255)
                            {
                                bottom = image.Height - y;
                                iCountUpdated++;
                                break;
                            }
                        }

                        // All four scans must find white; otherwise the page area was not located
                        // and no thumbnail is returned.
                        if (iCountUpdated < 4)
                        {
                            return (null);
                        }

                        // The rectangle measures right minus left by bottom minus top. For
                        // example, left 20 and right 730 in a 750-wide image give a width of 710.
                        Rectangle rect = new Rectangle(0, 0,
                            image.Width - left - (image.Width - right),
                            image.Height - top - (image.Height - bottom));

                        // Check that rect contains more than white
                        bool bFound = false;
                        // Samples a grid every 20 pixels for any non-white pixel. An area that is
                        // all white, or 50 pixels or less on either side, yields null.
                        if ((rect.Width > 50 && rect.Height > 50))
                        {
                            for (var x = left; x < rect.Width - 20; x += 20)
                            {
                                for (var y = top; y < rect.Height - 20; y += 20)
                                {
                                    var pixel = bitmap.GetPixel(x, y);
                                    if (pixel.R != 255 || pixel.G != 255 || pixel.B != 255)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }

                                if (bFound)
                                    break;
                            }
                        }

                        if (!bFound)
                            return (null);

                        using (var bmp = new System.Drawing.Bitmap(rect.Width, rect.Height))
                        {
                            using (var gr = Graphics.FromImage(bmp))
                            {
                                // Copies the page area starting at (left, top) to the new bitmap's
                                // origin, one source pixel per target pixel.
                                gr.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), new Rectangle(left, top, bmp.Width, bmp.Height), System.Drawing.GraphicsUnit.Pixel);
                            }
                            using (var ms1 = new MemoryStream())
                            {
                                bmp.Save(ms1, ImageFormat.Png);

                                // With sharpening disabled, the plain crop is returned. Otherwise
                                // the bitmap is passed to Sharpen, which disposes the bitmap it is
                                // given.
                                if (bDisableSharpen)
                                    return ms1.ToArray();
                            }

                            using (var shBmp = Sharpen(bmp, 1.0))
                            {
                                using (var ms1 = new MemoryStream())
                                {
                                    shBmp.Save(ms1, ImageFormat.Png);
                                    return ms1.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            // Reached with a key or after a failure. A keyed call returns null while its capture
            // still runs; a later call with the same key gets the cached thumbnail.
            return (null);
        }

        /// <summary>
        /// Applies a 5x5 sharpening kernel to a copy of the image and returns that copy. The input
        /// must be a Bitmap, otherwise null is returned; a Bitmap input is disposed when the method
        /// ends.
        /// </summary>
        public static System.Drawing.Bitmap Sharpen(System.Drawing.Image image, double strength)
        {
            using (System.Drawing.Bitmap bmp = image as System.Drawing.Bitmap)
            {
                if (bmp != null)
                {
                    System.Drawing.Bitmap bmpOut = bmp.Clone() as System.Drawing.Bitmap;
                    int width = image.Width;
                    int height = image.Height;

                    // GDI+ still lies to us - the return format is BGR, NOT RGB.
                    double[,] filterMatrix = new double[,]
                          {  {- 1, - 1, - 1, - 1, - 1},
                                    {- 1, 2, 2, 2, - 1},
                                    {- 1, 2, 16, 2, - 1},
                                    {- 1, 2, 2, 2, - 1},
                                    {- 1, - 1, - 1, - 1, - 1}
                          };

                    // The kernel's weights add up to 16 (sixteen -1s, eight 2s and one 16), so
                    // factor times the filter sum keeps overall brightness, and bias blends in the
                    // original pixel. At strength 1, bias is 0 and the pure filter applies; at
                    // 0.5, the output is half filter and half original. A flat area of value v
                    // gives strength·v + (1 - strength)·v = v at any strength.
                    double bias = 1.0 - strength;
                    double factor = strength / 16.0;

                    const int s = 5;
                    System.Drawing.Color[,] outPixels = new System.Drawing.Color[image.Width, image.Height];

                    if (bmpOut != null)
                    {
                        // Pixels are read as 24-bit RGB whatever the source format: three bytes
                        // per pixel, with each row stride bytes long.
                        BitmapData bmpData =
                            bmpOut.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadWrite,
                                     System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                        int stride = bmpData.Stride;
                        System.IntPtr Scan0 = bmpData.Scan0;

                        int nVal = stride * height;
                        // The whole locked buffer is copied into a managed array, filtered there
                        // and copied back only after all output pixels are computed. This way the
                        // filter always reads unmodified source values.
                        byte[] pixels = new byte[nVal];

                        System.Runtime.InteropServices.Marshal.Copy(Scan0, pixels, 0, nVal);

                        for (int x = 0; x < width; ++x)
                        {
                            for (int y = 0; y < height; ++y)
                            {
                                double blue = 0.0;
                                double green = 0.0;
                                double red = 0.0;


                                for (int filterX = 0; filterX < s; filterX++)
                                {
                                    for (int filterY = 0; filterY < s; filterY++)
                                    {
                                        // Neighbour coordinates wrap around the image edges. For x
                                        // = 0, the kernel reads columns width-2 and width-1.
                                        int imageX = (x - s / 2 + filterX + width) % width;
                                        int imageY = (y - s / 2 + filterY + height) % height;

                                        int nPixel2 = imageY * stride + imageX * 3;

                                        red = red + (double)(pixels[nPixel2 + 2]) * filterMatrix[filterX, filterY];
                                        green = green + (double)pixels[nPixel2 + 1] * filterMatrix[filterX, filterY];
                                        blue = blue + (double)pixels[nPixel2 + 0] * filterMatrix[filterX, filterY];
                                    }

                                    int nPixelp = y * stride + x * 3;

                                    {
                                        // Each channel is the scaled filter sum plus the biased
                                        // original value, clamped to 0..255.
                                        int nRed = Math.Min(Math.Max((int)((factor * red + bias * pixels[nPixelp + 2])), 0),
                                                      255);
                                        int nGreen = Math.Min(
                                            Math.Max((int)((factor * green + bias * (int)pixels[nPixelp + 1])), 0), 255);
                                        int nBlue = Math.Min(
                                            Math.Max((int)((factor * blue + bias * (int)pixels[nPixelp + 0])), 0), 255);
                                        outPixels[x, y] = System.Drawing.Color.FromArgb(nRed, nGreen, nBlue);
                                    }
                                }
                            }
                        }
                        for (int x = 0; x < width; ++x)
                        {
                            for (int y = 0; y < height; ++y)
                            {
                                int nPixel = y * stride + x * 3;
                                pixels[nPixel + 2] = outPixels[x, y].R;
                                pixels[nPixel + 1] = outPixels[x, y].G;
                                pixels[nPixel + 0] = outPixels[x, y].B;
                            }
                        }

                        System.Runtime.InteropServices.Marshal.Copy(pixels, 0, Scan0, nVal);

                        bmpOut.UnlockBits(bmpData);
                    }

                    // The caller owns the returned bitmap and must dispose it.
                    return bmpOut;
                }
            }

            return null;
        }

        #endregion

        public byte[] GetThumb()
        {
            return docViewer.GetThumb();
        }

        public MemoryStream MemoryStream { get; set; }

        public Uri DocumentUri { get; set; }

        /// <summary>
        /// When MemoryStream is set, closing removes the package registered under DocumentUri from
        /// the PackageStore and disposes the stream; failures in either step are ignored.
        /// </summary>
        void TDocumentViewerWindow_Closed(object sender, EventArgs e)
        {
            if (MemoryStream != null)
            {
                try
                {
                    if (DocumentUri != null)
                        PackageStore.RemovePackage(DocumentUri);
                }
                catch
                {
                }
                try
                {
                    MemoryStream.Dispose();
                }
                catch
                {

                }
            }
        }

        public void SetDocument(IDocumentPaginatorSource source, double zoom)
        {
            this.docViewer.Zoom = zoom;
            this.docViewer.Document = source;
        }

        public void SetDocumentPDF(byte[] baData, double zoom)
        {
            this.docViewer.Zoom = zoom;
            this.docViewer.SetDocument(new ScanDataAttached() { ImageBytes = baData, Typ = "ePDF" }, false);
        }

        public void SetDocument(byte[] imageDataShow, byte[] imageData, bool bIsImage, double zoom)
        {
            this.docViewer.Zoom = zoom;
            this.docViewer.SetDocument(imageDataShow, imageData, bIsImage);
        }

        /// <summary>
        /// Gives the window half a second to settle, then restores the view on the UI thread. The
        /// parameters describe the source view's offsets, zoom, scroll-viewer size and pages
        /// across.
        /// </summary>
        public void JumpToPosition(double horizontalOffset, double verticalOffset, double ScrollableHeight, double ScrollableWidth, double zoom, double SVHeight, double SVWidth, int MaxPagesAcross)
        {
            new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(500);
                this.Dispatcher.Invoke(() =>
                {
                    SetPositionAndZoom(horizontalOffset, verticalOffset, ScrollableHeight, ScrollableWidth, zoom, SVHeight, SVWidth, MaxPagesAcross);
                });
            })).Start2("TDocumentViewerWindow.JumpToPosition");
        }

        /// <summary>
        /// State shared by SetPositionAndZoom and the two scroll-viewer handlers: which phase is
        /// pending, plus the target zoom, offsets and pages across.
        /// </summary>
        bool bSetPosition = false;
        private int _MaxPagesAcross = 1;
        private double _top;
        private double _left;
        private double _zoom;
        private bool bSetZoom;
        private bool bSetMaxPages;
        /// <summary>
        /// Counts zoom re-applications after a multi-page fit, capped at 3.
        /// </summary>
        private int zoomReapplyCount = 0;

        private void SetPositionAndZoom(double horizontalOffset, double verticalOffset, double ScrollableHeight, double ScrollableWidth, double zoom, double SVHeight, double SVWidth, int MaxPagesAcross)
        {
            var sv = this.docViewer.docViewer.GetScrollViewer();
            if (sv != null)
            {
                if (sv != null)
                {
                    // sv_LayoutUpdated removes both handlers once the scroll position has been
                    // applied.
                    sv.SizeChanged += sv_SizeChanged;
                    sv.LayoutUpdated += sv_LayoutUpdated;
                }

                _MaxPagesAcross = MaxPagesAcross;
                _zoom = zoom;
                bSetMaxPages = true;
                bSetPosition = true;
                _top = verticalOffset;
                _left = horizontalOffset;

                // The window grows or shrinks by the gap between the source and current scroll
                // viewer. A window 800 high with a 700-high viewer and a source of 900 becomes
                // 1000.
                var newheight = this.ActualHeight + (SVHeight - sv.ActualHeight);
                var newwidth = this.ActualWidth + (SVWidth - sv.ActualWidth);

                // The window is resized, and the pages-across step left to sv_SizeChanged, only
                // when both dimensions differ; otherwise that step runs here at once.
                if (this.Height != newheight && this.Width != newwidth)
                {
                    this.Height = newheight;
                    this.Width = newwidth;
                }
                else
                {
                    bSetMaxPages = false;
                    bSetZoom = true;
                    zoomReapplyCount = 0;

                    if (_MaxPagesAcross > 1)
                        this.docViewer.docViewer.FitToMaxPagesAcross(_MaxPagesAcross);
                    else
                        this.docViewer.docViewer.GetScrollViewer().UpdateLayout();
                }

            }


            // Pumps pending messages so the resize and layout events can be handled before
            // returning.
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
        }

        private void sv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // First phase after the resize: fit the requested pages across, or just refresh the
            // layout for a single page, then hand over to the zoom phase.
            if (bSetMaxPages)
            {
                bSetMaxPages = false;
                bSetZoom = true;
                zoomReapplyCount = 0;

                if (_MaxPagesAcross > 1)
                    this.docViewer.docViewer.FitToMaxPagesAcross(_MaxPagesAcross);
                else
                    this.docViewer.docViewer.GetScrollViewer().UpdateLayout();
            }
        }

        private void sv_LayoutUpdated(object sender, EventArgs e)
        {
            // Second phase: the target zoom is applied once, and the handler returns to wait for
            // the next layout pass.
            if (bSetZoom)
            {
                bSetZoom = false;
                this.docViewer.Zoom = _zoom;
                this.docViewer.docViewer.GetScrollViewer().UpdateLayout();
                return;
            }

            if (bSetPosition)
            {
                // A multi-page fit can change the zoom, so the zoom is applied again on up to
                // three more layout passes before the position is set.
                if (_MaxPagesAcross > 1 && zoomReapplyCount < 3)
                {
                    this.docViewer.Zoom = _zoom;
                    zoomReapplyCount++;
                    return;
                }

                // Final phase: the offsets are stored on the viewer and scrolled to. Both handlers
                // are then removed so later layout passes leave the view alone.
                bSetPosition = false;
                this.docViewer.Top = _top;
                this.docViewer.Left = _left;
                this.docViewer.docViewer.GetScrollViewer().ScrollToVerticalOffset(_top);
                docViewer.docViewer.GetScrollViewer().ScrollToHorizontalOffset(_left);
                docViewer.docViewer.GetScrollViewer().LayoutUpdated -= sv_LayoutUpdated;
                docViewer.docViewer.GetScrollViewer().SizeChanged -= sv_SizeChanged;
                this.docViewer.docViewer.GetScrollViewer().InvalidateScrollInfo();
                this.docViewer.docViewer.GetScrollViewer().UpdateLayout();

            }
        }
    }
}
