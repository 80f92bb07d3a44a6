/*
 * Hosts an XML tree view and a namespace grid so a user can write and try XPath expressions
 * against a loaded document. Selecting a tree node copies that node's XPath into a read-only box,
 * and double-clicking that box copies it into the editable input. Edits, Enter and double-clicks
 * in the input send the expression, with the grid's prefix mappings, to FindXmlNode. Each attempt
 * reports "OK" or an error message through RaiseEventOnStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel.Dispatcher;
using ESB;

namespace MediatorActivityLibrary.UserControls
{
    public class XpathUserControl : UserControl
    {
        private System.Windows.Forms.TabPage tabPageNamespaces;
        private System.Windows.Forms.TabPage tabPageXmlDocument;
        private System.Windows.Forms.TabControl tabControlXPath;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBoxXPathInput;
        private System.Windows.Forms.TextBox textBoxXPathGenerator;
        private System.Windows.Forms.DataGridView dataGridViewNamespaces;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPrefix;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnNamespace;
        private MediatorActivityLibrary.UserControls.XmlNotepadPanelControl xmlNotepadPanelControl1;
        private System.Windows.Forms.ContextMenuStrip datagridContextMenu;
        private System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;

        /// <summary>
        /// Raised after every non-empty evaluation, whether it succeeds or fails.
        /// </summary>
        public delegate void StatusEventHandler(object sender, StatusEventArgs args);
        public event StatusEventHandler RaiseEventOnStatus;

        public XpathUserControl()
        {
            InitializeComponent();

            // This runs after InitializeComponent, because the notepad control only exists once
            // that call has created it.
            xmlNotepadPanelControl1.XmlNotepadForm.ExpandAll();
            xmlNotepadPanelControl1.XmlNotepadForm.XmlTreeView.SelectionChanged +=
            (object source, EventArgs args) =>
            {
                textBoxXPathGenerator.Text = xmlNotepadPanelControl1.XmlNotepadForm.XPathSelectedNode;
            };
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabPageNamespaces = new System.Windows.Forms.TabPage();
            this.dataGridViewNamespaces = new System.Windows.Forms.DataGridView();
            this.ColumnPrefix = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnNamespace = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.datagridContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabPageXmlDocument = new System.Windows.Forms.TabPage();
            this.xmlNotepadPanelControl1 = new MediatorActivityLibrary.UserControls.XmlNotepadPanelControl();
            this.tabControlXPath = new System.Windows.Forms.TabControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBoxXPathInput = new System.Windows.Forms.TextBox();
            this.textBoxXPathGenerator = new System.Windows.Forms.TextBox();
            this.tabPageNamespaces.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewNamespaces)).BeginInit();
            this.datagridContextMenu.SuspendLayout();
            this.tabPageXmlDocument.SuspendLayout();
            this.tabControlXPath.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPageNamespaces
            // 
            this.tabPageNamespaces.Controls.Add(this.dataGridViewNamespaces);
            this.tabPageNamespaces.Location = new System.Drawing.Point(4, 22);
            this.tabPageNamespaces.Name = "tabPageNamespaces";
            this.tabPageNamespaces.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageNamespaces.Size = new System.Drawing.Size(547, 309);
            this.tabPageNamespaces.TabIndex = 1;
            this.tabPageNamespaces.Text = "Namespaces";
            this.tabPageNamespaces.UseVisualStyleBackColor = true;
            // 
            // dataGridViewNamespaces
            // 
            this.dataGridViewNamespaces.AllowDrop = true;
            this.dataGridViewNamespaces.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewNamespaces.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnPrefix,
            this.ColumnNamespace});
            this.dataGridViewNamespaces.ContextMenuStrip = this.datagridContextMenu;
            this.dataGridViewNamespaces.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewNamespaces.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewNamespaces.Name = "dataGridViewNamespaces";
            this.dataGridViewNamespaces.RowHeadersVisible = false;
            this.dataGridViewNamespaces.Size = new System.Drawing.Size(541, 303);
            this.dataGridViewNamespaces.TabIndex = 0;
            // 
            // ColumnPrefix
            // 
            this.ColumnPrefix.HeaderText = "Prefix";
            this.ColumnPrefix.Name = "ColumnPrefix";
            this.ColumnPrefix.Width = 50;
            // 
            // ColumnNamespace
            // 
            this.ColumnNamespace.HeaderText = "Namespace";
            this.ColumnNamespace.Name = "ColumnNamespace";
            this.ColumnNamespace.Width = 900;
            // 
            // datagridContextMenu
            // 
            this.datagridContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearAllToolStripMenuItem});
            this.datagridContextMenu.Name = "datagridContextMenu";
            this.datagridContextMenu.Size = new System.Drawing.Size(116, 26);
            // 
            // clearAllToolStripMenuItem
            // 
            this.clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            this.clearAllToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
            this.clearAllToolStripMenuItem.Text = "ClearAll";
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.clearAllToolStripMenuItem_Click);
            // 
            // tabPageXmlDocument
            // 
            this.tabPageXmlDocument.Controls.Add(this.xmlNotepadPanelControl1);
            this.tabPageXmlDocument.Location = new System.Drawing.Point(4, 22);
            this.tabPageXmlDocument.Name = "tabPageXmlDocument";
            this.tabPageXmlDocument.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageXmlDocument.Size = new System.Drawing.Size(547, 309);
            this.tabPageXmlDocument.TabIndex = 0;
            this.tabPageXmlDocument.Text = "XmlDocument";
            this.tabPageXmlDocument.UseVisualStyleBackColor = true;
            // 
            // xmlNotepadPanelControl1
            // 
            this.xmlNotepadPanelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlNotepadPanelControl1.Location = new System.Drawing.Point(3, 3);
            this.xmlNotepadPanelControl1.Name = "xmlNotepadPanelControl1";
            this.xmlNotepadPanelControl1.Size = new System.Drawing.Size(541, 303);
            this.xmlNotepadPanelControl1.TabIndex = 0;
            // 
            // tabControlXPath
            // 
            this.tabControlXPath.AllowDrop = true;
            this.tabControlXPath.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControlXPath.Controls.Add(this.tabPageXmlDocument);
            this.tabControlXPath.Controls.Add(this.tabPageNamespaces);
            this.tabControlXPath.Location = new System.Drawing.Point(0, 0);
            this.tabControlXPath.Name = "tabControlXPath";
            this.tabControlXPath.SelectedIndex = 0;
            this.tabControlXPath.Size = new System.Drawing.Size(555, 335);
            this.tabControlXPath.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.textBoxXPathInput);
            this.panel1.Controls.Add(this.textBoxXPathGenerator);
            this.panel1.Location = new System.Drawing.Point(0, 334);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(555, 59);
            this.panel1.TabIndex = 2;
            // 
            // textBoxXPathInput
            // 
            this.textBoxXPathInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxXPathInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxXPathInput.ForeColor = System.Drawing.Color.Blue;
            this.textBoxXPathInput.Location = new System.Drawing.Point(6, 33);
            this.textBoxXPathInput.Name = "textBoxXPathInput";
            this.textBoxXPathInput.Size = new System.Drawing.Size(539, 20);
            this.textBoxXPathInput.TabIndex = 0;
            this.textBoxXPathInput.DoubleClick += new System.EventHandler(this.textBoxXPathInput_DoubleClick);
            this.textBoxXPathInput.TextChanged += new System.EventHandler(this.textBoxXPathInput_TextChanged);
            this.textBoxXPathInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxXPathInput_KeyPress);
            // 
            // textBoxXPathGenerator
            // 
            this.textBoxXPathGenerator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxXPathGenerator.BackColor = System.Drawing.SystemColors.Info;
            this.textBoxXPathGenerator.Location = new System.Drawing.Point(6, 7);
            this.textBoxXPathGenerator.Name = "textBoxXPathGenerator";
            this.textBoxXPathGenerator.ReadOnly = true;
            this.textBoxXPathGenerator.Size = new System.Drawing.Size(539, 20);
            this.textBoxXPathGenerator.TabIndex = 0;
            this.textBoxXPathGenerator.DoubleClick += new System.EventHandler(this.textBoxXPathGenerator_DoubleClick);
            this.textBoxXPathGenerator.MouseLeave += new System.EventHandler(this.textBoxXPathGenerator_MouseLeave);
            this.textBoxXPathGenerator.MouseHover += new System.EventHandler(this.textBoxXPathGenerator_MouseHover);
            this.textBoxXPathGenerator.MouseEnter += new System.EventHandler(this.textBoxXPathGenerator_MouseEnter);
            // 
            // XpathUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabControlXPath);
            this.Name = "XpathUserControl";
            this.Size = new System.Drawing.Size(555, 393);
            this.tabPageNamespaces.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewNamespaces)).EndInit();
            this.datagridContextMenu.ResumeLayout(false);
            this.tabPageXmlDocument.ResumeLayout(false);
            this.tabControlXPath.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A handle that is only being recreated belongs to a control that stays alive, so cleanup
        /// runs only on the final destroy.
        /// </summary>
        protected override void DestroyHandle()
        {
            if (!this.RecreatingHandle)
                Cleanup();
            base.DestroyHandle();
        }

        /// <summary>
        /// The document is cleared before the notepad form is disposed, so the clear still has a
        /// live form to act on.
        /// </summary>
        public void Cleanup()
        {
            this.ClearXmlDocument();
            this.xmlNotepadPanelControl1.XmlNotepadForm.Dispose();
        }

        public void ClearXmlDocument()
        {
            this.xmlNotepadPanelControl1.XmlNotepadForm.ClearXmlDocument();
        }

        /// <summary>
        /// Only the getter trims. Setting a value raises TextChanged and so evaluates the new
        /// expression at once.
        /// </summary>
        public string XPath
        {
            get { return this.textBoxXPathInput.Text.Trim(); }
            set { this.textBoxXPathInput.Text = value; }
        }

        public string XmlDocument
        {
            get { return this.xmlNotepadPanelControl1.XmlNotepadForm.GetCurrentXmlDocument; }
            set { this.xmlNotepadPanelControl1.XmlNotepadForm.LoadXmlDocument(value); }
        }

        /// <summary>
        /// Rows with an empty prefix or namespace are skipped, which also skips the grid's blank
        /// new-entry row. If a prefix appears twice, the later row wins. The setter ignores null
        /// and keeps the current rows.
        /// </summary>
        public Dictionary<string, string> Namespaces
        {
            get
            {
                Dictionary<string, string> namespaces = new Dictionary<string, string>();
                foreach (System.Windows.Forms.DataGridViewRow row in this.dataGridViewNamespaces.Rows)
                {
                    string Key = (string)row.Cells[0].Value;
                    string Value = (string)row.Cells[1].Value;
                    if (string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(Value))
                    {
                        continue;
                    }
                    namespaces[Key] = Value;
                }
                return namespaces;
            }
            set
            {
                if (value != null)
                {
                    this.dataGridViewNamespaces.Rows.Clear();
                    foreach (KeyValuePair<string, string> kvp in value)
                    {
                        this.dataGridViewNamespaces.Rows.Add(new object[] { kvp.Key, kvp.Value });
                    }
                }
            }
        }

        private void clearAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.dataGridViewNamespaces.Rows.Clear();
        }

        /// <summary>
        /// Copying the text into the input raises its TextChanged, so the generated XPath is
        /// evaluated straight away.
        /// </summary>
        private void textBoxXPathGenerator_DoubleClick(object sender, EventArgs e)
        {
            this.textBoxXPathInput.Text = this.textBoxXPathGenerator.Text;
        }

        /// <summary>
        /// Evaluation runs on every edit, so a half-typed expression usually reports an error until
        /// it is complete.
        /// </summary>
        private void textBoxXPathInput_TextChanged(object sender, EventArgs e)
        {
            this.FindXmlNode(this.textBoxXPathInput.Text);
        }

        /// <summary>
        /// These handlers set the cursor on the whole user control, not just the text box.
        /// </summary>
        private void textBoxXPathGenerator_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void textBoxXPathGenerator_MouseHover(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void textBoxXPathGenerator_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void textBoxXPathInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                // When part of the input is selected, only that part is evaluated, so a
                // sub-expression can be tried on its own.
                this.FindXmlNode(this.textBoxXPathInput.SelectionLength > 0 ? this.textBoxXPathInput.SelectedText : this.textBoxXPathInput.Text);
            }
        }

        private void textBoxXPathInput_DoubleClick(object sender, EventArgs e)
        {
            this.FindXmlNode(this.textBoxXPathInput.Text);
        }

        /// <summary>
        /// Empty input returns without raising a status event.
        /// </summary>
        private void FindXmlNode(string xpath)
        {
            if (!string.IsNullOrEmpty(xpath))
            {
                string status = string.Empty;

                try
                {
                    // The namespace rows are read again on each call, so grid edits take effect on
                    // the next evaluation.
                    XPathMessageContextExtensions xpathContext = new XPathMessageContextExtensions();

                    foreach (System.Windows.Forms.DataGridViewRow row in this.dataGridViewNamespaces.Rows)
                    {
                        string Key = (string)row.Cells[0].Value;
                        string Value = (string)row.Cells[1].Value;
                        if (string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(Value))
                        {
                            continue;
                        }
                        xpathContext.AddNamespace(Key, Value);
                    }

                    // With a document loaded, the expression selects a node in the tree. Without
                    // one, building an XPathMessageFilter still compiles it, so a syntax error
                    // surfaces as an exception.
                    if (!string.IsNullOrEmpty(this.XmlDocument))
                    {
                        this.xmlNotepadPanelControl1.XmlNotepadForm.XPathSelectNode(xpath, xpathContext);
                    }
                    else
                    {
                        // Tests the XPath entry by building a filter from it
                        XPathMessageFilter xpathFilter = new XPathMessageFilter(xpath, xpathContext);
                    }

                    status = "OK";
                }
                catch(Exception exc)
                {
                    // The inner exception's message is preferred when there is one. For example, a
                    // compile error wrapped by the filter reports the inner cause.
                    status = exc.InnerException != null ? exc.InnerException.Message : exc.Message;
                    // On failure, the notepad's node selection is called with nulls before the
                    // status is reported.
                    this.xmlNotepadPanelControl1.XmlNotepadForm.XPathSelectNode(null, null);
                }
                finally
                {
                    // Because this sits in the finally block, the status event is raised for both
                    // success and failure.
                    if (this.RaiseEventOnStatus != null)
                    {
                        this.RaiseEventOnStatus(this, new StatusEventArgs() { Status = status });
                    }
                }
            }
        }
    }
}
