/*
 * Maps five SQL Server tables (dbo.Services, dbo.AuthoringTypes, dbo.GroupOfServices,
 * dbo.GroupOfDomains, dbo.Policies) to objects that LINQ to SQL can query, track and save. Each
 * scalar setter first compares the new value with the stored field and returns if they are equal.
 * Otherwise it raises PropertyChanging before the write and PropertyChanged after it, so a
 * DataContext can record the change. One-to-many associations stay consistent on both sides.
 * EntitySet callbacks set the child's back reference when an item is added or removed. The
 * Service.AuthoringTypes setter moves the Service between parents' Services sets and copies the
 * parent's id into the authoring key.
 */
namespace ManageableServicesConsole
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System;

    /// <summary>
    /// One row of dbo.Services, with five XML columns exposed as XElement, a foreign key to
    /// AuthoringTypes and a collection of GroupOfEndpoint children.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Services")]
public class Service : INotifyPropertyChanging, INotifyPropertyChanged
{
		
		/// <summary>
		/// Shared by every changing notification of this class so no new args object is allocated
		/// per write; listeners therefore cannot tell from it which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private string _name;
		
		private string _topic;
		
		private string _version;
		
		private string _baseAddresses;
		
		private System.Xml.Linq.XElement _config;
		
		private System.Xml.Linq.XElement _xoml;
		
		private System.Xml.Linq.XElement _rules;
		
		private System.Xml.Linq.XElement _wsdl;
		
		private System.Xml.Linq.XElement _xslt;
		
		private string _description;
		
		private byte _authoring;
		
		private bool _isTemplate;

		private System.DateTime _createdDT;
		
		private System.Nullable<System.DateTime> _updatedDT;

	/// <summary>
	/// Children whose serviceId equals this row's id, as declared on the GroupOfEndpoints
	/// association below.
	/// </summary>
	private EntitySet<GroupOfEndpoint> _GroupOfEndpoints;
	
	/// <summary>
	/// Reference to the AuthoringTypes row whose id equals _authoring; until it is loaded or
	/// assigned, the raw authoring key may be written freely.
	/// </summary>
	private EntityRef<AuthoringTypes> _AuthoringTypes;

public Service()
{
	// Passing the callbacks means every Add or Remove on the set runs attach_GroupOfEndpoints or
	// detach_GroupOfEndpoints, which keeps the child's Service reference in step with membership.
	this._GroupOfEndpoints = new EntitySet<GroupOfEndpoint>(new Action<GroupOfEndpoint>(this.attach_GroupOfEndpoints), new Action<GroupOfEndpoint>(this.detach_GroupOfEndpoints));
			// Starts with no loaded or assigned value, which is what lets the authoring setter
			// accept direct writes on a new Service.
			this._AuthoringTypes = default(EntityRef<AuthoringTypes>);
}

