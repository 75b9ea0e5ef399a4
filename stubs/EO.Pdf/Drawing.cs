// Stand-in for the EO.Pdf library: sizes and images.
using System.Drawing.Imaging;
using System.IO;

namespace EO.Pdf.Drawing
{
    /// <summary>
    /// A size in points.
    /// </summary>
    public struct PdfSize
    {
        public float Width { get; }
        public float Height { get; }

        public PdfSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// An image taken over as PNG, which the PDF writer embeds.
    /// </summary>
    public class PdfImage
    {
        internal byte[] PngBytes { get; }

        public PdfImage(System.Drawing.Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                PngBytes = ms.ToArray();
            }
        }
    }
}
