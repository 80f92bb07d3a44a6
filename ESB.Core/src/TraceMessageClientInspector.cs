/*
 * Client-side message inspector that writes each outgoing request and each incoming reply to the
 * trace output. Each entry is labelled with the owning virtual service and the endpoint name. The
 * endpoint and extension are assigned by TraceMessageEndpointBehavior when it installs the
 * inspector. Without an endpoint nothing is traced, and a missing extension shows as "?".
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Diagnostics;
using System.ServiceModel.Dispatcher;

namespace ESB
{
	public class TraceMessageClientInspector : IClientMessageInspector
	{
		private ServiceEndpoint _serviceEndpoint;
		/// <summary>
		/// Set by TraceMessageEndpointBehavior
		/// </summary>
		public ServiceEndpoint ServiceEndpoint
		{
			get {return _serviceEndpoint;}
			set {_serviceEndpoint = value;}
		}
		private VirtualServiceExtension _serviceExtension;
		public VirtualServiceExtension ServiceExtension
		{
			get {return _serviceExtension;}
			set {_serviceExtension = value;}
		}

		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
			var owner = ServiceExtension != null ? ServiceExtension.ToString() : "?";
			if (reply != null && ServiceEndpoint != null)
			{
				if (correlationState != null)
				{
					Trace.WriteLine(correlationState, string.Format("[{0}] {1}: CorrelationMessage.AfterReceiveReply\r\n", owner, ServiceEndpoint.Name));
				}
				Trace.WriteLine(reply, string.Format("[{0}] {1}.AfterReceiveReply\r\n", owner, ServiceEndpoint.Name));
				Trace.WriteLine(string.Empty);
			}
		}

		public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
		{
			var owner = (ServiceExtension != null) ? ServiceExtension.ToString() : "?";
			if (request != null && ServiceEndpoint != null)
			{
				Trace.WriteLine(request, string.Format("[{0}] {1}.BeforeSendRequest\r\n", owner, ServiceEndpoint.Name));
				Trace.WriteLine(string.Empty);
			}

			// The request is returned as correlation state, so WCF passes it back to
			// AfterReceiveReply, which traces it next to the reply.
			return request;
		}
	}
}
