namespace BLL
{
    /// <summary>
    /// Individueller Synchronisationsstatus etwa von
    /// Kunden oder Lieferanten bzw. Änderungen an diesen
    /// </summary>
    public enum SyncState
    {
        /// <summary>
        /// Ist immer der Default-Wert.
        /// </summary>
        Unbekannt,
        /// <summary>
        /// Neu is 1; Unbekannt remains 0 and thus the default.
        /// </summary>
        Neu,
        Geandert,
        Ident
    }
}
