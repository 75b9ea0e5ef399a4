namespace BLL
{
    /// <summary>
    /// Protocol types of entries not written through Utils; the numbers are those of
    /// Utils.LogEintragTyp.
    /// </summary>
    public enum ProtokollTyp
    {
        Benutzeraktion = Utils.LogEintragTyp.Benutzeraktion
    }

    /// <summary>
    /// Event ids of error entries in the protocol (numbers of Utils.LogEintragTyp).
    /// </summary>
    public enum DBLogEventID
    {
        Exception = Utils.LogEintragTyp.Fehler,
        ErrorSAP = Utils.LogEintragTyp.FehlerSAP
    }

    public static class BLLNummernkreise
    {
        /// <summary>
        /// Event ids of partner maintenance in the protocol (numbers of Utils.LogEintragTyp).
        /// </summary>
        public enum EregnisartenNr
        {
            KUNDE_DEAKTIVIEREN = Utils.LogEintragTyp.Kunde,
            LIEFERANT_DEAKTIVIEREN = Utils.LogEintragTyp.Lieferantenpflege_Deaktivierung
        }
    }

    /// <summary>
    /// Kind of partner in the old data's table Lieferant (column Typ), numbered like the
    /// document kinds LieferantenBeleg (0) and KundenBeleg (1).
    /// </summary>
    public enum LieferantArt
    {
        Lieferant = 0,
        Kunde = 1
    }
}

namespace BLL.Sonstige
{
    /// <summary>
    /// Upload state of a delivery confirmation (BelegConf.ConfStatus), as the service's
    /// procedures number it: 1 added, 2 upload error, 3 upload ok, 5 uploading, 6 upload
    /// cancelled, 7 handled by hand; 3, 4 and 7 are final.
    /// </summary>
    public enum BelConfStatus
    {
        Neu = 0,
        ZuBuchen = 1,
        Fehler = 2,
        Gebucht = 3,
        Storniert = 4,
        ComAbgebrochen = 5,
        ComAbgebrochenBekannt = 6,
        ManuellBehandelt = 7,
        Rueckgemeldet = 8
    }
}
