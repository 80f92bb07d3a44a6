/*
 * Shows and edits the XML config stored on one application row. OnInitialize puts two actions on
 * the scope node, takes the hosted ApplicationConfigUserControl, stores this view in the node's
 * Tag and reads the application id from the node, then calls Load. Load fills the XML editor from
 * the row's config, or from the template when the row has none, and Save parses the editor's text
 * and writes it back to the row. Reload and Refresh both just call Load. Failures in either
 * direction are shown in a message box rather than thrown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.ManagementConsole;
using MediatorActivityLibrary.UserControls;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole.Views
{
    /// <summary>
    /// The config of an IIS-hosted application (ApplicationConfigNode): the stored config, or the template when
    /// there is none yet, in an XML notepad; Save and Reload come through the node's actions.
    /// </summary>
    public class ApplicationConfigFormView : FormView
    {
        private Guid _applicationId = Guid.Empty;
        /// <summary>
        /// Taken from the view's Control in OnInitialize; Load and Save both work through it.
        /// </summary>
        private ApplicationConfigUserControl selectionControl = null;

        public ApplicationConfigFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode);

            ScopeNode.ActionsPaneItems.Clear(); // shown again on each selection: add its actions once
            // The last argument is the action's tag, which identifies the action when it is
            // triggered.
            ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Save config", "Save config to repository", 0, "SaveConfig"));
            ScopeNode.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Reload config", "Reload config from repository", 0, "ReloadConfig"));

            selectionControl = (ApplicationConfigUserControl)Control;
            // Puts the editor's splitter at half the control's width.
            selectionControl.XmlNotepadForm.ResizerPosition = selectionControl.ClientSize.Width / 2;
            // Lets code that holds only the node reach this view.
            ScopeNode.Tag = this;
            _applicationId = (ScopeNode as ApplicationConfigNode).ApplicationId;
            Load();
        }

        public void Load()
        {
            try
            {
                Application application = ((LocalRepositorySnapIn)SnapIn).Repository.Applications.FirstOrDefault(a => a.id == _applicationId);
                if (application == null)
                    throw new Exception("Loading failed at application level");

                // With no stored config, the template is parsed and shown re-serialized, and the
                // description bar says so; nothing is written until Save.
                if (application.config == null)
                {
                    DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode) + " (template config, not saved yet)";
                    selectionControl.XmlNotepadForm.LoadXmlDocument(XElement.Parse(Templates.ApplicationConfig).ToString());
                }
                else
                {
                    // Resetting the bar text removes the template note once a saved config is
                    // reloaded.
                    DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode);
                    selectionControl.XmlNotepadForm.LoadXmlDocument(application.config.ToString());
                }
                selectionControl.XmlNotepadForm.XmlTreeView.ExpandAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Save()
        {
            RepositoryDataContext repository = ((LocalRepositorySnapIn)SnapIn).Repository;
            try
            {
                Application application = repository.Applications.First(a => a.id == _applicationId);
                string config = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
                // An empty editor stores the template rather than nothing.
                if (string.IsNullOrEmpty(config))
                    config = Templates.ApplicationConfig;

                // XElement.Parse throws XmlException on malformed text; the catch reports it,
                // nothing is submitted and the editor keeps the text.
                application.config = XElement.Parse(config);
                application.updatedDT = DateTime.Now;
                repository.SubmitChanges();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Saving resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Reload()
        {
            // Rereads from the repository, discarding edits not yet saved.
            Load();
        }

        public void Refresh()
        {
            Load();
        }
    }

    public class ApplicationConfigUserControl : XmlNotepadPanelControl, IFormViewControl
    {
        #region IFormViewControl Members

        public void Initialize(FormView view)
        {
            Dock = DockStyle.Fill;
        }

        #endregion
    }
}
