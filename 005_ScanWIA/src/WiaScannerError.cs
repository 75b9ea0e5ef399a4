namespace ScanWIA
{
    // https://docs.microsoft.com/en-us/windows/desktop/wia/-wiastg-error-reference

    public enum WiaScannerError : uint
    {
        /// <summary>
        /// Values are raw HRESULTs, so COMException codes cast straight to them.
        /// </summary>
        LibraryNotInstalled = 0x80040154,
        OutputFileExists = 0x80070050,
        ScannerNotAvailable = 0x80210015,
        OperationCancelled = 0x80210064,
        ScannerOffline = 0x80210005
    }
}
