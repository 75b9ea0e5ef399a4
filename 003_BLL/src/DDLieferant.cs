/*
 * Carries one Lieferant between the entity (FromEntity, ToEntity), an XML element (ToXML, FromXML)
 * and copies (Clone). EqualsToById matches by DatendienstGuid, EqualsTo also compares Name and
 * UniqueSearchKey, and GetChanges collects field changes against an older copy. The Guid is a
 * braces-format string from FromEntity, parsed back in ToEntity, where its presence sets the DD_
 * flags.
 */
using System;
using System.Xml;
using DAL;

namespace BLL
{
    public class DDLieferant : DDBase
    {
        public const int DATENDIENST = 1;
        public const int LOKAL = 2;

        public string Name { get; set; }
        public string Anschrift { get; set; }
        public string Telefon { get; set; }
        public string Mail { get; set; }
        public string UniqueSearchKey { get; set; }
        public bool IstDeaktiviert { get; set; }
        public bool DD_Eigenpflege { get; set; }
        public bool DD_Exportiert { get; set; }


        public string UI_Bezeichnung { get { return Name.TopCharsDots(40); } }
        public string UI_Details_Override { get; set; }
        /// <summary>
        /// Never null: the override when set, otherwise an empty string.
        /// </summary>
        public string UI_Details
        {
            get
            {
                if (this.UI_Details_Override != null)
                    return this.UI_Details_Override;

                return "";
            }
        }


        /// <summary>
        /// Writes seven attributes; DD_Eigenpflege, DD_Exportiert, ImportId and EF_Id are left out,
        /// so FromXML cannot restore them.
        /// </summary>
        public XmlElement ToXML(XmlDocument xmlDoc)
        {
            XmlElement elemLieferant = xmlDoc.CreateElement("Lieferant");
            elemLieferant.SetAttribute("Name", this.Name);
            elemLieferant.SetAttribute("Anschrift", this.Anschrift);
            elemLieferant.SetAttribute("Telefon", this.Telefon);
            elemLieferant.SetAttribute("Mail", this.Mail);
            elemLieferant.SetAttribute("UniqueSearchKey", this.UniqueSearchKey);
            elemLieferant.SetAttribute("IstDeaktiviert", DatendienstManager.ToJaNein(this.IstDeaktiviert));
            elemLieferant.SetAttribute("DatendienstGuid", this.DatendienstGuid);

            return elemLieferant;
        }

        public string ToXML()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(this.ToXML(doc));
            return doc.OuterXml;
        }

        /// <summary>
        /// A nullable Guid is formatted with "B", e.g. "{0f8fad5b-d9cb-469f-a165-70867728950e}",
        /// and a missing one becomes null; ImportId is not set here.
        /// </summary>
        public void FromEntity(Lieferant l)
        {
            Name = l.Name;
            Anschrift = l.Anschrift;
            Telefon = l.Telefon;
            Mail = l.Mail;
            UniqueSearchKey = l.UniqueSearchKey;
            if (l.DatendienstGuid.HasValue)
                DatendienstGuid = l.DatendienstGuid.Value.ToString("B");
            else
                DatendienstGuid = null;
            IstDeaktiviert = l.istDeaktiviert;
            DD_Eigenpflege = l.DD_Eigenpflege;
            DD_Exportiert = l.DD_Exportiert;
            EF_Id = l.LieferantNr;
        }

        /// <summary>
        /// With bUpdateOnly, Anschrift, Telefon and Mail stay untouched and an active entity is
        /// deactivated when this record is, but never reactivated. A non-empty DatendienstGuid that
        /// Guid.Parse rejects throws; without a Guid the entity is marked ManuelleAnlage. ImportId
        /// always overwrites AltbestandKey, 0 if unset.
        /// </summary>
        public void ToEntity(Lieferant l, bool bUpdateOnly)
        {
            l.Name = Name;
            if (!bUpdateOnly)
            {
                l.Anschrift = Anschrift;
                l.Telefon = Telefon;
                l.Mail = Mail;
                l.istDeaktiviert = IstDeaktiviert;
            }
            else
            {
                if (!l.istDeaktiviert && IstDeaktiviert)
                    l.istDeaktiviert = IstDeaktiviert;
            }
            l.UniqueSearchKey = UniqueSearchKey;
            if (!string.IsNullOrEmpty(DatendienstGuid))
            {
                l.DatendienstGuid = Guid.Parse(DatendienstGuid);
                l.DD_Eigenpflege = false;
                l.DD_Exportiert = true;
            }
            else
            {
                l.ManuelleAnlage = true;
                l.DD_Eigenpflege = true;
                l.DD_Exportiert = false;
            }
            l.AltbestandKey = this.ImportId;
            this.Entity = l;
        }


