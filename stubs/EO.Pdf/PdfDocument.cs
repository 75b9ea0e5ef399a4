// Stand-in for the EO.Pdf library (not served by any registry): only the members that
// BLL.DocumentManager calls. The PDF work is handed on to the NuGet package PDFsharp.
using System.Collections.Generic;
using System.IO;
using EO.Pdf.Contents;
using EO.Pdf.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;

namespace EO.Pdf
{
    /// <summary>
    /// Library licence registration. The stand-in only keeps the key.
    /// </summary>
    public static class Runtime
    {
        internal static string LicenseKey { get; private set; }

        public static void AddLicense(string key)
        {
            LicenseKey = key;
        }
    }

    /// <summary>
    /// Page sizes in points (1/72 inch).
    /// </summary>
    public static class PdfPageSizes
    {
        public static readonly PdfSize A4 = new PdfSize(595.28f, 841.89f);
    }

    /// <summary>
    /// A PDF document: pages read from a PDF, or new pages drawn from their contents when the
    /// document is saved.
    /// </summary>
    public class PdfDocument
    {
        public PdfPageCollection Pages { get; } = new PdfPageCollection();

        public PdfDocument()
        {
        }

        public PdfDocument(Stream stream)
        {
            var source = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
            foreach (PdfSharp.Pdf.PdfPage page in source.Pages)
                Pages.Add(new PdfPage(page));
        }

        /// <summary>
        /// A new document with count pages starting at page index start.
        /// </summary>
        public PdfDocument Clone(int start, int count)
        {
            var result = new PdfDocument();
            for (int i = start; i < start + count && i < Pages.Count; i++)
                result.Pages.Add(Pages[i]);
            return result;
        }

        /// <summary>
        /// Writes the document to stream and leaves the stream open.
        /// </summary>
        public void Save(Stream stream)
        {
            var doc = new PdfSharp.Pdf.PdfDocument();
            foreach (PdfPage page in Pages)
            {
                if (page.Source != null)
                {
                    doc.AddPage(page.Source);
                    continue;
                }
                var target = doc.AddPage();
                target.Width = XUnit.FromPoint(page.Size.Width);
                target.Height = XUnit.FromPoint(page.Size.Height);
                using (XGraphics gfx = XGraphics.FromPdfPage(target))
                {
                    foreach (PdfContent content in page.Contents)
                        content.Draw(gfx);
                }
            }
            doc.Save(stream, false);
        }
    }

    public class PdfPageCollection : List<PdfPage>
    {
        /// <summary>
        /// Appends an empty A4 page.
        /// </summary>
        public PdfPage Add()
        {
            var page = new PdfPage(null);
            Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        internal PdfSharp.Pdf.PdfPage Source { get; }

        public PdfSize Size { get; set; } = PdfPageSizes.A4;

        public PdfContentCollection Contents { get; } = new PdfContentCollection();

        internal PdfPage(PdfSharp.Pdf.PdfPage source)
        {
            Source = source;
            if (source != null)
                Size = new PdfSize((float)source.Width.Point, (float)source.Height.Point);
        }
    }
}
