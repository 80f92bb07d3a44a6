/*
 * Stand-in for the WF parts of WCF 3.5 (System.WorkflowServices): the context message property,
 * which Mono's System.ServiceModel lacks, the workflow runtime service behavior and its
 * configuration element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;

namespace System.ServiceModel
{
    public class WorkflowServiceHost : ServiceHostBase
    {
        private readonly string xoml;
        private Dictionary<string, int> inputCounts;

        public WorkflowServiceHost(string workflowDefinitionPath, params Uri[] baseAddresses)
            : this(XmlReader.Create(workflowDefinitionPath), baseAddresses)
        {
        }

        public WorkflowServiceHost(XmlReader workflowDefinitionReader, params Uri[] baseAddresses)
        {
            using (workflowDefinitionReader)
            {
                workflowDefinitionReader.MoveToContent();
                xoml = workflowDefinitionReader.ReadOuterXml();
            }
            InitializeDescription(new UriSchemeKeyedCollection(baseAddresses));
        }

        protected override ServiceDescription CreateDescription(out IDictionary<string, ContractDescription> implementedContracts)
        {
            Activity workflow = (Activity)new WorkflowMarkupSerializer().Deserialize(XmlReader.Create(new StringReader(xoml)));
            WorkflowServiceAttributes attributes = ReceiveActivity.GetWorkflowServiceAttributes(workflow) ?? new WorkflowServiceAttributes();
            ServiceDescription description = new ServiceDescription
            {
                Name = attributes.Name ?? workflow.Name,
                Namespace = attributes.Namespace ?? "http://tempuri.org/",
                ConfigurationName = attributes.ConfigurationName ?? workflow.Name
            };
            implementedContracts = new Dictionary<string, ContractDescription>();
            inputCounts = new Dictionary<string, int>();
            foreach (ReceiveActivity receive in Activity.Descendants(workflow).OfType<ReceiveActivity>())
            {
                TypedOperationInfo operation = receive.ServiceOperationInfo as TypedOperationInfo;
                if (operation == null || operation.ContractType == null)
                    throw new InvalidOperationException(string.Format("ReceiveActivity '{0}' names no contract type", receive.Name));
                ContractDescription contract = ContractDescription.GetContract(operation.ContractType);
                implementedContracts[contract.ConfigurationName] = contract;
                foreach (OperationDescription description1 in contract.Operations)
                    inputCounts[description1.Name] = description1.SyncMethod.GetParameters().Length;
            }
            if (implementedContracts.Count == 0)
                throw new InvalidOperationException(string.Format("Workflow '{0}' has no ReceiveActivity", workflow.Name));
            description.Behaviors.Add(new WorkflowDispatchBehavior(this));
            return description;
        }

        /// <summary>Mono looks the service element up by the service type: look it up by the configuration name,
        /// before Mono adds its default behaviors, which would keep the configured ones (serviceDebug) out.</summary>
        protected override void ApplyConfiguration()
        {
            ServicesSection services = ConfigurationManager.GetSection("system.serviceModel/services") as ServicesSection;
            if (services != null && services.Services.ContainsKey(Description.ConfigurationName))
                LoadConfigurationSection(services.Services[Description.ConfigurationName]);
            base.ApplyConfiguration();
        }

        private WorkflowRuntime Runtime
        {
            get { return Description.Behaviors.Find<WorkflowRuntimeBehavior>().WorkflowRuntime; }
        }

        protected override void OnOpening()
        {
            if (Description.Behaviors.Find<WorkflowRuntimeBehavior>() == null)
                Description.Behaviors.Add(new WorkflowRuntimeBehavior());
            base.OnOpening();
        }

        /// <summary>Creates the workflow through the runtime's loader and runs it for one request.</summary>
        private object Run(string operation, object[] inputs, Guid instanceId)
        {
            WorkflowInstance instance = Runtime.CreateWorkflow(XmlReader.Create(new StringReader(xoml)), null, null, instanceId);
            ReceiveRequest request = new ReceiveRequest { Operation = operation, Inputs = inputs };
            instance.Run(request);
            if (!request.Received)
                throw new InvalidOperationException(string.Format("Workflow '{0}' received no '{1}' request", instance.GetWorkflowDefinition().Name, operation));
            return request.ReturnValue;
        }

        private sealed class WorkflowDispatchBehavior : IServiceBehavior, IInstanceProvider, IInstanceContextInitializer
        {
            private readonly WorkflowServiceHost host;

            internal WorkflowDispatchBehavior(WorkflowServiceHost host) { this.host = host; }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }
            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                host.Runtime.StartRuntime();
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
                    foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints)
                    {
                        endpoint.DispatchRuntime.InstanceProvider = this;
                        endpoint.DispatchRuntime.InstanceContextInitializers.Add(this);
                        foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                            operation.Invoker = new WorkflowOperationInvoker(host, operation.Name);
                    }
            }

            public object GetInstance(InstanceContext instanceContext) { return host; }
            public object GetInstance(InstanceContext instanceContext, Message message) { return host; }
            public void ReleaseInstance(InstanceContext instanceContext, object instance) { }
            public void Initialize(InstanceContext instanceContext, Message message) { instanceContext.Extensions.Add(new WorkflowInstanceContext()); }
        }

        /// <summary>The instance context's one extension; CreateWorkflowMessageInspector sets shouldCreateNew.</summary>
        private sealed class WorkflowInstanceContext : IExtension<InstanceContext>
        {
            internal bool shouldCreateNew;

            public void Attach(InstanceContext owner) { }
            public void Detach(InstanceContext owner) { }
        }

        private sealed class WorkflowOperationInvoker : IOperationInvoker
        {
            private readonly WorkflowServiceHost host;
            private readonly string operation;

            internal WorkflowOperationInvoker(WorkflowServiceHost host, string operation)
            {
                this.host = host;
                this.operation = operation;
            }

            public bool IsSynchronous { get { return true; } }
            public bool CanCreateInstance { get { return true; } }
            public object[] AllocateInputs() { return new object[host.inputCounts[operation]]; }

            /// <summary>Mono's dispatcher replies with the fault and then calls the error handlers only for a
            /// TargetInvocationException, which its own invokers throw.</summary>
            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                outputs = new object[0];
                try
                {
                    return Invoke(inputs, OperationContext.Current);
                }
                catch (Exception e)
                {
                    throw new TargetInvocationException(e);
                }
            }

            /// <summary>
            /// A request without an instanceId in its context gets a new instance. An instance runs to its end
            /// within its request, so one that a request names is not running: the request is refused unless
            /// the instance context was asked to create it (newDurableInstanceIdProperty gives its id).
            /// The instance's id goes back in the reply's context.
            /// </summary>
            private object Invoke(object[] inputs, OperationContext operationContext)
            {
                object value;
                string instanceId = null;
                if (operationContext.IncomingMessageProperties.TryGetValue(ContextMessageProperty.Name, out value))
                    ((ContextMessageProperty)value).Context.TryGetValue("instanceId", out instanceId);
                Guid id = Guid.NewGuid();
                if (instanceId != null)
                {
                    // An instanceId in the context names an instance that this stub cannot resume,
                    // because each instance runs to its end inside a single request. The real
                    // WorkflowServiceHost instead loads that instance and hands the message to its
                    // waiting ReceiveActivity.
                    if (!operationContext.InstanceContext.Extensions.Find<WorkflowInstanceContext>().shouldCreateNew)
                        throw new FaultException(string.Format("No running workflow instance has the instanceId '{0}'", instanceId));
                    id = (Guid)operationContext.IncomingMessageProperties["newDurableInstanceIdProperty"];
                }
                object result = host.Run(operation, inputs, id);
                ContextMessageProperty context = new ContextMessageProperty();
                context.Context["instanceId"] = id.ToString();
                operationContext.OutgoingMessageProperties[ContextMessageProperty.Name] = context;
                return result;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) { throw new NotSupportedException(); }
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) { throw new NotSupportedException(); }
        }
    }
}

namespace System.ServiceModel.Description
{
    public class WorkflowRuntimeBehavior : IServiceBehavior
    {
        private WorkflowRuntime workflowRuntime;

        public WorkflowRuntimeBehavior()
        {
            workflowRuntime = new WorkflowRuntime();
        }

        public WorkflowRuntime WorkflowRuntime
        {
            get { return workflowRuntime; }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}

namespace System.ServiceModel.Configuration
{
    public class WorkflowRuntimeElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(WorkflowRuntimeBehavior); }
        }

        [ConfigurationProperty("name", DefaultValue = "")]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("validateOnCreate", DefaultValue = true)]
        public bool ValidateOnCreate
        {
            get { return (bool)base["validateOnCreate"]; }
            set { base["validateOnCreate"] = value; }
        }

        [ConfigurationProperty("enablePerformanceCounters", DefaultValue = false)]
        public bool EnablePerformanceCounters
        {
            get { return (bool)base["enablePerformanceCounters"]; }
            set { base["enablePerformanceCounters"] = value; }
        }

        [ConfigurationProperty("commonParameters")]
        public NameValueConfigurationCollection CommonParameters
        {
            get { return (NameValueConfigurationCollection)base["commonParameters"]; }
        }

        [ConfigurationProperty("services")]
        public WorkflowRuntimeServiceElementCollection Services
        {
            get { return (WorkflowRuntimeServiceElementCollection)base["services"]; }
        }

        /// <summary>
        /// Only the name and the services list reach the behavior here, while validateOnCreate,
        /// enablePerformanceCounters and commonParameters are read from configuration and then left
        /// unused. The real element carries its settings over to the runtime it configures.
        /// </summary>
        protected override object CreateBehavior()
        {
            WorkflowRuntimeBehavior behavior = new WorkflowRuntimeBehavior();
            behavior.WorkflowRuntime.Name = Name;
            foreach (WorkflowRuntimeServiceElement element in Services)
            {
                Type type = Type.GetType(element.Type, true);
                behavior.WorkflowRuntime.AddService(type.GetConstructor(new Type[] { typeof(NameValueCollection) }) != null
                    ? Activator.CreateInstance(type, element.Parameters)
                    : Activator.CreateInstance(type));
            }
            return behavior;
        }
    }

    public class WorkflowRuntimeServiceElement : ConfigurationElement
    {
        private readonly NameValueCollection _parameters = new NameValueCollection();

        [ConfigurationProperty("type", IsRequired = true, IsKey = true)]
        public string Type
        {
            get { return (string)base["type"]; }
            set { base["type"] = value; }
        }

        public NameValueCollection Parameters
        {
            get { return _parameters; }
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            _parameters.Add(name, value);
            return true;
        }
    }

    [ConfigurationCollection(typeof(WorkflowRuntimeServiceElement))]
    public class WorkflowRuntimeServiceElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new WorkflowRuntimeServiceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((WorkflowRuntimeServiceElement)element).Type;
        }
    }
}

namespace System.ServiceModel.Channels
{
    /// <summary>
    /// Unlike the real class, this stub implements no IMessageProperty and so has no CreateCopy.
    /// When message properties are copied, the copy therefore holds this same instance and its
    /// Context dictionary rather than a copy of its own.
    /// </summary>
    public class ContextMessageProperty
    {
        public const string Name = "ContextMessageProperty";

        public ContextMessageProperty() : this(new Dictionary<string, string>()) { }

        public ContextMessageProperty(IDictionary<string, string> context)
        {
            Context = new Dictionary<string, string>(context);
        }

        public IDictionary<string, string> Context { get; private set; }

        public static bool TryGet(Message message, out ContextMessageProperty contextMessageProperty)
        {
            object value;
            message.Properties.TryGetValue(Name, out value);
            contextMessageProperty = value as ContextMessageProperty;
            return contextMessageProperty != null;
        }

        public void AddOrReplaceInMessage(Message message)
        {
            message.Properties[Name] = this;
        }
    }
}
