/*
 * Contract for dispatching one canonical event asynchronously, with an optional cancellation
 * token.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Events;

using ProtectorNet.Lockset.Abstract.Events;

public interface ICanonicalEventDispatcher
{
    Task DispatchAsync(CanonicalEvent ev, CancellationToken ct = default);
}
