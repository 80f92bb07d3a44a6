using System.ServiceModel;

namespace LocalRepositoryService
{
    /// <summary>
    /// Extension that is used to modify the behaviour of local repository service
    /// </summary>
    public class ServiceExtension : IExtension<ServiceHostBase>
    {
        private string _databaseName = null;

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        public void Attach(ServiceHostBase owner)
        {
        }

        public void Detach(ServiceHostBase owner)
        {
        }

        /// <summary>
        /// Gets the current instance of the extension within specified operation context
        /// </summary>
        public static ServiceExtension Current
        {
            get
            {
                return OperationContext.Current.Host.Extensions.Find<ServiceExtension>();
            }
        }
    }
}
