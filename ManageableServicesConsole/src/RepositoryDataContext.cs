/*
 * The console's LINQ to SQL data context over the LocalRepository database (tables in
 * LocalRepositoryService/Repository/LocalRepository.sql) and the entities that the other files of
 * this folder do not hold: AppDomain, Endpoint, Operation and ProtectionLevel.
 */
namespace ManageableServicesConsole
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="LocalRepository")]
	public partial class RepositoryDataContext : System.Data.Linq.DataContext
	{
		/// <summary>
		/// A single static attribute mapping source is shared by every context, so the mapping read
		/// from the Table, Column and Association attributes is built once.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		/// <summary>
		/// The connection string comes from the caller, such as the snap-in's settings value.
		/// </summary>
		public RepositoryDataContext(string connection) :
				base(connection, mappingSource)
		{
		}

		/// <summary>
		/// Each property returns the context's table for that entity type; queries on it are
		/// deferred and translated to SQL when enumerated.
		/// </summary>
		public System.Data.Linq.Table<Application> Applications { get { return this.GetTable<Application>(); } }
		public System.Data.Linq.Table<AppDomain> AppDomains { get { return this.GetTable<AppDomain>(); } }
		public System.Data.Linq.Table<Service> Services { get { return this.GetTable<Service>(); } }
		public System.Data.Linq.Table<GroupOfService> GroupOfServices { get { return this.GetTable<GroupOfService>(); } }
		public System.Data.Linq.Table<GroupOfDomain> GroupOfDomains { get { return this.GetTable<GroupOfDomain>(); } }
		public System.Data.Linq.Table<GroupOfEndpoint> GroupOfEndpoints { get { return this.GetTable<GroupOfEndpoint>(); } }
	}

	/// <summary>The change notifications every entity below raises before and after a column changes.</summary>
	public abstract class RepositoryEntity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// The changing event carries no property name here, so one instance is reused for every
		/// raise instead of allocating one per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// PropertyChanging lets the context's change tracker record the entity before its first
		/// modification, and PropertyChanged reports which property now holds a new value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Stores the value only when object.Equals says it differs, so assigning an equal value
		/// raises nothing and marks nothing changed. Changing name from A to B raises
		/// PropertyChanging, assigns, then raises PropertyChanged with "name"; the tracker must see
		/// the changing event before the field is overwritten.
		/// </summary>
		protected void Set<T>(ref T field, T value, string propertyName)
		{
			if (!object.Equals(field, value))
			{
				this.SendPropertyChanging();
				field = value;
				this.SendPropertyChanged(propertyName);
			}
		}

		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
				this.PropertyChanging(this, emptyChangingEventArgs);
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Each property writes through Set, so every column change is reported to the context.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AppDomains")]
	public class AppDomain : RepositoryEntity
	{
		/// <summary>
		/// The Storage names on the columns point to these fields, so rows are loaded straight into
		/// the fields without going through Set or raising events.
		/// </summary>
		private System.Guid _id;
		private string _name;
		private string _version;
		private bool _logMalformedMessages;
		private bool _logMessagesAtServiceLevel;
		private bool _logMessagesAtTransportLevel;
		private string _traceLevel;
		private string _description;
		private System.DateTime _createdDT;
		private System.Nullable<System.DateTime> _updatedDT;

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid id { get { return this._id; } set { Set(ref this._id, value, "id"); } }

		/// <summary>
		/// The setters do not check the lengths in DbType; a string that is too long is only
		/// rejected, if at all, when SubmitChanges reaches the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", DbType="VarChar(128) NOT NULL", CanBeNull=false)]
		public string name { get { return this._name; } set { Set(ref this._name, value, "name"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_version", DbType="VarChar(24) NOT NULL", CanBeNull=false)]
		public string version { get { return this._version; } set { Set(ref this._version, value, "version"); } }

		/// <summary>
		/// A new entity starts with false in each bit column until it is set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_logMalformedMessages", DbType="Bit NOT NULL")]
		public bool logMalformedMessages { get { return this._logMalformedMessages; } set { Set(ref this._logMalformedMessages, value, "logMalformedMessages"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_logMessagesAtServiceLevel", DbType="Bit NOT NULL")]
		public bool logMessagesAtServiceLevel { get { return this._logMessagesAtServiceLevel; } set { Set(ref this._logMessagesAtServiceLevel, value, "logMessagesAtServiceLevel"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_logMessagesAtTransportLevel", DbType="Bit NOT NULL")]
		public bool logMessagesAtTransportLevel { get { return this._logMessagesAtTransportLevel; } set { Set(ref this._logMessagesAtTransportLevel, value, "logMessagesAtTransportLevel"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_traceLevel", DbType="VarChar(32) NOT NULL", CanBeNull=false)]
		public string traceLevel { get { return this._traceLevel; } set { Set(ref this._traceLevel, value, "traceLevel"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_description", DbType="VarChar(512)")]
		public string description { get { return this._description; } set { Set(ref this._description, value, "description"); } }

		/// <summary>
		/// A new row needs this set before SubmitChanges, since the default DateTime.MinValue lies
		/// outside the SQL DateTime range.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_createdDT", DbType="DateTime NOT NULL")]
		public System.DateTime createdDT { get { return this._createdDT; } set { Set(ref this._createdDT, value, "createdDT"); } }

		/// <summary>
		/// Nullable, so a row that has never been updated holds null; CreatePackage sets it when it
		/// stores a package.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_updatedDT", DbType="DateTime")]
		public System.Nullable<System.DateTime> updatedDT { get { return this._updatedDT; } set { Set(ref this._updatedDT, value, "updatedDT"); } }
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Endpoints")]
	public class Endpoint : RepositoryEntity
	{
		private System.Guid _id;
		private System.Nullable<System.Guid> _policyId;
		/// <summary>
		/// The reference is loaded on first access, and policyId holds the matching key.
		/// </summary>
		private EntityRef<Policy> _Policy;
		private EntitySet<GroupOfEndpoint> _GroupOfEndpoints;

		public Endpoint()
		{
			// The add and remove callbacks keep each GroupOfEndpoint's Endpoint reference in step
			// with this collection, and SendPropertyChanging first lets the tracker record this
			// endpoint as changing.
			this._GroupOfEndpoints = new EntitySet<GroupOfEndpoint>(e => { this.SendPropertyChanging(); e.Endpoint = this; }, e => { this.SendPropertyChanging(); e.Endpoint = null; });
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid id { get { return this._id; } set { Set(ref this._id, value, "id"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_policyId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> policyId
		{
			get { return this._policyId; }
			set
			{
				// Changing the key while Policy is loaded or assigned throws, because the key and
				// the reference would disagree. With Policy P of id X, setting X again passes on
				// to Set and changes nothing, while setting Y throws; set Policy instead.
				if (this._policyId != value && this._Policy.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				Set(ref this._policyId, value, "policyId");
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Policy_Endpoint", Storage="_Policy", ThisKey="policyId", OtherKey="id", IsForeignKey=true)]
		public Policy Policy
		{
			get { return this._Policy.Entity; }
			set
			{
				Policy previousValue = this._Policy.Entity;
				// Runs when the entity differs, or when the reference has never been loaded or
				// assigned, so the first assignment goes through even if it matches.
				if (previousValue != value || this._Policy.HasLoadedOrAssignedValue == false)
				{
					this.SendPropertyChanging();
					if (previousValue != null)
					{
						// The reference is cleared before leaving the old Policy's Endpoints, so
						// any nested call back into this setter finds the value already equal and
						// stops.
						this._Policy.Entity = null;
						previousValue.Endpoints.Remove(this);
					}
					this._Policy.Entity = value;
					if (value != null)
						value.Endpoints.Add(this);
					// The key is written to the field directly: a Policy with id X gives X and
					// null gives null, and only Policy is reported as changed, not policyId.
					this._policyId = value == null ? default(System.Nullable<System.Guid>) : value.id;
					this.SendPropertyChanged("Policy");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Endpoint_GroupOfEndpoint", Storage="_GroupOfEndpoints", ThisKey="id", OtherKey="endpointId")]
		public EntitySet<GroupOfEndpoint> GroupOfEndpoints { get { return this._GroupOfEndpoints; } set { this._GroupOfEndpoints.Assign(value); } }
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Operations")]
	public class Operation : RepositoryEntity
	{
		private System.Guid _id;
		private System.Nullable<System.Guid> _policyId;
		private EntityRef<Policy> _Policy;

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid id { get { return this._id; } set { Set(ref this._id, value, "id"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_policyId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> policyId
		{
			get { return this._policyId; }
			set
			{
				// Changing the key while a Policy is loaded or assigned throws, as in Endpoint.
				if (this._policyId != value && this._Policy.HasLoadedOrAssignedValue)
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				Set(ref this._policyId, value, "policyId");
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Policy_Operation", Storage="_Policy", ThisKey="policyId", OtherKey="id", IsForeignKey=true)]
		public Policy Policy
		{
			get { return this._Policy.Entity; }
			set
			{
				Policy previousValue = this._Policy.Entity;
				// Same steps as Endpoint.Policy, with the old and new Policy's Operations
				// collection updated instead.
				if (previousValue != value || this._Policy.HasLoadedOrAssignedValue == false)
				{
					this.SendPropertyChanging();
					if (previousValue != null)
					{
						this._Policy.Entity = null;
						previousValue.Operations.Remove(this);
					}
					this._Policy.Entity = value;
					if (value != null)
						value.Operations.Add(this);
					// Keeps policyId equal to the assigned Policy's id, or null when none is
					// assigned.
					this._policyId = value == null ? default(System.Nullable<System.Guid>) : value.id;
					this.SendPropertyChanged("Policy");
				}
			}
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ProtectionLevels")]
	public class ProtectionLevel : RepositoryEntity
	{
		/// <summary>
		/// TinyInt key, so the values range from 0 to 255.
		/// </summary>
		private byte _id;
		private string _protectionLevel;
		private EntitySet<Message> _Messages;

		public ProtectionLevel()
		{
			// Adding or removing a Message sets or clears its ProtectionLevel1, whose key is
			// Message's protectionLevel column.
			this._Messages = new EntitySet<Message>(e => { this.SendPropertyChanging(); e.ProtectionLevel1 = this; }, e => { this.SendPropertyChanging(); e.ProtectionLevel1 = null; });
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="TinyInt NOT NULL", IsPrimaryKey=true)]
		public byte id { get { return this._id; } set { Set(ref this._id, value, "id"); } }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_protectionLevel", DbType="VarChar(32) NOT NULL", CanBeNull=false)]
		public string protectionLevel { get { return this._protectionLevel; } set { Set(ref this._protectionLevel, value, "protectionLevel"); } }

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProtectionLevel_Message", Storage="_Messages", ThisKey="id", OtherKey="protectionLevel")]
		public EntitySet<Message> Messages { get { return this._Messages; } set { this._Messages.Assign(value); } }
	}
}
