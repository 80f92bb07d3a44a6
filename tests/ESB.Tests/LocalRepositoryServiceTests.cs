/*
 * Tests the repository metadata service. Before each test, two XML database files are written into
 * a fresh temp folder. Each holds a single WSDL row named Orders with a different target
 * namespace, and the AppDomain's DataDirectory is pointed at that folder. Each test then hosts
 * ServiceMex over BasicHttpBinding on a loopback port, or calls it directly. The tests send SOAP
 * 1.1 Get requests whose query string names the WSDL and compare the targetNamespace of the
 * returned definitions. They also check the fault for an unknown name, the database switch through
 * ServiceExtension, and the address filter built from the config element subclass.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Linq;
using LocalRepositoryService;
using Xunit;

namespace ESB.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so each test gets its
    /// own folder and the folder is deleted when the test ends.
    /// </summary>
    public class LocalRepositoryServiceTests : IDisposable
    {
        /// <summary>
        /// Get sends this action and expects the same action with "Response" appended on the reply.
        /// </summary>
        private const string GetAction = "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get";
        /// <summary>
        /// Both databases store a row under this one name, so only the returned targetNamespace
        /// shows which database answered.
        /// </summary>
        private const string Name = "Orders";

        // gives the protected CreateBehavior of the config element to the tests
        private class AddressFilterElement : LocalRepositoryService.FilteringEndpointBehaviorExtension
        {
            /// <summary>
            /// Prefix is set before CreateBehavior so the behavior is built with it; the filter
            /// test casts the same object to MessageFilter, so one instance serves as both endpoint
            /// behavior and filter.
            /// </summary>
            public IEndpointBehavior Create(string prefix)
            {
                Prefix = prefix;
                return (IEndpointBehavior)CreateBehavior();
            }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance gets a folder
        /// name no other instance uses.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "esb-repository-" + Guid.NewGuid().ToString("N"));

        // ServiceMex's settings read the repository folder from the AppDomain's DataDirectory, with the connection string
        // that RepositoryHost's config sets (Mono's settings provider reads the config of the process, here the test host)
        public LocalRepositoryServiceTests()
        {
            // The settings object is reached by reflection, by type name from ServiceMex's
            // assembly, and its indexer changes the value in memory for this process only.
            var settings = (ApplicationSettingsBase)typeof(ServiceMex).Assembly.GetType("LocalRepositoryService.Properties.Settings").GetProperty("Default").GetValue(null);
            // The |DataDirectory| token in this value is resolved against the folder that the last
            // constructor step stores in the AppDomain.
            settings["LocalRepositoryConnectionString"] = "Data Source=|DataDirectory|;Initial Catalog=LocalRepository";
            Directory.CreateDirectory(folder);
            // The default database holds Orders as urn:orders and Other holds it as
            // urn:other-orders; the tests read which one answered from that namespace.
            WriteWsdl("LocalRepository", Name, "urn:orders");
            WriteWsdl("Other", Name, "urn:other-orders");
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the database XML files written into the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes "&lt;database&gt;.xml" with a Database root, one dbo.Wsdl table and one row whose
        /// metadata is a bare wsdl:definitions element; e.g. ("Other", "Orders",
        /// "urn:other-orders") writes Other.xml.
        /// </summary>
        private void WriteWsdl(string database, string name, string targetNamespace)
        {
            XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/";
            new XElement("Database", new XAttribute("Name", database),
                new XElement("Table", new XAttribute("Name", "dbo.Wsdl"),
                    new XElement("Row",
                        new XElement("id", Guid.NewGuid()), new XElement("name", name), new XElement("topic", "sales"),
                        new XElement("version", "1.0"), new XElement("createdDT", "2024-01-01T00:00:00Z"),
                        new XElement("metadata", new XElement(wsdl + "definitions", new XAttribute("targetNamespace", targetNamespace))))))
                .Save(Path.Combine(folder, database + ".xml"));
        }

        // a port that the system gives free, none that another socket of this run may hold
        internal static int FreePort()
        {
            // Port 0 asks the system to pick a port; it is read back from LocalEndpoint after
            // Start and released by Stop before the host binds it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // ServiceMex on http://127.0.0.1:<port>/<path> with the addressFilter behavior for /repository/mex
        private static ServiceHost Host(string path, string databaseName, out string baseAddress)
        {
            baseAddress = "http://127.0.0.1:" + FreePort() + "/";
            ServiceHost host = new ServiceHost(typeof(ServiceMex));
            // Fault details let ServiceMex's exception text reach the client, where the first test
            // compares it word for word.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IGenericContract), new BasicHttpBinding(), baseAddress + path);
            // The filter prefix stays /repository/mex/ whatever path the endpoint listens on,
            // which is how the filter test gets a listener wider than the filter.
            endpoint.Behaviors.Add(new AddressFilterElement().Create("/repository/mex/"));
            // A null DatabaseName leaves the default database, which answers urn:orders; "Other"
            // switches to the second file.
            host.Extensions.Add(new ServiceExtension() { DatabaseName = databaseName });
            host.Open();
            return host;
        }

        private static string Get(string address)
        {
            // Each call gets its own factory; Abort in finally closes it without throwing even
            // when a fault has left the channel faulted.
            ChannelFactory<IGenericContract> factory = new ChannelFactory<IGenericContract>(new BasicHttpBinding(), address);
            try
            {
                // The request has no body: the WSDL name travels only in the query string of the
                // factory's address.
                Message response = factory.CreateChannel().ProcessMessage(Message.CreateMessage(MessageVersion.Soap11, GetAction));
                Assert.Equal(GetAction + "Response", response.Headers.Action);
                // The reply body is the stored definitions element; the string cast of its
                // targetNamespace attribute gives null if the attribute is missing.
                return (string)XElement.Parse(response.GetReaderAtBodyContents().ReadOuterXml()).Attribute("targetNamespace");
            }
            finally
            {
                factory.Abort();
            }
        }

        [Fact]
        public void ServiceMexAnswersTheStoredWsdlByNameAndRefusesAnUnknownName()
        {
            string baseAddress;
            using (ServiceHost host = Host("repository/mex", null, out baseAddress))
            {
                Assert.Equal("urn:orders", Get(baseAddress + "repository/mex?" + Name));
                // ThrowsAny also accepts derived fault types such as FaultException<T>.
                FaultException fault = Assert.ThrowsAny<FaultException>(() => Get(baseAddress + "repository/mex?Invoices"));
                Assert.Equal("Wsdl 'Invoices' doesn't exist in the repository", fault.Message);
            }
        }

        [Fact]
        public void ServiceMexSupportsNoOtherPathAndNoRequestWithoutName()
        {
            // One address has the wrong path and one lacks the query naming the WSDL; ServiceMex
            // is called directly, so the To header alone decides, and both must be refused.
            foreach (string to in new[] { "http://127.0.0.1/repository/wsdl?Orders", "http://127.0.0.1/repository/mex" })
            {
                // A WS-Addressing version is needed so that the To header can be set on the
                // message.
                Message request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, GetAction);
                request.Headers.To = new Uri(to);
                Assert.Throws<NotSupportedException>(() => new ServiceMex().ProcessMessage(request));
            }
        }

        [Fact]
        public void DatabaseNameOfTheServiceExtensionSwitchesTheDatabase()
        {
            string baseAddress;
            using (ServiceHost host = Host("repository/mex", "Other", out baseAddress))
                Assert.Equal("urn:other-orders", Get(baseAddress + "repository/mex?" + Name));
        }

        [Fact]
        public void AddressFilterLetsOnlyThePrefixThroughAndRefusesTheClientSide()
        {
            // the endpoint listens on /repository/, the filter takes over its address matching
            string baseAddress;
            // The listener at /repository/ would take /repository/other, so the
            // EndpointNotFoundException can only come from the filter refusing the address.
            using (ServiceHost host = Host("repository/", null, out baseAddress))
                Assert.Throws<EndpointNotFoundException>(() => Get(baseAddress + "repository/other?" + Name));
            // Port 1 is never contacted: the behavior makes CreateChannel throw before anything is
            // sent.
            ChannelFactory<IGenericContract> factory = new ChannelFactory<IGenericContract>(new BasicHttpBinding(), "http://127.0.0.1:1/repository/mex");
            factory.Endpoint.Behaviors.Add(new AddressFilterElement().Create("repository/mex"));
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => factory.CreateChannel());
            Assert.Equal("This behavior is supported only in the service.", error.Message);
        }

        [Fact]
        public void AddressFilterComparesThePathWithoutCaseAndQuery()
        {
            // The prefix mixes case and has slashes at both ends, to show the comparison does not
            // depend on them.
            MessageFilter filter = (MessageFilter)new AddressFilterElement().Create("/Repository/Mex/");
            Func<string, bool> match = to =>
            {
                Message message = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, GetAction);
                message.Headers.To = new Uri(to);
                return filter.Match(message);
            };
            // The upper-case path and the query still match.
            Assert.True(match("http://127.0.0.1:80/REPOSITORY/mex?Orders"));
            // This path begins with the prefix's text, yet the test expects no match, so a deeper
            // path is not accepted.
            Assert.False(match("http://127.0.0.1:80/repository/mex/Orders"));
            Assert.False(match("http://127.0.0.1:80/repository"));
        }
    }
}
