/*
 * The console window of the management console stand-in (Microsoft.ManagementConsole): loads the snap-in
 * type named on the command line and shows its scope tree (left), the selected node's view (a list or a
 * form view's control, with a switch between the node's view descriptions) and the actions of the node,
 * the view and the selection (right), with the status text below. It holds no logic of its own: it calls
 * SnapIn, ScopeNode and View and redraws whenever SnapIn's change counter moves.
 *   mono Microsoft.ManagementConsole.exe "Namespace.SnapInType, Assembly"
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                System.Console.Error.WriteLine("usage: Microsoft.ManagementConsole.exe \"Namespace.SnapInType, Assembly\"");
                return 2;
            }

            // The snap-in's assembly may also sit in the current folder rather than beside this program.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string name = new AssemblyName(e.Name).Name;
                foreach (string extension in new[] { ".dll", ".exe" })
                {
                    string path = Path.Combine(Environment.CurrentDirectory, name + extension);
                    if (File.Exists(path)) return Assembly.LoadFrom(path);
                }
                return null;
            };

            // The snap-in type is loaded from the name on the command line. The real MMC console
            // instead loads snap-ins that are registered on the machine and added through its Add
            // or Remove Snap-ins dialog.
            SnapIn snapIn = (SnapIn)Activator.CreateInstance(Type.GetType(args[0], true));
            Application.EnableVisualStyles();
            Application.Run(new ConsoleForm(snapIn));
            return 0;
        }
    }

    internal class ConsoleForm : Form
    {
        private readonly SnapIn snapIn;
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 260, HideSelection = false };
        private readonly Label descriptionBar = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ComboBox viewBox = new ComboBox { Dock = DockStyle.Right, Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Panel content = new Panel { Dock = DockStyle.Fill };
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, FullRowSelect = true, HideSelection = false };
        private readonly FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 220, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Timer timer = new Timer { Interval = 250 };
        private int shownChange = -1;
        private bool syncing;
        private View shownView;
        private ScopeNode shownNode;

        public ConsoleForm(SnapIn snapIn)
        {
            this.snapIn = snapIn;
            Text = "Console - " + (snapIn.RootNode == null ? snapIn.GetType().Name : snapIn.RootNode.DisplayName);
            Size = new Size(1100, 700);

            Panel top = new Panel { Dock = DockStyle.Top, Height = 26 };
            top.Controls.Add(descriptionBar);
            top.Controls.Add(viewBox);
            StatusStrip strip = new StatusStrip();
            strip.Items.Add(status);
            // Docking runs from the last control added to the first.
            Controls.Add(content);
            Controls.Add(top);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(actions);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(tree);
            Controls.Add(strip);

            tree.BeforeExpand += (sender, e) => Call(() => { ScopeNode node = e.Node.Tag as ScopeNode; if (node != null) node.Expand(); }, true);
            tree.AfterSelect += (sender, e) => Call(() => snapIn.SelectScopeNode(e.Node.Tag as ScopeNode), false);
            viewBox.SelectedIndexChanged += (sender, e) => Call(() => { if (viewBox.SelectedIndex != snapIn.CurrentViewIndex) snapIn.ShowView(viewBox.SelectedIndex); }, false);
            list.SelectedIndexChanged += (sender, e) => Call(SelectResults, false);
            list.DoubleClick += (sender, e) => Call(() =>
            {
                if (list.SelectedItems.Count == 1 && list.SelectedItems[0].Tag is ScopeNode) snapIn.SelectScopeNode((ScopeNode)list.SelectedItems[0].Tag);
            }, false);
            timer.Tick += (sender, e) => { if (shownChange != SnapIn.ChangeCount) Render(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Call(() => snapIn.SelectScopeNode(snapIn.RootNode), true);
            if (tree.Nodes.Count > 0) { syncing = true; tree.Nodes[0].Expand(); syncing = false; }
            timer.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            timer.Stop();
            if (snapIn.CurrentView != null) snapIn.CurrentView.Shutdown();
            base.OnFormClosing(e);
        }

        // Runs a call into the snap-in; an exception is shown, not fatal. The redraw waits for the
        // message loop unless asked for now, since it replaces the controls that raised the call.
        private void Call(System.Action call, bool renderNow)
        {
            if (syncing) return;
            try
            {
                call();
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                System.Console.Error.WriteLine(ex);
                MessageBox.Show(this, ex.Message, "Console", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (renderNow) Render();
            else if (IsHandleCreated) BeginInvoke((MethodInvoker)Render);
        }

        private void SelectResults()
        {
            MmcListView view = snapIn.CurrentView as MmcListView;
            if (view == null) return;
            List<ResultNode> nodes = new List<ResultNode>();
            foreach (ListViewItem item in list.SelectedItems)
                if (item.Tag is ResultNode) nodes.Add((ResultNode)item.Tag);
            view.SelectResultNodes(nodes.ToArray());
        }

        private void Render()
        {
            if (syncing) return;
            syncing = true;
            try
            {
                snapIn.CheckSelection();
                shownChange = SnapIn.ChangeCount;
                SyncTree();
                ShowView();
                FillList();
                FillActions();
                status.Text = snapIn.StatusText ?? "";
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex);
            }
            finally
            {
                syncing = false;
            }
        }

        #region Tree

        private void SyncTree()
        {
            tree.BeginUpdate();
            SyncNodes(tree.Nodes, snapIn.RootNode == null ? new ScopeNode[0] : new[] { snapIn.RootNode }, false);
            tree.EndUpdate();
            TreeNode selected = FindNode(tree.Nodes, snapIn.SelectedScopeNode);
            if (selected != null && tree.SelectedNode != selected) tree.SelectedNode = selected;
        }

        // Keeps the tree items of known nodes (and so their expanded state); a node not expanded yet gets a placeholder child.
        private static void SyncNodes(TreeNodeCollection items, IList<ScopeNode> nodes, bool placeholder)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNode item = null;
                for (int j = i; j < items.Count && item == null; j++)
                {
                    if (items[j].Tag != nodes[i]) continue;
                    item = items[j];
                    if (j != i) { items.RemoveAt(j); items.Insert(i, item); }
                }
                if (item == null) { item = new TreeNode { Tag = nodes[i] }; items.Insert(i, item); }
                string text = nodes[i].DisplayName ?? "";
                if (item.Text != text) item.Text = text;
                SyncNodes(item.Nodes, nodes[i].Children, !nodes[i].Expanded);
            }
            if (nodes.Count == 0 && placeholder && items.Count == 1 && items[0].Tag == null) return;
            while (items.Count > nodes.Count) items.RemoveAt(items.Count - 1);
            if (nodes.Count == 0 && placeholder) items.Add(new TreeNode("..."));
        }

        private static TreeNode FindNode(TreeNodeCollection items, ScopeNode node)
        {
            foreach (TreeNode item in items)
            {
                if (item.Tag == node) return item;
                TreeNode found = FindNode(item.Nodes, node);
                if (found != null) return found;
            }
            return null;
        }

        #endregion

        #region View

        private void ShowView()
        {
            View view = snapIn.CurrentView;
            if (view != shownView)
            {
                FormView oldForm = shownView as FormView;
                content.Controls.Clear();
                if (oldForm != null && oldForm.Control != null) oldForm.Control.Dispose();
                shownView = view;
                FormView form = view as FormView;
                if (form != null && form.Control != null)
                {
                    if (form.Control.Dock == DockStyle.None) form.Control.Dock = DockStyle.Fill;
                    content.Controls.Add(form.Control);
                }
                else if (view is MmcListView)
                    content.Controls.Add(list);
            }

            ScopeNode node = snapIn.SelectedScopeNode;
            if (node != shownNode || viewBox.Items.Count != (node == null ? 0 : node.ViewDescriptions.Count))
            {
                shownNode = node;
                viewBox.Items.Clear();
                if (node != null)
                    foreach (ViewDescription description in node.ViewDescriptions) viewBox.Items.Add(description.DisplayName ?? "");
            }
            viewBox.Visible = viewBox.Items.Count > 0;
            if (viewBox.SelectedIndex != snapIn.CurrentViewIndex) viewBox.SelectedIndex = snapIn.CurrentViewIndex;
            descriptionBar.Text = view == null ? "" : view.DescriptionBarText ?? "";
        }

        private void FillList()
        {
            MmcListView view = snapIn.CurrentView as MmcListView;
            if (view == null) return;
            list.BeginUpdate();
            list.Items.Clear();
            list.Columns.Clear();
            foreach (MmcListViewColumn column in view.Columns) list.Columns.Add(column.Title ?? "", column.Width);
            // Every mode shows the columns: the window has no View menu to switch a large-icon list to details.
            list.View = System.Windows.Forms.View.Details;
            list.MultiSelect = (view.Options & MmcListViewOptions.SingleSelect) == 0;
            if ((view.Options & MmcListViewOptions.ExcludeScopeNodes) == 0)
                foreach (ScopeNode child in view.ScopeNode.Children)
                    list.Items.Add(new ListViewItem(child.DisplayName ?? "") { Tag = child, ForeColor = Color.DarkBlue });
            foreach (ResultNode node in view.ResultNodes)
            {
                ListViewItem item = new ListViewItem(node.DisplayName ?? "") { Tag = node };
                foreach (string subItem in node.SubItemDisplayNames) item.SubItems.Add(subItem ?? "");
                list.Items.Add(item);
                item.Selected = view.SelectedNodes.Contains(node);
            }
            list.EndUpdate();
        }

        #endregion

        #region Actions

        private void FillActions()
        {
            actions.SuspendLayout();
            while (actions.Controls.Count > 0) actions.Controls[0].Dispose();
            ScopeNode node = snapIn.SelectedScopeNode;
            View view = snapIn.CurrentView;
            if (node != null)
            {
                AddHeader(node.DisplayName);
                foreach (ActionsPaneItem item in node.ActionsPaneItems)
                    if (item is Action) AddLink((Action)item, () => node.InvokeAction((Action)item));
                AddVerbs(node.EnabledStandardVerbs, () => node.InvokeRefresh(), () => node.InvokeDelete());
            }
            if (view != null && view.ActionsPaneItems.Count > 0)
            {
                AddHeader(view.ViewDescription.DisplayName);
                foreach (ActionsPaneItem item in view.ActionsPaneItems)
                    if (item is Action) AddLink((Action)item, () => view.InvokeAction((Action)item));
            }
            StandardVerbs verbs = view == null ? StandardVerbs.None : view.SelectionData.EnabledStandardVerbs & (StandardVerbs.Refresh | StandardVerbs.Delete);
            if (view != null && (view.SelectionData.ActionsPaneItems.Count > 0 || verbs != StandardVerbs.None))
            {
                AddHeader("Selection");
                foreach (ActionsPaneItem item in view.SelectionData.ActionsPaneItems)
                    if (item is Action) AddLink((Action)item, () => view.InvokeSelectionAction((Action)item));
                AddVerbs(verbs, () => view.InvokeRefresh(), () => view.InvokeDelete());
            }
            actions.ResumeLayout();
        }

        private void AddVerbs(StandardVerbs verbs, System.Action refresh, System.Action delete)
        {
            if ((verbs & StandardVerbs.Refresh) != 0) AddLink(new Action("Refresh", "Refresh", 0, null), refresh);
            if ((verbs & StandardVerbs.Delete) != 0) AddLink(new Action("Delete", "Delete", 0, null), delete);
        }

        private void AddHeader(string text)
        {
            actions.Controls.Add(new Label { Text = text ?? "", AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 10, 3, 3) });
        }

        private void AddLink(Action action, System.Action run)
        {
            LinkLabel link = new LinkLabel { Text = action.DisplayName ?? "", AutoSize = true, Margin = new Padding(12, 2, 3, 2) };
            link.LinkClicked += (sender, e) => Call(run, false);
            toolTip.SetToolTip(link, action.Description);
            actions.Controls.Add(link);
        }

        #endregion
    }
}
