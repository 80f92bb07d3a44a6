/*
 * A workflow sequence activity that serves a WS-Transfer Get. It takes a typed GetRequest, or
 * builds one from the untyped MessageRequest. If the request is a resource-transfer request, it
 * checks it against the configured dialects and expression limit. It then takes the
 * ResourceDescriptor from the incoming message header if one is present, and runs its child
 * activities, which fill Results. When the sequence completes, it wraps Results in a GetResponse
 * and, only for untyped callers, serializes that response into MessageResponse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using WSTransfer;
using System.ServiceModel;

namespace WSTransferActivity
{
	/// <summary>
	/// The designer attribute puts the activity in the workflow toolbox. Its Message properties are
	/// dependency properties so the designer can bind them to other activities' values.
	/// </summary>
	[ToolboxItem(typeof(System.Workflow.ComponentModel.Design.ActivityToolboxItem))]
	[Designer(typeof(WSRTActivityDesigner), typeof(IDesigner))]
    public class WSRT_Get : SequenceActivity
        {
	/// <summary>
	/// Each dependency property is stored per activity instance through GetValue and SetValue. This
	/// static field is only the key.
	/// </summary>
	public static DependencyProperty MessageRequestProperty = DependencyProperty.Register("MessageRequest", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Get));
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("UnTyped Message Request")]
        [Category("Message")]
        public System.ServiceModel.Channels.Message MessageRequest
            {
            get
                {
                return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Get.MessageRequestProperty)));
                }
            set
                {
                base.SetValue(WSRT_Get.MessageRequestProperty, value);
                }
            }
	public static DependencyProperty MessageResponseProperty = DependencyProperty.Register("MessageResponse", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Get));
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("UnTyped Message Response")]
        public System.ServiceModel.Channels.Message MessageResponse
            {
            get
                {
                return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Get.MessageResponseProperty)));
                }
            set
                {
                base.SetValue(WSRT_Get.MessageResponseProperty, value);
                }
            }
	public static DependencyProperty GetRequestProperty = DependencyProperty.Register("GetRequest", typeof(WSTransfer.GetRequest), typeof(WSRT_Get));
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("GetRequest")]
        public WSTransfer.GetRequest GetRequest
            {
            get
                {
                return ((WSTransfer.GetRequest)(base.GetValue(WSRT_Get.GetRequestProperty)));
                }
            set
                {
                base.SetValue(WSRT_Get.GetRequestProperty, value);
                }
            }
	public static DependencyProperty GetResponseProperty = DependencyProperty.Register("GetResponse", typeof(WSTransfer.GetResponse), typeof(WSRT_Get));
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("GetResponse")]
        public WSTransfer.GetResponse GetResponse
            {
            get
                {
                return ((WSTransfer.GetResponse)(base.GetValue(WSRT_Get.GetResponseProperty)));
                }
            set
                {
                base.SetValue(WSRT_Get.GetResponseProperty, value);
                }
            }
	/// <summary>
	/// InitializeProperties gives this a fresh default descriptor. Execute replaces it when the
	/// request carries a ResourceDescriptor header.
	/// </summary>
	public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(WSTransfer.ResourceDescriptor), typeof(WSRT_Get));
        [Category("Resource")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("ResourceDescriptor")]
        public WSTransfer.ResourceDescriptor ResourceDescriptor
            {
            get
                {
                return ((WSTransfer.ResourceDescriptor)(base.GetValue(WSRT_Get.ResourceDescriptorProperty)));
                }
            set
                {
                base.SetValue(WSRT_Get.ResourceDescriptorProperty, value);
                }
            }
        /// <summary>
        /// These are plain fields, not dependency properties, so they cannot be bound; they are set
        /// directly on the activity. Execute passes them unchanged to Validate, so a null list
        /// reaches Validate as null.
        /// </summary>
        private System.Collections.Generic.List<string> supportedDialects;
		public List<string> SupportedDialects
			{
			get
				{
				return this.supportedDialects;
				}
			set
				{
				this.supportedDialects = value;
				}
			}
		/// <summary>
		/// Defaults to 0 when never set. It only matters for resource-transfer requests.
		/// </summary>
		private uint expressionsLimit;
		public uint ExpressionsLimit
			{
			get
				{
				return this.expressionsLimit;
				}
			set
				{
				this.expressionsLimit = value;
				}
			}




		/// <summary>
		/// Children append to this list during the sequence. OnSequenceComplete reads it to build
		/// the response.
		/// </summary>
		public static DependencyProperty ResultsProperty = DependencyProperty.Register("Results", typeof(List<WSTransfer.Result>), typeof(WSRT_Get));
		[Category("Resource")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("List of the Results (Resources)")]
		public List<WSTransfer.Result>Results
			{
			get
				{
				return ((List<WSTransfer.Result>)(base.GetValue(WSRT_Get.ResultsProperty)));
				}
			set
				{
				base.SetValue(WSRT_Get.ResultsProperty, value);
				}
			}

		public WSRT_Get()
			{
			this.InitializeComponent();
			}
		/// <summary>
		/// Runs once per instance. Results starts as a new, empty list, so children can call Add
		/// without a null check.
		/// </summary>
		protected override void InitializeProperties()
			{
			base.InitializeProperties();
			
			ResourceDescriptor = new ResourceDescriptor();

			Results = new List<WSTransfer.Result>();
			}

		/// <summary>
		/// The order matters. The request must exist and be validated, and the descriptor must be
		/// final, before base.Execute schedules the children, since children read both.
		/// </summary>
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
			{
			// A GetRequest already bound by the caller takes priority. Only when it is null is the
			// request parsed from MessageRequest, which must then be set.
			GetRequest = (GetRequest == null ? GetRequest.Create(MessageRequest) : GetRequest);

			// Only resource-transfer requests carry dialects and expressions, so plain transfer
			// Gets skip validation. The cast to Get assumes such requests are of that type.
			if (GetRequest.IsResourceTransfer)
				{
				// validate with the provided values
				((Get)(GetRequest)).Validate(SupportedDialects);
				((Get)(GetRequest)).Validate(ExpressionsLimit);
				}

			// This reads the headers of the WCF operation currently being dispatched.
			// OperationContext.Current must therefore be non-null, or this line throws a
			// NullReferenceException. FindHeader returns -1 when the header is absent.
			int headerIndex = OperationContext.Current.IncomingMessageHeaders.FindHeader("ResourceDescriptor", "http://servicebus.example/schemas/sb/2005/06/servicebus");
			if (headerIndex >= 0)
				{
				// The header deserializes over the default descriptor from InitializeProperties.
				// Without the header, children see that default.
				ResourceDescriptor = OperationContext.Current.IncomingMessageHeaders.GetHeader<WSTransfer.ResourceDescriptor>(headerIndex);
				}

			// For a SequenceActivity this schedules the children in order. The response is built
			// later, in OnSequenceComplete, after all of them have run.
			return base.Execute(executionContext);
			}
		protected override void OnSequenceComplete(ActivityExecutionContext executionContext)
			{
			// Wraps the Results list that the children filled.
			GetResult result = new GetResult(Results);

			this.GetResponse = new GetResponse(GetRequest.IsResourceTransfer);
			// A resource-transfer response carries the whole result. A plain transfer returns only
			// the first entry's Value, so the children must have added at least one Result; an
			// empty list would make the index throw.
			this.GetResponse.Resource = GetRequest.IsResourceTransfer ? result : result.Results[0].Value;


			// Typed callers that set GetRequest directly read GetResponse. An untyped Message
			// reply is produced only when the request arrived as a Message.
			if (MessageRequest != null)
				{
				MessageResponse = GetResponse.CreateMessage();
				}
			}
        #region Component Designer generated code
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "WSRT_Get";
        }
        #endregion
    }
}
