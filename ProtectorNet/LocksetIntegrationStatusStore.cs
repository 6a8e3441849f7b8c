/*
 * Keeps the latest gateway and lock status snapshots in memory, keyed by the tenant, provider and
 * device ids that StatusKeys turns into a single string. It also keeps one-shot pulse and resume
 * markers under the same lock keys. Callers write snapshots with the upsert methods and read them
 * back one at a time or by filter, and MarkAllOffline turns every gateway of a provider offline. A
 * pulse or resume is stamped with the current UTC time when registered and is consumed at most
 * once, counting only if consumed within 30 seconds. All state sits in concurrent dictionaries
 * shared by every caller of one instance.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Status;
using System.Collections.Concurrent;

public sealed class LocksetIntegrationStatusStore
{
    private const int CredentialBatchSize = 250;

    private readonly IStatusRefreshConfigProvider _cfgProvider;
    /// <summary>
    /// Holds one snapshot per gateway key, so the newest upsert for the same tenant, provider and
    /// gateway replaces the older one.
    /// </summary>
    private readonly ConcurrentDictionary<string, GatewayStatusSnapshot> _gateways = new();
    private readonly ConcurrentDictionary<string, LockStatusSnapshot> _locks = new();
    /// <summary>
    /// Maps a lock key to the UTC time its pulse was registered, and an entry leaves the map when
    /// consumed or when found expired.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _pendingPulses = new();
    private readonly ConcurrentDictionary<string, DateTime> _pendingResumes = new();

    public LocksetIntegrationStatusStore(IStatusRefreshConfigProvider cfgProvider) => _cfgProvider = cfgProvider;

    public void UpsertGateway(GatewayStatusSnapshot snap)
    {
        // The snapshot's own fields build the key, so GetGateway must be called with the same
        // tenant, provider and gateway id to find it.
        string key = StatusKeys.Gateway(snap.TenantId, snap.Provider, snap.GatewayId);
        _gateways[key] = snap;
    }

    public void UpsertLock(LockStatusSnapshot snap)
    {
        string key = StatusKeys.Lock(snap.TenantId, snap.Provider, snap.GatewayId, snap.LockId);
        _locks[key] = snap;
    }

    public GatewayStatusSnapshot? GetGateway(Guid tenantId, IntegrationKey provider, string gatewayId)
    {
        string key = StatusKeys.Gateway(tenantId, provider, gatewayId);
        return _gateways.TryGetValue(key, out var s) ? s : null;
    }

    public LockStatusSnapshot? GetLock(Guid tenantId, IntegrationKey provider, string gatewayId, string lockId)
    {
        string key = StatusKeys.Lock(tenantId, provider, gatewayId, lockId);
        return _locks.TryGetValue(key, out var s) ? s : null;
    }
    public IEnumerable<LockStatusSnapshot> GetLocks(Guid tenantId, IntegrationKey provider, string gatewayId)
    {
        var cfg = _cfgProvider.Get(provider);
        // Scans every stored lock and filters on all three ids, so a lock with the same id under
        // another gateway is not returned.
        return _locks.Values.Where(x => x.TenantId == tenantId && x.Provider == provider && x.GatewayId == gatewayId);
    }

    /// <summary>
    /// Returns the panel MAC addresses of ALL online gateways for a tenant/provider.
    /// </summary>
    public IReadOnlyList<string> GetAllOnlineGateways(Guid tenantId, IntegrationKey provider) =>
        _gateways.Values
            .Where(g => g.TenantId == tenantId && g.Provider == provider && g.IsOnline)
            .Select(g => g.PanelMacAddress)
            .Where(mac => !string.IsNullOrWhiteSpace(mac))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();


    /// <summary>
    /// Touches gateway snapshots only and leaves lock snapshots as they were. Each gateway of the
    /// provider is replaced by a copy with IsOnline set to false and all other fields kept.
    /// </summary>
    public void MarkAllOffline(IntegrationKey provider)
    {
        // Iterates over a copied list, so the dictionary can be written while the loop runs.
        foreach (var kv in _gateways.ToList())
            if (kv.Value.Provider == provider) _gateways.TryUpdate(kv.Key, kv.Value with { IsOnline = false }, kv.Value);
    }

    public void RegisterPulse(Guid tenantId, IntegrationKey provider, string gatewayId, string lockId)
    {
        string key = StatusKeys.Lock(tenantId, provider, gatewayId, lockId);
        _pendingPulses[key] = DateTime.UtcNow;
    }

    /// <summary>
    /// Returns true only for a pulse registered within the last 30 seconds, and removes it either
    /// way. For example, a pulse registered 31 seconds earlier fails the check, is deleted and
    /// returns false, while one exactly 30 seconds old passes.
    /// </summary>
    public bool ConsumePulse(Guid tenantId, IntegrationKey provider, string gatewayId, string lockId)
    {
        var key = StatusKeys.Lock(tenantId, provider, gatewayId, lockId);

        if (_pendingPulses.TryGetValue(key, out var at))
        {
            // Stale pulse — expire after 30s
            if ((DateTime.UtcNow - at) > TimeSpan.FromSeconds(30))
            {
                _pendingPulses.TryRemove(key, out _);
                return false;
            }
        }

        // Returns true if a fresh entry was present and removed here, and false if none was
        // registered, so a second consume of the same pulse returns false.
        return _pendingPulses.TryRemove(key, out _);
    }
    public void RegisterResume(Guid tenantId, IntegrationKey provider, string gatewayId, string lockId)
    {
        string key = StatusKeys.Lock(tenantId, provider, gatewayId, lockId);

        _pendingResumes[key] = DateTime.UtcNow;
    }

    /// <summary>
    /// Follows the same 30-second, consume-once rule as ConsumePulse, but uses the separate resume
    /// map.
    /// </summary>
    public bool ConsumeResume(Guid tenantId, IntegrationKey provider, string gatewayId, string lockId)
    {
        var key = StatusKeys.Lock(tenantId, provider, gatewayId, lockId);
        if (_pendingResumes.TryGetValue(key, out var at))
        {
            if ((DateTime.UtcNow - at) > TimeSpan.FromSeconds(30))
            {
                _pendingResumes.TryRemove(key, out _);
                return false;
            }
        }

        return _pendingResumes.TryRemove(key, out _);
    }
}
