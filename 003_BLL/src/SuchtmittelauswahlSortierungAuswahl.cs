namespace BLL
{
    /// <summary>
    /// Einstellung für jeden Benutzer, wie die Liste der Suchtmittel in Eingabeformularen
    /// sortiert sein soll
    /// </summary>
    public enum SuchtmittelauswahlSortierungAuswahl
    {
        /// <summary>
        /// NachFarbcodes is 0, the value a user gets before choosing a sort order.
        /// </summary>
        NachFarbcodes,
        AlphanumerischMitFarbcodes,
        AlphanumerischOhneFarbcodes
    }
}
