/*
 * Holds the closing that a booking predates and words it as a German phrase naming either a
 * year-end closing or an inventory, followed by that closing's cutoff date.
 */
using System;
using DAL;

namespace BLL
{
    /// <summary>
    /// Infoobjekt für Buchungen, die vor dem letzten Abschluss erfasst wurden.
    /// </summary>
    public class DAbschlussInfo
    {
        public DateTime? Abschlussdatum { get; set; }
        public Abschluss Abschluss { get; set; }

        public string GetText()
        {
            if (Abschluss == null)
                return "[???]";
            // Any Typ other than JahresAbschluss, including unknown values, is worded as an
            // inventory.
            if (Abschluss.Typ == (int)AbschlussTyp.JahresAbschluss)
                return "eines bestehenden Jahresabschlusses vom " + Abschluss.DatumStichtag.ToString();
            else
                return "einer bestehenden Inventur vom " + Abschluss.DatumStichtag.ToString();
        }
    }
}
