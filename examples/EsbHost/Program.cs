/*
 * Example host: does the host's part for one ESB service. It builds the ServiceHost from app.config
 * (address on 127.0.0.1, the ESB behavior extensions), hosts it for its ServiceConfigData with
 * ServiceHostActivator, adds the service-side tracing, opens the XOML workflow service of
 * Mediation/ and the WS-Transfer one of Transfer/, traces the errors of all three with
 * ServiceTraceErrorHandler, and prints what the behaviors trace until Enter is pressed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Linq;
using ESB;

namespace EsbHost
{
    public class EchoService : IGenericContract
    {
        [OperationInterceptor(Topic = "examples", Name = "Echo", Version = "1.0")]
        public Message ProcessMessage(Message message)
        {
            XmlDictionaryReader body = message.GetReaderAtBodyContents();
            body.MoveToContent();
            return Message.CreateMessage(message.Version, "urn:echo:reply", XElement.Load(body));
        }
    }

    /// <summary>
    /// A post-configuration extension (applyConfiguration in app.config): prints the service it configures
    /// </summary>
    public class ConfigurationPrinter
    {
        public ConfigurationPrinter(ServiceHostBase host, ServiceConfigData config, ServiceModelSection model)
        {
            Console.WriteLine("applyConfiguration: service '{0}', configuration '{1}', {2} endpoint(s)",
                config.Name, model.Service.Name, model.Service.Endpoints.Count);
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = ServiceHostActivator.Activate(new ServiceHost(typeof(EchoService)), new ServiceConfigData() { Name = "Echo" });
            host.Description.Behaviors.Add(new TraceContextMessageServiceBehavior());
            VirtualServiceExtension service = host.Extensions.Find<VirtualServiceExtension>();
            service.Topic = "examples";
            service.Version = "1.0";
            service.ContextForward = ContextForwardType.ReceiveSendAll;
            host.Open();
            ServiceHostBase mediation = EsbHost.Mediation.MediationService.Open();
            ServiceHostBase transfer = EsbHost.Transfer.TransferService.Open();
            foreach (ServiceHostBase opened in new ServiceHostBase[] { host, mediation, transfer })
                foreach (ChannelDispatcher cd in opened.ChannelDispatchers)
                    cd.ErrorHandlers.Add(new ServiceTraceErrorHandler());

            foreach (ChannelDispatcher cd in host.ChannelDispatchers)
                foreach (EndpointDispatcher ed in cd.Endpoints)
                    foreach (DispatchOperation operation in ed.DispatchRuntime.Operations)
                        Console.WriteLine("{0} {1}: invoker {2}", ed.EndpointAddress.Uri, operation.Name, operation.Invoker.GetType().Name);
            Console.WriteLine("Listening; press Enter to stop");
            Console.ReadLine();
            transfer.Close();
            mediation.Close();
            host.Close();
        }
    }
}
