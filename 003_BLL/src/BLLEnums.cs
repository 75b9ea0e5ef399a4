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
    /// Upload state of a delivery confirmation (BelegConf.ConfStatus), numbered as the service's
    /// procedures, SAPBO and ViewAccess.GetHCStatus number it: 1 ready to send, 2 upload error,
    /// 3 confirmed, 4 confirmed with differences, 5 uploading, 6 upload cancelled, 7 handled by
    /// hand, 10 processing error answered by the server; 3, 4 and 7 are final.
    /// </summary>
    public enum BelConfStatus
    {
        ZuBuchen = 1,
        Fehler = 2,
        Gebucht = 3,
        Storniert = 4,
        ComAbgebrochen = 5,
        ComAbgebrochenBekannt = 6,
        ManuellBehandelt = 7,
        Rueckgemeldet = 10
    }
}
