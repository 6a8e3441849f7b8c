/*
 * Two-state tamper flag; Normal = 0 is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum TamperStatus
{
    Normal = 0,
    Tamper = 1,
    NotSupported = 2,
}
