/*
 * Creates or updates a panel by an optional existing id, returning an int.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

public interface ICorePanelRepository
{
    Task<int> UpsertAsync(Guid tenantid, int? existingPanelId, string name, bool online, CancellationToken ct);
}
