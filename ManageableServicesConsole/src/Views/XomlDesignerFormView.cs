/*
 * An MMC form view for editing a service's workflow markup and rules in a WorkflowDesignerControl.
 * OnInitialize stores the control and the service id, hooks refresh to Reload, and calls Load
 * before the control's Initialize. Load puts the stored xoml, rules and xslt strings into
 * SelectionData under those keys. Save writes the control's current xoml and rules back to the
 * repository. Validate builds a workflow from the current markup in a temporary runtime and checks
 * the root against the repository row. It returns all error text, and an empty string means no
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.ManagementConsole;
using Microsoft.XmlNotepad;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;
using MediatorActivityLibrary;

namespace ManageableServicesConsole.Views
{
    public class XomlDesignerFormView : FormView
    {
        /// <summary>
        /// Set from the XomlNode scope node in OnInitialize, and used by every repository lookup
        /// here.
        /// </summary>
        private Guid _serviceId = Guid.Empty;
        private WorkflowDesignerControl.WorkflowDesignerControl selectionControl = null;

        public XomlDesignerFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            // Add more action item(s) for this view
            ScopeNode.ActionsPaneItems.Clear(); // shown again on each selection: add its actions once
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Save xoml", "Save xoml workflow", 0, "SaveXoml"));
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Reload xoml", "Reload xoml workflow", 0, "ReloadXoml"));
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Validate xoml", "Validate xoml workflow", 0, "ValidateXoml"));

            this.selectionControl = (WorkflowDesignerControl.WorkflowDesignerControl)this.Control;

            this.ScopeNode.Tag = this;
            // Unlike ConfigFormView, there is no type check here. A scope node that is not a
            // XomlNode makes this line throw NullReferenceException.
            _serviceId = ((this.ScopeNode as ManageableServicesConsole.ApplicationModel.XomlNode).ServiceId);
            (this.ScopeNode as ManageableServicesConsole.ApplicationModel.XomlNode).RaiseEventOnRefresh += (source, args) => Reload();
            // Load runs before the control's Initialize, so SelectionData already holds the
            // resources when the control receives this view.
            this.Load();
            selectionControl.Initialize(this);
        }

        public void Load()
        {
            // First throws if no row has this id. xoml is read without a null check, while rules
            // and xslt fall back to empty strings.
            Service service = ((LocalRepositorySnapIn)this.SnapIn).Repository.Services.First(e => e.id == _serviceId);
            Dictionary<string, string> resources = new Dictionary<string, string>();
            resources.Add("xoml", service.xoml.ToString());
            resources.Add("rules", (service.rules == null) ? string.Empty : service.rules.ToString());
            resources.Add("xslt", (service.xslt == null) ? string.Empty : service.xslt.ToString());
            // The dictionary becomes the selection object, with the keys "xoml", "rules" and
            // "xslt".
            SelectionData.Update(resources, false, null, null);
        }
        public void Save()
        {
            // Empty strings are stored as null columns, not as empty elements.
            string xoml = selectionControl.GetCurrentXoml();
            string rules = selectionControl.GetCurrentRules();
            Service service = ((LocalRepositorySnapIn)this.SnapIn).Repository.Services.First(e => e.id == _serviceId);
            service.xoml = string.IsNullOrEmpty(xoml) ? null : XElement.Parse(xoml);
            service.rules = string.IsNullOrEmpty(rules) ? null : XElement.Parse(rules);
            // Save has no try block, so parse or submit failures propagate to its caller.
            service.updatedDT = DateTime.Now;
            ((LocalRepositorySnapIn)this.SnapIn).Repository.SubmitChanges();
        }
        public void Reload()
        {
           // Rereads the stored resources, then re-initializes the designer so it picks up the
           // refreshed SelectionData.
           this.Load();
           this.selectionControl.Initialize(this);
        }

        public string Validate()
        {
            StringBuilder errors = new StringBuilder();
            try
            {
                // Only this exact utf-16 declaration text is rewritten to utf-8. Replace runs
                // before the empty check, so a null from the control throws here and is reported
                // by the general catch.
                string xoml = selectionControl.GetCurrentXoml().Replace("<?xml version=\"1.0\" encoding=\"utf-16\" ?>", "<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                string rules = selectionControl.GetCurrentRules();

                if (string.IsNullOrEmpty(xoml))
                    throw new Exception("The xoml resource is empty");

                WorkflowMarkupSerializer serializer = new WorkflowMarkupSerializer();
                // CreateWorkflow validates the markup, and failures arrive as
                // WorkflowValidationFailedException. The instance is never started, and the
                // runtime is disposed when the block ends.
                using (WorkflowRuntime workflowRuntime = new WorkflowRuntime())
                {
                    using (TextReader sr = new StringReader(xoml))
                    {
                        using (XmlReader xoml_reader = XmlReader.Create(sr))
                        {
                            WorkflowInstance instance = null;
                            // Rules are optional. Without them, the markup alone must be valid.
                            if (string.IsNullOrEmpty(rules))
                                instance = workflowRuntime.CreateWorkflow(xoml_reader);
                            else
                            {
                                using (TextReader tr = new StringReader(rules))
                                {
                                    using (XmlReader rules_reader = XmlReader.Create(tr))
                                    {
                                        instance = workflowRuntime.CreateWorkflow(xoml_reader, rules_reader, null);
                                    }
                                }
                            }
                            if (instance == null)
                                throw new Exception("The Workflow instance is null");
                        }
                    }
                }

                // A fresh reader is needed because the first one was consumed by CreateWorkflow.
                using (TextReader sr = new StringReader(xoml))
                {
                    using (XmlReader xoml_reader = XmlReader.Create(sr))
                    {
                        // The as-cast yields null when the root is any other activity type, which
                        // produces the error below.
                        WorkflowIntegrator workflow = serializer.Deserialize(xoml_reader) as WorkflowIntegrator;
                        if (workflow == null)
                            throw new Exception("The root activity must be 'WorkflowIntegrator'");

                        // First throws if the row is gone, and the general catch reports that
                        // message.
                        Service service = ((LocalRepositorySnapIn)this.SnapIn).Repository.Services.First(e => e.id == _serviceId);
                        if (service == null)
                            throw new Exception("Internal error: The service resource doesn't exist in the repository");
                        // Name, topic and version must each equal the repository row exactly. The
                        // first mismatch ends validation with a single message.
                        if (service.name != workflow.Name)
                            throw new Exception("The service and workflow names are different."); 
                        if (service.topic != workflow.Topic)
                            throw new Exception("The service and workflow topics are different.");
                        if (service.version != workflow.Version)
                            throw new Exception("The service and workflow versions are different.");
                    }
                }
            }
            catch (WorkflowValidationFailedException validationException)
            {
                // Each validation error is followed by a blank line, so several errors read as
                // separate paragraphs.
                foreach (ValidationError error in validationException.Errors)
                {
                    errors.AppendLine(error.ErrorText);
                    errors.AppendLine();
                }
            }
            catch (Exception ex)
            {
                errors.AppendLine((ex.InnerException == null) ? ex.Message : ex.InnerException.Message);
            }

            // An empty string means the markup and the row passed every check.
            return errors.ToString();
        }
    }
}
