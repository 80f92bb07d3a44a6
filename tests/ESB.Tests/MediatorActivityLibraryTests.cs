/*
 * Tests the mediator workflow activities by building XOML as strings. Xoml wraps the snippets in a
 * WorkflowIntegrator named Flow with the namespace map, and Receive places them inside a
 * ReceiveActivity bound to Flow's MessageRequest and MessageResponse. Run hosts the result as a
 * workflow service on a loopback port, sends one request, and returns any fault together with the
 * instance read from the Last property of the loader service added to the runtime. Invalid loads
 * XOML straight into a WorkflowRuntime to collect validation errors. The trace and branch tests
 * read TraceCapture's text to see which activities ran.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using System.Xml;
using System.Xml.Linq;
using MediatorActivityLibrary;
using Xunit;

namespace ESB.Tests
{
    public class MediatorActivityLibraryTests
    {
        /// <summary>
        /// The default namespace is workflow XAML, x is XAML, m maps to the mediator activity
        /// library and w to the assembly holding ReceiveActivity.
        /// </summary>
        const string Ns = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/workflow' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' "
            + "xmlns:m='clr-namespace:MediatorActivityLibrary;Assembly=ESB.MediatorActivityLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null' "
            + "xmlns:w='clr-namespace:System.Workflow.Activities;Assembly=System.WorkflowServices, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35'";
        /// <summary>
        /// A single mediator, greet: its XSLT ignores the input and builds a SOAP 1.1 envelope
        /// whose body is a hello element holding the who parameter.
        /// </summary>
        const string Mediators = "<mediators><add name='greet'><xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
            + "<xsl:param name='who'/><xsl:template match='/'><s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body><hello><xsl:value-of select='$who'/></hello></s:Body></s:Envelope></xsl:template></xsl:stylesheet></add></mediators>";

        static string Xoml(string body, string attributes = "Topic='orders' Version='1.0'")
        {
            // x:Name='Flow' is the name every ActivityBind in these snippets refers to; the
            // attributes default to Topic orders and Version 1.0.
            return "<m:WorkflowIntegrator x:Name='Flow' " + attributes + " " + Ns + ">" + body + "</m:WorkflowIntegrator>";
        }

        /// <summary>The activities inside the integrator's ReceiveActivity, which binds the request and the reply</summary>
        static string Receive(string body)
        {
            // CanCreateInstance lets each request start a new instance; the operation's return
            // value is bound to MessageResponse, so the reply is whatever the inner activities
            // leave there.
            return "<w:ReceiveActivity x:Name='receive' CanCreateInstance='True'>"
                + "<w:ReceiveActivity.ServiceOperationInfo><w:TypedOperationInfo Name='ProcessMessage' ContractType='{x:Type p:IGenericContract}' xmlns:p='clr-namespace:ESB;Assembly=ESB.Contracts' /></w:ReceiveActivity.ServiceOperationInfo>"
                + "<w:ReceiveActivity.ParameterBindings><WorkflowParameterBinding ParameterName='(ReturnValue)' Value='{ActivityBind Flow,Path=MessageResponse}' />"
                + "<WorkflowParameterBinding ParameterName='message'><WorkflowParameterBinding.Value><ActivityBind Name='Flow' Path='MessageRequest' /></WorkflowParameterBinding.Value></WorkflowParameterBinding></w:ReceiveActivity.ParameterBindings>"
                + body + "</w:ReceiveActivity>";
        }

        /// <summary>Runs the activities in the integrator's workflow service for the request; returns the fault or null, and the workflow.</summary>
        static Exception Run(string body, Message request, out WorkflowIntegrator flow)
        {
            Uri address = new Uri("http://127.0.0.1:" + LocalRepositoryServiceTests.FreePort() + "/flow");
            // Every run gets a fresh port and host, configured with the name Flow and the greet
            // mediator.
            var host = ServiceHostActivator.Activate(new WorkflowServiceHost(XmlReader.Create(new StringReader(Xoml(Receive(body))))), new ServiceConfigData { Name = "Flow", Xslt = Mediators });
            // The runtime behavior is created here so that the loader can be added to its
            // WorkflowRuntime before the host opens.
            var runtime = new WorkflowRuntimeBehavior();
            var loader = new WSTransferActivityTests.Loader();
            runtime.WorkflowRuntime.AddService(loader);
            host.Description.Behaviors.Add(runtime);
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            // WSHttpBinding without security speaks SOAP 1.2 with WS-Addressing 1.0, the same
            // version Request uses by default.
            host.AddServiceEndpoint("ESB.IGenericContract", new WSHttpBinding(SecurityMode.None), address);
            host.Open();
            var factory = new ChannelFactory<IGenericContract>(new WSHttpBinding(SecurityMode.None), new EndpointAddress(address));
            try
            {
                // The reply is discarded; the tests inspect the instance's MessageResponse
                // instead.
                factory.CreateChannel().ProcessMessage(request);
                return null;
            }
            catch (FaultException e)
            {
                // A fault is returned rather than thrown so that the test can check its text and
                // still get the instance; other exceptions propagate.
                return e;
            }
            finally
            {
                // Set in finally so that the out parameter is assigned both after a reply and
                // after a fault.
                flow = (WorkflowIntegrator)loader.Last;
                factory.Abort();
                host.Close();
            }
        }

        static ValidationErrorCollection Invalid(string xoml)
        {
            // CreateWorkflow validates the markup; the test fails unless it throws
            // WorkflowValidationFailedException, and the error collection is returned.
            return Assert.Throws<WorkflowValidationFailedException>(() => new WorkflowRuntime().CreateWorkflow(XmlReader.Create(new StringReader(xoml)))).Errors;
        }

        static Message Request(string action = "urn:order", MessageVersion version = null)
        {
            // The body "order" is serialized as a string element in the serialization namespace,
            // as the trace test's last assertion shows.
            return Message.CreateMessage(version ?? MessageVersion.Soap12WSAddressing10, action, "order");
        }

        static string Body(Message message)
        {
            // MoveToContent skips whitespace so that ReadOuterXml returns the first body element.
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.MoveToContent();
            return reader.ReadOuterXml();
        }

        /// <summary>
        /// Runs greet with who set to world and writes the result as a SOAP 1.1 message into
        /// MessageResponse.
        /// </summary>
        const string CreateGreeting = "<m:CreateMessage x:Name='create' MediatorName='greet' MessageOutputVersion='Soap11' MessageOutput='{ActivityBind Flow,Path=MessageResponse}'>"
            + "<m:CreateMessage.Parameters><WorkflowParameterBinding ParameterName='who' Value='world' /></m:CreateMessage.Parameters></m:CreateMessage>";

        /// <summary>The integrator's workflow service: it replies with the greeting</summary>
        static ServiceHostBase GreetingService(string attributes = "Topic='orders' Version='1.0'")
        {
            // Only the output version differs from CreateGreeting; the receive wrapper and the
            // mediator config are the same as in Run.
            string xoml = Xoml(Receive(CreateGreeting.Replace("'Soap11'", "'Null'")), attributes);
            return ServiceHostActivator.Activate(new WorkflowServiceHost(XmlReader.Create(new StringReader(xoml))), new ServiceConfigData { Name = "Flow", Xslt = Mediators });
        }

        [Fact]
        public void WorkflowServiceRunsTheIntegratorWhichFillsTheServiceAndItsMediatorsAndReplies()
        {
            Uri address = new Uri("http://127.0.0.1:" + LocalRepositoryServiceTests.FreePort() + "/flow");
            // Version 2.0 and ContextForward ReceiveOnly are checked below to show that the XOML
            // attributes reach the service extension.
            var host = GreetingService("Topic='orders' Version='2.0' ContextForward='ReceiveOnly'");
            host.AddServiceEndpoint("ESB.IGenericContract", new BasicHttpBinding(), address);
            host.Open();
            try
            {
                var factory = new ChannelFactory<IGenericContract>(new BasicHttpBinding(), new EndpointAddress(address));
                Message reply = factory.CreateChannel().ProcessMessage(Message.CreateMessage(MessageVersion.Soap11, "urn:order", "order"));
                Assert.Equal("<hello>world</hello>", Body(reply));
                VirtualServiceExtension service = host.Extensions.Find<VirtualServiceExtension>();
                // The name comes from the service config, topic, version and context forwarding
                // from the XOML attributes, and the single mediator name from the Mediators XML.
                Assert.Equal(new object[] { "Flow", "orders", "2.0", ContextForwardType.ReceiveOnly, "greet" },
                    new object[] { service.Name, service.Topic, service.Version, service.ContextForward, service.Mediators.Cast<MediatorElement>().Single().Name });
                // No Id is given in the markup, yet one is expected to be set.
                Assert.NotEqual(Guid.Empty, service.Id);
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void CreateWorkflowLetsTheRequestContextNameANewInstanceWhichAServiceWithoutItRefuses()
        {
            string id = Guid.NewGuid().ToString();
            Uri address = new Uri("http://127.0.0.1:" + LocalRepositoryServiceTests.FreePort() + "/flow/");
            var host = GreetingService();
            // Only the create endpoint gets CreateWorkflowEndpointBehavior; the plain host is the
            // same service without it.
            host.AddServiceEndpoint("ESB.IGenericContract", new BasicHttpContextBinding(), new Uri(address, "create")).Behaviors.Add(new CreateWorkflowEndpointBehavior());
            var plain = GreetingService();
            plain.AddServiceEndpoint("ESB.IGenericContract", new BasicHttpContextBinding(), new Uri(address, "plain"));
            // Fault details let the refusal's text, with the id in quotes, reach the client.
            plain.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            // The client uses plain BasicHttpBinding, so the reply's context header is read by
            // hand below.
            var factory = new ChannelFactory<IGenericContract>(new BasicHttpBinding());
            try
            {
                host.Open();
                plain.Open();
                Message reply = factory.CreateChannel(new EndpointAddress(new Uri(address, "create"))).ProcessMessage(EsbCoreTests.Request("order", id));
                // The new instance's Id must be the id sent in the request.
                Assert.Equal(id, host.Extensions.Find<VirtualServiceExtension>().Id.ToString());
                // The reply carries the id back as the value of the Context header in the context
                // namespace.
                Assert.Equal(id, XElement.Load(reply.Headers.GetReaderAtHeader(reply.Headers.FindHeader("Context", "http://schemas.microsoft.com/ws/2006/05/context"))).Value);
                // The same id sent to the service without the behavior must be refused with a
                // fault naming that id.
                var e = Assert.ThrowsAny<FaultException>(() => factory.CreateChannel(new EndpointAddress(new Uri(address, "plain"))).ProcessMessage(EsbCoreTests.Request("order", id)));
                Assert.Contains("'" + id + "'", e.Message);
            }
            finally
            {
                // Abort rather than Close, so cleanup neither throws nor waits when an assertion
                // has already failed.
                factory.Abort();
                plain.Abort();
                host.Abort();
            }
        }

        [Fact]
        public void CreateMessageTransformsWithTheMediatorAndItsParametersIntoTheChosenVersion()
        {
            WorkflowIntegrator flow;
            Run(CreateGreeting, Request(), out flow);
            // The request is SOAP 1.2 with addressing, so a SOAP 1.1 response shows the chosen
            // output version was applied.
            Assert.Equal(MessageVersion.Soap11, flow.MessageResponse.Version);
            Assert.Equal("<hello>world</hello>", Body(flow.MessageResponse));

            // An unknown mediator name must end in a fault naming it.
            Exception error = Run(CreateGreeting.Replace("'greet'", "'nope'"), Request(), out flow);
            Assert.Contains("Missing mediator 'nope'", error.Message);
        }

        [Fact]
        public void CreateMessageValidatorWantsTheMediatorAndParameterValues()
        {
            var errors = Invalid(Xoml("<m:CreateMessage x:Name='create'><m:CreateMessage.Parameters><WorkflowParameterBinding ParameterName='who' /></m:CreateMessage.Parameters></m:CreateMessage>"));
            // Two errors, in this order: the missing mediator name, then the parameter without a
            // value, reported under the parameter's own name.
            Assert.Equal(new[] { "MediatorName", "who" }, errors.Select(e => e.PropertyName));
            // A binding to a property that Flow lacks gives exactly one error, on MessageOutput.
            Assert.Equal("MessageOutput", Invalid(Xoml("<m:CreateMessage x:Name='create' MediatorName='greet' MessageOutput='{ActivityBind Flow,Path=NoSuch}' />")).Single().PropertyName);
        }

        [Fact]
        public void CopyMessageMakesIndependentCopiesAndNeedsItsInput()
        {
            string copy = "<m:CopyMessage x:Name='copy' MessageInput='{ActivityBind Flow,Path=MessageRequest}' MessageOutput='{ActivityBind Flow,Path=MessageResponse}' />";
            WorkflowIntegrator flow;
            Assert.Null(Run(copy, Request(), out flow));
            Assert.Equal(Body(flow.MessageRequest), Body(flow.MessageResponse));
            // The helper is expected to find a binding for CopyMessage's input property in this
            // flow, but none for XPathInspector's, which has no activity here.
            Assert.True(WfHelpers.FindBinding(flow, CopyMessage.MessageInputProperty));
            Assert.False(WfHelpers.FindBinding(flow, XPathInspector.MessageInputProperty));

            // Input bound to MessageResponse, which holds nothing yet when the copy runs, must
            // fail with a fault naming the activity.
            Assert.Contains("Missing InputMessage in the activity 'copy'", Run(copy.Replace("Path=MessageRequest", "Path=MessageResponse"), Request(), out flow).Message);
            // An explicit null binding fails validation on MessageInput alone.
            Assert.Equal("MessageInput", Invalid(Xoml("<m:CopyMessage x:Name='copy' MessageInput='{x:Null}' />")).Single().PropertyName);
        }

        [Fact]
        public void TraceWriteWritesEachCombinationOfTextFormatAndMessage()
        {
            using (var trace = new TraceCapture())
            {
                WorkflowIntegrator flow;
                Run("<m:TraceWriteActivity x:Name='t1' /><m:TraceWriteActivity x:Name='t2' Text='hello' /><m:TraceWriteActivity x:Name='t3' Format='plain' />"
                    + "<m:TraceWriteActivity x:Name='t4' Format='say {0}!' Text='hello' /><m:TraceWriteActivity x:Name='t5' Message='{ActivityBind Flow,Path=MessageRequest}' />"
                    + "<m:TraceWriteActivity x:Name='t6' Text='with' Message='{ActivityBind Flow,Path=MessageRequest}' />", Request(), out flow); // no reply: the trace is the result
                // Keeps each line from CHECKPOINT onwards and strips a trailing carriage return,
                // so that the comparison holds with either line ending.
                string[] lines = trace.Text.Split('\n').Where(l => l.Contains("CHECKPOINT")).Select(l => l.Substring(l.IndexOf("CHECKPOINT")).TrimEnd('\r')).ToArray();
                // Format replaces {0} with Text (t4), a format without a placeholder is written as
                // is (t3), and a message adds nothing to the checkpoint line (t5, t6).
                Assert.Equal(new[] { "CHECKPOINT at t1", "CHECKPOINT at t2: hello", "CHECKPOINT at t3: plain", "CHECKPOINT at t4: say hello!", "CHECKPOINT at t5", "CHECKPOINT at t6: with" }, lines);
                // Splitting on the body text gives one piece more than its count, so 2 means that
                // exactly t5 and t6 wrote the message.
                Assert.Equal(2, trace.Text.Split(new[] { ">order</" }, StringSplitOptions.None).Length - 1);
                // After two traces the request body still reads back whole, so writing a message
                // to the trace leaves it usable.
                Assert.Equal("<string xmlns=\"http://schemas.microsoft.com/2003/10/Serialization/\">order</string>", Body(flow.MessageRequest));
            }
        }

        static string Branch(string name, string match, string xpath)
        {
            // A branch without a match gets no condition and acts as the else branch, with
            // MatchElement None.
            string condition = match == null ? "" : "<m:XPathIfElseBranch.Condition><m:XPathIfElseBranchCondition /></m:XPathIfElseBranch.Condition>";
            return "<m:XPathIfElseBranch x:Name='" + name + "' MatchElement='" + (match ?? "None") + "' XPath='" + xpath + "'>" + condition
                + "<m:TraceWriteActivity x:Name='" + name + "Trace' /></m:XPathIfElseBranch>";
        }

        static string IfElse(string name, params string[] branches)
        {
            // Every XPathIfElse here tests the request message bound from Flow.
            return "<m:XPathIfElse x:Name='" + name + "' Message='{ActivityBind Flow,Path=MessageRequest}'>" + string.Concat(branches) + "</m:XPathIfElse>";
        }

        [Fact]
        public void XPathIfElseRunsTheFirstBranchWhoseConditionHoldsOrTheElse()
        {
            Message request = Request();
            // The From address carries a DNS identity for the claim branch to match.
            request.Headers.From = new EndpointAddress(new Uri("http://client/"), EndpointIdentity.CreateDnsIdentity("client"));
            using (var trace = new TraceCapture())
            {
                WorkflowIntegrator flow;
                // byAction runs a2, byElse falls to e2, byEnvelope picks v2 because the request is
                // SOAP 1.2, and byClaim tests the DNS claim type.
                Run(IfElse("byAction", Branch("a1", "Action", "urn:other"), Branch("a2", "Action", "urn:order"), Branch("a3", null, ""))
                    + IfElse("byElse", Branch("e1", "Action", "urn:other"), Branch("e2", null, ""))
                    + IfElse("byEnvelope", Branch("v1", "EnvelopeVersion", EnvelopeVersion.Soap11.ToString()), Branch("v2", "EnvelopeVersion", EnvelopeVersion.Soap12.ToString()))
                    + IfElse("byClaim", Branch("c1", "IdentityClaimType", "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/dns"), Branch("c2", null, "")), request, out flow);
                // 14 is the length of "CHECKPOINT at ", so each entry is the name of the trace
                // activity that ran.
                string[] ran = trace.Text.Split('\n').Where(l => l.Contains("CHECKPOINT at ")).Select(l => l.Substring(l.IndexOf("CHECKPOINT at ") + 14).Trim()).ToArray();
                // Mono's MessageHeaders.From keeps no identity: the claim branch cannot match there
                Assert.Equal(new[] { "a2Trace", "e2Trace", "v2Trace", Type.GetType("Mono.Runtime") != null ? "c2Trace" : "c1Trace" }, ran);
            }
        }

        [Fact]
        public void XPathIfElseValidatorsAndToolboxItem()
        {
            // An empty XPathIfElse and one holding a non-branch child each give a single error,
            // told apart by error number.
            Assert.Equal(1292, Invalid(Xoml("<m:XPathIfElse x:Name='empty' Message='{ActivityBind Flow,Path=MessageRequest}' />")).Single().ErrorNumber);
            Assert.Equal(1293, Invalid(Xoml("<m:XPathIfElse x:Name='mixed' Message='{ActivityBind Flow,Path=MessageRequest}'><m:TraceWriteActivity x:Name='t' /></m:XPathIfElse>")).Single().ErrorNumber);
            // Without a Message binding, and with a branch whose XPath is empty, the errors come
            // in this order: Message, then XPath.
            Assert.Equal(new[] { "Message", "XPath" }, Invalid(Xoml("<m:XPathIfElse x:Name='unbound'>" + Branch("b", "Body", "") + "</m:XPathIfElse>")).Select(e => e.PropertyName));

            // The toolbox item type is read from the attribute and built with the constructor that
            // takes the component type.
            Type itemType = TypeDescriptor.GetAttributes(typeof(XPathIfElse)).OfType<ToolboxItemAttribute>().Single().ToolboxItemType;
            var item = (ToolboxItem)Activator.CreateInstance(itemType, typeof(XPathIfElse));
            // Without a designer host, the item still creates one XPathIfElse that already holds
            // two branches.
            var ifElse = (XPathIfElse)item.CreateComponents(null).Single();
            Assert.Equal(2, ifElse.Activities.OfType<XPathIfElseBranch>().Count());
        }

        [Fact]
        public void XPathInspectorSetsMatchFromItsXPathAndValidates()
        {
            // Doubled braces survive string.Format as ActivityBind braces; the namespace binding
            // maps prefix s for the XPath.
            string inspector = "<m:XPathInspector x:Name='inspect' MatchElement='{0}' XPath='{1}' MessageInput='{{ActivityBind Flow,Path=MessageRequest}}'>"
                + "<m:XPathInspector.Namespaces><WorkflowParameterBinding ParameterName='s' Value='http://www.w3.org/2003/05/soap-envelope' /></m:XPathInspector.Namespaces></m:XPathInspector>";
            // Request's default action is urn:order, so matching on Action sets Match true for
            // urn:order and false for urn:other.
            foreach (var expected in new[] { Tuple.Create("urn:order", true), Tuple.Create("urn:other", false) })
            {
                WorkflowIntegrator flow;
                Run(string.Format(inspector, "Action", expected.Item1), Request(), out flow);
                Assert.Equal(expected.Item2, ((XPathInspector)flow.GetActivityByName("inspect")).Match);
            }
            WorkflowIntegrator failed;
            // A Root match with an envelope XPath is expected to make the activity fail, and the
            // fault names the activity.
            Exception error = Run(string.Format(inspector, "Root", "/s:Envelope"), Request(), out failed);
            Assert.Contains("XPathInspector failed in the activity 'inspect'", error.Message);

            // An inspector with neither input nor XPath reports both, input first.
            Assert.Equal(new[] { "MessageInput", "XPath" }, Invalid(Xoml("<m:XPathInspector x:Name='inspect' MatchElement='Body' />")).Select(e => e.PropertyName));
        }
    }
}
