namespace DAL
{
using System;
    using System.Data.EntityClient;
    using System.Data.Objects.DataClasses;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    
    
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Parameter")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Parameter : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Parameter object.
        /// </summary>
        /// <param name="parameterNr">Initial value of the ParameterNr property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="strasse">Initial value of the Strasse property.</param>
        /// <param name="ort">Initial value of the Ort property.</param>
        /// <param name="lieferantenBelegDatum">Initial value of the LieferantenBelegDatum property.</param>
        /// <param name="kundenBelegDatum">Initial value of the KundenBelegDatum property.</param>
        /// <param name="entsorgungsBelegDatum">Initial value of the EntsorgungsBelegDatum property.</param>
        /// <param name="lieferantNr">Initial value of the LieferantNr property.</param>
        /// <param name="bemerkungAktiv">Initial value of the BemerkungAktiv property.</param>
        /// <param name="signaturAutomatisch">Initial value of the SignaturAutomatisch property.</param>
        /// <param name="signaturNachJederBuchung">Initial value of the SignaturNachJederBuchung property.</param>
        /// <param name="dokumentenArchiv">Initial value of the DokumentenArchiv property.</param>
        /// <param name="sentryEnabled">Initial value of the SentryEnabled property.</param>
        /// <param name="disableSGSchein">Initial value of the DisableSGSchein property.</param>
        /// <param name="dokumentenArchivPflicht">Initial value of the DokumentenArchivPflicht property.</param>
        /// <param name="anbruch">Initial value of the Anbruch property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        /// <param name="drameVanMandantId">Initial value of the DRAMEVANMandantId property.</param>
        /// <param name="aVSTNS">Initial value of the AVSTNS property.</param>
        /// <param name="disableAutoRotate">Initial value of the DisableAutoRotate property.</param>
        /// <param name="wawiTyp">Initial value of the WawiTyp property.</param>
        /// <param name="sicherungsstreckeAktiv">Initial value of the SicherungsstreckeAktiv property.</param>
        /// <param name="lagerstandsAnzeigeAuswahl">Initial value of the LagerstandsAnzeigeAuswahl property.</param>
        /// <param name="suchtmittelauswahlSortierung">Initial value of the SuchtmittelauswahlSortierung property.</param>
        /// <param name="suchtmittelauswahlDeaktivierte">Initial value of the SuchtmittelauswahlDeaktivierte property.</param>
        public static Parameter CreateParameter(global::System.Int32 parameterNr, global::System.String name, global::System.String strasse, global::System.String ort, global::System.Int32 lieferantenBelegDatum, global::System.Int32 kundenBelegDatum, global::System.Int32 entsorgungsBelegDatum, global::System.Int32 lieferantNr, global::System.Int32 bemerkungAktiv, global::System.Boolean signaturAutomatisch, global::System.Boolean signaturNachJederBuchung, global::System.Boolean dokumentenArchiv, global::System.Boolean sentryEnabled, global::System.Boolean disableSGSchein, global::System.Boolean dokumentenArchivPflicht, global::System.Int32 anbruch, global::System.Byte[] lastChanged, global::System.Int32 drameVanMandantId, global::System.String aVSTNS, global::System.Int32 disableAutoRotate, global::System.Int32 wawiTyp, global::System.Boolean sicherungsstreckeAktiv, global::System.Int32 lagerstandsAnzeigeAuswahl, global::System.Int32 suchtmittelauswahlSortierung, global::System.Int32 suchtmittelauswahlDeaktivierte)
        {
            Parameter parameter = new Parameter();
            parameter.ParameterNr = parameterNr;
            parameter.Name = name;
            parameter.Strasse = strasse;
            parameter.Ort = ort;
            parameter.LieferantenBelegDatum = lieferantenBelegDatum;
            parameter.KundenBelegDatum = kundenBelegDatum;
            parameter.EntsorgungsBelegDatum = entsorgungsBelegDatum;
            parameter.LieferantNr = lieferantNr;
            parameter.BemerkungAktiv = bemerkungAktiv;
            parameter.SignaturAutomatisch = signaturAutomatisch;
            parameter.SignaturNachJederBuchung = signaturNachJederBuchung;
            parameter.DokumentenArchiv = dokumentenArchiv;
            parameter.SentryEnabled = sentryEnabled;
            parameter.DisableSGSchein = disableSGSchein;
            parameter.DokumentenArchivPflicht = dokumentenArchivPflicht;
            parameter.Anbruch = anbruch;
            parameter.LastChanged = lastChanged;
            parameter.DRAMEVANMandantId = drameVanMandantId;
            parameter.AVSTNS = aVSTNS;
            parameter.DisableAutoRotate = disableAutoRotate;
            parameter.WawiTyp = wawiTyp;
            parameter.SicherungsstreckeAktiv = sicherungsstreckeAktiv;
            parameter.LagerstandsAnzeigeAuswahl = lagerstandsAnzeigeAuswahl;
            parameter.SuchtmittelauswahlSortierung = suchtmittelauswahlSortierung;
            parameter.SuchtmittelauswahlDeaktivierte = suchtmittelauswahlDeaktivierte;
            return parameter;
        }

