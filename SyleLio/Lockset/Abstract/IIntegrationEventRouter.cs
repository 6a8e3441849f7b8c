/*
 * Contract for sending a raw integration event on to the handling for its integration.
 */
using ProtectorNet.Lockset.Abstract.Events;

namespace ProtectorNet.Lockset.Abstract;

/// <summary>Bir <see cref="RawIntegrationEvent"/>'ı entegrasyona göre doğru normalizer'a yönlendirir.</summary>
public interface IIntegrationEventRouter
{
    Task RouteAsync(RawIntegrationEvent raw, CancellationToken ct);
}
