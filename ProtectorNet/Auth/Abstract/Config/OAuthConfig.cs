namespace ProtectorNet.Auth.Abstract.Config
{
  /// <summary>
  /// One OAuth sign-in provider of a tenant: its endpoints, client credentials and the token claims
  /// that name the administrator.
  /// </summary>
  public class OAuthConfig
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public bool Enabled { get; set; }
    public string AuthURL { get; set; }
    public string TokenURL { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string RedirectURI { get; set; }
    public string Scopes { get; set; }
    public string IdentifierClaim { get; set; }
    public string EmailClaim { get; set; }
    /// <summary>
    /// When set, the first and last names are read from the token claims below.
    /// </summary>
    public bool LoadMetadata { get; set; }
    public string FirstNameClaim { get; set; }
    public string LastNameClaim { get; set; }
  }
}
