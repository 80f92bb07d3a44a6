/*
 * Represents one application version in the management console tree, identified by the application
 * id string given to its constructor. Load rebuilds its children from the repository. When the
 * application is IIS-hosted, a config node comes first, followed by one node per domain grouped
 * under the version in priority order. Refresh reloads, raises RaiseEventOnRefresh and calls a
 * public Refresh found by reflection on Tag. OnDelete removes the application row and its domain
 * groupings in one transaction and then prunes the tree.
 */
using Microsoft.ManagementConsole;
using System;
using System.Linq;

namespace ManageableServicesConsole.ApplicationModel
{
    public class ApplicationVersionNode : ScopeNode
    {
        /// <summary>
        /// Raised by Refresh after Load has rebuilt the children.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh;
        private string applicationId = string.Empty;

        /// <summary>
        /// The id must be a Guid string; it is only parsed when Load or OnDelete runs, so a
        /// malformed id fails there.
        /// </summary>
        public ApplicationVersionNode(string id)
        {
            applicationId = id;

            MmcListViewDescription viewDescription = new MmcListViewDescription();
            viewDescription.DisplayName = "List Of Domains";
            viewDescription.ViewType = typeof(ManageableServicesConsole.Views.DomainsListView);
            viewDescription.Options = MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.SingleSelect;

            FormViewDescription formDescription = new FormViewDescription();
            formDescription.DisplayName = "Modify Application";
            formDescription.ViewType = typeof(ManageableServicesConsole.Views.ApplicationFormView); //Defines instance class who will handle FormView events for assigned control
            formDescription.ControlType = typeof(ManageableServicesConsole.Views.ApplicationControl); //Defines control which should be used for content in the view form

            FormViewDescription packageFormDescription = new FormViewDescription();
            packageFormDescription.DisplayName = "Create Package";
            packageFormDescription.ViewType = typeof(ManageableServicesConsole.Views.ApplicationPackageFormView); //Defines instance class who will handle FormView events for assigned control
            packageFormDescription.ControlType = typeof(ManageableServicesConsole.Views.ApplicationPackageControl); //Defines control which should be used for content in the view form

            ViewDescriptions.Add(viewDescription);
            ViewDescriptions.Add(formDescription);
            ViewDescriptions.Add(packageFormDescription);
            // Index 0, the domain list, opens by default; OnExpand switches to index 1, the
            // application form, when no children were loaded.
            ViewDescriptions.DefaultIndex = 0;
            EnabledStandardVerbs = StandardVerbs.Delete | StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            // Report progress
            status.ReportProgress(0, 5, "Loading Domains  ...");

            this.Load();
            // The child states the the loading is done
            if (this.Children.Count == 0)
                this.ViewDescriptions.DefaultIndex = 1;
            // Child is segnalating that is fullfilling the loading
            status.Complete("Loading Domains complete.", true);
        }

        public void Refresh()
        {
            Load();

            if (RaiseEventOnRefresh != null)
                RaiseEventOnRefresh(this, new EventArgs());

            // GetMethod("Refresh") with no parameter types throws AmbiguousMatchException when the
            // Tag type has overloaded Refresh methods.
            var method = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            if (method != null)
                method.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            //Update the data
            Refresh();
        }

        protected override void OnDelete(SyncStatus status)
        {
            // Check if the deletion is requested
            if (System.Windows.Forms.MessageBox.Show("Are you shure to delete this application version from repository?", string.Format("Delete Application - '{0}.{1}'", base.Parent.DisplayName, base.DisplayName), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    // With a snap-in that is not a LocalRepositorySnapIn the cast yields null and
                    // reading Repository throws, which the catch below reports.
                    var dbContext = (this.SnapIn as LocalRepositorySnapIn).Repository;
                    // A malformed id throws FormatException here, before anything is deleted.
                    var applicationGuid = new Guid(applicationId);

                    // Begin a transaction
                    using (System.Transactions.TransactionScope transactionScope = new System.Transactions.TransactionScope())
                    {
                        // Delete the application version
                        var apps = dbContext.Applications.Where(a => a.id == applicationGuid);
                        var groups = dbContext.GroupOfDomains.Where(g => g.applicationId == applicationGuid);

                        // First throws when no application row has this id; Complete is then
                        // skipped and disposing the scope rolls back, so neither deletion is
                        // applied.
                        dbContext.Applications.DeleteOnSubmit(apps.First());
                        dbContext.GroupOfDomains.DeleteAllOnSubmit(groups);
                        dbContext.SubmitChanges();
                        // Now commit the transaction, making the database changes permanent
                        transactionScope.Complete();
                    }

					if (Parent != null)
					{
						var method = Parent.Tag == null ? null : Parent.Tag.GetType().GetMethod("Refresh");
						if (method != null)
							method.Invoke(Parent.Tag, null);

						// When this was the parent's only child, the parent goes too: an
						// ApplicationsNode grandparent is reloaded, and its Load regroups names
						// from the remaining rows, while any other grandparent just drops the
						// parent.
						if (Parent.Children.Count == 1)
						{
							if (Parent.Parent is ApplicationsNode)
								(Parent.Parent as ApplicationsNode).Refresh();
							else if(Parent.Parent != null)
							    Parent.Parent.Children.Remove(this.Parent);
						}
						else
							Parent.Children.Remove(this);
					}
                }
                catch (Exception e)
                {
                    // Shows the inner exception's message when one is present, else the outer one.
                    System.Windows.Forms.MessageBox.Show(e.InnerException == null ? e.Message : e.InnerException.Message, "Delete resource", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }

        internal void Load()
        {
            //Clear children in order to rebuild list
            Children.Clear();
            var dbContext = (this.SnapIn as LocalRepositorySnapIn).Repository;

            //Check iisHosting flag
            var app = dbContext.Applications.FirstOrDefault(a => a.id == new Guid(ApplicationId));
            if (app != null && app.iisHosting == true)
            {
                //Add service configuration only in case application is hosting on IIS
                this.Children.Add(new ManageableServicesConsole.ApplicationModel.ApplicationConfigNode(new Guid(this.ApplicationId)));
            }

            // For each application version get list of domains it was deployed in
            using (System.Transactions.TransactionScope transactionScope = new System.Transactions.TransactionScope())
            {
                // The grouping rows give the order, and each domain's name and version come from a
                // separate AppDomains lookup; a grouping whose domain row is missing is skipped.
                var domains = dbContext.GroupOfDomains.Where(d => d.applicationId == new Guid(applicationId)).OrderBy(d => d.priority);

                foreach (var domain in domains)
                {
                    var domainVersion = dbContext.AppDomains.FirstOrDefault(e => e.id == domain.domainId);
                    if (domainVersion != null)
                    {
                        var node = new DomainVersionNode(domain.domainId.ToString());
                        // E.g. domain Billing at version 1.0 is shown as 'Billing (1.0)'.
                        node.DisplayName = string.Format(@"{0} ({1})", domainVersion.name, domainVersion.version);

                        this.Children.Add(node);
                    }
                }
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// DomainVersionNode reads this id to find the sibling groupings when it swaps domain
        /// priorities.
        /// </summary>
        public string ApplicationId
        {
            get { return applicationId; }
        }
    } //class ApplicationVersionNode
} //namespace ManageableServicesConsole.ApplicationModel
