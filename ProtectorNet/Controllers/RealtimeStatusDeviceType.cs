/*
 * Realtime status device kinds, numbered implicitly starting with Door = 0.
 */
namespace ProtectorNet.Controllers;

public enum RealtimeStatusDeviceType
{
    Door,
    Input,
    Output,
    Floor
}
