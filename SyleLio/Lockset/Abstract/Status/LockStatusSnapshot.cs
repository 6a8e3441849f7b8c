/*
 * Holds a lock snapshot whose trailing parameters default to a normal idle state, and builds
 * pipe-separated cache keys from tenant, provider and normalized ids.
 */
namespace ProtectorNet.Lockset.Abstract.Status;

public sealed record LockStatusSnapshot(
    Guid TenantId,
    IntegrationKey Provider,
    string GatewayId,
    string LockId,
    DateTimeOffset LastSeenAt,
    bool IsOnline,
    string Voltage = null,
    int? BatteryStatus = null,
    string Summary = null,
    bool RemoteUnlock = false,
    DateTime? LockTime = null,
    string ThumbTurnPresent = null,
    int LockFunction = 0,
    string OverrideMode = "Normal",
    bool ClockResetDetected = false,
    DateTime? TransferringUntil = null,
    bool PendingCancelLockdown = false
);

public static class StatusKeys
{
    public static string Gateway(Guid tenantId, IntegrationKey provider, string gatewayId)
        => $"{tenantId}|{provider.Value}|gw|{Norm(gatewayId)}";

    /// <summary>
    /// Ids " ab1 " and "x" give ...|gw|AB1|lk|X, so each lock key starts with its gateway's key.
    /// </summary>
    public static string Lock(Guid tenantId, IntegrationKey provider, string gatewayId, string lockId)
        => $"{tenantId}|{provider.Value}|gw|{Norm(gatewayId)}|lk|{Norm(lockId)}";

    /// <summary>
    /// Null counts as empty; trimming and invariant upper-casing make ids differing only in
    /// whitespace or case share a key.
    /// </summary>
    private static string Norm(string s) => (s ?? "").Trim().ToUpperInvariant();
}
