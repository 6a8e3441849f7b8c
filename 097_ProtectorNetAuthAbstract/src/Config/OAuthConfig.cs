namespace ProtectorNet.Auth.Abstract.Config
{
  /// <summary>
  /// One OAuth/OpenID Connect sign-in provider of a tenant: where the browser is sent to sign in,
  /// where the code is traded for a token, and which token claims name and describe the administrator.
  /// </summary>
  public class OAuthConfig
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public bool Enabled { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string AuthURL { get; set; }
    public string TokenURL { get; set; }
    public string RedirectURI { get; set; }
    public string Scopes { get; set; }
    public string IdentifierClaim { get; set; }
    public string EmailClaim { get; set; }
    public bool LoadMetadata { get; set; }
    public string FirstNameClaim { get; set; }
    public string LastNameClaim { get; set; }
  }
}
