/*
 * Contract for an external site's lifecycle. Creation takes customer, site, partition and config
 * ids plus a display name and returns a string, and deletion is keyed by the external site id.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

/// <summary>
/// Annotations ve metadata işlemlerinden bağımsız olarak salt IntegrationWorker tarafından kullanılan konfigürasyon portu.
/// </summary>
public interface ILocksetConfigPort
{
    // --- Saha (Site) Yaşam Döngüsü ---
    Task<string> CreateSiteAsync(int customerId, int siteId, int partitionId, int integrationConfigId, string configJson, string externalSiteName, CancellationToken ct);
    Task DeleteSiteAsync(string externalSiteId, int integrationConfigId, string configJson, CancellationToken ct);
}
