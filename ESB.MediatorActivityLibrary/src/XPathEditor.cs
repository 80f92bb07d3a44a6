using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Workflow.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using MediatorActivityLibrary.Forms;
using System.Linq;
using System.Collections.Generic;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// A WF designer that allows editing the XPath expression.
    /// </summary>
    public class XPathEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService = null;
        private ITypeDescriptorContext _context = null;

        /// <summary>
        /// Gets the editor style used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"/> method.
        /// </summary>
        /// <param name="context"><see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <returns>
        /// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"/> value that indicates the style of editor used by <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.IServiceProvider,System.Object)"/>. If the <see cref="T:System.Drawing.Design.UITypeEditor"/> does not support this method, then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"/> will return <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"/>.
        /// </returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext typeDescriptorContext)
        {
            if (typeDescriptorContext != null && typeDescriptorContext.Instance != null)
            {
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle(typeDescriptorContext);
        }

        /// <summary>
        /// Edits the specified object’s value using the editor style indicated by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle(System.ComponentModel.ITypeDescriptorContext)"/> method.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext typeDescriptorContext, IServiceProvider serviceProvider, object value)
        {
            System.Diagnostics.Trace.WriteLine("XPathEditor ...");
            if (typeDescriptorContext == null)
                throw new ArgumentNullException("typeDescriptorContext");

            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            try
            {
                // Get the editor service.
                _editorService = (IWindowsFormsEditorService)serviceProvider.GetService(typeof(IWindowsFormsEditorService));
                _context = typeDescriptorContext;
                if (_editorService != null && _context != null)
                {
                    Activity activity = _context.Instance as Activity;
                    if (activity == null)
                    {
                        var arrActivities = _context.Instance as object[];
						if ((arrActivities != null) && (arrActivities.Length > 0))
						{
                            activity = (Activity)arrActivities[0];
						}
                    }

                    // Extract list of namespaces from activity
                    WorkflowParameterBindingCollection namespacesCollection = null;
                    Dictionary<string, string> namespaces = new Dictionary<string, string>();

                    var namespacesDependencyProperty = DependencyProperty.FromType(activity.GetType()).FirstOrDefault(e => e.Name == "Namespaces");
                    if (namespacesDependencyProperty != null)
                    {
                        namespacesCollection = activity.GetValue(namespacesDependencyProperty) as WorkflowParameterBindingCollection;
                        foreach (var nsb in namespacesCollection)
                        {
                            var prefix = nsb.ParameterName;
                            var ns = (string)nsb.Value;
                            if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(ns))
                            {
                                // skip process !
                                continue;
                            }
                            else
                            {
                                namespaces.Add(prefix, ns);
                            }
                        }
                    }

                    // Create the XPathEditor form.
                    XPathForm editorForm = new XPathForm((string)value, namespaces);

                    // Open the editor form.
                    DialogResult result = _editorService.ShowDialog(editorForm);
                    if (result == DialogResult.OK)
                    {
                        // Extract new list of namespaces
                        if (namespacesDependencyProperty != null && namespacesCollection != null)
                        {
                            namespacesCollection.Clear();
                            foreach (var ns in editorForm.Namespaces)
                            {
                                namespacesCollection.Add(
                                    new System.Workflow.ComponentModel.WorkflowParameterBinding() { ParameterName = ns.Key, Value = ns.Value });
                            }
                        }

                        // Return the new selected value.
                        return editorForm.XPath;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException == null ? ex.Message : ex.InnerException.Message), "XPath Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return value;
        }
    }
}
