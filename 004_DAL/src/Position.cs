/*
 * Holds one register line as a change-tracked entity. Each mapped scalar setter wraps its field
 * write in ReportPropertyChanging and ReportPropertyChanged so the Object Services context can
 * record the change, and runs the value through StructuralObject.SetValidValue before storing it.
 * Related rows are not kept in fields. The Beleg, the two Benutzer roles, StaerkeStueck and the
 * Anbruch self-link are reached through the entity's RelationshipManager, by relationship name and
 * target role. Two members are not mapped to the model: Status, which raises this class's own
 * PropertyChanged event, and Background, which loads the Beleg on first read and returns its
 * brush. CreatePosition fills every non-nullable scalar in one call.
 */
using System.Data.Objects.DataClasses;
using System.ComponentModel;
using System.Xml.Serialization;
using System;
using System.Runtime.Serialization;
using System.Windows.Media;
namespace DAL
{
    /// <summary>
    /// Entity Framework entity for one register line, mapped to the "Position" type of
    /// TORVANORModel. IsReference=true makes the data contract serializer write each instance once
    /// and refer back to it afterwards. The self-association between AnbruchPosition and
    /// AnbruchHaupt and a Beleg shared by several lines need this to serialize without endless
    /// recursion.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Position")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Position : EntityObject, System.ComponentModel.INotifyPropertyChanged
    {
        #region Factory Method
    
        /// <summary>
        /// Erstellen Sie ein neues Position-Objekt.
        /// </summary>
        /// <param name="positionNr">Anfänglicher Wert der Eigenschaft "PositionNr".</param>
        /// <param name="journalNummer">Anfänglicher Wert der Eigenschaft "JournalNummer".</param>
        /// <param name="positionsNummer">Anfänglicher Wert der Eigenschaft "PositionsNummer".</param>
        /// <param name="menge">Anfänglicher Wert der Eigenschaft "Menge".</param>
        /// <param name="storniert">Anfänglicher Wert der Eigenschaft "Storniert".</param>
        /// <param name="lastChanged">Anfänglicher Wert der Eigenschaft "LastChanged".</param>
        /// <param name="reorgFlag">Anfänglicher Wert der Eigenschaft "ReorgFlag".</param>
        /// <param name="istDokuZeile">Anfänglicher Wert der Eigenschaft "IstDokuZeile".</param>
        public static Position CreatePosition(global::System.Int32 positionNr, global::System.Int32 journalNummer, global::System.Int32 positionsNummer, global::System.Decimal menge, global::System.Boolean storniert, global::System.Byte[] lastChanged, global::System.Boolean reorgFlag, global::System.Boolean istDokuZeile)
        {
            // Assigns through the public setters rather than the fields, so each value takes the
            // same validity path as a later edit. The object is returned without being added to
            // any context, and every nullable column and every relation is left unset.
            Position position = new Position();
            position.PositionNr = positionNr;
            position.JournalNummer = journalNummer;
            position.PositionsNummer = positionsNummer;
            position.Menge = menge;
            position.Storniert = storniert;
            position.LastChanged = lastChanged;
            position.ReorgFlag = reorgFlag;
            position.IstDokuZeile = istDokuZeile;
            return position;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// EntityKeyProperty=true makes PositionNr the entity key, the value that identifies this
        /// line in the context and in the database.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PositionNr
        {
            get
            {
                return _PositionNr;
            }
            set
            {
                // Only a differing value reaches the change reports. The Entity Framework refuses
                // a key change on a tracked entity, so this guard lets code assign the current key
                // again without an exception: 5 over 5 reports nothing, while 6 over 5 still goes
                // to the tracker.
                if (_PositionNr != value)
                {
                    ReportPropertyChanging("PositionNr");
                    _PositionNr = StructuralObject.SetValidValue(value, "PositionNr");
                    ReportPropertyChanged("PositionNr");
                }
            }
        }
        private global::System.Int32 _PositionNr;
        private global::System.Int32 _JournalNummer;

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
                // Unlike the key setter, this and every other scalar setter below reports
                // unconditionally, so assigning the value already held still raises both the
                // changing and the changed report.
                ReportPropertyChanging("JournalNummer");
                _JournalNummer = StructuralObject.SetValidValue(value, "JournalNummer");
                ReportPropertyChanged("JournalNummer");
            }
        }
        private global::System.Int32 _PositionsNummer;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PositionsNummer
        {
            get
            {
                return _PositionsNummer;
            }
            set
            {
                ReportPropertyChanging("PositionsNummer");
                _PositionsNummer = StructuralObject.SetValidValue(value, "PositionsNummer");
                ReportPropertyChanged("PositionsNummer");
            }
        }
        private global::System.Decimal _Menge;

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
        private Nullable<global::System.Int32> _AbgabeStueck;

