using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DAL
{
        #region Entities
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Beleg")]
        [Serializable()]
        [DataContractAttribute(IsReference=true)]
        public partial class Beleg : EntityObject
        {
            public static Beleg CreateBeleg(global::System.Int32 belegNr, global::System.Int32 jahr, global::System.Int32 belegArt, global::System.Int32 belegNummer, global::System.DateTime datum, global::System.DateTime erfassungsDatum, global::System.Boolean istEBBeleg, global::System.Byte[] lastChanged, global::System.Boolean istAltbestand, global::System.Boolean reorgFlag, global::System.Boolean istDokuBeleg)
            {
                Beleg beleg = new Beleg();
                beleg.BelegNr = belegNr;
                beleg.Jahr = jahr;
                beleg.BelegArt = belegArt;
                beleg.BelegNummer = belegNummer;
                beleg.Datum = datum;
                beleg.ErfassungsDatum = erfassungsDatum;
                beleg.IstEBBeleg = istEBBeleg;
                beleg.LastChanged = lastChanged;
                beleg.IstAltbestand = istAltbestand;
                beleg.ReorgFlag = reorgFlag;
                beleg.IstDokuBeleg = istDokuBeleg;
                return beleg;
            }
            #region Primitive Properties
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 BelegNr
            {
                get
                {
                    return _BelegNr;
                }
                set
                {
                    if (_BelegNr != value)
                    {
                        ReportPropertyChanging("BelegNr");
                        _BelegNr = StructuralObject.SetValidValue(value, "BelegNr");
                        ReportPropertyChanged("BelegNr");
                    }
                }
            }
            private global::System.Int32 _BelegNr;
            private global::System.Int32 _Jahr;
            private global::System.Int32 _BelegArt;
            private global::System.Int32 _BelegNummer;
            private global::System.DateTime _Datum;
            private global::System.String _RezeptNummer;
            private global::System.String _SGVignetteNummer;
            private global::System.DateTime _ErfassungsDatum;
            private global::System.Boolean _IstEBBeleg;
            private Nullable<global::System.DateTime> _Sig_Erfasser_Datum;
            private Nullable<global::System.DateTime> _Sig_Signator_Datum;
            private global::System.Byte[] _LastChanged;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 Jahr
            {
                get
                {
                    return _Jahr;
                }
                set
                {
                    ReportPropertyChanging("Jahr");
                    _Jahr = StructuralObject.SetValidValue(value, "Jahr");
                    ReportPropertyChanged("Jahr");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 BelegArt
            {
                get
                {
                    return _BelegArt;
                }
                set
                {
                    ReportPropertyChanging("BelegArt");
                    _BelegArt = StructuralObject.SetValidValue(value, "BelegArt");
                    ReportPropertyChanged("BelegArt");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 BelegNummer
            {
                get
                {
                    return _BelegNummer;
                }
                set
                {
                    ReportPropertyChanging("BelegNummer");
                    _BelegNummer = StructuralObject.SetValidValue(value, "BelegNummer");
                    ReportPropertyChanged("BelegNummer");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.DateTime Datum
            {
                get
                {
                    return _Datum;
                }
                set
                {
                    ReportPropertyChanging("Datum");
                    _Datum = StructuralObject.SetValidValue(value, "Datum");
                    ReportPropertyChanged("Datum");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String RezeptNummer
            {
                get
                {
                    return _RezeptNummer;
                }
                set
                {
                    ReportPropertyChanging("RezeptNummer");
                    _RezeptNummer = StructuralObject.SetValidValue(value, true, "RezeptNummer");
                    ReportPropertyChanged("RezeptNummer");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String SGVignetteNummer
            {
                get
                {
                    return _SGVignetteNummer;
                }
                set
                {
                    ReportPropertyChanging("SGVignetteNummer");
                    _SGVignetteNummer = StructuralObject.SetValidValue(value, true, "SGVignetteNummer");
                    ReportPropertyChanged("SGVignetteNummer");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.DateTime ErfassungsDatum
            {
                get
                {
                    return _ErfassungsDatum;
                }
                set
                {
                    ReportPropertyChanging("ErfassungsDatum");
                    _ErfassungsDatum = StructuralObject.SetValidValue(value, "ErfassungsDatum");
                    ReportPropertyChanged("ErfassungsDatum");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean IstEBBeleg
            {
                get
                {
                    return _IstEBBeleg;
                }
                set
                {
                    ReportPropertyChanging("IstEBBeleg");
                    _IstEBBeleg = StructuralObject.SetValidValue(value, "IstEBBeleg");
                    ReportPropertyChanged("IstEBBeleg");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.DateTime> Sig_Erfasser_Datum
            {
                get
                {
                    return _Sig_Erfasser_Datum;
                }
                set
                {
                    ReportPropertyChanging("Sig_Erfasser_Datum");
                    _Sig_Erfasser_Datum = StructuralObject.SetValidValue(value, "Sig_Erfasser_Datum");
                    ReportPropertyChanged("Sig_Erfasser_Datum");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.DateTime> Sig_Signator_Datum
            {
                get
                {
                    return _Sig_Signator_Datum;
                }
                set
                {
                    ReportPropertyChanging("Sig_Signator_Datum");
                    _Sig_Signator_Datum = StructuralObject.SetValidValue(value, "Sig_Signator_Datum");
                    ReportPropertyChanged("Sig_Signator_Datum");
                }
            }
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Byte[] LastChanged
            {
                get
                {
                    return StructuralObject.GetValidValue(_LastChanged);
                }
                set
                {
                    ReportPropertyChanging("LastChanged");
                    _LastChanged = StructuralObject.SetValidValue(value, true, "LastChanged");
                    ReportPropertyChanged("LastChanged");
                }
            }
            private global::System.Boolean _IstAltbestand;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean IstAltbestand
            {
                get
                {
                    return _IstAltbestand;
                }
                set
                {
                    ReportPropertyChanging("IstAltbestand");
                    _IstAltbestand = StructuralObject.SetValidValue(value, "IstAltbestand");
                    ReportPropertyChanged("IstAltbestand");
                }
            }
            private global::System.Boolean _ReorgFlag;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean ReorgFlag
            {
                get
                {
                    return _ReorgFlag;
                }
                set
                {
                    ReportPropertyChanging("ReorgFlag");
                    _ReorgFlag = StructuralObject.SetValidValue(value, "ReorgFlag");
                    ReportPropertyChanged("ReorgFlag");
                }
            }
            private Nullable<global::System.Int32> _AltbestandKey;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Int32> AltbestandKey
            {
                get
                {
                    return _AltbestandKey;
                }
                set
                {
                    ReportPropertyChanging("AltbestandKey");
                    _AltbestandKey = StructuralObject.SetValidValue(value, "AltbestandKey");
                    ReportPropertyChanged("AltbestandKey");
                }
            }
            private global::System.String _Auftragsnummer;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String Auftragsnummer
            {
                get
                {
                    return _Auftragsnummer;
                }
                set
                {
                    ReportPropertyChanging("Auftragsnummer");
                    _Auftragsnummer = StructuralObject.SetValidValue(value, true, "Auftragsnummer");
                    ReportPropertyChanged("Auftragsnummer");
                }
            }
            private global::System.String _LagerAuftragsNummer;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String LagerAuftragsNummer
            {
                get
                {
                    return _LagerAuftragsNummer;
                }
                set
                {
                    ReportPropertyChanging("LagerAuftragsNummer");
                    _LagerAuftragsNummer = StructuralObject.SetValidValue(value, true, "LagerAuftragsNummer");
                    ReportPropertyChanged("LagerAuftragsNummer");
                }
            }
            private global::System.Boolean _IstDokuBeleg;
            
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean IstDokuBeleg
            {
                get
                {
                    return _IstDokuBeleg;
                }
                set
                {
                    ReportPropertyChanging("IstDokuBeleg");
                    _IstDokuBeleg = StructuralObject.SetValidValue(value, "IstDokuBeleg");
                    ReportPropertyChanged("IstDokuBeleg");
                }
            }
        
            #endregion
            #region Navigation Properties
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Lieferant__681373AD", "Lieferant")]
            public Lieferant Lieferant
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lieferant>("TORVANORModel.FK__Beleg__Lieferant__681373AD", "Lieferant").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lieferant>("TORVANORModel.FK__Beleg__Lieferant__681373AD", "Lieferant").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Lieferant> LieferantReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lieferant>("TORVANORModel.FK__Beleg__Lieferant__681373AD", "Lieferant");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lieferant>("TORVANORModel.FK__Beleg__Lieferant__681373AD", "Lieferant", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Sig_Erfas__690797E6", "Benutzer")]
            public Benutzer Erfasser
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Erfas__690797E6", "Benutzer").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Erfas__690797E6", "Benutzer").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Benutzer> ErfasserReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Erfas__690797E6", "Benutzer");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Erfas__690797E6", "Benutzer", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Sig_Signa__69FBBC1F", "Benutzer")]
            public Benutzer Signator
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Signa__69FBBC1F", "Benutzer").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Signa__69FBBC1F", "Benutzer").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Benutzer> SignatorReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Signa__69FBBC1F", "Benutzer");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__Beleg__Sig_Signa__69FBBC1F", "Benutzer", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Beleg__7B264821", "DokumentZuordnung")]
            public DokumentZuordnung DokumentZuordnung
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "DokumentZuordnung").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "DokumentZuordnung").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<DokumentZuordnung> DokumentZuordnungReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "DokumentZuordnung");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "DokumentZuordnung", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__BelegN__6EC0713C", "Position")]
            public EntityCollection<Position> Position
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("TORVANORModel.FK__Position__BelegN__6EC0713C", "Position");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("TORVANORModel.FK__Position__BelegN__6EC0713C", "Position", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__KundeNr__671F4F74", "Kunde")]
            public Kunde Kunde
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Kunde>("TORVANORModel.FK__Beleg__KundeNr__671F4F74", "Kunde").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Kunde>("TORVANORModel.FK__Beleg__KundeNr__671F4F74", "Kunde").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Kunde> KundeReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Kunde>("TORVANORModel.FK__Beleg__KundeNr__671F4F74", "Kunde");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Kunde>("TORVANORModel.FK__Beleg__KundeNr__671F4F74", "Kunde", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Korrigier__0E6E26BF", "Beleg1")]
            public EntityCollection<Beleg> Beleg1
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0E6E26BF", "Beleg1");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0E6E26BF", "Beleg1", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Korrigier__0E6E26BF", "Beleg")]
            public Beleg Korrigiert
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0E6E26BF", "Beleg").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0E6E26BF", "Beleg").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Beleg> KorrigiertReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0E6E26BF", "Beleg");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0E6E26BF", "Beleg", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Korrigier__0F624AF8", "Beleg1")]
            public EntityCollection<Beleg> Beleg11
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0F624AF8", "Beleg1");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0F624AF8", "Beleg1", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Korrigier__0F624AF8", "Beleg")]
            public Beleg KorrigiertVon
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0F624AF8", "Beleg").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0F624AF8", "Beleg").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Beleg> KorrigiertVonReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0F624AF8", "Beleg");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__Beleg__Korrigier__0F624AF8", "Beleg", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__AnbruchZu__72C60C4A", "Beleg1")]
            public Beleg AnbruchBeleg
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg1").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg1").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Beleg> AnbruchBelegReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg1");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg1", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__AnbruchZu__72C60C4A", "Beleg")]
            public Beleg AnbruchHaupt
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Beleg> AnbruchHauptReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__Beleg__AnbruchZu__72C60C4A", "Beleg", value);
                    }
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__BelegConf__Beleg__0E391C95", "BelegConf")]
            public EntityCollection<BelegConf> BelegConf
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<BelegConf>("TORVANORModel.FK__BelegConf__Beleg__0E391C95", "BelegConf");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<BelegConf>("TORVANORModel.FK__BelegConf__Beleg__0E391C95", "BelegConf", value);
                    }
                }
            }
            #endregion
            #region Non-EdmScalarProperties//

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            public bool TempSignaturAufgehoben { get; set; }

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            public int PreUnSign_DocumentCount { get; set; }


            public static BelegArt GetStornoBelegArt(BelegArt ba)
            {
                if (ba == DAL.BelegArt.EntsorgungsBeleg)
                    ba =  DAL.BelegArt.KorrekturEntsorgungsBeleg;
                else if (ba == DAL.BelegArt.ErsterfassungsBeleg)
                    ba = DAL.BelegArt.KorrekturErsterfassungsBeleg;
                else if (ba == DAL.BelegArt.LieferantenBeleg)
                    ba = DAL.BelegArt.KorrekturLieferantenBeleg;
                else if (ba == DAL.BelegArt.KundenBeleg)
                    ba = DAL.BelegArt.KorrekturKundenBeleg;
                return ba;
            }


            public static string BelegTextEx(int BelegArt, int BelegNummer, bool ForSort)
            {
                if (BelegNummer == -1)
                    return GetBelegTextImpl(BelegArt);

                String nr = BelegNummer.ToString();
                if (ForSort)
                    nr = nr.PadLeft(8, '0');
                return GetBelegTextImpl(BelegArt) + nr;

            }

            public string GetTemporaryBelegId()
            { 

                return BelegNummer.ToString() + " " + this.BelegArt.ToString();

            }

            private static string GetBelegTextImpl(int BelegArt)
            {
                string BelegText;
                switch ((BelegArt)BelegArt)
                {
                    case DAL.BelegArt.Jahresabschluss_EXT:
                    case DAL.BelegArt.Jahresabschluss:
                        BelegText = "Abschl/";
                        break;
                    case DAL.BelegArt.Inventur_EXT:
                    case DAL.BelegArt.Inventur:
                        BelegText = "Inv/";
                        break;
                    case DAL.BelegArt.LieferantenBeleg:
                        BelegText = "Ein/";
                        break;
                    case DAL.BelegArt.KundenBeleg:
                        BelegText = "Aus/";
                        break;
                    case DAL.BelegArt.Anbruch:
                        BelegText = "Anbr/";
                        break;
                    case DAL.BelegArt.KorrekturAnbruch:
                        BelegText = "KorrAnbr/";
                        break;
                    case DAL.BelegArt.KorrekturLieferantenBeleg:
                        BelegText = "KorrEin/";
                        break;
                    case DAL.BelegArt.KorrekturErsterfassungsBeleg:
                        BelegText = "KorrErst/";
                        break;
                    case DAL.BelegArt.KorrekturKundenBeleg:
                        BelegText = "KorrAus/";
                        break;
                    case DAL.BelegArt.KorrekturEntsorgungsBeleg:
                        BelegText = "KorrEnt/";
                        break;
                    case DAL.BelegArt.KorrekturBeleg:
                        BelegText = "Korr/";
                        break;
                    case DAL.BelegArt.ErsterfassungsBeleg:
                        BelegText = "Erst/";
                        break;
                    case DAL.BelegArt.EntsorgungsBeleg:
                        BelegText = "Ent/";
                        break;
                    default:
                        BelegText = "";
                        break;
                }
                return BelegText;
            }

            public bool AllDokumentsLoaded { get; set; }

            public bool IsNotKorrBeleg()
            {
                return Beleg.IsNotKorrBeleg(this.BelegArt);
            }


            public bool CanCorrect()
            {
                return (this.IstDokuBeleg == false) && Beleg.IsNotKorrBeleg(this.BelegArt);
            }

            public static bool IsNotKorrBeleg(int belegArt)
            {
                return belegArt == 0 || belegArt == 1 || belegArt == 9 || belegArt == 10;
            }


            public static bool IsNotKorrBelegMitReferenz(int belegArt)
            {
                return belegArt == 0 || belegArt == 1 || belegArt == 9 || belegArt == 10 || belegArt == 11 || belegArt == 5;
            }

            public static bool IsNotKorrekturbeleg(int belegArt)
            {
                return belegArt == 0 || belegArt == 1 || belegArt == 9 || belegArt == 10 || belegArt == 2 || belegArt == 500
                || belegArt == 101 || belegArt == 401 || belegArt == 102 || belegArt == 402;
            }

            public string BelegArtText
            { get { return GetBelegTextImpl(this.BelegArt); } }


            public string BelegText
            {
                get
                {
                    return BelegTextEx(this.BelegArt, BelegNummer, false);
                }
            }



            static System.Windows.Media.SolidColorBrush KorrekturLieferantenBelegBrush;
            static System.Windows.Media.SolidColorBrush LieferantenBelegBrush;
            static System.Windows.Media.SolidColorBrush KundenBelegBrush;
            static System.Windows.Media.SolidColorBrush AnbruchBrush;
            static System.Windows.Media.SolidColorBrush KorrekturKundenBelegBrush;
            static System.Windows.Media.SolidColorBrush KorrekturAnbruchBrush;
            static System.Windows.Media.SolidColorBrush ErsterfassungsBelegBrush;
            static System.Windows.Media.SolidColorBrush EntsorgungsBelegBrush;

            static System.Windows.Media.SolidColorBrush KorrekturBelegBrush;

            public static void Init()
            {
                KorrekturLieferantenBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(225, 241, 201));
                LieferantenBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(225, 241, 201));
                KundenBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 237, 230));
                AnbruchBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 225, 212));
                KorrekturKundenBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 237, 230));
                KorrekturAnbruchBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 225, 212));
                ErsterfassungsBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(209, 233, 248));
                EntsorgungsBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 200));
                KorrekturBelegBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 232, 201));
            }

            public static System.Windows.Media.Brush GetBackground(int BelegArt)
            {
                if (BelegArt == (int)DAL.BelegArt.Inventur)
                    return System.Windows.Media.Brushes.Green;
                else if (BelegArt == (int)DAL.BelegArt.Jahresabschluss)
                    return System.Windows.Media.Brushes.Red;
                else
                {
                    System.Windows.Media.Brush Background = null;
                    switch ((BelegArt)BelegArt)
                    {
                        case DAL.BelegArt.LieferantenBeleg:
                            return LieferantenBelegBrush;

                        case DAL.BelegArt.KundenBeleg:
                            return KundenBelegBrush;

                        case DAL.BelegArt.Anbruch:
                            return AnbruchBrush;

                        case DAL.BelegArt.KorrekturLieferantenBeleg:
                            return KorrekturLieferantenBelegBrush;
                        case DAL.BelegArt.KorrekturKundenBeleg:
                            return KorrekturKundenBelegBrush; // cream
                        case DAL.BelegArt.KorrekturAnbruch:
                            return KorrekturAnbruchBrush;  // hellorange

                        case DAL.BelegArt.ErsterfassungsBeleg:
                        case DAL.BelegArt.KorrekturErsterfassungsBeleg:
                            return ErsterfassungsBelegBrush;

                        case DAL.BelegArt.EntsorgungsBeleg:
                        case DAL.BelegArt.KorrekturEntsorgungsBeleg:
                            return EntsorgungsBelegBrush;

                        case DAL.BelegArt.KorrekturBeleg:
                            return KorrekturBelegBrush;
                    }
                    return Background;
                }
            }

            public System.Windows.Media.Brush Background
            {
                get
                {
                    return GetBackground(this.BelegArt);
                }
            }



            public string GeschaeftsPartner
            {
                get
                {
                    string Result = null;
                    if (!this.KundeReference.IsLoaded)
                        this.KundeReference.Load();
                    if (!this.LieferantReference.IsLoaded)
                        this.LieferantReference.Load();

                    if (this.Kunde != null)
                        Result = this.Kunde.NameDisplay;
                    else if (this.Lieferant != null)
                        Result = this.Lieferant.Name;

                    return Result;
                }
            }


            public static string GetBelegName(BelegArt ba, bool bEinzahl = true)
            {
                if (ba == DAL.BelegArt.ErsterfassungsBeleg)
                    return "Ersterfassungsbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.KundenBeleg)
                    return "Kundenbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.LieferantenBeleg)
                    return "Lieferantenbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.EntsorgungsBeleg)
                    return "Entsorgungsbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.KorrekturBeleg)
                    return "Korrekturbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.KorrekturKundenBeleg || ba == DAL.BelegArt.KorrekturLieferantenBeleg || ba == DAL.BelegArt.KorrekturErsterfassungsBeleg
                    || ba == DAL.BelegArt.KorrekturEntsorgungsBeleg || ba == DAL.BelegArt.KorrekturAnbruch)
                    return "Korrekturbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.Inventur)
                    return "Inventurbeleg" + (bEinzahl ? "" : "e");
                else if (ba == DAL.BelegArt.Jahresabschluss)
                    return bEinzahl ? "Jahresabschluss" : "Jahresabschlüsse";
                else
                    return "???";
            }
            #endregion


        }
        #endregion
    }
