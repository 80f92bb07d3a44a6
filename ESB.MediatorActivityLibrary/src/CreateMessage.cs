/*
 * Defines a workflow activity that builds a new SOAP message by running a mediator's XSLT,
 * together with its designer, theme and validator. At run time Execute resolves the mediator named
 * by MediatorName from the virtual service and copies the Parameters bindings into the mediator's
 * argument list. It then serializes a newly created empty message to a UTF-8 stream, transforms it
 * with the mediator's XSLT, and parses the result into MessageOutput using the version chosen by
 * MessageOutputVersion. At design time the designer rebuilds Parameters whenever MediatorName
 * changes and shows each parameter as its own bindable grid property. The validator requires a
 * mediator name and, for each parameter, a value or a binding.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.ServiceModel.Channels;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using ESB;
using System.Collections.Generic;
using System.Workflow.Activities;
using System.Collections;
using System.Workflow.ComponentModel.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;
using System.Linq;
using System.Xml.Xsl;
using Message = System.ServiceModel.Channels.Message;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// Creates new message from current by running transformation from Xslt resource
    /// </summary>
    [ToolboxItem(typeof(ActivityToolboxItem))]
    [ActivityValidator(typeof(CreateMessageValidator))]
    [Designer(typeof(CreateMessageActivityDesigner), typeof(IDesigner))]
    public class CreateMessage : Activity
    {
        /// <summary>
        /// Mediator metadata resolved by Execute. The field keeps its value between executions, so
        /// when MediatorName is empty, or the virtual service lookup is skipped, a mediator found
        /// in an earlier run is reused. Execute throws only if the field is still null.
        /// </summary>
        public MediatorElement mediator = null;

        /// <summary>
        /// Written by Execute only after the transform and message creation both succeed; if
        /// Execute throws, the property keeps whatever value it had before.
        /// </summary>
        public static DependencyProperty MessageOutputProperty = DependencyProperty.Register("MessageOutput", typeof(Message), typeof(CreateMessage));
        public static DependencyProperty MediatorNameProperty = DependencyProperty.Register("MediatorName", typeof(string), typeof(CreateMessage));
        /// <summary>
        /// Registered read-only and as a metadata property, so the collection instance is fixed by
        /// the constructor and belongs to the workflow definition rather than being replaced at run
        /// time.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register("Parameters", typeof(WorkflowParameterBindingCollection), typeof(CreateMessage), new PropertyMetadata(DependencyPropertyOptions.ReadOnly | DependencyPropertyOptions.Metadata));

        /// <summary>
        /// Initialize activity and set up default output message version to Default
        /// </summary>
        public CreateMessage()
        {
            this.Name = "CreateMessage";
            // A read-only dependency property can only be filled through SetReadOnlyPropertyValue,
            // and Parameters has no setter. The designer and validator call Count and Clear on it
            // directly, so it must exist from construction on.
            this.SetReadOnlyPropertyValue(ParametersProperty, new WorkflowParameterBindingCollection(this));
            this.MessageOutputVersion = MessageVersionModes.Default;
            
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            EsbTrace.Event(TraceEventType.Start, 0, "{0}: CreateMessage", Name);
            // Supplies the mediator registry; when it or its Mediators is null, no lookup happens
            // and only the cached mediator field can satisfy the check below.
            var vs = VirtualServiceExtension.Current(executionContext);

            // The false argument turns off XSLT debugging support for the compiled stylesheet.
            XslCompiledTransform xslt = new XslCompiledTransform(false);

            if (!String.IsNullOrEmpty(MediatorName))
            {
                EsbTrace.Event(TraceEventType.Verbose, 0, "Select '{0}' mediator from metadata", MediatorName);

                if (vs != null && vs.Mediators != null)
                    mediator = vs.Mediators.Get(MediatorName);
            }

            // Reached when the name lookup returned null or no mediator was ever cached. The error
            // is traced twice and then thrown, which faults the activity.
            if (mediator == null)
            {
                EsbTrace.Event(TraceEventType.Critical, 0, "Missing mediator '{0}' metadata", MediatorName);
                string msg = string.Format("Missing mediator '{0}' metadata in the activity '{1}', or VirtualServiceExtension is null", MediatorName, Name);
                System.Diagnostics.Trace.WriteLine(msg);
                throw new Exception(msg);
            }
            // The transform input is this newly created message, with the default version and an
            // empty action, rather than a message read from a property of the activity; its
            // envelope is the document the XSLT sees.
            Message message = Message.CreateMessage(MessageVersion.Default, string.Empty);

            // Pass the parameters of this activity to the argument list of the mediator
            if (Parameters.Count > 0)
            {
                // Each binding's current Value goes into the mediator's argument list under an
                // empty namespace URI. A same-named entry is removed first, so a value left from
                // an earlier execution is replaced instead of added a second time.
                foreach (WorkflowParameterBinding parameter in Parameters)
                {
                    //Check if the parameter already exists. If so, we remove it and create a new one
                    if (mediator.XsltArgumentList2.GetParam(parameter.ParameterName,"") != null)
                        mediator.XsltArgumentList2.RemoveParam(parameter.ParameterName, "");
                    EsbTrace.Event(TraceEventType.Verbose, 0, "Add parameter '{0}' to the XsltArgumentList", parameter.ParameterName);
                    //Add the value of the parameter to the xsl argument list
                    mediator.XsltArgumentList2.AddParam(parameter.ParameterName, "", parameter.Value);
                }
            }
            // This holds the serialized input envelope; it is rewound and read back by the
            // transform below.
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    // Resolved before serialization, but used only at the end when the transformed
                    // output is parsed into a message.
                    MessageVersion messageVersion = MessageVersionCreator.Create(MessageOutputVersion);
                    // Int32.MaxValue is the maximum buffer size, so the copy is not refused for
                    // size; the buffer is disposed once its message has been written out.
                    using (MessageBuffer mb = message.CreateBufferedCopy(Int32.MaxValue))
                    {
                        EsbTrace.Event(TraceEventType.Verbose, 0, "Create copy of the MessageInput");
                        // ownsStream false leaves the MemoryStream open when the writer is
                        // disposed, and disposing the writer flushes everything into it before the
                        // rewind below.
                        using (XmlDictionaryWriter xtw = XmlDictionaryWriter.CreateTextWriter(stream, Encoding.UTF8, false))
                        {
                            xtw.WriteStartDocument();
                            // WriteMessage emits the whole SOAP envelope, headers and body, inside
                            // the XML document opened by WriteStartDocument.
                            mb.CreateMessage().WriteMessage(xtw);
                            xtw.WriteEndDocument();
                        }
                        // Without the rewind the reader would start at the end of the written data
                        // and see no document.
                        stream.Position = 0;
                    }
                    // Max quotas remove the reader's default limits on depth, string length and
                    // array size, so large envelopes are not cut off.
                    using (XmlDictionaryReader xdr = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max))
                    {
                        try
                        {
                            EsbTrace.Event(TraceEventType.Verbose, 0, "Load metadata '{0}'", mediator.Name);
                            // The stylesheet text is encoded to UTF-8 bytes and read with a text
                            // reader with Max quotas. A null Xslt makes GetBytes throw and text
                            // that is not a valid stylesheet makes Load throw; both are wrapped
                            // below with the activity name.
                            using (var streamFromString = new MemoryStream(new UTF8Encoding().GetBytes(mediator.Xslt)))
                            using (var xmlReader = XmlDictionaryReader.CreateTextReader(streamFromString, XmlDictionaryReaderQuotas.Max))
                                xslt.Load(xmlReader);
                        }
                        catch (Exception ex)
                        {
                            EsbTrace.Event(TraceEventType.Critical, 0, "CreateMessage.Load metadata failed, {0}", ex);
                            throw new Exception(String.Format("XslCompiledTransform loading in the activity '{0}' failed", Name), ex);
                        }

                        // Not wrapped in a using block because MessageOutput is parsed from this
                        // stream after the writer is done; it is closed only on the failure path.
                        var newStream = new MemoryStream();
                        try
                        {
                            using (XmlWriter writer = XmlDictionaryWriter.CreateTextWriter(newStream, Encoding.UTF8, false))
                            {
                                EsbTrace.Event(TraceEventType.Verbose, 0, "Transform message");
                                // The argument list comes from the mediator, so the parameters
                                // added above are visible to the stylesheet as xsl:param values.
                                xslt.Transform(xdr, mediator.XsltArgumentList2.GetXsltArgumentList, writer);
                                newStream.Position = 0;
                            }
                            EsbTrace.Event(TraceEventType.Verbose, 0, "Create '{0}' output message", MessageOutputVersion.ToString());

                            // This reader is left open because the message created from it reads
                            // its body from the reader later.
                            XmlDictionaryReader outputReader = XmlDictionaryReader.CreateTextReader(newStream, XmlDictionaryReaderQuotas.Max);
                            // The XSLT output must be a complete SOAP envelope that fits
                            // messageVersion, or creation throws and is reported by the catch
                            // below; Int32.MaxValue is the limit on the size of headers read.
                            MessageOutput = Message.CreateMessage(outputReader, Int32.MaxValue, messageVersion);
                        }

                        catch (Exception ex)
                        {
                            // On failure the output stream is closed here, since no message will
                            // take it over.
                            newStream.Close();
                            newStream = null;
                            EsbTrace.Event(TraceEventType.Critical, 0, "CreateMessage or creating output message failed, {0}", ex);
                            throw new Exception(String.Format("Xslt transformation or creating an output message version '{0}' in the activity '{1}' failed", MessageOutputVersion, Name), ex);
                        }

                    }
                }
                finally
                {
                    // Closes the input stream on every path, including the wrapped exceptions
                    // thrown above.
                    stream.Close();
                }
            }

            EsbTrace.Event(TraceEventType.Stop, 0, "{0}: CreateMessage", Name);
            // Writes the created message object under a category line naming the virtual service,
            // activity, mediator and output version.
            Trace.WriteLine(MessageOutput, string.Format("[{0}] {1}: New Message has been created, mediatorName={2}, version={3}\r\n", vs.ToString(), Name, MediatorName, MessageOutputVersion.ToString()));
            Trace.WriteLine(string.Empty);
            // All work is synchronous, so the activity reports itself closed in a single step.
            return ActivityExecutionStatus.Closed;
        }

        /// <summary> 
        /// Gets or sets an buffer message object that is properly inserted in the message flow. 
        /// </summary> 
        [ValidationOption(ValidationOption.Required)]
        [Description("UnTyped Message output - after transform")]
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Message MessageOutput
        {
            get
            {
                return ((Message)(base.GetValue(CreateMessage.MessageOutputProperty)));
            }
            set
            {
                base.SetValue(CreateMessage.MessageOutputProperty, value);
            }
        }

        /// <summary>
        /// The editor offers mediator names in a drop-down; each change also makes the designer
        /// clear Parameters and rebuild it from the chosen mediator's parameter list.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        [Editor(typeof(MediatorActivityLibrary.MediatorNameDropDownEditor), typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Select a specific mediator based on the name")]
        [Browsable(true)]
        [Category("Mediators")]
        public string MediatorName
        {
            get
            {
                return ((string)(base.GetValue(CreateMessage.MediatorNameProperty)));
            }
            set
            {
                base.SetValue(CreateMessage.MediatorNameProperty, value);
            }
        }

        /// <summary>
        /// Bindable collection of the parameters, which will be passed to the XSLT via the ArgumentList2
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(false)]
        public WorkflowParameterBindingCollection Parameters
        {
            // There is no setter: the collection is created once in the constructor and edited in
            // place.
            get
            {
                return (WorkflowParameterBindingCollection)base.GetValue(CreateMessage.ParametersProperty);
            }
        }

        /// <summary>
        /// Defines the version of the output message created by the activity
        /// </summary>
        [Category("Message")]
        [DefaultValue(typeof(MessageVersionModes), "Default")]
        [Browsable(true)]
        [Description("Assign a version of the output message. Note, the Null is a version of the input message.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public MessageVersionModes MessageOutputVersion
        {
            get
            {
                // Read by Execute both to pick the output version and in the trace messages.
                return ((MessageVersionModes)(base.GetValue(CreateMessage.MessageOutputVersionProperty)));
            }
            set
            {
                base.SetValue(CreateMessage.MessageOutputVersionProperty, value);
            }
        }
        /// <summary>
        /// Declared after the property that uses it, which still works because all static field
        /// initializers finish before any instance constructor runs, including the one that assigns
        /// MessageOutputVersion.
        /// </summary>
        public static DependencyProperty MessageOutputVersionProperty = DependencyProperty.Register("MessageOutputVersion", typeof(MessageVersionModes), typeof(CreateMessage));
        
    }
    #region CreateMessageActivityDesigner

    /// <summary>
    /// Designer that links CreateMessage to the host: double-click raises a host event, and a
    /// MediatorName change repopulates the parameter bindings and the property grid.
    /// </summary>
    [ActivityDesignerTheme(typeof(CreateMessageActivityTheme))]
    public sealed class CreateMessageActivityDesigner : ActivityDesigner
	{
        /// <summary>
        /// Calls a public instance FireEvent method by reflection on whatever object provides the
        /// WorkflowDesignerLoader service, passing the name "mediators" and empty event arguments;
        /// a loader without such a method makes InvokeMember throw.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            object service = GetService(typeof(WorkflowDesignerLoader));
            object[] parameters = new object[] { "mediators", new EventArgs() };
            service.GetType().InvokeMember("FireEvent",
                System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null, service, parameters);
        }

        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {

            // A MediatorName change is handled fully here, so the base handler runs only for other
            // members.
            if (e.Member.Name == "MediatorName")
            {
                CreateMessage activity = (CreateMessage)this.Activity;
                //remove all items from the parameters collection
                activity.Parameters.Clear();

                //get mediator and get all XslParameters
                string mediatorName = (string)e.NewValue;

                if (!String.IsNullOrEmpty(mediatorName))
                {
                        // The loader must also implement IDictionaryService and store a List of
                        // XmlQualifiedName under each mediator name; if either cast yields null,
                        // Parameters stays empty.
                        IDictionaryService dictionaryService = GetService(typeof(WorkflowDesignerLoader)) as IDictionaryService;
                        List<XmlQualifiedName> parameterList = dictionaryService.GetValue(mediatorName) as List<XmlQualifiedName>;
                        if (parameterList != null)
                        {
                            if (parameterList.Count > 0)
                            {
                                foreach (XmlQualifiedName param in parameterList)
                                {
                                    // Only the local Name of each qualified name is kept, and the
                                    // new binding starts without a value, so the validator reports
                                    // it until a value or binding is set.
                                    activity.Parameters.Add(
                                        new WorkflowParameterBinding()
                                        {
                                            ParameterName = param.Name
                                        });
                                }
                            }
                        }
                }
                //Refresh properties grid
                TypeDescriptor.Refresh(e.Activity);
            }
            else
            {
                base.OnActivityChanged(e);
            }
            // Runs after both branches, so designer actions reflect every property change.
            base.RefreshDesignerActions();
        }


        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
        }

        /// <summary>
        /// Adds one grid property per parameter binding, keyed by the parameter name. For example,
        /// a mediator with parameters "customerId" and "region" gives two entries in the
        /// "Parameters" category, each edited with the bind editor. A parameter whose name matches
        /// an existing property replaces that entry.
        /// </summary>
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);

            CreateMessage activity = this.Activity as CreateMessage;
            // Parameters are shown only while a mediator is selected, even if the collection still
            // has bindings.
            if (!string.IsNullOrEmpty(activity.MediatorName))
            {
                if (activity.Parameters.Count > 0)
                {
                    foreach (WorkflowParameterBinding parameter in activity.Parameters)
                    {
                        // Serialization is hidden because the value is stored in the Parameters
                        // collection, which is serialized as content through its own property.
                        properties[parameter.ParameterName] = new ParameterBindingPropertyDescriptor<CreateMessage>(
                            parameter.ParameterName,
                            typeof(string),
                            new Attribute[]
                            {
                                new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden),
                                new BrowsableAttribute(true),
                                new DescriptionAttribute("String parameter for xsl transformation"),
                                new ValidationOptionAttribute(ValidationOption.Required),
                                new CategoryAttribute("Parameters"),
                                new EditorAttribute(typeof(BindUITypeEditor), typeof(UITypeEditor))
                            });
                    }
                }
            }
        }
    }
    #endregion

    #region CreateMessageActivityTheme
    /// <summary>
    /// Allows customization of the designer display on the workflow
    /// </summary>
    public sealed class CreateMessageActivityTheme : ActivityDesignerTheme
    {
        /// <summary>
        /// Uses the same solid border and vertical two-colour gradient as the XPathInspector theme,
        /// so the mediator activities look alike on the design surface.
        /// </summary>
        public CreateMessageActivityTheme(WorkflowTheme theme)
            : base(theme)
        {
            this.ForeColor = Color.Blue;
            this.BorderColor = Color.FromArgb(83, 83, 255);
            this.BorderStyle = DashStyle.Solid;
            this.BackColorStart = Color.FromArgb(217, 217, 255);
            this.BackColorEnd = Color.FromArgb(81, 168, 255);
            this.BackgroundStyle = LinearGradientMode.Vertical;
        }
    }
    #endregion

    #region create Message Activity Validator
    /// <summary>
    /// Validator for the Create Message activity
    /// </summary>
    public class CreateMessageValidator : ActivityValidator
    {

        /// <summary>
        /// Validating the activity while developing workflow
        /// </summary>
        /// <param name="manager">ValidationManager</param>
        /// <param name="obj">Object to validate</param>
        /// <returns>ValidationErrorCollection of the errors found</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // Both arguments are checked before base validation runs, which would otherwise
            // receive them unchecked.
            if (manager == null)
                throw new ArgumentNullException("manager");
            if (obj == null)
                throw new ArgumentNullException("obj");

            ValidationErrorCollection validationErrors = base.Validate(manager, obj);

            // Base errors are returned as they are, and no activity-specific checks run until
            // those are fixed.
            if (validationErrors.HasErrors)
                return validationErrors;

            var activity = obj as CreateMessage;
            // HasErrors was false here, so Clear only discards warnings left by the base
            // validator.
            validationErrors.Clear();
            if (activity == null)
                throw new NullReferenceException("activity");

            //Skip validation if activity is not on the workflow
            if (activity.Parent == null)
                return validationErrors;


            // An empty name is accepted when MediatorName is bound, because the bound value is
            // only known at run time.
            if (string.IsNullOrEmpty(activity.MediatorName))
            {
                if (activity.IsBindingSet(CreateMessage.MediatorNameProperty) == false)
                    validationErrors.Add(ValidationError.GetNotSetValidationError("MediatorName"));
            };

            if (activity.Parameters.Count > 0)
            {
                foreach (WorkflowParameterBinding binding in activity.Parameters)
                {
                    // A null value is allowed only when the parameter's Value is bound; an unbound
                    // null or an empty string both give a not-set error under the parameter's
                    // name.
                    if (binding.Value == null)
                    {
                        if (binding.IsBindingSet(WorkflowParameterBinding.ValueProperty))
                            continue;
                        validationErrors.Add(ValidationError.GetNotSetValidationError(binding.ParameterName));
                    }
                    else if (binding.Value is string && string.IsNullOrEmpty((string)binding.Value))
                        validationErrors.Add(ValidationError.GetNotSetValidationError(binding.ParameterName));
                }
            }
            // An activity with no parameters and a name that is set or bound returns an empty
            // collection.
            return validationErrors;
        }
    }
    #endregion
}
