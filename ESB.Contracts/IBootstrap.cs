using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ESB
{
    /// <summary>
    /// Bootstrap contract: a host asks for its metadata and reports its hosting status and errors
    /// </summary>
    [ServiceContract]
    public interface IBootstrap
    {
        [OperationContract]
        HostMetadata GetMetadata(string hostName, string applicationName, string machineName, string optionServiceName);

        [OperationContract(IsOneWay = true)]
        void HostingStatus(string hostName, string applicationName, string machineName, string action, List<ServiceHostActivatorStatus> hostedServicesStatus);

        [OperationContract(IsOneWay = true)]
        void HostingError(string hostName, string applicationName, string machineName, string action, string reason);
    }
}
