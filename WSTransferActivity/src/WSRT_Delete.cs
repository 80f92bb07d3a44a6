/*
 * Workflow sequence activity that answers a WS-Transfer Delete. It looks in the current
 * operation's incoming headers for the ResourceDescriptor reference parameter that WSRT_Create put
 * into the created resource's endpoint address. When the header is found, it replaces the
 * activity's descriptor so the sequence's children can act on that resource. After the sequence's
 * own Execute it sets DeleteResponse and, when the request came as a message, an empty Delete
 * reply message. InitializeProperties supplies a default descriptor, so the property is not null
 * even when the header is missing.
 */
using System.Workflow.Activities;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.ComponentModel;
using WSTransfer;
using System.ServiceModel;

namespace WSTransferActivity
{
	[ToolboxItem(typeof(System.Workflow.ComponentModel.Design.ActivityToolboxItem))]
	[Designer(typeof(WSRTActivityDesigner), typeof(IDesigner))]
    public class WSRT_Delete : SequenceActivity
        {
	public static DependencyProperty MessageRequestProperty = DependencyProperty.Register("MessageRequest", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Delete));
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("UnTyped Message Request")]
        [Category("Message")]
        public System.ServiceModel.Channels.Message MessageRequest
            {
            get
                {
                return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Delete.MessageRequestProperty)));
                }
            set
                {
                base.SetValue(WSRT_Delete.MessageRequestProperty, value);
                }
            }
	public static DependencyProperty MessageResponseProperty = DependencyProperty.Register("MessageResponse", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Delete));
        [Category("Message")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("UnTyped Message Response")]
        public System.ServiceModel.Channels.Message MessageResponse
            {
            get
                {
                return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Delete.MessageResponseProperty)));
                }
            set
                {
                base.SetValue(WSRT_Delete.MessageResponseProperty, value);
                }
            }
	public static DependencyProperty DeleteRequestProperty = DependencyProperty.Register("DeleteRequest", typeof(WSTransfer.DeleteRequest), typeof(WSRT_Delete));
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("DeleteRequest")]
        [Category("Message")]
        public WSTransfer.DeleteRequest DeleteRequest
            {
            get
                {
                return ((WSTransfer.DeleteRequest)(base.GetValue(WSRT_Delete.DeleteRequestProperty)));
                }
            set
                {
                base.SetValue(WSRT_Delete.DeleteRequestProperty, value);
                }
            }
	public static DependencyProperty DeleteResponseProperty = DependencyProperty.Register("DeleteResponse", typeof(WSTransfer.DeleteResponse), typeof(WSRT_Delete));
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("DeleteResponse")]
        [Category("Message")]
        public WSTransfer.DeleteResponse DeleteResponse
            {
            get
                {
                return ((WSTransfer.DeleteResponse)(base.GetValue(WSRT_Delete.DeleteResponseProperty)));
                }
            set
                {
                base.SetValue(WSRT_Delete.DeleteResponseProperty, value);
                }
            }
	public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(WSTransfer.ResourceDescriptor), typeof(WSRT_Delete));
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("ResourceDescriptor")]
        [Category("Resource")]
        public WSTransfer.ResourceDescriptor ResourceDescriptor
            {
            get
                {
                return ((WSTransfer.ResourceDescriptor)(base.GetValue(WSRT_Delete.ResourceDescriptorProperty)));
                }
            set
                {
                base.SetValue(WSRT_Delete.ResourceDescriptorProperty, value);
                }
            }

		public WSRT_Delete()
			{
			this.InitializeComponent();
			}
		protected override void InitializeProperties()
			{
			base.InitializeProperties();
			// Stays in place when the request carries no descriptor header. Its strings are then
			// null and its dates DateTime.MinValue.
			ResourceDescriptor = new ResourceDescriptor();
			}
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
			{
			// Looks for the same name and namespace WSRT_Create writes. A negative index means the
			// request carries no descriptor.
			int headerIndex = OperationContext.Current.IncomingMessageHeaders.FindHeader("ResourceDescriptor", "http://servicebus.example/schemas/sb/2005/06/servicebus");
			if (headerIndex >= 0)
				{
				// GetHeader deserializes the header content with the data contract serializer into
				// a new descriptor object, replacing the default one.
				ResourceDescriptor = OperationContext.Current.IncomingMessageHeaders.GetHeader<WSTransfer.ResourceDescriptor>(headerIndex);
				}
			// The descriptor is set before this call, so the sequence's children see the one from
			// the request. The status is returned unchanged.
			ActivityExecutionStatus status = base.Execute(executionContext);

			DeleteResponse = new DeleteResponse();

			if (MessageRequest != null)
				{
				// The reply has the Delete action plus "Response", an empty body and never the
				// wsrt:ResourceTransfer header.
				MessageResponse = DeleteResponse.CreateMessage();
				}
			return status; }

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private void InitializeComponent()
			{
			this.Name = "WSRT_Delete";
			}
		#endregion
        }
}
