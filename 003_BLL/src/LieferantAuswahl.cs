namespace BLL
{
    /// <summary>
    /// Liefetanten-Vorschlags-Art
    /// </summary>
    public enum LieferantAuswahl
    {
        /// <summary>
        /// Keiner kann vorgeschlagen werden
        /// </summary>
        KeinVorschlag,
        /// <summary>
        /// Ein Vorbeleg soll vorgeschlagen werden, wenn ein zuletzt gewählter
        /// vorhanden ist. Ansonsten startet das System so, als ob
        /// LieferantAuswahl.KeinVorschlag eingestellt wäre.
        /// </summary>
        Vorbeleg = -1,
    }
}
