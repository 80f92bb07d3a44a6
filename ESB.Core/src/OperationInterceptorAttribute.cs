/*
 * Lets a service method be marked with an attribute that wraps its WCF operation invoker in a
 * pass-through invoker. When the dispatcher is built, the attribute copies its Topic, Name,
 * Namespace and Version into a new OperationInterceptorInvoker. It keeps the invoker WCF had
 * chosen as the inner one. Every IOperationInvoker call is then forwarded unchanged to that inner
 * invoker, so the operation's inputs, outputs and return value stay those of the original.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace ESB
{
    [AttributeUsage(AttributeTargets.Method)]
    public class OperationInterceptorAttribute : Attribute, IOperationBehavior
    {
        string _topic;

        public string Topic
        {
            get { return _topic; }
            set { _topic = value; }
        }

        string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        string _namespace;

        public string Namespace
        {
            get { return _namespace; }
            set { _namespace = value; }
        }

        string _version;

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Intercepts the calls from WCF to the service invoker.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="dispatch"></param>
        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            // Checking the current invoker type stops a second application of the behavior from
            // wrapping the wrapper in another forwarding layer.
            if (dispatch.Invoker is OperationInterceptorInvoker) // Just to be sure if the behaviour has been added more once
                return;

            // dispatch.Invoker is read for InnerOperationInvoker before the assignment replaces
            // it, so the inner invoker is the one WCF had set up.
            dispatch.Invoker = new OperationInterceptorInvoker()
            {
                Name = Name,
                Namespace = Namespace,
                Version = Version,
                Topic = Topic,
                InnerOperationInvoker = dispatch.Invoker
            };            
        }

        /// <summary>
        /// The attribute adds no binding parameters and makes no client-side changes; it only
        /// affects the dispatch side.
        /// </summary>
        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
        }

        public void Validate(OperationDescription description)
        {
        }
    }

    public class OperationInterceptorInvoker : IOperationInvoker
    {
        string _topic;
        string _name;
        string _namespace;
        string _version;
        IOperationInvoker _iOperationInvoker;

        public string Topic
        {
            get { return _topic; }
            set { _topic = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Namespace
        {
            get { return _namespace; }
            set { _namespace = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Must be set before WCF calls any member, since every forwarding call dereferences it.
        /// </summary>
        public IOperationInvoker InnerOperationInvoker
        {
            get { return _iOperationInvoker; }
            set { _iOperationInvoker = value; }
        }

        object[] IOperationInvoker.AllocateInputs()
        {
            return InnerOperationInvoker.AllocateInputs();
        }

        object IOperationInvoker.Invoke(object instance, object[] inputs, out object[] outputs)
        {
            outputs = new object[0];

            // The inner invoker assigns outputs, replacing the empty array set just above.
            return InnerOperationInvoker.Invoke(instance, inputs, out outputs);
        }

        IAsyncResult IOperationInvoker.InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            return InnerOperationInvoker.InvokeBegin(instance, inputs, callback, state);
        }

        object IOperationInvoker.InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            return InnerOperationInvoker.InvokeEnd(instance, out outputs, result);
        }

        /// <summary>
        /// Reporting the inner invoker's IsSynchronous makes WCF take the same synchronous or
        /// Begin/End path it would take without the wrapper.
        /// </summary>
        bool IOperationInvoker.IsSynchronous
        {
            get { return InnerOperationInvoker.IsSynchronous; }
        }
    }
}
