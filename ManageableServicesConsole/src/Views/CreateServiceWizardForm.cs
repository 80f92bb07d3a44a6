/*
 * The dialog behind Add New Service (a topic, or none under the Services node) and Add New Version (a topic
 * and a service name, both fixed). Finish refuses empty required fields, stores the new service row, for a
 * XOML workflow service with an empty WorkflowIntegrator named after the service; ServiceInfo then describes
 * the new row and the dialog closes with OK.
 */
using System;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.ManagementConsole;

namespace ManageableServicesConsole.Views
{
    public class CreateServiceWizardForm : Form
    {
        /// <summary>
        /// Used for the xmlns:x declaration and the x:Name attribute of a new workflow.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Used only to reach the snap-in's repository.
        /// </summary>
        private readonly ScopeNode _node;

        /// <summary>
        /// A null or empty topic or name leaves that box editable; a given one fixes it. Example:
        /// topic Billing and name Invoice make both boxes read-only and title the dialog "Add New
        /// Version of 'Invoice'".
        /// </summary>
        public CreateServiceWizardForm(ScopeNode node, string topic, string name)
        {
            _node = node;
            InitializeComponent();

            textBoxTopic.Text = topic ?? string.Empty;
            textBoxTopic.ReadOnly = !string.IsNullOrEmpty(topic);
            textBoxName.Text = name ?? string.Empty;
            textBoxName.ReadOnly = !string.IsNullOrEmpty(name);
            Text = string.IsNullOrEmpty(name) ? "Add New Service" : string.Format("Add New Version of '{0}'", name);
            // The combo lists the enum's names, and Finish parses the chosen name back;
            // XomlWorkflowService is preselected and the list cannot be typed into, so a selection
            // always exists.
            comboBoxAuthoring.Items.AddRange(Enum.GetNames(typeof(AuthoringType)));
            comboBoxAuthoring.SelectedItem = AuthoringType.XomlWorkflowService.ToString();
        }

        /// <summary>
        /// The new service once Finish has stored it.
        /// </summary>
        public ServiceInfo ServiceInfo { get; private set; }

        private RepositoryDataContext Repository
        {
            get { return ((LocalRepositorySnapIn)_node.SnapIn).Repository; }
        }

        /// <summary>
        /// The message for the first empty required field, or null.
        /// </summary>
        public string CheckFields()
        {
            // Whitespace alone counts as empty; base addresses and description are optional.
            if (string.IsNullOrEmpty(textBoxTopic.Text.Trim()))
                return "Please enter the topic";
            if (string.IsNullOrEmpty(textBoxName.Text.Trim()))
                return "Please enter the service name";
            if (string.IsNullOrEmpty(textBoxVersion.Text.Trim()))
                return "Please enter the version";
            return null;
        }

