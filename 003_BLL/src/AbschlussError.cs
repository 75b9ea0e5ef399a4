namespace BLL
{
    /// <summary>
    /// Fehler, die in der Abschlussliste auftreten können
    /// </summary>
    public enum AbschlussError
    {
        /// <summary>
        /// kein Fehler
        /// </summary>
        None,
        /// <summary>
        /// Es ist bereits ein betreffender manueller Abschluss vorhanden
        /// </summary>
        BereitsVorhanden,
        /// <summary>
        /// Das Vorjahr ist noch nicht abgeschlossen
        /// </summary>
        LetztesJahrNichtAbgeschlossen,
        /// <summary>
        /// Der Endbestand ist negativ
        /// </summary>
        NegativerBestand,
        /// <summary>
        /// In der Vorperiode befinden sich unsignierte Belege
        /// </summary>
        UnsignierteBelege,
        /// <summary>
        /// In der Vorperiode befinden sich Belege ohne Dokument
        /// </summary>
        BelegeOhneDokument,
        /// <summary>
        /// Es sind noch keine Belege vorhanden
        /// </summary>
        NochKeineBelege,
        /// <summary>
        /// Es sind noch keine Daten vorhanden
        /// </summary>
        NochKeineDaten,
        /// <summary>
        /// Das aktuelle Jahr ist bereits abgeschlossen
        /// </summary>
        JahrBereitsAbgeschlossen,
        /// <summary>
        /// Der automatische Abschluss kann ab dem letzten Tag
        /// der Vorperiode erfolgen
        /// </summary>
        ZuFrueh
    }
}
