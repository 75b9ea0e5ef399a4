using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;

namespace SuchtmittelnachweisService.PdfUtilities
{
    /// <summary>
    /// Reads the text objects of a PDF, one per page, each page's words joined by single spaces,
    /// so that a caller can search it for labels such as "Handling Unit". The reading itself is
    /// handed on to the PdfPig package.
    /// </summary>
    public static class PdfExtractor
    {
        public class PdfObject
        {
            public object Value { get; set; }
        }

        /// <summary>
        /// Returns the objects in page order. Unless leaveOpen is set, the stream is closed once it
        /// has been read.
        /// </summary>
        public static List<PdfObject> ExtractObjects(Stream pdf, bool leaveOpen)
        {
            List<PdfObject> result = new List<PdfObject>();
            try
            {
                using (PdfDocument document = PdfDocument.Open(pdf))
                {
                    foreach (var page in document.GetPages())
                    {
                        result.Add(new PdfObject { Value = string.Join(" ", page.GetWords().Select(w => w.Text)) });
                    }
                }
            }
            finally
            {
                if (!leaveOpen)
                {
                    pdf.Dispose();
                }
            }
            return result;
        }
    }
}
