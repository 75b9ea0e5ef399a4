/*
 * Subclasses the shared data types; the line type adds position type and code strings, two
 * decimals and a prescription-type string.
 */
namespace DAL.WaWi
{
    public class ApoData : AnyParamData
    {
        public ApoData() { }
    }

    public class ApoStammData : AnyStammData
    {
        public ApoStammData() { }
    }

    public class ApoLineData : AnyLineData
    {
        public string PosTyp {get; set;} //M-Magistral,R-Rezeptur,S-Standard, H-Handverkauf
        public string PosCode { get; set; } //EH-Einheit,F-Doe Apotheke,G-Gruppenzeile,L-Flaschenrest (Anbruch),M-Magistral
        /// <summary>
        /// Anbruch and Anzahl are separate from the inherited Menge and MengeStueck amounts.
        /// </summary>
        public decimal Anbruch { get; set; }
        public decimal Anzahl { get; set; }
        public string RezeptTyp { get; set; }

        public ApoLineData() { }
    }
}
