/*
 * Credential permissions to remove in bulk, as the lock vendor's cloud API takes them.
 */
namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaBulkDeleteCredentials
{
}
