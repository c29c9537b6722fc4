/*
 * Copies the Exchange URL, user name and password out of a job data map at construction and
 * exposes them read-only.
 */
using System;
using System.Collections.Generic;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.ExchangeWebService.Authentication;

namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob
{
	public class ExchangeConnectionData : IExchangeConnectionData
	{
		public ExchangeConnectionData([NotNull] IDictionary<string, object> dataMap)
		{
			if (dataMap == null) throw new ArgumentNullException("dataMap");
			// A non-string value throws InvalidCastException here, while a null value stays null.
			ServiceUrl = (string)dataMap["ExchangeServiceUrl"];
			UserName = (string)dataMap["ExchangeUserName"];
			Password = (string)dataMap["ExchangePassword"];
		}

		public string ServiceUrl { get; }

		public string UserName { get; }

		public string Password { get; }
	}
}
