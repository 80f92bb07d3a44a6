using Microsoft.ManagementConsole;
using System;
using System.Linq;
using System.Data.Linq;
using System.Windows.Forms;
using System.Transactions;
using System.Xml.Linq;
using ManageableServicesConsole.ApplicationModel;
using Action = Microsoft.ManagementConsole.Action;

namespace ManageableServicesConsole.Views
{
    public class RulesFormView : FormView
    {
        private Guid _serviceId = new Guid();
        private RulesUserControl selectionControl = null;

        public RulesFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            // Initialize method is called when FormView.ScopeNode is set
            base.OnInitialize(status);

            // Define actions pane items for this view
            ScopeNode.ActionsPaneItems.Clear(); // shown again on each selection: add its actions once
            ScopeNode.ActionsPaneItems.Add(new Action("Save rules", "Save rules to repository", 0, "SaveRules"));
            ScopeNode.ActionsPaneItems.Add(new Action("Reload rules", "Reload rules from repository", 0, "ReloadRules"));

            // Get a strongly typed reference to the form view control
            selectionControl = (RulesUserControl)this.Control;
            selectionControl.XmlNotepadForm.ResizerPosition = selectionControl.ClientSize.Width/2;

            // Assign a reference to this view instance to the form view selection (parent) node so
            // that this view can be accessed later, for example from a selection action handler,
            // to update/manipulate the form view control for the selection.
            ScopeNode.Tag = this;

            if (ScopeNode is RulesNode)
            {
                var n = (ScopeNode as RulesNode);
                _serviceId = n.ServiceId;
                n.RaiseEventOnRefresh += (e, g) => Load();

                // if rules is in the service level...
                if(n.Parent!=null && n.Parent is XomlNode)
                    (n.Parent as XomlNode).RaiseEventOnRefresh += (e, g) => Load();
            }

            Load();

        }

        public void Load()
        {
            var repository = ((LocalRepositorySnapIn)SnapIn).Repository;
            try
            {
                var service = repository.Services.FirstOrDefault(e => e.id == _serviceId);
                if (service == null) throw new Exception("Loading failed at service level");

                // load the service rules
                if (service.rules != null)
                {
                    selectionControl.XmlNotepadForm.LoadXmlDocument(service.rules.ToString());
                }
                
                selectionControl.XmlNotepadForm.XmlTreeView.ExpandAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, 
                                "Loading resource", 
                                System.Windows.Forms.MessageBoxButtons.OK, 
                                System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public bool Save()
        {
            var repository = ((LocalRepositorySnapIn)SnapIn).Repository;
            try
            {
                using (var scope = new System.Transactions.TransactionScope())
                {
                    var service = repository.Services.First(e => e.id == _serviceId);
                    if (service == null) throw new Exception("Loading failed at service level");

                    string xmlDoc = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
                    service.rules = string.IsNullOrEmpty(xmlDoc) ? null : XElement.Parse(xmlDoc);
                    service.updatedDT = DateTime.Now;

                    repository.SubmitChanges();
                    scope.Complete();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, 
                                "Saving resource", 
                                System.Windows.Forms.MessageBoxButtons.OK, 
                                System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }

        public void Reload()
        {
            Load();
        }

        protected override void OnSelectionAction(Action action, AsyncStatus status)
        {
            // Allow this method to run asynchronously;  status.Complete() must be called in all cases
            status.EnableManualCompletion();

            // Define a string that matches the action tag
            string actionTag = (string)action.Tag;
            switch (actionTag)
            {
                case "ShowSelection":
                    break;
            }

            status.Complete("Done", /*autoResume*/ true);
        }
    }
}
