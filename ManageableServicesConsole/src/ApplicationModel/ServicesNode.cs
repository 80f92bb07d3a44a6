/*
 * Shows the repository's services as one child TopicNode per distinct topic, under a node that
 * offers an Add New Service action, a single-select list view and the Refresh verb. Expanding and
 * refreshing both call LoadTopics, which reads the services through the snap-in's Repository,
 * groups them by topic and adds a TopicNode for each topic that has no child node yet. The action
 * runs the service wizard and, on OK, passes the wizard's ServiceInfo to SnapInHelper to select
 * the matching version node in the list view kept in Tag.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    /// <summary>
    /// The services of the repository, one TopicNode per topic.
    /// </summary>
    public class ServicesNode : ScopeNode
    {
        public ServicesNode()
        {
            DisplayName = "Services";
            // The last argument is the action's tag, which OnAction matches as a string to pick
            // the handler.
            ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Add New Service", "Adds a new service", 0, "AddNewService"));
            MmcListViewDescription lvd = new MmcListViewDescription();
            lvd.DisplayName = "List Of Services";
            lvd.ViewType = typeof(ServicesListView);
            // ExcludeScopeNodes keeps the child TopicNodes out of the list, so only the view's own
            // result items appear there.
            lvd.Options = MmcListViewOptions.SingleSelect | MmcListViewOptions.ExcludeScopeNodes;
            ViewDescriptions.Add(lvd);
            ViewDescriptions.DefaultIndex = 0;
            // Enabling Refresh is what makes MMC call OnRefresh.
            EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            // Reports 0 of 5 units done before the load starts.
            status.ReportProgress(0, 5, "Loading Services by topic ...");
            LoadTopics();
            status.Complete("Loading Services is completed.", true);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            // Only topics without a TopicNode are added, so calling this again after expansion
            // adds new topics and never duplicates existing ones.
            LoadTopics();
            // The list view is refreshed only when Tag holds a ServicesListView.
            if (Tag is ServicesListView)
                (Tag as ServicesListView).Refresh();
        }

        internal void LoadTopics()
        {
            try
            {
                // Grouping and then selecting each key yields each distinct topic once, in sorted
                // order: topics B, A, B give A, B. The query is deferred and runs in the foreach
                // below, so database errors are raised inside the try.
                var topics = from s in ((LocalRepositorySnapIn)SnapIn).Repository.Services
                             group s by s.topic into g
                             orderby g.Key
                             select g.Key;
                foreach (string topic in topics)
                {
                    if (SnapInHelper.IsChildNodeExist<TopicNode>(this, topic))
                        continue;
                    Children.Add(new TopicNode { DisplayName = topic });
                }
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, since it usually carries
                // the database error.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            switch (action.Tag as string)
            {
                case "AddNewService":
                    CreateServiceWizardForm frm = new CreateServiceWizardForm(this, null, null);
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        ScopeNode versionScopeNode = SnapInHelper.SelectServiceVersionNode(this, frm.ServiceInfo);
                        // frm.ServiceInfo is only read after OK, once the wizard has filled it in.
                        SnapInHelper.SelectScopeNodeByAuthoring(this.Tag as ServicesListView, frm.ServiceInfo.AuthoringType, versionScopeNode);
                    }
                    break;
            }
        }
    }
}
