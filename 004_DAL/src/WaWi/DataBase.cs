/*
 * Defines the base data types the connection contract passes around: a parameter object with IN_
 * input values and an OUT_Data list of lines, a master-data object with login fields, and a line
 * object per position. Source-specific subclasses derive from each of these.
 */
using System;
using System.Collections.Generic;

namespace DAL.WaWi
{
    public class AnyParamData
    {
        /// <summary>
        /// A public field rather than a property, false unless set.
        /// </summary>
        public bool IsKontrollListe = false;
        public string IN_Rezeptnummer { get; set; }
        public string IN_SVNr {get; set;} 
        public string IN_VignetteNummer{ get; set; }
        public string IN_TNS { get; set; }
        public int IN_MandantID { get; set; }
        public DateTime IN_Date {get; set;} 
        /// <summary>
        /// The constructor does not create this list, so it stays null until a list is assigned.
        /// </summary>
        public List<AnyLineData> OUT_Data { get; set; }
        /// <summary>
        /// The internal setter lets only code in this assembly change this flag.
        /// </summary>
        public bool IsERezId { get; internal set; }

        public AnyParamData() { }
    }

    public class AnyStammData
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string IDF { get; set; }

        public AnyStammData() { }
    }

    public class AnyLineData
    {
        public DateTime Datum { get; set; } 
        public DateTime Zeit { get; set; }
        public string Rezeptnummer{get;set;} //Pos1-8: RAAAAAAAA.EE.MMM
        public string SVNr { get; set; }
        public string GPExpTitel {get;set; }
        public string GPExpNachname { get; set; }
        public string SGVignetteNr{get;set;}
        public string RezeptNr{get;set;}
        public string RezeptPosNr{get;set;}
        public decimal Menge{get;set;}
        public decimal MengeStueck { get; set; }
        public string PZN { get; set; }

        /// <summary>
        /// Sets both magistral values in one call; their getters are public but their setters
        /// private, so this method and the two write-only properties below are the only ways to
        /// change them from outside.
        /// </summary>
        public void SetMagistralTyp(int MagistralTyp, bool IsMagistral)
        {
            this.MagistralTyp = MagistralTyp;
            this.IsMagistral = IsMagistral;
        }

        public int MagistralTyp { get; private set; } //-2 Zurückgestellt,-1 Handverkauf,0 Rezeptur,1 Magistral STANDARD,2 Magistral TROPFEN
        /// <summary>
        /// Write-only properties that forward to the private setters, so the values can also be
        /// assigned by name, for example in an object initializer.
        /// </summary>
        public int MagistralTypSet { set { MagistralTyp = value; } }
        public bool IsMagistral { get; private set; }
        public bool IsMagistralSet { set { IsMagistral = value; } }

        public string KundeNr { get; set; }
        public string Titel { get; set; }
        public string Nachname { get; set; }
        public string Vorname { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string EMail { get; set; }
        public string Telefon { get; set; }

        public AnyLineData() { }
    }
}
