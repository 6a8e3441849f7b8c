/*
 * Two-state output status; Inactive = 0 is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum OutputStatus
{
    Inactive = 0,
    Active   = 1,
}
