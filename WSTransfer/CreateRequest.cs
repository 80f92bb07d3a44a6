// WS-Transfer Create request; with WS-RT (Create) the resource metadata and its lifetime
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;

namespace WSTransfer
{
    /// <summary>
    /// Result of parsing a WS-Transfer Create. IsResourceTransfer records whether the request
    /// carried the wsrt:ResourceTransfer header. When it is true the object is a Create and exposes
    /// the request's Metadata.
    /// </summary>
    public class CreateRequest
    {
        private readonly bool isResourceTransfer;

        /// <summary>
        /// The constructor is internal, so code outside this assembly gets instances only through
        /// Create(Message).
        /// </summary>
        internal CreateRequest(bool isResourceTransfer)
        {
            this.isResourceTransfer = isResourceTransfer;
        }

        public bool IsResourceTransfer
        {
            get { return isResourceTransfer; }
        }

        // a plain Create keeps its body (the new representation) unread in the message
        public static CreateRequest Create(Message message)
        {
            // The header is checked before any body read. A plain request's body therefore stays
            // readable by later handlers.
            if (!Transfer.IsResourceTransfer(message))
                return new CreateRequest(false);
            // A resource-transfer request with an empty body still yields a Create, because
            // ReadBody then returns null.
            return new Create(Transfer.ReadBody(message, "Create"));
        }
    }

    public class Create : CreateRequest
    {
        private readonly Metadata metadata;

        internal Create(XElement body) : base(true)
        {
            // With no body or no mex:Metadata, the chain is still built from null elements down to
            // TerminateAt. Metadata.Lifetime.TerminateAt is therefore never null and holds the
            // defaults.
            metadata = new Metadata(body == null ? null : body.Element(Transfer.Mex + "Metadata"));
        }

        public Metadata Metadata
        {
            get { return metadata; }
        }
    }

    // wsmex:Metadata of the new resource
    public class Metadata
    {
        private readonly Lifetime lifetime;

        internal Metadata(XElement metadata)
        {
            // Descendants finds a wsrt:Lifetime at any depth under the metadata. Only the first in
            // document order is used.
            lifetime = new Lifetime(metadata == null ? null : metadata.Descendants(Transfer.Rt + "Lifetime").FirstOrDefault());
        }

        public Lifetime Lifetime
        {
            get { return lifetime; }
        }
    }

    // wsrt:Lifetime
    public class Lifetime
    {
        private readonly TerminateAt terminateAt;

        internal Lifetime(XElement lifetime)
        {
            terminateAt = new TerminateAt(lifetime == null ? null : lifetime.Element(Transfer.Rt + "TerminateAt"));
        }

        public TerminateAt TerminateAt
        {
            get { return terminateAt; }
        }
    }

    // wsrt:TerminateAt: the requester's current time (now when absent) and the scheduled termination
    // (none, DateTime.MaxValue, when absent)
    public class TerminateAt
    {
        private readonly DateTime currentTime;
        private readonly DateTime terminationTime;

        internal TerminateAt(XElement terminateAt)
        {
            // An absent CurrentTime takes the local clock at the moment the request is parsed.
            currentTime = Time(terminateAt, "CurrentTime", DateTime.Now);
            terminationTime = Time(terminateAt, "TerminationTime", DateTime.MaxValue);
        }

        public DateTime CurrentTime
        {
            get { return currentTime; }
        }

        public DateTime TerminationTime
        {
            get { return terminationTime; }
        }

        private static DateTime Time(XElement parent, string name, DateTime absent)
        {
            XElement element = parent == null ? null : parent.Element(Transfer.Rt + name);
            // Whitespace-only text counts as absent. For example, a TerminationTime holding only
            // spaces gives DateTime.MaxValue.
            if (element == null || String.IsNullOrEmpty(element.Value.Trim()))
                return absent;
            try
            {
                // Local mode converts a value carrying Z or an offset to local time, and treats a
                // value without a zone as local.
                return XmlConvert.ToDateTime(element.Value.Trim(), XmlDateTimeSerializationMode.Local);
            }
            catch (FormatException)
            {
                // Only a FormatException becomes a Sender fault with subcode wsrt InvalidLifetime.
                // The reason quotes the untrimmed text.
                throw Transfer.Fault(Transfer.RtNamespace, "InvalidLifetime", "wsrt:{0} must be an xs:dateTime, not '{1}'", name, element.Value);
            }
        }
    }
}
