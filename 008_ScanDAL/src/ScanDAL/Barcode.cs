/*
 * Reads barcodes from a scanned image with the Vintasoft reader and sorts each decoded value into
 * a BarcodeTyp by its prefix. Only values that match a known prefix are kept. GetBarcodes first
 * reads without erosion. Depending on which types that pass found, it may read the same image
 * again with erosion, and it returns the results of both passes together. Separate static
 * validators check the format and check characters of the number kinds: ten-digit mod-11 numbers,
 * 13-digit EAN numbers, SG numbers and twelve-character mod-31 numbers. GetBarcodeTyp is the
 * classifier shared by GetBarcodes and GetBarcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintasoft.Barcode;
using System.Drawing;

namespace ScanDAL
{
    public class Barcode
    {
        /// <summary>
        /// Set to true only for results of the eroded second pass in GetBarcodes; first-pass
        /// results and GetBarcode leave it false.
        /// </summary>
        public bool Erode { get; set; }
        // Barcode Number:
        public string Code { get; set; }

        // Type of Barcode (e.g. "Code128")
        public BarcodeTyp Typ { get; set; }

        /// <summary>
        /// Rotation of the barcode region as reported by the reader; GetBarcode leaves it at 0.
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Kept public so GetBarcodes can build results with object initializers.
        /// </summary>
        public Barcode()
        { 
        }

        /// <summary>
        /// Returns every first- and second-pass barcode whose value classifies to a BarcodeTyp,
        /// first-pass results before second-pass ones. The same code can appear twice when both
        /// passes read it, and unclassified values are dropped. The image is disposed before
        /// returning, so callers must not use it afterwards.
        /// </summary>
        public static List<Barcode> GetBarcodes(Image img)
        {
            List<Barcode> foundBarcodes = new List<Barcode>();

            IBarcodeInfo[] bFoundInFirstPass, bFoundInSecondPass;

            // One reader is configured once and reused for both passes; only Erode changes between
            // them.
            BarcodeReader br = new BarcodeReader();            
            BarcodeType type= new BarcodeType();
            type |= BarcodeType.Code128;
            type |= BarcodeType.Code39Extended;
            type |= BarcodeType.PDF417;
            br.Settings.ScanBarcodeTypes = type;
            br.Settings.ScanDirection = ScanDirection.All;
            br.Settings.ExpectedBarcodes = 3;
            br.Settings.AutomaticRecognition = true;
            br.Settings.ScanInterval = 5;
            br.Settings.MinConfidence = 0;
            br.Settings.TryTransmitGS1Value = false;

            br.Settings.RemovePeas = true;
            br.Settings.ThresholdMode = ThresholdMode.GlobalOtsu;
            // The first pass reads without erosion; the second pass switches it on.
            br.Settings.Erode = false;

            bFoundInFirstPass = br.ReadBarcodes(img);
            bool barcodeSecondPass = false;

            // An empty first pass always triggers the eroded second pass.
            if (bFoundInFirstPass.Length == 0)
            {
                barcodeSecondPass = true;
            }
            else
            {
                List<BarcodeTyp?> barcodeTypes = new List<BarcodeTyp?>();
                foreach (var barcode in bFoundInFirstPass)
                {
                    

                    // The reader can report <FNC1> markers inside the value, so they are stripped
                    // before classification, the same way as when results are collected below.
                    var typ = GetBarcodeTyp(barcode.Value.Replace("<FNC1>", ""));
                    if (typ != null)
                        barcodeTypes.Add(typ.Value);
                }
                
                Boolean foundHernar = barcodeTypes.Any(n => n == BarcodeTyp.HERNAR);
                Boolean foundNar = barcodeTypes.Any(n => n == BarcodeTyp.NAR);
                Boolean foundSgVignette = barcodeTypes.Any(n => n == BarcodeTyp.SGVignette);
                Boolean foundRezeptId = barcodeTypes.Any(n => n == BarcodeTyp.RezeptId);
                Boolean foundSVNr = barcodeTypes.Any(n => n == BarcodeTyp.SVNr);
                Boolean foundERezptId = barcodeTypes.Any(n => n == BarcodeTyp.eRezId);

                // Decision for the second pass: a HERNAR or NAR code means no second pass. Exactly
                // one of a prescription id (RezeptId or eRezId) and an SG vignette means a second
                // pass to look for the other. Both together mean none. Neither, for example only
                // an SVNr, means a second pass. The first branch wins even when prescription or
                // vignette codes are also present.
                if (foundHernar | foundNar) //BP-Barcode? -> skip SGVignette
                {
                    barcodeSecondPass = false;
                }
                else if ((foundERezptId | foundRezeptId) && !foundSgVignette)
                {
                    barcodeSecondPass = true;
                }
                else if (!(foundERezptId | foundRezeptId) && foundSgVignette)
                {
                    barcodeSecondPass = true;
                }
                else if ((foundERezptId | foundRezeptId) && foundSgVignette)
                {
                    barcodeSecondPass = false;
                }
                else
                { 
                    barcodeSecondPass = true;
                }

            }

            if (barcodeSecondPass)
            {
                br.Settings.Erode = true;
                bFoundInSecondPass = br.ReadBarcodes(img);    
            }
            else
            {
                // null marks that no second pass ran; the collection loop checks for it.
                bFoundInSecondPass = null;
            }
     
            string logInfo = "0 gefunden";
            
            // The second-pass length is only evaluated when the first pass found nothing, and in
            // that case the second pass always ran, so it is not null here.
            if (bFoundInFirstPass.Length != 0 || bFoundInSecondPass.Length != 0)
                logInfo = "";

            foreach (IBarcodeInfo barcode in bFoundInFirstPass)
            {
                string cleanedCode = barcode.Value.Replace("<FNC1>", "");
                
                var typ = GetBarcodeTyp(cleanedCode);
                if (typ != null)  
                    foundBarcodes.Add
                        (new Barcode
                        {
                            Code = cleanedCode,
                            Typ = typ.Value,
                            Angle = barcode.Region.Angle
                        });

                logInfo += barcode.BarcodeType.ToString() + " " + barcode.ReadingQuality.ToString() + " " + cleanedCode +  "\r\n"; 
            }

            if (bFoundInSecondPass != null)
            {
                foreach (IBarcodeInfo barcode in bFoundInSecondPass)
                {
                    string cleanedCode = barcode.Value.Replace("<FNC1>", "");
                    var typ = GetBarcodeTyp(cleanedCode);
                    if (typ != null)
                        foundBarcodes.Add
                            (new Barcode
                            {
                                Code = cleanedCode,
                                Typ = typ.Value,
                                Erode = true,
                                Angle = barcode.Region.Angle
                            });

                    logInfo += barcode.BarcodeType.ToString() + " " + barcode.ReadingQuality.ToString() + " " + cleanedCode + "\r\n"; 
                }
            }
            // Disposes the caller's image; both passes must be finished before this point.
            img.Dispose();

            return foundBarcodes;
        }
        /// <summary>
        /// Accepts a ten-digit number whose fourth digit equals the weighted sum of the other nine
        /// digits modulo 11, with weights 3, 7, 9, 5, 8, 4, 2, 1, 6 in order. Its digit pairs at
        /// positions 5-6 and 7-8 must fall in 1..31 and 1..15. A null or empty value returns true.
        /// A remainder of 10 never matches a digit, so such numbers are rejected. Example:
        /// 1237010180 sums 3+14+27+0+8+0+2+8+0 = 62, and 62 % 11 = 7 matches the fourth digit.
        /// </summary>
        public static bool IsSvnr(string value)
        {
            int intResult = -1;
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            if (value.Length != 10)
            {
                return false;
            }

            char[] charArray = value.ToCharArray();
            if (!charArray.All(n => char.IsNumber(n)))
            {
                return false;
            }

            int i1E = int.Parse(charArray[0].ToString());
            int i2E = int.Parse(charArray[1].ToString());
            int i3E = int.Parse(charArray[2].ToString());
            int iPruefZahl = int.Parse(charArray[3].ToString());
            int i4E = int.Parse(charArray[4].ToString());
            int i5E = int.Parse(charArray[5].ToString());
            int iGeburtMonat = int.Parse(charArray[6].ToString());
            int iGeburtTag = int.Parse(charArray[7].ToString());
            int iGeburtJahr = int.Parse(charArray[8].ToString());
            int i6E = int.Parse(charArray[9].ToString());

            int iGeburtMonatTag = int.Parse(charArray[4].ToString() + charArray[5].ToString());
            int iGeburtJahrMonat = int.Parse(charArray[6].ToString() + charArray[7].ToString());
            int iGeburtJahrTag = int.Parse(charArray[8].ToString() + charArray[9].ToString());

            intResult = (i1E * 3 + i2E * 7 + i3E * 9 + i4E * 5 + i5E * 8 + iGeburtMonat * 4 + iGeburtTag * 2 + iGeburtJahr + i6E * 6) % 11;

            return iGeburtMonatTag >= 1
                        && iGeburtMonatTag <= 31
                        && iGeburtJahrMonat >= 1
                        && iGeburtJahrMonat <= 15
                        && iGeburtJahrTag >= 0
                        && iGeburtJahrTag <= 99
                        && (intResult.Equals(iPruefZahl));
        }

        public static readonly Tuple<char, int>[] EMedERezValues = { 
                                            new Tuple<char, int>('2', 1),
                                            new Tuple<char, int>('3', 2),
                                            new Tuple<char, int>('4', 3),
                                            new Tuple<char, int>('5', 4),
                                            new Tuple<char, int>('6', 5),
                                            new Tuple<char, int>('7', 6),
                                            new Tuple<char, int>('8', 7),
                                            new Tuple<char, int>('9', 8),
                                            new Tuple<char, int>('A', 9),
                                            new Tuple<char, int>('B', 10),
                                            new Tuple<char, int>('C', 11),
                                            new Tuple<char, int>('D', 12),
                                            new Tuple<char, int>('E', 13),
                                            new Tuple<char, int>('F', 14),
                                            new Tuple<char, int>('G', 15),
                                            new Tuple<char, int>('H', 16),
                                            new Tuple<char, int>('J', 17),
                                            new Tuple<char, int>('K', 18),
                                            new Tuple<char, int>('L', 19),
                                            new Tuple<char, int>('M', 20),
                                            new Tuple<char, int>('N', 21),
                                            new Tuple<char, int>('P', 22),
                                            new Tuple<char, int>('Q', 23),
                                            new Tuple<char, int>('R', 24),
                                            new Tuple<char, int>('S', 25),
                                            new Tuple<char, int>('T', 26),
                                            new Tuple<char, int>('U', 27),
                                            new Tuple<char, int>('V', 28),
                                            new Tuple<char, int>('W', 29),
                                            new Tuple<char, int>('X', 30),
                                            new Tuple<char, int>('Y', 0)};

        /// <summary>
        /// Accepts a twelve-character alphanumeric string, in any case. Over the first eleven
        /// characters it sums table value times position, counting positions from 1. The last
        /// character must be the table character for that sum mod 31. Example: 222222222225 weights
        /// eleven 2s (value 1 each) by 1..11, giving 66; 66 % 31 = 4, and value 4 maps to '5', so
        /// it is valid.
        /// </summary>
        public static bool IsERezeptNummer(string sERezeptNummer)
        {
            if (string.IsNullOrEmpty(sERezeptNummer))
            {
                return false;
            }

            if (sERezeptNummer.Length != 12)
            {
                return false;
            }

            if (!sERezeptNummer.All(n => char.IsLetterOrDigit(n)))
            {
                return false;
            }

            // Uppercasing comes after the letter check so lowercase input matches the uppercase
            // table.
            sERezeptNummer = sERezeptNummer.ToUpper();
            //Prüfregeln für die Berechnung der Prüfziffer 
            //Liegt der Wert der betreffenden Stelle im Code-index nicht in den zugelassenen Werten, ist der AZR-Code ungültig und wird abgelehnt. 
            //Jede Stelle x der AZR-Nummer (beginnend bei x=1, von links nach rechts) wird mit dem Wert aus dem Code-Index (siehe unten) multipliziert. 
            //Die Summe aller Ergebnisse der Multiplikationen muss genau ohne Rest durch 31 zu teilen sein, ansonsten ist der AZR-Code ungültig. 
            //Die Prüfziffer wird mithilfe des Code-Index bestimmt, indem der Rest der Division der Summe der Produkte durch 31 gebildet wird.

            long lSum = 0;
            // Stops before the last character, which is the check character and is not weighted.
            for (var i = 0; i < sERezeptNummer.Length - 1; i++)
            {
                var value = EMedERezValues.FirstOrDefault(n => n.Item1 == sERezeptNummer[i]);
                if (value != null)
                {
                    lSum += value.Item2 * (i + 1);

                }
                else
                {
                    return false;
                }
            }
            // Restwert bilden
            long lRest = lSum % 31;

            // Wert der PÜZ anhand lSd bestimmen
            if (EMedERezValues.FirstOrDefault(n => n.Item2 == lRest).Item1 == sERezeptNummer[11])
            {
                return true; 
                
            }
            return false;
        }
        /// <summary>
        /// Accepts exactly 13 digits starting with 2 that pass the EAN check-digit test; anything
        /// else, including null, is false.
        /// </summary>
        public static bool IsRezeptNummer(string sRezeptNummer)
        {
            if (string.IsNullOrEmpty(sRezeptNummer))
            {
                return false;
            }

            if (sRezeptNummer.StartsWith("2") && sRezeptNummer.Length == 13)
            {
                if (sRezeptNummer.All(n => char.IsNumber(n)))
                { 
                    return checkEan(sRezeptNummer);
                }
            }
            return false;
        }

        /// <summary>
        /// Like IsRezeptNummer, but also rejects the prefixes 2999990, 2948968 and 2099999 and any
        /// number whose seventh character is 9, before the same 13-digit EAN check.
        /// </summary>
        public static bool IsAufgedruckteRezeptNummer(string sRezeptNummer)
        {
            if (string.IsNullOrEmpty(sRezeptNummer))
            {
                return false;
            }

            if (sRezeptNummer.StartsWith("2") && !sRezeptNummer.StartsWith("2999990") && !sRezeptNummer.StartsWith("2948968") && !sRezeptNummer.StartsWith("2099999"))
            {

                if (!(sRezeptNummer.Length >= 7 && sRezeptNummer[6] == '9'))
                {

                    if (sRezeptNummer.Length == 13)
                    {
                        if (sRezeptNummer.All(n => char.IsNumber(n)))
                        {
                            return checkEan(sRezeptNummer);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts SG followed by exactly ten digits; no check digit is tested.
        /// </summary>
        public static bool IsSGNummer(string sSGNummer)
        {
            if (string.IsNullOrEmpty(sSGNummer))
            {
                return false;
            }

            if (sSGNummer.StartsWith("SG") && sSGNummer.Length == 12)
            {
                return sSGNummer.Substring(2).All(n => char.IsNumber(n));

            }
            return false;
        }


        /// <summary>
        /// Validates an EAN-13 check digit. Digits 1, 3, ..., 11 count once and digits 2, 4, ...,
        /// 12 count three times, and the last digit must equal (10 − total mod 10) mod 10. It
        /// expects at least 13 digits; both callers test length and digits first, and other input
        /// can throw. Example: 2000000000008 totals 2, and 10 − 2 = 8 matches the last digit.
        /// </summary>
        public static bool checkEan(string eanCode)
        {
            // Prüfzeichen aus der EAN-Nr herauslösen
            int iPruefZahl = int.Parse(eanCode.Substring(eanCode.Length - 1));

            // Prüfzeichen aus EAN-Nr herauslösen
            eanCode = eanCode.Substring(0, eanCode.Length - 1);

            // Summe der 2., 4., 6., 8., 10. und 12. Ziffer bilden
            int iSumme2 = (int.Parse(eanCode[1].ToString())
                + int.Parse(eanCode[3].ToString())
                + int.Parse(eanCode[5].ToString())
                + int.Parse(eanCode[7].ToString())
                + int.Parse(eanCode[9].ToString())
                + int.Parse(eanCode[11].ToString())) * 3;

            // Summe der 1., 3., 5., 7., 9. und 11. Ziffer bilden
            int iSumme1 = int.Parse(eanCode[0].ToString())
                + int.Parse(eanCode[2].ToString())
                + int.Parse(eanCode[4].ToString())
                + int.Parse(eanCode[6].ToString())
                + int.Parse(eanCode[8].ToString())
                + int.Parse(eanCode[10].ToString());

            int iSumme = (iSumme2 + iSumme1) % 10;

            // Wenn iSumme ungleich null dann oberes drüber abziehen
            if (iSumme != 0)
            {
                iSumme = 10 - iSumme;
            }

            // Differenz entspricht nicht der EAN-Prüfziffer, dann return
            if (iSumme != iPruefZahl)
                return false;

            // EAN-Nummer OK
            return true;

        }
        /// <summary>
        /// Used by GetBarcode; leaves Erode and Angle at their defaults.
        /// </summary>
        private Barcode(string code, BarcodeTyp typ)
        {
            Code = code;
            Typ = typ;
        }

        /// <summary>
        /// Classifies a raw value without reading an image and returns null when no prefix matches.
        /// Unlike GetBarcodes, it does not strip &lt;FNC1&gt; markers.
        /// </summary>
        public static Barcode GetBarcode(string code)
        {
            var typ = GetBarcodeTyp(code);
            if (typ == null)
                return null;
            else
                return new Barcode(code, typ.Value);
        }

        static object _lock = new object();
        /// <summary>
        /// The order of the checks decides overlapping prefixes. 2099999 becomes RezeptId before
        /// the 20 rule applies. Other values starting with 20 whose seventh character is not 9 are
        /// SVNr: 2012345... gives SVNr, but 2000009... gives RezeptId. Any remaining value starting
        /// with 2, including 20 values shorter than seven characters, is RezeptId. Values matching
        /// no prefix give null, and GetBarcodes drops them.
        /// </summary>
        private static BarcodeTyp? GetBarcodeTyp(string code)
        {
            if (code.StartsWith("SG"))
                return BarcodeTyp.SGVignette;
            if (code.StartsWith("2099999"))
                return BarcodeTyp.RezeptId;
            if (code.StartsWith("20") && code.Length >= 7 && code[6] != '9') //rote SGScheinnummer beginnt mit 2999999
                return BarcodeTyp.SVNr;
            if (code.StartsWith("2"))
                return BarcodeTyp.RezeptId;
            if (code.StartsWith("NAR"))
                return BarcodeTyp.NAR;
            if (code.StartsWith("HERNAR"))
                return BarcodeTyp.HERNAR;            
            if (code.StartsWith("eREZ^"))
                return BarcodeTyp.eRezId;

            return null;
        }
    }
}
