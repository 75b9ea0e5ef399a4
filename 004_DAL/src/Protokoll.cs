/*
 * Holds one log entry as a change-tracked entity. Every mapped setter reports the change around
 * its field write, and the key setter reports only when the number actually differs. Only the key
 * and the timestamp are required, and those are all that CreateProtokoll fills. The linked
 * DokumentZuordnung rows are reached as a collection through the relationship manager. Read-only
 * string properties at the end turn the nullable per-year numbers into display text, while TypUI
 * is an unmapped property that only code outside this class fills.
 */
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;
using System;
using System.Runtime.Serialization;
namespace DAL
{
    /// <summary>
    /// Entity for one log entry, mapped to the "Protokoll" type of TORVANORModel. Only ProtokollNr
    /// and Zeitpunkt are required. The per-year figures are nullable and are blanked by the display
    /// helpers further down.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Protokoll")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Protokoll : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Erstellen Sie ein neues Protokoll-Objekt.
        /// </summary>
        /// <param name="protokollNr">Anfänglicher Wert der Eigenschaft "ProtokollNr".</param>
        /// <param name="zeitpunkt">Anfänglicher Wert der Eigenschaft "Zeitpunkt".</param>
        public static Protokoll CreateProtokoll(global::System.Int32 protokollNr, global::System.DateTime zeitpunkt)
        {
            // Returns an entry that is not added to any context, with ProtokollNr and Zeitpunkt
            // set through their setters. Text, type, per-year figures and document links stay null
            // or empty until assigned.
            Protokoll protokoll = new Protokoll();
            protokoll.ProtokollNr = protokollNr;
            protokoll.Zeitpunkt = zeitpunkt;
            return protokoll;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// EntityKeyProperty=true makes ProtokollNr the entity key; it must be unique among
        /// entries.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ProtokollNr
        {
            get
            {
                return _ProtokollNr;
            }
            set
            {
                // Assigning the current number reports nothing, so a tracked entry can receive its
                // own key again without the Entity Framework's refusal of key changes. A different
                // number is reported as a change.
                if (_ProtokollNr != value)
                {
                    ReportPropertyChanging("ProtokollNr");
                    _ProtokollNr = StructuralObject.SetValidValue(value, "ProtokollNr");
                    ReportPropertyChanged("ProtokollNr");
                }
            }
        }
        private global::System.Int32 _ProtokollNr;
        private global::System.DateTime _Zeitpunkt;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Zeitpunkt
        {
            get
            {
                return _Zeitpunkt;
            }
            set
            {
                // Zeitpunkt is a non-nullable DateTime, so an entry created without the factory
                // and never assigned a time holds DateTime.MinValue rather than null.
                ReportPropertyChanging("Zeitpunkt");
                _Zeitpunkt = StructuralObject.SetValidValue(value, "Zeitpunkt");
                ReportPropertyChanged("Zeitpunkt");
            }
        }
        private global::System.String _Detailtext;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Detailtext
        {
            get
            {
                return _Detailtext;
            }
            set
            {
                ReportPropertyChanging("Detailtext");
                // The true argument lets Detailtext be null, as IsNullable=true declares;
                // BenutzerName and Node are set the same way.
                _Detailtext = StructuralObject.SetValidValue(value, true, "Detailtext");
                ReportPropertyChanged("Detailtext");
            }
        }
        private Nullable<global::System.Int32> _Typ;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Typ
        {
            // Typ stays a bare number here; nothing in this class turns it into text or fills
            // TypUI from it.
            get
            {
                return _Typ;
            }
            set
            {
                ReportPropertyChanging("Typ");
                _Typ = StructuralObject.SetValidValue(value, "Typ");
                ReportPropertyChanged("Typ");
            }
        }
        private global::System.String _BenutzerName;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String BenutzerName
        {
            get
            {
                return _BenutzerName;
            }
            set
            {
                ReportPropertyChanging("BenutzerName");
                _BenutzerName = StructuralObject.SetValidValue(value, true, "BenutzerName");
                ReportPropertyChanged("BenutzerName");
            }
        }
        private Nullable<global::System.Int32> _ErstesOffenesJahr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> ErstesOffenesJahr
        {
            get
            {
                return _ErstesOffenesJahr;
            }
            set
            {
                ReportPropertyChanging("ErstesOffenesJahr");
                _ErstesOffenesJahr = StructuralObject.SetValidValue(value, "ErstesOffenesJahr");
                ReportPropertyChanged("ErstesOffenesJahr");
            }
        }
        private Nullable<global::System.Int32> _Buchungsjahr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Buchungsjahr
        {
            get
            {
                return _Buchungsjahr;
            }
            set
            {
                ReportPropertyChanging("Buchungsjahr");
                _Buchungsjahr = StructuralObject.SetValidValue(value, "Buchungsjahr");
                ReportPropertyChanged("Buchungsjahr");
            }
        }
        private Nullable<global::System.Int32> _MaxJournalNummerOffenesJahr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MaxJournalNummerOffenesJahr
        {
            get
            {
                return _MaxJournalNummerOffenesJahr;
            }
            set
            {
                ReportPropertyChanging("MaxJournalNummerOffenesJahr");
                _MaxJournalNummerOffenesJahr = StructuralObject.SetValidValue(value, "MaxJournalNummerOffenesJahr");
                ReportPropertyChanged("MaxJournalNummerOffenesJahr");
            }
        }
        private Nullable<global::System.Int32> _MaxJournalNummerBuchungsJahr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MaxJournalNummerBuchungsJahr
        {
            get
            {
                return _MaxJournalNummerBuchungsJahr;
            }
            set
            {
                ReportPropertyChanging("MaxJournalNummerBuchungsJahr");
                _MaxJournalNummerBuchungsJahr = StructuralObject.SetValidValue(value, "MaxJournalNummerBuchungsJahr");
                ReportPropertyChanged("MaxJournalNummerBuchungsJahr");
            }
        }
        private Nullable<global::System.Int32> _MaxPositionNrOffenesJahr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MaxPositionNrOffenesJahr
        {
            get
            {
                return _MaxPositionNrOffenesJahr;
            }
            set
            {
                ReportPropertyChanging("MaxPositionNrOffenesJahr");
                _MaxPositionNrOffenesJahr = StructuralObject.SetValidValue(value, "MaxPositionNrOffenesJahr");
                ReportPropertyChanged("MaxPositionNrOffenesJahr");
            }
        }
        private Nullable<global::System.Int32> _MaxPositionNrBuchungsJahr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MaxPositionNrBuchungsJahr
        {
            get
            {
                return _MaxPositionNrBuchungsJahr;
            }
            set
            {
                ReportPropertyChanging("MaxPositionNrBuchungsJahr");
                _MaxPositionNrBuchungsJahr = StructuralObject.SetValidValue(value, "MaxPositionNrBuchungsJahr");
                ReportPropertyChanged("MaxPositionNrBuchungsJahr");
            }
        }
        private global::System.String _Node;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Node
        {
            get
            {
                return _Node;
            }
            set
            {
                ReportPropertyChanging("Node");
                _Node = StructuralObject.SetValidValue(value, true, "Node");
                ReportPropertyChanged("Node");
            }
        }
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Collection end of the relationship, so any number of DokumentZuordnung rows can belong
        /// to one entry. XmlIgnore and SoapIgnore drop it from XML and SOAP output, while
        /// DataMember keeps it for the data contract serializer.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Proto__5629CD9C", "DokumentZuordnung")]
        public EntityCollection<DokumentZuordnung> DokumentZuordnung
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Proto__5629CD9C", "DokumentZuordnung");
            }
            set
            {
                // Null is ignored. A non-null collection, such as one rebuilt by deserialization,
                // is handed to the relationship manager to initialize this relation.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Proto__5629CD9C", "DokumentZuordnung", value);
                }
            }
        }
        #endregion
        /// <summary>
        /// Hilfseigenschaft für User-Interface
        /// </summary>
        public string TypUI { get; set; }

        /// <summary>
        /// Treats null and any value of zero or below as "no year" and shows an empty string: a
        /// stored 42 shows as "42", while 0 and -3 both show as "". None of these display getters
        /// raises a change report, and a change to the underlying column reports only that column's
        /// name, so a bound display refreshes only when it is read again.
        /// </summary>
        public string ErstesOffenesJahrUI
        {
            get
            {
                // A lifted comparison such as ErstesOffenesJahr <= 0 is false for null, so it is
                // the explicit null test that blanks a missing year.
                return ErstesOffenesJahr == null || ErstesOffenesJahr <= 0 ? "" : ErstesOffenesJahr.ToString();
            }
        }
        /// <summary>
        /// Same rule as ErstesOffenesJahrUI: null, zero or a negative year gives an empty string.
        /// </summary>
        public string BuchungsjahrUI
        {
            get
            {
                return Buchungsjahr == null || Buchungsjahr <= 0 ? "" : Buchungsjahr.ToString();
            }
        }
        /// <summary>
        /// Unlike the year properties, this blanks only null and exactly -1, so 0 shows as "0" and
        /// -2 as "-2"; -1 is the single number treated as "none".
        /// </summary>
        public string MaxPositionNrOffenesJahrUI
        {
            get
            {
                return MaxPositionNrOffenesJahr == -1 || MaxPositionNrOffenesJahr == null ? "" : MaxPositionNrOffenesJahr.ToString();
            }
        }
        /// <summary>
        /// Same null-or-minus-one rule as MaxPositionNrOffenesJahrUI, applied to the booking-year
        /// figure.
        /// </summary>
        public string MaxPositionNrBuchungsJahrUI
        {
            get
            {
                return MaxPositionNrBuchungsJahr == -1 || MaxPositionNrBuchungsJahr == null ? "" : MaxPositionNrBuchungsJahr.ToString();
            }
        }
        /// <summary>
        /// Same null-or-minus-one rule, so a journal number of 0 still displays as "0".
        /// </summary>
        public string MaxJournalNummerOffenesJahrUI
        {
            get
            {
                return MaxJournalNummerOffenesJahr == -1 || MaxJournalNummerOffenesJahr == null ? "" : MaxJournalNummerOffenesJahr.ToString();
            }
        }
        /// <summary>
        /// Same null-or-minus-one rule, applied to the booking-year journal number.
        /// </summary>
        public string MaxJournalNummerBuchungsJahrUI
        {
            get
            {
                return MaxJournalNummerBuchungsJahr == -1 || MaxJournalNummerBuchungsJahr == null ? "" : MaxJournalNummerBuchungsJahr.ToString();
            }
        }
    }
}
