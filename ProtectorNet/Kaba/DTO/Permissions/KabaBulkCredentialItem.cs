/*
 * One credential permission on one device of a bulk add, with the assignment row it will be recorded as.
 */
using Newtonsoft.Json;
using ProtectorNet.Db;

namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaBulkCredentialItem
{
    public string CredentialId { get; set; }
    public string DeviceId { get; set; }
    public KabaCredentialPermission Permission { get; set; }
    [JsonIgnore]
    public EvoSaffireReaderAssignment Assignment { get; set; }
}
