/*
 * The outcome of one device and credential pair of a bulk permission call.
 */
namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaPermissionResult
{
}
