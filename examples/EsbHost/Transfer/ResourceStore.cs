/*
 * Example host's resources of the Transfer workflow: a child of its WSRT_Create, WSRT_Get, WSRT_Put and
 * WSRT_Delete that keeps in memory the body a Create received under the ResourceDescriptor that Create
 * answers, adds the kept body to a Get's Results for the descriptor of the request, replaces it on Put and
 * drops it on Delete. A Get of an unknown resource fails. A WS-RT request's body is read by WSTransfer
 * alone: its Create keeps an empty representation, its Put leaves the kept one as it is, and its Get's
 * expressions are not evaluated (its one Result is the kept representation).
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Workflow.ComponentModel;
using System.Xml.Linq;
using WSTransfer;
using WSTransferActivity;

namespace EsbHost.Transfer
{
    public class ResourceStore : Activity
    {
        private static readonly Dictionary<string, XElement> resources = new Dictionary<string, XElement>();

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            lock (resources)
            {
                if (Parent is WSRT_Create)
                    resources[Key(((WSRT_Create)Parent).ResourceDescriptor)] = ((WSRT_Create)Parent).CreateRequest.IsResourceTransfer ? null : Body(((WSRT_Create)Parent).MessageRequest);
                else if (Parent is WSRT_Put)
                {
                    if (!((WSRT_Put)Parent).PutRequest.IsResourceTransfer)
                        resources[Key(((WSRT_Put)Parent).ResourceDescriptor)] = Body(((WSRT_Put)Parent).MessageRequest);
                }
                else if (Parent is WSRT_Delete)
                    resources.Remove(Key(((WSRT_Delete)Parent).ResourceDescriptor));
                else
                {
                    string key = Key(((WSRT_Get)Parent).ResourceDescriptor);
                    if (!resources.ContainsKey(key))
                        throw new FaultException(String.Format("The resource '{0}' is unknown", key));
                    ((WSRT_Get)Parent).Results.Add(new Result(resources[key]));
                }
            }
            return ActivityExecutionStatus.Closed;
        }

        private static string Key(ResourceDescriptor descriptor)
        {
            return String.Format("{0}/{1}/{2:o}", descriptor.Topic, descriptor.Name, descriptor.Created.ToUniversalTime());
        }

        private static XElement Body(Message message)
        {
            var body = message.GetReaderAtBodyContents();
            body.MoveToContent();
            return (XElement)XNode.ReadFrom(body);
        }
    }
}
