using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Jalbeno.JobAgent.Common
{
	public class ServiceProxyWrapperFactory
	{
		private readonly string m_address;

		public ServiceProxyWrapperFactory(string address)
		{
			m_address = address;
		}

		/// <summary>
		/// The service of contract T listens at the address + "/" + the contract's name without its leading I.
		/// </summary>
		public ServiceProxyWrapper<T> GetServiceProxyWrapper<T>(Binding binding, string accessToken)
		{
			var channelFactory = new ChannelFactory<T>(binding ?? new BasicHttpBinding(), m_address + "/" + typeof (T).Name.Substring(1));
			return new ServiceProxyWrapper<T>(channelFactory, accessToken);
		}
	}
}
