/*
 * Reads and edits WCF system.serviceModel configuration held as XElement trees, finding services,
 * endpoints, the client section, bindings and endpoint behaviors by their name attributes.
 * GetConfig loads a service's stored config from the repository and checks it. The other methods
 * take that root element, usually a <configuration> element, and reach their target through
 * GetSection, which first requires system.serviceModel with a services child. Most lookups come in
 * pairs: the overload without a bool throws when the item is missing, and passing false returns
 * null instead, but only for the final lookup. AddBinding, RemoveBinding and RemoveAllBindings
 * change the passed tree in place, and Templates supplies XML text for new configs and sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
namespace ManageableServicesConsole
{
    public class XConfigHelper
    {
        /// <summary>
        /// Returns [System.ServiceModel] configuration section of a service.
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public static XElement GetConfig(RepositoryDataContext repository, Guid serviceId)
        {
            // Takes the first service whose Guid id matches; when there is no match it throws a
            // plain Exception that carries the id, rather than returning null.
            Service service = repository.Services.FirstOrDefault(e => e.id == serviceId);
            if (service == null)
                throw new Exception(string.Format("There is no service id={0} in the repository", serviceId));
            XElement config = service.config;
            // The stored config must have a direct child system.serviceModel, which in turn has a
            // services child; this is the same check GetSection repeats, so any config returned
            // here passes it.
            if (config == null ||
                config.Element("system.serviceModel") == null ||
                config.Element("system.serviceModel").Element("services") == null)
                throw new Exception("Missing 'system.serviceModel\\services' sections");
            return config;
        }

        #region Section
        /// <summary>
        /// Throwing overload: a missing section raises an Exception that names it.
        /// </summary>
        public static XElement GetSection(XElement config, string sectionName)
        {
            return GetSection(config, sectionName, true);
        }

        /// <summary>
        /// <system.ServiceModel>/<[section]>
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static XElement GetSection(XElement config, string sectionName, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(sectionName)) throw new ArgumentNullException("sectionName");

            // Whatever bThrow is, this throws unless the config holds system.serviceModel with a
            // services child; bThrow only governs the requested section below.
            if (config == null ||
                config.Element("system.serviceModel") == null ||
                config.Element("system.serviceModel").Element("services") == null)
                throw new Exception("Failed for validation of the <system.serviceModel> and <services> sections in the config resource");

            // Only a direct child of system.serviceModel is returned, e.g. sectionName 'bindings'
            // finds configuration/system.serviceModel/bindings but no deeper element of that name.
            XElement e = config.Element("system.serviceModel").Element(sectionName);
            if (e == null && bThrow)
                throw new Exception(string.Format("Missing 'system.serviceModel\\{0}' section in the config resource", sectionName));
            return e;
        }
        #endregion Section

        #region Service
        /// <summary>
        /// Throwing overload of the service lookup below.
        /// </summary>
        public static XElement GetService(XElement config, string name)
        {
            return GetService(config, name, true);
        }

        public static XElement GetService(XElement config, string name, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            // The throwing GetSection is used, so a missing services section throws even when
            // bThrow is false.
            XElement services = GetSection(config, "services");
            // services/service /name={0}
            XElement e = services.Descendants("service").FirstOrDefault(delegate(XElement x)
            {
                // Descendants searches every depth under services, and the comparison reads the
                // name attribute's Value directly, so every service element scanned must carry a
                // name attribute.
                return x.Attribute("name").Value == name;
            });
            // Returns null instead of throwing only when bThrow is false.
            if (e == null && bThrow)
                throw new Exception(string.Format("There is no 'service @name={0}' in the config resource", name));
            return e;
        }
        #endregion Service

        #region Client
        public static XElement GetClient(XElement config)
        {
            return GetClient(config, true);
        }

        /// <summary>
        /// bThrow is passed on, so with false a missing client section yields null, while a missing
        /// services section still throws inside GetSection.
        /// </summary>
        public static XElement GetClient(XElement config, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");

            return GetSection(config, "client", bThrow);
        }
        #endregion Client

        #region Binding
        public static XElement GetBinding(XElement config, string bindingName)
        {
            return GetBinding(config, bindingName, true);
        }

        public static XElement GetBinding(XElement config, string bindingName, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(bindingName)) throw new ArgumentNullException("bindingName");

            // The bindings section is fetched with the throwing overload, so bThrow only covers a
            // missing named binding.
            XElement bindings = GetSection(config, "bindings");
            // Bindings are grouped under type elements such as customBinding, and Descendants
            // scans all of them, so the first binding with the name is returned whatever its type.
            XElement e = bindings.Descendants("binding").FirstOrDefault(delegate(XElement x)
            {
                return x.Attribute("name").Value == bindingName;
            });
            if (e == null && bThrow)
                throw new Exception(string.Format("Doesn't exist a 'system.serviceModel\\bindings\\binding @name={0}' section in the config resource.", bindingName));
            return e;
        }

        /// <summary>
        /// Collects names in document order across every binding type element; a name used under
        /// two types appears twice, and a config without a bindings section gives an empty list.
        /// </summary>
        public static List<string> GetBindingNames(XElement config)
        {
            if (config == null) throw new ArgumentNullException("config");

            List<string> bindingNames = new List<string>();
            // Non-throwing lookup, so an absent bindings section gives an empty list instead of an
            // exception; a missing services section still throws.
            XElement bindings = GetSection(config, "bindings", false);

            if (bindings != null)
            {
                // Get the rest of the available bindings
                IEnumerable<XElement> addedBindings = bindings.Descendants("binding")
                                                        .Where(e => e.Attribute("name") != null);
                if (addedBindings != null)
                {
                    // Bindings without a name attribute were filtered out above, so reading Value
                    // here always finds the attribute.
                    foreach (XElement b in addedBindings)
                    {
                        bindingNames.Add(b.Attribute("name").Value);
                    }
                }
            }

            return bindingNames;
        }

        /// <summary>
        /// binding is a whole type element such as the EmptyCustomBinding template, e.g.
        /// &lt;customBinding&gt;&lt;binding name='b'/&gt;&lt;/customBinding&gt;, not a single
        /// binding element.
        /// </summary>
        public static void AddBinding(XElement config, string bindingName, XElement binding)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (binding == null) throw new ArgumentNullException("binding");
            if (string.IsNullOrEmpty(bindingName)) throw new ArgumentNullException("bindingName");

            XElement bindings = GetSection(config, "bindings");
            // Looks for an existing type element with the same name as the argument's root, e.g.
            // customBinding.
            XElement childBinding = bindings.Element(binding.Name);
            // With no such type element, the whole argument is added, with no check that its inner
            // binding is named bindingName.
            if (childBinding == null)
                bindings.Add(binding);
            else
            {
                // Example: the existing customBinding holds binding 'a'; adding 'b' copies every
                // binding element found in the argument into it, giving 'a' and 'b'; adding 'a'
                // again changes nothing, so a duplicate name is skipped silently.
                XElement b = childBinding.Descendants("binding")
                    .FirstOrDefault(e => e.Attribute("name").Value == bindingName);
                if (b == null)
                    childBinding.Add(binding.Descendants("binding"));
            }
        }

        /// <summary>
        /// binding is the type element name, e.g. 'customBinding', and bindingName is the name
        /// attribute of the entry to remove; nothing changes if either is absent.
        /// </summary>
        public static void RemoveBinding(XElement config, string bindingName, string binding)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(binding)) throw new ArgumentNullException("binding");
            if (string.IsNullOrEmpty(bindingName)) throw new ArgumentNullException("bindingName");


            XElement bindings = GetSection(config, "bindings");
            XElement childBinding = bindings.Element(binding);
            // Not removing client only the <[binding]-binding> element
            if (childBinding != null)
            {
                XElement b = childBinding.Descendants("binding")
                    .FirstOrDefault(e => e.Attribute("name").Value == bindingName);
                if (b != null)
                {
                    // Nodes counts every child node, comments and text included; when the named
                    // binding is the only child, the whole type element goes so no empty
                    // customBinding stays behind, otherwise just that binding is removed.
                    if (childBinding.Nodes().Count() == 1) childBinding.Remove(); else b.Remove();
                }
            }
        }

        /// <summary>
        /// Clears every child of the bindings section and leaves an empty bindings element; a
        /// missing bindings section throws in GetSection.
        /// </summary>
        public static void RemoveAllBindings(XElement config)
        {
            if (config == null) throw new ArgumentNullException("config");

            XElement bindings = GetSection(config, "bindings");
            if (bindings != null) bindings.RemoveNodes();
        }

        /// <summary>
        /// Counts endpoints anywhere in the config, under services and client alike, whose binding
        /// and bindingConfiguration attributes both match; true means more than one endpoint uses
        /// that binding.
        /// </summary>
        public static bool IsSharedBinding(XElement config, string bindingName, string binding)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(binding)) throw new ArgumentNullException("binding");
            if (string.IsNullOrEmpty(bindingName)) throw new ArgumentNullException("bindingName");

            // The string casts turn a missing attribute into null, so an endpoint lacking either
            // attribute never matches. Example: one service endpoint and one client endpoint with
            // binding='customBinding' bindingConfiguration='b' give a count of 2, so true; a
            // single user gives false.
            var endpoints = config.Descendants("endpoint")
                               .Where(e => (string)e.Attribute("binding") == binding
                                         && (string)e.Attribute("bindingConfiguration") == bindingName);

            return (endpoints != null && endpoints.Count() > 1) ? true : false;
        }
        #endregion Binding

        #region Behaviors
        public static XElement GetEndpointBehaviors(XElement config)
        {
            return GetEndpointBehaviors(config, true);
        }

        /// <summary>
        /// With bThrow false, a missing behaviors section or a missing endpointBehaviors child both
        /// yield null; with true, either one throws.
        /// </summary>
        public static XElement GetEndpointBehaviors(XElement config, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");

            XElement bh = GetSection(config, "behaviors", bThrow);
            // endpointBehaviors must be a direct child of behaviors.
            if (bh != null) bh = bh.Element("endpointBehaviors");
            if (bh == null && bThrow)
                throw new Exception("There is no 'behaviors\\endpointBehaviors' section in the config resource");
            return bh;
        }

        public static XElement GetEndpointBehavior(XElement config, string behaviorName, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(behaviorName)) throw new ArgumentNullException("behaviorName");

            XElement endpointBehaviors = GetEndpointBehaviors(config, bThrow);
            // This null is only reachable when bThrow is false, since the throwing path has
            // already raised.
            if (endpointBehaviors == null) return null;
            // behaviors/endpointBehaviors/behavior<name=behaviorName
            XElement e = endpointBehaviors.Descendants("behavior").FirstOrDefault(delegate(XElement x)
            {
                // Scans behavior elements at any depth; each must carry a name attribute because
                // Value is read directly.
                return x.Attribute("name").Value == behaviorName;
            });
            if (e == null && bThrow)
                throw new Exception(string.Format("Doesn't exist a 'system.serviceModel\\behaviors\\endpointBehaviors\\behavior @name={0}' section in the config resource."
                    , behaviorName));
            return e;
        }

        /// <summary>
        /// Same pattern as GetBindingNames: names in document order, nameless behaviors skipped,
        /// and an empty list when behaviors or endpointBehaviors is absent.
        /// </summary>
        public static List<string> GetEndpointBehaviorNames(XElement config)
        {
            if (config == null) throw new ArgumentNullException("config");

            List<string> behaviorNames = new List<string>();
            XElement endpointBehaviors = GetEndpointBehaviors(config, false);

            if (endpointBehaviors != null)
            {
                // Get the available endpoint behaviors
                IEnumerable<XElement> addedBehaviors = endpointBehaviors.Descendants("behavior")
                                                        .Where(e => e.Attribute("name") != null);
                if (addedBehaviors != null)
                {
                    foreach (XElement b in addedBehaviors)
                    {
                        behaviorNames.Add(b.Attribute("name").Value);
                    }
                }
            }

            return behaviorNames;
        }
        #endregion Behaviors

        #region ServiceEndpoint
        /// <summary>
        /// Provid an endpoint of service
        /// </summary>
        /// <param name="config"></param>
        /// <param name="serviceName"></param>
        /// <param name="endpointName"></param>
        /// <returns></returns>
        public static XElement GetServiceEndpoint(XElement config, string serviceName, string endpointName)
        {
            return GetServiceEndpoint(config, serviceName, endpointName, true);
        }
        /// <summary>
        /// Provid an endpoint of service
        /// </summary>
        /// <param name="config"></param>
        /// <param name="serviceName"></param>
        /// <param name="endpointName"></param>
        /// <returns></returns>
        public static XElement GetServiceEndpoint(XElement config, string serviceName, string endpointName, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            if (string.IsNullOrEmpty(endpointName)) throw new ArgumentNullException("endpointName");

            // The service search repeats GetService's logic inline.
            XElement services = GetSection(config, "services");
            XElement s = services.Descendants("service").FirstOrDefault(delegate(XElement x)
            {
                return x.Attribute("name").Value == serviceName;
            });
            // A missing service always throws; bThrow only applies to the endpoint lookup below.
            if (s == null)
                throw new Exception(string.Format("There is no 'service @name={0}' in the config resource", serviceName));
            XElement e = s.Descendants("endpoint").FirstOrDefault(delegate(XElement x)
            {
                // The string cast skips unnamed endpoints instead of reading a missing attribute,
                // unlike the service comparison above, which reads Value.
                return (string)x.Attribute("name") == endpointName;
            });
            if (e == null && bThrow)
                throw new Exception(string.Format("There is no 'service @name={0}\\endpoint @name={1}' in the config resource", serviceName, endpointName));
            return e;
        }
        #endregion ServiceEndpoint

        #region ClientEndpoint
        /// <summary>
        /// Provid an endpoint of client
        /// </summary>
        /// <param name="config"></param>
        /// <param name="endpointName"></param>
        /// <returns></returns>
        public static XElement GetClientEndpoint(XElement config, string endpointName)
        {
            return GetClientEndpoint(config, endpointName, true);
        }
        /// <summary>
        /// Provid an endpoint of client
        /// </summary>
        /// <param name="config"></param>
        /// <param name="endpointName"></param>
        /// <returns></returns>
        public static XElement GetClientEndpoint(XElement config, string endpointName, bool bThrow)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(endpointName)) throw new ArgumentNullException("endpointName");

            // Uses the throwing GetSection, so a missing client section throws even when bThrow is
            // false; only a missing endpoint follows bThrow.
            XElement clients = GetSection(config, "client");
            XElement e = clients.Descendants("endpoint").FirstOrDefault(delegate(XElement x)
            {
                // Searches endpoint elements at any depth under client by name attribute, and the
                // first match wins.
                return (string)x.Attribute("name") == endpointName;
            });
            if (e == null && bThrow)
                throw new Exception(string.Format("There is no 'client\\endpoint @name={0}' in the config resource", endpointName));
            return e;
        }

        #endregion ClientEndpoint

    }

    /// <summary>
    /// XML text templates for new configurations and sections. The ones containing {0} are format
    /// strings whose slot string.Format fills with a name, and all of them must be parsed into
    /// XElement before the helper methods can use them. Config and ApplicationConfig both place
    /// system.serviceModel with a services child under the root, so they pass GetSection's check.
    /// </summary>
    public class Templates
    {
        #region Empty templates
        // .NET 3.5
        public static string Config = @"
        <configuration>
            <system.serviceModel>
              <services>
                <service name='{0}' behaviorConfiguration='serviceBehavior'>
                </service>
              </services>
              <client>
              </client>
              <bindings>
              </bindings>
              <behaviors>
                <endpointBehaviors/>
                <serviceBehaviors>
                  <behavior name='serviceBehavior'>
                    <serviceCredentials>
                      <windowsAuthentication allowAnonymousLogons='false' includeWindowsGroups='true' />
                    </serviceCredentials>
                    <serviceDebug includeExceptionDetailInFaults='true' /> 
                    <workflowRuntime name='WorkflowServiceHostRuntime' validateOnCreate='false' enablePerformanceCounters='true' >
                      <commonParameters/>
                      <services>
                        <add type='System.Workflow.Runtime.Hosting.SqlWorkflowPersistenceService, System.Workflow.Runtime, Version=3.0.00000.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35'
                             connectionString='Data Source=localhost\sqlexpress;Initial Catalog=PersistenceStore;Integrated Security=True;Pooling=False'
                             LoadIntervalSeconds='1' UnLoadOnIdle='true'  />
                      </services>              
                    </workflowRuntime>          
                  </behavior>                          
                </serviceBehaviors>
              </behaviors>
            </system.serviceModel>
        </configuration>";

        /// <summary>
        /// Empty App.config for Application
        /// </summary>
        public static string ApplicationConfig = @"
        <configuration>
            <system.webServer>
                <directoryBrowse enabled='true' />
            </system.webServer>
            <!--<system.diagnostics>
		        <switches>
			        <add name='System.Workflow.Runtime' value='All' />
			        <add name='System.Workflow.Runtime.Hosting' value='All' />
			        <add name='System.Workflow.Runtime.Tracking' value='All' />
			        <add name='System.Workflow.Activities' value='All' />
			        <add name='System.Workflow.Activities.Rules' value='All' />
			        <add name='System.Workflow LogToTraceListeners' value='1' />
		        </switches>
		        <sources>
			        <source name='System.ServiceModel'>
				        <listeners>
					        <add name='ServiceModelTraceListener' />
				        </listeners>
			        </source>
			        <source name='System.ServiceModel.MessageLogging'>
				        <listeners>
					        <add name='ServiceModelMessageLoggingListener' />
				        </listeners>
			        </source>
		        </sources>
		        <sharedListeners>
			        <add initializeData='c:\Logs\app_tracelog.svclog' type='System.Diagnostics.XmlWriterTraceListener, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089' name='ServiceModelTraceListener' traceOutputOptions='LogicalOperationStack, Timestamp, ThreadId, Callstack'>
				        <filter type='' />
			        </add>
			        <add initializeData='c:\Logs\app_messages.svclog' type='System.Diagnostics.XmlWriterTraceListener, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089' name='ServiceModelMessageLoggingListener' traceOutputOptions='Timestamp'>
				        <filter type='' />
			        </add>
		        </sharedListeners>
		        <trace autoflush='true' />
	        </system.diagnostics>-->
            <system.serviceModel>
                <!--<diagnostics wmiProviderEnabled='true' >
			        <messageLogging logEntireMessage='true' logMalformedMessages='false' logMessagesAtServiceLevel='true' logMessagesAtTransportLevel='true'  />
		        </diagnostics>-->
		        <services />
                <extensions>
                  <behaviorExtensions>
                    <add name='subscribe' type='ESB.SubscribeEndpointBehaviorExtension, ESB.Core, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null' />
                    <add name='filter' type='ESB.FilteringEndpointBehaviorExtension, ESB.Core, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null' />
                  </behaviorExtensions>
                </extensions>
            </system.serviceModel>
        </configuration>";

        /// <summary>
        /// An empty bindings section; placed under system.serviceModel, it lets GetSection(config,
        /// "bindings") succeed and gives AddBinding a place to add type elements.
        /// </summary>
        public static string EmptyBindings = @"<bindings></bindings>";
        /// <summary>
        /// Format string: {0} becomes the binding name, and the result has the shape AddBinding
        /// expects for its binding argument.
        /// </summary>
        public static string EmptyCustomBinding = @"<customBinding><binding name='{0}'></binding></customBinding>";

        /// <summary>
        /// Format string for a services section with one service named by {0}, using the
        /// serviceBehavior name that the Config template defines under serviceBehaviors.
        /// </summary>
        public static string EmptyServices = @"<services><service name='{0}' behaviorConfiguration='serviceBehavior'></service></services>";
        /// <summary>
        /// A single service element, the same shape as the one inside EmptyServices.
        /// </summary>
        public static string EmptyService = @"<service name='{0}' behaviorConfiguration='serviceBehavior'></service>";
        /// <summary>
        /// A services section with no service, which is enough for the services check in GetSection
        /// and GetConfig.
        /// </summary>
        public static string EmptyServices2 = @"<services></services>";

        /// <summary>
        /// An empty client section for GetClient and GetClientEndpoint to find.
        /// </summary>
        public static string EmptyClient = @"<client></client>";
        #endregion Empty templates
    }
}
