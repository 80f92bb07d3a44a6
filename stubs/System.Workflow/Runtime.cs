/*
 * Stand-in for the WF 3.x runtime (System.Workflow.Runtime): a WorkflowRuntime that holds its
 * services, creates workflow instances through its loader service (XOML is read and validated) and
 * runs an instance synchronously on the calling thread, reporting completion or termination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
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

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;
        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public void AddService(object service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            _services.Add(service);
            WorkflowRuntimeService runtimeService = service as WorkflowRuntimeService;
            if (runtimeService != null)
                runtimeService.Runtime = this;
        }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this) ? this : _services.Find(s => serviceType.IsInstanceOfType(s));
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        /// <summary>
        /// Only sets the flag: no service is started and no event is raised. CreateWorkflow and
        /// Start work whether or not this was called. The real StartRuntime starts every added
        /// WorkflowRuntimeService.
        /// </summary>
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
            return CreateWorkflow(workflowType, null);
        }

        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            // The real CreateWorkflow starts the runtime if it is not yet started. Here IsStarted
            // stays as it was.
            return new WorkflowInstance(this, Loader.CreateInstance(workflowType), namedArgumentValues, Guid.NewGuid());
        }

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader)
        {
            return CreateWorkflow(workflowDefinitionReader, null, null);
        }

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader, XmlReader rulesReader, Dictionary<string, object> namedArgumentValues)
        {
            return CreateWorkflow(workflowDefinitionReader, rulesReader, namedArgumentValues, Guid.NewGuid());
        }

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader, XmlReader rulesReader, Dictionary<string, object> namedArgumentValues, Guid instanceId)
        {
            return new WorkflowInstance(this, Loader.CreateInstance(workflowDefinitionReader, rulesReader), namedArgumentValues, instanceId);
        }

        internal void OnCompleted(WorkflowCompletedEventArgs e)
        {
            if (WorkflowCompleted != null)
                WorkflowCompleted(this, e);
        }

        internal void OnTerminated(WorkflowTerminatedEventArgs e)
        {
            if (WorkflowTerminated != null)
                WorkflowTerminated(this, e);
        }
    }

    public sealed class WorkflowInstance
    {
        private readonly Activity _workflow;
        private readonly WorkflowExecutor _executor;

        internal WorkflowInstance(WorkflowRuntime runtime, Activity workflow, Dictionary<string, object> namedArgumentValues, Guid instanceId)
        {
            WorkflowRuntime = runtime;
            _workflow = workflow;
            InstanceId = instanceId;
            foreach (var argument in namedArgumentValues ?? new Dictionary<string, object>())
            {
                PropertyInfo property = workflow.GetType().GetProperty(argument.Key);
                if (property == null || !property.CanWrite)
                    throw new ArgumentException(string.Format("Workflow '{0}' has no parameter '{1}'", workflow.Name, argument.Key));
                property.SetValue(workflow, argument.Value, null);
            }
            _executor = new WorkflowExecutor(InstanceId, runtime);
            workflow.Executor = _executor;
            foreach (Activity activity in Activity.Descendants(workflow).ToList())
                activity.InitializeForRuntime(_executor);
        }

        public Guid InstanceId { get; private set; }
        public WorkflowRuntime WorkflowRuntime { get; private set; }

        public Activity GetWorkflowDefinition()
        {
            return _workflow;
        }

        /// <summary>Runs the workflow to its end on this thread; failures terminate it.</summary>
        public void Start()
        {
            try
            {
                // WorkflowCompleted or WorkflowTerminated is raised on this thread before Start
                // returns. With the real runtime's default scheduler, these events come later from
                // a pool thread.
                Run(null);
            }
            catch (Exception e)
            {
                WorkflowRuntime.OnTerminated(new WorkflowTerminatedEventArgs(this, e));
                return;
            }
            Dictionary<string, object> outputs = new Dictionary<string, object>();
            for (Type t = _workflow.GetType(); t.Assembly != typeof(Activity).Assembly; t = t.BaseType)
                foreach (PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                    outputs[property.Name] = property.GetValue(_workflow, null);
            WorkflowRuntime.OnCompleted(new WorkflowCompletedEventArgs(this, outputs));
        }

        /// <summary>Runs the workflow with an extra service (e.g. a service request); exceptions propagate.</summary>
        internal void Run(object localService)
        {
            if (localService != null)
                _executor.AddLocalService(localService);
            ActivityExecutionContext.Start(_executor, _workflow);
            _executor.Run();
            if (_workflow.ExecutionStatus != ActivityExecutionStatus.Closed)
                throw new InvalidOperationException(string.Format("Workflow '{0}' did not close", _workflow.Name));
        }
    }

    public class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs(WorkflowInstance instance) { WorkflowInstance = instance; }
        public WorkflowInstance WorkflowInstance { get; private set; }
    }

    public class WorkflowCompletedEventArgs : WorkflowEventArgs
    {
        internal WorkflowCompletedEventArgs(WorkflowInstance instance, Dictionary<string, object> outputs) : base(instance) { OutputParameters = outputs; }
        public Dictionary<string, object> OutputParameters { get; private set; }
    }

    public class WorkflowTerminatedEventArgs : WorkflowEventArgs
    {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance, Exception exception) : base(instance) { Exception = exception; }
        public Exception Exception { get; private set; }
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

        /// <summary>Reads the XOML and validates it; rules are not read (no rules engine).</summary>
        protected internal override Activity CreateInstance(XmlReader workflowDefinitionReader, XmlReader rulesReader)
        {
            if (workflowDefinitionReader == null)
                throw new ArgumentNullException("workflowDefinitionReader");
            Activity workflow = new WorkflowMarkupSerializer().Deserialize(workflowDefinitionReader) as Activity;
            if (workflow == null)
                throw new ArgumentException("The XOML root is not an activity");
            ValidationErrorCollection errors = ValidationManager.ValidateWorkflow(workflow, Runtime);
            if (errors.HasErrors)
                throw new WorkflowValidationFailedException(string.Format("Workflow '{0}' failed validation:", workflow.Name), errors);
            return workflow;
        }
    }
}
