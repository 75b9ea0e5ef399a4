/*
 * Compares two StaerkeStueck objects by the column named in SortBy (PZN, GesamtBezeichnung,
 * istSubstanz or istGemAnh2) and reverses the result for descending order. Arguments that are null
 * or not StaerkeStueck, and any other SortBy value, compare as equal.
 */
using System;
using System.ComponentModel;
using DAL;

namespace DraleRia.Sorter
{
    public class SorSuchtmittel : Sorter
    {
        public override int Compare(object x, object y)
        {
            StaerkeStueck c1 = x as StaerkeStueck;
            StaerkeStueck c2 = y as StaerkeStueck;

            if (c1 == null || c2 == null)
                return 0;

            int result = 0;

            switch (SortBy)
            {
                case "PZN":
                    // A null PZN on the first item counts as equal to any PZN on the second.
                    result = (c1.PZN == null) ? 0 : c1.PZN.CompareTo(c2.PZN);
                    break;

                case "GesamtBezeichnung":
                    result = c1.CompareTo(c2);
                    break;
                case "istSubstanz":
                    result = c1.Suchtmittel.IsSubstanz.CompareTo(c2.Suchtmittel.IsSubstanz);
                    break;
                case "istGemAnh2":
                    result = c1.Suchtmittel.SG2_Kz.CompareTo(c2.Suchtmittel.SG2_Kz);
                    break;

            }
            // Multiplying by -1 turns the ascending result into a descending one; a 0 stays 0.
            return result * (Direction == ListSortDirection.Ascending ? 1 : -1);
        }
    }
}
