/*
 * Drives the console's form views and controls the way its window does: select a scope node, show
 * a view, fill controls found by name, then save or run a node or view action. These cover the
 * application and domain editors, the package builder, the XML editors for config, mediators, WSDL
 * and endpoints, and the create-service wizard. Rows are seeded directly into the snap-in's
 * repository, and each outcome is read back through a fresh data context on the same connection
 * string. Actions that raise dialogs run under Answer. Its handler can fill and finish the wizard
 * or the mediator dialog instead of pressing the given button. The captions collected in boxes
 * show which dialogs appeared. The XML editors are reached through the notepad form hosted by the
 * current form view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ManageableServicesConsole;
using ManageableServicesConsole.ApplicationModel;
using ManageableServicesConsole.Views;
using Microsoft.ManagementConsole;
using Microsoft.XmlNotepad;
using Xunit;
using Action = Microsoft.ManagementConsole.Action;
using Application = ManageableServicesConsole.Application;
using Domain = ManageableServicesConsole.AppDomain;

namespace ESB.Tests
{
    // The console's form views, controls and wizard, driven as its window does (select a node, show a view, fill the
    // control, run the node's or view's action) on a repository folder of their own that the snap-in seeds.
    [Collection("Console")] // one console test at a time: their dialogs share the process's open forms
    public class ConsoleViewsTests : ConsoleTestBase
    {
        #region Helpers

        // The wizard's part in the dialog handler: fill it and finish.
        private static Func<Form, bool> Wizard(System.Action<Form> fill)
        {
            // The handler claims only the wizard. Returning false lets Answer press its button on
            // any other dialog. Returning true after Finish keeps Answer from setting a
            // DialogResult on the wizard.
            return form =>
            {
                if (!(form is CreateServiceWizardForm)) return false;
                // fill runs before Finish, so whatever it sets is what Finish checks and stores.
                fill(form);
                ((CreateServiceWizardForm)form).Finish();
                return true;
            };
        }

        private RepositoryDataContext Fresh()
        {
            // A new context reads the stored rows rather than the objects the seeding context
            // still tracks.
            return new RepositoryDataContext(repository.Connection.ConnectionString);
        }

        private T Node<T>() where T : ScopeNode
        {
            // Throws unless the root has exactly one child of type T.
            return snapIn.RootNode.Children.OfType<T>().Single();
        }

        private static ScopeNode Child(ScopeNode parent, string name)
        {
            // Children is read after Expand; Single throws if no child or several children carry
            // the name.
            parent.Expand();
            return parent.Children.Single(n => n.DisplayName == name);
        }

        private static ScopeNode Walk(ScopeNode node, params string[] names)
        {
            // Descends one level per name: "Web", "1.0", "config" reaches the config node of
            // version 1.0 of Web. With no names it returns the start node.
            foreach (string name in names)
                node = Child(node, name);
            return node;
        }

        private static T Find<T>(Control control, string name) where T : Control
        {
            // Searches all nested controls. Single throws unless exactly one control has the name,
            // and the cast throws if that control is not a T.
            return (T)control.Controls.Find(name, true).Single();
        }

        private static void Set(Control control, string name, string text)
        {
            Find<Control>(control, name).Text = text;
        }

        private static Action Act(ScopeNode node, string tag)
        {
            // Uses First, so if several actions share the tag, the earliest one is taken.
            return node.ActionsPaneItems.OfType<Action>().First(a => (string)a.Tag == tag);
        }

        private XmlNotepadForm Notepad()
        {
            // Requires the current view to be a FormView hosting an XmlNotepadPanelControl; the
            // casts throw otherwise.
            return ((MediatorActivityLibrary.UserControls.XmlNotepadPanelControl)((FormView)snapIn.CurrentView).Control).XmlNotepadForm;
        }

        private Application AddApplication(string name, string version, bool iisHosting, params Domain[] domains)
        {
            // iisHosting comes from the caller. The tests that walk to a version's config node
            // pass true.
            Application application = new Application { id = Guid.NewGuid(), applicationName = name, hostName = name + "Host", version = version, machineName = "m", assemblyNames = "", description = "", iisHosting = iisHosting, createdDT = DateTime.Now };
            repository.Applications.InsertOnSubmit(application);
            // Domains are linked by priority in argument order, starting at 1.
            for (int i = 0; i < domains.Length; i++)
                repository.GroupOfDomains.InsertOnSubmit(new GroupOfDomain { id = Guid.NewGuid(), applicationId = application.id, domainId = domains[i].id, priority = (byte)(i + 1) });
            repository.SubmitChanges();
            return application;
        }

        private Domain AddDomain(string name, string version, params Service[] services)
        {
            // Every seeded domain starts with trace level "Off".
            Domain domain = new Domain { id = Guid.NewGuid(), name = name, version = version, traceLevel = "Off", createdDT = DateTime.Now };
            repository.AppDomains.InsertOnSubmit(domain);
            for (int i = 0; i < services.Length; i++)
                repository.GroupOfServices.InsertOnSubmit(new GroupOfService { id = Guid.NewGuid(), appDomainId = domain.id, serviceId = services[i].id, priority = (byte)(i + 1) });
            repository.SubmitChanges();
            return domain;
        }

        private Service AddService(string topic, string name, string version, bool withConfig = true)
        {
            // With withConfig, the config has one service endpoint named "in" on basicHttpBinding.
            // Without it, config stays null, which the config test uses to get the template.
            Service service = new Service { id = Guid.NewGuid(), topic = topic, name = name, version = version, authoring = (byte)AuthoringType.Service, createdDT = DateTime.Now,
                config = withConfig ? XElement.Parse(string.Format("<configuration><system.serviceModel><services><service name='{0}'><endpoint name='in' address='' binding='basicHttpBinding' contract='ESB.IGenericContract'/></service></services><client/><bindings/></system.serviceModel></configuration>", name)) : null };
            repository.Services.InsertOnSubmit(service);
            repository.SubmitChanges();
            return service;
        }

        private static Guid[] Ordered(IEnumerable<GroupOfService> groups)
        {
            // Returns the service ids in ascending priority. Value throws if a link has no service
            // id.
            return groups.OrderBy(g => g.priority).Select(g => g.serviceId.Value).ToArray();
        }

        #endregion

        [Fact] // job 2
        public void AddAndModifyApplicationSaveFieldsAndDomainsInOrderAndRefuseEmptyFields()
        {
            Domain back = AddDomain("Back", "1.0"), front = AddDomain("Front", "1.0");
            snapIn.SelectScopeNode(Node<ApplicationsNode>());
            ApplicationControl control = (ApplicationControl)Assert.IsType<ApplicationFormView>(snapIn.CurrentView).Control;

            // Saving with empty fields is refused and opens one box, answered OK.
            Assert.False(Answer(DialogResult.OK, () => control.Save()));
            Assert.Equal("Save application", boxes.Single());
            // CheckFields reports the name first while the name is still empty.
            Assert.Equal("Please enter the application name", control.CheckFields());

            Set(control, "textBoxName", "Orders");
            Set(control, "textBoxVersion", "1.0");
            Set(control, "textBoxHostName", "web1");
            CheckedListBox domains = Find<CheckedListBox>(control, "checkedListBoxDomains"); // Back, Front
            // Both domains are checked in list order, so their link priorities follow that order:
            // Back 1, Front 2.
            domains.SetItemChecked(0, true);
            domains.SetItemChecked(1, true);
            Assert.True(control.Save());

            Application saved = Fresh().Applications.Single();
            Assert.Equal(new object[] { "Orders", "1.0", "web1" }, new object[] { saved.applicationName, saved.version, saved.hostName });
            Assert.Equal(new Guid?[] { back.id, front.id }, Fresh().GroupOfDomains.OrderBy(g => g.priority).Select(g => g.domainId).ToArray());
            // A successful save selects the new version node, whose children show each linked
            // domain as "name (version)".
            ApplicationVersionNode versionNode = Assert.IsType<ApplicationVersionNode>(snapIn.SelectedScopeNode);
            Assert.Equal(new[] { "Back (1.0)", "Front (1.0)" }, versionNode.Children.Select(n => n.DisplayName));

            snapIn.ShowView(1); // Modify Application
            control = (ApplicationControl)((FormView)snapIn.CurrentView).Control;
            Assert.Equal("web1", Find<TextBox>(control, "textBoxHostName").Text);
            domains = Find<CheckedListBox>(control, "checkedListBoxDomains");
            // The modify view restores the checked domains from the stored links.
            Assert.Equal(new[] { "Back (1.0)", "Front (1.0)" }, domains.CheckedItems.Cast<object>().Select(o => o.ToString()));
            Set(control, "textBoxDescription", "changed");
            // Unchecking Back removes its link on save, leaving Front as the only link.
            domains.SetItemChecked(0, false);
            Assert.True(control.Save());
            Assert.Equal("changed", Fresh().Applications.Single().description);
            Assert.Equal(new Guid?[] { front.id }, Fresh().GroupOfDomains.Select(g => g.domainId).ToArray());
        }

        [Fact] // job 4
        public void ApplicationConfigLoadsTheTemplateWhenEmptySavesAndReloads()
        {
            Application application = AddApplication("Web", "1.0", true);
            ScopeNode config = Walk(Node<ApplicationsNode>(), "Web", "1.0", "config");
            snapIn.SelectScopeNode(config);
            Assert.IsType<ApplicationConfigFormView>(snapIn.CurrentView);
            // With no stored config, the editor loads a template, recognised here by its
            // behaviorExtensions content.
            Assert.Contains("behaviorExtensions", Notepad().GetCurrentXmlDocument);

            Notepad().LoadXmlDocument("<configuration><appSettings/></configuration>");
            // Yes confirms the save. IsCompleted shows the action finished before InvokeAction
            // returned.
            Assert.True(Answer(DialogResult.Yes, () => config.InvokeAction(Act(config, "SaveConfig"))).IsCompleted);
            Assert.NotNull(Fresh().Applications.Single().config.Element("appSettings"));

            Notepad().LoadXmlDocument("<other/>");
            // Reloading replaces the unsaved document with the stored config.
            Answer(DialogResult.Yes, () => config.InvokeAction(Act(config, "ReloadConfig")));
            Assert.Contains("<appSettings", Notepad().GetCurrentXmlDocument);
        }

        [Fact] // job 5
        public void CreatePackageStoresListsAndUnpacksTheApplicationAndItsServices()
        {
            Service service = AddService("Orders", "Order", "1.0");
            Application application = AddApplication("Web", "1.0", true, AddDomain("Front", "1.0", service));
            // The config is set on the tracked application and written by the next SubmitChanges.
            application.config = XElement.Parse("<configuration><appSettings/></configuration>");
            repository.SubmitChanges();

            snapIn.SelectScopeNode(Walk(Node<ApplicationsNode>(), "Web", "1.0"));
            snapIn.ShowView(2); // Create Package
            ApplicationPackageControl control = (ApplicationPackageControl)((FormView)snapIn.CurrentView).Control;
            // Before any package exists, ShowPackage lists no entries.
            Assert.Empty(control.ShowPackage());
            Assert.True(control.CreatePackage());

            // The built package is stored on the application row.
            Assert.NotNull(Fresh().Applications.Single().package);
            List<string> entries = control.ShowPackage();
            Assert.Contains("Web/Web.config", entries);
            // Entry paths nest application, domain, topic and version, ending in the service name
            // plus ".config".
            Assert.Contains("Web/Front/Orders/1.0/Order.config", entries);

            string target = Path.Combine(folder, "unpacked");
            control.Unpack(target);
            // The unpacked service config matches the stored one exactly.
            Assert.Equal(service.config.ToString(), XElement.Load(Path.Combine(target, "Web/Front/Orders/1.0/Order.config")).ToString());
        }

        [Fact] // job 6
        public void DomainsOfAnApplicationVersionListShowSelectedAndChangePriority()
        {
            Domain a = AddDomain("A", "1.0"), b = AddDomain("B", "1.0");
            AddApplication("Web", "1.0", true, a, b); // IIS-hosted: the version's config node comes before its domains
            ApplicationVersionNode version = (ApplicationVersionNode)Walk(Node<ApplicationsNode>(), "Web", "1.0");
            snapIn.SelectScopeNode(version);
            DomainsListView list = Assert.IsType<DomainsListView>(snapIn.CurrentView);
            // The list shows the domains in priority order.
            Assert.Equal(new[] { "A", "B" }, list.ResultNodes.Select(r => r.DisplayName));

            // The second row is B, the lowest priority.
            list.SelectResultNodes(list.ResultNodes[1]);
            list.InvokeSelectionAction(list.SelectionData.ActionsPaneItems.OfType<Action>().Single(x => (string)x.Tag == "ShowSelected"));
            DomainVersionNode node = Assert.IsType<DomainVersionNode>(snapIn.SelectedScopeNode);
            Assert.Equal(b.id.ToString(), node.DomainId);
            Assert.DoesNotContain(node.ActionsPaneItems.OfType<Action>(), x => (string)x.Tag == "PriorityDownDomain"); // the last

            // Moving B up swaps the two priorities.
            node.InvokeAction(Act(node, "PriorityUpDomain"));
            Assert.Equal(new Guid?[] { b.id, a.id }, Fresh().GroupOfDomains.OrderBy(g => g.priority).Select(g => g.domainId).ToArray());
            // The version's children follow the new order, with config still ahead of the domains.
            Assert.Equal(new[] { "config", "B (1.0)", "A (1.0)" }, version.Children.Select(n => n.DisplayName));

            // After the swap, index 1 is B, now the first domain.
            ScopeNode first = version.Children[1];
            first.Expand();
            // The first domain has no move-up action.
            Assert.DoesNotContain(first.ActionsPaneItems.OfType<Action>(), x => (string)x.Tag == "PriorityUpDomain");
            // Moving it down restores the original order.
            first.InvokeAction(Act(first, "PriorityDownDomain"));
            Assert.Equal(new Guid?[] { a.id, b.id }, Fresh().GroupOfDomains.OrderBy(g => g.priority).Select(g => g.domainId).ToArray());
        }

        [Fact] // job 8
        public void AddDomainAddVersionAndModifyDomainSaveFieldsAndServicesWithPriorities()
        {
            Service s1 = AddService("T", "S1", "1.0"), s2 = AddService("T", "S2", "1.0");
            DomainsNode domains = Node<DomainsNode>();
            snapIn.SelectScopeNode(domains);
            snapIn.ShowView(1); // Add New Domain
            DomainControl control = (DomainControl)((FormView)snapIn.CurrentView).Control;
            // Saving an empty domain form is refused with a box answered OK.
            Assert.False(Answer(DialogResult.OK, () => control.Save()));
            Assert.Equal("Please enter the domain name", control.CheckFields());

            Set(control, "textBoxName", "Front");
            Set(control, "textBoxVersion", "1.0");
            Find<ComboBox>(control, "comboBoxTraceLevel").SelectedItem = "Warning";
            Find<CheckBox>(control, "checkBoxLogMalformedMessages").Checked = true;
            DataGridView grid = Find<DataGridView>(control, "dataGridView1");
            // Every offered service is selected.
            foreach (DataGridViewRow row in grid.Rows)
                row.Cells["ColumnSelect"].Value = true;
            // The displayed row order is captured, since the saved priorities must follow it
            // rather than the order the services were added.
            Guid[] gridOrder = grid.Rows.Cast<DataGridViewRow>().Select(r => new Guid((string)r.Cells["ColumnId"].Value)).ToArray();
            Assert.True(control.Save());

            Domain front = Fresh().AppDomains.Single();
            Assert.Equal(new object[] { "Front", "1.0", "Warning", true }, new object[] { front.name, front.version, front.traceLevel, front.logMalformedMessages });
            Assert.Equal(gridOrder, Ordered(Fresh().GroupOfServices.Where(g => g.appDomainId == front.id)));
            // The new domain's name appears under the domains node.
            Assert.Contains("Front", domains.Children.Select(n => n.DisplayName));

            // Add New Version: the name is kept; only services in no domain are offered.
            Service s3 = AddService("T", "S3", "1.0"), s4 = AddService("T", "S4", "1.0");
            snapIn.SelectScopeNode(Child(domains, "Front"));
            snapIn.ShowView(1);
            control = (DomainControl)((FormView)snapIn.CurrentView).Control;
            // A new version keeps the selected name node's name.
            Assert.Equal("Front", Find<TextBox>(control, "textBoxName").Text);
            Set(control, "textBoxVersion", "2.0");
            grid = Find<DataGridView>(control, "dataGridView1");
            // S1 and S2 already belong to Front 1.0, so only S3 and S4 are offered. The names are
            // sorted because the grid order is not fixed.
            Assert.Equal(new[] { "S3", "S4" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["ColumnName"].Value).OrderBy(n => n));
            grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["ColumnName"].Value == "S3").Cells["ColumnSelect"].Value = true;
            Assert.True(control.Save());
            Domain front2 = Fresh().AppDomains.Single(d => d.version == "2.0");
            // Only the checked S3 is linked to the new version.
            Assert.Equal(new[] { s3.id }, Ordered(Fresh().GroupOfServices.Where(g => g.appDomainId == front2.id)));

            // Modify Domain: its services are checked; unchecking one and picking another keeps the order, the new one last.
            snapIn.SelectScopeNode(Walk(domains, "Front", "1.0"));
            snapIn.ShowView(1);
            control = (DomainControl)((FormView)snapIn.CurrentView).Control;
            grid = Find<DataGridView>(control, "dataGridView1");
            // Finds the select cell of the row showing that service name.
            Func<string, DataGridViewCell> select = name => grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["ColumnName"].Value == name).Cells["ColumnSelect"];
            Assert.True((bool)select("S1").Value);
            Assert.False((bool)select("S4").Value);
            // S3 is missing because it already belongs to Front 2.0.
            Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["ColumnName"].Value == "S3");
            // Unchecks whichever service was first in the grid. The remaining one moves to the
            // top, and S4, checked next, goes after it.
            select(gridOrder[0] == s1.id ? "S1" : "S2").Value = false;
            select("S4").Value = true;
            Set(control, "textBoxDescription", "edge");
            Assert.True(control.Save());
            Assert.Equal(new[] { gridOrder[1], s4.id }, Ordered(Fresh().GroupOfServices.Where(g => g.appDomainId == front.id)));
            Assert.Equal("edge", Fresh().AppDomains.Single(d => d.id == front.id).description);
        }

        [Fact] // job 10
        public void ServicesOfADomainVersionListAndChangePriority()
        {
            Service s1 = AddService("T", "S1", "1.0"), s2 = AddService("T", "S2", "1.0");
            // S1 gets priority 1 and S2 priority 2.
            Domain domain = AddDomain("Front", "1.0", s1, s2);
            DomainVersionNode version = (DomainVersionNode)Walk(Node<DomainsNode>(), "Front", "1.0");
            snapIn.SelectScopeNode(version);
            ServicesListView list = Assert.IsType<ServicesListView>(snapIn.CurrentView);
            Assert.Equal(new[] { "S1", "S2" }, list.ResultNodes.Select(r => r.DisplayName));

            // Children[1] is S2, the lower priority.
            ScopeNode second = version.Children[1];
            second.Expand();
            // Moving S2 up swaps the priorities, and the open list follows at once.
            Assert.True(second.InvokeAction(Act(second, "PriorityUpService")).IsCompleted);
            Assert.Equal(new[] { s2.id, s1.id }, Ordered(Fresh().GroupOfServices));
            Assert.Equal(new[] { "S2", "S1" }, list.ResultNodes.Select(r => r.DisplayName));

            // After the swap, the first child is S2, so moving it down puts S1 back first.
            ScopeNode first = version.Children[0];
            first.Expand();
            first.InvokeAction(Act(first, "PriorityDownService"));
            Assert.Equal(new[] { s1.id, s2.id }, Ordered(Fresh().GroupOfServices));
        }

        [Fact] // job 12
        public void AddNewServiceAndAddNewVersionStoreTheServiceAndShowItsConfig()
        {
            AddService("Orders", "Order", "1.0");
            ServicesNode services = Node<ServicesNode>();
            TopicNode topic = (TopicNode)Child(services, "Orders");
            snapIn.SelectScopeNode(topic);

            // The wizard is built directly to check its refusal without opening it.
            CreateServiceWizardForm refused = new CreateServiceWizardForm(topic, "Orders", null);
            Assert.Equal("Please enter the service name", refused.CheckFields());
            // Finish with an empty name is refused and opens a box, answered OK.
            Assert.False(Answer(DialogResult.OK, () => refused.Finish()));

            // AddNewService opens the wizard. The handler sets name, version and authoring, then
            // finishes it.
            Answer(DialogResult.OK, () => topic.InvokeAction(Act(topic, "AddNewService")), Wizard(form =>
            {
                Set(form, "textBoxName", "Invoice");
                Set(form, "textBoxVersion", "1.0");
                Find<ComboBox>(form, "comboBoxAuthoring").SelectedItem = "Service";
            }));
            Service added = Fresh().Services.Single(s => s.name == "Invoice");
            Assert.Equal(new object[] { "Orders", "1.0", (byte)AuthoringType.Service }, new object[] { added.topic, added.version, added.authoring });
            // After the add, the new service's config node is selected and its config view shown.
            Assert.IsType<ConfigNode>(snapIn.SelectedScopeNode);
            Assert.Equal(added.id, ((ConfigNode)snapIn.SelectedScopeNode).ServiceId);
            Assert.IsType<ConfigFormView>(snapIn.CurrentView);

            ScopeNode order = Child(topic, "Order");
            snapIn.SelectScopeNode(order);
            // Only the version is entered; the service's name and topic carry over from the Order
            // node.
            Answer(DialogResult.OK, () => order.InvokeAction(Act(order, "AddNewServiceVersion")), Wizard(form =>
            {
                Set(form, "textBoxVersion", "2.0");
            }));
            Assert.Single(Fresh().Services, s => s.name == "Order" && s.version == "2.0");
            // The selected node sits under the new 2.0 version node.
            Assert.Equal("2.0", snapIn.SelectedScopeNode.Parent.DisplayName);
            Assert.IsType<XomlDesignerFormView>(snapIn.CurrentView); // a XOML workflow service by default
        }

        [Fact] // job 13
        public void ConfigLoadsTheTemplateWhenEmptySavesWithItsChecksAndReloads()
        {
            Service service = AddService("Orders", "Order", "1.0", false);
            ScopeNode config = Walk(Node<ServicesNode>(), "Orders", "Order", "1.0", "config");
            // Selecting a node with no config opens dialogs, answered OK. The lambda returns 0
            // only because Answer needs a result.
            Answer(DialogResult.OK, () => { snapIn.SelectScopeNode(config); return 0; });
            Assert.IsType<ConfigFormView>(snapIn.CurrentView);
            // The template names its service after the service itself.
            Assert.Equal("Order", (string)XElement.Parse(Notepad().GetCurrentXmlDocument).Descendants("service").Single().Attribute("name"));

            // Saving stores the template as the service's config.
            Answer(DialogResult.Yes, () => config.InvokeAction(Act(config, "SaveConfig")));
            Assert.Equal("Order", (string)Fresh().Services.Single().config.Element("system.serviceModel").Element("services").Element("service").Attribute("name"));

            // The captions are cleared so only the next save's dialogs are checked.
            boxes.Clear();
            Notepad().LoadXmlDocument("<configuration><system.serviceModel/></configuration>"); // no <services>: refused
            Answer(DialogResult.Yes, () => config.InvokeAction(Act(config, "SaveConfig")));
            // The refusal is shown in a "Saving resource" box.
            Assert.Contains("Saving resource", boxes);
            Assert.DoesNotContain("<services>", Notepad().GetCurrentXmlDocument); // the refused edit stays
            // The stored config keeps its services section.
            Assert.NotNull(Fresh().Services.Single().config.Element("system.serviceModel").Element("services"));
            // Reloading brings back the stored document.
            Answer(DialogResult.Yes, () => config.InvokeAction(Act(config, "ReloadConfig")));
            Assert.Contains("<services>", Notepad().GetCurrentXmlDocument);

            // A stored config without <system.serviceModel>: a warning, and the document is shown to be mended.
            service.config = XElement.Parse("<configuration><appSettings/></configuration>");
            repository.SubmitChanges();
            boxes.Clear();
            // The reload confirmation comes first, then a "Loading resource" warning about the
            // missing section.
            Answer(DialogResult.Yes, () => config.InvokeAction(Act(config, "ReloadConfig")));
            Assert.Equal(new[] { "Reload config", "Loading resource" }, boxes);
            Assert.Contains("appSettings", Notepad().GetCurrentXmlDocument);
        }

        [Fact] // job 16
        public void MediatorsLoadSaveReloadValidateAndAdd()
        {
            Service service = AddService("Orders", "Order", "1.0");
            // A type workflow service gets an xslt node.
            service.authoring = (byte)AuthoringType.TypeWorfklowService;
            // The stored mediators hold one add named "pre" wrapping a stylesheet.
            service.xslt = XElement.Parse("<mediators><add name='pre'><xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><x/></xsl:template></xsl:stylesheet></add></mediators>");
            repository.SubmitChanges();
            ScopeNode xslt = Walk(Node<ServicesNode>(), "Orders", "Order", "1.0", "xslt");
            snapIn.SelectScopeNode(xslt);
            XsltFormView view = Assert.IsType<XsltFormView>(snapIn.CurrentView);
            Assert.Contains("name=\"pre\"", Notepad().GetCurrentXmlDocument);
            // Validate returns an empty string when every mediator's stylesheet passes.
            Assert.Equal("", view.Validate());

            Notepad().LoadXmlDocument("<mediators><add name='broken'><xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:nonsense/></xsl:stylesheet></add></mediators>");
            // The failure message names the mediator that failed.
            Assert.Contains("Mediator name = 'broken' failed", view.Validate());
            // Reloading drops the broken edit in favour of the stored mediators.
            Answer(DialogResult.Yes, () => xslt.InvokeAction(Act(xslt, "ReloadXslt")));
            Assert.Contains("name=\"pre\"", Notepad().GetCurrentXmlDocument);

            // The handler claims only the "Add Mediator" dialog. It types the name into its single
            // text box and sets OK itself, returning true so Answer leaves that dialog alone.
            Answer(DialogResult.OK, () => xslt.InvokeAction(Act(xslt, "AddMediator")), form =>
            {
                if (form.Text != "Add Mediator") return false;
                form.Controls.OfType<TextBox>().Single().Text = "post";
                form.DialogResult = DialogResult.OK;
                return true;
            });
            // The new mediator goes into the open document, not yet into the store.
            Assert.Contains("name=\"post\"", Notepad().GetCurrentXmlDocument);
            Answer(DialogResult.Yes, () => xslt.InvokeAction(Act(xslt, "SaveXslt")));
            // After saving, the stored mediators keep their order, with the added one last.
            Assert.Equal(new[] { "pre", "post" }, Fresh().Services.Single().xslt.Elements("add").Select(e => (string)e.Attribute("name")));
        }

        [Fact] // job 17
        public void WsdlLoadsSavesAndReloads()
        {
            AddService("Orders", "Order", "1.0");
            ScopeNode wsdl = Walk(Node<ServicesNode>(), "Orders", "Order", "1.0", "wsdl");
            snapIn.SelectScopeNode(wsdl);
            Assert.IsType<WsdlFormView>(snapIn.CurrentView);
            Notepad().LoadXmlDocument("<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' name='Order'/>");
            // Saving stores the edited document as the service's wsdl.
            Answer(DialogResult.Yes, () => wsdl.InvokeAction(Act(wsdl, "SaveWsdl")));
            Assert.Equal("Order", (string)Fresh().Services.Single().wsdl.Attribute("name"));
            Notepad().LoadXmlDocument("<x/>");
            // Reloading replaces the unsaved <x/> with the stored definitions.
            Answer(DialogResult.Yes, () => wsdl.InvokeAction(Act(wsdl, "ReloadWsdl")));
            Assert.Contains("definitions", Notepad().GetCurrentXmlDocument);
        }

        [Fact] // job 18
        public void EndpointsListAddEditSaveReloadAndRefuseAnEndpointWithoutName()
        {
            AddService("Orders", "Order", "1.0");
            ScopeNode version = Walk(Node<ServicesNode>(), "Orders", "Order", "1.0");
            // Each service version has exactly one service-endpoints node and one client-endpoints
            // node.
            ServiceEndpointsNode serviceEndpoints = version.Children.OfType<ServiceEndpointsNode>().Single();
            ClientEndpointsNode clientEndpoints = version.Children.OfType<ClientEndpointsNode>().Single();
            // Reads the stored serviceModel section fresh on every call.
            Func<XElement> config = () => Fresh().Services.Single().config.Element("system.serviceModel");

            // The service endpoints: listed, edited as a whole, an endpoint without a name refused.
            snapIn.SelectScopeNode(serviceEndpoints);
            // The service-endpoints children are named after the stored endpoints.
            Assert.Equal(new[] { "in" }, serviceEndpoints.Children.Select(n => n.DisplayName));
            Assert.IsType<ServiceEndpointsFormView>(snapIn.CurrentView);
            // The second endpoint has no name, so the save is refused.
            Notepad().LoadXmlDocument("<service name='Order'><endpoint name='in' address='' binding='basicHttpBinding' contract='c'/><endpoint address='x' binding='basicHttpBinding' contract='c'/></service>");
            Answer(DialogResult.Yes, () => serviceEndpoints.InvokeAction(Act(serviceEndpoints, "SaveServiceEndpoints")));
            Assert.Contains("Saving resource", boxes);
            // After the refusal, the store still holds a single endpoint.
            Assert.Single(config().Element("services").Element("service").Elements("endpoint"));
            Notepad().LoadXmlDocument("<service name='Order'><endpoint name='in' address='' binding='basicHttpBinding' contract='c'/><endpoint name='mex' address='mex' binding='mexHttpBinding' contract='IMetadataExchange'/></service>");
            Answer(DialogResult.Yes, () => serviceEndpoints.InvokeAction(Act(serviceEndpoints, "SaveServiceEndpoints")));
            // With every endpoint named, the save succeeds and the children follow the stored
            // list.
            Assert.Equal(new[] { "in", "mex" }, serviceEndpoints.Children.Select(n => n.DisplayName));

            // A new client endpoint: refused without a name, then added and shown.
            snapIn.SelectScopeNode(clientEndpoints);
            snapIn.ShowView(1); // Add New Endpoint
            EndpointFormView add = Assert.IsType<EndpointFormView>(snapIn.CurrentView);
            // The add view offers a single action.
            Action addAction = add.ActionsPaneItems.OfType<Action>().Single();
            boxes.Clear();
            // Adding before an endpoint is entered is refused with one "Saving resource" box.
            Answer(DialogResult.OK, () => add.InvokeAction(addAction));
            Assert.Equal(new[] { "Saving resource" }, boxes);
            Notepad().LoadXmlDocument("<endpoint name='out' address='http://127.0.0.1/x' binding='basicHttpBinding' contract='ESB.IGenericContract'/>");
            // This runs without Answer, so a valid add must open no dialog.
            add.InvokeAction(addAction);
            Assert.Equal("out", (string)config().Element("client").Element("endpoint").Attribute("name"));
            // The added endpoint's node becomes selected and is marked as a client endpoint.
            EndpointNode outNode = Assert.IsType<EndpointNode>(snapIn.SelectedScopeNode);
            Assert.False(outNode.IsServiceEndpoint);

            // Edit it, then reload.
            Assert.IsType<EndpointFormView>(snapIn.CurrentView);
            Notepad().LoadXmlDocument("<endpoint name='out2' address='http://127.0.0.1/y' binding='basicHttpBinding' contract='ESB.IGenericContract'/>");
            // Saving from the endpoint node stores the edited endpoint.
            Answer(DialogResult.Yes, () => outNode.InvokeAction(Act(outNode, "SaveEndpoint")));
            Assert.Equal("http://127.0.0.1/y", (string)config().Element("client").Element("endpoint").Attribute("address"));
            // The node's display name follows the renamed endpoint.
            Assert.Equal("out2", outNode.DisplayName);
            Notepad().LoadXmlDocument("<endpoint/>");
            // Reloading replaces the empty edit with the stored endpoint.
            Answer(DialogResult.Yes, () => outNode.InvokeAction(Act(outNode, "ReloadEndpoint")));
            Assert.Contains("127.0.0.1/y", Notepad().GetCurrentXmlDocument);

            // An endpoint without a name, such as a metadata endpoint, is passed over by the lookup by name.
            XElement unnamed = XElement.Parse("<configuration><system.serviceModel><services><service name='Order'><endpoint address='mex' binding='mexHttpBinding' contract='IMetadataExchange'/><endpoint name='in' address=''/></service></services><client><endpoint address='x'/><endpoint name='out' address='y'/></client></system.serviceModel></configuration>");
            // The unnamed endpoint ahead of "in" is skipped, and "in" is found with its empty
            // address.
            Assert.Equal("", (string)XConfigHelper.GetServiceEndpoint(unnamed, "Order", "in").Attribute("address"));
            // The lookup of client endpoints also skips the unnamed one and finds "out".
            Assert.Equal("y", (string)XConfigHelper.GetClientEndpoint(unnamed, "out").Attribute("address"));
        }
    }
}
