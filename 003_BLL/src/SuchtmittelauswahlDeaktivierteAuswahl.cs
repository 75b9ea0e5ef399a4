namespace BLL
{
    /// <summary>
    /// Einstellung, ob deaktivierte Suchtmittel angezeigt werden sollen oder nicht
    /// </summary>
    public enum SuchtmittelauswahlDeaktivierteAuswahl
    {
        /// <summary>
        /// Anzeigen is 0, so by default deactivated substances are shown.
        /// </summary>
        Anzeigen,
        Ausblenden
    }
}
