/*
 * Runs in-place passes over lists of journal view rows after they are loaded. One pass sets each
 * Beleg's display text or its sortable text; another marks rows whose vignette number is reported
 * stolen. PostProcessJournalData decodes quantities and splits them into a whole part and a
 * fractional part as text, and builds the correction texts from the referenced rows.
 * PostProcessJournalDataUIOnly puts the decoded counted stock in front of the remark. Lists and
 * their elements must not be null.
 */
using DraleRia;
using DAL;
using DAL.ViewKlassen;
using System;
using System.Collections.Generic;

namespace BLL
{
    public static class JournalHelper
    {
        /// <summary>
        /// VWJournal rows are passed where VWJournalMinimal is expected, so the corrected and
        /// correcting rows get their text in the same pass.
        /// </summary>
        public static void CalculateBelegText(List<VWJournal> posList)
        {
            for (int x = 0; x < posList.Count; x++)
            {
                _CalculateBelegText(posList[x]);
                if (posList[x].KorrigiertRef != null) _CalculateBelegText(posList[x].KorrigiertRef);
                if (posList[x].KorrigiertVonRef != null) _CalculateBelegText(posList[x].KorrigiertVonRef);
            }
        }

        public static void CalculateBelegText(List<VWJournalMinimal> posList)
        {
            for (int x = 0; x < posList.Count; x++)
                _CalculateBelegText(posList[x]);
        }

        private static void _CalculateBelegText(VWJournalMinimal n)
        {
            // false selects the display form; _CalculateBelegTextSort passes true for the sortable
            // form.
            n.BelegText = Beleg.BelegTextEx(n.BelegArt, n.BelegNummer, false);
        }

        public static void CalculateBelegTextSort(List<VWJournal> posList)
        {
            for (int x = 0; x < posList.Count; x++)
            {
                _CalculateBelegTextSort(posList[x]);
                if (posList[x].KorrigiertRef != null) _CalculateBelegTextSort(posList[x].KorrigiertRef);
                if (posList[x].KorrigiertVonRef != null) _CalculateBelegTextSort(posList[x].KorrigiertVonRef);
            }
        }

        public static void CalculateBelegTextSort(List<VWJournalMinimal> posList)
        {
            for (int x = 0; x < posList.Count; x++)
                _CalculateBelegTextSort(posList[x]);
        }

        private static void _CalculateBelegTextSort(VWJournalMinimal n)
        {
            n.BelegTextSort = Beleg.BelegTextEx(n.BelegArt, n.BelegNummer, true);
        }

        /// <summary>
        /// Only rows with LagerstandSG3 are changed; the remark is rebuilt from the decoded counted
        /// stock, the unit and the previous remark, so each call adds the prefix again and a list
        /// should pass through once.
        /// </summary>
        public static void PostProcessJournalDataUIOnly(List<VWJournal> posList)
        {
            for (int x = 0; x < posList.Count; x++)
            {
                if (posList[x].LagerstandSG3 != null)
                {
                    var lagerstand_neu = LagerstandUmrechnung.DecodeMenge(posList[x].LagerstandSG3.Value, (BelegArt)posList[x].BelegArt);
                    var altBemerkung = posList[x].Bemerkung;

                    // Substances show three decimals, other types whole numbers; under a German
                    // culture 1234.5 becomes "1.234,500" or "1.235".
                    if (posList[x].Typ == (int)SuchtmittelTyp.Substanz)
                        posList[x].Bemerkung = $"Zählmenge: {lagerstand_neu.ToString("#,##0.000")} ";
                    else
                        posList[x].Bemerkung = $"Zählmenge: {lagerstand_neu.ToString("#,##0")} ";
                    posList[x].Bemerkung += $"{posList[x].Einheit}";

                    if (!string.IsNullOrWhiteSpace(altBemerkung))
                        posList[x].Bemerkung += $"\r\n{altBemerkung}";
                }
            }
        }

