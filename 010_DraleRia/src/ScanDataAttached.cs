/*
 * Extends a scan record with links to its stored document and its assignment, temporary order and
 * ID data, and checks for whether the scan differs from what was stored. HasDocumentChanged
 * compares the current rotation and both image buffers with the stored document's rotation and a
 * tuple of original bytes. That tuple has the same (low-res, high-res) shape that FillImage loads.
 * Two type checks classify a scan by its Typ, number fields and metadata text.
 */
using ScanDAL;
using System;
using System.Linq;
using System.ComponentModel;
using DraleRia;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DraleRia
{
    public class ScanDataAttached : ScanData, INotifyPropertyChanged
    {
        #region Felder und Eigenschaften

        private int _TemporaryOrder;

        /// <summary>
        /// Wird auch zum Anzeigen im ImageView verwendet!
        /// </summary>
        public int TemporaryOrder
        {
            get { return _TemporaryOrder; }
            // The setter raises a change notification on every assignment, even when the value is
            // unchanged.
            set { _TemporaryOrder = value; RaisePropertyChanged("TemporaryOrder"); }
        }

        public int TemporaryReference { get; set; }

        public DAL.Dokument DBDokument { get; set; }

        public DAL.DokumentZuordnung DBDokumentZuordnung { get; set; }
        #endregion

        #region Methoden
        /// <summary>
        /// Item1 is compared with ImageBytes and Item2 with BitmapHighRes, and evaluation stops at
        /// the first change. DBDokument must be set, because the rotation check reads it first.
        /// </summary>
        public bool HasDocumentChanged(Tuple<byte[], byte[]> origData)
        {
            return RotationChanged() || ImageContentChanged(origData.Item1) || ImageContentChanged(origData.Item2, BitmapHighRes);
        }

        public bool RotationChanged()
        {
            return DBDokument.Rotation != Rotation;
        }

        public bool IsSGeRez()
        {
            // Requires Typ "XPS" and a RezeptNr of exactly 12 characters.
            return Typ == "XPS" && RezeptNr != null && RezeptNr.Length == 12;
        }

        public bool IsHerNARAuto()
        {
            if (Typ == "ePDF" && HERNAR != null && HERNAR.Length > 0)
            {
                // A null MetadataText yields false, and the text match is case-sensitive.
                return MetadataText?.Contains("Handling Unit") == true;
            }
            return false;
        }

        /// <summary>
        /// A null orig always counts as changed. When neu is null, ImageBytes is used instead, so a
        /// null BitmapHighRes makes HasDocumentChanged compare Item2 against ImageBytes.
        /// </summary>
        public bool ImageContentChanged(byte[] orig, byte[] neu = null)
        {
            if (neu == null)
            {
                neu = ImageBytes;
            }
            
            bool bRet = false;

            if (orig == null)
            {
                return true;
            }

            // Different lengths settle the result without a scan; otherwise the bytes are compared
            // in order until the first mismatch.
            if (orig.Length != neu.Length)
            {
                bRet = true;
            }
            else
            {
                for (int i = 0; i < orig.Length; i++)
                {
                    if (orig[i] != neu[i])
                    {
                        bRet = true;
                        break;
                    }
                }
            }

            return bRet;
        }


        /// <summary>
        /// die Datei wurde im Saveorder generiert
        /// Macht abschließendes Löschen und altes Löschen der Dateien einfacher
        /// </summary>
        public bool IsTemporaryGenerated { get; set; }

        /// <summary>
        /// So kann die Message einmalig angezeigt werden
        /// </summary>
        public bool WasTemporaryGeneratedRemoveMessageShown { get; set; } = false;

        public int Pages { get; set; }

        /// <summary>Short forms of MetadataText, taken over from the stored document.</summary>
        public string MetadataTextShort { get; set; }

        public string MetadataTextShort2 { get; set; }

        public String TemporaryBelegId { get; set; }

        public void FillImage(Tuple<byte[], byte[]> tuple)
        {
            ImageBytes = tuple.Item1;
            BitmapHighRes = tuple.Item2;
        }

        /// <summary>
        /// Assigned once per instance at construction, so each object gets its own ID.
        /// </summary>
        public Guid UniqueTempId = Guid.NewGuid();
        #endregion
    }
}
