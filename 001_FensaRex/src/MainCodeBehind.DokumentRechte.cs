/*
 * Decides, for an item passed as object, whether it can be marked valid, marked invalid or
 * rotated, returning false for anything that is not a ScanDataAttached. With a DB document
 * present, the valid and invalid checks are exact opposites driven by its IstGeloescht flag, so
 * exactly one of them is true.
 */
using DraleRia;
using ScanDAL;
using System.Windows;

namespace FensaRex
{
    /// <summary>
    /// Interaktionslogik für MainCodeBehind.xaml
    /// </summary>

    public partial class MainCodeBehind
    {
        /// <summary>
        /// Marking valid is offered only while the document's IstGeloescht flag is set.
        /// </summary>
        private bool GetCanMakeGueltig(object o)
        {
            var scanData = o as ScanDataAttached;
            if (scanData != null)
            {
                if (scanData.DBDokument == null)
                    return false; // kein Valide Skan-Datensatz
                else
                    return scanData.DBDokument.IstGeloescht;
            }
            else
            {
                return false;
            }
        }

        private bool GetCanMakeUngueltig(object o)
        {
            var scanData = o as ScanDataAttached;
            if (scanData != null)
            {
                if (scanData.DBDokument == null)
                    return false; // kein Valide Skan-Datensatz
                else
                    return !scanData.DBDokument.IstGeloescht;
            }
            else
            {
                return false;
            }
        }

        private bool GetCanRotate(object o)
        {
            var scanData = o as ScanDataAttached;
            if (scanData != null)
            {
                // String inequality is case-sensitive, so only exactly "XPS" blocks rotation;
                // "xps" or a null Typ still allow it.
                return scanData.Typ != "XPS";
            }
            else
            {
                return false;
            }
        }

    }
}
