/*
 * Represents one named service under a topic node and fills its children with one version node per
 * stored version of that service. Expanding queries the repository for rows whose topic matches
 * the parent's display name and whose name matches this node's display name. Each row is turned
 * into a ServiceInfo, and a ServiceVersionNode is added for every version not already present. The
 * Add New Version action opens a creation wizard for the same topic and name. On success it
 * selects the new version and refreshes the list view held in Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Transactions;

namespace ManageableServicesConsole.ApplicationModel
{
    public class ServiceNode : ScopeNode
    {
        public ServiceNode() : base()
        {
            // The action is added once here, so it is always available on this node.
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Add New Version", "Adds a new service version", 0, "AddNewServiceVersion"));

            MmcListViewDescription viewDescription = new MmcListViewDescription();
            viewDescription.DisplayName = "List Of Services";
            viewDescription.ViewType = typeof(ManageableServicesConsole.Views.ServicesListView);
            // Unlike the version node's list, scope nodes are not excluded here, so the version
            // children appear in the result list.
            viewDescription.Options = MmcListViewOptions.SingleSelect;

            base.ViewDescriptions.Add(viewDescription);
            base.ViewDescriptions.DefaultIndex = 0;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading Services based on the topic, name and versions...");

            LoadServicesByTopicName();

            status.Complete("Loading Services is completed.", true);
        }

        /// <summary>
        /// Refresh only defers to the base class and does not re-run LoadServicesByTopicName.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            base.OnRefresh(status);
        }

        /// <summary>
        /// Uses LInq to find the services based on the topic and name.
        /// The services are sorted by version and a treenode is created for each version not yet present.
        /// </summary>
        internal void LoadServicesByTopicName()
        {
            try
            {   
                // An InvalidCastException from this cast, like any other error below, is caught
                // and shown in a message box.
                IQueryable<Service> repository = ((LocalRepositorySnapIn)this.SnapIn).Repository.Services;
                
                // The query runs when the foreach enumerates it, so database errors surface inside
                // the try. The authoring type text is parsed case-insensitively, and a value with
                // no matching enum member throws, which ends the whole load.
                var servicesByTopic =
                from s in repository
                where
                s.topic == this.Parent.DisplayName &&
                s.name == this.DisplayName
                orderby s.topic, s.name, s.version
                select new ServiceInfo()
                {
                    // The Id is stored as text; ServiceVersionNode later parses it back into a
                    // Guid.
                    Id = s.id.ToString(),
                    Name = s.name,
                    Topic = s.topic,
                    Version = s.version,
                    BaseAddresses = s.baseAddresses,
                    CreatedDT = Convert.ToString(s.createdDT),
                    UpdatedDT = s.updatedDT == null ? string.Empty : s.updatedDT.ToString(),
                    Description = s.description,
                    AuthoringType = (AuthoringType)Enum.Parse(typeof(AuthoringType), s.AuthoringTypes.authoringType, true),
                    IsTemplate = s.isTemplate
                };

                ServiceVersionNode serviceVersionNode;
                foreach (ServiceInfo serviceByTopic in servicesByTopic)
                {
                    // Versions already shown are skipped, so a repeated load adds only new
                    // versions, in the query's version order.
                    if (SnapInHelper.IsChildNodeExist<ServiceVersionNode>(this, serviceByTopic.Version))
                        continue;

                    serviceVersionNode = new ServiceVersionNode(serviceByTopic);

                    this.Children.Add(serviceVersionNode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message,
                    "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            status.EnableManualCompletion();
            switch ((string)action.Tag)
            {
                case "AddNewServiceVersion":
                    // The wizard receives this node plus the topic and name, so the new version
                    // belongs to the same service.
                    ManageableServicesConsole.Views.CreateServiceWizardForm createServiceWizardForm = new ManageableServicesConsole.Views.CreateServiceWizardForm(this, this.Parent.DisplayName, this.DisplayName);
                    DialogResult result = createServiceWizardForm.ShowDialog();

                    // A wizard closed with any result other than OK changes nothing.
                    if (result == DialogResult.OK)
                    {
                        // The wizard's ServiceInfo locates the version node, which is then passed
                        // with its authoring type for selection in the list view.
                        ScopeNode selectedNode = SnapInHelper.SelectServiceVersionNode(this, createServiceWizardForm.ServiceInfo);
                        SnapInHelper.SelectScopeNodeByAuthoring(this.Tag as ManageableServicesConsole.Views.ServicesListView, 
                            createServiceWizardForm.ServiceInfo.AuthoringType, selectedNode);

                        ResultNode resultNode = new ResultNode();
                        resultNode.DisplayName = createServiceWizardForm.ServiceInfo.Name;

                        // The list view is refreshed only when Tag holds a ServicesListView.
                        if (null != this.Tag && this.Tag is ManageableServicesConsole.Views.ServicesListView)
                        {
                            (this.Tag as ManageableServicesConsole.Views.ServicesListView).Refresh();
                        }
                    }
                    createServiceWizardForm.Dispose();

                    break;
            }
            // Complete runs for every tag, including unhandled ones, so MMC is never left waiting
            // after a manual completion.
            status.Complete("Done", true);
        }
    }
}
