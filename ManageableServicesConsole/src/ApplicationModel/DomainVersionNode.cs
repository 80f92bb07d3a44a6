/*
 * Acts as a console node for one domain under an application, listing the services grouped under
 * that domain in priority order and rebuilding that list from the repository on every expand or
 * refresh. Deleting removes the domain row and its service groupings in one transaction, then
 * prunes this node from the tree, or removes its parent too when this was the parent's only child.
 * The priority actions swap this domain's start-order value with its neighbour's and then refresh
 * the parent application node. Refresh notifies subscribers and calls a parameterless public
 * Refresh found by reflection on the node's Tag.
 */
using Microsoft.ManagementConsole;
using System;
using System.Linq;
using ManageableServicesConsole.Views;
using System.Windows.Forms;
using ManageableServicesConsole.ApplicationModel;
using System.Transactions;
using System.Data.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel.Design;
using System.Reflection;
using Ionic.Zip;

namespace ManageableServicesConsole.ApplicationModel
{
    public class DomainVersionNode : ScopeNode
    {
        private string domainId = String.Empty;
        /// <summary>
        /// Index 0 (the service list) is the default view and index 1 (the form) is used as a
        /// fallback for an empty domain; the Refresh and Delete verbs are routed to OnRefresh and
        /// OnDelete.
        /// </summary>
        public DomainVersionNode(string id)
        {
            domainId = id;
            MmcListViewDescription lvInstances = new MmcListViewDescription();
            lvInstances.DisplayName = "List Of Services";
            lvInstances.ViewType = typeof(ManageableServicesConsole.Views.ServicesListView);
            lvInstances.Options = MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.SingleSelect;

            FormViewDescription display = new FormViewDescription();
            display.DisplayName = "Modify Domain";
            display.ViewType = typeof(ManageableServicesConsole.Views.DomainFormView);
            display.ControlType = typeof(ManageableServicesConsole.Views.DomainControl);

            this.ViewDescriptions.Add(lvInstances);
            this.ViewDescriptions.Add(display);
            this.ViewDescriptions.DefaultIndex = 0;
            EnabledStandardVerbs = StandardVerbs.Refresh | StandardVerbs.Delete;
        }

        override protected void OnExpand(AsyncStatus status)
        {
            // The actions are rebuilt on every expand from this node's position among the parent's
            // domain children (an IIS-hosted version's config node is not counted), e.g. with three
            // domains the first gets only Priority Down, the middle one both, and the last only
            // Priority Up.
            if (this.Parent != null && this.Parent is ApplicationVersionNode)
            {
                this.ActionsPaneItems.Clear();
                var domains = this.Parent.Children.OfType<DomainVersionNode>().ToList();
                int indx = domains.IndexOf(this);
                if (indx > 0)
                {
                    this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Priority Up", "Change a runtime priority in order of creating domain", 0, "PriorityUpDomain"));
                }
                if (indx < domains.Count - 1)
                {
                    this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Priority Down", "Change a runtime priority in order of creating domain", 0, "PriorityDownDomain"));
                }
            }
            status.ReportProgress(0, 5, "Loading Domains  ...");
            Load();
            // A domain with no services opens on the form view instead of an empty list.
            if (this.Children.Count == 0)
                this.ViewDescriptions.DefaultIndex = 1;
            status.Complete("Loading Domains complete.", true);
        }

        /// <summary>
        /// Load runs first so that subscribers and the Tag's Refresh see the new children;
        /// GetMethod("Refresh") throws AmbiguousMatchException if the Tag type has overloaded
        /// Refresh methods.
        /// </summary>
        public void Refresh()
        {
            Load();
            if (RaiseEventOnRefresh != null)
                RaiseEventOnRefresh(this, new EventArgs());
            MethodInfo methodRefreshContainer = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            if (methodRefreshContainer != null) methodRefreshContainer.Invoke(Tag, null);
        }

