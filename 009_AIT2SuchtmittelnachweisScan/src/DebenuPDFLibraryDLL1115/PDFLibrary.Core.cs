namespace DebenuPDFLibraryDLL1115
{
    /// <summary>
    /// Wrapper over the PDF library DLL: one library instance per object. When the DLL cannot be
    /// loaded, dll stays null and every call returns 0.
    /// </summary>
    public partial class PDFLibrary
    {
        private DLL dll;
        private int instanceID;

        public PDFLibrary(string dllFileName)
        {
            try
            {
                dll = new DLL(dllFileName);
                instanceID = dll.DebenuPDFLibraryCreateLibrary();
            }
            catch (System.Exception)
            {
                dll = null;
            }
        }

        public int UnlockKey(string LicenseKey)
        {
            if (dll == null)
                return 0;
            return dll.DebenuPDFLibraryUnlockKey(instanceID, LicenseKey);
        }

        public int LoadFromString(byte[] Source, string Password)
        {
            if (dll == null)
                return 0;
            return dll.DebenuPDFLibraryLoadFromString(instanceID, Source, Password);
        }

        public int RenderDocumentToFile(double DPI, int StartPage, int StopPage, int Options, string FileName)
        {
            if (dll == null)
                return 0;
            return dll.DebenuPDFLibraryRenderDocumentToFile(instanceID, DPI, StartPage, StopPage, Options, FileName);
        }
    }
}
