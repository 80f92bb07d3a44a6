/*
 * Stand-in for WF 3.x activities (System.Workflow.ComponentModel): dependency properties with values,
 * bindings and events, activities and composites, and an execution context that runs them
 * synchronously through a work queue (execute, cancel, close, closed-event listeners).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Workflow.ComponentModel.Compiler;

namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus { Initialized, Executing, Canceling, Closed, Compensating, Faulting }
    public enum ActivityExecutionResult { None, Succeeded, Canceled, Compensated, Faulted, Uninitialized }

    [Flags]
    public enum DependencyPropertyOptions { Default = 1, ReadOnly = 2, Optional = 4, Metadata = 8, NonSerialized = 16, DelegateProperty = 32 }

    public class PropertyMetadata
    {
        public PropertyMetadata() { }
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(DependencyPropertyOptions options) { Options = options; }
        public PropertyMetadata(object defaultValue, DependencyPropertyOptions options) { DefaultValue = defaultValue; Options = options; }

        public object DefaultValue { get; set; }
        public DependencyPropertyOptions Options { get; set; }
        public bool IsReadOnly { get { return (Options & DependencyPropertyOptions.ReadOnly) != 0; } }
    }

    public sealed class DependencyProperty
    {
        private static readonly List<DependencyProperty> registered = new List<DependencyProperty>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            DefaultMetadata = metadata ?? new PropertyMetadata();
            IsAttached = attached;
            if (DefaultMetadata.DefaultValue == null && propertyType.IsValueType)
                DefaultMetadata.DefaultValue = Activator.CreateInstance(propertyType);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public PropertyMetadata DefaultMetadata { get; private set; }
        public bool IsAttached { get; private set; }
        public bool IsEvent { get { return typeof(Delegate).IsAssignableFrom(PropertyType); } }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return Register(name, propertyType, ownerType, null);
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        private static DependencyProperty Add(DependencyProperty property)
        {
            lock (registered)
            {
                if (registered.Any(p => p.Name == property.Name && p.OwnerType == property.OwnerType))
                    throw new ArgumentException(string.Format("DependencyProperty '{0}' is already registered on '{1}'", property.Name, property.OwnerType));
                registered.Add(property);
            }
            return property;
        }

        /// <summary>The properties that the type and its bases register.</summary>
        public static IList<DependencyProperty> FromType(Type ownerType)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            lock (registered)
                return registered.Where(p => p.OwnerType.IsAssignableFrom(ownerType)).ToList().AsReadOnly();
        }

        public static DependencyProperty FromName(string propertyName, Type ownerType)
        {
            return FromType(ownerType).FirstOrDefault(p => p.Name == propertyName);
        }

        public override string ToString() { return Name; }
    }

    public abstract class DependencyObject : IComponent
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public event EventHandler Disposed;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISite Site { get; set; }

        /// <summary>The activity whose workflow this object's bindings resolve in.</summary>
        internal virtual Activity BindingContext { get; set; }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            object value = GetValueBase(dependencyProperty);
            ActivityBind bind = value as ActivityBind;
            return bind == null ? value : bind.GetRuntimeValue(BindingContext);
        }

        public object GetValueBase(DependencyProperty dependencyProperty)
        {
            if (dependencyProperty == null)
                throw new ArgumentNullException("dependencyProperty");
            object value;
            return values.TryGetValue(dependencyProperty, out value) ? value : dependencyProperty.DefaultMetadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            if (dependencyProperty == null)
                throw new ArgumentNullException("dependencyProperty");
            if (dependencyProperty.DefaultMetadata.IsReadOnly)
                throw new InvalidOperationException(string.Format("Property '{0}' is read-only", dependencyProperty.Name));
            ActivityBind bind = GetBinding(dependencyProperty);
            if (bind != null && !(value is ActivityBind))
                bind.SetRuntimeValue(BindingContext, value);
            else
                values[dependencyProperty] = value;
        }

        protected internal void SetReadOnlyPropertyValue(DependencyProperty dependencyProperty, object value)
        {
            values[dependencyProperty] = value;
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            values[dependencyProperty] = bind;
        }

        public ActivityBind GetBinding(DependencyProperty dependencyProperty)
        {
            object value;
            return values.TryGetValue(dependencyProperty, out value) ? value as ActivityBind : null;
        }

        public bool IsBindingSet(DependencyProperty dependencyProperty)
        {
            return GetBinding(dependencyProperty) != null;
        }

        public bool RemoveProperty(DependencyProperty dependencyProperty)
        {
            return values.Remove(dependencyProperty);
        }

        internal IEnumerable<KeyValuePair<DependencyProperty, object>> Values { get { return values; } }

        public void AddHandler(DependencyProperty dependencyEvent, Delegate value)
        {
            values[dependencyEvent] = Delegate.Combine(GetValueBase(dependencyEvent) as Delegate, value);
        }

        public void RemoveHandler(DependencyProperty dependencyEvent, Delegate value)
        {
            values[dependencyEvent] = Delegate.Remove(GetValueBase(dependencyEvent) as Delegate, value);
        }

        protected T[] GetInvocationList<T>(DependencyProperty dependencyEvent)
        {
            Delegate handlers = GetValueBase(dependencyEvent) as Delegate;
            return handlers == null ? new T[0] : handlers.GetInvocationList().Cast<T>().ToArray();
        }

        public void Dispose()
        {
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);
        }
    }

    /// <summary>A binding to a member (Path) of another activity of the workflow (Name).</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class ActivityBind
    {
        public ActivityBind() { }
        public ActivityBind(string name) { Name = name; }
        public ActivityBind(string name, string path) { Name = name; Path = path; }

        public string Name { get; set; }
        public string Path { get; set; }

        internal Activity GetActivity(Activity context)
        {
            if (context == null)
                throw new InvalidOperationException(string.Format("Binding '{0}' has no activity to resolve in", this));
            Activity root = context;
            while (root.Parent != null)
                root = root.Parent;
            Activity target = root.Name == Name ? root : root.GetActivityByName(Name, true);
            if (target == null)
                throw new InvalidOperationException(string.Format("Binding '{0}': activity '{1}' not found", this, Name));
            return target;
        }

        private static MemberInfo Member(object target, string name)
        {
            MemberInfo member = (MemberInfo)target.GetType().GetProperty(name) ?? target.GetType().GetField(name);
            if (member == null)
                throw new InvalidOperationException(string.Format("'{0}' has no member '{1}'", target.GetType(), name));
            return member;
        }

        private static object Get(object target, string name)
        {
            MemberInfo member = Member(target, name);
            return member is PropertyInfo ? ((PropertyInfo)member).GetValue(target, null) : ((FieldInfo)member).GetValue(target);
        }

        /// <summary>Resolves the binding to the target and the last member of its path.</summary>
        private object Resolve(Activity context, out string member)
        {
            string[] parts = (Path ?? string.Empty).Split('.');
            object target = GetActivity(context);
            for (int i = 0; i < parts.Length - 1; i++)
                target = Get(target, parts[i]);
            member = parts[parts.Length - 1];
            Member(target, member);
            return target;
        }

        internal Type GetMemberType(Activity context)
        {
            string name;
            object target = Resolve(context, out name);
            MemberInfo member = Member(target, name);
            return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        }

        public object GetRuntimeValue(Activity activity)
        {
            string name;
            return Get(Resolve(activity, out name), name);
        }

        public void SetRuntimeValue(Activity activity, object value)
        {
            string name;
            object target = Resolve(activity, out name);
            MemberInfo member = Member(target, name);
            if (member is PropertyInfo)
                ((PropertyInfo)member).SetValue(target, value, null);
            else
                ((FieldInfo)member).SetValue(target, value);
        }

        public override string ToString()
        {
            return string.Format("Activity={0}, Path={1}", Name, Path);
        }
    }

    public abstract class ActivityCondition : DependencyObject
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }

    public interface IActivityEventListener<T> where T : EventArgs
    {
        void OnEvent(object sender, T e);
    }

    public class ActivityExecutionStatusChangedEventArgs : EventArgs
    {
        internal ActivityExecutionStatusChangedEventArgs(Activity activity)
        {
            Activity = activity;
            ExecutionStatus = activity.ExecutionStatus;
            ExecutionResult = activity.ExecutionResult;
        }

        public Activity Activity { get; private set; }
        public ActivityExecutionStatus ExecutionStatus { get; private set; }
        public ActivityExecutionResult ExecutionResult { get; private set; }
    }

    public class Activity : DependencyObject
    {
        public static readonly DependencyProperty ExecutingEvent = DependencyProperty.Register("Executing", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty CancelingEvent = DependencyProperty.Register("Canceling", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty ClosedEvent = DependencyProperty.Register("Closed", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty StatusChangedEvent = DependencyProperty.Register("StatusChanged", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));

        private readonly List<KeyValuePair<DependencyProperty, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>> listeners =
            new List<KeyValuePair<DependencyProperty, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>>();

        public Activity() { Enabled = true; }
        public Activity(string name) : this() { Name = name; }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        [Browsable(false)]
        public CompositeActivity Parent { get; internal set; }
        [Browsable(false)]
        public ActivityExecutionStatus ExecutionStatus { get; internal set; }
        [Browsable(false)]
        public ActivityExecutionResult ExecutionResult { get; internal set; }

        internal override Activity BindingContext { get { return this; } set { } }

        /// <summary>The runtime part of a workflow instance, held by its root.</summary>
        internal WorkflowExecutor Executor { get; set; }

        private Activity Root
        {
            get
            {
                Activity root = this;
                while (root.Parent != null)
                    root = root.Parent;
                return root;
            }
        }

        /// <summary>True until a runtime has created an instance from this workflow.</summary>
        protected bool DesignMode { get { return Root.Executor == null; } }

        protected Guid WorkflowInstanceId
        {
            get { return Root.Executor == null ? Guid.Empty : Root.Executor.InstanceId; }
        }

        public Activity GetActivityByName(string activityQualifiedName)
        {
            return GetActivityByName(activityQualifiedName, false);
        }

        public Activity GetActivityByName(string activityQualifiedName, bool withinThisActivityOnly)
        {
            Activity scope = withinThisActivityOnly ? this : Root;
            return Descendants(scope).FirstOrDefault(a => a.Name == activityQualifiedName);
        }

        internal static IEnumerable<Activity> Descendants(Activity activity)
        {
            yield return activity;
            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
                foreach (Activity child in composite.Activities)
                    foreach (Activity a in Descendants(child))
                        yield return a;
        }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }

        protected internal virtual ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }

        protected internal virtual void Initialize(IServiceProvider provider) { }

        protected virtual void InitializeProperties() { }

        internal void InitializeForRuntime(IServiceProvider provider)
        {
            InitializeProperties();
            Initialize(provider);
        }

        public void RegisterForStatusChange(DependencyProperty dependencyProp, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> activityStatusChangeListener)
        {
            if (activityStatusChangeListener == null)
                throw new ArgumentNullException("activityStatusChangeListener");
            listeners.Add(new KeyValuePair<DependencyProperty, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>(dependencyProp, activityStatusChangeListener));
        }

        public void UnregisterForStatusChange(DependencyProperty dependencyProp, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> activityStatusChangeListener)
        {
            listeners.RemoveAll(l => l.Key == dependencyProp && l.Value == activityStatusChangeListener);
        }

        internal IEnumerable<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> ListenersOf(DependencyProperty statusEvent)
        {
            return listeners.Where(l => l.Key == statusEvent || l.Key == StatusChangedEvent).Select(l => l.Value).ToList();
        }

        protected internal void RaiseEvent(DependencyProperty dependencyEvent, object sender, EventArgs e)
        {
            foreach (Delegate handler in GetInvocationList<Delegate>(dependencyEvent))
                handler.DynamicInvoke(sender, e);
        }

        public override string ToString()
        {
            return Name + " [" + GetType().FullName + "]";
        }
    }

    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        public ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Activity item)
        {
            this[index].Parent = null;
            item.Parent = owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (Activity activity in this)
                activity.Parent = null;
            base.ClearItems();
        }
    }

    public class CompositeActivity : Activity
    {
        private readonly ActivityCollection activities;

        public CompositeActivity() { activities = new ActivityCollection(this); }
        public CompositeActivity(string name) : base(name) { activities = new ActivityCollection(this); }

        [Browsable(false)]
        public ActivityCollection Activities { get { return activities; } }

        [Browsable(false)]
        public ReadOnlyCollection<Activity> EnabledActivities
        {
            get { return activities.Where(a => a.Enabled).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Nothing here reads this flag: ActivityCollection accepts changes whether it is true or
        /// false. WF throws when Activities is changed while it is false.
        /// </summary>
        protected internal bool CanModifyActivities { get; set; }

        protected internal override ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            foreach (Activity child in EnabledActivities)
            {
                if (child.ExecutionStatus == ActivityExecutionStatus.Executing)
                    executionContext.CancelActivity(child);
                if (child.ExecutionStatus != ActivityExecutionStatus.Closed && child.ExecutionStatus != ActivityExecutionStatus.Initialized)
                    return ActivityExecutionStatus.Canceling;
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Runs one workflow instance: a queue of work items, drained on the calling thread.</summary>
    internal sealed class WorkflowExecutor : IServiceProvider
    {
        private readonly Queue<Action> work = new Queue<Action>();
        private readonly IServiceProvider services;
        private readonly List<object> local = new List<object>();

        internal WorkflowExecutor(Guid instanceId, IServiceProvider services)
        {
            InstanceId = instanceId;
            this.services = services;
        }

        internal Guid InstanceId { get; private set; }

        internal void AddLocalService(object service) { local.Add(service); }

        public object GetService(Type serviceType)
        {
            return local.FirstOrDefault(serviceType.IsInstanceOfType) ?? (services == null ? null : services.GetService(serviceType));
        }

        internal void Enqueue(Action item) { work.Enqueue(item); }

        internal void Run()
        {
            while (work.Count > 0)
                work.Dequeue()();
        }
    }

    public sealed class ActivityExecutionContext : IServiceProvider
    {
        private readonly IServiceProvider _services;

        /// <summary>
        /// This constructor is public in this stub, so any code can build a context. In WF the
        /// constructors are internal and only the runtime creates contexts.
        /// </summary>
        public ActivityExecutionContext(Activity activity, IServiceProvider services)
        {
            Activity = activity;
            _services = services;
        }

        public Activity Activity { get; private set; }

        public object GetService(Type serviceType)
        {
            return _services == null ? null : _services.GetService(serviceType);
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        private WorkflowExecutor Executor
        {
            get
            {
                WorkflowExecutor executor = _services as WorkflowExecutor;
                if (executor == null)
                    throw new InvalidOperationException("The activity does not run in a workflow instance");
                return executor;
            }
        }

        private void CheckChild(Activity child)
        {
            if (child == null)
                throw new ArgumentNullException("activity");
            if (child.Parent != Activity)
                throw new InvalidOperationException(string.Format("'{0}' is not a child of '{1}'", child.Name, Activity.Name));
        }

        public void ExecuteActivity(Activity activity)
        {
            CheckChild(activity);
            if (activity.ExecutionStatus != ActivityExecutionStatus.Initialized)
                throw new InvalidOperationException(string.Format("'{0}' cannot execute from status {1}", activity.Name, activity.ExecutionStatus));
            WorkflowExecutor executor = Executor;
            Start(executor, activity);
        }

        internal static void Start(WorkflowExecutor executor, Activity activity)
        {
            ChangeStatus(executor, activity, ActivityExecutionStatus.Executing, Activity.ExecutingEvent);
            executor.Enqueue(() =>
            {
                // An exception thrown from Execute leaves Run with the rest of the queue still
                // pending. WF instead moves the activity to Faulting and schedules its
                // HandleFault.
                ActivityExecutionStatus status = activity.Execute(new ActivityExecutionContext(activity, executor));
                if (status == ActivityExecutionStatus.Closed && activity.ExecutionStatus != ActivityExecutionStatus.Closed)
                    Close(executor, activity);
            });
        }

        public void CancelActivity(Activity activity)
        {
            CheckChild(activity);
            if (activity.ExecutionStatus != ActivityExecutionStatus.Executing)
                throw new InvalidOperationException(string.Format("'{0}' cannot cancel from status {1}", activity.Name, activity.ExecutionStatus));
            WorkflowExecutor executor = Executor;
            ChangeStatus(executor, activity, ActivityExecutionStatus.Canceling, Activity.CancelingEvent);
            executor.Enqueue(() =>
            {
                ActivityExecutionStatus status = activity.Cancel(new ActivityExecutionContext(activity, executor));
                if (status == ActivityExecutionStatus.Closed && activity.ExecutionStatus != ActivityExecutionStatus.Closed)
                    Close(executor, activity);
            });
        }

        /// <summary>
        /// Children are not checked here: an activity closes even while a child is still executing.
        /// WF throws when any child is not Initialized or Closed.
        /// </summary>
        public void CloseActivity()
        {
            if (Activity.ExecutionStatus == ActivityExecutionStatus.Closed || Activity.ExecutionStatus == ActivityExecutionStatus.Initialized)
                throw new InvalidOperationException(string.Format("'{0}' cannot close from status {1}", Activity.Name, Activity.ExecutionStatus));
            Close(Executor, Activity);
        }

        /// <summary>
        /// The result here is only Canceled or Succeeded. WF also sets Faulted or Compensated when
        /// closing from the Faulting or Compensating status.
        /// </summary>
        private static void Close(WorkflowExecutor executor, Activity activity)
        {
            activity.ExecutionResult = activity.ExecutionStatus == ActivityExecutionStatus.Canceling ? ActivityExecutionResult.Canceled : ActivityExecutionResult.Succeeded;
            ChangeStatus(executor, activity, ActivityExecutionStatus.Closed, Activity.ClosedEvent);
        }

        /// <summary>
        /// Only listeners added with RegisterForStatusChange are notified. Handlers added with
        /// AddHandler for ExecutingEvent, CancelingEvent or ClosedEvent are never invoked here,
        /// whereas WF raises its Executing, Canceling and Closed events to them.
        /// </summary>
        private static void ChangeStatus(WorkflowExecutor executor, Activity activity, ActivityExecutionStatus status, DependencyProperty statusEvent)
        {
            activity.ExecutionStatus = status;
            ActivityExecutionStatusChangedEventArgs args = new ActivityExecutionStatusChangedEventArgs(activity);
            foreach (var listener in activity.ListenersOf(statusEvent))
            {
                var l = listener;
                Activity listening = l as Activity ?? activity;
                executor.Enqueue(() => l.OnEvent(new ActivityExecutionContext(listening, executor), args));
            }
        }
    }

    /// <summary>A named value (or binding) handed to an activity, e.g. a service operation's parameter.</summary>
    public sealed class WorkflowParameterBinding : DependencyObject
    {
        public static readonly DependencyProperty ParameterNameProperty = DependencyProperty.Register("ParameterName", typeof(string), typeof(WorkflowParameterBinding));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));

        public WorkflowParameterBinding() { }
        public WorkflowParameterBinding(string parameterName) { ParameterName = parameterName; }

        public string ParameterName
        {
            get { return (string)GetValue(ParameterNameProperty); }
            set { SetValue(ParameterNameProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public sealed class WorkflowParameterBindingCollection : KeyedCollection<string, WorkflowParameterBinding>
    {
        private readonly Activity owner;

        public WorkflowParameterBindingCollection(Activity ownerActivity)
        {
            owner = ownerActivity;
        }

        protected override string GetKeyForItem(WorkflowParameterBinding item)
        {
            return item.ParameterName;
        }

        protected override void InsertItem(int index, WorkflowParameterBinding item)
        {
            item.BindingContext = owner;
            base.InsertItem(index, item);
        }

        public WorkflowParameterBinding GetItem(string key)
        {
            return this[key];
        }
    }
}
