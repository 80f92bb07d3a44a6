/*
 * The resource nodes of a service version (config, xoml with its rules, xslt, wsdl) and the endpoint
 * nodes of its config. Each shows its form view, which stores itself in the node's Tag and adds the
 * actions that the node's OnAction passes back to it, as ApplicationConfigNode does.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    /// <summary>
    /// Base for nodes that edit one resource of a service through a form view. The constructor adds
    /// the first form view and enables Refresh, and OnAction passes the action's Tag string to
    /// OnResourceAction. The helpers give subclasses a shared confirm-then-save-or-reload flow and
    /// a validation message.
    /// </summary>
    public abstract class ResourceNode : ScopeNode
    {
        /// <summary>
        /// Guid.Empty until set; EndpointNode is built with it, and the setter allows a later
        /// assignment.
        /// </summary>
        private Guid _serviceId = Guid.Empty;

        /// <summary>
        /// Raised by Refresh; the form views subscribe to reload their resource.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh;

        /// <summary>
        /// name becomes DisplayName; the form view added here is the default view, and subclasses
        /// can add more with AddFormView.
        /// </summary>
        protected ResourceNode(Guid serviceId, string name, string viewName, Type viewType, Type controlType)
        {
            _serviceId = serviceId;
            DisplayName = name;
            AddFormView(viewName, viewType, controlType);
            ViewDescriptions.DefaultIndex = 0;
            EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        public Guid ServiceId
        {
            get { return _serviceId; }
            set { _serviceId = value; }
        }

        protected void AddFormView(string viewName, Type viewType, Type controlType)
        {
            FormViewDescription fvd = new FormViewDescription();
            fvd.DisplayName = viewName;
            fvd.ViewType = viewType;
            fvd.ControlType = controlType;
            ViewDescriptions.Add(fvd);
        }

        public void Refresh()
        {
            // Views that are no longer shown (another view took the Tag) are unsubscribed rather than reloaded.
            if (RaiseEventOnRefresh != null)
                foreach (EventHandler handler in RaiseEventOnRefresh.GetInvocationList())
                {
                    // GetInvocationList returns a copy, so removing a handler while looping is
                    // allowed; only handlers on a View other than the one in Tag are dropped
                    // uncalled, and every other handler is invoked.
                    if (handler.Target is Microsoft.ManagementConsole.View && handler.Target != Tag)
                        RaiseEventOnRefresh -= handler;
                    else
                        handler(this, new EventArgs());
                }

            // Type.EmptyTypes selects only a parameterless public Refresh, so overloads that take
            // parameters cause no ambiguous match.
            MethodInfo method = Tag == null ? null : Tag.GetType().GetMethod("Refresh", Type.EmptyTypes);
            if (method != null)
                method.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Manual completion keeps the action open until Complete below, which runs even when
            // the handler threw, because the catch swallows the exception.
            status.EnableManualCompletion();
            try
            {
                OnResourceAction((string)action.Tag);
            }
            catch (Exception ex)
            {
                // Errors use the node's name as caption and prefer the inner exception's message.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            status.Complete("Done", true);
        }

        /// <summary>
        /// Runs a Save/Reload action on the view in Tag: Save asks first and refreshes after it succeeded, Reload asks first.
        /// </summary>
        protected void SaveOrReload<TView>(string actionTag, string resource, Func<TView, bool> save, System.Action<TView> reload) where TView : class
        {
            TView view = Tag as TView;
            // Nothing happens when Tag does not hold a view of type TView.
            if (view == null)
                return;
            // The tag prefix picks the operation: 'SaveConfig' saves, and any other tag, such as
            // 'ReloadConfig', reloads.
            bool isSave = actionTag.StartsWith("Save");
            // Only Yes proceeds; for a config save the prompt reads 'Are you shure to save a
            // config to repository?'.
            if (MessageBox.Show(string.Format("Are you shure to {0} a {1} {2} repository?", isSave ? "save" : "reload", resource, isSave ? "to" : "from"),
                string.Format("{0} {1}", isSave ? "Save" : "Reload", resource), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            if (isSave)
            {
                // Refresh runs only when save returns true; nodes whose view Save returns nothing
                // pass a lambda that always returns true.
                if (save(view))
                    Refresh();
            }
            else
                reload(view);
        }

        protected static void ShowValidation(string errors, string caption)
        {
            // A null or empty error text means the validation passed.
            if (string.IsNullOrEmpty(errors))
                MessageBox.Show("The validation has succeeded.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(errors, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected abstract void OnResourceAction(string actionTag);
    }

    public class ConfigNode : ResourceNode
    {
        public ConfigNode(Guid serviceId)
            : base(serviceId, "config", "Configuration", typeof(ConfigFormView), typeof(ConfigUserControl))
        {
        }

        protected override void OnResourceAction(string actionTag)
        {
            if (actionTag == "SaveConfig" || actionTag == "ReloadConfig")
                SaveOrReload<ConfigFormView>(actionTag, "config", v => v.Save(), v => v.Reload());
        }
    }

    public class XomlNode : ResourceNode
    {
        public XomlNode(Guid serviceId)
            : base(serviceId, "xoml", "Workflow", typeof(XomlDesignerFormView), typeof(WorkflowDesignerControl.WorkflowDesignerControl))
        {
            // The rules node is the xoml node's only child and uses the same service id.
            Children.Add(new RulesNode(serviceId));
        }

        protected override void OnResourceAction(string actionTag)
        {
            if (actionTag == "SaveXoml" || actionTag == "ReloadXoml")
                SaveOrReload<XomlDesignerFormView>(actionTag, "xoml", v => { v.Save(); return true; }, v => v.Reload());
            else if (actionTag == "ValidateXoml" && Tag is XomlDesignerFormView)
                ShowValidation((Tag as XomlDesignerFormView).Validate(), "Validate xoml");
        }
    }

    public class RulesNode : ResourceNode
    {
        public RulesNode(Guid serviceId)
            : base(serviceId, "rules", "Rules", typeof(RulesFormView), typeof(RulesUserControl))
        {
        }

        protected override void OnResourceAction(string actionTag)
        {
            if (actionTag == "SaveRules" || actionTag == "ReloadRules")
                SaveOrReload<RulesFormView>(actionTag, "rules", v => v.Save(), v => v.Reload());
        }
    }

    public class XsltNode : ResourceNode
    {
        public XsltNode(Guid serviceId)
            : base(serviceId, "xslt", "Mediators", typeof(XsltFormView), typeof(XsltControl))
        {
            // The second form view is added after the default one; the save, validate and add
            // actions below act only while Tag holds an XsltFormView.
            AddFormView("Message Mediator Designer", typeof(MessageMediatorDesignerFormView), typeof(MessageMediatorDesignerControl));
        }

        protected override void OnResourceAction(string actionTag)
        {
            if (actionTag == "SaveXslt" || actionTag == "ReloadXslt")
                SaveOrReload<XsltFormView>(actionTag, "xslt", v => { v.Save(); return true; }, v => v.Reload());
            else if (actionTag == "ValidateXslt" && Tag is XsltFormView)
                ShowValidation((Tag as XsltFormView).Validate(), "Validate xslt");
            else if (actionTag == "AddMediator" && Tag is XsltFormView)
                AddMediator(((Tag as XsltFormView).Control as XsltControl).XmlNotepadForm);
        }

        /// <summary>
        /// Appends a named mediator (an identity stylesheet to start from) to the mediators of the edited xslt.
        /// </summary>
        private static void AddMediator(Microsoft.XmlNotepad.XmlNotepadForm notepad)
        {
            // A cancelled dialog or a blank name ends the action with no change.
            string name = AskName("Mediator name:", "Add Mediator");
            if (string.IsNullOrEmpty(name))
                return;
            string current = notepad.GetCurrentXmlDocument;
            // An empty document starts a new mediators root; otherwise the text must be XML, and a
            // parse error propagates to OnAction, which shows it.
            XElement mediators = string.IsNullOrEmpty(current) ? new XElement("mediators") : XElement.Parse(current);
            // Names are compared exactly, so 'a' and 'A' are different mediators; a duplicate
            // throws and OnAction shows the message.
            if (mediators.Elements("add").Any(e => (string)e.Attribute("name") == name))
                throw new Exception(string.Format("The mediator '{0}' already exists", name));

            XNamespace xsl = "http://www.w3.org/1999/XSL/Transform";
            // The new add element holds an XSLT 1.0 identity transform, which copies every
            // attribute and node unchanged.
            mediators.Add(new XElement("add", new XAttribute("name", name),
                new XElement(xsl + "stylesheet", new XAttribute("version", "1.0"), new XAttribute(XNamespace.Xmlns + "xsl", xsl.NamespaceName),
                    new XElement(xsl + "template", new XAttribute("match", "@*|node()"),
                        new XElement(xsl + "copy", new XElement(xsl + "apply-templates", new XAttribute("select", "@*|node()")))))));
            // The whole document is reloaded into the editor and the tree expanded, so the new
            // entry is visible.
            notepad.LoadXmlDocument(mediators.ToString());
            notepad.XmlTreeView.ExpandAll();
        }

        private static string AskName(string prompt, string caption)
        {
            using (Form form = new Form { Text = caption, Width = 360, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                TextBox box = new TextBox { Left = 10, Top = 30, Width = 325 };
                Button ok = new Button { Text = "OK", Left = 179, Top = 60, DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", Left = 260, Top = 60, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Left = 10, Top = 8, Width = 325 }, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // OK, or Enter through AcceptButton, returns the trimmed text; Cancel, Escape or
                // closing the window returns null.
                return form.ShowDialog() == DialogResult.OK ? box.Text.Trim() : null;
            }
        }
    }

    public class WsdlNode : ResourceNode
    {
        public WsdlNode(Guid serviceId)
            : base(serviceId, "wsdl", "WSDL", typeof(WsdlFormView), typeof(WsdlControl))
        {
        }

        protected override void OnResourceAction(string actionTag)
        {
            if (actionTag == "SaveWsdl" || actionTag == "ReloadWsdl")
                SaveOrReload<WsdlFormView>(actionTag, "wsdl", v => { v.Save(); return true; }, v => v.Reload());
        }
    }

    /// <summary>
    /// One endpoint of the service's config, a service endpoint or a client endpoint, named by its name attribute.
    /// </summary>
    public class EndpointNode : ResourceNode
    {
        /// <summary>
        /// Starts with Guid.Empty and a null DisplayName; both ServiceId and DisplayName can be
        /// assigned after construction.
        /// </summary>
        public EndpointNode()
            : base(Guid.Empty, null, "Endpoint", typeof(EndpointFormView), typeof(EndpointControl))
        {
        }

        public bool IsServiceEndpoint { get; set; }

        protected override void OnResourceAction(string actionTag)
        {
            // Tag may hold any view deriving from EndpointsFormViewBase.
            if (actionTag == "SaveEndpoint" || actionTag == "ReloadEndpoint")
                SaveOrReload<EndpointsFormViewBase>(actionTag, "endpoint", v => v.Save(), v => v.Reload());
        }
    }
}
