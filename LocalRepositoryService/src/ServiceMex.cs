/*
 * Answers metadata-exchange requests by looking up a stored WSDL document in a repository database
 * and returning it as the resource of a WS-Transfer Get response. The WSDL name comes from the
 * query string of the message's To address. The database is the one named by the current
 * ServiceExtension, or the configured one when no name is given. Any other path, or a request
 * without a name, is rejected.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using WSTransfer;
using ESB;
using System.Xml;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using LocalRepositoryService.Properties;

namespace LocalRepositoryService
{
    /// <summary>
    /// Service implements metadata exchange
    /// </summary>
    public class ServiceMex : IGenericContract
    {
        public Message ProcessMessage(Message message)
        {
            XmlDocument xmlDoc = new XmlDocument();
            string relativePath = message.Headers.To.AbsolutePath;
            // The query without its leading and trailing '?' characters is the WSDL name, e.g. an
            // address ending in /repository/mex?Orders gives 'Orders'.
            string name = message.Headers.To.Query.Trim(new char[] { '?' });

            // The path comparison is exact and case-sensitive, so a trailing slash or other casing
            // ends in NotSupportedException.
            if (relativePath == "/repository/mex" && !String.IsNullOrEmpty(name))
            {
                string metadata = String.Empty;

                //'point' LINQ variable to selected database
                #region building connection string for varible database selection purposes 

                ServiceExtension ext = ServiceExtension.Current;
                string databaseConnectionString = Settings.Default.LocalRepositoryConnectionString;
                StringBuilder connectionStringBuilder = new StringBuilder();

                if (ext != null && !String.IsNullOrEmpty(ext.DatabaseName) && !String.IsNullOrEmpty(databaseConnectionString))
                {
                    Trace.WriteLine(String.Format("Database to change: '{0}' ", ext.DatabaseName));

                    // Every ';'-separated element is copied back with a ';' appended, and only the
                    // one starting with Initial Catalog is replaced, e.g. 'Data Source=x;Initial
                    // Catalog=A' becomes 'Data Source=x;Initial Catalog=B;'.
                    foreach (string element in databaseConnectionString.Split(new char[] { ';' }))
                    {
                        if (element.Trim().StartsWith("Initial Catalog"))
                            connectionStringBuilder.Append("Initial Catalog=" + ext.DatabaseName);
                        else
                            connectionStringBuilder.Append(element);

                        connectionStringBuilder.Append(";");
                    }
                }
                else
                {
                    connectionStringBuilder.Append(databaseConnectionString);
                }
                #endregion

                using (RepositoryDataContext lrdb = new RepositoryDataContext(connectionStringBuilder.ToString()))
                {
                    Trace.WriteLine(String.Format("Repository database: '{0}' ", lrdb.Connection.Database));

                    //'point' selects metedata for particular wsdl name from the repository
                    Wsdl wsdl = (from w in lrdb.Wsdls where w.name == name select w)
                        .FirstOrDefault();
                    // A missing row or null metadata leaves metadata empty, which the exception
                    // below reports.
                    if (wsdl != null && wsdl.metadata != null)
                        metadata = wsdl.metadata.ToString();
                }
                if (String.IsNullOrEmpty(metadata))
                    throw new Exception(String.Format("Wsdl '{0}' doesn't exist in the repository", name));

                // LoadXml throws XmlException when the stored metadata is not well-formed XML.
                xmlDoc.LoadXml(metadata);

                GetResponse response = new GetResponse(false);
                response.Resource = xmlDoc.DocumentElement;
                return response.CreateMessage();
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