        /// <summary>
        /// IsNullable=true here and in the other Nullable&lt;&gt; columns means null is a valid
        /// stored state; CreatePosition leaves all of them null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> AbgabeStueck
        {
            get
            {
                return _AbgabeStueck;
            }
            set
            {
                ReportPropertyChanging("AbgabeStueck");
                _AbgabeStueck = StructuralObject.SetValidValue(value, "AbgabeStueck");
                ReportPropertyChanged("AbgabeStueck");
            }
        }
        private global::System.String _Bemerkung;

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
                ReportPropertyChanging("Bemerkung");
                // The true argument tells SetValidValue that null is allowed for this string,
                // matching IsNullable=true in the attribute; with false, a null assignment would
                // be rejected with an exception instead of stored.
                _Bemerkung = StructuralObject.SetValidValue(value, true, "Bemerkung");
                ReportPropertyChanged("Bemerkung");
            }
        }
        private global::System.Boolean _Storniert;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Storniert
        {
            get
            {
                return _Storniert;
            }
            set
            {
                ReportPropertyChanging("Storniert");
                _Storniert = StructuralObject.SetValidValue(value, "Storniert");
                ReportPropertyChanged("Storniert");
            }
        }
        /// <summary>
        /// The capture and signing timestamps are plain columns. Nothing in this class sets them
        /// when Erfasser or Signator is assigned, or clears them when those are cleared, so callers
        /// keep the two in step themselves.
        /// </summary>
        private Nullable<global::System.DateTime> _Sig_Erfasser_Datum;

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
        private Nullable<global::System.DateTime> _Sig_Signator_Datum;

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
        private global::System.Byte[] _LastChanged;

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
        private Nullable<global::System.Decimal> _LagerstandSG3;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Decimal> LagerstandSG3
        {
            get
            {
                return _LagerstandSG3;
            }
            set
            {
                ReportPropertyChanging("LagerstandSG3");
                _LagerstandSG3 = StructuralObject.SetValidValue(value, "LagerstandSG3");
                ReportPropertyChanged("LagerstandSG3");
            }
        }
        private Nullable<global::System.Int32> _AltbestandKey;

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
        private global::System.Boolean _ReorgFlag;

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
        private Nullable<global::System.Int32> _StueckVoll;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> StueckVoll
        {
            get
            {
                return _StueckVoll;
            }
            set
            {
                ReportPropertyChanging("StueckVoll");
                _StueckVoll = StructuralObject.SetValidValue(value, "StueckVoll");
                ReportPropertyChanged("StueckVoll");
            }
        }
        private global::System.Boolean _IstDokuZeile;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IstDokuZeile
        {
            get
            {
                return _IstDokuZeile;
            }
            set
            {
                ReportPropertyChanging("IstDokuZeile");
                _IstDokuZeile = StructuralObject.SetValidValue(value, "IstDokuZeile");
                ReportPropertyChanged("IstDokuZeile");
            }
        }
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related Beleg out of XML and SOAP serialization.
        /// DataMember still includes it for the data contract serializer, which relies on
        /// IsReference to write a shared Beleg only once.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__BelegN__6EC0713C", "Beleg")]
        public Beleg Beleg
        {
            get
            {
                // No field caches the Beleg; each read asks the relationship manager for the
                // reference on this relationship and role. Setting Value therefore changes the
                // relationship the context tracks, not a local copy.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Position__BelegN__6EC0713C", "Beleg").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Position__BelegN__6EC0713C", "Beleg").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Beleg> BelegReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__Position__BelegN__6EC0713C", "Beleg");
            }
            set
            {
                // A null assignment is ignored. The reference object belongs to the relationship
                // manager and can only be initialized from a non-null instance, which is how a
                // deserialized BelegReference is reattached to this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__Position__BelegN__6EC0713C", "Beleg", value);
                }
            }
        }

        /// <summary>
        /// Erfasser and Signator both target Benutzer but through two different relationships, so
        /// one user may fill both roles and assigning one role leaves the other untouched.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Sig_Er__70A8B9AE", "Benutzer")]
        public Benutzer Erfasser
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Er__70A8B9AE", "Benutzer").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Er__70A8B9AE", "Benutzer").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Benutzer> ErfasserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Er__70A8B9AE", "Benutzer");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Er__70A8B9AE", "Benutzer", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Sig_Si__719CDDE7", "Benutzer")]
        public Benutzer Signator
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Si__719CDDE7", "Benutzer").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Si__719CDDE7", "Benutzer").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Benutzer> SignatorReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Si__719CDDE7", "Benutzer");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__Position__Sig_Si__719CDDE7", "Benutzer", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Staerk__440B1D61", "StaerkeStueck")]
        public StaerkeStueck StaerkeStueck
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<StaerkeStueck>("TORVANORModel.FK__Position__Staerk__440B1D61", "StaerkeStueck").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<StaerkeStueck>("TORVANORModel.FK__Position__Staerk__440B1D61", "StaerkeStueck").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<StaerkeStueck> StaerkeStueckReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<StaerkeStueck>("TORVANORModel.FK__Position__Staerk__440B1D61", "StaerkeStueck");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<StaerkeStueck>("TORVANORModel.FK__Position__Staerk__440B1D61", "StaerkeStueck", value);
                }
            }
        }

        /// <summary>
        /// AnbruchPosition and AnbruchHaupt are the two ends, roles Position1 and Position, of a
        /// single relationship from Position to Position. Both ends are single references, so a
        /// line links to at most one line in each role.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Anbruc__73BA3083", "Position1")]
        public Position AnbruchPosition
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position1").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position1").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Position> AnbruchPositionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position1");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position1", value);
                }
            }
        }

        /// <summary>
        /// Reads the opposite role of the same relationship as AnbruchPosition. After
        /// A.AnbruchPosition = B, the relationship manager fixes up the other end, so
        /// B.AnbruchHaupt returns A without a separate assignment.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Anbruc__73BA3083", "Position")]
        public Position AnbruchHaupt
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Position> AnbruchHauptReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Position>("TORVANORModel.FK__Position__Anbruc__73BA3083", "Position", value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Status carries neither EdmScalarProperty nor DataMember, so it has no database column
        /// and the data contract serializer does not write it; it exists only on this object
        /// instance.
        /// </summary>
        char _Status;
        public char Status {
            get { return _Status; }
            // Raises on every assignment, equal or not, through RaisePropertyChanged rather than
            // ReportPropertyChanged, so the context never records a Status change as a
            // modification of the line.
            set {
                _Status = value;
                this.RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Read-only and unmapped; a line takes its brush from the Beleg it belongs to, so all
        /// lines of one Beleg show the same background.
        /// </summary>
        public Brush Background {
            get {
                // Loads only while the reference reports it is not loaded, so only the first read
                // on a line queries the store and later reads reuse the loaded Beleg. Load works
                // through the context tracking this line, so the line must be attached when
                // Background is first read.
                if (!this.BelegReference.IsLoaded)
                {                    
                    this.BelegReference.Load();
                }
                // Requires a related Beleg. With none, Beleg is still null after the load and this
                // read throws a NullReferenceException.
                return this.Beleg.Background;                    
            }
        }

        #region INotifyPropertyChanged Members
        
        /// <summary>
        /// Declared in this class. Because the class lists INotifyPropertyChanged itself,
        /// subscribers that attach through the interface get this event rather than the base
        /// class's event, which the mapped setters' change reports raise. In this class only Status
        /// raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot turn the invocation into a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
