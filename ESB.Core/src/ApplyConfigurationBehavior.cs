/*
 * Carries a service's configured post-configuration extensions and an enable flag. Its
 * IServiceBehavior members do nothing, and the work is done by ApplyConfiguration. For each
 * configured entry, ApplyConfiguration resolves the type name and constructs an instance with the
 * host, its configuration data and the service model section. Each extension therefore does its
 * work in its constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections;
using System.Diagnostics;

namespace ESB
{
    /// <summary>
    /// Post configuration extension, by the way, applied after the WCF application configuration
    /// </summary>
    internal class ApplyConfigurationBehavior : IServiceBehavior
    {
        bool _enable = false;
        ApplyConfigurationElementCollection _extensions = null;

        public ApplyConfigurationElementCollection Extensions
        {
            get { return _extensions; }
        }

        public bool Enable
        {
            get { return _enable; }
        }

        public ApplyConfigurationBehavior(ApplyConfigurationElementCollection extensions, bool enable)
        {
            _extensions = extensions;
            _enable = enable;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void ApplyConfiguration(ServiceHostBase host, ServiceConfigData config, ServiceModelSection model)
        {
            // A disabled behavior or an absent collection skips all extensions without error.
            if (Enable && Extensions != null)
            {
                for (IEnumerator iter = Extensions.GetEnumerator(); iter.MoveNext(); )
                {
                    ApplyConfigurationElement element = iter.Current as ApplyConfigurationElement;
                    try
                    {
                        // Type.GetType resolves a bare name only in the calling assembly and
                        // mscorlib, so types elsewhere need an assembly-qualified name in the type
                        // attribute.
                        Type type = Type.GetType(element.Type);
                        if (type != null)
                        {
                            EsbTrace.Event(TraceEventType.Verbose, 0, "ApplyConfiguration extension, type='{0}'", type.FullName);
                            object[] args = { host, config, model };
                            // The type needs a public constructor that takes these three arguments
                            // in this order; the created object is not kept.
                            Activator.CreateInstance(type, args);
                        }
                        else throw new NullReferenceException("type");
                    }
                    catch (Exception e)
                    {
                        // Any failure, including an unresolved type, is rethrown as
                        // InvalidOperationException naming the service and the type, with the
                        // cause as inner exception. Extensions later in the list are then not run.
                        throw new InvalidOperationException(String.Format("ApplyConfiguration extension failed in the service '{0}' for type '{1}'", config.Name, element.Type), e);
                    }
                }
            }
        }
    }
}
