/*
 * Table update states, with Latest = 0 as the default value.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum TableUpdateStatus
{
    Latest   = 0,
    Pending  = 1,
    Updating = 2,
}
