namespace BLL
{
    /// <summary>
    /// Dokumenttypen im System
    /// </summary>
    public enum DokumentenTyp
    {
        /// <summary>
        /// Xps is 0, so an unset value reads as Xps.
        /// </summary>
        Xps,
        Tiff
    }
}
