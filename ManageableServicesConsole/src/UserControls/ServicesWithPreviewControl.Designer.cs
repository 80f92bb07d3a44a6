namespace ManageableServicesConsole.UserControls
{
    partial class ServicesWithPreviewControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose ( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose ();
            }
            base.Dispose ( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ()
        {
            this.panelServices = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.workflowViewPanel1 = new WorkflowViewPanel();
            this.splitContainerData = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.textBoxColumnDescription = new System.Windows.Forms.TextBox();
            this.ColumnSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnTopic = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnCreatedDT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnUpdatedDT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnBaseAddresses = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnAuthoring = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnIsTemplate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panelServices.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainerData.Panel1.SuspendLayout();
            this.splitContainerData.Panel2.SuspendLayout();
            this.splitContainerData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelServices
            // 
            this.panelServices.Controls.Add(this.splitContainer1);
            this.panelServices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelServices.Location = new System.Drawing.Point(0,0);
            this.panelServices.Name = "panelServices";
            this.panelServices.Size = new System.Drawing.Size(751, 443);
            this.panelServices.TabIndex = 3;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.workflowViewPanel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainerData);
            this.splitContainer1.Size = new System.Drawing.Size(751, 443);
            this.splitContainer1.SplitterDistance = 317;
            this.splitContainer1.TabIndex = 0;
            // 
            // workflowViewPanel1
            // 
            this.workflowViewPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workflowViewPanel1.Location = new System.Drawing.Point(0, 0);
            this.workflowViewPanel1.Name = "workflowViewPanel1";
            this.workflowViewPanel1.Size = new System.Drawing.Size(313, 439);
            this.workflowViewPanel1.TabIndex = 0;
            // 
            // splitContainerData
            // 
            this.splitContainerData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerData.Location = new System.Drawing.Point(0, 0);
            this.splitContainerData.Name = "splitContainerData";
            this.splitContainerData.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerData.Panel1
            // 
            this.splitContainerData.Panel1.Controls.Add(this.dataGridView1);
            // 
            // splitContainerData.Panel2
            // 
            this.splitContainerData.Panel2.Controls.Add(this.textBoxColumnDescription);
            this.splitContainerData.Size = new System.Drawing.Size(426, 439);
            this.splitContainerData.SplitterDistance = 393;
            this.splitContainerData.TabIndex = 0;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnSelect,
            this.ColumnName,
            this.ColumnTopic,
            this.ColumnVersion,
            this.ColumnCreatedDT,
            this.ColumnUpdatedDT,
            this.ColumnBaseAddresses,
            this.ColumnAuthoring,
            this.ColumnIsTemplate,
            this.ColumnId});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(426, 393);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
            this.dataGridView1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseClick);
            // 
            // textBoxColumnDescription
            // 
            this.textBoxColumnDescription.BackColor = System.Drawing.SystemColors.Info;
            this.textBoxColumnDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxColumnDescription.Location = new System.Drawing.Point(0, 0);
            this.textBoxColumnDescription.Multiline = true;
            this.textBoxColumnDescription.Name = "textBoxColumnDescription";
            this.textBoxColumnDescription.ReadOnly = true;
            this.textBoxColumnDescription.Size = new System.Drawing.Size(426, 42);
            this.textBoxColumnDescription.TabIndex = 0;
            // 
            // ColumnSelect
            // 
            this.ColumnSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColumnSelect.HeaderText = "Select";
            this.ColumnSelect.MinimumWidth = 30;
            this.ColumnSelect.Name = "ColumnSelect";
            this.ColumnSelect.ReadOnly = true;
            this.ColumnSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnSelect.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.ColumnSelect.Width = 45;
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "Name";
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.Width = 200;
            // 
            // ColumnTopic
            // 
            this.ColumnTopic.HeaderText = "Topic";
            this.ColumnTopic.Name = "ColumnTopic";
            this.ColumnTopic.ReadOnly = true;
            this.ColumnTopic.Width = 150;
            // 
            // ColumnVersion
            // 
            this.ColumnVersion.HeaderText = "Version";
            this.ColumnVersion.Name = "ColumnVersion";
            this.ColumnVersion.ReadOnly = true;
            this.ColumnVersion.Width = 55;
            // 
            // ColumnCreatedDT
            // 
            this.ColumnCreatedDT.HeaderText = "CreatedDT";
            this.ColumnCreatedDT.Name = "ColumnCreatedDT";
            this.ColumnCreatedDT.ReadOnly = true;
            this.ColumnCreatedDT.Width = 120;
            // 
            // ColumnUpdatedDT
            // 
            this.ColumnUpdatedDT.HeaderText = "UpdatedDT";
            this.ColumnUpdatedDT.Name = "ColumnUpdatedDT";
            this.ColumnUpdatedDT.ReadOnly = true;
            this.ColumnUpdatedDT.Width = 120;
            // 
            // ColumnBaseAddresses
            // 
            this.ColumnBaseAddresses.HeaderText = "BaseAddresses";
            this.ColumnBaseAddresses.Name = "ColumnBaseAddresses";
            this.ColumnBaseAddresses.ReadOnly = true;
            // 
            // ColumnAuthoring
            // 
            this.ColumnAuthoring.HeaderText = "Authoring";
            this.ColumnAuthoring.Name = "ColumnAuthoring";
            this.ColumnAuthoring.ReadOnly = true;
            this.ColumnAuthoring.Width = 120;
            // 
            // ColumnIsTemplate
            // 
            this.ColumnIsTemplate.HeaderText = "IsTemplate";
            this.ColumnIsTemplate.Name = "ColumnIsTemplate";
            this.ColumnIsTemplate.ReadOnly = true;
            this.ColumnIsTemplate.Width = 80;
            // 
            // ColumnId
            // 
            this.ColumnId.HeaderText = "Id";
            this.ColumnId.MinimumWidth = 20;
            this.ColumnId.Name = "ColumnId";
            this.ColumnId.ReadOnly = true;
            this.ColumnId.Width = 250;
            // 
            // ServicesWithPreviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelServices);
            this.Name = "ServicesWithPreviewControl";
            this.Size = new System.Drawing.Size(751, 443);
            this.panelServices.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainerData.Panel1.ResumeLayout(false);
            this.splitContainerData.Panel2.ResumeLayout(false);
            this.splitContainerData.Panel2.PerformLayout();
            this.splitContainerData.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelServices;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private WorkflowViewPanel workflowViewPanel1;
        private System.Windows.Forms.SplitContainer splitContainerData;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.TextBox textBoxColumnDescription;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnSelect;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnTopic;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnCreatedDT;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnUpdatedDT;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnBaseAddresses;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnAuthoring;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnIsTemplate;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnId;
    }
}
