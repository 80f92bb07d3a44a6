// WS-Transfer responses written as messages with the reply actions; WS-RT ones carry wsrt:ResourceTransfer
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace WSTransfer
{
    // wxf:ResourceCreated holding the endpoint reference of the new resource
    public class CreateResponse
    {
        /// <summary>
        /// Decides whether the reply carries the wsrt:ResourceTransfer header. It normally mirrors
        /// IsResourceTransfer of the request.
        /// </summary>
        private readonly bool isResourceTransfer;
        private readonly EndpointAddress resourceCreated;

        public CreateResponse(bool isResourceTransfer, EndpointAddress resourceCreated)
        {
            this.isResourceTransfer = isResourceTransfer;
            this.resourceCreated = resourceCreated;
        }

        public Message CreateMessage()
        {
            // The action is the transfer Create action with "Response" appended.
            return Transfer.CreateMessage(Transfer.CreateAction + "Response", isResourceTransfer, writer =>
            {
                writer.WriteStartElement("wxf", "ResourceCreated", Transfer.Namespace);
                // Writes wsa:Address and any wsa:ReferenceParameters, in the addressing namespace
                // of the message version in use.
                Transfer.WriteEndpointReference(writer, resourceCreated);
                writer.WriteEndElement();
            });
        }
    }

    // the representation (plain Get) or a GetResult (WS-RT)
    public class GetResponse
    {
        private readonly bool isResourceTransfer;

        public GetResponse(bool isResourceTransfer)
        {
            this.isResourceTransfer = isResourceTransfer;
        }

        public object Resource { get; set; }

        public Message CreateMessage()
        {
            // The local fixes the object this call saw. The body writer runs later, when the
            // message is written, and a later assignment to Resource does not change it.
            object resource = Resource;
            // A null Resource gives an empty body. A GetResult is written as wsrt:GetResponse, and
            // XML is written as it is.
            return Transfer.CreateMessage(Transfer.GetAction + "Response", isResourceTransfer, writer => Transfer.WriteValue(writer, resource));
        }
    }

    public class PutResponse
    {
        private readonly bool isResourceTransfer;

        public PutResponse(bool isResourceTransfer)
        {
            this.isResourceTransfer = isResourceTransfer;
        }

        public Message CreateMessage()
        {
            // A Put reply has no body, only the action and, for WS-RT, the header.
            return Transfer.CreateMessage(Transfer.PutAction + "Response", isResourceTransfer, null);
        }
    }

    public class DeleteResponse
    {
        public Message CreateMessage()
        {
            // Passes false, so a Delete reply never carries the wsrt:ResourceTransfer header.
            return Transfer.CreateMessage(Transfer.DeleteAction + "Response", false, null);
        }
    }

    // wsrt:GetResponse { wsrt:Result }
    public class GetResult
    {
        private readonly List<Result> results;

        public GetResult(List<Result> results)
        {
            // A null list becomes empty, so WriteTo then writes a wsrt:GetResponse with no Result.
            this.results = results ?? new List<Result>();
        }

        public List<Result> Results
        {
            get { return results; }
        }

        internal void WriteTo(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement("wsrt", "GetResponse", Transfer.RtNamespace);
            foreach (Result result in results)
            {
                writer.WriteStartElement("wsrt", "Result", Transfer.RtNamespace);
                // A null value leaves an empty wsrt:Result element.
                Transfer.WriteValue(writer, result.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    public class Result
    {
        private readonly object value;

        public Result(object value)
        {
            this.value = value;
        }

        public object Value
        {
            get { return value; }
        }
    }
}
