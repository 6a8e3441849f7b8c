/*
 * Contract to start and stop an integration session per tenant and config, and to ask a running
 * session for a gateway's status.
 */
namespace ProtectorNet.Lockset.Abstract;

/// <summary>
/// Entegrasyon için kaynak başlatma/durdurma portu.
/// Somut oturum sahipleri (DormaSessionManager) uygular; worker sağlayıcı tabakası bunu inject eder.
/// </summary>
public interface ILocksetSessionManager
{
    Task StartSessionAsync(Guid tenantId, int configId, string configJson, CancellationToken ct);
    Task StopSessionAsync(Guid tenantId, int configId, CancellationToken ct);
    Task RequestGatewayStatusAsync(Guid tenantId, int configId, string gatewayId, CancellationToken ct);
}
