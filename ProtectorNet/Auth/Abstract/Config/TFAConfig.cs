/*
 * Turns the second-factor methods TOTP and WebAuthn on or off; both default to on.
 */
using Fido2NetLib;


namespace ProtectorNet.Auth.Abstract.Config
{
  public class TFAConfig
  {
    public bool EnableTOTP { get; set; } = true;
    public bool EnableWebAuthn { get; set; } = true;
  }

}
