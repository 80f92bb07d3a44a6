/*
 * Workflow sequence activity that answers a WS-Transfer Create, with or without WS-RT. It takes a
 * preset CreateRequest or parses one from MessageRequest, then fills the ResourceDescriptor with
 * the requester's lifetime times and the configured name and topic. It then runs the sequence's
 * own Execute and builds a CreateResponse whose endpoint address carries the descriptor as a
 * reference parameter. Request, response and descriptor live in dependency properties so a
 * workflow can bind them. InitializeProperties must run before Execute, because it creates the
 * descriptor that Execute fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using WSTransfer;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WSTransferActivity
{
	[ToolboxItem(typeof(System.Workflow.ComponentModel.Design.ActivityToolboxItem))]
	[Designer(typeof(WSRTActivityDesigner), typeof(IDesigner))]
    public class WSRT_Create : SequenceActivity
        {
		/// <summary>
		/// Registering the property lets workflow bindings set and read it. The getter returns null
		/// until a value is set.
		/// </summary>
		public static DependencyProperty MessageRequestProperty = DependencyProperty.Register("MessageRequest", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Create));
		[Description("UnTyped Message Request")]
		[Category("Message")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public System.ServiceModel.Channels.Message MessageRequest
			{
			get
				{
				return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Create.MessageRequestProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.MessageRequestProperty, value);
				}
			}
		public static DependencyProperty MessageResponseProperty = DependencyProperty.Register("MessageResponse", typeof(System.ServiceModel.Channels.Message), typeof(WSRT_Create));
		[Description("UnTyped Message Response")]
		[Category("Message")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public System.ServiceModel.Channels.Message MessageResponse
			{
			get
				{
				return ((System.ServiceModel.Channels.Message)(base.GetValue(WSRT_Create.MessageResponseProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.MessageResponseProperty, value);
				}
			}
		public static DependencyProperty CreateRequestProperty = DependencyProperty.Register("CreateRequest", typeof(WSTransfer.CreateRequest), typeof(WSRT_Create));
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Message")]
		[Description("CreateRequest")]
		public WSTransfer.CreateRequest CreateRequest
			{
			get
				{
				return ((WSTransfer.CreateRequest)(base.GetValue(WSRT_Create.CreateRequestProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.CreateRequestProperty, value);
				}
			}
		public static DependencyProperty CreateResponseProperty = DependencyProperty.Register("CreateResponse", typeof(WSTransfer.CreateResponse), typeof(WSRT_Create));
		[Category("Message")]
		[Description("CreateResponse")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public WSTransfer.CreateResponse CreateResponse
			{
			get
				{
				return ((WSTransfer.CreateResponse)(base.GetValue(WSRT_Create.CreateResponseProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.CreateResponseProperty, value);
				}
			}
		public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(WSTransfer.ResourceDescriptor), typeof(WSRT_Create));
		[Category("Resource")]
		[Description("ResourceDescriptor")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public WSTransfer.ResourceDescriptor ResourceDescriptor
			{
			get
				{
				return ((WSTransfer.ResourceDescriptor)(base.GetValue(WSRT_Create.ResourceDescriptorProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.ResourceDescriptorProperty, value);
				}
			}
		public static DependencyProperty ResourceUriProperty = DependencyProperty.Register("ResourceUri", typeof(System.String), typeof(WSRT_Create));
		[Category("Resource")]
		[Description("ResourceUri")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public System.String ResourceUri
			{
			get
				{
				return ((System.String)(base.GetValue(WSRT_Create.ResourceUriProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.ResourceUriProperty, value);
				}
			}
		public static System.Workflow.ComponentModel.DependencyProperty ResourceKeyProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ResourceKey", typeof(System.String), typeof(WSRT_Create));

		[Category("Resource")]
		[Description("ResourceKey")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public System.String ResourceKey
			{
			get
				{
				return ((System.String)(base.GetValue(WSRT_Create.ResourceKeyProperty)));
				}
			set
				{
				base.SetValue(WSRT_Create.ResourceKeyProperty, value);
				}
			}
		/// <summary>
		/// Held in a plain field, unlike the dependency properties above, and copied into the
		/// descriptor's Name on each Execute.
		/// </summary>
		private System.String resourceName;
		[Category("Resource")]
		[Description("ResourceName")]
		[Browsable(true)]
		public System.String ResourceName
			{
			get
				{
				return resourceName;
				}
			set
				{
				resourceName = value;
				}
			}
		private System.String resourceTopic;
		[Category("Resource")]
		[Description("ResourceTopic")]
		[Browsable(true)]
		public System.String ResourceTopic
			{
			get
				{
				return resourceTopic;
				}
			set
				{
				resourceTopic = value;
				}
			}

		public WSRT_Create()
			{
			this.InitializeComponent();
			}
		protected override void InitializeProperties()
			{
			base.InitializeProperties();
			this.Autobinding();

			// Each initialization starts with an empty descriptor. Execute overwrites its Created,
			// Expires, Name and Topic.
			ResourceDescriptor = new ResourceDescriptor();

			}
		public virtual void Autobinding()
			{
			Activity parent = this.Parent;
			}

		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
			{
			// A CreateRequest set beforehand is used as it is. Only when it is null is
			// MessageRequest parsed, which consumes the body of a WS-RT request.
			CreateRequest = (CreateRequest == null ? CreateRequest.Create(MessageRequest) : CreateRequest);

			if (CreateRequest.IsResourceTransfer)
				{
				// The cast holds because Create is the only shown type built with
				// IsResourceTransfer true. Metadata without TerminateAt gives now and
				// DateTime.MaxValue, the same values as the plain branch.
				ResourceDescriptor.Created = ((Create)CreateRequest).Metadata.Lifetime.TerminateAt.CurrentTime;
				ResourceDescriptor.Expires = ((Create)CreateRequest).Metadata.Lifetime.TerminateAt.TerminationTime;
				}
			else
				{
				ResourceDescriptor.Created = System.DateTime.Now;
				ResourceDescriptor.Expires = System.DateTime.MaxValue;
				}

			ResourceDescriptor.Name = ResourceName;
			ResourceDescriptor.Topic = ResourceTopic;


			// The descriptor is filled before this call, so the sequence's children can read it.
			// The status is passed on unchanged at the end.
			ActivityExecutionStatus status = base.Execute(executionContext);

			// Prepare the create response headers
			List<AddressHeader> headers = new List<AddressHeader>();
			// The name and namespace match the ResourceDescriptor data contract. WSRT_Delete looks
			// for this same header in requests to the created resource.
			headers.Add(AddressHeader.CreateAddressHeader("ResourceDescriptor", "http://servicebus.example/schemas/sb/2005/06/servicebus", ResourceDescriptor));
			AddressHeaderCollection collection = new AddressHeaderCollection(headers);


			// With no ResourceUri, the new resource's address is the To of the incoming Create,
			// the endpoint the Create was sent to.
			System.Uri uri = string.IsNullOrEmpty(ResourceUri)
				? OperationContext.Current.IncomingMessageHeaders.To
				: new Uri(ResourceUri);

			EndpointAddress endPointAddress = new EndpointAddress(uri, null, collection);

			this.CreateResponse = new CreateResponse(CreateRequest.IsResourceTransfer, endPointAddress);

			// CreateResponse is always set, but a reply message is built only when the request
			// came in as a message.
			if (MessageRequest != null)
				{
				this.MessageResponse = CreateResponse.CreateMessage();
				}

			return status;
			}



		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private void InitializeComponent()
			{
			this.CanModifyActivities = true;
			this.Name = "WSRT_Create";
			this.CanModifyActivities = false;
			}
		#endregion
        }
}
