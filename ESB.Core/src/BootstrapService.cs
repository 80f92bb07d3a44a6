/*
 * Serves a host's metadata. Given the host name, it runs the spBootstrapQuery stored procedure
 * against the LocalRepositoryConnectionString database. Each result row becomes a ServiceMetadata
 * added to the returned HostMetadata, and the application and machine names are only echoed back
 * to the caller.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;

namespace ESB
{
    /// <summary>
    /// With UseSynchronizationContext false, calls run on WCF's own threads instead of being
    /// marshalled to a synchronization context captured when the host was opened.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false)]
    public class BootstrapService : IBootstrap
    {
        public HostMetadata GetMetadata(string hostName, string applicationName, string machineName, string optionServiceName)
        {
            // AssemblyNames is a fixed, semicolon-separated list returned to every caller
            // regardless of the host.
            HostMetadata metadata = new HostMetadata() 
                { 
                    HostName = hostName, 
                    ApplicationName = applicationName, 
                    MachineName = machineName,
                    AssemblyNames = "ESB.Contracts; ESB.Core ",
                    List = new ServiceMetadataCollection() 
                };

            ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["LocalRepositoryConnectionString"];

            SqlConnectionStringBuilder traceConnectionString = new SqlConnectionStringBuilder(connectionStringSettings.ConnectionString);
            // The password is removed only from a copy built for tracing, so the logged string
            // omits it while the real connection still uses it.
            traceConnectionString.Remove("Password");
            Trace.WriteLine(String.Format("BootstrapService: connectionString = '{0}'", traceConnectionString.ConnectionString));

            using (SqlConnection connection = new SqlConnection(connectionStringSettings.ConnectionString))
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "spBootstrapQuery";
                // The host name is the only filter; applicationName and machineName are not sent
                // to the procedure.
                command.Parameters.Add(new SqlParameter("@HostName", hostName));

                connection.Open();

                SqlDataReader reader = command.ExecuteReader();

                // An unknown host yields no rows and therefore an empty List rather than an error.
                while (reader.Read())
                {
                    // Columns are read by position, so the procedure must return five text columns
                    // in this order (app domain host name, name, topic, version, base addresses)
                    // followed by five XML columns. GetString throws on a database null in any of
                    // the first five.
                    ServiceMetadata serviceMetadata = new ServiceMetadata()
                    {
                        AppDomainHostName = reader.GetString(0),
                        Name = reader.GetString(1),
                        Topic = reader.GetString(2),
                        Version = reader.GetString(3),
                        BaseAddresses = reader.GetString(4),
                        Config = ((reader.GetSqlXml(5)).IsNull) ? null : reader.GetSqlXml(5).Value,
                        Xoml = ((reader.GetSqlXml(6)).IsNull) ? null : reader.GetSqlXml(6).Value,
                        Rules = ((reader.GetSqlXml(7)).IsNull) ? null : reader.GetSqlXml(7).Value,
                        Wsdl = ((reader.GetSqlXml(8)).IsNull) ? null : reader.GetSqlXml(8).Value,
                        Xslt = ((reader.GetSqlXml(9)).IsNull) ? null : reader.GetSqlXml(9).Value
                    };

                    metadata.List.Add(serviceMetadata);
                }

                connection.Close();
            }

            return metadata;
        }

        /// <param name="hostName">hostName</param>
        /// <param name="applicationName">applicationName</param>
        /// <param name="machineName">machineName</param>
        public void HostingStatus(string hostName, string applicationName, string machineName, string action, List<ServiceHostActivatorStatus> hostedServicesStatus)
        {
        }

        public void HostingError(string hostName, string applicationName, string machineName, string action, string reason)
        {            
        }
    }
}
