/*
 * Represents one row of the TORVANORModel "DatendienstInfo" entity set as an Entity Framework
 * EntityObject with scalar properties only. Each setter runs a partial On...Changing hook,
 * ReportPropertyChanging, StructuralObject.SetValidValue, ReportPropertyChanged and an
 * On...Changed hook, so a tracking ObjectContext sees every change. CreateDatendienstInfo assigns
 * each non-nullable property and leaves Dateiversion and Status null.
 */
namespace DAL
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityType(NamespaceName="TORVANORModel", Name="DatendienstInfo")]
    public partial class DatendienstInfo : EntityObject
    {
        /// <summary>
        /// Create a new DatendienstInfo object.
        /// </summary>
        /// <param name="datendienstInfoId">Initial value of the DatendienstInfoId property.</param>
        /// <param name="typ">Initial value of the Typ property.</param>
        /// <param name="datum">Initial value of the Datum property.</param>
        /// <param name="einspieldatum">Initial value of the Einspieldatum property.</param>
        /// <param name="quelle">Initial value of the Quelle property.</param>
        /// <param name="success">Initial value of the Success property.</param>
        public static DatendienstInfo CreateDatendienstInfo(int datendienstInfoId, int typ, global::System.DateTime datum, global::System.DateTime einspieldatum, int quelle, bool success)
        {
            // The new entity is detached from any context; adding it to one is left to the caller.
            DatendienstInfo datendienstInfo = new DatendienstInfo();
            // A datendienstInfoId of 0 equals the field default, so the key setter's equality
            // check skips it and no hooks run.
            datendienstInfo.DatendienstInfoId = datendienstInfoId;
            datendienstInfo.Typ = typ;
            // DateTime is a value type, so Datum and Einspieldatum always hold a value; on a bare
            // new DatendienstInfo() they read as DateTime.MinValue until assigned.
            datendienstInfo.Datum = datum;
            datendienstInfo.Einspieldatum = einspieldatum;
            // Typ and Quelle are plain ints, and SetValidValue stores them as given.
            datendienstInfo.Quelle = quelle;
            datendienstInfo.Success = success;
            // Dateiversion and Status are not parameters of the factory and remain null.
            return datendienstInfo;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int DatendienstInfoId
        {
            get
            {
                return _DatendienstInfoId;
            }
            set
            {
                // Only a changed key runs the notifications; for an entity a context already
                // tracks, the Entity Framework does not allow the key to change and throws.
                if (_DatendienstInfoId != value)
                {
                    // These hooks carry the On prefix, unlike those in Benutzer, so an
                    // implementing partial part must follow this naming.
                    OnDatendienstInfoIdChanging(value);
                    ReportPropertyChanging("DatendienstInfoId");
                    _DatendienstInfoId = StructuralObject.SetValidValue(value, "DatendienstInfoId");
                    ReportPropertyChanged("DatendienstInfoId");
                    OnDatendienstInfoIdChanged();
                }
            }
        }
        /// <summary>
        /// The field defaults to 0 until the key is assigned.
        /// </summary>
        private int _DatendienstInfoId;
        partial void OnDatendienstInfoIdChanging(int value);
        partial void OnDatendienstInfoIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Typ
        {
            get
            {
                return _Typ;
            }
            set
            {
                OnTypChanging(value);
                ReportPropertyChanging("Typ");
                _Typ = StructuralObject.SetValidValue(value, "Typ");
                ReportPropertyChanged("Typ");
                OnTypChanged();
            }
        }
        private int _Typ;
        partial void OnTypChanging(int value);
        partial void OnTypChanged();
    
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
                OnDatumChanging(value);
                ReportPropertyChanging("Datum");
                // For DateTime, SetValidValue has no null case and stores the value as given.
                _Datum = StructuralObject.SetValidValue(value, "Datum");
                ReportPropertyChanged("Datum");
                OnDatumChanged();
            }
        }
        private global::System.DateTime _Datum;
        partial void OnDatumChanging(global::System.DateTime value);
        partial void OnDatumChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Dateiversion
        {
            get
            {
                return _Dateiversion;
            }
            set
            {
                OnDateiversionChanging(value);
                ReportPropertyChanging("Dateiversion");
                // Here isNullable is true, so null is accepted and stored.
                _Dateiversion = StructuralObject.SetValidValue(value, true, "Dateiversion");
                ReportPropertyChanged("Dateiversion");
                OnDateiversionChanged();
            }
        }
        private string _Dateiversion;
        partial void OnDateiversionChanging(string value);
        partial void OnDateiversionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Einspieldatum
        {
            get
            {
                return _Einspieldatum;
            }
            set
            {
                OnEinspieldatumChanging(value);
                ReportPropertyChanging("Einspieldatum");
                // Handled the same way as Datum; the factory requires this value as well.
                _Einspieldatum = StructuralObject.SetValidValue(value, "Einspieldatum");
                ReportPropertyChanged("Einspieldatum");
                OnEinspieldatumChanged();
            }
        }
        private global::System.DateTime _Einspieldatum;
        partial void OnEinspieldatumChanging(global::System.DateTime value);
        partial void OnEinspieldatumChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Quelle
        {
            get
            {
                return _Quelle;
            }
            set
            {
                OnQuelleChanging(value);
                ReportPropertyChanging("Quelle");
                _Quelle = StructuralObject.SetValidValue(value, "Quelle");
                ReportPropertyChanged("Quelle");
                OnQuelleChanged();
            }
        }
        private int _Quelle;
        partial void OnQuelleChanging(int value);
        partial void OnQuelleChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Success
        {
            get
            {
                return _Success;
            }
            set
            {
                OnSuccessChanging(value);
                ReportPropertyChanging("Success");
                // This non-nullable bool is required by the factory, and every assignment raises
                // the notifications even when the value is unchanged.
                _Success = StructuralObject.SetValidValue(value, "Success");
                ReportPropertyChanged("Success");
                OnSuccessChanged();
            }
        }
        private bool _Success;
        partial void OnSuccessChanging(bool value);
        partial void OnSuccessChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                OnStatusChanging(value);
                ReportPropertyChanging("Status");
                // Nullable like Dateiversion, and the factory leaves it null.
                _Status = StructuralObject.SetValidValue(value, true, "Status");
                ReportPropertyChanged("Status");
                OnStatusChanged();
            }
        }
        private string _Status;
        partial void OnStatusChanging(string value);
        partial void OnStatusChanged();

        #endregion

    }
}
