using DAL;
using DAL.ViewKlassen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BLL
{
    public class LagerstandBO
    {
        /// <summary>
        /// Liefert den Lagerstand zu einem bestimmten Suchtmittel zu einem bestimmten Stichtag
        /// </summary>
        /// <param name="BelegNummerExclude">Belegnummer, die excluded werden soll</param>
        public Tuple<StaerkeStueck, decimal> GetLagerstand(StaerkeStueck ss, string stichtag, int BelegNummerExclude = -2)
        {
            DateTime dStichtag;
            // An empty or unparsable date gives null instead of a zero stock.
            if (string.IsNullOrEmpty(stichtag) || !DateTime.TryParse(stichtag, out dStichtag))
                return null;
            return GetLagerstand(ss, dStichtag, BelegNummerExclude);
        }

        public Tuple<StaerkeStueck, decimal> GetLagerstand(StaerkeStueck ss, DateTime stichtag, int BelegNummerExclude = -2)
        {
            var bestand = GetLagerstand(stichtag, ss.StaerkeStueckNr, BelegNummerExclude);
            // Only the first row is used; no row means a stock of zero.
            if (bestand.Any())
                return new Tuple<StaerkeStueck, decimal>(ss, bestand[0].Anzahl);
            return new Tuple<StaerkeStueck, decimal>(ss, 0);
        }
        /// <summary>
        /// Liefert den Lagerstand zu einem bestimmten Suchtmittel zu einem bestimmten Datum
        /// </summary>
        /// <param name="StaerkeStueckNr"></param>
        /// <param name="stichtag"></param>
        /// <returns>VWLagerstand</returns>
        public List<VWLagerstand> GetLagerstand(DateTime stichtag, int StaerkeStueckNr = -1, int BelegNummerExclude = -1)
        {
            var list = ViewAccess.GetLagerstand(stichtag, StaerkeStueckNr, BelegNummerExclude, false);
            return list;
        }
    }
}
