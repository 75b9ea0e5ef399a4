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
            if (!decimal.TryParse(TextfieldContent, out menge))
            {
                menge = 0;
            }
            return (decimal.MinusOne * EncodeMenge(menge, ba) - lagerstand);
        }

        public static MengenUmrechnung[] LSTUMRECHNUNG = new MengenUmrechnung[] {
            new MengenUmrechnung("Inventur", BelegArt.Inventur, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Inventur", BelegArt.Inventur, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Abschluss", BelegArt.Abschluss, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Abschluss", BelegArt.Abschluss, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Entsorgung", BelegArt.Entsorgung, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Entsorgung", BelegArt.Entsorgung, decimal.MinusOne, "1 vom Lager dazu", decimal.One),
            new MengenUmrechnung("Entsorgung", BelegArt.EntsorgungKorrektur, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Entsorgung", BelegArt.EntsorgungKorrektur, decimal.MinusOne, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Ersterfassung", BelegArt.Ersterfassung, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Ersterfassung", BelegArt.Ersterfassung, decimal.MinusOne, "1 zum Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ersterfassung", BelegArt.ErsterfassungKorr, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ersterfassung", BelegArt.ErsterfassungKorr, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Eingang", BelegArt.Eingang, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Eingang", BelegArt.Eingang, decimal.MinusOne, "1 zum Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Eingang", BelegArt.EingangKorrektur, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Eingang", BelegArt.EingangKorrektur, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ausgang", BelegArt.Ausgang, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ausgang", BelegArt.Ausgang, decimal.MinusOne, "1 vom Lager dazu", decimal.One),
            new MengenUmrechnung("Ausgang", BelegArt.AusgangKorrektur, decimal.One, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("Ausgang", BelegArt.AusgangKorrektur, decimal.MinusOne, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Anbruch", BelegArt.Anbruch, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Anbruch", BelegArt.Anbruch, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
            new MengenUmrechnung("KorrekturAnbruch", BelegArt.KorrekturAnbruch, decimal.One, "1 zum Lager weg", decimal.One),
            new MengenUmrechnung("KorrekturAnbruch", BelegArt.KorrekturAnbruch, decimal.MinusOne, "1 vom Lager dazu", decimal.MinusOne),
            new MengenUmrechnung("Keinen Beleg", BelegArt.KeinenBeleg, decimal.One, "1 zum Lager dazu", decimal.One),
            new MengenUmrechnung("Keinen Beleg", BelegArt.KeinenBeleg, decimal.MinusOne, "1 vom Lager weg", decimal.MinusOne),
        };

        public static decimal EncodeMenge(decimal Menge, BelegArt ba, bool Anbruch = false)
        {
            decimal search = decimal.Zero;
            if (Menge > decimal.Zero)
                search = decimal.One;
            else
                search = decimal.MinusOne;

            if (Anbruch)
                search *= decimal.MinusOne;

            return LSTUMRECHNUNG.FirstOrDefault(n => n.FaktorUI == search && n.Von == ba).FaktorDB * Math.Abs(Menge);
        }

        public static decimal DecodeMenge(decimal Menge, BelegArt ba)
        {
            if (Menge == decimal.Zero)
                return decimal.Zero;
            decimal search = decimal.Zero;
            if (Menge > decimal.Zero)
                search = decimal.One;
            else
                search = decimal.MinusOne;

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
