/*
 * Describes where a command runs, as one of four immutable records that all carry an
 * IntegrationKey: the whole integration, one gateway, one lockset, or a customer site partition.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public abstract record ExecutionScope(IntegrationKey IntegrationKey)
{
    public sealed record GlobalScope(IntegrationKey IntegrationKey) : ExecutionScope(IntegrationKey);

    public sealed record GatewayScope(
        IntegrationKey IntegrationKey,
        ExternalRef GatewayExternalId)
        : ExecutionScope(IntegrationKey);

    /// <summary>
    /// A lockset is always addressed together with the gateway that reaches it.
    /// </summary>
    public sealed record LocksetScope(
        IntegrationKey IntegrationKey,
        ExternalRef GatewayExternalId,
        ExternalRef LocksetExternalId)
        : ExecutionScope(IntegrationKey);

    public sealed record PartitionScope(
        IntegrationKey IntegrationKey,
        int CustomerId,
        int SiteId,
        int PartitionId,
        string SiteName)
        : ExecutionScope(IntegrationKey);
}
