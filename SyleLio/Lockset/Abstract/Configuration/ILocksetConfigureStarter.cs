/*
 * Contract for starting configuration work on a gateway, a lockset's settings, a schedule resume
 * or a full lockset configure. Each call is tied to a tenant and config, records an optional
 * creator and returns an int.
 */
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.Abstract.Configuration;

/// <summary>
/// Konfigürasyon başlatma portu. Bağlamı (context) doğru kaydederek (örneğin <c>RelatedType=Device, RelatedId=MAC</c>) dış bütünleşme örneklerini oluşturmaktan sorumludur. 
/// Veritabanı ekleme (insert) ve kayıt (outbox) işlemlerinde fallback kabuğunda yer alır; OSS port implementasyonu <c>SyleLio.Lockset.IntegrationWorker.Configuration.LocksetConfigureStarter</c> sınıfıdır.
/// </summary>
public interface ILocksetConfigureStarter
{
    /// <summary>
    /// Only the gateway start takes an IntegrationKey. The lockset starts identify their target by
    /// config id and lockset external id alone.
    /// </summary>
    Task<int> StartConfigureGatewayAsync(Guid tenantId, IntegrationKey integrationKey, int integrationConfigId, string gatewayExternalId, string? createdBy, CancellationToken ct);
    Task<int> StartConfigureSettingsAsync(Guid tenantId, int integrationConfigId, string locksetExternalId, UpdateLockSettingsRequest request, string? createdBy, CancellationToken ct);
    Task<int> StartResumeScheduleAsync(Guid tenantId, int integrationConfigId, string locksetExternalId, string? createdBy, CancellationToken ct);
    Task<int> StartConfigureLocksetAsync(Guid tenantId, int integrationConfigId, string locksetExternalId, string? createdBy, CancellationToken ct);
}
