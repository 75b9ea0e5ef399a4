/*
 * Maps one Abschluss row of the TORVANORModel entity model onto an Entity Framework EntityObject.
 * Each scalar property keeps its value in a private field and reports the change to the change
 * tracker around the write. The navigation properties read and write the Erfasser and Signator
 * users and a DokumentZuordnung through the RelationshipManager. CreateAbschluss fills the
 * non-nullable columns in one call. ToString builds a display text from Typ, AbschlussNummer, Jahr
 * and DatumStichtag, and ListText returns that same text as a property. Attributes mark the type
 * for binary, data-contract and XML serialization.
 */
using System;
using System.ComponentModel;

using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace DAL
{
    /// <summary>
    /// Entity type Abschluss of the TORVANORModel namespace. IsReference=true makes the
    /// data-contract serializer write a shared object once and refer to it afterwards, so related
    /// users and documents that point back do not nest without end.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Abschluss")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Abschluss : EntityObject
    {
        /// <summary>
        /// Returns exactly the ToString text, as a read-only property that can be used wherever a
        /// property name is needed instead of a method.
        /// </summary>
        public string ListText
        {
            get
            {
                return this.ToString();
            }
        }

        public override string ToString()
        {
            // Typ is a byte and is widened to int for this comparison. Every Typ value other than
            // JahresAbschluss, including values outside the enum, takes the Inventur branch.
            if (Typ == (int)AbschlussTyp.JahresAbschluss)
            {
                // Example: AbschlussNummer 3 and Jahr 12 give "Jahresabschluss/3 12".
                return "Jahresabschluss/" + this.AbschlussNummer.ToString() + " " + this.Jahr.ToString();
            }
            else
            {
                // Inventur entries show the reference date, formatted by ToDateTimeString, in
                // place of the year.
                return "Inventur/" + this.AbschlussNummer.ToString() + " vom " + this.DatumStichtag.ToDateTimeString();
            }
                
        }

        #region Factory-Methode
    
        /// <summary>
        /// Erstellt ein neues Abschluss-Objekt.
        /// </summary>
        /// <param name="abschlussNr">Ausgangswert für die Eigenschaft AbschlussNr.</param>
        /// <param name="jahr">Ausgangswert für die Eigenschaft Jahr.</param>
        /// <param name="abschlussNummer">Ausgangswert für die Eigenschaft AbschlussNummer.</param>
        /// <param name="status">Ausgangswert für die Eigenschaft Status.</param>
        /// <param name="typ">Ausgangswert für die Eigenschaft Typ.</param>
        /// <param name="lastChanged">Ausgangswert für die Eigenschaft LastChanged.</param>
        /// <param name="journalNummer">Ausgangswert für die Eigenschaft JournalNummer.</param>
        /// <param name="datumStichtag">Ausgangswert für die Eigenschaft DatumStichtag.</param>
        /// <param name="datumErfassung">Ausgangswert für die Eigenschaft DatumErfassung.</param>
        /// <param name="reorgFlag">Ausgangswert für die Eigenschaft ReorgFlag.</param>
        public static Abschluss CreateAbschluss(global::System.Int32 abschlussNr, global::System.Int32 jahr, global::System.Int32 abschlussNummer, global::System.Byte status, global::System.Byte typ, global::System.Byte[] lastChanged, global::System.Int32 journalNummer, global::System.DateTime datumStichtag, global::System.DateTime datumErfassung, global::System.Boolean reorgFlag)
        {
            // Only the non-nullable columns are set here. Bemerkung, BemerkungAufgehoben, both
            // signature dates, AltbestandKey, JournalNummerVon and JournalNummerBis stay null, and
            // the navigation references stay empty. Each assignment goes through the property
            // setter, so change notifications are raised for each value.
            Abschluss abschluss = new Abschluss();
            abschluss.AbschlussNr = abschlussNr;
            abschluss.Jahr = jahr;
            abschluss.AbschlussNummer = abschlussNummer;
            abschluss.Status = status;
            abschluss.Typ = typ;
            abschluss.LastChanged = lastChanged;
            abschluss.JournalNummer = journalNummer;
            abschluss.DatumStichtag = datumStichtag;
            abschluss.DatumErfassung = datumErfassung;
            abschluss.ReorgFlag = reorgFlag;
            return abschluss;
        }
        #endregion
        #region Primitive-Eigenschaften
    
        /// <summary>
        /// Entity key of the Abschluss. IsNullable=false and the int type mean every object carries
        /// a key value, which is 0 until one is assigned.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AbschlussNr
        {
            get
            {
                return _AbschlussNr;
            }
            set
            {
                // Only the key setter compares first, so assigning an equal key reports nothing.
                // The other setters below report a change on every assignment, even when the value
                // is the same.
                if (_AbschlussNr != value)
                {
                    // ReportPropertyChanging comes before the field is written so the change
                    // tracker can still read the old value. ReportPropertyChanged then reports the
                    // new value. Swapping the order or skipping one of the calls would hide the
                    // change from the tracker.
                    this.ReportPropertyChanging("AbschlussNr");
                    _AbschlussNr = StructuralObject.SetValidValue(value, "AbschlussNr");
                    this.ReportPropertyChanged("AbschlussNr");
                }
            }
        }
        private global::System.Int32 _AbschlussNr;
    
        /// <summary>
        /// Year shown by ToString for Jahresabschluss entries.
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
                this.ReportPropertyChanging("Jahr");
                _Jahr = StructuralObject.SetValidValue(value, "Jahr");
                this.ReportPropertyChanged("Jahr");
            }
        }
        private global::System.Int32 _Jahr;
    
        /// <summary>
        /// Number shown after the slash in the ToString text of both kinds of Abschluss.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AbschlussNummer
        {
            get
            {
                return _AbschlussNummer;
            }
            set
            {
                this.ReportPropertyChanging("AbschlussNummer");
                _AbschlussNummer = StructuralObject.SetValidValue(value, "AbschlussNummer");
                this.ReportPropertyChanged("AbschlussNummer");
            }
        }
        private global::System.Int32 _AbschlussNummer;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte Status
        {
            get
            {
                return _Status;
            }
            set
            {
                this.ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value, "Status");
                this.ReportPropertyChanged("Status");
            }
        }
        private global::System.Byte _Status;
    
        /// <summary>
        /// Compared with AbschlussTyp.JahresAbschluss in ToString to choose between the
        /// Jahresabschluss and Inventur text.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte Typ
        {
            get
            {
                return _Typ;
            }
            set
            {
                this.ReportPropertyChanging("Typ");
                _Typ = StructuralObject.SetValidValue(value, "Typ");
                this.ReportPropertyChanged("Typ");
            }
        }
        private global::System.Byte _Typ;
    
        /// <summary>
        /// The true passed to SetValidValue lets null through, which matches IsNullable=true on
        /// this column.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Bemerkung
        {
            get
            {
                return _Bemerkung;
            }
            set
            {
                this.ReportPropertyChanging("Bemerkung");
                _Bemerkung = StructuralObject.SetValidValue(value, true, "Bemerkung");
                this.ReportPropertyChanged("Bemerkung");
            }
        }
        private global::System.String _Bemerkung;
    
        /// <summary>
        /// Nullable date, so CreateAbschluss leaves it null. The Nullable overload of SetValidValue
        /// is used, and null is stored as is.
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
                this.ReportPropertyChanging("Sig_Erfasser_Datum");
                _Sig_Erfasser_Datum = StructuralObject.SetValidValue(value, "Sig_Erfasser_Datum");
                this.ReportPropertyChanged("Sig_Erfasser_Datum");
            }
        }
        private Nullable<global::System.DateTime> _Sig_Erfasser_Datum;
    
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
                this.ReportPropertyChanging("Sig_Signator_Datum");
                _Sig_Signator_Datum = StructuralObject.SetValidValue(value, "Sig_Signator_Datum");
                this.ReportPropertyChanged("Sig_Signator_Datum");
            }
        }
        private Nullable<global::System.DateTime> _Sig_Signator_Datum;
    
        /// <summary>
        /// Both the getter and the setter pass the array through StructuralObject helpers. The
        /// setter passes true, so null is accepted at this level.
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
                this.ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, true, "LastChanged");
                this.ReportPropertyChanged("LastChanged");
            }
        }
        private global::System.Byte[] _LastChanged;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 JournalNummer
        {
            get
            {
                return _JournalNummer;
            }
            set
            {
                this.ReportPropertyChanging("JournalNummer");
                _JournalNummer = StructuralObject.SetValidValue(value, "JournalNummer");
                this.ReportPropertyChanged("JournalNummer");
            }
        }
        private global::System.Int32 _JournalNummer;
    
        /// <summary>
        /// Nullable text column that, like Bemerkung, passes true so null is stored.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String BemerkungAufgehoben
        {
            get
            {
                return _BemerkungAufgehoben;
            }
            set
            {
                this.ReportPropertyChanging("BemerkungAufgehoben");
                _BemerkungAufgehoben = StructuralObject.SetValidValue(value, true, "BemerkungAufgehoben");
                this.ReportPropertyChanged("BemerkungAufgehoben");
            }
        }
        private global::System.String _BemerkungAufgehoben;
    
        /// <summary>
        /// Reference date, shown by ToString for every Typ other than JahresAbschluss. As a
        /// non-nullable DateTime it holds DateTime.MinValue until it is set.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DatumStichtag
        {
            get
            {
                return _DatumStichtag;
            }
            set
            {
                this.ReportPropertyChanging("DatumStichtag");
                _DatumStichtag = StructuralObject.SetValidValue(value, "DatumStichtag");
                this.ReportPropertyChanged("DatumStichtag");
            }
        }
        private global::System.DateTime _DatumStichtag;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime DatumErfassung
        {
            get
            {
                return _DatumErfassung;
            }
            set
            {
                this.ReportPropertyChanging("DatumErfassung");
                _DatumErfassung = StructuralObject.SetValidValue(value, "DatumErfassung");
                this.ReportPropertyChanged("DatumErfassung");
            }
        }
        private global::System.DateTime _DatumErfassung;
    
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
                this.ReportPropertyChanging("ReorgFlag");
                _ReorgFlag = StructuralObject.SetValidValue(value, "ReorgFlag");
                this.ReportPropertyChanged("ReorgFlag");
            }
        }
        private global::System.Boolean _ReorgFlag;
    
        /// <summary>
        /// Nullable int that CreateAbschluss does not set, so it starts as null.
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
                this.ReportPropertyChanging("AltbestandKey");
                _AltbestandKey = StructuralObject.SetValidValue(value, "AltbestandKey");
                this.ReportPropertyChanged("AltbestandKey");
            }
        }
        private Nullable<global::System.Int32> _AltbestandKey;
    
        /// <summary>
        /// Nullable, like JournalNummerBis. CreateAbschluss sets neither, while the non-nullable
        /// JournalNummer is always filled by it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> JournalNummerVon
        {
            get
            {
                return _JournalNummerVon;
            }
            set
            {
                this.ReportPropertyChanging("JournalNummerVon");
                _JournalNummerVon = StructuralObject.SetValidValue(value, "JournalNummerVon");
                this.ReportPropertyChanged("JournalNummerVon");
            }
        }
        private Nullable<global::System.Int32> _JournalNummerVon;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> JournalNummerBis
        {
            get
            {
                return _JournalNummerBis;
            }
            set
            {
                this.ReportPropertyChanging("JournalNummerBis");
                _JournalNummerBis = StructuralObject.SetValidValue(value, "JournalNummerBis");
                this.ReportPropertyChanged("JournalNummerBis");
            }
        }
        private Nullable<global::System.Int32> _JournalNummerBis;

        #endregion

        #region Navigationseigenschaften

        /// <summary>
        /// User reached over relationship FK__Abschluss__Sig_E__6A30C649. The getter returns the
        /// Value of the EntityReference, which is null when no user is related or the user has not
        /// been loaded. The setter writes that Value and so changes the relation tracked by the
        /// context. XmlIgnore and SoapIgnore leave it out of XML output, while DataMember keeps it
        /// in the data contract.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Abschluss__Sig_E__6A30C649", "Benutzer")]
        public Benutzer Erfasser
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_E__6A30C649", "Benutzer").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_E__6A30C649", "Benutzer").Value = value;
            }
        }
        /// <summary>
        /// Returns the EntityReference itself, through which callers can load the user or work with
        /// its key without going through Value. The setter hands an existing reference to
        /// InitializeRelatedReference. It does nothing for null, so assigning null never clears the
        /// relation.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Benutzer> ErfasserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_E__6A30C649", "Benutzer");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_E__6A30C649", "Benutzer", value);
                }
            }
        }
    
        /// <summary>
        /// Same pattern as Erfasser, but over relationship FK__Abschluss__Sig_S__6B24EA82. Both
        /// properties target Benutzer, so the relationship name, not the type, decides which of the
        /// two users is read or written.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Abschluss__Sig_S__6B24EA82", "Benutzer")]
        public Benutzer Signator
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_S__6B24EA82", "Benutzer").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_S__6B24EA82", "Benutzer").Value = value;
            }
        }
        /// <summary>
        /// Reference object for Signator. As with ErfasserReference, a null assignment is ignored.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Benutzer> SignatorReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_S__6B24EA82", "Benutzer");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__Abschluss__Sig_S__6B24EA82", "Benutzer", value);
                }
            }
        }
    
        /// <summary>
        /// Single DokumentZuordnung over relationship FK__DokumentZ__Absch__571DF1D5. It is an
        /// EntityReference, not a collection, so an Abschluss holds at most one such assignment
        /// through this property.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Absch__571DF1D5", "DokumentZuordnung")]
        public DokumentZuordnung DokumentZuordnung
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "DokumentZuordnung").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "DokumentZuordnung").Value = value;
            }
        }
        /// <summary>
        /// Reference object for DokumentZuordnung. The setter only initializes it from a non-null
        /// value.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<DokumentZuordnung> DokumentZuordnungReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "DokumentZuordnung");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "DokumentZuordnung", value);
                }
            }
        }

        #endregion
    }
}
