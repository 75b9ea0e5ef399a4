/*
 * Holds a From and To pair of longs plus two constants.
 */
using DAL;

namespace BLL
{
    public class DDGestohlen
    {
        public const int DATENDIENST = 1;
        public const int LOKAL = 2;

        public long From { get; set; }
        public long To { get; set; }
    }
}
