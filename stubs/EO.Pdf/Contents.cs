// Stand-in for the EO.Pdf library: page contents (images placed by a matrix), drawn with PDFsharp.
using System.Collections.Generic;
using System.IO;
using EO.Pdf.Drawing;
using PdfSharp.Drawing;

namespace EO.Pdf.Contents
{
    public abstract class PdfContent
    {
        internal abstract void Draw(XGraphics gfx);
    }

    public class PdfContentCollection : List<PdfContent>
    {
    }

    /// <summary>
    /// An image filling the unit square that GfxMatrix maps onto the page (points, origin top
    /// left): Translate sets the corner, Scale the size.
    /// </summary>
    public class PdfImageContent : PdfContent
    {
        internal PdfImage Image { get; }

        public PdfMatrix GfxMatrix { get; } = new PdfMatrix();

        public PdfImageContent(PdfImage image)
        {
            Image = image;
        }

        internal override void Draw(XGraphics gfx)
        {
            using (var ms = new MemoryStream(Image.PngBytes))
            using (XImage img = XImage.FromStream(ms))
            {
                gfx.Save();
                gfx.MultiplyTransform(new XMatrix(GfxMatrix.M11, GfxMatrix.M12, GfxMatrix.M21, GfxMatrix.M22, GfxMatrix.OffsetX, GfxMatrix.OffsetY));
                gfx.DrawImage(img, 0, 0, 1, 1);
                gfx.Restore();
            }
        }
    }

    /// <summary>
    /// Affine matrix; Translate and Scale act before the transformation already held.
    /// </summary>
    public class PdfMatrix
    {
        internal float M11 { get; private set; } = 1;
        internal float M12 { get; private set; }
        internal float M21 { get; private set; }
        internal float M22 { get; private set; } = 1;
        internal float OffsetX { get; private set; }
        internal float OffsetY { get; private set; }

        public void Translate(float x, float y)
        {
            OffsetX += M11 * x + M21 * y;
            OffsetY += M12 * x + M22 * y;
        }

        public void Scale(float x, float y)
        {
            M11 *= x;
            M12 *= x;
            M21 *= y;
            M22 *= y;
        }
    }
}
