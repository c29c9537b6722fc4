/*
 * WCF contract that exchanges a user name and password for a token object holding an access token.
 */
using System.ServiceModel;
using Jalbeno.WCF.AuthenticationService.Contracts.DataContracts;

namespace Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IAuthenticationService
    {
        [OperationContract]
        JsonWebToken Authenticate(string userName, string password);
    }
}
