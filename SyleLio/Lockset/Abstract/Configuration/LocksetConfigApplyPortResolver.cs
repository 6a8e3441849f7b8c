/*
 * Indexes every registered config-apply port by its Provider string, ignoring letter case, and
 * hands callers the port for a given provider name.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

public sealed class LocksetConfigApplyPortResolver : ILocksetConfigApplyPortResolver
{
    private readonly IReadOnlyDictionary<string, ILocksetConfigApplyPort> _ports;

    /// <summary>
    /// ToDictionary throws if two ports report the same provider, even when they differ only in
    /// letter case.
    /// </summary>
    public LocksetConfigApplyPortResolver(IEnumerable<ILocksetConfigApplyPort> ports)
        => _ports = ports.ToDictionary(p => p.Provider, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An unknown provider throws, and the message lists every registered key.
    /// </summary>
    public ILocksetConfigApplyPort Resolve(string provider)
        => _ports.TryGetValue(provider, out var p)
            ? p
            : throw new InvalidOperationException(
                $"No ILocksetConfigApplyPort registered for provider '{provider}'. " +
                $"Registered: [{string.Join(", ", _ports.Keys)}]");
}
