/*
 * Caps how many events run at once per gateway scope key. It keeps one SemaphoreSlim per key and
 * returns a disposable that releases it. The permit count comes from ResolveLimit, which combines
 * the vendor option with the limit the resolver reports. Any options change clears the whole map,
 * so later acquires build fresh semaphores with the new limit. Holders of the old semaphores still
 * release the instances they took.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Options;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.IntegrationEngine.Registry;

namespace ProtectorNet.Lockset.IntegrationWorker.Queue;

/// <summary>
/// Limiter لـ gateway concurrency.
/// lookup chain: vendor options → capabilities/detect → default 1.
/// Cached semaphores are dropped whenever the options change.
/// </summary>
public sealed class GatewayLimiter : IGatewayLimiter
{
    private readonly IOptionsMonitor<LocksetIntegrationOptions> _optionsMonitor;
    private readonly LocksetIntegrationResolver _resolver;
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new(StringComparer.OrdinalIgnoreCase);

    public GatewayLimiter(
        IOptionsMonitor<LocksetIntegrationOptions> optionsMonitor,
        LocksetIntegrationResolver resolver)
    {
        _optionsMonitor = optionsMonitor;
        _resolver = resolver;
        _optionsMonitor.OnChange(_ => _locks.Clear());
    }

    public async Task<IDisposable> AcquireAsync(string gatewayScopeKey, string integrationKey, CancellationToken ct)
    {
        var limit = ResolveLimit(integrationKey);
        // The limit only matters when a key's semaphore is first created; later calls reuse it
        // whatever integrationKey they pass.
        var sem = _locks.GetOrAdd(gatewayScopeKey, _ => new SemaphoreSlim(limit, limit));
        await sem.WaitAsync(ct).ConfigureAwait(false);
        return new Releaser(sem);
    }

    private int ResolveLimit(string integrationKey)
    {
        var opts = _optionsMonitor.CurrentValue;

        // 1. vendor options override
        var hasOptionOverride =
            opts.Vendors.TryGetValue(integrationKey, out var vendor)
            && vendor is not null
            && vendor.MaxConcurrentLocksetsPerGateway > 0;

        // 2. detection — best-effort; خطأ resolution لا يكسر limit-ation
        int? detectedLimit;
        try
        {
            var reg = _resolver.Resolve(IntegrationKey.From(integrationKey));
            detectedLimit = reg.Descriptor.Capabilities.MaxConcurrentLocksetsPerGateway;
        }
        catch
        {
            // Any failure to resolve, including an unknown key, counts as no detected limit.
            detectedLimit = null;
        }

        // 3. composition — explicit wins, but detected CAPS it
        if (hasOptionOverride)
        {
            // Example: option 4 with detected 2 gives 2, and option 4 with nothing detected gives
            // 4. With option 0 and nothing detected, the result falls through to 1.
            var optionLimit = vendor!.MaxConcurrentLocksetsPerGateway;
            return detectedLimit is null
                ? Math.Max(1, optionLimit)
                : Math.Min(Math.Max(1, optionLimit), detectedLimit.Value);
        }

        // 4. detection only
        return detectedLimit ?? 1;
    }

    private sealed class Releaser(SemaphoreSlim sem) : IDisposable
    {
        public void Dispose() => sem.Release();
    }
}
