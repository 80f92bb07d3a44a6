/*
 * A workflow sequence activity that serves a WS-Transfer Put. It gets a PutRequest either from its
 * bound property or by parsing the untyped MessageRequest. For resource-transfer requests, it
 * validates the request alone and then against the supported dialects, modes and fragment limit.
 * Any ResourceDescriptor header then overrides the default descriptor before the child activities
 * are scheduled. The PutResponse depends only on whether the request is a resource transfer. It is
 * also serialized into MessageResponse when the request came in as a Message.
 */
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
    /// Toolbox and designer attributes match WSRT_Get. Its dependency properties allow binding in
    /// the workflow designer.
    /// </summary>
    [ToolboxItem(typeof(System.Workflow.ComponentModel.Design.ActivityToolboxItem))]
    [Designer(typeof(WSRTActivityDesigner), typeof(IDesigner))]
    public class WSRT_Put : SequenceActivity
        {
	/// <summary>
	/// Keys for per-instance values held through GetValue and SetValue.
	/// </summary>
	public static DependencyProperty MessageRequestProperty = DependencyProperty.Register("MessageRequest", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Put));
        [Description("UnTyped Message Request")]
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.ServiceModel.Channels.Message MessageRequest
            {
            get
                {
                return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Put.MessageRequestProperty)));
                }
            set
                {
                base.SetValue(WSRT_Put.MessageRequestProperty, value);
                }
            }
	public static DependencyProperty MessageResponseProperty = DependencyProperty.Register("MessageResponse", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Put));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Message")]
        [Browsable(true)]
        [Description("UnTyped Message Response")]
        public System.ServiceModel.Channels.Message MessageResponse
            {
            get
                {
                return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Put.MessageResponseProperty)));
                }
            set
                {
                base.SetValue(WSRT_Put.MessageResponseProperty, value);
                }
            }
	public static DependencyProperty PutRequestProperty = DependencyProperty.Register("PutRequest", typeof(WSTransfer.PutRequest), typeof(WSRT_Put));
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("PutRequest")]
        public WSTransfer.PutRequest PutRequest
            {
            get
                {
                return ((WSTransfer.PutRequest)(base.GetValue(WSRT_Put.PutRequestProperty)));
                }
            set
                {
                base.SetValue(WSRT_Put.PutRequestProperty, value);
                }
            }
	public static DependencyProperty PutResponseProperty = DependencyProperty.Register("PutResponse", typeof(WSTransfer.PutResponse), typeof(WSRT_Put));
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("PutResponse")]
        public WSTransfer.PutResponse PutResponse
            {
            get
                {
                return ((WSTransfer.PutResponse)(base.GetValue(WSRT_Put.PutResponseProperty)));
                }
            set
                {
                base.SetValue(WSRT_Put.PutResponseProperty, value);
                }
            }
	public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(WSTransfer.ResourceDescriptor), typeof(WSRT_Put));
        [Category("Resource")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("ResourceDescriptor")]
        public WSTransfer.ResourceDescriptor ResourceDescriptor
            {
            get
                {
                return ((WSTransfer.ResourceDescriptor)(base.GetValue(WSRT_Put.ResourceDescriptorProperty)));
                }
            set
                {
                base.SetValue(WSRT_Put.ResourceDescriptorProperty, value);
                }
            }


		/// <summary>
		/// The three settings below are plain fields and cannot be bound. They are used only when
		/// validating resource-transfer requests and are passed to Validate as they are, so null
		/// lists stay null and the fragment limit defaults to 0.
		/// </summary>
		private List<string> supportedDialects;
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
		private List<string> supportedModes;
		public List<string> SupportedModes
			{
			get
				{
				return this.supportedModes;
				}
			set
				{
				this.supportedModes = value;
				}
			}
		private uint fragmentsLimit;
		public uint FragmentsLimit
			{
			get
				{
				return this.fragmentsLimit;
				}
			set
				{
				this.fragmentsLimit = value;
				}
			}








		public WSRT_Put()
			{
			this.InitializeComponent();
			}
		/// <summary>
		/// Only the descriptor gets a default. There is no Results list here, since a Put returns
		/// no resource.
		/// </summary>
		protected override void InitializeProperties()
			{
			base.InitializeProperties();

			ResourceDescriptor = new ResourceDescriptor();
			}

		/// <summary>
		/// Validation and descriptor lookup happen before base.Execute, so children see a checked
		/// request and the final descriptor.
		/// </summary>
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
			{
			// A bound PutRequest is kept. Otherwise it is parsed from MessageRequest, which must
			// then be non-null.
			PutRequest = (PutRequest == null ? PutRequest.Put(MessageRequest) : PutRequest);

			// Four checks run in sequence: one on the request alone, then one each for dialects,
			// modes and fragment count. The cast to Put assumes resource-transfer requests are of
			// that type.
			if (PutRequest.IsResourceTransfer)
				{
				// validate with the provided values
				((Put)(PutRequest)).Validate();
				((Put)(PutRequest)).Validate(SupportedDialects);
				((Put)(PutRequest)).Validate(SupportedModes);
				((Put)(PutRequest)).Validate(FragmentsLimit);
				}

			// Needs a current WCF operation context, or the access throws. A result of -1 means
			// the header is absent, and the default descriptor stays.
			int headerIndex = OperationContext.Current.IncomingMessageHeaders.FindHeader("ResourceDescriptor", "http://servicebus.example/schemas/sb/2005/06/servicebus");
			if (headerIndex >= 0)
				{
				ResourceDescriptor = OperationContext.Current.IncomingMessageHeaders.GetHeader<WSTransfer.ResourceDescriptor>(headerIndex);
				}

			// The status is kept so the sequence's own scheduling result, not a fixed value, is
			// returned to the runtime.
			ActivityExecutionStatus status = base.Execute(executionContext);

			// The response carries only the IsResourceTransfer flag. It reads nothing that the
			// children produce, so it can be built straight after scheduling them.
			PutResponse = new PutResponse(PutRequest.IsResourceTransfer);


			// Callers that bound PutRequest directly read PutResponse. A Message reply is built
			// only for callers that sent a Message.
			if (MessageRequest != null)
				{
				MessageResponse = PutResponse.CreateMessage();
				}
			return status;
			}
        #region Component Designer generated code
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "WSRT_Put";
        }
        #endregion
        }
}
