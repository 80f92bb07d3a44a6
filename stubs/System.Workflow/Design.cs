/*
 * Stand-in for the WF 3.x designer (System.Workflow.ComponentModel.Design) as plain WinForms shells:
 * activity designers that follow their activity's changes (IComponentChangeService) and filter its
 * properties, root designers whose view (WorkflowView) lists the workflow's activities and passes a
 * double-click to the activity's designer, themes with their colours, a toolbox item, the bind
 * editor, a designer loader that reads XOML into the designer host and the type provider that a
 * design surface registers (System.Workflow.ComponentModel.Compiler).
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Workflow.ComponentModel.Serialization;

namespace System.Workflow.ComponentModel.Design
{
    public enum LineAnchor { None, Arrow, ArrowAnchor, Diamond, DiamondAnchor, Round, RoundAnchor, Rectangle, RectangleAnchor, RoundedRectangle, RoundedRectangleAnchor }

    public class WorkflowTheme
    {
        public string Name { get; set; }
    }

    public class ActivityDesignerTheme
    {
        /// <summary>
        /// The theme argument is ignored and the colours are fixed. The real designer theme keeps
        /// the theme it is given as its containing theme.
        /// </summary>
        public ActivityDesignerTheme(WorkflowTheme theme)
        {
            ForeColor = Color.Black;
            BorderColor = Color.Gray;
            BackColorStart = BackColorEnd = Color.White;
        }

        public Color ForeColor { get; set; }
        public Color BorderColor { get; set; }
        public DashStyle BorderStyle { get; set; }
        public Color BackColorStart { get; set; }
        public Color BackColorEnd { get; set; }
        public LinearGradientMode BackgroundStyle { get; set; }
    }

    public class CompositeDesignerTheme : ActivityDesignerTheme
    {
        public CompositeDesignerTheme(WorkflowTheme theme) : base(theme) { ShowDropShadow = true; }

        public bool ShowDropShadow { get; set; }
        public LineAnchor ConnectorStartCap { get; set; }
        public LineAnchor ConnectorEndCap { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ActivityDesignerThemeAttribute : Attribute
    {
        /// <summary>
        /// The theme type is discarded here. The real attribute exposes it as DesignerThemeType.
        /// </summary>
        public ActivityDesignerThemeAttribute(Type designerThemeType) { }
    }

    public class ActivityChangedEventArgs : EventArgs
    {
        public ActivityChangedEventArgs(Activity activity, MemberDescriptor member, object oldValue, object newValue)
        {
            Activity = activity;
            Member = member;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public Activity Activity { get; private set; }
        public MemberDescriptor Member { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class ActivityDesigner : IDesigner, IDesignerFilter
    {
        public Activity Activity { get; private set; }
        public IComponent Component { get { return Activity; } }
        public DesignerVerbCollection Verbs { get { return new DesignerVerbCollection(); } }

        void IDesigner.Initialize(IComponent component)
        {
            IComponentChangeService changes = component.Site == null ? null : (IComponentChangeService)component.Site.GetService(typeof(IComponentChangeService));
            if (changes != null)
                changes.ComponentChanged += OnComponentChanged;
            Initialize((Activity)component);
        }

        private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Component == Activity && e.Member != null)
                OnActivityChanged(new ActivityChangedEventArgs(Activity, e.Member, e.OldValue, e.NewValue));
        }

        protected virtual void Initialize(Activity activity) { Activity = activity; }
        protected virtual void OnActivityChanged(ActivityChangedEventArgs e) { }
        protected virtual void OnMouseDoubleClick(MouseEventArgs e) { }
        internal void DoubleClick(MouseEventArgs e) { OnMouseDoubleClick(e); }
        /// <summary>
        /// Empty in this stub. The real method refreshes the designer's action list.
        /// </summary>
        protected void RefreshDesignerActions() { }
        public virtual bool CanBeParentedTo(CompositeActivityDesigner parentActivityDesigner) { return true; }
        public virtual void DoDefaultAction() { }

        protected object GetService(Type serviceType)
        {
            return Activity == null || Activity.Site == null ? null : Activity.Site.GetService(serviceType);
        }

        protected virtual void PreFilterProperties(IDictionary properties) { }
        protected virtual void PostFilterProperties(IDictionary properties) { }
        void IDesignerFilter.PreFilterProperties(IDictionary properties) { PreFilterProperties(properties); }
        void IDesignerFilter.PostFilterProperties(IDictionary properties) { PostFilterProperties(properties); }
        void IDesignerFilter.PreFilterAttributes(IDictionary attributes) { }
        void IDesignerFilter.PostFilterAttributes(IDictionary attributes) { }
        void IDesignerFilter.PreFilterEvents(IDictionary events) { }
        void IDesignerFilter.PostFilterEvents(IDictionary events) { }

        public void Dispose() { }
    }

    public class CompositeActivityDesigner : ActivityDesigner { }

    public class SequentialActivityDesigner : CompositeActivityDesigner { }

    public class ParallelActivityDesigner : CompositeActivityDesigner { }

    public class SequentialWorkflowHeaderFooter
    {
        public string Text { get; set; }
    }

    public class SequentialWorkflowRootDesigner : SequentialActivityDesigner, IRootDesigner
    {
        private readonly SequentialWorkflowHeaderFooter header = new SequentialWorkflowHeaderFooter();

        protected virtual SequentialWorkflowHeaderFooter Header { get { return header; } }

        ViewTechnology[] IRootDesigner.SupportedTechnologies { get { return new[] { ViewTechnology.Default }; } }

        object IRootDesigner.GetView(ViewTechnology technology)
        {
            return new WorkflowView(Activity.Site, Header.Text ?? Activity.Name);
        }
    }

    /// <summary>Lists the activities of the root component; selecting a node selects its activity (ISelectionService),
    /// a double-click goes to the node's designer; Zoom scales the list's font.</summary>
    public class WorkflowView : UserControl
    {
        /// <summary>
        /// The real WorkflowView draws the activity designers on a scrollable canvas. This one
        /// shows the activity tree as TreeView nodes.
        /// </summary>
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly IServiceProvider serviceProvider;
        private int zoom = 100;

        public WorkflowView(IServiceProvider serviceProvider) : this(serviceProvider, null) { }

        internal WorkflowView(IServiceProvider serviceProvider, string title)
        {
            this.serviceProvider = serviceProvider;
            Controls.Add(tree);
            IDesignerHost host = serviceProvider == null ? null : (IDesignerHost)serviceProvider.GetService(typeof(IDesignerHost));
            Activity root = host == null ? null : host.RootComponent as Activity;
            if (root != null)
            {
                TreeNode node = Add(tree.Nodes, root);
                node.Text = title ?? node.Text;
                tree.ExpandAll();
            }
            tree.AfterSelect += (s, e) =>
            {
                ISelectionService selection = serviceProvider == null ? null : (ISelectionService)serviceProvider.GetService(typeof(ISelectionService));
                if (selection != null)
                    selection.SetSelectedComponents(new[] { e.Node.Tag });
            };
            tree.NodeMouseDoubleClick += (s, e) =>
            {
                ActivityDesigner designer = host == null ? null : host.GetDesigner((IComponent)e.Node.Tag) as ActivityDesigner;
                if (designer != null)
                    designer.DoubleClick(new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, 0));
            };
        }

        /// <summary>
        /// These bars are never added to Controls and are not tied to the tree. The real view's
        /// bars scroll the workflow drawing.
        /// </summary>
        public HScrollBar HScrollBar { get; } = new HScrollBar();
        public VScrollBar VScrollBar { get; } = new VScrollBar();

        /// <summary>The scale in percent (10 to 400) of the list's font.</summary>
        public int Zoom
        {
            get { return zoom; }
            set
            {
                zoom = Math.Max(10, Math.Min(400, value));
                tree.Font = new Font(Font.FontFamily, Font.Size * zoom / 100f);
            }
        }

        /// <summary>Zooms so that all rows fit the view's height, at most to 100%.</summary>
        public void FitToScreenSize()
        {
            // This fits by counting rows, not by measuring a drawing. For example, take 30 nodes
            // with ItemHeight 24 at zoom 150, which gives 16 per row at 100%, and a view 240
            // pixels high. Zoom becomes min(100, 240*100/480) = 50.
            int rows = tree.GetNodeCount(true);
            int rowHeight = Math.Max(1, tree.ItemHeight * 100 / zoom);
            Zoom = rows == 0 || Height <= 0 ? 100 : Math.Min(100, Height * 100 / (rows * rowHeight));
        }

        private static TreeNode Add(TreeNodeCollection nodes, Activity activity)
        {
            TreeNode node = nodes.Add(activity.Name);
            node.Tag = activity;
            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
                foreach (Activity child in composite.Activities)
                    Add(node.Nodes, child);
            return node;
        }

        protected override object GetService(Type service)
        {
            return (serviceProvider == null ? null : serviceProvider.GetService(service)) ?? base.GetService(service);
        }
    }

    [Serializable]
    public class ActivityToolboxItem : ToolboxItem
    {
        public ActivityToolboxItem() { }
        public ActivityToolboxItem(Type type) : base(type) { }
    }

    /// <summary>Edits a property as text; a value of the form 'Activity.Path' becomes a binding.</summary>
    public sealed class BindUITypeEditor : UITypeEditor
    {
        /// <summary>
        /// Returns None, and EditValue is not overridden. So the property grid shows no editor
        /// button, and the base UITypeEditor returns the value unchanged. The real bind editor
        /// opens a modal dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) { return UITypeEditorEditStyle.None; }
    }

    /// <summary>Loads the XOML that GetFileReader(FileName) gives into the designer host, one component per activity.</summary>
    public abstract class WorkflowDesignerLoader : BasicDesignerLoader
    {
        public abstract string FileName { get; }
        public abstract TextReader GetFileReader(string filePath);

        protected override void Initialize()
        {
            base.Initialize();
            LoaderHost.AddService(typeof(WorkflowDesignerLoader), this);
        }

        protected override void PerformLoad(IDesignerSerializationManager serializationManager)
        {
            Activity root;
            using (TextReader text = GetFileReader(FileName))
            using (XmlReader reader = XmlReader.Create(text))
                root = (Activity)new WorkflowMarkupSerializer().Deserialize(reader);
            foreach (Activity activity in Activity.Descendants(root).ToList())
                LoaderHost.Container.Add(activity, activity.Name);
        }

        protected override void PerformFlush(IDesignerSerializationManager serializationManager) { }
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    public interface ITypeProvider { }

    /// <summary>The assemblies whose types a designer's markup may name.</summary>
    public sealed class TypeProvider : ITypeProvider
    {
        private readonly System.Collections.Generic.List<string> assemblyReferences = new System.Collections.Generic.List<string>();

        public TypeProvider(IServiceProvider serviceProvider) { }

        /// <summary>
        /// Only records the path; nothing loads the assembly or resolves a type from it, and
        /// ITypeProvider here declares no members. The real provider resolves types from its
        /// referenced assemblies.
        /// </summary>
        public void AddAssemblyReference(string path) { assemblyReferences.Add(path); }
    }
}

namespace System.Workflow.Activities
{
    using System.Workflow.ComponentModel.Design;

    public class SequenceDesigner : SequentialActivityDesigner { }
}
