/*
 * Holds the identity and routing details of an ESB service (owner, id, name, version, topic,
 * context forwarding and mediators) in one object. The same object can be registered as a service
 * host extension and as a workflow runtime service. Current finds it from whichever side is
 * active: the host of the current WCF operation first, otherwise the given workflow execution
 * context.
 */
using System;
using System.ServiceModel;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

namespace ESB
{
	/// <summary>
	/// Provides a way to access ESB service info
	/// Both, as a client and as a service
	/// </summary>
	[Serializable]
	public sealed class VirtualServiceExtension : WorkflowRuntimeService, System.ServiceModel.IExtension<ServiceHostBase>
	{
		private string _ownerName;
		public string OwnerName
		{
			get {return _ownerName;}
			set {_ownerName = value;}
		}
		private Guid _id;
		public Guid Id
		{
			get {return _id;}
			set {_id = value;}
		}
		private string _name;
		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}
		private string _version;
		public string Version
		{
			get {return _version;}
			set {_version = value;}
		}
		private string _topic;
		public string Topic
		{
			get {return _topic;}
			set {_topic = value;}
		}
		private ContextForwardType _contextForward;
		public ContextForwardType ContextForward
		{
			get {return _contextForward;}
			set {_contextForward = value;}
		}
		private MediatorElementCollection _mediators;
		public MediatorElementCollection Mediators
		{
			get {return _mediators;}
			set {_mediators = value;}
		}

		#region Methods
		public void Attach(System.ServiceModel.ServiceHostBase owner)
		{
		}
		public void Detach(System.ServiceModel.ServiceHostBase owner)
		{
		}
		public static VirtualServiceExtension Current()
		{
			return Current(null);
		}
		/// <summary>
		/// Host lookup wins whenever an operation context with a host exists, so the context
		/// argument is ignored inside a service call. Returns null when neither source is available
		/// or when no extension of this type is registered.
		/// </summary>
		public static VirtualServiceExtension Current(System.Workflow.ComponentModel.ActivityExecutionContext context)
		{
			// Service
			if (OperationContext.Current != null && OperationContext.Current.Host != null)
				return OperationContext.Current.Host.Extensions.Find<VirtualServiceExtension>();
			// Client
			else if (context != null)
				return context.GetService<VirtualServiceExtension>();

			return null;
		}
		public override string ToString()
		{
			return string.Format("{0}: {1}, {2}_{3}-{4}", OwnerName, Id, Name, Version, Topic);
		}
		#endregion
	}
}
