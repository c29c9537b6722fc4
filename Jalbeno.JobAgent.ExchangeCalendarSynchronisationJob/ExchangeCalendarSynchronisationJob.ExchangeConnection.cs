/*
 * Builds the job's Exchange connection data from the run's data map through
 * ExchangeConnectionData, which reads the keys it needs.
 */
using System.Collections.Generic;
using Jalbeno.Framework.ExchangeWebService.Authentication;

namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob
{
	public partial class ExchangeCalendarSynchronisationJob
	{
		private static IExchangeConnectionData GetExchangeConnectionData(IDictionary<string, object> dataMap)
		{
			return new ExchangeConnectionData(dataMap);
		}
	}
}
