/*
 * Holds an OAuth token endpoint's answer; the DataMember names bind its snake_case JSON fields to
 * these properties when read with a data contract serializer.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.WebAPI.Controllers.AuthenticationService
{
    [DataContract]
    public class OAuthTokenResponse
    {

        [DataMember(Name = "access_token")]
        public string? AccessToken { get; set; }

        [DataMember(Name = "id_token")]
        public string? IdToken { get; set; }

        /// <summary>
        /// Seconds until the access token expires, as OAuth 2.0 defines expires_in; stays 0 when
        /// the answer omits it.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "token_type")]
        public string? TokenType { get; set; }

        [DataMember(Name = "scope")]
        public string? Scope { get; set; }

        [DataMember(Name = "refresh_token")]
        public string? RefreshToken { get; set; }
    }
}
