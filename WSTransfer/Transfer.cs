// WS-Transfer (namespace http://schemas.xmlsoap.org/ws/2004/09/transfer) with its resource-transfer
// extension (WS-RT): names, and the reading and writing that the requests and responses share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;

namespace WSTransfer
{
    /// <summary>
    /// Holds the names and helpers the request and response classes share. Being internal, it is
    /// reached only from inside its assembly.
    /// </summary>
    internal static class Transfer
    {
        public const string Namespace = "http://schemas.xmlsoap.org/ws/2004/09/transfer";
        public const string RtNamespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer";
        public const string MexNamespace = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        public const string AddressingNamespace = "http://www.w3.org/2005/08/addressing";
        /// <summary>
        /// The namespace of the ResourceDescriptor data contract, and so of the reference-parameter
        /// header carrying it.
        /// </summary>
        public const string ServiceBusNamespace = "http://servicebus.example/schemas/sb/2005/06/servicebus";

        /// <summary>
        /// Request actions are the transfer namespace plus "/Create", "/Get", "/Put" or "/Delete".
        /// The responses append "Response" to them.
        /// </summary>
        public const string CreateAction = Namespace + "/Create";
        public const string GetAction = Namespace + "/Get";
        public const string PutAction = Namespace + "/Put";
        public const string DeleteAction = Namespace + "/Delete";

        /// <summary>
        /// Ends with "/", so only URIs under Modes match it. Put.Validate(List) uses it to split
        /// supported modes from supported dialects.
        /// </summary>
        public const string ModesPrefix = RtNamespace + "/Modes/";
        public const string ModeReplace = ModesPrefix + "Replace";
        public const string ModeInsert = ModesPrefix + "Insert";
        public const string ModeRemove = ModesPrefix + "Remove";

        /// <summary>
        /// The implicit string-to-XNamespace conversion lets callers build names as Rt +
        /// "Lifetime".
        /// </summary>
        public static readonly XNamespace Rt = RtNamespace;
        public static readonly XNamespace Mex = MexNamespace;

        /// <summary>
        /// Returns rather than throws, so callers write throw Transfer.Fault(...). The code is a
        /// Sender fault with the subcode in ns, and the reason is String.Format(format, args).
        /// </summary>
        public static FaultException Fault(string ns, string subcode, string format, params object[] args)
        {
            return new FaultException(new FaultReason(String.Format(format, args)), FaultCode.CreateSenderFaultCode(subcode, ns));
        }

        // a request uses the resource-transfer extension when it carries the wsrt:ResourceTransfer header;
        // the header is understood here
        public static bool IsResourceTransfer(Message message)
        {
            // A negative index means the header is absent. FindHeader throws if the header occurs
            // more than once.
            int index = message.Headers.FindHeader("ResourceTransfer", RtNamespace);
            if (index < 0)
                return false;
            try
            {
                // Marking the header understood keeps a mustUnderstand check on it from faulting
                // the request.
                message.Headers.UnderstoodHeaders.Add(message.Headers[index]);
            }
            catch (NotImplementedException)
            {
                // Mono does not implement UnderstoodHeaders
            }
            return true;
        }

        // the first body element; when present it must be the WS-RT element of the request
        public static XElement ReadBody(Message message, string name)
        {
            // An empty body gives null. For Get that means the whole resource, while Put turns it
            // into a fault.
            if (message.IsEmpty)
                return null;
            XElement body;
            // Reading the body consumes the message, which can be read only once. Callers check
            // IsResourceTransfer first so that plain bodies stay unread.
            using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                reader.MoveToContent();
                // MoveToContent skips whitespace. Only the first element is read and any following
                // siblings are ignored; non-element content gives null.
                body = reader.NodeType == XmlNodeType.Element ? (XElement)XNode.ReadFrom(reader) : null;
            }
            // The full name must match. For example, name "Put" needs {RtNamespace}Put, and a
            // same-named element in another namespace faults.
            if (body != null && body.Name != Rt + name)
                throw Fault(Namespace, "InvalidRepresentation", "A resource-transfer {0} request must carry a wsrt:{0} body, not '{1}'", name, body.Name);
            return body;
        }

        // the dialects that the expressions use: their own Dialect or the one of the request element
        public static List<string> Dialects(XElement request, IEnumerable<XElement> expressions)
        {
            List<string> dialects = new List<string>();
            // The request element's Dialect applies to every expression that has none of its own.
            string common = request == null ? null : (string)request.Attribute("Dialect");
            foreach (XElement expression in expressions)
            {
                // An expression's own Dialect wins. With neither its own nor a common one, the
                // expression adds nothing.
                string dialect = (string)expression.Attribute("Dialect") ?? common;
                if (dialect != null && !dialects.Contains(dialect))
                    dialects.Add(dialect);
            }
            // The common dialect is checked even with no expressions. For example, request Dialect
            // A with expressions B and one without gives [B, A].
            if (common != null && !dialects.Contains(common))
                dialects.Add(common);
            return dialects;
        }

