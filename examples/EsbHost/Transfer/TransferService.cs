/*
 * Example host's WS-Transfer workflow service: hosts Transfer.xoml (a WorkflowIntegrator whose XPathIfElse
 * routes by the request's action to WSRT_Create, WSRT_Get, WSRT_Put, WSRT_Delete and WSRT_Mex) for the
 * contract ESB.IGenericContract, with Transfer.wsdl as the service's config data for WSRT_Mex, configured
 * by the <service name="Transfer"> of app.config.
 */
using System;
using System.IO;
using System.ServiceModel;
using ESB;

namespace EsbHost.Transfer
{
    public static class TransferService
    {
        public static ServiceHostBase Open()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Transfer");
            var host = new WorkflowServiceHost(Path.Combine(folder, "Transfer.xoml"));
            ServiceHostActivator.Activate(host, new ServiceConfigData() { Name = "Transfer", Wsdl = File.ReadAllText(Path.Combine(folder, "Transfer.wsdl")) });
            host.Open();
            return host;
        }
    }
}
