/*
 * Shows one service's client endpoints as a scope node in the management console. Loading reads
 * the service's config XML from the snap-in repository and takes its "client" section. It adds one
 * EndpointNode child per "endpoint" element, named by that element's name attribute. The node
 * offers a list view and an add view, and the add view becomes the default when expanding finds no
 * endpoints. Refresh reloads the children, raises RaiseEventOnRefresh, then calls a public Refresh
 * method on whatever object is stored in Tag. The save and reload actions go, after the user
 * confirms, to the ClientEndpointsFormView held in Tag.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    public class ClientEndpointsNode : ScopeNode
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event works even when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh = delegate { };

        /// <summary>
        /// Id of the service whose config is read. It is set once in the constructor and exposed
        /// read-only through ServiceId.
        /// </summary>
        private Guid _serviceId = Guid.Empty;

        public ClientEndpointsNode(Guid serviceId)
        {
            _serviceId = serviceId;
            DisplayName = "ClientEndpoints";
            FormViewDescription viewEndpoint = new FormViewDescription();
            viewEndpoint.DisplayName = "Client Endpoints";
            viewEndpoint.ViewType = typeof(ClientEndpointsFormView);
            viewEndpoint.ControlType = typeof(ClientEndpointsControl);

            FormViewDescription viewAddEndpoint = new FormViewDescription();
            viewAddEndpoint.DisplayName = "Add New Endpoint";
            viewAddEndpoint.ViewType = typeof(EndpointFormView);
            viewAddEndpoint.ControlType = typeof(EndpointControl);

            // The order of these two adds matters: index 0 is the endpoint list and index 1 is the
            // add view, and OnExpand switches to index 1 by position.
            ViewDescriptions.Add(viewEndpoint);
            ViewDescriptions.Add(viewAddEndpoint);
            ViewDescriptions.DefaultIndex = 0;
            this.EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading client endpoints ...");
            Load();
            // With no endpoints there is nothing to list, so the node opens on the "Add New
            // Endpoint" view instead.
            if (Children.Count == 0)
                ViewDescriptions.DefaultIndex = 1;
            status.Complete("Loading client endpoints is completed.", true);
        }

        public void Refresh()
        {
            Load();
            if (RaiseEventOnRefresh != null)
                RaiseEventOnRefresh(this, new EventArgs());

            // Tag holds the current view object, and the method is found by name at run time. Any
            // object with a public parameterless Refresh is reloaded this way; if Tag is null or
            // has no such method, nothing happens.
            MethodInfo mi = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            if (mi != null)
                mi.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        public void Load()
        {
            // Clearing first keeps repeated loads from duplicating children. If an error stops the
            // loop, the endpoints added before it stay in place.
            Children.Clear();

            try
            {
                RepositoryDataContext rep = ((LocalRepositorySnapIn)SnapIn).Repository;
                // If no service has this id, FirstOrDefault yields null and reading config throws.
                // The catch below then reports that error.
                XElement config = rep.Services.FirstOrDefault((e) => e.id == ServiceId).config;
                XElement endpoints = XConfigHelper.GetSection(config, "client", false);
                if (endpoints != null)
                {
                    foreach (XElement endpoint in endpoints.Elements("endpoint"))
                    {
                        XAttribute nameAttribute = endpoint.Attribute("name");
                        // One endpoint with a missing or empty name ends the whole load at that
                        // point.
                        if (nameAttribute == null || string.IsNullOrEmpty(nameAttribute.Value))
                            throw new Exception("The endpoint must have an unique name. Please insert/update attribute 'name'");
                        EndpointNode node = new EndpointNode()
                        {
                            DisplayName = nameAttribute.Value,
                            ServiceId = ServiceId,
                            IsServiceEndpoint = false
                        };

                        Children.Add(node);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own message.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Loading resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Manual completion keeps the action open while the confirmation dialogs run; it is
            // closed by the Complete call at the end.
            status.EnableManualCompletion();
            // Dispatches on the action's tag string; an unknown tag falls through to completion
            // with no effect.
            switch ((string)action.Tag)
            {
                case "SaveClientEndpoints":
                    if (Tag != null && Tag is ClientEndpointsFormView)
                    {
                        DialogResult result = MessageBox.Show("Are you shure to save all client endpoints to repository?", "Save Client Endpoints", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        // Only Yes goes ahead; No and Cancel both leave everything unchanged.
                        if (result == DialogResult.Yes)
                        {
                            (Tag as ClientEndpointsFormView).Save();
                            // Refresh after saving rebuilds the endpoint child nodes from the
                            // saved config and reloads the view through Tag.
                            Refresh();
                        }
                    }
                    break;
                case "ReloadClientEndpoints":
                    if (Tag != null && Tag is ClientEndpointsFormView)
                    {
                        DialogResult result = MessageBox.Show("Are you shure to reload all client endpoints from repository?", "Reload Client Endpoints", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        {
                            (Tag as ClientEndpointsFormView).Reload();
                        }
                    }
                    break;
            }

            status.Complete("Done", true);
        }

        public Guid ServiceId
        {
            get { return _serviceId; }
        }
    }
}
