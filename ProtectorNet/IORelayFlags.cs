/*
 * Relay option bits in a byte; only NormallyClosed is defined.
 */
namespace ProtectorNet
{
  public enum IORelayFlags : byte
  {
    NormallyClosed = 1,
  }
}
