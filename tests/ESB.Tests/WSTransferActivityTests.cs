/*
 * Tests the WSRT activities inside a hosted XOML workflow service by sending SOAP 1.1 messages
 * over basic HTTP and checking the reply's action and body, or the fault's message. Xoml builds a
 * workflow whose ReceiveActivity routes each request on its Action header to one branch per
 * operation. Each Send call opens a fresh WorkflowServiceHost on a free port. A Loader can set
 * activity properties as the workflow is created, and it keeps that workflow so a test can read
 * the activity's state afterwards. Set builds such a loader for one named activity, and Request
 * builds the message with optional resource-transfer and descriptor headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using System.Xml;
using System.Xml.Linq;
using WSTransferActivity;
using Xunit;

namespace ESB.Tests
{
    /// <summary>The WSRT activities in a XOML workflow service like examples/EsbHost/Transfer, sent messages over HTTP.</summary>
    public class WSTransferActivityTests
    {
        /// <summary>
        /// WS-Transfer namespace. Request actions append /Create, /Get, /Put or /Delete to it, and
        /// the tests expect reply actions that append Response to the same name.
        /// </summary>
        const string Wxf = "http://schemas.xmlsoap.org/ws/2004/09/transfer";
        const string Rt = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer";
        /// <summary>
        /// Namespace of the ResourceDescriptor header and of each of its child elements.
        /// </summary>
        const string Sb = "http://servicebus.example/schemas/sb/2005/06/servicebus";
        const string MexAction = "http://schemas.xmlsoap.org/ws/2004/09/mex/GetMetadata/Request";
        /// <summary>
        /// XPath dialect URI that the Get tests list in SupportedDialects and send as the Dialect
        /// attribute.
        /// </summary>
        const string XPathDialect = "http://www.w3.org/TR/1999/REC-xpath-19991116";
        static readonly XNamespace RtNs = Rt, SbNs = Sb, Wsa = "http://www.w3.org/2005/08/addressing";

        /// <summary>
        /// Namespace declarations shared by the full workflow and the single-activity workflow in
        /// the Mex test: m maps to the mediator activities, t to the WSRT activities and w to the
        /// workflow-service activities.
        /// </summary>
        const string Ns = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/workflow' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' "
            + "xmlns:m='clr-namespace:MediatorActivityLibrary;Assembly=ESB.MediatorActivityLibrary' xmlns:t='clr-namespace:WSTransferActivity;Assembly=WSTransferActivity' "
            + "xmlns:w='clr-namespace:System.Workflow.Activities;Assembly=System.WorkflowServices'";
        /// <summary>
        /// Binds each WSRT activity to the same root properties that the ReceiveActivity binds to
        /// its message parameter and return value, so the activity reads the received message and
        /// sets the reply.
        /// </summary>
        const string Bind = "MessageRequest='{ActivityBind Flow,Path=MessageRequest}' MessageResponse='{ActivityBind Flow,Path=MessageResponse}'";

        /// <summary>
        /// Builds a branch taken when the request's Action equals the given action, holding the
        /// WSRT_ activity of that name. For "Create" the branch is bCreate and the activity is
        /// create, the lower-cased name that Set and Loader.Activity look up. The attributes text
        /// is appended as is, so it must begin with a space.
        /// </summary>
        static string Branch(string action, string activity, string attributes = "")
        {
            return "<m:XPathIfElseBranch x:Name='b" + activity + "' MatchElement='Action' XPath='" + action + "'><m:XPathIfElseBranch.Condition><m:XPathIfElseBranchCondition /></m:XPathIfElseBranch.Condition>"
                + "<t:WSRT_" + activity + " x:Name='" + activity.ToLower() + "' " + Bind + attributes + " /></m:XPathIfElseBranch>";
        }

        /// <summary>
        /// A ReceiveActivity that may create an instance for ProcessMessage binds the message to
        /// MessageRequest and the return value to MessageResponse, then routes on Action. Only
        /// Create gets ResourceName 'order' and ResourceTopic 'examples', which the Create test
        /// expects back in the descriptor.
        /// </summary>
        static readonly string Xoml = "<m:WorkflowIntegrator x:Name='Flow' Topic='examples' Version='1.0' " + Ns + "><w:ReceiveActivity x:Name='receive' CanCreateInstance='True'>"
            + "<w:ReceiveActivity.ServiceOperationInfo><w:TypedOperationInfo Name='ProcessMessage' ContractType='{x:Type p:IGenericContract}' xmlns:p='clr-namespace:ESB;Assembly=ESB.Contracts' /></w:ReceiveActivity.ServiceOperationInfo>"
            + "<w:ReceiveActivity.ParameterBindings><WorkflowParameterBinding ParameterName='(ReturnValue)' Value='{ActivityBind Flow,Path=MessageResponse}' />"
            + "<WorkflowParameterBinding ParameterName='message' Value='{ActivityBind Flow,Path=MessageRequest}' /></w:ReceiveActivity.ParameterBindings>"
            + "<m:XPathIfElse x:Name='route' Message='{ActivityBind Flow,Path=MessageRequest}'>"
            + Branch(Wxf + "/Create", "Create", " ResourceName='order' ResourceTopic='examples'") + Branch(Wxf + "/Get", "Get") + Branch(Wxf + "/Put", "Put") + Branch(Wxf + "/Delete", "Delete") + Branch(MexAction, "Mex")
            + "</m:XPathIfElse></w:ReceiveActivity></m:WorkflowIntegrator>";

        /// <summary>Sets the activities' plain properties; keeps the last workflow.</summary>
        internal class Loader : DefaultWorkflowLoaderService
        {
            /// <summary>
            /// Runs on each workflow right after it is created and before it handles the request,
            /// so properties set here apply to that run.
            /// </summary>
            public Action<Activity> Setup;
            /// <summary>
            /// The most recent workflow; because each Send opens its own host, this is the one that
            /// handled the last request.
            /// </summary>
            public Activity Last;
            protected override Activity CreateInstance(XmlReader workflowDefinitionReader, XmlReader rulesReader)
            {
                Last = base.CreateInstance(workflowDefinitionReader, rulesReader);
                if (Setup != null)
                    Setup(Last);
                return Last;
            }
            /// <summary>
            /// Lets a test read what an activity parsed once the request has finished, for example
            /// WSRT_Put's descriptor.
            /// </summary>
            public T Activity<T>(string name) where T : Activity { return (T)Last.GetActivityByName(name); }
        }

        /// <summary>Hosts the XOML, sends the request, returns the reply's body (or null) and action.</summary>
        static XElement Send(Message request, out string action, Loader loader = null, ServiceConfigData config = null)
        {
            // A fresh free port on each call keeps the hosts of successive sends from colliding.
            Uri address = new Uri("http://127.0.0.1:" + LocalRepositoryServiceTests.FreePort() + "/transfer");
            // Without config data, a config named Transfer with no other fields set is used.
            var host = ServiceHostActivator.Activate(new WorkflowServiceHost(XmlReader.Create(new StringReader(Xoml))), config ?? new ServiceConfigData { Name = "Transfer" });
            var runtime = new WorkflowRuntimeBehavior();
            // Registering the loader as the runtime's loader service is what lets Setup reach each
            // new workflow; a plain Loader changes nothing.
            runtime.WorkflowRuntime.AddService(loader ?? new Loader());
            host.Description.Behaviors.Add(runtime);
            // Puts exception details into faults, so Fault can match the text of the activity's
            // error.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.AddServiceEndpoint("ESB.IGenericContract", new BasicHttpBinding(), address);
            host.Open();
            var factory = new ChannelFactory<IGenericContract>(new BasicHttpBinding(), new EndpointAddress(address));
            try
            {
                Message reply = factory.CreateChannel().ProcessMessage(request);
                action = reply.Headers.Action;
                // Put and Delete replies carry no body, which callers see as null.
                if (reply.IsEmpty)
                    return null;
                XmlDictionaryReader body = reply.GetReaderAtBodyContents();
                body.MoveToContent();
                // Only the body's first element is returned.
                return (XElement)XNode.ReadFrom(body);
            }
            finally
            {
                // In finally so the channel and host are torn down even when the call throws a
                // FaultException.
                factory.Abort();
                host.Close();
            }
        }

        /// <summary>
        /// Overload for tests that don't check the reply's action.
        /// </summary>
        static XElement Send(Message request, Loader loader = null, ServiceConfigData config = null)
        {
            string action;
            return Send(request, out action, loader, config);
        }

        /// <summary>
        /// Builds a loader that casts the named activity to T and calls set on it at creation; for
        /// example, Set&lt;WSRT_Get&gt;("get", ...) can add child activities before the run.
        /// </summary>
        static Loader Set<T>(string name, Action<T> set) where T : Activity
        {
            return new Loader { Setup = w => set((T)w.GetActivityByName(name)) };
        }

        /// <summary>
        /// Expects Send to throw a FaultException and returns its message, which holds the
        /// activity's error text because fault details are turned on.
        /// </summary>
        static string Fault(Message request, Loader loader = null)
        {
            return Assert.ThrowsAny<FaultException>(() => Send(request, loader)).Message;
        }

        /// <summary>
        /// The ResourceTransfer header has empty content and is added only when resourceTransfer is
        /// true; the descriptor header is added only when one is given.
        /// </summary>
        static Message Request(string action, XElement body = null, bool resourceTransfer = false, ResourceDescriptorHeader descriptor = null)
        {
            Message message = body == null ? Message.CreateMessage(MessageVersion.Soap11, action) : Message.CreateMessage(MessageVersion.Soap11, action, body.CreateReader());
            if (resourceTransfer)
                message.Headers.Add(MessageHeader.CreateHeader("ResourceTransfer", Rt, ""));
            if (descriptor != null)
                message.Headers.Add(descriptor);
            return message;
        }

        /// <summary>
        /// Writes Name, Topic, Created and Expires children, each in the Sb namespace; each
        /// "key|value" item is split on '|' into element name and text.
        /// </summary>
        class ResourceDescriptorHeader : MessageHeader
        {
            public override string Name { get { return "ResourceDescriptor"; } }
            public override string Namespace { get { return Sb; } }
            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                foreach (var item in new[] { "Name|order", "Topic|examples", "Created|2025-01-01T00:00:00", "Expires|2025-02-01T00:00:00" })
                    writer.WriteElementString(item.Split('|')[0], Sb, item.Split('|')[1]);
            }
        }

        /// <summary>
        /// Builds a wsrt:Create body whose mex Metadata holds a Lifetime with the given current and
        /// termination times, both as text, so invalid values can be sent too.
        /// </summary>
        static XElement Lifetime(string current, string termination)
        {
            return new XElement(RtNs + "Create", new XElement((XNamespace)"http://schemas.xmlsoap.org/ws/2004/09/mex" + "Metadata",
                new XElement(RtNs + "Lifetime", new XElement(RtNs + "TerminateAt", new XElement(RtNs + "CurrentTime", current), new XElement(RtNs + "TerminationTime", termination)))));
        }

        /// <summary>
        /// The first send carries no lifetime, so the activity's own values appear: the service's
        /// address, the ResourceName and ResourceTopic from the XOML, Created near now, and Expires
        /// as DateTime.MaxValue. The second send sets ResourceUri and sends a lifetime; the URI
        /// becomes the address, and the lifetime times become Created and Expires.
        /// </summary>
        [Fact]
        public void CreateAnswersTheEndpointReferenceWithTheResourceDescriptor()
        {
            string action;
            // Taken one second early as a margin for the Created check below.
            DateTime before = DateTime.Now.AddSeconds(-1);
            XElement created = Send(Request(Wxf + "/Create", new XElement("order")), out action);
            Assert.Equal(Wxf + "/CreateResponse", action);
            Assert.Equal(XName.Get("ResourceCreated", Wxf), created.Name);
            Assert.StartsWith("http://127.0.0.1:", created.Element(Wsa + "Address").Value);
            XElement descriptor = created.Element(Wsa + "ReferenceParameters").Element(SbNs + "ResourceDescriptor");
            Assert.Equal("order", descriptor.Element(SbNs + "Name").Value);
            Assert.Equal("examples", descriptor.Element(SbNs + "Topic").Value);
            Assert.InRange(XmlConvert.ToDateTime(descriptor.Element(SbNs + "Created").Value, XmlDateTimeSerializationMode.Local), before, DateTime.Now);
            Assert.Equal(DateTime.MaxValue, XmlConvert.ToDateTime(descriptor.Element(SbNs + "Expires").Value, XmlDateTimeSerializationMode.Unspecified));

            var loader = Set<WSRT_Create>("create", a => a.ResourceUri = "http://127.0.0.1/orders/42");
            created = Send(Request(Wxf + "/Create", Lifetime("2025-01-01T00:00:00Z", "2025-02-01T00:00:00Z"), true), loader);
            Assert.Equal("http://127.0.0.1/orders/42", created.Element(Wsa + "Address").Value);
            descriptor = created.Element(Wsa + "ReferenceParameters").Element(SbNs + "ResourceDescriptor");
            Assert.Equal(new[] { new DateTime(2025, 1, 1), new DateTime(2025, 2, 1) }, new[] { "Created", "Expires" }.Select(n => XmlConvert.ToDateTime(descriptor.Element(SbNs + n).Value, XmlDateTimeSerializationMode.Utc)));
        }

        [Fact]
        public void GetAnswersTheFirstResultOrAllForAResourceTransfer()
        {
            string action;
            // One AddResult child makes exactly one result, which comes back as the bare order
            // element.
            XElement first = Send(Request(Wxf + "/Get"), out action, Set<WSRT_Get>("get", a => a.Activities.Add(new AddResult())));
            Assert.Equal(Wxf + "/GetResponse", action);
            Assert.Equal("<order>42</order>", first.ToString());

            // Listing the XPath dialect lets the request's Dialect attribute pass; the two
            // children make two results, each wrapped in wsrt:Result inside a GetResponse.
            var loader = Set<WSRT_Get>("get", a => { a.SupportedDialects = new List<string> { XPathDialect }; a.Activities.Add(new AddResult()); a.Activities.Add(new AddResult()); });
            XElement all = Send(Request(Wxf + "/Get", new XElement(RtNs + "Get", new XAttribute("Dialect", XPathDialect), new XElement(RtNs + "Expression", "/order")), true), loader);
            Assert.Equal(RtNs + "GetResponse", all.Name);
            Assert.Equal(2, all.Elements(RtNs + "Result").Count());
            Assert.Equal("42", all.Elements(RtNs + "Result").First().Value);
        }

        /// <summary>A child of WSRT_Get that adds a result.</summary>
        class AddResult : Activity
        {
            /// <summary>
            /// Adds an order element holding 42 to the parent's Results and closes at once; it must
            /// be a direct child of WSRT_Get because Parent is cast to that type.
            /// </summary>
            protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
            {
                ((WSRT_Get)Parent).Results.Add(new WSTransfer.Result(new XElement("order", 42)));
                return ActivityExecutionStatus.Closed;
            }
        }

        [Fact]
        public void PutReadsTheResourceDescriptorHeaderAndAnswersAPutResponse()
        {
            string action;
            var loader = new Loader();
            // Put answers with an empty body; the loader is kept so the parsed descriptor can be
            // read after the run.
            Assert.Null(Send(Request(Wxf + "/Put", new XElement("order"), false, new ResourceDescriptorHeader()), out action, loader));
            Assert.Equal(Wxf + "/PutResponse", action);
            Assert.Equal("order", loader.Activity<WSRT_Put>("put").ResourceDescriptor.Name);

            // Lists Replace as the only supported mode for the fragment Put that follows.
            loader = Set<WSRT_Put>("put", a => a.SupportedModes = new List<string> { Rt + "/Modes/Replace" });
            XElement fragment = new XElement(RtNs + "Put", new XElement(RtNs + "Fragment", new XElement(RtNs + "Expression", "/order/id"), new XElement(RtNs + "Value", "43")));
            Assert.Null(Send(Request(Wxf + "/Put", fragment, true, new ResourceDescriptorHeader()), out action, loader));
            Assert.Equal(Wxf + "/PutResponse", action);
            Assert.Equal("examples", loader.Activity<WSRT_Put>("put").ResourceDescriptor.Topic);
        }

        [Fact]
        public void DeleteReadsTheResourceDescriptorHeaderAndAnswersADeleteResponse()
        {
            string action;
            var loader = new Loader();
            Assert.Null(Send(Request(Wxf + "/Delete", null, false, new ResourceDescriptorHeader()), out action, loader));
            Assert.Equal(Wxf + "/DeleteResponse", action);
            // Expires is read from the header's Expires element, not computed.
            Assert.Equal(new DateTime(2025, 2, 1), loader.Activity<WSRT_Delete>("delete").ResourceDescriptor.Expires);
        }

        /// <summary>
        /// With no Wsdl on the activity, the reply holds the config's WSDL; when the activity's own
        /// Wsdl is set, it wins. Both replies carry the GetResponse action.
        /// </summary>
        [Fact]
        public void MexAnswersTheWsdlOfTheActivityElseOfTheConfigData()
        {
            string action;
            XElement wsdl = Send(Request(MexAction), out action, null, new ServiceConfigData { Name = "Transfer", Wsdl = "<definitions name='config' />" });
            Assert.Equal(Wxf + "/GetResponse", action);
            Assert.Equal("config", (string)wsdl.Attribute("name"));

            var loader = Set<WSRT_Mex>("mex", a => a.Wsdl = "<definitions name='own' />");
            Assert.Equal("own", (string)Send(Request(MexAction), loader, new ServiceConfigData { Name = "Transfer", Wsdl = "<definitions name='config' />" }).Attribute("name"));
        }

        [Fact]
        public void MexFailsWithoutWsdlOrOutsideAnOperation()
        {
            // With no WSDL on either the activity or the config, the request faults.
            Assert.Contains("Missing wsdl metadata in the config", Fault(Request(MexAction)));

            // Runs WSRT_Mex alone in a plain runtime, with no ReceiveActivity and so no current
            // OperationContext; the handler captures the exception that terminates the workflow.
            var runtime = new WorkflowRuntime();
            Exception error = null;
            runtime.WorkflowTerminated += (s, e) => error = e.Exception;
            runtime.CreateWorkflow(XmlReader.Create(new StringReader("<t:WSRT_Mex x:Name='alone' " + Ns + " />"))).Start();
            Assert.IsType<InvalidOperationException>(error);
            Assert.Equal("The alone activity must run within the ReceiveActivity - valid OperationContext.Current", error.Message);
        }

        [Fact]
        public void RequestsBreakingARuleFailWithTheRulesMessage()
        {
            // Two expressions in one Get, used for both the limit check and the dialect check.
            XElement expressions = new XElement(RtNs + "Get", new XAttribute("Dialect", XPathDialect), new XElement(RtNs + "Expression", "/a"), new XElement(RtNs + "Expression", "/b"));
            var loader = Set<WSRT_Get>("get", a => a.ExpressionsLimit = 1);
            Assert.Contains("The request carries 2 expressions; at most 1 are allowed", Fault(Request(Wxf + "/Get", expressions, true), loader));
            loader = Set<WSRT_Get>("get", a => a.SupportedDialects = new List<string> { "urn:other" });
            Assert.Contains("The dialect '" + XPathDialect + "' is not supported", Fault(Request(Wxf + "/Get", expressions, true), loader));

            // A resource-transfer Put with no Fragment at all.
            Assert.Contains("A resource-transfer Put must carry at least one wsrt:Fragment", Fault(Request(Wxf + "/Put", new XElement(RtNs + "Put"), true)));
            XElement insert = new XElement(RtNs + "Put", new XElement(RtNs + "Fragment", new XAttribute("Mode", Rt + "/Modes/Insert"), new XElement(RtNs + "Expression", "/order"), new XElement(RtNs + "Value", "x")));
            loader = Set<WSRT_Put>("put", a => a.SupportedModes = new List<string> { Rt + "/Modes/Replace" });
            Assert.Contains("The mode '" + Rt + "/Modes/Insert' is not supported", Fault(Request(Wxf + "/Put", insert, true), loader));
            loader = Set<WSRT_Put>("put", a => a.FragmentsLimit = 1);
            // Repeating the Insert body's children gives two fragments against a limit of 1.
            Assert.Contains("The request carries 2 fragments; at most 1 are allowed", Fault(Request(Wxf + "/Put", new XElement(insert.Name, insert.Elements(), insert.Elements()), true), loader));
            // The text "soon" can't be read as an xs:dateTime, so Create faults.
            Assert.Contains("wsrt:TerminationTime must be an xs:dateTime", Fault(Request(Wxf + "/Create", Lifetime("2025-01-01T00:00:00Z", "soon"), true)));
        }
    }
}
