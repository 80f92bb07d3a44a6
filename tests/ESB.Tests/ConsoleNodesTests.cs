/*
 * Checks the console's applications, domains and services scope nodes and their list views against
 * rows the tests insert directly into the snap-in's repository. Each test seeds services, domains
 * and applications through the Add helpers, which link children by priority rows numbered from 1
 * in argument order. The test then walks the tree by expanding nodes and matching display names.
 * Deletions and list actions run under Answer so their confirmations are accepted, and the boxes
 * list from the base class counts the dialogs each action opened. Stored results are read through
 * a second data context on the same connection string, so they come from the store rather than
 * from objects the seeding context still tracks.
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
using Xunit;
using Action = Microsoft.ManagementConsole.Action;
using Application = ManageableServicesConsole.Application;
using Domain = ManageableServicesConsole.AppDomain;

namespace ESB.Tests
{
    // The console's scope nodes and list views, driven through the MMC stand-in's entry points as its window does,
    // on a repository folder of their own that the snap-in seeds.
    [Collection("Console")]
    public class ConsoleNodesTests : ConsoleTestBase
    {
        private T Node<T>(string name) where T : ScopeNode
        {
            // A null name matches any node, so Single then requires exactly one root child of type
            // T. With a name, it requires exactly one child of that type and display name. In
            // either case it throws otherwise.
            return snapIn.RootNode.Children.OfType<T>().Single(n => name == null || n.DisplayName == name);
        }

        private static ScopeNode Child(ScopeNode parent, string name)
        {
            // Children is read only after Expand, so the node has filled its children. Single
            // throws if no child or several children carry the name.
            parent.Expand();
            return parent.Children.Single(n => n.DisplayName == name);
        }

        private static string[] Names(ScopeNode node)
        {
            // Expands first, as Child does. The names come back in the order the node holds its
            // children, and the tests compare that order with sorted expectations.
            node.Expand();
            return node.Children.Select(n => n.DisplayName).ToArray();
        }

        // Selects the row whose id column holds the id and runs the selection's action.
        private AsyncStatus Select(MmcListView view, Guid id, string actionTag)
        {
            // The ninth sub-item (index 8) holds the row's id in the same string form as
            // id.ToString(). Single fails unless exactly one row carries it.
            view.SelectResultNodes(view.ResultNodes.Single(r => r.SubItemDisplayNames[8] == id.ToString()));
            // The action is picked by its Tag string, such as "ShowSelected" or
            // "DeleteSelectedTemplate", among the actions the current selection offers.
            Action action = view.SelectionData.ActionsPaneItems.OfType<Action>().Single(a => (string)a.Tag == actionTag);
            // Runs under Answer with Yes, so any confirmation the action raises is accepted and
            // its caption lands in boxes.
            return Answer(DialogResult.Yes, () => view.InvokeSelectionAction(action));
        }

        private Application AddApplication(string name, string version, params Domain[] domains)
        {
            // Fields the tests never check still get fixed values, and the host name is derived
            // from the name: "Orders" gives "OrdersHost".
            Application application = new Application { id = Guid.NewGuid(), applicationName = name, hostName = name + "Host", version = version, machineName = "m", assemblyNames = "", description = "", createdDT = DateTime.Now };
            repository.Applications.InsertOnSubmit(application);
            // Each domain gets a GroupOfDomain link whose priority is its 1-based position among
            // the arguments. Passing a, b gives a priority 1 and b priority 2. The byte cast keeps
            // only the low 8 bits, so positions past 255 would wrap.
            for (int i = 0; i < domains.Length; i++)
                repository.GroupOfDomains.InsertOnSubmit(new GroupOfDomain { id = Guid.NewGuid(), applicationId = application.id, domainId = domains[i].id, priority = (byte)(i + 1) });
            // One SubmitChanges stores the application together with all its links.
            repository.SubmitChanges();
            return application;
        }

        private Domain AddDomain(string name, string version, params Service[] services)
        {
            Domain domain = new Domain { id = Guid.NewGuid(), name = name, version = version, traceLevel = "Off", createdDT = DateTime.Now };
            repository.AppDomains.InsertOnSubmit(domain);
            // Services are linked to the domain the same way applications link domains: priority 1
            // for the first argument, 2 for the next, and so on.
            for (int i = 0; i < services.Length; i++)
                repository.GroupOfServices.InsertOnSubmit(new GroupOfService { id = Guid.NewGuid(), appDomainId = domain.id, serviceId = services[i].id, priority = (byte)(i + 1) });
            repository.SubmitChanges();
            return domain;
        }

        private Service AddService(string topic, string name, string version, AuthoringType authoring, bool isTemplate = false)
        {
            // The stored config names its one service after the service name and has empty client
            // and bindings sections. The authoring type is stored as its byte value.
            Service service = new Service { id = Guid.NewGuid(), topic = topic, name = name, version = version, authoring = (byte)authoring, isTemplate = isTemplate, createdDT = DateTime.Now,
                config = XElement.Parse(string.Format("<configuration><system.serviceModel><services><service name='{0}'/></services><client/><bindings/></system.serviceModel></configuration>", name)) };
            repository.Services.InsertOnSubmit(service);
            repository.SubmitChanges();
            return service;
        }

        [Fact] // job 1
        public void ApplicationsNodeListsApplicationsByNameThenVersionsWithTheirDomains()
        {
            // Only Orders 1.0 is linked to this domain; Orders 2.0 and Billing 1.0 get none.
            Domain domain = AddDomain("Front", "1.0");
            Application orders = AddApplication("Orders", "1.0", domain);
            AddApplication("Orders", "2.0");
            AddApplication("Billing", "1.0");

            ApplicationsNode applications = Node<ApplicationsNode>(null);
            // Billing comes before Orders although it was added later, and the two Orders rows
            // share one name node.
            Assert.Equal(new[] { "Billing", "Orders" }, Names(applications));
            ScopeNode ordersNode = Child(applications, "Orders");
            Assert.Equal(new[] { "1.0", "2.0" }, Names(ordersNode));

            ApplicationVersionNode version = (ApplicationVersionNode)Child(ordersNode, "1.0");
            // ApplicationId holds the application's id as a string.
            Assert.Equal(orders.id.ToString(), version.ApplicationId);
            snapIn.SelectScopeNode(version);
            DomainsListView list = Assert.IsType<DomainsListView>(snapIn.CurrentView);
            // Selecting a version shows a DomainsListView holding only the domains linked to that
            // version.
            Assert.Equal("Front", list.ResultNodes.Single().DisplayName);
            // Under the version node, a domain's child is shown as "name (version)".
            Assert.Equal(new[] { "Front (1.0)" }, Names(version));
        }

        [Fact] // job 3
        public void DeletingAnApplicationVersionRemovesItAndItsDomainLinks()
        {
            Application first = AddApplication("Orders", "1.0", AddDomain("Front", "1.0"));
            AddApplication("Orders", "2.0");
            ApplicationsNode applications = Node<ApplicationsNode>(null);
            ScopeNode ordersNode = Child(applications, "Orders");
            // The version is selected before it is deleted, so the test can check where the
            // selection goes afterwards.
            snapIn.SelectScopeNode(Child(ordersNode, "1.0"));

            // The node is looked up again through Child and deleted. Yes answers the confirmation,
            // and IsCompleted shows the action finished before InvokeDelete returned.
            Assert.True(Answer(DialogResult.Yes, () => Child(ordersNode, "1.0").InvokeDelete()).IsCompleted);

            Assert.Equal(new[] { "2.0" }, ordersNode.Children.Select(n => n.DisplayName));
            // Deleting the selected version moves the selection to its name node.
            Assert.Same(ordersNode, snapIn.SelectedScopeNode);
            RepositoryDataContext other = new RepositoryDataContext(repository.Connection.ConnectionString);
            Assert.DoesNotContain(other.Applications, a => a.id == first.id);
            // The deleted version's domain links are removed along with it, while the domain row
            // itself is left alone.
            Assert.DoesNotContain(other.GroupOfDomains, g => g.applicationId == first.id);
            // Only one dialog, the delete confirmation, was opened.
            Assert.Single(boxes);
        }

        [Fact] // job 7
        public void DomainsNodeListsDomainsAndVersionsAndShowsTheSelectedOne()
        {
            AddDomain("Front", "1.0");
            Domain second = AddDomain("Front", "2.0", AddService("Sales", "Orders", "1.0", AuthoringType.Service));
            AddDomain("Back", "1.0");

            DomainsNode domains = Node<DomainsNode>(null);
            Assert.Equal(new[] { "Back", "Front" }, Names(domains));
            Assert.Equal(new[] { "1.0", "2.0" }, Names(Child(domains, "Front")));

            snapIn.SelectScopeNode(domains);
            DomainsListView list = Assert.IsType<DomainsListView>(snapIn.CurrentView);
            // The domains node's list has one row per version, three in all, not one per name.
            Assert.Equal(3, list.ResultNodes.Count);
            // ShowSelected moves the console to that version's own scope node.
            Select(list, second.id, "ShowSelected");

            DomainVersionNode shown = Assert.IsType<DomainVersionNode>(snapIn.SelectedScopeNode);
            Assert.Equal(second.id.ToString(), shown.DomainId);
            Assert.Equal("2.0", shown.DisplayName);
            // The shown version's view lists the one service linked to it.
            Assert.Single(Assert.IsType<ServicesListView>(snapIn.CurrentView).ResultNodes);
            // Showing a selected row opens no dialog.
            Assert.Empty(boxes);
        }

        [Fact] // job 9
        public void DeletingADomainVersionAndADomainRemovesThemFromTreeAndRepository()
        {
            Service service = AddService("Sales", "Orders", "1.0", AuthoringType.Service);
            Domain first = AddDomain("Front", "1.0", service);
            AddDomain("Front", "2.0");
            AddDomain("Back", "1.0");
            AddDomain("Back", "2.0");
            DomainsNode domains = Node<DomainsNode>(null);
            ScopeNode front = Child(domains, "Front");

            // Deleting one version leaves the other version under the same name node.
            Answer(DialogResult.Yes, () => Child(front, "1.0").InvokeDelete());
            Assert.Equal(new[] { "2.0" }, front.Children.Select(n => n.DisplayName));
            // Deleting a name node removes both of its versions at once.
            Answer(DialogResult.Yes, () => Child(domains, "Back").InvokeDelete());
            Assert.Equal(new[] { "Front" }, domains.Children.Select(n => n.DisplayName));

            RepositoryDataContext other = new RepositoryDataContext(repository.Connection.ConnectionString);
            Assert.Equal(new[] { "Front 2.0" }, other.AppDomains.Select(d => d.name + " " + d.version));
            // The deleted version's service links are gone, but the linked service itself
            // survives.
            Assert.DoesNotContain(other.GroupOfServices, g => g.appDomainId == first.id);
            Assert.Single(other.Services);
            // Two confirmations were opened: one for the version and one for the name node.
            Assert.Equal(2, boxes.Count);
        }

        [Fact] // job 11
        public void ServicesNodeListsTopicsNamesVersionsAndResourcesAndItsListShowsAndDeletesTemplates()
        {
            // The authoring type decides a version's resource nodes. A plain Service gets config,
            // the two endpoint nodes and wsdl; a type workflow service also gets xslt; a XOML
            // workflow service also gets xoml and xslt.
            AddService("Sales", "Orders", "1.0", AuthoringType.XomlWorkflowService);
            // The Orders 2.0 version is stored as a template, which the services list can delete.
            Service template = AddService("Sales", "Orders", "2.0", AuthoringType.Service, true);
            AddService("Sales", "Invoices", "1.0", AuthoringType.TypeWorfklowService);
            AddService("Stock", "Items", "1.0", AuthoringType.Service);

            ServicesNode services = Node<ServicesNode>(null);
            Assert.Equal(new[] { "Sales", "Stock" }, Names(services));
            ScopeNode sales = Child(services, "Sales");
            Assert.Equal(new[] { "Invoices", "Orders" }, Names(sales));
            ScopeNode orders = Child(sales, "Orders");
            Assert.Equal(new[] { "1.0", "2.0" }, Names(orders));
            Assert.Equal(new[] { "config", "ServiceEndpoints", "ClientEndpoints", "xoml", "xslt", "wsdl" }, Names(Child(orders, "1.0")));
            Assert.Equal(new[] { "config", "ServiceEndpoints", "ClientEndpoints", "wsdl" }, Names(Child(orders, "2.0")));
            Assert.Equal(new[] { "config", "ServiceEndpoints", "ClientEndpoints", "xslt", "wsdl" }, Names(Child(Child(sales, "Invoices"), "1.0")));
            // The xoml node has a rules child of its own.
            Assert.Equal(new[] { "rules" }, Names(Child(Child(orders, "1.0"), "xoml")));

            snapIn.SelectScopeNode(sales);
            // A topic's list shows only that topic's three services.
            Assert.Equal(3, Assert.IsType<ServicesListView>(snapIn.CurrentView).ResultNodes.Count);
            snapIn.SelectScopeNode(services);
            ServicesListView list = Assert.IsType<ServicesListView>(snapIn.CurrentView);
            Assert.Equal(4, list.ResultNodes.Count);
            // Showing a service selects the config node under its version and opens a
            // ConfigFormView.
            Select(list, template.id, "ShowSelected");
            ConfigNode config = Assert.IsType<ConfigNode>(snapIn.SelectedScopeNode);
            Assert.Same(Child(orders, "2.0"), config.Parent);
            Assert.IsType<ConfigFormView>(snapIn.CurrentView);

            // The services node is selected again so the list view is current for the delete.
            snapIn.SelectScopeNode(services);
            list = (ServicesListView)snapIn.CurrentView;
            // No dialog has been opened yet, so the caption check after the delete counts only the
            // dialogs the delete opens.
            Assert.Empty(boxes);
            Select(list, template.id, "DeleteSelectedTemplate");

            // The template's row leaves the open list, and its version node leaves the tree.
            Assert.Equal(3, list.ResultNodes.Count);
            Assert.Equal(new[] { "1.0" }, orders.Children.Select(n => n.DisplayName));
            Assert.DoesNotContain(new RepositoryDataContext(repository.Connection.ConnectionString).Services, s => s.id == template.id);
            Assert.Equal(new[] { "Delete Template" }, boxes);
        }
    }
}
