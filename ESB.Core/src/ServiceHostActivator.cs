/*
 * Hosts a service for its ServiceConfigData. The host has applied the service's configuration
 * when it was built; Activate then registers the ServiceConfigDataService and a
 * VirtualServiceExtension named after the service as host extensions, and runs the service's
 * post-configuration extensions (applyConfiguration behavior) with the service's configuration
 * element.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace ESB
{
    public static class ServiceHostActivator
    {
        public static T Activate<T>(T host, ServiceConfigData config) where T : ServiceHostBase
        {
            host.Extensions.Add(new ServiceConfigDataService(config));
            host.Extensions.Add(new VirtualServiceExtension() { Name = config.Name });

            ApplyConfigurationBehavior behavior = host.Description.Behaviors.Find<ApplyConfigurationBehavior>();
            if (behavior != null)
            {
                ServicesSection services = ConfigurationManager.GetSection("system.serviceModel/services") as ServicesSection;
                // Mono leaves ConfigurationName empty; the service type's full name is its default
                string name = String.IsNullOrEmpty(host.Description.ConfigurationName) ? host.Description.ServiceType.FullName : host.Description.ConfigurationName;
                ServiceElement service = services == null ? null : services.Services[name];
                behavior.ApplyConfiguration(host, config, new ServiceModelSection(service));
            }
            return host;
        }
    }

    /// <summary>
    /// The configuration element of the hosted service, handed to its post-configuration extensions
    /// </summary>
    public sealed class ServiceModelSection
    {
        private ServiceElement _service;

        public ServiceModelSection(ServiceElement service)
        {
            _service = service;
        }

        public ServiceElement Service
        {
            get { return _service; }
        }
    }
}
