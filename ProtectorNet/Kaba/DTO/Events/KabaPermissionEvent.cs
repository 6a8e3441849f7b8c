/*
 * The outcome of one credential permission push, sent by the hub with the correlation id the bulk
 * call returned and the action the lock vendor's cloud reports (credentialPermissionCreated,
 * deleteCredentialPermissionFailed and the like).
 */
namespace ProtectorNet.Kaba.DTO.Events;

public class KabaPermissionEvent
{
    public string CorrelationId { get; set; }
    public string Action { get; set; }
}
