/*
 * The answer of the lock vendor's cloud to adding one of this host's devices.
 */
namespace ProtectorNet.Kaba.Enums;

public enum AddOdysseyDeviceResponseEnum
{
}
