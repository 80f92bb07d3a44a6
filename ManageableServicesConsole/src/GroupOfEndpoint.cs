/*
 * Maps one row of the dbo.GroupOfEndpoints table for LINQ to SQL. Each row links an optional
 * service and an optional endpoint by their Guid keys and carries an isClient flag. Every scalar
 * setter raises PropertyChanging before and PropertyChanged after a real change, which lets a
 * change-tracking DataContext learn what to write back. The Endpoint and Service reference
 * properties keep the foreign-key Guids and the other side's GroupOfEndpoints collections in step.
 * Once a reference is loaded or assigned, its key may only be changed through that reference.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupOfEndpoints")]
	public class GroupOfEndpoint : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty property name, reused by every changing notice
		/// so no allocation happens per set; listeners learn only that something on this row is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _id;
		
		private System.Nullable<System.Guid> _serviceId;
		
		private System.Nullable<System.Guid> _endpointId;
		
		private bool _isClient;
		
		private EntityRef<Endpoint> _Endpoint;
		
		private EntityRef<Service> _Service;

		public GroupOfEndpoint()
		{
			// Default EntityRef values hold no entity and report HasLoadedOrAssignedValue as
			// false, so the raw serviceId and endpointId setters stay usable until a reference is
			// loaded or assigned.
			this._Endpoint = default(EntityRef<Endpoint>);
			this._Service = default(EntityRef<Service>);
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
				// Setting the same Guid again raises no notices, so it is not recorded as a
				// change.
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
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
					// Once the Service reference is loaded or assigned, the key must follow it, so
					// changing the raw Guid here throws and callers must assign Service instead.
					if (this._Service.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._serviceId = value;
					this.SendPropertyChanged("serviceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_endpointId", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> endpointId
		{
			get
			{
				return this._endpointId;
			}
			set
			{
				if ((this._endpointId != value))
				{
					// Same guard as serviceId: after Endpoint is loaded or assigned, the key is
					// changed only through Endpoint.
					if (this._Endpoint.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._endpointId = value;
					this.SendPropertyChanged("endpointId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_isClient", DbType="Bit NOT NULL")]
		public bool isClient
		{
			get
			{
				return this._isClient;
			}
			set
			{
				if ((this._isClient != value))
				{
					this.SendPropertyChanging();
					this._isClient = value;
					this.SendPropertyChanged("isClient");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Endpoint_GroupOfEndpoint", Storage="_Endpoint", ThisKey="endpointId", OtherKey="id", IsForeignKey=true)]
		public Endpoint Endpoint
		{
			get
			{
				return this._Endpoint.Entity;
			}
			set
			{
				Endpoint previousValue = this._Endpoint.Entity;
				// Runs for a different entity, or on the first assignment even of null: on a new
				// row, Endpoint = null still clears endpointId and marks the reference assigned,
				// after which the endpointId setter throws.
				if (((previousValue != value) 
							|| (this._Endpoint.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before leaving the old endpoint's collection,
						// so a nested call back into this setter with null sees nothing to change.
						this._Endpoint.Entity = null;
						previousValue.GroupOfEndpoints.Remove(this);
					}
					this._Endpoint.Entity = value;
					if ((value != null))
					{
						value.GroupOfEndpoints.Add(this);
						// Writes the backing field directly, bypassing the endpointId setter and
						// its throw, and raising no separate endpointId notice.
						this._endpointId = value.id;
					}
					else
					{
						this._endpointId = default(Nullable<System.Guid>);
					}
					this.SendPropertyChanged("Endpoint");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Service_GroupOfEndpoint", Storage="_Service", ThisKey="serviceId", OtherKey="id", IsForeignKey=true)]
		public Service Service
		{
			get
			{
				return this._Service.Entity;
			}
			set
			{
				Service previousValue = this._Service.Entity;
				// Mirrors the Endpoint setter: the reference, the service's GroupOfEndpoints
				// collection and serviceId change together inside one pair of notices.
				if (((previousValue != value) 
							|| (this._Service.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Service.Entity = null;
						previousValue.GroupOfEndpoints.Remove(this);
					}
					this._Service.Entity = value;
					if ((value != null))
					{
						value.GroupOfEndpoints.Add(this);
						this._serviceId = value.id;
					}
					else
					{
						this._serviceId = default(Nullable<System.Guid>);
					}
					this.SendPropertyChanged("Service");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before any field changes so a tracker can record the old values first.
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
