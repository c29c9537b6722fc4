/*
 * WCF data contract carrying the access token that Authenticate returns.
 */
using System.Runtime.Serialization;

namespace Jalbeno.WCF.AuthenticationService.Contracts.DataContracts
{
    [DataContract]
    public class JsonWebToken
    {
        [DataMember]
        public string AccessToken { get; set; }
    }
}
