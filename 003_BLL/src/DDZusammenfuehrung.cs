/*
 * Plain property containers with no logic. DDZusammenfuehrung pairs a From and a To DDSuchtmittel
 * with per-side lists and lists of From/To tuples, and DDZusammenfuehrungLieferant pairs two
 * DDLieferant instances.
 */
using DAL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;

namespace BLL
{
    public class DDZusammenfuehrung
    {
        public DDSuchtmittel From { get; set; }
        public DDSuchtmittel To { get; set; }

        public List<DDStaerkeStueck> FromResteListe { get; set; }
        public List<DDStaerkeStueck> ToResteListe { get; set; }
        public List<DDSubstanzUmrechnung> FromResteListeSubstanz { get; set; }
        public List<DDSubstanzUmrechnung> ToResteListeSubstanz { get; set; }
        /// <summary>
        /// Each tuple holds one From-side item and one To-side item; nothing here checks that the
        /// tuples agree with the per-side lists.
        /// </summary>
        public List<Tuple<DDStaerkeStueck, DDStaerkeStueck>> FromToList { get; set; }
        public List<Tuple<DDSubstanzUmrechnung, DDSubstanzUmrechnung>> FromToListSubstanz { get; set; }
        public List<DDSubstanzUmrechnung> FromResteListeSubstanzDelete { get; set; }
    }

    public class DDZusammenfuehrungLieferant
    {
        public DDLieferant From { get; set; }
        public DDLieferant To { get; set; }
    }
}
