namespace BLL
{
    /// <summary>
    /// Bestimmt das Verhalten bei der Geradeausrichtung von Bildern
    /// </summary>
    public enum DocumentRotateAuswahl
    {
        /// <summary>
        /// Values follow declaration order; inserting a member renumbers all later ones.
        /// </summary>
        AlleDokumente,
        AlleDokumenteAusserRezepte,
        KeineGeraderichtung
    }
}