        override protected void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        override protected void OnDelete(SyncStatus status)
        {
            // Only Yes deletes; No and Cancel leave everything unchanged.
            if (MessageBox.Show("Are you shure to delete this domain version from repository?", string.Format("Delete Domain - '{0}.{1}'", Parent.DisplayName, DisplayName), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    RepositoryDataContext rep = (SnapIn as LocalRepositorySnapIn).Repository;
                    Guid domainGuid = new Guid(domainId);
                    // If First finds no domain row or SubmitChanges throws, Complete is skipped
                    // and disposing the scope rolls back both deletions; only the grouping rows
                    // are removed, not the service rows themselves.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        var domain = from d in rep.AppDomains where d.id == domainGuid select d;
                        var groups = from g in rep.GroupOfServices where g.appDomainId == domainGuid select g;
                        rep.AppDomains.DeleteOnSubmit(domain.First());
                        rep.GroupOfServices.DeleteAllOnSubmit(groups);
                        rep.SubmitChanges();
                        ts.Complete();
                    }
                    if (Parent != null)
                    {
                        MethodInfo methodRefreshContainer = Parent.Tag == null ? null : Parent.Tag.GetType().GetMethod("Refresh");
                        if (methodRefreshContainer != null) methodRefreshContainer.Invoke(Parent.Tag, null);

                        // When this was the parent's last child, the parent itself is removed from
                        // the grandparent, which is refreshed first if it is a DomainsNode.
                        if (Parent.Children.Count == 1)
                        {
                            if (Parent.Parent is DomainsNode) (Parent.Parent as DomainsNode).Refresh();
                            if (Parent.Parent != null) Parent.Parent.Children.Remove(Parent);
                        }
                        else
                        {
                            Parent.Children.Remove(this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Shows the inner exception's message when one is present, since the outer
                    // exception may wrap the underlying repository error.
                    MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Delete resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public void Load()
        {
            // Children are cleared before the query, so a failure part-way through leaves only the
            // services added before it.
            Children.Clear();
            try
            {
                Table<GroupOfService> groups = (SnapIn as LocalRepositorySnapIn).Repository.GroupOfServices;
                var result = from s in groups where s.appDomainId == new Guid(DomainId) orderby s.priority select s;
                foreach (GroupOfService groupOfService in result)
                {
                    // The authoring type text is parsed case-insensitively, and a value that
                    // matches no AuthoringType member throws, which ends the loop; an unset update
                    // time becomes an empty string.
                    var serviceInfo = from s in (SnapIn as LocalRepositorySnapIn).Repository.Services where s.id == groupOfService.serviceId select new ServiceInfo { Id = s.id.ToString(), Name = s.name, Topic = s.topic, Version = s.version, BaseAddresses = s.baseAddresses, CreatedDT = Convert.ToString(s.createdDT), UpdatedDT = s.updatedDT == null ? string.Empty : s.updatedDT.ToString(), Description = s.description, AuthoringType = (AuthoringType)Enum.Parse(typeof(AuthoringType), s.AuthoringTypes.authoringType, true), IsTemplate = s.isTemplate };
                    // A grouping whose service row is missing yields an empty result and is
                    // skipped, and each FirstOrDefault or First call runs the query again.
                    if (serviceInfo.FirstOrDefault() != null)
                    {
                        ServiceVersionNode node = new ServiceVersionNode(serviceInfo.First());
                        node.DisplayName = string.Format("{0} ({1})", serviceInfo.First().Name, serviceInfo.First().Version);
                        Children.Add(node);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        override protected void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            string actionName = (string)action.Tag;

            if (this.Parent != null && this.Parent is ApplicationVersionNode)
            {
                if (actionName == "PriorityUpDomain" || actionName == "PriorityDownDomain")
                {
                    ApplicationVersionNode application = this.Parent as ApplicationVersionNode;
                    Guid applicationId = new Guid(application.ApplicationId);
                    RepositoryDataContext rep = (SnapIn as LocalRepositorySnapIn).Repository;

                    using (TransactionScope ts = new TransactionScope())
                    {
                        // Example: rows with priorities 1, 2 and 3 and this domain at 2; Priority
                        // Up makes the target 1, so the row at 1 gets 2 and this domain's row gets
                        // 1.
                        var domains = from d in rep.GroupOfDomains where d.applicationId == applicationId orderby d.priority select d;
                        Guid currentId = new Guid(DomainId);
                        byte currentPriority = domains.First(e => e.domainId == currentId).priority;
                        byte targetPriority = actionName == "PriorityUpDomain" ? (byte)(currentPriority - 1) : (byte)(currentPriority + 1);
                        // First throws InvalidOperationException when no row holds the target
                        // priority, so the priorities are expected to be consecutive; targetId is
                        // the grouping row's id, not a domain id.
                        Guid targetId = domains.First(e => e.priority == targetPriority).id;
                        GroupOfDomain targetDomain = domains.First(e => e.id == targetId);
                        targetDomain.priority = currentPriority;
                        // LINQ to SQL's identity tracking returns the same tracked entities on
                        // each re-query, so both priority changes are written by one
                        // SubmitChanges.
                        GroupOfDomain currentDomain = domains.First(e => e.domainId == currentId);
                        currentDomain.priority = targetPriority;
                        rep.SubmitChanges();
                        ts.Complete();
                    }
                    // The parent application node is refreshed only after the transaction has
                    // committed.
                    application.Refresh();
                }
            }
        }

        public string DomainId
        {
            get { return domainId; }
        }

        /// <summary>
        /// Raised by Refresh after Load has rebuilt the children.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh;
    }
}
