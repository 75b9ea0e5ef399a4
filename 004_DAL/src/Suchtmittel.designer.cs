using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DAL
{
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Suchtmittel")]
        [Serializable()]
        [DataContractAttribute(IsReference=true)]
        public partial class Suchtmittel : EntityObject
        {
            public static Suchtmittel CreateSuchtmittel(global::System.Int32 suchtmittelNr, global::System.String bezeichnung, global::System.Byte typ, global::System.Boolean sG2_Kz, global::System.Boolean flunitrazepam, global::System.String einheit, global::System.Boolean manuelleAnlage, global::System.Boolean dD_Eigenpflege, global::System.Boolean dD_Exportiert, global::System.Boolean istDeaktiviert, global::System.Boolean istAnbruchZulaessig, global::System.Byte[] lastChanged)
            {
                Suchtmittel suchtmittel = new Suchtmittel();
                suchtmittel.SuchtmittelNr = suchtmittelNr;
                suchtmittel.Bezeichnung = bezeichnung;
                suchtmittel.Typ = typ;
                suchtmittel.SG2_Kz = sG2_Kz;
                suchtmittel.Flunitrazepam = flunitrazepam;
                suchtmittel.Einheit = einheit;
                suchtmittel.ManuelleAnlage = manuelleAnlage;
                suchtmittel.DD_Eigenpflege = dD_Eigenpflege;
                suchtmittel.DD_Exportiert = dD_Exportiert;
                suchtmittel.IstDeaktiviert = istDeaktiviert;
                suchtmittel.IstAnbruchZulaessig = istAnbruchZulaessig;
                suchtmittel.LastChanged = lastChanged;
                return suchtmittel;
            }
            #region Primitive Properties

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Int32 SuchtmittelNr
            {
                get
                {
                    return _SuchtmittelNr;
                }
                set
                {
                    if (_SuchtmittelNr != value)
                    {
                        ReportPropertyChanging("SuchtmittelNr");
                        _SuchtmittelNr = StructuralObject.SetValidValue(value, "SuchtmittelNr");
                        ReportPropertyChanged("SuchtmittelNr");
                    }
                }
            }
            private global::System.Int32 _SuchtmittelNr;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
                    _Bezeichnung = StructuralObject.SetValidValue(value, false, "Bezeichnung");
                    ReportPropertyChanged("Bezeichnung");
                }
            }
            private global::System.String _Bezeichnung;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public global::System.String EinheitStaerke
            {
                get
                {
                    return _EinheitStaerke;
                }
                set
                {
                    ReportPropertyChanging("EinheitStaerke");
                    _EinheitStaerke = StructuralObject.SetValidValue(value, true, "EinheitStaerke");
                    ReportPropertyChanged("EinheitStaerke");
                }
            }
            private global::System.String _EinheitStaerke;

            /// <summary>
            /// No Metadata Documentation available.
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
                    ReportPropertyChanging("Typ");
                    _Typ = StructuralObject.SetValidValue(value, "Typ");
                    ReportPropertyChanged("Typ");
                }
            }
            private global::System.Byte _Typ;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean SG2_Kz
            {
                get
                {
                    return _SG2_Kz;
                }
                set
                {
                    ReportPropertyChanging("SG2_Kz");
                    _SG2_Kz = StructuralObject.SetValidValue(value, "SG2_Kz");
                    ReportPropertyChanged("SG2_Kz");
                }
            }
            private global::System.Boolean _SG2_Kz;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean Flunitrazepam
            {
                get
                {
                    return _Flunitrazepam;
                }
                set
                {
                    ReportPropertyChanging("Flunitrazepam");
                    _Flunitrazepam = StructuralObject.SetValidValue(value, "Flunitrazepam");
                    ReportPropertyChanged("Flunitrazepam");
                }
            }
            private global::System.Boolean _Flunitrazepam;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.String Einheit
            {
                get
                {
                    return _Einheit;
                }
                set
                {
                    ReportPropertyChanging("Einheit");
                    _Einheit = StructuralObject.SetValidValue(value, false, "Einheit");
                    ReportPropertyChanged("Einheit");
                }
            }
            private global::System.String _Einheit;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
            private global::System.Boolean _ManuelleAnlage;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public Nullable<global::System.Guid> DatendienstGuid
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
            private Nullable<global::System.Guid> _DatendienstGuid;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean DD_Eigenpflege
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
            private global::System.Boolean _DD_Eigenpflege;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean DD_Exportiert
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
            private global::System.Boolean _DD_Exportiert;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean IstDeaktiviert
            {
                get
                {
                    return _IstDeaktiviert;
                }
                set
                {
                    ReportPropertyChanging("IstDeaktiviert");
                    _IstDeaktiviert = StructuralObject.SetValidValue(value, "IstDeaktiviert");
                    ReportPropertyChanged("IstDeaktiviert");
                }
            }
            private global::System.Boolean _IstDeaktiviert;

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public global::System.Boolean IstAnbruchZulaessig
            {
                get
                {
                    return _IstAnbruchZulaessig;
                }
                set
                {
                    ReportPropertyChanging("IstAnbruchZulaessig");
                    _IstAnbruchZulaessig = StructuralObject.SetValidValue(value, "IstAnbruchZulaessig");
                    ReportPropertyChanged("IstAnbruchZulaessig");
                }
            }
            private global::System.Boolean _IstAnbruchZulaessig;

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
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__StaerkeSt__Sucht__07020F21", "StaerkeStueck")]
            public EntityCollection<StaerkeStueck> StaerkeStueck
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StaerkeStueck>("TORVANORModel.FK__StaerkeSt__Sucht__07020F21", "StaerkeStueck");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StaerkeStueck>("TORVANORModel.FK__StaerkeSt__Sucht__07020F21", "StaerkeStueck", value);
                    }
                }
            }

            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnoreAttribute()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__SubstanzU__Sucht__0F975522", "SubstanzUmrechnung")]
            public EntityCollection<SubstanzUmrechnung> SubstanzUmrechnung
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SubstanzUmrechnung>("TORVANORModel.FK__SubstanzU__Sucht__0F975522", "SubstanzUmrechnung");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SubstanzUmrechnung>("TORVANORModel.FK__SubstanzU__Sucht__0F975522", "SubstanzUmrechnung", value);
                    }
                }
            }

            #endregion

            public bool IsSubstanz
            {
                get { return this.Typ == (byte)SuchtmittelTyp.Substanz; }
            }

            /// <summary>
            /// Marks the placeholder that the Suchtmittel list shows when nothing is selected.
            /// </summary>
            public bool IsEmpty { get; set; }

            public long LLastChanged { set; get; }

            public System.Windows.Media.Brush Background
            {
                get { return _Background; }
                set { _Background = value; OnPropertyChanged("Background"); }
            }
            private System.Windows.Media.Brush _Background;

            public int Order { set; get; }
            public decimal FL_Lagerstand { set; get; }
            public bool FL_SuchtmittelAktiv { set; get; }
            public bool FL_SuchtmittelAktivSet { set; get; }
            public bool FL_SuchtmittelEingangInLetzten2Jahren { set; get; }
            public bool FL_SuchtmittelLagerstandPositiv { set; get; }

            private string _AllAbpackungsBezeichnungen = null;
            private string _AllPZNs = null;
            private string _EANs = null;

            /// <summary>
            /// Pack names of all strengths and conversions, one per line, for the list search.
            /// </summary>
            public string AllAbpackungsBezeichnungen
            {
                get
                {
                    if (_AllAbpackungsBezeichnungen == null)
                        TryGetAbpackungsBezeichnungen();
                    return _AllAbpackungsBezeichnungen;
                }
            }

            /// <summary>
            /// PZNs of all strengths and conversions, one per line.
            /// </summary>
            public string AllPZNs
            {
                get
                {
                    if (_AllPZNs == null)
                        TryGetAbpackungsBezeichnungen();
                    return _AllPZNs;
                }
            }

            /// <summary>
            /// EANs of all PZNs, each in brackets ("[4012345678901]"), so a search can match a
            /// whole EAN only.
            /// </summary>
            public string EANs
            {
                get
                {
                    if (_EANs == null)
                        GetEANs();
                    return _EANs;
                }
            }

            /// <summary>
            /// Builds AllAbpackungsBezeichnungen and AllPZNs from the loaded strengths and
            /// conversions. Returns false, leaving both empty, when they cannot be read (e.g.
            /// the context is gone).
            /// </summary>
            public bool TryGetAbpackungsBezeichnungen()
            {
                try
                {
                    var bez = this.StaerkeStueck.Select(n => n.GesamtBezeichnung).Concat(this.SubstanzUmrechnung.Select(n => n.GesamtBezeichnung));
                    var pzns = this.StaerkeStueck.Select(n => n.PZN).Concat(this.SubstanzUmrechnung.Select(n => n.PZN));
                    _AllAbpackungsBezeichnungen = String.Join("\r\n", bez.Where(n => !String.IsNullOrEmpty(n)));
                    _AllPZNs = String.Join("\r\n", pzns.Where(n => !String.IsNullOrEmpty(n)));
                    return true;
                }
                catch (InvalidOperationException)
                {
                    _AllAbpackungsBezeichnungen = "";
                    _AllPZNs = "";
                    return false;
                }
            }

            /// <summary>
            /// Looks up the EANs of every PZN of this Suchtmittel in EANPZNManager and stores them
            /// bracketed in EANs.
            /// </summary>
            public List<string> GetEANs()
            {
                List<string> result = new List<string>();
                EANPZNManager.Refresh();
                foreach (string pzn in this.AllPZNs.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    result.AddRange(EANPZNManager.GetEANs(pzn.PadPZN()));
                _EANs = String.Concat(result.Distinct().Select(n => "[" + n + "]"));
                return result;
            }

            /// <summary>
            /// Drops the cached search texts here and in the loaded strengths and conversions.
            /// </summary>
            public void ResetCache()
            {
                _AllAbpackungsBezeichnungen = null;
                _AllPZNs = null;
                _EANs = null;
                foreach (var ss in this.StaerkeStueck)
                    ss.ResetCache();
                foreach (var su in this.SubstanzUmrechnung)
                    su.ResetCache();
            }

            public void LoadReferences()
            {
                lock (global::DAL.StaerkeStueck.lckGetdata)
                {
                    if (!this.StaerkeStueck.IsLoaded)
                        this.StaerkeStueck.Load();
                    if (!this.SubstanzUmrechnung.IsLoaded)
                        this.SubstanzUmrechnung.Load();
                }
            }

        }
}
