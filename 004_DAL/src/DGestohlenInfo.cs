/*
 * Holds an inclusive range of longs; InRange is true for From, To and anything between them.
 */
namespace DAL
{
    public class DGestohlenInfo
    {
        public long From { get; set; }
        public long To { get; set; }
        public long LastChanged { get; set; }

        public bool InRange(long test)
        {
            return (test >= From) && (test <= To);
        }
    }
}
