/*
 * Maps one row of dbo.Schemas for LINQ to SQL: a Guid key, a namespace and optional prefix, an XML
 * column held in schema1, a description, a creation time and a source URL. Its Messages set is the
 * one-to-many side of the Schema_Message association, matched against Message.schemaId. The set's
 * attach and detach callbacks route every add or remove through Message.Schema, which also updates
 * Message.schemaId. Both ends therefore stay consistent whichever side the caller changes.
 */
namespace ManageableServicesConsole
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Xml.Linq;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Schemas")]
	public class Schema : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private string _namespace;
		
		private string _prefix;
		
		private System.Xml.Linq.XElement _schema1;
		
		private string _description;
		
		private System.DateTime _createdDT;
		
		private string _sourceUrl;
		
		private EntitySet<Message> _Messages;

		public Schema()
		{
			// The two delegates run whenever a Message enters or leaves the set, so membership
			// changes never bypass Message.Schema.
			this._Messages = new EntitySet<Message>(new Action<Message>(this.attach_Messages), new Action<Message>(this.detach_Messages));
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
		/// The @ escape is needed because namespace is a C# keyword; Name maps the property to the
		/// namespace column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="namespace", Storage="_namespace", DbType="VarChar(128) NOT NULL", CanBeNull=false)]
		public string @namespace
		{
			get
			{
				return this._namespace;
			}
			set
			{
				if ((this._namespace != value))
				{
					this.SendPropertyChanging();
					this._namespace = value;
					this.SendPropertyChanged("@namespace");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_prefix", DbType="VarChar(16)")]
		public string prefix
		{
			get
			{
				return this._prefix;
			}
			set
			{
				if ((this._prefix != value))
				{
					this.SendPropertyChanging();
					this._prefix = value;
					this.SendPropertyChanged("prefix");
				}
			}
		}
		
		/// <summary>
		/// The mapping brackets the column name as [schema]; the setter compares XElement
		/// references, so in-place edits raise no notices.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="[schema]", Storage="_schema1", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		public System.Xml.Linq.XElement schema1
		{
			get
			{
				return this._schema1;
			}
			set
			{
				if ((this._schema1 != value))
				{
					this.SendPropertyChanging();
					this._schema1 = value;
					this.SendPropertyChanged("schema1");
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Schema_Message", Storage="_Messages", ThisKey="id", OtherKey="schemaId")]
		public EntitySet<Message> Messages
		{
			get
			{
				return this._Messages;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the set object, so
				// the callbacks wired in the constructor still run for messages moved in or out.
				this._Messages.Assign(value);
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
		/// The Schema raises its own changing notice before one of its messages is repointed.
		/// </summary>
		private void attach_Messages(Message entity)
		{
			this.SendPropertyChanging();
			// Routing through Message.Schema sets the message's schemaId from this id and takes
			// the message out of any schema it belonged to before.
			entity.Schema = this;
		}
		
		private void detach_Messages(Message entity)
		{
			this.SendPropertyChanging();
			// Clearing Message.Schema also resets that message's schemaId to null.
			entity.Schema = null;
		}
	}
}
