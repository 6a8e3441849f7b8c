/*
 * Two tamper states; Normal is 0 and so is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum TamperStatus
{
    Normal,
    Tamper
}
