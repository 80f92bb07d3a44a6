/*
 * Wraps a ServiceConfigData object so it can be added to a service host's extension collection and
 * found there later; Attach and Detach do nothing, so the data is fixed when the wrapper is
 * constructed.
 */
namespace ESB
{
	/// <summary>
	/// Provides a way to attach the service config data to the host as an extension.
	/// </summary>
	public sealed class ServiceConfigDataService : System.ServiceModel.IExtension<System.ServiceModel.ServiceHostBase>
	{
		#region Properties
		public ServiceConfigData ServiceConfigData
		{
			get {return _data;}
		}
		#endregion

		#region Methods
		public void Attach(System.ServiceModel.ServiceHostBase owner)
		{
		}
		public void Detach(System.ServiceModel.ServiceHostBase owner)
		{
		}
		#endregion

		#region Privates
		private ServiceConfigData _data = null;
		#endregion
		#region Constructors
		public ServiceConfigDataService(ServiceConfigData data)
		{
			_data = data;
		}
		#endregion
	}
}
