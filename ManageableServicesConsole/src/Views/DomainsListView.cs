/*
 * Shows service hosting domains as rows in an MMC result pane and lets the user jump from a row to
 * that domain's version node in the scope tree. OnInitialize builds the columns, tags the scope
 * node with this view and calls Refresh, which reloads rows from the repository's AppDomains
 * table. The rows shown depend on the kind of scope node. The rows' sub-item order must match the
 * column order, because OnSelectionAction reads the version and id back out of a row by position.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.ApplicationModel;
using System.Diagnostics;

namespace ManageableServicesConsole.Views
{
    public class DomainsListView : MmcListView
    {
        #region Public Methods
        public DomainsListView()
        {
        }
        #endregion Public Methods

        #region Protected Methods
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);


            // The description bar text is set once, when the view is initialized, and is not
            // changed by later refreshes.
            this.DescriptionBarText = SnapInHelper.GetDescriptionBarText(this.ScopeNode);

            // Column 0 holds each row's DisplayName, so the added columns map to
            // SubItemDisplayNames starting at index 0: Version is 0, the three logging flags are 1
            // to 3, TraceLevel is 4, Description is 5, Created is 6, Updated is 7 and Id is 8.
            this.Columns[0].Title = "Name";
            this.Columns[0].SetWidth(160);
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.Version.ToString(), 52));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.LogMalformedMessages.ToString(), 100));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.LogMessagesAtServiceLevel.ToString(), 100));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.LogMessagesAtTransportLevel.ToString(), 100));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.TraceLevel.ToString(), -1));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.Description.ToString(), 220));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.Created.ToString(), 130));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.Updated.ToString(), 130));
            this.Columns.Add(new MmcListViewColumn(DomainsColumnNames.Id.ToString(), -1));
            this.Mode = MmcListViewMode.Report;
            this.SelectionData.EnabledStandardVerbs = StandardVerbs.Properties;

            this.ScopeNode.Tag = this; // Set the view as the scope node tag. Used to get the View in OnAction. 

            // Rows are loaded here, and OnRefresh loads them again on request.
            Refresh();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            base.OnShutdown(status);
        }

        /// <summary>
        /// Rebuilds the result pane. The query is deferred and only runs against the repository
        /// when the foreach loop enumerates it.
        /// </summary>
        public void Refresh()
        {
            Trace.WriteLine(string.Format("DomainsListView Refresh for {0}, type = {1}", this.ScopeNode.DisplayName, this.ScopeNode.GetType().FullName));

            // Clear the result pane.
            this.ResultNodes.Clear();

            RepositoryDataContext dataContext = (this.SnapIn as LocalRepositorySnapIn).Repository;

            IQueryable<AppDomain> domains = null;

            // Under an application version node, domains are found through the GroupOfDomains link
            // rows and ordered by each link's priority. A domain linked more than once to the same
            // application appears once per link row.
            if (this.ScopeNode is ApplicationVersionNode)
            {
                Guid? selectedApplicationId = new Guid((this.ScopeNode as ApplicationVersionNode).ApplicationId);

                domains =
                    from d in dataContext.AppDomains
                    from d2a in dataContext.GroupOfDomains
                    where (d.id == d2a.domainId && d2a.applicationId == selectedApplicationId)
                    orderby d2a.priority
                    select d;
            }
            else
            {
                // Get the real data.
                domains =
                            from s in dataContext.AppDomains
                            where (this.ScopeNode is DomainsNode) ||
                                  (this.ScopeNode is DomainNode && s.name == this.ScopeNode.DisplayName)
                            orderby s.name
                            select s;
            }


            // Add the real result nodes.
            foreach (AppDomain d in domains)
            {
                ResultNode resultNode = new ResultNode();
                resultNode.DisplayName = d.name;
                // The order of these Add calls must follow the column order set in OnInitialize,
                // or values show under the wrong headings and the indexes read in
                // OnSelectionAction break.
                resultNode.SubItemDisplayNames.Add(d.version);
                resultNode.SubItemDisplayNames.Add(d.logMalformedMessages.ToString());
                resultNode.SubItemDisplayNames.Add(d.logMessagesAtServiceLevel.ToString());
                resultNode.SubItemDisplayNames.Add(d.logMessagesAtTransportLevel.ToString());
                resultNode.SubItemDisplayNames.Add(d.traceLevel.ToString());
                resultNode.SubItemDisplayNames.Add(d.description);
                resultNode.SubItemDisplayNames.Add(d.createdDT.ToString());
                resultNode.SubItemDisplayNames.Add(d.updatedDT.ToString());
                resultNode.SubItemDisplayNames.Add(d.id.ToString());

                this.ResultNodes.Add(resultNode);
            }
        }


        protected override void OnSelectionChanged(SyncStatus status)
        {
            // Only the zero and one selection cases are handled. When several rows are selected,
            // the selection data and actions from the previous call are left unchanged.
            if (this.SelectedNodes.Count == 0)
            {
                this.SelectionData.Clear();
            }
            else if (this.SelectedNodes.Count == 1)
            {
                this.SelectionData.Update(null, false, null, null);

                // Configure the context/action pane.
                this.SelectionData.ActionsPaneItems.Clear();
                // The action's tag "ShowSelected" must match the case label in OnSelectionAction,
                // or choosing the action does nothing.
                this.SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Show Selected", "Show selected doamain.", -1, "ShowSelected"));
            }
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            string tag = (string)action.Tag;

            if (tag != null)
            {
                switch (tag)
                {
                    case "ShowSelected":

                        if (this.SelectedNodes.Count == 1 && this.ResultNodes.Count > 0)
                        {
                            ResultNode selectedResultNode = this.SelectedNodes[0] as ResultNode;
                            string selectedDomainName = selectedResultNode.DisplayName;
                            // Index 0 is the Version sub-item, because the name lives in
                            // DisplayName rather than in the sub-items.
                            string selectedDomainVersion = selectedResultNode.SubItemDisplayNames[(int)DomainsColumnNames.Version];

                            if (this.ScopeNode is ApplicationVersionNode)
                            {
                                // The target node is identified by a display name built from the
                                // domain name and version. For example, domain "Orders" at version
                                // "1.2" gives "Orders (1.2)".
                                DomainVersionNode newNode = SnapInHelper.GetOrCreateNode<DomainVersionNode>(this.ScopeNode, string.Format("{0} ({1})", selectedDomainName, selectedDomainVersion));
                                this.SelectScopeNode(newNode);
                            }
                            else if (this.ScopeNode is DomainVersionNode)
                            {
                                // The view is already under a version node, so the current node is
                                // simply selected again.
                                this.SelectScopeNode(this.ScopeNode);
                            }
                            else if (this.ScopeNode is DomainNode)
                            {
                                // A child is looked up by the version text alone. When it is
                                // missing, a new node is built from sub-item 8, the domain id, and
                                // added under the current node.
                                DomainVersionNode newNode = SnapInHelper.GetChildNode<DomainVersionNode>(this.ScopeNode, selectedDomainVersion);
                                if (newNode == null)
                                {
                                    newNode = new DomainVersionNode(selectedResultNode.SubItemDisplayNames[(int)DomainsColumnNames.Id]);
                                    newNode.DisplayName = selectedDomainVersion;
                                    this.ScopeNode.Children.Add(newNode);
                                }

                                this.SelectScopeNode(newNode);
                            }
                            else if (this.ScopeNode is DomainsNode)
                            {
                                // The domain node is looked up by name and created if absent. Its
                                // version child is then found or created the same way as in the
                                // DomainNode case, so a two-level path exists before selection.
                                DomainNode domainNode = SnapInHelper.GetOrCreateNode<DomainNode>(this.ScopeNode, selectedDomainName);
                                DomainVersionNode newNode = SnapInHelper.GetChildNode<DomainVersionNode>(domainNode, selectedDomainVersion);
                                if (newNode == null)
                                {
                                    newNode = new DomainVersionNode(selectedResultNode.SubItemDisplayNames[(int)DomainsColumnNames.Id]);
                                    newNode.DisplayName = selectedDomainVersion;
                                    domainNode.Children.Add(newNode);
                                }

                                this.SelectScopeNode(newNode);
                            }

                        }

                        break;
                }
            }
        }
        #endregion
    }
}
