/*
 * Represents one row of the TORVANORModel "Benutzer" entity set as an Entity Framework
 * EntityObject. Scalar properties map its columns, and navigation properties reach related Beleg,
 * Position, Abschluss and DokumentZuordnung rows through the entity's RelationshipManager. Every
 * scalar setter runs the same sequence so that an ObjectContext tracking the instance sees each
 * change: a partial Changing hook, ReportPropertyChanging, a StructuralObject.SetValidValue check,
 * ReportPropertyChanged, then a partial Changed hook. CreateBenutzer fills every property the
 * model marks IsNullable=false. IsHardcodedSuperUser is a computed flag that the model does not
 * map. The class is partial, so other parts may add members and implement the hooks.
 */
namespace DAL
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary className="Benutzer">
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Benutzer")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Benutzer : EntityObject
    {
        /// <summary>
        /// Create a new Benutzer object.
        /// </summary>
        /// <param name="benutzerNr">Initial value of the BenutzerNr property.</param>
        /// <param name="benutzerName">Initial value of the BenutzerName property.</param>
        /// <param name="passwort">Initial value of the Passwort property.</param>
        /// <param name="istSuperUser">Initial value of the IstSuperUser property.</param>
        /// <param name="buchen">Initial value of the Buchen property.</param>
        /// <param name="inventur">Initial value of the Inventur property.</param>
        /// <param name="jahresabschluss">Initial value of the Jahresabschluss property.</param>
        /// <param name="suchtmittel">Initial value of the Suchtmittel property.</param>
        /// <param name="geschaeftsPartner">Initial value of the GeschaeftsPartner property.</param>
        /// <param name="istDeaktiviert">Initial value of the istDeaktiviert property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        /// <param name="signieren">Initial value of the Signieren property.</param>
        public static Benutzer CreateBenutzer(int benutzerNr, string benutzerName, string passwort, bool istSuperUser, bool buchen, bool inventur, bool jahresabschluss, bool suchtmittel, bool geschaeftsPartner, bool istDeaktiviert, byte[] lastChanged, bool signieren)
        {
            // The new instance is detached from any ObjectContext, so the setter calls below raise
            // notifications but nothing is tracked yet; adding it to a context is left to the
            // caller.
            Benutzer benutzer = new Benutzer();
            // Because the key setter skips equal values, passing 0 leaves _BenutzerNr at its
            // default 0 without calling the hooks; any other number runs the full setter sequence.
            benutzer.BenutzerNr = benutzerNr;
            // A null benutzerName here, or a null passwort on the next line, makes the
            // non-nullable SetValidValue call in the setter throw, so the factory cannot return an
            // entity missing either one.
            benutzer.BenutzerName = benutzerName;
            benutzer.Passwort = passwort;
            benutzer.IstSuperUser = istSuperUser;
            benutzer.Buchen = buchen;
            benutzer.Inventur = inventur;
            benutzer.Jahresabschluss = jahresabschluss;
            benutzer.Suchtmittel = suchtmittel;
            benutzer.GeschaeftsPartner = geschaeftsPartner;
            // The property is spelled istDeaktiviert, in lowercase, and the string passed to
            // ReportPropertyChanging uses the same spelling; the two must stay identical.
            benutzer.istDeaktiviert = istDeaktiviert;
            // The optional properties Nachname, Vorname, AngelegtAm, Titel, Salt and
            // LastLoginWithVersion are not assigned here and stay null on the new entity.
            benutzer.LastChanged = lastChanged;
            benutzer.Signieren = signieren;
            return benutzer;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int BenutzerNr
        {
            get
            {
                return _BenutzerNr;
            }
            set
            {
                // Setting the key to its current value returns without notifications, and only a
                // real change reaches ReportPropertyChanging; for an entity a context already
                // tracks, the Entity Framework does not allow the key to change and throws.
                if (_BenutzerNr != value)
                {
                    BenutzerNrChanging(value);
                    // The change is reported before the field is written so the change tracker can
                    // capture the old value; ReportPropertyChanged afterwards records the new one
                    // and raises PropertyChanged.
                    ReportPropertyChanging("BenutzerNr");
                    // For an int, SetValidValue returns the value as given; the name argument must
                    // match the property name used in both Report calls.
                    _BenutzerNr = StructuralObject.SetValidValue(value, "BenutzerNr");
                    ReportPropertyChanged("BenutzerNr");
                    BenutzerNrChanged();
                }
            }
        }
        /// <summary>
        /// The getter reads this backing field; it is 0 until set, which is also the key a fresh
        /// new Benutzer() reports.
        /// </summary>
        private int _BenutzerNr;
        /// <summary>
        /// These are optional hooks that another part of this partial class may implement to
        /// validate or react to changes; without an implementation, the language drops the
        /// declaration and every call to it. These hook names have no On prefix, unlike those in
        /// DatendienstInfo.
        /// </summary>
        partial void BenutzerNrChanging(int value);
        partial void BenutzerNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string BenutzerName
        {
            get
            {
                return _BenutzerName;
            }
            set
            {
                // Unlike the key, this setter has no equality check, so assigning the current
                // value still runs both hooks and both Report calls.
                BenutzerNameChanging(value);
                ReportPropertyChanging("BenutzerName");
                // With isNullable false, SetValidValue throws a ConstraintException for null, so
                // an empty string is accepted but null never reaches the field.
                _BenutzerName = StructuralObject.SetValidValue(value, false, "BenutzerName");
                ReportPropertyChanged("BenutzerName");
                BenutzerNameChanged();
            }
        }
        /// <summary>
        /// The field stays null on an instance built with new Benutzer() until the property is
        /// assigned, even though the setter refuses null.
        /// </summary>
        private string _BenutzerName;
        partial void BenutzerNameChanging(string value);
        partial void BenutzerNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Nachname
        {
            get
            {
                return _Nachname;
            }
            set
            {
                NachnameChanging(value);
                ReportPropertyChanging("Nachname");
                // Here isNullable is true, so null passes through and clearing Nachname is
                // allowed.
                _Nachname = StructuralObject.SetValidValue(value, true, "Nachname");
                ReportPropertyChanged("Nachname");
                NachnameChanged();
            }
        }
        private string _Nachname;
        partial void NachnameChanging(string value);
        partial void NachnameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Vorname
        {
            get
            {
                return _Vorname;
            }
            set
            {
                VornameChanging(value);
                ReportPropertyChanging("Vorname");
                // The same nullable rule as Nachname applies, so null is stored as given.
                _Vorname = StructuralObject.SetValidValue(value, true, "Vorname");
                ReportPropertyChanged("Vorname");
                VornameChanged();
            }
        }
        private string _Vorname;
        partial void VornameChanging(string value);
        partial void VornameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Passwort
        {
            get
            {
                return _Passwort;
            }
            set
            {
                PasswortChanging(value);
                ReportPropertyChanging("Passwort");
                // Like BenutzerName, this property is non-nullable, so CreateBenutzer's passwort
                // argument cannot be null.
                _Passwort = StructuralObject.SetValidValue(value, false, "Passwort");
                ReportPropertyChanged("Passwort");
                PasswortChanged();
            }
        }
        private string _Passwort;
        partial void PasswortChanging(string value);
        partial void PasswortChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IstSuperUser
        {
            get
            {
                return _IstSuperUser;
            }
            set
            {
                IstSuperUserChanging(value);
                ReportPropertyChanging("IstSuperUser");
                // For bool, SetValidValue has no null case and returns the value unchanged; the
                // same holds for every bool property that follows.
                _IstSuperUser = StructuralObject.SetValidValue(value, "IstSuperUser");
                ReportPropertyChanged("IstSuperUser");
                IstSuperUserChanged();
            }
        }
        private bool _IstSuperUser;
        partial void IstSuperUserChanging(bool value);
        partial void IstSuperUserChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Buchen
        {
            get
            {
                return _Buchen;
            }
            set
            {
                // Each of these boolean setters raises its hooks and notifications on every
                // assignment, including an assignment of false over false.
                BuchenChanging(value);
                ReportPropertyChanging("Buchen");
                _Buchen = StructuralObject.SetValidValue(value, "Buchen");
                ReportPropertyChanged("Buchen");
                BuchenChanged();
            }
        }
        private bool _Buchen;
        partial void BuchenChanging(bool value);
        partial void BuchenChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Inventur
        {
            get
            {
                return _Inventur;
            }
            set
            {
                InventurChanging(value);
                ReportPropertyChanging("Inventur");
                _Inventur = StructuralObject.SetValidValue(value, "Inventur");
                ReportPropertyChanged("Inventur");
                InventurChanged();
            }
        }
        private bool _Inventur;
        partial void InventurChanging(bool value);
        partial void InventurChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Jahresabschluss
        {
            get
            {
                return _Jahresabschluss;
            }
            set
            {
                JahresabschlussChanging(value);
                ReportPropertyChanging("Jahresabschluss");
                _Jahresabschluss = StructuralObject.SetValidValue(value, "Jahresabschluss");
                ReportPropertyChanged("Jahresabschluss");
                JahresabschlussChanged();
            }
        }
        private bool _Jahresabschluss;
        partial void JahresabschlussChanging(bool value);
        partial void JahresabschlussChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Suchtmittel
        {
            get
            {
                return _Suchtmittel;
            }
            set
            {
                SuchtmittelChanging(value);
                ReportPropertyChanging("Suchtmittel");
                _Suchtmittel = StructuralObject.SetValidValue(value, "Suchtmittel");
                ReportPropertyChanged("Suchtmittel");
                SuchtmittelChanged();
            }
        }
        private bool _Suchtmittel;
        partial void SuchtmittelChanging(bool value);
        partial void SuchtmittelChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool GeschaeftsPartner
        {
            get
            {
                return _GeschaeftsPartner;
            }
            set
            {
                GeschaeftsPartnerChanging(value);
                ReportPropertyChanging("GeschaeftsPartner");
                _GeschaeftsPartner = StructuralObject.SetValidValue(value, "GeschaeftsPartner");
                ReportPropertyChanged("GeschaeftsPartner");
                GeschaeftsPartnerChanged();
            }
        }
        private bool _GeschaeftsPartner;
        partial void GeschaeftsPartnerChanging(bool value);
        partial void GeschaeftsPartnerChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool istDeaktiviert
        {
            get
            {
                return _istDeaktiviert;
            }
            set
            {
                // The hook names begin with lowercase istDeaktiviert because they follow the
                // property name exactly, so an implementation in another partial part must use the
                // same spelling.
                istDeaktiviertChanging(value);
                ReportPropertyChanging("istDeaktiviert");
                _istDeaktiviert = StructuralObject.SetValidValue(value, "istDeaktiviert");
                ReportPropertyChanged("istDeaktiviert");
                istDeaktiviertChanged();
            }
        }
        private bool _istDeaktiviert;
        partial void istDeaktiviertChanging(bool value);
        partial void istDeaktiviertChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> AngelegtAm
        {
            get
            {
                return _AngelegtAm;
            }
            set
            {
                AngelegtAmChanging(value);
                ReportPropertyChanging("AngelegtAm");
                // The Nullable<DateTime> overload accepts null, and CreateBenutzer never sets this
                // property, so it stays null until assigned.
                _AngelegtAm = StructuralObject.SetValidValue(value, "AngelegtAm");
                ReportPropertyChanged("AngelegtAm");
                AngelegtAmChanged();
            }
        }
        private Nullable<global::System.DateTime> _AngelegtAm;
        partial void AngelegtAmChanging(Nullable<global::System.DateTime> value);
        partial void AngelegtAmChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte[] LastChanged
        {
            get
            {
                // Unlike the other getters here, this one returns the field through
                // StructuralObject.GetValidValue instead of returning it directly.
                return StructuralObject.GetValidValue(_LastChanged);
            }
            set
            {
                LastChangedChanging(value);
                ReportPropertyChanging("LastChanged");
                // This setter passes true for isNullable, so a null array is stored without an
                // exception.
                _LastChanged = StructuralObject.SetValidValue(value, true, "LastChanged");
                ReportPropertyChanged("LastChanged");
                LastChangedChanged();
            }
        }
        private byte[] _LastChanged;
        partial void LastChangedChanging(byte[] value);
        partial void LastChangedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Titel
        {
            get
            {
                return _Titel;
            }
            set
            {
                TitelChanging(value);
                ReportPropertyChanging("Titel");
                // Titel is a nullable string, so null passes through SetValidValue unchanged.
                _Titel = StructuralObject.SetValidValue(value, true, "Titel");
                ReportPropertyChanged("Titel");
                TitelChanged();
            }
        }
        private string _Titel;
        partial void TitelChanging(string value);
        partial void TitelChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Salt
        {
            get
            {
                return _Salt;
            }
            set
            {
                SaltChanging(value);
                ReportPropertyChanging("Salt");
                // Salt is a nullable string that CreateBenutzer does not set, so reading it on a
                // fresh entity yields null.
                _Salt = StructuralObject.SetValidValue(value, true, "Salt");
                ReportPropertyChanged("Salt");
                SaltChanged();
            }
        }
        private string _Salt;
        partial void SaltChanging(string value);
        partial void SaltChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Signieren
        {
            get
            {
                return _Signieren;
            }
            set
            {
                SignierenChanging(value);
                ReportPropertyChanging("Signieren");
                // This required bool is supplied as the last argument of CreateBenutzer.
                _Signieren = StructuralObject.SetValidValue(value, "Signieren");
                ReportPropertyChanged("Signieren");
                SignierenChanged();
            }
        }
        private bool _Signieren;
        partial void SignierenChanging(bool value);
        partial void SignierenChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string LastLoginWithVersion
        {
            get
            {
                return _LastLoginWithVersion;
            }
            set
            {
                LastLoginWithVersionChanging(value);
                ReportPropertyChanging("LastLoginWithVersion");
                // This nullable string is not set by the factory and is null until assigned.
                _LastLoginWithVersion = StructuralObject.SetValidValue(value, true, "LastLoginWithVersion");
                ReportPropertyChanged("LastLoginWithVersion");
                LastLoginWithVersionChanged();
            }
        }
        private string _LastLoginWithVersion;
        partial void LastLoginWithVersionChanging(string value);
        partial void LastLoginWithVersionChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Sig_Erfas__690797E6", "Beleg")]
        public EntityCollection<Beleg> Beleg
        {
            get
            {
                // The getter asks the RelationshipManager for the collection of the named
                // association and the target role "Beleg". The full name here carries the
                // TORVANORModel prefix, while the attribute above lists namespace and name
                // separately; both must name the same association.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Sig_Erfas__690797E6", "Beleg");
            }
            set
            {
                // A null assignment is ignored, so this setter cannot clear the collection; a
                // non-null collection is handed to InitializeRelatedCollection to bind it to this
                // entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Sig_Erfas__690797E6", "Beleg", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Beleg__Sig_Signa__69FBBC1F", "Beleg")]
        public EntityCollection<Beleg> Beleg1
        {
            get
            {
                // This uses the same target type and role as Beleg but a different association, so
                // the two collections hold Beleg rows linked through different foreign keys.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Sig_Signa__69FBBC1F", "Beleg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Beleg>("TORVANORModel.FK__Beleg__Sig_Signa__69FBBC1F", "Beleg", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Sig_Er__70A8B9AE", "Position")]
        public EntityCollection<Position> Position
        {
            get
            {
                // Position and Position1 follow the same pairing as Beleg and Beleg1: one target
                // type reached through two separate associations.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("TORVANORModel.FK__Position__Sig_Er__70A8B9AE", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("TORVANORModel.FK__Position__Sig_Er__70A8B9AE", "Position", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Sig_Si__719CDDE7", "Position")]
        public EntityCollection<Position> Position1
        {
            get
            {
                // The association name here differs from Position's; exchanging the two strings
                // would make each property return the other's rows.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Position>("TORVANORModel.FK__Position__Sig_Si__719CDDE7", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Position>("TORVANORModel.FK__Position__Sig_Si__719CDDE7", "Position", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Abschluss__Sig_E__6A30C649", "Abschluss")]
        public EntityCollection<Abschluss> Abschluss
        {
            get
            {
                // Abschluss and Abschluss1 form the third such pair. GetRelatedCollection returns
                // a collection object rather than null, and that collection is empty when nothing
                // is related or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Abschluss>("TORVANORModel.FK__Abschluss__Sig_E__6A30C649", "Abschluss");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Abschluss>("TORVANORModel.FK__Abschluss__Sig_E__6A30C649", "Abschluss", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Abschluss__Sig_S__6B24EA82", "Abschluss")]
        public EntityCollection<Abschluss> Abschluss1
        {
            get
            {
                // This is the second association to Abschluss, read and bound the same way as
                // Abschluss.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Abschluss>("TORVANORModel.FK__Abschluss__Sig_S__6B24EA82", "Abschluss");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Abschluss>("TORVANORModel.FK__Abschluss__Sig_S__6B24EA82", "Abschluss", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Benut__4A4E069C", "DokumentZuordnung")]
        public DokumentZuordnung DokumentZuordnung
        {
            get
            {
                // This is a single-valued reference, so the getter returns the related entity, or
                // null when there is none or it has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "DokumentZuordnung").Value;
            }
            // Assigning sets the reference's Value, so null removes the relationship and a
            // non-null entity replaces any previous one.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "DokumentZuordnung").Value = value;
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
                // This property exposes the EntityReference itself, for example to call Load or
                // check IsLoaded, whereas DokumentZuordnung only returns its Value; both must use
                // the same association and role names.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "DokumentZuordnung");
            }
            set
            {
                // As with the collections, null is ignored and a non-null reference is bound
                // through InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentZuordnung>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "DokumentZuordnung", value);
                }
            }
        }

        #endregion
        /// <summary>
        /// Compares the lower-cased BenutzerName with "superuser": "SuperUser" and "SUPERUSER"
        /// yield true, while "superuser2" yields false. It throws a NullReferenceException while
        /// BenutzerName is still null, as on a new Benutzer() before the name is set. It has no Edm
        /// or DataMember attribute, so the model and DataContract serialization ignore it.
        /// </summary>
        public bool IsHardcodedSuperUser => this.BenutzerName.ToLower().Equals("superuser");
    }
}
