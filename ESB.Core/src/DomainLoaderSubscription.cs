/*
 * Overrides Topic with a filter expression built from this host's configured name, read anew on
 * every access.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

using System.IdentityModel.Selectors;
using System.IdentityModel.Policy;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;



namespace ESB
{
    public class DomainLoaderSubscription : SubscriptionBase
	{
        public override string Topic
        {
            get
            {
                string hostName = LocalRepositorySection.GetSection.HostMetadata.HostName;
                return String.Format("contains(., 'Loader/{0}') or contains(., 'Reboot/{0}') or contains(., 'Reboot/*')", hostName);
            }
        }
	}
}
