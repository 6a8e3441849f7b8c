/*
 * The outcome of one device and credential pair of a bulk permission call.
 */
namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaPermissionResult
{
    public string DeviceId { get; set; }
    public string CredentialId { get; set; }
    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
    public string CorrelationId { get; set; }
}
