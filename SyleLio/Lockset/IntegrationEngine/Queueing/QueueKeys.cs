/*
 * Builds queue scope keys from an integration key, a segment tag and ids, so that work sharing a
 * key runs one at a time.
 */
using ProtectorNet.Lockset.Abstract;

namespace ProtectorNet.Lockset.IntegrationEngine.Queueing;

public static class QueueKeys
{
    public static ScopeKey Lockset(IntegrationKey key, ExternalRef locksetId) =>
        ScopeKey.From($"{key}:lock:{locksetId}");

    public static ScopeKey Gateway(IntegrationKey key, ExternalRef gatewayId) =>
        ScopeKey.From($"{key}:gw:{gatewayId}");

    /// <summary>
    /// For customer 12 and partition 3 this gives "&lt;key&gt;:pt:12:3".
    /// </summary>
    public static ScopeKey Partition(IntegrationKey key, int customerId, int partitionId) =>
        ScopeKey.From($"{key}:pt:{customerId}:{partitionId}");

    public static ScopeKey Global(IntegrationKey key) =>
        ScopeKey.From($"{key}:global");

    /// <summary>
    /// The fw tag puts firmware work in its own scope, so it does not wait on gw work for the same
    /// gateway id.
    /// </summary>
    public static ScopeKey Firmware(IntegrationKey key, ExternalRef gatewayId) =>
        ScopeKey.From($"{key}:fw:{gatewayId}");
}
