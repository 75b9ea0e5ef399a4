using DAL.ViewKlassen;

namespace DAL
{
    public static class VWJournalExtensions
    {
        /// <summary>
        /// Document types 101 and 401 count together with the closing types 102 and 402. A null
        /// journal yields false.
        /// </summary>
        public static bool IsInventurOrAbschluss(this VWJournal jou)
        {
            return jou != null && (jou.BelegArt == 101 || jou.BelegArt == 401 || jou.BelegArt == 102 || jou.BelegArt == 402);
        }
        public static bool IsAbschluss(this VWJournal jou)
        {
            return jou != null && (jou.BelegArt == 102 || jou.BelegArt == 402);
        }
    }
}
