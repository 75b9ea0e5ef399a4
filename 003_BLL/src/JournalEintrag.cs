/*
 * A flat journal row for display, built from a VWJournal view row by GetFromVWJournal. The factory
 * copies the view fields, replaces an empty signer with a fixed placeholder and, for documentation
 * rows, puts a fixed label in place of the substance name and leaves quantity, unit and stock
 * empty. The print-title methods turn BelegArt, Beleg number and the year of NEU_Datum into a
 * German heading, with Anbruch rows titled as outgoing entries. GPNameWithSVNr_KNr and
 * GetGroupHeaders combine stored fields into single display strings.
 */
using DAL;
using DAL.ViewKlassen;
using System;
using System.Collections.Generic;

namespace BLL
{
    public class JournalEintrag
    {
        /// <summary>
        /// GetFromVWJournal replaces this list with the caller's argument, which may be null;
        /// GetGroupHeaders handles that case.
        /// </summary>
        public List<string> NEU_GroupHeaders = new List<string>();
        public string GetGroupHeaders()
        {
            if (NEU_GroupHeaders == null)
                return "";
            // Example: the headers "A" and "B" give "A=>B"; an empty list gives an empty string.
            return string.Join("=>", NEU_GroupHeaders);
        }

        public string GPNameWithSVNr_KNr
        {
            get
            {
                // The SV number takes precedence over the customer number and both are trimmed;
                // whitespace-only values count as absent. Example: GPName "A" with SVNr " 12 "
                // gives "A (12)"; with neither number only the name is returned.
                if (!string.IsNullOrEmpty(NEU_SVNr) && !string.IsNullOrWhiteSpace(NEU_SVNr))
                    return $"{NEU_GPName} ({NEU_SVNr.Trim()})";
                else if (!string.IsNullOrEmpty(NEU_KundenNummer) && !string.IsNullOrWhiteSpace(NEU_KundenNummer))
                    return $"{NEU_GPName} ({NEU_KundenNummer.Trim()})";
                else
                    return NEU_GPName;
            }
        }

        //Aus VWJournal
        public string NEU_GPName { get; set; }
        public string NEU_KundenNummer { get; set; }

        /// <summary>
        /// NEU_DatumString is the view's preformatted date; NEU_Datum supplies the year used in
        /// every print title.
        /// </summary>
        public string NEU_DatumString { get; set; }
        public DateTime NEU_Datum { get; set; }
        public string NEU_BelegText { get; set; }
        public int NEU_BelegNummer { get; set; }
        public BelegArt NEU_BelegArt { get; set; }
        public string NEU_RezeptNummer { get; set; }
        public string NEU_SGVignetteNummer { get; set; }
        public string NEU_SVNr { get; set; }
        public string NEU_Erfasser { get; set; }
        public string NEU_Signator { get; set; }
        public string NEU_Korrigiert { get; set; }
        public string NEU_KorrigiertVon { get; set; }
        /// <summary>
        /// Left at default values for documentation rows, because GetFromVWJournal fills name,
        /// unit, quantity, part quantity and stock only for other rows.
        /// </summary>
        public string NEU_SuchtmittelBezeichnung { get; set; }
        public string NEU_TeilMenge { get; set; }
        public int? NEU_StueckZahlPkg { get; set; }
        public decimal? NEU_LagerstandSG3 { get; set; }
        public int NEU_Typ { get; set; }
        public decimal NEU_MengeUI { get; set; }
        public string NEU_Einheit { get; set; }
        public bool NEU_Status { get; set; }
        /// <summary>
        /// True for documentation bookings, which carry no substance quantity.
        /// </summary>
        public bool IstDokuZeile { get; set; }

        /// <summary>
        /// Anbruch and KorrekturAnbruch are mapped to the customer Beleg types so they read and
        /// sort with outgoing entries; passing true asks BelegTextEx for the same form that
        /// JournalHelper stores as BelegTextSort.
        /// </summary>
        public string GetBelegPrintTitleSortable()
        {
            if (NEU_BelegArt == BelegArt.Anbruch)
                return Beleg.BelegTextEx((int)BelegArt.KundenBeleg, NEU_BelegNummer, true);
            else if (NEU_BelegArt == BelegArt.KorrekturAnbruch)
                return Beleg.BelegTextEx((int)BelegArt.KorrekturKundenBeleg, NEU_BelegNummer, true);
            else
                return Beleg.BelegTextEx((int)NEU_BelegArt, NEU_BelegNummer, true);
        }

        /// <summary>
        /// Anbruch rows are titled as outgoing here, whereas GetPrintTitle would label them
        /// Anbruch, so this check must run first. Example: Anbruch number 15 gives "Ausgang 15 / "
        /// followed by the year of NEU_Datum.
        /// </summary>
        public string GetBelegPrintTitle()
        {
            if (NEU_BelegArt == BelegArt.Anbruch)
                return $"Ausgang {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
            else if (NEU_BelegArt == BelegArt.KorrekturAnbruch)
                return $"Korrektur-Ausgang {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
            else
                return GetPrintTitle();
        }

