/*
 * Traces the endpoints of the service it is attached to and gives every endpoint dispatcher its
 * own TraceContextMessageInspector, so each endpoint's requests and replies are traced. It adds no
 * binding parameters and validates nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace ESB
{
    public class TraceContextMessageServiceBehavior : IServiceBehavior
    {
        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("[{0}] Endpoints in the Service '{1}'",
                AppDomain.CurrentDomain.FriendlyName, description.ConfigurationName));

            foreach (ServiceEndpoint se in description.Endpoints)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("  name = {0}, address = {1}",
                    se.Name, se.Address.ToString()));
            }

            // Walks the host's channel dispatchers rather than description.Endpoints, because
            // inspectors attach to the runtime EndpointDispatcher objects, which exist by the time
            // ApplyDispatchBehavior runs.
            foreach (ChannelDispatcher cd in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher ed in cd.Endpoints)
                {
                    ed.DispatchRuntime.MessageInspectors.Add(new TraceContextMessageInspector());
                    System.Diagnostics.Trace.WriteLine(String.Format("TraceMessageServiceInspector has been added, service '{0}', address = '{1}'", 
                        serviceHostBase.Description.Name, ed.EndpointAddress.Uri.AbsoluteUri));
                }
            }
        }

        public void Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
        }

        #endregion
    }
}
