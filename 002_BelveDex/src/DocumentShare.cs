/*
 * Stores a document's bytes together with its viewer state (rotation, zoom, mode, scroll offsets
 * and sizes, printer and job name) and moves it through an XML file. Save serializes a
 * DocumentShare into a newly created temporary file and returns that file's path, and Load reads
 * such a file back into a new instance.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls;
using System.Windows;

namespace BelveDex
{
    #region DocumentShare

    /// <summary>
    /// XmlSerializer writes every public read/write property here; the two byte arrays go into the
    /// XML as base64 text.
    /// </summary>
    [Serializable]
    public class DocumentShare
    {
        public byte[] Data1 { get; set; }
        public byte[] Data2 { get; set; }
        public bool IsPDF { get; set; }
        public string strDocPath { get; set; }
        public string strDefaultPrinterName { get; set; }
        public string JobName { get; set; }
        public int Rotation { get; set; }
        public double Zoom { get; set; }
        public int Mode { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double ScrollableHeight { get; set; }
        public double ScrollableWidth { get; set; }
        public double ActualHeight { get; set; }
        public double ActualWidth { get; set; }
        public int MaxPagesAcross { get; set; }
    }
    #endregion

    #region DocumentShareMgr

    public static class DocumentShareMgr
    {
        public static DocumentShare Load(string strFile)
        {
            XmlSerializer formatter = new XmlSerializer(typeof(DocumentShare));
            // Any DTD in the file makes the reader throw, and with no resolver the reader does not
            // fetch external resources.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // FileMode.Open throws if the file is missing, and FileShare.Read lets other readers
            // open the same file at the same time.
            using (Stream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                DocumentShare dsh = (DocumentShare)formatter.Deserialize(reader);
                stream.Close();
                return dsh;
            }
        }

        public static string Save(DocumentShare doc)
        {
            XmlSerializer formatter = new XmlSerializer(typeof(DocumentShare));
            // GetTempFileName creates an empty, uniquely named file, and FileMode.Create then
            // overwrites it. Nothing here deletes the file, so the caller holding the returned
            // path owns it.
            string path = Path.GetTempFileName(); ;
            using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(stream, doc);
                stream.Close();
            }
            return path;
        }
    }
    #endregion
}