        public static void PostProcessJournalGestohlen(List<VWJournal> posList)
        {
            var sw = new DAL.QUAVABEXStopwatch();
            sw.StartMethod();
            // Refreshed once before the loop so every lookup below uses current data.
            BelegnummerManager.Refresh();

            for (int x = 0; x < posList.Count; x++)
            {
                // Rows already checked keep their flag, so a repeated call looks up only rows not
                // yet checked.
                if (!posList[x].IsGestohlenChecked)
                {
                    posList[x].IsGestohlen = BelegnummerManager.IsGestohlen(posList[x].SGVignetteNummer) == true;
                    posList[x].IsGestohlenChecked = true;
                }
            }
            sw.EndMethod("PostProcessJournalGestohlen, " + posList.Count.ToString() + " Zeilen: ", 0);
        }

        public static void PostProcessJournalData(List<VWJournal> posList)
        {
            for (int x = 0; x < posList.Count; x++)
            {
                // Inventory and year-end rows, including the _EXT types, keep their raw Menge and
                // get no MengeGZ or MengeKomma; every other row is decoded and split.
                if (posList[x].BelegArt != (int)BelegArt.Inventur && posList[x].BelegArt != (int)BelegArt.Jahresabschluss &&
                    posList[x].BelegArt != (int)BelegArt.Inventur_EXT && posList[x].BelegArt != (int)BelegArt.Jahresabschluss_EXT)
                {
                    posList[x].Menge = LagerstandUmrechnung.DecodeMenge(posList[x].Menge, (BelegArt)posList[x].BelegArt);
                    // Casting to int truncates toward zero, so a value between -1 and 0 needs its
                    // sign added by hand; example -0.5 gives "-0".
                    if (posList[x].Menge < 0 && posList[x].Menge > -1)
                        posList[x].MengeGZ = "-" + ((int)posList[x].Menge).ToString("#,##0");
                    else
                        posList[x].MengeGZ = ((int)posList[x].Menge).ToString("#,##0");
                    // Documentation rows with a zero whole part show an empty whole part.
                    if (posList[x].IstDokuZeile)
                    {
                        if (posList[x].MengeGZ == "0")
                            posList[x].MengeGZ = "";
                    }
                    // The fraction gets three places; under a German culture 12.345 gives "0,345".
                    posList[x].MengeKomma = (posList[x].Menge - (int)posList[x].Menge).ToString("0.000");
                    if (posList[x].Typ == (int)SuchtmittelTyp.FertigArzneiMittel)
                    {
                        // For finished medicinal products a zero fraction such as "0,000" becomes
                        // empty.
                        posList[x].MengeKomma = posList[x].MengeKomma.Replace("0,000", "").Replace(",000", "");
                    }
                    else
                    {
                        if (posList[x].MengeKomma.Length > 0)
                        {
                            // Other types drop the leading zero: "0,345" becomes ",345", and
                            // "-0,345" also becomes ",345", so the sign appears only in MengeGZ,
                            // as in "-12" followed by ",345".
                            if (posList[x].MengeKomma.StartsWith("0,"))
                                posList[x].MengeKomma = posList[x].MengeKomma.Replace("0,", ",");
                            else if (posList[x].MengeKomma.StartsWith("-0,"))
                                posList[x].MengeKomma = posList[x].MengeKomma.Replace("-0,", ",");
                        }
                    }
                }

                // With no reference both correction fields become empty strings rather than
                // staying null.
                if (posList[x].KorrigiertRef != null)
                {
                    posList[x].KorrigiertS = Beleg.BelegTextEx(posList[x].KorrigiertRef.BelegArt, posList[x].KorrigiertRef.BelegNummer, false);
                    posList[x].KorrigiertSSort = Beleg.BelegTextEx(posList[x].KorrigiertRef.BelegArt, posList[x].KorrigiertRef.BelegNummer, false);
                }
                else
                {
                    posList[x].KorrigiertS = "";
                    posList[x].KorrigiertSSort = "";
                }
                if (posList[x].KorrigiertVonRef != null)
                {
                    posList[x].KorrigiertVonS = Beleg.BelegTextEx(posList[x].KorrigiertVonRef.BelegArt, posList[x].KorrigiertVonRef.BelegNummer, false);
                    posList[x].KorrigiertVonSSort = Beleg.BelegTextEx(posList[x].KorrigiertVonRef.BelegArt, posList[x].KorrigiertVonRef.BelegNummer, false);
                }
                else
                {
                    posList[x].KorrigiertVonS = "";
                    posList[x].KorrigiertVonSSort = "";
                }
            }
        }
    }
}
