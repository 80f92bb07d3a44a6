/*
 * Reads and writes the WCF trace and message-logging settings of one application domain through
 * the local WMI root\ServiceModel namespace. Get and Put each build a searcher with
 * AppDomainInfoSearcher and query AppDomainInfo instances whose Name matches. Get copies the four
 * settings into a TraceInfo, and Put writes them back. The one-argument overloads pass bThrow as
 * true, so a name with no registered instance raises ArgumentException. With bThrow false, Get
 * falls back to a default TraceInfo and Put returns false.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace ESB
{
    /// <summary>
    /// An helper class to contrrol dynamically the TraceInfo per appdomain, asppdomain's accesor and mutator
    /// NOTES:
    ///     - The class assumes the appdomain name is a unique one
    /// </summary>
    public class AppDomainTraceInfo
    {
        public static TraceInfo Get(string appDomainHostName)
        {
            return Get(appDomainHostName, true);
        }

        public static TraceInfo Get(string appDomainHostName, bool bThrow)
        {
            // Null or empty names are rejected even when bThrow is false; the flag only governs
            // what happens when the lookup finds nothing.
            if (String.IsNullOrEmpty(appDomainHostName))
                throw new ArgumentException("appDomainHostName");

            using (ManagementObjectSearcher search = AppDomainInfoSearcher(appDomainHostName))
            {
                ManagementObjectCollection moc = search.Get();
                // Only the first matching instance is read, because the return inside the loop
                // leaves after one object.
                if (moc.Count > 0)
                    foreach (ManagementObject mo in moc)
                    {
                        using (mo)
                        {
                            // Refreshes the instance's properties from WMI before they are read.
                            mo.Get();

                            // Convert.ToBoolean turns a null property value into false, so an
                            // absent value reads as logging switched off.
                            return new TraceInfo()
                            {
                                LogMalformedMessages = Convert.ToBoolean(mo.GetPropertyValue("LogMalformedMessages")),
                                LogMessagesAtServiceLevel = Convert.ToBoolean(mo.GetPropertyValue("LogMessagesAtServiceLevel")),
                                LogMessagesAtTransportLevel = Convert.ToBoolean(mo.GetPropertyValue("LogMessagesAtTransportLevel")),
                                TraceLevel = Convert.ToString(mo.GetPropertyValue("TraceLevel"))
                            };
                        }
                    }
                else if (bThrow)
                {
                    throw new ArgumentException(String.Format("The root\\ServiceModel.AppDomainInfo.Name='{0}' is no registered", appDomainHostName));
                }                
            }
            // Reached only when nothing matched and bThrow is false; the caller then gets a
            // TraceInfo with its default values.
            return new TraceInfo();
        }

        public static bool Put(string appDomainHostName, TraceInfo traceInfo)
        {
            return Put(appDomainHostName, traceInfo, true);
        }

        public static bool Put(string appDomainHostName, TraceInfo traceInfo, bool bThrow)
        {
            if (String.IsNullOrEmpty(appDomainHostName))
                throw new ArgumentException("appDomainHostName");
            if (traceInfo == null)
                throw new ArgumentException("traceInfo");

            using (ManagementObjectSearcher search = AppDomainInfoSearcher(appDomainHostName))
            {
                ManagementObjectCollection moc = search.Get();
                if (moc.Count > 0)
                {
                    // UpdateOnly makes Put modify the existing instance rather than create a new
                    // one.
                    PutOptions po = new PutOptions();
                    po.Type = PutType.UpdateOnly;

                    // Every matching instance is updated, not just the first, before Put returns
                    // true.
                    foreach (ManagementObject mo in moc)
                        using (mo)
                        {
                            mo.SetPropertyValue("TraceLevel", traceInfo.TraceLevel);
                            mo.SetPropertyValue("LogMessagesAtTransportLevel", traceInfo.LogMessagesAtTransportLevel);
                            mo.SetPropertyValue("LogMalformedMessages", traceInfo.LogMalformedMessages);
                            mo.SetPropertyValue("LogMessagesAtServiceLevel", traceInfo.LogMessagesAtServiceLevel);
                            mo.Put(po);
                            // The values are read back from the instance after Put, so the trace
                            // shows the object's properties as they stand after the write.
                            Trace.WriteLine(String.Format("name={0}, LogMessagesAtTransportLevel={1}, LogMalformedMessages={2}, LogMessagesAtServiceLevel={3}, traceLevel='{4}'",
                                mo.GetPropertyValue("Name"),
                                mo.GetPropertyValue("LogMessagesAtTransportLevel"),
                                mo.GetPropertyValue("LogMalformedMessages"),
                                mo.GetPropertyValue("LogMessagesAtServiceLevel"),
                                mo.GetPropertyValue("TraceLevel")));
                        }
                    return true;
                }
                else if (bThrow)
                    throw new ArgumentException(
                        String.Format("The root\\ServiceModel.AppDomainInfo.Name='{0}' is no registered", 
                    appDomainHostName));
            }

            // Reached only when no instance matched and bThrow is false.
            return false;
        }

        /// <summary>
        /// Gets the ManagementObjectSearcher to the appDomainServices
        /// </summary>
        /// <param name="name"></param>
        /// <returns>ManagementObjectSearcher to the appDomainInfo service</returns>
        public static ManagementObjectSearcher AppDomainInfoSearcher(string name)
        {
            // The connection impersonates the caller, uses packet privacy (signed and encrypted
            // traffic) and enables privileges for the local machine's root\ServiceModel namespace.
            ConnectionOptions co = new ConnectionOptions();
            co.Impersonation = ImpersonationLevel.Impersonate;
            co.Authentication = AuthenticationLevel.PacketPrivacy;
            co.EnablePrivileges = true;

            ManagementScope ms = new ManagementScope("\\\\.\\root\\ServiceModel", co);
            // Connecting here makes an unreachable namespace fail while the searcher is being
            // built, before any query runs.
            ms.Connect();

            // Backslashes are doubled first and single quotes escaped second, so a name like a'b
            // becomes a\'b inside the quoted WQL literal. Reversing the order would double the
            // backslash just added for the quote.
            string escapedName = name == null ? null : name.Replace("\\", "\\\\").Replace("'", "\\'");
            ObjectQuery oq = new ObjectQuery(String.Format("select * from AppDomainInfo where Name = '{0}'", escapedName));

            // The caller owns the returned searcher; Get and Put dispose it with using.
            return new ManagementObjectSearcher(ms, oq);
        }
    }
}
