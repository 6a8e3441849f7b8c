/*
 * Maps an integration key to its registration, built once from the given registrations and matched
 * without regard to case.
 */
using ProtectorNet.Lockset.Abstract;

namespace ProtectorNet.Lockset.IntegrationEngine.Registry;

public sealed class LocksetIntegrationResolver
{
    private readonly IReadOnlyDictionary<string, ILocksetIntegrationRegistration> _map;

    /// <summary>
    /// ToDictionary throws if two registrations have keys that differ only in case, such as "Abc"
    /// and "abc".
    /// </summary>
    public LocksetIntegrationResolver(IEnumerable<ILocksetIntegrationRegistration> registrations)
        => _map = registrations.ToDictionary(r => r.Key.Value, StringComparer.OrdinalIgnoreCase);

    public ILocksetIntegrationRegistration Resolve(IntegrationKey key)
        => _map.TryGetValue(key.Value, out var r)
            ? r
            : throw new InvalidOperationException(
                $"Integration not registered: '{key.Value}'. " +
                $"Registered: [{string.Join(", ", _map.Keys)}]");
}
