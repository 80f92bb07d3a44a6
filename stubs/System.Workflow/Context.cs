/*
 * Stand-in for the context exchange of WCF 3.5 (System.WorkflowServices) on the service side:
 * basicHttpContextBinding (registered in a config's bindingExtensions, since Mono's machine.config
 * lacks it), whose channel reads a request's Context header into its ContextMessageProperty and
 * writes a reply's ContextMessageProperty as a Context header.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Xml;

namespace System.ServiceModel
{
    public class BasicHttpContextBinding : BasicHttpBinding
    {
        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection elements = base.CreateBindingElements();
            // This element carries the context as a SOAP header, read and written by the channel
            // inserted first here. The real BasicHttpContextBinding exchanges context through HTTP
            // cookies instead.
            elements.Insert(0, new ContextBindingElement());
            return elements;
        }
    }
}

namespace System.ServiceModel.Configuration
{
    public class BasicHttpContextBindingElement : BasicHttpBindingElement
    {
        public BasicHttpContextBindingElement() { }
        public BasicHttpContextBindingElement(string name) : base(name) { }

        protected override Type BindingElementType
        {
            get { return typeof(BasicHttpContextBinding); }
        }
    }

    public class BasicHttpContextBindingCollectionElement : StandardBindingCollectionElement<BasicHttpContextBinding, BasicHttpContextBindingElement>
    {
    }
}

namespace System.ServiceModel.Channels
{
    internal sealed class ContextBindingElement : BindingElement
    {
        internal const string Namespace = "http://schemas.microsoft.com/ws/2006/05/context";

        public override BindingElement Clone() { return new ContextBindingElement(); }
        public override T GetProperty<T>(BindingContext context) { return context.GetInnerProperty<T>(); }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            // Only request-reply listeners are built. CanBuildChannelFactory and
            // BuildChannelFactory are not overridden, so a client-side factory passes through the
            // base element and gets no context handling. The real context element also builds
            // client channels.
            return typeof(TChannel) == typeof(IReplyChannel) && context.CanBuildInnerChannelListener<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            return (IChannelListener<TChannel>)(object)new ContextChannelListener(context.BuildInnerChannelListener<IReplyChannel>());
        }
    }

    internal sealed class ContextChannelListener : ChannelListenerBase<IReplyChannel>
    {
        private readonly IChannelListener<IReplyChannel> inner;

        internal ContextChannelListener(IChannelListener<IReplyChannel> inner) { this.inner = inner; }

        public override Uri Uri { get { return inner.Uri; } }
        public override T GetProperty<T>() { return inner.GetProperty<T>(); }

        private IReplyChannel Wrap(IReplyChannel channel) { return channel == null ? null : new ContextReplyChannel(this, channel); }

        protected override IReplyChannel OnAcceptChannel(TimeSpan timeout) { return Wrap(inner.AcceptChannel(timeout)); }
        protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginAcceptChannel(timeout, callback, state); }
        protected override IReplyChannel OnEndAcceptChannel(IAsyncResult result) { return Wrap(inner.EndAcceptChannel(result)); }
        protected override bool OnWaitForChannel(TimeSpan timeout) { return inner.WaitForChannel(timeout); }
        protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginWaitForChannel(timeout, callback, state); }
        protected override bool OnEndWaitForChannel(IAsyncResult result) { return inner.EndWaitForChannel(result); }
        protected override void OnOpen(TimeSpan timeout) { inner.Open(timeout); }
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginOpen(timeout, callback, state); }
        protected override void OnEndOpen(IAsyncResult result) { inner.EndOpen(result); }
        protected override void OnClose(TimeSpan timeout) { inner.Close(timeout); }
        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginClose(timeout, callback, state); }
        protected override void OnEndClose(IAsyncResult result) { inner.EndClose(result); }
        protected override void OnAbort() { inner.Abort(); }
    }

    internal sealed class ContextReplyChannel : ChannelBase, IReplyChannel
    {
        private readonly IReplyChannel inner;

        internal ContextReplyChannel(ChannelManagerBase manager, IReplyChannel inner) : base(manager) { this.inner = inner; }

        public EndpointAddress LocalAddress { get { return inner.LocalAddress; } }
        public override T GetProperty<T>() { return inner.GetProperty<T>(); }

        private static RequestContext Wrap(RequestContext context) { return context == null ? null : new ContextRequestContext(context); }

        public RequestContext ReceiveRequest() { return Wrap(inner.ReceiveRequest()); }
        public RequestContext ReceiveRequest(TimeSpan timeout) { return Wrap(inner.ReceiveRequest(timeout)); }
        public IAsyncResult BeginReceiveRequest(AsyncCallback callback, object state) { return inner.BeginReceiveRequest(callback, state); }
        public IAsyncResult BeginReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginReceiveRequest(timeout, callback, state); }
        public RequestContext EndReceiveRequest(IAsyncResult result) { return Wrap(inner.EndReceiveRequest(result)); }

        public bool TryReceiveRequest(TimeSpan timeout, out RequestContext context)
        {
            bool received = inner.TryReceiveRequest(timeout, out context);
            context = Wrap(context);
            return received;
        }

        public IAsyncResult BeginTryReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginTryReceiveRequest(timeout, callback, state); }

        public bool EndTryReceiveRequest(IAsyncResult result, out RequestContext context)
        {
            bool received = inner.EndTryReceiveRequest(result, out context);
            context = Wrap(context);
            return received;
        }

        public bool WaitForRequest(TimeSpan timeout) { return inner.WaitForRequest(timeout); }
        public IAsyncResult BeginWaitForRequest(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginWaitForRequest(timeout, callback, state); }
        public bool EndWaitForRequest(IAsyncResult result) { return inner.EndWaitForRequest(result); }

        protected override void OnOpen(TimeSpan timeout) { inner.Open(timeout); }
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginOpen(timeout, callback, state); }
        protected override void OnEndOpen(IAsyncResult result) { inner.EndOpen(result); }
        protected override void OnClose(TimeSpan timeout) { inner.Close(timeout); }
        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginClose(timeout, callback, state); }
        protected override void OnEndClose(IAsyncResult result) { inner.EndClose(result); }
        protected override void OnAbort() { inner.Abort(); }
    }

    /// <summary>Reads the request's Context header into its ContextMessageProperty; the reply's property goes out as a Context header.</summary>
    internal sealed class ContextRequestContext : RequestContext
    {
        private readonly RequestContext inner;

        internal ContextRequestContext(RequestContext inner)
        {
            this.inner = inner;
            Message request = inner.RequestMessage;
            int index = request == null ? -1 : request.Headers.FindHeader("Context", ContextBindingElement.Namespace);
            if (index < 0)
                return;
            ContextMessageProperty context = new ContextMessageProperty();
            XmlDictionaryReader reader = request.Headers.GetReaderAtHeader(index);
            reader.ReadStartElement();
            while (reader.IsStartElement("Property", ContextBindingElement.Namespace))
            {
                string name = reader.GetAttribute("name");
                context.Context[name] = reader.ReadElementContentAsString();
            }
            context.AddOrReplaceInMessage(request);
        }

        public override Message RequestMessage { get { return inner.RequestMessage; } }

        private static Message WithContext(Message reply)
        {
            ContextMessageProperty context;
            if (reply != null && ContextMessageProperty.TryGet(reply, out context))
                reply.Headers.Add(new ContextHeader(context.Context));
            return reply;
        }

        public override void Reply(Message message) { inner.Reply(WithContext(message)); }
        public override void Reply(Message message, TimeSpan timeout) { inner.Reply(WithContext(message), timeout); }
        public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state) { return inner.BeginReply(WithContext(message), callback, state); }
        public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginReply(WithContext(message), timeout, callback, state); }
        public override void EndReply(IAsyncResult result) { inner.EndReply(result); }
        public override void Abort() { inner.Abort(); }
        public override void Close() { inner.Close(); }
        public override void Close(TimeSpan timeout) { inner.Close(timeout); }

        private sealed class ContextHeader : MessageHeader
        {
            private readonly IDictionary<string, string> context;

            internal ContextHeader(IDictionary<string, string> context) { this.context = context; }

            public override string Name { get { return "Context"; } }
            public override string Namespace { get { return ContextBindingElement.Namespace; } }

            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                foreach (KeyValuePair<string, string> property in context)
                {
                    writer.WriteStartElement("Property", ContextBindingElement.Namespace);
                    writer.WriteAttributeString("name", property.Key);
                    writer.WriteString(property.Value);
                    writer.WriteEndElement();
                }
            }
        }
    }
}
