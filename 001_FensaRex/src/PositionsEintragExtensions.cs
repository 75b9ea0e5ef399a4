using System.Collections.Generic;
using System.Linq;
using BLL;
using DAL;
using DraleRia;

namespace FensaRex
{
    /// <summary>
    /// The lines of a voucher form (Buchungsstatus.BelegPositionen) as the save and the checks need
    /// them.
    /// </summary>
    public static class PositionsEintragExtensions
    {
        /// <summary>
        /// The lines as Position entities of the business object's context: each line's strength
        /// is taken from that context, so new positions are added to it and saved with the voucher.
        /// </summary>
        public static List<Position> GetPositionen(this TList<PositionsEintrag> lst, BelegBO bbo)
        {
            return lst.Select(n => n.Position.GetPosition(ss => bbo.GetStaerkeStueck(ss, false))).ToList();
        }

        public static List<TempPosition> GetTempPositionen(this TList<PositionsEintrag> lst)
        {
            return lst.Select(n => n.Position).ToList();
        }
    }
}
