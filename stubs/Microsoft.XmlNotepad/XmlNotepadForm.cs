/*
 * Stands in for XML Notepad's main window (Microsoft.XmlNotepad.XmlNotepadForm), which this machine lacks.
 * A plain Form: the document's tree on the left, its editable text on the right. The text is the current
 * document; whenever it parses, the tree is rebuilt from it. A node is selected by XPath, and the selected
 * node's XPath is given back.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.XmlNotepad
{
    /// <summary>
    /// The XML tree: each tree node's Tag holds its XmlNode.
    /// </summary>
    public class XmlTreeView : TreeView
    {
        public event EventHandler SelectionChanged;

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }
    }

    public class XmlNotepadForm : Form
    {
        private SplitContainer _split = new SplitContainer();
        private XmlTreeView _tree = new XmlTreeView();
        private TextBox _text = new TextBox();
        private XmlDocument _doc = null;

        public XmlNotepadForm()
        {
            Text = "XML Notepad";
            Size = new System.Drawing.Size(640, 400);
            _tree.Dock = DockStyle.Fill;
            _tree.HideSelection = false;
            _text.Dock = DockStyle.Fill;
            _text.Multiline = true;
            _text.ScrollBars = ScrollBars.Both;
            _text.WordWrap = false;
            _text.TextChanged += (s, e) => Parse();
            _split.Dock = DockStyle.Fill;
            _split.Panel1.Controls.Add(_tree);
            _split.Panel2.Controls.Add(_text);
            Controls.Add(_split);
        }

        /// <summary>
        /// Mono's modal dialogs disable every other open Form, this one too when it sits inside the dialog.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            if (!TopLevel && !Enabled) Enabled = true;
            base.OnEnabledChanged(e);
        }

        public XmlTreeView XmlTreeView
        {
            get { return _tree; }
        }

        public int ResizerPosition
        {
            get { return _split.SplitterDistance; }
            set { if (value > 0) _split.SplitterDistance = value; }
        }

        /// <summary>
        /// The current XML text, edits included.
        /// </summary>
        public string GetCurrentXmlDocument
        {
            get { return _text.Text; }
        }

        public void LoadXmlDocument(string xml)
        {
            _text.Text = xml ?? string.Empty;
        }

        public void ClearXmlDocument()
        {
            _text.Text = string.Empty;
        }

        public void ExpandAll()
        {
            _tree.ExpandAll();
        }

        /// <summary>
        /// Selects the tree node of the first node the XPath finds; a null XPath or no match clears the selection.
        /// An invalid XPath throws.
        /// </summary>
        public void XPathSelectNode(string xpath, XmlNamespaceManager namespaces)
        {
            XmlNode found = null;
            if (!string.IsNullOrEmpty(xpath) && _doc != null)
            {
                found = namespaces != null ? _doc.SelectSingleNode(xpath, namespaces) : _doc.SelectSingleNode(xpath);
            }
            TreeNode node = null;
            for (XmlNode n = found; n != null && node == null; n = n is XmlAttribute ? ((XmlAttribute)n).OwnerElement : n.ParentNode)
            {
                node = Find(_tree.Nodes, n);
            }
            _tree.SelectedNode = node;
        }

        /// <summary>
        /// The XPath of the selected node, or an empty string when nothing is selected.
        /// </summary>
        public string XPathSelectedNode
        {
            get
            {
                XmlNode node = _tree.SelectedNode != null ? _tree.SelectedNode.Tag as XmlNode : null;
                StringBuilder path = new StringBuilder();
                for (; node != null && !(node is XmlDocument); node = node is XmlAttribute ? ((XmlAttribute)node).OwnerElement : node.ParentNode)
                {
                    path.Insert(0, "/" + Step(node));
                }
                return path.ToString();
            }
        }

        private static string Step(XmlNode node)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Attribute:
                    return "@" + node.Name;
                case XmlNodeType.Element:
                    string name = node.NamespaceURI.Length > 0 && node.Prefix.Length == 0 ? "*[local-name()='" + node.LocalName + "']" : node.Name;
                    int index = 1, count = 0;
                    foreach (XmlNode sibling in node.ParentNode.ChildNodes)
                    {
                        if (sibling.NodeType == XmlNodeType.Element && sibling.LocalName == node.LocalName && sibling.NamespaceURI == node.NamespaceURI)
                        {
                            count++;
                            if (sibling == node) index = count;
                        }
                    }
                    return count > 1 ? name + "[" + index + "]" : name;
                case XmlNodeType.Comment:
                    return "comment()";
                default:
                    return "text()";
            }
        }

        private void Parse()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                if (_text.Text.Trim().Length > 0) doc.LoadXml(_text.Text);
            }
            catch (XmlException)
            {
                return;
            }
            _doc = doc;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            Add(_tree.Nodes, doc.DocumentElement);
            _tree.EndUpdate();
        }

        private static void Add(TreeNodeCollection nodes, XmlNode node)
        {
            if (node == null) return;
            string label;
            switch (node.NodeType)
            {
                case XmlNodeType.Element: label = node.Name; break;
                case XmlNodeType.Attribute: label = "@" + node.Name + " = " + node.Value; break;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA: label = node.Value; break;
                case XmlNodeType.Comment: label = "<!--" + node.Value + "-->"; break;
                default: return;
            }
            TreeNode treeNode = nodes.Add(label);
            treeNode.Tag = node;
            if (node.NodeType != XmlNodeType.Element) return;
            foreach (XmlAttribute attribute in node.Attributes) Add(treeNode.Nodes, attribute);
            foreach (XmlNode child in node.ChildNodes) Add(treeNode.Nodes, child);
        }

        private static TreeNode Find(TreeNodeCollection nodes, XmlNode node)
        {
            foreach (TreeNode treeNode in nodes)
            {
                if (treeNode.Tag == node) return treeNode;
                TreeNode found = Find(treeNode.Nodes, node);
                if (found != null) return found;
            }
            return null;
        }
    }
}
