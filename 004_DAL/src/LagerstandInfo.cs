/*
 * View data for one stock line: display strings for amount and count next to their decimal values,
 * a sort position, and WPF values derived for binding. Text is red or black by the sign of the
 * amount, and a visibility follows the multiple-booking flag. FinalizeMengen turns MengeD into the
 * Menge text. It uses GetEinheit to pick the unit from the referenced StaerkeStueck and its
 * Suchtmittel.
 */
using System;
using System.Windows;
using System.Windows.Media;


namespace DAL
{
    public class LagerstandInfo
    {
        /// <summary>
        /// SortOrder, bei -2 ist ste neu
        /// </summary>
        public int SortOrder { get { return _SortOrder; } set { _SortOrder = value; } }
        /// <summary>
        /// Starts at -2, like SortOrder.
        /// </summary>
        public int SortOrderTemp { get { return _SortOrderTemp; } set { _SortOrderTemp = value; } }
        private int _SortOrder = -2;
        private int _SortOrderTemp = -2;

        public Brush MengeBrush
        {
            get
            {
                // Zero and positive amounts show black; only negative ones show red.
                if (this.MengeD < 0)
                    return Brushes.Red;
                else
                    return Brushes.Black;
            }
        }

        public bool Mehrfachbuchung { get; set; }

        public Visibility MehrfachbuchungVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so an unset flag takes no layout space.
                if (this.Mehrfachbuchung)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public string Bezeichnung { get; set; }
        public string Menge { get; set; }
        public string Stueckzahl { get; set; }

        public decimal MengeD { get; set; }
        public decimal StueckzahlD { get; set; }

        /// <summary>
        /// Referenz auf den Staerkedatensatz
        /// </summary>
        public StaerkeStueck StaerkeStueckRef { get; set; }

        /// <summary>
        /// Setzt Mengeneinheiten und Bezeichungen auf Finale Werte.
        /// </summary>
        public void FinalizeMengen()
        {
            // StaerkeStueckRef and its Suchtmittel are dereferenced without a null check, so both
            // must be set before calling. Flunitrazepam entries get an empty Menge and no unit.
            if (this.StaerkeStueckRef.Suchtmittel.Flunitrazepam)
            {
                this.Menge = "";
                return;
            }

            string sEinheit = LagerstandInfo.GetEinheit(this.StaerkeStueckRef);

            if (this.StaerkeStueckRef.Suchtmittel.IsSubstanz)
            {
                // Substances keep three decimals with the current culture's separators, so 1234.5
                // shows as 1,234.500 followed by the unit in an English culture.
                this.Menge = this.MengeD.ToString("#,##0.000") + " " + sEinheit;
                return;
            }

            // Non-substances print as a whole number; the "0" format rounds, so 2.6 shows as 3.
            if (!this.StaerkeStueckRef.IsAnbruch())
            {
                this.Menge = this.MengeD.ToString("0") + " " + sEinheit;
            }
            else
            {
                this.Menge = this.MengeD.ToString("0") + " " + sEinheit;
            }
        }

        public static int SortBySortOrderId(LagerstandInfo l1, LagerstandInfo l2)
        {
            // Sorts ascending by SortOrder and fits List.Sort as a Comparison, so new entries at
            // -2 come before those at 0 and above.
            return l1.SortOrder.CompareTo(l2.SortOrder);
        }

        public static string GetEinheit(StaerkeStueck ss)
        {
            // Without a StaerkeStueck or its Suchtmittel there is no unit, so the result is empty
            // text.
            if (ss == null || ss.Suchtmittel == null)
            {
                return "";
            }
            return GetEinheit(ss.Suchtmittel.Einheit, ss.StueckZahl, ss.IstBestellbar, ss.Suchtmittel.IsSubstanz, ss.Suchtmittel.IstAnbruchZulaessig);
        }

        public static string GetEinheit(string EinheitPackungsgroesse, int? iMenge, bool bBestellbar, bool bSubstanz, bool bIstAnbruchZulaessig)
        {
            if (bSubstanz)
            {
                return EinheitPackungsgroesse; //Direkt angebbare Präparatehaftenschaft ist und für die die Stückzahl nicht angegeben werden kann, wird als Einheit die Packungsgröße verwendet.
            }

            // The rules run in order: substance first, then a single piece that isn't orderable,
            // then a zero count. Anything else, including a null count, is "PKG". For example,
            // count 5 and orderable gives "PKG", while count 1 and not orderable gives the
            // packaging unit.
            if (iMenge == 1 && !bBestellbar)
            {                
                return EinheitPackungsgroesse; //Direkt angebbare Präparatehaftenschaft ist und für die die Stückzahl nicht angegeben werden kann, wird als Einheit die Packungsgröße verwendet.
            }

            if (iMenge == 0)
            {
                return ""; //wenn anbruch, dann keine Stückzahl
            }
           
            return "PKG";
        }        
    }
}
