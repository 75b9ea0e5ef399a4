namespace BLL
{
    /// <summary>
    /// Für die Bestandsauswertung wählbar zwischen dem Bestand
    /// zum Menü-Ausführungsdatum oder zum aktuellen Datum
    /// </summary>
    public enum LagerstandsAuswahl
    {
        /// <summary>
        /// PerBuchungsdatum is 0 and therefore the default when nothing is set.
        /// </summary>
        PerBuchungsdatum,
        PerHeute
    }
}
