/*
 * Configures an endpoint behavior, under the element name createWorkflow, that marks contract
 * operations with CreateWorkflowAttribute. The extension element copies its optional operation
 * attribute into the behavior. When that attribute is empty, every operation of the endpoint's
 * contract is marked; otherwise only the operation with that name is marked.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

using System.Workflow.Runtime;
using System.Workflow.ComponentModel;

using System.ServiceModel.Configuration;
using System.Configuration;

namespace ESB
{
    public class CreateWorkflowEndpointBehavior : IEndpointBehavior
    {
        private string _operation;

        public string Operation
        {
            get { return _operation; }
            set { _operation = value; }
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            // An empty Operation means all operations, so only a non-empty name is checked. A name
            // that is not in the contract fails validation, and the message includes the endpoint
            // address.
            if (!String.IsNullOrEmpty(Operation))
            {
                OperationDescription op = endpoint.Contract.Operations.Find(Operation);
                if (null == op)
                    throw new Exception(String.Format("Operation attribute '{0}' in the endpoint behavior is not valid, address='{1}'",
                        Operation, endpoint.Address.ToString()));
            }
        }


        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {
            foreach (OperationDescription op in endpoint.Contract.Operations)
            {
                // op.Name is compared with Operation by ordinal, case-sensitive equality, so
                // "Start" does not select an operation named "start".
                // Endpoints of one contract share its operations, so the attribute is added once.
                if ((String.IsNullOrEmpty(Operation) || op.Name == Operation) && !op.Behaviors.Contains(typeof(CreateWorkflowAttribute)))
                {
                    op.Behaviors.Add(new CreateWorkflowAttribute());
                }
            }
        }
    }

    public class CreateWorkflowEndpointBehaviorExtension : BehaviorExtensionElement
    {
        public const string ExtensionName = "createWorkflow";

        protected override object CreateBehavior()
        {
            // Each call creates a new behavior that carries the configured operation name.
            return new CreateWorkflowEndpointBehavior() { Operation = Operation };
        }

        public override Type BehaviorType
        {
            get { return typeof(CreateWorkflowEndpointBehavior); }
        }

        /// <summary>
        /// The attribute is optional, and its empty default selects all operations. Values longer
        /// than 1024 characters fail configuration validation.
        /// </summary>
        [ConfigurationProperty("operation", IsRequired = false, DefaultValue = "")]
        [StringValidator(MaxLength = 1024)]
        public string Operation
        {
            get { return (string)this["operation"]; }
            set { this["operation"] = value; }
        }
    }
}
