/*
 * Endpoint behavior that replaces a service endpoint's address filter. The dispatcher then accepts
 * only messages matching either a prebuilt MessageFilter or an XPath compiled with a plain
 * XPathMessageContext. When disabled, the endpoint keeps its existing filter. Applying it on the
 * client side throws.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Diagnostics;

namespace ESB
{
	/// <summary>
	/// This class defines filter setup of the address of an endpoint.
	/// </summary>
	class FilteringEndpointBehavior : IEndpointBehavior
	{
		private MessageFilter _filter = null;
		private string _xpath = string.Empty;
		private bool _enable = true;

		public FilteringEndpointBehavior(string xpath, bool enable)
		{
			_xpath = xpath;
			_enable = enable;
		}
		public FilteringEndpointBehavior(MessageFilter filter, bool enable)
		{
			_filter = filter;
			_enable = enable;
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			throw new System.InvalidOperationException("This behavior is supported only in the service.");
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			if (_enable)
			{
				// A supplied filter takes precedence. The XPath constructor leaves _filter null,
				// so its expression is used instead.
				endpointDispatcher.AddressFilter = _filter != null ? _filter : new XPathMessageFilter(_xpath, new XPathMessageContext());
				EsbTrace.Event(TraceEventType.Verbose, TraceCode.Subscribe, "Endpoint address filter has been setup");
			}
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
	}
}
