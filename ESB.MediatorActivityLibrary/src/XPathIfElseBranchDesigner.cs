/*
 * Designer for XPathIfElseBranch that keeps the branch inside an XPathIfElse. On double-click it
 * opens XPathForm to edit the XPath and namespace bindings of Root and Body branches.
 */
using System;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Windows.Forms;
using MediatorActivityLibrary.Forms;
using System.Collections.Generic;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathIfElseBranchDesigner
    /// </summary>
    [ActivityDesignerTheme(typeof(XPathConditionedDesignerTheme))]
    internal sealed class XPathIfElseBranchDesigner : SequentialActivityDesigner
    {
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
            // Keeps a typed reference to the branch for the double-click handler; before
            // Initialize it is null and double-clicks do nothing.
            this.activity = (XPathIfElseBranch)activity;
        }

        public override bool CanBeParentedTo(CompositeActivityDesigner parentActivityDesigner)
        {
            if (parentActivityDesigner == null)
            {
                throw new ArgumentNullException("parentActivity");
            }

            // A branch may be dropped only into an XPathIfElse, and the base designer must also
            // allow the parent.
            return parentActivityDesigner.Activity is XPathIfElse && base.CanBeParentedTo(parentActivityDesigner);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (this.activity != null && this.activity.Parent != null)
            {
                // only open XPath for Root and the Body
                if (activity.MatchElement == MatchElementType.Root || activity.MatchElement == MatchElementType.Body)
                {
                    var nss = new Dictionary<string, string>();
                    foreach (var ns in activity.Namespaces)
                    {
                        var prefix = ns.ParameterName;
                        var value = (string)ns.Value;
                        // Bindings missing a prefix or namespace are not passed to the form.
                        if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(value))
                        {
                            // skip process !
                            continue;
                        }
                        else
                        {
                            nss.Add(prefix, value);
                        }
                    }
                    var form = new XPathForm(this.activity.XPath, nss);
                    // Shown as a plain modal dialog rather than through a designer editor service.
                    var result = form.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        this.activity.XPath = form.XPath;
                        // On OK, the namespace bindings are replaced wholesale by the form's list,
                        // so entries skipped above are dropped from the activity.
                        this.activity.Namespaces.Clear();
                        foreach (var ns in form.Namespaces)
                        {
                            this.activity.Namespaces.Add(
                                new System.Workflow.ComponentModel.WorkflowParameterBinding() { ParameterName = ns.Key, Value = ns.Value });
                        }
                    }
                    // The form is disposed whatever the dialog result.
                    form.Dispose();
                }
            }
        }

        /// <summary>
        /// Typed branch reference, set in Initialize.
        /// </summary>
        private XPathIfElseBranch activity = null;
    }
}
