/*
 * Carries one lookup's inputs (recipe number, Mandant ID, TNS name, reference date) and receives
 * the matched lines in OUT_Data.
 */
using System;
using System.Collections.Generic;

namespace ZaldeVan
{
    public class AVSDBParamData
    {
        public string IN_Rezeptnummer { get; set; }
        public string IN_SVNr { get; set; }
        public string IN_VignetteNummer { get; set; }
        public string IN_Mandant_ID { get; set; }
        public string IN_TNS { get; set; }

        public DateTime IN_Date { get; set; }

        public List<AVSDBLineData> OUT_Data { get; set; }
    }
}
