/*
 * Holds the token endpoint's snake_case JSON replies, mapped through DataMember names: a
 * successful grant or an error pair.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

[DataContract]
public class OAuthTokenResponse {
    [DataMember(Name="access_token")]
    public string AccessToken { get; set; }

    [DataMember(Name = "token_type")]
    public string TokenType { get; set; }

    /// <summary>
    /// Lifetime in seconds; GetSTidAuthToken stores it minus a 60-second margin.
    /// </summary>
    [DataMember(Name = "expires_in")]
    public int ExpiresIn { get; set; }

    [DataMember(Name = "scope")]
    public string Scope { get; set; }
}

[DataContract]
public class OAuthTokenErrorResponse {
    [DataMember(Name = "error")]
    public string Error { get; set; }

    /// <summary>
    /// Preferred in the error log, which falls back to Error when this is null.
    /// </summary>
    [DataMember(Name = "error_description")]
    public string ErrorDescription { get; set; }
}
