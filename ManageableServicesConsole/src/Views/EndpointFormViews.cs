/*
 * The endpoints of a service's config (WCF system.serviceModel XML in the service row): the service's
 * <service> element with its endpoints (ServiceEndpointsFormView), the <client> section (ClientEndpointsFormView)
 * and one endpoint (EndpointFormView: an EndpointNode's endpoint, or a new one under the endpoints nodes).
 * Each shows its XML in a notepad; Save refuses an endpoint without a name, or a name used twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.ManagementConsole;
using MediatorActivityLibrary.UserControls;
using ManageableServicesConsole.ApplicationModel;
using Action = Microsoft.ManagementConsole.Action;

namespace ManageableServicesConsole.Views
{
    /// <summary>
    /// Base of the three endpoint views. A subclass sets _serviceId and selectionControl in
    /// OnInitialize and then calls Load. Load reads the service row fresh and shows XML in the
    /// notepad. Save validates the edited XML, changes a copy of the config and passes it to
    /// Submit.
    /// </summary>
    public abstract class EndpointsFormViewBase : FormView
    {
        /// <summary>
        /// CheckEndpoints returns this for an endpoint whose name attribute is missing or empty.
        /// </summary>
        public const string NoName = "The endpoint must have an unique name. Please insert/update attribute 'name'";

        /// <summary>
        /// GetService looks the service up by this id, so each subclass assigns it before its first
        /// Load.
        /// </summary>
        protected Guid _serviceId = Guid.Empty;
        /// <summary>
        /// The form view's Control, cast in OnInitialize; Show and GetEdited read and write its
        /// notepad, so it must be set before Load.
        /// </summary>
        protected XmlNotepadPanelControl selectionControl = null;

        /// <summary>
        /// The message for the first endpoint without a name or with a name used before, or null.
        /// </summary>
        public static string CheckEndpoints(IEnumerable<XElement> endpoints)
        {
            // Names seen so far, compared case-sensitively. For endpoints named "a", "b", "a", the
            // third returns "The endpoint name 'a' is used twice". For "a" and then a nameless
            // one, it returns NoName. An empty sequence returns null.
            List<string> names = new List<string>();
            foreach (XElement endpoint in endpoints)
            {
                // The string cast turns a missing attribute into null, so a missing name and
                // name='' both fail the next check.
                string name = (string)endpoint.Attribute("name");
                if (string.IsNullOrEmpty(name))
                    return NoName;
                if (names.Contains(name))
                    return string.Format("The endpoint name '{0}' is used twice", name);
                names.Add(name);
            }
            return null;
        }

        protected void AddActions(ActionsPaneItemCollection items, string resource, string saveTag, string reloadTag)
        {
            items.Clear(); // shown again on each selection: add its actions once
            // The tag is what OnAction receives back; EndpointFormView compares it with
            // "AddEndpoint".
            items.Add(new Action("Save " + resource, "Save " + resource + " to repository", 0, saveTag));
            // A new endpoint passes null here, so only its Save action is added.
            if (reloadTag != null)
                items.Add(new Action("Reload " + resource, "Reload " + resource + " from repository", 0, reloadTag));
        }

        protected Service GetService()
        {
            // Looked up on every call, so Load and Save work on the row as it is now. The two
            // checks turn a missing service or config into messages that the callers' catch blocks
            // show.
            Service service = ((LocalRepositorySnapIn)SnapIn).Repository.Services.FirstOrDefault(s => s.id == _serviceId);
            if (service == null)
                throw new Exception("Loading failed at service level");
            if (service.config == null)
                throw new Exception("The service has no config yet: please save its config first");
            return service;
        }

        /// <summary>
        /// The edited XML with the given root, or an exception that names what is wrong.
        /// </summary>
        protected XElement GetEdited(string root)
        {
            // The notepad's current text. A malformed document makes XElement.Parse throw, and the
            // caller shows that error.
            string text = selectionControl.XmlNotepadForm.GetCurrentXmlDocument;
            if (string.IsNullOrEmpty(text))
                throw new Exception(string.Format("Please enter the <{0}> element", root));
            XElement element = XElement.Parse(text);
            // The string converts to a name with no namespace, so for root "client" the element
            // <client xmlns='x'> is rejected.
            if (element.Name != root)
                throw new Exception(string.Format("The root element must be <{0}>", root));
            return element;
        }

        protected void Show(XElement element)
        {
            // Replaces the notepad's document with the element's text and expands the whole tree.
            selectionControl.XmlNotepadForm.LoadXmlDocument(element.ToString());
            selectionControl.XmlNotepadForm.XmlTreeView.ExpandAll();
        }

        protected static void ShowError(Exception ex, string caption)
        {
            // When the exception wraps another, the inner message is shown instead of the
            // wrapper's.
            MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected void Submit(Service service, XElement config)
        {
            // The row gets a deep copy of the edited config and a new updatedDT, and then the
            // repository submits its pending changes.
            service.config = new XElement(config);
            service.updatedDT = DateTime.Now;
            ((LocalRepositorySnapIn)SnapIn).Repository.SubmitChanges();
        }

        /// <summary>
        /// Shows the current XML. Errors are shown in a message box, not thrown.
        /// </summary>
        public abstract void Load();

        /// <summary>
        /// True once the config is submitted. After an error it shows the message and returns
        /// false.
        /// </summary>
        public abstract bool Save();

        /// <summary>
        /// Re-reads from the repository, so unsaved notepad edits are discarded.
        /// </summary>
        public void Reload()
        {
            Load();
        }

        public void Refresh()
        {
            Load();
        }
    }

    /// <summary>
    /// The service's &lt;service&gt; element with its endpoints.
    /// </summary>
    public class ServiceEndpointsFormView : EndpointsFormViewBase
    {
        /// <summary>
        /// Order matters here: selectionControl and _serviceId are set before Load. The node's Tag
        /// is set to this view so the view can be reached from the node.
        /// </summary>
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode);
            AddActions(ScopeNode.ActionsPaneItems, "service endpoints", "SaveServiceEndpoints", "ReloadServiceEndpoints");
            selectionControl = (XmlNotepadPanelControl)Control;
            ScopeNode.Tag = this;
            _serviceId = (ScopeNode as ServiceEndpointsNode).ServiceId;
            Load();
        }

        public override void Load()
        {
            try
            {
                Service service = GetService();
                // The <service> element matching the service's name, taken from its config.
                Show(XConfigHelper.GetService(service.config, service.name));
            }
            catch (Exception ex)
            {
                ShowError(ex, "Loading resource");
            }
        }

        public override bool Save()
        {
            try
            {
                Service service = GetService();
                XElement element = GetEdited("service");
                string error = CheckEndpoints(element.Elements("endpoint"));
                if (error != null)
                    throw new Exception(error);
                // Whatever name the user typed, the element is saved under the service's name, so
                // the next Load still finds it by that name.
                element.SetAttributeValue("name", service.name);

                // Edits go into a copy, so an exception before Submit leaves service.config as it
                // was.
                XElement config = new XElement(service.config);
                XConfigHelper.GetService(config, service.name).ReplaceWith(element);
                Submit(service, config);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex, "Saving resource");
                return false;
            }
        }
    }

    /// <summary>
    /// The config's &lt;client&gt; section.
    /// </summary>
    public class ClientEndpointsFormView : EndpointsFormViewBase
    {
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode);
            AddActions(ScopeNode.ActionsPaneItems, "client endpoints", "SaveClientEndpoints", "ReloadClientEndpoints");
            selectionControl = (XmlNotepadPanelControl)Control;
            ScopeNode.Tag = this;
            _serviceId = (ScopeNode as ClientEndpointsNode).ServiceId;
            Load();
        }

        public override void Load()
        {
            try
            {
                Service service = GetService();
                // When GetClient with false returns null, the empty client template is shown so a
                // section can be entered.
                Show(XConfigHelper.GetClient(service.config, false) ?? XElement.Parse(Templates.EmptyClient));
            }
            catch (Exception ex)
            {
                ShowError(ex, "Loading resource");
            }
        }

        public override bool Save()
        {
            try
            {
                Service service = GetService();
                XElement element = GetEdited("client");
                string error = CheckEndpoints(element.Elements("endpoint"));
                if (error != null)
                    throw new Exception(error);

                XElement config = new XElement(service.config);
                XElement client = XConfigHelper.GetClient(config, false);
                // A config without a client section gets the edited one inserted right after its
                // services section.
                if (client == null)
                    XConfigHelper.GetSection(config, "services").AddAfterSelf(element);
                else
                    client.ReplaceWith(element);
                Submit(service, config);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex, "Saving resource");
                return false;
            }
        }
    }

    /// <summary>
    /// One endpoint: under an EndpointNode the node's endpoint (its Save/Reload actions), under the service or client
    /// endpoints node a new one (the view's Add endpoint action, which then selects the new endpoint's node).
    /// </summary>
    public class EndpointFormView : EndpointsFormViewBase
    {
        /// <summary>
        /// The name is empty, so saving this template unchanged fails with NoName.
        /// </summary>
        public const string NewEndpoint = "<endpoint name='' address='' binding='basicHttpBinding' contract='ESB.IGenericContract' />";

        /// <summary>
        /// Chooses the container: the service's &lt;service&gt; element, or the config's
        /// &lt;client&gt; section.
        /// </summary>
        private bool _isServiceEndpoint = true;
        /// <summary>
        /// The edited endpoint's name; null marks a new endpoint (IsNew).
        /// </summary>
        private string _name = null;

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode);
            selectionControl = (XmlNotepadPanelControl)Control;
            // An EndpointNode edits its existing endpoint. Any other node is an endpoints node
            // whose view creates a new endpoint.
            if (ScopeNode is EndpointNode)
            {
                EndpointNode node = ScopeNode as EndpointNode;
                _serviceId = node.ServiceId;
                _isServiceEndpoint = node.IsServiceEndpoint;
                _name = node.DisplayName;
                AddActions(ScopeNode.ActionsPaneItems, "endpoint", "SaveEndpoint", "ReloadEndpoint");
                ScopeNode.Tag = this;
            }
            else
            {
                // Any node that is not a ServiceEndpointsNode is taken to be a
                // ClientEndpointsNode.
                _isServiceEndpoint = ScopeNode is ServiceEndpointsNode;
                _serviceId = _isServiceEndpoint ? (ScopeNode as ServiceEndpointsNode).ServiceId : (ScopeNode as ClientEndpointsNode).ServiceId;
                // AddEndpoint goes on the view's own actions pane, not the node's, and Tag is not
                // set in this branch.
                AddActions(ActionsPaneItems, "endpoint", "AddEndpoint", null);
            }
            Load();
        }

        public bool IsNew
        {
            get { return _name == null; }
        }

        private XElement GetContainer(XElement config, string serviceName)
        {
            return _isServiceEndpoint ? XConfigHelper.GetService(config, serviceName) : XConfigHelper.GetClient(config);
        }

        public override void Load()
        {
            try
            {
                if (IsNew)
                    Show(XElement.Parse(NewEndpoint));
                else
                {
                    Service service = GetService();
                    Show(_isServiceEndpoint ? XConfigHelper.GetServiceEndpoint(service.config, service.name, _name) : XConfigHelper.GetClientEndpoint(service.config, _name));
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, "Loading resource");
            }
        }

        public override bool Save()
        {
            try
            {
                Service service = GetService();
                XElement element = GetEdited("endpoint");
                XElement config = new XElement(service.config);
                // A client endpoint needs a <client> section to go into, so an empty one is added
                // after the services section of the copy first.
                if (!_isServiceEndpoint && XConfigHelper.GetClient(config, false) == null)
                    XConfigHelper.GetSection(config, "services").AddAfterSelf(XElement.Parse(Templates.EmptyClient));
                XElement container = GetContainer(config, service.name);
                // First throws when no endpoint in the container still carries _name; the catch
                // shows that error.
                XElement current = IsNew ? null : container.Elements("endpoint").First(e => (string)e.Attribute("name") == _name);

                // Checks the container's other endpoints together with the edited one. With "a"
                // and "b" present, renaming "a" to "b" checks "b", "b" and fails. A new endpoint
                // named "a" checks "a", "b", "a" and fails too.
                string error = CheckEndpoints(container.Elements("endpoint").Where(e => e != current).Concat(new[] { element }));
                if (error != null)
                    throw new Exception(error);

                // A new endpoint is appended to the container; an existing one is replaced where
                // it stood.
                if (current == null)
                    container.Add(element);
                else
                    current.ReplaceWith(element);
                Submit(service, config);

                // A saved rename updates _name and the node's DisplayName, so the next Save or
                // Reload finds the endpoint under its new name.
                if (!IsNew)
                {
                    _name = (string)element.Attribute("name");
                    ScopeNode.DisplayName = _name;
                }
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex, "Saving resource");
                return false;
            }
        }

        protected override void OnAction(Action action, AsyncStatus status)
        {
            // Only AddEndpoint is handled here, and nothing more happens when Save fails.
            if ((string)action.Tag != "AddEndpoint" || !Save())
                return;

            // Show the new endpoint's node.
            string name = (string)XElement.Parse(selectionControl.XmlNotepadForm.GetCurrentXmlDocument).Attribute("name");
            // The name comes from the saved notepad text. Refreshing the parent node lets its
            // children include the new endpoint, and GetChildNode then finds that child by name.
            if (ScopeNode is ServiceEndpointsNode)
                (ScopeNode as ServiceEndpointsNode).Refresh();
            else
                (ScopeNode as ClientEndpointsNode).Refresh();
            EndpointNode node = SnapInHelper.GetChildNode<EndpointNode>(ScopeNode, name);
            // If no child carries that name, the selection stays where it is.
            if (node != null)
                SelectScopeNode(node);
        }
    }

    /// <summary>
    /// Notepad control for ServiceEndpointsFormView; Initialize only fills the view and ignores its
    /// argument.
    /// </summary>
    public class ServiceEndpointsControl : XmlNotepadPanelControl, IFormViewControl
    {
        public void Initialize(FormView view)
        {
            Dock = DockStyle.Fill;
        }
    }

    /// <summary>
    /// The same filling notepad, used for ClientEndpointsFormView.
    /// </summary>
    public class ClientEndpointsControl : XmlNotepadPanelControl, IFormViewControl
    {
        public void Initialize(FormView view)
        {
            Dock = DockStyle.Fill;
        }
    }

    /// <summary>
    /// The same filling notepad, used for EndpointFormView.
    /// </summary>
    public class EndpointControl : XmlNotepadPanelControl, IFormViewControl
    {
        public void Initialize(FormView view)
        {
            Dock = DockStyle.Fill;
        }
    }
}
