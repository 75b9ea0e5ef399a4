/*
 * Holds one strength or package entry of a Suchtmittel and moves it between the EF entity
 * (FromEntity, ToEntity), the data-service XML (FromXML, ToXML) and an Access import record
 * (FromAccess, CreateAnbruch). The EqualsToById and EqualsToByPZN methods pair a local entry with
 * an incoming one, EqualsTo decides whether that pair still needs syncing, and GetChanges lists
 * the differing fields as text. SMRef must be set before UI_Bezeichnung, EqualsTo or the PZN
 * matching runs, because they read the parent's unit, type and strength list. LagerstandNumber,
 * StaerkeHatLagerstand and StaerkeAny_Not1_PkgGrAktiv are not assigned in this class, yet they
 * gate deactivation in both ToEntity and EqualsTo.
 */
using System;
using System.Linq;
using System.Xml;
using DAL;
using System.Data.Common;

namespace BLL
{
    public class DDStaerkeStueck : DDBase
    {
        #region Datendienst Properties
        //////////////////////////////////////////////////////////////////////////
        // Datendienst Properties
        public bool HatStueckZahl { get; set; }
        /// <summary>
        /// FromEntity stores -1 when the entity has no count, and ToEntity then leaves the entity's
        /// count untouched.
        /// </summary>
        public int StueckZahl { get; set; }
        public string Staerke { get; set; }
        public int StaerkeNr { get; set; }
        public string PZN { get; set; }
        public bool IstAktiv { get; set; }
        public bool IstNurAnbruch { get; set; }
        public bool IstBestellbar { get; set; }
        public string StaerkeDisplay { get; set; }
        public bool Reaktivierung { get; set; }
        //////////////////////////////////////////////////////////////////////////
        #endregion
        public DDSuchtmittel SMRef { get; set; }
        public int? ImportAnbrId { get; set; }
        public string Lagerstand { get; set; }
        public decimal LagerstandNumber { get; set; }
        /// <summary>
        /// Builds one of three labels: counted packages, TAX-PZN for substances, or display text
        /// only. The Replace("()", "") drops the parentheses when PZN is null or empty, so "10 mg -
        /// 30 Stk ()" becomes "10 mg - 30 Stk " with its trailing space kept.
        /// </summary>
        public string UI_Bezeichnung
        {
            get
            {
                string result = "";
                if (HatStueckZahl)
                {
                    result = (StaerkeDisplay.TopCharsDots(20) + " - " + StueckZahl.ToString() + " " + SMRef.Einheit + " (" + PZN + ")").Replace("()", "");
                }
                else if(SMRef.UI_IsSubstanz)
                { 
                    result = "TAX-PZN: " + (string.IsNullOrWhiteSpace(PZN) ? "?" : PZN);
                }
                else
                {
                    result = (StaerkeDisplay.TopCharsDots(20) + " (" + PZN + ")").Replace("()", "");
                }
                
                // Zusatz Bestand für Registerkarten
                if (SMRef.Tag == 2)
                {
                    // A null Lagerstand is shown as 0 rather than left out.
                    if (this.Lagerstand != null) result += " (Bestand: " + this.Lagerstand + ")"; else result += " (Bestand: 0)";
                }
                return result;
            }
        }
        /// <summary>
        /// Booleans are written through ToJaNein and a null DatendienstGuid as an empty attribute.
        /// Reaktivierung is written only from file version 1_02 on, so FromXML must be given the
        /// same version to read it back.
        /// </summary>
        public XmlElement ToXML(XmlDocument xmlDoc,int DDVersion)
        {
            XmlElement result = xmlDoc.CreateElement("StaerkeStueck");
            result.SetAttribute("HatStueckZahl", DatendienstManager.ToJaNein(HatStueckZahl));
            result.SetAttribute("StueckZahl", StueckZahl.ToString());
            result.SetAttribute("Staerke", Staerke);
            result.SetAttribute("StaerkeNr", StaerkeNr.ToString());
            result.SetAttribute("PZN", PZN);
            result.SetAttribute("IstAktiv", DatendienstManager.ToJaNein(IstAktiv));
            result.SetAttribute("IstNurAnbruch", DatendienstManager.ToJaNein(IstNurAnbruch));
            result.SetAttribute("IstBestellbar", DatendienstManager.ToJaNein(IstBestellbar));
            result.SetAttribute("DatendienstGuid", DatendienstGuid ?? "");
            result.SetAttribute("StaerkeDisplay", StaerkeDisplay);
            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)
            {
                result.SetAttribute("Reaktivierung", DatendienstManager.ToJaNein(Reaktivierung));
            }
            return result;
        }
        /// <summary>
        /// Wraps the element in a fresh document and returns it as a standalone XML string.
        /// </summary>
        public string ToXML(int DDVersion)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(this.ToXML(doc,DDVersion));
            return doc.OuterXml;
        }
        /// <summary>
        /// Reaktivierung is reset to false here. The Guid is formatted with "B", which puts it in
        /// braces, and EF_Id_SuchtmittelNr takes the parent's key.
        /// </summary>
        public void FromEntity(StaerkeStueck ss,DDSuchtmittel sm)
        {
            this.SMRef = sm;
            HatStueckZahl = ss.HatStueckZahl;
            if(ss.StueckZahl.HasValue) StueckZahl = ss.StueckZahl.Value;
            else StueckZahl = -1;
            Staerke = ss.Staerke;
            StaerkeNr = ss.StaerkeNr;
            PZN = ss.PZN;
            IstAktiv = ss.IstAktiv;
            IstNurAnbruch = ss.IstNurAnbruch;
            IstBestellbar = ss.IstBestellbar;
            Reaktivierung = false;
            if(ss.DatendienstGuid.HasValue)
                DatendienstGuid = ss.DatendienstGuid.Value.ToString("B");
            else
                DatendienstGuid = null;
            StaerkeDisplay = ss.StaerkeDisplay;
            EF_Id = ss.StaerkeStueckNr;
            EF_Id_SuchtmittelNr = sm.EF_Id;
        }

        /// <summary>
        /// When bUpdateOnly is false, the three flags are copied as they are. When it is true, a
        /// deactivation only reaches the entity under the stock and Anbruch conditions below, and
        /// Reaktivierung can still force the entry active afterwards.
        /// </summary>
        public void ToEntity(StaerkeStueck ss, Suchtmittel sm, bool bUpdateOnly)
        {
            ss.HatStueckZahl = HatStueckZahl;
            if (StueckZahl != -1) ss.StueckZahl = StueckZahl;
            ss.LocalStaerkeEinheit = sm.EinheitStaerke;
            ss.StaerkeSet = Staerke;
            ss.StaerkeNr = StaerkeNr;
            ss.PZN = PZN;
            if (!bUpdateOnly)
            {
                ss.IstAktiv = IstAktiv;
                ss.IstNurAnbruch = IstNurAnbruch;
                ss.IstBestellbar = IstBestellbar;
            }
            else
            {
                // Runs only when this side is inactive and the entity is still active. When
                // Anbruch is allowed, a single-unit entry (count 1) stays active while it has
                // stock or while another package size is active. In every other case the
                // deactivation also needs LagerstandNumber to be zero.
                if (!IstAktiv && ss.IstAktiv)
                {
                    if (sm.IstAnbruchZulaessig)
                    {
                        if (!(ss.HatStueckZahl && ss.StueckZahl == 1 && StaerkeHatLagerstand == true) &&
                            !(ss.HatStueckZahl && ss.StueckZahl == 1 && StaerkeAny_Not1_PkgGrAktiv == true))
                        {
                            if (LagerstandNumber == Decimal.Zero)
                                ss.IstAktiv = IstAktiv;
                        }
                    }
                    else
                    {
                        if (LagerstandNumber == Decimal.Zero)
                            ss.IstAktiv = IstAktiv;
                    }
                }
               
                // Turning orderability off applies at once. Turning it on, or keeping the same
                // value, is written only at zero stock, so with stock 5 a false entity value stays
                // false.
                if (!IstBestellbar && ss.IstBestellbar)
                {
                    ss.IstBestellbar = IstBestellbar;
                }
                else
                {
                    if (LagerstandNumber == Decimal.Zero)
                        ss.IstBestellbar = IstBestellbar;
                }
                
            }

            // Guid.Parse throws on malformed text; FromXML turns an empty attribute into null, so
            // it skips this line.
            if (DatendienstGuid != null) ss.DatendienstGuid = System.Guid.Parse(DatendienstGuid);
            // Overrides every deactivation decided above.
            if (Reaktivierung)
            {
                ss.IstAktiv = true;
            }
            // A blank display text keeps the entity's existing text.
            if (!string.IsNullOrWhiteSpace(StaerkeDisplay))
            {
                ss.StaerkeDisplay = StaerkeDisplay;
            }
            // Anbruch-Fix
            if (!IstAktiv && !ss.IstAktiv && sm.IstAnbruchZulaessig && ss.HatStueckZahl && ss.StueckZahl == 1 && StaerkeAny_Not1_PkgGrAktiv == true)
            {
                // An inactive single-unit entry is turned active again while another package size
                // is active; EqualsTo forces a sync for the same condition.
                ss.IstAktiv = true;
            }
            // Only a nonzero ImportId, as set by FromAccess or CreateAnbruch, is written to
            // AltbestandKey.
            if (ImportId != 0) ss.AltbestandKey = ImportId;
            ss.Suchtmittel = sm;
            Entity = ss;
        }

        /// <summary>
        /// Each attribute is read through the indexer, so a missing attribute throws a
        /// NullReferenceException and non-numeric counts throw in Int32.Parse. Empty strings are
        /// turned into null afterwards, so they compare equal to values from FromEntity.
        /// </summary>
        public void FromXML(XmlNode stNode, DDSuchtmittel sm, int DDVersion)
        {
            this.SMRef = sm;
            HatStueckZahl = DatendienstManager.ToBool(stNode.Attributes["HatStueckZahl"].Value);
            StueckZahl = Int32.Parse(stNode.Attributes["StueckZahl"].Value);
            Staerke = stNode.Attributes["Staerke"].Value;
            StaerkeNr = Int32.Parse(stNode.Attributes["StaerkeNr"].Value);
            PZN = stNode.Attributes["PZN"].Value;
            IstAktiv = DatendienstManager.ToBool(stNode.Attributes["IstAktiv"].Value);
            IstNurAnbruch = DatendienstManager.ToBool(stNode.Attributes["IstNurAnbruch"].Value);
            IstBestellbar = DatendienstManager.ToBool(stNode.Attributes["IstBestellbar"].Value);
            DatendienstGuid = stNode.Attributes["DatendienstGuid"].Value;
            StaerkeDisplay = stNode.Attributes["StaerkeDisplay"].Value;
            // With older file versions, Reaktivierung keeps its current value, which is false on a
            // new instance.
            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)
            {
                Reaktivierung = DatendienstManager.ToBool(stNode.Attributes["Reaktivierung"].Value);
            }
            if (PZN == "") PZN = null;
            if (Staerke == "") Staerke = null;
            if (StaerkeDisplay == "") StaerkeDisplay = null;
            if (DatendienstGuid == "") DatendienstGuid = null;
        }

        /// <summary>
        /// Finished medicines on both sides match only by a nonblank PZN. Two single-unit entries
        /// without PZN match by Staerke text when their parents share at least one PZN. Any other
        /// pair needs the same count and the same nonblank PZN.
        /// </summary>
        public bool EqualsToByPZN(DDStaerkeStueck other)
        {
            if (other == null) return false;
            if (SMRef.Typ == other.SMRef.Typ && SMRef.Typ == (int)SuchtmittelTyp.FertigArzneiMittel)
            {
                return this.PZN == other.PZN && !string.IsNullOrEmpty(other.PZN) && !string.IsNullOrWhiteSpace(other.PZN);
            }

            if (StueckZahl == other.StueckZahl && StueckZahl == 1 && string.IsNullOrWhiteSpace(PZN) && string.IsNullOrWhiteSpace(other.PZN))
            {
                // For example, if one parent's list holds PZNs {A, B} and the other's holds {B},
                // the intersection is not empty and the Staerke texts decide the match.
                if (SMRef.StaerkenListe.Where(n => !string.IsNullOrEmpty(n.PZN)).Select(n => n.PZN).Intersect(other.SMRef.StaerkenListe.Where(n => !string.IsNullOrEmpty(n.PZN)).Select(n => n.PZN)).Count() > 0)
                {
                    if (this.Staerke == other.Staerke)
                        return true;
                    else
                        return false;
                }
            }
            return StueckZahl == other.StueckZahl && other.PZN == PZN && !string.IsNullOrEmpty(other.PZN) && !string.IsNullOrWhiteSpace(other.PZN);
        }

        public bool EqualsToByPZNSubstanz(DDStaerkeStueck otherLokal)
        {
            // Only this side's PZN is tested for blank, and the count is ignored.
            if (!string.IsNullOrWhiteSpace(this.PZN) && this.PZN == otherLokal.PZN)
            {
                return true;
            }
            return false;
        }

        public bool EqualsToById(DDStaerkeStueck other)
        {
            if (other == null) return false;
            // Two entries without a Guid count as equal here.
            return other.DatendienstGuid == DatendienstGuid;
        }

        /// <summary>
        /// IstAktiv and IstBestellbar count only through ForceSync, and IstNurAnbruch is not
        /// compared at all.
        /// </summary>
        public bool EqualsTo(DDStaerkeStueck other)
        {
            var t = this;
            var o = other;
            bool ForceSync = false;
            // Uses the same stock and Anbruch conditions as the deactivation branch in ToEntity,
            // with t as the side that is still active.
            if (t.IstAktiv && !o.IstAktiv)
            {
                if (t.SMRef.IstAnbruchZulaessig)
                {
                    if (!(t.HatStueckZahl && t.StueckZahl == 1 && t.StaerkeHatLagerstand == true) &&
                        !(t.HatStueckZahl && t.StueckZahl == 1 && t.StaerkeAny_Not1_PkgGrAktiv == true))
                    {
                        if (t.LagerstandNumber == Decimal.Zero)
                            ForceSync |= !(t.IstAktiv == o.IstAktiv);
                    }
                }
                else
                {
                    if (t.LagerstandNumber == Decimal.Zero)
                        ForceSync |= !(o.IstAktiv == t.IstAktiv);
                }
            }
            if (!t.SMRef.IstDeaktiviert) // stärkeobjects werden von access aus niemals deaktiviert
            {
                // The && parts bind before ||, so the test reads as (t inactive and o active) or
                // (t not orderable and o orderable).
                if (!t.IstAktiv && o.IstAktiv || !t.IstBestellbar && o.IstBestellbar)
                {
                    if (string.IsNullOrEmpty(t.PZN) && !string.IsNullOrWhiteSpace(o.PZN))
                    {
                        ForceSync = true;
                        Console.WriteLine("Reaktivierung durch Datendienst: " + t.SMRef.Bezeichnung + " " + t.UI_Bezeichnung);
                    }
                }
            }
            // new fix - anbruch
            if (!t.IstAktiv && !o.IstAktiv && t.SMRef.IstAnbruchZulaessig && t.HatStueckZahl && t.StueckZahl == 1 && t.StaerkeAny_Not1_PkgGrAktiv == true)
            {
                // Both sides are inactive here, but the Anbruch rule in ToEntity would set the
                // entry active, so the pair is reported as different.
                ForceSync = true;
            }
            // Mirrors the orderability rule in ToEntity: a change is reported at once when the
            // other side turns orderability off, otherwise only while stock is zero.
            if (t.IstBestellbar && !o.IstBestellbar)
                ForceSync |= !(t.IstBestellbar == o.IstBestellbar);
            else
            {
                if (t.LagerstandNumber == Decimal.Zero)
                    ForceSync |= !(o.IstBestellbar == t.IstBestellbar);
            }

            // A null StaerkeDisplay and a blank one count as equal.
            return t.HatStueckZahl == o.HatStueckZahl
              && t.StueckZahl == o.StueckZahl
              && t.Staerke == o.Staerke
              && t.StaerkeNr == o.StaerkeNr
              && t.PZN == o.PZN
              && t.Reaktivierung == other.Reaktivierung
              && !ForceSync
              && t.DatendienstGuid == o.DatendienstGuid
              && (t.StaerkeDisplay == o.StaerkeDisplay
                    || string.IsNullOrWhiteSpace(t.StaerkeDisplay) && string.IsNullOrWhiteSpace(o.StaerkeDisplay));
        }

        public DDStaerkeStueck SyncPartner { get; set; }

        /// <summary>
        /// Utils.GetChanges adds each differing field to result. Reaktivierung is listed only when
        /// it is set and the original entry is inactive. Each line break gets a one-space indent,
        /// so "A\r\nB" becomes "label:\r\n A\r\n B".
        /// </summary>
        public string GetChanges(DDStaerkeStueck sOrig)
        {
            string result = "";
            Utils.GetChanges("HatStueckZahl", this.HatStueckZahl, sOrig.HatStueckZahl, ref result);
            Utils.GetChanges("StueckZahl", this.StueckZahl, sOrig.StueckZahl, ref result);
            Utils.GetChanges("Staerke", this.Staerke, sOrig.Staerke, ref result);
            Utils.GetChanges("StaerkeNr", this.StaerkeNr, sOrig.StaerkeNr, ref result);
            Utils.GetChanges("PZN", this.PZN, sOrig.PZN, ref result);
            Utils.GetChanges("IstAktiv", this.IstAktiv, sOrig.IstAktiv, ref result);
            Utils.GetChanges("IstNurAnbruch", this.IstNurAnbruch, sOrig.IstNurAnbruch, ref result);
            Utils.GetChanges("IstBestellbar", this.IstBestellbar, sOrig.IstBestellbar, ref result);
            Utils.GetChanges("DatendienstGuid", this.DatendienstGuid, sOrig.DatendienstGuid, ref result);
            Utils.GetChanges("StaerkeDisplay", this.StaerkeDisplay, sOrig.StaerkeDisplay, ref result);
            if (Reaktivierung && sOrig.IstAktiv == false)
            {
                Utils.GetChanges("Reaktivierung", this.Reaktivierung, false, ref result);
            }
            
            if (string.IsNullOrWhiteSpace(result))
                return "";
            return UI_Bezeichnung + ":\r\n " + result.Replace("\r\n", "\r\n ");
        }

        /// <summary>
        /// Imported entries start active, orderable and not Anbruch-only. StaerkeNr is the next
        /// number after the parent's list, so a list of 2 gives 3 and a null list gives 1. Without
        /// a count, StueckZahl is left as it is.
        /// </summary>
        internal void FromAccess(DbDataRecord record, DDSuchtmittel smNew,string StaerkeZahl,int? Stueckzahl)
        {
            this.ImportId = record.GetInt32("sm_id").Value;
            this.ImportAnbrId = record.GetInt32("anbr_sm_id");
            this.IstAktiv = true;
            this.IstBestellbar = true;
            this.IstNurAnbruch = false;
            this.PZN= record.GetStringOrEmptyIfNull("pzn");
            this.SMRef = smNew;
            this.Staerke = StaerkeZahl;
            this.StaerkeNr = smNew.StaerkenListe == null ? 1 : smNew.StaerkenListe.Count + 1;
            if (Stueckzahl.HasValue)
            {
                this.HatStueckZahl = true;
                this.StueckZahl = Stueckzahl.Value;
            }
            else
                this.HatStueckZahl = false;            
        }

        internal DDStaerkeStueck CreateAnbruch(int sm_id_Anbruch)
        {
            
            // Adds a single-unit Anbruch sibling with the same strength to the parent's list and
            // returns it. It returns null if an entry with that ImportId already exists.
            if (!SMRef.StaerkenListe.Any(n=>n.ImportId == sm_id_Anbruch))
            {                
                var result = new DDStaerkeStueck();
                result.ImportId = sm_id_Anbruch;
                result.IstAktiv = true;
                result.IstNurAnbruch = true;
                result.PZN = "";
                result.Staerke = this.Staerke;
                result.StaerkeNr = this.StaerkeNr;
                result.StueckZahl = 1;
                result.HatStueckZahl = true;
                this.SMRef.StaerkenListe.Add(result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// A null value counts as false in the == true checks of ToEntity and EqualsTo.
        /// </summary>
        public bool? StaerkeHatLagerstand { get; set; }

        public bool? StaerkeAny_Not1_PkgGrAktiv { get; set; }

        public int EF_Id_SuchtmittelNr{ get;set;}
    }
}
