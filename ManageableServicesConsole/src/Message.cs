/*
 * Maps one row of dbo.Messages for LINQ to SQL: key, name, version, action, two flags, an optional
 * type name, description, timestamps, source URL, schema type, and XML headers and body. Two
 * foreign keys tie each message to a ProtectionLevel row through a byte key and optionally to a
 * Schema through a Guid key. Scalar setters raise PropertyChanging then PropertyChanged only when
 * the value really differs. The ProtectionLevel1 and Schema reference setters keep the key fields
 * and the other side's Messages collections in step. Schema's attach and detach callbacks call
 * back into the Schema setter here, so either side can be changed.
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
	using System.Xml.Linq;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Messages")]
	public class Message : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared changing argument with an empty property name; listeners learn only that this row
		/// is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private string _name;
		
		private string _version;
		
		private string _action;
		
		private bool _isTyped;
		
		private bool _direction;
		
		private string _typeFullName;
		
		private byte _protectionLevel;
		
		private System.Nullable<System.Guid> _schemaId;
		
		private string _description;
		
		private System.DateTime _createdDT;
		
		private System.Nullable<System.DateTime> _updatedDT;
		
		private string _sourceUrl;
		
		private string _schemaType;
		
		private System.Xml.Linq.XElement _headers;
		
		private System.Xml.Linq.XElement _body;
		
		private EntityRef<ProtectionLevel> _ProtectionLevel1;
		
		private EntityRef<Schema> _Schema;

		/// <summary>
		/// Default EntityRef values start empty and unassigned, so protectionLevel and schemaId can
		/// be set directly until a reference is loaded or assigned.
		/// </summary>
		public Message()
		{
			this._ProtectionLevel1 = default(EntityRef<ProtectionLevel>);
			this._Schema = default(EntityRef<Schema>);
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", DbType="VarChar(256) NOT NULL", CanBeNull=false)]
		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				// String inequality compares contents, so assigning an equal string raises no
				// notices; the setter does not itself check for null even though the mapping marks
				// the column non-nullable.
				if ((this._name != value))
				{
					this.SendPropertyChanging();
					this._name = value;
					this.SendPropertyChanged("name");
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
					this.SendPropertyChanging();
					this._version = value;
					this.SendPropertyChanged("version");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_action", DbType="VarChar(256) NOT NULL", CanBeNull=false)]
		public string action
		{
			get
			{
				return this._action;
			}
			set
			{
				if ((this._action != value))
				{
					this.SendPropertyChanging();
					this._action = value;
					this.SendPropertyChanged("action");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_isTyped", DbType="Bit NOT NULL")]
		public bool isTyped
		{
			get
			{
				return this._isTyped;
			}
			set
			{
				if ((this._isTyped != value))
				{
					this.SendPropertyChanging();
					this._isTyped = value;
					this.SendPropertyChanged("isTyped");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_direction", DbType="Bit NOT NULL")]
		public bool direction
		{
			get
			{
				return this._direction;
			}
			set
			{
				if ((this._direction != value))
				{
					this.SendPropertyChanging();
					this._direction = value;
					this.SendPropertyChanged("direction");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_typeFullName", DbType="VarChar(256)")]
		public string typeFullName
		{
			get
			{
				return this._typeFullName;
			}
			set
			{
				if ((this._typeFullName != value))
				{
					this.SendPropertyChanging();
					this._typeFullName = value;
					this.SendPropertyChanged("typeFullName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_protectionLevel", DbType="TinyInt NOT NULL")]
		public byte protectionLevel
		{
			get
			{
				return this._protectionLevel;
			}
			set
			{
				if ((this._protectionLevel != value))
				{
					// As with schemaId, the byte key becomes fixed once ProtectionLevel1 is loaded
					// or assigned; change it by assigning ProtectionLevel1.
					if (this._ProtectionLevel1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._protectionLevel = value;
					this.SendPropertyChanged("protectionLevel");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schemaId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> schemaId
		{
			get
			{
				return this._schemaId;
			}
			set
			{
				if ((this._schemaId != value))
				{
					if (this._Schema.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._schemaId = value;
					this.SendPropertyChanged("schemaId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_description", DbType="VarChar(512) NOT NULL", CanBeNull=false)]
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
		/// A new Message holds DateTime.MinValue here until a value is set.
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
		
		/// <summary>
		/// Nullable, so null stands for no update time being recorded.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_updatedDT", DbType="DateTime")]
		public System.Nullable<System.DateTime> updatedDT
		{
			get
			{
				return this._updatedDT;
			}
			set
			{
				if ((this._updatedDT != value))
				{
					this.SendPropertyChanging();
					this._updatedDT = value;
					this.SendPropertyChanged("updatedDT");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_sourceUrl", DbType="VarChar(256)")]
		public string sourceUrl
		{
			get
			{
				return this._sourceUrl;
			}
			set
			{
				if ((this._sourceUrl != value))
				{
					this.SendPropertyChanging();
					this._sourceUrl = value;
					this.SendPropertyChanged("sourceUrl");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schemaType", DbType="VarChar(256) NOT NULL", CanBeNull=false)]
		public string schemaType
		{
			get
			{
				return this._schemaType;
			}
			set
			{
				if ((this._schemaType != value))
				{
					this.SendPropertyChanging();
					this._schemaType = value;
					this.SendPropertyChanged("schemaType");
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never leaves this XML column out of the optimistic-concurrency comparison
		/// LINQ to SQL makes on update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_headers", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement headers
		{
			get
			{
				return this._headers;
			}
			set
			{
				// XElement has no value equality operator, so this compares references: editing
				// the current element in place raises no notices, and only assigning a different
				// XElement object does.
				if ((this._headers != value))
				{
					this.SendPropertyChanging();
					this._headers = value;
					this.SendPropertyChanged("headers");
				}
			}
		}
		
		/// <summary>
		/// Same rules as headers: compared by reference and excluded from concurrency checks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_body", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement body
		{
			get
			{
				return this._body;
			}
			set
			{
				if ((this._body != value))
				{
					this.SendPropertyChanging();
					this._body = value;
					this.SendPropertyChanged("body");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProtectionLevel_Message", Storage="_ProtectionLevel1", ThisKey="protectionLevel", OtherKey="id", IsForeignKey=true)]
		public ProtectionLevel ProtectionLevel1
		{
			get
			{
				return this._ProtectionLevel1.Entity;
			}
			set
			{
				ProtectionLevel previousValue = this._ProtectionLevel1.Entity;
				// Runs for a different entity, or on the first assignment even of null, which then
				// marks the reference as assigned and locks the protectionLevel key.
				if (((previousValue != value) 
							|| (this._ProtectionLevel1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before leaving the old collection, so any
						// nested call back into this setter with null finds nothing to change.
						this._ProtectionLevel1.Entity = null;
						previousValue.Messages.Remove(this);
					}
					this._ProtectionLevel1.Entity = value;
					if ((value != null))
					{
						value.Messages.Add(this);
						this._protectionLevel = value.id;
					}
					else
					{
						// Detaching resets the key to 0, the default byte, because the field
						// cannot hold null.
						this._protectionLevel = default(byte);
					}
					this.SendPropertyChanged("ProtectionLevel1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Schema_Message", Storage="_Schema", ThisKey="schemaId", OtherKey="id", IsForeignKey=true)]
		public Schema Schema
		{
			get
			{
				return this._Schema.Entity;
			}
			set
			{
				Schema previousValue = this._Schema.Entity;
				if (((previousValue != value) 
							|| (this._Schema.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Removing from the old schema's set runs Schema.detach_Messages, which
						// assigns null back to this property; with the reference already null and
						// marked assigned, that nested call does nothing.
						this._Schema.Entity = null;
						previousValue.Messages.Remove(this);
					}
					this._Schema.Entity = value;
					if ((value != null))
					{
						// Adding to the schema's set runs Schema.attach_Messages, which assigns
						// that schema back here; the reference already equals value by then, so
						// the nested call does nothing.
						value.Messages.Add(this);
						this._schemaId = value.id;
					}
					else
					{
						// Clearing the schema also clears schemaId, since this association is
						// optional.
						this._schemaId = default(Nullable<System.Guid>);
					}
					this.SendPropertyChanged("Schema");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field changes so a tracker can record the old values first.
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
	}
}
