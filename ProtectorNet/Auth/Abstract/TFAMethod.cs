/*
 * Identifies a second-factor method; None is the zero value and therefore the default.
 */
namespace ProtectorNet.Auth.Abstract
{
  public enum TFAMethod
  {
    None,
    TOTP,
    FIDO
  }
}
