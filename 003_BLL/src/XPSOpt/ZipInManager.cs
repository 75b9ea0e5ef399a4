using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace BLL.XPSOpt
{
    /// <summary>
    /// One file of a zip archive as ZipInManager hands it out: its name, its folder inside the
    /// archive, its bytes and the zip entry (for date and size).
    /// </summary>
    public class ZipFileInfo
    {
        public string FileName { get; set; }
        public string Folder { get; set; }
        public byte[] Content { get; set; }
        public ZipEntry Entry { get; set; }
    }

    /// <summary>
    /// Read side of ZipManager. With onlyFile set, only the file of that name has its bytes read;
    /// the other files are listed with Content null, so a large archive is not held in memory.
    /// </summary>
    public class ZipInManager : IDisposable
    {
        private readonly ZipFile zipFile;
        private readonly string onlyFile;

        public ZipInManager(byte[] data) : this(new MemoryStream(data, false), null) { }

        public ZipInManager(byte[] data, string onlyFile) : this(new MemoryStream(data, false), onlyFile) { }

        public ZipInManager(Stream stream) : this(stream, null) { }

        public ZipInManager(Stream stream, string onlyFile)
        {
            zipFile = new ZipFile(stream);
            zipFile.IsStreamOwner = false;
            this.onlyFile = onlyFile;
        }

        /// <summary>
        /// The files directly inside folder ("" is the root; '\' and '/' both separate). A null
        /// folder lists every file of the archive.
        /// </summary>
        public List<ZipFileInfo> GetFilesFromFolder(string folder, string onlyFile = null)
        {
            onlyFile = onlyFile ?? this.onlyFile;
            string wanted = folder == null ? null : folder.Replace('\\', '/').Trim('/');
            var result = new List<ZipFileInfo>();
            foreach (ZipEntry entry in zipFile)
            {
                if (!entry.IsFile)
                    continue;
                string name = entry.Name.Replace('\\', '/');
                int iSlash = name.LastIndexOf('/');
                string entryFolder = iSlash < 0 ? "" : name.Substring(0, iSlash);
                if (wanted != null && !string.Equals(entryFolder, wanted, StringComparison.OrdinalIgnoreCase))
                    continue;
                var info = new ZipFileInfo() { FileName = name.Substring(iSlash + 1), Folder = entryFolder, Entry = entry };
                if (onlyFile == null || info.FileName == onlyFile)
                    info.Content = ReadEntry(entry);
                result.Add(info);
            }
            return result;
        }

        private byte[] ReadEntry(ZipEntry entry)
        {
            using (Stream input = zipFile.GetInputStream(entry))
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public void Dispose()
        {
            zipFile.Close();
        }
    }
}
