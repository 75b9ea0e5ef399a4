/*
 * Exposes the unsafe content stream setting, returning 0 when no native DLL is loaded.
 */
namespace DebenuPDFLibraryDLL1115
{
    public partial class PDFLibrary
    {
        public int UseUnsafeContentStreams(int SafetyLevel)
        {
            if (dll == null)
                return 0;
            return dll.DebenuPDFLibraryUseUnsafeContentStreams(instanceID, SafetyLevel);
        }
    }
}
