/*
 * Keeps an in-memory cache of receipt records and of stolen-number ranges, and checks and colours
 * number input fields in the UI. Refresh pulls records from SPAccess, merges them into
 * lstBelegNummern by BelegNr, normalises their numbers to trimmed upper case, then rebuilds three
 * key-to-records indexes. The GetWith lookups and IsGestohlen only read those static fields, so
 * they see data only after Refresh has filled them, and Clear resets everything to that unloaded
 * state. The Check methods validate a text and set a TextBox's foreground colour.
 */
using DAL;
using DAL.ViewKlassen;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace BLL
{
    public static class BelegnummerManager
    {
        /// <summary>
        /// Resets all caches; the indexes and the stolen list go back to null, so lookups return
        /// empty results and IsGestohlen returns null until the next Refresh.
        /// </summary>
        public static void Clear()
        {
            lstGestohlen = null;
            LastChanged_Gestohlen = 0;
            lstBelegNummern = new List<DBelegNummer>();
            lstAuftragsnummern = null;
            LastChanged = 0;
            lstRezeptnummern = null;
            lstSGVignetteNummer = null;
        }

        public static void Refresh()
        {
            // The stolen list is reloaded only when the value from GetGestohlenInfo_CS differs
            // from the stored one, which is then set to the highest LastChanged among the loaded
            // entries.
            if (SPAccess.GetGestohlenInfo_CS() != LastChanged_Gestohlen)
            {
                lstGestohlen  = SPAccess.GetGestohlenInfo();
                LastChanged_Gestohlen = lstGestohlen.Max(n => n.LastChanged);
                // Keeps the newest DatendienstInfo entry of type TYP_XML_GEST, or null if there is
                // none.
                _diGSVig = DT.ASEntities.DatendienstInfo.Where(n => n.Typ == DatendienstManager.TYP_XML_GEST).OrderByDescending(n => n.Datum).FirstOrDefault();
            }
            
            List<DBelegNummer> lstResult = SPAccess.GetBelegNummer(LastChanged);
            // With no records returned, the indexes below are not rebuilt and keep their previous
            // contents, or stay null after Clear.
            if (lstResult.Count == 0)
                return;

            foreach (var beleg in lstResult)
            {
                // Records are matched by BelegNr, and an existing object is changed in place, so
                // lists already handed out by the lookups see the new values.
                var lstTmp = lstBelegNummern.FirstOrDefault(n => n.BelegNr == beleg.BelegNr);
                if (lstTmp != null)
                {
                    // Updates trim and upper-case the numbers, the same as newly added records.
                    lstTmp.Jahr = beleg.Jahr;
                    lstTmp.Datum = beleg.Datum;
                    lstTmp.LastChanged = beleg.LastChanged;
                    // A null incoming number leaves the cached value as it was instead of clearing
                    // it.
                    if (beleg.AuftragsNummer != null)
                        lstTmp.AuftragsNummer = beleg.AuftragsNummer.ToUpper().Trim();
                    if (beleg.Rezeptnummer != null)
                        lstTmp.Rezeptnummer = beleg.Rezeptnummer.ToUpper().Trim();
                    if (beleg.Vignettenummer != null)
                        lstTmp.Vignettenummer = beleg.Vignettenummer.ToUpper().Trim();
                }
                else
                {
                    if (beleg.AuftragsNummer != null)
                        beleg.AuftragsNummer = beleg.AuftragsNummer.ToUpper().Trim();

                    if (beleg.Rezeptnummer != null)
                        beleg.Rezeptnummer = beleg.Rezeptnummer.ToUpper().Trim();

                    if (beleg.Vignettenummer != null)
                        beleg.Vignettenummer = beleg.Vignettenummer.ToUpper().Trim();

                    lstBelegNummern.Add(beleg);
                }
            }

            DateTime dtTodayMinus1M = DateTime.Now.AddMonths(-1);
            // Only records dated within the last month are indexed by order number, while
            // prescription and vignette numbers are indexed for all records.
            List<DBelegNummer> lstAuftrag = lstBelegNummern.Where(n => n.AuftragsNummer != null && n.Datum > dtTodayMinus1M).ToList();
            List<DBelegNummer> lstRezept = lstBelegNummern.Where(n => n.Rezeptnummer != null).ToList();
            List<DBelegNummer> lstVig = lstBelegNummern.Where(n => n.Vignettenummer != null).ToList();

            // Each key appears once per index because of the grouping, and order keys use the
            // combined form so lookups must build the same string.
            lstAuftragsnummern = lstAuftrag.GroupBy(n => GetAuftragsNummerKombiniert(n.AuftragsNummer, n.LagerAuftragsNummer)).Select(n => new KeyValuePair<string, List<DBelegNummer>>(n.Key, n.ToList())).ToList();
            lstRezeptnummern = lstRezept.GroupBy(n => n.Rezeptnummer).Select(n => new KeyValuePair<string, List<DBelegNummer>>(n.Key, n.ToList())).ToList();
            lstSGVignetteNummer = lstVig.GroupBy(n => n.Vignettenummer).Select(n => new KeyValuePair<string, List<DBelegNummer>>(n.Key, n.ToList())).ToList();
        }

        /// <summary>
        /// Joins the two numbers into one key, for example "A1" and "L7" give "A1 - L7", while "A1"
        /// with a blank second number gives just "A1".
        /// </summary>
        public static string GetAuftragsNummerKombiniert(string AuftragsNummer, string LagerAuftragsNummer)
        {
            if (string.IsNullOrWhiteSpace(LagerAuftragsNummer))
                return AuftragsNummer; 

            return AuftragsNummer + " - " + LagerAuftragsNummer;
        }

        public static List<DBelegNummer> GetWithAuftragsnummer(string Auftragsnummer, string LagerAuftragsNummer)
        {
            // Input is trimmed and upper-cased to match the normalised keys from Refresh, and a
            // null argument counts as empty.
            Auftragsnummer = (Auftragsnummer ?? "").Trim().ToUpper();
            LagerAuftragsNummer = (LagerAuftragsNummer ?? "").Trim().ToUpper();
            if (Auftragsnummer == "" || lstAuftragsnummern == null)
                return new List<DBelegNummer>();

            Auftragsnummer = GetAuftragsNummerKombiniert(Auftragsnummer, LagerAuftragsNummer);
            List<DBelegNummer> lstBetroffene = new List<DBelegNummer>();
            // A linear scan over the index; the result is a new list holding the cached record
            // objects themselves.
            lstAuftragsnummern.Where(n => n.Key == Auftragsnummer).Select(n => n.Value).ToList().ForEach(n => lstBetroffene.AddRange(n));
            return lstBetroffene;
        }

        public static List<DBelegNummer> GetWithRezeptnummer(string RezeptNummer)
        {
            RezeptNummer = (RezeptNummer ?? "").Trim().ToUpper();
            if (RezeptNummer == "" || lstRezeptnummern == null)
                return new List<DBelegNummer>();

            List<DBelegNummer> lstBetroffene = new List<DBelegNummer>();
            lstRezeptnummern.Where(n => n.Key == RezeptNummer).Select(n => n.Value).ToList().ForEach(n => lstBetroffene.AddRange(n));
            return lstBetroffene;
        }

        public static List<DBelegNummer> GetWithVignetteNummer(string VignetteNummer)
        {
            VignetteNummer = (VignetteNummer ?? "").Trim().ToUpper();
            if (VignetteNummer == "" || lstSGVignetteNummer == null)
                return new List<DBelegNummer>();

            List<DBelegNummer> lstBetroffene = new List<DBelegNummer>();
            lstSGVignetteNummer.Where(n => n.Key == VignetteNummer).Select(n => n.Value).ToList().ForEach(n => lstBetroffene.AddRange(n));
            return lstBetroffene;
        }

        /// <summary>
        /// Returns true if the number lies in a stolen range, false if it does not or cannot be
        /// parsed, and null if the stolen list is not loaded yet.
        /// </summary>
        public static bool? IsGestohlen(string VignetteNummer)
        {
            VignetteNummer = (VignetteNummer ?? "").Trim().ToUpper();
            if (VignetteNummer == "")
                return false;

            // An optional "SG" prefix is dropped, so "SG000123" and "000123" are checked the same,
            // while a bare "SG" becomes empty and gives false.
            if (VignetteNummer.StartsWith("SG"))
                VignetteNummer = VignetteNummer.Substring(2);

            if (!string.IsNullOrWhiteSpace(VignetteNummer))
            {
                if(VignetteNummer.All(n => char.IsNumber(n)))
                {
                    // A digit string too long for a long makes long.Parse throw.
                    long lnVig = long.Parse(VignetteNummer);

                    if (lstGestohlen == null)
                        return null;

                    for (int i = 0; i < lstGestohlen.Count; i++)
                    {
                        // The early exit relies on the ranges being ordered by ascending From;
                        // with ranges 100-199 and 500-599 and the number 300, the second range
                        // starts above 300, so the loop stops and false is returned.
                        if (lstGestohlen[i].From > lnVig)
                            break;

                        if (lstGestohlen[i].InRange(lnVig))
                            return true;

                    }
                }
            }

            return false;
        }
        
        public static void CheckKBRezeptNummerValid(string strData, TextBox txtKBRezeptNummer)
        {
            // A null strData means the TextBox's own text is checked.
            if (strData == null)
                strData = txtKBRezeptNummer.Text;

            if (Barcode.IsERezeptNummer(strData))
            {
                // Setting Text moves the caret, so its position is saved and restored around the
                // upper-casing.
                int iStart = txtKBRezeptNummer.SelectionStart;
                txtKBRezeptNummer.Text = txtKBRezeptNummer.Text.ToUpper();
                txtKBRezeptNummer.SelectionStart = iStart;
                txtKBRezeptNummer.Foreground = Brushes.Green;
            }
            else if (Barcode.IsRezeptNummer(strData))
            {
                // A valid but shorter prescription number counts as still being typed and stays
                // black, and only 13 characters turn it green.
                if (strData.Length == 13)
                    txtKBRezeptNummer.Foreground = Brushes.Green;
                else
                    txtKBRezeptNummer.Foreground = Brushes.Black;
            }
            else
                txtKBRezeptNummer.Foreground = Brushes.OrangeRed;
        }

        public static void CheckKBSGVignetteValid(string strData, TextBox txtKBSGVignette, bool bSGCheckDialog = false)
        {
            if (strData == null)
                strData = txtKBSGVignette.Text;

            // A complete 12-character SG number is green, a valid but shorter one is black, and an
            // invalid one is orange; the dialog variant uses softer shades.
            if (Barcode.IsSGNummer(strData))
            {
                if (strData.Length == 12)
                {
                    if (bSGCheckDialog)
                        txtKBSGVignette.Foreground = Brushes.DarkSeaGreen;
                    else
                        txtKBSGVignette.Foreground = Brushes.Green;
                }
                else
                    txtKBSGVignette.Foreground = Brushes.Black;
            }
            else
            {
                if (bSGCheckDialog)
                    txtKBSGVignette.Foreground = Brushes.SandyBrown;
                else
                    txtKBSGVignette.Foreground = Brushes.OrangeRed;
            }
        }

        public static string CheckLBBelegNummerValid(string strData, TextBox txtLBBelegNummer)
        {
            if (strData == null)
                strData = txtLBBelegNummer.Text;

            // Exactly ten characters that are all numeric are accepted, so "0123456789" is green,
            // while "012345678" or "01234567a9" is orange-red.
            if (strData.Length == 10 && strData.ToCharArray().Count(n => char.IsNumber(n)) == 10)
                txtLBBelegNummer.Foreground = Brushes.Green;
            else
                txtLBBelegNummer.Foreground = Brushes.OrangeRed;
            
            // Returns the checked text, which is the TextBox text when strData was null.
            return strData;
        }

        /// <summary>
        /// Holds every merged record and is the source from which Refresh rebuilds the three
        /// indexes.
        /// </summary>
        public static List<DBelegNummer> lstBelegNummern = new List<DBelegNummer>();
        /// <summary>
        /// Passed to GetBelegNummer on every Refresh.
        /// </summary>
        public static long LastChanged = 0;
        public static long LastChanged_Gestohlen = 0;

        /// <summary>
        /// These indexes are null until a Refresh returns records, and the lookups treat null as
        /// having no matches.
        /// </summary>
        public static List<KeyValuePair<string, List<DBelegNummer>>> lstAuftragsnummern = null;
        public static List<KeyValuePair<string, List<DBelegNummer>>> lstRezeptnummern = null;
        public static List<KeyValuePair<string, List<DBelegNummer>>> lstSGVignetteNummer = null;

        public static List<DGestohlenInfo> lstGestohlen = null;
        public static DatendienstInfo _diGSVig = null;
    }
}
