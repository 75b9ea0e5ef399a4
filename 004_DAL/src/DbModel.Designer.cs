namespace DAL
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    
    
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Kunde")]
    public class Kunde : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Kunde object.
        /// </summary>
        /// <param name="kundeNr">Initial value of the KundeNr property.</param>
        /// <param name="istDeaktiviert">Initial value of the istDeaktiviert property.</param>
        public static Kunde CreateKunde(global::System.Int32 kundeNr, global::System.Boolean istDeaktiviert)
        {
            Kunde kunde = new Kunde();
            kunde.KundeNr = kundeNr;
            kunde.istDeaktiviert = istDeaktiviert;
            return kunde;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 KundeNr
        {
            get
            {
                return _KundeNr;
            }
            set
            {
                if (_KundeNr != value)
                {
                    ReportPropertyChanging("KundeNr");
                    _KundeNr = StructuralObject.SetValidValue(value, "KundeNr");
                    ReportPropertyChanged("KundeNr");
                }
            }
        }
        private global::System.Int32 _KundeNr;
        private global::System.String _KundenNummer;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String KundenNummer
        {
            get
            {
                return _KundenNummer;
            }
            set
            {
                ReportPropertyChanging("KundenNummer");
                _KundenNummer = StructuralObject.SetValidValue(value, true, "KundenNummer");
                ReportPropertyChanged("KundenNummer");
            }
        }

        private string _SVNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string SVNr
        {
            get
            {
                return _SVNr;
            }

            set
            {
                ReportPropertyChanging("SVNr");
                _SVNr = StructuralObject.SetValidValue(value, true, "SVNr");
                ReportPropertyChanged("SVNr");
            }
        }

        private string _Strasse;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Strasse
        {
            get
            {
                return _Strasse;
            }

            set
            {
                ReportPropertyChanging("Strasse");
                _Strasse = StructuralObject.SetValidValue(value, true, "Strasse");
                ReportPropertyChanged("Strasse");
            }
        }

        private string _PLZ;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string PLZ
        {
            get
            {
                return _PLZ;
            }

            set
            {
                ReportPropertyChanging("PLZ");
                _PLZ = StructuralObject.SetValidValue(value, true, "PLZ");
                ReportPropertyChanged("PLZ");
            }
        }

        private string _Ort;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Ort
        {
            get
            {
                return _Ort;
            }

            set
            {
                ReportPropertyChanging("Ort");
                _Ort = StructuralObject.SetValidValue(value, true, "Ort");
                ReportPropertyChanged("Ort");
            }
        }

        private string _Telefon;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Telefon
        {
            get
            {
                return _Telefon;
            }

            set
            {
                ReportPropertyChanging("Telefon");
                _Telefon = StructuralObject.SetValidValue(value, true, "Telefon");
                ReportPropertyChanged("Telefon");
            }
        }

        private string _Mail;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Mail
        {
            get
            {
                return _Mail;
            }

            set
            {
                ReportPropertyChanging("Mail");
                _Mail = StructuralObject.SetValidValue(value, true, "Mail");
                ReportPropertyChanged("Mail");
            }
        }

        private string _Bemerkung;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Bemerkung
        {
            get
            {
                return _Bemerkung;
            }

            set
            {
                ReportPropertyChanging("Bemerkung");
                _Bemerkung = StructuralObject.SetValidValue(value, true, "Bemerkung");
                ReportPropertyChanged("Bemerkung");
            }
        }

        private bool _istDeaktiviert;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool istDeaktiviert
        {
            get
            {
                return _istDeaktiviert;
            }

            set
            {
                ReportPropertyChanging("istDeaktiviert");
                _istDeaktiviert = StructuralObject.SetValidValue(value, "istDeaktiviert");
                ReportPropertyChanged("istDeaktiviert");
            }
        }

        private  string _Nachname;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public  string Nachname
        {
            get
            {
                return _Nachname;
            }

            set
            {
                ReportPropertyChanging("Nachname");
                _Nachname = StructuralObject.SetValidValue(value, true, "Nachname");
                ReportPropertyChanged("Nachname");
            }
        }

        private  string _Vorname;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public  string Vorname
        {
            get
            {
                return _Vorname;
            }

            set
            {
                ReportPropertyChanging("Vorname");
                _Vorname = StructuralObject.SetValidValue(value, true, "Vorname");
                ReportPropertyChanged("Vorname");
            }
        }

        private  string _Titel;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public  string Titel
        {
            get
            {
                return _Titel;
            }

            set
            {
                ReportPropertyChanging("Titel");
                _Titel = StructuralObject.SetValidValue(value, true, "Titel");
                ReportPropertyChanged("Titel");
            }
        }

        private System.Nullable<int> _AltbestandKey;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public System.Nullable<int> AltbestandKey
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

        #endregion


        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__KundeNr__671F4F74", "Beleg")]
        public EntityCollection<Beleg> Beleg
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__KundeNr__671F4F74", "Beleg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__KundeNr__671F4F74", "Beleg", value);
                }
            }
        }

        public string NameDisplay
        {
            get
            {

                return GetFullName();
            }

        }

        public string SVNrOderKundenNummer
        {
            get
            {
                if (this.SVNr == null || this.SVNr.Trim() == String.Empty) { return this.KundenNummer; }
                return this.SVNr;

            }
        }
        #endregion
        public string GetFullName()
        {
            String f = (this.Nachname ?? "").Trim() + " " + (this.Vorname ?? "").Trim();
            if (!String.IsNullOrWhiteSpace(this.Titel ?? ""))
            {
                f += ", " + (this.Titel ?? "").Trim();
            }
            return f.Replace("  ", " ").Trim();
        }
    }
}
namespace DAL
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;

    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Lieferant")]
    public class Lieferant : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Lieferant object.
        /// </summary>
        /// <param name="lieferantNr">Initial value of the LieferantNr property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="istDeaktiviert">Initial value of the istDeaktiviert property.</param>
        /// <param name="manuelleAnlage">Initial value of the ManuelleAnlage property.</param>
        /// <param name="dD_Eigenpflege">Initial value of the DD_Eigenpflege property.</param>
        /// <param name="dD_Exportiert">Initial value of the DD_Exportiert property.</param>
        public static Lieferant CreateLieferant(global::System.Int32 lieferantNr, global::System.String name, global::System.Boolean istDeaktiviert, global::System.Boolean manuelleAnlage, global::System.Boolean dD_Eigenpflege, global::System.Boolean dD_Exportiert)
        {
            Lieferant lieferant = new Lieferant();
            lieferant.LieferantNr = lieferantNr;
            lieferant.Name = name;
            lieferant.istDeaktiviert = istDeaktiviert;
            lieferant.ManuelleAnlage = manuelleAnlage;
            lieferant.DD_Eigenpflege = dD_Eigenpflege;
            lieferant.DD_Exportiert = dD_Exportiert;
            return lieferant;
        }
        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 LieferantNr
        {
            get
            {
                return _LieferantNr;
            }
            set
            {
                if (_LieferantNr != value)
                {
                    ReportPropertyChanging("LieferantNr");
                    _LieferantNr = StructuralObject.SetValidValue(value, "LieferantNr");
                    ReportPropertyChanged("LieferantNr");
                }
            }
        }
        private global::System.Int32 _LieferantNr;
        private global::System.String _Name;
        private global::System.String _Anschrift;
        private global::System.String _Telefon;
        private global::System.String _Mail;
        private global::System.Boolean _istDeaktiviert;
        private global::System.Boolean _ManuelleAnlage;
        private global::System.String _UniqueSearchKey;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Anschrift
        {
            get
            {
                return _Anschrift;
            }
            set
            {
                ReportPropertyChanging("Anschrift");
                _Anschrift = StructuralObject.SetValidValue(value, true, "Anschrift");
                ReportPropertyChanged("Anschrift");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Telefon
        {
            get
            {
                return _Telefon;
            }
            set
            {
                ReportPropertyChanging("Telefon");
                _Telefon = StructuralObject.SetValidValue(value, true, "Telefon");
                ReportPropertyChanged("Telefon");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Mail
        {
            get
            {
                return _Mail;
            }
            set
            {
                ReportPropertyChanging("Mail");
                _Mail = StructuralObject.SetValidValue(value, true, "Mail");
                ReportPropertyChanged("Mail");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean istDeaktiviert
        {
            get
            {
                return _istDeaktiviert;
            }
            set
            {
                ReportPropertyChanging("istDeaktiviert");
                _istDeaktiviert = StructuralObject.SetValidValue(value, "istDeaktiviert");
                ReportPropertyChanged("istDeaktiviert");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Boolean ManuelleAnlage
        {
            get
            {
                return _ManuelleAnlage;
            }
            set
            {
                ReportPropertyChanging("ManuelleAnlage");
                _ManuelleAnlage = StructuralObject.SetValidValue(value, "ManuelleAnlage");
                ReportPropertyChanged("ManuelleAnlage");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String UniqueSearchKey
        {
            get
            {
                return _UniqueSearchKey;
            }
            set
            {
                ReportPropertyChanging("UniqueSearchKey");
                _UniqueSearchKey = StructuralObject.SetValidValue(value, true, "UniqueSearchKey");
                ReportPropertyChanged("UniqueSearchKey");
            }
        }

        private System.Nullable<System.Guid> _DatendienstGuid;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public System.Nullable<global::System.Guid> DatendienstGuid
        {
            get
            {
                return _DatendienstGuid;
            }
            set
            {
                ReportPropertyChanging("DatendienstGuid");
                _DatendienstGuid = StructuralObject.SetValidValue(value, "DatendienstGuid");
                ReportPropertyChanged("DatendienstGuid");
            }
        }

        private System.Nullable<int> _AltbestandKey;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public System.Nullable<int> AltbestandKey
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


        private bool _DD_Eigenpflege;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool DD_Eigenpflege
        {
            get
            {
                return _DD_Eigenpflege;
            }
            set
            {
                ReportPropertyChanging("DD_Eigenpflege");
                _DD_Eigenpflege = StructuralObject.SetValidValue(value, "DD_Eigenpflege");
                ReportPropertyChanged("DD_Eigenpflege");
            }
        }

        private bool _DD_Exportiert;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool DD_Exportiert
        {
            get
            {
                return _DD_Exportiert;
            }
            set
            {
                ReportPropertyChanging("DD_Exportiert");
                _DD_Exportiert = StructuralObject.SetValidValue(value, "DD_Exportiert");
                ReportPropertyChanged("DD_Exportiert");
            }
        }

        #endregion
        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Lieferant__681373AD", "Beleg")]
        public EntityCollection<Beleg> Beleg
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Lieferant__681373AD", "Beleg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Lieferant__681373AD", "Beleg", value);
                }
            }
        }
        #endregion
    }
}
