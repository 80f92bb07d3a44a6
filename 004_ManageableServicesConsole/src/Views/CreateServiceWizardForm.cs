/*
 * The dialog behind Add New Service (a topic, or none under the Services node) and Add New Version (a topic
 * and a service name, both fixed). Finish refuses empty required fields and a version that exists, stores the
 * new service row, starting from the resources of the service picked in "Start from" (by default the last
 * version of the same service) or, for a XOML workflow service, from an empty WorkflowIntegrator named after
 * the service; ServiceInfo then describes the new row and the dialog closes with OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.ManagementConsole;

namespace ManageableServicesConsole.Views
{
    public class CreateServiceWizardForm : Form
    {
        private const string None = "(none)";
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private readonly ScopeNode _node;

        public CreateServiceWizardForm(ScopeNode node, string topic, string name)
        {
            _node = node;
            InitializeComponent();

            textBoxTopic.Text = topic ?? string.Empty;
            textBoxTopic.ReadOnly = !string.IsNullOrEmpty(topic);
            textBoxName.Text = name ?? string.Empty;
            textBoxName.ReadOnly = !string.IsNullOrEmpty(name);
            Text = string.IsNullOrEmpty(name) ? "Add New Service" : string.Format("Add New Version of '{0}'", name);
            comboBoxAuthoring.Items.AddRange(Enum.GetNames(typeof(AuthoringType)));
            comboBoxAuthoring.SelectedItem = AuthoringType.XomlWorkflowService.ToString();

            // Templates first, then the versions of this service; the last version is the default start.
            comboBoxSource.Items.Add(None);
            comboBoxSource.SelectedIndex = 0;
            foreach (Service service in Repository.Services.Where(s => s.isTemplate || (s.topic == topic && s.name == name)).OrderByDescending(s => s.isTemplate).ThenBy(s => s.version))
            {
                comboBoxSource.Items.Add(new SourceItem(service));
                if (!service.isTemplate)
                {
                    comboBoxSource.SelectedIndex = comboBoxSource.Items.Count - 1;
                    comboBoxAuthoring.SelectedItem = ((AuthoringType)service.authoring).ToString();
                    textBoxBaseAddresses.Text = service.baseAddresses;
                    textBoxDescription.Text = service.description;
                }
            }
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
                if (Repository.Services.Any(s => s.topic == topic && s.name == name && s.version == version))
                    throw new Exception(string.Format("The service '{0}' version '{1}' already exists in the topic '{2}'", name, version, topic));

                AuthoringType authoring = (AuthoringType)Enum.Parse(typeof(AuthoringType), (string)comboBoxAuthoring.SelectedItem);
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

                SourceItem source = comboBoxSource.SelectedItem as SourceItem;
                if (source != null)
                {
                    Service from = Repository.Services.First(s => s.id == source.Id);
                    service.config = Copy(from.config);
                    service.xoml = Copy(from.xoml);
                    service.rules = Copy(from.rules);
                    service.xslt = Copy(from.xslt);
                    service.wsdl = Copy(from.wsdl);
                    if (service.config != null && service.config.Element("system.serviceModel") != null && service.config.Element("system.serviceModel").Element("services") != null)
                        foreach (XElement element in service.config.Element("system.serviceModel").Element("services").Elements("service"))
                            element.SetAttributeValue("name", name);
                }
                if (service.xoml == null && authoring == AuthoringType.XomlWorkflowService)
                {
                    XNamespace ns0 = "clr-namespace:MediatorActivityLibrary;Assembly=ESB.MediatorActivityLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
                    service.xoml = new XElement(ns0 + "WorkflowIntegrator",
                        new XAttribute(XNamespace.Xmlns + "ns0", ns0.NamespaceName), new XAttribute(XNamespace.Xmlns + "x", Xaml.NamespaceName),
                        new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/workflow"));
                }
                if (service.xoml != null)
                {
                    service.xoml.SetAttributeValue(Xaml + "Name", name);
                    service.xoml.SetAttributeValue("Topic", topic);
                    service.xoml.SetAttributeValue("Version", version);
                }

                Repository.Services.InsertOnSubmit(service);
                Repository.SubmitChanges();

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
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            DialogResult = DialogResult.OK;
            Close();
            return true;
        }

        private static XElement Copy(XElement element)
        {
            return element == null ? null : new XElement(element);
        }

        private class SourceItem
        {
            public SourceItem(Service service)
            {
                Id = service.id;
                Text = string.Format("{0}{1}/{2} ({3})", service.isTemplate ? "template " : string.Empty, service.topic, service.name, service.version);
            }

            public Guid Id { get; private set; }
            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        #region Event handlers

        private void buttonFinish_Click(object sender, EventArgs e)
        {
            Finish();
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textBoxTopic = new TextBox();
            this.textBoxName = new TextBox();
            this.textBoxVersion = new TextBox();
            this.textBoxBaseAddresses = new TextBox();
            this.textBoxDescription = new TextBox();
            this.comboBoxAuthoring = new ComboBox();
            this.comboBoxSource = new ComboBox();
            this.checkBoxIsTemplate = new CheckBox();
            this.buttonFinish = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labels and fields
            // 
            Control[] fields = { textBoxTopic, textBoxName, textBoxVersion, textBoxBaseAddresses, textBoxDescription, comboBoxAuthoring, comboBoxSource };
            string[] texts = { "Topic:", "Name:", "Version:", "Base addresses:", "Description:", "Authoring type:", "Start from:" };
            string[] names = { "textBoxTopic", "textBoxName", "textBoxVersion", "textBoxBaseAddresses", "textBoxDescription", "comboBoxAuthoring", "comboBoxSource" };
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
            this.comboBoxSource.DropDownStyle = ComboBoxStyle.DropDownList;
            // 
            // checkBoxIsTemplate
            // 
            this.checkBoxIsTemplate.Location = new System.Drawing.Point(115, 208);
            this.checkBoxIsTemplate.Size = new System.Drawing.Size(200, 20);
            this.checkBoxIsTemplate.Name = "checkBoxIsTemplate";
            this.checkBoxIsTemplate.Text = "Is a template";
            this.checkBoxIsTemplate.TabIndex = 7;
            // 
            // buttonFinish
            // 
            this.buttonFinish.Location = new System.Drawing.Point(274, 240);
            this.buttonFinish.Size = new System.Drawing.Size(80, 23);
            this.buttonFinish.Name = "buttonFinish";
            this.buttonFinish.Text = "Finish";
            this.buttonFinish.TabIndex = 8;
            this.buttonFinish.Click += new EventHandler(this.buttonFinish_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(365, 240);
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.TabIndex = 9;
            // 
            // CreateServiceWizardForm
            // 
            this.AcceptButton = this.buttonFinish;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(460, 275);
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
        private ComboBox comboBoxSource;
        private CheckBox checkBoxIsTemplate;
        private Button buttonFinish;
        private Button buttonCancel;

        #endregion
    }
}
