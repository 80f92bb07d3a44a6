/*
 * Modal dialog built around an XpathUserControl. The caller passes the current XPath and
 * namespaces in and shows the form. After an OK result it reads XPath and Namespaces back; these
 * come straight from the control, so they reflect the user's edits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MediatorActivityLibrary.UserControls;

namespace MediatorActivityLibrary.Forms
{
    /// <summary>
    /// Dialog that edits an XPath and its namespaces, trying it on the XML document the user pastes into the XmlDocument page.
    /// </summary>
    public class XPathForm : Form
    {
        private XpathUserControl xpathUserControl1;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public XPathForm(string xpath, Dictionary<string, string> namespaces)
        {
            InitializeComponent();

            // Subscribing before Namespaces and XPath are assigned lets any status the control
            // raises while they are set reach the label.
            this.xpathUserControl1.RaiseEventOnStatus += (object sender, StatusEventArgs args) =>
            {
                this.labelStatus.Text = args.Status;
            };
            this.xpathUserControl1.Namespaces = namespaces;
            this.xpathUserControl1.XPath = xpath;
        }

        public string XPath
        {
            get { return this.xpathUserControl1.XPath; }
        }

        public Dictionary<string, string> Namespaces
        {
            get { return this.xpathUserControl1.Namespaces; }
        }

        private void InitializeComponent()
        {
            this.xpathUserControl1 = new MediatorActivityLibrary.UserControls.XpathUserControl();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // xpathUserControl1
            // 
            this.xpathUserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpathUserControl1.Name = "xpathUserControl1";
            this.xpathUserControl1.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.labelStatus);
            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(555, 36);
            this.panelButtons.TabIndex = 1;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatus.Location = new System.Drawing.Point(6, 11);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(380, 16);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(393, 6);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(474, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            // 
            // XPathForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(555, 429);
            this.Controls.Add(this.xpathUserControl1);
            this.Controls.Add(this.panelButtons);
            this.Name = "XPathForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "XPath Editor";
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
