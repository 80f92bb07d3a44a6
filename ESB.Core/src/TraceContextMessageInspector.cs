/*
 * Traces every request and reply of services that have a current VirtualServiceExtension.
 * Depending on the extension's ContextForward setting, it also removes the instanceId entry from
 * the message context. ReceiveOnly strips it from requests, SendOnly from replies, and
 * ReceiveSendAll from both. Without a current extension the inspector does nothing.
 */
using System.Diagnostics;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System;
using System.Collections.Generic;

namespace ESB
{
    public class TraceContextMessageInspector : IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, System.ServiceModel.IClientChannel channel, System.ServiceModel.InstanceContext instanceContext)
        {
            VirtualServiceExtension vse = VirtualServiceExtension.Current();

            if (request != null && vse != null)
            {
                // Trace.WriteLine(object, category) writes the whole message under a category that
                // names the service.
                Trace.WriteLine(request, String.Format("[{0}] AfterReceiveRequest\r\n", vse.ToString()));
                if (vse.ContextForward == ContextForwardType.ReceiveSendAll ||
                    vse.ContextForward == ContextForwardType.ReceiveOnly)
                {
                    ContextMessageProperty cmp;
                    string instanceId;
                    // The value is read before removal only so that it can be traced.
                    if (ContextMessageProperty.TryGet(request, out cmp) && cmp.Context.TryGetValue("instanceId", out instanceId))
                    {
                        cmp.Context.Remove("instanceId");
                        Trace.WriteLine(String.Format("[{0}] ContextMessageProperty has been removed, instanceId = {1}",
                            vse.ToString(), instanceId));
                    }
                }
                // An empty line separates one message's trace entries from the next.
                Trace.WriteLine(String.Empty);
            }
            
            // Returning the request makes it the correlation state, so BeforeSendReply traces the
            // request again next to its reply.
            return request;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            VirtualServiceExtension vse = VirtualServiceExtension.Current();

            if (reply != null && vse != null)
            {
                if (correlationState != null)
                    Trace.WriteLine(correlationState, String.Format("[{0}] correlationMessage.BeforeSendReply\r\n", vse.ToString()));
                
                Trace.WriteLine(reply, String.Format("[{0}] BeforeSendReply\r\n", vse.ToString()));

                // Stripping on the reply side happens after the reply has been traced, so the
                // trace still shows the instanceId.
                if (vse.ContextForward == ContextForwardType.ReceiveSendAll ||
                    vse.ContextForward == ContextForwardType.SendOnly)
                {
                    ContextMessageProperty cmp;
                    string instanceId;
                    if (ContextMessageProperty.TryGet(reply, out cmp) && cmp.Context.TryGetValue("instanceId", out instanceId))
                    {
                        cmp.Context.Remove("instanceId");
                        Trace.WriteLine(String.Format("[{0}] ContextMessageProperty has been removed, instanceId = {1}",
                            vse.ToString(), instanceId));
                    }
                }
                Trace.WriteLine(String.Empty);
            }
        }
    }
}
