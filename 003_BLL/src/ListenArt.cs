namespace BLL
{
    /// <summary>
    /// Verschiedene Listen im System
    /// </summary>
    public enum ListenArt
    {
        Bestand,
        Journal,
        Lieferantenkonto,
        Suchtmittelkonto,
        Kundenkonto,
        /// <summary>
        /// Deckblatt für Anlagesachen
        /// </summary>
        Deckblatt,
        Rezeptkontrolle,
        Signaturvereinbarung,
        BelegDruck,
        SelektiverJournalDruck,
        Kontrollliste,
        Importfehlerbericht,
        /// <summary>
        /// Unbekannt is last, currently 11; members inserted above it shift its number and every
        /// later one.
        /// </summary>
        Unbekannt
    }
}
