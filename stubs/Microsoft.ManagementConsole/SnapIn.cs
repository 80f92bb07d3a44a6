/*
 * Stand-in for the snap-in side of the management console API (Microsoft.ManagementConsole): the snap-in
 * that owns the scope tree and plays the console's part (selected node, its current view, status text),
 * the attributes and installer a snap-in class carries, and the change counter the window polls.
 * Tests drive it without a window: SelectScopeNode, ShowView, then the Invoke* methods of nodes and views.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration.Install;

namespace Microsoft.ManagementConsole
{
    public class SnapIn
    {
        private ScopeNode rootNode;
        private int viewIndex = -1;

        // Bumped by every change of the tree, views, actions or status; the window redraws when it moves.
        internal static int ChangeCount;

        internal static void Touch()
        {
            ChangeCount++;
        }

        public ScopeNode RootNode
        {
            get { return rootNode; }
            set
            {
                if (rootNode != null) rootNode.snapIn = null;
                rootNode = value;
                if (rootNode != null) rootNode.snapIn = this;
                Touch();
            }
        }

        public ScopeNode SelectedScopeNode { get; private set; }

        public View CurrentView { get; private set; }

        public int CurrentViewIndex { get { return viewIndex; } }

        public string StatusText { get; private set; }

        internal void SetStatus(string text)
        {
            StatusText = text;
            Touch();
        }

        /// <summary>Selects a node as the console does: expands it once, then shows its default view.</summary>
        public void SelectScopeNode(ScopeNode node)
        {
            if (node == null || node == SelectedScopeNode) return;
            CloseView();
            SelectedScopeNode = node;
            node.Expand();
            ShowView(node.ViewDescriptions.DefaultIndex);
        }

        /// <summary>Replaces the selected node's view by the one its ViewDescriptions[index] describes.</summary>
        public void ShowView(int index)
        {
            CloseView();
            ScopeNode node = SelectedScopeNode;
            if (node == null || index < 0 || index >= node.ViewDescriptions.Count) return;
            ViewDescription description = node.ViewDescriptions[index];
            View view = (View)Activator.CreateInstance(description.ViewType);
            viewIndex = index;
            CurrentView = view;
            Touch();
            view.Initialize(node, description);
        }

        private void CloseView()
        {
            View view = CurrentView;
            CurrentView = null;
            viewIndex = -1;
            if (view != null) view.Shutdown();
            Touch();
        }

        /// <summary>After a delete or reload took the selected node out of the tree, selects its nearest ancestor still in it.</summary>
        internal void CheckSelection()
        {
            ScopeNode node = SelectedScopeNode;
            while (node != null && !IsInTree(node)) node = node.Parent;
            if (node != SelectedScopeNode)
            {
                CloseView();
                SelectedScopeNode = null;
                SelectScopeNode(node ?? RootNode);
            }
        }

        private bool IsInTree(ScopeNode node)
        {
            for (; node.Parent != null; node = node.Parent)
                if (!node.Parent.Children.Contains(node)) return false;
            return node == rootNode;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string snapInId)
        {
            SnapInId = snapInId;
        }

        public string SnapInId { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Registration installer base; this console loads a snap-in by its type name and needs no registration.</summary>
    [RunInstaller(false)]
    public class SnapInInstaller : Installer
    {
    }

    /// <summary>A list whose changes tell the window to redraw; subclasses watch insertions and removals.</summary>
    public class MmcCollection<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            SnapIn.Touch();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            SnapIn.Touch();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            SnapIn.Touch();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            SnapIn.Touch();
        }
    }
}
