/*
 * Exception for a journal line whose referenced item was not found during import. The journal
 * number and date feed both the message and the properties.
 */
using System;

namespace BLL
{
    public class SuchtmittelNichtGefunden : System.Exception
    {
        /// <summary>
        /// The {1:d. MMMM yyyy} format writes the day, the full month name from the current
        /// culture, and the four-digit year.
        /// </summary>
        public SuchtmittelNichtGefunden(int Journalnummer, DateTime Datum):base(string.Format("Beim Import der Journalzeile {0} vom {1:d. MMMM yyyy} wurde ein Suchtmittel nicht gefunden. Bitte kontrollieren Sie im Suchtmittelstamm, ob die vom Journaleintrag referenzierten Suchtmittel auf den korrekten Anbruch verweisen!", Journalnummer, Datum)){
            this.Journalnummer = Journalnummer;
            this.Datum = Datum;
        }
        public int Journalnummer { get; set; }
        public DateTime Datum { get; set; }
    }
}
