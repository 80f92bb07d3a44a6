/*
 * Stand-in for the views of the management console API (Microsoft.ManagementConsole): view descriptions,
 * the list view with its columns and result nodes, the form view that hosts a WinForms control, and the
 * selection data that carries the selection's actions. The console (or a test) reaches the protected
 * handlers through SelectResultNodes, InvokeAction, InvokeSelectionAction, InvokeRefresh and InvokeDelete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    #region Descriptions

    /// <summary>
    /// Describes views and builds them for the snap-in, which creates an instance of a
    /// description's ViewType, closing the old view first. Initialize records the node and
    /// description, then runs Prepare, which builds the control for form views, and then
    /// OnInitialize. Each Invoke method runs its protected handler inside a status object. The list
    /// view keeps its selection limited to nodes that are still in ResultNodes and raises
    /// OnSelectionChanged when removals shrink it.
    /// </summary>
    public abstract class ViewDescription
    {
        public string DisplayName { get; set; }
        public Type ViewType { get; set; }
    }

    [Flags]
    public enum MmcListViewOptions
    {
        None = 0,
        SingleSelect = 1,
        ExcludeScopeNodes = 2
    }

    public class MmcListViewDescription : ViewDescription
    {
        public MmcListViewOptions Options { get; set; }
    }

    public class FormViewDescription : ViewDescription
    {
        public Type ControlType { get; set; }
    }

    public class ViewDescriptionCollection : MmcCollection<ViewDescription>
    {
        public int DefaultIndex { get; set; }
    }

    #endregion

    #region View

    public abstract class View
    {
        private string descriptionBarText;

        protected View()
        {
            SelectionData = new SelectionData();
            ActionsPaneItems = new ActionsPaneItemCollection();
        }

        public ScopeNode ScopeNode { get; private set; }

        public SnapIn SnapIn { get { return ScopeNode == null ? null : ScopeNode.SnapIn; } }

        public ViewDescription ViewDescription { get; private set; }

        public string DescriptionBarText
        {
            get { return descriptionBarText; }
            set { descriptionBarText = value; SnapIn.Touch(); }
        }

        public SelectionData SelectionData { get; private set; }

        public ActionsPaneItemCollection ActionsPaneItems { get; private set; }

        /// <summary>Asks the console to select another node (and show its default view).</summary>
        public void SelectScopeNode(ScopeNode node)
        {
            if (SnapIn != null) SnapIn.SelectScopeNode(node);
        }

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnShutdown(SyncStatus status)
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnSelectionAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        protected virtual void OnDelete(SyncStatus status)
        {
        }

        internal void Initialize(ScopeNode node, ViewDescription description)
        {
            ScopeNode = node;
            ViewDescription = description;
            Prepare();
            AsyncStatus status = new AsyncStatus(SnapIn);
            OnInitialize(status);
            status.Finish();
        }

        internal virtual void Prepare()
        {
        }

        /// <summary>Called by the console when the view goes away (another node or view is shown).</summary>
        public SyncStatus Shutdown()
        {
            SyncStatus status = new SyncStatus(SnapIn);
            OnShutdown(status);
            return status.Finish();
        }

        /// <summary>Runs an action of this view's ActionsPaneItems.</summary>
        public AsyncStatus InvokeAction(Action action)
        {
            return AsyncStatus.Run(SnapIn, status => OnAction(action, status));
        }

        /// <summary>Runs an action of SelectionData.ActionsPaneItems.</summary>
        public AsyncStatus InvokeSelectionAction(Action action)
        {
            return AsyncStatus.Run(SnapIn, status => OnSelectionAction(action, status));
        }

        /// <summary>The Refresh verb of the selection (SelectionData.EnabledStandardVerbs).</summary>
        public AsyncStatus InvokeRefresh()
        {
            return AsyncStatus.Run(SnapIn, status => OnRefresh(status));
        }

        /// <summary>The Delete verb of the selection (SelectionData.EnabledStandardVerbs).</summary>
        public SyncStatus InvokeDelete()
        {
            return SyncStatus.Run(SnapIn, status => OnDelete(status));
        }
    }

    public class SelectionData
    {
        public SelectionData()
        {
            ActionsPaneItems = new ActionsPaneItemCollection();
        }

        public object SelectionObject { get; private set; }

        public StandardVerbs EnabledStandardVerbs { get; set; }

        public ActionsPaneItemCollection ActionsPaneItems { get; private set; }

        /// <summary>
        /// multiSelection, helpTopic and sharedData are ignored in this stub; only the selection
        /// object is kept, while the library's SelectionData also keeps the help topic and shared
        /// data.
        /// </summary>
        public void Update(object selectionObject, bool multiSelection, object helpTopic, object sharedData)
        {
            SelectionObject = selectionObject;
            SnapIn.Touch();
        }

        public void Clear()
        {
            SelectionObject = null;
            ActionsPaneItems.Clear();
        }
    }

    #endregion

    #region List view

    /// <summary>
    /// This stub has only two modes; the library's enum also has SmallIcon, List and Filtered.
    /// </summary>
    public enum MmcListViewMode
    {
        LargeIcon,
        Report
    }

    public class MmcListViewColumn
    {
        private string title;

        public MmcListViewColumn(string title, int width)
        {
            this.title = title;
            Width = width;
        }

        public string Title
        {
            get { return title; }
            set { title = value; SnapIn.Touch(); }
        }

        public int Width { get; private set; }

        public void SetWidth(int width)
        {
            Width = width;
            SnapIn.Touch();
        }
    }

    public class MmcListViewColumnCollection : MmcCollection<MmcListViewColumn>
    {
    }

    public class ResultNode
    {
        private string displayName;

        public ResultNode()
        {
            SubItemDisplayNames = new List<string>();
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; SnapIn.Touch(); }
        }

        public List<string> SubItemDisplayNames { get; private set; }
    }

    public class ResultNodeCollection : MmcCollection<ResultNode>
    {
        private readonly MmcListView owner;

        internal ResultNodeCollection(MmcListView owner)
        {
            this.owner = owner;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner.DropRemovedSelection();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.DropRemovedSelection();
        }
    }

    public class MmcListView : View
    {
        private readonly List<ResultNode> selected = new List<ResultNode>();
        private MmcListViewMode mode = MmcListViewMode.Report;

        public MmcListView()
        {
            Columns = new MmcListViewColumnCollection();
            Columns.Add(new MmcListViewColumn("Name", 160));
            ResultNodes = new ResultNodeCollection(this);
            SelectedNodes = new ReadOnlyCollection<ResultNode>(selected);
        }

        public MmcListViewColumnCollection Columns { get; private set; }

        public MmcListViewMode Mode
        {
            get { return mode; }
            set { mode = value; SnapIn.Touch(); }
        }

        public ResultNodeCollection ResultNodes { get; private set; }

        public ReadOnlyCollection<ResultNode> SelectedNodes { get; private set; }

        /// <summary>From the view description: single select, and whether the node's children are listed too.</summary>
        public MmcListViewOptions Options
        {
            get
            {
                MmcListViewDescription description = ViewDescription as MmcListViewDescription;
                return description == null ? MmcListViewOptions.None : description.Options;
            }
        }

        protected virtual void OnSelectionChanged(SyncStatus status)
        {
        }

        /// <summary>Sets the selected result nodes (the console's list selection) and runs OnSelectionChanged.</summary>
        public SyncStatus SelectResultNodes(params ResultNode[] nodes)
        {
            selected.Clear();
            foreach (ResultNode node in nodes)
                if (ResultNodes.Contains(node) && !selected.Contains(node)) selected.Add(node);
            if ((Options & MmcListViewOptions.SingleSelect) != 0 && selected.Count > 1)
                selected.RemoveRange(1, selected.Count - 1);
            SyncStatus status = new SyncStatus(SnapIn);
            OnSelectionChanged(status);
            SnapIn.Touch();
            return status.Finish();
        }

        internal void DropRemovedSelection()
        {
            if (selected.TrueForAll(ResultNodes.Contains)) return;
            selected.RemoveAll(node => !ResultNodes.Contains(node));
            SyncStatus status = new SyncStatus(SnapIn);
            OnSelectionChanged(status);
            status.Finish();
        }
    }

    #endregion

    #region Form view

    public interface IFormViewControl
    {
        void Initialize(FormView view);
    }

    public class FormView : View
    {
        public Control Control { get; private set; }

        // The control meets its view before the view's OnInitialize runs.
        internal override void Prepare()
        {
            FormViewDescription description = ViewDescription as FormViewDescription;
            if (description == null || description.ControlType == null) return;
            Control = (Control)Activator.CreateInstance(description.ControlType);
            IFormViewControl formControl = Control as IFormViewControl;
            if (formControl != null) formControl.Initialize(this);
        }
    }

    #endregion
}
