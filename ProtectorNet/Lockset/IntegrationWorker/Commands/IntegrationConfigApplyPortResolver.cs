/*
 * Indexes the registered config-apply ports by Provider once, at construction. Lookups ignore case
 * and throw when no port matches.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public sealed class IntegrationConfigApplyPortResolver : IIntegrationConfigApplyPortResolver
{
    private readonly IReadOnlyDictionary<string, IIntegrationConfigApplyPort> _ports;

    /// <summary>
    /// Two ports whose providers differ only in case, such as "abc" and "ABC", make ToDictionary
    /// throw, so construction fails.
    /// </summary>
    public IntegrationConfigApplyPortResolver(IEnumerable<IIntegrationConfigApplyPort> ports)
        => _ports = ports.ToDictionary(p => p.Provider, StringComparer.OrdinalIgnoreCase);

    public IIntegrationConfigApplyPort Resolve(string provider)
        => _ports.TryGetValue(provider, out var p)
            ? p
            : throw new InvalidOperationException($"No config-apply port for provider '{provider}'");
}
