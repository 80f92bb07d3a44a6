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
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Workflow.Runtime;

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
