/*
 * The domain form: the fields of one domain version and its services, picked in a ServicesWithPreviewControl
 * (which previews the current row's workflow). Under the Domains node it adds a domain, under a domain node a
 * new version of it, under a domain version node it modifies that version. The services keep their priorities:
 * those already in the domain keep their order, newly picked ones follow in the grid's order (GroupOfServices
 * priorities 1, 2, ...). Save refuses empty required fields with a message, then raises RaiseEventOnFinish.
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
    public partial class DomainUserControl : UserControl, IFormViewControl
    {
        /// <summary>
        /// Both the combo's items and the list that LoadDomain checks a stored trace level against.
        /// </summary>
        public static readonly string[] TraceLevels = { "Off", "Critical", "Error", "Warning", "Information", "Verbose", "ActivityTracing", "All" };

        private FormView _view = null;
        /// <summary>
        /// Guid.Empty makes Save insert a new domain row; otherwise it names the version row that
        /// Save updates. Only LoadDomain sets it.
        /// </summary>
        private Guid _domainId = Guid.Empty;

        public event EventHandler RaiseEventOnFinish;

        public DomainUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The services control is initialized before LoadDomain, which fills it.
        /// </summary>
        public void Initialize(FormView view)
        {
            _view = view;
            Dock = DockStyle.Fill;
            servicesWithPreviewControl.Initialize(view);
            LoadDomain();
        }

        #region Load and save

        public void LoadDomain()
        {
            RepositoryDataContext repository = ((LocalRepositorySnapIn)_view.SnapIn).Repository;
            AppDomain domain = null;
            // Reset so that reloading for another node never turns a create into an update.
            _domainId = Guid.Empty;
            // A version node selects that exact row by its id string. Under a domain node, the
            // newest version by the version column's stored ordering only supplies defaults, and
            // _domainId stays empty, so Save creates a new version.
            if (_view.ScopeNode is DomainVersionNode)
            {
                Guid id = new Guid((_view.ScopeNode as DomainVersionNode).DomainId);
                domain = repository.AppDomains.FirstOrDefault(d => d.id == id);
                if (domain != null)
                    _domainId = domain.id;
            }
            else if (_view.ScopeNode is DomainNode)
                domain = repository.AppDomains.Where(d => d.name == _view.ScopeNode.DisplayName).OrderByDescending(d => d.version).FirstOrDefault();

            textBoxName.Text = domain == null ? string.Empty : domain.name;
            // Cleared whenever the form creates, so CheckFields makes the user type a new version.
            textBoxVersion.Text = _domainId == Guid.Empty || domain == null ? string.Empty : domain.version;
            textBoxDescription.Text = domain == null ? string.Empty : domain.description;
            checkBoxLogMalformedMessages.Checked = domain != null && domain.logMalformedMessages;
            checkBoxLogMessagesAtServiceLevel.Checked = domain != null && domain.logMessagesAtServiceLevel;
            checkBoxLogMessagesAtTransportLevel.Checked = domain != null && domain.logMessagesAtTransportLevel;
            // A stored level outside TraceLevels, or a missing row, falls back to "Off", so the
            // combo always has a selection; for example, a stored "Debug" shows as "Off" and is
            // saved as "Off" unless changed.
            comboBoxTraceLevel.SelectedItem = domain == null || !TraceLevels.Contains(domain.traceLevel) ? "Off" : domain.traceLevel;
            // Fixed under a domain node so a new version keeps the domain's name.
            textBoxName.ReadOnly = _view.ScopeNode is DomainNode;
            buttonSave.Text = _domainId == Guid.Empty ? "Create" : "Save";

            // Only an existing version passes its id to the services control; a new domain or
            // version starts from the plain list.
            if (_domainId == Guid.Empty)
                servicesWithPreviewControl.LoadServices();
            else
                servicesWithPreviewControl.LoadServicesAndSelect(_domainId);
        }

        /// <summary>
        /// The message for the first empty required field, or null.
        /// </summary>
        public string CheckFields()
        {
            // Whitespace alone counts as empty, and the description is optional. The combo is a
            // drop-down list, so the trace level can only be missing when nothing is selected.
            if (string.IsNullOrEmpty(textBoxName.Text.Trim()))
                return "Please enter the domain name";
            if (string.IsNullOrEmpty(textBoxVersion.Text.Trim()))
                return "Please enter the domain version";
            if (comboBoxTraceLevel.SelectedItem == null)
                return "Please select the trace level";
            return null;
        }

        public bool Save()
        {
            string error = CheckFields();
            if (error != null)
            {
                MessageBox.Show(error, "Save domain", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            try
            {
                RepositoryDataContext repository = ((LocalRepositorySnapIn)_view.SnapIn).Repository;
                string name = textBoxName.Text.Trim();
                string version = textBoxVersion.Text.Trim();
                // If SubmitChanges throws, Complete is never reached and the scope rolls back the
                // domain row and its service links together.
                using (TransactionScope scope = new TransactionScope())
                {
                    AppDomain domain;
                    if (_domainId == Guid.Empty)
                    {
                        domain = new AppDomain() { id = Guid.NewGuid(), createdDT = DateTime.Now };
                        repository.AppDomains.InsertOnSubmit(domain);
                    }
                    else
                    {
                        // First throws InvalidOperationException if the row was deleted since
                        // loading; the catch below reports it.
                        domain = repository.AppDomains.First(d => d.id == _domainId);
                        domain.updatedDT = DateTime.Now;
                    }
                    domain.name = name;
                    domain.version = version;
                    domain.description = textBoxDescription.Text.Trim();
                    domain.logMalformedMessages = checkBoxLogMalformedMessages.Checked;
                    domain.logMessagesAtServiceLevel = checkBoxLogMessagesAtServiceLevel.Checked;
                    domain.logMessagesAtTransportLevel = checkBoxLogMessagesAtTransportLevel.Checked;
                    // The combo holds only TraceLevels strings, so the cast yields one of them.
                    domain.traceLevel = (string)comboBoxTraceLevel.SelectedItem;

                    // The services already in the domain keep their order; the newly picked ones follow.
                    Guid domainId = domain.id;
                    // The domain's current links in ascending priority; all of them are deleted
                    // below, whether or not their services are still picked.
                    List<GroupOfService> groups = repository.GroupOfServices.Where(g => g.appDomainId == domainId).OrderBy(g => g.priority).ToList();
                    // The services control returns ids as strings; a malformed one makes new Guid
                    // throw FormatException, which the catch below reports.
                    List<Guid> picked = servicesWithPreviewControl.SelectedServices().Select(id => new Guid(id)).ToList();
                    List<Guid> ordered = groups.Where(g => picked.Contains(g.serviceId.Value)).Select(g => g.serviceId.Value).ToList();
                    // Example: current links S1 1, S2 2, S3 3 and picked S4, S3, S1 give S1, S3,
                    // then S4; S2 is dropped and the new priorities are 1, 2, 3.
                    ordered.AddRange(picked.Where(id => !ordered.Contains(id)));

                    repository.GroupOfServices.DeleteAllOnSubmit(groups);
                    // Priorities restart at 1 on every save, so they have no gaps.
                    byte priority = 1;
                    foreach (Guid serviceId in ordered)
                        repository.GroupOfServices.InsertOnSubmit(new GroupOfService() { id = Guid.NewGuid(), appDomainId = domainId, serviceId = serviceId, priority = priority++ });

                    repository.SubmitChanges();
                    scope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Returns false without raising RaiseEventOnFinish; the inner exception's message
                // is preferred when there is one.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Save domain", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (RaiseEventOnFinish != null)
                RaiseEventOnFinish(this, new EventArgs());
            return true;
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
        /// The trace level combo is a drop-down list filled from TraceLevels, so no typed value can
        /// be chosen. The grid is added before the top-docked panel, so the panel is docked first
        /// and the grid fills only the space below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.labelVersion = new Label();
            this.textBoxVersion = new TextBox();
            this.labelDescription = new Label();
            this.textBoxDescription = new TextBox();
            this.labelTraceLevel = new Label();
            this.comboBoxTraceLevel = new ComboBox();
            this.checkBoxLogMalformedMessages = new CheckBox();
            this.checkBoxLogMessagesAtServiceLevel = new CheckBox();
            this.checkBoxLogMessagesAtTransportLevel = new CheckBox();
            this.buttonSave = new Button();
            this.panelFields = new Panel();
            this.servicesWithPreviewControl = new ServicesWithPreviewControl();
            this.panelFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // labels and fields
            // 
            Label[] labels = { labelName, labelVersion, labelDescription, labelTraceLevel };
            Control[] fields = { textBoxName, textBoxVersion, textBoxDescription, comboBoxTraceLevel };
            string[] texts = { "Domain name:", "Version:", "Description:", "Trace level:" };
            string[] names = { "textBoxName", "textBoxVersion", "textBoxDescription", "comboBoxTraceLevel" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].Location = new System.Drawing.Point(12, 15 + i * 28);
                labels[i].Size = new System.Drawing.Size(90, 20);
                labels[i].Text = texts[i];
                fields[i].Location = new System.Drawing.Point(105, 12 + i * 28);
                fields[i].Size = new System.Drawing.Size(300, 20);
                fields[i].Name = names[i];
                fields[i].TabIndex = i;
            }
            this.comboBoxTraceLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxTraceLevel.Items.AddRange(TraceLevels);
            // 
            // log check boxes
            // 
            CheckBox[] checks = { checkBoxLogMalformedMessages, checkBoxLogMessagesAtServiceLevel, checkBoxLogMessagesAtTransportLevel };
            string[] checkTexts = { "Log malformed messages", "Log messages at service level", "Log messages at transport level" };
            string[] checkNames = { "checkBoxLogMalformedMessages", "checkBoxLogMessagesAtServiceLevel", "checkBoxLogMessagesAtTransportLevel" };
            for (int i = 0; i < checks.Length; i++)
            {
                checks[i].Location = new System.Drawing.Point(420, 12 + i * 28);
                checks[i].Size = new System.Drawing.Size(220, 20);
                checks[i].Text = checkTexts[i];
                checks[i].Name = checkNames[i];
                checks[i].TabIndex = 4 + i;
            }
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(420, 96);
            this.buttonSave.Size = new System.Drawing.Size(90, 23);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Text = "Save";
            this.buttonSave.TabIndex = 7;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // panelFields
            // 
            this.panelFields.Dock = DockStyle.Top;
            this.panelFields.Size = new System.Drawing.Size(751, 128);
            this.panelFields.Name = "panelFields";
            this.panelFields.Controls.AddRange(labels);
            this.panelFields.Controls.AddRange(fields);
            this.panelFields.Controls.AddRange(checks);
            this.panelFields.Controls.Add(this.buttonSave);
            // 
            // servicesWithPreviewControl
            // 
            this.servicesWithPreviewControl.Dock = DockStyle.Fill;
            this.servicesWithPreviewControl.Name = "servicesWithPreviewControl";
            this.servicesWithPreviewControl.TabIndex = 8;
            // 
            // DomainUserControl
            // 
            this.Controls.Add(this.servicesWithPreviewControl);
            this.Controls.Add(this.panelFields);
            this.Name = "DomainUserControl";
            this.Size = new System.Drawing.Size(751, 571);
            this.panelFields.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Label labelName;
        private TextBox textBoxName;
        private Label labelVersion;
        private TextBox textBoxVersion;
        private Label labelDescription;
        private TextBox textBoxDescription;
        private Label labelTraceLevel;
        private ComboBox comboBoxTraceLevel;
        private CheckBox checkBoxLogMalformedMessages;
        private CheckBox checkBoxLogMessagesAtServiceLevel;
        private CheckBox checkBoxLogMessagesAtTransportLevel;
        private Button buttonSave;
        private Panel panelFields;
        private ServicesWithPreviewControl servicesWithPreviewControl;

        #endregion
    }
}
