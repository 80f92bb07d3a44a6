/*
 * The Create Package form of an application version: CreatePackage puts the application's config and the
 * resources of its domains' services (config, xoml, rules, xslt, wsdl), in the domains' and services'
 * priority order, into a package (PackageHelp), stores it in the application row and raises RaiseEventOnFinish.
 * The form lists the stored package's entries and unpacks it into a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole.UserControls
{
    public partial class ApplicationPackageUserControl : UserControl, IFormViewControl
    {
        /// <summary>
        /// Set only by Initialize; every other member reads the view through it, so Initialize must
        /// run first.
        /// </summary>
        private FormView _view = null;

        /// <summary>
        /// Raised only after a package has been stored and the list has been refreshed.
        /// </summary>
        public event EventHandler RaiseEventOnFinish;

        public ApplicationPackageUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The form view calls this once when it hosts the control, so the stored package is listed
        /// immediately.
        /// </summary>
        public void Initialize(FormView view)
        {
            _view = view;
            Dock = DockStyle.Fill;
            ShowPackage();
        }

        private Application GetApplication()
        {
            // The node's ApplicationId must be a Guid string, or new Guid throws. First throws
            // when no row has that id. Within one context, each call returns the same tracked
            // Application.
            Guid id = new Guid((_view.ScopeNode as ApplicationVersionNode).ApplicationId);
            return ((LocalRepositorySnapIn)_view.SnapIn).Repository.Applications.First(a => a.id == id);
        }

        #region Package

        /// <summary>
        /// Returns false after showing the error, with nothing stored and no event. Returns true
        /// after the new package is saved and listed, and the event is raised.
        /// </summary>
        public bool CreatePackage()
        {
            try
            {
                RepositoryDataContext repository = ((LocalRepositorySnapIn)_view.SnapIn).Repository;
                Application application = GetApplication();
                // Every entry lives under the application's folder: an application named My App
                // gives /My_App/.
                string root = "/" + Segment(application.applicationName) + "/";
                using (MemoryStream stream = new MemoryStream())
                {
                    // The package is disposed before stream.ToArray below, so its contents are
                    // written out to the stream before the bytes are copied.
                    using (Package package = PackageHelp.OpenOrCreatePackage(stream))
                    {
                        // An application without config gets no Web.config entry.
                        if (application.config != null)
                            PackageHelp.AddItemPackage(package, "text/xml", root + "Web.config", application.config.ToString());

                        // ToList finishes each query before the nested lookups run. Domains and
                        // services are read by ascending priority, the order in which they enter
                        // the package.
                        foreach (GroupOfDomain groupOfDomain in repository.GroupOfDomains.Where(g => g.applicationId == application.id).OrderBy(g => g.priority).ToList())
                        {
                            AppDomain domain = repository.AppDomains.FirstOrDefault(d => d.id == groupOfDomain.domainId);
                            // Group rows whose domain or service row is absent are skipped without
                            // a message.
                            if (domain == null)
                                continue;
                            foreach (GroupOfService groupOfService in repository.GroupOfServices.Where(g => g.appDomainId == domain.id).OrderBy(g => g.priority).ToList())
                            {
                                Service service = repository.Services.FirstOrDefault(s => s.id == groupOfService.serviceId);
                                if (service == null)
                                    continue;
                                // Domain Orders, topic Sales and version 1.0 under /My_App/ give
                                // the path /My_App/Orders/Sales/1.0/; each segment is made safe by
                                // Segment.
                                ServicePackage servicePackage = new ServicePackage()
                                {
                                    Name = Segment(service.name),
                                    Path = string.Format("{0}{1}/{2}/{3}/", root, Segment(domain.name), Segment(service.topic), Segment(service.version))
                                };
                                // Only non-null XML columns become items, so a service with just
                                // config and wsdl gets two.
                                AddItem(servicePackage, "config", service.config);
                                AddItem(servicePackage, "xoml", service.xoml);
                                AddItem(servicePackage, "rules", service.rules);
                                AddItem(servicePackage, "xslt", service.xslt);
                                AddItem(servicePackage, "wsdl", service.wsdl);
                                PackageHelp.AddServiceToPackage(package, servicePackage);
                            }
                        }
                    }
                    // Replaces any earlier package; the Binary and updatedDT are written by the
                    // single SubmitChanges that follows.
                    application.package = new System.Data.Linq.Binary(stream.ToArray());
                }
                application.updatedDT = DateTime.Now;
                repository.SubmitChanges();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Create package", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            ShowPackage();
            if (RaiseEventOnFinish != null)
                RaiseEventOnFinish(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Lists the entries of the stored package; an application without a package lists nothing.
        /// </summary>
        public List<string> ShowPackage()
        {
            List<string> entries = new List<string>();
            Application application = GetApplication();
            // With no stored package, the list stays empty.
            if (application.package != null)
                using (MemoryStream stream = new MemoryStream(application.package.ToArray()))
                    entries = PackageHelp.ListPackage(stream);
            listBoxPackage.Items.Clear();
            listBoxPackage.Items.AddRange(entries.ToArray());
            labelStatus.Text = application.package == null ? "No package stored yet." :
                string.Format("Stored package: {0} bytes, {1} entries.", application.package.Length, entries.Count);
            return entries;
        }

        public void Unpack(string folder)
        {
            Application application = GetApplication();
            // Callers catch this and show its message, as buttonUnpack_Click does.
            if (application.package == null)
                throw new Exception("There is no package stored for this application");
            using (MemoryStream stream = new MemoryStream(application.package.ToArray()))
                PackageHelp.UnZipPackage(stream, folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
        }

        private static void AddItem(ServicePackage servicePackage, string extension, XElement body)
        {
            // A null column adds no item.
            if (body != null)
                servicePackage.Add(new PackageItem() { Extension = extension, Body = body.ToString() });
        }

        private static string Segment(string name)
        {
            // Null or empty becomes _, and any character other than ASCII letters, digits,
            // underscore, dot or hyphen becomes _, so Order Service v2 gives Order_Service_v2.
            // Distinct names can give the same segment, such as a b and a_b.
            return Regex.Replace(string.IsNullOrEmpty(name) ? "_" : name, @"[^A-Za-z0-9_.\-]", "_");
        }

        #endregion

        #region Event handlers

        private void buttonCreate_Click(object sender, EventArgs e)
        {
            // The result is ignored because CreatePackage shows its own error message.
            CreatePackage();
        }

        private void buttonUnpack_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // A cancelled dialog unpacks nothing.
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                try
                {
                    Unpack(dialog.SelectedPath);
                    MessageBox.Show(string.Format("The package is unpacked into '{0}'", dialog.SelectedPath), "Unpack package", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Unpack package", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The list is added before the panel, so the top-docked panel takes its strip first and
        /// the Fill list takes the space left.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelButtons = new Panel();
            this.buttonCreate = new Button();
            this.buttonUnpack = new Button();
            this.labelStatus = new Label();
            this.listBoxPackage = new ListBox();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCreate
            // 
            this.buttonCreate.Location = new System.Drawing.Point(12, 8);
            this.buttonCreate.Size = new System.Drawing.Size(110, 23);
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Text = "Create Package";
            this.buttonCreate.TabIndex = 0;
            this.buttonCreate.Click += new EventHandler(this.buttonCreate_Click);
            // 
            // buttonUnpack
            // 
            this.buttonUnpack.Location = new System.Drawing.Point(128, 8);
            this.buttonUnpack.Size = new System.Drawing.Size(110, 23);
            this.buttonUnpack.Name = "buttonUnpack";
            this.buttonUnpack.Text = "Unpack...";
            this.buttonUnpack.TabIndex = 1;
            this.buttonUnpack.Click += new EventHandler(this.buttonUnpack_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(250, 12);
            this.labelStatus.Size = new System.Drawing.Size(400, 20);
            this.labelStatus.Name = "labelStatus";
            // 
            // panelButtons
            // 
            this.panelButtons.Dock = DockStyle.Top;
            this.panelButtons.Size = new System.Drawing.Size(660, 40);
            this.panelButtons.Controls.AddRange(new Control[] { buttonCreate, buttonUnpack, labelStatus });
            // 
            // listBoxPackage
            // 
            this.listBoxPackage.Dock = DockStyle.Fill;
            this.listBoxPackage.Name = "listBoxPackage";
            this.listBoxPackage.TabIndex = 2;
            // 
            // ApplicationPackageUserControl
            // 
            this.Controls.Add(this.listBoxPackage);
            this.Controls.Add(this.panelButtons);
            this.Name = "ApplicationPackageUserControl";
            this.Size = new System.Drawing.Size(660, 400);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Panel panelButtons;
        private Button buttonCreate;
        private Button buttonUnpack;
        private Label labelStatus;
        private ListBox listBoxPackage;

        #endregion
    }
}
