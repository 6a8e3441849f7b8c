/*
 * One credential permission on one device of a bulk add.
 */
namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaBulkCredentialItem
{
    public string CredentialId { get; set; }
    public string DeviceId { get; set; }
}
