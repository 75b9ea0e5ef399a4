using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ScanDAL
{
    /// <summary>
    /// One scanned or loaded page with its images and the codes read from it.
    /// </summary>
    public class ScanData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            RaisePropertyChanged(propertyName);
        }

        private string _Typ, _Filename, _SvNr, _RezeptNr, _eRezId, _SgNr, _NAR, _HERNAR, _MetadataText;
        private byte[] _ImageBytes, _BitmapLowRes, _BitmapHighRes;
        private int _Rotation;

        /// <summary>Document type such as "GIF", "PDF", "ePDF" or "XPS".</summary>
        public string Typ { get { return _Typ; } set { Set(ref _Typ, value, "Typ"); } }

        public byte[] ImageBytes
        {
            get { return _ImageBytes; }
            set { Set(ref _ImageBytes, value, "ImageBytes"); RaisePropertyChanged("ImageBytesDisplay"); }
        }

        /// <summary>The bytes a viewer shows: the document itself.</summary>
        public byte[] ImageBytesDisplay { get { return ImageBytes; } }

        public string Filename { get { return _Filename; } set { Set(ref _Filename, value, "Filename"); } }

        public byte[] BitmapLowRes
        {
            get { return _BitmapLowRes; }
            set { Set(ref _BitmapLowRes, value, "BitmapLowRes"); RaisePropertyChanged("BitmapThumb"); }
        }

        public byte[] BitmapHighRes { get { return _BitmapHighRes; } set { Set(ref _BitmapHighRes, value, "BitmapHighRes"); } }

        /// <summary>The preview thumbnail, which is the low-resolution image.</summary>
        public byte[] BitmapThumb { get { return BitmapLowRes; } set { BitmapLowRes = value; } }

        public string SvNr { get { return _SvNr; } set { Set(ref _SvNr, value, "SvNr"); } }
        public string RezeptNr { get { return _RezeptNr; } set { Set(ref _RezeptNr, value, "RezeptNr"); RaisePropertyChanged("sd_eRezIdOrRezeptNummer"); } }
        public string eRezId { get { return _eRezId; } set { Set(ref _eRezId, value, "eRezId"); RaisePropertyChanged("sd_eRezIdOrRezeptNummer"); } }
        public string SgNr { get { return _SgNr; } set { Set(ref _SgNr, value, "SgNr"); } }
        public string NAR { get { return _NAR; } set { Set(ref _NAR, value, "NAR"); } }
        public string HERNAR { get { return _HERNAR; } set { Set(ref _HERNAR, value, "HERNAR"); } }
        public string MetadataText { get { return _MetadataText; } set { Set(ref _MetadataText, value, "MetadataText"); } }
        public int Rotation { get { return _Rotation; } set { Set(ref _Rotation, value, "Rotation"); } }

        /// <summary>
        /// A non-blank e-prescription id takes the place of RezeptNr, as in ScanDataAccess.UploadImage.
        /// </summary>
        public string sd_eRezIdOrRezeptNummer
        {
            get { return !string.IsNullOrWhiteSpace(eRezId) ? eRezId : RezeptNr; }
        }

        /// <summary>Running number of the page within one scan run.</summary>
        public int ScanId { get; set; }

        public List<Barcode> lstBarcodes { get; set; } = new List<Barcode>();

        public DocumentScan docScan { get; set; }

        private static string AssemblyDir
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Native libraries shipped beside ScanDAL.dll are found from any working directory.
        /// </summary>
        public static void InitLibs()
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.StartsWith(AssemblyDir + Path.PathSeparator))
                Environment.SetEnvironmentVariable("PATH", AssemblyDir + Path.PathSeparator + path);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// The PDF library iSEDQuickPDF.dll exists for 32-bit processes only; it is loaded from
        /// ScanDAL's folder there.
        /// </summary>
        public static void InitLibsX86Only()
        {
            if (IntPtr.Size == 4)
                LoadLibrary(Path.Combine(AssemblyDir, "iSEDQuickPDF.dll"));
        }

        /// <summary>
        /// Uploads the pages in list order; page i gets the sort index sortBase + i.
        /// </summary>
        public static void UploadImages(List<ScanData> lst, string connectionString, int sortBase, int queueId, long aliveId)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                for (int i = 0; i < lst.Count; i++)
                    ScanDataAccess.UploadImage(lst[i], cn, queueId, aliveId, sortBase + i);
            }
        }
    }
}
