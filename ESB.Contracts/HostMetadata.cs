using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESB
{
    /// <summary>
    /// Metadata of the services hosted by one host
    /// </summary>
    [DataContract]
    public class HostMetadata
    {
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public string ApplicationName { get; set; }
        [DataMember]
        public string MachineName { get; set; }
        [DataMember]
        public string AssemblyNames { get; set; }
        [DataMember]
        public ServiceMetadataCollection List { get; set; }
    }

    /// <summary>
    /// Metadata of one service: its names, base addresses and resources
    /// </summary>
    [DataContract]
    public class ServiceMetadata
    {
        [DataMember]
        public string AppDomainHostName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Topic { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string BaseAddresses { get; set; }
        [DataMember]
        public string Config { get; set; }
        [DataMember]
        public string Xoml { get; set; }
        [DataMember]
        public string Rules { get; set; }
        [DataMember]
        public string Wsdl { get; set; }
        [DataMember]
        public string Xslt { get; set; }
    }

    [CollectionDataContract]
    public class ServiceMetadataCollection : List<ServiceMetadata>
    {
    }

    /// <summary>
    /// Hosting status of one service, reported by the host
    /// </summary>
    [DataContract]
    public class ServiceHostActivatorStatus
    {
    }
}