        public static void CheckSupported(string what, string fault, IEnumerable<string> used, List<string> supported)
        {
            // List.Contains compares strings ordinally and case-sensitively. The first unsupported
            // value faults, and the reason lists every supported value.
            foreach (string value in used)
                if (!supported.Contains(value))
                    throw Fault(RtNamespace, fault, "The {0} '{1}' is not supported; supported: {2}", what, value, String.Join(", ", supported.ToArray()));
        }

        public static void CheckLimit(string what, int count, uint limit)
        {
            // A limit of 0 disables the check. For example, count 5 with limit 3 faults, while 3
            // with 3 passes.
            if (limit > 0 && count > limit)
                throw Fault(RtNamespace, "LimitExceeded", "The request carries {0} {1}; at most {2} are allowed", count, what, limit);
        }

        // the version of the request being answered, else SOAP 1.2 with WS-Addressing 1.0
        public static MessageVersion Version()
        {
            // Outside a service operation there is no OperationContext, so replies fall back to
            // SOAP 1.2 with WS-Addressing 1.0.
            return OperationContext.Current != null ? OperationContext.Current.IncomingMessageVersion : MessageVersion.Soap12WSAddressing10;
        }

        public static Message CreateMessage(string action, bool isResourceTransfer, Action<XmlDictionaryWriter> body)
        {
            // A null writer gives an empty body. Otherwise the delegate runs whenever the body is
            // written.
            Message message = body == null
                ? Message.CreateMessage(Version(), action)
                : Message.CreateMessage(Version(), action, new DelegateBodyWriter(body));
            if (isResourceTransfer)
                message.Headers.Add(new ResourceTransferHeader());
            return message;
        }

        // wsa:Address and wsa:ReferenceParameters of the version in use (WS-Addressing 1.0 where the binding has none)
        public static void WriteEndpointReference(XmlDictionaryWriter writer, EndpointAddress address)
        {
            // Only August 2004 addressing gets its own namespace. Any other version, including
            // None, uses WS-Addressing 1.0.
            string wsa = Version().Addressing == AddressingVersion.WSAddressingAugust2004 ? "http://schemas.xmlsoap.org/ws/2004/08/addressing" : AddressingNamespace;
            writer.WriteElementString("wsa", "Address", wsa, address.Uri.AbsoluteUri);
            // An address without headers gets no ReferenceParameters element at all.
            if (address.Headers.Count == 0)
                return;
            writer.WriteStartElement("wsa", "ReferenceParameters", wsa);
            foreach (AddressHeader header in address.Headers)
                if (IsMono)
                    WriteMonoAddressHeader(writer, header);
                else
                    header.WriteAddressHeader(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The Mono.Runtime type exists only under the Mono runtime.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        // Mono writes a header made by AddressHeader.CreateAddressHeader(name, ns, value) with the value's own root
        // element inside the header element (and reads its message headers without it): write it without
        private static void WriteMonoAddressHeader(XmlDictionaryWriter writer, AddressHeader header)
        {
            XElement element;
            using (XmlDictionaryReader reader = header.GetAddressHeaderReader())
            {
                reader.MoveToContent();
                element = (XElement)XNode.ReadFrom(reader);
            }
            List<XElement> children = element.Elements().ToList();
            // Example:
            // <ResourceDescriptor><ResourceDescriptor><Name/></ResourceDescriptor></ResourceDescriptor>
            // becomes <ResourceDescriptor><Name/></ResourceDescriptor>. Otherwise the element is
            // written unchanged.
            if (children.Count == 1 && children[0].Name == element.Name && !element.Nodes().OfType<XText>().Any(t => t.Value.Trim().Length > 0))
                element = new XElement(element.Name, element.Attributes(), children[0].Attributes(), children[0].Nodes());
            element.WriteTo(writer);
        }

        // XML goes as it is, anything else through the data contract serializer
        public static void WriteValue(XmlDictionaryWriter writer, object value)
        {
            if (value == null)
                return;
            // Documents are reduced to their root element. A document's declaration and top-level
            // comments are therefore not written into the body.
            if (value is XmlDocument)
                value = ((XmlDocument)value).DocumentElement;
            if (value is XDocument)
                value = ((XDocument)value).Root;
            // XML types are tested first, then GetResult. Any other object goes to a
            // DataContractSerializer for its runtime type.
            if (value is XmlNode)
                ((XmlNode)value).WriteTo(writer);
            else if (value is XNode)
                ((XNode)value).WriteTo(writer);
            else if (value is GetResult)
                ((GetResult)value).WriteTo(writer);
            else
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
        }

        private class DelegateBodyWriter : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            /// <summary>
            /// base(true) marks the body as buffered, so it may be written more than once and the
            /// delegate runs each time.
            /// </summary>
            public DelegateBodyWriter(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }

        /// <summary>
        /// Uses the name and namespace that IsResourceTransfer looks for, so replies carry the same
        /// marker the requests do.
        /// </summary>
        private class ResourceTransferHeader : MessageHeader
        {
            public override string Name { get { return "ResourceTransfer"; } }
            public override string Namespace { get { return RtNamespace; } }

            /// <summary>
            /// The marker's presence is the whole signal, so the element has no content.
            /// </summary>
            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
            }
        }
    }
}
