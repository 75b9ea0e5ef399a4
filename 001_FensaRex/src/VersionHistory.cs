/*
 * Holds a fixed list of released versions, each paired with a help page, and answers whether a
 * user moving from one version to another has release notes to see. The static constructor fills
 * the list once, before either query runs.
 */
using FensaRex;
using System;
using System.Collections.Generic;
using System.Linq;


namespace FensaRex
{
    static public class VersionHistory
    {
        /// <summary>
        /// Entries are added in ascending version order, though both queries filter rather than
        /// rely on that order.
        /// </summary>
        static private List<VersionHistoryEntry> lstVersionHistory;

        static VersionHistory()
        {
            lstVersionHistory = new List<VersionHistoryEntry>();
            Version vers = new Version(1,0, 19, 0);
            VersionHistoryEntry vhe = new VersionHistoryEntry();
            vhe.URL = @"index.html?version_1_0_19_0.htm";
            vhe.Versionsnummer = vers;
            lstVersionHistory.Add(vhe);

            vers = new Version(1, 0, 29, 0);
            vhe = new VersionHistoryEntry();
            vhe.URL = @"index.html?version_1_0_30_0.htm";
            vhe.Versionsnummer = vers;
            lstVersionHistory.Add(vhe);

            vers = new Version(1, 0, 30, 0);
            vhe = new VersionHistoryEntry();
            vhe.URL = @"index.html?version_1_0_30_0.htm";
            vhe.Versionsnummer = vers;
            lstVersionHistory.Add(vhe);
        }

        static public VersionHistoryEntry GetLastEntryWithCurrentVersion(Version vLastLogin, Version vCurrent)
        {
            return lstVersionHistory.Where(n => n.Versionsnummer == vCurrent && n.Versionsnummer > vLastLogin).OrderByDescending(n=>n.Versionsnummer).FirstOrDefault();
        }

        static public bool ExistsEntryBetweenVersions(Version vLastLogin, Version vCurrent)
        {
            return lstVersionHistory.Any(n => n.Versionsnummer <= vCurrent && n.Versionsnummer > vLastLogin);
        }
    }

    public class VersionHistoryEntry
    {
        public Version Versionsnummer { get; set; }
        public string URL { get; set; }
    }
}
