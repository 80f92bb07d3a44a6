/*
 * Edits one service's XSLT, stored in the snap-in's local repository, inside an MMC form view.
 * Initialization rebuilds the node's actions, centres the notepad splitter, stores the view in the
 * node's Tag, reads the service id from the node and ties the node's refresh event to Load. Load
 * and Save find the service by that id and move the XSLT between repository and notepad, and Save
 * stamps the update time and submits. Validate compiles each mediator's XSLT and returns an error
 * report, which is empty when all of them compile.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.ManagementConsole;
using System.IO;
using System.Xml.Linq;
using ManageableServicesConsole.UserControls;
using System.Windows.Forms;

namespace ManageableServicesConsole.Views
{
    public class XsltFormView : FormView
    {
        Guid _serviceId = Guid.Empty;
        XsltControl selectionControl = null;

        public XsltFormView()
            : base()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            // Must call the base member first
            base.OnInitialize(status);

            #region Actions pane
            ScopeNode.ActionsPaneItems.Clear(); // shown again on each selection: add its actions once
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Save xslt", "Save xslt to repository", 0, "SaveXslt"));
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Reload xslt", "Reload xslt from repository", 0, "ReloadXslt"));
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Validate xslt", "Validate xslt resource", 0, "ValidateXslt"));
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Add Mediator", "Adds a new message mediator", 0, "AddMediator"));
            #endregion

            // Display an XmlNotepad
            selectionControl = (XsltControl)Control;
            // Half the client width puts the splitter in the middle; a control 800 pixels wide
            // gives 400.
            selectionControl.XmlNotepadForm.ResizerPosition = selectionControl.ClientSize.Width / 2;

            this.ScopeNode.Tag = this;

            // The scope node must be an XsltNode, and the id read here picks the service for every
            // later Load and Save.
            _serviceId = (this.ScopeNode as ManageableServicesConsole.ApplicationModel.XsltNode).ServiceId;
            (this.ScopeNode as ManageableServicesConsole.ApplicationModel.XsltNode).RaiseEventOnRefresh += (source, args) => Load();

            this.Load();
        }

        public void Load()
        {
            // First throws if no service has this id; a service with no XSLT loads a null
            // document.
            var service = (this.SnapIn as LocalRepositorySnapIn).Repository.Services.First(e => e.id == _serviceId);
            var xslt = service.xslt == null ? null : service.xslt.ToString();
            selectionControl.XmlNotepadForm.LoadXmlDocument(xslt);
            selectionControl.XmlNotepadForm.XmlTreeView.ExpandAll();
        }

        public void Save()
        {
            var value = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
            var service = (this.SnapIn as LocalRepositorySnapIn).Repository.Services.First(e => e.id == _serviceId);
            // An empty editor clears the stored XSLT to null; otherwise XElement.Parse must
            // succeed before anything is submitted.
            service.xslt = string.IsNullOrEmpty(value) ? null : XElement.Parse(value);
            service.updatedDT = DateTime.Now;
            (this.SnapIn as LocalRepositorySnapIn).Repository.SubmitChanges();
        }

        public void Reload()
        {
            this.Load();
        }

        public string Validate()
        {
            StringBuilder sb = new StringBuilder();

            // Stays "?" in the report if the failure comes before the first mediator, for example
            // while reading the mediator list.
            string mediatorName = "?";
            try
            {
                var xslt = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
                if (!string.IsNullOrEmpty(xslt))
                {
                    // One transform is reused, and each Load replaces the previous stylesheet, so
                    // only compile errors matter.
                    var xsltTransform = new System.Xml.Xsl.XslCompiledTransform(false);
                    var mediators = ESB.ServiceMediatorsSection.GetMediators(xslt);

                    foreach (ESB.MediatorElement mediator in mediators)
                    {
                        mediatorName = mediator.Name;
                        using (var baseStream = new MemoryStream())
                        {
                            using (var rdr = new MemoryStream(new System.Text.UTF8Encoding().GetBytes(mediator.Xslt)))
                            {
                                // Maximum reader quotas keep large stylesheets from hitting reader
                                // limits.
                                var xtr = System.Xml.XmlDictionaryReader.CreateTextReader(rdr, System.Xml.XmlDictionaryReaderQuotas.Max);
                                xsltTransform.Load(xtr);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception ends the loop, so only the first failing mediator is reported,
                // using the inner exception's message when there is one.
                sb.AppendFormat("Mediator name = '{0}' failed:\r\n", mediatorName);
                sb.AppendLine(e.InnerException == null ? e.Message : e.InnerException.Message);
            }

            return sb.ToString();
        }
    } //end class XsltFormView
} //end namespace ManageableServicesConsole.Views
