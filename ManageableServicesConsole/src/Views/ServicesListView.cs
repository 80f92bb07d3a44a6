/*
 * Shows service records from the snap-in's repository as rows in an MMC list view, filtered by the
 * type of scope node that owns the view. OnInitialize builds the columns and calls Refresh, which
 * queries the repository and turns each record into a result row whose sub-items hold the column
 * values as strings. OnSelectionChanged rebuilds the actions pane for a single selected row, and
 * OnSelectionAction handles those actions by reading the values back out of the row's sub-items.
 * The same ServiceColumnNames indices tie the three together, so the order in which Refresh adds
 * sub-items has to stay in step with them.
 */
using ManageableServicesConsole.ApplicationModel;
using Microsoft.ManagementConsole;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Action = Microsoft.ManagementConsole.Action;

namespace ManageableServicesConsole.Views
{
    /// <summary>
    /// List view of service instances
    /// </summary>
    public class ServicesListView : MmcListView
    {
        public ServicesListView()
        {
        }

        #region View overrides

        protected override void OnInitialize(AsyncStatus status) 
        {
            base.OnInitialize(status);
            // The description bar text comes from the helper and depends on which scope node this
            // view belongs to.
            base.DescriptionBarText = SnapInHelper.GetDescriptionBarText(this.ScopeNode);

            // Column 0 holds each row's DisplayName, so the first added column below lines up with
            // the first sub-item.
            base.Columns[0].Title = "Name";            
            base.Columns[0].SetWidth(160);

            // Columns are added in the same order Refresh adds sub-items: Topic, Version,
            // BaseAddresses, Description, Created, Updated, Authoring, IsTemplate, Id.
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Topic.ToString(), 120));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Version.ToString(), 52));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.BaseAddresses.ToString(), -1));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Description.ToString(), 200));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Created.ToString(), 125));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Updated.ToString(), 125));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Authoring.ToString(), 80));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.IsTemplate.ToString(), -1));
            base.Columns.Add(new MmcListViewColumn(ServiceColumnNames.Id.ToString(), -1));

            base.Mode = MmcListViewMode.Report;
            // Refresh is the only standard verb enabled, and it reaches Refresh through OnRefresh.
            base.SelectionData.EnabledStandardVerbs = StandardVerbs.Refresh;
            // Stores this view on its scope node so code holding the node can reach the view.
            base.ScopeNode.Tag = this; //Reference to itself
            Refresh();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            base.OnShutdown(status);
        }

        #endregion

        #region Populate list

        /// <summary>
        /// Rebuilds every row from the repository, so it can be called again at any time to pick up
        /// changes.
        /// </summary>
        public void Refresh()
        {
            Trace.WriteLine(
                string.Format("ServicesListView Refresh for {0}, type = {1}",
                                this.ScopeNode.DisplayName,
                                this.ScopeNode.GetType().FullName) );

            // Clears the old rows first so repeated calls do not add duplicates.
            base.ResultNodes.Clear();
            var repository = ((LocalRepositorySnapIn)this.SnapIn).Repository;

            IQueryable<ServiceInfo> query = null;

            // A domain version node gets its own join query; every other node type uses the shared
            // filter in the else branch.
            if ((this.ScopeNode is DomainVersionNode))
            {
                Guid selectedDomainId =
                    new Guid ((this.ScopeNode as DomainVersionNode).DomainId);

                // Lists only services grouped under the selected app domain, in ascending
                // priority, so a service with priority 1 comes before one with priority 2.
                query = from s in repository.Services
                        join p in repository.GroupOfServices
                        on s.id equals p.serviceId
                        where (s.id == p.serviceId) && (p.appDomainId == selectedDomainId)
                        orderby p.priority                        
                        select new ServiceInfo
                        {
                            Id = s.id.ToString(),
                            Name = s.name,
                            Topic = s.topic,
                            Version = s.version,
                            BaseAddresses = s.baseAddresses,
                            CreatedDT = Convert.ToString( s.createdDT ), //Need in SnapInHelper
                            UpdatedDT = s.updatedDT == null ? string.Empty : s.updatedDT.ToString(), //null svalue if was not update at all
                            AuthoringType = (AuthoringType)Enum.Parse(typeof(AuthoringType), s.AuthoringTypes.authoringType, true),
                            Description = s.description,
                            IsTemplate = s.isTemplate
                        };
            } 
            else 
            {
                // Only a service version node supplies a real id; for every other node type the id
                // test falls back to Guid.Empty.
                Guid selectedServiceId =
                    (this.ScopeNode is ServiceVersionNode) ? 
                        new Guid ((this.ScopeNode as ServiceVersionNode).ServiceId) : Guid.Empty;

                // A services node matches every record, a topic node matches records whose topic
                // equals its display name, and a service node matches on both name and its
                // parent's display name as topic. Sorting isTemplate ascending puts ordinary
                // services (false) ahead of templates (true).
                query = from s in repository.Services
                        where
                            ((this.ScopeNode is ServicesNode) || (s.id == selectedServiceId) || 
                                ((this.ScopeNode is TopicNode) && (s.topic == this.ScopeNode.DisplayName)) || 
                                ((this.ScopeNode is ServiceNode) && (s.name == this.ScopeNode.DisplayName) && (s.topic == this.ScopeNode.Parent.DisplayName)))
                        orderby s.isTemplate ascending
                        select new ServiceInfo
                        {
                            Id = s.id.ToString(),
                            Name = s.name,
                            Topic = s.topic,
                            Version = s.version,
                            BaseAddresses = s.baseAddresses,
                            CreatedDT = Convert.ToString(s.createdDT), //Need in SnapInHelper
                            UpdatedDT = s.updatedDT == null ? string.Empty : s.updatedDT.ToString(), //null svalue if was not update at all
                            AuthoringType = (AuthoringType)Enum.Parse(typeof(AuthoringType), s.AuthoringTypes.authoringType, true),
                            Description = s.description,
                            IsTemplate = s.isTemplate
                        };
            }                       

            // The query runs here, when it is enumerated, and each record becomes one row.
            foreach (var si in query)
            {
                ResultNode node = new ResultNode();
                node.DisplayName = si.Name;                
                node.SubItemDisplayNames.Add(si.Topic);
                node.SubItemDisplayNames.Add(si.Version);
                node.SubItemDisplayNames.Add(si.BaseAddresses);
                node.SubItemDisplayNames.Add(si.Description);
                node.SubItemDisplayNames.Add(si.CreatedDT.ToString());
                node.SubItemDisplayNames.Add(si.UpdatedDT.ToString());
                // Enum.GetName writes the exact member name, which is what lets OnSelectionAction
                // parse it back later without ignoring case.
                node.SubItemDisplayNames.Add(Enum.GetName(typeof(AuthoringType), si.AuthoringType));
                // Stored as "True" or "False" and read back with Convert.ToBoolean when the
                // selection changes and when a row is shown.
                node.SubItemDisplayNames.Add(si.IsTemplate.ToString());
                node.SubItemDisplayNames.Add(si.Id);
                base.ResultNodes.Add(node);
            }                
        }

        #endregion

        #region Predefined verbs and action bars

        //Executes before action bar updates
        protected override void OnSelectionChanged(SyncStatus status)
        {
            // Nothing is selected, so the selection data is cleared. With two or more rows
            // selected, neither branch runs.
            if (base.SelectedNodes.Count == 0)
            {
                base.SelectionData.Clear();
            }
            else if (base.SelectedNodes.Count == 1)
            {
                // The false argument marks this as a single selection before the pane items are
                // rebuilt.
                base.SelectionData.Update(null, false, 
                    null, null);

                // Clearing first stops a delete action left over from a previously selected
                // template from showing for a non-template row.
                base.SelectionData.ActionsPaneItems.Clear();

                // The last argument becomes Action.Tag, and OnSelectionAction switches on that
                // string.
                base.SelectionData.ActionsPaneItems.Add(
                        new Action("Show Selected", "Show selected service.", -1,
                            "ShowSelected"));
                // The delete action is offered only when the row's IsTemplate sub-item reads true.
                if (Convert.ToBoolean (base.SelectedNodes[0].SubItemDisplayNames[(int)ServiceColumnNames.IsTemplate] ))
                {
                    base.SelectionData.ActionsPaneItems.Add(
                        new Action("Delete Selected Template", "Delete selected template from repository.", -1,
                            "DeleteSelectedTemplate"));    
                }
                
            }
        }

        //Required for SelectedNodes when we try to delete one node from list
        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        #endregion

        #region Menu and action bar actions handling

        //Works only with custom actions bar (SelectionData.ActionsPaneItems)
        protected override void OnSelectionAction(Action action, AsyncStatus status)
        {
            // Tags are the strings set on the actions in OnSelectionChanged. An unknown tag falls
            // through the switch without doing anything.
            string actionTag = (string)action.Tag;

            if (actionTag != null)
            {
                switch (actionTag)
                {
                    case "ShowSelected":
                        // The selection is checked again here, because this runs after the pane
                        // was built.
                        if ((base.SelectedNodes.Count == 1) &&
                            (base.ResultNodes.Count > 0))
                        {
                            ResultNode selectedOne = base.SelectedNodes[0] as ResultNode;

                            // The service is rebuilt from the row's displayed strings rather than
                            // fetched again from the repository.
                            ServiceInfo si = new ServiceInfo()
                            {
                                Name = selectedOne.DisplayName,
                                Topic = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Topic],
                                Version = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Version],
                                BaseAddresses = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.BaseAddresses],
                                CreatedDT = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Created],
                                UpdatedDT = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Updated],
                                AuthoringType = (AuthoringType)Enum.Parse (typeof (AuthoringType), 
                                                selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Authoring]),   
                                Description = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Description],
                                Id = selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Id],                             
                                IsTemplate =  Convert.ToBoolean(selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.IsTemplate]),
                            };

                            // This parse is case-sensitive, which works only because Refresh
                            // stored the name produced by Enum.GetName.
                            AuthoringType selectedServiceType = 
                                (AuthoringType)Enum.Parse(typeof(AuthoringType), selectedOne.SubItemDisplayNames[(int)ServiceColumnNames.Authoring]);

                            // The helper finds the scope node for this service, and the next call
                            // moves to it based on its authoring type.
                            ScopeNode selectedService =
                                SnapInHelper.SelectServiceVersionNode(this.ScopeNode, si);

                            //And switch to selected authoring type
                            SnapInHelper.SelectScopeNodeByAuthoring(this, selectedServiceType, selectedService);
                        }
                        break;

                    case "DeleteSelectedTemplate":
                        if ((base.SelectedNodes.Count == 1) && 
                            (base.ResultNodes.Count > 0))
                        {
                            // Only Yes continues; No and Cancel leave both the tree and the
                            // repository unchanged.
                            DialogResult result = MessageBox.Show("Are you shure to delete this template from repository?", "Delete Template",
                                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                            
                            if (result == DialogResult.Yes)
                            {
                                string selectedServiceTopic = base.SelectedNodes[0].SubItemDisplayNames[(int)ServiceColumnNames.Topic];
                                string selectedServiceName = base.SelectedNodes[0].DisplayName;
                                string selectedServiceVersion = base.SelectedNodes[0].SubItemDisplayNames[(int)ServiceColumnNames.Version];
                                string selectedServiceId = base.SelectedNodes[0].SubItemDisplayNames[(int)ServiceColumnNames.Id];

                                // The template's version node is hidden in the scope tree by
                                // topic, name and version before the repository rows are removed.
                                SnapInHelper.HideServiceVersionNode(this.ScopeNode, selectedServiceTopic, 
                                    selectedServiceName, selectedServiceVersion);
                                
                                var repository = ((LocalRepositorySnapIn)this.SnapIn).Repository;
                                // If anything throws before Complete, disposing the scope rolls
                                // back the deletes.
                                using (var transaction = new System.Transactions.TransactionScope())
                                {
                                    // The Id column holds the Guid string written in Refresh.
                                    Guid serviceId = new Guid(selectedServiceId);

                                    //Delete endpoints attached to this service
                                    var gEndpoints = 
                                        repository.GroupOfEndpoints.Where(e => e.serviceId == serviceId);
                                    if (gEndpoints != null)
                                        repository.GroupOfEndpoints.DeleteAllOnSubmit(gEndpoints);

                                    //Delete needed template state
                                    var service = repository.Services.FirstOrDefault(e => e.id == serviceId);
                                    if (service != null) repository.Services.DeleteOnSubmit(service);

                                    // The deletes are only queued until this call sends both of
                                    // them to the database together.
                                    repository.SubmitChanges();
                                    transaction.Complete();
                                }

                                // The row is removed directly instead of calling Refresh again.
                                base.ResultNodes.Remove(base.SelectedNodes[0] as ResultNode);
                            }
                        }
                        break;
                    }
                }
            }                
        #endregion
    }
}
