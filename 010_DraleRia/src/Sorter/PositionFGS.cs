/*
 * Orders, filters and groups Position items for a collection view through FilterGroupSortBase.
 * CompareItem picks an ordering from CurrentJournalSortierung. Every ordering except the
 * journal-number one breaks ties with CompareDatumBeleg: newest document date first, then a rank
 * of document kind, then higher document number first, then ascending journal number. Two helpers
 * map each BelegArt to a small integer rank, with a different order for the date sorting and the
 * partner sorting. Every item passes the filter, and grouping is left to the base class's
 * GroupByDescriptions.
 */
using DAL;
using System;
using System.Collections.Generic;
using static DraleRia.Fixwerte;

namespace DraleRia.Sorter
{
    public class PositionFGS : FilterGroupSortBase<Position>
    {
        public JournalSortierung CurrentJournalSortierung { get; set; }
        public PositionFGS(TCollectionView view)
            : base(view)
        {
        }

        /// <summary>
        /// Any CurrentJournalSortierung value without a case leaves ci at 0, so those items compare
        /// as equal.
        /// </summary>
        public override int CompareItem(Position x, Position y)
        {
            int ci = 0;
            switch (CurrentJournalSortierung)
            {
                case JournalSortierung.Datum:
                    ci = CompareDatumBeleg(x, y);
                    break;
                case JournalSortierung.Suchtmittel:
                    // StaerkeStueck.CompareTo is used only when the GesamtBezeichnung strings
                    // differ; equal names fall through to date and document order.
                    if (x.StaerkeStueck.GesamtBezeichnung != y.StaerkeStueck.GesamtBezeichnung)
                        ci = x.StaerkeStueck.CompareTo(y.StaerkeStueck);
                    else
                        ci = CompareDatumBeleg(x, y);
                    break;
                case JournalSortierung.Lieferant:
                    var b1 = (BelegArt)x.Beleg.BelegArt;
                    var b2 = (BelegArt)y.Beleg.BelegArt;
                    // Kind ranks first here: KundenBeleg 1, Inventur 2, corrections 3, Lieferanten
                    // or Ersterfassung 4, Entsorgung 5, any other 6. Within one rank, ties go to
                    // the business partner and then to date order.
                    if (GetBelegArtLieferantKundePosition(b1) != GetBelegArtLieferantKundePosition(b2))
                        ci = GetBelegArtLieferantKundePosition(b1) - GetBelegArtLieferantKundePosition(b2);
                    else if (x.Beleg.GeschaeftsPartner != y.Beleg.GeschaeftsPartner)
                        ci = x.Beleg.GeschaeftsPartner.CompareTo(y.Beleg.GeschaeftsPartner);
                    else
                        ci = CompareDatumBeleg(x, y);
                    break;
                case JournalSortierung.JournalNummer:
                    // The operands are reversed, so higher journal numbers come first: x = 12, y =
                    // 7 gives 7 - 12 = -5, which puts 12 before 7.
                    ci = y.JournalNummer - x.JournalNummer;
                    break;
            }
            return ci;
        }
        private int CompareDatumBeleg(Position x, Position y)
        {
            // Swapping the operands makes the later date sort first.
            if (x.Beleg.Datum != y.Beleg.Datum)
                return y.Beleg.Datum.CompareTo(x.Beleg.Datum);
            // On the same date, a correction document (rank 1) comes before a Lieferanten document
            // (2), a KundenBeleg (3), an Inventur (4) and an Entsorgung (5).
            var i = GetBelegArtDatumBelegPosition((BelegArt)x.Beleg.BelegArt);
            var j = GetBelegArtDatumBelegPosition((BelegArt)y.Beleg.BelegArt);
            if (i != j)
                return i - j;
            if (x.Beleg.BelegNummer != y.Beleg.BelegNummer)
                return y.Beleg.BelegNummer - x.Beleg.BelegNummer;
            // The last tiebreak is ascending, unlike the JournalNummer sorting, so positions of
            // one document keep rising journal order.
            return x.JournalNummer - y.JournalNummer;
        }

        /// <summary>
        /// Any BelegArt not listed gets rank 6, so unlisted kinds sort after all listed ones on a
        /// given day.
        /// </summary>
        private int GetBelegArtDatumBelegPosition(BelegArt ba)
        {
            int i = 0;
            if (ba == BelegArt.LieferantenBeleg || ba == BelegArt.ErsterfassungsBeleg)
            {
                i = 2;
            }
            else if (ba == BelegArt.Inventur)
            {
                i = 4;
            }
            else if (ba == BelegArt.KorrekturLieferantenBeleg || ba == BelegArt.KorrekturKundenBeleg)
            {
                i = 1;
            }
            else if (ba == BelegArt.KundenBeleg)
            {
                i = 3;
            }
            else
                if (ba == BelegArt.EntsorgungsBeleg)
            {
                i = 5;
            }
            else
                i = 6;
            return i;
        }

        /// <summary>
        /// Unlisted kinds again get 6 and come last among the partner groupings.
        /// </summary>
        private int GetBelegArtLieferantKundePosition(BelegArt ba)
        {
            int i = 0;
            if (ba == BelegArt.LieferantenBeleg || ba == BelegArt.ErsterfassungsBeleg)
            {
                i = 4;
            }
            else if (ba == BelegArt.Inventur)
            {
                i = 2;
            }
            else if (ba == BelegArt.KundenBeleg)
            {
                i = 1;
            }
            else if (ba == BelegArt.KorrekturLieferantenBeleg || ba == BelegArt.KorrekturKundenBeleg)
            {
                i = 3;
            }
            else
                if (ba == BelegArt.EntsorgungsBeleg)
            {
                i = 5;
            }
            else
                i = 6;
            return i;
        }
        public override bool FilterItem(Position item)
        {
            return true;
        }

        public override Queue<ObjectGroupHolder> GroupItem(Position item)
        {
            return GroupByDescriptions(item);
        }
    }
}
