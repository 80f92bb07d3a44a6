/*
 * Marks an operation so that its dispatch runtime gets a CreateWorkflowMessageInspector bound to
 * that operation's DispatchOperation. The other IOperationBehavior members change nothing.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace ESB
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CreateWorkflowAttribute : Attribute, IOperationBehavior
    {
        #region IOperationBehavior Members

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
        }

        public void Validate(OperationDescription description)
        {
        }

        #endregion IOperationBehavior Members

        #region IOperationBehavior Members

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            if (description.Behaviors.Contains(typeof(CreateWorkflowAttribute)))
            {
                // The inspector is added to the parent dispatch runtime, so it runs for every
                // message the endpoint receives and has to filter on its operation's action
                // itself. Each marked operation adds its own inspector.
                dispatch.Parent.MessageInspectors.Add(new CreateWorkflowMessageInspector(dispatch));
            }
        }

        #endregion
    }
}
