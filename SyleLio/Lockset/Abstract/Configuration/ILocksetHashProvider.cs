/*
 * Vendor contract that computes hashes of credential, schedule, holiday and timezone data for a
 * lockset. Any of these results may be null.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

/// <summary>
/// Farklı vendor entegrasyonlarının (Dorma vs) ortak metadata/veritabanı verisinden kendi donanımlarına özel hash hesaplamalarını yapabilmesini sağlayan arayüz.
/// </summary>
public interface ILocksetHashProvider
{
    string  Provider { get; }
    Task<string?> ComputeCredentialHashAsync(Guid tenantId, int cardId,  string locksetExternalId, int integrationConfigId, CancellationToken ct);
    Task<string?> ComputeScheduleHashAsync(Guid tenantId, string locksetExternalId, int integrationConfigId, CancellationToken ct);
    Task<string?> ComputeHolidayHashAsync(Guid tenantId, string locksetExternalId, int integrationConfigId, CancellationToken ct);
    /// <summary>
    /// Unlike the other hashes, this one depends only on the tenant, with no lockset or config id.
    /// </summary>
    Task<string?> ComputeTimezoneHashAsync(Guid tenantId, CancellationToken ct);
}
