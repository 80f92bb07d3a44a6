/*
 * Exercises the ESB core's WCF pieces in process, hosting services on free loopback ports. The
 * tests cover extension creation, filter, subscribe and create endpoints, context tracing and
 * forwarding, operation interception, error tracing, a shared workflow runtime, bootstrap
 * connection tracing, per-domain trace settings, nested app settings and an XSLT extension object.
 * Each host uses its own EchoService subclass; assertions such as ESB.Tests.ApplyService show that
 * setup is looked up by type name. TraceCapture collects Trace output for the length of a using
 * block, and Call sends one message over basic HTTP. Trace listeners and
 * RecordingExtension.Arguments are process-wide, which is one more reason the tests run one at a
 * time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Xunit;

// WinForms under Mono runs its message loops safely on one thread at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ESB.Tests
{
    /// <summary>
    /// Replies with the body "instanceId" when the request's ContextMessageProperty has an
    /// instanceId key, and "none" otherwise. Tests read this body to see whether the context
    /// survived the inspectors.
    /// </summary>
    public class EchoService : IGenericContract
    {
        public virtual Message ProcessMessage(Message message)
        {
            ContextMessageProperty context;
            bool hasId = ContextMessageProperty.TryGet(message, out context) && context.Context.ContainsKey("instanceId");
            // The reply keeps the request's message version and always uses the action urn:reply.
            return Message.CreateMessage(message.Version, "urn:reply", hasId ? "instanceId" : "none");
        }
    }
    /// <summary>
    /// These empty subclasses differ only in type name, so each test's host has a name of its own.
    /// </summary>
    public class ApplyService : EchoService { }
    public class UnknownExtensionService : EchoService { }
    public class CreateUnknownService : EchoService { }
    public class RuntimeService : EchoService { }
    public class RuntimeService2 : EchoService { }
    public class TracedService : EchoService
    {
        public override Message ProcessMessage(Message message)
        {
            // the reply carries the request's context back
            Message reply = base.ProcessMessage(message);
            ContextMessageProperty context;
            // The context is copied onto the reply only when the request carried one.
            if (ContextMessageProperty.TryGet(message, out context))
                context.AddOrReplaceInMessage(reply);
            return reply;
        }
    }
    public class InterceptedService : IGenericContract
    {
        /// <summary>
        /// The attribute's Topic is later read back from the invoker that the dispatcher uses.
        /// </summary>
        [OperationInterceptor(Topic = "orders", Name = "intercepted")]
        public Message ProcessMessage(Message message)
        {
            // GetBody<string> expects a serialized string body, as Request produces.
            return Message.CreateMessage(message.Version, "urn:reply", "intercepted:" + message.GetBody<string>());
        }
    }
    /// <summary>
    /// An activity with nothing in it, used only to make the workflow loader create an instance.
    /// </summary>
    public class EmptyWorkflow : Activity { }

    public class RecordingExtension
    {
        /// <summary>
        /// A static field, so each construction overwrites the previous arguments; the test reads
        /// them right after Activate.
        /// </summary>
        public static object[] Arguments;
        /// <summary>
        /// Keeps the host, the config data and the model section it was given, in that order, for
        /// the test to inspect.
        /// </summary>
        public RecordingExtension(ServiceHostBase host, ServiceConfigData config, ServiceModelSection model)
        {
            Arguments = new object[] { host, config, model };
        }
    }

    /// <summary>
    /// Adds itself to Trace.Listeners on construction and removes itself on dispose. The lock
    /// guards the buffer, because service calls may write from other threads.
    /// </summary>
    class TraceCapture : TraceListener
    {
        readonly StringBuilder _text = new StringBuilder();
        public TraceCapture() { Trace.Listeners.Add(this); }
        public override void Write(string message) { lock (_text) _text.Append(message); }
        public override void WriteLine(string message) { lock (_text) _text.AppendLine(message); }
        public string Text { get { lock (_text) return _text.ToString(); } }
        protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
    }

    public class EsbCoreTests
    {
        static Uri FreeAddress()
        {
            // The port comes from FreePort, which gives each host its own loopback address under
            // /esb/.
            return new Uri("http://127.0.0.1:" + LocalRepositoryServiceTests.FreePort() + "/esb/");
        }

        /// <summary>A request; with an instanceId, its Context header names it</summary>
        internal static Message Request(string text, string instanceId = null, string name = "instanceId")
        {
            // The context namespace under which the Context header and its Property element are
            // written.
            const string ns = "http://schemas.microsoft.com/ws/2006/05/context";
            Message request = Message.CreateMessage(MessageVersion.Soap11, "urn:request", text);
            if (instanceId != null)
                request.Headers.Add(MessageHeader.CreateHeader("Context", ns, new XElement(XName.Get("Property", ns), new XAttribute("name", name), instanceId)));
            return request;
        }

        static string Call(Uri address, Message request, params IEndpointBehavior[] behaviors)
        {
            // Plain BasicHttpBinding, so the context travels only as the explicit header that
            // Request adds.
            var factory = new ChannelFactory<IGenericContract>(new BasicHttpBinding(), new EndpointAddress(address));
            foreach (var behavior in behaviors)
                factory.Endpoint.Behaviors.Add(behavior);
            try
            {
                // The factory is aborted in finally whether or not the call succeeded; the body is
                // read as a string.
                return factory.CreateChannel().ProcessMessage(request).GetBody<string>();
            }
            finally { factory.Abort(); }
        }

        static EndpointDispatcher Dispatcher(ServiceHostBase host, string suffix)
        {
            // Searches every channel dispatcher's endpoints; First throws when no address ends
            // with the suffix.
            return host.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(cd => cd.Endpoints).First(ed => ed.EndpointAddress.Uri.AbsoluteUri.EndsWith(suffix));
        }

        [Fact]
        public void ApplyConfigurationCreatesTheConfiguredExtensionsAndNamesAFailingType()
        {
            var config = new ServiceConfigData() { Name = "apply" };
            // Activate is expected to run the configured extension with this host and config,
            // which RecordingExtension records.
            var host = ServiceHostActivator.Activate(new ServiceHost(typeof(ApplyService), FreeAddress()), config);
            Assert.Same(host, RecordingExtension.Arguments[0]);
            Assert.Same(config, RecordingExtension.Arguments[1]);
            Assert.Equal("ESB.Tests.ApplyService", ((ServiceModelSection)RecordingExtension.Arguments[2]).Service.Name);
            Assert.Same(config, host.Extensions.Find<ServiceConfigDataService>().ServiceConfigData);
            Assert.Equal("apply", host.Extensions.Find<VirtualServiceExtension>().Name);

            // A configured extension type that cannot be created makes Activate fail. The message
            // names both the service and the missing type.
            var e = Assert.Throws<InvalidOperationException>(() => ServiceHostActivator.Activate(
                new ServiceHost(typeof(UnknownExtensionService), FreeAddress()), new ServiceConfigData() { Name = "unknown" }));
            Assert.Contains("'unknown'", e.Message);
            Assert.Contains("ESB.Tests.NoSuchExtension", e.Message);
        }

        [Fact]
        public void FilterSubscribeAndCreateWorkflowSetUpTheirEndpoints()
        {
            var host = new ServiceHost(typeof(EchoService), FreeAddress());
            try
            {
                host.Open();
                // The filter endpoint matches on the SOAP 1.2 To header.
                var filter = Assert.IsType<XPathMessageFilter>(Dispatcher(host, "/filter").AddressFilter);
                Assert.Equal("/s12:Envelope/s12:Header/a:To", filter.XPath);
                var subscribe = Assert.IsType<XPathMessageFilter>(Dispatcher(host, "/subscribe").AddressFilter);
                // The subscribe filter matches on a context property named topic.
                Assert.Contains("_wsc:Property[@name='topic' and (contains(., 'Loader/TestHost')", subscribe.XPath);

                var operation = host.Description.Endpoints.First(ep => ep.Address.Uri.AbsoluteUri.EndsWith("/create")).Contract.Operations.Find("ProcessMessage");
                Assert.True(operation.Behaviors.Contains(typeof(CreateWorkflowAttribute)));
                Assert.Contains(Dispatcher(host, "/create").DispatchRuntime.MessageInspectors, i => i is CreateWorkflowMessageInspector);
                Assert.Contains(Dispatcher(host, "/create2").DispatchRuntime.MessageInspectors, i => i is CreateWorkflowMessageInspector);
            }
            finally { host.Abort(); }

            var unknown = new ServiceHost(typeof(CreateUnknownService), FreeAddress());
            // A create endpoint with the unknown operation attribute Start must fail on Open. The
            // error includes the endpoint's address.
            var e = Assert.ThrowsAny<Exception>(() => unknown.Open());
            unknown.Abort();
            Assert.Contains("Operation attribute 'Start'", e.Message);
            Assert.Contains("address='http://127.0.0.1:", e.Message);
        }

        [Fact]
        public void TraceContextTracesEveryEndpointAndStripsTheInstanceIdAsConfigured()
        {
            var address = FreeAddress();
            var host = ServiceHostActivator.Activate(new ServiceHost(typeof(TracedService), address), new ServiceConfigData() { Name = "traced" });
            host.AddServiceEndpoint(typeof(IGenericContract), new BasicHttpContextBinding(), "one");
            host.AddServiceEndpoint(typeof(IGenericContract), new BasicHttpContextBinding(), "two");
            host.Description.Behaviors.Add(new TraceContextMessageServiceBehavior());
            var vse = host.Extensions.Find<VirtualServiceExtension>();
            using (var trace = new TraceCapture())
                try
                {
                    host.Open();
                    // Every endpoint of the host, including the two added above, must carry a
                    // TraceContextMessageInspector.
                    Assert.All(host.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(cd => cd.Endpoints),
                        ed => Assert.Contains(ed.DispatchRuntime.MessageInspectors, i => i is TraceContextMessageInspector));

                    // With None the instanceId reaches the service. ReceiveOnly strips it on
                    // receive, and SendOnly leaves the received one in place.
                    vse.ContextForward = ContextForwardType.None;
                    Assert.Equal("instanceId", Call(new Uri(address, "one"), Request("kept", "1")));
                    vse.ContextForward = ContextForwardType.ReceiveOnly;
                    Assert.Equal("none", Call(new Uri(address, "two"), Request("stripped", "2")));
                    // A context without an instanceId yields "none" under any mode.
                    Assert.Equal("none", Call(new Uri(address, "two"), Request("no id", "3", "topic")));
                    vse.ContextForward = ContextForwardType.SendOnly;
                    Assert.Equal("instanceId", Call(new Uri(address, "one"), Request("kept", "4")));
                    Assert.Equal("none", Call(new Uri(address, "one"), Request("no id", "5", "topic")));

                    Assert.Contains("[: 00000000-0000-0000-0000-000000000000, traced_-] AfterReceiveRequest", trace.Text);
                    Assert.Contains("] BeforeSendReply", trace.Text);
                    // Only the request with instanceId 2 was stripped, so that removal is the one
                    // traced.
                    Assert.Contains("ContextMessageProperty has been removed, instanceId = 2", trace.Text);
                }
                finally { host.Abort(); }
        }

        [Fact]
        public void ClientTracingAndTheOperationInterceptorPassMessagesThrough()
        {
            var address = FreeAddress();
            var host = new ServiceHost(typeof(InterceptedService), address);
            host.AddServiceEndpoint(typeof(IGenericContract), new BasicHttpBinding(), "");
            using (var trace = new TraceCapture())
                try
                {
                    host.Open();
                    // The interceptor attribute replaces the operation's invoker, and the invoker
                    // takes its topic from the attribute.
                    var invoker = Assert.IsType<OperationInterceptorInvoker>(Dispatcher(host, "/esb/").DispatchRuntime.Operations["ProcessMessage"].Invoker);
                    Assert.Equal("orders", invoker.Topic);

                    // A client-side behavior named client prefixes its trace lines with client_-.
                    var client = new TraceMessageEndpointBehavior() { ServiceExtension = new VirtualServiceExtension() { Name = "client" } };
                    Assert.Equal("intercepted:hi", Call(address, Request("hi"), client));
                    Assert.Contains("client_-] ", trace.Text);
                    Assert.Contains(".BeforeSendRequest", trace.Text);
                    Assert.Contains(".AfterReceiveReply", trace.Text);
                    Assert.Contains("intercepted:hi", trace.Text);
                }
                finally { host.Abort(); }
        }

        [Fact]
        public void ErrorHandlerTracesTheInnerMessageIndented()
        {
            using (var trace = new TraceCapture())
            {
                // HandleError returns true; only the inner message is traced, with each following
                // line indented by two spaces.
                Assert.True(new ServiceTraceErrorHandler().HandleError(new Exception("outer", new Exception("first\nsecond"))));
                Assert.Contains("first\n  second", trace.Text);
                Assert.DoesNotContain("outer", trace.Text);
            }
        }

        [Fact]
        public void WorkflowRuntimeIsSharedAndItsLoaderTraces()
        {
            var first = new ServiceHost(typeof(RuntimeService), FreeAddress()).Description.Behaviors.Find<WorkflowRuntimeBehavior>();
            var second = new ServiceHost(typeof(RuntimeService2), FreeAddress()).Description.Behaviors.Find<WorkflowRuntimeBehavior>();
            // Hosts of different service types receive the same WorkflowRuntime instance.
            Assert.Same(first.WorkflowRuntime, second.WorkflowRuntime);

            using (var trace = new TraceCapture())
            {
                second.WorkflowRuntime.CreateWorkflow(typeof(EmptyWorkflow));
                // Creating a workflow goes through DynamicRuleWorkflowLoader, which traces the
                // type it creates.
                Assert.Contains("DynamicRuleWorkflowLoader.CreateInstance=ESB.Tests.EmptyWorkflow", trace.Text);
            }
        }

        [Fact]
        public void BootstrapServiceTracesItsConnectionWithoutPasswordAndNeedsSqlServer()
        {
            using (var trace = new TraceCapture())
            {
                // Without a reachable SQL Server the call throws, but the connection string is
                // traced first without its password.
                Assert.ThrowsAny<Exception>(() => new BootstrapService().GetMetadata("host", "app", "machine", null));
                Assert.Contains("BootstrapService: connectionString = 'Data Source=127.0.0.1,9;", trace.Text);
                Assert.DoesNotContain("secret", trace.Text);
            }
        }

        [Fact]
        public void AppDomainTraceInfoWritesAndReadsBackAndRefusesUnknownNames()
        {
            string name = AppDomain.CurrentDomain.FriendlyName;
            // Put returns true for the current domain's name, which is registered.
            Assert.True(AppDomainTraceInfo.Put(name, new TraceInfo() { LogMalformedMessages = true, LogMessagesAtServiceLevel = true, TraceLevel = "Warning" }));
            var info = AppDomainTraceInfo.Get(name);
            Assert.True(info.LogMalformedMessages && info.LogMessagesAtServiceLevel && !info.LogMessagesAtTransportLevel);
            Assert.Equal("Warning", info.TraceLevel);

            // A name that is not registered makes Get throw, with the name quoted in the message.
            var e = Assert.Throws<ArgumentException>(() => AppDomainTraceInfo.Get("no'domain"));
            Assert.Contains("AppDomainInfo.Name='no'domain' is no registered", e.Message);
            // With false, Get returns empty info instead of throwing, and Put returns false
            // instead of storing.
            Assert.Null(AppDomainTraceInfo.Get("no'domain", false).TraceLevel);
            Assert.False(AppDomainTraceInfo.Put("no'domain", info, false));
        }

        [Fact]
        public void NestedAppSettingsAreRead()
        {
            // The section comes from the test assembly's configuration file, and its nested
            // appSettings are read through AppSettingsSectionHelper.
            var section = (AppSettingsSectionHelper)ConfigurationManager.GetSection("esbService/configuration");
            Assert.Equal("hello", section.AppSettings.Settings["greeting"].Value);
        }

        [Fact]
        public void XsltCallsTheExtensionObject()
        {
            var xslt = new XslCompiledTransform();
            xslt.Load(XmlReader.Create(new StringReader(
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:esb='urn:esb'>" +
                "<xsl:template match='/'><xsl:value-of select=\"esb:Name(p/@first, p/@last)\"/></xsl:template></xsl:stylesheet>")));
            var args = new XsltArgumentList();
            // The stylesheet's esb prefix is bound to urn:esb, so esb:Name calls this object.
            args.AddExtensionObject("urn:esb", new XsltExtensionObject());
            var output = new StringWriter();
            xslt.Transform(XmlReader.Create(new StringReader("<p first='John' last='Smith'/>")), args, output);
            // The two attributes come back joined by an underscore after function=.
            Assert.EndsWith("function=John_Smith", output.ToString());
        }
    }
}
