using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Objects;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Transactions;
using System.Data.Objects;
using System.Data.EntityClient;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="SubstanzUmrechnung")]
    [DataContract(IsReference=true)]
    [Serializable()]
    public partial class SubstanzUmrechnung : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new SubstanzUmrechnung object.
        /// </summary>
        /// <param name="substanzUmrechnungNr">Initial value of the SubstanzUmrechnungNr property.</param>
        /// <param name="istAktiv">Initial value of the IstAktiv property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static SubstanzUmrechnung CreateSubstanzUmrechnung(global::System.Int32 substanzUmrechnungNr, global::System.Boolean istAktiv, global::System.Byte[] lastChanged)
        {
            SubstanzUmrechnung substanzUmrechnung = new SubstanzUmrechnung();
            substanzUmrechnung.SubstanzUmrechnungNr = substanzUmrechnungNr;
            substanzUmrechnung.IstAktiv = istAktiv;
            substanzUmrechnung.LastChanged = lastChanged;
            return substanzUmrechnung;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 SubstanzUmrechnungNr
        {
            get
            {
                return _SubstanzUmrechnungNr;
            }
            set
            {
                if (_SubstanzUmrechnungNr != value)
                {
                    OnSubstanzUmrechnungNrChanging(value);
                    ReportPropertyChanging("SubstanzUmrechnungNr");
                    _SubstanzUmrechnungNr = StructuralObject.SetValidValue(value, "SubstanzUmrechnungNr");
                    ReportPropertyChanged("SubstanzUmrechnungNr");
                    OnSubstanzUmrechnungNrChanged();
                }
            }
        }
        private global::System.Int32 _SubstanzUmrechnungNr;

        partial void OnSubstanzUmrechnungNrChanging(global::System.Int32 value);

        partial void OnSubstanzUmrechnungNrChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String GesamtBezeichnung
        {
            get
            {
                return _GesamtBezeichnung;
            }
            set
            {
                OnGesamtBezeichnungChanging(value);
                ReportPropertyChanging("GesamtBezeichnung");
                _GesamtBezeichnung = StructuralObject.SetValidValue(value, true, "GesamtBezeichnung");
                ReportPropertyChanged("GesamtBezeichnung");
                OnGesamtBezeichnungChanged();
            }
        }
        private global::System.String _GesamtBezeichnung;

        partial void OnGesamtBezeichnungChanging(global::System.String value);

        partial void OnGesamtBezeichnungChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Decimal> Mengeninhalt
        {
            get
            {
                return _Mengeninhalt;
            }
            set
            {
                OnMengeninhaltChanging(value);
                ReportPropertyChanging("Mengeninhalt");
                _Mengeninhalt = StructuralObject.SetValidValue(value, "Mengeninhalt");
                ReportPropertyChanged("Mengeninhalt");
                OnMengeninhaltChanged();
            }
        }
        private Nullable<global::System.Decimal> _Mengeninhalt;

        partial void OnMengeninhaltChanging(global::System.Nullable<global::System.Decimal> value);

        partial void OnMengeninhaltChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String PZN
        {
            get
            {
                return _PZN;
            }
            set
            {
                OnPZNChanging(value);
                ReportPropertyChanging("PZN");
                _PZN = StructuralObject.SetValidValue(value, true, "PZN");
                ReportPropertyChanged("PZN");
                OnPZNChanged();
            }
        }
        private global::System.String _PZN;

        partial void OnPZNChanging(global::System.String value);

        partial void OnPZNChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean IstAktiv
        {
            get
            {
                return _IstAktiv;
            }
            set
            {
                OnIstAktivChanging(value);
                ReportPropertyChanging("IstAktiv");
                _IstAktiv = StructuralObject.SetValidValue(value, "IstAktiv");
                ReportPropertyChanged("IstAktiv");
                OnIstAktivChanged();
            }
        }
        private global::System.Boolean _IstAktiv;

        partial void OnIstAktivChanging(global::System.Boolean value);

        partial void OnIstAktivChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Byte[] LastChanged
        {
            get
            {
                return StructuralObject.GetValidValue(_LastChanged);
            }
            set
            {
                OnLastChangedChanging(value);
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, true, "LastChanged");
                ReportPropertyChanged("LastChanged");
                OnLastChangedChanged();
            }
        }
        private global::System.Byte[] _LastChanged;
        partial void OnLastChangedChanging(global::System.Byte[] value);
        partial void OnLastChangedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Guid> DatendienstGuid
        {
            get
            {
                return _DatendienstGuid;
            }
            set
            {
                OnDatendienstGuidChanging(value);
                ReportPropertyChanging("DatendienstGuid");
                _DatendienstGuid = StructuralObject.SetValidValue(value, "DatendienstGuid");
                ReportPropertyChanged("DatendienstGuid");
                OnDatendienstGuidChanged();
            }
        }
        private Nullable<global::System.Guid> _DatendienstGuid;
        partial void OnDatendienstGuidChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnDatendienstGuidChanged();
    

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__SubstanzU__Sucht__0F975522", "Suchtmittel")]
        public global::DAL.Suchtmittel Suchtmittel
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__SubstanzU__Sucht__0F975522", "Suchtmittel").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__SubstanzU__Sucht__0F975522", "Suchtmittel").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<global::DAL.Suchtmittel> SuchtmittelReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__SubstanzU__Sucht__0F975522", "Suchtmittel");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__SubstanzU__Sucht__0F975522", "Suchtmittel", value);
                }
            }
        }

        #endregion

        private string _PZNFormatted = null;
        public string PZNFormatted
        {
            get
            {
                if (this._PZNFormatted == null)
                {
                    if (this.PZN == null)
                    {
                        this._PZNFormatted = "-------";
                    }
                    else
                    {
                        this._PZNFormatted = DALH.PadPZN(this.PZN);
                    }
                }
                return this._PZNFormatted;
            }
        }

        internal void ResetCache()
        {
            _PZNFormatted = null;
        }



        #region INotifyPropertyChanged Members

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        public long LLastChanged { get; set; }







        public System.Windows.Visibility _reaktivierung;
        public System.Windows.Visibility Reaktivierung
        {
            get { return _reaktivierung; }
            set { _reaktivierung = value; RaisePropertyChanged("Reaktivierung"); }
        }
    }
}
