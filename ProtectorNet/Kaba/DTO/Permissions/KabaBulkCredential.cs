/*
 * Credential permissions to add in bulk, as the lock vendor's cloud API takes them.
 */
using System.Collections.Generic;

namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaBulkCredential
{
    public List<KabaBulkCredentialItem> Credentials { get; set; }
    public int CurrentOffset { get; set; }
    public int TotalItems { get; set; }
}
