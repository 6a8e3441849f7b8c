/*
 * Table update standing; Latest is 0, so an unset value reads as Latest.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum TableUpdateStatus
{
    Latest,
    Pending,
    Updating
}
