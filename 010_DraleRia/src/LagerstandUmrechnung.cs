/*
 * Converts quantities between the sign shown to the user and the sign stored in the database,
 * depending on the document type (BelegArt). LSTUMRECHNUNG is searched for the first row matching
 * the document type and the input's sign, and that row's other factor is applied to the absolute
 * amount. EncodeMenge goes from the UI value to the stored value, and DecodeMenge goes back;
 * GetSG3Positionsmenge builds on EncodeMenge.
 */
using DAL;
using System;
using System.Linq;

namespace DraleRia
{
    public static class LagerstandUmrechnung
    {
        public static decimal GetSG3Positionsmenge(string TextfieldContent, BelegArt ba, decimal lagerstand)
        {
            decimal menge;
            // Text that does not parse (empty, or letters) counts as 0, so the result is then just
            // -lagerstand.
            if (!decimal.TryParse(TextfieldContent, out menge))
            {
                menge = 0;
            }
            // Example for Inventur: "3" encodes to 3, and with lagerstand 10 the result is -3 - 10
            // = -13.
            return (decimal.MinusOne * EncodeMenge(menge, ba) - lagerstand);
        }

        /// <summary>
        /// Lookups take the first matching row, so row order matters if duplicates are added. For
        /// most types the UI and DB signs are the same, or flipped for outgoing documents such as
        /// KundenBeleg; KorrekturAnbruch keeps the sign. The second text is not stored.
        /// </summary>
        public static MengenUmrechnung[] LSTUMRECHNUNG = new MengenUmrechnung[] {
            new MengenUmrechnung("Inventur", BelegArt.Inventur, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Inventur", BelegArt.Inventur, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Abschluss", BelegArt.Jahresabschluss, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Abschluss", BelegArt.Jahresabschluss, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Entsorgung", BelegArt.EntsorgungsBeleg, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Entsorgung", BelegArt.EntsorgungsBeleg, decimal.MinusOne, "1 vom Lager dazu", decimal.One),
            new MengenUmrechnung("Entsorgung", BelegArt.KorrekturEntsorgungsBeleg, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Entsorgung", BelegArt.KorrekturEntsorgungsBeleg, decimal.MinusOne, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Ersterfassung", BelegArt.ErsterfassungsBeleg, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Ersterfassung", BelegArt.ErsterfassungsBeleg, decimal.MinusOne, "1 zum Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ersterfassung", BelegArt.KorrekturErsterfassungsBeleg, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ersterfassung", BelegArt.KorrekturErsterfassungsBeleg, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Eingang", BelegArt.LieferantenBeleg, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Eingang", BelegArt.LieferantenBeleg, decimal.MinusOne, "1 zum Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Eingang", BelegArt.KorrekturLieferantenBeleg, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Eingang", BelegArt.KorrekturLieferantenBeleg, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ausgang", BelegArt.KundenBeleg, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ausgang", BelegArt.KundenBeleg, decimal.MinusOne, "1 vom Lager dazu", decimal.One),
            new MengenUmrechnung("Ausgang", BelegArt.KorrekturKundenBeleg, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ausgang", BelegArt.KorrekturKundenBeleg, decimal.MinusOne, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Anbruch", BelegArt.Anbruch, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Anbruch", BelegArt.Anbruch, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("KorrekturAnbruch", BelegArt.KorrekturAnbruch, decimal.One, "1 zum Lager weg", decimal.One),
            new MengenUmrechnung("KorrekturAnbruch", BelegArt.KorrekturAnbruch, decimal.MinusOne, "1 vom Lager dazu", decimal.MinusOne),
            new MengenUmrechnung("Keinen Beleg", BelegArt.KorrekturBeleg, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Keinen Beleg", BelegArt.KorrekturBeleg, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
        };

        public static decimal EncodeMenge(decimal Menge, BelegArt ba, bool Anbruch = false)
        {
            decimal search = decimal.Zero;
            // Zero counts as negative here; since Math.Abs(0) is 0, the result is still 0.
            if (Menge > decimal.Zero)
                search = decimal.One;
            else
                search = decimal.MinusOne;

            // Anbruch flips the sign searched for before the lookup, so the opposite row's factor
            // is used.
            if (Anbruch)
                search *= decimal.MinusOne;

            // Example: KundenBeleg with 5 finds FaktorUI 1 and FaktorDB -1, giving -5. A BelegArt
            // absent from the table gives null, and reading FaktorDB then throws.
            return LSTUMRECHNUNG.FirstOrDefault(n => n.FaktorUI == search && n.Von == ba).FaktorDB * Math.Abs(Menge);
        }

        public static decimal DecodeMenge(decimal Menge, BelegArt ba)
        {
            // This early exit for zero means no table row is needed for a zero amount.
            if (Menge == decimal.Zero)
                return decimal.Zero;
            decimal search = decimal.Zero;
            if (Menge > decimal.Zero)
                search = decimal.One;
            else
                search = decimal.MinusOne;

            // The reverse lookup matches on FaktorDB: KundenBeleg with -5 finds FaktorDB -1 and
            // FaktorUI 1, giving 5.
            return LSTUMRECHNUNG.FirstOrDefault(n => n.FaktorDB == search && n.Von == ba).FaktorUI * Math.Abs(Menge);
        }
    }

    public class MengenUmrechnung
    {
        public MengenUmrechnung(string erklaerung, BelegArt von, decimal faktorUI, string erklaerung2, decimal faktorDB)
        {
            this.Erklaerung = erklaerung;
            this.Von = von;
            this.FaktorUI = faktorUI;
            this.FaktorDB = faktorDB;
        }
        public string Erklaerung { get; set; }
        public BelegArt Von { get; set; }
        public decimal FaktorUI { get; set; }
        public decimal FaktorDB { get; set; }
    }
}
