/*
 * Stand-in for the WF 3.x runtime (System.Workflow.Runtime): a WorkflowRuntime that holds its
 * services and creates workflow instances through its loader service, and the hosting services.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime : IServiceProvider, IDisposable
    {
        private readonly List<object> _services = new List<object>();

        public WorkflowRuntime() { }
        public WorkflowRuntime(string name) { Name = name; }

        public string Name { get; set; }
        public bool IsStarted { get; private set; }

        public void AddService(object service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            _services.Add(service);
            WorkflowRuntimeService runtimeService = service as WorkflowRuntimeService;
            if (runtimeService != null)
                runtimeService.Runtime = this;
        }

        public void RemoveService(object service)
        {
            _services.Remove(service);
        }

        public object GetService(Type serviceType)
        {
            return _services.Find(s => serviceType.IsInstanceOfType(s));
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        public void StartRuntime() { IsStarted = true; }
        public void StopRuntime() { IsStarted = false; }
        public void Dispose() { StopRuntime(); }

        private WorkflowLoaderService Loader
        {
            get
            {
                WorkflowLoaderService loader = GetService<WorkflowLoaderService>();
                if (loader == null)
                    AddService(loader = new DefaultWorkflowLoaderService());
                return loader;
            }
        }

        public WorkflowInstance CreateWorkflow(Type workflowType)
        {
            return new WorkflowInstance(this, Loader.CreateInstance(workflowType));
        }

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader)
        {
            return CreateWorkflow(workflowDefinitionReader, null, null);
        }

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader, XmlReader rulesReader, Dictionary<string, object> namedArgumentValues)
        {
            return new WorkflowInstance(this, Loader.CreateInstance(workflowDefinitionReader, rulesReader));
        }
    }

    public sealed class WorkflowInstance
    {
        private readonly Activity _definition;

        internal WorkflowInstance(WorkflowRuntime runtime, Activity definition)
        {
            WorkflowRuntime = runtime;
            _definition = definition;
            InstanceId = Guid.NewGuid();
        }

        public Guid InstanceId { get; private set; }
        public WorkflowRuntime WorkflowRuntime { get; private set; }

        public Activity GetWorkflowDefinition()
        {
            return _definition;
        }
    }
}

namespace System.Workflow.Runtime.Hosting
{
    public abstract class WorkflowRuntimeService
    {
        protected internal WorkflowRuntime Runtime { get; internal set; }
    }

    public abstract class WorkflowLoaderService : WorkflowRuntimeService
    {
        protected internal abstract Activity CreateInstance(Type workflowType);
        protected internal abstract Activity CreateInstance(XmlReader workflowDefinitionReader, XmlReader rulesReader);
    }

    public class DefaultWorkflowLoaderService : WorkflowLoaderService
    {
        protected internal override Activity CreateInstance(Type workflowType)
        {
            if (workflowType == null)
                throw new ArgumentNullException("workflowType");
            return (Activity)Activator.CreateInstance(workflowType);
        }

        protected internal override Activity CreateInstance(XmlReader workflowDefinitionReader, XmlReader rulesReader)
        {
            if (workflowDefinitionReader == null)
                throw new ArgumentNullException("workflowDefinitionReader");
            throw new NotSupportedException("XOML workflows are not read by this stand-in yet");
        }
    }
}
