using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DAL
{
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="BelegConf")]
        [Serializable()]
        [DataContractAttribute(IsReference=true)]
        public partial class BelegConf : EntityObject
        {
            public static BelegConf CreateBelegConf(global::System.Int32 belegConfNr, global::System.DateTime buchungsDatum, global::System.Int32 confStatus, global::System.Byte[] lastChanged)
            {
                BelegConf belegConf = new BelegConf();
                belegConf.BelegConfNr = belegConfNr;
                belegConf.BuchungsDatum = buchungsDatum;
                belegConf.ConfStatus = confStatus;
                belegConf.LastChanged = lastChanged;
                return belegConf;
            }
            #region Primitive Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 BelegConfNr
            {
                get
                {
                    return _BelegConfNr;
                }
                set
                {
                    if (_BelegConfNr != value)
                    {
                        ReportPropertyChanging("BelegConfNr");
                        _BelegConfNr = StructuralObject.SetValidValue(value, "BelegConfNr");
                        ReportPropertyChanged("BelegConfNr");
                    }
                }
            }
            private global::System.Int32 _BelegConfNr;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.DateTime BuchungsDatum
            {
                get
                {
                    return _BuchungsDatum;
                }
                set
                {
                    ReportPropertyChanging("BuchungsDatum");
                    _BuchungsDatum = StructuralObject.SetValidValue(value, "BuchungsDatum");
                    ReportPropertyChanged("BuchungsDatum");
                }
            }
            private global::System.DateTime _BuchungsDatum;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.DateTime> ConfDatum
            {
                get
                {
                    return _ConfDatum;
                }
                set
                {
                    ReportPropertyChanging("ConfDatum");
                    _ConfDatum = StructuralObject.SetValidValue(value, "ConfDatum");
                    ReportPropertyChanged("ConfDatum");
                }
            }
            private Nullable<global::System.DateTime> _ConfDatum;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 ConfStatus
            {
                get
                {
                    return _ConfStatus;
                }
                set
                {
                    ReportPropertyChanging("ConfStatus");
                    _ConfStatus = StructuralObject.SetValidValue(value, "ConfStatus");
                    ReportPropertyChanged("ConfStatus");
                }
            }
            private global::System.Int32 _ConfStatus;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String CustomerId
            {
                get
                {
                    return _CustomerId;
                }
                set
                {
                    ReportPropertyChanging("CustomerId");
                    _CustomerId = StructuralObject.SetValidValue(value, true, "CustomerId");
                    ReportPropertyChanged("CustomerId");
                }
            }
            private global::System.String _CustomerId;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String DeliveryNumber
            {
                get
                {
                    return _DeliveryNumber;
                }
                set
                {
                    ReportPropertyChanging("DeliveryNumber");
                    _DeliveryNumber = StructuralObject.SetValidValue(value, true, "DeliveryNumber");
                    ReportPropertyChanged("DeliveryNumber");
                }
            }
            private global::System.String _DeliveryNumber;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String WarehouseJobNumber
            {
                get
                {
                    return _WarehouseJobNumber;
                }
                set
                {
                    ReportPropertyChanging("WarehouseJobNumber");
                    _WarehouseJobNumber = StructuralObject.SetValidValue(value, true, "WarehouseJobNumber");
                    ReportPropertyChanged("WarehouseJobNumber");
                }
            }
            private global::System.String _WarehouseJobNumber;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Boolean> AllPositionsOk
            {
                get
                {
                    return _AllPositionsOk;
                }
                set
                {
                    ReportPropertyChanging("AllPositionsOk");
                    _AllPositionsOk = StructuralObject.SetValidValue(value, "AllPositionsOk");
                    ReportPropertyChanged("AllPositionsOk");
                }
            }
            private Nullable<global::System.Boolean> _AllPositionsOk;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Int64> UploadSystemId
            {
                get
                {
                    return _UploadSystemId;
                }
                set
                {
                    ReportPropertyChanging("UploadSystemId");
                    _UploadSystemId = StructuralObject.SetValidValue(value, "UploadSystemId");
                    ReportPropertyChanged("UploadSystemId");
                }
            }
            private Nullable<global::System.Int64> _UploadSystemId;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Int32> UploadTries
            {
                get
                {
                    return _UploadTries;
                }
                set
                {
                    ReportPropertyChanging("UploadTries");
                    _UploadTries = StructuralObject.SetValidValue(value, "UploadTries");
                    ReportPropertyChanged("UploadTries");
                }
            }
            private Nullable<global::System.Int32> _UploadTries;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.DateTime> FirstTry
            {
                get
                {
                    return _FirstTry;
                }
                set
                {
                    ReportPropertyChanging("FirstTry");
                    _FirstTry = StructuralObject.SetValidValue(value, "FirstTry");
                    ReportPropertyChanged("FirstTry");
                }
            }
            private Nullable<global::System.DateTime> _FirstTry;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.DateTime> LastTry
            {
                get
                {
                    return _LastTry;
                }
                set
                {
                    ReportPropertyChanging("LastTry");
                    _LastTry = StructuralObject.SetValidValue(value, "LastTry");
                    ReportPropertyChanged("LastTry");
                }
            }
            private Nullable<global::System.DateTime> _LastTry;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Byte[] LastChanged
            {
                get
                {
                    return _LastChanged;
                }
                set
                {
                    ReportPropertyChanging("LastChanged");
                    _LastChanged = StructuralObject.SetValidValue(value, true, "LastChanged");
                    ReportPropertyChanged("LastChanged");
                }
            }
            private global::System.Byte[] _LastChanged;

            #endregion
            #region Navigation Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__BelegConf__Beleg__0E391C95", "Beleg")]
            public Beleg Beleg
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__BelegConf__Beleg__0E391C95", "Beleg").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__BelegConf__Beleg__0E391C95", "Beleg").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<Beleg> BelegReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__BelegConf__Beleg__0E391C95", "Beleg");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__BelegConf__Beleg__0E391C95", "Beleg", value);
                    }
                }
            }

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__BelegConf__Beleg__12FDD1B2", "BelegConfPosition")]
            public EntityCollection<BelegConfPosition> BelegConfPosition
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<BelegConfPosition>("TORVANORModel.FK__BelegConf__Beleg__12FDD1B2", "BelegConfPosition");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<BelegConfPosition>("TORVANORModel.FK__BelegConf__Beleg__12FDD1B2", "BelegConfPosition", value);
                    }
                }
            }

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__BelegOrig__Beleg__10216507", "BelegOrigPosition")]
            public EntityCollection<BelegOrigPosition> BelegOrigPosition
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<BelegOrigPosition>("TORVANORModel.FK__BelegOrig__Beleg__10216507", "BelegOrigPosition");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<BelegOrigPosition>("TORVANORModel.FK__BelegOrig__Beleg__10216507", "BelegOrigPosition", value);
                    }
                }
            }

            #endregion

            /// <summary>
            /// Display text of the booked Beleg, set by the confirmation list.
            /// </summary>
            public string BelegText { get; set; }
            public string BelegTextSort { get; set; }

            /// <summary>
            /// Sets ConfStatus; the status list refreshes once ConfStatusChanged is called.
            /// </summary>
            public int ConfStatusSet
            {
                set { this.ConfStatus = value; }
            }

            /// <summary>
            /// Tells bound views that ConfStatus has changed, e.g. after a refresh from the store.
            /// </summary>
            public void ConfStatusChanged()
            {
                OnPropertyChanged("ConfStatus");
            }

            /// <summary>
            /// Tells bound views that AllPositionsOk has changed, e.g. after the saldo check.
            /// </summary>
            public void AllPositionsOkChanged()
            {
                OnPropertyChanged("AllPositionsOk");
            }

        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="BelegConfPosition")]
        [Serializable()]
        [DataContractAttribute(IsReference=true)]
        public partial class BelegConfPosition : EntityObject
        {
            public static BelegConfPosition CreateBelegConfPosition(global::System.Int32 belegConfPositionNr, global::System.Decimal menge)
            {
                BelegConfPosition belegConfPosition = new BelegConfPosition();
                belegConfPosition.BelegConfPositionNr = belegConfPositionNr;
                belegConfPosition.Menge = menge;
                return belegConfPosition;
            }
            #region Primitive Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 BelegConfPositionNr
            {
                get
                {
                    return _BelegConfPositionNr;
                }
                set
                {
                    if (_BelegConfPositionNr != value)
                    {
                        ReportPropertyChanging("BelegConfPositionNr");
                        _BelegConfPositionNr = StructuralObject.SetValidValue(value, "BelegConfPositionNr");
                        ReportPropertyChanged("BelegConfPositionNr");
                    }
                }
            }
            private global::System.Int32 _BelegConfPositionNr;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Int32> OrigPosNr
            {
                get
                {
                    return _OrigPosNr;
                }
                set
                {
                    ReportPropertyChanging("OrigPosNr");
                    _OrigPosNr = StructuralObject.SetValidValue(value, "OrigPosNr");
                    ReportPropertyChanged("OrigPosNr");
                }
            }
            private Nullable<global::System.Int32> _OrigPosNr;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String PZN
            {
                get
                {
                    return _PZN;
                }
                set
                {
                    ReportPropertyChanging("PZN");
                    _PZN = StructuralObject.SetValidValue(value, true, "PZN");
                    ReportPropertyChanged("PZN");
                }
            }
            private global::System.String _PZN;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Decimal Menge
            {
                get
                {
                    return _Menge;
                }
                set
                {
                    ReportPropertyChanging("Menge");
                    _Menge = StructuralObject.SetValidValue(value, "Menge");
                    ReportPropertyChanged("Menge");
                }
            }
            private global::System.Decimal _Menge;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String Bezeichnung
            {
                get
                {
                    return _Bezeichnung;
                }
                set
                {
                    ReportPropertyChanging("Bezeichnung");
                    _Bezeichnung = StructuralObject.SetValidValue(value, true, "Bezeichnung");
                    ReportPropertyChanged("Bezeichnung");
                }
            }
            private global::System.String _Bezeichnung;

            #endregion
            #region Navigation Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__BelegConf__Beleg__12FDD1B2", "BelegConf")]
            public BelegConf BelegConf
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BelegConf>("TORVANORModel.FK__BelegConf__Beleg__12FDD1B2", "BelegConf").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BelegConf>("TORVANORModel.FK__BelegConf__Beleg__12FDD1B2", "BelegConf").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<BelegConf> BelegConfReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BelegConf>("TORVANORModel.FK__BelegConf__Beleg__12FDD1B2", "BelegConf");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<BelegConf>("TORVANORModel.FK__BelegConf__Beleg__12FDD1B2", "BelegConf", value);
                    }
                }
            }

            #endregion

        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="BelegOrigPosition")]
        [Serializable()]
        [DataContractAttribute(IsReference=true)]
        public partial class BelegOrigPosition : EntityObject
        {
            public static BelegOrigPosition CreateBelegOrigPosition(global::System.Int32 belegOrigPositionNr, global::System.Decimal menge)
            {
                BelegOrigPosition belegOrigPosition = new BelegOrigPosition();
                belegOrigPosition.BelegOrigPositionNr = belegOrigPositionNr;
                belegOrigPosition.Menge = menge;
                return belegOrigPosition;
            }
            #region Primitive Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 BelegOrigPositionNr
            {
                get
                {
                    return _BelegOrigPositionNr;
                }
                set
                {
                    if (_BelegOrigPositionNr != value)
                    {
                        ReportPropertyChanging("BelegOrigPositionNr");
                        _BelegOrigPositionNr = StructuralObject.SetValidValue(value, "BelegOrigPositionNr");
                        ReportPropertyChanged("BelegOrigPositionNr");
                    }
                }
            }
            private global::System.Int32 _BelegOrigPositionNr;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Int32> OrigPosNr
            {
                get
                {
                    return _OrigPosNr;
                }
                set
                {
                    ReportPropertyChanging("OrigPosNr");
                    _OrigPosNr = StructuralObject.SetValidValue(value, "OrigPosNr");
                    ReportPropertyChanged("OrigPosNr");
                }
            }
            private Nullable<global::System.Int32> _OrigPosNr;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String PZN
            {
                get
                {
                    return _PZN;
                }
                set
                {
                    ReportPropertyChanging("PZN");
                    _PZN = StructuralObject.SetValidValue(value, true, "PZN");
                    ReportPropertyChanged("PZN");
                }
            }
            private global::System.String _PZN;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Decimal Menge
            {
                get
                {
                    return _Menge;
                }
                set
                {
                    ReportPropertyChanging("Menge");
                    _Menge = StructuralObject.SetValidValue(value, "Menge");
                    ReportPropertyChanged("Menge");
                }
            }
            private global::System.Decimal _Menge;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String Bezeichnung
            {
                get
                {
                    return _Bezeichnung;
                }
                set
                {
                    ReportPropertyChanging("Bezeichnung");
                    _Bezeichnung = StructuralObject.SetValidValue(value, true, "Bezeichnung");
                    ReportPropertyChanged("Bezeichnung");
                }
            }
            private global::System.String _Bezeichnung;

            #endregion
            #region Navigation Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__BelegOrig__Beleg__10216507", "BelegConf")]
            public BelegConf BelegConf
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BelegConf>("TORVANORModel.FK__BelegOrig__Beleg__10216507", "BelegConf").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BelegConf>("TORVANORModel.FK__BelegOrig__Beleg__10216507", "BelegConf").Value = value;
                }
            }
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<BelegConf> BelegConfReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BelegConf>("TORVANORModel.FK__BelegOrig__Beleg__10216507", "BelegConf");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<BelegConf>("TORVANORModel.FK__BelegOrig__Beleg__10216507", "BelegConf", value);
                    }
                }
            }

            #endregion

            /// <summary>
            /// Match mark of the saldo check (' ' = matched, 'e' = error); not stored.
            /// </summary>
            public char Status { get; set; }

        }
}
