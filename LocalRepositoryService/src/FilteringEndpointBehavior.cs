/*
 * Restricts a service endpoint to messages whose To address path equals one configured prefix. The
 * extension element reads the required prefix attribute from configuration and builds the
 * behavior, whose constructor normalizes that prefix. When the service applies its dispatch
 * behavior, the same object installs itself as the endpoint's address filter, so the dispatcher
 * calls Match on each incoming message.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;

namespace LocalRepositoryService
{
    /// <summary>
    /// Endpoint custom behavior that rejects messages with different target than defined in the constructor
    /// </summary>
    class FilteringEndpointBehavior : MessageFilter, IEndpointBehavior
    {
        private String _prefix = String.Empty;

        public FilteringEndpointBehavior(String prefix)
        {
            // Slashes are trimmed from both ends, the text is lowercased, and one leading slash is
            // added, so "Repo/" and "/repo" both become "/repo".
            this._prefix = "/" + prefix.Trim(new char[] { '/' }).ToLower();
        }

        /// <summary>
        /// Message filtering method
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override bool Match(Message message)
        {
            return message.Headers.To.AbsolutePath.ToLower() == _prefix;

        }

        public override bool Match(MessageBuffer buffer)
        {
            throw new NotSupportedException();
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Throws because the filter only works in service-side dispatch.
            throw new InvalidOperationException("This behavior is supported only in the service.");
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.AddressFilter = this; //add Match Filtering into (override) Dispatching
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }

    /// <summary>
    /// custom endpoint behavior extension used for configuration via config
    /// </summary>
    public class FilteringEndpointBehaviorExtension : BehaviorExtensionElement
    {
        public const String ExtensionName = "addressFilter";

        protected override object CreateBehavior()
        {
            // The prefix comes from the required "prefix" attribute, which the validator below
            // caps at 128 characters.
            return new FilteringEndpointBehavior(this.Prefix);
        }

        public override Type BehaviorType
        {
            get { return typeof(FilteringEndpointBehavior); }
        }

        [System.Configuration.ConfigurationPropertyAttribute("prefix", IsRequired = true)]
        [System.Configuration.StringValidatorAttribute(MaxLength = 128)]
        public string Prefix
        {
            get
            {
                return (String)base["prefix"];
            }
            set
            {
                base["prefix"] = value;
            }
        }

    }
}
