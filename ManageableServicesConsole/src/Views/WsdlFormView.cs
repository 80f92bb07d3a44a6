/*
 * Form view that edits a service's WSDL in an XML editor panel. On initialization it adds Save and
 * Reload actions to its scope node, stores itself in the node's Tag, and takes the service id from
 * the WsdlNode. It then loads the document and subscribes to the node's refresh event so refreshes
 * reload it. Load and Save both find the service in the snap-in repository by id. Save parses the
 * edited text back into the service's wsdl element, stamps the update time and submits the
 * changes.
 */
using System;
using System.Linq;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using System.Xml.Linq;
using ManageableServicesConsole.ApplicationModel;
using MediatorActivityLibrary.UserControls;

namespace ManageableServicesConsole.Views
{
    public class WsdlFormView : FormView
    {
        private Guid _serviceId = Guid.Empty;
        /// <summary>
        /// Set in OnInitialize, and Load and Save both use it, so neither may run before
        /// initialization.
        /// </summary>
        WsdlControl selectionControl = null;

        public WsdlFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            ScopeNode.ActionsPaneItems.Clear(); // shown again on each selection: add its actions once
            // The last constructor argument is the tag string that identifies the action when it
            // is invoked.
            ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Save wsdl", "Save wsdl to repository", 0, "SaveWsdl"));
            ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Reload wsdl", "Reload wsdl from repository", 0, "ReloadWsdl"));
            selectionControl = (WsdlControl)Control;
            // Puts the editor's splitter at half the control's width.
            selectionControl.XmlNotepadForm.ResizerPosition = selectionControl.ClientSize.Width / 2;

            // Storing the view in Tag lets node-side code reach it, as ClientEndpointsNode does
            // with its own view.
            ScopeNode.Tag = this;

            // The id must be read before Load, which uses it; the node must be a WsdlNode.
            _serviceId = (ScopeNode as WsdlNode).ServiceId;
            Load();

            (ScopeNode as WsdlNode).RaiseEventOnRefresh += (source, args) => 
            {
                Load();
            };
        }

        public void Load()
        {
            // First throws when no service has this id.
            Service service = ((LocalRepositorySnapIn)SnapIn).Repository.Services.First((e) => e.id == _serviceId);
            string text = service.wsdl == null ? null : service.wsdl.ToString();
            // A service without WSDL empties the editor instead of loading text.
            if (text == null)
                selectionControl.XmlNotepadForm.ClearXmlDocument();
            else
            {
                selectionControl.XmlNotepadForm.LoadXmlDocument(text);
                selectionControl.XmlNotepadForm.XmlTreeView.ExpandAll();
            }
        }

        public void Save()
        {
            string newWsdl = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
            Service service = ((LocalRepositorySnapIn)SnapIn).Repository.Services.First((e) => e.id == _serviceId);
            // Empty text is stored as null, so a later Load clears the editor. Non-empty text must
            // be well-formed XML, or Parse throws before the service is changed.
            service.wsdl = string.IsNullOrEmpty(newWsdl) ? null : XElement.Parse(newWsdl);
            service.updatedDT = DateTime.Now;
            ((LocalRepositorySnapIn)SnapIn).Repository.SubmitChanges();
        }

        /// <summary>
        /// Reloading re-reads the stored WSDL and discards unsaved edits in the editor.
        /// </summary>
        public void Reload()
        {
            Load();
        }
    }

    public class WsdlControl : XmlNotepadPanelControl, IFormViewControl
    {
        #region IFormViewControl Members

        public void Initialize(FormView view)
        {
            // Fills the whole form view area.
            Dock = System.Windows.Forms.DockStyle.Fill;
        }

        #endregion
    }
}
