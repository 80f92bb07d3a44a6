/*
 * Runs the first of its conditional branches whose condition holds, judged against an incoming
 * service message. At design time, branches are added through AddBranch. At run time, Execute
 * walks the enabled branches in order and starts one. It then registers itself for that branch's
 * Closed event, so that OnEvent can close the whole activity once the branch finishes. Cancel
 * follows the same single-branch rule: it either cancels the running branch or waits for one that
 * is already winding down.
 */
namespace MediatorActivityLibrary
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.ServiceModel.Channels;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using ESB;

    /// <summary>
    /// A composite activity that evaluates an array of function condition branch. The function condition branch is evaluated by an XPath query.
    /// </summary>
    [ActivityValidator(typeof(XPathIfElseValidator))]
    [ToolboxItem(typeof(XpathIfElseToolboxItem))]
    [Designer(typeof(XPathIfElseDesigner), typeof(IDesigner))]
    public sealed class XPathIfElse : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>
    {
        /// <summary>
        /// This dependency property backs Message, so the value can be set directly or bound. The
        /// validator checks for a binding when the value is null.
        /// </summary>
        public static DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(Message), typeof(XPathIfElse));

        /// <summary>
        /// Initializes a new instance of the <see cref="XPathIfElse" /> class.
        /// </summary>
        public XPathIfElse()
        {
            // This is the default name for instances built by the toolbox or by code. The designer
            // may rename the activity afterwards.
            this.Name = "XPathIfElse";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XPathIfElse" /> class with the specified activity name.
        /// </summary>
        /// <param name="name">The name of the <see cref="XPathIfElse" /> activity.</param>
        public XPathIfElse(string name)
            : base(name)
        { }

        /// <summary>
        /// Adds the specified <see cref="Activity" /> as a branch in the XPathIfElse.
        /// </summary>
        /// <param name="activities">Collection of <see cref="Activity" /> objects to add.</param>
        /// <returns>The branch instance.</returns>
        public XPathIfElseBranch AddBranch(ICollection<Activity> activities)
        {
            // The argument is checked here before the call is delegated with a null condition. A
            // branch without a condition counts as always true in Execute, so it acts as an else
            // branch.
            if (activities == null)
            {
                throw new ArgumentNullException("activities");
            }

            return AddBranch(activities, null);
        }

        /// <summary>
        /// Adds the specified <see cref="Activity" /> as a branch in the XPathIfElse.
        /// </summary>
        /// <param name="activities">Collection of <see cref="Activity" /> objects to add.</param>
        /// <param name="branchCondition">Condition for the branch.</param>
        /// <returns>The branch instance.</returns>
        public XPathIfElseBranch AddBranch(ICollection<Activity> activities, ActivityCondition branchCondition)
        {
            if (activities == null)
            {
                throw new ArgumentNullException("activities");
            }

            // Branches may only be added while in design mode. At run time the branch list is
            // fixed, and the call throws.
            if (!DesignMode)
            {

                throw new InvalidOperationException("ConditionalBranchUpdateAtRuntime");
            }

            XPathIfElseBranch xpathIfElseBranch = new XPathIfElseBranch();
            // The child activities go into the new branch before the branch is attached. Because
            // the branch is appended last, it is evaluated after every existing branch.
            foreach (Activity act in activities)
            {
                xpathIfElseBranch.Activities.Add(act);
            }

            xpathIfElseBranch.Condition = branchCondition;
            this.Activities.Add(xpathIfElseBranch);

            return xpathIfElseBranch;
        }

        /// <summary>
        /// This method is called when the <see cref="Activity" /> declared with ActivityExecutionContext.CancelActivity() is Completed.
        /// </summary>
        /// <param name="executionContext">Instance of the <see cref="ActivityExecutionContext" />.</param>
        /// <returns>The current ActivityExecutionStatus of the activity.</returns>
        protected override ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            bool allClosed = true;
            // Execute starts at most one branch, so the scan stops at the first branch that is
            // still active. An executing branch is asked to cancel. A branch that is already
            // canceling or faulting is simply awaited. In both cases Canceling is returned, and
            // OnEvent later closes the parent when that branch reaches Closed.
            for (int i = 0; i < this.EnabledActivities.Count; i++)
            {
                Activity activity = this.EnabledActivities[i];
                if (activity.ExecutionStatus == ActivityExecutionStatus.Executing)
                {
                    allClosed = false;
                    executionContext.CancelActivity(activity);
                    break;
                }
                else if (activity.ExecutionStatus == ActivityExecutionStatus.Canceling || activity.ExecutionStatus == ActivityExecutionStatus.Faulting)
                {
                    allClosed = false;
                    break;
                }
            }

            if (!allClosed)
            {
                return ActivityExecutionStatus.Canceling;
            }

            // If no branch is active, nothing is left to wait for, and the activity closes at
            // once.
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// This method gets called when the component executes a specific action.
        /// </summary>
        /// <param name="executionContext">Instance of the <see cref="ActivityExecutionContext" />.</param>
        /// <returns>The current ActivityExecutionStatus of the activity.</returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The start trace is written before the context is checked, so it appears even when
            // the call then throws.
            EsbTrace.Event(TraceEventType.Start, 0, "{0}: XPathIfElse", Name);
            if (executionContext == null)
            {
                throw new ArgumentNullException("executionContext");
            }

            bool allClosed = true;
            // Each enabled child is cast to XPathIfElseBranch, so a child of any other type would
            // throw here. The validator reports such children at design time.
            foreach (XPathIfElseBranch xpathIfElseBranch in this.EnabledActivities)
            {
                // Branches are evaluated in order, and evaluation stops at the first match. For
                // example, with branches A (false), B (no condition) and C (true), B runs and C's
                // condition is never evaluated.
                if (xpathIfElseBranch.Condition == null || xpathIfElseBranch.Condition.Evaluate(xpathIfElseBranch, executionContext))
                {
                    allClosed = false;
                    // Registering for the Closed event before starting the branch means its
                    // completion reaches OnEvent. Returning Executing then keeps this activity
                    // open until that happens.
                    xpathIfElseBranch.RegisterForStatusChange(Activity.ClosedEvent, this);
                    executionContext.ExecuteActivity(xpathIfElseBranch);
                    break;
                }
            }

            if (!allClosed)
            {
                return ActivityExecutionStatus.Executing;
            }

            // This point is reached only when no branch matched. The activity closes without
            // running anything.
            EsbTrace.Event(TraceEventType.Stop, 0, "{0}: XPathIfElse", Name);
            return ActivityExecutionStatus.Closed;
        }

        #region IActivityEventListener<ActivityExecutionStatusChangedEventArgs> Members
        /// <summary>
        /// This method is raised when the status of a child activity changes.
        /// </summary>
        /// <param name="sender">The object on which the event is raised.</param>
        /// <param name="e">The event arguments.</param>
        void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // The sender of a status-change event is the execution context of this activity.
            // Closing it moves the XPathIfElse from Executing or Canceling to Closed once the
            // chosen branch has finished.
            ActivityExecutionContext executionContext = sender as ActivityExecutionContext;
            if (executionContext == null)
            {
                throw new ArgumentException("sender");
            }

            executionContext.CloseActivity();
        }
        #endregion

        /// <summary>
        /// This is the required input message that the branches are evaluated against. When it is
        /// nested in a parent, the validator reports an error if it is neither set nor bound.
        /// </summary>
        [Description("UnTyped Message input"), Category("Input"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true), ValidationOption(ValidationOption.Required)]
        public Message Message
        {
            get { return (Message)GetValue(XPathIfElse.MessageProperty); }
            set { SetValue(XPathIfElse.MessageProperty, value); }
        }
    }
}
