/*
 * Indexes hash providers by Provider name, ignoring letter case. TryResolve returns null instead
 * of throwing when nothing matches, so callers must handle a missing provider.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

public class LocksetHashProviderResolver : ILocksetHashProviderResolver
{
    private readonly IReadOnlyDictionary<string, ILocksetHashProvider> _providers;

    public LocksetHashProviderResolver(IEnumerable<ILocksetHashProvider> providers)
        => _providers = providers.ToDictionary(p => p.Provider, StringComparer.OrdinalIgnoreCase);

    public ILocksetHashProvider? TryResolve(string provider)
        => _providers.TryGetValue(provider, out var p) ? p : null;
}
