/*
 * Fetches appointment data for a set of departments from the WCF appointment service. When a user
 * name is configured, it first requests an access token from the authentication service at the
 * same address.
 */
using System;
using Jalbeno.Framework.Annotations;
using Jalbeno.JobAgent.Common;
using Jalbeno.WCF.AppointmentService.Contracts.DataContracts;
using Jalbeno.WCF.AppointmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.AuthenticationService.Contracts.DataContracts;
using Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob
{
	public class WcfAppointmentRepository
	{
		private readonly AppointmentServiceConnectionData m_connectionData;
		private readonly ServiceProxyWrapperFactory m_serviceProxyWrapperFactory;

		public WcfAppointmentRepository(AppointmentServiceConnectionData connectionData)
		{
			m_connectionData = connectionData;
			// The proxy factory is bound to the configured address, and both the authentication
			// and appointment proxies are created from it.
			m_serviceProxyWrapperFactory = new ServiceProxyWrapperFactory(m_connectionData.Address);
		}

		public DepartmentAppointmentData GetDepartmentAppointmentData(int[] departmentIds, Period period, AppointmentFormatSettings formatSettings, string emailDomain)
		{
			// The token is null when no user name is set, and the appointment proxy is then
			// created with a null token.
			var accessToken = GetAccessToken();
			var serviceProxy = m_serviceProxyWrapperFactory.GetServiceProxyWrapper<IAppointmentService>(null, accessToken);
			return serviceProxy.Return(s => s.GetDepartmentAppointmentData(departmentIds, period, formatSettings, emailDomain));
		}

		[CanBeNull]
		private string GetAccessToken()
		{
			// An empty user name means no authentication call is made at all.
			if(string.IsNullOrEmpty(m_connectionData.UserName))
			{
				return null;
			}
			
			try
			{
				var serviceProxy = m_serviceProxyWrapperFactory.GetServiceProxyWrapper<IAuthenticationService>(null, null);
				var jwt = serviceProxy.Return(p => p.Authenticate(m_connectionData.UserName, m_connectionData.Password));
				// A null reply counts as failure. The exception thrown here is caught below and,
				// like any other error from the call, is rethrown wrapped as "Authentication
				// failed." with the cause as the inner exception.
				if (jwt == null)
				{
					throw new Exception("Authentication failed. Not Token was received.");
				}

				return jwt.AccessToken;
			}
			catch (Exception exception)
			{
				throw new Exception("Authentication failed.", exception);
			}
		}
	}
}
