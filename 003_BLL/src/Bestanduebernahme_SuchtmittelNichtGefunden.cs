/*
 * Exception for a year-end opening-stock import that could not find a referenced item number. The
 * constructor formats the key, year and number into a German user-facing message.
 */
using System;

namespace BLL
{
    public class Bestanduebernahme_SuchtmittelNichtGefunden : System.Exception
    {
        public Bestanduebernahme_SuchtmittelNichtGefunden(string Key, int Jahr, int SuchtmittelNr) : base(string.Format("Beim Import des Jahres-Abschlussbestandes {0} von {1} wurde ein Suchtmittel mit der Nr. {2} nicht gefunden. \r\nBitte kontrollieren Sie mit dem Kundendienst in der Datenbank, ob das Suchtmittel auf den korrekten Anbruch verweist!", Key, Jahr, SuchtmittelNr))
        {
            // The three values are also kept as properties, so callers can read them without
            // parsing the message text.
            this.Key = Key;
            this.Jahr = Jahr;
            this.SuchtmittelNr = SuchtmittelNr;
        }

        public string Key { get; set; }
        public int SuchtmittelNr { get; set; }
        public int Jahr { get; set; }
    }
}
