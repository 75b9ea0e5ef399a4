using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AIT2SuchtmittelnachweisScan;
using ScanDAL;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Tests.Scan
{
    public class BarcodeTests
    {
        internal const string SG = "SG1234567890";
        internal const string REZEPT = "2123456000016";

        /// <summary>A white A4 page at 150 dpi with a prescription number and an SG vignette.</summary>
        internal static Bitmap Page(bool upsideDown)
        {
            // 1240 x 1754 pixels is A4 at 150 dpi.
            var page = new Bitmap(1240, 1754);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                // The black square marks the top left, so the rotation test can tell which way up
                // a page is.
                g.FillRectangle(Brushes.Black, 40, 40, 60, 60);
                // Codes without text below: libgdiplus' text drawing crashes when test classes draw at once.
                var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 500, Height = 120, Margin = 20, PureBarcode = true } };
                g.DrawImage(writer.Write(REZEPT), 200, 300);
                g.DrawImage(writer.Write(SG), 200, 900);
            }
            // A 180-degree turn makes the page upside down without mirroring it.
            if (upsideDown)
                page.RotateFlip(RotateFlipType.Rotate180FlipNone);
            return page;
        }

        [Fact]
        public void ReadsAndClassifiesTheCodesOfAPage()
        {
            List<Barcode> codes = Barcode.GetBarcodes(Page(false));

            Assert.Equal(2, codes.Count);
            Assert.Contains(codes, b => b.Code == REZEPT && b.Typ == BarcodeTyp.RezeptId && !b.Erode);
            Assert.Contains(codes, b => b.Code == SG && b.Typ == BarcodeTyp.SGVignette && !b.Erode);
            // Upright codes lie near 0 degrees, which may be reported just above 0 or just below
            // 360.
            Assert.All(codes, b => Assert.True(b.Angle < 1 || b.Angle > 359));
        }

        [Fact]
        public void APageWithoutVignetteIsReadAgainEroded()
        {
            var page = new Bitmap(1240, 600);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 500, Height = 120, Margin = 20, PureBarcode = true } };
                g.DrawImage(writer.Write(REZEPT), 200, 200);
            }

            List<Barcode> codes = Barcode.GetBarcodes(page);

            // Without a vignette the page is read a second time eroded; both passes find the
            // prescription code, the plain pass first.
            Assert.Equal(new[] { false, true }, codes.Select(b => b.Erode).ToArray());
            Assert.All(codes, b => Assert.Equal(REZEPT, b.Code));
        }

        [Theory]
        [InlineData("2123456000016", true)]
        [InlineData("2123456000017", false)] // wrong check digit
        [InlineData("2123459000016", false)] // 7th digit 9
        [InlineData("2999990000016", false)] // reserved prefix
        public void PrintedPrescriptionNumberRule(string number, bool valid)
        {
            Assert.Equal(valid, Barcode.IsAufgedruckteRezeptNummer(number));
        }
    }

    public class RotationTests
    {
        [Fact]
        public void UpsideDownFileIsTurnedAndItsCodesCopied()
        {
            // The loader reads from a path, so the page goes to a uniquely named temp file that is
            // removed once loaded.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gif");
            BarcodeTests.Page(true).Save(file, ImageFormat.Gif);
            ScanData sd = DocumentScan.DoLoadDokumentFromFile(file, 0, ScanLogic.PDF2Image).Single();
            File.Delete(file);
            Assert.Equal(BarcodeTests.REZEPT, sd.RezeptNr);

            double angle = ScanLogic.GetRotation(sd.lstBarcodes, sd, 0);
            // The range leaves room for detection error around 180 degrees.
            Assert.InRange(angle, 160, 200);
            // GetRotation also fills the code fields of sd, as the SG number shows.
            Assert.Equal(BarcodeTests.SG, sd.SgNr);

            // The thumbnails are filled from the low- and high-resolution bytes so
            // CheckAngleRotate has all three images to turn.
            sd.docScan.Thumb1_BMP = new Bitmap(new MemoryStream(sd.BitmapLowRes));
            sd.docScan.Thumb2_BMP = new Bitmap(new MemoryStream(sd.BitmapHighRes));
            sd.docScan.SetData(sd.ImageBytes);
            ScanLogic.CheckAngleRotate(sd.docScan, sd.docScan, sd, angle);

            // The black marker of the upright page is back at the top left, in all three images.
            foreach (byte[] img in new[] { sd.ImageBytes, sd.BitmapLowRes, sd.BitmapHighRes })
            {
                var bmp = new Bitmap(new MemoryStream(img));
                // The marker spans 40 to 100 px on the 1240 x 1754 page, so its centre at 70 is
                // scaled to each image; the opposite corner has to be white.
                Assert.True(bmp.GetPixel(bmp.Width * 70 / 1240, bmp.Height * 70 / 1754).GetBrightness() < 0.3);
                Assert.True(bmp.GetPixel(bmp.Width - 1 - bmp.Width * 70 / 1240, bmp.Height - 1 - bmp.Height * 70 / 1754).GetBrightness() > 0.7);
            }
        }

        [Fact]
        public void OnlyUpsideDownAnglesTurnThePage()
        {
            var sd = new ScanData { ImageBytes = new byte[] { 1 } };
            var ds = new DocumentScan();
            // 90 degrees does not turn the page, so the single byte, which is no image at all, is
            // never decoded and stays as it was.
            ScanLogic.CheckAngleRotate(ds, ds, sd, 90);
            Assert.Equal(new byte[] { 1 }, sd.ImageBytes);
        }

        [Fact]
        public void ErodedCodesGiveNoAngle()
        {
            var sd = new ScanData();
            var codes = new List<Barcode>
            {
                new Barcode { Code = "NAR123", Typ = BarcodeTyp.NAR, Angle = 90 },
                new Barcode { Code = "HERNAR9", Typ = BarcodeTyp.HERNAR, Angle = 180, Erode = true }
            };
            // The eroded code gives neither an angle nor a field, so the 90 degrees come from the
            // NAR code.
            Assert.Equal(90, ScanLogic.GetRotation(codes, sd, 0));
            Assert.Equal("NAR123", sd.NAR);
            Assert.Null(sd.HERNAR);
        }

        [Fact]
        public void DeskewStraightensATiltedPage()
        {
            var page = new Bitmap(1000, 1000);
            page.SetResolution(150, 150);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                // The bars are drawn under a 3-degree transform; the ranges allow 0.4 degrees of
                // detection error.
                g.RotateTransform(3);
                for (int y = 50; y < 900; y += 40)
                    g.FillRectangle(Brushes.Black, 100, y, 700, 10);
            }
            Assert.InRange(new gmseDeskew(page).GetSkewAngle(), 2.6, 3.4);

            var straight = new Bitmap(new MemoryStream(DeSkew.ProcessImage(page, page)));
            Assert.InRange(new gmseDeskew(straight).GetSkewAngle(), -0.4, 0.4);
        }

        internal static byte[] Gif(Image img)
        {
            var ms = new MemoryStream();
            img.Save(ms, ImageFormat.Gif);
            return ms.ToArray();
        }
    }

    public class DocumentTests
    {
        [Fact]
        public void ScaleMakesThumbAndHighResKeepingTheAspect()
        {
            byte[] low = null, high = null;
            // A 2:1 source gives 2:1 outputs: full target width, half of it as height.
            DocumentScan.Scale(RotationTests.Gif(new Bitmap(3200, 1600)), ref low, ref high);
            var l = new Bitmap(new MemoryStream(low));
            var h = new Bitmap(new MemoryStream(high));
            Assert.Equal(new Size(DocumentScan.THUMB_SIZE, DocumentScan.THUMB_SIZE / 2), l.Size);
            Assert.Equal(new Size(DocumentScan.HIGHRES_SIZE, DocumentScan.HIGHRES_SIZE / 2), h.Size);
            // The thumbnail stays GIF, like the input.
            Assert.Equal(ImageFormat.Gif, l.RawFormat);

            DocumentScan.Scale(RotationTests.Gif(new Bitmap(100, 50)), ref low, ref high);
            // An image smaller than the targets is not enlarged: 100 x 50 stays 100 x 50.
            Assert.Equal(new Size(100, 50), new Bitmap(new MemoryStream(high)).Size);
        }
    }

    public class ScannerTests
    {
        [Fact]
        public void ScansAPageThroughTheSavedScanner()
        {
            // Needs a scanner saved for this machine; its settings go under a key of the test's
            // own.
            Assert.True(ScanWIA.Utils.InitScanner(ScanDataAccess.GetScannerId(null), @"Software\Tests.Scan", false));
            Assert.False(ScanWIA.Utils.HasFeeder);

            using (IDisposable adapter = ScanWIA.Utils.GetWiaScannerAdapter())
            {
                var r = ScanWIA.Utils.ScanImage(adapter, ImageFormat.Bmp, ScanWIA.WiaScannerAdapter.SCAN_DUNKEL, 0, 0, 0);
                Assert.Equal(ImageFormat.Bmp, new Bitmap(new MemoryStream(r.Image)).RawFormat);
                Assert.False(r.HasFeeder);
                // The result reports SCAN_NORMAL although SCAN_DUNKEL was requested.
                Assert.Equal(ScanWIA.WiaScannerAdapter.SCAN_NORMAL, r.PostProcessing_iDark);
            }
        }

        [Fact]
        public void UploadRethrowsErrorsOtherThanDeadlocks()
        {
            // An unopened connection raises InvalidOperationException, which is no deadlock, so it
            // reaches the caller.
            Assert.Throws<InvalidOperationException>(() => ScanDataAccess.UploadImage(new ScanData(), new SqlConnection(), 1, -1));
        }
    }
}
