/*
 * Stand-in for WMI (System.Management) over the root\ServiceModel namespace: the AppDomainInfo
 * class, one instance for this process's application domain, whose trace and message-logging
 * settings start from the domain's configuration and are kept in this process when written.
 * A query selects AppDomainInfo instances by Name: "select * from AppDomainInfo where Name = '...'".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel.Configuration;
using System.Text.RegularExpressions;
using System.ServiceModel.Administration;

namespace System.Management
{
    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }
    public enum AuthenticationLevel { Default, None, Connect, Call, Packet, PacketIntegrity, PacketPrivacy, Unchanged }
    public enum PutType { None, UpdateOnly, CreateOnly, UpdateOrCreate }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class PutOptions
    {
        public PutType Type { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = path;
            Options = options;
        }

        public string Path { get; private set; }
        public ConnectionOptions Options { get; private set; }

        public void Connect()
        {
            // This stub makes no connection. It only rejects a path that does not end in
            // root\ServiceModel, whereas System.Management connects to WMI on the machine the path
            // names.
            if (!Path.EndsWith("root\\ServiceModel", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid namespace " + Path);
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Wql = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)\s+where\s+Name\s*=\s*'((?:[^'\\]|\\.)*)'\s*$", RegexOptions.IgnoreCase);

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; private set; }
        public ObjectQuery Query { get; private set; }

        public ManagementObjectCollection Get()
        {
            Match match = Wql.Match(Query.QueryString);
            if (!match.Success || !String.Equals(match.Groups[1].Value, "AppDomainInfo", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid query " + Query.QueryString);
            string name = Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1");
            List<ManagementObject> found = new List<ManagementObject>();
            if (name == AppDomain.CurrentDomain.FriendlyName)
                found.Add(new ManagementObject(AppDomainInfo.Current));
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count
        {
            get { return _objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> _instance;
        private Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> instance)
        {
            _instance = instance;
            Get();
        }

        public void Get()
        {
            lock (_instance)
                _properties = new Dictionary<string, object>(_instance);
        }

        public object GetPropertyValue(string propertyName)
        {
            if (!_properties.ContainsKey(propertyName))
                throw new ManagementException("Not found " + propertyName);
            return _properties[propertyName];
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            GetPropertyValue(propertyName);
            _properties[propertyName] = propertyValue;
        }

        /// <summary>
        /// The options argument is ignored here: every held property is copied back into the shared
        /// instance dictionary whatever its PutType. System.Management instead passes the PutType
        /// to WMI, and its Put returns the written object's path rather than nothing.
        /// </summary>
        public void Put(PutOptions options)
        {
            lock (_instance)
                foreach (KeyValuePair<string, object> property in _properties)
                    _instance[property.Key] = property.Value;
        }

        public void Dispose() { }
    }

}

namespace System.ServiceModel.Administration
{
    /// <summary>
    /// The AppDomainInfo instance of this application domain, read from its configuration once
    /// </summary>
    static class AppDomainInfo
    {
        internal static readonly Dictionary<string, object> Current = Read();

        static Dictionary<string, object> Read()
        {
            DiagnosticSection diagnostics = ConfigurationManager.GetSection("system.serviceModel/diagnostics") as DiagnosticSection;
            MessageLoggingElement logging = diagnostics == null ? null : diagnostics.MessageLogging;
            return new Dictionary<string, object>()
            {
                { "Name", AppDomain.CurrentDomain.FriendlyName },
                { "LogMalformedMessages", logging != null && logging.LogMalformedMessages },
                { "LogMessagesAtServiceLevel", logging != null && logging.LogMessagesAtServiceLevel },
                { "LogMessagesAtTransportLevel", logging != null && logging.LogMessagesAtTransportLevel },
                { "TraceLevel", new TraceSource("System.ServiceModel").Switch.Level.ToString() }
            };
        }
    }
}
