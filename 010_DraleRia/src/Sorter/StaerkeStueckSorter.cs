/*
 * Compares strength strings so that numbers order by value instead of by text. When both strings
 * are non-empty and contain only digits, slash, space, comma or dot, each slash-separated part is
 * zero-padded to a shared integer width and decimal width. The parts are then joined, so a
 * character-by-character comparison of equal-length results follows numeric order. Otherwise both
 * strings are reduced with DataHelper.ExtractNumber and compared by that number, with plain string
 * comparison on a tie.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using DAL;


namespace DraleRia.Sorter
{
    public class StaerkeStueckSorter : IComparer<string>
    {
        /// <summary>
        /// Characters accepted by the padding path; a unit such as letters in either string sends
        /// the comparison to the ExtractNumber fallback.
        /// </summary>
        static char[] allowedChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', '/', ' ', ',', '.' };
        public int Compare(string Staerke1, string Staerke2)
        {
            return CompareStaerken(Staerke1, Staerke2);
        }

        public static int CompareStaerken(string Staerke1, string Staerke2)
        {
            int csi = 0;
            if (!string.IsNullOrEmpty(Staerke1) && !string.IsNullOrEmpty(Staerke2)
                && Staerke1.ToCharArray().All(n => allowedChars.Contains(n))
                && Staerke2.ToCharArray().All(n => allowedChars.Contains(n)))
            {
                // Dots become commas so that "2.5" and "2,5" pad alike; empty parts from leading,
                // trailing or doubled slashes are dropped.
                var sa1 = Staerke1.Replace('.', ',').Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                var sa2 = Staerke2.Replace('.', ',').Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

                // maxLen becomes the integer width every part is padded to, and maxKomma the
                // longest decimal tail over both strings.
                int maxLen = Math.Max(sa1.Max(n => n.Length), sa2.Max(n => n.Length));
                int maxKomma = 0;
                foreach (var s in sa1)
                {
                    if (s.Contains(','))
                    {
                        maxKomma = Math.Max(maxKomma, s.Length - s.IndexOf(',') - 1);
                        maxLen = Math.Max(maxLen, s.IndexOf(','));
                    }
                    else
                        maxLen = Math.Max(maxLen, s.Length);
                }
                foreach (var s in sa2)
                {
                    if (s.Contains(','))
                    {
                        maxKomma = Math.Max(maxKomma, s.Length - s.IndexOf(',') - 1);
                        maxLen = Math.Max(maxLen, s.IndexOf(','));
                    }
                    else
                        maxLen = Math.Max(maxLen, s.Length);
                }
                // Example: "10" against "2,5" gives maxLen 3 and maxKomma 1, so the padded strings
                // are "010,0" and "002,5", and the second character puts 10 after 2,5.
                string orig1 = "";
                string orig2 = "";
                for (int i = 0; i < sa1.Length; i++)
                {
                    orig1 += FormatNumber(sa1, maxLen, maxKomma, i);
                }
                for (int i = 0; i < sa2.Length; i++)
                {
                    orig2 += FormatNumber(sa2, maxLen, maxKomma, i);
                }
                // Every padded part has the same width, so the lengths differ only when the part
                // counts differ, and then the string with fewer parts sorts first.
                if (orig1.Length == orig2.Length)
                {
                    if (orig1 == orig2) return 0;
                    for (int i = 0; i < orig1.Length; i++)
                    {
                        if (orig1[i] != orig2[i])
                        {
                            // The padded strings hold only digits and commas at matching
                            // positions, so the first differing character decides by digit value.
                            csi = orig1[i].CompareTo(orig2[i]);
                            return csi;
                        }
                    }
                    return csi;
                }
                else
                {
                    csi = orig1.Length.CompareTo(orig2.Length);
                    return csi;
                }
            }
            // Fallback for null, empty or non-numeric text: compare by the extracted number first.
            var numStaerke1 = DataHelper.ExtractNumber(Staerke1);
            var numStaerke2 = DataHelper.ExtractNumber(Staerke2);
            if (numStaerke1 == numStaerke2)
            {
                // With equal extracted numbers, a null on either side counts as equal; otherwise
                // the raw strings decide.
                if (Staerke1 == null || Staerke2 == null)
                    return 0;
                else
                    csi = Staerke1.CompareTo(Staerke2);
            }
            else
                csi = numStaerke1.CompareTo(numStaerke2);

            return csi;
        }

        /// <summary>
        /// Pads one part to maxLen integer digits, a comma and maxKomma decimals, e.g. "7" with
        /// maxLen 2 and maxKomma 1 becomes "07,0".
        /// </summary>
        private static string FormatNumber(string[] sa1, int maxLen, int maxKomma, int i)
        {
            string s1 = sa1[i];
            // Keeps only digits and commas, so spaces count for nothing in the padded form.
            s1 = String.Join("", s1.Where(n => Char.IsDigit(n) || n == ',').Select(n => n.ToString()).ToArray());
            int anzKomma = 0;
            int anzEins = 0;
            if (s1.IndexOf(',') == -1)
            {
                anzKomma = maxKomma;
                anzEins = maxLen - s1.Length;
                // A whole number gets a trailing comma so that its layout matches the parts that
                // have decimals.
                s1 = s1 + ",";
            }
            else
            {
                anzKomma = maxKomma - (s1.Length - s1.IndexOf(',') - 1);
                anzEins = maxLen - s1.IndexOf(',');
            }
            // The counts are clamped because PadLeft rejects a negative width.
            if (anzEins < 0) anzEins = 0;
            if (anzKomma < 0) anzKomma = 0;
            s1 = "".PadLeft(anzEins, '0') + s1;
            s1 = s1 + "".PadLeft(anzKomma, '0');
            return s1;
        }

    }
}
