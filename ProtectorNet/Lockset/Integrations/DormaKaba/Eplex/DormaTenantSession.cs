/*
 * Pairs one tenant id with a single integration config id and its parsed config.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

/// <summary>Tek tenant + integration config eşleşmesi.</summary>
public sealed class DormaTenantSession
{
    public Guid TenantId { get; init; }
    public int ConfigId { get; init; }
    public DormaIntegrationConfig Config { get; init; } = null!;
}
