namespace DAL
{
	#region Entities

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="Dokument")]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	[global::System.Serializable()]
	public partial class Dokument : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
		
		/// <summary>
		/// Create a new Dokument object.
		/// </summary>
		/// <param name="dokumentNr">Initial value of the DokumentNr property.</param>
		/// <param name="sortIndex">Initial value of the SortIndex property.</param>
		/// <param name="typ">Initial value of the Typ property.</param>
		/// <param name="zeitpunkt">Initial value of the Zeitpunkt property.</param>
		/// <param name="seiten">Initial value of the Seiten property.</param>
		/// <param name="rotation">Initial value of the Rotation property.</param>
		/// <param name="istGeloescht">Initial value of the IstGeloescht property.</param>
		/// <param name="dokumentdatenId">Initial value of the DokumentdatenId property.</param>
		/// <param name="istDemo">Initial value of the IstDemo property.</param>
		/// <param name="reorgFlag">Initial value of the ReorgFlag property.</param>
		public static Dokument CreateDokument(global::System.Int32 dokumentNr, global::System.Int32 sortIndex, global::System.String typ, global::System.DateTime zeitpunkt, global::System.Int32 seiten, global::System.Int32 rotation, global::System.Boolean istGeloescht, global::System.Int32 dokumentdatenId, global::System.Boolean istDemo, global::System.Boolean reorgFlag)
		{
			Dokument dokument = new Dokument();
			dokument.DokumentNr = dokumentNr;
			dokument.SortIndex = sortIndex;
			dokument.Typ = typ;
			dokument.Zeitpunkt = zeitpunkt;
			dokument.Seiten = seiten;
			dokument.Rotation = rotation;
			dokument.IstGeloescht = istGeloescht;
			dokument.DokumentdatenId = dokumentdatenId;
			dokument.IstDemo = istDemo;
			dokument.ReorgFlag = reorgFlag;
			return dokument;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DokumentNr
		{
			get
			{
				return _DokumentNr;
			}
			set
			{
				if (_DokumentNr != value)
				{
					OnDokumentNrChanging(value);
					this.ReportPropertyChanging("DokumentNr");
					_DokumentNr = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DokumentNr");
					this.ReportPropertyChanged("DokumentNr");
					OnDokumentNrChanged();
				}
			}
		}
		private global::System.Int32 _DokumentNr;
		partial void OnDokumentNrChanging(global::System.Int32 value);
		partial void OnDokumentNrChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 SortIndex
		{
			get
			{
				return _SortIndex;
			}
			set
			{
				OnSortIndexChanging(value);
				this.ReportPropertyChanging("SortIndex");
				_SortIndex = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SortIndex");
				this.ReportPropertyChanged("SortIndex");
				OnSortIndexChanged();
			}
		}
		private global::System.Int32 _SortIndex;
		partial void OnSortIndexChanging(global::System.Int32 value);
		partial void OnSortIndexChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Typ
		{
			get
			{
				return _Typ;
			}
			set
			{
				OnTypChanging(value);
				this.ReportPropertyChanging("Typ");
				_Typ = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Typ");
				this.ReportPropertyChanged("Typ");
				OnTypChanged();
			}
		}
		private global::System.String _Typ;
		partial void OnTypChanging(global::System.String value);
		partial void OnTypChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.DateTime Zeitpunkt
		{
			get
			{
				return _Zeitpunkt;
			}
			set
			{
				OnZeitpunktChanging(value);
				this.ReportPropertyChanging("Zeitpunkt");
				_Zeitpunkt = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Zeitpunkt");
				this.ReportPropertyChanged("Zeitpunkt");
				OnZeitpunktChanged();
			}
		}
		private global::System.DateTime _Zeitpunkt;
		partial void OnZeitpunktChanging(global::System.DateTime value);
		partial void OnZeitpunktChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 Seiten
		{
			get
			{
				return _Seiten;
			}
			set
			{
				OnSeitenChanging(value);
				this.ReportPropertyChanging("Seiten");
				_Seiten = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Seiten");
				this.ReportPropertyChanged("Seiten");
				OnSeitenChanged();
			}
		}
		private global::System.Int32 _Seiten;
		partial void OnSeitenChanging(global::System.Int32 value);
		partial void OnSeitenChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 Rotation
		{
			get
			{
				return _Rotation;
			}
			set
			{
				OnRotationChanging(value);
				this.ReportPropertyChanging("Rotation");
				_Rotation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Rotation");
				this.ReportPropertyChanged("Rotation");
				OnRotationChanged();
			}
		}
		private global::System.Int32 _Rotation;
		partial void OnRotationChanging(global::System.Int32 value);
		partial void OnRotationChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean IstGeloescht
		{
			get
			{
				return _IstGeloescht;
			}
			set
			{
				OnIstGeloeschtChanging(value);
				this.ReportPropertyChanging("IstGeloescht");
				_IstGeloescht = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IstGeloescht");
				this.ReportPropertyChanged("IstGeloescht");
				OnIstGeloeschtChanged();
			}
		}
		private global::System.Boolean _IstGeloescht;
		partial void OnIstGeloeschtChanging(global::System.Boolean value);
		partial void OnIstGeloeschtChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DokumentdatenId
		{
			get
			{
				return _DokumentdatenId;
			}
			set
			{
				OnDokumentdatenIdChanging(value);
				this.ReportPropertyChanging("DokumentdatenId");
				_DokumentdatenId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DokumentdatenId");
				this.ReportPropertyChanged("DokumentdatenId");
				OnDokumentdatenIdChanged();
			}
		}
		private global::System.Int32 _DokumentdatenId;
		partial void OnDokumentdatenIdChanging(global::System.Int32 value);
		partial void OnDokumentdatenIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean IstDemo
		{
			get
			{
				return _IstDemo;
			}
			set
			{
				OnIstDemoChanging(value);
				this.ReportPropertyChanging("IstDemo");
				_IstDemo = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IstDemo");
				this.ReportPropertyChanged("IstDemo");
				OnIstDemoChanged();
			}
		}
		private global::System.Boolean _IstDemo;
		partial void OnIstDemoChanging(global::System.Boolean value);
		partial void OnIstDemoChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean ReorgFlag
		{
			get
			{
				return _ReorgFlag;
			}
			set
			{
				OnReorgFlagChanging(value);
				this.ReportPropertyChanging("ReorgFlag");
				_ReorgFlag = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReorgFlag");
				this.ReportPropertyChanged("ReorgFlag");
				OnReorgFlagChanged();
			}
		}
		private global::System.Boolean _ReorgFlag;
		partial void OnReorgFlagChanging(global::System.Boolean value);
		partial void OnReorgFlagChanged();

		#endregion

		#region Navigation Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Dokument__Dokume__44CA3770", "DokumentZuordnung")]
		public DokumentZuordnung DokumentZuordnung
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<DokumentZuordnung> DokumentZuordnungReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentZuordnung>("TORVANORModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentZuordnung>("TORVANORModel.FK__Dokument__Dokume__44CA3770", "DokumentZuordnung", value);
				}
			}
		}
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Dokument__Dokume__489AC854", "DokumentDBInfo")]
		public DokumentDBInfo DokumentDBInfo
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentDBInfo>("TORVANORModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentDBInfo>("TORVANORModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<DokumentDBInfo> DokumentDBInfoReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DokumentDBInfo>("TORVANORModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DokumentDBInfo>("TORVANORModel.FK__Dokument__Dokume__489AC854", "DokumentDBInfo", value);
				}
			}
		}
		#endregion

		#region Non-Database Fields

		public string Druck_BelegText { get; set; }

		#endregion
	}
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="DokumentDBInfo")]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	[global::System.Serializable()]
	public partial class DokumentDBInfo : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
		
		/// <summary>
		/// Create a new DokumentDBInfo object.
		/// </summary>
		/// <param name="dokumentDBInfoNr">Initial value of the DokumentDBInfoNr property.</param>
		/// <param name="created">Initial value of the Created property.</param>
		/// <param name="jahr">Initial value of the Jahr property.</param>
		/// <param name="dBGuid">Initial value of the DBGuid property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="dBVersion">Initial value of the DBVersion property.</param>
		public static DokumentDBInfo CreateDokumentDBInfo(global::System.Int32 dokumentDBInfoNr, global::System.DateTime created, global::System.Int32 jahr, global::System.Guid dBGuid, global::System.String name, global::System.Int32 dBVersion)
		{
			DokumentDBInfo dokumentDBInfo = new DokumentDBInfo();
			dokumentDBInfo.DokumentDBInfoNr = dokumentDBInfoNr;
			dokumentDBInfo.Created = created;
			dokumentDBInfo.Jahr = jahr;
			dokumentDBInfo.DBGuid = dBGuid;
			dokumentDBInfo.Name = name;
			dokumentDBInfo.DBVersion = dBVersion;
			return dokumentDBInfo;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DokumentDBInfoNr
		{
			get
			{
				return _DokumentDBInfoNr;
			}
			set
			{
				if (_DokumentDBInfoNr != value)
				{
					OnDokumentDBInfoNrChanging(value);
					this.ReportPropertyChanging("DokumentDBInfoNr");
					_DokumentDBInfoNr = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DokumentDBInfoNr");
					this.ReportPropertyChanged("DokumentDBInfoNr");
					OnDokumentDBInfoNrChanged();
				}
			}
		}
		private global::System.Int32 _DokumentDBInfoNr;
		partial void OnDokumentDBInfoNrChanging(global::System.Int32 value);
		partial void OnDokumentDBInfoNrChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.DateTime Created
		{
			get
			{
				return _Created;
			}
			set
			{
				OnCreatedChanging(value);
				this.ReportPropertyChanging("Created");
				_Created = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Created");
				this.ReportPropertyChanged("Created");
				OnCreatedChanged();
			}
		}
		private global::System.DateTime _Created;
		partial void OnCreatedChanging(global::System.DateTime value);
		partial void OnCreatedChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 Jahr
		{
			get
			{
				return _Jahr;
			}
			set
			{
				OnJahrChanging(value);
				this.ReportPropertyChanging("Jahr");
				_Jahr = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Jahr");
				this.ReportPropertyChanged("Jahr");
				OnJahrChanged();
			}
		}
		private global::System.Int32 _Jahr;
		partial void OnJahrChanging(global::System.Int32 value);
		partial void OnJahrChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid DBGuid
		{
			get
			{
				return _DBGuid;
			}
			set
			{
				OnDBGuidChanging(value);
				this.ReportPropertyChanging("DBGuid");
				_DBGuid = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DBGuid");
				this.ReportPropertyChanged("DBGuid");
				OnDBGuidChanged();
			}
		}
		private global::System.Guid _DBGuid;
		partial void OnDBGuidChanging(global::System.Guid value);
		partial void OnDBGuidChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Name
		{
			get
			{
				return _Name;
			}
			set
			{
				OnNameChanging(value);
				this.ReportPropertyChanging("Name");
				_Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
				this.ReportPropertyChanged("Name");
				OnNameChanged();
			}
		}
		private global::System.String _Name;
		partial void OnNameChanging(global::System.String value);
		partial void OnNameChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DBVersion
		{
			get
			{
				return _DBVersion;
			}
			set
			{
				OnDBVersionChanging(value);
				this.ReportPropertyChanging("DBVersion");
				_DBVersion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DBVersion");
				this.ReportPropertyChanged("DBVersion");
				OnDBVersionChanged();
			}
		}
		private global::System.Int32 _DBVersion;
		partial void OnDBVersionChanging(global::System.Int32 value);
		partial void OnDBVersionChanged();

		#endregion

		#region Navigation Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Dokument__Dokume__489AC854", "Dokument")]
		public global::System.Data.Objects.DataClasses.EntityCollection<Dokument> Dokument
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Dokument>("TORVANORModel.FK__Dokument__Dokume__489AC854", "Dokument");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Dokument>("TORVANORModel.FK__Dokument__Dokume__489AC854", "Dokument", value);
				}
			}
		}

		#endregion

	}
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="TORVANORModel", Name="DokumentZuordnung")]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	[global::System.Serializable()]
	public partial class DokumentZuordnung : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
		
		/// <summary>
		/// Create a new DokumentZuordnung object.
		/// </summary>
		/// <param name="dokumentZuordnungNr">Initial value of the DokumentZuordnungNr property.</param>
		/// <param name="istQueue">Initial value of the IstQueue property.</param>
		public static DokumentZuordnung CreateDokumentZuordnung(global::System.Int32 dokumentZuordnungNr, global::System.Boolean istQueue)
		{
			DokumentZuordnung dokumentZuordnung = new DokumentZuordnung();
			dokumentZuordnung.DokumentZuordnungNr = dokumentZuordnungNr;
			dokumentZuordnung.IstQueue = istQueue;
			return dokumentZuordnung;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 DokumentZuordnungNr
		{
			get
			{
				return _DokumentZuordnungNr;
			}
			set
			{
				if (_DokumentZuordnungNr != value)
				{
					OnDokumentZuordnungNrChanging(value);
					this.ReportPropertyChanging("DokumentZuordnungNr");
					_DokumentZuordnungNr = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DokumentZuordnungNr");
					this.ReportPropertyChanged("DokumentZuordnungNr");
					OnDokumentZuordnungNrChanged();
				}
			}
		}
		private global::System.Int32 _DokumentZuordnungNr;
		partial void OnDokumentZuordnungNrChanging(global::System.Int32 value);
		partial void OnDokumentZuordnungNrChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean IstQueue
		{
			get
			{
				return _IstQueue;
			}
			set
			{
				OnIstQueueChanging(value);
				this.ReportPropertyChanging("IstQueue");
				_IstQueue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IstQueue");
				this.ReportPropertyChanged("IstQueue");
				OnIstQueueChanged();
			}
		}
		private global::System.Boolean _IstQueue;
		partial void OnIstQueueChanging(global::System.Boolean value);
		partial void OnIstQueueChanged();

		#endregion

		#region Navigation Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Beleg__7B264821", "Beleg")]
		public Beleg Beleg
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "Beleg").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "Beleg").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<Beleg> BelegReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Beleg>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "Beleg");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Beleg>("TORVANORModel.FK__DokumentZ__Beleg__7B264821", "Beleg", value);
				}
			}
		}
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Proto__5629CD9C", "Protokoll")]
		public Protokoll Protokoll
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Protokoll>("TORVANORModel.FK__DokumentZ__Proto__5629CD9C", "Protokoll").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Protokoll>("TORVANORModel.FK__DokumentZ__Proto__5629CD9C", "Protokoll").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<Protokoll> ProtokollReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Protokoll>("TORVANORModel.FK__DokumentZ__Proto__5629CD9C", "Protokoll");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Protokoll>("TORVANORModel.FK__DokumentZ__Proto__5629CD9C", "Protokoll", value);
				}
			}
		}
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Absch__571DF1D5", "Abschluss")]
		public Abschluss Abschluss
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Abschluss>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "Abschluss").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Abschluss>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "Abschluss").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<Abschluss> AbschlussReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Abschluss>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "Abschluss");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Abschluss>("TORVANORModel.FK__DokumentZ__Absch__571DF1D5", "Abschluss", value);
				}
			}
		}
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__Dokument__Dokume__44CA3770", "Dokument")]
		public global::System.Data.Objects.DataClasses.EntityCollection<Dokument> Dokument
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Dokument>("TORVANORModel.FK__Dokument__Dokume__44CA3770", "Dokument");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Dokument>("TORVANORModel.FK__Dokument__Dokume__44CA3770", "Dokument", value);
				}
			}
		}
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TORVANORModel", "FK__DokumentZ__Benut__4A4E069C", "Benutzer")]
		public Benutzer Benutzer
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "Benutzer").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "Benutzer").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.BrowsableAttribute(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<Benutzer> BenutzerReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Benutzer>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "Benutzer");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Benutzer>("TORVANORModel.FK__DokumentZ__Benut__4A4E069C", "Benutzer", value);
				}
			}
		}
		#endregion

	}

	#endregion
	
}
