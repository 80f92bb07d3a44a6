/*
 * Defines two MMC scope nodes for the service repository console. A service-version node rebuilds
 * its child resource nodes from the stored authoring type each time it is built or refreshed.
 * Under a domain-version node it also offers actions that swap its runtime priority with a
 * neighbouring service inside one transaction, then refresh the parent. An application-config node
 * hosts a form view and expects that view to be stored in the node's Tag, so that refresh, save
 * and reload requests can be passed to it. Errors from loading and reordering are caught and shown
 * in a message box instead of reaching MMC.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Reflection;
using System.Linq;
using System.Data.Linq;
using System.Transactions;
using System.Diagnostics.Eventing.Reader;
using System.Linq.Expressions;

namespace ManageableServicesConsole.ApplicationModel
{
    public class ServiceVersionNode : ScopeNode
    {
        /// <summary>
        /// Set once by the constructor; its Id must parse as a Guid, or Load and the priority
        /// actions fail.
        /// </summary>
        private ServiceInfo _serviceInfo = null;

        public string ServiceId
        {
            get
            {
                return _serviceInfo.Id;
            }
        }

        public ServiceVersionNode(ServiceInfo serviceInfo) : base()
        {
            _serviceInfo = serviceInfo;

            this.DisplayName = serviceInfo.Version;

            // Load runs before the view description is set up, so the child resource nodes exist
            // as soon as the node is created.
            Load();

            MmcListViewDescription viewDescription = new MmcListViewDescription();
            viewDescription.DisplayName = "List Of Services";
            viewDescription.ViewType = typeof(ManageableServicesConsole.Views.ServicesListView);
            // ExcludeScopeNodes keeps the child resource nodes out of the result list.
            viewDescription.Options = MmcListViewOptions.SingleSelect | MmcListViewOptions.ExcludeScopeNodes;

            base.ViewDescriptions.Add(viewDescription);
            base.ViewDescriptions.DefaultIndex = 0;

            base.EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            // The priority actions are rebuilt on every expand, and only under a domain-version
            // node; in any other position the actions pane is left as it was.
            if (this.Parent != null && this.Parent is DomainVersionNode)
            {
                this.ActionsPaneItems.Clear();

                // The node's position among its siblings decides which moves are offered. With
                // three siblings, index 0 gets only Priority Down, index 2 only Priority Up, and
                // index 1 both.
                int nodeIndex = this.Parent.Children.IndexOf(this);

                if (nodeIndex > 0)
                    this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Priority Up", "Change a runtime priority in order of creating service", 0, "PriorityUpService"));

                if (nodeIndex < this.Parent.Children.Count - 1)
                    this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Priority Down", "Change a runtime priority in order of creating service", 0, "PriorityDownService"));
            }
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Load();
        }

        /// <summary>
        /// Builds the child resource nodes of the service version according to its authoring type.
        /// </summary>
        internal void Load()
        {
            // Clearing first lets a refresh rebuild the list without duplicate children.
            this.Children.Clear();

            try
            {
                // The Guid constructor throws on a malformed Id, and the catch then leaves the
                // node with no children.
                Guid id = new Guid(_serviceInfo.Id);

                // Every authoring type gets a ConfigNode first and a WsdlNode last; only the nodes
                // between them vary.
                this.Children.Add(new ConfigNode(id));
                this.Children.Add(new ServiceEndpointsNode(id));
                this.Children.Add(new ClientEndpointsNode(id));

                if (_serviceInfo.AuthoringType == AuthoringType.Service)
                {
                }
                else
                    if (_serviceInfo.AuthoringType == AuthoringType.TypeWorfklowService)
                    {
                        this.Children.Add(new XsltNode(id));
                    }
                    else
                    {
                        // Any authoring type other than the two tested above gets both a XomlNode
                        // and an XsltNode, in that order.
                        this.Children.Add(new XomlNode(id));
                        this.Children.Add(new XsltNode(id));
                    }

                this.Children.Add(new WsdlNode(id));
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own message.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message,
                    "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // With manual completion MMC waits for the status.Complete call at the end, which runs
            // for every action tag, including tags not handled here.
            status.EnableManualCompletion();
            switch ((string)action.Tag)
            {
                case "PriorityUpService":
                case "PriorityDownService":
                    if (this.Parent != null && this.Parent is DomainVersionNode)
                    {
                        var domainVersionNode = this.Parent as DomainVersionNode;

                        try
                        {
                            Guid domainId = new Guid(domainVersionNode.DomainId);

                            RepositoryDataContext repository = ((LocalRepositorySnapIn)this.SnapIn).Repository;

                            // Both priority updates commit together. If anything throws before
                            // Complete, disposing the scope rolls the transaction back.
                            using (TransactionScope scope = new TransactionScope())
                            {
                                // The query is deferred, so each First below runs its own query
                                // against the domain's services ordered by priority.
                                var services4Domain = repository.GroupOfServices.Where(s => s.appDomainId == domainId).OrderBy(s => s.priority);

                                Guid currentId = new Guid(this.ServiceId);
                                byte currentPriority = services4Domain.First(e => e.serviceId == currentId).priority;

                                // Up moves to a lower priority number. For example, a current
                                // priority of 3 gives a target of 2 for Up and 4 for Down.
                                byte targetPriority = action.Tag.ToString() == "PriorityUpService" ? (byte)(currentPriority - 1) : (byte)(currentPriority + 1);

                                // First throws when no service in the domain holds the target
                                // priority; the catch below reports it and nothing is saved.
                                Guid targetId = services4Domain.First(e => e.priority == targetPriority).id;

                                // The data context hands back the entities it already tracks, so
                                // these two assignments swap the values. In the example, the
                                // service at 2 takes 3 and the current service takes 2, and
                                // SubmitChanges writes both.
                                services4Domain.First(e => e.id == targetId).priority = currentPriority;
                                services4Domain.First(e => e.serviceId == currentId).priority = targetPriority;

                                repository.SubmitChanges();
                                scope.Complete();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message,
                                "PriorityUpDownService", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        // The parent is refreshed even after a failure, so the displayed order is
                        // re-read from the repository.
                        domainVersionNode.Refresh();
                    }
                    break;
            }
            status.Complete("Done", true);
        }
    }

    public class ApplicationConfigNode : ScopeNode
    {
        private Guid _applicationId = Guid.Empty;
        /// <summary>
        /// Subscribers are notified before the hosted view's own Refresh runs.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh;

        public ApplicationConfigNode(Guid applicationId) : base()
        {
            _applicationId = applicationId;

            DisplayName = "config";

            // Add form view.
            FormViewDescription formViewDescription = new FormViewDescription();
            formViewDescription.DisplayName = "Configuration";
            formViewDescription.ViewType = typeof(ManageableServicesConsole.Views.ApplicationConfigFormView);
            formViewDescription.ControlType = typeof(ManageableServicesConsole.Views.ApplicationConfigUserControl);

            base.ViewDescriptions.Add(formViewDescription);
            base.ViewDescriptions.DefaultIndex = 0;

            base.EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            // Reports the start of a five-step progress range; the refresh runs synchronously
            // before completion is reported.
            status.ReportProgress(0, 5, "Loading config ...");
            this.Refresh();
            status.Complete("Loading config complete.", true);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            this.Refresh();
        }

        public void Refresh()
        {
            if (null != RaiseEventOnRefresh)
                RaiseEventOnRefresh(this, new EventArgs());

            // Tag is expected to hold the form view. Its Refresh method is found by reflection, so
            // any object with a public parameterless Refresh works, and a Tag without one is
            // skipped.
            MethodInfo method = this.Tag == null ? null : this.Tag.GetType().GetMethod("Refresh");
            if (null != method)
                method.Invoke(this.Tag, null);
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            status.EnableManualCompletion();
            DialogResult result;

            // Actions reach the view only through Tag, so both branches do nothing until the form
            // view has attached itself.
            switch ((string)action.Tag)
            {
                case "SaveConfig":
                    if (null != this.Tag && this.Tag is ManageableServicesConsole.Views.ApplicationConfigFormView)
                    {
                        // Only Yes saves; No and Cancel both leave the config untouched.
                        result = MessageBox.Show("Are you shure to save a config to repository?", "Save Config", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                        if (result == DialogResult.Yes)
                        {
                            (this.Tag as ManageableServicesConsole.Views.ApplicationConfigFormView).Save();
                            // After saving, Refresh notifies subscribers and re-reads the view;
                            // the reload branch below does not call Refresh.
                            this.Refresh();
                        }
                    }
                    break;

                case "ReloadConfig":
                    if (null != this.Tag && this.Tag is ManageableServicesConsole.Views.ApplicationConfigFormView)
                    {
                        result = MessageBox.Show("Are you shure to reload a config from repository?", "Reload Config", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                        if (result == DialogResult.Yes)
                        {
                            (this.Tag as ManageableServicesConsole.Views.ApplicationConfigFormView).Reload();
                        }
                    }
                    break;

            }

            status.Complete("Done", true);
        }

        public Guid ApplicationId
        {
            get
            {
                return _applicationId;
            }
        }
    }
}
