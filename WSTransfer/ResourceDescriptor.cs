// The descriptor of a created resource: a reference parameter of its endpoint address, so requests to the
// resource carry it as a message header in the service bus namespace
using System;
using System.Runtime.Serialization;

namespace WSTransfer
{
    [DataContract(Name = "ResourceDescriptor", Namespace = Transfer.ServiceBusNamespace)]
    public class ResourceDescriptor
    {
        [DataMember(Order = 0)]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        public string Topic { get; set; }

        [DataMember(Order = 2)]
        public DateTime Created { get; set; }

        [DataMember(Order = 3)]
        public DateTime Expires { get; set; }
    }
}
