// WS-Transfer Put request; with WS-RT (Put) the fragments to replace, insert or remove
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml.Linq;

namespace WSTransfer
{
    public class PutRequest
    {
        private readonly bool isResourceTransfer;

        internal PutRequest(bool isResourceTransfer)
        {
            this.isResourceTransfer = isResourceTransfer;
        }

        public bool IsResourceTransfer
        {
            get { return isResourceTransfer; }
        }

        // a plain Put keeps its body (the replacing representation) unread in the message
        public static PutRequest Put(Message message)
        {
            if (!Transfer.IsResourceTransfer(message))
                return new PutRequest(false);
            XElement body = Transfer.ReadBody(message, "Put");
            if (body == null)
                throw Transfer.Fault(Transfer.Namespace, "InvalidRepresentation", "A resource-transfer Put request must carry a wsrt:Put body");
            return new Put(body);
        }
    }

    // wsrt:Put [Dialect] { wsrt:Fragment [Mode] (wsrt:Expression [Dialect])? (wsrt:Value)? }
    public class Put : PutRequest
    {
        private readonly XElement body;
        private readonly List<XElement> fragments;

        internal Put(XElement body) : base(true)
        {
            this.body = body;
            fragments = body.Elements(Transfer.Rt + "Fragment").ToList();
        }

        // a fragment without Mode replaces
        private static string Mode(XElement fragment)
        {
            return (string)fragment.Attribute("Mode") ?? Transfer.ModeReplace;
        }

        // the rules of the fragments themselves
        public void Validate()
        {
            if (fragments.Count == 0)
                throw Transfer.Fault(Transfer.Namespace, "InvalidRepresentation", "A resource-transfer Put must carry at least one wsrt:Fragment");
            for (int i = 0; i < fragments.Count; i++)
            {
                string mode = Mode(fragments[i]);
                int expressions = fragments[i].Elements(Transfer.Rt + "Expression").Count();
                int values = fragments[i].Elements(Transfer.Rt + "Value").Count();
                if (mode != Transfer.ModeReplace && mode != Transfer.ModeInsert && mode != Transfer.ModeRemove)
                    throw Transfer.Fault(Transfer.RtNamespace, "UnsupportedMode", "Fragment {0}: the mode '{1}' is none of Replace, Insert, Remove", i + 1, mode);
                if (expressions > 1 || values > 1)
                    throw Transfer.Fault(Transfer.Namespace, "InvalidRepresentation", "Fragment {0}: a fragment holds at most one wsrt:Expression and one wsrt:Value", i + 1);
                if (mode != Transfer.ModeReplace && expressions == 0)
                    throw Transfer.Fault(Transfer.Namespace, "InvalidRepresentation", "Fragment {0}: the mode '{1}' needs a wsrt:Expression", i + 1, mode);
                if (mode == Transfer.ModeRemove && values > 0)
                    throw Transfer.Fault(Transfer.Namespace, "InvalidRepresentation", "Fragment {0}: the Remove mode takes no wsrt:Value", i + 1);
                if (mode != Transfer.ModeRemove && values == 0)
                    throw Transfer.Fault(Transfer.Namespace, "InvalidRepresentation", "Fragment {0}: the mode '{1}' needs a wsrt:Value", i + 1, mode);
            }
        }

        // the list holds supported modes (URIs under .../resourceTransfer/Modes/) and/or supported dialects:
        // the request's modes must be among the listed modes, its dialects among the listed dialects
        // (a kind the list does not name is not restricted)
        public void Validate(List<string> supported)
        {
            if (supported == null || supported.Count == 0)
                return;
            List<string> modes = supported.Where(s => s.StartsWith(Transfer.ModesPrefix, StringComparison.Ordinal)).ToList();
            List<string> dialects = supported.Where(s => !s.StartsWith(Transfer.ModesPrefix, StringComparison.Ordinal)).ToList();
            if (modes.Count > 0)
                Transfer.CheckSupported("mode", "UnsupportedMode", fragments.Select(Mode).Distinct(), modes);
            if (dialects.Count > 0)
                Transfer.CheckSupported("dialect", "UnsupportedDialect", Transfer.Dialects(body, fragments.SelectMany(f => f.Elements(Transfer.Rt + "Expression"))), dialects);
        }

        // no more fragments than the limit (0: no limit)
        public void Validate(uint fragmentsLimit)
        {
            Transfer.CheckLimit("fragments", fragments.Count, fragmentsLimit);
        }
    }
}
