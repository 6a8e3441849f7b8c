/*
 * Gateway pairing state: either off, or accepting joining locks.
 */
namespace ProtectorNet.Lockset.Abstract.Gateways;

public enum GatewayProgrammingMode
{
    Off = 0,
    JoinOn = 1,
}
