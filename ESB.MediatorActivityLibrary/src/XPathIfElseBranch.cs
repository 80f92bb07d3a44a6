/*
 * Workflow branch activity that keeps, as dependency properties, what a match needs: a Condition,
 * an XPath, the namespaces its prefixes resolve to, and the kind of message element to match. The
 * properties appear under the Branch category of the property grid. Validation and drawing are
 * handled by the types named in its attributes, and the class is hidden from the toolbox.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// A branch of the XPathIfElse: a sequence of activities that runs when its condition holds
    /// for the XPathIfElse's message. A branch without condition is the else branch.
    /// </summary>
    [ToolboxItem(false)]
    [ActivityValidator(typeof(XPathIfElseBranchValidator))]
    [Designer(typeof(XPathIfElseBranchDesigner), typeof(IDesigner))]
    public sealed class XPathIfElseBranch : SequenceActivity
    {
        /// <summary>
        /// The Metadata option makes Condition part of the workflow definition: it can be set at
        /// design time but cannot change while an instance runs.
        /// </summary>
        public static DependencyProperty ConditionProperty = DependencyProperty.Register("Condition", typeof(ActivityCondition), typeof(XPathIfElseBranch), new PropertyMetadata(DependencyPropertyOptions.Metadata));
        public static DependencyProperty XPathProperty = DependencyProperty.Register("XPath", typeof(string), typeof(XPathIfElseBranch));
        /// <summary>
        /// Registered as read-only, so the value is stored once by the constructor through
        /// SetReadOnlyPropertyValue, and afterwards only the contents of that collection change.
        /// </summary>
        public static readonly DependencyProperty NamespacesProperty = DependencyProperty.Register("Namespaces", typeof(WorkflowParameterBindingCollection), typeof(XPathIfElseBranch), new PropertyMetadata(DependencyPropertyOptions.ReadOnly));
        public static DependencyProperty MatchElementTypeProperty = DependencyProperty.Register("MatchElementType", typeof(MatchElementType), typeof(XPathIfElseBranch));

        public XPathIfElseBranch()
        {
            // Creating the collection here, owned by this branch, means Namespaces is never null,
            // and Content serialization can fill the collection in place when the workflow is
            // loaded.
            SetReadOnlyPropertyValue(NamespacesProperty, new WorkflowParameterBindingCollection(this));
        }

        /// <summary>
        /// Condition of the branch, evaluated against the XPathIfElse's message; null makes the else branch
        /// </summary>
        [Category("Branch")]
        [Description("Condition of the branch; none for the else branch")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public ActivityCondition Condition
        {
            get
            {
                return (ActivityCondition)base.GetValue(XPathIfElseBranch.ConditionProperty);
            }
            set
            {
                base.SetValue(XPathIfElseBranch.ConditionProperty, value);
            }
        }

        /// <summary>
        /// The same string serves both roles named in the description, and which role applies
        /// follows MatchElement.
        /// </summary>
        [Browsable(true)]
        [Category("Branch")]
        [Description("XPath string, or the header value to match")]
        [Editor(typeof(MediatorActivityLibrary.XPathEditor), typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string XPath
        {
            get
            {
                return ((string)(base.GetValue(XPathIfElseBranch.XPathProperty)));
            }
            set
            {
                base.SetValue(XPathIfElseBranch.XPathProperty, value);
            }
        }

        /// <summary>
        /// Collection of the namespaces for XPath
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Collection of the custom namespaces")]
        [Category("Branch")]
        [Browsable(false)]
        public WorkflowParameterBindingCollection Namespaces
        {
            get
            {
                return (WorkflowParameterBindingCollection)base.GetValue(XPathIfElseBranch.NamespacesProperty);
            }
        }

        /// <summary>
        /// DefaultValue tells the property grid that None is the unchanged value, so only other
        /// choices show as edits.
        /// </summary>
        [DefaultValue(typeof(MatchElementType), "None")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Branch")]
        [Description("Select type of the matching")]
        [Browsable(true)]
        public MatchElementType MatchElement
        {
            get
            {
                return (MatchElementType)base.GetValue(XPathIfElseBranch.MatchElementTypeProperty);
            }
            set
            {
                base.SetValue(XPathIfElseBranch.MatchElementTypeProperty, value);
            }
        }
    }
}
