using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Diagnostics;
using System.Security.Permissions;
using System;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole
{
    /// <summary>
    /// The enumeration that represents the activator in Activation Gallery.
    /// </summary>
    public enum AuthoringType
    {
        /// <summary>
        /// Xoml Workflow Service
        /// </summary>
        XomlWorkflowService,
        /// <summary>
        /// Service for the new version V.3
        /// </summary>
        TypeWorfklowService,
        /// <summary>
        /// Service
        /// </summary>
        Service
    }

    /// <summary>
    /// The enumeration that represents the types of content.
    /// </summary>
    public enum ContentTypes
    {
        /// <summary>
        /// Application content type
        /// </summary>
        Application,
        /// <summary>
        /// Domain content type
        /// </summary>
        Domain,
        /// <summary>
        /// Service content type
        /// </summary>
        Service,
        /// <summary>
        /// Assemblies content type
        /// </summary>
        Assemblies,
        /// <summary>
        /// Config content type
        /// </summary>
        Config,
        /// <summary>
        /// Application config content type
        /// </summary>
        ApplicationConfig

    }
    public delegate void SelectEventHandler(object sender, SelectEventArgs e);
}

namespace ManageableServicesConsole.Views
{
    /// <summary>
    /// The enumeration that represents the fields of the grid of contents of the state bar of the Applications tree.
    /// </summary>
    public enum ApplicationsColumnNames
    {
        /// <summary>
        /// Applications column
        /// </summary>
        ApplicationName = 1,
        /// <summary>
        /// Created column
        /// </summary>
        Created = 6,
        /// <summary>
        /// Description column
        /// </summary>
        Description = 5,
        /// <summary>
        /// The hostName column
        /// </summary>
        HostName = -1,
        /// <summary>
        /// Id column
        /// </summary>
        Id = 8,
        /// <summary>
        /// MachineName column
        /// </summary>
        MachineName = 2,
        /// <summary>
        /// AssemblyNames column
        /// </summary>
        AssemblyNames = 4,
        /// <summary>
        /// IisHosting column
        /// </summary>
        iisHosting = 3,
        /// <summary>
        /// Updated column
        /// </summary>
        Updated = 7,
        /// <summary>
        /// Version column
        /// </summary>
        Version = 0
    }
    /// <summary>
    /// The enumeration that represents the fields of the grid of contents of the state bar of the Domains tree.
    /// </summary>
    public enum DomainsColumnNames
    {
        /// <summary>
        /// Created column
        /// </summary>
        Created = 6,
        /// <summary>
        /// Description column
        /// </summary>
        Description = 5,
        /// <summary>
        /// Id column
        /// </summary>
        Id = 8,
        /// <summary>
        /// LogMalformedMessages column
        /// </summary>
        LogMalformedMessages = 1,
        /// <summary>
        /// LogMessagesAtServiceLevel column
        /// </summary>
        LogMessagesAtServiceLevel = 2,
        /// <summary>
        /// LogMessagesAtTransportLevel column
        /// </summary>
        LogMessagesAtTransportLevel = 3,
        /// <summary>
        /// Name column
        /// </summary>
        Name = -1,
        /// <summary>
        /// TraceLevel column
        /// </summary>
        TraceLevel = 4,
        /// <summary>
        /// Updated column
        /// </summary>
        Updated = 7,
        /// <summary>
        /// Version column
        /// </summary>
        Version = 0,
    }

    /// <summary>
    /// The enumeration that represents the fields of the grid of contents of the state bar of the Services tree.
    /// </summary>
    public enum ServiceColumnNames
    {
        /// <summary>
        /// Base addressee column
        /// </summary>
        BaseAddresses = 2,
        /// <summary>
        /// Created column
        /// </summary>
        Created = 4,
        /// <summary>
        /// Description column
        /// </summary>
        Description = 3,
        /// <summary>
        /// Id column
        /// </summary>
        Id = 8,
        /// <summary>
        /// Name column
        /// </summary>
        Name = -1,
        /// <summary>
        /// Topic column
        /// </summary>
        Topic = 0,
        /// <summary>
        /// Updated column
        /// </summary>
        Updated = 5,
        /// <summary>
        /// Version column
        /// </summary>
        Version = 1,
        /// <summary>
        /// Authoring Type column
        /// </summary>
        Authoring = 6,
        /// <summary>
        /// Service Type column
        /// </summary>
        IsTemplate = 7
    }
}
