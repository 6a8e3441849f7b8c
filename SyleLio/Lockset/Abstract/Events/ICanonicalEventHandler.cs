/*
 * Handler contract in which CanHandle filters an event before HandleAsync processes it.
 */
namespace ProtectorNet.Lockset.Abstract.Events;

public interface ICanonicalEventHandler
{
    bool CanHandle(CanonicalEvent ev);
    Task HandleAsync(CanonicalEvent ev, CancellationToken ct);
}
