/*
 * Presents one service's endpoints as a console scope node, identified by the service id it is
 * built with. Expanding or refreshing reads that service's configuration XML from the snap-in
 * repository and adds one EndpointNode child for each endpoint element. A refresh then notifies
 * subscribers and calls a Refresh method on whatever object sits in Tag. The save and reload
 * actions ask for confirmation and then hand the work to the ServiceEndpointsFormView stored in
 * Tag.
 */
using System;
using System.Data.Linq;
using System.Windows.Forms;
using ManageableServicesConsole.Views;
using Microsoft.ManagementConsole;
using System.Xml.Linq;
using System.Linq;
using System.Reflection;
namespace ManageableServicesConsole.ApplicationModel
{
    public class ServiceEndpointsNode : ScopeNode
    {
        public event EventHandler RaiseEventOnRefresh;
        #region Constructor
        /// <summary>
        /// Key used by Load to find the service row in the repository; only the constructor sets
        /// it.
        /// </summary>
        private Guid _serviceId = Guid.Empty;
        public ServiceEndpointsNode(Guid serviceId)
            : base()
        {
            _serviceId = serviceId;
            DisplayName = "ServiceEndpoints";
            // The endpoint list is registered first (index 0) and the add-endpoint form second
            // (index 1); OnExpand relies on this order when it switches the default view.
            FormViewDescription fvd_SvcEndpoints = new FormViewDescription();
            fvd_SvcEndpoints.DisplayName = "Service Endpoints";
            fvd_SvcEndpoints.ViewType = typeof(ServiceEndpointsFormView);
            fvd_SvcEndpoints.ControlType = typeof(ServiceEndpointsControl);
            FormViewDescription fvd_Endpoint = new FormViewDescription();
            fvd_Endpoint.DisplayName = "Add New Endpoint";
            fvd_Endpoint.ViewType = typeof(EndpointFormView);
            fvd_Endpoint.ControlType = typeof(EndpointControl);
            ViewDescriptions.Add(fvd_SvcEndpoints);
            ViewDescriptions.Add(fvd_Endpoint);
            ViewDescriptions.DefaultIndex = 0;
            // Only the standard Refresh verb is offered, and the console routes it to OnRefresh.
            this.EnabledStandardVerbs = StandardVerbs.Refresh;
        }
        #endregion

        #region Overriden Methods
        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading service endpoints ...");
            Load();
            // When the service has no endpoints, the add-endpoint form (index 1) becomes the
            // default view.
            if (Children.Count == 0)
                ViewDescriptions.DefaultIndex = 1;
            status.Complete("Loading service endpoints is completed.", true);
        }
        /// <summary>
        /// Children are rebuilt first, so the event handlers and the Tag object both see the new
        /// endpoint list.
        /// </summary>
        public void Refresh()
        {
            Load();
            if (RaiseEventOnRefresh != null)
                RaiseEventOnRefresh(this, new EventArgs());
            // refresh the tabform
            MethodInfo mi = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            // GetMethod looks up only a public method named Refresh, and Invoke passes no
            // arguments; if Tag has no such method, this step is skipped.
            if (mi != null)
                mi.Invoke(Tag, null);
        }
        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }
        #endregion

        #region Property and Members
        public Guid ServiceId
        {
            get { return _serviceId; }
        }
        #region Public Methods
        public void Load()
        {
            // Clearing first keeps repeated loads from duplicating nodes; if an error stops the
            // loop, the nodes added before it stay.
            Children.Clear();
            try
            {
                RepositoryDataContext ctx = ((ManageableServicesConsole.LocalRepositorySnapIn)this.SnapIn).Repository;
                var svc = ctx.Services.FirstOrDefault(e => e.id == ServiceId);
                XElement cfg = svc.config;
                string name = svc.name;
                // Descendants finds endpoint elements at any depth below the service element that
                // XConfigHelper.GetService returns.
                var queries = from r in XConfigHelper.GetService(cfg, name).Descendants("endpoint")
                              select r;
                foreach (XElement ele in queries)
                {
                    XAttribute attb_Name = ele.Attribute("name");
                    // The name becomes the node's DisplayName; for example, endpoint name="tcp"
                    // yields a node "tcp", while a missing or empty name stops the load with this
                    // error.
                    if (attb_Name == null || string.IsNullOrEmpty(attb_Name.Value))
                        throw new Exception("The endpoint must have an unique name. Please insert/update attribute 'name'");
                    EndpointNode node = new EndpointNode() { DisplayName = attb_Name.Value, ServiceId = ServiceId, IsServiceEndpoint = true };
                    Children.Add(node);
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when there is one, because it usually
                // carries the underlying cause.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Loading resource",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // With manual completion the action stays pending until the status.Complete call at
            // the end, which every branch reaches.
            status.EnableManualCompletion();
            DialogResult dr;
            switch (action.Tag as string)
            {
                case "SaveServiceEndpoints":
                    // Nothing happens unless Tag holds the endpoints form view; answering No or
                    // Cancel also leaves everything unchanged.
                    if (Tag != null && Tag is ServiceEndpointsFormView)
                    {
                        dr = MessageBox.Show("Are you shure to save all service endpoints to repository?",
                            "Save Service Endpoints", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (dr == DialogResult.Yes)
                        {
                            (Tag as ServiceEndpointsFormView).Save();
                            // After saving, the children are rebuilt from the repository so the
                            // tree matches what was stored.
                            Refresh();
                        }
                    }
                    break;
                case "ReloadServiceEndpoints":
                    if (Tag != null && Tag is ServiceEndpointsFormView)
                    {
                        dr = MessageBox.Show("Are you shure to reload all service endpoints from repository?",
                            "Reload Service Endpoints", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        // Reload only refreshes the form view; the child nodes are not rebuilt.
                        if (dr == DialogResult.Yes)
                        {
                            (Tag as ServiceEndpointsFormView).Reload();
                        }
                    }
                    break;
                default:
                    break;
            }
            status.Complete("Done", true);
        }
        #endregion
        #endregion
    }
}
