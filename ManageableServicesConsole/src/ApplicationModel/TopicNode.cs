/*
 * Represents a topic in the console tree, using its DisplayName as the topic value. On expand it
 * reads the repository services that have that topic, groups them by name, and adds one
 * ServiceNode for each name that is not already a child. Its single list view shows services
 * without scope nodes. The "Add New Service" action runs a wizard and, when it succeeds, selects
 * the resulting version node through the list view held in Tag.
 */
using Microsoft.ManagementConsole;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    public class TopicNode : ScopeNode
    {
        #region Constructor
        public TopicNode()
            : base()
        {
            // The tag "AddNewService" must match the case label in OnAction.
            ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Add New Service",
                "Adds a new service",
                0,
                "AddNewService"));
            MmcListViewDescription lvSvcList = new MmcListViewDescription();
            lvSvcList.DisplayName = "List Of Services";
            lvSvcList.ViewType = typeof(ServicesListView);
            // The list allows one selection at a time, and ExcludeScopeNodes keeps child scope
            // nodes out of the list.
            lvSvcList.Options = MmcListViewOptions.SingleSelect | MmcListViewOptions.ExcludeScopeNodes;
            ViewDescriptions.Add(lvSvcList);
            ViewDescriptions.DefaultIndex = 0;
        }
        #endregion

        #region Overriden Methods
        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading Services based on the topic and name ...");
            LoadServicesByName();
            status.Complete("Loading Services is completed.", true);
        }
        protected override void OnRefresh(AsyncStatus status)
        {
            base.OnRefresh(status);
        }
        #endregion
        #region private Methods
        /// <summary>
        /// Children are not cleared here; names that already have a child node are skipped, so a
        /// repeated expand adds only services that are new.
        /// </summary>
        internal void LoadServicesByName()
        {
            try
            {
                var services = ((ManageableServicesConsole.LocalRepositorySnapIn)this.SnapIn).Repository.Services;
                // Rows that share a name collapse into one group. For example, rows A, A and B
                // under this topic give the keys A and B, which become two nodes in alphabetical
                // order.
                var query = (from s in services
                             where s.topic == this.DisplayName
                             group s by s.name into g
                             orderby g.Key
                             select new { Key = g.Key });
                foreach (var s in query)
                {
                    if (SnapInHelper.IsChildNodeExist<ServiceNode>(this, s.Key))
                        continue;
                    ServiceNode node = new ServiceNode { DisplayName = s.Key };
                    Children.Add(node);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported in a message box, and the nodes added so far remain.
                System.Windows.Forms.MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Load resource",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Overriden Methods
        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            switch (action.Tag as string)
            {
                case "AddNewService":
                    // The wizard receives this node and the topic name, so the new service is
                    // created under this topic.
                    CreateServiceWizardForm frm = new CreateServiceWizardForm(this, this.DisplayName, null);
                    DialogResult dr = frm.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        // Only when the wizard returns OK: the version node is located from the
                        // wizard's ServiceInfo, then selected in the list view according to its
                        // AuthoringType.
                        ScopeNode versionScopeNode = SnapInHelper.SelectServiceVersionNode(this, frm.ServiceInfo);
                        SnapInHelper.SelectScopeNodeByAuthoring(this.Tag as ServicesListView,
                            frm.ServiceInfo.AuthoringType,
                            versionScopeNode);
                    }
                    // The form is disposed whatever the dialog result.
                    frm.Dispose();
                    break;
            }
        }
        #endregion
    }
}
