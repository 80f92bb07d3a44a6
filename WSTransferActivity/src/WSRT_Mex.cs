/*
 * Builds a response message carrying WSDL metadata as a workflow activity. Execute first raises
 * Invoking so subscribers can act before the lookup, then, only if Wsdl is empty, finds the WSDL
 * through the current WCF operation's host extensions: a ServiceConfigDataService repository
 * first, otherwise a .wsdl file next to the service's virtual path. The resulting text is parsed
 * either as inline XML or as a path, and its root element is wrapped in a GetResponse whose
 * message lands in MessageResponse. All work happens in one synchronous Execute call.
 */
#pragma warning disable 1591

namespace WSTransferActivity
{
    using System;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.Activities;
    using System.Diagnostics;
    using ESB;
    using System.Xml;
    using System.IO;
    using WSTransfer;
    using System.Web.Hosting;
    using System.ServiceModel.Activation;

    /// <summary>
    /// Puts the activity in the workflow toolbox and draws it with WSRTActivityDesigner at design
    /// time.
    /// </summary>
    [ToolboxItem(typeof(ActivityToolboxItem)),
    Designer(typeof(WSRTActivityDesigner), typeof(System.ComponentModel.Design.IDesigner))]
    public class WSRT_Mex : Activity
    {

        #region Dependency Property Declarations + accesors
        /// <summary>
        /// Backed by workflow dependency-property storage, so the value can be bound to other
        /// activities' properties in the designer.
        /// </summary>
        public static DependencyProperty MessageRequestProperty = DependencyProperty.Register("MessageRequest", typeof(Message), typeof(WSRT_Mex));
        [Description("UnTyped Message Request"), Category("Message"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Message MessageRequest
        {
            get
            {
                return ((Message)(base.GetValue(WSRT_Mex.MessageRequestProperty)));
            }
            set
            {
                base.SetValue(WSRT_Mex.MessageRequestProperty, value);
            }
        }

        /// <summary>
        /// Execute overwrites this on every run with the message built from the WSDL root element,
        /// so downstream activities can bind to it.
        /// </summary>
        public static DependencyProperty MessageResponseProperty = DependencyProperty.Register("MessageResponse", typeof(Message), typeof(WSRT_Mex));
        [Description("UnTyped Message Response"), Category("Message"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Message MessageResponse
        {
            get
            {
                return ((Message)(base.GetValue(WSRT_Mex.MessageResponseProperty)));
            }
            set
            {
                base.SetValue(WSRT_Mex.MessageResponseProperty, value);
            }
        }
        #endregion

        #region Support members

        /// <summary>
        /// A plain field, not a dependency property; it may hold WSDL XML text or a file path. When
        /// Execute finds it empty, it stores the discovered text here, so the value stays on this
        /// activity instance.
        /// </summary>
        string wsdl = null;
        public string Wsdl
        {
            get { return this.wsdl; }
            set { this.wsdl = value; }
        }
        #endregion Support members

        [Description("Please specify the method to be called before the activity is executed"), Category("Handlers"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public event EventHandler Invoking
        {
            add
            {
                base.AddHandler(WSRT_Mex.InvokingEvent, value);
            }
            remove
            {
                base.RemoveHandler(WSRT_Mex.InvokingEvent, value);
            }
        }
        /// <summary>
        /// Raised at the very start of Execute, before Wsdl is checked, so a handler may still set
        /// Wsdl.
        /// </summary>
        public static DependencyProperty InvokingEvent = DependencyProperty.Register("Invoking", typeof(EventHandler), typeof(WSRT_Mex));

        public WSRT_Mex()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "WSRT_Mex";
        }

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Trace.WriteLine(String.Format("[{0}]: Executing ...", this.Name));

            // send the invoking event for subscribers
            this.RaiseEvent(WSRT_Mex.InvokingEvent, this, EventArgs.Empty);

            // A non-empty Wsdl skips every host lookup, including the OperationContext check.
            if (String.IsNullOrEmpty(this.Wsdl))
            {
                Trace.WriteLine(String.Format("[{0}]: Wsdl resource is going to get either from the repository or virtualpath", this.Name));

                // make sure we are running within the context of ReceiveActvity
                if (OperationContext.Current != null)
                {
                    // if it is a dedicated service try to load it from the repository
                    ServiceConfigDataService servicerepository = OperationContext.Current.Host.Extensions.Find<ServiceConfigDataService>();
                    // A repository whose Wsdl is itself empty is not treated as an error here; the
                    // empty check further down throws instead.
                    if (servicerepository != null)
                    {
                        this.Wsdl = servicerepository.ServiceConfigData.Wsdl;
                        Trace.WriteLine(String.Format("[{0}]: Wsdl text resource has been loaded from repository", this.Name));
                    }
                    else
                    {
                        // if not - we are running within the global inspection service which serves all hosted services
                        VirtualPathExtension vpExtension = OperationContext.Current.Host.Extensions.Find<VirtualPathExtension>();
                        if (vpExtension != null)
                        {
                            // The file is read under the identity returned by
                            // HostingEnvironment.Impersonate, which is reverted when the using
                            // block disposes it.
                            using (IDisposable impersonatedUser = HostingEnvironment.Impersonate())
                            {
                                // build WSDL virtual path and try to load it
                                string wsdlVirtualPath = Path.ChangeExtension(vpExtension.VirtualPath, "wsdl");
                                // For example, a virtual path "/Services/Order.svc" becomes
                                // "/Services/Order.wsdl". If that file is absent, Wsdl stays empty
                                // and the later check throws.
                                if (HostingEnvironment.VirtualPathProvider.FileExists(wsdlVirtualPath))
                                {
                                    using (Stream stream = HostingEnvironment.VirtualPathProvider.GetFile(wsdlVirtualPath).Open())
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        Wsdl = reader.ReadToEnd();
                                        Trace.WriteLine(String.Format("[{0}]: Wsdl text resource has been loaded from virtualPath={1}", this.Name, wsdlVirtualPath));
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without an OperationContext there is no host to search, so execution fails
                    // here instead of falling through.
                    Trace.WriteLine(String.Format("[{0}]: Activity must run within the ReceiveActivity - valid OperationContext.Current", this.Name));
                    throw new InvalidOperationException(String.Format("The {0} activity must run within the ReceiveActivity - valid OperationContext.Current", this.Name));
                }

                // ... make sure that this thing is not empty till now - we are desparate
                if (String.IsNullOrEmpty(this.Wsdl))
                {
                    // Reached when the repository gave an empty value, no extension was found, or
                    // the .wsdl file did not exist.
                    Trace.WriteLine(String.Format("[{0}]: Missing wsdl metadata in the config", this.Name));
                    throw new ArgumentException("Missing wsdl metadata in the config");
                }
            }

            XmlDocument wsdlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            wsdlDocument.XmlResolver = null;
            // "  <wsdl:definitions ...>" trims to start with '<' and is parsed as XML text;
            // "C:\meta\svc.wsdl" does not, so it is loaded as a path.
            if (this.Wsdl.Trim().StartsWith("<"))
            {
                wsdlDocument.LoadXml(this.Wsdl);
                Trace.WriteLine(String.Format("[{0}]: Wsdl xml resource has been loaded direct", this.Name));
            }
            else
            {
                wsdlDocument.Load(this.Wsdl);
                Trace.WriteLine(String.Format("[{0}]: Wsdl xml resource has been loaded from filepath={1}", this.Name, this.Wsdl));
            }

            GetResponse response = new GetResponse(false);
            // Only the document's root element is passed, so any content outside it, such as
            // comments before the root, is left out.
            response.Resource = wsdlDocument.DocumentElement;

            this.MessageResponse = response.CreateMessage();

            Trace.WriteLine(String.Format("[{0}]: Done", this.Name));
            // Returning Closed ends the activity in this single call.
            return ActivityExecutionStatus.Closed;
        }
    }
}
