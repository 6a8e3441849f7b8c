/*
 * Contract, bound to one integration key, for requesting fresh status of a gateway, or of one lock
 * behind a gateway, for a tenant's config.
 */
namespace ProtectorNet.Lockset.Abstract;

/// <summary>
/// Bir entegrasyon için gecikmeli bloke durumu/durum isteme (timeout status-request) portu.  
/// Bu port, Management tarafındaki <c>GatewayHealthOrchestrator</c> tarafından bir zamanlanmış bildirim 
/// (scheduled notification) arka plan işi sonlandığında çağrılır ve genellikle <c>IBoundSessionFactory.GetFor(key).StatusRequester</c> 
/// üzerinden çözümlenir (resolve edilir).
/// </summary>
public interface IStatusRequester
{
    IntegrationKey IntegrationKey { get; }

    Task RequestGatewayStatusAsync(
        Guid   tenantId,
        int    configId,
        string gatewayId,
        CancellationToken ct);

    /// <summary>
    /// Takes both the gateway and the lock id, so callers must know which gateway the lock sits
    /// behind.
    /// </summary>
    Task RequestLockStatusAsync(
        Guid   tenantId,
        int    configId,
        string gatewayId,
        string lockId,
        CancellationToken ct);
}
