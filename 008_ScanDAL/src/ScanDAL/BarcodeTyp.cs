namespace ScanDAL
{
    /// <summary>
    /// Kind of a barcode found on a page, as Barcode.GetBarcodeTyp classifies it by its prefix.
    /// </summary>
    public enum BarcodeTyp
    {
        SGVignette,
        RezeptId,
        SVNr,
        NAR,
        HERNAR,
        eRezId
    }
}
