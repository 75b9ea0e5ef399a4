/*
 * Classifies a journal by its BelegArt. It checks for inventory or year-end closing, each in a
 * plain or an _EXT form; a null journal is neither.
 */
using DAL.ViewKlassen;

namespace DAL
{
    public static class VWJournalExtensions
    {
        public static bool IsInventurOrAbschluss(this VWJournal jou)
        {
            return jou != null && (jou.BelegArt == (int)BelegArt.Inventur || jou.BelegArt == (int)BelegArt.Inventur_EXT || jou.BelegArt == (int)BelegArt.Jahresabschluss || jou.BelegArt == (int)BelegArt.Jahresabschluss_EXT);
        }
        public static bool IsAbschluss(this VWJournal jou)
        {
            return jou != null && (jou.BelegArt == (int)BelegArt.Jahresabschluss || jou.BelegArt == (int)BelegArt.Jahresabschluss_EXT);
        }
    }
}
