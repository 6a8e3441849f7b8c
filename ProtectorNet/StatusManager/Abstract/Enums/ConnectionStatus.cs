/*
 * Connection states of a device; Offline is the default zero value.
 */
using ProtectorNet.Lang;

namespace ProtectorNet.StatusManager.Abstract.Enums;

public enum ConnectionStatus
{
    Offline,
    Online,
    FirmwareUpdate,
    SecureOnline,
    Unknown
}
