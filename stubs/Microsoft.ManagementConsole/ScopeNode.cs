/*
 * Stand-in for the scope node of the management console API (Microsoft.ManagementConsole): a node of the
 * console's tree with its children, view descriptions, actions and standard verbs. The console (or a test)
 * reaches the protected handlers through Expand, InvokeAction, InvokeRefresh and InvokeDelete.
 */
using System;

namespace Microsoft.ManagementConsole
{
    [Flags]
    public enum StandardVerbs
    {
        None = 0,
        Refresh = 1,
        Delete = 2,
        Properties = 4
    }

    public class ScopeNode
    {
        internal SnapIn snapIn;
        private string displayName;

        public ScopeNode()
        {
            Children = new ScopeNodeCollection(this);
            ViewDescriptions = new ViewDescriptionCollection();
            ActionsPaneItems = new ActionsPaneItemCollection();
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; SnapIn.Touch(); }
        }

        /// <summary>The node this one was last added to; kept after removal so that a removed node still finds its snap-in.</summary>
        public ScopeNode Parent { get; internal set; }

        public ScopeNodeCollection Children { get; private set; }

        public SnapIn SnapIn
        {
            get
            {
                ScopeNode node = this;
                while (node.Parent != null) node = node.Parent;
                return node.snapIn;
            }
        }

        public object Tag { get; set; }

        public ViewDescriptionCollection ViewDescriptions { get; private set; }

        public StandardVerbs EnabledStandardVerbs { get; set; }

        public ActionsPaneItemCollection ActionsPaneItems { get; private set; }

        /// <summary>True once OnExpand has run; the console expands a node once, when it is first opened or selected.</summary>
        public bool Expanded { get; private set; }

        protected virtual void OnExpand(AsyncStatus status)
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        protected virtual void OnDelete(SyncStatus status)
        {
        }

        /// <summary>Runs OnExpand the first time; later calls do nothing and return null.</summary>
        public AsyncStatus Expand()
        {
            if (Expanded) return null;
            Expanded = true;
            AsyncStatus status = new AsyncStatus(SnapIn);
            OnExpand(status);
            return status.Finish();
        }

        /// <summary>Runs an action of this node's ActionsPaneItems.</summary>
        public AsyncStatus InvokeAction(Action action)
        {
            return AsyncStatus.Run(SnapIn, status => OnAction(action, status));
        }

        /// <summary>The Refresh verb.</summary>
        public AsyncStatus InvokeRefresh()
        {
            return AsyncStatus.Run(SnapIn, status => OnRefresh(status));
        }

        /// <summary>The Delete verb.</summary>
        public SyncStatus InvokeDelete()
        {
            return SyncStatus.Run(SnapIn, status => OnDelete(status));
        }
    }

    public class ScopeNodeCollection : MmcCollection<ScopeNode>
    {
        private readonly ScopeNode owner;

        internal ScopeNodeCollection(ScopeNode owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, ScopeNode item)
        {
            if (item == null) throw new ArgumentNullException("item");
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }
}
