#pragma warning disable 1591
namespace LocalRepositoryService {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="LocalRepository")]
	public partial class RepositoryDataContext : System.Data.Linq.DataContext
	{

		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

    #region Extensibility Method Definitions
    partial void OnCreated();
    #endregion

		public RepositoryDataContext() :
				base(global::LocalRepositoryService.Properties.Settings.Default.LocalRepositoryConnectionString, mappingSource) 
		{
			OnCreated();
		}

		public RepositoryDataContext(string connection) :
				base(connection, mappingSource) 
		{
			OnCreated();
		}

		public RepositoryDataContext(System.Data.IDbConnection connection) :
				base(connection, mappingSource) 
		{
			OnCreated();
		}

		public RepositoryDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
				base(connection, mappingSource) 
		{
			OnCreated();
		}

		public RepositoryDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
				base(connection, mappingSource) 
		{
			OnCreated();
		}

		public System.Data.Linq.Table<Wsdl> Wsdls
		{
			get
			{
				return this.GetTable<Wsdl>();
			}
		}
}
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Wsdl")]
	public partial class Wsdl : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private string _name;
		
		private string _topic;
		
		private string _version;
		
		private System.DateTime _createdDT;
		
		private System.Xml.Linq.XElement _metadata;
		
		private string _description;
		
		private System.Nullable<System.Guid> _contractId;
		
		private string _tag;
		
    #region Extensibility Method Definitions
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void Onidchanging(System.Guid value);
    partial void Onidchanged();
    partial void OnnameChanging(string value);
    partial void OnnameChanged();
    partial void OntopicChanging(string value);
    partial void OntopicChanged();
    partial void OnversionChanging(string value);
    partial void OnversionChanged();
    partial void OncreatedDTChanging(System.DateTime value);
    partial void OncreatedDTChanged();
    partial void OnmetadataChanging(System.Xml.Linq.XElement value);
    partial void OnmetadataChanged();
    partial void OndescriptionChanging(string value);
    partial void OndescriptionChanged();
    partial void OncontractIdChanging(System.Nullable<System.Guid> value);
    partial void OncontractIdChanged();
    partial void OntagChanging(string value);
    partial void OntagChanged();
    #endregion
		
		public Wsdl()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid id
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.Onidchanging(value);
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
					this.Onidchanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", DbType="VarChar(512) NOT NULL", CanBeNull=false)]
		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.OnnameChanging(value);
					this.SendPropertyChanging();
					this._name = value;
					this.SendPropertyChanged("name");
					this.OnnameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_topic", DbType="VarChar(128) NOT NULL", CanBeNull=false)]
		public string topic
		{
			get
			{
				return this._topic;
			}
			set
			{
				if ((this._topic != value))
				{
					this.OntopicChanging(value);
					this.SendPropertyChanging();
					this._topic = value;
					this.SendPropertyChanged("topic");
					this.OntopicChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_version", DbType="VarChar(24) NOT NULL", CanBeNull=false)]
		public string version
		{
			get
			{
				return this._version;
			}
			set
			{
				if ((this._version != value))
				{
					this.OnversionChanging(value);
					this.SendPropertyChanging();
					this._version = value;
					this.SendPropertyChanged("version");
					this.OnversionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_createdDT", DbType="DateTime NOT NULL")]
		public System.DateTime createdDT
		{
			get
			{
				return this._createdDT;
			}
			set
			{
				if ((this._createdDT != value))
				{
					this.OncreatedDTChanging(value);
					this.SendPropertyChanging();
					this._createdDT = value;
					this.SendPropertyChanged("createdDT");
					this.OncreatedDTChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_metadata", DbType="Xml NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement metadata
		{
			get
			{
				return this._metadata;
			}
			set
			{
				if ((this._metadata != value))
				{
					this.OnmetadataChanging(value);
					this.SendPropertyChanging();
					this._metadata = value;
					this.SendPropertyChanged("metadata");
					this.OnmetadataChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_description", DbType="VarChar(512)")]
		public string description
		{
			get
			{
				return this._description;
			}
			set
			{
				if ((this._description != value))
				{
					this.OndescriptionChanging(value);
					this.SendPropertyChanging();
					this._description = value;
					this.SendPropertyChanged("description");
					this.OndescriptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_contractId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> contractId
		{
			get
			{
				return this._contractId;
			}
			set
			{
				if ((this._contractId != value))
				{
					this.OncontractIdChanging(value);
					this.SendPropertyChanging();
					this._contractId = value;
					this.SendPropertyChanged("contractId");
					this.OncontractIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tag", DbType="VarChar(2048)")]
		public string tag
		{
			get
			{
				return this._tag;
			}
			set
			{
				if ((this._tag != value))
				{
					this.OntagChanging(value);
					this.SendPropertyChanging();
					this._tag = value;
					this.SendPropertyChanged("tag");
					this.OntagChanged();
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
