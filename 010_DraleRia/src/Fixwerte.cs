/*
 * Holds the program-wide constants and static state: the index values for the Anbruch setting,
 * data-file version strings with their numeric codes, file names, and the loaded Parameter record.
 * It also derives behaviour flags from Parameter.Anbruch. Parameter must be assigned before the
 * flag methods, Anschrift's address text, InitLicense or IsRegistered can give meaningful results.
 * InitLicense stores its check result in LicenseOk, which IsRegistered only reads. Connection
 * strings come from the application configuration, and the installation type comes from the 32-bit
 * registry view. DataHelper adds search-term matching over per-field hit arrays, string comparers
 * for numeric, date and dotted four-part values, and digit extraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Reflection;
using System.Data.Entity;
using DAL;

namespace DraleRia
{
    public static class Fixwerte
    {
        //---------------------------------------------------------------------
        public const int IDX_ANBRUCH_KEIN = 0;
        public const int IDX_ANBRUCH_ENTSORGEN = 1;
        public const int IDX_ANBRUCH_VERWENDEN = 2;
        //---------------------------------------------------------------------
        
        public const string VERSIONSDATUM = "12.02.2026 13:48:48";

        /// <summary>
        /// GetDatendienstversionGestohlen accepts only this one string, so for that kind of file
        /// every version other than "1.0" yields -1.
        /// </summary>
        public const string S_DATENDIENST_DATEIVERSION_GESTOHLEN_AKTUELL = "1.0";
        public const string S_DATENDIENST_DATEIVERSION1_0 = "1.0";
        public const string S_DATENDIENST_DATEIVERSION1_01 = "1.01";
        public const string S_DATENDIENST_DATEIVERSION1_02 = "1.02";
        public const string S_DATENDIENST_DATEIVERSIONAKTUELL = "1.02";
        
        public const int JAHR_BENUTZER_DOKUMENTE = 1;

        /// <summary>
        /// Each numeric code is the dotted version times 100 (1.01 → 101, 1.02 → 102), so versions
        /// can be ordered as plain integers.
        /// </summary>
        public const int DATENDIENST_DATEIVERSION_1_0 = 100;
        public const int DATENDIENST_DATEIVERSION_1_01 = 101;
        public const int DATENDIENST_DATEIVERSION_1_02 = 102;
        public const int DATENDIENST_DATEIVERSIONAKTUELL_INT = DATENDIENST_DATEIVERSION_1_02;



        public const int FILTER_TIMEOUT = 1500;

        public const string DOKUMENT_FALSE = "Dokument=False";
        public const string SIGNIERTE_FALSE = "Signierte=False";
        public const string REGISTRIERTE_TRUE = "Registrierte=True";

        public const string CONNECT_EXE = "AIT2 SuchtmittelnachweisConnect.exe";       
        public static System.IO.MemoryStream MS;

        /// <summary>
        /// Only exact string matches are mapped, for example "1.01" → 101. Anything else, including
        /// null or "1.2", returns -1, and == on a null string does not throw.
        /// </summary>
        public static int GetDatendienstversion(string version)
        {
            if (version == S_DATENDIENST_DATEIVERSION1_0)
                return DATENDIENST_DATEIVERSION_1_0;
            if (version == S_DATENDIENST_DATEIVERSION1_01)
                return DATENDIENST_DATEIVERSION_1_01;
            if (version == S_DATENDIENST_DATEIVERSION1_02)
                return DATENDIENST_DATEIVERSIONAKTUELL_INT;

            return -1;
        }

        /// <summary>
        /// Only "1.0" (→ 100) is recognised here; every other string, including "1.01", returns -1.
        /// </summary>
        public static int GetDatendienstversionGestohlen(string version)
        {
            if (version == S_DATENDIENST_DATEIVERSION1_0)
                return DATENDIENST_DATEIVERSION_1_0;
            
            return -1;
        }

        public static string UserAgent
        {
            get
            {
                if (_UserAgent == null)
                {
                    _UserAgent = Titel + " Version " + Assembly.GetExecutingAssembly().GetName().Version;
                }
                return _UserAgent;
            }
        }

        public static Parameter Parameter { get; set; }

        /// <summary>
        /// Anbruch mapping: KEIN → false, ENTSORGEN → true, VERWENDEN → true, any other value →
        /// true. Like every flag method below, this dereferences Parameter, so it throws if
        /// Parameter has not been assigned.
        /// </summary>
        public static bool GetPkg_Stk_bei_Ausgang()
        {
            if(Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_KEIN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_ENTSORGEN)
                return true;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_VERWENDEN)
                return true;
            
            return true; //default-Verhalten
        }

        /// <summary>
        /// Of the three defined values, only VERWENDEN gives true. An unknown value also gives
        /// true.
        /// </summary>
        public static bool GetPkg_durch_Stk_bei_Ausgang_ersetzen()
        {
            if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_KEIN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_ENTSORGEN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_VERWENDEN)
                return true;

            return true; //default-Verhalten
        }

        /// <summary>
        /// Gives the inverse of the Pkg_Stk result for the three defined values: true only for
        /// KEIN. An unknown value also gives true.
        /// </summary>
        public static bool GetAnbruch_ohneBuchfuehrung()
        {
            if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_KEIN)
                return true;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_ENTSORGEN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_VERWENDEN)
                return false;

            return true; //default-Verhalten
        }

        /// <summary>
        /// The same mapping as GetPkg_durch_Stk_bei_Ausgang_ersetzen: true for VERWENDEN and for
        /// unknown values, false otherwise.
        /// </summary>
        public static bool GetStk_bei_Ausgang_anbieten()
        {
            if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_KEIN)
                return false;
            if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_ENTSORGEN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_VERWENDEN)
                return true;

            return true; //default-Verhalten
        }

        /// <summary>
        /// The same mapping as GetPkg_Stk_bei_Ausgang: false only for KEIN.
        /// </summary>
        public static bool GetStk_bei_Entsorgung_Korr_anbieten()
        {
            if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_KEIN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_ENTSORGEN)
                return true;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_VERWENDEN)
                return true;

            return true; //default-Verhalten
        }

        /// <summary>
        /// True only for KEIN; this is the one flag whose fallback for unknown values is false.
        /// </summary>
        public static bool GetStk_bei_Entsorgung_Korr_anbieten_nur_bei_Lagerstand()
        {
            if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_KEIN)
                return true;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_ENTSORGEN)
                return false;
            else if (Parameter.Anbruch == Fixwerte.IDX_ANBRUCH_VERWENDEN)
                return false;

            return false; //default-Verhalten
        }


        public static string Druckername { get; set; }

        public static string cnStr
        {
            get
            {
                string connectionStr = null;

                foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
                {
                    if (settings.ConnectionString.Contains("res://"))
                    {
                        connectionStr = settings.ConnectionString;
                    }
                }
                connectionStr = connectionStr.Substring(connectionStr.IndexOf("connection string=\""), connectionStr.LastIndexOf("\"") - connectionStr.IndexOf("connection string=\""));
                connectionStr = connectionStr.Substring(connectionStr.IndexOf("\"") + 1);

                return connectionStr;
            }
        }

        public static string cnStrEN
        {
            get
            {
                foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
                {
                    if (settings.ConnectionString.Contains("res://"))
                    {
                        return settings.ConnectionString;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The values equal the calendar month numbers; None (0) stands for no month selected.
        /// </summary>
        public enum Monate
        {
            None = 0,
            Jan = 1,
            Feb = 2,
            Mar = 3,
            Apr = 4,
            Mai = 5,
            Jun = 6,
            Jul = 7,
            Aug = 8,
            Sep = 9,
            Okt = 10,
            Nov = 11,
            Dez = 12
        }

        public class DMonat
        {
            public Monate Key { get; set; }
            public string Bezeichnung { get; set; }
            public DMonat(Monate _key, string _bezeichnung)
            {
                Key = _key;
                Bezeichnung = _bezeichnung;
            }
        }

        public static readonly DMonat MonatNone = new DMonat(Monate.None, "");

        /// <summary>
        /// Builds a new list on every read and overwrites _monate. MonatNone is the same static
        /// instance each time and always comes first, so comparing against MonatNone by reference
        /// works across calls.
        /// </summary>
        public static List<DMonat> Monatsliste
        {
            get
            {
                _monate = new List<DMonat>();
                _monate.Add(MonatNone);
                _monate.Add(new DMonat(Monate.Jan, "Jänner"));
                _monate.Add(new DMonat(Monate.Feb, "Februar"));
                _monate.Add(new DMonat(Monate.Mar, "März"));
                _monate.Add(new DMonat(Monate.Apr, "April"));
                _monate.Add(new DMonat(Monate.Mai, "Mai"));
                _monate.Add(new DMonat(Monate.Jun, "Juni"));
                _monate.Add(new DMonat(Monate.Jul, "Juli"));
                _monate.Add(new DMonat(Monate.Aug, "August"));
                _monate.Add(new DMonat(Monate.Sep, "September"));
                _monate.Add(new DMonat(Monate.Okt, "Oktober"));
                _monate.Add(new DMonat(Monate.Nov, "November"));
                _monate.Add(new DMonat(Monate.Dez, "Dezember"));
                return _monate;
            }
        }
        private static List<DMonat> _monate;

        /// <summary>
        /// Order of journal lists; 1 to 3 are the keys of ListenBO.Sortierungen
        /// (Erfassungsreihenfolge, Datum, Beleg).
        /// </summary>
        public enum JournalSortierung
        {
            JournalNummer = 1,
            Datum = 2,
            Beleg = 3,
            Suchtmittel = 4,
            Lieferant = 5
        }

        /// <summary>-1: stock of all items (ViewAccess.GetLagerstand's StaerkeStueckNr).</summary>
        public enum Lagerorte
        {
            Alle = -1
        }

        /// <summary>-1: no document left out (ViewAccess.GetLagerstand's BelegNummerExclude).</summary>
        public enum Lagerarten
        {
            Alle = -1
        }

        public const string ALTDATENSHAREDMEMORYGUID = "7535FAF6-1136-4707-860A-8B2FE1E40E26_";
        public const string UEBSHAREDMEMORYGUID = "D9DFFB01-B3BB-40E9-81BB-FA9F751F9EB8_";
        public const string AIT1TNS = "ait";


        
        public static string Anschrift
        {
            get
            {
                // Without Parameter, an empty string is returned instead of throwing; otherwise
                // the result is three "\n"-separated lines: name, street, place.
                if (Parameter == null)
                    return "";

                return Parameter.Name + "\n" + Parameter.Strasse + "\n" + Parameter.Ort;
            }
        }

        /// <summary>
        /// Returns true for one fixed name/licence pair, but only while practice mode is on.
        /// Otherwise it needs a name of at least three characters and a non-empty licence.
        /// </summary>
        public static bool CheckLic(string Apothekenname, string Lizenz)
        {
            if (DALFixwerte.UebungsModus && Apothekenname == "Übungsapotheke" && Lizenz == "2340")
                return true;

            if (string.IsNullOrEmpty(Apothekenname) || string.IsNullOrEmpty(Lizenz))
                return false;

            if (Apothekenname.Length < 3)
                return false;

            // The last three characters are added as char codes, so this is a numeric sum, not
            // string concatenation.
            char c1 = Apothekenname[Apothekenname.Length - 3];
            char c2 = Apothekenname[Apothekenname.Length - 2];
            char c3 = Apothekenname[Apothekenname.Length - 1];

            // Example: "Abc" has length 3, giving 3 × 4712 = 14136. Adding 'A' + 'b' + 'c' = 65 +
            // 98 + 99 = 262 gives 14398, so only the licence "14398" matches; the comparison is an
            // exact string match.
            int iTestLizenz = Apothekenname.Length * 4712;

            string xxx = (c1 + c2 + c3 + iTestLizenz).ToString();

            return xxx == Lizenz;
        }    

        public static bool FreeModeAllowed()
        {
            // True while the number of bookings is below 100, the value of
            // DATENDIENST_DATEIVERSION_1_0.
            int count = ViewAccess.GetBuchungsCount();
            return count < DATENDIENST_DATEIVERSION_1_0;
        }

        public static string MAIN_EXE = "AIT2 Suchtmittelnachweis.exe";
        public static string MAIN_EXE_32 = "AIT2 Suchtmittelnachweis32.exe";

        public static string SCAN_EXE = "AIT2 SuchtmittelnachweisScan.exe";

        public static string DLL_CONTROLS = "BelveDex.dll";
        public static string DLL_DATA = "DraleRia.dll";
        public static string DLL_BLL = "BLL.dll";
        public static string DLL_DAL = "DAL.dll";
        public static string DLL_EO_PDF = "EO.Pdf.dll";
        public static string DLL_SHARPZIP = "ICSharpCode.SharpZipLib.dll";
        public static string DLL_RIBBON = "Ribbon.dll";
        public static string DLL_SCANDAL = "ScanDAL.dll";
        public static string DLL_SCANWIA = "ScanWIA.dll";
        public static string DLL_ISEDQUICKPDF = "iSEDQuickPDF.dll";
        public static string DLL_TASKDIALOG = "TaskDialog.dll";
        public static string DLL_VINTASOFT_BARCODE = "Vintasoft.Barcode.dll";
        public static string DLL_WEBDAL = "WebDAL.dll";
        public static string DLL_WPFTOOLKIT = "WPFToolkit.dll";


        public static string WELTAVIA_FERNWARTUNG = "Weltavia_Fernwartung.exe";
        public static string BRIDALIN_FERNWARTUNG = "Bridalin_Fernwartung.exe";
        public static string FERNWARTPFAD = "Tools";

        public static string Titel = "AIT2 Suchtmittelnachweis";

        static string _UserAgent = null;

        /// <summary>
        /// volatile makes a write by one thread visible to other threads polling this flag, without
        /// any locking.
        /// </summary>
        public static volatile bool ShouldShutdown = false;

        public static bool LicenseOk { get; set; }

        public static void InitLicense()
        {
            // Requires Parameter to be set. The result is cached in LicenseOk, so a later change
            // to Parameter.Name or Parameter.Lizenz needs another call.
            LicenseOk = CheckLic(Parameter.Name, Parameter.Lizenz);
        }

        /// <summary>
        /// Liefert, ob die Lizenz der Apotheke gültig ist.
        /// </summary>
        public static bool IsRegistered()
        {
            return LicenseOk;
        }

        public static string GetInstallDirectory()
        {
            // No null-conditionals are used here: a missing key throws a NullReferenceException,
            // and a non-string value makes the cast throw.
            return (string)RegistryKey
                           .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                           .OpenSubKey(DAL.Consts.REGPATH)
                           .GetValue("InstallationFolder");
        }


        public static bool IsEPInstallation()
        {
            // A missing key or value gives null or the default "0", so the result is true only
            // when the stored value's text is exactly "1". The two methods that follow work the
            // same way.
            object value = RegistryKey
                         .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                         ?.OpenSubKey(DAL.Consts.REGPATH)
                         ?.GetValue("SetupTypeSingle", "0");

            return value != null && value.ToString() == "1";
        }

        public static bool IsServerInstallation()
        {
            object value = RegistryKey
                         .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                         ?.OpenSubKey(DAL.Consts.REGPATH)
                         ?.GetValue("SetupTypeServer", "0");

            return value != null && value.ToString() == "1";
        }
        public static bool IsClientInstallation()
        {
            object value = RegistryKey
                         .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                         ?.OpenSubKey(DAL.Consts.REGPATH)
                         ?.GetValue("SetupTypeClient", "0");

            return value != null && value.ToString() == "1";
        }

        public static bool NoSAPConfUpload = false;

        public static TORVANOREntities ParameterEntities { get; set; }
        
        /// <summary>
        /// Ascending steps of 10 from 70 to 150, with 100 in the middle of the list.
        /// </summary>
        public static readonly double[] ZoomFactors = new double[] { 70, 80, 90, 100, 110, 120, 130, 140, 150 };

        public static int DEFAULT_BACKUPGENERATIONS = 3;
        /// <summary>
        /// Only 20:00 is specified as the time of day; no other part of this value is set with a
        /// meaning shown here.
        /// </summary>
        public static DateTime DEFAULT_BACKUPTIME = new DateTime(2012, 1, 1, 20, 0, 0);

        /// <summary>
        /// Dieser Dummy wird nur zum Init der statischen Fixwert-Werte von Kind-Hilfswerten benötigt
        /// </summary>
        static private string InitDummy = null;

        public static void Init()
        {
            // Writing a static field of Fixwerte triggers the class's static initialisation, so
            // every static field initialiser in this class has run once Init returns.
            InitDummy = "DUMMY";
            InitDummy = InitDummy + "2";
        }
    }

    public static class DataHelper
    {
        // Aus der Suchzeichenkette gefundene Ergebnisse auswerten und feststellen, ob der Datensatz dabei sein muss.
        public static bool ContainsAll(string SearchString, params bool[][] Matches)
        {
            // Each match is one term, either a run without spaces or quotes, or a quoted phrase,
            // with an optional leading "!". With no terms, every record passes.
            MatchCollection all = SplitSearchString(SearchString);
            if (all.Count == 0)
            {
                return true;
            }

            // A term is negated when regex group 1 captured "!"; group 2 holds the term itself.
            bool[] all_NotFlags = new bool[all.Count];

            for (int i = 0; i < all_NotFlags.Length; i++)
            {
                all_NotFlags[i] = all[i].Groups[1].Value == "!";
            }

            // Matches is indexed [field][term], and Arr uses the same layout. Cells left untouched
            // stay 0.
            short[,] Arr = new short[Matches.Length, all_NotFlags.Length];
            for (int i = 0; i < Matches.Length; i++)
            {
                for (int j = 0; j < Matches[i].Length; j++)
                {
                    Arr[i, j] = 0;
                    // Cell values: a hit on a positive term gives 1, a miss on a negated term
                    // gives 1, a hit on a negated term gives -1, and a miss on a positive term
                    // gives 0.
                    if (Matches[i][j])
                    {
                        if (all_NotFlags[j])
                        {
                            Arr[i, j] = -1;
                            // After a negated hit, the rest of that field's row is skipped and
                            // those cells stay 0. The -1 alone already forces a false result.
                            break;
                        }
                        Arr[i, j] = 1;
                    }
                    else
                    {
                        if (all_NotFlags[j])
                        {
                            Arr[i, j] = 1;
                        }
                    }
                }
            }

            short[] Minima = new short[all_NotFlags.Length];
            short[] Maxima = new short[all_NotFlags.Length];
            for (int i = 0; i < all_NotFlags.Length; i++)
            {
                // Starting at 5 and -5 lies outside the range -1..1, so the first real cell always
                // replaces both. With zero fields, Maxima stay -5 and the result is false.
                Minima[i] = 5;
                Maxima[i] = -5;
                for (int j = 0; j < Matches.Length; j++)
                {
                    Minima[i] = Math.Min(Minima[i], Arr[j, i]);
                    Maxima[i] = Math.Max(Maxima[i], Arr[j, i]);
                }
            }

            // Any negated term found in any field rejects the record.
            if (Minima.Count(n => n == -1) > 0)
            {
                return false;
            }

            // Every term's best cell must be 1, meaning each positive term hits some field and
            // each negated term is missed by at least one. Example: "morph !tab" with name [hit,
            // miss] and text [miss, miss] gives Maxima [1, 1], whose sum 2 equals the term count,
            // so the result is true.
            if (Maxima.Sum(n => n) == all_NotFlags.Length)
            {
                return true;
            }

            return false;
        }

        public static MatchCollection SplitSearchString(string SearchString)
        {
            // The pattern is an optional "!", then a run free of quotes and spaces or a quoted
            // phrase, then exactly one space. Adjacent spaces yield empty terms.
            Regex rgx = new Regex("(!)?([^\"\\ ]*|\"[^\"]*\")(\\ ){1}", RegexOptions.Singleline);
            // The appended space lets the last term end with the required space, so "a b" gives
            // the two matches "a " and "b ".
            MatchCollection matches = rgx.Matches(SearchString + " ");
            return matches;
        }

        public static int CompareDecimalStrings(string s1, string s2)
        {
            decimal d1, d2;
            // If either string does not parse, 0 is returned, so unparsable values sort as equal
            // to everything.
            if (decimal.TryParse(s1, out d1) && decimal.TryParse(s2, out d2))
            {
                return d1.CompareTo(d2);
                
            }
            return 0;
        }

        public static int CompareDateTimeStrings(string s1, string s2)
        {
            DateTime d1, d2;
            // Parsing uses the current culture; if either string fails to parse, 0 is returned.
            if (DateTime.TryParse(s1, out d1) && DateTime.TryParse(s2, out d2))
            {
                return d1.CompareTo(d2);
                
            }
            return 0;
        }

        public static int CompareInt64Strings(string s1, string s2)
        {
            Int64 i1, i2;
            // Unlike the decimal and date comparers, a parse failure returns -1, whichever side
            // failed.
            if (Int64.TryParse(s1, out i1) && Int64.TryParse(s2, out i2))
            {
                return i1.CompareTo(i2);
                
            }

            return -1;
        }

        public static int IPCompare(string x, string y)
        {
            int retVal = 0;

            string[] part1 = x.Split('.');
            string[] part2 = y.Split('.');

            if (part1.Length == 4 && part2.Length == 4)
            {
                bool allEqual = true;
                for (int i = 0; i < 4; i++)
                {
                    int iRes = CompareInt64Strings(part1[i], part2[i]);
                    if (iRes != 0)
                    {
                        retVal = iRes;
                        allEqual = false;
                        break;
                    }
                }
                if (allEqual)
                {
                    retVal = 0;
                }
            }

            return retVal;
        }

        /// <summary>
        /// A null or empty term list yields the single element true. A null source yields all
        /// false. Otherwise each element is a case-insensitive ordinal substring test, in the shape
        /// ContainsAll expects for one field.
        /// </summary>
        public static bool[] ContainsI(this string source, string[] contains)
        {
            if (contains == null || contains.Length == 0)
            {
                return new bool[] { true };
            }
            bool[] bResult = new bool[contains.Length];
            if (source != null)
            {
                for (int i = 0; i < contains.Length; i++)
                {
                    bResult[i] = !(source.IndexOf(contains[i], StringComparison.OrdinalIgnoreCase) == -1);
                }
            }
            return bResult;

        }

        /// <summary>
        /// Like ContainsI, except each hit also requires minLengthOK[i], so minLengthOK needs at
        /// least as many elements as contains.
        /// </summary>
        public static bool[] ContainsI_MinLength(this string source, string[] contains, bool[] minLengthOK)
         {
            if (contains == null || contains.Length == 0)
            {
                return new bool[] { true };
            }
            bool[] bResult = new bool[contains.Length];
            if (source != null)
            {
                for (int i = 0; i < contains.Length; i++)
                {
                    bResult[i] = minLengthOK[i] && !(source.IndexOf(contains[i], StringComparison.OrdinalIgnoreCase) == -1);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Every digit anywhere in the text is concatenated: "A12-b3" → 123. No digits, or too many
        /// for an int, gives -1; null or empty also gives -1.
        /// </summary>
        public static int ExtractNumber(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return -1;
            }
            int result = -1;
            string strNumbers = "";
            foreach (var item in text)
            {
                if (char.IsNumber(item))
                {
                    strNumbers = strNumbers + item;
                }
            }

            if(int.TryParse(strNumbers, out result))
            {
                return result;
            }
            return -1;
        }
    }
}
