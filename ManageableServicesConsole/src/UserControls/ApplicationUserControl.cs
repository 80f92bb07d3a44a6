/*
 * The application form: the fields of one application version and its domains in start order (GroupOfDomains
 * priorities 1, 2, ...). Under the Applications node it adds an application, under an application node a new
 * version of it, under a version node it modifies that version. Save refuses empty required fields with a
 * message, stores the row and its domain links, then raises RaiseEventOnRefresh; the view answers with
 * RefreshAppList, which reloads the application nodes and selects the saved version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole.UserControls
{
    public partial class ApplicationUserControl : UserControl, IFormViewControl
    {
        /// <summary>
        /// Set by Initialize; every load, save and refresh reaches the repository and the scope
        /// node through it.
        /// </summary>
        private FormView _view = null;
        /// <summary>
        /// Guid.Empty makes Save insert a new row; otherwise it names the version row that Save
        /// updates. Save sets it after a commit, so a second press updates the row it just created.
        /// </summary>
        private Guid _applicationId = Guid.Empty;

        /// <summary>
        /// Raised by Save only after the transaction has committed; a refused field or a failed
        /// save never raises it.
        /// </summary>
        public event EventHandler RaiseEventOnRefresh;

        public ApplicationUserControl()
        {
            InitializeComponent();
        }

        public void Initialize(FormView view)
        {
            _view = view;
            Dock = DockStyle.Fill;
            LoadApplication();
        }

        #region Load and save

        /// <summary>
        /// Fills the fields from the node: nothing for a new application, the name and the last version's fields
        /// for a new version, the version itself for a modification. Its domains come first, checked, in priority order.
        /// </summary>
        public void LoadApplication()
        {
            RepositoryDataContext repository = ((LocalRepositorySnapIn)_view.SnapIn).Repository;
            Application application = null;
            // Reset first so that reloading for another node never keeps a previous version's id
            // and turns a create into an update.
            _applicationId = Guid.Empty;
            // Under an application node, the newest version by the version column's stored
            // ordering only supplies defaults: _applicationId stays empty, so saving creates a new
            // version row.
            if (_view.ScopeNode is ApplicationVersionNode)
            {
                // new Guid throws FormatException for a malformed id; if no row has the id,
                // _applicationId stays empty and the form opens in create mode.
                Guid id = new Guid((_view.ScopeNode as ApplicationVersionNode).ApplicationId);
                application = repository.Applications.FirstOrDefault(a => a.id == id);
                if (application != null)
                    _applicationId = application.id;
            }
            else if (_view.ScopeNode is ApplicationNode)
                application = repository.Applications.Where(a => a.applicationName == _view.ScopeNode.DisplayName).OrderByDescending(a => a.version).FirstOrDefault();

            textBoxName.Text = application == null ? string.Empty : application.applicationName;
            // Cleared whenever the form creates, even when a previous version filled the other
            // fields, so CheckFields makes the user type a new version.
            textBoxVersion.Text = _applicationId == Guid.Empty || application == null ? string.Empty : application.version;
            textBoxHostName.Text = application == null ? string.Empty : application.hostName;
            textBoxMachineName.Text = application == null ? Environment.MachineName : application.machineName;
            textBoxAssemblyNames.Text = application == null ? string.Empty : application.assemblyNames;
            textBoxDescription.Text = application == null ? string.Empty : application.description;
            checkBoxIisHosting.Checked = application != null && application.iisHosting;
            // Fixed under an application node so a new version keeps the application's name; under
            // a version node the name can still be edited.
            textBoxName.ReadOnly = _view.ScopeNode is ApplicationNode;
            buttonSave.Text = _applicationId == Guid.Empty ? "Create" : "Save";

            // Domain ids linked to _applicationId, in ascending priority, so the checked items at
            // the top of the list appear in start order.
            List<Guid> selected = repository.GroupOfDomains.Where(g => g.applicationId == _applicationId).OrderBy(g => g.priority).Select(g => g.domainId.Value).ToList();
            checkedListBoxDomains.Items.Clear();
            foreach (Guid id in selected)
            {
                AppDomain domain = repository.AppDomains.FirstOrDefault(d => d.id == id);
                if (domain != null)
                    checkedListBoxDomains.Items.Add(new DomainItem(domain), true);
            }
            // The unlinked domains follow unchecked, sorted by name then version. Example: links B
            // at priority 1 and A at priority 2, with C and D unlinked, give B and A checked, then
            // C and D.
            foreach (AppDomain domain in repository.AppDomains.OrderBy(d => d.name).ThenBy(d => d.version))
                if (!selected.Contains(domain.id))
                    checkedListBoxDomains.Items.Add(new DomainItem(domain), false);
        }

        /// <summary>
        /// The message for the first empty required field, or null.
        /// </summary>
        public string CheckFields()
        {
            // Whitespace alone counts as empty, and the first empty field in form order wins.
            // Assembly names and description are optional.
            if (string.IsNullOrEmpty(textBoxName.Text.Trim()))
                return "Please enter the application name";
            if (string.IsNullOrEmpty(textBoxVersion.Text.Trim()))
                return "Please enter the application version";
            if (string.IsNullOrEmpty(textBoxHostName.Text.Trim()))
                return "Please enter the host name";
            if (string.IsNullOrEmpty(textBoxMachineName.Text.Trim()))
                return "Please enter the machine name";
            return null;
        }

        public bool Save()
        {
            string error = CheckFields();
            if (error != null)
            {
                MessageBox.Show(error, "Save application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            try
            {
                RepositoryDataContext repository = ((LocalRepositorySnapIn)_view.SnapIn).Repository;
                string name = textBoxName.Text.Trim();
                string version = textBoxVersion.Text.Trim();
                Application application;
                // If SubmitChanges throws, Complete is never reached and disposing the scope rolls
                // back, so the row and its domain links change together or not at all.
                using (TransactionScope scope = new TransactionScope())
                {
                    if (_applicationId == Guid.Empty)
                    {
                        application = new Application() { id = Guid.NewGuid(), createdDT = DateTime.Now };
                        repository.Applications.InsertOnSubmit(application);
                    }
                    else
                    {
                        // First throws InvalidOperationException if the row has been deleted since
                        // the form was loaded; the catch below reports it.
                        application = repository.Applications.First(a => a.id == _applicationId);
                        application.updatedDT = DateTime.Now;
                    }
                    application.applicationName = name;
                    application.version = version;
                    application.hostName = textBoxHostName.Text.Trim();
                    application.machineName = textBoxMachineName.Text.Trim();
                    application.assemblyNames = textBoxAssemblyNames.Text.Trim();
                    application.description = textBoxDescription.Text.Trim();
                    application.iisHosting = checkBoxIisHosting.Checked;

                    Guid applicationId = application.id;
                    // Every existing link of this version is deleted and re-created from the
                    // checked items rather than compared, so priorities are renumbered without
                    // gaps.
                    repository.GroupOfDomains.DeleteAllOnSubmit(repository.GroupOfDomains.Where(g => g.applicationId == applicationId).ToList());
                    // Priorities start at 1 and follow CheckedItems, which is in list order.
                    // Example: B and A checked at the top and D checked below them give B 1, A 2,
                    // D 3; checking an item does not move it.
                    byte priority = 1;
                    foreach (DomainItem item in checkedListBoxDomains.CheckedItems)
                        repository.GroupOfDomains.InsertOnSubmit(new GroupOfDomain() { id = Guid.NewGuid(), applicationId = applicationId, domainId = item.Id, priority = priority++ });

                    repository.SubmitChanges();
                    scope.Complete();
                }
                // Kept after the commit so a second Save updates this row; the button label does
                // not change until the form is reloaded.
                _applicationId = application.id;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Save application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Raised outside the try, after the scope is disposed, so handlers see committed data
            // and an exception thrown by a handler is not reported as a failed save.
            if (RaiseEventOnRefresh != null)
                RaiseEventOnRefresh(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Reloads the application nodes and selects the version just saved.
        /// </summary>
        public void RefreshAppList()
        {
            // Climbs from the current node to its ApplicationsNode ancestor; if there is none,
            // nothing is refreshed or selected.
            ScopeNode node = _view.ScopeNode;
            while (node != null && !(node is ApplicationsNode))
                node = node.Parent;
            if (node == null)
                return;

            string name = textBoxName.Text.Trim();
            string version = textBoxVersion.Text.Trim();
            (node as ApplicationsNode).Refresh();
            // The application node is found again under the refreshed parent by the saved name; if
            // it is not there, the method stops without selecting anything.
            ApplicationNode applicationNode = SnapInHelper.GetChildNode<ApplicationNode>(node, name);
            if (applicationNode == null)
                return;
            applicationNode.Refresh();
            ApplicationVersionNode versionNode = SnapInHelper.GetChildNode<ApplicationVersionNode>(applicationNode, version);
            if (versionNode != null)
                _view.SelectScopeNode(versionNode);
        }

        /// <summary>
        /// List entry that keeps the domain's id for Save; CheckedListBox shows items through
        /// ToString, so a domain named Orders at version 1.0 appears as "Orders (1.0)".
        /// </summary>
        private class DomainItem
        {
            public DomainItem(AppDomain domain)
            {
                Id = domain.id;
                Text = string.Format("{0} ({1})", domain.name, domain.version);
            }

            public Guid Id { get; private set; }
            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        #endregion

        #region Event handlers

        private void buttonSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Rows are 28 pixels apart, with each label 3 pixels below its box; for example, row 2 has
        /// its label at y 71 and its box at y 68. Tab order runs 0 to 5 through the boxes, then 6
        /// to 8.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.labelVersion = new Label();
            this.textBoxVersion = new TextBox();
            this.labelHostName = new Label();
            this.textBoxHostName = new TextBox();
            this.labelMachineName = new Label();
            this.textBoxMachineName = new TextBox();
            this.labelAssemblyNames = new Label();
            this.textBoxAssemblyNames = new TextBox();
            this.labelDescription = new Label();
            this.textBoxDescription = new TextBox();
            this.checkBoxIisHosting = new CheckBox();
            this.labelDomains = new Label();
            this.checkedListBoxDomains = new CheckedListBox();
            this.buttonSave = new Button();
            this.SuspendLayout();
            // 
            // labels and fields
            // 
            Label[] labels = { labelName, labelVersion, labelHostName, labelMachineName, labelAssemblyNames, labelDescription };
            TextBox[] boxes = { textBoxName, textBoxVersion, textBoxHostName, textBoxMachineName, textBoxAssemblyNames, textBoxDescription };
            string[] texts = { "Application name:", "Version:", "Host name:", "Machine name:", "Assembly names:", "Description:" };
            string[] names = { "textBoxName", "textBoxVersion", "textBoxHostName", "textBoxMachineName", "textBoxAssemblyNames", "textBoxDescription" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].Location = new System.Drawing.Point(12, 15 + i * 28);
                labels[i].Size = new System.Drawing.Size(110, 20);
                labels[i].Text = texts[i];
                boxes[i].Location = new System.Drawing.Point(125, 12 + i * 28);
                boxes[i].Size = new System.Drawing.Size(320, 20);
                boxes[i].Name = names[i];
                boxes[i].TabIndex = i;
            }
            // 
            // checkBoxIisHosting
            // 
            this.checkBoxIisHosting.Location = new System.Drawing.Point(125, 180);
            this.checkBoxIisHosting.Size = new System.Drawing.Size(200, 20);
            this.checkBoxIisHosting.Name = "checkBoxIisHosting";
            this.checkBoxIisHosting.Text = "Hosted on IIS";
            this.checkBoxIisHosting.TabIndex = 6;
            // 
            // labelDomains
            // 
            this.labelDomains.Location = new System.Drawing.Point(12, 210);
            this.labelDomains.Size = new System.Drawing.Size(433, 20);
            this.labelDomains.Text = "Domains (checked ones, in start order):";
            // 
            // checkedListBoxDomains
            // 
            this.checkedListBoxDomains.Location = new System.Drawing.Point(12, 232);
            this.checkedListBoxDomains.Size = new System.Drawing.Size(433, 150);
            this.checkedListBoxDomains.Name = "checkedListBoxDomains";
            this.checkedListBoxDomains.CheckOnClick = true;
            this.checkedListBoxDomains.TabIndex = 7;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(355, 392);
            this.buttonSave.Size = new System.Drawing.Size(90, 23);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Text = "Save";
            this.buttonSave.TabIndex = 8;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // ApplicationUserControl
            // 
            this.Controls.AddRange(labels);
            this.Controls.AddRange(boxes);
            this.Controls.AddRange(new Control[] { checkBoxIisHosting, labelDomains, checkedListBoxDomains, buttonSave });
            this.Name = "ApplicationUserControl";
            this.Size = new System.Drawing.Size(560, 430);
            this.ResumeLayout(false);
        }

        private Label labelName;
        private TextBox textBoxName;
        private Label labelVersion;
        private TextBox textBoxVersion;
        private Label labelHostName;
        private TextBox textBoxHostName;
        private Label labelMachineName;
        private TextBox textBoxMachineName;
        private Label labelAssemblyNames;
        private TextBox textBoxAssemblyNames;
        private Label labelDescription;
        private TextBox textBoxDescription;
        private CheckBox checkBoxIisHosting;
        private Label labelDomains;
        private CheckedListBox checkedListBoxDomains;
        private Button buttonSave;

        #endregion
    }
}