        /// <summary>
        /// Ordinal, case-sensitive string match, so two records without a Guid are equal, but the
        /// same Guid in another format or case is not.
        /// </summary>
        public bool EqualsToById(DDLieferant other)
        {
            if (other == null)
                return false;

            return (other.DatendienstGuid == this.DatendienstGuid);
        }

        /// <summary>
        /// Example: this active and other deactivated gives false; this deactivated and other
        /// active gives true when the three fields match. Anschrift, Telefon and Mail are not
        /// compared.
        /// </summary>
        public bool EqualsTo(DDLieferant other)
        {
            if (other == null)
                return false;

            bool bFound = false;
            if ((!this.IstDeaktiviert) && (other.IstDeaktiviert))
                bFound = true;

            return (this.Name == other.Name
                && this.DatendienstGuid == other.DatendienstGuid
                && this.UniqueSearchKey == other.UniqueSearchKey
                && !bFound);
        }

        /// <summary>
        /// A missing attribute makes the indexer return null and .Value throw a
        /// NullReferenceException.
        /// </summary>
        public void FromXML(XmlNode lieferantNode)
        {
            this.Name = lieferantNode.Attributes["Name"].Value;
            this.Anschrift = lieferantNode.Attributes["Anschrift"].Value;
            this.Telefon = lieferantNode.Attributes["Telefon"].Value;
            this.Mail = lieferantNode.Attributes["Mail"].Value;
            this.IstDeaktiviert = DatendienstManager.ToBool(lieferantNode.Attributes["IstDeaktiviert"].Value);
            this.UniqueSearchKey = lieferantNode.Attributes["UniqueSearchKey"].Value;
            this.DatendienstGuid = lieferantNode.Attributes["DatendienstGuid"].Value;
            this.IstDeaktiviert = DatendienstManager.ToBool(lieferantNode.Attributes["IstDeaktiviert"].Value);
        }

        public string UI_Details_Deleted { get; set; }
        public string UI_Details_2 { get; set; }
        
        public DDLieferant SyncPartner
        {
            get; set;
        }

        /// <summary>
        /// smOld must not be null; Utils.GetChanges builds up sRet by reference for each field in
        /// this order.
        /// </summary>
        public string GetChanges(DDLieferant smOld)
        {
            string sRet = "";
            Utils.GetChanges("Name", this.Name, smOld.Name, ref sRet);
            Utils.GetChanges("Anschrift", this.Anschrift, smOld.Anschrift, ref sRet);
            Utils.GetChanges("Telefon", this.Telefon, smOld.Telefon, ref sRet);
            Utils.GetChanges("Mail", this.Mail, smOld.Mail, ref sRet);
            Utils.GetChanges("IstDeaktiviert", this.IstDeaktiviert, smOld.IstDeaktiviert, ref sRet);
            Utils.GetChanges("UniqueSearchKey", this.UniqueSearchKey, smOld.UniqueSearchKey, ref sRet);
            Utils.GetChanges("DatendienstGuid", this.DatendienstGuid, smOld.DatendienstGuid, ref sRet);

            return sRet;
        }

        /// <summary>
        /// Shallow copy: Entity is shared, and SyncStatus, Tag, TempId, SyncPartner,
        /// UI_Details_Override, UI_Details_Deleted and UI_Details_2 are not copied.
        /// </summary>
        public DDLieferant Clone()
        {
            return new DDLieferant()
            {
                Name = this.Name,
                Anschrift = this.Anschrift,
                Telefon = this.Telefon,
                Mail = this.Mail,
                UniqueSearchKey = this.UniqueSearchKey,
                IstDeaktiviert = this.IstDeaktiviert,
                Entity = this.Entity,
                ImportId = this.ImportId,
                EF_Id = this.EF_Id,
                DatendienstGuid = this.DatendienstGuid,
                DD_Eigenpflege = this.DD_Eigenpflege,
                DD_Exportiert = this.DD_Exportiert
            };
        }
    }
}
