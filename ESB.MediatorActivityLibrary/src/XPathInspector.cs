/*
 * Defines an activity that sets its Match flag from an XPath test against an input message, with a
 * designer that edits the XPath and its namespaces in a dialog, and a theme. Execute leaves Match
 * unchanged when MatchElement is None; otherwise it asks XPathInspectorCondition to evaluate the
 * activity and wraps any failure with the activity name. Namespaces holds name/value bindings,
 * which the designer turns into a dictionary for the dialog and rebuilds from the dialog's result.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Design;
using System.ServiceModel.Channels;
using ESB;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.CodeDom;
using MediatorActivityLibrary.Forms;
using System.Workflow.Runtime;
using System.Xml.XPath;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.Text.RegularExpressions;
using System.Workflow.ComponentModel.Serialization;
using Message = System.ServiceModel.Channels.Message;

namespace MediatorActivityLibrary
{
    [Designer(typeof(XPathInspectorActivityDesigner), typeof(IDesigner))]
    [ToolboxItem(typeof(ActivityToolboxItem))]
    [ActivityValidator(typeof(XPathInspectorValidator))]
    public class XPathInspector : Activity
    {
        public static DependencyProperty MessageInputProperty = DependencyProperty.Register("MessageInput", typeof(Message), typeof(XPathInspector));
        public static DependencyProperty XPathProperty = DependencyProperty.Register("XPath", typeof(string), typeof(XPathInspector));
        /// <summary>
        /// Read-only, so the collection set in the constructor is kept and only edited in place, as
        /// the designer does.
        /// </summary>
        public static readonly DependencyProperty NamespacesProperty = DependencyProperty.Register("Namespaces", typeof(WorkflowParameterBindingCollection), typeof(XPathInspector), new PropertyMetadata(DependencyPropertyOptions.ReadOnly));
        /// <summary>
        /// Output of the inspection; with MatchElement None it keeps whatever value was set or
        /// bound before execution.
        /// </summary>
        public static DependencyProperty MatchProperty = DependencyProperty.Register("Match", typeof(bool), typeof(XPathInspector));
        /// <summary>
        /// Chooses what is matched; the designer opens the XPath dialog only for Root and Body.
        /// </summary>
        public static DependencyProperty MatchElementTypeProperty = DependencyProperty.Register("MatchElementType", typeof(MatchElementType), typeof(XPathInspector));

        /// <summary>
        /// Creates activity and sets name to XPathInspector
        /// </summary>
        public XPathInspector()
        {
            Name = "XPathInspector";
            // A read-only dependency property can only be filled this way, and the designer loops
            // over Namespaces without a null check.
            SetReadOnlyPropertyValue(NamespacesProperty, new WorkflowParameterBindingCollection(this));
        }

        /// <summary>
        /// Executes activity and throws exception if the evaluation of the message fails.
        /// </summary>
        /// <param name="executionContext"><see cref="Activity"/> execution context.</param>
        /// <returns><see cref="ActivityExecutionStatus"/> indicating the logical result of the activity execution.</returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            EsbTrace.Event(TraceEventType.Start, 0, "{0}: XPathInspector", Name);
            var vs = VirtualServiceExtension.Current(executionContext);

            
            try
            {
                XPathInspectorCondition condition = new XPathInspectorCondition();

                // With None no evaluation happens at all, so the condition object created above
                // goes unused; any other element type replaces Match with the condition's result.
                Match = MatchElement == MatchElementType.None ? Match : condition.Evaluate(this, executionContext);

                // Traces the input message along with the match result and the XPath that produced
                // it.
                Trace.WriteLine(this.MessageInput, string.Format("[{0}] {1}: XPathInspector={2} for xpath='{3}'\r\n", vs.ToString(), Name, Match, XPath));
            }
        
            catch (Exception e)
            {
                EsbTrace.Event(TraceEventType.Error, 0, "XPathInspector xpath failed, {0}", e);
                // Every failure, including one from evaluation or from the trace line, is rethrown
                // with the activity name and the original as inner exception.
                throw new Exception(String.Format("XPathInspector failed in the activity '{0}' failed", Name), e);
            }
            
            EsbTrace.Event(TraceEventType.Stop, 0, "{0}: XPathInspector", Name);
            Trace.WriteLine(string.Format("[{0}] {1}: Match = {2} for xpath='{3}' is done", vs.ToString(), Name, Match, XPath));
            Trace.WriteLine(string.Empty);
            // Evaluation is synchronous, so the activity closes in one step.
            return ActivityExecutionStatus.Closed;
        }

        /// <summary> 
        /// Gets or sets an input message object that is properly inserted in the message flow. 
        /// </summary> 
        [ValidationOption(ValidationOption.Required)]
        [Description("UnTyped Message input")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Input")]
        [Browsable(true)]
        public Message MessageInput
        {
            get
            {
                return ((Message)(base.GetValue(XPathInspector.MessageInputProperty)));
            }
            set
            {
                base.SetValue(XPathInspector.MessageInputProperty, value);
            }
        }

        /// <summary> 
        /// Gets or sets an input XPath expresion that is properly inserted in the message flow. 
        /// </summary> 
        [Browsable(true)]
        [Category("Input")]
        [Description("XPath string")]
        [Editor(typeof(MediatorActivityLibrary.XPathEditor), typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Required)]
        public string XPath
        {
            get
            {
                // Edited either in the property grid through XPathEditor or through the dialog
                // opened by double-clicking the designer.
                return ((string)(base.GetValue(XPathInspector.XPathProperty)));
            }
            set
            {
                base.SetValue(XPathInspector.XPathProperty, value);
            }
        }

        /// <summary>
        /// Collection of the namespaces for XPath
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Collection of the custom namespaces")]
        [Category("Input")]
        [Browsable(false)]
        public WorkflowParameterBindingCollection Namespaces
        {
            get
            {
                // Each binding's ParameterName and Value become one key/value pair of the
                // dictionary handed to the XPath dialog.
                return (WorkflowParameterBindingCollection)base.GetValue(XPathInspector.NamespacesProperty);
            }
        }

        /// <summary> 
        /// Gets or sets the result of the xpath processing. 
        /// </summary> 
        [Category("Result")]
        [DefaultValue(false)]
        [Browsable(true)]
        [Editor(typeof(System.Workflow.ComponentModel.Design.BindUITypeEditor), typeof(UITypeEditor))]
        [Description("Result of the xpath processing")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Required)]
        public bool Match
        {
            get
            {
                return ((bool)(base.GetValue(XPathInspector.MatchProperty)));
            }
            set
            {
                base.SetValue(XPathInspector.MatchProperty, value);
            }
        }

        /// <summary>
        /// Default None means a new activity does no evaluation until a match type is chosen.
        /// </summary>
        [DefaultValue(typeof(MatchElementType), "None")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Input")]
        [Description("Select type of the matching. Note, that the Envelope selection will deserialize a body of the message")]
        [Browsable(true)]
        public MatchElementType MatchElement
        {
            get
            {
                return (MatchElementType)base.GetValue(XPathInspector.MatchElementTypeProperty);
            }
            set
            {
                base.SetValue(XPathInspector.MatchElementTypeProperty, value);
            }
        }
    }
    #region XPathInspectorDesigner

    [ActivityDesignerTheme(typeof(XPathInspectorActivityTheme))]
    public sealed class XPathInspectorActivityDesigner : ActivityDesigner
    {
        /// <summary>
        /// Typed reference cached by Initialize so the double-click handler can reach the XPath and
        /// Namespaces properties.
        /// </summary>
        private XPathInspector activity = null;

        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
            this.activity = (XPathInspector)activity;
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
        }

        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            // A MatchElement change refreshes the property grid instead of calling the base
            // handler.
            if (e.Member.Name == "MatchElement")
            {
                TypeDescriptor.Refresh(e.Activity);
            }
            else
            {
                base.OnActivityChanged(e);
            }
            base.RefreshDesignerActions();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            //Open xpathdialog
            if (activity != null)
            {
                if (activity.Parent != null)
                {
                    // The dialog is offered only for an activity placed in a workflow whose match
                    // type is Root or Body.
                    if (activity.MatchElement == MatchElementType.Root || activity.MatchElement == MatchElementType.Body)
                    {
                        Dictionary<string, string> ns = new Dictionary<string, string>();

                        string key;
                        string value;
                        foreach (WorkflowParameterBinding wpb in activity.Namespaces)
                        {
                            key = wpb.ParameterName;
                            // The cast assumes each binding Value is a string; a value of another
                            // type makes it throw.
                            value = (string)wpb.Value;
                            // Bindings with an empty name or value are skipped, but two bindings
                            // with the same name make Dictionary.Add throw.
                            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                                continue;
                            ns.Add(key, value);
                        }

                        XPathForm xpathForm = new XPathForm(activity.XPath, ns);
                        DialogResult result = xpathForm.ShowDialog();
                        // On Cancel the activity is left unchanged; on OK the XPath is replaced
                        // and the namespace collection is rebuilt from the dialog's dictionary.
                        if (result == DialogResult.OK)
                        {
                            activity.XPath = xpathForm.XPath;
                            activity.Namespaces.Clear();
                            foreach (KeyValuePair<string, string> pair in xpathForm.Namespaces)
                            {
                                activity.Namespaces.Add(new WorkflowParameterBinding() { ParameterName = pair.Key, Value = pair.Value });
                            }
                        }
                        // The form is disposed whether or not the user confirmed.
                        xpathForm.Dispose();
                    }
                }
            }
        }
    }
    #endregion

    #region XPathInspectorActivityTheme
    /// <summary>
    /// Allows customization of the designer display on the workflow
    /// </summary>
    public sealed class XPathInspectorActivityTheme : ActivityDesignerTheme
    {
        /// <summary>
        /// Same colours and gradient as the CreateMessage theme.
        /// </summary>
        public XPathInspectorActivityTheme(WorkflowTheme theme)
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

}
