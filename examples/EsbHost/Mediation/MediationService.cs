/*
 * Example host's workflow service: hosts Mediation.xoml (a WorkflowIntegrator that copies the
 * request, inspects and routes it by its action, and replies with the message that the 'reply'
 * mediator of Mediation.xslt creates) for the contract ESB.IGenericContract, configured by the
 * <service name="Mediation"> of app.config.
 */
using System;
using System.IO;
using System.ServiceModel;
using ESB;

namespace EsbHost.Mediation
{
    public static class MediationService
    {
        public static ServiceHostBase Open()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mediation");
            var host = new WorkflowServiceHost(Path.Combine(folder, "Mediation.xoml"));
            ServiceHostActivator.Activate(host, new ServiceConfigData() { Name = "Mediation", Xslt = File.ReadAllText(Path.Combine(folder, "Mediation.xslt")) });
            host.Open();
            return host;
        }
    }
}