        /// <summary>
        /// Builds label, number and year from NEU_BelegArt; each _EXT type shares its base label,
        /// and any type without a case yields an empty string. Example: KorrekturLieferantenBeleg 7
        /// gives "Korrektur-Eingang 7 / " plus the year.
        /// </summary>
        public string GetPrintTitle()
        {
            string PrintTitle;
            switch (NEU_BelegArt)
            {
                case BelegArt.LieferantenBeleg:
                    PrintTitle = $"Eingang {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KundenBeleg:
                    PrintTitle = $"Ausgang {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.Anbruch:
                    PrintTitle = $"Anbruch {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KorrekturBeleg:
                    PrintTitle = $"Korrektur {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KorrekturLieferantenBeleg:
                    PrintTitle = $"Korrektur-Eingang {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KorrekturKundenBeleg:
                    PrintTitle = $"Korrektur-Ausgang {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KorrekturAnbruch:
                    PrintTitle = $"Korrektur-Anbruch {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.ErsterfassungsBeleg:
                    PrintTitle = $"Ersterfassung {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.EntsorgungsBeleg:
                    PrintTitle = $"Entsorgung {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KorrekturErsterfassungsBeleg:
                    PrintTitle = $"Korrektur-Ersterfassung {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.KorrekturEntsorgungsBeleg:
                    PrintTitle = $"Korrektur-Entsorgung {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.Inventur:
                case BelegArt.Inventur_EXT:
                    PrintTitle = $"Inventur {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                case BelegArt.Jahresabschluss:
                case BelegArt.Jahresabschluss_EXT:
                    PrintTitle = $"Jahresabschluss {this.NEU_BelegNummer} / {this.NEU_Datum.Year}";
                    break;
                default:
                    PrintTitle = "";
                    break;
            }
            return PrintTitle;
        }

        /// <summary>
        /// GetFromVWJournal fills the text from BelegTextEx called with number -1 and copies
        /// BelegNr from the view, alongside NEU_BelegNummer.
        /// </summary>
        public string NEU_BelegArtText { get; set; }
        public int NEU_BelegNr { get; set; }

        /// <summary>
        /// The view's int BelegArt is cast to the enum as it is, and lstGroups is stored without
        /// copying, so a null argument leaves NEU_GroupHeaders null.
        /// </summary>
        internal static JournalEintrag GetFromVWJournal(VWJournal j, List<string> lstGroups = null)
        {
            JournalEintrag v = new JournalEintrag();
            v.NEU_BelegArt = (BelegArt)j.BelegArt;
            v.NEU_BelegArtText = Beleg.BelegTextEx(j.BelegArt, -1, false);
            v.NEU_BelegNr = j.BelegNr;
            v.NEU_BelegNummer = j.BelegNummer;
            v.NEU_BelegText = j.BelegText;
            v.NEU_BelegTextSort = j.BelegTextSort;
            v.NEU_Datum = j.Datum;
            v.NEU_DatumString = j.DatumFormatted;
            v.NEU_GPName = j.GPNameSearchField;
            v.NEU_KundenNummer = j.KundenNummer;
            v.NEU_Erfasser = j.Erfasser;
            // Only an exact empty string becomes the placeholder; a null signer is copied as null.
            if (j.Signator == "")
                v.NEU_Signator = "(o. Signatur)";
            else
                v.NEU_Signator = j.Signator;

            v.NEU_RezeptNummer = j.RezeptNummer;

            v.NEU_SGVignetteNummer = j.SGVignetteNummer;
            v.NEU_StueckZahlPkg = j.StueckZahlPkg;
            v.IstDokuZeile = j.IstDokuZeile;
            // Documentation rows get a fixed label and keep default values for unit, quantity,
            // part quantity and stock level.
            if (j.IstDokuZeile)
            {
                v.NEU_SuchtmittelBezeichnung = $"(Dokumentationsbuchung)";
            }
            else
            {
                v.NEU_SuchtmittelBezeichnung = j.GesamtBezeichnung;
                v.NEU_Einheit = j.Einheit;
                v.NEU_MengeUI = j.Menge;
                v.NEU_TeilMenge = j.TeilMenge;
                v.NEU_LagerstandSG3 = j.LagerstandSG3;
            }
            v.NEU_SVNr = j.SVNr;
            v.NEU_Typ = j.Typ;
            // True only when Typ equals SuchtmittelTyp.Substanz.
            v.NEU_Substanz = j.Typ == (int)SuchtmittelTyp.Substanz;
            v.NEU_Bestellbar = j.IstBestellbar;
            v.NEU_AnbruchZulaessig = j.IstAnbruchZulaessig;
            v.NEU_JournalNummer = j.JournalNummer;
            v.NEU_JournalNummerSort = j.JournalNummerSort;
            // JournalHelper.PostProcessJournalData sets these text fields from the KorrigiertRef
            // and KorrigiertVonRef rows.
            v.NEU_Korrigiert = j.KorrigiertS;
            v.NEU_KorrigiertVon = j.KorrigiertVonS;
            v.NEU_Bemerkung = j.Bemerkung;
            v.NEU_BemerkungAufgehoben = j.BemerkungAufgehoben;
            v.NEU_GroupHeaders = lstGroups;
            v.NEU_Status = j.Status;
            return v;
        }

        public string NEU_Bemerkung { get; set; }
        public string NEU_BemerkungAufgehoben { get; set; }
        public int NEU_JournalNummer { get; set; }
        public int NEU_JournalNummerSort { get; set; }
        public string NEU_BelegTextSort { get; set; }
        public bool NEU_Bestellbar { get; set; }
        public bool NEU_Substanz { get; set; }
        public bool NEU_AnbruchZulaessig { get; set; }
    }
}
