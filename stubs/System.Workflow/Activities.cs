/*
 * Stand-in for WF 3.x activities (System.Workflow.Activities) and the receive side of WF services
 * (System.WorkflowServices): sequences, the sequential workflow root, and ReceiveActivity, which
 * takes the operation's inputs from the service host into its parameter bindings, runs its children
 * and hands the (ReturnValue) binding back as the reply.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Workflow.ComponentModel;

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>
    {
        public SequenceActivity() { }
        public SequenceActivity(string name) : base(name) { }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ExecuteNext(executionContext, null);
        }

        private ActivityExecutionStatus ExecuteNext(ActivityExecutionContext executionContext, Activity closed)
        {
            var enabled = EnabledActivities;
            int next = closed == null ? 0 : enabled.IndexOf(closed) + 1;
            if (ExecutionStatus == ActivityExecutionStatus.Executing && next < enabled.Count)
            {
                enabled[next].RegisterForStatusChange(Activity.ClosedEvent, this);
                executionContext.ExecuteActivity(enabled[next]);
                return ActivityExecutionStatus.Executing;
            }
            if (ExecutionStatus == ActivityExecutionStatus.Executing)
                OnSequenceComplete(executionContext);
            return ActivityExecutionStatus.Closed;
        }

        void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            ActivityExecutionContext executionContext = (ActivityExecutionContext)sender;
            e.Activity.UnregisterForStatusChange(Activity.ClosedEvent, this);
            if (ExecuteNext(executionContext, e.Activity) == ActivityExecutionStatus.Closed)
                executionContext.CloseActivity();
        }

        protected virtual void OnSequenceComplete(ActivityExecutionContext executionContext) { }
    }

    public class SequentialWorkflowActivity : SequenceActivity
    {
        public SequentialWorkflowActivity() { }
        public SequentialWorkflowActivity(string name) : base(name) { }
    }

    public abstract class OperationInfoBase : DependencyObject
    {
        public string Name { get; set; }
        internal abstract MethodInfo GetMethod();
    }

    /// <summary>An operation of a service contract type.</summary>
    public sealed class TypedOperationInfo : OperationInfoBase
    {
        public TypedOperationInfo() { }
        public TypedOperationInfo(Type contractType, string operationName) { ContractType = contractType; Name = operationName; }

        public Type ContractType { get; set; }

        internal override MethodInfo GetMethod()
        {
            MethodInfo method = ContractType == null ? null : ContractType.GetMethod(Name);
            if (method == null)
                throw new InvalidOperationException(string.Format("Contract '{0}' has no operation '{1}'", ContractType, Name));
            return method;
        }
    }

    public sealed class WorkflowServiceAttributes : DependencyObject
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public string ConfigurationName { get; set; }
        public bool ValidateMustUnderstand { get; set; }
        public bool IncludeExceptionDetailInFaults { get; set; }
    }

    /// <summary>The request that a service host hands to the workflow instance it runs for it.</summary>
    internal sealed class ReceiveRequest
    {
        internal string Operation;
        internal object[] Inputs;
        internal object ReturnValue;
        internal bool Received;
    }

    public class ReceiveActivity : SequenceActivity
    {
        public static readonly DependencyProperty WorkflowServiceAttributesProperty = DependencyProperty.RegisterAttached("WorkflowServiceAttributes", typeof(WorkflowServiceAttributes), typeof(ReceiveActivity), new PropertyMetadata(DependencyPropertyOptions.Metadata));
        public static readonly DependencyProperty ServiceOperationInfoProperty = DependencyProperty.Register("ServiceOperationInfo", typeof(OperationInfoBase), typeof(ReceiveActivity), new PropertyMetadata(DependencyPropertyOptions.Metadata));
        public static readonly DependencyProperty ParameterBindingsProperty = DependencyProperty.Register("ParameterBindings", typeof(WorkflowParameterBindingCollection), typeof(ReceiveActivity), new PropertyMetadata(DependencyPropertyOptions.ReadOnly | DependencyPropertyOptions.Metadata));
        public static readonly DependencyProperty CanCreateInstanceProperty = DependencyProperty.Register("CanCreateInstance", typeof(bool), typeof(ReceiveActivity));

        public ReceiveActivity()
        {
            SetReadOnlyPropertyValue(ParameterBindingsProperty, new WorkflowParameterBindingCollection(this));
        }

        public OperationInfoBase ServiceOperationInfo
        {
            get { return (OperationInfoBase)GetValue(ServiceOperationInfoProperty); }
            set { SetValue(ServiceOperationInfoProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public WorkflowParameterBindingCollection ParameterBindings
        {
            get { return (WorkflowParameterBindingCollection)GetValue(ParameterBindingsProperty); }
        }

        public bool CanCreateInstance
        {
            get { return (bool)GetValue(CanCreateInstanceProperty); }
            set { SetValue(CanCreateInstanceProperty, value); }
        }

        public static WorkflowServiceAttributes GetWorkflowServiceAttributes(object dependencyObject)
        {
            return (WorkflowServiceAttributes)((DependencyObject)dependencyObject).GetValue(WorkflowServiceAttributesProperty);
        }

        private ReceiveRequest Request(ActivityExecutionContext executionContext)
        {
            ReceiveRequest request = executionContext.GetService<ReceiveRequest>();
            return request != null && ServiceOperationInfo != null && request.Operation == ServiceOperationInfo.Name ? request : null;
        }

        /// <summary>
        /// When the host has put no ReceiveRequest for this operation into the context, this stub
        /// throws at once. The WF ReceiveActivity instead waits on its queue until a message for
        /// the operation arrives.
        /// </summary>
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ReceiveRequest request = Request(executionContext);
            if (request == null)
                throw new InvalidOperationException(string.Format("ReceiveActivity '{0}' has no message for operation '{1}'", Name, ServiceOperationInfo == null ? null : ServiceOperationInfo.Name));
            ParameterInfo[] parameters = ServiceOperationInfo.GetMethod().GetParameters();
            // Inputs are matched to the operation's parameters by position only: request.Inputs[i]
            // goes to the binding named like the i-th parameter. A parameter with no binding is
            // skipped.
            for (int i = 0; i < parameters.Length; i++)
                if (ParameterBindings.Contains(parameters[i].Name))
                    ParameterBindings[parameters[i].Name].Value = request.Inputs[i];
            request.Received = true;
            return base.Execute(executionContext);
        }

        /// <summary>
        /// The reply is whatever the "(ReturnValue)" binding holds when the last child closes.
        /// Without that binding, ReturnValue stays as the host set it.
        /// </summary>
        protected override void OnSequenceComplete(ActivityExecutionContext executionContext)
        {
            ReceiveRequest request = Request(executionContext);
            if (request != null && ParameterBindings.Contains("(ReturnValue)"))
                request.ReturnValue = ParameterBindings["(ReturnValue)"].Value;
        }
    }
}
