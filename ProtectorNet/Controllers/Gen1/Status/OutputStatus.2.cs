/*
 * Two output states; Inactive is 0 and so is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum OutputStatus
{
    Inactive,
    Active
}
