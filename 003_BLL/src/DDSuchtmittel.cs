/*
 * Models one Suchtmittel item with two child lists: strengths (DDStaerkeStueck) and substance
 * conversions (DDSubstanzUmrechnung). It moves that data between four forms: the Entity Framework
 * entity (FromEntity/ToEntity), the versioned data-service XML (ToXML/FromXML), legacy Access
 * records (IsMatching with the Parse helpers), and display text (UI_ properties). Both child lists
 * stay null until FromEntity, FromXML or IsMatching fills them, so those run before UI_Details,
 * ToXML, Clone or SetLagerstand. SetLagerstand writes stock figures into the strengths. ToEntity
 * and EqualsTo then read LagerstandNumber to decide whether a change in the deactivation flag is
 * taken over. EqualsTo, EqualsToById and GetChanges compare a new item with an existing one during
 * synchronisation.
 */
using DAL;
using DAL.ViewKlassen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Linq;
using System.Xml;

namespace BLL
{
    /// <summary>
    /// DatendienstGuid, EF_Id, Entity, ImportId, Tag and TempId are not declared here and come
    /// through DDBase.
    /// </summary>
    public class DDSuchtmittel : DDBase
    {
        public const int DATENDIENST = 1;

        public const int LOKAL = 2;

        /// <summary>
        /// Set only by FromAccess. It holds the normalised legacy name before IsMatching appends a
        /// counter suffix, so later records still match every earlier item with the same base name.
        /// </summary>
        public string BezeichnungTemp_Altdaten { get; set; }

        public string Bezeichnung { get; set; }

        public string EinheitStaerke { get; set; }

        public int Typ { get; set; }

        /// <summary>
        /// Stored in the entity column SG2_Kz and reported under that name by GetChanges.
        /// </summary>
        public bool SG3 { get; set; }

        public bool Flunitrazepam { get; set; }

        /// <summary>
        /// Never read from the entity (FromEntity resets it to false). FromXML reads it only for
        /// file version 1.02 or later. When set, ToEntity clears IstDeaktiviert on the entity.
        /// </summary>
        public bool Reaktivierung { get; set; }

        public string Einheit { get; set; }

        public bool IstDeaktiviert { get; set; }

        public bool IstAnbruchZulaessig { get; set; }

        /// <summary>
        /// ToEntity does not copy this flag or DD_Exportiert; it derives both from whether
        /// DatendienstGuid is set.
        /// </summary>
        public bool DD_Eigenpflege { get; set; }

        public bool DD_Exportiert { get; set; }

        // Nicht persistent:
        public SyncState SyncStatusSubstanzUmrechnungen { get; set; }

        public SyncState SyncStatusStaerkeStueck { get; set; }

        /// <summary>
        /// Sorted with CompareStaerkenAndStueck after FromEntity and FromXML. IsMatching appends in
        /// record order.
        /// </summary>
        public List<DDStaerkeStueck> StaerkenListe { get; private set; }

        /// <summary>
        /// Sorted by UI_Bezeichnung when loaded from the entity, and by GesamtBezeichnung when
        /// loaded from XML.
        /// </summary>
        public List<DDSubstanzUmrechnung> SubstanzUmrechnungListe { get; private set; }

        public string UI_Bezeichnung
        {
            get
            {
                return this.Bezeichnung.TopCharsDots(40);
            }
        }

        /// <summary>
        /// When non-null, UI_Details returns this text unchanged and builds nothing.
        /// </summary>
        public string UI_Details_Override { get; set; }

        public string UI_Details
        {
            get
            {
                if (this.UI_Details_Override != null)
                {
                    return this.UI_Details_Override;
                }

                // Builds one line per visible strength, then a header and one line per packaging,
                // and finally trims the trailing line break.
                string Text__UI_Details = "";
                int iCountStaerken = 0;
                foreach (DDStaerkeStueck stueck in StaerkenListe)
                {

                    // Items from the data service hide strengths that are both inactive and not
                    // orderable; locally created items (null guid) show every strength. Example: a
                    // guid is set, and of three strengths one is inactive and not orderable, so
                    // two lines are written.
                    if (this.DatendienstGuid != null && !stueck.IstAktiv && !stueck.IstBestellbar)
                    {
                        continue;
                    }

                    iCountStaerken++;
                    Text__UI_Details += stueck.UI_Bezeichnung + "\r\n";
                }

                // Every strength was hidden although some exist, so a marker line is shown instead
                // of an empty block.
                if (iCountStaerken == 0 && StaerkenListe.Count > 0)
                {
                    // Anbruch, der aber inaktiv ist.
                    Text__UI_Details += "(inaktiver Anbruch)\r\n";
                }

                // Only conversions with a non-zero Mengeninhalt are listed, and the header appears
                // only if at least one of them exists.
                if (SubstanzUmrechnungListe.Where(n => n.Mengeninhalt != 0).Any())
                {
                    Text__UI_Details += "Abpackungen: \r\n";
                    foreach (DDSubstanzUmrechnung stueck in SubstanzUmrechnungListe.Where(n => n.Mengeninhalt != 0).ToList())
                    {
                        Text__UI_Details += stueck.UI_Bezeichnung_Short + "\r\n";
                    }
                }

                // Abschließendes CRLF entfernen.
                return Text__UI_Details.TrimEnd(new char[] { '\n', '\r' });
            }
        }

