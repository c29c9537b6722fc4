/*
 * Read-only contract for the URL and credentials used to reach Exchange.
 */
namespace Jalbeno.Framework.ExchangeWebService.Authentication
{
	public interface IExchangeConnectionData
	{
		string ServiceUrl { get; }

		string UserName { get; }

		string Password { get; }
	}
}
