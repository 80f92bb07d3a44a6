/*
 * Represents one domain name as a console scope node whose children are that domain's versions,
 * loaded from the snap-in's repository. The constructor registers a version list view and an
 * add-version form. Expanding the node loads the versions and switches the default view to the
 * form when there are none. Refresh reloads the children, notifies subscribed views and calls a
 * public Refresh on the Tag object if it has one. Delete asks for confirmation, then removes every
 * version with this name and their service groups in one transaction before refreshing the parent
 * and detaching this node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ManagementConsole;
using System.Transactions;
using System.Windows.Forms;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    public class DomainNode : ScopeNode
    {
        public DomainNode()
        {
            MmcListViewDescription viewDesc = new MmcListViewDescription();
            viewDesc.DisplayName = "List Of Domain Versions";
            viewDesc.ViewType = typeof(DomainsListView);
            // ExcludeScopeNodes keeps the child version nodes out of the list rows, and
            // SingleSelect limits the list to one selected row at a time.
            viewDesc.Options = MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.SingleSelect;

            FormViewDescription formViewDesc = new FormViewDescription();
            formViewDesc.DisplayName = "Add New Version";
            formViewDesc.ViewType = typeof(DomainFormView);
            formViewDesc.ControlType = typeof(DomainControl);

            ViewDescriptions.Add(viewDesc);
            ViewDescriptions.Add(formViewDesc);

            // Index 0 is the version list. OnExpand switches this to index 1, the add form, when
            // the domain has no versions.
            ViewDescriptions.DefaultIndex = 0;

            EnabledStandardVerbs = StandardVerbs.Refresh | StandardVerbs.Delete;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading Domains  ...");

            Load();
            if (Children.Count == 0)
                ViewDescriptions.DefaultIndex = 1;

            status.Complete("Loading Domains complete.", true);
        }

        public void Refresh()
        {
            // Children are rebuilt before listeners are told, so views that handle the event read
            // the new version list.
            Load();
            
            // refresh selected view
            if (EventOnRefresh != null)
                EventOnRefresh(this, new EventArgs());

            // invoke Refresh method on parent view if any
            System.Reflection.MethodInfo mi = (Tag == null) ? null : Tag.GetType().GetMethod("Refresh");
            
            // The Tag's type is probed by name, so any object with a public Refresh method is
            // refreshed with no arguments.
            if (mi != null)
                mi.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        // Event RaiseEventOnRefresh is used for refreshing view on node's special action consequences

        EventHandler EventOnRefresh;
        /// <summary>
        /// The custom accessors change the subscriber list only while holding a lock on the node
        /// itself.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh
        {
            add
            {
                lock (this) { EventOnRefresh += value; }
            }
            remove
            {
                lock (this) { EventOnRefresh -= value; }
            }
        }

        protected override void OnDelete(SyncStatus status)
        {
            // Any answer other than Yes, including Cancel or closing the dialog, leaves the
            // repository untouched.
            if (MessageBox.Show("Are you shure to delete all domain versions from repository?",
                string.Format("Delete Domain - '{0}'", DisplayName), 
                MessageBoxButtons.YesNoCancel, 
                MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                RepositoryDataContext dataContext = ((LocalRepositorySnapIn)SnapIn).Repository;
                using (TransactionScope tscope = new TransactionScope())
                {
                    // The match is by name, so all versions of this domain are deleted, not only
                    // one.
                    IQueryable<AppDomain> queryDelete = from d in dataContext.AppDomains
                                                         where d.name == DisplayName
                                                         select d;
                    // These are the service groups whose appDomainId belongs to any matched
                    // domain; they are removed in the same SubmitChanges call as the domains.
                    IQueryable<GroupOfService> queryGroupDelete = from g in dataContext.GroupOfServices
                                                                  where queryDelete.FirstOrDefault(e => e.id == g.appDomainId) != null
                                                                  select g;

                    dataContext.GroupOfServices.DeleteAllOnSubmit(queryGroupDelete);

                    dataContext.AppDomains.DeleteAllOnSubmit(queryDelete);

                    dataContext.SubmitChanges();

                    // If Complete is not reached, disposing the scope rolls back both deletions.
                    tscope.Complete();        // for comitting current transaction
                }

                // update nodes and child nodes if any
                if (Parent is DomainsNode)
                    (Parent as DomainsNode).Refresh();

                if (Parent != null)
                    Parent.Children.Remove(this);

            }
            catch (Exception e)
            {
                // Shows the inner exception's message when there is one, otherwise the outer one.
                MessageBox.Show(e.InnerException == null ? e.Message : e.InnerException.Message, "Delete resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // load domain versions from database
        internal void Load()
        {
            // Because the list is cleared first, a failed query leaves the node with no children,
            // and OnExpand then falls back to the form view.
            Children.Clear();

            try 
            {
                IOrderedQueryable<AppDomain> queryVersions = from ad in ((LocalRepositorySnapIn)SnapIn).Repository.AppDomains
                                                              where ad.name == this.DisplayName
                                                              orderby ad.name, ad.version
                                                              select ad;

                foreach (AppDomain e in queryVersions)
                {
                    // Each child is keyed by the row's id as text and labelled with its version.
                    // Since all rows share this name, the version ordering alone sets their order.
                    DomainVersionNode child = new DomainVersionNode(e.id.ToString());

                    child.DisplayName = e.version;
                    Children.Add(child);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.InnerException == null ? e.Message : e.InnerException.Message, "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
