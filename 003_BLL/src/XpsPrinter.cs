using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace BLL
{
    /// <summary>
    /// Prints a finished list: on the printer chosen in the dialog, or without a dialog on the
    /// default printer. The job carries the list's print ticket name.
    /// </summary>
    public static class XpsPrinter
    {
        public static void PrintDocument(XpsDocument document, PrintDialog dialog, string jobName)
        {
            (dialog ?? new PrintDialog()).PrintDocument(document.GetFixedDocumentSequence().DocumentPaginator, jobName);
        }
    }
}
