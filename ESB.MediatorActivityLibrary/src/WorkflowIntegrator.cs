/*
 * Root sequential workflow for a manageable service, with its designer header and validator. When
 * the workflow starts, Execute copies the instance id, name, Topic, Version and ContextForward
 * into the VirtualServiceExtension of the execution context. It then loads the mediator list from
 * the XSLT held by the host's ServiceConfigDataService. Only after that does it let the base class
 * run the child activities, so every child sees a filled-in service context. The validator
 * requires Topic and Version, each given either as a value or as a binding.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using ESB;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// WorkflowIntegrator root activity
    /// </summary>
    [Designer(typeof(WorkflowIntegratorDesigner), typeof(IRootDesigner))]
    [ActivityValidator(typeof(WorkflowIntegratorValidator))]
    public class WorkflowIntegrator : SequentialWorkflowActivity
    {
        /// <summary>
        /// Dependency properties back the five public properties, so Topic, Version and the two
        /// messages can be bound instead of set.
        /// </summary>
        public static DependencyProperty ContextForwardProperty = DependencyProperty.Register("ContextForward", typeof(ContextForwardType), typeof(WorkflowIntegrator));
        public static DependencyProperty TopicProperty = DependencyProperty.Register("Topic", typeof(string), typeof(WorkflowIntegrator));
        public static DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(string), typeof(WorkflowIntegrator));
        public static DependencyProperty MessageRequestProperty = DependencyProperty.Register("MessageRequest", typeof(Message), typeof(WorkflowIntegrator));
        public static DependencyProperty MessageResponseProperty = DependencyProperty.Register("MessageResponse", typeof(Message), typeof(WorkflowIntegrator));

        #region Constructors

        public WorkflowIntegrator()
        {
            this.Name = "WorkflowIntegrator";
        }

        #endregion

        #region Properties

        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Misc"),
        Description("Forwarding context via the service")]
        public ContextForwardType ContextForward
        {
            get
            {
                return ((ContextForwardType)(base.GetValue(ContextForwardProperty)));
            }
            set
            {
                base.SetValue(ContextForwardProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Misc"),
        Description("Topic of the service")]
        public string Topic
        {
            get
            {
                return ((string)(base.GetValue(TopicProperty)));
            }
            set
            {
                base.SetValue(TopicProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Misc"),
        Description("Version of the service")]
        public string Version
        {
            get
            {
                return ((string)(base.GetValue(VersionProperty)));
            }
            set
            {
                base.SetValue(VersionProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Message"),
        Description("MessageRequest")]
        public Message MessageRequest
        {
            get
            {
                return ((Message)(base.GetValue(MessageRequestProperty)));
            }
            set
            {
                base.SetValue(MessageRequestProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Message"),
        Description("MessageResponse")]
        public Message MessageResponse
        {
            get
            {
                return ((Message)(base.GetValue(MessageResponseProperty)));
            }
            set
            {
                base.SetValue(MessageResponseProperty, value);
            }
        }
        #endregion

        #region Functions

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // update the service context with the workflow settings
            VirtualServiceExtension VS = VirtualServiceExtension.Current(executionContext);
            // Without an extension in the context there is nothing to update, but the workflow
            // still runs.
            if (VS != null)
            {
                // The service context takes this run's instance id and the workflow's settings;
                // child activities trace that context as their source.
                VS.Id = this.WorkflowInstanceId;
                VS.Name = this.Name;
                VS.Topic = this.Topic;
                VS.Version = this.Version;
                VS.ContextForward = this.ContextForward;
            }

            // load the mediators from the service configuration
            ServiceConfigDataService configService = OperationContext.Current.Host.Extensions.Find<ServiceConfigDataService>();
            // Mediators are loaded only when both the host extension and the service context
            // exist. The configuration's Xslt text is parsed by
            // ServiceMediatorsSection.GetMediators.
            if (configService != null && VS != null)
            {
                string xslt = configService.ServiceConfigData.Xslt;
                VS.Mediators = ServiceMediatorsSection.GetMediators(xslt);
            }
            // With a null VS, string.Format prints the placeholder as an empty string, giving "[]
            // VirtualServiceExtension has been updated".
            Trace.WriteLine(string.Format("[{0}] VirtualServiceExtension has been updated", VS));
            Trace.WriteLine(string.Format("[{0}] WorkflowIntegrator execute ...", VS));
            // The base SequentialWorkflowActivity executes the child activities in order. Calling
            // it last ensures the service context is populated before any child reads it.
            return base.Execute(executionContext);
        }

        #endregion
    }

    /// <summary>
    /// Root designer for the WorkflowIntegrator
    /// </summary>
    public class WorkflowIntegratorDesigner : SequentialWorkflowRootDesigner
    {
        /// <summary>
        /// Each read of Header sets the base header text to "Manageable Service" before returning
        /// it, so the designer always shows that caption.
        /// </summary>
        protected override SequentialWorkflowHeaderFooter Header
        {
            get
            {
                base.Header.Text = "Manageable Service";
                return base.Header;
            }
        }
    }

    /// <summary>
    /// WorkflowIntegrator Validator
    /// </summary>
    public class WorkflowIntegratorValidator : ActivityValidator
    {
        /// <summary>
        /// Runs the base validation first and returns its errors unchanged. Otherwise it starts
        /// from an empty collection and checks only activities that have a parent.
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");
            if (obj == null)
                throw new ArgumentNullException("obj");

            // first validation in last pass
            ValidationErrorCollection errors = base.Validate(manager, obj);
            if (errors.HasErrors)
                return errors;

            WorkflowIntegrator activity = obj as WorkflowIntegrator;
            // Clearing discards anything the base pass reported that was not an error, such as
            // warnings.
            errors.Clear();
            if (activity == null)
                throw new NullReferenceException("activity");
            // An activity with no parent gets an empty collection, so the Topic and Version checks
            // below are skipped for it.
            if (activity.Parent == null) // validate only if the Parent is not null !
                return errors;

            // An empty Topic is accepted when a binding will supply it at run time; only an unset
            // value with no binding is reported. Version follows the same rule below.
            if (string.IsNullOrEmpty(activity.Topic))
            {
                if (!activity.IsBindingSet(WorkflowIntegrator.TopicProperty))
                {
                    errors.Add(ValidationError.GetNotSetValidationError("Topic"));
                }
            }
            if (string.IsNullOrEmpty(activity.Version))
            {
                if (!activity.IsBindingSet(WorkflowIntegrator.VersionProperty))
                {
                    errors.Add(ValidationError.GetNotSetValidationError("Version"));
                }
            }
            return errors;
        }
    }
}
