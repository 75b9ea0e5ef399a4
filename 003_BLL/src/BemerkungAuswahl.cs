namespace BLL
{
    /// <summary>
    /// Auswahlmöglichkeiten für Bemerkungen im Journal
    /// und in der Suchtmittelkontoauswertung
    /// </summary>
    public enum BemerkungAuswahl
    {
        /// <summary>
        /// Nein is 0, so an unset value means no remarks.
        /// </summary>
        Nein,
        Eingang,
        Ausgang,
        EingangAusgang
    }
}
