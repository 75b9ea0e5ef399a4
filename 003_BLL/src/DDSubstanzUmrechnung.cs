/*
 * Holds one quantity conversion entry (name, quantity, PZN) of a Suchtmittel and moves it between
 * the EF entity, the data-service XML and an Access import record. EqualsToById and EqualsToByPZN
 * pair entries, EqualsTo decides whether a pair needs syncing, and GetChanges lists the
 * differences. Mengeninhalt uses -1 when the entity has none, and the XML stores it in de-AT
 * format. UI_Bezeichnung reads the unit from the Suchtmittel property, which FromEntity and
 * FromAccess set but FromXML does not.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Xml;
using DAL;
using System.Data.Common;

namespace BLL
{
    public class DDSubstanzUmrechnung : DDBase
    {
        #region Datendienst Properties
        //////////////////////////////////////////////////////////////////////////
        // Datendienst Properties
        public string GesamtBezeichnung { get; set; }
        /// <summary>
        /// FromEntity stores -1 when the entity's value is null, and ToEntity skips -1.
        /// </summary>
        public decimal Mengeninhalt { get; set; }
        public string PZN { get; set; }
        public bool IstAktiv { get; set; }
        public bool Reaktivierung { get; set; }
        //////////////////////////////////////////////////////////////////////////
        #endregion
        public DDSuchtmittel Suchtmittel { get; set; }
        public string UI_Bezeichnung
        {
            get
            {
                // Trim runs before Replace, so with a null PZN the result "Pulver 2.5g ()" ends as
                // "Pulver 2.5g " with a trailing space. Mengeninhalt is formatted in the current
                // culture here.
                return (GesamtBezeichnung.TopCharsDots(20) + " " + Mengeninhalt.ToString()+Suchtmittel.Einheit+" (" + PZN + ")").Trim().Replace("()","");
            }
        }
        public string UI_Bezeichnung_Short
        {
            get
            {
                return ( Mengeninhalt.ToString()+Suchtmittel.Einheit + " (" + PZN + ")").Trim().Replace("()", "");
            }
        }
        public XmlElement ToXML(XmlDocument xmlDoc,int DDVersion)
        {
            var result = xmlDoc.CreateElement("SubstanzUmrechnung");
            result.SetAttribute("GesamtBezeichnung", GesamtBezeichnung);
            // de-AT uses a decimal comma, so 2.5 is written as "2,5"; FromXML parses it with the
            // same culture.
            result.SetAttribute("Mengeninhalt", Mengeninhalt.ToString(CultureInfo.GetCultureInfo("de-AT")));
            result.SetAttribute("PZN", PZN);
            result.SetAttribute("IstAktiv", DatendienstManager.ToJaNein(IstAktiv));
            result.SetAttribute("DatendienstGuid", DatendienstGuid);
            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)
            {
                result.SetAttribute("Reaktivierung", DatendienstManager.ToJaNein(Reaktivierung));
            }
            return result;
        }
        public string ToXML(int DDVersion)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(this.ToXML(doc, DDVersion));
            return doc.OuterXml;
        }
        public void FromEntity(SubstanzUmrechnung su, DDSuchtmittel sm)
        {
            Suchtmittel = sm;
            GesamtBezeichnung = su.GesamtBezeichnung;
            if (su.Mengeninhalt.HasValue) Mengeninhalt = su.Mengeninhalt.Value; else Mengeninhalt = -1;
            PZN = su.PZN;
            IstAktiv = su.IstAktiv;
            Reaktivierung = false;
            if (su.DatendienstGuid.HasValue)
                DatendienstGuid = su.DatendienstGuid.Value.ToString("B");
            else
                DatendienstGuid = null;
            EF_Id = su.SubstanzUmrechnungNr;
        }

        /// <summary>
        /// When bUpdateOnly is true, only a change from active to inactive reaches the entity, and
        /// Reaktivierung then sets it active again.
        /// </summary>
        public void ToEntity(SubstanzUmrechnung su, Suchtmittel sm, bool bUpdateOnly)
        {
            su.GesamtBezeichnung = GesamtBezeichnung;
            if (Mengeninhalt != -1) su.Mengeninhalt = Mengeninhalt;
            su.PZN = PZN;
            if (!bUpdateOnly)
            {
                su.IstAktiv = IstAktiv;
            }
            else if (!IstAktiv && su.IstAktiv)
            {
                su.IstAktiv = IstAktiv;
            }
            if (Reaktivierung)
            {
                su.IstAktiv = true;
            }
            if (DatendienstGuid != null) su.DatendienstGuid = System.Guid.Parse(DatendienstGuid);
            su.Suchtmittel = sm;
            Entity = su;
        }

        public void FromXML(XmlNode substanzUmrechnungNode,int DDVersion)
        {
            GesamtBezeichnung = substanzUmrechnungNode.Attributes["GesamtBezeichnung"].Value;
            // NumberStyles.Any with de-AT reads "2,5" as 2.5. A missing or non-numeric attribute
            // throws here.
            Mengeninhalt = Decimal.Parse(substanzUmrechnungNode.Attributes["Mengeninhalt"].Value, NumberStyles.Any, CultureInfo.GetCultureInfo("de-AT"));
            PZN = substanzUmrechnungNode.Attributes["PZN"].Value;
            IstAktiv = DatendienstManager.ToBool(substanzUmrechnungNode.Attributes["IstAktiv"].Value);
            DatendienstGuid = substanzUmrechnungNode.Attributes["DatendienstGuid"].Value;
            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02)
            {
                Reaktivierung = DatendienstManager.ToBool(substanzUmrechnungNode.Attributes["Reaktivierung"].Value);
            }
            if (GesamtBezeichnung == "") GesamtBezeichnung = null;
            if (PZN == "") PZN = null;
            if (DatendienstGuid == "") DatendienstGuid = null;
        }

        public bool EqualsToByPZN(DDSubstanzUmrechnung other)
        {
            if (other == null) return false;
            // Two entries without a PZN match each other.
            return other.PZN == PZN;
        }

        public bool EqualsToById(DDSubstanzUmrechnung other)
        {
            if (other == null) return false;
            return other.DatendienstGuid == DatendienstGuid;
        }

        public bool EqualsTo(DDSubstanzUmrechnung other)
        {
            var forceSync = false;

            // Any pair where this side is active and the other is inactive is reported as
            // different. The Guid is not part of this comparison.
            if (this.IstAktiv && !other.IstAktiv)
            {
                forceSync = true;
            }

            return GesamtBezeichnung == other.GesamtBezeichnung
              && Mengeninhalt == other.Mengeninhalt
              && PZN == other.PZN
              && Reaktivierung == other.Reaktivierung
              && !forceSync;
        }

        public DDSubstanzUmrechnung SyncPartner { get; set; }

        public string GetChanges(DDSubstanzUmrechnung sOrig)
        {
            string result = "";
            Utils.GetChanges("GesamtBezeichnung", this.GesamtBezeichnung, sOrig.GesamtBezeichnung, ref result);
            // Both quantities are compared as current-culture strings.
            Utils.GetChanges("Mengeninhalt", this.Mengeninhalt.ToString(), sOrig.Mengeninhalt.ToString(), ref result);
            Utils.GetChanges("PZN", this.PZN, sOrig.PZN, ref result);
            Utils.GetChanges("IstAktiv", this.IstAktiv, sOrig.IstAktiv, ref result);
            Utils.GetChanges("DatendienstGuid", this.DatendienstGuid, sOrig.DatendienstGuid, ref result);
            if (Reaktivierung && sOrig.IstAktiv == false)
            {
                Utils.GetChanges("Reaktivierung", this.Reaktivierung, false, ref result);
            }
            
            if (string.IsNullOrWhiteSpace(result))
                return "";
            // The header uses GesamtBezeichnung, not UI_Bezeichnung.
            return GesamtBezeichnung + ":\r\n " + result.Replace("\r\n", "\r\n ");
        }

        internal void FromAccess(DDSuchtmittel sm, DbDataRecord record)
        {
            // Only the name, PZN, active flag and parent are set, so Mengeninhalt keeps its
            // current value.
            GesamtBezeichnung = record.GetStringOrEmptyIfNull("bez");
            IstAktiv = true;
            PZN= record.GetStringOrEmptyIfNull("pzn");
            Suchtmittel = sm;
        }
    }
}
