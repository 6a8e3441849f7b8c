/*
 * Selects the door-command port whose Provider matches a name, ignoring case. Construction fails
 * on duplicate providers, and Resolve throws InvalidOperationException for unknown ones.
 */
namespace ProtectorNet.Lockset.Abstract.Commands;

public sealed class IntegrationDoorCommandPortResolver : IIntegrationDoorCommandPortResolver
{
    private readonly IReadOnlyDictionary<string, IIntegrationDoorCommandPort> _ports;

    public IntegrationDoorCommandPortResolver(IEnumerable<IIntegrationDoorCommandPort> ports)
        => _ports = ports.ToDictionary(p => p.Provider, StringComparer.OrdinalIgnoreCase);

    public IIntegrationDoorCommandPort Resolve(string provider)
        => _ports.TryGetValue(provider, out var p) ? p
            : throw new InvalidOperationException("No port for provider '" + provider + "'");
}