        /// <summary>
        /// Comparison delegate for List.Sort. The strength comparison decides first. The piece
        /// count breaks a tie only when both entries have one; otherwise equal strengths compare as
        /// 0. Example: equal strength with 10 and 20 pieces gives a negative result, so 10 sorts
        /// first.
        /// </summary>
        public static int CompareStaerkenAndStueck(DDStaerkeStueck Staerke1, DDStaerkeStueck Staerke2)
        {
            // Staerke vergleichen.
            int iResult = DraleRia.Sorter.StaerkeStueckSorter.CompareStaerken(Staerke1.Staerke, Staerke2.Staerke);
            if (iResult == 0)
            {
                // Bei gleicher Staerke auch Stueck vergleichen, wenn beide Staerken ein Stueck haben.
                if (Staerke1.HatStueckZahl && Staerke2.HatStueckZahl)
                {
                    return Staerke1.StueckZahl.CompareTo(Staerke2.StueckZahl);
                }
            }

            return iResult;
        }

        public bool UI_IsSubstanz
        {
            get
            {
                return this.Typ == (int)SuchtmittelTyp.Substanz;
            }
        }

        /// <summary>
        /// Writes the item as a Suchtmittel element. Flunitrazepam is written only from file
        /// version 1.01 and Reaktivierung only from 1.02, matching the version checks in FromXML.
        /// Child elements follow in list order: all strengths first, then all conversions.
        /// </summary>
        public XmlElement ToXML(XmlDocument xmlDoc, int DDVersion)
        {
            XmlElement Suchtmittel = xmlDoc.CreateElement("Suchtmittel");
            Suchtmittel.SetAttribute("Bezeichnung", this.Bezeichnung);
            Suchtmittel.SetAttribute("EinheitStaerke", this.EinheitStaerke);
            Suchtmittel.SetAttribute("Typ", this.Typ + "");
            Suchtmittel.SetAttribute("SG3", DatendienstManager.ToJaNein(this.SG3));

            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_01) { Suchtmittel.SetAttribute("Flunitrazepam", DatendienstManager.ToJaNein(this.Flunitrazepam)); }
            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02) { Suchtmittel.SetAttribute("Reaktivierung", DatendienstManager.ToJaNein(this.Reaktivierung)); }

            Suchtmittel.SetAttribute("Einheit", this.Einheit);
            // FromXML maps an empty value of this attribute back to null.
            Suchtmittel.SetAttribute("DatendienstGuid", this.DatendienstGuid);
            Suchtmittel.SetAttribute("IstDeaktiviert", this.IstDeaktiviert ? "Ja" : "Nein");
            Suchtmittel.SetAttribute("IstAnbruchZulaessig", this.IstAnbruchZulaessig ? "Ja" : "Nein");

            foreach (DDStaerkeStueck itemStaerkeStueck in StaerkenListe.ToList())
            {
                Suchtmittel.AppendChild(itemStaerkeStueck.ToXML(xmlDoc, DDVersion));
            }

            foreach (DDSubstanzUmrechnung itemSubstanzUmrechnung in SubstanzUmrechnungListe.ToList())
            {
                Suchtmittel.AppendChild(itemSubstanzUmrechnung.ToXML(xmlDoc, DDVersion));
            }

