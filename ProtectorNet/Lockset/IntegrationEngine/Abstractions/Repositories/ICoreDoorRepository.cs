namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

using ProtectorNet.Db;

/// <summary>
/// Domain semantics: upsert a core resource for a lockset.
/// Put this behind an abstraction that can target Protector.NET core DB or a proxy/API.
/// </summary>
public interface ICoreDoorRepository
{
    /// <summary>
    /// Upsert Door for a discovered lockset.
    /// existingDoorId is your existing mapping (if already mapped) so update can be deterministic.
    /// Returns CoreDoorId.
    /// </summary>
    Task<int> UpsertAsync(
        Guid tenantId,
        int? existingDoorId,
        string name,
        bool online,
        CancellationToken ct);


    /// <summary>
    /// Creates and maps a Door for a discovered lockset device under a Panel,
    /// then persists LocksetIntegrationDevice.DoorId.
    /// </summary>
    Task<Door> CreateForIntegrationAsync(
        MainDatabaseContext db,
        Guid tenantId,
        int integrationConfigId,
        LocksetIntegrationDevice dev,
        LocksetIntegrationGateway gateway,
        CancellationToken ct);
}
