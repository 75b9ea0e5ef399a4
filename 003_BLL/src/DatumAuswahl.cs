namespace BLL
{
    /// <summary>
    /// Werte für die Datums-AutoComplete-Box
    /// </summary>
    public enum DatumAuswahl
    {
        /// <summary>
        /// KeinVorschlag is 0, so an unset value offers no date.
        /// </summary>
        KeinVorschlag,
        TagesDatum,
        Vorbeleg
    }
}
