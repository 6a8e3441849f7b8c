/*
 * Credential permissions to remove in bulk, as the lock vendor's cloud API takes them.
 */
using System.Collections.Generic;

namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaBulkDeleteCredentials
{
    public string DeviceId { get; set; }
    public List<string> CredentialIds { get; set; }
    public int CurrentOffset { get; set; }
    public int TotalItems { get; set; }
}
