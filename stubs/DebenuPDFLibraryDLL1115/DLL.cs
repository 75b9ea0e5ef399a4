// Stand-in for the Debenu PDF library DLL (DebenuPDFLibraryDLL1115.dll), which no registry
// serves: only the exported functions that DebenuPDFLibraryDLL1115.PDFLibrary calls. Loading and
// rendering are handed on to Docnet.Core (PDFium). Like the library, it renders nothing until
// UnlockKey has been called with a key.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;

namespace DebenuPDFLibraryDLL1115
{
    public class DLL
    {
        private class Instance
        {
            public bool Unlocked;
            public byte[] Document;
        }

        private readonly Dictionary<int, Instance> _instances = new Dictionary<int, Instance>();

        /// <summary>The path names the library file; the stand-in needs none.</summary>
        public DLL(string dllFileName)
        {
        }

        public int DebenuPDFLibraryCreateLibrary()
        {
            int id = _instances.Count + 1;
            _instances[id] = new Instance();
            return id;
        }

        /// <summary>Returns 1 when the library is unlocked by the key, else 0.</summary>
        public int DebenuPDFLibraryUnlockKey(int instanceID, string licenseKey)
        {
            Instance inst;
            if (!_instances.TryGetValue(instanceID, out inst) || string.IsNullOrEmpty(licenseKey))
                return 0;
            inst.Unlocked = true;
            return 1;
        }

        /// <summary>PDFium reads every content stream, so the safety level changes nothing here.</summary>
        public int DebenuPDFLibraryUseUnsafeContentStreams(int instanceID, int safetyLevel)
        {
            return _instances.ContainsKey(instanceID) ? 1 : 0;
        }

        /// <summary>Takes the PDF from memory; returns 1 when it can be read, else 0.</summary>
        public int DebenuPDFLibraryLoadFromString(int instanceID, byte[] source, string password)
        {
            Instance inst;
            if (!_instances.TryGetValue(instanceID, out inst) || source == null)
                return 0;
            try
            {
                using (var reader = DocLib.Instance.GetDocReader(source, password ?? "", new PageDimensions(1.0)))
                    if (reader.GetPageCount() < 1)
                        return 0;
            }
            catch (Exception)
            {
                return 0;
            }
            inst.Document = source;
            return 1;
        }

        /// <summary>
        /// Renders the pages startPage..stopPage at dpi into files named like fileName with the page
        /// number before the extension ("x.png" gives "x1.png"), as PNG: the one kind the program asks
        /// for (options 5). Returns 1 on success, 0 when locked, without document or on error.
        /// </summary>
        public int DebenuPDFLibraryRenderDocumentToFile(int instanceID, double dpi, int startPage, int stopPage, int options, string fileName)
        {
            Instance inst;
            if (!_instances.TryGetValue(instanceID, out inst) || !inst.Unlocked || inst.Document == null)
                return 0;
            try
            {
                using (var reader = DocLib.Instance.GetDocReader(inst.Document, new PageDimensions(dpi / 72.0)))
                {
                    if (startPage < 1 || stopPage > reader.GetPageCount() || startPage > stopPage)
                        return 0;
                    string name = Path.Combine(Path.GetDirectoryName(fileName) ?? "", Path.GetFileNameWithoutExtension(fileName));
                    for (int page = startPage; page <= stopPage; page++)
                        using (var pageReader = reader.GetPageReader(page - 1))
                        using (var bmp = ToBitmap(pageReader.GetImage(), pageReader.GetPageWidth(), pageReader.GetPageHeight(), dpi))
                            bmp.Save(name + page + Path.GetExtension(fileName), ImageFormat.Png);
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>PDFium gives BGRA with a transparent background; it is laid on white.</summary>
        private static Bitmap ToBitmap(byte[] bgra, int w, int h, double dpi)
        {
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int i = 0; i < bgra.Length; i += 4)
            {
                int a = bgra[i + 3];
                for (int c = 0; c < 3; c++)
                    bgra[i + c] = (byte)((bgra[i + c] * a + 255 * (255 - a)) / 255);
                bgra[i + 3] = 255;
            }
            for (int y = 0; y < h; y++)
                Marshal.Copy(bgra, y * w * 4, data.Scan0 + y * data.Stride, w * 4);
            bmp.UnlockBits(data);
            bmp.SetResolution((float)dpi, (float)dpi);
            return bmp;
        }
    }
}