        public bool Finish()
        {
            string error = CheckFields();
            if (error != null)
            {
                MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            try
            {
                string topic = textBoxTopic.Text.Trim(), name = textBoxName.Text.Trim(), version = textBoxVersion.Text.Trim();

                AuthoringType authoring = (AuthoringType)Enum.Parse(typeof(AuthoringType), (string)comboBoxAuthoring.SelectedItem);
                // The authoring type is stored as its byte value; updatedDT is left unset on a new
                // row.
                Service service = new Service()
                {
                    id = Guid.NewGuid(),
                    topic = topic,
                    name = name,
                    version = version,
                    baseAddresses = textBoxBaseAddresses.Text.Trim(),
                    description = textBoxDescription.Text.Trim(),
                    authoring = (byte)authoring,
                    isTemplate = checkBoxIsTemplate.Checked,
                    createdDT = DateTime.Now
                };

                if (authoring == AuthoringType.XomlWorkflowService)
                {
                    XNamespace ns0 = "clr-namespace:MediatorActivityLibrary;Assembly=ESB.MediatorActivityLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
                    // Declares the ns0 and x prefixes and the workflow default namespace on the
                    // root. Example: name Invoice, topic Billing and version 1.0 give a
                    // WorkflowIntegrator element with x:Name "Invoice", Topic "Billing" and
                    // Version "1.0" and no children. Other authoring types get no xoml.
                    service.xoml = new XElement(ns0 + "WorkflowIntegrator",
                        new XAttribute(XNamespace.Xmlns + "ns0", ns0.NamespaceName), new XAttribute(XNamespace.Xmlns + "x", Xaml.NamespaceName),
                        new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/workflow"),
                        new XAttribute(Xaml + "Name", name), new XAttribute("Topic", topic), new XAttribute("Version", version));
                }

                // A single insert, submitted without a transaction scope.
                Repository.Services.InsertOnSubmit(service);
                Repository.SubmitChanges();

                // Set only after SubmitChanges succeeds, so it stays null when the dialog is
                // cancelled or the save fails; UpdatedDT is empty because the row has never been
                // updated.
                ServiceInfo = new ServiceInfo()
                {
                    Id = service.id.ToString(),
                    Name = service.name,
                    Topic = service.topic,
                    Version = service.version,
                    BaseAddresses = service.baseAddresses,
                    CreatedDT = Convert.ToString(service.createdDT),
                    UpdatedDT = string.Empty,
                    AuthoringType = authoring,
                    Description = service.description,
                    IsTemplate = service.isTemplate
                };
            }
            catch (Exception ex)
            {
                // The dialog stays open so the user can correct the fields and press Finish again.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Setting DialogResult before Close lets the caller of ShowDialog see OK.
            DialogResult = DialogResult.OK;
            Close();
            return true;
        }

        #region Event handlers

        private void buttonFinish_Click(object sender, EventArgs e)
        {
            Finish();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Labels are created in the loop and not kept in fields. Finish is the AcceptButton and
        /// Cancel is the CancelButton with DialogResult Cancel, so Enter runs Finish and Esc closes
        /// the dialog without storing anything.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxTopic = new TextBox();
            this.textBoxName = new TextBox();
            this.textBoxVersion = new TextBox();
            this.textBoxBaseAddresses = new TextBox();
            this.textBoxDescription = new TextBox();
            this.comboBoxAuthoring = new ComboBox();
            this.checkBoxIsTemplate = new CheckBox();
            this.buttonFinish = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labels and fields
            // 
            Control[] fields = { textBoxTopic, textBoxName, textBoxVersion, textBoxBaseAddresses, textBoxDescription, comboBoxAuthoring };
            string[] texts = { "Topic:", "Name:", "Version:", "Base addresses:", "Description:", "Authoring type:" };
            string[] names = { "textBoxTopic", "textBoxName", "textBoxVersion", "textBoxBaseAddresses", "textBoxDescription", "comboBoxAuthoring" };
            for (int i = 0; i < fields.Length; i++)
            {
                Label label = new Label();
                label.Location = new System.Drawing.Point(12, 15 + i * 28);
                label.Size = new System.Drawing.Size(100, 20);
                label.Text = texts[i];
                this.Controls.Add(label);
                fields[i].Location = new System.Drawing.Point(115, 12 + i * 28);
                fields[i].Size = new System.Drawing.Size(330, 20);
                fields[i].Name = names[i];
                fields[i].TabIndex = i;
                this.Controls.Add(fields[i]);
            }
            this.comboBoxAuthoring.DropDownStyle = ComboBoxStyle.DropDownList;
            // 
            // checkBoxIsTemplate
            // 
            this.checkBoxIsTemplate.Location = new System.Drawing.Point(115, 180);
            this.checkBoxIsTemplate.Size = new System.Drawing.Size(200, 20);
            this.checkBoxIsTemplate.Name = "checkBoxIsTemplate";
            this.checkBoxIsTemplate.Text = "Is a template";
            this.checkBoxIsTemplate.TabIndex = 6;
            // 
            // buttonFinish
            // 
            this.buttonFinish.Location = new System.Drawing.Point(274, 212);
            this.buttonFinish.Size = new System.Drawing.Size(80, 23);
            this.buttonFinish.Name = "buttonFinish";
            this.buttonFinish.Text = "Finish";
            this.buttonFinish.TabIndex = 7;
            this.buttonFinish.Click += new EventHandler(this.buttonFinish_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(365, 212);
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.TabIndex = 8;
            // 
            // CreateServiceWizardForm
            // 
            this.AcceptButton = this.buttonFinish;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(460, 247);
            this.Controls.AddRange(new Control[] { checkBoxIsTemplate, buttonFinish, buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateServiceWizardForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        private TextBox textBoxTopic;
        private TextBox textBoxName;
        private TextBox textBoxVersion;
        private TextBox textBoxBaseAddresses;
        private TextBox textBoxDescription;
        private ComboBox comboBoxAuthoring;
        private CheckBox checkBoxIsTemplate;
        private Button buttonFinish;
        private Button buttonCancel;

        #endregion
    }
}
