/*
 * Lets a message whose context carries an instanceId start a new durable workflow instance with
 * that id instead of looking up an existing one. Four conditions must hold: the action matches,
 * the context holds instanceId, the instance context has exactly one extension, and the invoker
 * reports CanCreateInstance. The inspector then forces that extension's private shouldCreateNew
 * flag on and stores the id as a Guid in the request property newDurableInstanceIdProperty.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Workflow.Runtime;

namespace ESB
{
    public class CreateWorkflowMessageInspector : IDispatchMessageInspector
    {

        private DispatchOperation _dispatch = null;

        public CreateWorkflowMessageInspector(DispatchOperation dispatch)
        {
            _dispatch = dispatch;
        }

        public object AfterReceiveRequest(ref Message request, System.ServiceModel.IClientChannel channel, System.ServiceModel.InstanceContext instanceContext)
        {
            string instanceId = null;
            ContextMessageProperty context = null;
            // The action test is needed because the inspector sits on the whole dispatch runtime
            // and sees messages for every operation; an action of "*" matches any message.
            if ((_dispatch.Action == "*" || _dispatch.Action == request.Headers.Action) &&
                ContextMessageProperty.TryGet(request, out context) &&
                context.Context.TryGetValue("instanceId", out instanceId) &&
                instanceContext.Extensions.Count == 1)
            {
                // CanCreateInstance is read by reflection, so an invoker without that property is
                // left alone and null is returned.
                PropertyInfo pi = _dispatch.Invoker.GetType().GetProperty("CanCreateInstance");
                if (pi != null)
                {
                    bool canCreateInstance = (bool)pi.GetValue(_dispatch.Invoker, null);
                    if (canCreateInstance)
                    {
                        EsbTrace.Event(System.Diagnostics.TraceEventType.Verbose, 0,
                            "Worfklow context workaround for creating instance, action='{0}'", request.Headers.Action);
                        IExtension<InstanceContext>[] extensions = new IExtension<InstanceContext>[1];
                        instanceContext.Extensions.CopyTo(extensions, 0);
                        FieldInfo fi = extensions[0].GetType().GetField("shouldCreateNew", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fi != null)
                        {
                            fi.SetValue(extensions[0], true);
                            // new Guid throws FormatException when the context value is not GUID
                            // text.
                            request.Properties["newDurableInstanceIdProperty"] = new System.Guid(instanceId);
                            // The id becomes the correlation state, which BeforeSendReply ignores.
                            return instanceId;
                        }
                    }
                }
            }

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
    }
}