		/// <summary>
		/// Primary key with no generation declared, so a caller must set a Guid before insert or
		/// the row goes in with Guid.Empty.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
public System.Guid id
		{
			get
			{
				return this._id;
			}
			set
			{
				// Writing the same value again raises no events, so the entity is not marked as
				// changed; string comparison here is by content.
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", DbType="VarChar(128)")]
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
					this.SendPropertyChanging();
					this._name = value;
					this.SendPropertyChanged("name");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_topic", DbType="VarChar(128)")]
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
					this.SendPropertyChanging();
					this._topic = value;
					this.SendPropertyChanged("topic");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_version", DbType="VarChar(24)")]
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
					this.SendPropertyChanging();
					this._version = value;
					this.SendPropertyChanged("version");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_baseAddresses", DbType="VarChar(256)")]
		public string baseAddresses
		{
			get
			{
				return this._baseAddresses;
			}
			set
			{
				if ((this._baseAddresses != value))
				{
					this.SendPropertyChanging();
					this._baseAddresses = value;
					this.SendPropertyChanged("baseAddresses");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never keeps this XML column out of the optimistic concurrency comparison on
		/// update; the same applies to the other four XML columns.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_config", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement config
		{
			get
			{
				return this._config;
			}
			set
			{
				// XElement does not overload !=, so this is a reference test: editing the same
				// element in place never raises the events and the change is not reported.
				if ((this._config != value))
				{
					this.SendPropertyChanging();
					this._config = value;
					this.SendPropertyChanged("config");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_xoml", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement xoml
		{
			get
			{
				return this._xoml;
			}
			set
			{
				if ((this._xoml != value))
				{
					this.SendPropertyChanging();
					this._xoml = value;
					this.SendPropertyChanged("xoml");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rules", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement rules
		{
			get
			{
				return this._rules;
			}
			set
			{
				if ((this._rules != value))
				{
					this.SendPropertyChanging();
					this._rules = value;
					this.SendPropertyChanged("rules");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_wsdl", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement wsdl
		{
			get
			{
				return this._wsdl;
			}
			set
			{
				if ((this._wsdl != value))
				{
					this.SendPropertyChanging();
					this._wsdl = value;
					this.SendPropertyChanged("wsdl");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_xslt", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement xslt
		{
			get
			{
				return this._xslt;
			}
			set
			{
				if ((this._xslt != value))
				{
					this.SendPropertyChanging();
					this._xslt = value;
					this.SendPropertyChanged("xslt");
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
					this.SendPropertyChanging();
					this._description = value;
					this.SendPropertyChanged("description");
				}
			}
		}

		/// <summary>
		/// Foreign key to AuthoringTypes.id; TinyInt and byte both range 0 to 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_authoring", DbType="TinyInt NOT NULL")]
		public byte authoring
		{
			get
			{
				return this._authoring;
			}
			set
			{
				if ((this._authoring != value))
				{
					// Once the reference has been loaded or assigned, the key must be changed
					// through the AuthoringTypes property; a direct write with a different value
					// throws instead.
					if (this._AuthoringTypes.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._authoring = value;
					this.SendPropertyChanged("authoring");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_isTemplate", DbType="Bit NOT NULL")]
		public bool isTemplate
		{
			get
			{
				return this._isTemplate;
			}
			set
			{
				if ((this._isTemplate != value))
				{
					this.SendPropertyChanging();
					this._isTemplate = value;
					this.SendPropertyChanged("isTemplate");
				}
			}
		}

		/// <summary>
		/// No DbType is given, so the column type is inferred from DateTime.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_createdDT")]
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
					this.SendPropertyChanging();
					this._createdDT = value;
					this.SendPropertyChanged("createdDT");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_updatedDT")]
		public System.Nullable<System.DateTime> updatedDT
		{
			get
			{
				return this._updatedDT;
			}
			set
			{
				// Nullable comparison treats null versus a value as different, so clearing or
				// first setting the timestamp both raise the events.
				if ((this._updatedDT != value))
				{
					this.SendPropertyChanging();
					this._updatedDT = value;
					this.SendPropertyChanged("updatedDT");
				}
			}
		}

		/// <summary>
		/// One-to-many from this id to GroupOfEndpoint.serviceId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Service_GroupOfEndpoint", Storage="_GroupOfEndpoints", ThisKey="id", OtherKey="serviceId")]
public EntitySet<GroupOfEndpoint> GroupOfEndpoints
		{
			get
			{
				return this._GroupOfEndpoints;
			}
			set
			{
				// Assign copies value's items into the existing set rather than replacing the
				// instance, so the attach and detach callbacks stay wired.
				this._GroupOfEndpoints.Assign(value);
			}
		}

		/// <summary>
		/// This side holds the key, authoring, that points at AuthoringTypes.id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AuthoringTypes_Service", Storage="_AuthoringTypes", ThisKey="authoring", OtherKey="id", IsForeignKey=true)]
		public AuthoringTypes AuthoringTypes
		{
			get
			{
				return this._AuthoringTypes.Entity;
			}
			set
			{
				AuthoringTypes previousValue = this._AuthoringTypes.Entity;
				// Also proceeds when the reference was never loaded or assigned, so assigning null
				// to a fresh Service still marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._AuthoringTypes.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old parent is cleared before it is told to remove this Service; that
					// Remove calls detach_Services, which sets AuthoringTypes to null again, and
					// because the reference is now null and assigned the condition above fails and
					// the call returns without recursing.
					if ((previousValue != null))
					{
						this._AuthoringTypes.Entity = null;
						previousValue.Services.Remove(this);
					}
					this._AuthoringTypes.Entity = value;
					// Add runs attach_Services, which assigns this same parent back; the reference
					// already holds it, so that nested call ends at the condition.
					if ((value != null))
					{
						value.Services.Add(this);
						// Written to the field directly so the authoring setter's exception check
						// is skipped; assigning a parent whose id is 3 leaves authoring equal to
						// 3.
						this._authoring = value.id;
					}
					else
					{
						// Clearing the parent resets the key to 0, which is then what will be
						// saved unless another parent is assigned.
						this._authoring = default(byte);
					}
					this.SendPropertyChanged("AuthoringTypes");
				}
			}
		}

	public event PropertyChangingEventHandler PropertyChanging;

	public event PropertyChangedEventHandler PropertyChanged;
	
	/// <summary>
	/// Protected and virtual so a subclass can change how change notifications are raised for every
	/// setter at once.
	/// </summary>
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

		/// <summary>
		/// Called by the EntitySet after an item is added; raises this object's changing event,
		/// then points the child's Service reference at this Service.
		/// </summary>
		private void attach_GroupOfEndpoints(GroupOfEndpoint entity)
		{
			this.SendPropertyChanging();
			entity.Service = this;
		}
		
		/// <summary>
		/// Called after an item is removed; the child's Service reference is cleared so the child
		/// no longer points here.
		/// </summary>
		private void detach_GroupOfEndpoints(GroupOfEndpoint entity)
		{
			this.SendPropertyChanging();
			entity.Service = null;
		}
}

	/// <summary>
	/// Lookup table keyed by a byte; its Services set is the inverse of Service.AuthoringTypes and
	/// holds the services whose authoring equals id.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AuthoringTypes")]
public class AuthoringTypes : INotifyPropertyChanging, INotifyPropertyChanged
{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private byte _id;
		
		private string _authoringType;

	private EntitySet<Service> _Services;

public AuthoringTypes()
{
	// The callbacks route Add and Remove on Services through Service.AuthoringTypes, which also
	// updates each Service's authoring key.
	this._Services = new EntitySet<Service>(new Action<Service>(this.attach_Services), new Action<Service>(this.detach_Services));
}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="TinyInt NOT NULL", IsPrimaryKey=true)]
public byte id
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}
		
		/// <summary>
		/// NText cannot be compared in a concurrency check, hence UpdateCheck.Never;
		/// CanBeNull=false declares the value must not be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_authoringType", DbType="NText NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string authoringType
		{
			get
			{
				return this._authoringType;
			}
			set
			{
				if ((this._authoringType != value))
				{
					this.SendPropertyChanging();
					this._authoringType = value;
					this.SendPropertyChanged("authoringType");
				}
			}
		}

		/// <summary>
		/// Same association name as on Service, so both properties describe one relationship from
		/// id to Service.authoring.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AuthoringTypes_Service", Storage="_Services", ThisKey="id", OtherKey="authoring")]
public EntitySet<Service> Services
		{
			get
			{
				return this._Services;
			}
			// Replaces the contents of the existing set; each added or removed Service goes
			// through the callbacks below.
			set
			{
				this._Services.Assign(value);
			}
		}

	public event PropertyChangingEventHandler PropertyChanging;

	public event PropertyChangedEventHandler PropertyChanged;
	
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

		/// <summary>
		/// Assigning through the Service setter removes the Service from any earlier parent's set
		/// and copies this id into its authoring key.
		/// </summary>
		private void attach_Services(Service entity)
		{
			this.SendPropertyChanging();
			entity.AuthoringTypes = this;
		}
		
		/// <summary>
		/// Through the Service setter this also resets that Service's authoring key to 0.
		/// </summary>
		private void detach_Services(Service entity)
		{
			this.SendPropertyChanging();
			entity.AuthoringTypes = null;
		}
}

	/// <summary>
	/// Row linking an optional app domain id and service id with a priority; no associations are
	/// declared, so both ids are plain values with no navigation property.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupOfServices")]
public class GroupOfService : INotifyPropertyChanging, INotifyPropertyChanged
{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private System.Nullable<System.Guid> _appDomainId;
		
		private System.Nullable<System.Guid> _serviceId;
		
		private byte _priority;

public GroupOfService()
{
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
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}

		/// <summary>
		/// Nullable because the column allows NULL; a group row may exist without this link.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_appDomainId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> appDomainId
		{
			get
			{
				return this._appDomainId;
			}
			set
			{
				if ((this._appDomainId != value))
				{
					this.SendPropertyChanging();
					this._appDomainId = value;
					this.SendPropertyChanged("appDomainId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_serviceId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> serviceId
		{
			get
			{
				return this._serviceId;
			}
			set
			{
				if ((this._serviceId != value))
				{
					this.SendPropertyChanging();
					this._serviceId = value;
					this.SendPropertyChanged("serviceId");
				}
			}
		}

		/// <summary>
		/// TinyInt and byte both hold 0 to 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_priority", DbType="TinyInt NOT NULL")]
		public byte priority
		{
			get
			{
				return this._priority;
			}
			set
			{
				if ((this._priority != value))
				{
					this.SendPropertyChanging();
					this._priority = value;
					this.SendPropertyChanged("priority");
				}
			}
		}

	public event PropertyChangingEventHandler PropertyChanging;

	public event PropertyChangedEventHandler PropertyChanged;
	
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

	/// <summary>
	/// Row linking an optional application id and domain id with a priority; like GroupOfService it
	/// declares no associations.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupOfDomains")]
public class GroupOfDomain : INotifyPropertyChanging, INotifyPropertyChanged
{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private System.Nullable<System.Guid> _applicationId;
		
		private System.Nullable<System.Guid> _domainId;
		
		private byte _priority;

public GroupOfDomain()
{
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
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_applicationId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> applicationId
		{
			get
			{
				return this._applicationId;
			}
			set
			{
				if ((this._applicationId != value))
				{
					this.SendPropertyChanging();
					this._applicationId = value;
					this.SendPropertyChanged("applicationId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_domainId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> domainId
		{
			get
			{
				return this._domainId;
			}
			set
			{
				if ((this._domainId != value))
				{
					this.SendPropertyChanging();
					this._domainId = value;
					this.SendPropertyChanged("domainId");
				}
			}
		}

		/// <summary>
		/// TinyInt and byte both hold 0 to 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_priority", DbType="TinyInt NOT NULL")]
		public byte priority
		{
			get
			{
				return this._priority;
			}
			set
			{
				if ((this._priority != value))
				{
					this.SendPropertyChanging();
					this._priority = value;
					this.SendPropertyChanged("priority");
				}
			}
		}

	public event PropertyChangingEventHandler PropertyChanging;

	public event PropertyChangedEventHandler PropertyChanged;
	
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

	/// <summary>
	/// One row of dbo.Policies: an XML policy document plus the Endpoint and Operation rows that
	/// refer to it through policyId.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Policies")]
public class Policy : INotifyPropertyChanging, INotifyPropertyChanged
{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private System.Xml.Linq.XElement _policy1;
		
		private System.DateTime _createdDT;
		
		private string _description;

	private EntitySet<Endpoint> _Endpoints;
	
	private EntitySet<Operation> _Operations;

public Policy()
{
	// Both sets get callbacks so adding or removing an Endpoint or Operation keeps that child's
	// Policy reference in step.
	this._Endpoints = new EntitySet<Endpoint>(new Action<Endpoint>(this.attach_Endpoints), new Action<Endpoint>(this.detach_Endpoints));
			this._Operations = new EntitySet<Operation>(new Action<Operation>(this.attach_Operations), new Action<Operation>(this.detach_Operations));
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
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}
		
		/// <summary>
		/// Maps the column named policy to the property policy1; the column is non-nullable XML
		/// and, like the XML columns in Service, is excluded from concurrency checks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="policy", Storage="_policy1", DbType="Xml NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement policy1
		{
			get
			{
				return this._policy1;
			}
			set
			{
				if ((this._policy1 != value))
				{
					this.SendPropertyChanging();
					this._policy1 = value;
					this.SendPropertyChanged("policy1");
				}
			}
		}
		
		/// <summary>
		/// Unlike Service.createdDT, this one declares the column type and NOT NULL explicitly.
		/// </summary>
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
					this.SendPropertyChanging();
					this._createdDT = value;
					this.SendPropertyChanged("createdDT");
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
					this.SendPropertyChanging();
					this._description = value;
					this.SendPropertyChanged("description");
				}
			}
		}

		/// <summary>
		/// One-to-many from this id to Endpoint.policyId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Policy_Endpoint", Storage="_Endpoints", ThisKey="id", OtherKey="policyId")]
public EntitySet<Endpoint> Endpoints
		{
			get
			{
				return this._Endpoints;
			}
			set
			{
				this._Endpoints.Assign(value);
			}
		}
		
		/// <summary>
		/// One-to-many from this id to Operation.policyId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Policy_Operation", Storage="_Operations", ThisKey="id", OtherKey="policyId")]
public EntitySet<Operation> Operations
		{
			get
			{
				return this._Operations;
			}
			set
			{
				this._Operations.Assign(value);
			}
		}

	public event PropertyChangingEventHandler PropertyChanging;

	public event PropertyChangedEventHandler PropertyChanged;
	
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

		/// <summary>
		/// Each callback raises this object's changing event first, then points the child's Policy
		/// reference at this Policy on attach or clears it on detach.
		/// </summary>
		private void attach_Endpoints(Endpoint entity)
		{
			this.SendPropertyChanging();
			entity.Policy = this;
		}
		
		private void detach_Endpoints(Endpoint entity)
		{
			this.SendPropertyChanging();
			entity.Policy = null;
		}
		
		private void attach_Operations(Operation entity)
		{
			this.SendPropertyChanging();
			entity.Policy = this;
		}
		
		private void detach_Operations(Operation entity)
		{
			this.SendPropertyChanging();
			entity.Policy = null;
		}
}
}