            return Suchtmittel;
        }

        /// <summary>
        /// Wraps the element as the root of a new document and returns its markup as a string.
        /// </summary>
        public string ToXML(int DDVersion)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(this.ToXML(xmlDoc, DDVersion));
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Copies the scalar columns, formats the nullable guid in the "B" form with braces, and
        /// takes SuchtmittelNr as EF_Id. It then rebuilds both child lists from the entity's
        /// collections.
        /// </summary>
        public void FromEntity(DAL.Suchtmittel sm)
        {
            // allgemeine Properties:
            this.Bezeichnung = sm.Bezeichnung;
            this.EinheitStaerke = sm.EinheitStaerke;
            this.Typ = sm.Typ;
            this.SG3 = sm.SG2_Kz;
            this.Flunitrazepam = sm.Flunitrazepam;
            this.Reaktivierung = false;
            this.Einheit = sm.Einheit;
            this.EinheitStaerke = sm.EinheitStaerke;
            if (sm.DatendienstGuid != null)
            {
                this.DatendienstGuid = sm.DatendienstGuid.Value.ToString("B");
            }
            else
            {
                this.DatendienstGuid = null;
            }

            this.IstDeaktiviert = sm.IstDeaktiviert;
            this.IstAnbruchZulaessig = sm.IstAnbruchZulaessig;
            this.EF_Id = sm.SuchtmittelNr;
            this.DD_Eigenpflege = sm.DD_Eigenpflege;
            this.DD_Exportiert = sm.DD_Exportiert;

            // kinder Staerkestueck:
            StaerkenListe = new List<DDStaerkeStueck>();
            // Children are read only for an entity attached to a context; a detached entity leaves
            // both lists empty (not null). IsLoaded/Load fetch the related rows on demand.
            if (sm.EntityState != EntityState.Detached)
            {
                if (!sm.StaerkeStueck.IsLoaded)
                {
                    sm.StaerkeStueck.Load();
                }

                foreach (DAL.StaerkeStueck itemStaerkeStueck in sm.StaerkeStueck)
                {
                    DDStaerkeStueck ddStaerkeStueck = new DDStaerkeStueck();
                    // The child receives this item as its parent.
                    ddStaerkeStueck.FromEntity(itemStaerkeStueck, this);
                    StaerkenListe.Add(ddStaerkeStueck);
                }

                // Sorts so that strengths with the same strength value come out ordered by piece
                // count.
                this.StaerkenListe.Sort(CompareStaerkenAndStueck);
            }

            // kinder SubstanzUmrechnung:
            SubstanzUmrechnungListe = new List<DDSubstanzUmrechnung>();
            if (sm.EntityState != EntityState.Detached)
            {
                if (!sm.SubstanzUmrechnung.IsLoaded)
                {
                    sm.SubstanzUmrechnung.Load();
                }

                // Sofort sortieren.
                foreach (DAL.SubstanzUmrechnung umrechnung in sm.SubstanzUmrechnung)
                {
                    DDSubstanzUmrechnung ddUmrechnung = new DDSubstanzUmrechnung();
                    ddUmrechnung.FromEntity(umrechnung, this);

                    this.SubstanzUmrechnungListe.Add(ddUmrechnung);
                }

                // OrderBy returns a new list, so the sorted copy replaces the filled one.
                this.SubstanzUmrechnungListe = this.SubstanzUmrechnungListe.OrderBy(n => n.UI_Bezeichnung).ToList();
            }
        }

        /// <summary>
        /// bUpdateOnly false means a full import. true means an update of an existing row, where
        /// IstAnbruchZulaessig is kept and a changed deactivation flag is applied only when no
        /// strength has stock. bCreateChildren adds a new child entity for every list entry and
        /// removes none of the existing ones.
        /// </summary>
        public void ToEntity(DAL.Suchtmittel sm, bool bUpdateOnly, bool bCreateChildren)
        {
            // allgemeine Properties:
            sm.Bezeichnung = this.Bezeichnung;
            sm.EinheitStaerke = this.EinheitStaerke;
            sm.Typ = (byte)this.Typ;
            sm.SG2_Kz = this.SG3;
            sm.Flunitrazepam = this.Flunitrazepam;
            sm.Einheit = this.Einheit;
            sm.EinheitStaerke = this.EinheitStaerke;
            // Guid.Parse accepts the braced form produced by FromEntity. A guid marks a
            // data-service item (not self-maintained, exported). Without a guid the row is flagged
            // as manually created. ManuelleAnlage is left unchanged in the guid branch.
            if (this.DatendienstGuid != null)
            {
                sm.DatendienstGuid = Guid.Parse(this.DatendienstGuid);
                sm.DD_Eigenpflege = false;
                sm.DD_Exportiert = true;
            }
            else
            {
                sm.ManuelleAnlage = true;
                sm.DD_Eigenpflege = true;
                sm.DD_Exportiert = false;
            }

            if (bUpdateOnly == false)
            {
                // Nur beim Import.
                sm.IstDeaktiviert = this.IstDeaktiviert;
            }
            else
            {
                // Bei serverseitiger Deaktivierung nur dann übernehmen, wenn bei keiner der Stärken Lagerstand vorhanden ist.
                if (this.IstDeaktiviert != sm.IstDeaktiviert)
                {
                    // The change is applied in either direction only when every strength has
                    // LagerstandNumber 0, which SetLagerstand must have filled first. An empty
                    // list counts as all zero. Example: the server deactivates the item while one
                    // strength holds 5 units, so the entity stays active.
                    if (this.StaerkenListe.All(n => n.LagerstandNumber == 0))
                    {
                        sm.IstDeaktiviert = this.IstDeaktiviert;
                    }
                }
            }

            if (bUpdateOnly == false)
            {
                // Nur beim Import.
                sm.IstAnbruchZulaessig = this.IstAnbruchZulaessig;
            }

            // Runs after both deactivation branches, so a reactivation wins over whatever they
            // set.
            if (this.Reaktivierung) // Danach darf nicht mehr von IstDeaktiviert abhängig beim Update gearbeitet werden.
            {
                sm.IstDeaktiviert = false;
            }

            // Remembers the entity this item was written to.
            this.Entity = sm;

            if (bCreateChildren)
            {
                // Kinder neu anlegen:
                if (this.StaerkenListe != null)
                {
                    // Each child converts itself into a fresh entity linked to sm and is added to
                    // sm's collection. bUpdateOnly is passed through unchanged.
                    foreach (DDStaerkeStueck itemStaerkeStueck in StaerkenListe)
                    {
                        DAL.StaerkeStueck staerkeStueck = new DAL.StaerkeStueck();
                        itemStaerkeStueck.ToEntity(staerkeStueck, sm, bUpdateOnly);
                        sm.StaerkeStueck.Add(staerkeStueck);
                    }
                }

                if (this.SubstanzUmrechnungListe != null)
                {
                    foreach (DDSubstanzUmrechnung itemSubstanzUmrechnung in SubstanzUmrechnungListe)
                    {
                        DAL.SubstanzUmrechnung substanzUmrechnung = new DAL.SubstanzUmrechnung();
                        itemSubstanzUmrechnung.ToEntity(substanzUmrechnung, sm, bUpdateOnly);
                        sm.SubstanzUmrechnung.Add(substanzUmrechnung);
                    }
                }
            }
        }

        /// <summary>
        /// Only the guid identifies the item, so two locally created items (both guids null) count
        /// as equal here.
        /// </summary>
        public bool EqualsToById(DDSuchtmittel other)
        {
            if (other == null)
            {
                return false;
            }

            // Wichtig, dass hier möglichst wenig als Prüfung angegeben wird, um Infos nicht selektiv zu filtern.
            if (other.DatendienstGuid != this.DatendienstGuid)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Compares the descriptive fields; Typ and IstAnbruchZulaessig are not part of the
        /// comparison. A difference in IstDeaktiviert alone normally leaves the result to the field
        /// comparison, except in the two cases checked below.
        /// </summary>
        public bool EqualsTo(DDSuchtmittel other)
        {
            if (other == null)
            {
                return false;
            }

            bool fieldsEqual = this.Bezeichnung == other.Bezeichnung
                && this.DatendienstGuid == other.DatendienstGuid
                && this.Einheit == other.Einheit
                && this.SG3 == other.SG3
                && this.Flunitrazepam == other.Flunitrazepam
                && this.Reaktivierung == other.Reaktivierung
                && this.EinheitStaerke == other.EinheitStaerke;

            bool sameActivation = this.IstDeaktiviert == other.IstDeaktiviert;
            if (sameActivation)
            {
                return fieldsEqual;
            }

            // All() on an empty strength list is true, so an item without strengths counts as
            // having zero stock.
            bool OtherDeact_Anbr_ZeroLagerstand = other.StaerkenListe.All(n => n.LagerstandNumber == 0);
            bool ThisDeact_Anbr_ZeroLagerstand = this.StaerkenListe.All(n => n.LagerstandNumber == 0);

            // EF_Id is filled from SuchtmittelNr by FromEntity and left untouched by FromXML.
            // otherFns: this side has no EF_Id and is deactivated, while other has one and is
            // active. thisFns is the mirror case. Example: this has EF_Id 0 and is deactivated,
            // other has EF_Id 12, is active and has no stock: the result is false even if every
            // field matches.
            bool otherFns = this.EF_Id == 0 && other.EF_Id != 0 && this.IstDeaktiviert && !other.IstDeaktiviert;
            bool thisFns = this.EF_Id != 0 && other.EF_Id == 0 && !this.IstDeaktiviert && other.IstDeaktiviert;

            // Unterschiedliche Aktivität.
            if (!sameActivation)
            {
                // Soll zu ändernde Deaktiviert bleiben und Lagerstand auf new=0?
                // Oder soll zu behaltendes Deaktiviert nicht gelöscht werden und Lagerstand auf existing (here: new)=0?

                if ((OtherDeact_Anbr_ZeroLagerstand && otherFns) || (ThisDeact_Anbr_ZeroLagerstand && thisFns))
                {
                    return false;
                }
            }

            return fieldsEqual;
        }

        /// <summary>
        /// Every attribute read outside the version checks must be present in the node. For older
        /// file versions, Flunitrazepam and Reaktivierung keep their current values. Empty strings
        /// for the text attributes and the guid become null, so a missing value looks the same
        /// whether it came from XML or from the entity.
        /// </summary>
        public void FromXML(XmlNode suchtmittelNode, int DDVersion)
        {
            this.Bezeichnung = suchtmittelNode.Attributes["Bezeichnung"].Value;
            this.EinheitStaerke = suchtmittelNode.Attributes["EinheitStaerke"].Value;
            this.Typ = Int32.Parse(suchtmittelNode.Attributes["Typ"].Value);
            this.SG3 = DatendienstManager.ToBool(suchtmittelNode.Attributes["SG3"].Value);

            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_01) { this.Flunitrazepam = DatendienstManager.ToBool(suchtmittelNode.Attributes["Flunitrazepam"].Value); }
            if (DDVersion >= DraleRia.Fixwerte.DATENDIENST_DATEIVERSION_1_02) { this.Reaktivierung = DatendienstManager.ToBool(suchtmittelNode.Attributes["Reaktivierung"].Value); }

            this.Einheit = suchtmittelNode.Attributes["Einheit"].Value;
            this.DatendienstGuid = suchtmittelNode.Attributes["DatendienstGuid"].Value;
            this.IstDeaktiviert = DatendienstManager.ToBool(suchtmittelNode.Attributes["IstDeaktiviert"].Value);
            this.IstAnbruchZulaessig = DatendienstManager.ToBool(suchtmittelNode.Attributes["IstAnbruchZulaessig"].Value);

            if (this.Bezeichnung == "")
            {
                this.Bezeichnung = null;
            }

            if (this.EinheitStaerke == "")
            {
                this.EinheitStaerke = null;
            }

            if (this.Einheit == "")
            {
                this.Einheit = null;
            }

            if (this.DatendienstGuid == "")
            {
                this.DatendienstGuid = null;
            }

            this.StaerkenListe = new List<DDStaerkeStueck>();
            // Only child elements named StaerkeStueck are read. The list is re-sorted after each
            // add, so it is always in comparator order.
            foreach (XmlNode stueckNode in suchtmittelNode.ChildNodes.OfType<XmlNode>().Where(n => n.Name == "StaerkeStueck").ToList())
            {
                DDStaerkeStueck staerkeStueck = new DDStaerkeStueck();
                staerkeStueck.FromXML(stueckNode, this, DDVersion);
                this.StaerkenListe.Add(staerkeStueck);
                this.ResortStaerkenAndStueck();
            }

            this.SubstanzUmrechnungListe = new List<DDSubstanzUmrechnung>();
            foreach (XmlNode umrechnungNode in suchtmittelNode.ChildNodes.OfType<XmlNode>().Where(n => n.Name == "SubstanzUmrechnung").ToList())
            {
                DDSubstanzUmrechnung ddUmrechnung = new DDSubstanzUmrechnung();
                ddUmrechnung.FromXML(umrechnungNode, DDVersion);

                // Sofort sortieren - sonst muss beim Hinzufügen aufgepasst werden.
                this.SubstanzUmrechnungListe.Add(ddUmrechnung);
                // Re-sorted by GesamtBezeichnung after every add, so no insert position has to be
                // kept track of.
                this.SubstanzUmrechnungListe = this.SubstanzUmrechnungListe.OrderBy(ul => ul.GesamtBezeichnung).ToList();
            }
        }

        /// <summary>
        /// List.Sort is not stable, so strengths that compare as 0 can change their relative order.
        /// </summary>
        public void ResortStaerkenAndStueck()
        {
            this.StaerkenListe.Sort(CompareStaerkenAndStueck);
        }

        public string UI_Details_Deleted { get; set; }

        public string UI_Details_2 { get; set; }

        public DDSuchtmittel SyncPartner { get; set; }

        /// <summary>
        /// this is the new state and smOld the previous one. Each field is passed to
        /// Utils.GetChanges together with the message that builds up by ref. A reactivation is
        /// reported only when it actually affects a deactivated old item, compared against false.
        /// </summary>
        public string GetChanges(DDSuchtmittel smOld)
        {
            string Meldung = "";
            Utils.GetChanges("Bezeichnung", this.Bezeichnung, smOld.Bezeichnung, ref Meldung);
            Utils.GetChanges("Einheit", this.Einheit, smOld.Einheit, ref Meldung);
            Utils.GetChanges("EinheitStaerke", this.EinheitStaerke, smOld.EinheitStaerke, ref Meldung);
            Utils.GetChanges("Typ", this.Typ, smOld.Typ, ref Meldung);
            Utils.GetChanges("SG2_Kz", this.SG3, smOld.SG3, ref Meldung);
            Utils.GetChanges("Flunitrazepam", this.Flunitrazepam, smOld.Flunitrazepam, ref Meldung);
            Utils.GetChanges("DatendienstGuid", this.DatendienstGuid, smOld.DatendienstGuid, ref Meldung);
            Utils.GetChanges("IstDeaktiviert", this.IstDeaktiviert, smOld.IstDeaktiviert, ref Meldung);
            Utils.GetChanges("IstAnbruchZulaessig", this.IstAnbruchZulaessig, smOld.IstAnbruchZulaessig, ref Meldung);
            if (this.Reaktivierung && smOld.IstDeaktiviert)
            {
                Utils.GetChanges("Reaktivierung", this.Reaktivierung, false, ref Meldung);
            }

            return Meldung;
        }

        /// <summary>
        /// The child lists are new lists holding the same child objects. UI_Details_Override, the
        /// sync states, BezeichnungTemp_Altdaten and SyncPartner are not copied and keep their
        /// default values.
        /// </summary>
        public DDSuchtmittel Clone()
        {
            DDSuchtmittel ddNew = new DDSuchtmittel()
            {
                Bezeichnung = this.Bezeichnung,
                DatendienstGuid = this.DatendienstGuid,
                EF_Id = this.EF_Id,
                Einheit = this.Einheit,
                EinheitStaerke = this.EinheitStaerke,
                Entity = this.Entity,
                ImportId = this.ImportId,
                IstAnbruchZulaessig = this.IstAnbruchZulaessig,
                IstDeaktiviert = this.IstDeaktiviert,
                SG3 = this.SG3,
                Flunitrazepam = this.Flunitrazepam,
                Reaktivierung = this.Reaktivierung,
                StaerkenListe = this.StaerkenListe.ToList(),
                SubstanzUmrechnungListe = this.SubstanzUmrechnungListe.ToList(),
                Tag = this.Tag,
                TempId = this.TempId,
                Typ = this.Typ,
                DD_Eigenpflege = this.DD_Eigenpflege,
                DD_Exportiert = this.DD_Exportiert
            };

            return ddNew;
        }

        /// <summary>
        /// Takes the already normalised texts from IsMatching. Typ collapses any non-zero raw byte
        /// to 1. The child lists are not touched here.
        /// </summary>
        public void FromAccess(System.Data.Common.DbDataRecord record, string Bezeichnung, string BezeichnungTemp_Altdaten, string Einheit, string EinheitStaerke)
        {
            this.Bezeichnung = Bezeichnung;
            this.BezeichnungTemp_Altdaten = BezeichnungTemp_Altdaten;
            this.Einheit = Einheit;
            this.EinheitStaerke = EinheitStaerke;
            this.SG3 = record.GetBoolean("sg2_kz").Value;
            this.Typ = (record.GetByte("typ").Value == 0 ? 0 : 1);
        }

        /// <summary>
        /// Finds or creates the item for one legacy record and attaches the record's child data to
        /// it. A new item is appended to lstAll, so later records can match it. For typ 1,
        /// strength, piece count and unit are appended to the name. Example: name "ABC", strength
        /// "2,5 mg.", stk 10, unit "g." becomes "ABC (2,5 MG 10 G)".
        /// </summary>
        public static DDSuchtmittel IsMatching(System.Data.Common.DbDataRecord record, List<DDSuchtmittel> lstAll)
        {
            string Bezeichnung = record.GetStringOrEmptyIfNull("bez");
            Bezeichnung = ParseBezeichnungFromAccess(Bezeichnung);

            byte typ = record.GetByte("typ").Value;
            string Staerke = record.GetStringOrEmptyIfNull("staerke");
            Staerke = ParseStaerkeFromAccess(Staerke, typ);

            string StaerkeZahlParsed = record.GetStringOrEmptyIfNull("staerke");
            StaerkeZahlParsed = ParseStaerkeZahlFromAccess(StaerkeZahlParsed);

            string Einheit = record.GetStringOrEmptyIfNull("einh");
            Einheit = ParseEinheitFromAccess(Einheit);

            int? stkNumParsed = record.GetInt16("stk");

            if (typ == 1)
            {
                // Bei Substanzen Stärke, Stk, Einheit zu Bezeichnung hinzufügen, 
                // damit sie eindeutig zugeordnet werden können.

                string Text = "";

                if (!String.IsNullOrWhiteSpace(Staerke))
                {
                    if (!String.IsNullOrEmpty(Text))
                    {
                        Text += " ";
                    }

                    Text += Staerke;
                }

                if (stkNumParsed.HasValue)
                {
                    if (!String.IsNullOrEmpty(Text))
                    {
                        Text += " ";
                    }

                    Text += stkNumParsed.Value.ToString();
                }

                if (!String.IsNullOrWhiteSpace(Einheit))
                {
                    if (!String.IsNullOrEmpty(Text))
                    {
                        Text += " ";
                    }

                    Text += Einheit;
                }

                if (!String.IsNullOrEmpty(Text))
                {
                    Bezeichnung += " (" + Text + ")";
                }
            }

            string BezeichnungTemp_Altdaten = Bezeichnung;

            // Candidates must have the same base name and type. An empty unit or strength in the
            // record matches any stored value.
            List<DDSuchtmittel> lstMatching = lstAll.Where(n => n.BezeichnungTemp_Altdaten == BezeichnungTemp_Altdaten && n.Typ == typ).ToList().Where(n => n.Einheit == Einheit || Einheit == "").ToList().Where(n => n.EinheitStaerke == Staerke || Staerke == "").ToList();
            DDSuchtmittel ddSuchtmittel = lstMatching.FirstOrDefault();
            // A typ 1 record never joins an existing item: it gets a counter suffix and a new
            // item. Example: two earlier matches give the suffix " (3)". The temp name stays
            // without the suffix, so the count keeps growing.
            if (typ == 1 && ddSuchtmittel != null)
            {
                // Bei verschiedenen Substanzen mit Bezeichnung, die sich nur durch die KwnNr unterscheiden (im Temp-Feld)
                // der Bezeichnung eine eindeutige Nummer hinzufügen.
                Bezeichnung += " (" + (lstMatching.Count + 1).ToString() + ")";

                // Sicherstellen, dass Für diese Bezeichnung ein neues Attribut angelegt wird!
                ddSuchtmittel = null;
            }

            if (ddSuchtmittel == null)
            {
                ddSuchtmittel = new BLL.DDSuchtmittel();
                ddSuchtmittel.FromAccess(record, Bezeichnung, BezeichnungTemp_Altdaten, Einheit, Staerke);
                lstAll.Add(ddSuchtmittel);
            }
            else
            {
                // A reused item takes the strength and unit from the record only where its own
                // values are blank.
                if (String.IsNullOrWhiteSpace(ddSuchtmittel.EinheitStaerke) && !String.IsNullOrWhiteSpace(Staerke))
                {
                    ddSuchtmittel.EinheitStaerke = Staerke;
                }

                if (String.IsNullOrWhiteSpace(ddSuchtmittel.Einheit) && !String.IsNullOrWhiteSpace(Einheit))
                {
                    ddSuchtmittel.Einheit = Einheit;
                }
            }

            // Kinder:
            if (ddSuchtmittel.StaerkenListe == null) { ddSuchtmittel.StaerkenListe = new List<DDStaerkeStueck>(); }
            // Each record of this type adds one strength. For the other type, only the first
            // record creates a single placeholder strength that is active and orderable, and every
            // record adds one conversion.
            if (ddSuchtmittel.Typ == (int)SuchtmittelTyp.FertigArzneiMittel)
            {
                DDStaerkeStueck ddStaerkeStueck = new DDStaerkeStueck();
                ddStaerkeStueck.FromAccess(record, ddSuchtmittel, StaerkeZahlParsed, stkNumParsed);
                ddSuchtmittel.StaerkenListe.Add(ddStaerkeStueck);
            }
            else
            {
                // Bei Substanz können mehrere Stärken auftreten, werden wir aber nur einmal angelegt.
                if (ddSuchtmittel.StaerkenListe.Count == 0)
                {
                    DDStaerkeStueck ddStaerkeStueck = new DDStaerkeStueck();
                    ddStaerkeStueck.PZN = record.GetStringOrEmptyIfNull("pzn");
                    ddStaerkeStueck.ImportId = record.GetInt32("sm_id").Value;
                    ddStaerkeStueck.IstAktiv = true;
                    ddStaerkeStueck.IstBestellbar = true;

                    ddSuchtmittel.StaerkenListe.Add(ddStaerkeStueck);
                }

                DDSubstanzUmrechnung uRechnung = new DDSubstanzUmrechnung();
                uRechnung.FromAccess(ddSuchtmittel, record);

                if (ddSuchtmittel.SubstanzUmrechnungListe == null) { ddSuchtmittel.SubstanzUmrechnungListe = new List<DDSubstanzUmrechnung>(); }
                ddSuchtmittel.SubstanzUmrechnungListe.Add(uRechnung);
            }

            return ddSuchtmittel;
        }

        /// <summary>
        /// Trim runs before the line breaks are removed, so only breaks inside the text are removed
        /// here. Example: " abc\r\ndef " becomes "ABCDEF".
        /// </summary>
        public static string ParseBezeichnungFromAccess(string Bezeichnung)
        {
            // Bezeichnung wird später über IndexOf(Bezeichnung) gesucht und getrimmt etc.,
            // daher hier direkt die temp Bezeichungen Anpassen.
            Bezeichnung = Bezeichnung.ToUpper().Trim();

            while (Bezeichnung.Contains("\r")) { Bezeichnung = Bezeichnung.Replace("\r", ""); }
            while (Bezeichnung.Contains("\n")) { Bezeichnung = Bezeichnung.Replace("\n", ""); }
            return Bezeichnung;
        }

        /// <summary>
        /// Example: " mg.\r\n" becomes "MG".
        /// </summary>
        public static string ParseEinheitFromAccess(string Einheit)
        {
            while (Einheit.Contains("\r")) { Einheit = Einheit.Replace("\r", ""); }
            while (Einheit.Contains("\n")) { Einheit = Einheit.Replace("\n", ""); }

            return Einheit.Trim().ToUpper().Replace(".", "");
        }

        /// <summary>
        /// Reduces a strength text to its numeric part. Only digits, spaces, '/', ',' and '.' are
        /// kept, spaces around '/' are removed, and a trailing '/' gets "1". Example: "10 mg / ml"
        /// filters to "10  / ", loses the spaces next to the slash to become "10/", and ends as
        /// "10/1".
        /// </summary>
        private static string ParseStaerkeZahlFromAccess(string StaerkeZahl)
        {
            StaerkeZahl = ReplaceAnbruch(StaerkeZahl);

            StaerkeZahl = StaerkeZahl.Trim();
            while (StaerkeZahl.Contains("  ")) { StaerkeZahl = StaerkeZahl.Replace("  ", " "); }
            while (StaerkeZahl.Contains("//")) { StaerkeZahl = StaerkeZahl.Replace("//", "/"); }

            StaerkeZahl = new string(StaerkeZahl.Where(n => Char.IsNumber(n) || n == ' ' || n == '/' || n == ',' || n == '.').ToArray());
            while (StaerkeZahl.Contains("/ ")) { StaerkeZahl = StaerkeZahl.Replace("/ ", "/"); }
            while (StaerkeZahl.Contains(" /")) { StaerkeZahl = StaerkeZahl.Replace(" /", "/"); }

            StaerkeZahl = StaerkeZahl.Trim();
            if (StaerkeZahl.EndsWith("/")) { StaerkeZahl += "1"; }

            return StaerkeZahl;
        }

        /// <summary>
        /// For typ 0 all digits are removed, so only the unit part remains. Example: "20 mg."
        /// becomes " mg", then "MG" after ReplaceAnbruch uppercases it and the final trim.
        /// </summary>
        public static string ParseStaerkeFromAccess(string Staerke, int typ)
        {
            Staerke = Staerke.Trim();
            // Nur bei BTM Zahlen herausfiltern.
            if (typ == 0) { Staerke = new string(Staerke.Where(n => !Char.IsNumber(n)).ToArray()); }

            // Dots and commas are removed unless they stand between two digits, so for substances
            // "2,5 MG." becomes "2,5 MG".
            Staerke = new string(Staerke.Where((n, i) => (n != '.' && n != ',') || (i > 0 && i < Staerke.Length - 1 && Char.IsNumber(Staerke[i - 1]) && Char.IsNumber(Staerke[i + 1]))).ToArray());

            while (Staerke.Contains("  ")) { Staerke = Staerke.Replace("  ", " "); }
            while (Staerke.Contains("\r")) { Staerke = Staerke.Replace("\r", ""); }
            while (Staerke.Contains("\n")) { Staerke = Staerke.Replace("\n", ""); }
            while (Staerke.Contains("//")) { Staerke = Staerke.Replace("//", "/"); }

            // Runs after the whitespace cleanup and uppercases the text, so the result is always
            // upper case.
            Staerke = ReplaceAnbruch(Staerke);

            Staerke = Staerke.Trim();

            return Staerke;
        }

        /// <summary>
        /// The longer variants must be removed first. If "ANBR." ran first, "ANBR. 1STK." would
        /// leave "1STK." behind.
        /// </summary>
        private static string ReplaceAnbruch(string Staerke)
        {
            Staerke = Staerke.ToUpper();
            Staerke = Staerke.Replace("ANBR. 1STK.", "");
            Staerke = Staerke.Replace("ANBR. 1STK", "");
            Staerke = Staerke.Replace("ANBR. 1 STK.", "");
            Staerke = Staerke.Replace("ANBR. 1 STK", "");
            Staerke = Staerke.Replace("ANBR.", "");
            Staerke = Staerke.Replace("ANBR", "");
            return Staerke;
        }

        /// <summary>
        /// Gathers every strength across all items whose ImportAnbrId equals iHauptPosId before
        /// changing anything, so the second loop does not enumerate the items' own lists. Each
        /// match enables Anbruch on its parent item and creates an Anbruch with the record's sm_id.
        /// </summary>
        internal static void CreateAnbruchById(List<DDSuchtmittel> lstSuchtmittel, int iHauptPosId, System.Data.Common.DbDataRecord record)
        {
            List<DDStaerkeStueck> lstStaerkeStueck = new List<DDStaerkeStueck>();
            foreach (DDSuchtmittel itemDDSuchtmittel in lstSuchtmittel)
            {
                lstStaerkeStueck.AddRange(itemDDSuchtmittel.StaerkenListe.Where(n => n.ImportAnbrId == iHauptPosId).ToList());
            }

            foreach (DDStaerkeStueck itemDDStaerkeStueck in lstStaerkeStueck)
            {
                itemDDStaerkeStueck.SMRef.IstAnbruchZulaessig = true;
                itemDDStaerkeStueck.CreateAnbruch(record.GetInt32("sm_id").Value);
            }
        }

        /// <summary>
        /// Matches stock rows to strengths by StaerkeStueckNr = EF_Id. A strength without a
        /// matching row keeps its previous Lagerstand and LagerstandNumber, which ToEntity and
        /// EqualsTo later read.
        /// </summary>
        public void SetLagerstand(List<VWLagerstand> lstLagerstand)
        {
            foreach (DDStaerkeStueck ss in this.StaerkenListe)
            {
                VWLagerstand l = lstLagerstand.FirstOrDefault(n => n.StaerkeStueckNr == ss.EF_Id);
                // True when any row of the same item and the same strength value has non-zero
                // stock, regardless of piece count.
                ss.StaerkeHatLagerstand = lstLagerstand.Any(n => n.SuchtmittelNr == ss.EF_Id_SuchtmittelNr && n.Staerke == ss.Staerke && n.Anzahl != 0);

                // The strength itself is included in the check when it meets the condition.
                ss.StaerkeAny_Not1_PkgGrAktiv = this.StaerkenListe.Any(n => n.Staerke == ss.Staerke && n.IstAktiv && (!n.HatStueckZahl || n.StueckZahl != 1));  // Nur eine Bereichsabpckung darf aktiv sein!

                if (l != null)
                {
                    if (ss.SMRef.Typ == (int)SuchtmittelTyp.Substanz)
                    {
                        // Substances show three decimals with grouping, e.g. 1234.5 is shown as
                        // 1,234.500 (separators depend on the current culture). Other types are
                        // rounded to a whole number.
                        ss.Lagerstand = l.Anzahl.ToString("#,##0.000");
                    }
                    else
                    {
                        ss.Lagerstand = l.Anzahl.ToString("0");
                    }

                    ss.LagerstandNumber = l.Anzahl;
                }
            }
        }

        /// <summary>
        /// Compares only the guids, just like the overload for DDSuchtmittel.
        /// </summary>
        public bool EqualsToById(DDLieferant ddLiefVorlage)
        {
            return ddLiefVorlage.DatendienstGuid == this.DatendienstGuid;
        }
    }

    /// <summary>
    /// Derives without adding or overriding any member, so it behaves exactly like DDSuchtmittel.
    /// </summary>
    public class TheDummyDDSuchtmittel : DDSuchtmittel
    {
    }
}
