/*
 * The workflow designer of a service (XomlDesignerFormView): the workflow's activities (WorkflowView) beside the
 * properties of the selected one. Its view's SelectionData holds the service's resources ("xoml", "rules", "xslt");
 * WorkflowLoader loads the xoml into a design surface and answers the designers' questions about the service's
 * mediators. A xoml that does not load shows its errors; an empty one shows an empty designer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Xml;
using System.Xml.Linq;
using ESB;
using Microsoft.ManagementConsole;

namespace WorkflowDesignerControl
{
    public class WorkflowDesignerControl : UserControl, IFormViewControl
    {
        private readonly Panel viewPanel = new Panel { Dock = DockStyle.Fill };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Right, Width = 320 };
        private DesignSurface surface = null;
        private WorkflowLoader loader = null;
        private string xoml = null;
        private string rules = null;

        public WorkflowDesignerControl()
        {
            Dock = DockStyle.Fill;
            Controls.Add(viewPanel);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(propertyGrid);
        }

        #region IFormViewControl Members

        public void Initialize(FormView view)
        {
            Dictionary<string, string> resources = view.SelectionData.SelectionObject as Dictionary<string, string> ?? new Dictionary<string, string>();
            string xslt;
            resources.TryGetValue("xoml", out xoml);
            resources.TryGetValue("rules", out rules);
            resources.TryGetValue("xslt", out xslt);
            Unload();

            loader = new WorkflowLoader(xoml, xslt);
            loader.EventFired += OnLoaderEvent;
            surface = new DesignSurface();
            surface.BeginLoad(loader);
            IDesignerHost host = Host;
            IRootDesigner designer = host == null || host.RootComponent == null ? null : host.GetDesigner(host.RootComponent) as IRootDesigner;
            if (designer is SequentialWorkflowRootDesigner) // a root that is no workflow has no view here; Validate reports it
            {
                Control workflowView = (Control)designer.GetView(ViewTechnology.Default);
                workflowView.Dock = DockStyle.Fill;
                viewPanel.Controls.Add(workflowView);
                ISelectionService selection = (ISelectionService)surface.GetService(typeof(ISelectionService));
                if (selection != null)
                    selection.SelectionChanged += (s, e) => propertyGrid.SelectedObject = selection.PrimarySelection;
                propertyGrid.SelectedObject = host.RootComponent;
            }
            else if (loader.Errors != null && loader.Errors.Count > 0)
            {
                string errors = string.Join(Environment.NewLine, loader.Errors.Cast<object>().Select(e => e is Exception ? ((Exception)e).Message : e.ToString()).ToArray());
                viewPanel.Controls.Add(new TextBox { Name = "textBoxErrors", Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = "The workflow cannot be shown:" + Environment.NewLine + errors });
            }
        }

        #endregion

        private IDesignerHost Host
        {
            get { return surface == null ? null : surface.GetService(typeof(IDesignerHost)) as IDesignerHost; }
        }

        /// <summary>
        /// The designer's workflow as XOML; the loaded text when nothing was loaded into the designer.
        /// </summary>
        public string GetCurrentXoml()
        {
            IDesignerHost host = Host;
            if (host == null || host.RootComponent == null)
                return xoml;
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                new WorkflowMarkupSerializer().Serialize(writer, host.RootComponent);
            return text.ToString();
        }

        /// <summary>
        /// The rules as loaded (the rules node edits them).
        /// </summary>
        public string GetCurrentRules()
        {
            return rules;
        }

        // A double-click on CreateMessage asks for the mediators: they are listed with their parameters.
        private void OnLoaderEvent(string eventName, EventArgs e)
        {
            if (eventName != "mediators")
                return;
            StringBuilder text = new StringBuilder();
            MediatorElementCollection mediators = loader.GetValue(typeof(MediatorElementCollection)) as MediatorElementCollection;
            foreach (MediatorElement mediator in mediators ?? new MediatorElementCollection())
            {
                List<XmlQualifiedName> parameters = loader.GetValue(mediator.Name) as List<XmlQualifiedName> ?? new List<XmlQualifiedName>();
                text.AppendLine(string.Format("{0} ({1})", mediator.Name, string.Join(", ", parameters.Select(p => p.Name).ToArray())));
            }
            MessageBox.Show(text.Length == 0 ? "The service has no mediators." : text.ToString(), "Mediators", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void Unload()
        {
            propertyGrid.SelectedObject = null;
            foreach (Control control in viewPanel.Controls.Cast<Control>().ToArray())
            {
                viewPanel.Controls.Remove(control);
                control.Dispose();
            }
            IDesignerHost host = Host;
            if (host != null && host.RootComponent != null)
                WorkflowLoader.DestroyObjectGraphFromDesignerHost(host, host.RootComponent as Activity);
            if (surface != null)
                surface.Dispose();
            surface = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Unload();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Loads a XOML text into a designer host (nothing for an empty one). As the host's IDictionaryService it answers
    /// typeof(MediatorElementCollection) with the service's mediators and a mediator's name with its XSLT parameters.
    /// </summary>
    public class WorkflowLoader : WorkflowDesignerLoader, IDictionaryService
    {
        private readonly string xoml;
        private readonly string xslt;
        private readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public event Action<string, EventArgs> EventFired;

        public WorkflowLoader(string xoml)
            : this(xoml, null)
        {
        }

        public WorkflowLoader(string xoml, string xslt)
        {
            this.xoml = xoml;
            this.xslt = xslt;
        }

        public override string FileName
        {
            get { return "workflow.xoml"; }
        }

        public override TextReader GetFileReader(string filePath)
        {
            return new StringReader(xoml);
        }

        protected override void PerformLoad(IDesignerSerializationManager serializationManager)
        {
            if (!string.IsNullOrEmpty(xoml))
                base.PerformLoad(serializationManager);
        }

        /// <summary>
        /// The errors the load met (Mono's DesignSurface leaves its LoadErrors empty).
        /// </summary>
        public ICollection Errors { get; private set; }

        protected override void OnEndLoad(bool successful, ICollection errors)
        {
            Errors = errors == null ? null : new ArrayList(errors); // a copy: Mono clears the list after the load
            base.OnEndLoad(successful, errors);
        }

        /// <summary>
        /// Raised for the designers (CreateMessage's double-click fires "mediators").
        /// </summary>
        public void FireEvent(string eventName, EventArgs e)
        {
            if (EventFired != null)
                EventFired(eventName, e);
        }

        /// <summary>
        /// Removes the workflow's activities from the host, the children before their parents.
        /// </summary>
        public static void DestroyObjectGraphFromDesignerHost(IDesignerHost designerHost, Activity rootActivity)
        {
            if (designerHost == null || rootActivity == null)
                return;
            CompositeActivity composite = rootActivity as CompositeActivity;
            if (composite != null)
                foreach (Activity activity in composite.Activities.ToArray())
                    DestroyObjectGraphFromDesignerHost(designerHost, activity);
            if (rootActivity.Site != null && rootActivity.Site.Container == designerHost.Container)
                designerHost.DestroyComponent(rootActivity);
        }

        #region IDictionaryService Members

        public object GetValue(object key)
        {
            if (key as Type == typeof(MediatorElementCollection))
                return ServiceMediatorsSection.GetMediators(xslt);
            string name = key as string;
            MediatorElement mediator = name == null ? null : ServiceMediatorsSection.GetMediators(xslt).Get(name);
            if (mediator != null)
                return Parameters(mediator.Xslt);
            object value;
            return key != null && values.TryGetValue(key, out value) ? value : null;
        }

        public object GetKey(object value)
        {
            return values.Where(p => Equals(p.Value, value)).Select(p => p.Key).FirstOrDefault();
        }

        public void SetValue(object key, object value)
        {
            values[key] = value;
        }

        #endregion

        // The xsl:param names of a stylesheet.
        private static List<XmlQualifiedName> Parameters(string stylesheet)
        {
            XNamespace xsl = "http://www.w3.org/1999/XSL/Transform";
            List<XmlQualifiedName> parameters = new List<XmlQualifiedName>();
            if (string.IsNullOrEmpty(stylesheet))
                return parameters;
            foreach (XElement param in XElement.Parse(stylesheet).Elements(xsl + "param"))
            {
                string[] name = ((string)param.Attribute("name") ?? string.Empty).Split(':');
                parameters.Add(name.Length == 1 ? new XmlQualifiedName(name[0]) : new XmlQualifiedName(name[1], param.GetNamespaceOfPrefix(name[0]).NamespaceName));
            }
            return parameters;
        }
    }
}
