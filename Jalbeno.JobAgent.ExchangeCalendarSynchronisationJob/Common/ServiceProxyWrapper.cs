/*
 * Runs one service call on a fresh channel from the shared ChannelFactory, adding a Bearer
 * Authorization header when an access token is set, then closes the channel after success or
 * aborts it on any exception before rethrowing.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Jalbeno.JobAgent.Common
{
	public class ServiceProxyWrapper<T>
	{
		private readonly ChannelFactory<T> m_channelFactory;
		private readonly string m_accessToken;

		public ServiceProxyWrapper(ChannelFactory<T> channelFactory, string accessToken)
		{
			m_channelFactory = channelFactory;
			m_accessToken = accessToken;
		}

		public TResult Return<TResult>(Func<T, TResult> call)
		{
			var proxy = m_channelFactory.CreateChannel();
			var channel = (IClientChannel) proxy;
			try
			{
				TResult result;
				using (new OperationContextScope(channel))
				{
					if (m_accessToken != null)
					{
						var request = new HttpRequestMessageProperty();
						request.Headers[HttpRequestHeader.Authorization] = "Bearer " + m_accessToken;
						// The header sits on this scope's OperationContext, so only the call made
						// inside the using block carries it.
						OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
					}
					result = call(proxy);
				}
				channel.Close();
				return result;
			}
			catch
			{
				channel.Abort();
				throw;
			}
		}
	}
}
