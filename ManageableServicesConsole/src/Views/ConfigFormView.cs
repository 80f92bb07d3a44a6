/*
 * An MMC form view for editing one service's XML configuration inside the XML Notepad editor
 * hosted by ConfigUserControl. OnInitialize must run first: it stores the control and the service
 * id, then calls Load. Load reads the service row from the snap-in's repository, fills in missing
 * sections of system.serviceModel and shows the XML in the editor. Save parses the editor text,
 * requires exactly one service element, stamps its name and submits. A refresh event on the
 * ConfigNode reruns Load.
 */
using System;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using Microsoft.XmlNotepad;
using System.Xml.Linq;
using System.Linq;

namespace ManageableServicesConsole.Views
{
    public class ConfigFormView : FormView
    {
        /// <summary>
        /// Stays Guid.Empty unless the scope node is a ConfigNode. In that case Load looks up a
        /// service whose id is Guid.Empty.
        /// </summary>
        private Guid _serviceId = Guid.Empty;
        private ConfigUserControl selectionControl = null;

        public ConfigFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            // Add more action item(s) for this view
            ScopeNode.ActionsPaneItems.Clear(); // shown again on each selection: add its actions once
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Save config", "Save config to repository", 0, "SaveConfig"));
            this.ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Reload config", "Reload config from repository", 0, "ReloadConfig"));

            // Get the selection control
            this.selectionControl = (ConfigUserControl)this.Control;
            // Places the editor's splitter at half the control's client width. For example, a
            // width of 800 puts it at 400.
            selectionControl.XmlNotepadForm.ResizerPosition = selectionControl.ClientSize.Width / 2;
            this.ScopeNode.Tag = this; // A sort of MVP pattern: ViewController (FormView) + Model (ConfigNode) + View (ConfigUserControl)
            // Subscribe to the node's RaiseEventOnRefresh
            if (this.ScopeNode is ManageableServicesConsole.ApplicationModel.ConfigNode)
            {
                // This id selects the row in every later Load and Save.
                _serviceId = (this.ScopeNode as ManageableServicesConsole.ApplicationModel.ConfigNode).ServiceId;
                (this.ScopeNode as ManageableServicesConsole.ApplicationModel.ConfigNode).RaiseEventOnRefresh += 
                    (object sender, EventArgs e) => this.Load();
            }
            // The first load runs only after the refresh handler is attached and the service id is
            // set.
            this.Load();
        }

        public void Load()
        {
            RepositoryDataContext repository = ((LocalRepositorySnapIn)this.SnapIn).Repository;
            try
            {
                // FirstOrDefault lets a missing row reach the explicit exception below. The catch
                // block then shows it in a message box.
                Service service = repository.Services.FirstOrDefault(e => e.id == _serviceId);
                if (service == null)
                    throw new Exception("Loading failed at service level");

                // With no stored config, the editor shows the Config template formatted with the
                // service name. Nothing is written back until Save runs.
                if (service.config == null)
                {
                    MessageBox.Show("Loading template config resource", "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    selectionControl.XmlNotepadForm.LoadXmlDocument(string.Format(Templates.Config, service.name));
                }
                else
                {
                    // Only the first matching case in this chain runs on each load. For example, a
                    // config that has system.serviceModel but no services gets the EmptyServices
                    // template as its first child, and no name is stamped in that pass. Several
                    // service elements only trigger a warning and are left unchanged.
                    if (service.config.Element("system.serviceModel") == null)
                        MessageBox.Show("Please add <system.serviceModel> section group into the config resource", "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else if (service.config.Element("system.serviceModel").Element("services") == null)
                        service.config.Element("system.serviceModel").AddFirst(XElement.Parse(string.Format(Templates.EmptyServices, service.name)));
                    else if (service.config.Element("system.serviceModel").Element("services").Elements("service").FirstOrDefault() == null)
                        service.config.Element("system.serviceModel").Element("services").AddFirst(XElement.Parse(string.Format(Templates.EmptyService, service.name)));
                    else if (service.config.Element("system.serviceModel").Element("services").Elements("service").Count() > 1)
                        MessageBox.Show("Warning: Multiple services in the config resource are not supported. Please modify this section.", "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        service.config.Element("system.serviceModel").Element("services").Element("service").SetAttributeValue("name", service.name);

                    // When system.serviceModel exists, the chain above has ensured it has a
                    // services element, so AddAfterSelf has an anchor. The client element is
                    // placed right after services.
                    if (service.config.Element("system.serviceModel") != null && service.config.Element("system.serviceModel").Element("client") == null)
                        service.config.Element("system.serviceModel").Element("services").AddAfterSelf(XElement.Parse(Templates.EmptyClient));
                    // This must follow the client step, because bindings is inserted after client,
                    // which is now guaranteed to exist. The repairs change only the loaded
                    // element, and nothing in Load calls SubmitChanges.
                    if (service.config.Element("system.serviceModel") != null && service.config.Element("system.serviceModel").Element("bindings") == null)
                        service.config.Element("system.serviceModel").Element("client").AddAfterSelf(XElement.Parse(Templates.EmptyBindings));

                    // The editor receives the possibly repaired config as text.
                    selectionControl.XmlNotepadForm.LoadXmlDocument(service.config.ToString());
                }
                selectionControl.XmlNotepadForm.XmlTreeView.ExpandAll();
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own message.
                MessageBox.Show((ex.InnerException == null) ? ex.Message : ex.InnerException.Message, "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public bool Save()
        {
            RepositoryDataContext repository = ((LocalRepositorySnapIn)this.SnapIn).Repository;
            try
            {
                // First throws if no row matches. The catch block turns that into a message box
                // and a false return.
                Service service = repository.Services.First(e => e.id == _serviceId);

                string config = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
                // An empty editor is saved as the default template for this service.
                if (string.IsNullOrEmpty(config))
                    config = string.Format(Templates.Config, service.name);
                // Malformed editor text makes Parse throw, and the catch block reports it.
                XElement element = XElement.Parse(config);

                // Unlike Load, Save rejects the document instead of repairing it. It needs
                // system.serviceModel, then services, then exactly one service element.
                if (element.Element("system.serviceModel") == null)
                    throw new Exception("Please add <system.serviceModel> section group into the config document");
                if (element.Element("system.serviceModel").Element("services") == null)
                    throw new Exception("Please add <services> section into the config document");
                if (element.Element("system.serviceModel").Element("services").Elements("service").Count() == 0)
                    throw new Exception("Please add <service> section into the config document");
                if (element.Element("system.serviceModel").Element("services").Elements("service").Count() > 1)
                    throw new Exception("Multiple services in the config resource are not supported. Please modify this section");

                // The single service element's name attribute is always overwritten with the
                // repository's service name.
                element.Element("system.serviceModel").Element("services").Element("service").SetAttributeValue("name", service.name);
                service.config = element;
                service.updatedDT = DateTime.Now;
                // Persists the new config and timestamp. True is returned only after SubmitChanges
                // succeeds.
                repository.SubmitChanges();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException == null) ? ex.Message : ex.InnerException.Message, "Saving resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Every failure, whether in lookup, parsing, the structure checks or the submit,
                // returns false after its message box.
                return false;
            }
        }

        /// <summary>
        /// Rereads the stored config, discarding any unsaved edits in the editor.
        /// </summary>
        public void Reload()
        {
            this.Load();
        }

        protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            string tag = (string)action.Tag;
            // Only a ShowSelection tag is tested for, and that branch has no statements. A Tag
            // that is not a string makes the cast above throw.
            if (tag != null && tag == "ShowSelection")
            {
            }
        }
    }
}
