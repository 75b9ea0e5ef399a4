using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Objects;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Transactions;
using System.Data;  
using System.Data.Objects;
using System.Data.EntityClient;
using System.Data.SqlClient;
namespace DAL
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="StaerkeStueck")]
    [DataContract(IsReference=true)]
    [Serializable()]
    public partial class StaerkeStueck : EntityObject, IComparable<global::DAL.StaerkeStueck>
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new StaerkeStueck object.
        /// </summary>
        /// <param name="staerkeStueckNr">Initial value of the StaerkeStueckNr property.</param>
        /// <param name="hatStueckZahl">Initial value of the HatStueckZahl property.</param>
        /// <param name="staerkeNr">Initial value of the StaerkeNr property.</param>
        /// <param name="istAktiv">Initial value of the IstAktiv property.</param>
        /// <param name="istNurAnbruch">Initial value of the IstNurAnbruch property.</param>
        /// <param name="istBestellbar">Initial value of the IstBestellbar property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static StaerkeStueck CreateStaerkeStueck(global::System.Int32 staerkeStueckNr, global::System.Boolean hatStueckZahl, global::System.Int32 staerkeNr, global::System.Boolean istAktiv, global::System.Boolean istNurAnbruch, global::System.Boolean istBestellbar, global::System.Byte[] lastChanged)
        {
            StaerkeStueck staerkeStueck = new StaerkeStueck();
            staerkeStueck.StaerkeStueckNr = staerkeStueckNr;
            staerkeStueck.HatStueckZahl = hatStueckZahl;
            staerkeStueck.StaerkeNr = staerkeNr;
            staerkeStueck.IstAktiv = istAktiv;
            staerkeStueck.IstNurAnbruch = istNurAnbruch;
            staerkeStueck.IstBestellbar = istBestellbar;
            staerkeStueck.LastChanged = lastChanged;
            return staerkeStueck;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 StaerkeStueckNr
        {
            get
            {
                return _StaerkeStueckNr;
            }
            set
            {
                if (_StaerkeStueckNr != value)
                {
                    OnStaerkeStueckNrChanging(value);
                    ReportPropertyChanging("StaerkeStueckNr");
                    _StaerkeStueckNr = StructuralObject.SetValidValue(value, "StaerkeStueckNr");
                    ReportPropertyChanged("StaerkeStueckNr");
                    OnStaerkeStueckNrChanged();
                }
            }
        }
        private global::System.Int32 _StaerkeStueckNr;
        partial void OnStaerkeStueckNrChanging(global::System.Int32 value);
        partial void OnStaerkeStueckNrChanged();
    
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean HatStueckZahl
        {
            get
            {
                return _HatStueckZahl;
            }
            set
            {
                OnHatStueckZahlChanging(value);
                ReportPropertyChanging("HatStueckZahl");
                _HatStueckZahl = StructuralObject.SetValidValue(value, "HatStueckZahl");
                ReportPropertyChanged("HatStueckZahl");
                OnHatStueckZahlChanged();
            }
        }
        private global::System.Boolean _HatStueckZahl;
        partial void OnHatStueckZahlChanging(global::System.Boolean value);
        partial void OnHatStueckZahlChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> StueckZahl
        {
            get
            {
                return _StueckZahl;
            }
            set
            {
                OnStueckZahlChanging(value);
                ReportPropertyChanging("StueckZahl");
                _StueckZahl = StructuralObject.SetValidValue(value, "StueckZahl");
                ReportPropertyChanged("StueckZahl");
                OnStueckZahlChanged();
            }
        }
        private Nullable<global::System.Int32> _StueckZahl;
        partial void OnStueckZahlChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnStueckZahlChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String Staerke
        {
            get
            {
                return _Staerke;
            }
            set
            {
                OnStaerkeChanging(value);
                ReportPropertyChanging("Staerke");
                _Staerke = StructuralObject.SetValidValue(value, true, "Staerke");
                ReportPropertyChanged("Staerke");
                OnStaerkeChanged();
            }
        }
        private global::System.String _Staerke;
        partial void OnStaerkeChanging(global::System.String value);
        partial void OnStaerkeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Int32 StaerkeNr
        {
            get
            {
                return _StaerkeNr;
            }
            set
            {
                OnStaerkeNrChanging(value);
                ReportPropertyChanging("StaerkeNr");
                _StaerkeNr = StructuralObject.SetValidValue(value, "StaerkeNr");
                ReportPropertyChanged("StaerkeNr");
                OnStaerkeNrChanged();
            }
        }
        private global::System.Int32 _StaerkeNr;
        partial void OnStaerkeNrChanging(global::System.Int32 value);
        partial void OnStaerkeNrChanged();
    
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
        public global::System.Boolean IstNurAnbruch
        {
            get
            {
                return _IstNurAnbruch;
            }
            set
            {
                OnIstNurAnbruchChanging(value);
                ReportPropertyChanging("IstNurAnbruch");
                _IstNurAnbruch = StructuralObject.SetValidValue(value, "IstNurAnbruch");
                ReportPropertyChanged("IstNurAnbruch");
                OnIstNurAnbruchChanged();
            }
        }
        private global::System.Boolean _IstNurAnbruch;
        partial void OnIstNurAnbruchChanging(global::System.Boolean value);
        partial void OnIstNurAnbruchChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Boolean IstBestellbar
        {
            get
            {
                return _IstBestellbar;
            }
            set
            {
                OnIstBestellbarChanging(value);
                ReportPropertyChanging("IstBestellbar");
                _IstBestellbar = StructuralObject.SetValidValue(value, "IstBestellbar");
                ReportPropertyChanged("IstBestellbar");
                OnIstBestellbarChanged();
            }
        }
        private global::System.Boolean _IstBestellbar;
        partial void OnIstBestellbarChanging(global::System.Boolean value);
        partial void OnIstBestellbarChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.String StaerkeDisplay
        {
            get
            {
                return _StaerkeDisplay;
            }
            set
            {
                OnStaerkeDisplayChanging(value);
                ReportPropertyChanging("StaerkeDisplay");
                _StaerkeDisplay = StructuralObject.SetValidValue(value, true, "StaerkeDisplay");
                ReportPropertyChanged("StaerkeDisplay");
                OnStaerkeDisplayChanged();
            }
        }
        private global::System.String _StaerkeDisplay;
        partial void OnStaerkeDisplayChanging(global::System.String value);
        partial void OnStaerkeDisplayChanged();
    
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
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public global::System.Nullable<global::System.Int32> AltbestandKey
        {
            get
            {
                return _AltbestandKey;
            }
            set
            {
                OnAltbestandKeyChanging(value);
                ReportPropertyChanging("AltbestandKey");
                _AltbestandKey = StructuralObject.SetValidValue(value, "AltbestandKey");
                ReportPropertyChanged("AltbestandKey");
                OnAltbestandKeyChanged();
            }
        }
        private Nullable<global::System.Int32> _AltbestandKey;
        partial void OnAltbestandKeyChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnAltbestandKeyChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Position__Staerk__440B1D61", "Position")]
        public EntityCollection<global::DAL.Position> Position
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::DAL.Position>("TORVANORModel.FK__Position__Staerk__440B1D61", "Position");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::DAL.Position>("TORVANORModel.FK__Position__Staerk__440B1D61", "Position", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__StaerkeSt__Sucht__07020F21", "Suchtmittel")]
        public global::DAL.Suchtmittel Suchtmittel
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__StaerkeSt__Sucht__07020F21", "Suchtmittel").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__StaerkeSt__Sucht__07020F21", "Suchtmittel").Value = value;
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
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__StaerkeSt__Sucht__07020F21", "Suchtmittel");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<global::DAL.Suchtmittel>("TORVANORModel.FK__StaerkeSt__Sucht__07020F21", "Suchtmittel", value);
                }
            }
        }

        #endregion

        public System.Windows.Media.Brush Background
        {
            get { return _Background; }
            set { _Background = value; RaisePropertyChanged("Background"); }
        }

        public int Order { set; get; }
        public decimal FL_Lagerstand { set; get; }
        public bool FL_SuchtmittelAktiv { set; get; }
        public bool FL_SuchtmittelEingangInLetzten2Jahren { set; get; }
        public bool FL_SuchtmittelLagerstandPositiv { set; get; }
        public bool Helper_AnbruchAktiv { set; get; }
        public bool Helper_1StueckPackungmitPZNVorhanden { set; get; }
        public bool Helper_Nur1StueckPackungenVorhanden { set; get; }

        public System.Windows.Visibility _reaktivierung;
        public System.Windows.Visibility Reaktivierung
        {
            get { return _reaktivierung; }
            set { _reaktivierung = value; RaisePropertyChanged("Reaktivierung"); }
        }

        private string _PZNFormatted = null;
        public string PZNFormatted
        {
            get
            {
                if (this.PZN == null)
                {
                    _PZNFormatted = NOPZN + this.StaerkeStueckNr.ToString();
                }
                else
                {
                    _PZNFormatted = DALH.PadPZN(this.PZN);
                }
                return _PZNFormatted;
            }
        }

        public string BezeichnungMitStaerke
        {
            get
            {
                if (!this.SuchtmittelReference.IsLoaded)
                    this.SuchtmittelReference.Load();

                if (this.Suchtmittel == null)
                    return String.Concat("[Kein Suchtmittel] " + this.StaerkeDisplay).Replace("  ", " ").Trim();
                else
                    return String.Concat(this.Suchtmittel.Bezeichnung + " " + this.StaerkeDisplay).Replace("  ", " ").Trim();
            }
        }

        public bool IsAnbruch()
        {
            return (this.IstNurAnbruch || this.StueckZahl == 1);
        }

        public bool IsVisibleLieferantenBeleg()
        {
            return (this.IstBestellbar);
        }

        public bool IsVisibleKundenBeleg_Entsorgungsbeleg(bool Parameter_OhneBuchfuehrung)
        {
            return !(!Parameter_OhneBuchfuehrung && !this.IstAktiv && !this.IstBestellbar && !this.Suchtmittel.IstAnbruchZulaessig ||
                         Parameter_OhneBuchfuehrung &&  this.IstAktiv &&  !this.IstBestellbar &&  this.Suchtmittel.IstAnbruchZulaessig ||
                         Parameter_OhneBuchfuehrung &&  this.IstAktiv &&  !this.IstBestellbar && !this.Suchtmittel.IstAnbruchZulaessig ||
                         Parameter_OhneBuchfuehrung && !this.IstAktiv &&  !this.IstBestellbar &&  this.Suchtmittel.IstAnbruchZulaessig ||
                         Parameter_OhneBuchfuehrung && !this.IstAktiv &&  !this.IstBestellbar && !this.Suchtmittel.IstAnbruchZulaessig);
        }

        public bool IsVisibleErstErfassungsBeleg(bool Parameter_OhneBuchfuehrung)
        {
            return this.IsVisibleKundenBeleg_Entsorgungsbeleg(Parameter_OhneBuchfuehrung);
        }

        public string StueckZahlMitEinheit
        {
            get
            {                
                return (this.StueckZahl.ToString() + " " + this.Suchtmittel.Einheit).Trim();
            }
        }
               
        public bool ExistsAnbruch()
        {
            return this.Suchtmittel.StaerkeStueck.Where(p => p.IsAnbruch() == true && p.Staerke == this.Staerke).Any();
        }

        public StaerkeStueck GetAnbruch()
        {
            StaerkeStueck result = null;

            if (this.IstNurAnbruch && this.IstAktiv)
                result = this;
            else
                result = this.Suchtmittel.StaerkeStueck.Where(p => p.IsAnbruch() == true && p.Staerke == this.Staerke).FirstOrDefault();
            
            return result;
        }

        public string BezeichnungUI
        {
            get
            {
                return this.ToString();
            }
        }

        public string BezeichnungLagerstand
        {
            get
            {
                return this.GesamtBezeichnung;
            }
        }

        private string _bezeichnungSort = null;
        public string BezeichnungSort
        {
            get
            {
                if (this._bezeichnungSort == null)
                {
                    String result = null;
                    if (!this.SuchtmittelReference.IsLoaded)
                        this.SuchtmittelReference.Load();
                    result = this.Suchtmittel.Bezeichnung;
                    if (!this.Suchtmittel.IsSubstanz)
                        result = result + this.Staerke + (this.StueckZahl.HasValue ? " - " + this.StueckZahl.Value.ToString("0000") : "") + " " + this.Suchtmittel.Einheit;
                    this._bezeichnungSort = result;
                }
                return this._bezeichnungSort;
            }
        }

        public override string ToString()
        {
            String result = null;
            if (this.GetContext() != null)
            {
                if (!this.SuchtmittelReference.IsLoaded)
                    this.SuchtmittelReference.Load();
                if (!this.Suchtmittel.IsSubstanz)
                    result = this.StaerkeDisplay + (this.StueckZahl.HasValue ? " - " + this.StueckZahl.ToString() : "") + " " + this.Suchtmittel.Einheit;
            }
            return result;
        }

        public int CompareTo(StaerkeStueck other)
        {
            this.LoadReferences();
            other.LoadReferences();

            int result;

            if (this.IsAnbruch() || other.IsAnbruch())
                if (this.Suchtmittel.Bezeichnung == other.Suchtmittel.Bezeichnung)
                    result = 0;
            result = this.Suchtmittel.Bezeichnung.CompareTo(other.Suchtmittel.Bezeichnung);

            if (!this.Suchtmittel.IsSubstanz && !other.Suchtmittel.IsSubstanz)
            {
                if (result == 0)
                    result = String.Compare(this.GetStaerke(), other.GetStaerke());

                if (result == 0)
                    if (this.StueckZahl.HasValue && other.StueckZahl.HasValue)
                        result = this.StueckZahl.Value.CompareTo(other.StueckZahl.Value);

                if (result == 0 && this.Suchtmittel.Einheit != null && other.Suchtmittel.Einheit != null)
                    result = this.Suchtmittel.Einheit.CompareTo(other.Suchtmittel.Einheit);
            }

            return result;
        }

        public void LoadReferences()
        {
            if (!this.SuchtmittelReference.IsLoaded)
                lock (lckGetdata)
                    this.SuchtmittelReference.Load();
        }

        public string GetStaerke()
        {
            return this.Staerke;
        }


        private string _LocalStaerkeEinheit = null;
        public string LocalStaerkeEinheit
        {
            get { return _LocalStaerkeEinheit; }
            set { _LocalStaerkeEinheit = value; this.UpdateStaerkeAnzeige(this.Staerke); }
        }

        public string StaerkeSet
        {
            set
            {
                String s = value;
                if (s != null)
                    s = s.Replace(" ", "/").Replace(".", ",");
                this.UpdateStaerkeAnzeige(s);
                this.Staerke = s;
            }
        }


        private void UpdateStaerkeAnzeige(string value)
        {
            String ph = this.LocalStaerkeEinheit ?? "";
            if (ph.Contains("/") || ph.Contains(" "))
            {
                if (value != null && value.Contains("/"))
                {
                    string result = "";
                    string[] SplValA;
                    string[] SplX;

                    SplValA = value.Split('/', ' ');
                    SplX = ph.Split('/', ' ');
                    char[] seps = value.ToCharArray().Where(p => p == '/' || p == ' ').ToArray();
                    char[] sepsX = ph.ToCharArray().Where(p => p == '/' || p == ' ').ToArray();

                    int y = Math.Min(SplValA.Length, SplX.Length);
                    for (int x = 0; x < y; x++)
                        result = result + SplValA[x] + SplX[x] + (x < sepsX.Length ? sepsX[x] : '/').ToString();
                    result = result.TrimEnd('/');
                    result = result.TrimEnd();

                    if (SplValA.Length > y)
                        for (int x = y; x < SplValA.Length; x++)
                            result = result + ((x - 1 < seps.Length) ? seps[x - 1].ToString() : "") + SplValA[x];

                    if (SplX.Length > y)
                        for (int x = y; x < SplX.Length; x++)
                            result = result + ((x - 1 < sepsX.Length) ? sepsX[x - 1].ToString() : "") + SplX[x];

                    result = result.TrimEnd();

                    this.StaerkeDisplay = result;
                }
                else
                    this.StaerkeDisplay = value + ph;
            }
            else
                this.StaerkeDisplay = value + ph;
        }
        public const string NOPZN = "NOPZN_____";



        #region INotifyPropertyChanged Members

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public long LLastChanged { set; get; }

        private System.Windows.Media.Brush _Background;

        public static volatile object lckGetdata = new object();

        internal void ResetCache()
        {
            _PZNFormatted = null;
        }

        public string DDTyp
        {
            get
            {
                if (this.Suchtmittel != null)
                {
                    if (this.Suchtmittel.DD_Eigenpflege)
                        return " (eigengepflegt)";
                    else
                        return " (datendienstgepflegt)";
                }
                else
                    return "";

            }
        }

    }
}
