/*
 * Endpoint behavior that installs a TraceMessageClientInspector on client endpoints, gives it the
 * endpoint and its own VirtualServiceExtension, and logs the installation. It serves the client
 * side only: applying it to a service endpoint throws NotSupportedException.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Diagnostics;

namespace ESB
{
	public class TraceMessageEndpointBehavior : IEndpointBehavior
	{
		private VirtualServiceExtension _serviceExtension;
		public VirtualServiceExtension ServiceExtension
		{
			get { return _serviceExtension; }
			set { _serviceExtension = value;}
		}
		#region IEndpointBehavior Members

		public void AddBindingParameters(ServiceEndpoint serviceEndpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ServiceEndpoint serviceEndpoint, ClientRuntime clientRuntime)
		{
			// Each client runtime gets its own inspector, copying ServiceExtension at this moment.
			// ServiceExtension must therefore be set before WCF applies the behavior; later
			// changes do not reach inspectors already created.
			var inspector = new TraceMessageClientInspector()
			{
				ServiceEndpoint = serviceEndpoint,
				ServiceExtension = this.ServiceExtension
			};
			clientRuntime.MessageInspectors.Add(inspector);

			Trace.WriteLine(string.Format("[{0}] TraceMessageInspector has been added, endpoint = '{1}', address = {2}",
				ServiceExtension != null ? ServiceExtension.ToString() : "?", serviceEndpoint.Name, serviceEndpoint.Address.Uri.AbsolutePath));
		}

		public void ApplyDispatchBehavior(ServiceEndpoint serviceEndpoint, EndpointDispatcher endpointDispatcher)
		{
			throw new NotSupportedException("TraceMessageEndpointBehavior.ApplyDispatchBehavior");
		}

		public void Validate(ServiceEndpoint serviceEndpoint)
		{
		}

		#endregion
	}
}
