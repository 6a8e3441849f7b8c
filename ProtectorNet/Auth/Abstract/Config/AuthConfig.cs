/*
 * Bundles authentication settings with usable defaults: invitations enabled, local password rules,
 * an empty OAuth provider list and two-factor options.
 */
using Fido2NetLib;

using System.Collections.Generic;

namespace ProtectorNet.Auth.Abstract.Config
{
  public class AuthConfig
  {
    public bool EnableInvitations { get; set; } = true;

    public int InviteDuration { get; set; } = 7;
    public LocalAuthConfig Local { get; set; } = new();
    public List<OAuthConfig> OAuth { get; set; } = new();
    public TFAConfig TFA { get; set; } = new();
  }
}
