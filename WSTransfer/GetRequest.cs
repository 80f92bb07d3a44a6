// WS-Transfer Get request; with WS-RT (Get) the expressions that select parts of the resource
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml.Linq;

namespace WSTransfer
{
    public class GetRequest
    {
        private readonly bool isResourceTransfer;

        internal GetRequest(bool isResourceTransfer)
        {
            this.isResourceTransfer = isResourceTransfer;
        }

        public bool IsResourceTransfer
        {
            get { return isResourceTransfer; }
        }

        public static GetRequest Create(Message message)
        {
            if (!Transfer.IsResourceTransfer(message))
                return new GetRequest(false);
            return new Get(Transfer.ReadBody(message, "Get"));
        }
    }

    // wsrt:Get [Dialect] { wsrt:Expression [Dialect] }; no body asks for the whole resource
    public class Get : GetRequest
    {
        private readonly XElement body;
        private readonly List<XElement> expressions;

        internal Get(XElement body) : base(true)
        {
            this.body = body;
            expressions = body == null ? new List<XElement>() : body.Elements(Transfer.Rt + "Expression").ToList();
        }

        // every dialect the request names must be among the supported ones (none given: any)
        public void Validate(List<string> dialects)
        {
            if (dialects != null && dialects.Count > 0)
                Transfer.CheckSupported("dialect", "UnsupportedDialect", Transfer.Dialects(body, expressions), dialects);
        }

        // no more expressions than the limit (0: no limit)
        public void Validate(uint expressionsLimit)
        {
            Transfer.CheckLimit("expressions", expressions.Count, expressionsLimit);
        }
    }
}
