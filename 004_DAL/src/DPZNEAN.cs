/*
 * Keeps an in-memory list of PZN/EAN pairs and answers which EANs belong to a PZN. Refresh reloads
 * the list from SPAccess at most once per 15 seconds, and only when the value from GetPZNEANCS
 * differs from the last one seen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL
{
    public class DPZNEAN
    {
        public string PZN { get; set; }
        public string EAN { get; set; }

        public DPZNEAN(string pzn, string ean)
        {
            this.PZN = pzn;
            this.EAN = ean;
        }

        public DPZNEAN()
        { }
    }

    public static class EANPZNManager
    {
        static List<DPZNEAN> lstBelegNummern = new List<DPZNEAN>();
        static string LastChanged = "";
        /// <summary>
        /// Starting a day back lets the first Refresh call pass the 15-second check.
        /// </summary>
        static DateTime LastCheck = DateTime.Now.AddDays(-1);

        public static void Refresh()
        {
            if (LastCheck < DateTime.Now.AddSeconds(-15))
            {
                string cs = SPAccess.GetPZNEANCS();
                if (cs != LastChanged)
                {
                    lstBelegNummern = SPAccess.GetPZNEAN();
                    LastChanged = cs;
                }
                LastCheck = DateTime.Now;
            }
        }

        public static List<string> GetEANs(string PZN)
        {
            // Only the argument is trimmed; stored PZN values must match it exactly.
            PZN = PZN.Trim();
            return lstBelegNummern.Where(n => n.PZN == PZN).Select(n => n.EAN).ToList();
        }
    }
}
