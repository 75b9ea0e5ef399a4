/*
 * Renders the first page of an in-memory PDF to PNG bytes through one PDF library instance,
 * created on first use from the DLL beside the entry assembly and kept for the life of the
 * process.
 */
using DAL;
using DebenuPDFLibraryDLL1115;
using ScanDAL;
using System;
using System.IO;
using System.Reflection;

namespace AIT2SuchtmittelnachweisScan
{
    public static class DebenuMgr
    {
        static PDFLibrary _lib2;

        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }


        public static void Init()
        {
            // Only the first call creates the instance; every later call reuses it, so loaded
            // documents and settings carry over between conversions.
            if (_lib2 == null)
                _lib2 = new PDFLibrary(GetAssemblyPath() + @"\DebenuPDFLibraryDLL1115.dll");
        }
        public static byte[] PDF2PNG(byte[] baInput)
        {
            Init();

            _lib2.UnlockKey(MiniCrypt.DecodeString("X,Y]\"YY,YP\"\\\"]X^\"(XZX(\"_X,X[\"*Y*Y[%_%Y%/%^Y_%X%^X\\"));

            _lib2.LoadFromString(baInput, "");
            String tempfile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();
            _lib2.RenderDocumentToFile(300, 1, 1, 5, tempfile + ".png");
            // The page is read back from the name with "1" before the extension and then deleted;
            // the name passed to RenderDocumentToFile is not read itself.
            byte[] bRet = File.ReadAllBytes(tempfile + "1.png");
            File.Delete(tempfile + "1.png");

            return bRet;
        }
    }
}