        #endregion Factory Method
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int ParameterNr
        {
            get
            {
                return _ParameterNr;
            }
            set
            {
                if (_ParameterNr != value)
                {
                    OnParameterNrChanging(value);
                    ReportPropertyChanging("ParameterNr");
                    _ParameterNr = StructuralObject.SetValidValue(value, "ParameterNr");
                    ReportPropertyChanged("ParameterNr");
                    OnParameterNrChanged();
                }
            }
        }
        private int _ParameterNr;
        partial void OnParameterNrChanging(int value);
        partial void OnParameterNrChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Strasse
        {
            get
            {
                return _Strasse;
            }
            set
            {
                OnStrasseChanging(value);
                ReportPropertyChanging("Strasse");
                _Strasse = StructuralObject.SetValidValue(value, false, "Strasse");
                ReportPropertyChanged("Strasse");
                OnStrasseChanged();
            }
        }
        private string _Strasse;
        partial void OnStrasseChanging(string value);
        partial void OnStrasseChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Ort
        {
            get
            {
                return _Ort;
            }
            set
            {
                OnOrtChanging(value);
                ReportPropertyChanging("Ort");
                _Ort = StructuralObject.SetValidValue(value, false, "Ort");
                ReportPropertyChanged("Ort");
                OnOrtChanged();
            }
        }
        private string _Ort;
        partial void OnOrtChanging(string value);
        partial void OnOrtChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int LieferantenBelegDatum
        {
            get
            {
                return _LieferantenBelegDatum;
            }
            set
            {
                OnLieferantenBelegDatumChanging(value);
                ReportPropertyChanging("LieferantenBelegDatum");
                _LieferantenBelegDatum = StructuralObject.SetValidValue(value, "LieferantenBelegDatum");
                ReportPropertyChanged("LieferantenBelegDatum");
                OnLieferantenBelegDatumChanged();
            }
        }
        private int _LieferantenBelegDatum;
        partial void OnLieferantenBelegDatumChanging(int value);
        partial void OnLieferantenBelegDatumChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int KundenBelegDatum
        {
            get
            {
                return _KundenBelegDatum;
            }
            set
            {
                OnKundenBelegDatumChanging(value);
                ReportPropertyChanging("KundenBelegDatum");
                _KundenBelegDatum = StructuralObject.SetValidValue(value, "KundenBelegDatum");
                ReportPropertyChanged("KundenBelegDatum");
                OnKundenBelegDatumChanged();
            }
        }
        private int _KundenBelegDatum;
        partial void OnKundenBelegDatumChanging(int value);
        partial void OnKundenBelegDatumChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int EntsorgungsBelegDatum
        {
            get
            {
                return _EntsorgungsBelegDatum;
            }
            set
            {
                OnEntsorgungsBelegDatumChanging(value);
                ReportPropertyChanging("EntsorgungsBelegDatum");
                _EntsorgungsBelegDatum = StructuralObject.SetValidValue(value, "EntsorgungsBelegDatum");
                ReportPropertyChanged("EntsorgungsBelegDatum");
                OnEntsorgungsBelegDatumChanged();
            }
        }
        private int _EntsorgungsBelegDatum;
        partial void OnEntsorgungsBelegDatumChanging(int value);
        partial void OnEntsorgungsBelegDatumChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int LieferantNr
        {
            get
            {
                return _LieferantNr;
            }
            set
            {
                OnLieferantNrChanging(value);
                ReportPropertyChanging("LieferantNr");
                _LieferantNr = StructuralObject.SetValidValue(value, "LieferantNr");
                ReportPropertyChanged("LieferantNr");
                OnLieferantNrChanged();
            }
        }
        private int _LieferantNr;
        partial void OnLieferantNrChanging(int value);
        partial void OnLieferantNrChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int BemerkungAktiv
        {
            get
            {
                return _BemerkungAktiv;
            }
            set
            {
                OnBemerkungAktivChanging(value);
                ReportPropertyChanging("BemerkungAktiv");
                _BemerkungAktiv = StructuralObject.SetValidValue(value, "BemerkungAktiv");
                ReportPropertyChanged("BemerkungAktiv");
                OnBemerkungAktivChanged();
            }
        }
        private int _BemerkungAktiv;
        partial void OnBemerkungAktivChanging(int value);
        partial void OnBemerkungAktivChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Lizenz
        {
            get
            {
                return _Lizenz;
            }
            set
            {
                OnLizenzChanging(value);
                ReportPropertyChanging("Lizenz");
                _Lizenz = StructuralObject.SetValidValue(value, true, "Lizenz");
                ReportPropertyChanged("Lizenz");
                OnLizenzChanged();
            }
        }
        private string _Lizenz;
        partial void OnLizenzChanging(string value);
        partial void OnLizenzChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool SignaturAutomatisch
        {
            get
            {
                return _SignaturAutomatisch;
            }
            set
            {
                OnSignaturAutomatischChanging(value);
                ReportPropertyChanging("SignaturAutomatisch");
                _SignaturAutomatisch = StructuralObject.SetValidValue(value, "SignaturAutomatisch");
                ReportPropertyChanged("SignaturAutomatisch");
                OnSignaturAutomatischChanged();
            }
        }
        private bool _SignaturAutomatisch;
        partial void OnSignaturAutomatischChanging(bool value);
        partial void OnSignaturAutomatischChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool SignaturNachJederBuchung
        {
            get
            {
                return _SignaturNachJederBuchung;
            }
            set
            {
                OnSignaturNachJederBuchungChanging(value);
                ReportPropertyChanging("SignaturNachJederBuchung");
                _SignaturNachJederBuchung = StructuralObject.SetValidValue(value, "SignaturNachJederBuchung");
                ReportPropertyChanged("SignaturNachJederBuchung");
                OnSignaturNachJederBuchungChanged();
            }
        }
        private bool _SignaturNachJederBuchung;
        partial void OnSignaturNachJederBuchungChanging(bool value);
        partial void OnSignaturNachJederBuchungChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool DokumentenArchiv
        {
            get
            {
                return _DokumentenArchiv;
            }
            set
            {
                OnDokumentenArchivChanging(value);
                ReportPropertyChanging("DokumentenArchiv");
                _DokumentenArchiv = StructuralObject.SetValidValue(value, "DokumentenArchiv");
                ReportPropertyChanged("DokumentenArchiv");
                OnDokumentenArchivChanged();
            }
        }
        private bool _DokumentenArchiv;
        partial void OnDokumentenArchivChanging(bool value);
        partial void OnDokumentenArchivChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool SentryEnabled
        {
            get
            {
                return _SentryEnabled;
            }
            set
            {
                OnSentryEnabledChanging(value);
                ReportPropertyChanging("SentryEnabled");
                _SentryEnabled = StructuralObject.SetValidValue(value, "SentryEnabled");
                ReportPropertyChanged("SentryEnabled");
                OnSentryEnabledChanged();
            }
        }
        private bool _SentryEnabled;
        partial void OnSentryEnabledChanging(bool value);
        partial void OnSentryEnabledChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool DisableSGSchein
        {
            get
            {
                return _DisableSGSchein;
            }
            set
            {
                OnDisableSGScheinChanging(value);
                ReportPropertyChanging("DisableSGSchein");
                _DisableSGSchein = StructuralObject.SetValidValue(value, "DisableSGSchein");
                ReportPropertyChanged("DisableSGSchein");
                OnDisableSGScheinChanged();
            }
        }
        private bool _DisableSGSchein;
        partial void OnDisableSGScheinChanging(bool value);
        partial void OnDisableSGScheinChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool DokumentenArchivPflicht
        {
            get
            {
                return _DokumentenArchivPflicht;
            }
            set
            {
                OnDokumentenArchivPflichtChanging(value);
                ReportPropertyChanging("DokumentenArchivPflicht");
                _DokumentenArchivPflicht = StructuralObject.SetValidValue(value, "DokumentenArchivPflicht");
                ReportPropertyChanged("DokumentenArchivPflicht");
                OnDokumentenArchivPflichtChanged();
            }
        }
        private bool _DokumentenArchivPflicht;
        partial void OnDokumentenArchivPflichtChanging(bool value);
        partial void OnDokumentenArchivPflichtChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Anbruch
        {
            get
            {
                return _Anbruch;
            }
            set
            {
                OnAnbruchChanging(value);
                ReportPropertyChanging("Anbruch");
                _Anbruch = StructuralObject.SetValidValue(value, "Anbruch");
                ReportPropertyChanged("Anbruch");
                OnAnbruchChanged();
            }
        }
        private int _Anbruch;
        partial void OnAnbruchChanging(int value);
        partial void OnAnbruchChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ImportVerzeichnis
        {
            get
            {
                return _ImportVerzeichnis;
            }
            set
            {
                OnImportVerzeichnisChanging(value);
                ReportPropertyChanging("ImportVerzeichnis");
                _ImportVerzeichnis = StructuralObject.SetValidValue(value, true, "ImportVerzeichnis");
                ReportPropertyChanged("ImportVerzeichnis");
                OnImportVerzeichnisChanged();
            }
        }
        private string _ImportVerzeichnis;
        partial void OnImportVerzeichnisChanging(string value);
        partial void OnImportVerzeichnisChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ImportVerzeichnisBackup
        {
            get
            {
                return _ImportVerzeichnisBackup;
            }
            set
            {
                OnImportVerzeichnisBackupChanging(value);
                ReportPropertyChanging("ImportVerzeichnisBackup");
                _ImportVerzeichnisBackup = StructuralObject.SetValidValue(value, true, "ImportVerzeichnisBackup");
                ReportPropertyChanged("ImportVerzeichnisBackup");
                OnImportVerzeichnisBackupChanged();
            }
        }
        private string _ImportVerzeichnisBackup;
        partial void OnImportVerzeichnisBackupChanging(string value);
        partial void OnImportVerzeichnisBackupChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebserviceURL
        {
            get
            {
                return _WebserviceURL;
            }
            set
            {
                OnWebserviceURLChanging(value);
                ReportPropertyChanging("WebserviceURL");
                _WebserviceURL = StructuralObject.SetValidValue(value, true, "WebserviceURL");
                ReportPropertyChanged("WebserviceURL");
                OnWebserviceURLChanged();
            }
        }
        private string _WebserviceURL;
        partial void OnWebserviceURLChanging(string value);
        partial void OnWebserviceURLChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebserviceUser
        {
            get
            {
                return _WebserviceUser;
            }
            set
            {
                OnWebserviceUserChanging(value);
                ReportPropertyChanging("WebserviceUser");
                _WebserviceUser = StructuralObject.SetValidValue(value, true, "WebserviceUser");
                ReportPropertyChanged("WebserviceUser");
                OnWebserviceUserChanged();
            }
        }
        private string _WebserviceUser;
        partial void OnWebserviceUserChanging(string value);
        partial void OnWebserviceUserChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebservicePassword
        {
            get
            {
                return _WebservicePassword;
            }
            set
            {
                OnWebservicePasswordChanging(value);
                ReportPropertyChanging("WebservicePassword");
                _WebservicePassword = StructuralObject.SetValidValue(value, true, "WebservicePassword");
                ReportPropertyChanged("WebservicePassword");
                OnWebservicePasswordChanged();
            }
        }
        private string _WebservicePassword;
        partial void OnWebservicePasswordChanging(string value);
        partial void OnWebservicePasswordChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string WebserviceIDF
        {
            get
            {
                return _WebserviceIDF;
            }
            set
            {
                OnWebserviceIDFChanging(value);
                ReportPropertyChanging("WebserviceIDF");
                _WebserviceIDF = StructuralObject.SetValidValue(value, true, "WebserviceIDF");
                ReportPropertyChanged("WebserviceIDF");
                OnWebserviceIDFChanged();
            }
        }
        private string _WebserviceIDF;
        partial void OnWebserviceIDFChanging(string value);
        partial void OnWebserviceIDFChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string StammURL
        {
            get
            {
                return _StammURL;
            }
            set
            {
                OnStammURLChanging(value);
                ReportPropertyChanging("StammURL");
                _StammURL = StructuralObject.SetValidValue(value, true, "StammURL");
                ReportPropertyChanged("StammURL");
                OnStammURLChanged();
            }
        }
        private string _StammURL;
        partial void OnStammURLChanging(string value);
        partial void OnStammURLChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte[] LastChanged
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
        private byte[] _LastChanged;
        partial void OnLastChangedChanging(byte[] value);
        partial void OnLastChangedChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string BackupPath
        {
            get
            {
                return _BackupPath;
            }
            set
            {
                OnBackupPathChanging(value);
                ReportPropertyChanging("BackupPath");
                _BackupPath = StructuralObject.SetValidValue(value, true, "BackupPath");
                ReportPropertyChanged("BackupPath");
                OnBackupPathChanged();
            }
        }
        private string _BackupPath;
        partial void OnBackupPathChanging(string value);
        partial void OnBackupPathChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> BackupTime
        {
            get
            {
                return _BackupTime;
            }
            set
            {
                OnBackupTimeChanging(value);
                ReportPropertyChanging("BackupTime");
                _BackupTime = StructuralObject.SetValidValue(value, "BackupTime");
                ReportPropertyChanged("BackupTime");
                OnBackupTimeChanged();
            }
        }
        private Nullable<global::System.DateTime> _BackupTime;
        partial void OnBackupTimeChanging(Nullable<global::System.DateTime> value);
        partial void OnBackupTimeChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> BackupGenerations
        {
            get
            {
                return _BackupGenerations;
            }
            set
            {
                OnBackupGenerationsChanging(value);
                ReportPropertyChanging("BackupGenerations");
                _BackupGenerations = StructuralObject.SetValidValue(value, "BackupGenerations");
                ReportPropertyChanged("BackupGenerations");
                OnBackupGenerationsChanged();
            }
        }
        private Nullable<global::System.Int32> _BackupGenerations;
        partial void OnBackupGenerationsChanging(Nullable<global::System.Int32> value);
        partial void OnBackupGenerationsChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int DRAMEVANMandantId
        {
            get
            {
                return _DRAMEVANMandantId;
            }
            set
            {
                OnDRAMEVANMandantIdChanging(value);
                ReportPropertyChanging("DRAMEVANMandantId");
                _DRAMEVANMandantId = StructuralObject.SetValidValue(value, "DRAMEVANMandantId");
                ReportPropertyChanged("DRAMEVANMandantId");
                OnDRAMEVANMandantIdChanged();
            }
        }
        private int _DRAMEVANMandantId;
        partial void OnDRAMEVANMandantIdChanging(int value);
        partial void OnDRAMEVANMandantIdChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string AVSTNS
        {
            get
            {
                return _AVSTNS;
            }
            set
            {
                OnAVSTNSChanging(value);
                ReportPropertyChanging("AVSTNS");
                _AVSTNS = StructuralObject.SetValidValue(value, false, "AVSTNS");
                ReportPropertyChanged("AVSTNS");
                OnAVSTNSChanged();
            }
        }
        private string _AVSTNS;
        partial void OnAVSTNSChanging(string value);
        partial void OnAVSTNSChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int DisableAutoRotate
        {
            get
            {
                return _DisableAutoRotate;
            }
            set
            {
                OnDisableAutoRotateChanging(value);
                ReportPropertyChanging("DisableAutoRotate");
                _DisableAutoRotate = StructuralObject.SetValidValue(value, "DisableAutoRotate");
                ReportPropertyChanged("DisableAutoRotate");
                OnDisableAutoRotateChanged();
            }
        }
        private int _DisableAutoRotate;
        partial void OnDisableAutoRotateChanging(int value);
        partial void OnDisableAutoRotateChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int WawiTyp
        {
            get
            {
                return _WawiTyp;
            }
            set
            {
                OnWawiTypChanging(value);
                ReportPropertyChanging("WawiTyp");
                _WawiTyp = StructuralObject.SetValidValue(value, "WawiTyp");
                ReportPropertyChanged("WawiTyp");
                OnWawiTypChanged();
            }
        }
        private int _WawiTyp;
        partial void OnWawiTypChanging(int value);
        partial void OnWawiTypChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool SicherungsstreckeAktiv
        {
            get
            {
                return _SicherungsstreckeAktiv;
            }
            set
            {
                OnSicherungsstreckeAktivChanging(value);
                ReportPropertyChanging("SicherungsstreckeAktiv");
                _SicherungsstreckeAktiv = StructuralObject.SetValidValue(value, "SicherungsstreckeAktiv");
                ReportPropertyChanged("SicherungsstreckeAktiv");
                OnSicherungsstreckeAktivChanged();
            }
        }
        private bool _SicherungsstreckeAktiv;
        partial void OnSicherungsstreckeAktivChanging(bool value);
        partial void OnSicherungsstreckeAktivChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SicherungsstreckePfad
        {
            get
            {
                return _SicherungsstreckePfad;
            }
            set
            {
                OnSicherungsstreckePfadChanging(value);
                ReportPropertyChanging("SicherungsstreckePfad");
                _SicherungsstreckePfad = StructuralObject.SetValidValue(value, true, "SicherungsstreckePfad");
                ReportPropertyChanged("SicherungsstreckePfad");
                OnSicherungsstreckePfadChanged();
            }
        }
        private string _SicherungsstreckePfad;
        partial void OnSicherungsstreckePfadChanging(string value);
        partial void OnSicherungsstreckePfadChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SicherungsstreckeBenutzer
        {
            get
            {
                return _SicherungsstreckeBenutzer;
            }
            set
            {
                OnSicherungsstreckeBenutzerChanging(value);
                ReportPropertyChanging("SicherungsstreckeBenutzer");
                _SicherungsstreckeBenutzer = StructuralObject.SetValidValue(value, true, "SicherungsstreckeBenutzer");
                ReportPropertyChanged("SicherungsstreckeBenutzer");
                OnSicherungsstreckeBenutzerChanged();
            }
        }
        private string _SicherungsstreckeBenutzer;
        partial void OnSicherungsstreckeBenutzerChanging(string value);
        partial void OnSicherungsstreckeBenutzerChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SicherungsstreckeKennwort
        {
            get
            {
                return _SicherungsstreckeKennwort;
            }
            set
            {
                OnSicherungsstreckeKennwortChanging(value);
                ReportPropertyChanging("SicherungsstreckeKennwort");
                _SicherungsstreckeKennwort = StructuralObject.SetValidValue(value, true, "SicherungsstreckeKennwort");
                ReportPropertyChanged("SicherungsstreckeKennwort");
                OnSicherungsstreckeKennwortChanged();
            }
        }
        private string _SicherungsstreckeKennwort;
        partial void OnSicherungsstreckeKennwortChanging(string value);
        partial void OnSicherungsstreckeKennwortChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int LagerstandsAnzeigeAuswahl
        {
            get
            {
                return _LagerstandsAnzeigeAuswahl;
            }
            set
            {
                OnLagerstandsAnzeigeAuswahlChanging(value);
                ReportPropertyChanging("LagerstandsAnzeigeAuswahl");
                _LagerstandsAnzeigeAuswahl = StructuralObject.SetValidValue(value, "LagerstandsAnzeigeAuswahl");
                ReportPropertyChanged("LagerstandsAnzeigeAuswahl");
                OnLagerstandsAnzeigeAuswahlChanged();
            }
        }
        private int _LagerstandsAnzeigeAuswahl;
        partial void OnLagerstandsAnzeigeAuswahlChanging(int value);
        partial void OnLagerstandsAnzeigeAuswahlChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int SuchtmittelauswahlSortierung
        {
            get
            {
                return _SuchtmittelauswahlSortierung;
            }
            set
            {
                OnSuchtmittelauswahlSortierungChanging(value);
                ReportPropertyChanging("SuchtmittelauswahlSortierung");
                _SuchtmittelauswahlSortierung = StructuralObject.SetValidValue(value, "SuchtmittelauswahlSortierung");
                ReportPropertyChanged("SuchtmittelauswahlSortierung");
                OnSuchtmittelauswahlSortierungChanged();
            }
        }
        private int _SuchtmittelauswahlSortierung;
        partial void OnSuchtmittelauswahlSortierungChanging(int value);
        partial void OnSuchtmittelauswahlSortierungChanged();

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int SuchtmittelauswahlDeaktivierte
        {
            get
            {
                return _SuchtmittelauswahlDeaktivierte;
            }
            set
            {
                OnSuchtmittelauswahlDeaktivierteChanging(value);
                ReportPropertyChanging("SuchtmittelauswahlDeaktivierte");
                _SuchtmittelauswahlDeaktivierte = StructuralObject.SetValidValue(value, "SuchtmittelauswahlDeaktivierte");
                ReportPropertyChanged("SuchtmittelauswahlDeaktivierte");
                OnSuchtmittelauswahlDeaktivierteChanged();
            }
        }
        private int _SuchtmittelauswahlDeaktivierte;
        partial void OnSuchtmittelauswahlDeaktivierteChanging(int value);
        partial void OnSuchtmittelauswahlDeaktivierteChanged();

        #endregion Primitive Properties

        #region Non E/R-Defined

        public bool Signatur { get { return true; } }

        #endregion Non E/R-Defined
    }
}
