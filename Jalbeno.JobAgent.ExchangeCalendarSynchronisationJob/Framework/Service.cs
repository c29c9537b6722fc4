/*
 * Creates an ExchangeService aimed at the connection's URL with its user name and password as web
 * credentials; a null or malformed URL makes new Uri throw.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace Jalbeno.Framework.ExchangeWebService.Authentication
{
	public static class Service
	{
		public static ExchangeService ConnectToService(IExchangeConnectionData connectionData)
		{
			return new ExchangeService
			       	{
			       		Url = new Uri(connectionData.ServiceUrl),
			       		Credentials = new WebCredentials(connectionData.UserName, connectionData.Password),
			       	};
		}
	}
}
